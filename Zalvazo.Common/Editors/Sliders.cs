using System;
using System.Drawing;
using System.Windows.Forms;
using SaiEdit.Utils;
using SaiInplaceEdit;
using SaiNode.Schema.SD;

namespace SaiEdit
{
	/// <summary>
	/// An in-place slider: made on a click in a cell's slider, it lies over it holding the mouse; dragging moves the
	/// value and letting go stores it in the node. A cell keeps no reference: the manager ends it.
	/// </summary>
	public abstract class InplaceSlider : Control, IInplaceEdit
	{
		private const int ValueWidth = 22;
		private readonly int m_min;
		private readonly int m_max;
		private readonly Brush m_background;
		private int m_value;
		private ICloseInplaceEdits m_manager;

		public event EventHandler<InplaceEditFinishedEventArgs> InplaceFinished;

		protected InplaceSlider(Control parent, Rectangle rectangle, int min, int max, int value, Brush background)
		{
			m_min = min;
			m_max = max;
			m_value = Math.Max(min, Math.Min(max, value));
			m_background = background;
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			Bounds = rectangle;
			parent.Controls.Add(this);
			BringToFront();
			InplaceEditManager.Instance.Close(false);
			InplaceEditManager.Instance.Register(this);
			// The button that made us is still down: take the mouse so that its moves and release come here.
			Capture = true;
		}

		/// <summary>Writes the value into the edited node.</summary>
		protected abstract void Store(int value);

		#region IInplaceEdit
		public void SaveInplaceEdits()
		{
			Store(m_value);
		}

		public void CloseInplaceEditor(bool cancelled)
		{
			InplaceEditControl.Remove(this);
			EventHandler<InplaceEditFinishedEventArgs> handler = InplaceFinished;
			if (handler != null)
			{
				handler(this, new InplaceEditFinishedEventArgs(!cancelled));
			}
		}

		public void SetManager(InplaceEditManager manager)
		{
			m_manager = manager;
		}
		#endregion

		#region Mouse
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				m_value = ValueAt(ClientRectangle, m_min, m_max, e.X);
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			m_value = ValueAt(ClientRectangle, m_min, m_max, e.X);
			if (m_manager != null)
			{
				// Closing disposes us: leave the mouse message first.
				BeginInvoke(new MethodInvoker(delegate { if (!IsDisposed) m_manager.Close(false); }));
			}
		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			Draw(e.Graphics, ClientRectangle, m_min, m_max, m_value, true, m_background);
		}

		#region Drawing
		/// <summary>The track runs left of the value text, inset by half a thumb at each end.</summary>
		private static Rectangle Track(Rectangle rectangle)
		{
			return new Rectangle(rectangle.X + 4, rectangle.Y, Math.Max(1, rectangle.Width - ValueWidth - 8), rectangle.Height);
		}

		protected static int ValueAt(Rectangle rectangle, int min, int max, int x)
		{
			Rectangle track = Track(rectangle);
			int value = min + (int) Math.Round((double) (x - track.X) * (max - min) / track.Width);
			return Math.Max(min, Math.Min(max, value));
		}

		/// <summary>
		/// Draws a slider showing value in min..max with the value at its right; hot draws the thumb highlighted.
		/// </summary>
		public static void Draw(Graphics graphics, Rectangle rectangle, int min, int max, int value, bool hot, Brush background)
		{
			graphics.FillRectangle(background, rectangle);
			Rectangle track = Track(rectangle);
			int middle = track.Y + track.Height / 2;
			graphics.DrawLine(SystemPens.ControlDark, track.Left, middle, track.Right, middle);
			value = Math.Max(min, Math.Min(max, value));
			int x = track.X + (max > min ? (value - min) * track.Width / (max - min) : 0);
			Rectangle thumb = new Rectangle(x - 3, rectangle.Y + 3, 6, Math.Max(4, rectangle.Height - 6));
			graphics.FillRectangle(hot ? SystemBrushes.Highlight : SystemBrushes.ControlDark, thumb);
			TextRenderer.DrawText(graphics, value.ToString(), SystemFonts.DefaultFont,
				new Rectangle(rectangle.Right - ValueWidth, rectangle.Y, ValueWidth, rectangle.Height), SystemColors.ControlText,
				TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
		}
		#endregion
	}

	/// <summary>Sensitivity of an axis that moves the mouse (X or Y).</summary>
	public class AxisSensitivitySlider : InplaceSlider
	{
		private readonly SensitivityNode m_node;

		public AxisSensitivitySlider(Control parent, Rectangle rectangle, int min, int max, SensitivityNode node, Brush background)
			: base(parent, rectangle, min, max, node.Sensitivity, background)
		{
			m_node = node;
		}

		protected override void Store(int value)
		{
			m_node.Sensitivity = value;
		}
	}

	/// <summary>Repeat sensitivity of an axis that fires its up and down commands.</summary>
	public class DirectionalSensitivitySlider : InplaceSlider
	{
		private readonly Directional m_directional;

		public DirectionalSensitivitySlider(Control parent, Rectangle rectangle, int min, int max, Directional directional, Brush background)
			: base(parent, rectangle, min, max, directional.Sensitivity, background)
		{
			m_directional = directional;
		}

		protected override void Store(int value)
		{
			m_directional.Sensitivity = value;
		}
	}

	/// <summary>Sensitivity of a control that moves the mouse pointer (a hat or the mouse pointer itself).</summary>
	public class MouseSlider : InplaceSlider
	{
		private const int Min = 1;
		private const int Max = 30;
		private readonly IMousePointer m_mouse;

		public MouseSlider(Control parent, Rectangle rectangle, IMousePointer mouse, int value, Brush background)
			: base(parent, rectangle, Min, Max, value, background)
		{
			m_mouse = mouse;
		}

		protected override void Store(int value)
		{
			m_mouse.MiddleHandlePosition = value;
		}

		/// <summary>The value under a click at x in the slider's rectangle.</summary>
		public static int ClickEdited(Rectangle rectangle, IMousePointer mouse, int x, int y)
		{
			return ValueAt(rectangle, Min, Max, x);
		}

		public static void Draw(Graphics graphics, Rectangle rectangle, IMousePointer mouse, bool hot, Brush background)
		{
			Draw(graphics, rectangle, Min, Max, mouse.MiddleHandlePosition, hot, background);
		}
	}
}
