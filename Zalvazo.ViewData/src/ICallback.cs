/*
 * Declares the hit-test callback that cells report rectangles, tokens and cursors to, plus the
 * callback message kinds.
 */
using System.Windows.Forms;
using System.Drawing;
using SaiNode.Schema.SD;

namespace Zalvazo.ViewData
{
    public interface IHitTestCells
    {
        bool HitTestRectangle(Rectangle hitRectangle, ICell cell, Rectangle cellRectangle, int token, Cursor cursor);
        Point CursorPosition { get;}
    }
    public enum CallbackMessage
    {
        ScrollToControl,
        HotTrack
    }



}
