/*
 * Edits a shift's name. The Shift setter fills the text box, and OK is enabled only while the
 * trimmed text is non-blank. Clicking OK writes the trimmed text back into the shift before the
 * dialog closes with OK, while Cancel leaves the shift as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SaiNode.Schema.SD;

namespace Pr0fileEditorForms
{
	/// <summary>
	/// Asks for the name of a new shift state; OK writes it into the shift, and needs a name.
	/// </summary>
	public class NameShiftDialog : Form
	{
		private readonly TextBox m_name = new TextBox();
		private readonly Button m_ok = new Button();
		private Shift m_shift;

		public NameShiftDialog()
		{
			ClientSize = new Size(280, 72);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;

			Button cancel = new Button();
			m_name.Bounds = new Rectangle(8, 8, 264, 22);
			m_name.TextChanged += new EventHandler(Event_Name_TextChanged);
			m_ok.Text = "OK";
			m_ok.Bounds = new Rectangle(112, 40, 76, 24);
			m_ok.DialogResult = DialogResult.OK;
			// OK starts disabled. Setting Text in the Shift setter raises TextChanged, which
			// enables OK when the shift's name is non-blank.
			m_ok.Enabled = false;
			m_ok.Click += new EventHandler(Event_Ok_Click);
			cancel.Text = "Cancel";
			cancel.Bounds = new Rectangle(196, 40, 76, 24);
			cancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { m_name, m_ok, cancel });
			AcceptButton = m_ok;
			CancelButton = cancel;
		}

		public Shift Shift
		{
			set
			{
				m_shift = value;
				m_name.Text = value == null ? string.Empty : value.Name;
			}
		}

		private void Event_Name_TextChanged(object sender, EventArgs e)
		{
			// A name of only spaces, such as "  ", trims to length 0 and keeps OK disabled.
			m_ok.Enabled = m_name.Text.Trim().Length > 0;
		}

		private void Event_Ok_Click(object sender, EventArgs e)
		{
			// With no shift set, OK only closes the dialog.
			if (m_shift != null)
			{
				m_shift.Name = m_name.Text.Trim();
			}
		}
	}
}
