using System;
using System.Drawing;

namespace Zalvazo.ViewData
{
	/// <summary>
	/// The cell the mouse entered or left, with its rectangle in grid client coordinates.
	/// </summary>
	public class MouseCellEventArgs : EventArgs
	{
		public MouseCellEventArgs(ICell cell, Rectangle cellRectangle)
		{
			this.Cell = cell;
			this.CellRectangle = cellRectangle;
		}

		public ICell Cell { get; private set; }

		public Rectangle CellRectangle { get; private set; }
	}
}
