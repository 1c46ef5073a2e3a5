using System;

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
	}
}
