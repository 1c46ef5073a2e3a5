using System;
using System.Drawing;

namespace BmpView
{
	/// <summary>
	/// One lit region of the product picture: where it sits on screen, where its lit look comes from
	/// in the active picture, and the live value of the control it belongs to.
	/// </summary>
	public class ActiveHighlight
	{
		private int m_value = 0;

		public UInt32 Hid { get; set; }
		public String Type { get; set; }
		public UInt32 Default { get; set; }
		public UInt32 Deadzone { get; set; }
		public bool Active { get; set; }
		public Rectangle UpdatePosition { get; set; }
		public Rectangle FromPosition { get; set; }

		/// <summary>
		/// The control's live value; the region is lit while it is further than Deadzone from the
		/// rest value (a button, at rest 0 with no dead zone, is lit while pressed).
		/// </summary>
		public int Value
		{
			get { return m_value; }
			set
			{
				m_value = value;
				Active = Math.Abs( (long)value - Default ) > Deadzone;
			}
		}
	}
}
