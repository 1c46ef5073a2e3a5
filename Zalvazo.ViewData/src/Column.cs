using SaiNode;
using SaiNode.Schema.SD;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// The Columns class is a representation of a column for profile editing,
    /// which combines cell collection and a header.
    /// </summary>
    public class Column
    {
        private List<ICell> m_cells = new List<ICell>();
        private ICell[] m_orderedCells;

        /// <summary>
        /// Gets the cells in the order they were added.
        /// </summary>
        /// <value>The cells.</value>
        public ReadOnlyCollection<ICell> Cells
        {
            get { return new ReadOnlyCollection<ICell>(m_cells); }
        }

        /// <summary>
        /// Gets the cells in a specific order.
        /// </summary>
        /// <value>The cells in a row.</value>
        public ReadOnlyCollection<ICell> OrderedCells
        {
            get { return new ReadOnlyCollection<ICell>(m_orderedCells); }
        }

        /// <summary>
        /// Gets or sets the width in pixels.
        /// </summary>
        /// <value>The width in pixels.</value>
        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        /// <summary>
        /// Gets or sets the shift state.
        /// </summary>
        /// <value>The shift state.</value>
        public Shift ShiftState
        {
            get { return m_shiftState; }
            set 
            { 
                m_shiftState = value;
                m_orderedCells = new ICell[m_shiftState.Controls.Count];
            }
        }
        private int m_width;
        private SaiNode.Schema.SD.Shift m_shiftState;

        /// <summary>
        /// The number of cells.
        /// </summary>
        /// <value>The cell count.</value>
        public int CellCount
        {
            get { return m_cells.Count; }
        }

        /// <summary>
        /// Adds a Cell to the collection of cells.
        /// </summary>
        /// <param name="cell">The Cell to add.</param>
        public void AddCell(ICell cell)
        {
            m_cells.Add(cell);

            if ((m_orderedCells != null) && (cell.Index < m_shiftState.Controls.Count))
            {
                AddCells(cell);
            }
        }

        private void AddCells(ICell cell)
        {
            // If you have multiple indexes on a control, the ordered list will become longer than the amount of controls
            if (cell.Index < m_orderedCells.Length && m_orderedCells[cell.Index] == null)
            {
                m_orderedCells[cell.Index] = cell;

                // If the cell contains children like CellMinistick, the GetNextAvailableIndex function
                // will present duplicates on arbitrary indices. For example, a Knob using Led_Fan will
                // result in four indices the first time one of the indices are called: Fan1, Fan1_2, Up, Down - wrong, should be Fan1_3, Fan1_4, Up, Down.
                // The next time Fan1 needs an index, it will see that Fan1 is taken and give Fan1_3, which is then taken by Up. Caused by cells in a collection
                // naturally being given the index at the control level and overshadow their cells that need these indices. Only applicable to ministick, CellGroup.
                if (cell.ContainsChildren)
                {                    
                    if (cell is CellGroup)
                    {
                        CellGroup cg = (CellGroup)cell;
                        foreach (var childCell in cg.ChildCells)
                        {
                            AddCells(childCell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>The header cell.</value>
        public ICell Header
        {
            get { return m_header; }
            set { m_header = value; }
        }
        private ICell m_header;
    }
}
