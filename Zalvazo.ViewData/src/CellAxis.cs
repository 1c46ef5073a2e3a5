/*
 * A grid cell that draws and edits how one axis control is assigned in a profile. Each member
 * first works out an effective control: CellControl.RoleProgramming when it is non-null, otherwise
 * CellControl itself. It then switches on that control's RoleType: Programmed draws bands,
 * Directional draws up and down command rows, and MouseX and MouseY draw a sensitivity slider.
 * HitTest turns the cursor into a CellRegion token, and the grid hands that token back to Clicked
 * and HotTrack, which open menus, sliders, inline command editors or the band editor. Role changes
 * made from the axis menu go through the handlers built in the constructor, which update the
 * control, invalidate Parent and broadcast a ScrollToControl request.
 */
using System;
using System.Collections.Generic;
using SaiNode;
using Schema = SaiNode.Schema.SD;
using System.Drawing;
using System.Windows.Forms;
using SaiEdit;
using SaiInplaceEdit;
using SaiEdit.Utils;
using SaiPaint;
using Zalvazo.Menu;
using Zalvazo.ProfileControl;


namespace Zalvazo.ViewData
{
	/// <summary>
	/// Cell that contains the actual Axis drawing stuff
	/// </summary>
	public sealed class CellAxis : CellBase
	{
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public CellAxis()
		{
			// The five handlers are created once and kept in fields, so each rebuilt axis menu
			// attaches the same delegate instances. Clicked also calls m_editBandsClicked
			// directly.
			m_mouseX = new EventHandler(Event_MouseX_Click);
			m_mouseY = new EventHandler(Event_MouseY_Click);
            m_bandsClicked = new EventHandler(Event_Bands_Click);
			m_directionalClick = new EventHandler(Event_Directional_Click);
			m_editBandsClicked = new EventHandler(EditBands_Click);
		}

		/// <summary>
		/// Each value is cast to int and passed to HitTestRectangle as the token. Clicked and
		/// HotTrack cast the int back, so every value must stay distinct.
		/// </summary>
		private enum CellRegion
		{
			All					= 0,
			MenuButton			= 1,
			Name				= 2,
			UpMenuButton		= 4,
			UpName				= 5,
			UpData				= 6,
			DownMenuButton		= 7,
			DownName			= 8,
			DownData			= 9,
            EditBandsButton     = 10,
            Data                = 11,
            BandMenuButton      = 12,
            Data1               = 13,
		}

		#endregion Constructors

		#region Overrides

		/// <summary>
		/// Get the background brush appropriate for the control
		/// </summary>			
		protected override Brush CellBackground
		{
			get
			{
				// This header brush also fills the band strip, the side gaps and the slider
				// backgrounds, so those parts match the header colour.
				return UIColors.CellHeader;
			}
		}

		/// <summary>
		/// Paint only the header region
		/// </summary>
		/// <param name="graphics">Graphics from Paint</param>
		/// <param name="rectangle">Bounds of this cell</param>
		public override void PaintHighlighted(Graphics graphics, Rectangle rectangle)
		{
			// On the first highlighted paint, the cell sets Highlighted and does a full Paint.
			// Later calls only repaint the bands, and only for the Programmed role.
			base.PaintHighlighted(graphics, rectangle);

			if(!Highlighted)
			{
				// This line is used to draw only when necessary
				Highlighted = true;

				Paint(graphics, rectangle);
			}
			else
			{
				Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;

				if(uiControl == null)
				{
					uiControl = CellControl;
				}

				// This passes JustBands as true, so DrawBands skips drawing when the band under
				// the live input value is the same as on the last call.
				bool isBands				= Schema.PersistRole.EnumRoleType.Programmed == uiControl.RoleType;
			
				if(isBands)
				{
					DrawBands(graphics, rectangle, uiControl, 0, false, true);
				}
			}
		}
		
		/// <summary>
		/// display height
		/// </summary>
		public override int NCellUnitsHigh
		{
			get
			{
				// per control height
				int unitsHigh = this.NCellUnitsHigh2;
				
				// m_grid stays null until SetExternalHeightReference is called. For example, if
				// the role gives 3 units and the grid reports 4 for this Index, the cell is 4
				// units high.
				if (m_grid != null)
				{
					// per cell height
					int cellUnitsHigh = m_grid.AxisNCellUnitsHigh(this.Index);
					if(cellUnitsHigh > unitsHigh)
						// prevail
						unitsHigh = cellUnitsHigh;
				}
				
				return unitsHigh;
			}
		}
		
		/// <summary>
		/// Get the number of units high individual to this instance
		/// </summary>
		public int NCellUnitsHigh2
		{
			get
			{
				// Every role other than Programmed (4 units) and Directional (3 units) falls
				// through and keeps a height of 1 unit.
				int unitsHigh = 1;
				
				Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;

				if(uiControl == null)
				{
					uiControl = CellControl;
				}

				switch(uiControl.RoleType)
				{
					case Schema.PersistRole.EnumRoleType.Programmed:
						unitsHigh = 4;
						break;

					case Schema.PersistRole.EnumRoleType.Directional:
						unitsHigh = 3;
						break;
				}
				
				return unitsHigh;
			}
		}

		/// <summary>
		/// Paint stuff without any highlight
		/// </summary>
		/// <param name="graphics">Graphics from Paint</param>
		/// <param name="rectangle">Bounds of this Cell</param>
		/// <param name="hot">Indicates if this cell is so hot, it might melt, dude</param>
		/// <param name="hotButton">Indicates if the mouse is over the menu button</param>
		protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
		{
			// The base is always called with hot and hotButton set to false, and this override
			// ignores its own hot arguments. Hot drawing happens only in HotTrack.
			base.PaintHot(graphics, rectangle, false, false);

			// Height - 1 keeps the drawing one pixel short of the full cell height.
			rectangle.Height			= Height - 1;

			Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;
	
			// DrawHeader resolves the effective control by itself, so it can run before the null
			// check below.
			DrawHeader(graphics, HeaderRectangle(rectangle), 0, false);

			if(uiControl == null)
			{
				uiControl = CellControl;
			}

			switch(uiControl.RoleType)
			{
				case Schema.PersistRole.EnumRoleType.Programmed:
					DrawBands(graphics, rectangle, uiControl, 0, false);
					break;

				case Schema.PersistRole.EnumRoleType.Directional:
					DrawDirections(graphics, rectangle, uiControl, 0, false);
					break;
			}

			bool isBands			= Schema.PersistRole.EnumRoleType.Programmed == uiControl.RoleType;
			
			// Band roles draw their own highlight frame inside DrawBands, so the frame is drawn
			// here only for the other roles.
			if(!isBands && Highlighted)
			{
				HighlightRectangle(graphics, rectangle);
			}

			// The fallback icon is drawn last so that it sits on top of the bands or the direction
			// rows.
			if(IsFallingBack(CellControl.RoleType))
			{
				DrawFallbackIcon(graphics, rectangle);
			}
		}

		/// <summary>
		/// Hit Test
		/// </summary>
		/// <param name="rectangle">Cell bounds</param>
		/// <param name="hitTestCells">Methods to support hit testing in the grid</param>
		/// <returns></returns>
		public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
		{
			Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;
			// BandData is cleared at the start of every hit test. A band from an earlier position
			// therefore never survives once the cursor leaves the band area.
			BandData			= null;

			if(uiControl == null)
			{
				uiControl = CellControl;
			}
			
			// The main menu button is tested before any role-specific area, so it wins where the
			// areas overlap.
			if(hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle), this, rectangle, (int) CellRegion.MenuButton, Cursors.Arrow))
			{
				return true;
			}

