using System;
using System.Windows.Forms;

namespace BmpView
{
	/// <summary>
	/// A panel painted through a back buffer, so that lighting regions of the picture does not flicker.
	/// </summary>
	public class DoubleBufferedPanel : Panel
	{
		public DoubleBufferedPanel()
		{
			DoubleBuffered = true;
		}
	}
}
