/*
 * Shows a mouse pointer control as one group row whose header edits both of its axes together. The
 * header constructor finds or creates the X and Y axis nodes and their sensitivity envelopes, then
 * makes the two axes agree on an envelope type. The X axis stands in as the cell's control for
 * references, hit tests and painting, while menu choices write the chosen envelope type to the
 * mouse and to both axes. Clicking the slider area, which responds only in Sensitivity mode, opens
 * an in-place MouseSlider whose finish runs OnDataChanged.
 */
using System;
using System.Collections.Generic;
using Zalvazo.ViewData;
using System.Collections.ObjectModel;
using SaiNode.Schema.SD;
using System.Windows.Forms;
using System.Drawing;
using SaiEdit;
using SaiNode;
using Zalvazo.Menu;

namespace Zalvazo.ViewData
{
    public class CellMousePointer : CellGroup
    {
        List<ICell> m_children = new List<ICell>();
        CellMousePointerHeader m_header;

        #region ICell interface
        override protected ICell HeaderCell
        {
            get
            {
                return m_header;
            }
        }

        override public ReadOnlyCollection<ICell> ChildCells
        {
            get
            {
                return new ReadOnlyCollection<ICell>( m_children );
            }
        }
        #endregion

        #region CellMousePointer
        /// <summary>
        /// The header is built at once, so any missing axis or sensitivity nodes are created under
        /// the mouse when this cell is constructed, not when it is first painted.
        /// </summary>
        public CellMousePointer( ControlMousePointer mouse )
        {
            m_header = new CellMousePointerHeader( mouse );
        }

        /// <summary>
        /// The thisControl argument is ignored; the header's X axis is passed to the base in its
        /// place, so the references attach to that axis node.
        /// </summary>
        public override void SetReferences( Profile profile, ControlList controlList, CommandList commandList, ShiftList shiftList, Shift shift, BaseHid templateHid, ControlProgrammable thisControl, Notifications notify )
        {
            base.SetReferences( profile, controlList, commandList, shiftList, shift, templateHid, m_header.XAxis, notify );
        }

        /// <summary>
        /// Painting is handed to the header alone, and the hot and hotButton flags are not passed
        /// on to it.
        /// </summary>
        protected override void PaintHot( Graphics graphics, Rectangle rectangle, bool hot, bool hotButton )
        {
            m_header.Paint( graphics, rectangle );
        }
        #endregion

        /// <summary>
        /// Header cell for the mouse row, bound to the X axis as its CellControl; it keeps
        /// references to both axes so that envelope changes can be applied to each.
        /// </summary>
        private class CellMousePointerHeader : CellBase
        {
            /// <summary>
            /// Hid values the constructor matches against existing axis children, and assigns to
            /// any axis it has to create.
            /// </summary>
            private const uint MouseAxisX = 0x10030;
            private const uint MouseAxisY = 0x10031;

            private ControlMousePointer m_mouse;
            private ControlMouseAxis m_xAxis;
            private ControlMouseAxis m_yAxis;
            /// <summary>
            /// These handlers are created once in the constructor and reused each time the menu is
            /// built, and they are attached only to the items for types other than the current one.
            /// </summary>
            private EventHandler m_menuItemUnprogrammedClick;
            private EventHandler m_menuItemFallback_Click;
            private EventHandler m_menuItemSensitivity_Click;

