/*
 * Draws a shift-state column header and turns clicks on it into model edits. Every region's
 * rectangle is worked out from the cell rectangle alone, so the Draw methods, HitTest and Clicked
 * all agree on where each region lies. HitTest registers the whole cell and then each region,
 * tagging each with a CellRegion token. Clicked switches on that token to open an in-place editor,
 * a dialog or a menu, or to delete the shift. Each edit that completes is reported through
 * Notifications.CallDataChanged. All of them read the shift, its lists and Notifications from
 * CellBase.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pr0fileEditorForms;
using SaiInplaceEdit;
using SaiNode;
using SaiNode.Schema.SD;
using SaiPaint;
using Zalvazo.Menu;
using Zalvazo.ProfileControl;

namespace Zalvazo.ViewData
{
	/// <summary>
	/// The regions of a shift-state column header, from the top: the shift name (the delete
	/// button at its right, GrabGap left free before it to grab the header by), the fallback
	/// shift, the shift's own command (menu button at its right) and the selection set, the
	/// buttons that select the shift. The selection set takes the rest of the cell down to its
	/// bottom-right corner, where NewHeaderCell puts its Create button.
	/// </summary>
	public class HeaderCellBase : CellBase
	{
		/// <summary>
		/// Hit tokens; NewHeaderCell repeats these values and adds CreateShift.
		/// </summary>
		protected new enum CellRegion
		{
			None,
			ShiftName,
			DeleteButton,
			Fallback,
			ShiftCommand,
			SelectionSet,
			MenuButton
		};

		/// <summary>
		/// When false, the delete button is neither drawn, nor hit-tested, nor acted on when
		/// clicked.
		/// </summary>
		public bool AllowDelete { get; set; }

		public bool ShowShiftName
		{
			get { return true; }
		}

		/// <summary>
		/// Subtracted from the name row's width; the base returns 0, so its name row stops just
		/// short of the delete button.
		/// </summary>
		protected virtual int GrabGap
		{
			get { return 0; }
		}

		/// <summary>
		/// The cursor over the parts of the header that are no region.
		/// </summary>
		protected virtual Cursor DefaultCursor
		{
			get { return Cursors.Arrow; }
		}

		protected override Brush CellBackground
		{
			get { return UIColors.CellHeader; }
		}

		#region Rectangles
		private static Rectangle RowRectangle(Rectangle cell, int row)
		{
			// Rows stack downward in steps of EditHeight + Gap, inset by Gap on every side. For
			// example, with Gap 2 and EditHeight 20, row 2 starts at cell.Y + 2 + 2 * 22 = cell.Y
			// + 46.
			return new Rectangle(cell.X + Gap, cell.Y + Gap + row * (EditHeight + Gap), cell.Width - Gap - Gap, EditHeight);
		}

		private Rectangle ShiftNameRectangle(Rectangle cell)
		{
			Rectangle rectangle = RowRectangle(cell, 0);
			// The space for the delete button is always taken out, even when AllowDelete is false,
			// so the name never runs under it.
			rectangle.Width -= EditHeight + Gap + this.GrabGap;
			return rectangle;
		}

		protected static Rectangle ShiftDeleteButtonRectangle(Rectangle cell)
		{
			// A square of EditHeight at the top right, on the same line as row 0.
			return new Rectangle(cell.Right - Gap - EditHeight, cell.Y + Gap, EditHeight, EditHeight);
		}

		private static Rectangle FallbackRectangle(Rectangle cell)
		{
			return RowRectangle(cell, 1);
		}

		protected static Rectangle ShiftCommandRectangle(Rectangle cell)
		{
			return RowRectangle(cell, 2);
		}

		protected Rectangle SelectionSetRectangle(Rectangle cell)
		{
			int top = RowRectangle(cell, 3).Top;
			// Unlike the rows, this spans the full cell width and reaches the cell bottom;
			// DrawSelectionSet insets it by Gap before drawing.
			return new Rectangle(cell.X, top, cell.Width, cell.Bottom - top);
		}
		#endregion

		#region Drawing
		private void DrawRow(Graphics graphics, Rectangle rectangle, bool hot, string text, bool wrap = false)
		{
			graphics.FillRectangle(hot ? UIColors.CellLightBrush : this.CellBackground, rectangle);
			if (wrap)
			{
				graphics.DrawString(text, SystemFonts.DefaultFont, SystemBrushes.MenuText, rectangle);
			}
			else
			{
				CellBase.DrawString(graphics, rectangle, text);
			}
			if (hot)
			{
				// Width - 1 and Height - 1 keep the right and bottom edges of the border inside
				// the filled rectangle.
				graphics.DrawRectangle(UIColors.ButtonBorder, rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Height - 1);
			}
		}

		protected void DrawShiftName(Graphics graphics, Rectangle cell, bool hot, string textIfUnnamed)
		{
			// A missing shift and an empty name both show textIfUnnamed.
			string name = (null == this.ShiftState) ? null : this.ShiftState.Name;
			this.DrawRow(graphics, this.ShiftNameRectangle(cell), hot, string.IsNullOrEmpty(name) ? textIfUnnamed : name);
		}

		protected void DrawShiftDeleteButton(Graphics graphics, Rectangle button, bool hot)
		{
			if (this.AllowDelete)
			{
				this.DrawButton(graphics, button, CellBase.DeleteIcon, hot);
			}
		}

		/// <summary>
		/// Shows the fallback shift's name; a shift that falls back to itself has none.
		/// </summary>
		protected void DrawFallback(Graphics graphics, Rectangle cell, bool hot, string textIfNone = null)
		{
			string text = textIfNone ?? Localize.NoFallback;
			// The fallback's name replaces the placeholder only when all three are set,
			// UIShiftFallsBack is true and FindShift finds the fallback.
			if (null != this.ShiftState && null != this.ShiftList && this.UIShiftFallsBack)
			{
				Shift fallback = this.ShiftList.FindShift(this.ShiftState.Fallback);
				if (null != fallback)
				{
					text = fallback.Name;
				}
			}
			this.DrawRow(graphics, FallbackRectangle(cell), hot, text);
		}

		protected void DrawShiftCommand(Graphics graphics, Rectangle cell, bool hot, string textIfNone = null)
		{
			// ShiftCommandGuid is Guid.Empty when the shift has no ShiftCommand child; if
			// FindCommand returns null, textIfNone is shown, or an empty string.
			Command command = ProfileOperations.FindCommand(this.ShiftCommandGuid);
			this.DrawRow(graphics, ShiftCommandRectangle(cell), hot, (null == command) ? (textIfNone ?? string.Empty) : command.Name);
		}

		/// <summary>
		/// The names of the selecting buttons joined by " + ", wrapped over the rows left.
		/// </summary>
		protected void DrawSelectionSet(Graphics graphics, Rectangle cell, bool hot, string textIfNone = null)
		{
			Rectangle rectangle = this.SelectionSetRectangle(cell);
			rectangle.Inflate(-Gap, -Gap);
			List<string> names = new List<string>();
			if (null != this.ShiftState)
			{
				foreach (uint hid in this.ShiftState.SelectionHids)
				{
					names.Add(this.ControlName(hid));
				}
			}
			this.DrawRow(graphics, rectangle, hot, (names.Count > 0) ? string.Join(" + ", names.ToArray()) : (textIfNone ?? string.Empty), true);
		}

		private string ControlName(uint hid)
		{
			NodeControl control = (null == this.ControlList) ? null : this.ControlList.FindControl(hid);
			// A hid with no matching control is shown in lowercase hex; for example, 255 becomes
			// "ff".
			return (null == control) ? hid.ToString("x") : control.Name;
		}

		private Guid ShiftCommandGuid
		{
			get
			{
				ShiftCommand shiftCommand = (null == this.ShiftState) ? null : this.ShiftState.FindChild(ShiftCommand.StaticTag) as ShiftCommand;
				return (null == shiftCommand) ? Guid.Empty : shiftCommand.Command;
			}
		}
		#endregion

		#region Behaviour
		/// <summary>
		/// The whole cell first (token 0, which the grid treats as the plain header), then each
		/// region over it.
		/// </summary>
		public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
		{
			// If the whole-cell test fails, none of the regions are tested.
			if (false == hitTestCells.HitTestRectangle(rectangle, this, rectangle, (int)CellRegion.None, this.DefaultCursor))
			{
				return false;
			}
			hitTestCells.HitTestRectangle(this.ShiftNameRectangle(rectangle), this, rectangle, (int)CellRegion.ShiftName, Cursors.IBeam);
			if (this.AllowDelete)
			{
				hitTestCells.HitTestRectangle(ShiftDeleteButtonRectangle(rectangle), this, rectangle, (int)CellRegion.DeleteButton, Cursors.Arrow);
			}
			hitTestCells.HitTestRectangle(FallbackRectangle(rectangle), this, rectangle, (int)CellRegion.Fallback, Cursors.Hand);
			hitTestCells.HitTestRectangle(ShiftCommandRectangle(rectangle), this, rectangle, (int)CellRegion.ShiftCommand, Cursors.Hand);
			// The menu button sits inside the command row's rectangle; Clicked treats both tokens
			// alike.
			hitTestCells.HitTestRectangle(MenuButtonRectangle(ShiftCommandRectangle(rectangle)), this, rectangle, (int)CellRegion.MenuButton, Cursors.Arrow);
			hitTestCells.HitTestRectangle(this.SelectionSetRectangle(rectangle), this, rectangle, (int)CellRegion.SelectionSet, Cursors.Hand);
			return true;
		}

		public override void Clicked(int positionX, int positionY, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
		{
			// Parent is stored before the null check, so it is set even for a click that is then
			// ignored.
			this.Parent = parent;
			if (null == this.ShiftState)
			{
				return;
			}

			switch ((CellRegion)token)
			{
				case CellRegion.ShiftName:
					InplaceEditShiftName nameEditor = new InplaceEditShiftName(this.Notifications);
					nameEditor.Shift = this.ShiftState;
					ShowInplaceEditor(parent, nameEditor, hitRectangle);
					// The text is selected after the editor is shown, so typing replaces the whole
					// name.
					nameEditor.SelectAll();
					break;
				case CellRegion.Fallback:
					ShowInplaceEditor(parent, new InplaceEditFallbackList(this.ShiftState, this.ShiftList, this.Notifications), hitRectangle);
					break;
				case CellRegion.SelectionSet:
					ShiftButtonsDialog dialog = new ShiftButtonsDialog();
					dialog.ControlList = this.ControlList;
					dialog.Shift = this.ShiftState;
					dialog.ShiftList = this.ShiftList;
					// Only OK reports a change. The dialog is disposed either way, because a form
					// shown with ShowDialog is not disposed when it closes.
					if (dialog.ShowDialog(parent) == DialogResult.OK)
					{
						this.Notifications.CallDataChanged(this.ShiftState);
					}
					dialog.Dispose();
					break;
				case CellRegion.ShiftCommand:
				case CellRegion.MenuButton:
					this.DisplayShiftCommandMenu(parent, positionX, positionY);
					break;
				case CellRegion.DeleteButton:
					if (this.AllowDelete)
					{
						this.DeleteShift();
					}
					break;
			}
		}

		private static void ShowInplaceEditor<T>(Control parent, T editor, Rectangle rectangle) where T : Control, IInplaceEdit
		{
			// Any open in-place editor is closed before this one is registered.
			InplaceEditManager.Instance.Close(false);
			InplaceEditManager.Instance.Register(editor);
			// The editor is added while hidden and is shown only once its Bounds match the hit
			// rectangle.
			editor.Visible = false;
			parent.Controls.Add(editor);
			editor.Bounds = rectangle;
			editor.Visible = true;
			editor.Focus();
		}

		/// <summary>
		/// Do nothing, then every command of the profile; the current one is ticked.
		/// </summary>
		private void DisplayShiftCommandMenu(Control parent, int x, int y)
		{
			Guid current = this.ShiftCommandGuid;
			ColouredMenuStrip menu = new ColouredMenuStrip();
			// Its Guid.Empty matches the value ShiftCommandGuid returns when the shift has no
			// command, so this item is ticked in that case.
			menu.Items.Add(this.ShiftCommandItem(Localize.CommandSupress, Guid.Empty, current));
			menu.Items.Add(new ToolStripSeparator());
			if (null != this.CommandList)
			{
				foreach (Base child in this.CommandList)
				{
					// Only CommandAction children of the list become menu items.
					CommandAction command = child as CommandAction;
					if (null != command)
					{
						menu.Items.Add(this.ShiftCommandItem(command.Name, command.Guid, current));
					}
				}
			}
			menu.Show(parent, x + MenuXAdjust, y);
			menu.AutoClose = true;
		}

		private ToolStripMenuItem ShiftCommandItem(string text, Guid command, Guid current)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text);
			// The click handler reads this Tag back as the command guid to assign.
			item.Tag = command;
			item.Checked = command == current;
			item.Click += new EventHandler(this.Event_ShiftCommand_Click);
			return item;
		}

		private void Event_ShiftCommand_Click(object sender, EventArgs e)
		{
			// The guid passed on is Guid.Empty for the first item.
			this.ShiftState.AssignShiftCommand((Guid)((ToolStripItem)sender).Tag);
			this.Notifications.CallDataChanged(this.ShiftState);
		}

		/// <summary>
		/// Takes the shift out of the profile; the grid drops its column on ShiftStateDeleted.
		/// </summary>
		private void DeleteShift()
		{
			Shift shift = this.ShiftState;
			// Fallbacks are updated after the shift is detached, before any listener hears of the
			// deletion; DataChanged on the list follows DelShift.
			shift.Parent = null;
			ShiftList.UpdateFallbacks(this.ShiftList);
			this.Notifications.CallDelShift(shift);
			this.Notifications.CallDataChanged(this.ShiftList);
		}
		#endregion
	}
}
