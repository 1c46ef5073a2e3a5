using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SaiNode;
using SaiNode.Schema.SD;

namespace Pr0fileEditorForms
{
	/// <summary>
	/// Chooses the buttons whose combination selects a shift (its selection set) from the controller's buttons.
	/// Each tick is written into the shift at once, so that OK is offered only while no other shift has the same
	/// combination (the clashing shift is named); Cancel puts the old buttons back.
	/// </summary>
	public class ShiftButtonsDialog : Form
	{
		private readonly CheckedListBox m_buttons = new CheckedListBox();
		private readonly Label m_clash = new Label();
		private readonly Button m_ok = new Button();
		private readonly List<uint> m_hids = new List<uint>();
		private ControlList m_controlList;
		private Shift m_shift;
		private ShiftList m_shiftList;
		private List<uint> m_original;

		public ShiftButtonsDialog()
		{
			ClientSize = new Size(280, 300);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			Text = Localize.ButtonComboClick2SelectButtons;

			Button cancel = new Button();
			m_buttons.Bounds = new Rectangle(8, 8, 264, 220);
			m_buttons.CheckOnClick = true;
			m_buttons.ItemCheck += new ItemCheckEventHandler(Event_Buttons_ItemCheck);
			m_clash.Bounds = new Rectangle(8, 234, 264, 26);
			m_clash.ForeColor = Color.DarkRed;
			m_ok.Text = "OK";
			m_ok.Bounds = new Rectangle(112, 268, 76, 24);
			m_ok.DialogResult = DialogResult.OK;
			cancel.Text = "Cancel";
			cancel.Bounds = new Rectangle(196, 268, 76, 24);
			cancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { m_buttons, m_clash, m_ok, cancel });
			AcceptButton = m_ok;
			CancelButton = cancel;
		}

		#region Properties
		public ControlList ControlList
		{
			set { m_controlList = value; }
		}

		public Shift Shift
		{
			set
			{
				m_shift = value;
				m_original = new List<uint>(value.SelectionHids);
			}
		}

		public ShiftList ShiftList
		{
			set { m_shiftList = value; }
		}
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			m_buttons.Items.Clear();
			m_hids.Clear();
			if (m_controlList != null)
			{
				foreach (NodeControl control in m_controlList.Controls)
				{
					if (control is ControlButton)
					{
						m_hids.Add(control.Hid);
						m_buttons.Items.Add(control.Name, m_original.Contains(control.Hid));
					}
				}
			}
			ShowClash();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (DialogResult != DialogResult.OK && m_shift != null)
			{
				Write(m_original);
			}
			base.OnFormClosed(e);
		}

		private void Event_Buttons_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// The event comes before the tick changes: take the new state of this item from it.
			List<uint> hids = new List<uint>();
			for (int i = 0; i < m_hids.Count; i++)
			{
				if (i == e.Index ? e.NewValue == CheckState.Checked : m_buttons.GetItemChecked(i))
				{
					hids.Add(m_hids[i]);
				}
			}
			Write(hids);
			ShowClash();
		}

		/// <summary>Makes the shift's selection set hold exactly these buttons.</summary>
		private void Write(List<uint> hids)
		{
			SelectionSet set = m_shift.FindChild(SelectionSet.StaticTag) as SelectionSet ?? SelectionSet.CreateNode(m_shift);
			set.ForEach(delegate(Base child) { child.Parent = null; });
			foreach (uint hid in hids)
			{
				BaseHid.CreateNode(set).Hid = hid;
			}
		}

		private void ShowClash()
		{
			Shift clash = m_shiftList == null || m_shift == null ? null : m_shiftList.ClashesWithSelectionSet(m_shift);
			m_ok.Enabled = clash == null;
			m_clash.Text = clash == null ? string.Empty : "Same buttons as " + clash.Name;
		}
	}
}
