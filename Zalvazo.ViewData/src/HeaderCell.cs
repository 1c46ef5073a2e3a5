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
	/// <summary>
	/// We sub-class each of the cell types.
	/// </summary>
	public class HeaderCell : HeaderCellBase
	{
		/// <summary>
		/// We work with the notion of assigning an available shift.
		/// </summary>
		/// <value>The shift.</value>
		public virtual Shift Shift
		{
			get { return this.ShiftState; }
		}

		/// <summary>
		/// We consume two rows.
		/// </summary>
		/// <value>The H.</value>
		public override int NCellUnitsHigh
		{
			get { return 2; }
		}

		#region CellBase members
		/// <summary>
		/// Paints the hot.
		/// </summary>
		/// <param name="graphics">the drawing canvass.</param>
		/// <param name="rectangle">The rectangle.</param>
		/// <param name="hot">if set to <c>true</c> [hot].</param>
		protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
		{
			base.PaintHot(graphics, rectangle, hot, hotButton);
			this.DrawShiftName(graphics, rectangle, hot, Localize.ShiftstateUnnamed);
			this.DrawShiftDeleteButton(graphics, HeaderCell.ShiftDeleteButtonRectangle(rectangle), hot);
			this.DrawFallback(graphics, rectangle, hot);
			this.DrawSelectionSet(graphics, rectangle, false);
			this.DrawShiftCommand(graphics, rectangle, false);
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
					this.DrawShiftName(page.graphics, page.rectangle, hot, Localize.ShiftstateUnnamed);
					break;
				case CellRegion.Fallback: 
					this.DrawFallback(page.graphics, page.rectangle, hot);
					break;
				case CellRegion.SelectionSet: 
					this.DrawSelectionSet(page.graphics, page.rectangle, hot);
					break;
				case CellRegion.ShiftCommand:
					this.DrawShiftCommand(page.graphics, page.rectangle, hot);
					break;
				case CellRegion.DeleteButton:
					this.DrawShiftDeleteButton(page.graphics, HeaderCell.ShiftDeleteButtonRectangle(page.rectangle), hot);
					break;
			}

			if (region == CellRegion.MenuButton || region == CellRegion.ShiftCommand)
			{
				if (hot == true)
				{
					this.DrawMenuButton(page.graphics, 
						MenuButtonRectangle(ShiftCommandRectangle(page.rectangle)), 
						UIColors.CellLightBrush, region == CellRegion.MenuButton, hot);
				}
				else
				{
					this.DrawShiftCommand(page.graphics, page.rectangle, hot);
				}
			}

			page.FinishPaint();
		}
		#endregion

		#region HeaderCellBase members
		/// <summary>
		/// Gap between "+" and "-" 
		/// </summary>
		protected override int GrabGap
		{
			get { return 56; }
		}

		protected override Cursor DefaultCursor
		{
			get { return Cursors.SizeWE; }
		}
		#endregion
	}
}
