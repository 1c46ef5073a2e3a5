/*
 * Lays out a composite cell as an optional header row with child cells stacked below it. Paint,
 * HitTest, HotTrack and Clicked all walk the same layout. Each walk starts at the top rectangle,
 * gives the header its row, narrows the rest by SideGap, and then moves down one child at a time.
 * The right-hand SideGap strip beside the children is filled with the group background.
 * Highlighting, references, shift-button marking and HID lookups are passed down to the children.
 * Subclasses supply HeaderCell and ChildCells, and HeaderCell may be null everywhere.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Zalvazo.Devices;
using Zalvazo.ProfileControl;
using SaiNode.Schema.SD;

namespace Zalvazo.ViewData
{
  public abstract class CellGroup : CellBase
  {
    protected abstract ICell HeaderCell { get; }
    public abstract ReadOnlyCollection<ICell> ChildCells { get; }

    public override bool HasCellMenu { get { return false; } }

    protected CellGroup()
    {
    }

    /// <summary>
    /// Only the setter is overridden. Setting the group's highlight sets every child to the same
    /// value, so they repaint consistently. The header is synced separately inside Paint.
    /// </summary>
    public override bool Highlighted
    {
      set
      {
        base.Highlighted = value;
        foreach ( var cell in ChildCells )
        {
          cell.Highlighted = value;
        }
      }
    }

    public override void PaintHighlighted ( Graphics graphics, Rectangle rectangle )
    {
      base.PaintHighlighted ( graphics, rectangle );

      // First "Paint highlighted" call paints over whole thing
      // Second call just paints the child cells
      if ( Highlighted )
      {
        Paint ( graphics, rectangle, true );
      }
      else
      {
        Highlighted = true;
        Paint ( graphics, rectangle, false );
      }
    }

    /// <summary>
    /// Height in grid units is the header's units plus every child's units. For example, a header
    /// of 1 and children of 2 and 1 give 4.
    /// </summary>
    public override int NCellUnitsHigh
    {
      get
      {
        int y = 0;
        if ( HeaderCell != null ) 
          y += HeaderCell.NCellUnitsHigh;
        foreach ( var cell in ChildCells )
          y += cell.NCellUnitsHigh;
        return y;
      }
    }

    /// <summary>
    /// Setting the rectangle also places each child at the group's full width, stacked below the
    /// header by pixel height. For example, with value.Y = 100, a header Height of 20 and child
    /// heights 20 and 40, the children start at Y 120 and Y 140.
    /// </summary>
    public override Rectangle ControlRectangle
    {
      get
      {
        return base.ControlRectangle;
      }
      set
      {
        base.ControlRectangle = value;
        int y = ( HeaderCell != null ) ? HeaderCell.Height : 0;
        foreach ( CellBase cell in ChildCells )
        {
          cell.ControlRectangle = new Rectangle ( value.X, value.Y + y, value.Width, cell.Height );
          y += cell.Height;
        }
      }
    }

    /// <summary>
    /// Used when there are no children. The whole area is filled, and the header is painted over
    /// the full rectangle without narrowing or grid lines.
    /// </summary>
    private void PaintEmpty ( Graphics graphics, Rectangle rectangle )
    {
      FillRectangle ( graphics, rectangle );
      if ( HeaderCell != null )
        HeaderCell.Paint ( graphics, rectangle );
    }

    /// <summary>
    /// Returns the rectangle where the first child row starts. With a header, that is just below
    /// the header and narrowed by SideGap. Without a header, it is the input rectangle unchanged.
    /// When JustCells is true, the header is not drawn, but the rectangle still advances so the
    /// children line up.
    /// </summary>
    private Rectangle PaintHeaderCell ( Graphics graphics, Rectangle rect, Pen gridPen, bool JustCells )
    {
      if ( HeaderCell != null )
      {
        // Each row is one pixel shorter than its cell height, leaving room for a one-pixel grid
        // line at its bottom.
        rect.Height = HeaderCell.Height - 1;
        if ( !JustCells )
        {
          HeaderCell.Paint ( graphics, rect );
          // When children exist, the line under the header stops SideGap short of the right edge,
          // because the side strip fills that area.
          if ( ChildCells.Count > 0 )
          {
            graphics.DrawLine ( gridPen, rect.Left, rect.Bottom, rect.Right - SideGap, rect.Bottom );
          }
          else
          {
            graphics.DrawLine ( gridPen, rect.Left, rect.Bottom, rect.Right, rect.Bottom );
          }
        }
        rect.Offset ( 0, rect.Height + 1 );
        rect.Width -= SideGap;
      }
      return rect;
    }

    protected override void PaintHot ( Graphics graphics, Rectangle rectangle, bool hot, bool hotButton )
    {
      Paint(graphics, rectangle, false);
    }

    /// <summary>
    /// JustCells repaints only the children, skipping grid lines, the header and the side strip.
    /// PaintHighlighted uses it on calls after the first.
    /// </summary>
    private void Paint ( Graphics graphics, Rectangle rectangle, bool JustCells )
    {
      if ( HeaderCell != null )
      {
        // The header is given the group's highlight state here, because the Highlighted setter
        // only propagates to the children.
        HeaderCell.Highlighted = Highlighted;
      }
      if ( ChildCells.Count < 1 )
      {
        PaintEmpty ( graphics, rectangle );
      }
      else
      {
        using ( var gridPen = new Pen ( SystemColors.WindowFrame ) )
        {
          Rectangle rect = new Rectangle ( );
          rect = PaintHeaderCell ( graphics, rectangle, gridPen, JustCells );
          foreach ( var cell in ChildCells )
          {
            // Each child row is cell.Height - 1 tall plus one grid-line pixel, so the next row
            // begins exactly cell.Height below.
            rect.Height = cell.Height - 1;
            cell.Paint ( graphics, rect );
            if ( !JustCells )
            {
              graphics.DrawLine ( gridPen, rect.Left, rect.Bottom, rect.Right, rect.Bottom );
            }
            rect.Offset ( 0, rect.Height + 1 );
          }

          // The side strip runs from the header's bottom edge to the bottom of the group. For
          // example, with rectangle X = 0, Width = 200 and SideGap = 10, it covers X 190 to 200.
          if ( !JustCells && HeaderCell != null)
          {
            Rectangle r = rectangle;
            r.Y += HeaderCell.Height - 1;
            r.Height -= HeaderCell.Height - 1;
            r.X = r.Right - SideGap;
            r.Width = SideGap;

            graphics.FillRectangle ( CellBackground, r );
            if ( Highlighted )
            {
              HighlightRectangle ( graphics, r );
            }
          }
        }
      }
    }

    /// <summary>
    /// Perform a hit test on the cell
    /// </summary>
    /// <param name="rectangle">Notional rectangle of the cell</param>
    /// <param name="hitTestCells">Object to use for hit test</param>
    /// <returns>True if item is hit</returns>
    public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
    {
      // The header is tested first, and the first hit ends the search. Disabled children are
      // skipped, so they never take a hit.
      Rectangle rect = rectangle;

      // Header cell
      if ( HeaderCell != null )
      {
        rect.Height = HeaderCell.Height - 1;
        if ( HeaderCell.HitTest ( rect, hitTestCells ) )
        {
          return true;
        }
        rect.Offset ( 0, rect.Height + 1 );
        rect.Width -= SideGap;
      }

      // All other cells
      foreach ( ICell cell in ChildCells )
      {
        rect.Height = cell.Height - 1;
        if (!cell.Disabled && cell.HitTest ( rect, hitTestCells ))
        {
          return true;
        }
        rect.Offset(0, cell.Height);
      }
      return false;
    }

    /// <summary>
    /// Unlike Paint, this derives row heights from grid units. A child of n units gets n *
    /// CellHeight + n - 1 pixels. For example, 2 units at CellHeight 20 gives a 41-pixel row, and
    /// the next row starts 42 pixels lower.
    /// </summary>
    public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
    {
      base.HotTrack(graphics, rectangle, token, hot);

      Rectangle rect = rectangle;

      // Header cell
      if ( HeaderCell != null )
      {
        rect.Height = HeaderCell.NCellUnitsHigh * Grid.CellHeight;
        HeaderCell.HotTrack(graphics, rect, token, hot);
        rect.Offset ( 0, rect.Height + 1 );
        rect.Width -= SideGap;
      }

      // All other cells
      foreach ( ICell cell in ChildCells )
      {
        rect.Height = cell.NCellUnitsHigh * Grid.CellHeight + cell.NCellUnitsHigh - 1;
        if (!cell.Disabled)
        {
          cell.HotTrack(graphics, rect, token, hot);
        }
        rect.Offset ( 0, rect.Height + 1 );
      }
    }

    /// <summary>
    /// The header always receives the click. A child receives it only when the click point lies
    /// inside its computed row, using the same unit-based row heights as HotTrack.
    /// </summary>
    public override void Clicked(int positionX, int positionY, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
    {
      Rectangle rect = cellRectangle;

      // Header cell
      if ( HeaderCell != null )
      {
        rect.Height = HeaderCell.NCellUnitsHigh * Grid.CellHeight;
        HeaderCell.Clicked ( positionX, positionY, rect, hitRectangle, parent, e, token );
        rect.Offset ( 0, rect.Height + 1 );
        rect.Width -= SideGap;
      }

      // All other cells
      foreach ( ICell cell in ChildCells )
      {
        rect.Height = cell.NCellUnitsHigh * Grid.CellHeight + cell.NCellUnitsHigh - 1;
        if (rect.Contains(positionX, positionY))
        {
          cell.Clicked ( positionX, positionY, rect, hitRectangle, parent, e, token );
        }
        rect.Offset ( 0, rect.Height + 1  );
      }
    }

    public override void SetReferences(
      Profile profile, 
      ControlList controlList,
      CommandList commandList,
      ShiftList shiftList,
      Shift shift,
      BaseHid templateHid,
      ControlProgrammable thisControl,
      Notifications notify
      )
    {
      base.SetReferences(profile, controlList, commandList, shiftList, shift, templateHid, thisControl, notify);

      // The ReferenceEquals check stops the group from passing references to itself again when a
      // subclass returns the group as its own header. The base call has already handled that case.
      if ( HeaderCell != null && ! ReferenceEquals ( HeaderCell, this ) )
      {
        HeaderCell.SetReferences(profile, controlList, commandList, shiftList, shift, templateHid, thisControl, notify);
      }

      foreach ( var childCell in ChildCells)
      {
        childCell.SetReferences(profile, controlList, commandList, shiftList, shift, templateHid, thisControl, notify);
      }
    }

    public override void MarkAsShiftButton()
    {
      if ( HeaderCell != null)
      {
        HeaderCell.MarkAsShiftButton();
      }
      foreach (var childCell in ChildCells)
      {
        childCell.MarkAsShiftButton();
      }
    }

    /// <summary>
    /// The group's own HID is checked first, then each child's in turn. The header is not
    /// consulted.
    /// </summary>
    public override bool ContainsHid(uint hid)
    {
      if (base.ContainsHid(hid))
      {
        return true;
      }

      foreach (var childCell in ChildCells)
      {
        if (childCell.ContainsHid(hid))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Only the children receive the control reference, not the header or the group itself.
    /// </summary>
    public override void SetCellControlReference(uint hid, HidControl control)
    {
      foreach (var childCell in ChildCells)
      {
        childCell.SetCellControlReference(hid, control);
      }
    }

    public override bool ContainsChildren
    {
      get { return ChildCells.Count > 0; }
    }

    /// <summary>
    /// When the header is a CellControlCollectionHeader, the group borrows its brush so the side
    /// strip matches the header row. Otherwise it uses the CellHeader colour.
    /// </summary>
    protected override Brush CellBackground
    {
      get
      {
        var header = HeaderCell as CellControlCollectionHeader;
        if (header != null)
        {
          return header.BackgroundBrush;
        }
        return SaiPaint.UIColors.CellHeader;
      }
    }

    /// <summary>
    /// By default this does nothing and discards the child. Subclasses that keep a child list
    /// override it.
    /// </summary>
    public virtual void AddChild ( ICell child )
    {
    }


  }
}
