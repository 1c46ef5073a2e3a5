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
	/// <summary>
	/// Cell representing a button attached to a control.
	/// </summary>
	public class CellButton : CellBase
	{

        private ControlButton data = null;

		public ControlButton Data
		{
			get { return this.data; }
			set { this.data = value; }
		}

		/// <summary>
		/// The appearance of the row varies.
		/// </summary>
		protected override Brush CellBackground
		{
			get
			{
				if (this.IsShiftButton == false)
					return UIColors.CellBackground;
				else
					return UIColors.ShiftButton;
			}
		}

		/// <summary>
		/// Non-latchable SHIFT buttons do not have a menu.
		/// </summary>
		public override bool HasCellMenu
		{
			get
			{
				bool result = true;

				if (this.IsShiftButton == true)
				{
					ControlButton programmableButton = this.TemplateControlProgrammable as ControlButton;

					if (programmableButton != null
						&& programmableButton.Latchable == false)
					{
						result = false;
					}
				}
				return result;
			}
		}
		#region CellBase members
		/// <summary>
		/// Q: What are the sensitive areas of the cell ?
		/// </summary>
		public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
		{
			if (hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle), this, rectangle, (int)CellRegion.MenuButton, Cursors.Arrow) == true)
				return true;
				
			if (this.IsShiftButton == false) 
			{
				if( PersistRole.EnumRoleType.Unprogrammed == this.CellControl.RoleType ||
					this.AssignedCommand(1) == null )
				{
					if( hitTestCells.HitTestRectangle(rectangle, this, rectangle, (int)CellBase.CellRegion.All, Cursors.Hand) == true )
						return true;
				}
				if (hitTestCells.HitTestRectangle(AssignmentDescriptionRectangle(rectangle), 
					this, rectangle, (int)CellBase.CellRegion.Name, Cursors.IBeam) == true)
					return true;

				if (hitTestCells.HitTestRectangle(AssignmentDataRectangle(rectangle), 
					this, rectangle, (int)CellBase.CellRegion.CommandData, Cursors.Hand) == true)
					return true;
			}

			return hitTestCells.HitTestRectangle(rectangle, this, rectangle, (int)CellBase.CellRegion.All, Cursors.Arrow);
		}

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
			this.Parent = parent;
			CellRegion region = (CellRegion) token;

			if (e.Button == MouseButtons.Right)
			{
				this.DisplayCommandMenu(parent, positionX, positionY, cellRectangle);
				return;
			}

			if (region == CellRegion.MenuButton)
			{
				this.DisplayCommandMenu(parent, positionX, positionY, cellRectangle);
				return;
			}

			if (this.IsShiftButton)
				return;

			if (e.Button != MouseButtons.Left)
				return;

			Command assignment = null;

			if (this.CellControl.RoleType == PersistRole.EnumRoleType.Programmed)
				assignment = this.AssignedCommand(1);
			else if (this.CellControl.RoleType == PersistRole.EnumRoleType.Fallback)
				assignment = this.AssignedCommand(1);
			else
				return;

			bool editCommand = false;

			if (region == CellRegion.Name)
			{
				if( assignment != null )
				{
					EditCommand(assignment as CommandAction, hitRectangle, this.Data, EditFlags.Name);
				}
				else
				{
					editCommand = true;
				}
			}

			if (region == CellRegion.CommandData 
				|| region == CellRegion.All)
			{
				editCommand = true;
			}
			
			if (editCommand)
			{
				CommandAction action = assignment as CommandAction;

				/* Pass an argument that informs the button's command has just changed */
				EditCommand(action, cellRectangle, this.Data, EditFlags.Command);
			}
		}

		/// <summary>
		/// Hot track a button.
		/// </summary>
		/// <param name="graphics">The drawing canvass.</param>
		/// <param name="rectangle">The cell's drawing rectangle.</param>
		/// <param name="token">Region just recognized as hot.</param>
		/// <param name="hot">State of the background to the region.</param>
		public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
		{
			base.HotTrack(graphics, rectangle, token, hot);

			GraphicsPage page = new GraphicsPage(graphics, rectangle);

			if (false == page.StartPaint())
			{
				return;	
			}

			CellRegion region = (CellRegion) token;
			Command assignment = this.AssignedCommand(1);

			if (region == CellRegion.Name)
			{
				this.PaintAssignmentDescription(page.graphics, this.AssignmentDescriptionRectangle(page.rectangle), assignment);
			}

			if (this.IsShiftButton == true)
			{
				ControlButton programmableButton = this.TemplateControlProgrammable as ControlButton;

				if (programmableButton != null
					&& programmableButton.Latchable == true)
				{
					this.DrawMenuButton(page.graphics, MenuButtonRectangle(page.rectangle), 
						CellBackground, hot == true && region == CellRegion.MenuButton, hot);
				}
			}
			else
			{
				if (region == CellRegion.CommandData)
					this.PaintAssignmentData(page.graphics, this.AssignmentDataRectangle(page.rectangle), assignment, hot);
				else
					this.PaintAssignmentData(page.graphics, this.AssignmentDataRectangle(page.rectangle), assignment, false);

				this.DrawMenuButton(page.graphics, MenuButtonRectangle(page.rectangle), 
					CellBackground, hot == true && region == CellRegion.MenuButton, hot);				
			}

			page.FinishPaint();
		}

		/// <summary>
		/// Mark this as a SHIFT button if it is in that collection.
		/// </summary>
		public override void MarkAsShiftButton()
		{
			if (this.ShiftList != null)
				this.IsShiftButton = this.ShiftList.IsShiftButton(this.CellControl.Hid);
			else
				this.IsShiftButton = false;
		}
		#endregion

		#region CellButton behaviour
		/// <summary>
		/// The cell logic dictates the content of the menu.
		/// </summary>
		/// <param name="parent">The parent control.</param>
		/// <param name="x">The horizontal position.</param>
		/// <param name="y">The vertical position.</param>
		/// <param name="rectangle">The cell area.</param>
		private void DisplayCommandMenu(Control parent, int x, int y, Rectangle rectangle)
		{
			this.Parent = parent;
			ColouredMenuStrip menu = new ColouredMenuStrip();

			bool unprogrammed = CellControl.RoleType == PersistRole.EnumRoleType.Unprogrammed;
			bool programmed = CellControl.RoleType == PersistRole.EnumRoleType.Programmed;
			bool fallback = CellControl.RoleType == PersistRole.EnumRoleType.Fallback;
			Guid guid = AssignedGuid(1);
			bool isNone = CellControl.RoleType == PersistRole.EnumRoleType.Programmed && Guid.Empty == guid;

			/* Found if we have a latched cell */
			ControlButton programmableButton = this.TemplateControlProgrammable as ControlButton;

			if (programmableButton != null && programmableButton.Latchable == true)
			{
				ToolStripMenuItem menuItemLatched = new ToolStripMenuItem();

				menuItemLatched.Text = Localize.Latched;

				if (programmableButton.Latched == true)
					menuItemLatched.CheckState = System.Windows.Forms.CheckState.Checked;

				menuItemLatched.Click += new System.EventHandler(OnMenuItemLatched_Click);
				menu.Items.Add(menuItemLatched);

				/* Shift buttons have fixed commands */
				if (this.IsShiftButton == false)
					menu.Items.Add(new ToolStripSeparator());
			}

			if (this.IsShiftButton == false)
			{
				/* SHIFT buttons have fixed commands */
				ToolStripMenuItem itemUnprogrammed, itemFallback, itemButton;
				itemUnprogrammed = new ToolStripMenuItem();
				itemUnprogrammed.Text = Localize.Unprogrammed;
				if( true == unprogrammed )
				{
					itemUnprogrammed.CheckState = System.Windows.Forms.CheckState.Checked;
				}
				else
				{
					itemUnprogrammed.Click += new System.EventHandler(this.OnMenuItemUnprogrammedClick);
				}

				itemFallback = new ToolStripMenuItem();
				itemFallback.Text = Localize.Fallback;
				if( false == fallback )
				{
					itemFallback.Click += new System.EventHandler(this.OnMenuItemFallbackClick);
				}
				else
				{
					itemFallback.CheckState = System.Windows.Forms.CheckState.Checked;
				}
				itemButton = new ToolStripMenuItem();
				itemButton.Text = Localize.Button;
				string name = this.AssignedCommandName;
				if (name != null)
				{
					if( name.Length == 0 )
					{
						itemButton.Text += " = \"\"";
					}
					else
					{
						itemButton.Text += " = " + name;
					}
				}
				if( true == programmed )
				{
					itemButton.CheckState = System.Windows.Forms.CheckState.Checked;
				}
				else
				{
					itemButton.Tag = new MenuItemEventArgs(Data, rectangle);
					itemButton.Click += new System.EventHandler(this.OnMenuItemButtons_Click);
				}
				menu.Items.AddRange(
					new ToolStripItem[] { 
					itemUnprogrammed, 
					itemFallback,
					itemButton,
					new ToolStripSeparator()});

				/* Built-in menu items are also put on by the base class */
				MenuItemEventArgs args = new MenuItemEventArgs(
					this.Data, 
					rectangle);
				menu = base.GetStandardMenu(menu, guid, args,
					isNone, this.Data);
			}

			if (menu != null)
			{
				x += MenuXAdjust;

				menu.Show(parent, x, y);
				menu.Focus();

				menu.AutoClose = true;
			}
		}
		
		/// <summary>
		/// Toggle the LATCH attribute.
		/// </summary>
		/// <param name="sender">The object that handled the event.</param>
		/// <param name="e">Properties of the event.</param>
		private void OnMenuItemLatched_Click(object sender, System.EventArgs e)
		{
			ControlButton programmableButton = this.TemplateControlProgrammable as ControlButton;

			programmableButton.Latched = !programmableButton.Latched;
			this.Notifications.CallDataChanged(programmableButton);
		}

		/// <summary>
		/// Assign the button's command.
		/// </summary>
		/// <param name="sender">The object that handled the event.</param>
		/// <param name="e">Properties of the event.</param>
		private void OnMenuItemButtons_Click(object sender, System.EventArgs e)
		{
			if (this.GotAssignedCommand == false)
			{
				this.OnMenuItemNewKeyPressesClick(sender, e);
				return;
			}

			CellControl.RoleType = PersistRole.EnumRoleType.Programmed;

			this.Notifications.CallDataChanged(CellControl);
			Parent.Invalidate();
		}

		/// <summary>
		/// The name of the currently assigned command.
		/// </summary>
		private string AssignedCommandName
		{
			get
			{
				foreach(Base child in CellControl)
				{
					if (child is Bands == true)
					{
						foreach(Base grandChild in (Bands)child)
						{
							if (grandChild is Band == false)
								continue;
							if (((Band)grandChild).Value != 1)
								continue;
							if(Guid.Empty == ((NodeCommandAssignment)grandChild).Command)
								return Localize.CommandSupress;
							if (this.CommandList != null)
							{
								Command command = this.CommandList.GetCommand(((NodeCommandAssignment)grandChild).Command);
								if (command != null)
									return command.Name;
								if (Seeds.Instance.CurSeed.CommandList != null)
								{
									command = Seeds.Instance.CurSeed.CommandList.GetCommand(((NodeCommandAssignment)grandChild).Command);
									if (command != null)
										return command.Name;
								}
							}
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Q: Do we have an assignment ?
		/// </summary>
		private bool GotAssignedCommand
		{
			get
			{
				foreach(Base child in CellControl)
				{
					if (child is Bands == true)
					{
						foreach(Base grandChild in (Bands)child)
						{
							if (grandChild is Band == false)
								continue;
							if (((Band)grandChild).Value != 1)
								continue;
							return true;
						}
					}
				}
				return false;
			}
		}
		#endregion

		#region Styling
		/// <summary>
		/// The cell state represents the control assignment state.
		/// </summary>
		/// <param name="graphics">drawing canvass.</param>
		/// <param name="rectangle">The cell drawing area.</param>
		/// <param name="hot">Should I assume hot or forced cold.</param>
		/// <param name="hotButton">The hotness of the data area.</param>
		protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
		{
			base.PaintHot(graphics, rectangle, hot, hotButton);
			Command assignment = this.AssignedCommand(1);

			if (this.Highlighted == true)
			{
				this.HighlightRectangle(graphics, rectangle);
			}
			this.PaintAssignmentDescription(graphics, this.AssignmentDescriptionRectangle(rectangle), assignment);

			if (this.IsShiftButton == false)
			{
				this.PaintAssignmentData(graphics, this.AssignmentDataRectangle(rectangle), assignment, hotButton);
			}
		}

		/// <summary>
		/// This paints the unhot state.
		/// </summary>
		/// <param name="graphics">The canvass.</param>
		/// <param name="rectangle">The containing rectangle.</param>
		/// <param name="assignment">The command.</param>
		protected void PaintAssignmentDescription(Graphics graphics, Rectangle rectangle, Command assignment)
		{
			this.FillRectangle(graphics, rectangle);
			string text = this.TemplateName;

			if (this.IsShiftButton || this.CellControl.RoleType == PersistRole.EnumRoleType.Unprogrammed
				|| assignment == null)
			{
				DrawString(graphics, rectangle, text);
			}
			else
			{
				text += " = ";

				if (string.IsNullOrEmpty(assignment.Name) == false)
					text += assignment.Name;

				DrawString(graphics, rectangle, text);

				if (Guid.Empty == assignment.Guid)
				{
					SizeF range = graphics.MeasureString(text, SystemFonts.DefaultFont);
					rectangle.X += (int) range.Width;
					rectangle.Width -= (int) range.Width;
					int miniMax = rectangle.Height - ((int) range.Height + rectangle.Height) / 2;
					if (rectangle.Height > 16)
					{
						rectangle.Y += miniMax;
						rectangle.Height -= miniMax;
					}
					graphics.DrawIconUnstretched(CellBase.NoEntryIcon, rectangle);
				}
			}

			if (this.Highlighted == true)
			{
				this.HighlightRectangle(graphics, rectangle);
			}
		}

		/// <summary>
		/// Paint the smaller portion of data.
		/// </summary>
		/// <param name="graphics">The canvass.</param>
		/// <param name="rectangle">The containing rectangle.</param>
		/// <param name="assignment">The command..</param>
		/// <param name="hot">The hotness of background.</param>
		private void PaintAssignmentData(Graphics graphics, Rectangle rectangle, Command assignment, bool hot)
		{
			CommandAction action = assignment as CommandAction;

			if (action != null)
			{
				Region clip = graphics.Clip;
				rectangle.Width -= 1;
				Region region = null;

				try
				{
					region = new Region(rectangle);
					graphics.Clip = region;
					rectangle.Width += 1;
					ActionCommandEditor.DrawData(graphics, rectangle, rectangle.Height, action, this.CellBackground);
				}
				finally
				{
					if (region != null)
					{
						graphics.Clip = clip;
						region.Dispose();
					}
					clip.Dispose();
				}
			}
			if (hot == false)
			{
				graphics.FillRectangle(this.ControlRoleFallback ? UIColors.WindowBlendBrush : UIColors.WindowBlendBrushLess, rectangle);
			}
			if (hot == false)
				graphics.FillRectangle(UIColors.WindowBlendBrushLess, rectangle);
			if (this.Highlighted == true)
			{
				this.HighlightRectangle(graphics, rectangle);
			}
			if (this.IsFallingBack(this.CellControl.RoleType))
			{
				CellBase.DrawFallbackIcon(graphics, rectangle);
			}
		}
		#endregion
	}
}
