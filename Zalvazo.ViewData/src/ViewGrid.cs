/*
 * Draws a scrollable grid in which each Column holds one cell per row, with a separate header
 * child control above it that scrolls only horizontally. The window's own scrollbar positions,
 * read and written through the scroll API, are the only record of scroll offsets, so painting, hit
 * testing and header placement all translate by HScrollPos and VScrollPos. Mouse movement runs
 * HitTest into a hot-track record that alternates two buffers, which lets SetCursor detect
 * entering and leaving cells, redraw them and raise the enter and leave events that drive
 * selection. Mouse down runs HitTest into a drag record that either clicks a cell, starts a column
 * resize at a divider or starts a column reorder at a header; mouse up commits that drag and
 * capture loss cancels it. Changes reported through Notifications are rebroadcast on the shared
 * profile events, and responder methods such as ControlDataChanged, NewShift and DelShift rebuild
 * columns, refit the layout and repaint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Zalvazo;
using Zalvazo.Helpers;
using Zalvazo.Interfaces;
using Zalvazo.CustomArgs;
using PInvoke.ScrollApi;
using SaiEdit;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// The constructor hands this control to the header as its ColumnDragger, which is why the
    /// drag-columns members are public.
    /// </summary>
    public class ViewGrid : UserControl, IDragColumns
    {
        /// <summary>
        /// WndProc answers WM_GETDLGCODE with DLGC_WANTALLKEYS, so a hosting dialog passes
        /// navigation keys to this control instead of using them to move focus. It also turns
        /// WM_MOUSEWHEEL into vertical scroll steps.
        /// </summary>
        private const int WM_GETDLGCODE = 0x0087;
        internal const int WM_SETCURSOR = 0x0020;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int DLGC_WANTALLKEYS = 0x0004;

        /// <summary>
        /// Set when a divider drag starts and cleared by a committed divider drag in
        /// EndDragColumns. While it is set, Paint skips SetCursor so the resize cursor is not
        /// replaced in the middle of the drag.
        /// </summary>
        private bool m_resizingColumn;
        /// <summary>
        /// The cell that is currently highlighted, paired with SelectedRectangle in client
        /// coordinates. Hover events and ThreadSafe_ScrolltoHid set it, and HitTest checks it
        /// before any column.
        /// </summary>
        private ICell m_selectedCell;
        /// <summary>
        /// The last cell whose Selected flag was set by the enter handler; the leave handler and
        /// the SelectedCell setter clear that flag again.
        /// </summary>
        private ICell m_mouseOverCell;
        /// <summary>
        /// Backing delegates for the public MouseEnterCell and MouseLeaveCell events. The
        /// constructor subscribes the grid's own handlers first, so those run before any outside
        /// subscriber.
        /// </summary>
        private EventHandler<MouseCellEventArgs> m_mouseEnterCell;
        private EventHandler<MouseCellEventArgs> m_mouseLeaveCell;

        /// <summary>
        /// Owns the context menus and the image list created in InitializeComponent, and is
        /// disposed in Dispose.
        /// </summary>
        private IContainer components;
        private ContextMenuStrip m_buttonCellMenu;
        private ToolStripMenuItem m_buttonMenuItemKeyPresses;
        private ToolStripMenuItem m_buttonMenuItemMacro;
        private ToolStripMenuItem m_buttonMenuItemAdvanced;
        private ContextMenuStrip m_shiftCommandMenu;
        private ToolStripMenuItem m_shiftMenuItemKeyPresses;
        private ToolStripMenuItem m_shiftMenuItemMacro;
        private ToolStripMenuItem m_shiftMenuItemAdvanced;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem m_buttonMenuItemFallBack;
        private ToolStripMenuItem m_buttonMenuItemDefaultBehaviour;
        private ToolStripMenuItem m_buttonMenuItemSuppress;
        private ImageList m_imagelist;

        /// <summary>
        /// ScrollToHid packs its arguments into an object array and passes them through this
        /// helper's MakeThreadSafe to ThreadSafe_ScrolltoHid, instead of calling that method
        /// directly.
        /// </summary>
        private Zalvazo.Helpers.Threading m_threadHelper = new Zalvazo.Helpers.Threading();
        /// <summary>
        /// The hot-tracking record used by SetCursor. It keeps the current and previous hit so a
        /// change of cell or region can be detected. It is replaced with a new instance whenever a
        /// cell reference must be dropped.
        /// </summary>
        private HotTrackHitRecord m_setcursorHitRecord = new HotTrackHitRecord();
        /// <summary>
        /// One record shared by the start, move and end of a mouse press. The HitResult and Col set
        /// in StartDragColumns are what MoveDragColumns and EndDragColumns later act on.
        /// </summary>
        private DragHitRecord m_mouseclickHitRecord = new DragHitRecord();

        /// <summary>
        /// Creates the model grid and header before any events are wired, so no handler can see a
        /// null DataGrid or GridHeader.
        /// </summary>
        public ViewGrid()
        {
            // Runs first, which also wires the designer's mouse-move, mouse-leave and resize
            // handlers before DataGrid exists.
            InitializeComponent();

            this.ProfileEvents = Zalvazo.ProfileEvents.EventsInstance.Events;
            DataGrid = new Grid();
            this.Notifications = new Notifications();
            GridHeader = new ViewGridHeader();

            this.DoubleBuffered = true;
            GridHeader.ColumnDragger = this;
            this.Font = SystemFonts.DefaultFont;
            this.Dock = DockStyle.Fill;

            GridHeader.Grid = DataGrid;
            this.Controls.Add(GridHeader);
            // One extra pixel leaves room for the line between the header and the first row.
            // HitTest and DataBottom count that same pixel.
            GridHeader.Height = DataGrid.MaxHeaderCellHeight + 1;

            // Model-side changes arrive here; each handler only rebroadcasts them as profile
            // events.
            this.Notifications.DataChanged += Event_DataChanged;
            this.Notifications.NewShift += Event_NewShift;
            this.Notifications.DelShift += Event_DelShift;

            // Cells use this callback to ask the grid to scroll to them or to refresh
            // hot-tracking; see Event_ICellCallback.
            CellBase.ICellCallback.Register(new Handler<ICellCallbackArgs>(Event_ICellCallback));

            this.Paint += new PaintEventHandler(Event_ViewGrid_Paint);
            this.VisibleChanged += new EventHandler(Event_ViewGrid_VisibleChanged);
            // The grid's own handlers turn enter and leave notifications into changes of
            // SelectedCell and SelectedRectangle.
            m_mouseEnterCell += new EventHandler<MouseCellEventArgs>(Event_ViewGrid_MouseEnterCell);
            m_mouseLeaveCell += new EventHandler<MouseCellEventArgs>(Event_ViewGrid_MouseLeaveCell);
            // Leaving through the header also refreshes hot-tracking, so a header cell does not
            // stay drawn as hot.
            GridHeader.MouseLeave += new EventHandler(Event_ViewGrid_MouseLeave);
        }

        #region Properties
        /// <summary>
        /// Assigning the same reference returns at once and does no repaint. Otherwise the old cell
        /// is repainted unhighlighted before the field changes, because UnhighlightControl needs
        /// the old SelectedRectangle. Callers set SelectedRectangle themselves after this.
        /// </summary>
        public ICell SelectedCell
        {
            get
            {
                return m_selectedCell;
            }
            set
            {
                if (object.ReferenceEquals(m_selectedCell, value))
                {
                    return;
                }

                // Clearing the selection also clears the Selected flag of the hovered cell, so no
                // cell stays marked after a scroll or a data change.
                if (null == value && null != m_mouseOverCell)
                {
                    m_mouseOverCell.Selected = false;
                }

                UnhighlightControl();
                m_selectedCell = value;
            }
        }

        /// <summary>
        /// When false, HitTestColumn never reports a divider, a header press never starts a
        /// reorder, and hovering a header cell leaves the cursor as it was.
        /// </summary>
        public bool ColumnDraggingEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// When false, UpdateHorizontalScrollbar returns at once and the horizontal scrollbar range
        /// and page are left unchanged.
        /// </summary>
        public bool UseHScroll
        {
            get;
            set;
        }

        /// <summary>
        /// The selected cell's rectangle in grid client coordinates; Empty means no selection.
        /// HitTest, HighlightControl and UnhighlightControl act only when it is not Empty.
        /// </summary>
        public Rectangle SelectedRectangle
        {
            get;
            protected set;
        }

        protected ViewGridHeader GridHeader
        {
            get;
            set;
        }

        protected Grid DataGrid
        {
            get;
            private set;
        }

        /// <summary>
        /// AddShiftStateColumn and SetCellEnabledStates do nothing while Controller or Profile is
        /// null.
        /// </summary>
        protected SaiNode.Schema.SD.Controller Controller
        {
            get;
            set;
        }

        protected SaiNode.Schema.SD.Profile Profile
        {
            get;
            set;
        }

        protected Notifications Notifications
        {
            get;
            private set;
        }

        protected IProfileEvents ProfileEvents
        {
            get;
            private set;
        }
        #endregion

        // invalidate the header along with the grid
        public new void Invalidate()
        {
            base.Invalidate();
            GridHeader.Invalidate();
        }

        // DragColumns implementation
        public int OverColumnIndex
        {
            get;
            protected set;
        }

        /// <summary>
        /// Draws drag feedback for the current drag. The record's Move returns at once when no drag
        /// was started.
        /// </summary>
        public void MoveDragColumns()
        {
            m_mouseclickHitRecord.Move();
        }

        /// <summary>
        /// Hit-tests the current cursor position, not e.Location, and then, depending on what was
        /// hit, starts a resize, starts a reorder, forwards a click to a cell or just closes the
        /// in-place editor.
        /// </summary>
        public void StartDragColumns(MouseEventArgs e)
        {
            // m_mouseclickHitRecord
            HitTest(m_mouseclickHitRecord);

            if (DragHitRecord.WhatHit.HEADERCELL == m_mouseclickHitRecord.HitResult &&
                0 == m_mouseclickHitRecord.HitTestCells.Token)
            {
                // this is really the header, but there was no data there so it was given a token of zero
                // so treat it as a header
                m_mouseclickHitRecord.HitResult = DragHitRecord.WhatHit.HEADER;
            }

            switch (m_mouseclickHitRecord.HitResult)
            {
            // A divider hit closes any in-place editor and then records the divider position as
            // the start of a width drag.
            case DragHitRecord.WhatHit.COLUMNDIVIDER:
                SaiInplaceEdit.InplaceEditManager.Instance.Close(true);
                // Paint reads this flag, so it must be set before StartDrag draws anything.
                m_resizingColumn = true;

                m_mouseclickHitRecord.StartDrag(this, GridHeader);
                break;

            case DragHitRecord.WhatHit.HEADER:
                // A header press with dragging disabled does nothing, not even close the editor.
                if (false == ColumnDraggingEnabled)
                {
                    break;
                }

                // the new state column can't be dragged
                if (m_mouseclickHitRecord.Col != DataGrid.NewShiftColumn)
                {
                    SaiInplaceEdit.InplaceEditManager.Instance.Close(true);
                    m_mouseclickHitRecord.StartDrag(this, GridHeader);
                }
                break;

            case DragHitRecord.WhatHit.HEADERCELL:
                {
                    // Header cells are given GridHeader as their control and body cells are given
                    // this grid. This matches the control passed to HitTestCell when they were
                    // hit-tested, so the rectangles are in that control's coordinates.
                    ICell cell = m_mouseclickHitRecord.Cell;
                    if (null != cell)
                    {
                        cell.Clicked(
                            m_mouseclickHitRecord.Pt.X,
                            m_mouseclickHitRecord.Pt.Y,
                            m_mouseclickHitRecord.CellRectangle,
                            m_mouseclickHitRecord.HitRectangle,
                            GridHeader, // headerControl
                            e,
                            m_mouseclickHitRecord.HitTestCells.Token);
                    }
                    break;
                }

            case DragHitRecord.WhatHit.CELL:
                {
                    ICell cell = m_mouseclickHitRecord.Cell;
                    if (null != cell)
                    {
                        cell.Clicked(
                            m_mouseclickHitRecord.Pt.X,
                            m_mouseclickHitRecord.Pt.Y,
                            m_mouseclickHitRecord.CellRectangle,
                            m_mouseclickHitRecord.HitRectangle,
                            this, // gridControl
                            e, // ButtonClick
                            m_mouseclickHitRecord.HitTestCells.Token);
                    }
                    break;
                }

            // A press outside every column and header closes the in-place editor.
            case DragHitRecord.WhatHit.NOTHING:
            default:
                SaiInplaceEdit.InplaceEditManager.Instance.Close(true);
                break;
            }
        }
        
        /// <summary>
        /// Called with commit true from OnMouseUp and with false when capture is lost. EndDrag
        /// first erases the drag feedback and, for a committed divider drag, applies the new width.
        /// After that, a committed divider drag updates the horizontal scrollbar and a committed
        /// header drag moves the column.
        /// </summary>
        public void EndDragColumns(bool commit)
        {
            m_mouseclickHitRecord.EndDrag(commit);

            if (true == commit)
            {
                if (m_mouseclickHitRecord.HitResult == DragHitRecord.WhatHit.COLUMNDIVIDER)
                {
                    Size clientRectangleSizeScrolled;
                    Size bodySize;
                    using (Graphics graphics = this.CreateGraphics())
                    {
                        // The body area is the client height minus the header and its one-pixel
                        // divider; the width is the full client width.
                        clientRectangleSizeScrolled = new Size(
                            this.ClientRectangle.Width,
                            this.ClientRectangle.Height - this.DataGrid.MaxHeaderCellHeight - 1);
                        bodySize = this.DataGrid.BodySize;
                        graphics.Dispose();
                    }

                    // avoid in Invalidate being called before m_resizingColumn is reset so that SetCursor will be called
                    m_resizingColumn = false;

                    // The returned width becomes the horizontal page size, and the body width
                    // becomes the range. This lets the scrollbar pick up a column width just
                    // changed by EndDrag.
                    Size availableSpaceAccountingForScrollbars =
                        PInvoke.ScrollApi.ScrollApiClass.AvailableSpaceAccountingForScrollbars(Handle, clientRectangleSizeScrolled, bodySize);
                    UpdateHorizontalScrollbar(availableSpaceAccountingForScrollbars.Width, bodySize.Width);
                }
                else if (m_mouseclickHitRecord.HitResult == DragHitRecord.WhatHit.HEADER && ColumnDraggingEnabled)
                {
                    // Dropping the new-shift column, or a drag with no column, changes nothing.
                    Column dragButtonColumn = m_mouseclickHitRecord.Col;
                    if (null != dragButtonColumn && dragButtonColumn != DataGrid.NewShiftColumn)
                    {
                        // Hit-tests again at the release point; DataColumnUnderMouse then finds
                        // the target column from the cursor's content x.
                        HitTest(m_mouseclickHitRecord);
                        Column hitColumn = DataColumnUnderMouse();

                        if (hitColumn != dragButtonColumn)
                        {
                            // The target index is taken before removal. For columns A,B,C,D,
                            // dropping B on D gives index 3; after removing B the count is 3, so B
                            // is appended: A,C,D,B. Dropping D on B gives index 1 and D is
                            // inserted there: A,D,B,C. Dragging right lands after the target and
                            // dragging left lands before it.
                            int indexOfHitColumn = (null != hitColumn) ? DataGrid.Columns.IndexOf(hitColumn) : -1;

                            DataGrid.Columns.Remove(dragButtonColumn);
                            // -1 means the release was past the last column, so the column goes to
                            // the end.
                            if (-1 == indexOfHitColumn || indexOfHitColumn >= DataGrid.Columns.Count)
                            {
                                DataGrid.Columns.Add(dragButtonColumn);
                            }
                            else
                            {
                                DataGrid.Columns.Insert(indexOfHitColumn, dragButtonColumn);
                            }

                            // left is in content coordinates. right is the content x of the
                            // visible right edge, for example client right 500 plus scroll 100
                            // gives 600.
                            int left = this.LeftEdge(dragButtonColumn);
                            int xScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                            int right = this.ClientRectangle.Right + xScroll;

                            // If the column's right edge is off the client rectangle and there's
                            // more data to the right of the 
                            // view then scroll the minimum amount that will
                            // put the column back in view.
                            if (left + dragButtonColumn.Width > right)
                            {
                                // The column's end less the client width: a column at 550, 161
                                // wide, in a client 500 wide gives 211, clamped to zero when negative.
                                left = left + dragButtonColumn.Width - this.ClientRectangle.Width;
                                if (left < 0) left = 0;

                                PInvoke.ScrollApi.SCROLLINFO si = new PInvoke.ScrollApi.SCROLLINFO(this.Handle, ScrollOrientation.HorizontalScroll);
                                si.nPos = left;
                                PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si, 1);
                                // Reads the position back after Windows clamps it to the range, so
                                // the header is moved by the value actually applied.
                                PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si);

                                // Placing the header child at minus the scroll position keeps its
                                // columns in line with the horizontally scrolled body.
                                SafeNativeMethods.SetWindowPos(GridHeader.Handle,
                                    (IntPtr)0, -si.nPos, // x
                                    0, // y
                                    0, // cx ignored
                                    0, // cy ignored
                                    0x0001 | // SWP_NOSIZE ignores cx cy
                                    0x0004 | //SWP_NOZORDER
                                    0x0010); // SWP_NOACTIVATE prevent spontaneous message
                            }
                            // If the column's left edge is off the client rectangle and there's
                            // more data to the left of the 
                            // view then scroll the data back to where it was.
                            else if (left < xScroll)
                            {
                                PInvoke.ScrollApi.SCROLLINFO si = new PInvoke.ScrollApi.SCROLLINFO(this.Handle, ScrollOrientation.HorizontalScroll);
                                si.nPos = left;
                                PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si, 1);
                                PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si);

                                SafeNativeMethods.SetWindowPos(GridHeader.Handle,
                                    (IntPtr)0, -si.nPos, // x
                                    0,
                                    0,
                                    0,
                                    0x0001 | // SWP_NOSIZE ignores cx cy
                                    0x0004 | //SWP_NOZORDER
                                    0x0010); // SWP_NOACTIVATE prevent spontaneous message
                            }
                            // The header lays out again for the new column order before both
                            // controls repaint.
                            GridHeader.LayoutControls();
                            Invalidate(); // for the header to call paint
                        }
                    }
                }
            }
        }

        // End of DragColumns implementation
        
        // Responders
        // Notifications from HeaderCell
        protected void ControlDataChanged(ControlDataChangeArgs args)
        {
            args.ToString();

            // for mouse entercell leavecell to make sure
            EventHandler<MouseCellEventArgs> handler = m_mouseLeaveCell;
            if (null != handler)
            {
                handler(this,
                    new MouseCellEventArgs(
                    null, // not default
                    Rectangle.Empty));
            }

            // Dropping the hot-track record removes the reference to a cell that may be replaced.
            // The next PrepareToHit then starts from a fresh pair of buffers.
            if (null != m_setcursorHitRecord.HitTestCellsCur &&
                null != m_setcursorHitRecord.HitTestCellsCur.Cell)
            {
                // clear reference to it
                m_setcursorHitRecord = new HotTrackHitRecord();
            }

            // Shift flags are recomputed before layout, then everything, including the header,
            // repaints.
            SetCellEnabledStates();
            DoResize();
            Invalidate(true);
        }
        
        // Notifications from DataGrid
        // Start off stuff getting model data and displaying it
        protected void LoadColumns(SaiNode.Schema.SD.Profile profile, SaiNode.Schema.SD.Controller controller)
        {
            if (null == controller || null == profile)
            {
                return;
            }

            SaiNode.Schema.SD.ControlList controlList = Zalvazo.ProfileControl.ProfileParts.Instance.ControlList;
            SaiNode.Schema.SD.ShiftList shiftList = Zalvazo.ProfileControl.ProfileParts.Instance.ShiftList;
            SaiNode.Schema.SD.CommandList commands = Zalvazo.ProfileControl.ProfileParts.Instance.CommandList;

            // When there is no shift list, the existing columns are kept as they are.
            if (null != shiftList)
            {
                DataGrid.Columns.Clear();

                foreach (SaiNode.Base entry in shiftList)
                {
                    SaiNode.Schema.SD.Shift shift = entry as SaiNode.Schema.SD.Shift;
                    DataGrid.AddShiftColumn(shift, profile, commands, controlList, shiftList, this.Notifications);
                }

                UpdateGrid(profile, commands, controlList, shiftList);
            }

            // pick up extra column
            OnSizeChanged(new System.EventArgs());
            Invalidate(true);
        }

        /// <summary>
        /// Appends one column for the new shift using the stored Profile and the shared lists, then
        /// rebinds the new-shift column and recomputes shift flags through UpdateGrid.
        /// </summary>
        protected void AddShiftStateColumn(SaiNode.Schema.SD.Shift newShift)
        {
            if (null == Controller || null == Profile)
            {
                return;
            }

            SaiNode.Schema.SD.ControlList controlList = Zalvazo.ProfileControl.ProfileParts.Instance.ControlList;
            SaiNode.Schema.SD.ShiftList shiftList = Zalvazo.ProfileControl.ProfileParts.Instance.ShiftList;
            SaiNode.Schema.SD.CommandList commands = Zalvazo.ProfileControl.ProfileParts.Instance.CommandList;

            // add a new shiftState grid column
            DataGrid.AddShiftColumn(newShift, Profile, commands, controlList, shiftList, this.Notifications);

            UpdateGrid(Profile, commands, controlList, shiftList);
        }

        protected void UpdateGrid(SaiNode.Schema.SD.Profile profile,
            SaiNode.Schema.SD.CommandList commandList,
            SaiNode.Schema.SD.ControlList controlList,
            SaiNode.Schema.SD.ShiftList shiftList)
        {
            // unselect currently selected since may invalidate anything referring to them
            SelectedCell = null;
            SelectedRectangle = Rectangle.Empty;

            // Only a grid that has a new-shift column is rebound. Its header is pointed at the
            // Shift held under each NotSavedNode entry of the list.
            if (null != DataGrid && null != DataGrid.NewShiftColumn)
            {
                foreach (SaiNode.Base entry in shiftList)
                {
                    // Entries that are not NotSavedNode, and NotSavedNode entries without a Shift
                    // child, are skipped.
                    SaiNode.NotSavedNode ns = entry as SaiNode.NotSavedNode;
                    if (null != ns)
                    {
                        SaiNode.Schema.SD.Shift shift = ns.FindChild(SaiNode.Schema.SD.Shift.StaticTag) as SaiNode.Schema.SD.Shift;
                        if (null != shift)
                        {
                            DataGrid.NewShiftColumn.Header.SetReferences(profile, controlList, commandList, shiftList, shift, null, null, this.Notifications);
                        }
                    }
                }
            }

            // Runs even without a new-shift column, so shift-button marks follow the new set of
            // columns.
            SetCellEnabledStates();
        }

        // Notifications from DataGrid
        protected void NewShift(ShiftStateAddedArgs args)
        {
            AddShiftStateColumn(args.ShiftState);
        }

        /// <summary>
        /// Finds the first column whose HeaderCell's shift Guid equals the deleted one and removes
        /// it. Headers that are not a HeaderCell are skipped. Layout and repaint run even when no
        /// column matched.
        /// </summary>
        protected void DelShift(ShiftStateDeletedArgs args)
        {
            {
                Guid shiftGuid = args.ShiftState;
                Column columnToDelete = null;
                foreach (Column column in DataGrid.Columns)
                {
                    HeaderCell header = column.Header as HeaderCell;
                    if (null != header && shiftGuid == header.Shift.Guid)
                    {
                        columnToDelete = column;
                        break;
                    }
                }

                if (null != columnToDelete)
                {
                    DataGrid.Columns.Remove(columnToDelete);
                }
                // OnResize raises the Resize event, whose handler ViewGrid_Resize refits the
                // header and scrollbars when the grid is visible.
                OnResize(null);
                Invalidate(true);
            }
        }
        // End of Responders

        public Grid Grid
        {
            get
            {
                return DataGrid;
            }
        }

        /// <summary>
        /// Only the first cell in the column that contains the hid gets the control reference;
        /// later matches are not visited.
        /// </summary>
        public void SetCellControl(uint hid, Zalvazo.Devices.HidControl control, int columnIndex)
        {
            for (int cellIndex = 0; cellIndex < DataGrid.Columns[columnIndex].CellCount; cellIndex++)
            {
                if (DataGrid.Columns[columnIndex].Cells[cellIndex].ContainsHid(hid))
                {
                    DataGrid.Columns[columnIndex].Cells[cellIndex].SetCellControlReference(hid, control);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps a position in the column's ShiftState.Controls to its NodeControl's hid and selects
        /// by hid. An index past the end, or an entry that is not a NodeControl, selects nothing.
        /// </summary>
        public void SelectControl(int index, int columnIndex)
        {
            if (null == DataGrid.Columns[columnIndex].ShiftState)
            {
                return;
            }
            if (index >= DataGrid.Columns[columnIndex].ShiftState.Controls.Count)
            {
                PR("SelectControl index out of range");
                return;
            }

            // should be a node control
            SaiNode.Schema.SD.NodeControl nodeControl = DataGrid.Columns[columnIndex].ShiftState.Controls[index]
                as SaiNode.Schema.SD.NodeControl;
            if (null == nodeControl)
            {
                PR("NodeControl invalid");
                return;
            }

            SelectControl(nodeControl.Hid, columnIndex);
        }

        /// <summary>
        /// Returns early when the same hid is already selected and still drawn highlighted, so
        /// repeated calls do not scroll or repaint.
        /// </summary>
        public void SelectControl(UInt32 hid, int columnIndex)
        {
            // if same hid is already selected and still highlighted then do nothing
            if (null != SelectedCell && SelectedCell.ContainsHid(hid) && SelectedCell.Highlighted)
            {
                return;
            }

            if (columnIndex < 0 || columnIndex >= DataGrid.Columns.Count)
            {
                return;
            }

            if (null == DataGrid.Columns[columnIndex].ShiftState)
            {
                return;
            }

            // Scrolling and selection happen in ThreadSafe_ScrolltoHid, with scrollToChild false,
            // so a group is selected as a whole.
            ScrollToHid(hid, columnIndex);
        }

        private void ScrollToHid(uint hid, int column)
        {
            ScrollToHid(hid, column, false);
        }

        /// <summary>
        /// Cell callbacks pass true so a matching child inside a group is selected instead of its
        /// group.
        /// </summary>
        private void ScrollToHid(uint hid, int column, bool scrollToChild)
        {
            m_threadHelper.MakeThreadSafe(ThreadSafe_ScrolltoHid, new object[] { hid, column, scrollToChild });
        }

        /// <summary>
        /// Finds the first row in the column whose cell contains the hid, computes that row's
        /// content-space top and height, scrolls it into view, then selects it. Each row takes
        /// MaxRowHeight pixels including its divider, starting at 1. With rows of 25, row 2 starts
        /// at 1+25+25 = 51 and has height 24.
        /// </summary>
        private void ThreadSafe_ScrolltoHid(object[] args)
        {
            uint hid = (uint)args[0];
            int column = (int)args[1];
            bool scrollToChild = (bool)args[2];

            if (column < 0 || column >= this.Grid.Columns.Count)
                return; // column is out of range

            int cellHeight = 0;
            int top = 1;
            ICell cell = null;
            bool childCell = false;
            for (int index = 0; index < DataGrid.Columns[column].CellCount; index++)
            {
                if (DataGrid.Columns[column].Cells[index].ContainsHid(hid))
                {
                    cell = DataGrid.Columns[column].Cells[index];
                    cellHeight = DataGrid.MaxRowHeight(index) - 1;

                    // For a group that shows its children, the children before the match add their
                    // heights to top. The matching child then adds CellHeight+1, and the selection
                    // narrows to that child.
                    if (scrollToChild && cell.ContainsChildren
                        && cell as CellGroup != null)
                    {
                        //we have a cell group that will have its children displayed.
                        //give priority to the children.
                        foreach (ICell child in (cell as CellGroup).ChildCells)
                        {
                            if (child.Hid != hid)
                                top += child.Height;
                            else
                            {
                                // When the group's own hid is the match, the row stays the
                                // selection and no child offset is added.
                                if ((cell as CellGroup).Hid == child.Hid)
                                    break; //child cell is the same as the cell group. no need to scroll to child cell.

                                top += Grid.CellHeight + 1;
                                childCell = true;
                                cell = child;
                                cellHeight = child.Height;
                                break;
                            }
                        }
                    }
                    break;
                }

                top += DataGrid.MaxRowHeight(index);
            }

            // A hid not found in the column clears the selection.
            if (null == cell)
            {
                PR("Could not find NodeControl: " + hid.ToString("x"));
                SelectedCell = null;
                SelectedRectangle = Rectangle.Empty;
                return;
            }
            // Disabled cells and shift-button cells are neither scrolled to nor selected.
            if (cell.Disabled)
            {
                PR("NodeControl disabled");
                return;
            }
            if (cell.IsShiftButton)
            {
                PR("NodeControl is a shiftbutton");
                return;
            }

            // left starts at the column index, which adds one pixel per earlier column for the
            // dividers. For column 2 after two columns 150 wide, left = 2 + 300 = 302.
            int left = column;
            int width = DataGrid.Columns[column].Width;

            for (int firstColumn = 0; firstColumn < column; left += DataGrid.Columns[firstColumn++].Width) ;
            // Both results are -1 when that axis needs no scrolling.
            int newScrollPosX = GetNewScrollPosition(Handle, left, width, ScrollOrientation.HorizontalScroll);
            int newScrollPosY = GetNewScrollPosition(Handle, top, cellHeight, ScrollOrientation.VerticalScroll);

            // Scrolling goes through OnScroll as a ThumbPosition event, on the same path as user
            // scrolling. OnScroll clears SelectedCell, which is why the selection is set only
            // after both scrolls.
            if (newScrollPosY >= 0)
            {
                ScrollEventArgs se = new ScrollEventArgs(ScrollEventType.ThumbPosition, newScrollPosY, ScrollOrientation.VerticalScroll);
                OnScroll(se);
            }

            if (newScrollPosX >= 0)
            {
                ScrollEventArgs se = new ScrollEventArgs(ScrollEventType.ThumbPosition, newScrollPosX, ScrollOrientation.HorizontalScroll);
                OnScroll(se);
            }

            // The positions read after scrolling turn content coordinates into client
            // coordinates.
            SCROLLINFO si = new SCROLLINFO(Handle, ScrollApiClass.SB_HORZ, (UInt32)(ScrollMask.SIF_RANGE | ScrollMask.SIF_PAGE | ScrollMask.SIF_POS));
            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_VERT, ref si);
            int vScrollPos = si.nPos;
            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si);
            int hScrollPos = si.nPos;
            SelectedCell = cell;
            // The vertical position adds the header height because body content starts below the
            // header. A child cell gets a rectangle six pixels narrower than its column.
            SelectedRectangle = new Rectangle(
                left - hScrollPos, 
                DataGrid.MaxHeaderCellHeight + (top - vScrollPos), 
                DataGrid.Columns[column].Width - (childCell ? CellBase.SideGap : 0), 
                cellHeight);
            CellBase cb = cell as CellBase;
            if (null != cb)
            {
                // CellBase cells also keep the same rectangle as their ControlRectangle.
                cb.ControlRectangle = this.SelectedRectangle;
            }
        }

        /// <summary>
        /// Returns the scroll position that brings the range from startPos to startPos+controlSize
        /// into view, or -1 when the current position already shows it. The page is the client
        /// width, or the client height minus the header. For example, vertical position 100 and
        /// page 300 show 100 to 400.
        /// </summary>
        private int GetNewScrollPosition(IntPtr handle, int startPos, int controlSize, ScrollOrientation orientation)
        {
            SCROLLINFO si = new SCROLLINFO(handle, ScrollApiClass.SB_HORZ, (UInt32)(ScrollMask.SIF_RANGE | ScrollMask.SIF_PAGE | ScrollMask.SIF_POS));
            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(handle, (orientation == ScrollOrientation.HorizontalScroll) ? ScrollApiClass.SB_HORZ : ScrollApiClass.SB_VERT, ref si);

            int szPage;
            if (orientation == ScrollOrientation.VerticalScroll)
            {
                szPage = ClientSize.Height -
                    this.Grid.MaxHeaderCellHeight;
            }
            else
            {
                szPage = this.ClientSize.Width;
            }

            int x = startPos;
            int y = startPos + controlSize;
            int scrollPos = si.nPos;
            int maxScroll = si.nPos + szPage;
            int newScrollPos = -1;

            // An item at least a page long is aligned to its start, because it cannot fit.
            if (controlSize >= szPage)
            {
                // control is big.. scroll to the top left corner
                newScrollPos = x;
            }
            else if (x < scrollPos)
            {
                // left end is not in visible range
                newScrollPos = x;
            }
            else if (y > maxScroll)
            {
                // right end is not in visible range
                if (ScrollOrientation.VerticalScroll == orientation)
                {
                    // An item ending below the view scrolls by the overrun plus one CellHeight of
                    // margin. Top 380 and height 24 give end 404, overrun 4, and with CellHeight
                    // 24 the new position is 100+28 = 128.
                    newScrollPos = scrollPos + (y - maxScroll + Grid.CellHeight);
                }
                else
                {
                    // Horizontally, only the overrun is scrolled, so the right edge lands exactly
                    // at the view's edge.
                    newScrollPos = scrollPos + (y - maxScroll);
                }
            }

            // A computed position equal to the current one is reported as -1, so callers skip the
            // scroll.
            if (newScrollPos == scrollPos)
            {
                // no change of scroll
                newScrollPos = -1;
            }

            return newScrollPos;
        }

        /// <summary>
        /// Refreshes the controller's shift-button list and then has every cell re-mark itself.
        /// Every column must have at least as many cells as column 0, which sets the row count.
        /// </summary>
        private void SetCellEnabledStates()
        {
            if (null != Controller && null != DataGrid)
            {
                SaiNode.Schema.SD.ShiftList shiftList = Controller.FindChildRecursive(SaiNode.Schema.SD.ShiftList.StaticTag) as SaiNode.Schema.SD.ShiftList;
                if (null != shiftList)
                {
                    shiftList.UpdateShiftButtonList();
                    //set the isShift bool on the cells so that they know if they are a shift button or not.
                    if (DataGrid.Columns.Count > 0)
                    {
                        int numberOfCells = DataGrid.Columns[0].CellCount;
                        for (int index = 0; index < numberOfCells; index++)
                        {
                            foreach (Column col in DataGrid.Columns)
                            {
                                col.Cells[index].MarkAsShiftButton();
                            }
                        }
                    }
                }
            }
        }

        #region Painting 
        /// <summary>
        /// Paints only the body; the header child paints itself. The first transform applies the
        /// horizontal scroll to everything, and the body then shifts down by the header height and
        /// up by the vertical scroll.
        /// </summary>
        private void Event_ViewGrid_Paint(object sender, PaintEventArgs e)
        {
            if (false == this.Visible)
            {
                return;
            }

            if (null == e)
            {
                return;
            }

            // Refreshing the cursor on every paint keeps hot-tracking in step after redraws,
            // except during a column resize.
            if (false == m_resizingColumn)
            {
                SetCursor();
            }

            Graphics graphics = e.Graphics;
            Rectangle clipRectangleActual = e.ClipRectangle;

            // Header is outside of vertical scrolling: Only scrolls horizontally
            // Use default state pen - Since unhighlighted only on move over
            using (Pen pen = new Pen(SaiPaint.UIColors.CellFrame))
            {
                int xScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                graphics.TranslateTransform(-xScroll, 0); // header scrolls horizontally

                int headerHeight = 0;
                if (null != GridHeader && GridHeader.Visible)
                {
                    headerHeight = GridHeader.Height; // header scrolls horizontally
                }

                // Determine whether to draw the data
                if (clipRectangleActual.Bottom > headerHeight)
                {
                    // Data below header - Scrolls both horizontally and vertically
                    if (DataGrid.Columns.Count > 0)
                    {
                        int yScroll = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);

                        graphics.TranslateTransform(0, headerHeight - yScroll);

                        // The clip is turned into content coordinates so PaintData can skip cells
                        // outside it. Clip Y 40 with scroll 100 and header 30 gives content Y 110.
                        Rectangle clipRectangleScrolled = new Rectangle(
                            clipRectangleActual.X + xScroll,
                            clipRectangleActual.Y + yScroll - headerHeight,
                            clipRectangleActual.Width,
                            clipRectangleActual.Height);

                        PaintData(graphics, pen, clipRectangleScrolled);
                    }
                }
            }
        }

        /// <summary>
        /// Walks rows and then columns; the row count comes from column 0. Each cell is
        /// MaxRowHeight-1 tall and its column's width, followed by a one-pixel vertical divider
        /// and, after each row, a one-pixel horizontal divider. Cells outside rScrolled are
        /// skipped, but their dividers are still drawn.
        /// </summary>
        private void PaintData(
            Graphics graphics, 
            Pen pen,
            Rectangle rScrolled)
        {
            Rectangle rect = new Rectangle(0, 0, 0, 0);

            int numberOfCells = this.DataGrid.Columns[0].CellCount;
            if (numberOfCells > 0)
            {
                Point ptFrom = default(Point);
                Point ptTo = default(Point);

                // Paint data rectangles
                for (int cellsIndex = 0; cellsIndex < numberOfCells; cellsIndex++)
                {
                    rect.Height = this.DataGrid.MaxRowHeight(cellsIndex) - 1;

                    foreach (Column column in DataGrid.Columns)
                    {
                        rect.Width = column.Width;
                        if (rScrolled.IntersectsWith(rect))
                        {
                            ICell cell = column.Cells[cellsIndex];
                            cell.Paint(graphics, rect);
                        }

                        ptFrom.X = rect.Right;
                        ptFrom.Y = rect.Top;
                        ptTo.X = rect.Right;
                        ptTo.Y = rect.Bottom;
                        graphics.DrawLine(pen, ptFrom, ptTo);

                        // The extra pixel is the vertical divider just drawn at rect.Right.
                        rect.X += column.Width + 1;
                    }

                    rect.Y += rect.Height;

                    // need extra horizontal lines as this class
                    // implements its own cells
                    graphics.DrawLine(pen, 0, rect.Y, rect.Right - rect.Width - 1, rect.Y);

                    rect.X = 0;
                    rect.Y += 1;// dividing line
                }
            }
        }

        #endregion
        /// <summary>
        /// Sets the horizontal range to 0..dataWidth-1 with a page of clientWidth and lets Windows
        /// clamp the position. When the position went down, the header is moved to match and the
        /// grid repaints. With width 800 and page 600, the largest position is 200, so a position
        /// of 300 becomes 200.
        /// </summary>
        private void UpdateHorizontalScrollbar(int clientWidth, int dataWidth)
        {
            if (false == this.UseHScroll)
            {
                return;
            }

            SCROLLINFO si = new SCROLLINFO(this.Handle, ScrollApiClass.SB_HORZ, (UInt32)(ScrollMask.SIF_RANGE | ScrollMask.SIF_PAGE | ScrollMask.SIF_POS));

            // Set the metrics
            si.nMin = 0;
            si.nMax = dataWidth - 1;
            si.nPage = (uint)clientWidth;

            // The position before the update, compared with the clamped value Windows returns.
            int scrollPos = si.nPos;

            PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si, 1);
            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si);

            if (scrollPos > si.nPos) // if right edge is caught up with - what if pos is ok but too small for max-min?
            {
                if (null != GridHeader)
                {
                    SafeNativeMethods.SetWindowPos(GridHeader.Handle,
                        (IntPtr)0, -si.nPos, // x
                        0, // y
                        0, // cx ignored
                        0, // cy ignored
                        0x0001 | // SWP_NOSIZE ignores cx cy
                        0x0004 | //SWP_NOZORDER
                        0x0010); // SWP_NOACTIVATE prevent spontaneous message
                }

                Invalidate();
            }
        }

        /// <summary>
        /// Makes the page a whole number of row strides, one row less than fits, and never less
        /// than one row. Client height 300 with CellHeight 24 gives a stride of 25, 12 rows, 300,
        /// and a page of 275. nMax stops one row short of dataHeight.
        /// </summary>
        private void UpdateVerticalScrollbar(int clientHeight, int dataHeight)
        {
            // we need info to have current nPos
            SCROLLINFO si = new SCROLLINFO(Handle, ScrollApiClass.SB_VERT, (UInt32)(ScrollMask.SIF_RANGE | ScrollMask.SIF_PAGE | ScrollMask.SIF_POS));

            // Set Vertical metrics
            int cellHeight = Grid.CellHeight + 1;
            int jackedPageSize = (clientHeight / cellHeight) * cellHeight;
            if (jackedPageSize > cellHeight)
            {
                jackedPageSize -= cellHeight;
            }
            else
            {
                jackedPageSize = cellHeight;
            }
            si.nMin = 0;
            si.nMax = dataHeight - cellHeight - 1;
            si.nPage = (uint)jackedPageSize;

            int scrollPos = si.nPos;

            PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, ScrollApiClass.SB_VERT, ref si, 1);
            PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_VERT, ref si);

            // A clamped-down position means content moved under the view, so the grid repaints.
            // The header has no vertical offset to move.
            if (scrollPos > si.nPos) // if bottom edge is caught up with
            {
                Invalidate();
            }
        }

        private void UpdateScrollbarMetrics()
        {
            // DataHeight depends on scrollbars
            // DataWidth doesn't
            Size clientRectangleSizeScrolled;
            clientRectangleSizeScrolled = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height - this.DataGrid.MaxHeaderCellHeight - 1); // header isn't added to size we get

            // If the hscrollbar is visible then because it will take up space it will
            // eliminate a row of cells so that it will no longer fit and so we
            // should take its height off the avaliable height before calculating how
            // many rows will fit. When the avaliable height changes we need to recalculate
            // the vscrolling metrics
            if (HScroll)
            {
                // HScroll is true while the horizontal scrollbar is shown, and its height is taken
                // from the space used for the vertical metrics.
                clientRectangleSizeScrolled = new Size(clientRectangleSizeScrolled.Width, clientRectangleSizeScrolled.Height - SystemInformation.HorizontalScrollBarHeight);
            }

            // Vertical metrics are set first because they depend on whether the horizontal bar is
            // shown, and horizontal metrics are set last.
            UpdateVerticalScrollbar(clientRectangleSizeScrolled.Height, DataGrid.BodySize.Height);
            UpdateHorizontalScrollbar(clientRectangleSizeScrolled.Width, DataGrid.BodySize.Width);
        }

        private void DoResize()
        {
            // update header first (fit data) in case scrollbar moves columns around
            if (null != GridHeader)
            {
                // FitData takes the full client width.
                GridHeader.FitData(this.ClientRectangle.Width);
            }
            UpdateScrollbarMetrics();
        }

        #region scrollbar
        /// <summary>
        /// Virtual refresh for a changed profile. Unlike DoResize, the scrollbar metrics are
        /// computed before the header refits, and the header is repainted as a child.
        /// </summary>
        protected virtual void ProfileChanged()
        {
            UpdateScrollbarMetrics();
            GridHeader.FitData(this.ClientRectangle.Width);
            Invalidate(true);
        }

        /// <summary>
        /// Moves the horizontal position by a fixed step for both small and large steps, to the
        /// ends, or to the thumb. It then scrolls the body pixels, moves the header child and
        /// paints at once. With one column or none it does nothing. From 0, a right step gives 161
        /// and the body moves 161 pixels left.
        /// </summary>
        private void OnHScroll(ScrollEventArgs se)
        {
            SaiInplaceEdit.InplaceEditManager.Instance.Close(true);

            if (1 >= DataGrid.Columns.Count)
            {
                // no scrolling because can't see rest of screen
                return;
            }

            SCROLLINFO si = new SCROLLINFO(this.Handle, se);

            int curpos = si.nPos;

            int fakePageSize = 161; // fixed horizontal scroll step
            switch (se.Type)
            {
                // In this switch statement calculate the new position of
                // the thumb and assign it to the Position field.
            case ScrollEventType.First: // Scroll to far left.
                si.nPos = si.nMin;
                break;

            case ScrollEventType.Last: // Scroll to far right.
                si.nPos = si.nMax;
                break;

            case ScrollEventType.SmallDecrement: // Scroll left.
            case ScrollEventType.LargeDecrement:
                si.nPos = (si.nPos - fakePageSize);
                break;

            case ScrollEventType.SmallIncrement: // Scroll right.
            case ScrollEventType.LargeIncrement:
                si.nPos = (si.nPos + fakePageSize);
                break;

            case ScrollEventType.ThumbPosition:
                si.nPos = se.NewValue;
                break;

            case ScrollEventType.ThumbTrack: // proposed position in nTrackPos
                // While dragging the thumb, the tracking position from the scroll info is used as
                // the new position.
                si.nPos = si.nTrackPos;
                break;
            }

            // If the position has changed then redraw.
            if (si.nPos != curpos)
            {
                // Only the position is written, so the range and page set by
                // UpdateHorizontalScrollbar stay unchanged.
                si.fMask = (uint)ScrollMask.SIF_POS;

                PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si, 1);
                // Reading back gives the clamped position, so a step past the end moves only as
                // far as the range allows.
                PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_HORZ, ref si);

                // The shift is the old minus the new position; SW_INVALIDATE leaves the uncovered
                // strip to be painted.
                PInvoke.ScrollApi.ScrollApiClass.ScrollWindowEx(this.Handle, curpos - si.nPos, 0, null, null, (IntPtr)0, null,
                                                            6 /* SW_INVALIDATE 0x0002 + SW_ERASE 0x0004 */
                                                            );

                // scroll header window here
                SafeNativeMethods.SetWindowPos(GridHeader.Handle,
                    (IntPtr)0, -si.nPos, // x
                    0, // y
                    0, // cx ignored
                    0, // cy ignored
                    0x0001 | // SWP_NOSIZE ignores cx cy
                    0x0004 | //SWP_NOZORDER
                    0x0010); // SWP_NOACTIVATE prevent spontaneous message

                // Update paints the uncovered strip now instead of waiting for the message queue.
                this.Update();
            }
        }

        /// <summary>
        /// Computes the new vertical position and then rounds it down to a whole row stride of
        /// CellHeight+1, so rows always start at the top of the body. Thumb track 137 with stride
        /// 25 becomes 125, and Last with nMax 974 becomes 950.
        /// </summary>
        private void OnVScroll(ScrollEventArgs se)
        {
            SaiInplaceEdit.InplaceEditManager.Instance.Close(true);

            SCROLLINFO si = new SCROLLINFO(this.Handle, se);
            // Keeps a requested thumb position below nMax.
            if (se.NewValue >= si.nMax)
            {
                se.NewValue = si.nMax - 1;
            }

            // Save the current position for comparison later on.
            int curpos = si.nPos;
            int jackedPageSize = Grid.CellHeight + 1;
            // The content of the ScrollEventArgs->se structure determines the
            // new position of the scrollbar thumb.

            switch (se.Type)
            {
                // In this switch statement calculate the new position of
                // the thumb and assign it to the Position field.
            case ScrollEventType.First: // Scroll to far up.
                si.nPos = si.nMin;
                break;

            case ScrollEventType.Last: // Scroll to far down.
                si.nPos = si.nMax;
                break;

            case ScrollEventType.SmallDecrement: // Scroll up.
                si.nPos = si.nPos - jackedPageSize;
                break;

            case ScrollEventType.SmallIncrement: // Scroll down.
                si.nPos = si.nPos + jackedPageSize;
                break;

            case ScrollEventType.LargeDecrement:
                si.nPos = si.nPos - (int)si.nPage;
                break;

            case ScrollEventType.LargeIncrement:
                si.nPos = si.nPos + (int)si.nPage;
                break;

            case ScrollEventType.ThumbPosition:
                si.nPos = se.NewValue;
                break;

            case ScrollEventType.ThumbTrack:
                // snap the track position to whole rows
                if (si.nTrackPos < si.nMax)
                {
                    si.nPos = si.nTrackPos - (si.nTrackPos % jackedPageSize);
                }
                break;
            }

            // Also aligns the large steps and the ends, whose raw values may not be row multiples.
            si.nPos = ((si.nPos / jackedPageSize) * jackedPageSize);

            // If the position has changed then perform the scroll.
            if (si.nPos != curpos)
            {
                si.fMask = (uint)ScrollMask.SIF_POS;
                PInvoke.ScrollApi.ScrollApiClass.SetScrollInfo(this.Handle, ScrollApiClass.SB_VERT, ref si, 1);
                PInvoke.ScrollApi.ScrollApiClass.GetScrollInfo(this.Handle, ScrollApiClass.SB_VERT, ref si);

                PInvoke.ScrollApi.ScrollApiClass.ScrollWindowEx(this.Handle, 0, curpos - si.nPos, null, null, (IntPtr)0, null,
                                                            6 /* SW_INVALIDATE 0x0002 + SW_ERASE 0x0004 */
                                                            );

                this.Update();
            }
        }

        // Called by OnScroll. This method determines whether the orientation
        // is horizontal or vertical, and redirects the call to the appropriate handler
        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);

            UnhighlightControl();
            SetCursor();

            if (null != m_setcursorHitRecord.HitTestCellsCur &&
                null != m_setcursorHitRecord.HitTestCellsCur.Cell)
            {
                // may not actually be under the mouse any more, just have to force leavecell event
                // with paint then do normal leavecell action
                using (Graphics graphics = this.CreateGraphics())
                {
                    // Drawing the hot cell as not hot at its old rectangle before the pixels move
                    // keeps ScrollWindowEx from carrying a hot-looking cell to a new place. The
                    // record is then replaced so no later leave is drawn at a stale rectangle.
                    m_setcursorHitRecord.HitTestCellsCur.Cell.HotTrack(
                        graphics, 
                        m_setcursorHitRecord.HitTestCellsCur.CellRectangle, 
                        0,
                        false);
                    m_setcursorHitRecord = new HotTrackHitRecord();
                    graphics.Dispose();
                }
            }

            if (null != SelectedCell)
            {
                SelectedCell = null;
            }

            if (ScrollOrientation.HorizontalScroll == se.ScrollOrientation)
            {
                OnHScroll(se);
            }
            else
            {
                OnVScroll(se);
            }

            SetCursor();
        }

        /// <summary>
        /// When no in-place editor is active, Home, End, PageUp, PageDown and Up/Down become
        /// vertical scroll events, and Left/Right become horizontal steps of the same fixed size.
        /// The base result is always returned, so handling continues as usual.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // scroll the container window
            ScrollEventArgs se = null;
            if (false == SaiInplaceEdit.InplaceEditManager.Instance.Active)
            {
                switch (keyData)
                {
                case Keys.Escape:
                    SaiInplaceEdit.InplaceEditManager.Instance.Close(true);
                    break;
                case Keys.Home:
                    se = new ScrollEventArgs(ScrollEventType.First,
                        0,
                        ScrollOrientation.VerticalScroll);
                    OnScroll(se);
                    break;
                case Keys.End:
                    se = new ScrollEventArgs(ScrollEventType.Last,
                        0,
                        ScrollOrientation.VerticalScroll);
                    OnScroll(se);
                    break;
                case Keys.PageUp:
                    se = new ScrollEventArgs(ScrollEventType.LargeDecrement,
                        0,
                        ScrollOrientation.VerticalScroll);
                    OnScroll(se);
                    break;
                case Keys.PageDown:
                    se = new ScrollEventArgs(ScrollEventType.LargeIncrement,
                        0,
                        ScrollOrientation.VerticalScroll);
                    OnScroll(se);
                    break;
                case Keys.Up:
                    se = new ScrollEventArgs(ScrollEventType.SmallDecrement,
                        0,
                        ScrollOrientation.VerticalScroll);
                    OnScroll(se);
                    break;
                case Keys.Down:
                    se = new ScrollEventArgs(ScrollEventType.SmallIncrement,
                        0,
                        ScrollOrientation.VerticalScroll);
                    OnScroll(se);
                    break;
                case Keys.Left:
                    se = new ScrollEventArgs(ScrollEventType.LargeDecrement,
                        0,
                        ScrollOrientation.HorizontalScroll);
                    OnScroll(se);
                    break;
                case Keys.Right:
                    se = new ScrollEventArgs(ScrollEventType.LargeIncrement,
                        0,
                        ScrollOrientation.HorizontalScroll);
                    OnScroll(se);
                    break;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion

        #region MouseEvents
        /// <summary>
        /// Closes any in-place editor, then starts a drag only while the mouse is captured.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            SaiInplaceEdit.InplaceEditManager.Instance.Close(false);

            if (true == Capture)
            {
                // stay in capture mode for implementing of capture in cells etc.. as 
                // the cell will call ReleaseCapture - need to know that it's actually captured
                // for column width or column move
                StartDragColumns(e);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// The base handler runs first, then any drag is committed. A press that started no drag
        /// finds no active drag in the record.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            EndDragColumns(true);
        }

        /// <summary>
        /// Losing capture ends any drag without committing. This also runs after a normal release,
        /// when the record already holds no active drag.
        /// </summary>
        protected override void OnMouseCaptureChanged(System.EventArgs e)
        {
            if (false == Capture)
            {
                EndDragColumns(false);
            }
            base.OnMouseCaptureChanged(e);
        }
        #endregion

        #region ColumnDrag
        // helper to take off row and column index
        private Point CursorPosClient
        {
            get
            {
                return this.PointToClient(System.Windows.Forms.Cursor.Position);
            }
        }

        /// <summary>
        /// The cursor in header coordinates: client x plus the horizontal scroll, y unchanged.
        /// </summary>
        private Point CursorPosHeader
        {
            get
            {
                Point pt = this.PointToClient(System.Windows.Forms.Cursor.Position);

                int xScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);

                pt.Offset(xScroll, 0);

                return pt;
            }
        }

        /// <summary>
        /// The cursor in body content coordinates, with both scroll offsets added.
        /// </summary>
        private Point CursorPosData
        {
            get
            {
                Point pt = this.PointToClient(System.Windows.Forms.Cursor.Position);

                int xScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                int yScroll = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);

                pt.Offset(xScroll, yScroll);

                return pt;
            }
        }

        /// <summary>
        /// The client y just below the last row: header, its divider line and the body height,
        /// minus the vertical scroll.
        /// </summary>
        private int DataBottom
        {
            get
            {
                return DataGrid.MaxHeaderCellHeight + 1 + DataGrid.BodySize.Height -
                    PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);
            }
        }

        /// <summary>
        /// The pixel tolerance on each side of a column's right edge, so the divider target is
        /// three pixels wide.
        /// </summary>
        private static int ColumnSeparatorPadding
        {
            get
            {
                return 1;
            }
        }
        #endregion

        #region ColumnDrag helpers
        /// <summary>
        /// Takes the rectangle by ref because Rectangle is a struct; a copy would be changed
        /// instead.
        /// </summary>
        private static void SetRect(ref Rectangle rect, int left, int top, int width, int height)
        {
            rect.X = left;
            rect.Y = top;
            rect.Width = width;
            rect.Height = height;
        }

        /// <summary>
        /// Finds the column under the cursor's content x, counting each column as its width plus
        /// the divider pixel. With columns 150 wide, x 0..150 is the first and 151..301 the second.
        /// Returns null past the last column; the new-shift column is not considered.
        /// </summary>
        private Column DataColumnUnderMouse()
        {
            Column retval = null;
            if (null != DataGrid.Columns && DataGrid.Columns.Count > 0)
            {
                Point pt = this.PointToClient(System.Windows.Forms.Cursor.Position);

                int xScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);

                pt.X += xScroll;
                int left = 0;
                foreach (Column c in DataGrid.Columns)
                {
                    left += c.Width + 1;
                    if (pt.X < left)
                    {
                        retval = c;
                        break;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Sums width plus one for each column before the given one. A column that is not found
        /// also returns 0, like the first column.
        /// </summary>
        private int LeftEdge(Column column)
        {
            int left = 0;

            if (null != DataGrid.Columns)
            {
                int cellleft = 0;
                foreach (Column c in DataGrid.Columns)
                {
                    if (column == c)
                    {
                        left = cellleft;
                        break;
                    }
                    cellleft += c.Width + 1;
                }
            }
            return left;
        }
        #endregion

        #region HitTesting
        /// <summary>
        /// x comes in as the column's left edge in client coordinates and goes out as the next
        /// column's left edge. Returns true when the point lies in this column, which stops the
        /// caller's scan, or on its divider when dragging is enabled. HitResult stays NOTHING when
        /// the point is in the column but on no enabled target.
        /// </summary>
        private bool HitTestColumn(HitRecord hitRecord, Point pt, Column column, ref int x,
            int headerHeight, int bottom, int scrollH, int scrollV)
        {
            bool retVal = false;

            int left = x;
            x = x + column.Width;

            // this check has to be first as the divider lies between two columns,
            // not clearly inside one or the other.
            // ColumnSeparatorPadding adds error tolerance
            if (pt.X >= x - ViewGrid.ColumnSeparatorPadding && pt.X <= x + ColumnSeparatorPadding)
            {
                if (ColumnDraggingEnabled)
                {
                    hitRecord.HitResult = HitRecord.WhatHit.COLUMNDIVIDER;
                    retVal = true;
                }
            }
            else if (pt.X < x)
            {
                retVal = true;
                // Above headerHeight the point is on the header. A disabled header cell, or a
                // point on no region of it, counts as a plain header hit, which can start a
                // reorder.
                if (pt.Y < headerHeight) // Header hit
                {
                    if (null != column.Header)
                    {
                        if (column.Header.Disabled == false && hitRecord.HitTestCell(pt.X, pt.Y, GridHeader, scrollH, scrollV, column.Header, left, 0, column.Width, headerHeight))
                        {
                            hitRecord.HitResult = HitRecord.WhatHit.HEADERCELL;
                        }
                        else
                        {
                            hitRecord.HitResult = HitRecord.WhatHit.HEADER;
                        }
                    }
                }
                else // Data hit
                {
                    // Rows start one pixel below the header, minus the vertical scroll. Each row
                    // covers MaxRowHeight-1 pixels followed by one divider pixel. With header 30,
                    // no scroll and rows of 25, row 0 covers y 31 to 54, 55 is a divider, and row
                    // 1 starts at 56.
                    if (0 < column.CellCount)
                    {
                        int top;
                        int top1 = headerHeight + 1 - scrollV; // row is cell
                        int numberOfCells = column.CellCount;
                        int index = 0;
                        while (index < numberOfCells)
                        {
                            top = top1;
                            int cellHeight = DataGrid.MaxRowHeight(index) - 1;
                            top1 = top1 + cellHeight;

                            if (pt.Y < top1)
                            {
                                ICell cell = column.Cells[index];
                                // Only an enabled cell whose own HitTest accepts the point gives
                                // CELL. Either way the row scan stops there.
                                if (cell.Disabled == false && hitRecord.HitTestCell(pt.X, pt.Y, this, scrollH, scrollV, cell, left, top, column.Width, cellHeight))
                                {
                                    hitRecord.HitResult = HitRecord.WhatHit.CELL;
                                }
                                break;
                            }
                            // A point on a row divider hits no cell, and HitResult stays NOTHING.
                            if (pt.Y == top1)
                            {
                                // on the dividing line between rows
                                break;
                            }
                            top1++; // extra line for seperation
                            index++;
                        }
                    }
                }
            }

            // For any hit, the record keeps the column and the rectangles used to draw drag
            // feedback, from the top of the client area down to the body bottom.
            if (HitRecord.WhatHit.NOTHING != hitRecord.HitResult)
            {
                // the cell is assigned by DragHitRecord or HotTrackHitRecord
                hitRecord.Col = column;

                int columnHeaderBottom = bottom;
                // When the body reaches past the client area, the rectangle stops at the client
                // height.
                if (columnHeaderBottom > this.ClientRectangle.Height)
                {
                    // avoid covering the horizontal scrollbar
                    columnHeaderBottom = ClientRectangle.Height;
                }
                else
                {
                    columnHeaderBottom--; // makes the bottom edge overlap ok because exeeds by one on data hit
                }

                hitRecord.SetRectColumn(left, 0, column.Width, columnHeaderBottom);
                // The divider rectangle is centred on the column's right edge and is 1+2×padding =
                // 3 pixels wide.
                hitRecord.SetRectColumnDivider(x - ViewGrid.ColumnSeparatorPadding, 0,
                    1 + ViewGrid.ColumnSeparatorPadding + ViewGrid.ColumnSeparatorPadding, columnHeaderBottom);
            }

            // Leaves room for the vertical divider pixel before the next column.
            x = x + ColumnSeparatorPadding;

            return retVal;
        }

        /// <summary>
        /// Fills the record for the current cursor position. Any early return leaves HitResult at
        /// NOTHING, because PrepareToHit has already reset it and, for hot-tracking, cleared the
        /// current cell.
        /// </summary>
        private void HitTest(HitRecord hitRecord) // given position - set row and column accordingly
        {
            // prepare for procedure
            hitRecord.PrepareToHit();

            if ((null != DataGrid.Columns && DataGrid.Columns.Count > 0) || (null != DataGrid.NewShiftColumn))
            {
                Point pt = this.PointToClient(System.Windows.Forms.Cursor.Position);

                Rectangle rect = this.ClientRectangle;
                // A cursor outside the client area hits nothing; SetCursor relies on this to raise
                // leave events.
                if (false == rect.Contains(pt))
                {
                    return;
                }
                hitRecord.Pt = pt;

                int xScroll = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                int yScroll = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);

                Size bodySize = DataGrid.BodySize;

                int headerHeight = DataGrid.MaxHeaderCellHeight;
                int hitTestBottom = headerHeight + 1 + bodySize.Height - yScroll;

                // The selected cell is tested first, at its stored rectangle. A child selected
                // inside a group has a smaller rectangle than its row, and testing it first lets
                // hits there go to the child.
                if (m_selectedCell != null && SelectedRectangle != Rectangle.Empty
                    && pt.Y > headerHeight && false == SelectedCell.Disabled)
                {
                    if (hitRecord.HitTestCell(pt.X, pt.Y, this, xScroll, yScroll, m_selectedCell, SelectedRectangle.X, SelectedRectangle.Y, SelectedRectangle.Width, SelectedRectangle.Height))
                    {
                        hitRecord.HitResult = HitRecord.WhatHit.CELL;
                        return;
                    }
                }

                int dataRight = bodySize.Width;
                // Points right of the body or below its last row hit nothing, and neither does the
                // header's bottom line.
                if (pt.X + xScroll > dataRight)
                {
                    return;
                }
                if (pt.Y > hitTestBottom)
                {
                    return;
                }
                if (pt.Y == headerHeight)
                {
                    return; //out of range on the Header
                }

                int left = -xScroll;

                // hit test on the columns
                Column hitColumn = null;
                // Reset before the scan so a hit in the new-shift column, or no hit, leaves -1.
                OverColumnIndex = -1;
                if (null != DataGrid.Columns)
                {
                    for (int columnIndex = 0; columnIndex < this.Grid.Columns.Count; columnIndex++)
                    {
                        hitColumn = this.Grid.Columns[columnIndex];
                        if (HitTestColumn(hitRecord, pt, hitColumn, ref left, headerHeight, hitTestBottom, xScroll, yScroll))
                        {
                            OverColumnIndex = columnIndex;
                            return;
                        }
                    }
                }

                // hit test on the new column
                if (null != DataGrid.NewShiftColumn)
                {
                    HitTestColumn(hitRecord, pt, DataGrid.NewShiftColumn, ref left, headerHeight, hitTestBottom, xScroll, yScroll);
                }
            }
        }
        #endregion

        #region set cursor
        private void ClearHotRecords()
        {
            m_setcursorHitRecord.ClearHitRecords();
        }

        /// <summary>
        /// Hit-tests into the hot-track record and compares the current cell and region token with
        /// the previous ones. On a change it draws the old cell as not hot and the new one as hot,
        /// then raises leave and enter. It finally picks the cursor for what was hit. Does nothing
        /// while the grid is hidden.
        /// </summary>
        public void SetCursor()
        {
            if (false == this.Visible)
            {
                return;
            }

            HitTest(m_setcursorHitRecord);

            ICell cell = m_setcursorHitRecord.HitTestCellsCur.Cell;
            ICell cellPrev = m_setcursorHitRecord.HitTestCellsPrev.Cell;
            int tokenCur = m_setcursorHitRecord.HitTestCellsCur.Token;
            int tokenPrev = m_setcursorHitRecord.HitTestCellsPrev.Token;

            // A different region of the same cell also counts as a change, so per-region
            // hot-tracking is redrawn.
            if (false == object.ReferenceEquals(cell, cellPrev) || (tokenCur != tokenPrev))
            {
                int hScrollPos = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(this.Handle);
                int vScrollPos = PInvoke.ScrollApi.ScrollApiClass.VScrollPos(this.Handle);

                if (null != cellPrev) // moving off the previous cell
                {
                    PR("Leaving - " + cellPrev.Hid.ToString("x"));
                    // The stored rectangle was computed at the recorded scroll offsets, so the
                    // cell is redrawn only when those offsets still apply. Otherwise only the
                    // event is raised.
                    if (hScrollPos == m_setcursorHitRecord.HitTestCellsPrev.ScrollH &&
                        vScrollPos == m_setcursorHitRecord.HitTestCellsPrev.ScrollV)
                    {
                        using (Graphics graphics = m_setcursorHitRecord.HitTestCellsPrev.Control.CreateGraphics())
                        {
                            Rectangle rect = m_setcursorHitRecord.HitTestCellsPrev.CellRectangle;
                            // Header rectangles were computed in grid client coordinates, but the
                            // header child is shifted left by the scroll, so the scroll is added
                            // back to draw on the header.
                            if (object.ReferenceEquals(GridHeader, m_setcursorHitRecord.HitTestCellsPrev.Control))
                            {
                                rect.Offset(hScrollPos, 0);
                            }
                            cellPrev.HotTrack(graphics, rect, tokenPrev, false);

                            graphics.Dispose();
                        }
                    }

                    // The leave event runs the grid's leave handler, which clears the selection.
                    EventHandler<MouseCellEventArgs> handler = m_mouseLeaveCell;
                    if (null != handler)
                    {
                        handler(this,
                            new MouseCellEventArgs(
                            cellPrev,
                            m_setcursorHitRecord.HitTestCellsPrev.CellRectangle));
                    }
                }

                if (null != cell) // moving onto a new cell
                {
                    PR("Entering - " + cell.Hid.ToString("x"));
                    if (hScrollPos == m_setcursorHitRecord.HitTestCellsCur.ScrollH &&
                        vScrollPos == m_setcursorHitRecord.HitTestCellsCur.ScrollV)
                    {
                        using (Graphics graphics = m_setcursorHitRecord.HitTestCellsCur.Control.CreateGraphics())
                        {
                            Rectangle rect = m_setcursorHitRecord.HitTestCellsCur.CellRectangle;
                            if (object.ReferenceEquals(GridHeader, m_setcursorHitRecord.HitTestCellsCur.Control))
                            {
                                rect.Offset(hScrollPos, 0);
                            }
                            cell.HotTrack(graphics, rect, tokenCur, true);
                            graphics.Dispose();
                        }
                    }

                    // The enter event runs the grid's enter handler, which makes this cell and
                    // rectangle the selection.
                    EventHandler<MouseCellEventArgs> handler = m_mouseEnterCell;
                    if (null != handler)
                    {
                        handler(this,
                            new MouseCellEventArgs(
                            cell,
                            m_setcursorHitRecord.HitTestCellsCur.CellRectangle));
                    }
                }
            }

            {
                // HEADERCELL and CELL use the cursor the cell gave for the hit region. HEADERCELL
                // with dragging disabled keeps the current cursor. The new-shift header shows an
                // arrow because it cannot be dragged; other headers show the reorder cursor.
                switch (m_setcursorHitRecord.HitResult)
                {
                case HitRecord.WhatHit.COLUMNDIVIDER:
                    this.Cursor = Cursors.VSplit;
                    break;
                case HitRecord.WhatHit.HEADERCELL:
                    if (ColumnDraggingEnabled)
                    {
                        // assume there is a Cursor specified?
                        this.Cursor = m_setcursorHitRecord.HitTestCellsCur.Cursor;
                    }
                    break;
                case HitRecord.WhatHit.CELL:
                    // assume there is a Cursor specified?
                    this.Cursor = m_setcursorHitRecord.HitTestCellsCur.Cursor;
                    break;
                case HitRecord.WhatHit.HEADER:
                    this.Cursor =
                        object.ReferenceEquals(DataGrid.NewShiftColumn, m_setcursorHitRecord.Col) ? Cursors.Arrow : Cursors.SizeWE;
                    break;
                default:
                    this.Cursor = Cursors.Arrow;
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Ignores resizes while hidden; VisibleChanged refits when the grid is shown again. Before
        /// the layout changes, the highlight and any in-place editor are dropped, because their
        /// rectangles no longer apply.
        /// </summary>
        private void ViewGrid_Resize(object sender, System.EventArgs e)
        {
            if (null == sender)
            {
                return;
            }

            Control control = sender as Control;
            if (null == control)
            {
                return;
            }

            if (false == control.Visible)
            {
                return;
            }

            UnhighlightControl();
            SaiInplaceEdit.InplaceEditManager.Instance.Close(false);

            DoResize();
        }

        /// <summary>
        /// While captured, the drag feedback follows the pointer; otherwise hot-tracking runs.
        /// UnhighlightControl afterwards repaints the selection only if that cell still draws as
        /// highlighted.
        /// </summary>
        private void ViewGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (null == sender)
            {
                return;
            }

            Control control = sender as Control;
            if (null == control)
            {
                return;
            }

            if (false == control.Visible)
            {
                return;
            }

            if (true == Capture)
            {
                MoveDragColumns();
            }
            else
            {
                SetCursor();
            }

            UnhighlightControl();
        }

        /// <summary>
        /// Handles leaving either the grid or the header. With the pointer outside, HitTest hits
        /// nothing, so SetCursor raises leave for the last hot cell.
        /// </summary>
        void Event_ViewGrid_MouseLeave(object sender, EventArgs e)
        {
            if (null == sender)
            {
                return;
            }

            Control control = sender as Control;
            if (null == control)
            {
                return;
            }

            if (false == control.Visible)
            {
                return;
            }

            SetCursor();
        }

        /// <summary>
        /// Refits on becoming visible because the resize handler ignores changes made while hidden.
        /// </summary>
        private void Event_ViewGrid_VisibleChanged(object sender, EventArgs e)
        {
            if (true == Visible)
            {
                DoResize();
            }
        }

        /// <summary>
        /// Repaints a highlighted selection as not highlighted. When the pointer is over that same
        /// hid, the current hot cell is cleared, so the SetCursor that follows sees a change and
        /// enters and hot-tracks the cell again.
        /// </summary>
        public void UnhighlightControl()
        {
            if (null != SelectedCell && SelectedRectangle != Rectangle.Empty && SelectedCell.Highlighted)
            {
                using (Graphics graphics = this.CreateGraphics())
                {
                    SelectedCell.PaintUNHighlighted(
                        graphics,
                        SelectedRectangle);
                    graphics.Dispose();
                }

                if (null != m_setcursorHitRecord.HitTestCellsCur &&
                    null != m_setcursorHitRecord.HitTestCellsCur.Cell &&
                    SelectedCell.ContainsHid(m_setcursorHitRecord.HitTestCellsCur.Cell.Hid))
                {
                    m_setcursorHitRecord.HitTestCellsCur.Cell = null;
                }

                SetCursor();
            }
        }

        /// <summary>
        /// Draws the highlight at SelectedRectangle straight onto the grid's surface. A later paint
        /// of that area redraws the cell through its normal Paint.
        /// </summary>
        public void HighlightControl()
        {
            if (null != SelectedCell && SelectedRectangle != Rectangle.Empty)
            {
                using (Graphics graphics = this.CreateGraphics())
                {
                    SelectedCell.PaintHighlighted(
                        graphics,
                        SelectedRectangle);
                    graphics.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the selection and its rectangle together, then draws the highlight.
        /// </summary>
        private void HighlightControl(ICell Cell, Rectangle Rect)
        {
            SelectedCell = Cell;
            SelectedRectangle = Rect;

            HighlightControl();
        }
        #region API-Replacements
        /// <summary>
        /// Splits a message parameter into its low and high 16-bit words as signed values. For
        /// WM_MOUSEWHEEL the high word of wParam is the wheel delta, positive when the wheel turns
        /// away from the user. If the cast overflows, both come back as zero.
        /// </summary>
        private static void GetXY(IntPtr Param, out int X, out int Y)
        {
            try
            {
                byte[] result = BitConverter.GetBytes((int)Param);

                X = BitConverter.ToInt16(result, 0);
                Y = BitConverter.ToInt16(result, 2);
            }
            catch(OverflowException)
            {
                X = 0;
                Y = 0;
            }
        }
        #endregion

        #region TestMessages

        private void PR(string Msg)
        {
        }
        #endregion

        /// <summary>
        /// The base handler runs first, and the code below then changes what the message does.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            switch (m.Msg)
            {
            case WM_MOUSEWHEEL:
                {
                    if (false == this.Visible)
                    {
                        return;
                    }

                    if (SaiInplaceEdit.InplaceEditManager.Instance.Active)
                    {
                        return;
                    }

                    // scroll the container window
                    int X;
                    int Y;
                    GetXY(m.WParam, out X, out Y);

                    // Each wheel message scrolls one row step, up for a positive delta and down
                    // otherwise, whatever the size of the delta.
                    ScrollEventArgs se = null;
                    if (Y > 0)
                    {
                        se = new ScrollEventArgs(ScrollEventType.SmallDecrement,
                            0,
                            ScrollOrientation.VerticalScroll);
                    }
                    else
                    {
                        se = new ScrollEventArgs(ScrollEventType.SmallIncrement,
                            0,
                            ScrollOrientation.VerticalScroll);
                    }
                    OnScroll(se);
                    break;
                }
            case WM_GETDLGCODE:
                // default
                m.Result = (IntPtr)DLGC_WANTALLKEYS;
                break;
            }
        }

        #region EventHandlers

        #region MouseEntersCell
        /// <summary>
        /// Makes the entered cell the selection and moves the Selected flag from the last hovered
        /// cell to this one. SetCursor raises enter only with a non-null cell.
        /// </summary>
        private void Event_ViewGrid_MouseEnterCell(
            object sender,
            MouseCellEventArgs e)
        {
            if (null == e)
            {
                return;
            }

            SelectedCell = e.Cell;
            SelectedRectangle = e.CellRectangle;

            if (null != m_mouseOverCell)
            {
                m_mouseOverCell.Selected = false; // reset last state
            }

            m_mouseOverCell = e.Cell;
            m_mouseOverCell.Selected = true; // set new state
        }
        #endregion

        #region MouseLeavesCell
        /// <summary>
        /// Clears the selection. When a selection existed, the setter has already cleared the
        /// hovered cell's flag.
        /// </summary>
        private void Event_ViewGrid_MouseLeaveCell(
            object sender,
            MouseCellEventArgs e)
        {
            SelectedCell = null;
            SelectedRectangle = Rectangle.Empty;

            if (null != m_mouseOverCell)
            {
                m_mouseOverCell.Selected = false; // reset last state
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Ignored while hidden. ScrollToControl scrolls to the cell's hid in the column last
        /// reported by HitTest, giving priority to child cells. HotTrack re-runs hot-tracking for
        /// the pointer.
        /// </summary>
        private void Event_ICellCallback(ICellCallbackArgs args)
        {
            if (false == this.Visible)
            {
                return;
            }

            switch (args.Message)
            {
            case CallbackMessage.ScrollToControl:
                ScrollToHid(args.Cell.Hid, OverColumnIndex, true);
                break;

            case CallbackMessage.HotTrack:
                SetCursor();
                break;
            }
        }

        #region MouseEvents
        /// <summary>
        /// Synchronized accessors lock on this instance, so adding and removing handlers from
        /// several threads does not lose updates.
        /// </summary>
        public event EventHandler<MouseCellEventArgs> MouseEnterCell
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_mouseEnterCell += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_mouseEnterCell -= value;
            }
        }

        public event EventHandler<MouseCellEventArgs> MouseLeaveCell
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_mouseLeaveCell += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_mouseLeaveCell -= value;
            }
        }
        #endregion

        #region model entities
        /// <summary>
        /// Turns a model notification into a ControlDataChange broadcast on the shared profile
        /// events.
        /// </summary>
        private void Event_DataChanged(object obj)
        {
            // not perfect since event is fired by the non gui - so if
            // scrolltoevent causes a selecttoevent which updates the gui with
            // a new select to event method you can get looped and never return again
            this.ProfileEvents.ControlDataChange.Broadcast(new ControlDataChangeArgs(obj));
        }

        private void Event_NewShift(SaiNode.Schema.SD.Shift shift)
        {
            this.ProfileEvents.ShiftStateAdded.Broadcast(new ShiftStateAddedArgs(shift));
        }

        /// <summary>
        /// Only the shift's Guid travels with the broadcast; DelShift matches it against the
        /// headers' shift Guids.
        /// </summary>
        private void Event_DelShift(SaiNode.Schema.SD.Shift shift)
        {
            this.ProfileEvents.ShiftStateDeleted.Broadcast(new ShiftStateDeletedArgs(shift.Guid));
        } 
        #endregion

        #region designer
        /// <summary>
        /// Disposes the designer components and then the base control with its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            CellBase.ICellCallback.Unregister(new Handler<ICellCallbackArgs>(Event_ICellCallback));
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two context menus and the image list from resources and sets the grid's
        /// default look and cursor. It also attaches the mouse-leave, mouse-move and resize
        /// handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewGrid));
            this.m_buttonCellMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_buttonMenuItemKeyPresses = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemMacro = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemAdvanced = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_buttonMenuItemFallBack = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemDefaultBehaviour = new System.Windows.Forms.ToolStripMenuItem();
            this.m_buttonMenuItemSuppress = new System.Windows.Forms.ToolStripMenuItem();
            this.m_shiftCommandMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_shiftMenuItemKeyPresses = new System.Windows.Forms.ToolStripMenuItem();
            this.m_shiftMenuItemMacro = new System.Windows.Forms.ToolStripMenuItem();
            this.m_shiftMenuItemAdvanced = new System.Windows.Forms.ToolStripMenuItem();
            this.m_imagelist = new System.Windows.Forms.ImageList(this.components);
            this.m_buttonCellMenu.SuspendLayout();
            this.m_shiftCommandMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonCellMenu
            // 
            this.m_buttonCellMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_buttonMenuItemKeyPresses,
            this.m_buttonMenuItemMacro,
            this.m_buttonMenuItemAdvanced,
            this.toolStripMenuItem1,
            this.m_buttonMenuItemFallBack,
            this.m_buttonMenuItemDefaultBehaviour,
            this.m_buttonMenuItemSuppress});
            this.m_buttonCellMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this.m_buttonCellMenu, "m_buttonCellMenu");
            // 
            // m_buttonMenuItemKeyPresses
            // 
            this.m_buttonMenuItemKeyPresses.Name = "m_buttonMenuItemKeyPresses";
            resources.ApplyResources(this.m_buttonMenuItemKeyPresses, "m_buttonMenuItemKeyPresses");
            // 
            // m_buttonMenuItemMacro
            // 
            this.m_buttonMenuItemMacro.Name = "m_buttonMenuItemMacro";
            resources.ApplyResources(this.m_buttonMenuItemMacro, "m_buttonMenuItemMacro");
            // 
            // m_buttonMenuItemAdvanced
            // 
            this.m_buttonMenuItemAdvanced.Name = "m_buttonMenuItemAdvanced";
            resources.ApplyResources(this.m_buttonMenuItemAdvanced, "m_buttonMenuItemAdvanced");
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // m_buttonMenuItemFallBack
            // 
            this.m_buttonMenuItemFallBack.Name = "m_buttonMenuItemFallBack";
            resources.ApplyResources(this.m_buttonMenuItemFallBack, "m_buttonMenuItemFallBack");
            // 
            // m_buttonMenuItemDefaultBehaviour
            // 
            this.m_buttonMenuItemDefaultBehaviour.Name = "m_buttonMenuItemDefaultBehaviour";
            resources.ApplyResources(this.m_buttonMenuItemDefaultBehaviour, "m_buttonMenuItemDefaultBehaviour");
            // 
            // m_buttonMenuItemSuppress
            // 
            this.m_buttonMenuItemSuppress.Name = "m_buttonMenuItemSuppress";
            resources.ApplyResources(this.m_buttonMenuItemSuppress, "m_buttonMenuItemSuppress");
            // 
            // m_shiftCommandMenu
            // 
            this.m_shiftCommandMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_shiftMenuItemKeyPresses,
            this.m_shiftMenuItemMacro,
            this.m_shiftMenuItemAdvanced});
            this.m_shiftCommandMenu.Name = "m_shiftCommandMenu";
            resources.ApplyResources(this.m_shiftCommandMenu, "m_shiftCommandMenu");
            // 
            // m_shiftMenuItemKeyPresses
            // 
            this.m_shiftMenuItemKeyPresses.Name = "m_shiftMenuItemKeyPresses";
            resources.ApplyResources(this.m_shiftMenuItemKeyPresses, "m_shiftMenuItemKeyPresses");
            // 
            // m_shiftMenuItemMacro
            // 
            this.m_shiftMenuItemMacro.Name = "m_shiftMenuItemMacro";
            resources.ApplyResources(this.m_shiftMenuItemMacro, "m_shiftMenuItemMacro");
            // 
            // m_shiftMenuItemAdvanced
            // 
            this.m_shiftMenuItemAdvanced.Name = "m_shiftMenuItemAdvanced";
            resources.ApplyResources(this.m_shiftMenuItemAdvanced, "m_shiftMenuItemAdvanced");
            // 
            // m_imagelist
            // 
            this.m_imagelist.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imagelist.ImageStream")));
            this.m_imagelist.TransparentColor = System.Drawing.Color.Transparent;
            this.m_imagelist.Images.SetKeyName(0, "Ok.ico");
            // 
            // ViewGrid
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.DoubleBuffered = true;
            this.Name = "ViewGrid";
            this.MouseLeave += new System.EventHandler(this.Event_ViewGrid_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ViewGrid_MouseMove);
            this.Resize += new System.EventHandler(this.ViewGrid_Resize);
            this.m_buttonCellMenu.ResumeLayout(false);
            this.m_shiftCommandMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region member types

        /// <summary>
        /// Holds the inputs of one hit test and, when a cell accepts, its result. HitTestCell
        /// stores the pointer, control, scroll and candidate rectangle and then asks the cell. The
        /// cell calls back HitTestRectangle for its regions.
        /// </summary>
        public class HitTestCells : IHitTestCells
        {
            private ICell m_cell;
            private int m_token;
            private System.Windows.Forms.Cursor m_cursor;
            private int m_x;
            private int m_y;
            private System.Windows.Forms.Control m_control;
            private int m_scrollH;
            private int m_scrollV;
            private Rectangle m_hitRectangle;
            private Rectangle m_cellRectangle;

            /// <summary>
            /// The stored control and scroll offsets later tell SetCursor which surface to draw on
            /// and whether the rectangle still applies.
            /// </summary>
            public bool HitTestCell(int xPos, int yPos, System.Windows.Forms.Control control, int scrollH, int scrollV, ICell cell, int x, int y, int width, int height) // call this from each derived class for cell - from here it calls back, not the other way around
            {
                this.m_x = xPos;
                this.m_y = yPos;
                this.m_control = control;
                this.m_scrollH = scrollH;
                this.m_scrollV = scrollV;
                this.m_hitRectangle.X = x;
                this.m_hitRectangle.Y = y;
                this.m_hitRectangle.Width = width;
                this.m_hitRectangle.Height = height;

                // Cell outward. Hit test inward.
                return cell.HitTest(m_hitRectangle, this);
            }

            #region IHitTestCells Members
            public Point CursorPosition
            {
                get { return new Point(this.m_x, this.m_y); }
            }

            /// <summary>
            /// A region containing the pointer overwrites the result, including the hit rectangle.
            /// After a hit, HitRectangle is the region's rectangle, not the whole cell, and the
            /// token names that region. A miss leaves the earlier result in place.
            /// </summary>
            public bool HitTestRectangle(Rectangle hitRectangle, ICell cell, Rectangle cellRectangle, int token, Cursor cursor)
            {
                if (hitRectangle.Contains(this.m_x, this.m_y))
                {
                    m_cell = cell;
                    m_token = token;
                    m_cursor = cursor;
                    m_hitRectangle = hitRectangle;
                    m_cellRectangle = cellRectangle;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// The setter lets the hot-track record and UnhighlightControl clear the cell without a
            /// new hit test.
            /// </summary>
            public ICell Cell
            {
                get { return m_cell; }
                set { this.m_cell = value; }
            }

            public int Token
            {
                get { return m_token; }
            }

            public Cursor Cursor
            {
                get { return this.m_cursor; }
            }

            public Control Control
            {
                get { return this.m_control; }
            }

            public int ScrollH
            {
                get { return this.m_scrollH; }
            }

            public int ScrollV
            {
                get { return this.m_scrollV; }
            }

            public Rectangle HitRectangle
            {
                get { return this.m_hitRectangle; }
            }

            public Rectangle CellRectangle
            {
                get { return this.m_cellRectangle; }
            }
            #endregion
        }

        /// <summary>
        /// Result shared by hot-tracking and dragging: what was hit, the client point, the column,
        /// and the column and divider rectangles used for drag feedback. How cell results are kept
        /// is up to each subclass.
        /// </summary>
        private abstract class HitRecord
        {
            public abstract bool HitTestCell(int xPos, int yPos, Control control, int scrollH, int scrollV, ICell cell,
                int x, int y, int width, int height); // call this from each derived class for cell - from here it calls back, not the other way around

            private Rectangle m_rectColumn = new Rectangle();
            private Rectangle m_rectColumnDivider = new Rectangle();

            protected HitRecord()
            {
            }

            /// <summary>
            /// Resets only HitResult. Pt, Col and the rectangles keep earlier values until the next
            /// hit overwrites them.
            /// </summary>
            virtual public void PrepareToHit()
            {
                m_hitResult = WhatHit.NOTHING;
            }

            virtual public void ClearHitRecords()
            {
            }

            #region WhatHit
            public enum WhatHit
            {
                NOTHING,
                HEADER,
                HEADERCELL,
                COLUMNDIVIDER,
                CELL
            }

            private WhatHit m_hitResult;
            public WhatHit HitResult
            {
                get
                {
                    return m_hitResult;
                }
                set
                {
                    m_hitResult = value;
                }
            }
            #endregion

            #region HitProperties
            private Point m_pt;
            public Point Pt
            {
                get
                {
                    return m_pt;
                }
                set
                {
                    m_pt = value;
                }
            }

            private Column m_column;

            public Column Col
            {
                get
                {
                    return m_column;
                }
                set
                {
                    m_column = value;
                }
            }

            #endregion

            public void SetRectColumn(int x, int y, int width, int height)
            {
                m_rectColumn.X = x;
                m_rectColumn.Y = y;
                m_rectColumn.Width = width;
                m_rectColumn.Height = height;
            }

            public void SetRectColumnDivider(int x, int y, int width, int height)
            {
                m_rectColumnDivider.X = x;
                m_rectColumnDivider.Y = y;
                m_rectColumnDivider.Width = width;
                m_rectColumnDivider.Height = height;
            }

            protected Rectangle RectColumnDivider
            {
                get
                {
                    return m_rectColumnDivider;
                }
            }
        }

        /// <summary>
        /// Alternates between two HitTestCells buffers. Each PrepareToHit makes the last current
        /// buffer the previous one and clears the cell of the buffer being reused, so SetCursor can
        /// compare the two.
        /// </summary>
        private class HotTrackHitRecord : HitRecord
        {
            private HitTestCells m_hitTestCellsCur;
            private HitTestCells m_hitTestCellsPrev;
            private HitTestCells m_hitTestCells0 = new HitTestCells();
            private HitTestCells m_hitTestCells1 = new HitTestCells();

            /// <summary>
            /// On the first call, or after ClearHitRecords, buffer 0 becomes current and buffer 1
            /// previous. After that the two swap on every call.
            /// </summary>
            public override void PrepareToHit()
            {
                base.PrepareToHit();

                if (null == m_hitTestCellsCur)
                {
                    m_hitTestCellsCur = m_hitTestCells0;
                    m_hitTestCellsPrev = m_hitTestCells1;
                }
                else
                {
                    HitTestCells temp = m_hitTestCellsCur;
                    m_hitTestCellsCur = m_hitTestCellsPrev;
                    m_hitTestCellsPrev = temp;
                    temp = null;
                    m_hitTestCellsCur.Cell = null;
                }
            }

            public override bool HitTestCell(int xPos, int yPos, Control control, int scrollH, int scrollV, ICell cell,
                int x, int y, int width, int height) // call this from each derived class for cell - from here it calls back, not the other way around
            {
                return HitTestCellsCur.HitTestCell(xPos, yPos, control, scrollH, scrollV, cell, x, y, width, height);
            }

            /// <summary>
            /// Drops both buffer references; the next PrepareToHit starts the pair again.
            /// </summary>
            public override void ClearHitRecords()
            {
                m_hitTestCellsCur = null;
                m_hitTestCellsPrev = null;
            }

            public HitTestCells HitTestCellsCur
            {
                get
                {
                    return m_hitTestCellsCur;
                }
            }

            public HitTestCells HitTestCellsPrev
            {
                get
                {
                    return m_hitTestCellsPrev;
                }
            }
        }

        /// <summary>
        /// Holds the hit for one mouse press and the state of any divider or header drag started
        /// from it. m_gridControl is non-null only while a drag is active, which is what makes Move
        /// and EndDrag do nothing otherwise.
        /// </summary>
        private class DragHitRecord : HitRecord
        {
            private System.Windows.Forms.Control m_gridControl;
            private ViewGridHeader m_headerControl;

            /// <summary>
            /// The offset is the cursor's distance from the dragged rectangle's left edge, so
            /// feedback keeps that distance. Start, previous and next positions are left edges in
            /// client x.
            /// </summary>
            private int m_dragOffset;
            private int m_dragPosStart;
            private int m_dragPosPrev;
            private int m_dragPosNext;

            private HitTestCells m_hitTestCells = new HitTestCells();

            public override bool HitTestCell(int xPos, int yPos, System.Windows.Forms.Control control, int scrollH, int scrollV, ICell cell, 
                int x, int y, int width, int height) // call this from each derived class for cell - from here it calls back, not the other way around
            {
                return m_hitTestCells.HitTestCell(xPos, yPos, control, scrollH, scrollV, cell, x, y, width, height);
            }

            #region Drag Properties
            public HitTestCells HitTestCells
            {
                get
                {
                    return m_hitTestCells;
                }
            }

            public ICell Cell
            {
                get
                {
                    return m_hitTestCells.Cell;
                }
            }

            public Rectangle HitRectangle
            {
                get
                {
                    return m_hitTestCells.HitRectangle;
                }
            }

            public Rectangle CellRectangle
            {
                get
                {
                    return m_hitTestCells.CellRectangle;
                }
            }
            #endregion

            // Move operation - drag the thing that was hit test.
            public void StartDrag(System.Windows.Forms.Control gridControl, ViewGridHeader headerControl)
            {
                // either rectangle divider or header hit test
                int position;

                if (WhatHit.COLUMNDIVIDER == this.HitResult)
                {
                    m_gridControl = gridControl;
                    m_headerControl = headerControl;
                    // divider drag
                    Point pt = m_gridControl.PointToClient(System.Windows.Forms.Cursor.Position);
                    position = pt.X;

                    // The drag is tracked by the rectangle's left edge, so the start equals the
                    // divider's left edge whatever the grab point inside it.
                    m_dragOffset = position - this.RectColumnDivider.Left;
                    m_dragPosPrev = m_dragPosStart = position - m_dragOffset;

                    DragRect(this.RectColumnDivider, false, true);
                }
                else if (WhatHit.HEADER == this.HitResult)
                {
                    m_gridControl = gridControl;
                    m_headerControl = headerControl;
                    // header drag
                    position = m_gridControl.PointToClient(System.Windows.Forms.Cursor.Position).X;

                    m_dragOffset = position - HitTestCells.HitRectangle.Left;
                    m_dragPosPrev = m_dragPosStart = position - m_dragOffset;

                    FrameDragRect(this.HitTestCells.HitRectangle, false, true);
                }
            }

            public void Move()
            {
                if (null == m_gridControl)
                {
                    return;
                }

                if (WhatHit.COLUMNDIVIDER == this.HitResult)
                {
                    DragRect(this.RectColumnDivider, true, true);
                }
                else if (WhatHit.HEADER == this.HitResult)
                {
                    FrameDragRect(this.HitRectangle, true, true);
                }
            }

            /// <summary>
            /// Erases the last feedback, then for a committed divider drag changes the column width
            /// by the distance moved. Starting at 300 and ending at 340 widens the column by 40.
            /// Afterwards both controls repaint and the drag is marked ended.
            /// </summary>
            public void EndDrag(bool commit)
            {
                if (null == m_gridControl)
                {
                    return;
                }

                if (WhatHit.COLUMNDIVIDER == HitResult)
                {
                    DragRect(RectColumnDivider, true, false);
                    if (true == commit)
                    {
                        Col.Width += m_dragPosNext - m_dragPosStart;

                        if (null != m_headerControl)
                        {
                            m_headerControl.FitData(m_gridControl.ClientRectangle.Width);
                        }
                    }
                }
                else if (WhatHit.HEADER == HitResult)
                {
                    FrameDragRect(this.HitRectangle, true, false);
                }

                m_gridControl.Invalidate();
                m_headerControl.Invalidate();

                m_gridControl = null;
            }

            /// <summary>
            /// Draws a translucent frame three pixels thick by clipping a fill to the rectangle
            /// minus its inset, in header client coordinates. The erase step invalidates the
            /// previous position and paints at once, so fast moves leave no trails.
            /// </summary>
            private void FrameDragRect(Rectangle rect, bool erase, bool draw)
            {
                if (null == m_headerControl)
                {
                    return;
                }

                if (erase)
                {
                    rect.X = m_dragPosPrev;
                    m_headerControl.Invalidate(rect); // fill invalid rect with bkgnd brush or will have trails if move too fast
                    m_headerControl.Update();
                }

                // Shifts the positions before moving: the old next becomes the position erased on
                // the following call.
                m_dragPosPrev = m_dragPosNext;
                m_dragPosNext = m_headerControl.PointToClient(System.Windows.Forms.Cursor.Position).X - m_dragOffset;

                if (draw)
                {
                    rect.X = m_dragPosNext;

                    using (Graphics graphics = m_headerControl.CreateGraphics())
                    {
                        const int thick = 3;
                        Region clip = new Region(rect);
                        rect.Inflate(-thick, -thick);
                        clip.Exclude(rect);
                        rect.Inflate(thick, thick);
                        Region svClip = graphics.Clip = clip;
                        using (Brush bsh = new SolidBrush(Color.FromArgb(
                            127,
                            System.Drawing.SystemColors.HotTrack.R,
                            System.Drawing.SystemColors.Highlight.G,
                            System.Drawing.SystemColors.Highlight.B)))
                        {
                            graphics.FillRectangle(bsh, rect);
                        }

                        graphics.Clip = svClip;
                        clip.Dispose();
                        graphics.Dispose();
                    }
                }
            }

            /// <summary>
            /// Draws the divider bar on both the grid and the header. The header's client x equals
            /// grid x plus the horizontal scroll, because the header child sits at minus the
            /// scroll.
            /// </summary>
            private void DragRect(Rectangle rect, bool erase, bool draw)
            {
                if (null == m_gridControl)
                {
                    return;
                }

                if (erase)
                {
                    rect.X = m_dragPosPrev;
                    m_gridControl.Invalidate(rect, true); // fill invalid rect with bkgnd brush or will have trails if move too fast
                    m_gridControl.Update();
                }

                m_dragPosPrev = m_dragPosNext;
                m_dragPosNext = m_gridControl.PointToClient(System.Windows.Forms.Cursor.Position).X - m_dragOffset;

                // safety limit for lower bound of drag size
                if (m_dragPosNext < m_dragPosStart - Col.Width + Grid.InitialColumnWidth)
                {
                    m_dragPosNext = m_dragPosStart - Col.Width + Grid.InitialColumnWidth;
                }

                if (draw)
                {
                    rect.X = m_dragPosNext;
                    using (Brush bsh = new SolidBrush(Color.FromArgb(
                        127,
                        System.Drawing.SystemColors.HotTrack.R, 
                        System.Drawing.SystemColors.Highlight.G, 
                        System.Drawing.SystemColors.Highlight.B)))
                    {
                        using (Graphics graphics = m_gridControl.CreateGraphics())
                        {
                            graphics.FillRectangle(bsh, rect);
                            graphics.Dispose();
                        }

                        using (Graphics graphics2 = m_headerControl.CreateGraphics())
                        {
                            int dragAdj = PInvoke.ScrollApi.ScrollApiClass.HScrollPos(m_gridControl.Handle);
                            rect.Offset(dragAdj, 0);
                            graphics2.FillRectangle(bsh, rect);
                            graphics2.Dispose();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
