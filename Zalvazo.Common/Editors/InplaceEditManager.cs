using System;

namespace SaiInplaceEdit
{
	/// <summary>
	/// What an editor is asked to do by the manager: the manager decides when, the editor knows how.
	/// </summary>
	public interface IInplaceEdit
	{
		void CloseInplaceEditor(bool cancelled);
		void SaveInplaceEdits();
		void SetManager(InplaceEditManager manager);
	}

	/// <summary>
	/// What an editor may ask of its manager when the user ends the edit itself (OK, cancel, Enter, Escape).
	/// </summary>
	public interface ICloseInplaceEdits
	{
		void Close(bool cancelled);
	}

	/// <summary>
	/// Keeps the one in-place editor the grid may have open, so that any click, scroll or new editor can end it.
	/// </summary>
	public class InplaceEditManager : ICloseInplaceEdits
	{
		private static readonly InplaceEditManager s_instance = new InplaceEditManager();
		private IInplaceEdit m_current;

		public static InplaceEditManager Instance
		{
			get { return s_instance; }
		}

		/// <summary>
		/// True while an editor is open: the views then leave keys, wheel and live input to it.
		/// </summary>
		public bool Active
		{
			get { return m_current != null; }
		}

		public void Register(IInplaceEdit edit)
		{
			if (edit == null)
			{
				throw new ArgumentNullException("edit");
			}
			m_current = edit;
			edit.SetManager(this);
		}

		/// <summary>
		/// Ends the open editor: false saves its edit first, true throws it away.
		/// </summary>
		public void Close(bool cancelled)
		{
			IInplaceEdit edit = m_current;
			if (edit == null)
			{
				return;
			}
			// Forget it first: closing moves the focus and may bring us back here.
			m_current = null;
			if (!cancelled)
			{
				edit.SaveInplaceEdits();
			}
			edit.CloseInplaceEditor(cancelled);
		}
	}
}
