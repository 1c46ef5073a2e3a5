/*
 * The response curve graph: draws the AxisResponseCurve it holds over its whole area, input along
 * the bottom and output up the side. Each of its five values raises its own Changed event when it
 * is set to a different value, from code or by a drag, and only then, so an owner that writes the
 * value back from its handler does not loop. Dragging with the left button bends a J curve
 * through the pointer.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Zalvazo.WPF_ControlLib
{
	/// <summary>
	/// Graph of one axis response curve
	/// </summary>
	public class AxisResponseCurveControl : FrameworkElement
	{
		#region Routed Events
		public static readonly RoutedEvent CurveTypeChangedEvent = RegisterChanged("CurveTypeChanged");
		public static readonly RoutedEvent DeadbandChangedEvent = RegisterChanged("DeadbandChanged");
		public static readonly RoutedEvent CurvatureChangedEvent = RegisterChanged("CurvatureChanged");
		public static readonly RoutedEvent SaturationXChangedEvent = RegisterChanged("SaturationXChanged");
		public static readonly RoutedEvent SaturationYChangedEvent = RegisterChanged("SaturationYChanged");

		public event RoutedEventHandler CurveTypeChanged { add { AddHandler(CurveTypeChangedEvent, value); } remove { RemoveHandler(CurveTypeChangedEvent, value); } }
		public event RoutedEventHandler DeadbandChanged { add { AddHandler(DeadbandChangedEvent, value); } remove { RemoveHandler(DeadbandChangedEvent, value); } }
		public event RoutedEventHandler CurvatureChanged { add { AddHandler(CurvatureChangedEvent, value); } remove { RemoveHandler(CurvatureChangedEvent, value); } }
		public event RoutedEventHandler SaturationXChanged { add { AddHandler(SaturationXChangedEvent, value); } remove { RemoveHandler(SaturationXChangedEvent, value); } }
		public event RoutedEventHandler SaturationYChanged { add { AddHandler(SaturationYChangedEvent, value); } remove { RemoveHandler(SaturationYChangedEvent, value); } }
		#endregion

		#region Member Variables
		private static readonly Pen s_curvePen = new Pen(Brushes.White, 2);
		private readonly AxisResponseCurve m_curve = new AxisResponseCurve();
		#endregion

		#region Public Accessors
		public AxisResponseCurve.CurveType CurveType
		{
			get { return m_curve.Type; }
			set { if (m_curve.Type != value) { m_curve.Type = value; OnValueChanged(CurveTypeChangedEvent); } }
		}

		/// <summary>0..1</summary>
		public double Deadband
		{
			get { return m_curve.Deadband; }
			set { if (m_curve.Deadband != value) { m_curve.Deadband = value; OnValueChanged(DeadbandChangedEvent); } }
		}

		/// <summary>-1..1</summary>
		public double Curvature
		{
			get { return m_curve.Curvature; }
			set { if (m_curve.Curvature != value) { m_curve.Curvature = value; OnValueChanged(CurvatureChangedEvent); } }
		}

		/// <summary>0..1</summary>
		public double SaturationX
		{
			get { return m_curve.SaturationX; }
			set { if (m_curve.SaturationX != value) { m_curve.SaturationX = value; OnValueChanged(SaturationXChangedEvent); } }
		}

		/// <summary>0..1</summary>
		public double SaturationY
		{
			get { return m_curve.SaturationY; }
			set { if (m_curve.SaturationY != value) { m_curve.SaturationY = value; OnValueChanged(SaturationYChangedEvent); } }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// The device's response table for an axis of bitCount bits (see AxisResponseCurve)
		/// </summary>
		public byte[] GetResponseCurveData(int bitCount)
		{
			return m_curve.GetResponseCurveData(bitCount);
		}
		#endregion

		#region Private Methods
		private static RoutedEvent RegisterChanged(string name)
		{
			return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AxisResponseCurveControl));
		}

		private void OnValueChanged(RoutedEvent changedEvent)
		{
			InvalidateVisual();
			RaiseEvent(new RoutedEventArgs(changedEvent, this));
		}

		/// <summary>
		/// Bends the curve through the pointer (a J curve only; a linear one has no bend)
		/// </summary>
		private void DragTo(Point p)
		{
			if (CurveType == AxisResponseCurve.CurveType.J_Curve && ActualWidth > 0 && ActualHeight > 0)
				Curvature = m_curve.CurvatureThrough(p.X / ActualWidth, 1 - (p.Y / ActualHeight));
		}
		#endregion

		#region Overrides
		protected override void OnRender(DrawingContext dc)
		{
			double width = ActualWidth;
			double height = ActualHeight;
			// A transparent fill so that the whole area, not just the line, takes the mouse
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, height));
			StreamGeometry geometry = new StreamGeometry();
			using (StreamGeometryContext ctx = geometry.Open())
			{
				ctx.BeginFigure(new Point(0, height - (height * m_curve.Response(0))), false, false);
				for (double x = 1; x <= width; x++)
					ctx.LineTo(new Point(x, height - (height * m_curve.Response(x / width))), true, false);
			}
			dc.DrawGeometry(null, s_curvePen, geometry);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			CaptureMouse();
			DragTo(e.GetPosition(this));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (IsMouseCaptured)
				DragTo(e.GetPosition(this));
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			ReleaseMouseCapture();
		}
		#endregion
	}
}
