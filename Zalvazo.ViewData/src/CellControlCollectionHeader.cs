/*
 * Draws the title row of a group of controls: a background fill, the template name inset by Gap on
 * each side, and a highlight over the full row. The whole row is one hit region with an arrow
 * cursor. It also makes its background brush public so an enclosing CellGroup can paint matching
 * side strips.
 */
using System.Drawing;
using System.Windows.Forms;


namespace Zalvazo.ViewData
{
  public class CellControlCollectionHeader : CellBase
  {
    public override bool HitTest ( Rectangle rectangle, IHitTestCells hitTestCells )
    {
      return hitTestCells.HitTestRectangle ( rectangle, this, rectangle, (int) CellRegion.All, Cursors.Arrow );
    }

    protected override void PaintHot ( Graphics graphics, Rectangle rectangle, bool hot, bool hotButton )
    {
      // The full rectangle is saved here because the lines below shrink rectangle to the text box,
      // and the highlight must still cover the whole row.
      Rectangle clientRect = rectangle;

      graphics.FillRectangle(CellBackground, rectangle);

      rectangle.Y = rectangle.Top + Gap - 1;
      rectangle.X += Gap;
      rectangle.Height = EditHeight;
      rectangle.Width -= Gap + Gap;

      DrawString ( graphics, rectangle, TemplateName );

      if (Highlighted)
      {
        HighlightRectangle(graphics, clientRect);
      }
    }

    protected override Brush CellBackground
    {
      get
      {
        return SaiPaint.UIColors.CellGroup;
      }
    }

    /// <summary>
    /// Public wrapper over the protected CellBackground, so CellGroup.CellBackground can reuse this
    /// header's brush.
    /// </summary>
    public Brush BackgroundBrush
    {
      get
      {
        return CellBackground;
      }
    }
  }
}
