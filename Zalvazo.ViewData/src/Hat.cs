/*
 * Builds the editor view for one hat control: a header cell that draws and edits the hat's role,
 * plus one child cell per band that is shown only while the hat is programmed as buttons. The
 * constructor wraps each band node in a Hatband and keeps two lists over the same cell objects:
 * every band for 9-way, and a subset at indices 0, 1, 3, 5 and 7 for 5-way. ChildCells picks
 * between these lists by the header's Way value. The header's menu handlers change the hat's role
 * or way, raise a data-changed notification and repaint. Row height can be raised to match an
 * external grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using SaiEdit;
using Zalvazo.Menu;
using SaiNode;
using SaiNode.Schema.SD;
using SaiNode.Schema;
using SaiPaint;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Hat cell group. SetReferences must be called before painting, because the header and band
    /// cells read the template control and notifications through the references set there.
    /// </summary>
    public class Hat : CellGroup
    {
        private List<ICell> m_9BandCells = new List<ICell>();       // Guaranteed 9 bands (for <wayGroup><group id="1"><control type="0" amount="9"/></group></wayGroup>)
        private List<ICell> m_5BandCells = new List<ICell>();       // Candidate 5-way list (filled in if row 5 cells are present, ie. 4-way is successfully loaded from file)
        /// <summary>
        /// Returned by ChildCells whenever no bands should show, so the hat collapses to its
        /// header.
        /// </summary>
        private List<ICell> m_emptyList = new List<ICell>();
        /// <summary>
        /// Optional grid set through SetExternalHeightReference; while it is null, NCellUnitsHigh
        /// uses only the base height.
        /// </summary>
        private Grid m_grid;
        private Header m_header;

        /// <summary>
        /// A null hat is rejected at once. Children of the Bands node that are not Band are
        /// skipped, so list positions count only real bands.
        /// </summary>
        public Hat(ControlHat hat)
        {
            if (null == hat)
            {
                throw new ArgumentNullException("hat");
            }

            m_header = new Header(hat);
            m_header.ParentCell = this;

            Bands bands = hat.FindChild(Bands.StaticTag) as Bands;
            if (bands != null)
            {
                foreach (Base b in bands)
                {
                    Band band = b as Band;
                    if (band != null)
                    {
                        Hatband hatband = new Hatband(hat, band);
                        hatband.ParentCell = this;
                        m_9BandCells.Add(hatband);
                    }
                }
                // The 5-way list holds the same Hatband objects as the 9-way list, not copies, so
                // a band's state is shared between both views.
                m_5BandCells.Add(m_9BandCells[0]);
                m_5BandCells.Add(m_9BandCells[1]);
                m_5BandCells.Add(m_9BandCells[3]);
                m_5BandCells.Add(m_9BandCells[5]);
                m_5BandCells.Add(m_9BandCells[7]);
            }
        }

        /// <summary>
        /// Only the 9-way list is walked, and that is enough: every 5-way cell is also in it, so
        /// each band receives references exactly once before the group itself is set up.
        /// </summary>
        public override void SetReferences(Profile profile, ControlList controlList, CommandList commandList, ShiftList shiftList, Shift shift, BaseHid templateHid, ControlProgrammable thisControl, Notifications notify)
        {
            foreach (ICell cell in m_9BandCells)
            {
                cell.SetReferences(profile, controlList, commandList, shiftList, shift, templateHid, thisControl, notify);
            }
            base.SetReferences(profile, controlList, commandList, shiftList, shift, templateHid, thisControl, notify);
        }

        /// <summary>
        /// Header row of the hat. It paints the hat's name and current role, offers a context menu
        /// to change the role or way count, and hosts the mouse sensitivity slider when the role is
        /// Mouse.
        /// </summary>
        private class Header : ViewData.CellBase
        {
            private ControlHat m_hat;

            /// <summary>
            /// The handlers are made once in the constructor, so each menu build attaches these
            /// same delegate instances.
            /// </summary>
            private EventHandler m_buttons;
            private EventHandler m_8Way;
            private EventHandler m_4Way;
            private EventHandler m_Mouse;

            public Header(ControlHat hat)
            {
                m_hat = hat;
                m_8Way = new EventHandler(Way8_Click);
                m_4Way = new EventHandler(Way4_Click);
                m_Mouse = new EventHandler(Mouse_Click);
                m_buttons = new EventHandler(Buttons_Click);
            }

            /// <summary>
            /// True when the hat node's own role type is Mouse. Inside Header the name Hat refers
            /// to the property below, not to the outer class.
            /// </summary>
            public bool Mouse
            {
                get { return PersistRole.EnumRoleType.Mouse == Hat.RoleType; }
            }

            protected override Brush CellBackground
            {
                get { return UIColors.CellHeader; }
            }

            /// <summary>
            /// Way count read from the template control rather than from m_hat. It falls back to 0
            /// when the template is not a ControlHat, so neither way item is checked and ChildCells
            /// returns no bands.
            /// </summary>
            public uint Way
            {
                get
                {
                    ControlHat hat = TemplateControlProgrammable as ControlHat;
                    return ((null == hat) ? (uint)0 : hat.Way);
                }
            }

            public ControlHat Hat
            {
                get { return m_hat; }
            }

            /// <summary>
            /// The drawing order matters: base background, then assignment text, then the slider,
            /// then the highlight on top, then the fallback icon last so nothing covers it.
            /// </summary>
            protected override void PaintHot(Graphics graphics, Rectangle rectangle, bool hot, bool hotButton)
            {
                base.PaintHot(graphics, rectangle, hot, hotButton);

                PersistRole.EnumRoleType roleType = CellControl.RoleType;

                ControlProgrammable assignmentControl = CellControl.RoleProgramming;

                // Assignment string, always
                //
                PaintHatAssignment(graphics, rectangle, assignmentControl);

                // Slider whenever role is mouse
                ControlProgrammable mouseSensitivityControl = CellControl.RoleProgramming;
                // Both the role programming and its role type are checked here, so the slider
                // appears only when the programmed role is Mouse; PaintMouseSensitivitySlider also
                // needs a Mouse child node before it draws.
                if ((null != mouseSensitivityControl) && (PersistRole.EnumRoleType.Mouse == mouseSensitivityControl.RoleType))
                {
                    PaintMouseSensitivitySlider(graphics, AssignmentDataRectangle(rectangle), mouseSensitivityControl, hot);
                }

                // Finish off with a highlight if the cell's highlighted for action
                if (Highlighted)
                {
                    HighlightRectangle(graphics, rectangle);
                }

                if (IsFallingBack(roleType))
                    DrawFallbackIcon(graphics, rectangle);
            }

            /// <summary>
            /// Builds the label from TemplateName followed by " = " and a localized role word.
            /// Unprogrammed adds nothing. Axis adds the Pov word only for a real hat. Role types
            /// not listed, such as Fallback, leave the bare name. A null assignment control also
            /// leaves the bare name.
            /// </summary>
            private void PaintHatAssignment(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl)
            {
                Rectangle descriptionRectangle = AssignmentDescriptionRectangle(rectangle);

                FillRectangle(graphics, descriptionRectangle);

                string data = TemplateName;

                if (null != assignmentControl)
                {
                    switch (assignmentControl.RoleType)
                    {
                        case PersistRole.EnumRoleType.Unprogrammed:
                            break;
                        case PersistRole.EnumRoleType.Axis:
                            if (m_hat.IsRealHat)
                                data += " = " + Pr0fileEditorForms.Localize.Pov;
                            break;
                        case PersistRole.EnumRoleType.Programmed:
                            data += " = " + Pr0fileEditorForms.Localize.Buttons;
                            break;
                        case PersistRole.EnumRoleType.Mouse:
                            data += " = " + Pr0fileEditorForms.Localize.Mouse;
                            break;
                    }
                }
                DrawString(graphics, descriptionRectangle, data);
            }

            /// <summary>
            /// Returns the first Mouse child of the control, or null when the control is null or
            /// has no such child.
            /// </summary>
            private static SaiNode.Schema.SD.Mouse MouseRole(ControlProgrammable assignmentControl)
            {
                if (null != assignmentControl)
                {
                    foreach (Base b in assignmentControl)
                    {
                        SaiNode.Schema.SD.Mouse mouse = b as SaiNode.Schema.SD.Mouse;
                        if (null != mouse)
                            return mouse;
                    }
                }
                return null;
            }


            /// <summary>
            /// Lays out left to right: the Sensitivity label, then the icons, then the slider in
            /// whatever width is left. Each step moves X right and shrinks Width by the space it
            /// used. When there is no mouse role, the area is only filled, which clears any slider
            /// drawn earlier.
            /// </summary>
            private void PaintMouseSensitivitySlider(Graphics graphics, Rectangle rectangle, ControlProgrammable assignmentControl, bool hot)
            {
                SaiNode.Schema.SD.Mouse mouseRole = MouseRole(assignmentControl);
                if ((null != mouseRole) && (PersistRole.EnumRoleType.Mouse == assignmentControl.RoleType))
                {
                    DrawString(graphics, rectangle, Pr0fileEditorForms.Localize.Sensitivity);

                    int width = TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width;

                    rectangle.X += width;
                    rectangle.Width -= width;

                    int iconsWidth = DrawSliderIcons(graphics, rectangle);
                    rectangle.X += iconsWidth;
                    rectangle.Width -= iconsWidth;

                    MouseSlider.Draw(graphics, rectangle, mouseRole, hot, CellBackground);
                }
                else
                {
                    FillRectangle(graphics, rectangle);
                }
            }

            /// <summary>
            /// Draws the X icon at the top-left and the Y icon 12 pixels above the bottom edge. It
            /// always returns 16, the width callers reserve for the icons.
            /// </summary>
            private static int DrawSliderIcons(Graphics graphics, Rectangle rectangle)
            {
                graphics.DrawIconUnstretched(XIcon, rectangle);
                rectangle.Y += rectangle.Height - 12;
                graphics.DrawIconUnstretched(YIcon, rectangle);

                return 16;
            }

            /// <summary>
            /// Repeats the slider layout of PaintMouseSensitivitySlider (label width plus 16)
            /// without drawing, so hit tests and clicks land on the same area that was painted. If
            /// one layout changes, the other must change with it.
            /// </summary>
            private Rectangle MouseSliderRectangle(Rectangle rectangle)
            {
                int labelSliderWidth = TextRenderer.MeasureText(Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont).Width + 16;
                rectangle = AssignmentDataRectangle(rectangle);
                rectangle.X += labelSliderWidth;
                rectangle.Width -= labelSliderWidth;
                return rectangle;
            }

            /// <summary>
            /// Parent is stored first because the click handlers later call Parent.Invalidate.
            /// </summary>
            protected void DisplayCommandMenu(Control parent, int x, int y)
            {
                Parent = parent;

                // Adjust for the menu so mouse is directly over menu title
                x += MenuXAdjust;
                y += MenuYAdjust;

                // These flags come from m_hat, while Way comes from the template control.
                bool unprogrammed = (PersistRole.EnumRoleType.Unprogrammed == m_hat.RoleType);
                bool fallback = (PersistRole.EnumRoleType.Fallback == m_hat.RoleType);
                bool buttons = (PersistRole.EnumRoleType.Programmed == m_hat.RoleType);

                ColouredMenuStrip contextMenu = new ColouredMenuStrip();

                ToolStripMenuItem unprogrammedMenuItem = new ToolStripMenuItem();
                unprogrammedMenuItem.Text = Pr0fileEditorForms.Localize.Unprogrammed;
                // Each item showing the current state is checked and gets no click handler, so
                // picking it again does nothing.
                if (unprogrammed)
                    unprogrammedMenuItem.CheckState = CheckState.Checked;
                else
                    unprogrammedMenuItem.Click += new EventHandler(this.OnMenuItemUnprogrammedClick);

                ToolStripMenuItem fallbackMenuItem = new ToolStripMenuItem();
                fallbackMenuItem.Text = Pr0fileEditorForms.Localize.Fallback;
                if (fallback)
                    fallbackMenuItem.CheckState = CheckState.Checked;
                else if (RoleFallbackWouldClashWithMiceAxis(CellControl))
                    fallbackMenuItem.Enabled = false;
                else
                    fallbackMenuItem.Click += new EventHandler(this.OnMenuItemFallbackClick);

                ToolStripMenuItem buttonMenuItem = new ToolStripMenuItem();
                buttonMenuItem.Text = Pr0fileEditorForms.Localize.Buttons;
                if (buttons)
                    buttonMenuItem.CheckState = CheckState.Checked;
                else
                    buttonMenuItem.Click += m_buttons;

                uint way = this.Way;

                ToolStripMenuItem way8MenuItem = new ToolStripMenuItem();
                way8MenuItem.Text = Pr0fileEditorForms.Localize.Way8;
                // The 8-way item matches the stored value 9 and the 4-way item matches 5. These
                // are the same values that Way8_Click and Way4_Click write and that ChildCells
                // tests.
                if (9 == way)
                    way8MenuItem.CheckState = CheckState.Checked;
                else
                    way8MenuItem.Click += m_8Way;

                ToolStripMenuItem way4MenuItem = new ToolStripMenuItem();
                way4MenuItem.Text = Pr0fileEditorForms.Localize.Way4;
                if (5 == way)
                    way4MenuItem.CheckState = CheckState.Checked;
                else
                    way4MenuItem.Click += m_4Way;

                ToolStripMenuItem mouseMenuItem = new ToolStripMenuItem();
                mouseMenuItem.Text = Pr0fileEditorForms.Localize.Mouse;
                if (Mouse)
                    mouseMenuItem.CheckState = CheckState.Checked;
                else if (MouseTaken)
                    mouseMenuItem.Enabled = false;
                else
                    mouseMenuItem.Click += m_Mouse;

                // Way choices come first, then a separator, then the four role choices.
                contextMenu.Items.AddRange(new ToolStripItem[] { way8MenuItem, way4MenuItem, new ToolStripSeparator(), unprogrammedMenuItem, fallbackMenuItem, buttonMenuItem, mouseMenuItem });
                contextMenu.Show(parent, x, y);
            }

            /// <summary>
            /// Changes the role on m_hat directly, notifies listeners, repaints, and broadcasts
            /// ScrollToControl so the view keeps this control in sight after the band rows appear.
            /// </summary>
            private void Buttons_Click(object sender, EventArgs e)
            {
                m_hat.RoleType = PersistRole.EnumRoleType.Programmed;
                Notifications.CallDataChanged(m_hat);
                Parent.Invalidate();

                ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
            }

            /// <summary>
            /// Writes 9 to the template hat. If the template is not a ControlHat, nothing happens.
            /// Repainting lets ChildCells switch to the full band list.
            /// </summary>
            private void Way8_Click(object sender, EventArgs e)
            {
                ControlHat hat = TemplateControlProgrammable as ControlHat;
                if (null != hat)
                {
                    hat.Way = 9;
                    Notifications.CallDataChanged(hat);
                    Parent.Invalidate();

                    ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
                }
            }

            /// <summary>
            /// Writes 5 to the template hat, the value ChildCells maps to the five-band subset.
            /// </summary>
            private void Way4_Click(object sender, EventArgs e)
            {
                ControlHat hat = TemplateControlProgrammable as ControlHat;
                if (null != hat)
                {
                    hat.Way = 5;
                    Notifications.CallDataChanged(hat);
                    Parent.Invalidate();

                    ICellCallback.Broadcast(new ICellCallbackArgs(CallbackMessage.ScrollToControl, this));
                }
            }

            /// <summary>
            /// Goes through ProfileOperations.SetControlRole instead of setting RoleType directly.
            /// Unlike the other handlers, it broadcasts no scroll message.
            /// </summary>
            private void Mouse_Click(object sender, EventArgs e)
            {
                Zalvazo.ProfileControl.ProfileOperations.SetControlRole(m_hat, PersistRole.EnumRoleType.Mouse);
                Parent.Invalidate();
            }

            #region CellBase Overrides

            /// <summary>
            /// The first region that matches wins. The menu button is tested first, then the slider
            /// area (only when a Mouse child exists), and finally the whole cell. The slider shows
            /// a hand cursor unless the hat is unprogrammed.
            /// </summary>
            public override bool HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
            {
                if (hitTestCells.HitTestRectangle(MenuButtonRectangle(rectangle), this, rectangle, (int)CellRegion.MenuButton, Cursors.Arrow))
                    return true;

                if (null != MouseRole(CellControl.RoleProgramming))
                {
                    if (hitTestCells.HitTestRectangle(MouseSliderRectangle(rectangle), this, rectangle, (int)CellRegion.CommandData, (PersistRole.EnumRoleType.Unprogrammed == CellControl.RoleType) ? Cursors.Arrow : Cursors.Hand))
                        return true;
                }

                return hitTestCells.HitTestRectangle(rectangle, this, rectangle, (int)CellRegion.All, Cursors.Arrow);
            }

            /// <summary>
            /// A right click anywhere, or a left click on the menu button, opens the menu.
            /// Otherwise a click inside the slider area, with a Mouse role and a Mouse child, turns
            /// the click position into a starting value and opens an in-place slider. When editing
            /// finishes, OnDataChanged runs.
            /// </summary>
            public override void Clicked(int x, int y, Rectangle rect, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
            {
                if (MenuButtonRectangle(rect).Contains(x, y) || (MouseButtons.Right == e.Button))
                {
                    DisplayCommandMenu(parent, x, y);
                }
                else
                {
                    Rectangle r = MouseSliderRectangle(rect);

                    if (r.Contains(x, y))
                    {
                        ControlProgrammable assignmentControl = CellControl.RoleProgramming;
                        if (null != assignmentControl)
                        {
                            if (PersistRole.EnumRoleType.Mouse == assignmentControl.RoleType)
                            {
                                SaiNode.Schema.SD.Mouse mouseRole = MouseRole(assignmentControl);
                                if (null != mouseRole)
                                {
                                    int sliderValue = MouseSlider.ClickEdited(r, mouseRole, x, y);

                                    // Kick off the in-place editing
                                    MouseSlider slider = new MouseSlider(parent, r, mouseRole, sliderValue, CellBackground);
                                    slider.InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>(OnDataChanged);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// When the hot region is the slider (CommandData), it is redrawn in its non-hot state.
            /// The menu button is drawn hot only when the cell is hot and the token is the menu
            /// button itself.
            /// </summary>
            public override void HotTrack(Graphics graphics, Rectangle rectangle, int token, bool hot)
            {
                base.HotTrack(graphics, rectangle, token, hot);

                CellRegion region = (CellRegion)token;
                if (CellRegion.CommandData == region)
                {
                    ControlProgrammable assignmentControl = CellControl.RoleProgramming;
                    PaintMouseSensitivitySlider(graphics, AssignmentDataRectangle(rectangle), assignmentControl, false);
                }

                if (IsFallingBack(CellControl.RoleType))
                    DrawFallbackIcon(graphics, rectangle);

                DrawMenuButton(graphics, MenuButtonRectangle(rectangle), CellBackground, (hot && ((int)CellRegion.MenuButton == token)), hot);
            }

            /// <summary>
            /// Taken from the hat node that was passed to the constructor.
            /// </summary>
            public override uint Hid
            {
                get
                {
                    return this.m_hat.Hid;
                }
            }
            #endregion
        }

        /// <summary>
        /// Always true, so every hat offers a cell menu.
        /// </summary>
        public override bool HasCellMenu
        {
            get { return true; }
        }

        /// <summary>
        /// Bands appear only when the programmed role is Buttons. For example, with Way 9 all nine
        /// cells are returned, with Way 5 the cells at indices 0, 1, 3, 5 and 7 are returned, and
        /// any other way or role gives an empty collection.
        /// </summary>
        public override ReadOnlyCollection<ICell> ChildCells
        {
            get
            {
                ControlProgrammable role = CellControl.RoleProgramming;
                if ((null != role) && (PersistRole.EnumRoleType.Programmed == role.RoleType))
                {
                    if (9 == m_header.Way)
                        return new ReadOnlyCollection<ICell>(m_9BandCells);
                    else if (5 == m_header.Way)
                        return new ReadOnlyCollection<ICell>(m_5BandCells);
                }
                return new ReadOnlyCollection<ICell>(m_emptyList);
            }
        }
        protected override ICell HeaderCell
        {
            get { return m_header; }
        }

        /// <summary>
        /// Connects this hat to a grid whose axis row height can enlarge this row.
        /// </summary>
        internal void SetExternalHeightReference(Grid grid)
        {
            m_grid = grid;
        }

        /// <summary>
        /// Takes the larger of the base height and the grid's axis height at the same Index. For
        /// example, a base of 3 and a grid value of 6 give 6.
        /// </summary>
        public override int NCellUnitsHigh
        {
            get
            {
                int unitsHigh = base.NCellUnitsHigh;
                if (null != m_grid)
                {
                    int altUnitsHigh = m_grid.AxisNCellUnitsHigh(Index);
                    if (altUnitsHigh > unitsHigh)
                        unitsHigh = altUnitsHigh;
                }
                return unitsHigh;
            }
        }

        /// <summary>
        /// Height from the role alone: 1 unless the role is Programmed, and then Way plus 1. For
        /// example, Way 9 gives 10 and Way 5 gives 6. When there is no role programming,
        /// CellControl's own role type is used.
        /// </summary>
        public int NCellUnitsHigh2
        {
            get
            {
                int unitsHigh = 1;
                ControlProgrammable role = CellControl.RoleProgramming;
                if (null == role)
                {
                    role = CellControl;
                }
                if (PersistRole.EnumRoleType.Programmed == role.RoleType)
                {
                    unitsHigh = ((int)m_header.Way) + 1;
                }
                return unitsHigh;
            }
        }
    }
}
