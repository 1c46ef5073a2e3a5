/*
 * Column-drag protocol: start on press, move while held, then end with commit true or false.
 */
using System.Windows.Forms;

namespace Zalvazo.ViewData
{
    public interface IDragColumns
    {

        void SetCursor();
        void StartDragColumns(MouseEventArgs e);
        void MoveDragColumns();
        void EndDragColumns(bool commit);
    }
}