            public CellMousePointerHeader( ControlMousePointer mouse )
            {
                m_mouse = mouse;
                // First check to see if the X and Y exist
                foreach ( Base child in mouse )
                {
                    // Children that are not ControlMouseAxis, or whose Hid matches neither
                    // constant, are skipped; if two children share a Hid, the later one wins.
                    ControlMouseAxis mouseAxis = child as ControlMouseAxis;
                    if ( null != mouseAxis )
                    {
                        if ( MouseAxisX == mouseAxis.Hid )
                        {
                            m_xAxis = mouseAxis;
                        }
                        else if ( MouseAxisY == mouseAxis.Hid )
                        {
                            m_yAxis = mouseAxis;
                        }
                    }
                }

                // We need an X axis
                if ( null == m_xAxis )
                {
                    // A created axis is marked Save and given the X Hid, so from then on it is
                    // stored with the mouse like an existing one.
                    m_xAxis = ControlMouseAxis.CreateNode( mouse );
                    m_xAxis.Save = true;
                    m_xAxis.Hid = MouseAxisX;
                }

                //and a Y axis
                if ( null == m_yAxis )
                {
                    // Same for Y; after this both axis fields are non-null.
                    m_yAxis = ControlMouseAxis.CreateNode( mouse );
                    m_yAxis.Save = true;
                    m_yAxis.Hid = MouseAxisY;
                }

                // initialize sensitivity - we always want an X axis
                EnvelopeSensitivity sensitivity = m_xAxis.FindChild( EnvelopeSensitivity.StaticTag ) as EnvelopeSensitivity;
                // Records whether the X sensitivity envelope had to be created, which decides
                // below which axis supplies the envelope type.
                bool xChildInited = false;
                if ( null == sensitivity )
                {
                    xChildInited = true;
                    sensitivity = EnvelopeSensitivity.CreateNode( m_xAxis );
                    sensitivity.Save = true;
                }

                // The Y axis gets its own sensitivity envelope the same way, tracked in
                // yChildInited.
                EnvelopeSensitivity ySens = m_yAxis.FindChild( EnvelopeSensitivity.StaticTag ) as EnvelopeSensitivity;
                bool yChildInited = false;
                if ( null == ySens )
                {
                    yChildInited = true;
                    ySens = EnvelopeSensitivity.CreateNode( m_yAxis );
                    ySens.Save = true;
                }

                // If only X was new, it copies Y's type; if both were new, both start as
                // Sensitivity; if X already existed, Y copies X's type whatever Y had. For
                // example, an existing X set to Fallback with a new Y leaves Fallback on both.
                if ( xChildInited )
                {
                    if ( !yChildInited )
                    {
                        m_xAxis.EnvelopeType = m_yAxis.EnvelopeType;
                    }
                    else
                    {
                        m_xAxis.EnvelopeType = PersistEnvelopes.EnumEnvelopeType.Sensitivity;
                        m_yAxis.EnvelopeType = PersistEnvelopes.EnumEnvelopeType.Sensitivity;
                    }
                }
                else
                {
                    m_yAxis.EnvelopeType = m_xAxis.EnvelopeType;
                }

                // Just in case we've copied some exported information into this mouse
                m_mouse.MiddleHandlePosition = sensitivity.Sensitivity;

                // From here on, the X axis is the control this cell reads EnvelopeType and
                // EnvelopeProgramming from.
                CellControl = m_xAxis;

                m_menuItemUnprogrammedClick = new EventHandler( OnMenuItemUnprogrammedClick );
                m_menuItemFallback_Click = new EventHandler( OnMenuItemFallbackClick );
                m_menuItemSensitivity_Click = new EventHandler( OnMenuItemSensitivity_Click );
            }

            /// <summary>
            /// Regions are tested in order, so the menu button wins over the slider and the slider
            /// over the name, which covers the whole rectangle as the last case. The slider shows a
            /// hand cursor only when the envelope type is Sensitivity.
            /// </summary>
            public override bool HitTest( Rectangle rectangle, IHitTestCells hitTestCells )
            {
                if ( hitTestCells.HitTestRectangle( MenuButtonRectangle( rectangle ), this, rectangle, (int) CellRegion.MenuButton, Cursors.Arrow ) )
                {
                    return true;
                }

                if ( hitTestCells.HitTestRectangle( MouseSliderRectangle( rectangle ), this, rectangle, (int) CellRegion.CommandData,
                    PersistEnvelopes.EnumEnvelopeType.Sensitivity != CellControl.EnvelopeType ? Cursors.Arrow : Cursors.Hand ) )
                {
                    return true;
                }

                return hitTestCells.HitTestRectangle( rectangle, this, rectangle, (int) CellRegion.Name, Cursors.Arrow );
            }

            /// <summary>
            /// Base hot tracking runs first. The slider is then redrawn unhot while the pointer is
            /// in the data region, and the menu button is drawn hot only when the tracked region is
            /// the menu button.
            /// </summary>
            public override void HotTrack( Graphics graphics, Rectangle rectangle, int token, bool hot )
            {
                base.HotTrack( graphics, rectangle, token, hot );
                CellRegion region = (CellRegion) token;
                if ( CellRegion.CommandData == region )
                {
                    // The slider is drawn only when the axis has envelope programming whose parent
                    // is a ControlMousePointer.
                    ControlProgrammable cp = CellControl.EnvelopeProgramming;
                    if ( null != cp )
                    {
                        ControlMousePointer parent = cp.Parent as ControlMousePointer;
                        if ( null != parent )
                        {
                            PaintMouseSensitivitySlider( graphics, AssignmentDataRectangle( rectangle ), parent, false );
                        }
                    }
                }

                DrawMenuButton( graphics, MenuButtonRectangle( rectangle ), CellBackground, hot && CellRegion.MenuButton == region, hot );
            }


