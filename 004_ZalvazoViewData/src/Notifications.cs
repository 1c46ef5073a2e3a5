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
			Handler<object> handler = DataChanged;
			if (null != handler)
			{
				handler(changedNode);
			}
		}

		public void CallNewShift(Shift shift)
		{
			Handler<Shift> handler = NewShift;
			if (null != handler)
			{
				handler(shift);
			}
		}

		public void CallDelShift(Shift shift)
		{
			Handler<Shift> handler = DelShift;
			if (null != handler)
			{
				handler(shift);
			}
		}
	}
}
