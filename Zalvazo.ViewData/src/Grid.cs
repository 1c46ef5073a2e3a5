/*
 * Lays out profile editing as a grid of columns, one per shift, each filled with cells built from
 * that shift's assignment list. An optional extra column is kept for adding a shift. AddColumn
 * walks the assigned controls, wraps each supported control type in the matching cell and appends
 * the finished column. The column's shift is set before any cells are added, so the cells also
 * land in its ordered array. The height and size members read these columns to find the tallest
 * cell per row, the tallest header and the overall pixel size.
 */
using SaiNode;
using SaiNode.Schema.SD;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Zalvazo.ViewData
{
    public class Grid
    {
        /// <summary>
        /// Public and starting true, yet the new-shift column is not created here. Setting
        /// AllowAddRemoveShiftstate to true on a fresh grid therefore changes nothing, and
        /// AddNewShiftColumn has to be called directly to get that column.
        /// </summary>
        public bool m_allowAddRemoveShiftstate = true;

        /// <summary>
        /// Pixel widths given to each shift column and to the new-shift column when they are
        /// created.
        /// </summary>
        public const int InitialColumnWidth = 160;
        public const int InitialAddShiftColumnWidth = 400;

        public Grid()
        {
            this.Columns = new List<Column>();
        }

        /// <summary>
        /// Holds only shift columns; NewShiftColumn is kept apart and counted separately in the
        /// size calculations.
        /// </summary>
        public List<Column> Columns { get; private set; }

        public Column NewShiftColumn { get; private set; }     

        /// <summary>
        /// Forwards CellBase.CellHeight, the pixel height of one cell unit used by the header and
        /// size calculations below.
        /// </summary>
        public static int CellHeight
        {
            get
            {
                return CellBase.CellHeight;
            }
        }

        /// <summary>
        /// Write-only. A real change adds or drops the new-shift column and copies the flag to
        /// AllowDelete on every HeaderCell header, so shift headers lose or regain their delete box
        /// together. Setting the current value does nothing.
        /// </summary>
        public bool AllowAddRemoveShiftstate
        {
            set
            {
                if (value != m_allowAddRemoveShiftstate)
                {
                    if (value == true)
                    {
                        AddNewShiftColumn();
                    }
                    else
                    {
                        RemoveNewShiftColumn();
                    }            

                    foreach (var c in Columns)
                    { 
                        HeaderCell headerCell = c.Header as HeaderCell;
                        if (headerCell != null)
                        {
                            headerCell.AllowDelete = value;
                        }
                    }

                    m_allowAddRemoveShiftstate = value;
                }
            }
        }

        /// <summary>
        /// Returns the tallest NCellUnitsHigh2 among axis and hat cells at this ordered index over
        /// all shift columns, never less than 1. Example: if column A holds an axis of 3 units and
        /// column B a hat of 2 at that index, the result is 3; with no axis or hat there it is 1.
        /// Empty slots in OrderedCells are null and add nothing.
        /// </summary>
        public int AxisNCellUnitsHigh(int index)
        {
            int maxY = 1;
            int tempY = 0;

            if (Columns != null)
            {
                CellAxis ca;
                Hat cellHat;
                foreach (Column c in Columns)
                {
                    // Columns whose ordered array is too short for the index are skipped.
                    if (c.OrderedCells.Count > index)
                    {
                        ca = c.OrderedCells[index] as CellAxis;
                        if (ca != null)
                        {
                            tempY = ca.NCellUnitsHigh2;
                        }
                        else
                        {
                            cellHat = c.OrderedCells[index] as Hat;
                            if (cellHat != null)
                            {
                                tempY = cellHat.NCellUnitsHigh2;
                            }                            
                        }

                        if (tempY > maxY)
                            maxY = tempY;
                    }                    
                }
            }
            
            return maxY;
        }

        // Allows the headers to be hidden.
        private bool showHeaders = true;
        public bool ShowHeaders
        {
            get
            {
                return showHeaders;
            }

            set
            {
                showHeaders = value;
            }
        }

        /// <summary>
        /// Pixel height of the header row, or -1 when headers are hidden. It takes the most units
        /// over all shift headers and the new-shift header and multiplies by CellHeight. Example: a
        /// tallest header of 2 units with a CellHeight of 20 gives 40, or 40 minus EditHeight in
        /// the reduced case below.
        /// </summary>
        public int MaxHeaderCellHeight
        {
            get
            {
                if (!ShowHeaders)
                {
                    return -1;
                }

                int maxHeight = 0;
                int cellHeight;

                // Set when the header cells show neither the delete box nor the shift name.
                bool hideNewShiftColumn = false;
                bool hideOtherColumns = false;

                if (Columns != null)
                {
                    foreach (Column c in Columns)
                    {
                        // Each column in Columns has a header, because AddColumn always sets one.
                        cellHeight = c.Header.NCellUnitsHigh;
                        HeaderCellBase headerCellBase = c.Header as HeaderCellBase;
                        if (headerCellBase != null)
                        {
                            // A HeaderCellBase that shows neither its delete box nor its shift
                            // name marks the reduced case; any header that is not a HeaderCellBase
                            // cancels it through hideOtherColumns.
                            if ((!headerCellBase.AllowDelete) && (!headerCellBase.ShowShiftName))
                            {
                                hideNewShiftColumn = true;
                            }
                        }
                        else
                        {
                            hideOtherColumns = true;
                        }
                        

                        if (cellHeight > maxHeight)
                        {
                            maxHeight = cellHeight;
                        }
                    }
                    
                    if (NewShiftColumn != null)
                    {
                        ICell header = NewShiftColumn.Header;
                        if (header != null)
                        {
                            cellHeight = header.NCellUnitsHigh;

                            if (cellHeight > maxHeight)
                            {
                                maxHeight = cellHeight;
                            }
                        }
                    }

                    // Leave out the edit area when only the delete box and "+" are hidden.
                    if (hideNewShiftColumn && !hideOtherColumns)
                    {
                        return (maxHeight * CellHeight) - CellBase.EditHeight;
                    }
                }

                return maxHeight * CellHeight;
            }
        }

        /// <summary>
        /// Uses Cells in insertion order, not OrderedCells, and expects every column to hold more
        /// than row cells; a shorter column makes the indexer throw. With no columns the result is
        /// 0.
        /// </summary>
        public int MaxRowHeight(int row)
        {
            int maxheight = 0;

            foreach (Column c in Columns)
            {
                if (c.Cells[row].Height > maxheight)
                {
                    maxheight = c.Cells[row].Height;
                }
            }

            return maxheight;
        }

        /// <summary>
        /// Width adds one pixel per column on top of each Width; height sums MaxRowHeight for as
        /// many rows as the first column has cells. Example: two shift columns of 160 and the
        /// new-shift column of 400 give 161 + 161 + 401 = 723.
        /// </summary>
        public Size BodySize
        {
            get
            {
                int width = 0;
                int height = 0;

                if (Columns != null && Columns.Count > 0)
                {
                    foreach (Column c in Columns)
                    {
                        width += c.Width + 1;
                    }

                    int cCount = Columns[0].CellCount;
                    for (int i = 0; i < cCount; i++)
                    {
                        height += MaxRowHeight(i);
                    }
                }

                if (NewShiftColumn != null)
                {
                    ICell header = NewShiftColumn.Header;

                    if (header != null)
                    {
                        width += NewShiftColumn.Width + 1;

                        // With no body rows the height comes from the new-shift header instead:
                        // units times CellHeight plus one pixel per unit, so 2 units at a
                        // CellHeight of 20 give 42.
                        if (height == 0)
                        {
                            int cellHeight = header.NCellUnitsHigh;
                            height = (cellHeight * CellHeight) + cellHeight;
                        }
                    }
                }
                return new Size(width, height);
            }
        }

        /// <summary>
        /// Passes 0 as the Hid, which turns off filtering so every assigned control gets a cell.
        /// </summary>
        public void AddShiftColumn(Shift shift, Profile profile, CommandList commandList, ControlList controlList, ShiftList shiftList, Notifications notifications)
        {
            AddColumn(0, shift, profile, commandList, controlList, shiftList, notifications);
        }

        /// <summary>
        /// A null shift adds nothing. A nonzero cellHid keeps only controls whose Hid equals it; a
        /// control with another Hid is set to null and, since it matches none of the later types
        /// either, yields no cell.
        /// </summary>
        public void AddColumn(uint cellHid, Shift shift, Profile profile, CommandList commandList, ControlList controlList, ShiftList shiftList, Notifications notifications)
        {
            if (null != shift)
            {
                AssignmentList assigns = shift.FindChild(AssignmentList.StaticTag) as AssignmentList;

                Column c = new Column();
                c.Width = InitialColumnWidth;

                // The header's delete box follows the grid's current add/remove setting.
                HeaderCell hc = new HeaderCell();
                hc.AllowDelete = m_allowAddRemoveShiftstate;
                c.Header = hc;
               
                // Header stuff.
                c.Header.SetReferences(profile, controlList, commandList, shiftList, shift, null, null, notifications);

                // Setting ShiftState sizes the ordered-cell array from the shift's Controls count.
                // It must come before the AddCell calls below, since AddCell only fills that array
                // once it exists.
                c.ShiftState = shift;

                ControlButton button;
                CellButton cellbutton;

                ControlSlider slider;

                ControlHat hat;
                Hat cellHat;

                ControlAxis axescontrol;
                CellAxis cellaxes;

                ControlMousePointer controlMousePointer;
                CellMousePointer cellMousePointer;

                ControlMiniStick miniStick;

                // Each assigned control is tried against the types in this order: button, slider,
                // hat, axis, mouse pointer, ministick; any other type is ignored.
                foreach (Base c2 in assigns)
                {
                    button = c2 as ControlButton;
                    if (cellHid > 0)
                    {
                        if (button != null && cellHid != button.Hid)
                        {
                            button = null;
                        }
                    }

                    if (button != null)
                    {
                        cellbutton = new CellButton();
                        cellbutton.Data = button;

                        cellbutton.SetReferences(profile, controlList, commandList, shiftList, shift, button.Template, button, notifications);

                        c.AddCell(cellbutton);
                    }
                    else
                    {
                        slider = c2 as ControlSlider;
                        if (cellHid > 0)
                        {
                            if (slider != null && cellHid != slider.Hid)
                            {
                                slider = null;
                            }
                        }

                        if (slider != null)
                        {
                            // A slider contributes one cell per child button rather than a cell of
                            // its own.
                            AddSliderButtons(profile, controlList, commandList, shiftList, shift, slider, c, notifications);
                        }
                        else
                        {
                            hat = c2 as ControlHat;
                            if (cellHid > 0)
                            {
                                if (hat != null && cellHid != hat.Hid)
                                {
                                    hat = null;
                                }
                            }

                            if (hat != null)
                            {
                                cellHat = new Hat(hat);
                                cellHat.SetReferences(profile, controlList, commandList, shiftList, shift, hat.Template, hat, notifications);
                                // Axis and hat cells are given this grid through
                                // SetExternalHeightReference, unlike buttons and mouse pointers.
                                cellHat.SetExternalHeightReference(this);
                                c.AddCell(cellHat);
                            }
                            else
                            {
                                axescontrol = c2 as ControlAxis;
                                if (cellHid > 0)
                                {
                                    if (axescontrol != null && cellHid != axescontrol.Hid)
                                    {
                                        axescontrol = null;
                                    }
                                }
                                if (axescontrol != null)
                                {
                                    cellaxes = new CellAxis();
                                    cellaxes.SetReferences(profile, controlList, commandList, shiftList, shift, axescontrol.Template, axescontrol, notifications);
                                    cellaxes.SetExternalHeightReference(this);

                                    c.AddCell(cellaxes);
                                }
                                else
                                {
                                    controlMousePointer = c2 as ControlMousePointer;
                                    if (cellHid > 0)
                                    {
                                        if (controlMousePointer != null && cellHid != controlMousePointer.Hid)
                                        {
                                            controlMousePointer = null;
                                        }
                                    }
                                    if (controlMousePointer != null)
                                    {
                                        // A mouse pointer without a template gets no cell; its
                                        // references are set with a null control argument, unlike
                                        // the other cell types.
                                        if (controlMousePointer.Template != null)
                                        {
                                            cellMousePointer = new CellMousePointer(controlMousePointer);
                                            cellMousePointer.SetReferences(profile, controlList, commandList, shiftList, shift, controlMousePointer.Template, null, notifications);

                                            c.AddCell(cellMousePointer);
                                        }
                                    }
                                    else
                                    {
                                        miniStick = c2 as ControlMiniStick;
                                        if (cellHid > 0)
                                        {
                                            if (miniStick != null && cellHid != miniStick.Hid)
                                            {
                                                miniStick = null;
                                            }
                                        }
                                        if (miniStick != null)
                                        {
                                            AddMinistick(profile, controlList, commandList, shiftList, shift, miniStick, c, notifications);
                                        }
                                    }
                                } 
                            }
                        }
                    }
                }
                // The column is appended even when no control matched, leaving a header with no
                // cells.
                this.Columns.Add(c);
            }
        }

        /// <summary>
        /// Replaces any previous new-shift column; it gets a NewHeaderCell, no cells and no shift,
        /// so its ordered array is never created.
        /// </summary>
        public void AddNewShiftColumn()
        {
            Column c = new Column();
            c.Header = new NewHeaderCell();
            c.Width = InitialAddShiftColumnWidth;
            this.NewShiftColumn = c;
        }

        /// <summary>
        /// Only clears the reference; the shift columns are untouched.
        /// </summary>
        public void RemoveNewShiftColumn()
        {
            this.NewShiftColumn = null;
        }

        /// <summary>
        /// Builds one CellMiniStick for the whole ministick, with its own collection header. The
        /// ministick's axis and button children become child cells, and the finished cell is added
        /// to the column as a single entry.
        /// </summary>
        private void AddMinistick(Profile profile, ControlList controllist, CommandList commandList, ShiftList shiftList, 
            Shift shift, ControlMiniStick ministick, Column column, Notifications Notifications)
        {
            CellMiniStick cellMKnob = new CellMiniStick();
            CellControlCollectionHeader cellMiniStickHeader = new CellControlCollectionHeader();
            cellMiniStickHeader.SetReferences(profile, controllist, commandList, shiftList, shift, ministick.Template, null, Notifications);

            cellMKnob.SetReferences(profile, controllist, commandList, shiftList, shift, ministick.Template, null, Notifications);
            cellMKnob.SetHeaderCell(cellMiniStickHeader);

            foreach (Base child in ministick)
            {
                ControlAxis axescontrol = child as ControlAxis;
                // An axis without a template skips this branch and is then tested as a button,
                // which it is not, so it adds nothing.
                if (axescontrol != null && axescontrol.Template != null)
                {
                    CellAxis cellaxes = new CellAxis();

                    // The template is replaced by its first NodeControl child, and the change is
                    // written back to the axis node; with no such child the template stays as it
                    // was.
                    if (axescontrol.Template.Hid == axescontrol.Hid)
                    {
                        // work around a bug with InsertTemplateControl, which copies the 
                        // "x" axis control template from the default profile into all
                        // other profiles. Correcting this at runtime also handles save
                        // files that already contain the copy.
                        foreach (Base bone in axescontrol.Template)
                        {
                            NodeControl bnode = bone as NodeControl;
                            if (bnode != null)
                            {
                                axescontrol.Template = bnode;
                                break;
                            }
                        }
                    }
                    cellaxes.SetReferences(profile, controllist, commandList, shiftList, shift, axescontrol.Template, axescontrol, Notifications);
                    cellaxes.SetExternalHeightReference(this);

                    cellMKnob.AddChild(cellaxes);
                }
                else
                {
                    ControlButton button = child as ControlButton;
                    if (button != null)
                    {
                        CellButton cellbutton = new CellButton();
                        cellbutton.Data = button;

                        cellbutton.SetReferences(profile, controllist, commandList, shiftList, shift, button.Template, button, Notifications);

                        cellMKnob.AddChild(cellbutton);
                    }
                }
            }

            column.AddCell(cellMKnob);
        }

        /// <summary>
        /// Static because it touches no grid state; children of the slider that are not buttons are
        /// ignored.
        /// </summary>
        static void AddSliderButtons(Profile profile, ControlList controllist, CommandList commandList, ShiftList shiftList, Shift shift,
           ControlSlider slider, Column column, Notifications Notifications)
        {
            foreach (Base child in slider)
            {
                ControlButton button = child as ControlButton;
                if (button != null)
                {
                    CellButton cellbutton = new CellButton();
                    cellbutton.Data = button;

                    cellbutton.SetReferences(profile, controllist, commandList, shiftList, shift, button.Template, button, Notifications);

                    column.AddCell(cellbutton);
                }
            }
        }
    }
}
