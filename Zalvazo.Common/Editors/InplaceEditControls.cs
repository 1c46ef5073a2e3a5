using System;
using System.Windows.Forms;

namespace SaiInplaceEdit
{
	/// <summary>
	/// How a control editor closes: it lets the mouse go, leaves the cell it lay over and is freed.
	/// </summary>
	internal static class InplaceEditControl
	{
		public static void Remove(Control edit)
		{
			edit.Capture = false;
			edit.Parent?.Controls.Remove(edit);
			edit.Dispose();
		}
	}

	/// <summary>
	/// A text box laid over a cell: Enter or a click outside keeps the text, Escape drops it.
	/// Subclasses say in SaveInplaceEdits where the text goes.
	/// </summary>
	public class InplaceEditBox : TextBox, IInplaceEdit
	{
		private ICloseInplaceEdits m_manager;

		public InplaceEditBox()
		{
			BorderStyle = BorderStyle.FixedSingle;
		}

		#region IInplaceEdit
		public virtual void SaveInplaceEdits()
		{
		}

		public void CloseInplaceEditor(bool cancelled)
		{
			InplaceEditControl.Remove(this);
		}

		public void SetManager(InplaceEditManager manager)
		{
			m_manager = manager;
		}
		#endregion

		#region Events
		protected override bool IsInputKey(Keys keyData)
		{
			// Enter and Escape end the edit here, not in the form's accept and cancel buttons.
			return keyData == Keys.Enter || keyData == Keys.Escape || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (m_manager != null && (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape))
			{
				e.SuppressKeyPress = true;
				m_manager.Close(e.KeyCode == Keys.Escape);
				return;
			}
			base.OnKeyDown(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The box holds the mouse capture, so a click elsewhere arrives here and ends the edit.
			if (m_manager != null && !ClientRectangle.Contains(e.Location))
			{
				m_manager.Close(false);
				return;
			}
			base.OnMouseDown(e);
		}
		#endregion
	}

	/// <summary>
	/// A drop list laid over a cell: choosing an item keeps it, Escape drops the edit.
	/// </summary>
	public class InplaceDropList : ComboBox, IInplaceEdit
	{
		private ICloseInplaceEdits m_manager;

		#region IInplaceEdit
		public virtual void SaveInplaceEdits()
		{
		}

		public void CloseInplaceEditor(bool cancelled)
		{
			InplaceEditControl.Remove(this);
		}

		public void SetManager(InplaceEditManager manager)
		{
			m_manager = manager;
		}
		#endregion

		#region Events
		protected override void OnSelectionChangeCommitted(EventArgs e)
		{
			base.OnSelectionChangeCommitted(e);
			if (m_manager != null)
			{
				// The combo is still inside its own selection message: close once that has returned.
				BeginInvoke(new MethodInvoker(delegate { if (!IsDisposed) m_manager.Close(false); }));
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return keyData == Keys.Escape || base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (m_manager != null && e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				m_manager.Close(true);
				return;
			}
			base.OnKeyDown(e);
		}
		#endregion
	}
}
