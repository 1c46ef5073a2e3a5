/*
 * Draws and edits one band of a hat control: a position icon, the template name with " = command",
 * the action data, and a menu button. HitTest splits the cell into menu, name and data regions and
 * passes the region on as the token. Clicked and HotTrack switch on that token. For a fallback
 * control, the command is looked up in the matching band of the role's programming instead of this
 * band. Painting always finds the command by the band value through ProfileOperations.FindCommand.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zalvazo.Menu;
using Zalvazo.ProfileControl;
using SaiNode.Schema.SD;

namespace Zalvazo.ViewData
{
  /// <summary>
  /// View for a whole input control assignment
  /// </summary>
  public sealed class Hatband : CellBase
  {
    private readonly ControlHat   m_hat;

    public Hatband(ControlHat hat, Band band)
    {
      m_hat = hat;
      BandData = band;
    }

    protected override Brush CellBackground
    {
      get
      {
        return SaiPaint.UIColors.CellBackground;
      }
    }

    public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
    {
      // Regions are tested from most specific to least: menu button, name, data, then the whole
      // cell. Name and data show edit cursors only when the role is not Fallback.
      if (hitTestCells.HitTestRectangle ( MenuButtonRectangle ( rectangle ), this, rectangle, (int) CellRegion.MenuButton, Cursors.Arrow ) )
      {
        return true;
      }
      if (hitTestCells.HitTestRectangle ( AssignmentDescriptionRectangle (rectangle), this, rectangle, (int) CellRegion.Name, CellControl.RoleType != PersistRole.EnumRoleType.Fallback ? Cursors.IBeam : Cursors.Arrow ) )
      {
        return true;
      }
      if (hitTestCells.HitTestRectangle ( AssignmentDataRectangle (rectangle), this, rectangle, (int) CellRegion.CommandData, CellControl.RoleType != PersistRole.EnumRoleType.Fallback ? Cursors.Hand : Cursors.Arrow ) )
      {
        return true;
      }
      if (PersistRole.EnumRoleType.Unprogrammed == CellControl.RoleType || AssignedCommand(BandData.Value) == null)
      {
        if (hitTestCells.HitTestRectangle(rectangle, this, rectangle, (int)CellRegion.All, Cursors.Arrow))
        {
          return true;
        }
      }
      return hitTestCells.HitTestRectangle ( rectangle, this, rectangle, (int) CellRegion.All, Cursors.Arrow );
    }

    public override void Clicked(
      int positionX, 
      int positionY, 
      Rectangle cellRectangle, 
      Rectangle hitRectangle, 
      Control parent, 
      MouseEventArgs e, 
      int token)
    {
      Parent = parent;
      var region = (CellRegion) token;

      // Get assignment data
      var band = BandData;

      // A right click opens the command menu in any region. Any button other than left or right is
      // ignored.
      if (e.Button == MouseButtons.Right)
      {
        DisplayCommandMenu(parent, positionX, positionY, cellRectangle);
        return;
      }
      if (e.Button != MouseButtons.Left)
      {
        return;
      }

      // Get command
      Command assignment = null;
      // Only Programmed and Fallback roles can be edited. Any other role returns here without
      // action.
      if (CellControl.RoleType == PersistRole.EnumRoleType.Programmed)
      {
        assignment = AssignedCommand(BandData.Value);
      }
      // For a fallback control look for the fall through band
      else if (CellControl.RoleType == PersistRole.EnumRoleType.Fallback)
      {
        // Find the fallback band, if any
        band = GetFallbackBand();
        if ( band == null )
        {
          return;
        }

        var command = AssignedGuid(band.Value);
        if (command != Guid.Empty)
        {
          assignment = ProfileOperations.FindCommand(command);
        }
      }
      else return;

      var actionAssignment = assignment as CommandAction;

      switch (region)
      {
        case CellRegion.MenuButton:
          DisplayCommandMenu(parent, positionX, positionY, cellRectangle);
          break;
        case CellRegion.Name:
          // When no command is assigned yet, clicking the name opens the command editor rather
          // than the name editor, so there is something to name.
          if (assignment != null)
          {
            EditCommand(actionAssignment, cellRectangle, band, EditFlags.Name);
          }
          else
          {
            EditCommand(actionAssignment, cellRectangle, band, EditFlags.Command);
          }
          break;
        case CellRegion.All:
        case CellRegion.CommandData:
          EditCommand(actionAssignment, cellRectangle, band, EditFlags.Command);
          break;
      }
    }

    /// <summary>
    /// Returns the band in the role programming's Bands whose Value matches this band's Value. It
    /// returns null when the role is not Fallback, when there is no role programming, or when no
    /// band matches.
    /// </summary>
    private Band GetFallbackBand()
    {
      Band fallBackBand = null;

      if (CellControl.RoleType == PersistRole.EnumRoleType.Fallback)
      {
        var fallbackControl = CellControl.RoleProgramming;
        if (null != fallbackControl)
        {
          // Find the fallback band, if any
          var bands = fallbackControl.FindChild(Bands.StaticTag) as Bands;
          foreach (Band band in bands)
          {
            if (band.Value == BandData.Value)
            {
              fallBackBand = band;
              break;
            }
          }
        }
      }
      return fallBackBand;
    }

    public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
    {
      base.HotTrack(graphics, rectangle, token, hot);
      // If StartPaint fails, nothing is drawn and FinishPaint is not called.
      var page = new GraphicsPage(graphics, rectangle);

      if (!page.StartPaint())
      {
        return;
      }

      var region = (CellRegion) token;
      var roleType = m_hat.RoleType;
      var assignment = AssignedGuid(BandData.Value);

      var command = ProfileOperations.FindCommand(assignment);
      if ( region == CellRegion.Name )
      {
        PaintBandAssignment(page.graphics, AssignmentDescriptionRectangle(page.rectangle), roleType, assignment, command);
      }
      // The data area is redrawn when it is the hot region, and also whenever hot is false, so the
      // dimming mask is put back when the pointer leaves.
      if ( region == CellRegion.CommandData || !hot )
      {
        PaintAssignmentData(page.graphics, AssignmentDataRectangle(page.rectangle), command, hot);
      }
      // Only Programmed bands get a menu button drawn. It is drawn pressed when the pointer is
      // over that region.
      if ( roleType == PersistRole.EnumRoleType.Programmed)
      {
        DrawMenuButton ( page.graphics, MenuButtonRectangle( page.rectangle ), CellBackground, hot && region == CellRegion.MenuButton, hot);
      }
      page.FinishPaint();
    }

    /// <summary>
    /// Display the command menu which allows the user to create or edit a 
    /// command.
    /// On Selection of the menu, depending on how it terminates will launch
    /// either a new command dialog box or an edit command dialog box.
    /// </summary>
    /// <param name="parent">parent control</param>
    /// <param name="rect">rectangle that describes the button</param>
    private void DisplayCommandMenu(Control parent, int x, int y, Rectangle rect)
    {
      Parent = parent;
      ColouredMenuStrip contextMenuStrip = new ColouredMenuStrip();

      var guid = BandData.Command;

      // An edit option is requested only for a Programmed control whose band has no command guid.
      bool editMenuOption = ( PersistRole.EnumRoleType.Programmed == CellControl.RoleType && Guid.Empty == guid );

      var me=new MenuItemEventArgs(BandData, rect);
      contextMenuStrip = GetStandardMenu(contextMenuStrip, guid, me, editMenuOption, BandData);

      // For a fallback control, the same strip is passed in again, so entries for the fallback
      // band are added alongside those for this band.
      if (CellControl.RoleType == PersistRole.EnumRoleType.Fallback)
      {
        Band fallBand = GetFallbackBand();
        me = new MenuItemEventArgs(fallBand, rect);
        contextMenuStrip = GetStandardMenu(contextMenuStrip, guid, me, editMenuOption, fallBand);
      }

      // GetStandardMenu may return null, and then nothing is shown. Otherwise the menu opens at
      // the click point shifted by MenuXAdjust and MenuYAdjust.
      if (contextMenuStrip != null)
      {
        x += MenuXAdjust;
        y += MenuYAdjust;
        contextMenuStrip.Show(parent, x, y);
        contextMenuStrip.Focus();
        contextMenuStrip.AutoClose = true;
      }
    }

    /// <summary>
    /// A fallback control is switched to Programmed before the base assign handler runs, so the
    /// assignment applies to this control's own programming.
    /// </summary>
    private void OnAssignCommandClick(object sender, EventArgs e)
    {
      if ( CellControl.RoleType == PersistRole.EnumRoleType.Fallback )
      {
        CellControl.RoleType = PersistRole.EnumRoleType.Programmed;
      }
      base.OnAssignCommandClick(sender, e);
    }

    protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
    {
      var isHighlighted = false;

      base.PaintHot(graphics, rectangle, hot, hotButton);

      // Get band assignment
      var roleType = m_hat.RoleType;

      var assignmentGuid = AssignedGuid ( BandData.Value );
      var assignment = ProfileOperations.FindCommand(assignmentGuid);

      PaintBandAssignment(graphics, AssignmentDescriptionRectangle(rectangle), roleType, assignmentGuid, assignment);

      PaintAssignmentData(graphics, AssignmentDataRectangle(rectangle), assignment, hot);

      // Need to also highlight the HID as well? If yes effect whole thing
      if (Highlighted && HidControl != null && BandData.Value == HidControl.Value)
      {
        isHighlighted = true;
      }

      // Cover whole area with highlight brush
      if (isHighlighted)
      {
        graphics.FillRectangle(SaiPaint.UIColors.BandHighlight, rectangle);
      }
    }

    /// <summary>
    /// Paint the band assignment description
    /// </summary>
    /// <param name="graphics">Graphics context</param>
    /// <param name="rectangle">Band assignment description to paint in</param>
    private void PaintBandAssignment ( Graphics graphics, Rectangle rectangle, PersistRole.EnumRoleType role, Guid assignedGuid, Command assignmedCommand )
    {
      // Draw name
      var name = TemplateName;

      FillRectangle(graphics, rectangle);
      DrawString ( graphics, rectangle, name );

      // Draw icon
      int nameWidth = System.Windows.Forms.TextRenderer.MeasureText(name, SystemFonts.DefaultFont).Width;
      rectangle.Offset ( nameWidth, 0 );
      rectangle.Width -= nameWidth;
      DrawPositionIcon ( graphics, rectangle );

      rectangle.Offset ( 12, 0 );
      rectangle.Width -= 12;

      // Fallback and Programmed both draw " = name", and only when a guid is assigned. Every other
      // role draws just the name and icon.
      switch (role)
      {
        // Just draw equals sign and command name if not a guid
        case PersistRole.EnumRoleType.Fallback:
          if (Guid.Empty != assignedGuid)
          {
            DrawCommandName(graphics, rectangle, assignmedCommand);
          }
          break;
        // Generate equals sign, and command name
        case PersistRole.EnumRoleType.Programmed:
          if (Guid.Empty != assignedGuid)
          {
            DrawCommandName(graphics, rectangle, assignmedCommand);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Return a fully drawn cell of assignment data
    /// </summary>
    /// <param name="graphics">Graphics context</param>
    private void PaintAssignmentData(Graphics graphics, Rectangle rectangle, Command assignment, bool hot)
    {
      var actionAssignment = assignment as CommandAction;

      // The clip is narrowed to the data rectangle while the action editor draws, so its output
      // cannot spill into neighbouring regions. The old clip is restored in finally.
      if ( actionAssignment != null)
      {
        var oldClip = graphics.Clip;
        Region newClip = null;
        try
        {
          newClip = new Region(rectangle);
          graphics.Clip = newClip;
          SaiEdit.ActionCommandEditor.DrawData(graphics, rectangle, rectangle.Height, actionAssignment, CellBackground);
        }
        finally
        {
          if (newClip != null)
          {
            graphics.Clip = oldClip;
            newClip.Dispose();
          }
          oldClip.Dispose();
        }
      }
      else
      {
        graphics.FillRectangle(CellBackground, rectangle);
      }

      // Put a mask over it if it is not the current hot rectangle.
      // If we are under an undefined band create surround
      if (!hot)
      {
        graphics.FillRectangle( ControlRoleFallback ? SaiPaint.UIColors.WindowBlendBrush : SaiPaint.UIColors.WindowBlendBrushLess, rectangle);
      }
      if (!hot)
      {
        graphics.FillRectangle ( SaiPaint.UIColors.WindowBlendBrushLess, rectangle);
      }
    }

    /// <summary>
    /// Draw the icon for the band position
    /// </summary>
    /// <param name="graphics">Graphics context to use to draw</param>
    /// <param name="rectangle">Rectangle to draw into</param>
    private void DrawPositionIcon(Graphics graphics, Rectangle rectangle)
    {
      rectangle.Width = PosIcon.Width;
      rectangle.Height = PosIcon.Height;

      graphics.DrawIconUnstretched ( PosIcon, rectangle );
    }

    /// <summary>
    /// The " = " prefix is always drawn. The command name is appended only when the command exists
    /// and has a non-empty name.
    /// </summary>
    private static void DrawCommandName(Graphics graphics, Rectangle rectangle, Command command)
    {
      var name = " = ";
      if ( command != null && ! String.IsNullOrEmpty(command.Name) )
      {
        name += command.Name;
      }
      DrawString ( graphics, rectangle, name );
    }

    private Icon PosIcon
    {
      get
      {
        // Values 1 to 8 map to the compass positions starting at north and going clockwise. Value
        // 0 and any value outside 0 to 8 fall to the default case and show the centre icon.
        switch (BandData.Value)
        {
          default:
          case 0:
            return PositionCenterIcon;
          case 1:
            return PositionNIcon;
          case 2:
            return PositionNEIcon;
          case 3:
            return PositionEIcon;
          case 4:
            return PositionSEIcon;
          case 5:
            return PositionSIcon;
          case 6:
            return PositionSWIcon;
          case 7:
            return PositionWIcon;
          case 8:
            return PositionNWIcon;
        }
      }
    }
  }
}
