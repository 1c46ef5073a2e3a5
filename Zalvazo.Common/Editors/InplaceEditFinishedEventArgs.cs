using System;
using System.Windows.Forms;

namespace SaiEdit.Utils
{
	/// <summary>
	/// Raised by an in-place editor when the user ends it: Oked is false when it was cancelled.
	/// </summary>
	public class InplaceEditFinishedEventArgs : EventArgs
	{
		private readonly bool m_oked;

		public InplaceEditFinishedEventArgs(bool oked)
		{
			m_oked = oked;
		}

		public bool Oked
		{
			get { return m_oked; }
		}

		/// <summary>
		/// Raised after the button's click has returned: the handlers close and dispose the editor and its buttons.
		/// </summary>
		public static void RaiseLater(Control editor, EventHandler<InplaceEditFinishedEventArgs> handler, bool ok)
		{
			editor.BeginInvoke(new MethodInvoker(delegate
			{
				if (handler != null)
				{
					handler(editor, new InplaceEditFinishedEventArgs(ok));
				}
			}));
		}
	}
}
