using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SaiEdit.Utils;
using SaiNode;
using SaiNode.Schema.SD;

namespace SaiEdit
{
	/// <summary>
	/// In-place editor of a key-press or macro command: the keys pressed while it has the focus become the command's
	/// key blocks. A key press is one chord (pressing again after letting go replaces it); a macro (a command that holds
	/// any block other than a held key) gets each new key appended. OK and X end the edit.
	/// </summary>
	public class ActionCommandEditor : Control
	{
		private CommandAction m_command;
		private bool m_dirty;
		private bool m_macro;
		private int m_cellHeight;
		private Rectangle m_editRectangle;
		private readonly List<Keys> m_held = new List<Keys>();
		private readonly Button m_ok = new Button();
		private readonly Button m_cancel = new Button();

		public event EventHandler<InplaceEditFinishedEventArgs> InplaceFinished;

		public ActionCommandEditor()
		{
			SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			TabStop = true;
			AddButton(m_ok, "OK", 32, true);
			AddButton(m_cancel, "X", 22, false);
		}

		private void AddButton(Button button, string text, int width, bool ok)
		{
			button.Text = text;
			button.Width = width;
			button.Dock = DockStyle.Right;
			// The keys must keep going to the editor, not to its buttons.
			button.TabStop = false;
			button.Click += delegate { Finish(ok); };
			Controls.Add(button);
		}

		#region Properties
		public CommandAction Command
		{
			get { return m_command; }
			set
			{
				m_command = value;
				m_macro = value != null && IsMacro(value);
				m_dirty = false;
				m_held.Clear();
				Invalidate();
			}
		}

		/// <summary>True once the user has pressed a key, i.e. the command's blocks were changed.</summary>
		public bool Dirty
		{
			get { return m_dirty; }
		}

		public Rectangle EditRectangle
		{
			get { return m_editRectangle; }
			set { m_editRectangle = value; }
		}

		public int CellHeight
		{
			get { return m_cellHeight; }
			set { m_cellHeight = value; }
		}
		#endregion

		#region Keys
		protected override bool IsInputKey(Keys keyData)
		{
			// Every key, Tab, Enter and arrows included, is something the user may want to record.
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.Handled = e.SuppressKeyPress = true;
			Keys key = e.KeyCode;
			// A held key repeats its key-down: record it once.
			if (m_command == null || m_held.Contains(key))
			{
				return;
			}
			if (!m_macro && m_held.Count == 0)
			{
				RemoveKeyBlocks(m_command);
			}
			m_held.Add(key);
			AddKeyBlock(m_command, key, m_macro ? ActionBlock.EnumPlaybackType.D : ActionBlock.EnumPlaybackType.KeyUp);
			m_dirty = true;
			Invalidate();
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			e.Handled = true;
			m_held.Remove(e.KeyCode);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
		}
		#endregion

		private void Finish(bool ok)
		{
			// Raised after the button's click has returned: the handlers close and dispose this editor and its buttons.
			if (IsHandleCreated)
			{
				BeginInvoke(new MethodInvoker(delegate { RaiseFinished(ok); }));
			}
			else
			{
				RaiseFinished(ok);
			}
		}

		private void RaiseFinished(bool ok)
		{
			EventHandler<InplaceEditFinishedEventArgs> handler = InplaceFinished;
			if (handler != null)
			{
				handler(this, new InplaceEditFinishedEventArgs(ok));
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rectangle = ClientRectangle;
			rectangle.Width -= m_ok.Width + m_cancel.Width;
			using (Brush background = new SolidBrush(BackColor))
			{
				DrawData(e.Graphics, rectangle, m_cellHeight > 0 ? m_cellHeight : rectangle.Height, m_command, background);
			}
			if (Focused)
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, rectangle);
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			m_held.Clear();
			Invalidate();
		}

		#region Command data
		/// <summary>
		/// Draws the command's keys as key caps along the first row (height) of the rectangle: joined by "+" for a key
		/// press, by "," for a macro.
		/// </summary>
		public static void DrawData(Graphics graphics, Rectangle rectangle, int height, CommandAction command, Brush background)
		{
			graphics.FillRectangle(background, rectangle);
			if (command == null)
			{
				return;
			}
			height = Math.Min(height, rectangle.Height);
			Font font = SystemFonts.DefaultFont;
			string joint = IsMacro(command) ? "," : "+";
			int capHeight = Math.Max(height - 4, font.Height);
			int x = rectangle.X + 2;
			int y = rectangle.Y + (height - capHeight) / 2;
			foreach (Base child in command)
			{
				ActionBlock block = child as ActionBlock;
				if (block == null || block.BlockType != ActionBlock.EnumBlockType.KeyBlock || x >= rectangle.Right)
				{
					continue;
				}
				if (x > rectangle.X + 2)
				{
					int jointWidth = TextRenderer.MeasureText(joint, font).Width;
					TextRenderer.DrawText(graphics, joint, font, new Rectangle(x, y, jointWidth, capHeight), SystemColors.ControlText, TextFormatFlags.VerticalCenter);
					x += jointWidth;
				}
				string text = KeyName(block);
				Rectangle cap = new Rectangle(x, y, TextRenderer.MeasureText(text, font).Width + 2, capHeight - 1);
				graphics.FillRectangle(SystemBrushes.Control, cap);
				graphics.DrawRectangle(SystemPens.ControlDark, cap);
				TextRenderer.DrawText(graphics, text, font, cap, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				x = cap.Right + 2;
			}
		}

		/// <summary>
		/// A macro is any command that holds a block other than a held-down key (a new macro starts with a marker block).
		/// </summary>
		private static bool IsMacro(CommandAction command)
		{
			foreach (Base child in command)
			{
				ActionBlock block = child as ActionBlock;
				if (block != null && (block.BlockType != ActionBlock.EnumBlockType.KeyBlock || block.PlaybackType != ActionBlock.EnumPlaybackType.KeyUp))
				{
					return true;
				}
			}
			return false;
		}

		private static void RemoveKeyBlocks(CommandAction command)
		{
			List<Base> keys = new List<Base>();
			foreach (Base child in command)
			{
				ActionBlock block = child as ActionBlock;
				if (block != null && block.BlockType == ActionBlock.EnumBlockType.KeyBlock)
				{
					keys.Add(block);
				}
			}
			keys.ForEach(delegate(Base block) { block.Parent = null; });
		}

		/// <summary>
		/// A key of a key press is held while the control is (KeyUp: released with it); a macro key is typed in turn.
		/// </summary>
		internal static ActionBlock AddKeyBlock(CommandAction command, Keys key, ActionBlock.EnumPlaybackType playback)
		{
			ActionBlock block = ActionBlock.CreateNode(command);
			block.BlockType = ActionBlock.EnumBlockType.KeyBlock;
			block.PlaybackType = playback;
			block.Key = key;
			return block;
		}

		internal static string KeyName(ActionBlock block)
		{
			return block.Key.ToString();
		}
		#endregion
	}
}
