/*
 * Arguments of the profile events and of the application view's link buttons.
 */
using System;
using Zalvazo.Devices;
using Zalvazo.DeviceSeeds;
using SD = SaiNode.Schema.SD;

namespace Zalvazo.CustomArgs
{
	public class NoArgs : EventArgs
	{
	}

	/// <summary>The new current seed (controller definition).</summary>
	public class SeedChangedArgs : EventArgs
	{
		/// <summary>
		/// Each args object is filled once in its constructor and has only private setters, so when
		/// Notifier.Broadcast hands the same object to every handler, no handler can change what
		/// the next one sees.
		/// </summary>
		public SeedChangedArgs(Seed seed) { Seed = seed; }
		public Seed Seed { get; private set; }
	}

	/// <summary>The device chosen for the current seed; null when none is.</summary>
	public class DeviceChangedArgs : EventArgs
	{
		/// <summary>
		/// Handlers must test Device for null before using it.
		/// </summary>
		public DeviceChangedArgs(Device device) { Device = device; }
		public Device Device { get; private set; }
	}

	public class NewProfileDataArgs : EventArgs
	{
		/// <summary>
		/// The profile comes first here, while IApplicationView.Initialize takes the controller
		/// first. Swapping them at a call site compiles only if the two types convert to each
		/// other, so check the order.
		/// </summary>
		public NewProfileDataArgs(SD.Profile profile, SD.Controller controller) { Profile = profile; Controller = controller; }
		public SD.Profile Profile { get; private set; }
		public SD.Controller Controller { get; private set; }
	}

	public class ShiftStateSelectionChangeArgs : EventArgs
	{
		/// <summary>
		/// Carries the shift node itself, which handlers can read directly, unlike
		/// ShiftStateDeletedArgs.
		/// </summary>
		public ShiftStateSelectionChangeArgs(SD.Shift shift) { ShiftState = shift; }
		public SD.Shift ShiftState { get; private set; }
	}

	public class ControlSelectionChangeArgs : EventArgs
	{
		/// <summary>
		/// The index is passed on as given; no range check is made here.
		/// </summary>
		public ControlSelectionChangeArgs(int index) { Index = index; }
		public int Index { get; private set; }
	}

	/// <summary>Data is the model node that changed.</summary>
	public class ControlDataChangeArgs : EventArgs
	{
		/// <summary>
		/// Data is typed object, so a handler must test or cast it to the node type it handles
		/// before reading it.
		/// </summary>
		public ControlDataChangeArgs(object data) { Data = data; }
		public object Data { get; private set; }
	}

	public class ShiftStateAddedArgs : EventArgs
	{
		public ShiftStateAddedArgs(SD.Shift shift) { ShiftState = shift; }
		public SD.Shift ShiftState { get; private set; }
	}

	/// <summary>The shift is gone by the time this is sent, so only its Guid travels.</summary>
	public class ShiftStateDeletedArgs : EventArgs
	{
		public ShiftStateDeletedArgs(Guid shift) { ShiftState = shift; }
		public Guid ShiftState { get; private set; }
	}

	public class SetViewByIdArgs : EventArgs
	{
		/// <summary>
		/// The view id is stored as given; null or empty is not rejected here.
		/// </summary>
		public SetViewByIdArgs(string viewId) { ViewId = viewId; }
		public string ViewId { get; private set; }
	}

	public class ToolStripVisibleArgs : EventArgs
	{
		public ToolStripVisibleArgs(bool visible) { Visible = visible; }
		public bool Visible { get; private set; }
	}

	#region link buttons of the application view (the host reads the lower-case url)
	public class ContactUsArgs : EventArgs
	{
		/// <summary>
		/// The parameter and the property share the name url, so "this." is needed to assign the
		/// property instead of assigning the parameter to itself.
		/// </summary>
		public ContactUsArgs(string url) { this.url = url; }
		public string url { get; private set; }
	}

	public class DownloadProfilesArgs : EventArgs
	{
		public DownloadProfilesArgs(string url) { this.url = url; }
		public string url { get; private set; }
	}

	public class DownloadSoftwareArgs : EventArgs
	{
		public DownloadSoftwareArgs(string url) { this.url = url; }
		public string url { get; private set; }
	}

	public class ViewManualArgs : EventArgs
	{
		/// <summary>
		/// Both strings are stored as given; neither is checked for null or empty here.
		/// </summary>
		public ViewManualArgs(string url, string htmlFile) { this.url = url; this.htmlFile = htmlFile; }
		public string url { get; private set; }
		public string htmlFile { get; private set; }
	}

	/// <summary>
	/// Each link button has its own delegate type, so IApplicationView's events give the host the
	/// matching args type without a cast.
	/// </summary>
	public delegate void ContactUsEventHandler(object sender, ContactUsArgs e);
	public delegate void DownloadProfilesEventHandler(object sender, DownloadProfilesArgs e);
	public delegate void DownloadSoftwareEventHandler(object sender, DownloadSoftwareArgs e);
	public delegate void ViewManualEventHandler(object sender, ViewManualArgs e);
	#endregion
}
