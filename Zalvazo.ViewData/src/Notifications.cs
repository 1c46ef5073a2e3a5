/*
 * How cells report model edits to the grid that holds them. DataChanged is a public delegate, not
 * an event, because the grid subscribes to it and CellBase also calls it directly.
 */
using SaiNode.Schema.SD;
using Zalvazo.Interfaces;

namespace Zalvazo.ViewData
{
	public class Notifications
	{
		public Handler<object> DataChanged;
		public event Handler<Shift> NewShift;
		public event Handler<Shift> DelShift;

		public void CallDataChanged(object changedNode)
		{
			DataChanged?.Invoke(changedNode);
		}

		public void CallNewShift(Shift shift)
		{
			NewShift?.Invoke(shift);
		}

		public void CallDelShift(Shift shift)
		{
			DelShift?.Invoke(shift);
		}
	}
}
