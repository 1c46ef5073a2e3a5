/*
 * Immutable pair of a callback message and the cell it concerns; both values are fixed in the
 * constructor and only read through properties.
 */
namespace Zalvazo.ViewData
{
    public class ICellCallbackArgs
    {
        private CallbackMessage iMessage;
        private ICell iCell;
        
        public ICellCallbackArgs(CallbackMessage message, ICell cell)
        {
            iMessage = message;
            iCell = cell;
        }

        public ICell Cell
        {
            get { return iCell; }
        }

        public CallbackMessage Message
        {
            get { return iMessage; }
        }
    }
}
