/*
 * The grid's palette. One static class in the global namespace SaiPaint, which every cell reaches
 * either through `using SaiPaint;` or as SaiPaint.UIColors. The blend and highlight brushes are
 * translucent because they are painted over text already drawn.
 */
using System.Drawing;

namespace SaiPaint
{
	public static class UIColors
	{
		public static readonly Color CellFrame = Color.FromArgb(160, 160, 160);
		public static readonly Color ButtonDark = Color.FromArgb(200, 200, 200);
		public static readonly Color ButtonLight = Color.FromArgb(248, 248, 248);
		public static readonly Color CellHeaderColor = Color.FromArgb(225, 230, 240);

		public static readonly Pen ButtonBorder = new Pen(SystemColors.Highlight);
		// Washes an unhot button out a little.
		public static readonly Brush ButtonHighlight = new SolidBrush(Color.FromArgb(64, Color.White));

		public static readonly Brush CellBackground = new SolidBrush(Color.White);
		public static readonly Brush CellLightBrush = new SolidBrush(Color.FromArgb(245, 247, 250));
		public static readonly Brush CellHighlight = new SolidBrush(Color.FromArgb(64, SystemColors.Highlight));
		public static readonly Brush CellHeader = new SolidBrush(CellHeaderColor);
		public static readonly Brush CellGroup = new SolidBrush(Color.FromArgb(235, 235, 225));
		public static readonly Brush ShiftButton = new SolidBrush(Color.FromArgb(230, 230, 230));
		public static readonly Brush BandHighlight = new SolidBrush(Color.FromArgb(96, Color.Orange));

		// Masks over data that is not hot; the stronger one marks data inherited by fallback.
		public static readonly Brush WindowBlendBrush = new SolidBrush(Color.FromArgb(128, Color.White));
		public static readonly Brush WindowBlendBrushLess = new SolidBrush(Color.FromArgb(64, Color.White));
	}
}
