/*
 * The context menu every cell shows: a ContextMenuStrip (so it can also be a ToolStripMenuItem's
 * DropDown) drawn in the grid's header colour.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Zalvazo.Menu
{
	public class ColouredMenuStrip : ContextMenuStrip
	{
		public ColouredMenuStrip()
		{
			this.Renderer = new ToolStripProfessionalRenderer(new MenuColours());
		}

		private class MenuColours : ProfessionalColorTable
		{
			public override Color ToolStripDropDownBackground
			{
				get { return Color.White; }
			}

			public override Color ImageMarginGradientBegin
			{
				get { return SaiPaint.UIColors.CellHeaderColor; }
			}

			public override Color ImageMarginGradientMiddle
			{
				get { return SaiPaint.UIColors.CellHeaderColor; }
			}

			public override Color ImageMarginGradientEnd
			{
				get { return SaiPaint.UIColors.CellHeaderColor; }
			}
		}
	}
}
