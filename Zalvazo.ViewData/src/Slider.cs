/*
 * A concrete CellGroup whose children are added through AddChild and whose header is set by
 * SetHeaderCell. Until the header is set it stays null, and CellGroup handles that.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Zalvazo.ViewData
{
  public class Slider : CellGroup
  {
    private List<ICell> m_childCells = new List<ICell>();
    private CellControlCollectionHeader m_headerCell;
 
    public void SetHeaderCell(CellControlCollectionHeader headerCell)
    {
      m_headerCell = headerCell;
    }

    /// <summary>
    /// This fixes the background at CellHeader, replacing CellGroup's choice of brush derived from
    /// the header.
    /// </summary>
    protected override Brush CellBackground
    {
      get
      {
        return SaiPaint.UIColors.CellHeader;
      }
    }

    public override void AddChild(ICell child)
    {
      m_childCells.Add(child);
    }
    protected override ICell HeaderCell
    {
      get { return m_headerCell; }
    }

    /// <summary>
    /// Each read wraps the live list in a new read-only view, so later AddChild calls show through
    /// it.
    /// </summary>
    public override ReadOnlyCollection<ICell> ChildCells
    {
      get { return new ReadOnlyCollection<ICell> ( m_childCells ); }
    }

  }
}
