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
			// Mono's back buffer drops an unscaled image copy as large as itself (the whole picture),
			// so there the panel paints directly.
			DoubleBuffered = Type.GetType("Mono.Runtime") == null;
		}
	}
}
