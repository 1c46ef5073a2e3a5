/*
 * Acts as the header cell used to build a new shift, and is two cell units high. It paints prompt
 * texts in the name, fallback, selection-set and command areas, plus a create button in the lower
 * right of the selection-set area. Hit testing marks that button with the CreateShift token, and
 * Clicked sends that token to CreateShiftState. CreateShiftState may ask for a name and for
 * non-clashing buttons, then hands a clone of the edited shift to the notifications and resets
 * this cell's ShiftState so it is ready for the next new shift.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pr0fileEditorForms;
using SaiEdit;
using SaiInplaceEdit;
using SaiNode;
using SaiNode.Schema;
using SaiNode.Schema.SD;
using SaiPaint;
using Zalvazo;
using Zalvazo.DeviceSeeds;
using Zalvazo.Menu;

namespace Zalvazo.ViewData
{
	public class NewHeaderCell : HeaderCellBase
	{
		public override int NCellUnitsHigh
		{
			get
			{
				return 2;
			}
		}

		public NewHeaderCell() : base()
		{
			// Unlike other header cells, this one starts with deletion turned off.
			this.AllowDelete = false;
		}

		#region CellBase members
		/// <summary>
		/// Q: What are the sensitive areas of the cell ?
		/// </summary>
		public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
		{
			// The create button is only registered when the base has already accepted the cell.
			if (base.HitTest(rectangle, hitTestCells) == false)
				return false;
			// The result of this call is ignored; the method returns true either way once the base
			// matched.
			hitTestCells.HitTestRectangle(NewHeaderCell.CreateShiftstateButtonRectangle(rectangle), this, rectangle, (int)NewHeaderCell.CellRegion.CreateShift, Cursors.Arrow);
			return true;
		}

		/// <summary>
		/// Paint black on whiteos.
		/// </summary>
		/// <param name="graphics">The graphics canvass.</param>
		/// <param name="rectangle">The drawing area.</param>
		protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
		{
			base.PaintHot(graphics, rectangle, hot, hotButton);
			this.DrawShiftName(graphics, rectangle, hot, Localize.ShiftstateClick2name);
			this.DrawFallback(graphics, rectangle, hot, Localize.ShiftstateClick2SelectFallback);
			this.DrawSelectionSet(graphics, rectangle, false, Localize.ButtonComboClick2SelectButtons);
			this.DrawShiftCommand(graphics, rectangle, false, Localize.ShiftsateClick2AddCommand);
			// The button sits inside the selection-set area and is always painted cold here;
			// HotTrack repaints it hot.
			CellBase.DrawButton(graphics, 
				NewHeaderCell.CreateShiftstateButtonRectangle(this.SelectionSetRectangle(rectangle)), 
				Localize.ShiftstateCreate, false);
		}

		/// <summary>
		/// Draw the cell HOT.
		/// </summary>
		/// <param name="graphics">The graphics canvass.</param>
		/// <param name="rectangle">The drawing area.</param>
		/// <param name="token">An identification of sub-sections.</param>
		/// <param name="hot">State of the cell.</param>
		public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
		{
			base.HotTrack(graphics, rectangle, token, hot);

			GraphicsPage page = new GraphicsPage(graphics, rectangle);

			if (false == page.StartPaint())
			{
				return;	
			}

			CellRegion region = (CellRegion) token;

			switch (region)
			{
				case CellRegion.ShiftName: 
					this.DrawShiftName(page.graphics, page.rectangle, hot, Localize.ShiftstateClick2name);
					break;
				case CellRegion.Fallback: 
					this.DrawFallback(page.graphics, page.rectangle, hot, Localize.ShiftstateClick2SelectFallback);
					break;
				case CellRegion.ShiftCommand: 
					this.DrawShiftCommand(page.graphics, page.rectangle, hot, Localize.ShiftsateClick2AddCommand);
					break;
				// Both regions repaint the selection set and the button together because the
				// button overlaps that area; the button shows hot only when CreateShift itself is
				// the tracked region.
				case CellRegion.SelectionSet:
				case CellRegion.CreateShift:
					this.DrawSelectionSet(page.graphics, page.rectangle, hot, Localize.ButtonComboClick2SelectButtons);
					CellBase.DrawButton(page.graphics, 
						NewHeaderCell.CreateShiftstateButtonRectangle(this.SelectionSetRectangle(page.rectangle)), 
						Localize.ShiftstateCreate, region == CellRegion.CreateShift ? hot : false);
					break;
			}

			// When the region goes cold, the whole command area is redrawn, which covers up the
			// hot menu button.
			if(region == CellRegion.MenuButton || region == CellRegion.ShiftCommand)
			{
				if (hot == true)
				{
					this.DrawMenuButton(page.graphics, 
						MenuButtonRectangle(ShiftCommandRectangle(page.rectangle)), 
						UIColors.CellLightBrush, region == CellRegion.MenuButton, hot);
				}
				else
				{
					this.DrawShiftCommand(page.graphics, page.rectangle, hot, Localize.ShiftsateClick2AddCommand);
				}
			}

			page.FinishPaint();
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// Create shiftstate button.
		/// </summary>
		/// <param name="rectangle">The parent area.</param>
		/// <returns>The shiftstate button.</returns>
		private static Rectangle CreateShiftstateButtonRectangle(Rectangle rectangle)
		{
			// Size is the text width plus EditHeight and two Gaps, by EditHeight plus two Gaps,
			// placed one Gap in from the right and bottom edges. For example, text 60 wide,
			// EditHeight 20 and Gap 4 give 88 by 28; in a rectangle of (0,0,300,100) that lands at
			// (208,68).
			Size size = TextRenderer.MeasureText(Localize.ShiftstateCreate, SystemFonts.DefaultFont);
			size = new Size(size.Width + CellBase.EditHeight + CellBase.Gap + CellBase.Gap, CellBase.EditHeight + CellBase.Gap + CellBase.Gap);
			rectangle = new Rectangle(
				new Point(rectangle.X + rectangle.Width - size.Width - CellBase.Gap, rectangle.Y + rectangle.Height - size.Height - CellBase.Gap), size);
			return rectangle;
		}

		/// <summary>
		/// Enumeration of sub-sections.
		/// </summary>
		protected enum CellRegion
		{
			/// <summary>
			/// Values travel as int tokens through hit testing and are cast back in Clicked and
			/// HotTrack, so reordering them changes what each token means; CreateShift is 7.
			/// </summary>
			None,
			ShiftName,
			DeleteButton,
			Fallback,
			ShiftCommand,
			SelectionSet,
			MenuButton,
			CreateShift

		};
		#endregion

		#region Behaviour
		/// <summary>
		/// We click.
		/// </summary>
		/// <param name="positionX">The horizontal position.</param>
		/// <param name="positionY">The vertical position.</param>
		/// <param name="cellRectangle">The cell area.</param>
		/// <param name="hitRectangle">The area that was hit.</param>
		/// <param name="parent">The parent control.</param>
		/// <param name="e">Properties of event.</param>
		/// <param name="token">Defines context.</param>
		public override void Clicked(int positionX, int positionY, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
		{
			CellRegion region = (CellRegion) token;

			// Only the create button is handled here; every other region goes to the base
			// behaviour.
			if (region == CellRegion.CreateShift)
			{
				this.CreateShiftState(parent);
				return;
			}
			base.Clicked (positionX, positionY, cellRectangle, hitRectangle, parent, e, token);
		}

		/// <summary>
		/// Create a new shiftstate.
		/// </summary>
		/// <param name="parent">Our form.</param>
		public void CreateShiftState(IWin32Window parent)
		{
			// Any open in-place edit is closed before the dialogs can open.
			InplaceEditManager.Instance.Close(false);

			if (this.ShiftState == null
				|| this.ShiftList == null)
				return;


			// A shift with no name must be named first; cancelling the dialog leaves everything
			// unchanged.
			if (string.IsNullOrEmpty(this.ShiftState.Name) == true)
			{
				NameShiftDialog nameDialog = new NameShiftDialog();

				nameDialog.Shift = this.ShiftState;
				nameDialog.Text = Localize.ShiftstateCreate;

				if (nameDialog.ShowDialog(parent) != DialogResult.OK)
					return;
			}

			// A clash with another shift's selection set means the user has to pick buttons again;
			// cancelling aborts the creation.
			Shift clash = this.ShiftList.ClashesWithSelectionSet(this.ShiftState);

			if (clash != null)
			{
				ShiftButtonsDialog dialog = new ShiftButtonsDialog();

				dialog.ControlList = this.ControlList;
				dialog.Shift = this.ShiftState;
				dialog.ShiftList = this.ShiftList;

				if (dialog.ShowDialog(parent) != DialogResult.OK)
					return;
			}

			// The clone is taken before the reset below, so it is the object passed to
			// CallNewShift and CallDataChanged, while this cell's ShiftState goes back to a blank
			// template with a fresh Guid.
			Shift oldShift = this.ShiftState.Clone(this.ShiftList) as Shift;
			this.ShiftState.Name = string.Empty;
			this.ShiftState.Guid = Guid.NewGuid();
			this.ShiftState.Fallback = this.ShiftState.Guid;	//<-- assume commandless until selected
			this.ShiftState.AssignShiftCommand(Guid.Empty);
			
			if (this.ShiftList != null
				&& this.ShiftList.NChildren > 0)
			{
				Guid fallback = this.ShiftState.Fallback;

				if (fallback != Guid.Empty
					&& fallback != this.ShiftState.Guid)
				{
					Shift shift = this.ShiftList.FindShift(fallback);
					if (shift == null)
					{
						this.ShiftState.Fallback = Guid.Empty;
					}
				}
			}

			SelectionSet oldSelectionSet = this.ShiftState.FindChild(SelectionSet.StaticTag) as SelectionSet;

			if (oldSelectionSet != null)
			{
				// Children are collected first and detached in a second pass, so the selection set
				// is not changed while ForEach walks it.
				List<Base> removelist = new List<Base>();

				oldSelectionSet.ForEach(delegate(Base child) { removelist.Add(child); });
				removelist.ForEach(delegate(Base child) { child.Parent = null; });
			}

			this.Notifications.CallNewShift(oldShift);
			this.Notifications.CallDataChanged(oldShift);
		}
		#endregion
	}
}