            /// <summary>
            /// A click on the menu button, or any right click, opens the envelope menu; otherwise a
            /// click does something only inside the slider area while the type is Sensitivity.
            /// </summary>
            public override void Clicked( int x, int y, Rectangle rect, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token )
            {
                if ( MenuButtonRectangle( rect ).Contains( x, y ) || MouseButtons.Right == e.Button )
                {
                    // Returns straight away so the same click never also starts a slider edit.
                    DisplayCommandMenu( parent, x, y );
                    return;
                }

                Rectangle mouseSensRectangle = MouseSliderRectangle( rect );
                if ( mouseSensRectangle.Contains( x, y )
                    && PersistEnvelopes.EnumEnvelopeType.Sensitivity == CellControl.EnvelopeType )
                {
                    ControlMousePointer mouse = m_mouse;
                    if ( null != mouse )
                    {
                        // Before the slider opens, the mouse is set to Sensitivity and goes
                        // through UpSaveFlag, Save = true and DownSaveFlag, in that order.
                        m_mouse.EnvelopeType = PersistEnvelopes.EnumEnvelopeType.Sensitivity;
                        mouse.UpSaveFlag( true );
                        mouse.Save = true;
                        mouse.DownSaveFlag( true );
                        IMousePointer cmp = mouse;
                        if ( null != cmp )
                        {
                            // The value ClickEdited gives for this click position is passed to the
                            // new MouseSlider, which is placed over the slider rectangle;
                            // OnDataChanged runs when its in-place edit finishes.
                            int edited = MouseSlider.ClickEdited( mouseSensRectangle, cmp, x, y );
                            MouseSlider slider = new MouseSlider( parent, mouseSensRectangle, cmp, edited, CellBackground );
                            slider.InplaceFinished += OnDataChanged;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a fresh menu each time with the three envelope types; the current type
            /// appears checked and has no click handler, so choosing it again does nothing.
            /// </summary>
            private void DisplayCommandMenu( Control parent, int x, int y )
            {
                Parent = parent;
                x += MenuXAdjust;
                y += MenuYAdjust;
                ColouredMenuStrip menu = new ColouredMenuStrip();
                bool isFallback = (PersistEnvelopes.EnumEnvelopeType.Fallback == CellControl.EnvelopeType);
                bool isUnprogrammed = (PersistEnvelopes.EnumEnvelopeType.Unprogrammed == CellControl.EnvelopeType);
                bool isSensitivity = (PersistEnvelopes.EnumEnvelopeType.Sensitivity == CellControl.EnvelopeType);

                ToolStripMenuItem menuItemUnprogrammed = new ToolStripMenuItem();
                menuItemUnprogrammed.Text = Pr0fileEditorForms.Localize.Unprogrammed;
                if ( isUnprogrammed )
                {
                    menuItemUnprogrammed.CheckState = CheckState.Checked;
                }
                else
                {
                    menuItemUnprogrammed.Click += m_menuItemUnprogrammedClick;
                }

                ToolStripMenuItem menuItemFallback = new ToolStripMenuItem();
                menuItemFallback.Text = Pr0fileEditorForms.Localize.Fallback;
                if ( isFallback )
                {
                    menuItemFallback.CheckState = CheckState.Checked;
                }
                else
                {
                    menuItemFallback.Click += m_menuItemFallback_Click;
                }

                ToolStripMenuItem menuItemSensitivity = new ToolStripMenuItem();
                menuItemSensitivity.Text = Pr0fileEditorForms.Localize.Sensitivity;
                if ( isSensitivity )
                {
                    menuItemSensitivity.CheckState = CheckState.Checked;
                }
                else
                {
                    menuItemSensitivity.Click += m_menuItemSensitivity_Click;
                }

                // Items appear in the fixed order Unprogrammed, Fallback, Sensitivity.
                menu.Items.AddRange( new ToolStripItem[] { menuItemUnprogrammed, menuItemFallback, menuItemSensitivity } );

                menu.Show( parent, x, y );
            }
            private void OnMenuItemUnprogrammedClick( object sender, EventArgs e )
            {
                SetEnvelopeType( PersistEnvelopes.EnumEnvelopeType.Unprogrammed );
            }

            private void OnMenuItemFallbackClick( object sender, EventArgs e )
            {
                SetEnvelopeType( PersistEnvelopes.EnumEnvelopeType.Fallback );
            }

            private void OnMenuItemSensitivity_Click( object sender, EventArgs e )
            {
                SetEnvelopeType( PersistEnvelopes.EnumEnvelopeType.Sensitivity );
            }

            /// <summary>
            /// Writes the type to the mouse and to both axes so they stay in step, as the
            /// constructor left them. A data change is raised for each axis, but not for the mouse
            /// itself.
            /// </summary>
            private void SetEnvelopeType( PersistEnvelopes.EnumEnvelopeType envelopeType )
            {
                m_mouse.EnvelopeType = envelopeType;
                if ( null != m_xAxis )
                {
                    m_xAxis.EnvelopeType = envelopeType;
                    Notifications.CallDataChanged( m_xAxis );
                }

                if ( null != m_yAxis )
                {
                    m_yAxis.EnvelopeType = envelopeType;
                    Notifications.CallDataChanged( m_yAxis );
                }
            }

            /// <summary>
            /// Read by the outer cell's SetReferences as the control to reference.
            /// </summary>
            public ControlMouseAxis XAxis
            {
                get
                {
                    return m_xAxis;
                }
            }

            #region CellHeader
            /// <summary>
            /// Draws the base, then the name, then the slider when the programming is in
            /// Sensitivity mode, then the highlight and finally the fallback icon, so later items
            /// paint over earlier ones.
            /// </summary>
            protected override void PaintHot( Graphics graphics, Rectangle rectangle, bool hot, bool hotButton )
            {
                base.PaintHot( graphics, rectangle, hot, hotButton );
                // The type falls back to Fallback when there is no control, and it decides whether
                // the fallback icon is drawn.
                PersistEnvelopes.EnumEnvelopeType type = (null != CellControl) ? CellControl.EnvelopeType : PersistEnvelopes.EnumEnvelopeType.Fallback;

                ControlProgrammable cp = CellControl.EnvelopeProgramming;
                PaintName( graphics, rectangle );

                if ( null != cp && PersistEnvelopes.EnumEnvelopeType.Sensitivity == cp.EnvelopeType )
                {
                    ControlMousePointer parent = cp.Parent as ControlMousePointer;
                    if ( null != parent )
                    {
                        PaintMouseSensitivitySlider( graphics, AssignmentDataRectangle( rectangle ), parent, hot );
                    }
                }

                if ( Highlighted )
                {
                    HighlightRectangle( graphics, rectangle );
                }

                if ( IsFallingBack( type ) )
                {
                    CellBase.DrawFallbackIcon( graphics, rectangle );
                }
            }

            /// <summary>
            /// Clears the description area, then draws the template name using the whole rectangle.
            /// </summary>
            private void PaintName( Graphics graphics, Rectangle rectangle )
            {
                Rectangle nameRectangle = AssignmentDescriptionRectangle( rectangle );
                FillRectangle( graphics, nameRectangle );

                DrawString( graphics, rectangle, TemplateName );
            }
            #endregion

            /// <summary>
            /// Lays out from left to right: the localized Sensitivity label, then the 16-pixel X/Y
            /// icon column, then the slider in the space left over. Nothing beyond the fill is
            /// drawn unless the mouse is in Sensitivity mode.
            /// </summary>
            private void PaintMouseSensitivitySlider( Graphics graphics, Rectangle rectangle, ControlMousePointer cmp, bool hot )
            {
                FillRectangle( graphics, rectangle );

                if ( PersistEnvelopes.EnumEnvelopeType.Sensitivity == cmp.EnvelopeType )
                {
                    CellBase.DrawString( graphics, rectangle, Pr0fileEditorForms.Localize.Sensitivity );
                    // The label width is measured with the default system font;
                    // MouseSliderRectangle repeats this measurement so clicks line up with the
                    // drawn slider.
                    int width = TextRenderer.MeasureText( Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont ).Width;
                    rectangle.X += width;
                    rectangle.Width -= width;

                    width = DrawSliderIcons( graphics, rectangle );
                    rectangle.X += width;
                    rectangle.Width -= width;

                    MouseSlider.Draw( graphics, rectangle, cmp, hot, CellBackground );
                }
            }

            /// <summary>
            /// Draws the X icon at the top and the Y icon with its top moved down by the height
            /// less 12; the returned 16 is the width the caller skips past. For a row 20 pixels
            /// high, the Y icon starts 8 pixels below the X icon.
            /// </summary>
            static private int DrawSliderIcons( Graphics graphics, Rectangle rectangle )
            {
                graphics.DrawIconUnstretched( CellBase.XIcon, rectangle );
                rectangle.Y += rectangle.Height - 12;
                graphics.DrawIconUnstretched( CellBase.YIcon, rectangle );
                return 16;
            }

            /// <summary>
            /// Must match the layout in PaintMouseSensitivitySlider: the label width plus the 16
            /// returned by DrawSliderIcons. For a label 60 pixels wide and a data rectangle at X
            /// 100 with width 200, the slider rectangle starts at X 176 with width 124.
            /// </summary>
            private Rectangle MouseSliderRectangle( Rectangle rectangle )
            {
                int width = TextRenderer.MeasureText( Pr0fileEditorForms.Localize.Sensitivity, SystemFonts.DefaultFont ).Width + 16; // Icon

                rectangle = AssignmentDataRectangle( rectangle );
                rectangle.X += width;
                rectangle.Width -= width;

                return rectangle;
            }
        }
    }

}
