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
	/// In-place editor of a key-press or macro command, whose one block holds the keys: the keys pressed while the
	/// editor has the focus become that block's keys. A key press is one chord (pressing again after letting go
	/// replaces it); a macro (a new one starts with a Joy block played D) gets each new key appended in turn.
	/// OK and X end the edit.
	/// </summary>
	public class ActionCommandEditor : Control
	{
		private CommandAction m_command;
		private ActionBlock m_block;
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
			// The keys must keep going to the editor, not to its buttons.
			button.TabStop = false;
			button.Click += delegate { InplaceEditFinishedEventArgs.RaiseLater(this, InplaceFinished, ok); };
			Controls.Add(button);
		}

		#region Properties
		public CommandAction Command
		{
			get { return m_command; }
			set
			{
				m_command = value;
				m_block = value == null ? null : value.FindChild(ActionBlock.StaticTag) as ActionBlock;
				m_macro = IsMacro(m_block);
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

		/// <summary>Where the name editor opens after this one; unset (a new macro), over this editor.</summary>
		public Rectangle EditRectangle
		{
			get { return m_editRectangle.IsEmpty ? Bounds : m_editRectangle; }
			set { m_editRectangle = value; }
		}

		public int CellHeight
		{
			get { return m_cellHeight; }
			set { m_cellHeight = value; PerformLayout(); }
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
			if (m_block == null)
			{
				m_block = ActionBlock.CreateNode(m_command);
				m_block.PlaybackType = ActionBlock.EnumPlaybackType.KeyUp;
			}
			// Recorded keys make it a key block; a macro keeps its playback type, which tells it from a key press.
			m_block.BlockType = ActionBlock.EnumBlockType.KeyBlock;
			m_block.Keys = (m_macro || m_held.Count > 0) && m_block.Keys.Length > 0 ? m_block.Keys + KeyJoint + key : key.ToString();
			m_held.Add(key);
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

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			// OK and X sit at the right end of the first row.
			int height = m_cellHeight > 0 ? Math.Min(m_cellHeight, Height) : Height;
			m_cancel.Bounds = new Rectangle(Width - m_cancel.Width, 0, m_cancel.Width, height);
			m_ok.Bounds = new Rectangle(m_cancel.Left - m_ok.Width, 0, m_ok.Width, height);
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
		/// <summary>The keys of a block are written as Keys names joined by this.</summary>
		internal const char KeyJoint = '+';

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
			// Caps of one size whatever the row, centred in it.
			int capHeight = Math.Min(Math.Max(height - 4, font.Height), font.Height + 8);
			int x = rectangle.X + 2;
			int y = rectangle.Y + (height - capHeight) / 2;
			foreach (Base child in command)
			{
				ActionBlock block = child as ActionBlock;
				if (block == null || block.Keys.Length == 0)
				{
					continue;
				}
				string joint = IsMacro(block) ? "," : "+";
				foreach (string key in block.Keys.Split(KeyJoint))
				{
					if (x >= rectangle.Right)
					{
						return;
					}
					if (x > rectangle.X + 2)
					{
						int jointWidth = TextRenderer.MeasureText(joint, font).Width;
						TextRenderer.DrawText(graphics, joint, font, new Rectangle(x, y, jointWidth, capHeight), SystemColors.ControlText, TextFormatFlags.VerticalCenter);
						x += jointWidth;
					}
					Rectangle cap = new Rectangle(x, y, TextRenderer.MeasureText(key, font).Width + 2, capHeight - 1);
					graphics.FillRectangle(SystemBrushes.Control, cap);
					graphics.DrawRectangle(SystemPens.ControlDark, cap);
					TextRenderer.DrawText(graphics, key, font, cap, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
					x = cap.Right + 2;
				}
			}
		}

		/// <summary>Keys played in turn rather than held together: a Joy block, or keys played D.</summary>
		internal static bool IsMacro(ActionBlock block)
		{
			return block != null && (block.BlockType != ActionBlock.EnumBlockType.KeyBlock || block.PlaybackType != ActionBlock.EnumPlaybackType.KeyUp);
		}
		#endregion
	}
}
