/*
 * Edits run on m_work, which the Command setter fills from the given command and FillBlocks
 * mirrors into the list box. Key-downs in the read-only key box either start a new key block or
 * extend the last one, and m_held tracks which keys are still down. List rows are in the same
 * order as Blocks(m_work), so a selected index picks a block. OK then moves the working blocks
 * into m_command, or, when none was given, hands over m_work itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SaiNode;
using SaiNode.Schema.SD;

namespace SaiEdit
{
	/// <summary>
	/// Modal editor of an advanced command: its name and its list of blocks. Keys pressed together in the key box
	/// make one new key block with the chosen playback type; Remove drops the selected block. The edit is made on a
	/// copy and written into the command (the same object) only on OK.
	/// </summary>
	public class ActionCommandDialog : Form
	{
		private readonly TextBox m_name = new TextBox();
		private readonly ListBox m_blocks = new ListBox();
		private readonly ComboBox m_playback = new ComboBox();
		private readonly TextBox m_keys = new TextBox();
		/// <summary>
		/// Keys currently down in the key box. While it is not empty, a new key joins the last
		/// block; once it is empty, the next key starts a new block.
		/// </summary>
		private readonly List<Keys> m_held = new List<Keys>();
		private readonly string m_defaultName = string.Empty;
		private CommandAction m_command;
		/// <summary>
		/// A fresh empty command, so the dialog works even if Command is never set; m_command then
		/// stays null until OK.
		/// </summary>
		private CommandAction m_work = CommandAction.CreateNode(null);

		public ActionCommandDialog()
		{
			ClientSize = new Size(320, 300);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			Text = Pr0fileEditorForms.Localize.CommandNewAdvanced;

			Button remove = new Button();
			Button ok = new Button();
			Button cancel = new Button();
			m_name.Bounds = new Rectangle(8, 8, 304, 22);
			m_blocks.Bounds = new Rectangle(8, 38, 220, 190);
			remove.Bounds = new Rectangle(236, 38, 76, 24);
			remove.Text = "Remove";
			remove.Click += new EventHandler(Event_Remove_Click);
			m_playback.Bounds = new Rectangle(8, 236, 110, 22);
			m_playback.DropDownStyle = ComboBoxStyle.DropDownList;
			foreach (ActionBlock.EnumPlaybackType playback in Enum.GetValues(typeof(ActionBlock.EnumPlaybackType)))
			{
				m_playback.Items.Add(playback);
			}
			// The first playback type is preselected. A block takes the type selected at the
			// key-down that creates it.
			m_playback.SelectedIndex = 0;
			m_keys.Bounds = new Rectangle(126, 236, 186, 22);
			m_keys.ReadOnly = true;
			m_keys.KeyDown += new KeyEventHandler(Event_Keys_KeyDown);
			m_keys.KeyUp += delegate(object sender, KeyEventArgs e) { m_held.Remove(e.KeyCode); };
			// Marking every key as an input key lets Tab, Enter and the arrows reach KeyDown
			// instead of moving the focus.
			m_keys.PreviewKeyDown += delegate(object sender, PreviewKeyDownEventArgs e) { e.IsInputKey = true; };
			ok.Bounds = new Rectangle(156, 268, 76, 24);
			ok.Text = "OK";
			ok.Click += new EventHandler(Event_Ok_Click);
			cancel.Bounds = new Rectangle(236, 268, 76, 24);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { m_name, m_blocks, remove, m_playback, m_keys, ok, cancel });
			CancelButton = cancel;
		}

		/// <summary>defaultName is shown when the command has no name yet.</summary>
		public ActionCommandDialog(string defaultName) : this()
		{
			m_defaultName = defaultName;
		}

		public CommandAction Command
		{
			get { return m_command; }
			set
			{
				m_command = value;
				m_work = value == null ? CommandAction.CreateNode(null) : (CommandAction) value.Clone(null);
				// A null or empty name shows m_defaultName instead.
				m_name.Text = value == null || string.IsNullOrEmpty(value.Name) ? m_defaultName : value.Name;
				FillBlocks();
			}
		}

		/// <summary>Start in the name box (a new command) rather than in the key box.</summary>
		public bool NameFocus
		{
			set { ActiveControl = value ? m_name : m_keys; }
		}

		private void FillBlocks()
		{
			m_blocks.Items.Clear();
			foreach (ActionBlock block in Blocks(m_work))
			{
				// One row per block, in Blocks order; Event_Remove_Click relies on that order.
				m_blocks.Items.Add(block.BlockType + " " + block.Keys + " (" + block.PlaybackType + ")");
			}
		}

		private static List<ActionBlock> Blocks(CommandAction command)
		{
			List<ActionBlock> blocks = new List<ActionBlock>();
			foreach (Base child in command)
			{
				if (child is ActionBlock)
				{
					blocks.Add((ActionBlock) child);
				}
			}
			return blocks;
		}

		#region Events
		private void Event_Keys_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = e.SuppressKeyPress = true;
			// A held key repeats its key-down: add it once.
			if (m_held.Contains(e.KeyCode))
			{
				return;
			}
			List<ActionBlock> blocks = Blocks(m_work);
			// Example: pressing Ctrl with nothing held makes a new block "ControlKey". Pressing A
			// while Ctrl is held turns it into "ControlKey+A". Releasing both and pressing B
			// starts a new block "B".
			if (m_held.Count > 0 && blocks.Count > 0)
			{
				blocks[blocks.Count - 1].Keys += ActionCommandEditor.KeyJoint + e.KeyCode.ToString();
			}
			else
			{
				ActionBlock block = ActionBlock.CreateNode(m_work);
				block.BlockType = ActionBlock.EnumBlockType.KeyBlock;
				block.PlaybackType = (ActionBlock.EnumPlaybackType) m_playback.SelectedItem;
				block.Keys = e.KeyCode.ToString();
			}
			m_held.Add(e.KeyCode);
			FillBlocks();
		}

		private void Event_Remove_Click(object sender, EventArgs e)
		{
			int index = m_blocks.SelectedIndex;
			if (index >= 0)
			{
				// Clearing Parent takes the block out of m_work; the row index matches because the
				// list was filled from the same order.
				Blocks(m_work)[index].Parent = null;
				FillBlocks();
			}
		}

		private void Event_Ok_Click(object sender, EventArgs e)
		{
			if (m_command == null)
			{
				// With no command given, the working copy itself becomes the result that callers
				// read through Command.
				m_command = m_work;
			}
			else
			{
				// The old blocks are detached first, then the working blocks are moved under
				// m_command. The caller's object keeps its identity, and any children that are not
				// blocks stay as they were.
				Blocks(m_command).ForEach(delegate(ActionBlock block) { block.Parent = null; });
				Blocks(m_work).ForEach(delegate(ActionBlock block) { block.Parent = m_command; });
			}
			// The trimmed text is stored as the name even when it ends up empty.
			m_command.Name = m_name.Text.Trim();
			DialogResult = DialogResult.OK;
		}
		#endregion
	}
}
