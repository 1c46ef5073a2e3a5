using System;
using System.Drawing;
using System.Windows.Forms;
using SaiNode.Schema.SD;
using Zalvazo.ProfileControl;

namespace Zalvazo.ViewData
{
	/// <summary>
	/// The grid the product view shows beside the controller picture: column 0 holds
	/// CurrentDisplayedShift (no column while it is null) and is as wide as the view. Model edits
	/// made in its cells come back through the profile events to ViewGrid's responders.
	/// </summary>
	public class DataView : ViewGrid
	{
		private Shift m_currentDisplayedShift;
		private int m_columnWidth = Grid.InitialColumnWidth;

		public DataView()
		{
			this.ProfileEvents.ControlDataChange.Register(this.ControlDataChanged);
			this.ProfileEvents.ShiftStateAdded.Register(this.NewShift);
			this.ProfileEvents.ShiftStateDeleted.Register(this.DelShift);
		}

		public Shift CurrentDisplayedShift
		{
			get
			{
				return m_currentDisplayedShift;
			}
			set
			{
				m_currentDisplayedShift = value;
				this.ShowShift();
			}
		}

		public void InitData(Profile profile, Controller controller)
		{
			this.Profile = profile;
			this.Controller = controller;
			this.ShowShift();
		}

		/// <summary>
		/// The column fills the width left of the vertical scroll bar.
		/// </summary>
		public void ResizeTo(Size size)
		{
			this.Size = size;
			m_columnWidth = Math.Max(Grid.InitialColumnWidth, size.Width - SystemInformation.VerticalScrollBarWidth - 1);
			foreach (Column column in this.DataGrid.Columns)
			{
				column.Width = m_columnWidth;
			}
			this.ProfileChanged();
		}

		private void ShowShift()
		{
			ProfileParts parts = ProfileParts.Instance;
			this.DataGrid.Columns.Clear();
			if (null != m_currentDisplayedShift && null != this.Profile)
			{
				this.DataGrid.AddShiftColumn(m_currentDisplayedShift, this.Profile, parts.CommandList, parts.ControlList, parts.ShiftList, this.Notifications);
				this.DataGrid.Columns[0].Width = m_columnWidth;
			}
			this.UpdateGrid(this.Profile, parts.CommandList, parts.ControlList, parts.ShiftList);
			this.ProfileChanged();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.ProfileEvents.ControlDataChange.Unregister(this.ControlDataChanged);
				this.ProfileEvents.ShiftStateAdded.Unregister(this.NewShift);
				this.ProfileEvents.ShiftStateDeleted.Unregister(this.DelShift);
			}
			base.Dispose(disposing);
		}
	}
}