			switch(uiControl.RoleType)
			{
				case Schema.PersistRole.EnumRoleType.MouseX:
				case Schema.PersistRole.EnumRoleType.MouseY:
		
					// For mouse roles, only the slider area beside the Sensitivity label reports
					// Name. Clicked relies on this when it opens the slider.
					if(hitTestCells.HitTestRectangle(MouseSliderRectangle(rectangle), this, rectangle, (int) CellRegion.Name, Cursors.Hand))
					{
						return true;
					}
					break;

				case Schema.PersistRole.EnumRoleType.Programmed:

					// In Fallback, the bands come from the fallback programming rather than from
					// BandsData.
					Schema.Bands bands		= BandsData;

					Schema.ControlAxis axisControl = uiControl as Schema.ControlAxis;

					// Data is the default token for the band area. The code below can swap it for
					// Name.
					int token			= (int) CellRegion.Data;
					
					if(CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
					{
						if(uiControl != null)
						{
							bands			= uiControl.FindChild(Schema.Bands.StaticTag) as Schema.Bands;
						}
					}

					// The band is chosen from the cursor's Y inside BandsRectangle, which leaves
					// out the header row. Orientation decides which end of the area holds the low
					// values.
					BandData			= BandedEditor.BandFromY(BandsRectangle(rectangle), bands, hitTestCells.CursorPosition.Y, axisControl.Orientation);
					
					if(BandData != null)
					{
						// menu rectangle
						Rectangle bandDataRect		= GetRectangleForBand(BandsRectangle(rectangle), BandData, bands);

						// Each band has its own menu button, placed at the top of that band's
						// rectangle.
						if(hitTestCells.HitTestRectangle(MenuButtonRectangle(bandDataRect), this, rectangle, (int) CellRegion.BandMenuButton, Cursors.Arrow))
						{
							return true;
						}

						// When the cursor first reaches a band that differs from the previous hit
						// test, this test reports Name. m_lastHitTestBand then records that band,
						// so the next test over the same band reports Data.
						if(m_lastHitTestBand != BandData)
						{
							token			= (int) CellRegion.Name;
						}

						m_lastHitTestBand	= BandData;
					}

					if(hitTestCells.HitTestRectangle(BandsRectangle(rectangle), this, rectangle, token, Cursors.Hand))
					{
						return true;
					}

					// The Edit Bands button is active only when the cell is not falling back.
					if(!IsFallingBack(CellControl.RoleType))
					{
						if(hitTestCells.HitTestRectangle(EditBandsButtonRectangle(rectangle), this, rectangle, (int) CellRegion.EditBandsButton, Cursors.Hand))
						{
							return true;
						}
					}

					break;

				// The tests run in order: the up row's menu button, its name, the sensitivity
				// area, the rest of the up row, and then the same for the down row. An earlier
				// rectangle takes any point it shares with a later one.
				case Schema.PersistRole.EnumRoleType.Directional:
					
					if(hitTestCells.HitTestRectangle(MenuButtonRectangle(UpRectangle(rectangle)), this, rectangle, (int) CellRegion.UpMenuButton, Cursors.Arrow))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(AssignmentDescriptionRectangle(UpRectangle(rectangle)), this, rectangle, (int) CellRegion.UpName, Cursors.IBeam))
					{
						return true;
					}

					// The sensitivity slider shares the Name token with mouse roles. In Fallback,
					// the arrow cursor is used instead of the hand.
					if(hitTestCells.HitTestRectangle(AssignmentDataRectangle(rectangle), this, rectangle, (int) CellRegion.Name, CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback ? Cursors.Arrow : Cursors.Hand))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(UpRectangle(rectangle), this, rectangle, (int) CellRegion.UpData, Cursors.Hand))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(MenuButtonRectangle(DownRectangle(rectangle)), this, rectangle, (int) CellRegion.DownMenuButton, Cursors.Arrow))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(AssignmentDescriptionRectangle(DownRectangle(rectangle)), this, rectangle, (int) CellRegion.DownName, Cursors.IBeam))
					{
						return true;
					}

					if(hitTestCells.HitTestRectangle(DownRectangle(rectangle), this, rectangle, (int) CellRegion.DownData, Cursors.Hand))
					{
						return true;
					}
					break;
			}

			// Any other point in the cell reports All, so this override returns whatever
			// HitTestRectangle reports for the whole cell.
			return hitTestCells.HitTestRectangle(rectangle, this, rectangle, (int) CellRegion.All, Cursors.Arrow);
		}

		/// <summary>
		/// Subregion of the Cell was clicked, do something about it
		/// </summary>
		/// <param name="positionX">X part of cursor position for Mouse Parameters drop down menu</param>
		/// <param name="positionY">Y part of cursor position for Mouse Parameters drop down menu</param>
		/// <param name="cellRectangle">Outermost rectangle of the cell</param>
		/// <param name="hitRectangle">Region that was hit</param>
		/// <param name="parent">Parent control</param>
		/// <param name="e">Mouse event, indicates mouse button information</param>
		/// <param name="token">User Data, contains subregion information</param>
		public override void Clicked(int positionX, int positionY, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
		{
			// Parent is stored because the menu handlers later invalidate it, and EditBands_Click
			// adds the band editor to its Controls.
			Parent						= parent;

			// This may be null. Each branch below that needs a control falls back to CellControl
			// by itself.
			Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;

			// A right click only opens context menus. The band menu is opened from the Data token
			// after the switch.
			if(MouseButtons.Right == e.Button) // CONTEXT
			{
				switch((CellRegion) token)
				{
					case CellRegion.MenuButton:
					case CellRegion.All:
					{
						DisplayAxisMenu(parent, positionX, positionY, cellRectangle);
						break;
					}

					case CellRegion.UpMenuButton:
					case CellRegion.UpName:
					case CellRegion.UpData:
					{
						// The direction menus are placed with e.X and e.Y, while the axis menu
						// uses positionX and positionY.
						DisplayDirectionMenu(parent, e.X, e.Y, UpRectangle(cellRectangle), true);
						break;
					}

					case CellRegion.DownMenuButton:
					case CellRegion.DownName:
					case CellRegion.DownData:
					{
						DisplayDirectionMenu(parent, e.X, e.Y, DownRectangle(cellRectangle), false);
						break;
					}
				}

				if(token == (int) CellRegion.Data)
				{
					DisplayBandMenu(parent, positionX, positionY, hitRectangle);
				}
			}
			else if(e.Button == MouseButtons.Left)
			{
				switch((CellRegion) token)
				{
					case CellRegion.MenuButton:
					{
						DisplayAxisMenu(parent, positionX, positionY, cellRectangle);
						break;
					}

					case CellRegion.Name:
					{
						// A Name token can come from either a mouse-slider area or a directional
						// sensitivity area. The click opens a slider only if it falls inside
						// MouseSliderRectangle.
						Rectangle mouseRectangle			= MouseSliderRectangle(cellRectangle);

						if(mouseRectangle.Contains(e.X, e.Y))
						{
							if(uiControl == null)
							{
								uiControl = CellControl;
							}

							if(Schema.PersistRole.EnumRoleType.MouseX == uiControl.RoleType || Schema.PersistRole.EnumRoleType.MouseY == uiControl.RoleType)
							{
								Schema.SensitivityNode mouse	= null;

								if(Schema.PersistRole.EnumRoleType.MouseX == uiControl.RoleType)
								{
									// The MouseX and MouseY child nodes are both read as
									// SensitivityNode, so one slider type serves both axes.
									mouse						= uiControl.FindChild(Schema.MouseX.StaticTag) as Schema.SensitivityNode;
								}
								else if(Schema.PersistRole.EnumRoleType.MouseY == uiControl.RoleType)
								{
									mouse						= uiControl.FindChild(Schema.MouseY.StaticTag) as Schema.SensitivityNode;
								}

								if(mouse != null)
								{
									// The slider range 1 to 30 matches the one
									// PaintMouseAxisSensitivitySlider draws, so the editor sits
									// over the painted slider with the same scale.
									AxisSensitivitySlider axisSlider	= new AxisSensitivitySlider(
										parent, 
										mouseRectangle,
										1,
										30,
										mouse,
										CellBackground);
									axisSlider.InplaceFinished	+= new EventHandler<InplaceEditFinishedEventArgs>(OnDataChanged);
								}
							}
							else if(Schema.PersistRole.EnumRoleType.Directional == uiControl.RoleType)
							{
								Schema.Directional direction	= uiControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;

								// In Fallback, the directional sensitivity that gets edited
								// belongs to the fallback programming.
								if(CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
								{
									direction					= GetFallbackDirectional();
								}

								if(direction != null)
								{
									// Directional sensitivity uses the range 1 to 60, the same as
									// PaintDirectionalSensitivitySlider.
									DirectionalSensitivitySlider dirSlider	= new DirectionalSensitivitySlider(
										parent, 
										mouseRectangle, 
										1, 
										60, 
										direction,
										CellBackground);
									dirSlider.InplaceFinished	+= new EventHandler<InplaceEditFinishedEventArgs>(OnDataChanged);
								}
							}
						}
						break;
					}
					case CellRegion.UpMenuButton:
					{
						DisplayDirectionMenu(parent, e.X, e.Y, UpRectangle(cellRectangle), true);
						break;
					}
					case CellRegion.UpName:
					{
						// If the up command exists, its name is edited. Otherwise the
						// command-choice editor opens for that row.
						if(!EditDirectionalCommandName(UpRectangle(cellRectangle), true))
						{
							EditDirectionalData(UpRectangle(cellRectangle), true);
						}
						break;
					}
					case CellRegion.UpData:
					{
						EditDirectionalData(UpRectangle(cellRectangle), true);
						break;
					}
					case CellRegion.DownMenuButton:
					{
						DisplayDirectionMenu(parent, e.X, e.Y, DownRectangle(cellRectangle), false);
						break;
					}
					case CellRegion.DownName:
					{
						if(!EditDirectionalCommandName(DownRectangle(cellRectangle), false))
						{
							EditDirectionalData(DownRectangle(cellRectangle), false);
						}
						break;						
					}
					case CellRegion.DownData:
					{
						EditDirectionalData(DownRectangle(cellRectangle), false);
						break;
					}
					case CellRegion.EditBandsButton:
					{
						// Runs the edit-bands handler directly, with a new menu item as the
						// sender.
						m_editBandsClicked(new ToolStripMenuItem(), new EventArgs());
						break;
					}
                    case CellRegion.BandMenuButton:
                        {
                            // flag indicating where we're in the bands list
                            Rectangle rectangle         = BandsRectangle(cellRectangle);
                            DisplayBandMenu(parent, positionX, positionY, rectangle);
                            break;
                        }
				}
				
                // In Fallback, band editing uses the bands of the fallback programming instead of
                // BandsData.
                SaiNode.Schema.SD.Bands workingBands = BandsData;
                if (CellControl.RoleType == SaiNode.Schema.SD.PersistRole.EnumRoleType.Fallback && uiControl != null)
                {
                    workingBands = uiControl.FindChild(SaiNode.Schema.SD.Bands.StaticTag) as SaiNode.Schema.SD.Bands;
                }


                // Band command editing happens only for a left click on a Data token while the
                // role is Programmed or Fallback.
                if (((int)CellRegion.Data == token) && ((Schema.PersistRole.EnumRoleType.Programmed == CellControl.RoleType) || (Schema.PersistRole.EnumRoleType.Fallback == CellControl.RoleType)))
                {
                    Schema.ControlAxis axisControl = CellControl as Schema.ControlAxis;

                    // hitRectangle is the BandsRectangle that HitTest registered for the Data
                    // token, so this Y lookup matches the one done during hit testing.
                    Schema.Band workingBand = BandedEditor.BandFromY(hitRectangle, workingBands, e.Y, axisControl.Orientation);
                    if (null != workingBand)
                    {
                        Schema.Command cand = ProfileOperations.FindCommand(workingBand.Command);
                        Schema.CommandAction action = cand as Schema.CommandAction;

                        // The editor is one cell high and sits 2 pixels below the top of the band.
                        Rectangle editRectangle = GetEditRectangleForBand(hitRectangle, workingBand, workingBands);

                        CellBase.EditFlags flags = CellBase.EditFlags.Command;

                        // A click in the top EditHeight pixels of an existing action edits its
                        // name. Anything lower edits the command. For example, with
                        // editRectangle.Y at 40 and EditHeight at 16, Y = 50 edits the name and Y
                        // = 60 edits the command.
                        if ((null != action) && e.Y < editRectangle.Y + EditHeight)
                        {
                            flags = CellBase.EditFlags.Name;
                        }
                        EditCommand(action, editRectangle, workingBand, flags);
                    }
                }
			}
		}

		/// <summary>
		/// Draw highlighting when the cursor is over the cell
		/// </summary>
		/// <param name="graphics">Graphics from Paint</param>
		/// <param name="token">What part of me is so hot, it will melt your Assignment Control</param>
		/// <param name="rectangle">The whole shebang</param>
		/// <param name="hot">Whether or not the damn assignment control is so hot it will melt</param>
		public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
		{
			base.HotTrack(graphics, rectangle, token, hot);

			// All hot drawing goes to page.graphics and page.rectangle between StartPaint and
			// FinishPaint. If StartPaint returns false, nothing is drawn.
			GraphicsPage page			= new GraphicsPage(graphics, rectangle);

			if(!page.StartPaint())
			{
				return;
			}
			// Anal check the current property
			Schema.ControlProgrammable uiControl	= CellControl.RoleProgramming;
			CellRegion region			= (CellRegion) token;

			bool fill					= true;
			
			rectangle.Height			= Height - 1;

			if(uiControl == null)
			{
				uiControl				= CellControl;
			}
			
			// The direction rows redraw themselves with the token. While the cursor is in either
			// row, the main menu button is left alone.
			if(Schema.PersistRole.EnumRoleType.Directional == uiControl.RoleType)
			{
				DrawDirections(page.graphics, page.rectangle, uiControl, token, hot);

				switch(region)
				{
					case CellRegion.UpMenuButton:
					case CellRegion.UpName:
					case CellRegion.UpData:
					case CellRegion.DownMenuButton:
					case CellRegion.DownName:
					case CellRegion.DownData:
						fill			= false;
						break;

					default:
						break;
				}
			}

			// the bands are another can of worms altogether
			if(Schema.PersistRole.EnumRoleType.Programmed == uiControl.RoleType)
			{
				// Band tokens repaint the bands and the band menu button. The button is placed on
				// BandData, which the last HitTest set.
				if(CellRegion.Data == region || CellRegion.Name == region || CellRegion.BandMenuButton == region)
				{
					Schema.Bands bands		= BandsData;
				
					if(CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
					{
						if(uiControl != null)
						{
							bands			= uiControl.FindChild(Schema.Bands.StaticTag) as Schema.Bands;
						}
					}
					
					DrawBands(page.graphics, page.rectangle, uiControl, token, hot);
					// menu
					Rectangle bandsRect		= BandsRectangle(page.rectangle);
					// If BandData is null, GetRectangleForBand returns bandsRect unchanged, so the
					// button is drawn at the top of the bands area.
					Rectangle dataRect		= GetRectangleForBand(bandsRect, BandData, bands);
					DrawMenuButton(page.graphics, MenuButtonRectangle(dataRect), SystemBrushes.Window, CellRegion.BandMenuButton == region, hot);

					if(IsFallingBack(CellControl.RoleType))
					{
						DrawFallbackIcon(page.graphics, page.rectangle);
					}
					fill					= false;
				}
				else
				{
					// Outside the band tokens, the Edit Bands button is drawn in its hot state
					// while the cell is hot, and is cleared to the background otherwise.
					if(!IsFallingBack(CellControl.RoleType))
					{
						if(hot)
						{
							PaintEditBandsButton(page.graphics, EditBandsButtonRectangle(page.rectangle), CellRegion.EditBandsButton == region);
						}
						else
						{
							FillRectangle(page.graphics, EditBandsButtonRectangle(page.rectangle));
						}
					}
				}
			}

			// fill is false only when a direction row or band area has drawn its own menu button.
			// Otherwise the main menu button is redrawn here.
			if(fill)
			{
				if(hot)
				{
					DrawMenuButton(page.graphics, MenuButtonRectangle(page.rectangle), CellBackground, hot && (int) CellRegion.MenuButton == token, hot);
				}
				else
				{
					DrawMenuButton(page.graphics, MenuButtonRectangle(page.rectangle), CellBackground, false, false);
				}
			}
			
			page.FinishPaint();
		}
		#endregion Overrides

		#region Protected Utils

		private Rectangle BandsRectangle(Rectangle rectangle)
		{
			// This removes one row's share of the height from the top. For example, with Height
			// 100 and 4 units, (100 - 4) / 4 = 24, so the area starts 24 pixels down and is 24
			// pixels shorter. The division is integer division.
			int extraHeight				= (rectangle.Height - NCellUnitsHigh) / NCellUnitsHigh;

			rectangle.Y					+= extraHeight;
			rectangle.Height			-= extraHeight;

			return rectangle;
		}

		private Rectangle EditBandsButtonRectangle(Rectangle rectangle)
		{
			// The button text is measured with the default font so the button can be sized around
			// it.
			Size size					= TextRenderer.MeasureText(Pr0fileEditorForms.Localize.EditBands, SystemFonts.DefaultFont);

			rectangle					= AssignmentDataRectangle(rectangle);

			// The button is as wide as the text plus EditHeight and two gaps, and EditHeight plus
			// two gaps high. It is centred in the assignment data area.
			size						= new Size(size.Width + EditHeight + Gap + Gap, EditHeight + Gap + Gap);
			rectangle					= new Rectangle(new Point(rectangle.X + (rectangle.Width - size.Width) / 2, rectangle.Y + (rectangle.Height - size.Height) / 2), size);

			return rectangle;
		}

		private static Rectangle UpRectangle(Rectangle rectangle)
		{
			int fullCellHeight			= Grid.CellHeight;

			// The up row starts one grid cell plus one pixel below the top. It is one cell high
			// and narrowed by SideGap on the right.
			rectangle.Y					+= fullCellHeight + 1;
			rectangle.Height			= fullCellHeight;
			rectangle.Width				-= SideGap;
			return rectangle;
		}

		private static Rectangle DownRectangle(Rectangle rectangle)
		{
			int fullCellHeight			= Grid.CellHeight;
			// The space left after the header row and two separator pixels is halved, and the down
			// row is pushed down by that amount. For example, with height 60 and CellHeight 20,
			// extra = (60 - 22) / 2 = 19, so Y moves by 20 + 1 + 19 + 1 = 41.
			int extraHeight				= (rectangle.Height - (fullCellHeight + 2)) / 2;

			rectangle.Y					+= fullCellHeight + 1 + extraHeight + 1;
			rectangle.Height			= fullCellHeight;
			rectangle.Width				-= SideGap;
			return rectangle;
		}

		private Rectangle MouseSliderRectangle(Rectangle rectangle)
		{
			// This uses the same label-width offset and 2-pixel right margin as the two
			// Paint*SensitivitySlider methods, so a click lands on the slider as drawn.
			int width					= TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width;
			rectangle					= AssignmentDataRectangle(rectangle);
			rectangle.X					+= width;
			rectangle.Width				-= width + 2;
			return rectangle;
		}

		private void DrawHeader(Graphics graphics, Rectangle rectangle, int token, bool hot)
		{
			CellRegion region			= (CellRegion) token;
			// The header is cleared with CellBackground first, because the text and slider below
			// do not paint their whole area.
			graphics.FillRectangle(CellBackground, rectangle);

			Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;

			if(uiControl == null)
			{
				uiControl = CellControl;
			}

			PaintAxisAssignment(graphics, rectangle, uiControl);

			switch(uiControl.RoleType)
			{
				case Schema.PersistRole.EnumRoleType.MouseX:
				case Schema.PersistRole.EnumRoleType.MouseY:
					// The slider is drawn hot only when the hot token is Name.
					PaintMouseAxisSensitivitySlider(graphics, AssignmentDataRectangle(rectangle), uiControl, CellRegion.Name == region && hot);
					break;

				case Schema.PersistRole.EnumRoleType.Directional:
					PaintDirectionalSensitivitySlider(graphics, AssignmentDataRectangle(rectangle), uiControl, CellRegion.Name == region && hot);
					break;
			}
		}

		private void PaintAxisAssignment(Graphics graphics, Rectangle rectangle, Schema.ControlProgrammable assignmentControl)
		{
			Rectangle nameRectangle		= AssignmentDescriptionRectangle(rectangle);			
						
			FillRectangle(graphics, nameRectangle);

			// The label is TemplateName plus " = " and the role name. Fallback, Unprogrammed and
			// any role not listed keep the plain template name.
			string nameText				= TemplateName;

			if(assignmentControl != null)
			{
				switch(assignmentControl.RoleType)
				{
					case Schema.PersistRole.EnumRoleType.Fallback:
					
						break;

					case Schema.PersistRole.EnumRoleType.Programmed:
						nameText				+= " = " + Pr0fileEditorForms.Localize.Bands;
						break;

					case Schema.PersistRole.EnumRoleType.Directional:
						nameText				+= " = " + Pr0fileEditorForms.Localize.DirectionalAxis;
						break;

					case Schema.PersistRole.EnumRoleType.MouseX:
						nameText				+= " = " + Pr0fileEditorForms.Localize.MouseX;
						break;

					case Schema.PersistRole.EnumRoleType.MouseY:
						nameText				+= " = " + Pr0fileEditorForms.Localize.MouseY;
						break;
				}
			}

			DrawString(graphics, nameRectangle, nameText);			
		}

		private void PaintDirectionalSensitivitySlider(Graphics graphics, Rectangle rectangle, Schema.ControlProgrammable assignmentControl, bool hot)
		{
			// Nothing is drawn if the control has no Directional child.
			Schema.Directional direction = assignmentControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;
			if(direction != null)
			{
				DrawString(graphics, rectangle, Pr0fileEditorForms.Localize.Sensitivity);
				int width				= TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width;
				rectangle.X				+= width;
				rectangle.Width			-= width + 2;
				// Sensitivity is cast to int and drawn on a 1 to 60 scale in the space to the
				// right of the label.
				DirectionalSensitivitySlider.Draw(graphics, rectangle, 1, 60, (int) direction.Sensitivity, hot, CellBackground);
			}
		}

		private void PaintMouseAxisSensitivitySlider(Graphics graphics, Rectangle rectangle, Schema.ControlProgrammable assignmentControl, bool hot)
		{
			// Reads the MouseX child for the MouseX role and the MouseY child for every other
			// role.
			Schema.SensitivityNode mouse = assignmentControl.FindChild(Schema.PersistRole.EnumRoleType.MouseX == assignmentControl.RoleType ? Schema.MouseX.StaticTag : Schema.MouseY.StaticTag) as Schema.SensitivityNode;
			if(mouse != null)
			{
				DrawString(graphics, rectangle, Pr0fileEditorForms.Localize.Sensitivity);
				int width				= TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width;
				rectangle.X				+= width;
				rectangle.Width			-= width + 2;
				// Mouse sensitivity uses a 1 to 30 scale, the same one Clicked gives
				// AxisSensitivitySlider.
				AxisSensitivitySlider.Draw(graphics, rectangle, 1, 30, (int) mouse.Sensitivity, hot, CellBackground);
			}
		}

		private static void PaintEditBandsButton(Graphics graphics, Rectangle rectangle, bool hot)
		{
			DrawButton(graphics, rectangle, Pr0fileEditorForms.Localize.EditBands, hot);
		}

        private void DrawBands(Graphics graphics, Rectangle rectangle, Schema.ControlProgrammable assignmentControl, int token, bool hot)
		{
			// JustBands is false, so the bands, the highlight frame and the side strip are all
			// drawn.
			DrawBands(graphics, rectangle, assignmentControl, token, hot, false);
		}

		private void DrawBands(Graphics graphics, Rectangle rectangle, Schema.ControlProgrammable assignmentControl, int token, bool hot, bool JustBands)
		{
			Schema.ControlAxis axisControl = assignmentControl as Schema.ControlAxis;
			// If the control has no Bands child, nothing is drawn. Not even the background is
			// filled.
			Schema.Bands bands		= assignmentControl.FindChild(Schema.Bands.StaticTag) as Schema.Bands;

			if(null == bands)
			{
				// peace
				return;
			}

			if(axisControl != null)
			{
				// Clipping keeps band drawing inside the cell. ResetClip at the end clears the
				// clip entirely.
				graphics.SetClip(rectangle);	
				
				rectangle.Width			-= SideGap;
				int position			= 0;
				Schema.Band foundBand	= null;

				// If no band's Value reaches the position, the first child is kept as the current
				// band.
				foundBand		= bands.GetChild(0) as Schema.Band;

				bool redraw		= true;

				if(null != HidControl)
				{
					// The live HID value is turned into a whole percentage. For example, Value 512
					// and Max 1023 give 50.04, which becomes 50; with bands at 33, 67 and 100, the
					// first band with Value >= 50 is 67. Without a HidControl the position is 0,
					// which selects the first band.
					position			= (int) ((((float) HidControl.Value) / ((float) HidControl.Max)) * 100);
				}

				foreach(Schema.Band band in bands)
				{
					if(position <= band.Value)
					{
						foundBand		= band;
						break;
					}
				}

				if(foundBand == m_lastBand)
				{
					// Drawing is skipped only when JustBands is true and the current band has not
					// changed since the last call.
					redraw			= false;
				}

				if(redraw || !JustBands)
				{
					// The live position is passed to DrawData only while the cell is highlighted
					// and a HID control exists.
					if(null != HidControl && Highlighted)
					{
                        BandedEditor.DrawData(graphics, rectangle, CellHeight, CellBackground, SystemColors.Control, CommandList, TemplateNodeControl, assignmentControl, bands, axisControl.Orientation, SystemBrushes.Window, SystemColors.Window, false, false, 6, hot, Schema.PersistRole.EnumRoleType.Fallback == CellControl.RoleType, position);
					}
					else
					{
                        BandedEditor.DrawData(graphics, rectangle, Grid.CellHeight, CellBackground, SystemColors.Control, CommandList, TemplateNodeControl, assignmentControl, bands, axisControl.Orientation, SystemBrushes.Window, SystemColors.Window, false, false, 6, hot, Schema.PersistRole.EnumRoleType.Fallback == CellControl.RoleType);
					}

					// draw region around highlighted band

					if(Highlighted && !JustBands)
					{
                        HighlightRectangle(graphics, new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width + SideGap, CellHeight));
					}
				}

				// The current band is recorded even when drawing was skipped, so the next
				// JustBands call compares against it.
				m_lastBand				= foundBand;

				// now the icon part, no hot tracking
				rectangle.X				+= rectangle.Width;
				rectangle.Width			= SideGap;
                rectangle.Y             += CellHeight;
                rectangle.Height        -= CellHeight;

				if(!JustBands)
				{
					graphics.FillRectangle(CellBackground, rectangle);
	
					if(Highlighted)
					{
						HighlightRectangle(graphics, rectangle);
					}
				}
				graphics.ResetClip();
			}
			else
			{
				// A control that is not a ControlAxis only has its background filled.
				graphics.FillRectangle(CellBackground, rectangle);
			}			
		}
		private void DrawDirections(Graphics graphics, Rectangle rectangle, Schema.ControlProgrammable assignmentControl, int token, bool hot)
		{
			if(assignmentControl != null)
			{
				Schema.Directional directionalControl		= assignmentControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;
				CellRegion region		= (CellRegion) token;

				if(directionalControl != null)
				{
					// Each row gets a separator line just above it, a background, the template
					// name with an up or down icon and its command name, and the command data. The
					// menu button is drawn only while the token is in that row.
					using(Pen pen = new Pen(SystemBrushes.WindowFrame))
					{
						Rectangle upRectangle			= UpRectangle(rectangle);
						
						graphics.DrawLine(pen, upRectangle.Left, upRectangle.Top - 1, upRectangle.Right, upRectangle.Top - 1);
						
						graphics.FillRectangle(UIColors.CellBackground, upRectangle);
						
						DrawDirectionAssignment(graphics, AssignmentDescriptionRectangle(upRectangle), directionalControl.Up, IncrementIcon);
						DrawDirectionData(graphics, AssignmentDataRectangle(upRectangle), directionalControl.Up, CellRegion.UpData == region && hot);

						if(CellRegion.UpMenuButton == region || CellRegion.UpName == region || CellRegion.UpData == region)
						{
							DrawMenuButton(graphics, MenuButtonRectangle(upRectangle), UIColors.CellBackground, hot && (int) CellRegion.UpMenuButton == token, hot );
						}

						// The SideGap strip beside the row is widened one pixel upward, so it also
						// covers the separator line drawn above the row.
						upRectangle.X					+= upRectangle.Width;
						upRectangle.Width				= SideGap;
						upRectangle.Height				+= 1;
						upRectangle.Y					-= 1;

						graphics.FillRectangle(CellBackground, upRectangle);

						Rectangle downRectangle			= DownRectangle(rectangle);
						
						graphics.DrawLine(pen, downRectangle.Left, downRectangle.Top - 1, downRectangle.Right, downRectangle.Top - 1);

						graphics.FillRectangle(UIColors.CellBackground, downRectangle);
						
						DrawDirectionAssignment(graphics, AssignmentDescriptionRectangle(downRectangle), directionalControl.Down, DecrementIcon);
						DrawDirectionData(graphics, AssignmentDataRectangle(downRectangle), directionalControl.Down, CellRegion.DownData == region && hot);

						if(CellRegion.DownMenuButton == region || CellRegion.DownName == region || CellRegion.DownData == region)
						{
							DrawMenuButton(graphics, MenuButtonRectangle(downRectangle), UIColors.CellBackground, hot && CellRegion.DownMenuButton == region, hot );
						}

						downRectangle.X					+= downRectangle.Width;
						downRectangle.Width				= SideGap;
						downRectangle.Height			+= 1;
						downRectangle.Y					-= 1;

						graphics.FillRectangle(CellBackground, downRectangle);					
					}
					
					// The fallback icon is placed against the full cell height, not against a
					// single row.
					rectangle.Height			= Height - 1;

					if(IsFallingBack(CellControl.RoleType))
					{
						DrawFallbackIcon(graphics, rectangle);
					}
				}
			}
			else
			{
				graphics.FillRectangle(CellBackground, rectangle);
			}
		}

		private void DrawDirectionData(Graphics graphics, Rectangle rectangle, Guid guid, bool hot)
		{
			Schema.Command cand		= ProfileOperations.FindCommand(guid);

			// Only a CommandAction has its data drawn. For other commands, or when none is found,
			// only the blend fills below run.
			if((null != cand) && (cand is Schema.CommandAction))
			{
				Schema.CommandAction action	= cand as Schema.CommandAction;

				// Getting graphics.Clip returns a Region, which this method disposes in the
				// finally block after restoring it.
				Region clip			= graphics.Clip;

				rectangle.Width			-= 1;
				Region region			= null;

				try
				{
					// The action is drawn under a clip one pixel narrower than its area, which
					// keeps it off the rightmost column.
					region				= new Region(rectangle);
					graphics.Clip		= region;
					rectangle.Width		+= 1;

					ActionCommandEditor.DrawData(graphics, rectangle, rectangle.Height, action, SystemBrushes.Window);
				}
				finally
				{
					if(null != region)
					{
						graphics.Clip	= clip;
						region.Dispose();
					}
					clip.Dispose();
				}
			}

			// When the row is not hot, blend brushes are filled over the data area.
			// ControlRoleFallback chooses which brush goes first.
			if(!hot)
			{
				graphics.FillRectangle(ControlRoleFallback ? UIColors.WindowBlendBrush : UIColors.WindowBlendBrushLess, rectangle);
			}

			if(!hot)
			{
				graphics.FillRectangle(UIColors.WindowBlendBrushLess, rectangle);
			}
		}

		private void DrawDirectionAssignment(Graphics graphics, Rectangle rectangle, Guid guid, Icon posIcon)
		{
			graphics.FillRectangle(UIColors.CellBackground, rectangle);
			
			string name				= TemplateName;
			DrawString(graphics, rectangle, name);
			// The icon is placed right after the measured name text. The command name starts 12
			// pixels further on.
			int width				= TextRenderer.MeasureText(name, SystemFonts.DefaultFont).Width;
			rectangle.Offset(width, 0);
			rectangle.Width			-= width;
			DrawPositionIcon(graphics, rectangle, posIcon);

			rectangle.Offset(12, 0);
			rectangle.Width			-= 12;

			// With an empty Guid, only the name and the icon are drawn.
			if(Guid.Empty != guid)
			{
				DrawCommandName(graphics, rectangle, guid);
			}
		}

		private void DrawCommandName(Graphics graphics, Rectangle rectangle, Guid guid)
		{
			// Nothing is drawn while CommandList is null, even if the command exists.
			if(CommandList != null)
			{
				Schema.Command cand		= ProfileOperations.FindCommand(guid);
				
				if(null != cand)
				{
					// A command with an empty name still draws " = ".
					string tag			= " = ";

					if(cand != null && !String.IsNullOrEmpty(cand.Name))
					{
						tag				+= cand.Name;
					}

					DrawString(graphics, rectangle, tag);					
				}
			}		
		}

		private static void DrawPositionIcon(Graphics graphics, Rectangle rectangle, Icon posIcon)
		{
			// Icons are drawn at 16 by 16 pixels, unscaled, in the top-left corner of the area.
			rectangle.Width			=	16;
			rectangle.Height		=	16;

			graphics.DrawIconUnstretched(posIcon, rectangle);
		}

		private void DisplayAxisMenu(Control parent, int positionX, int positionY, Rectangle rect)
		{
			Parent				= parent;
			
			positionX			= positionX + MenuXAdjust; // 10 pixels so that the menu opens up slightly over the menu handle
			
			// Both offsets move the menu relative to the click point.
			positionY			= positionY + MenuYAdjust;

			// These flags read the cell's own RoleType, not the effective control's. In Fallback
			// the menu therefore shows Fallback as checked.
			bool isFallback		= 
				(Schema.PersistRole.EnumRoleType.Fallback == CellControl.RoleType)
				;
			bool isUnProgrammed		= 
				(Schema.PersistRole.EnumRoleType.Unprogrammed == CellControl.RoleType)
				;
			bool isBands		= 
				(Schema.PersistRole.EnumRoleType.Programmed == CellControl.RoleType)
				;
			bool isMouseX		= 
				(Schema.PersistRole.EnumRoleType.MouseX == CellControl.RoleType)
				;
			bool isMouseY		= 
				(Schema.PersistRole.EnumRoleType.MouseY == CellControl.RoleType)
				;

			ColouredMenuStrip menustrip			= new ColouredMenuStrip();
			
			ToolStripMenuItem item				= new ToolStripMenuItem();
			item.Text							= Pr0fileEditorForms.Localize.Unprogrammed;

			// The item for the current role is checked and gets no click handler, so choosing it
			// again does nothing.
			if(isUnProgrammed)
			{
				item.CheckState					= CheckState.Checked;
			}
			else
			{
				item.Click						+= new EventHandler(OnMenuItemUnprogrammedClick);
			}

			ToolStripMenuItem itemFallback		= new ToolStripMenuItem();
			itemFallback.Text					= Pr0fileEditorForms.Localize.Fallback;

			if(isFallback)
			{
				itemFallback.CheckState			= CheckState.Checked;
			}
			else if(RoleFallbackWouldClashWithMiceAxis(CellControl))
			{
				itemFallback.Enabled			= false;
			}
			else
			{
				itemFallback.Click				+= new EventHandler(OnMenuItemFallbackClick);
			}

			ToolStripMenuItem itemBands			= new ToolStripMenuItem();
			itemBands.Text						= Pr0fileEditorForms.Localize.Bands;

			if(isBands)
			{
				itemBands.CheckState			= CheckState.Checked;
			}
			else
			{
				itemBands.Click					+= m_bandsClicked;

				// copy off what we had
				Rectangle copyRect				= rect;

				// RoleType is set to Programmed only while Height is read, then restored. The
				// rectangle in Tag is therefore at least as high as Height reports for the bands
				// role.
				Schema.PersistRole.EnumRoleType roleType		= CellControl.RoleType;

				CellControl.RoleType			= Schema.PersistRole.EnumRoleType.Programmed;

				if(rect.Height <= Height)
				{
					copyRect.Height				= Height;
				}
				
				CellControl.RoleType			= roleType;

				itemBands.Tag					= copyRect;
			}

			ToolStripMenuItem itemDirectional	= new ToolStripMenuItem();
			itemDirectional.Text				= Pr0fileEditorForms.Localize.DirectionalAxis;

			if(Schema.PersistRole.EnumRoleType.Directional == CellControl.RoleType)
			{
				itemDirectional.CheckState		= CheckState.Checked;
			}
			else
			{
				itemDirectional.Click			+= m_directionalClick;
			}

			ToolStripMenuItem itemMouseX		= new ToolStripMenuItem();
			itemMouseX.Text						= Pr0fileEditorForms.Localize.MouseX;

			if(isMouseX)
			{
				itemMouseX.CheckState			= CheckState.Checked;
			}
			else if(MouseXTaken)
			{
				itemMouseX.Enabled				= false;
			}
			else
			{
				itemMouseX.Click				+= m_mouseX;
			}

			ToolStripMenuItem itemMouseY		= new ToolStripMenuItem();
			itemMouseY.Text						= Pr0fileEditorForms.Localize.MouseY;

			if(isMouseY)
			{
				itemMouseY.CheckState			= CheckState.Checked;
			}
			else if(MouseYTaken)
			{
				itemMouseY.Enabled				= false;
			}
			else
			{
				itemMouseY.Click				+= m_mouseY;
			}

			menustrip.Items.AddRange(new ToolStripItem[] {
															 item,
															 itemFallback,
															 itemBands,
															 itemDirectional,
															 itemMouseX,
															 itemMouseY,
														 });

			// Edit Bands is added after a separator, and only when the role is already Programmed.
			if(isBands)
			{
				ToolStripMenuItem itemEdit		= new ToolStripMenuItem();
				itemEdit.Text					= Pr0fileEditorForms.Localize.EditBands;
				itemEdit.Click					+= m_editBandsClicked;
				menustrip.Items.Add(new ToolStripSeparator());
				menustrip.Items.Add(itemEdit);
			}
			
			menustrip.Show(parent, positionX, positionY);
		}

		private Rectangle GetEditRectangleForBand(Rectangle hitRectangle, Schema.Band workingBand, Schema.Bands workingBands)
		{
			Rectangle rect					= GetRectangleForBand(hitRectangle, workingBand, workingBands);
			// The edit area is one cell high and 2 pixels below the band's top edge. It is never
			// placed above hitRectangle.Top + 2.
			rect.Height						= CellHeight;
			// increment y by 2
			rect.Y							+= 2;
			
			if(rect.Top < hitRectangle.Top + 2)
			{
				rect.Y						= hitRectangle.Top + 2;
			}

			return rect;
		}

		private Rectangle GetRectangleForBand(Rectangle hitRectangle, Schema.Band workingBand, Schema.Bands workingBands)
		{
			uint bottomBand				= 0;
			uint topBand				= 0;
			Rectangle rectangle			= hitRectangle;
			Schema.ControlAxis controlAxis		= CellControl as Schema.ControlAxis;
			// The band area spans every unit row except the header, with one separator pixel per
			// row. For example, 4 units and CellHeight 20 give 3 * 21 = 63 pixels.
			int fullHeight				= (NCellUnitsHigh - 1) * (CellHeight + 1);

			if(workingBand != null && workingBands != null)
			{
				// Bands are walked in list order. bottomBand ends up as the Value of the band just
				// before workingBand, or 0 for the first band.
				foreach(Schema.Band band in workingBands)
				{
					// top one first. This includes position greater than 95, because
					// 100 is no bottom band.
					if(band == workingBand)
					{
						topBand			= band.Value;
						break;
					}
					else
					{
						bottomBand		= band.Value;
					}
				}

				rectangle.Width			-= SideGap;
				// The height is the band's share of fullHeight, rounded up. For example, the band
				// from 33 to 67 with fullHeight 63 gets ceil(63 * 34 / 100) = ceil(21.42) = 22
				// pixels.
				rectangle.Height		= (int) ((float) Math.Ceiling((double) ((fullHeight * (topBand - bottomBand)) / 100F)));
				
				// In Reverse, low values sit at the bottom. The 33 to 67 band starts 63 -
				// ceil(42.21) = 20 pixels down; otherwise it starts ceil(63 * 33 / 100) = 21
				// pixels down.
				if(controlAxis.Orientation == Schema.ControlAxis.EnumAxisOrientation.Reverse)
				{
					rectangle.Y				+= fullHeight - (int) ((float) Math.Ceiling((double) ((fullHeight * (topBand)) / 100F)));
				}
				else
				{
					rectangle.Y				+= (int) ((float) Math.Ceiling((double) ((fullHeight * (bottomBand)) / 100F)));
				}
			}

			return rectangle;
		}

		private void DisplayBandMenu(Control parent, int x, int y, Rectangle hitRectangle)
		{
			Parent				= parent;

			Schema.Bands bands  = BandsData;
            Schema.Bands fallbackBands = null;
            Schema.Band fallbackBand = null;
            Schema.ControlAxis controlAxis  = CellControl as Schema.ControlAxis;

			ColouredMenuStrip menustrip			= null;

            Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;

            Rectangle cellRectangle = Rectangle.Empty;

            // In Fallback, the band and the edit rectangle come from the fallback programming's
            // bands, and BandData is left as it is. Otherwise BandData is set from y.
            if (controlAxis.RoleType == SaiNode.Schema.SD.PersistRole.EnumRoleType.Fallback)
            {
                if (uiControl != null)
                {
                    fallbackBands = uiControl.FindChild(Schema.Bands.StaticTag) as Schema.Bands;

                    fallbackBand = BandedEditor.BandFromY(hitRectangle, fallbackBands, y, controlAxis.Orientation);

                    cellRectangle = GetEditRectangleForBand(hitRectangle, fallbackBand, fallbackBands);
                }
            }
            else
            {
                BandData = BandedEditor.BandFromY(hitRectangle, bands, y, controlAxis.Orientation);

                cellRectangle = GetEditRectangleForBand(hitRectangle, BandData, bands);
            }

			Guid guid		= (null == BandData) ? Guid.Empty : BandData.Command;
			// doingNothing is true only for the Programmed role when the band has no command.
			bool doingNothing = (Schema.PersistRole.EnumRoleType.Programmed == CellControl.RoleType) && (Guid.Empty == guid);

            // Event arguments that carry fallbackBands let the menu act on the fallback
            // programming's bands rather than on BandData.
            MenuItemEventArgs meargs = (fallbackBands == null) ? new MenuItemEventArgs(BandData, cellRectangle) : new MenuItemEventArgs(fallbackBands, fallbackBand, cellRectangle);

			if (fallbackBands == null)
			{
				menustrip = GetStandardMenu(menustrip, guid, meargs, doingNothing, BandData);
			}
			else
			{
                menustrip = GetStandardMenu(menustrip, guid, meargs, doingNothing, fallbackBand, fallbackBands);
			}
            
			// GetStandardMenu may return null, and then no menu is shown.
			if(menustrip != null)
			{
				menustrip.Show(parent, x, y);
			}
		}


		private void DisplayDirectionMenu(Control parent, int x, int y, Rectangle cellRectangle, bool increment)
		{
			Parent												= parent;

			Schema.Directional directional						= CellControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;
			Schema.ControlProgrammable uiControl				= null;

			// In Fallback, the Directional node comes from RoleProgramming.
			if(CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
			{
				uiControl										= CellControl.RoleProgramming;
				directional										= uiControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;
			}

			Direction direction									= increment ? Direction.Up : Direction.Down;

			// If the node is missing, one is created under CellControl, so the menu always has a
			// node to work on.
			if(directional == null)
			{
				directional										= Schema.Directional.CreateNode(CellControl);
			}

			Guid guid											= increment ? directional.Up : directional.Down;
			// doingNothing is true when the chosen direction has no command.
			bool doingNothing									= Guid.Empty == guid;
			MenuItemEventArgs meargs							= new MenuItemEventArgs(directional, direction, cellRectangle);
			ColouredMenuStrip menustrip							= null;

			if(increment)
			{
				menustrip										= GetStandardMenu(menustrip, guid, meargs, doingNothing, directional, Direction.Up);
			}
			else
			{
				menustrip										= GetStandardMenu(menustrip, guid, meargs, doingNothing, directional, Direction.Down);					
			}
	
			if(menustrip != null)
			{
				menustrip.Show(parent, x, y);
			}
		}
        #endregion Protected Utils

        #region Event Handling

        /// <summary>
        /// This hides the base handler with new. When the cell is in Fallback, RoleType is copied
        /// from RoleFallbackEndPoint before the base handler runs.
        /// </summary>
        private new void OnAssignCommandClick(object sender, EventArgs e)
        {
            // when we access Programmables on selecting a command assignment, restore the state
            if (CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
            {
                CellControl.RoleType = CellControl.RoleFallbackEndPoint.RoleType;
            }

            base.OnAssignCommandClick(sender, e);
        }

		private void Event_Bands_Click(object sender, EventArgs e)
		{
			// When no bands exist yet, three saved bands are created with Values 33, 67 and 100.
			// Existing bands are kept.
			Schema.Bands bands		= BandsData;
			
			if(bands == null)
			{
				bands				= Schema.Bands.CreateNode(CellControl);
				bands.Save			= true;
				Schema.Band band1	= Schema.Band.CreateNode(bands);
				band1.Value			= 33;
				band1.Save			= true;
				Schema.Band band2	= Schema.Band.CreateNode(bands);
				band2.Value			= 67;
				band2.Save			= true;
				Schema.Band band3	= Schema.Band.CreateNode(bands);
				band3.Value			= 100;
				band3.Save			= true;
			}

			// The role is set after the bands exist, then listeners are told the data changed, the
			// view is repainted and the grid scrolls to this cell. Parent must have been set by an
			// earlier click.
			CellControl.RoleType	= Schema.PersistRole.EnumRoleType.Programmed;
			Notifications.CallDataChanged(CellControl);
			Parent.Invalidate();
			ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
		}

		private void Event_Directional_Click(object sender, EventArgs e)
		{
			Schema.Directional direct			= CellControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;

			if(direct == null)
			{
				// A new Directional node starts with Sensitivity 29, the same default
				// EditDirectionalData uses.
				direct							= Schema.Directional.CreateNode(CellControl);
				direct.Sensitivity				= 29;
			}

			CellControl.RoleType				= Schema.PersistRole.EnumRoleType.Directional;
			Notifications.CallDataChanged(CellControl);
			Parent.Invalidate();
			ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
		}

		/// <summary>
		/// If you click on this, hot tell it that it's mouse Y, and we'll find the node and update the thing.
		/// </summary>
		/// <param name="sender">Sender objec</param>
		/// <param name="e">Menu Event Args</param>
		private void Event_MouseY_Click(object sender, EventArgs e)
		{		
			// Here the role is changed by ProfileOperations.SetControlRole, not set directly. No
			// CallDataChanged is made in this handler.
			ProfileOperations.SetControlRole(CellControl, Schema.PersistRole.EnumRoleType.MouseY);
			Parent.Invalidate();
			ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
		}

		/// <summary>
		///  Same, but Mouse X, save as above
		/// </summary>
		/// <param name="sender">Sender objecg</param>
		/// <param name="e">EnventArgs</param>
		private void Event_MouseX_Click(object sender, EventArgs e)
		{		
			ProfileOperations.SetControlRole(CellControl, Schema.PersistRole.EnumRoleType.MouseX);
			Parent.Invalidate();
			ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
		}

		/// <summary>
		/// Bands inplace editor
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">MenuItemEventArgs of the ToolStripMenuItem</param>
		private void EditBands_Click(object sender, EventArgs e)
		{
			// Brings the whole cell into view and sets ControlRectangle: the grid cannot scroll while the editor is open.
			ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
			// ControlRectangle is read after the broadcast, and the editor is made one pixel
			// smaller in width and height.
			Rectangle controlRectangle								= ControlRectangle;

			Rectangle rectangle							= new Rectangle(controlRectangle.X, controlRectangle.Y, controlRectangle.Width - 1 , controlRectangle.Height - 1);

			Schema.ControlAxis axisControl				= CellControl as Schema.ControlAxis;

			InplaceBandEditor bandEditor			= new InplaceBandEditor(Notifications);
			
			if(null != axisControl)
			{
				bandEditor.Orientation				= axisControl.Orientation;
			}

			Schema.Bands bands						= BandsData;

			if(null != bands)
			{
				// The editor gets a clone of the bands, so what it edits is a copy, not BandsData
				// itself.
				bandEditor.Bands					= bands.Clone(null) as Schema.Bands;
			}

			bandEditor.EditedControl				= CellControl;

			// Any open in-place editor is closed before this one is registered and added to
			// Parent.
			InplaceEditManager.Instance.Close(false);
			InplaceEditManager.Instance.Register(bandEditor);
			// The editor stays hidden while it is added and set up, and is only made visible at
			// the end.
			bandEditor.Visible						= false;
			Parent.Controls.Add(bandEditor);

            bandEditor.LeftTicks                    = false;
            bandEditor.TickWidth                    = 6;
			bandEditor.TemplateControl				= TemplateNodeControl;
			bandEditor.CellHeight					= Grid.CellHeight;


			bandEditor.BackColor					= UIColors.CellHeaderColor;
			// Place the control behind the region.
			bandEditor.Location						= rectangle.Location;
			bandEditor.Size							= rectangle.Size;

			bandEditor.Commandlist					= CommandList;
			bandEditor.Visible						= true;
		}

		private bool EditDirectionalCommandName(Rectangle hitRectangle, bool up)
		{
			int width				= hitRectangle.Width;
			Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;
			

			if(uiControl == null)
			{
				uiControl			= CellControl;
			}

			Schema.Directional directional		= uiControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;
			if(CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
			{
				directional						= GetFallbackDirectional();
			}
			// Returns true only when a Directional node exists, CommandList is set and the
			// direction's command is found. Clicked then opens the command editor instead.
			if(directional != null && CommandList != null)
			{
				Schema.Command cand				= ProfileOperations.FindCommand(up ? directional.Up : directional.Down);

				if(cand != null)
				{
					hitRectangle.Width			= width;

					// The command is passed as a CommandAction, which is null for any other
					// command type.
					EditCommand(cand as Schema.CommandAction, hitRectangle, directional, up ? Direction.Up:Direction.Down, EditFlags.Name);
					return true;
				}
			}
			return false;
		}

		private void EditDirectionalData(Rectangle hitRectangle, bool up)
		{
			int width				= hitRectangle.Width;

			Schema.Directional directional	= CellControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;
			
			if(CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
			{
				directional									= GetFallbackDirectional();
			}

			// A missing node is created with Sensitivity 29, so a command can be assigned to a row
			// that had none.
			if(directional == null)
			{
				directional									= Schema.Directional.CreateNode(CellControl);
				directional.Sensitivity						= 29;
			}

			Schema.Command cand			= null;

			if(CommandList != null)
			{
				Guid guid;

				if(up)
				{
					guid										= directional.Up;
				}
				else
				{
					guid										= directional.Down;
				}
			
				// An empty Guid leaves cand null, so the editor opens with no command.
				if(guid != Guid.Empty)
				{
					cand										= ProfileOperations.FindCommand(guid);
				}
			}

			hitRectangle.Width			= width;

			Schema.CommandAction action	= cand as Schema.CommandAction;

			EditCommand(action, hitRectangle, directional, (up ? Direction.Up:Direction.Down), EditFlags.Command);
		}

		/// <summary>
		/// Figure out what the directional node was
		/// </summary>
		private Schema.Directional GetFallbackDirectional()
		{
			Schema.Directional direction		= null;

			// Returns null unless the cell is in Fallback. Otherwise it returns the Directional
			// node of RoleProgramming.
			if(CellControl.RoleType == Schema.PersistRole.EnumRoleType.Fallback)
			{
				Schema.ControlProgrammable uiControl = CellControl.RoleProgramming;
				direction						= uiControl.FindChild(Schema.Directional.StaticTag) as Schema.Directional;
			}

			return direction;
		}
		#endregion

		#region Variables

		/// <summary>
		/// m_lastBand is the band found under the live value on the last DrawBands call.
		/// m_lastHitTestBand is the band found on the last HitTest.
		/// </summary>
		private Schema.Band					m_lastBand					= null;
		private Schema.Band					m_lastHitTestBand			= null;

		/// <summary>
		/// These are the handlers attached to the axis menu items. They are built once in the
		/// constructor.
		/// </summary>
		EventHandler m_bandsClicked;
		EventHandler m_directionalClick;
		EventHandler m_mouseY;
		EventHandler m_mouseX;

		private EventHandler m_editBandsClicked;

		/// <summary>
		/// Set only through SetExternalHeightReference. While it is null, NCellUnitsHigh uses only
		/// the height that comes from the role.
		/// </summary>
		private Grid m_grid;
		
		#endregion 

		/// <summary>
		/// Gives NCellUnitsHigh a grid whose per-index AxisNCellUnitsHigh can make this cell taller
		/// than its role requires.
		/// </summary>
		internal void SetExternalHeightReference(Grid grid)
		{
			m_grid				= grid;
		}
	}
}
