using System;
using System.Drawing;
using System.Windows.Forms;

namespace BmpView
{
	/// <summary>
	/// A picture button that asks for another view: it takes the size of its default image and
	/// shows the over image while hovered and the pressed image while held (each when given).
	/// </summary>
	public class ChangeViewButton : Control
	{
		private Image m_imageDefault = null;
		private bool m_over = false;
		private bool m_pressed = false;

		public Image imageOver = null;
		public Image imagePressed = null;

		public ChangeViewButton()
		{
			SetStyle( ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true );
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
		}

		public Image imageDefault
		{
			get { return m_imageDefault; }
			set
			{
				m_imageDefault = value;
				if( value != null )
					Size = value.Size;
				Invalidate();
			}
		}

		#region Mouse states

		protected override void OnMouseEnter( EventArgs e )
		{
			m_over = true;
			Invalidate();
			base.OnMouseEnter( e );
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			m_over = false;
			m_pressed = false;
			Invalidate();
			base.OnMouseLeave( e );
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			m_pressed = e.Button == MouseButtons.Left;
			Invalidate();
			base.OnMouseDown( e );
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			m_pressed = false;
			Invalidate();
			base.OnMouseUp( e );
		}

		#endregion

		protected override void OnPaint( PaintEventArgs e )
		{
			Image image = ( m_pressed && imagePressed != null ) ? imagePressed : ( m_over && imageOver != null ) ? imageOver : m_imageDefault;
			if( image != null )
				e.Graphics.DrawImage( image, 0, 0, image.Width, image.Height );
			base.OnPaint( e );
		}
	}
}
