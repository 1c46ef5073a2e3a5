/*
 * Groups child cells under a header cell that is supplied separately through SetHeaderCell rather
 * than built here. Children added through AddChild keep their insertion order, and each CellBase
 * child is reparented to this group with a transparent highlight brush.
 */
using System.Collections.Generic;
using Zalvazo.ViewData;
using System.Drawing;
using SaiNode.Schema.SD;
using System.Collections.ObjectModel;
using SaiEdit;
using System.Windows.Forms;
using SaiEdit.Utils;
using Zalvazo.Menu;
using SaiNode;
using SaiNode.Schema;

namespace Zalvazo.ViewData
{
    public class CellMiniStick : CellGroup
    {
        List<ICell> m_childCells = new List<ICell>();
        CellControlCollectionHeader m_headerCell;

        /// <summary>
        /// Until this is called, HeaderCell returns null.
        /// </summary>
        public void SetHeaderCell( CellControlCollectionHeader headerCell )
        {
            m_headerCell = headerCell;
        }

        public override void AddChild( ICell child )
        {
            CellBase cell = child as CellBase;
            if ( null != cell )
            {
                // Only CellBase children get the transparent highlight and the parent link; other
                // ICell implementations are stored unchanged.
                cell.HighlightBrush = Brushes.Transparent;
                cell.ParentCell = this;
            }

            m_childCells.Add( child );
        }

        protected override ICell HeaderCell
        {
            get
            {
                return m_headerCell;
            }
        }

        override public ReadOnlyCollection<ICell> ChildCells
        {
            get
            {
                return new ReadOnlyCollection<ICell>( m_childCells );
            }
        }

    }
}
