/*
 * The one event bus every part shares.
 */
using System;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.Interfaces;

namespace Zalvazo.ProfileEvents
{
	/// <summary>
	/// Every caller of Events gets the same object. A Broadcast made from one part therefore
	/// reaches handlers registered by any other part.
	/// </summary>
	public static class EventsInstance
	{
		/// <summary>
		/// Created once by the static initializer and never replaced, so registrations made early
		/// are kept for the life of the process.
		/// </summary>
		private static readonly IProfileEvents s_events = new ProfileEvents();

		public static IProfileEvents Events
		{
			get { return s_events; }
		}

		/// <summary>
		/// The class is private and nested, so s_events is its only instance, and other code sees
		/// it only through IProfileEvents.
		/// </summary>
		private class ProfileEvents : IProfileEvents
		{
			/// <summary>
			/// Each channel is its own Notifier, created with the object. The getter-only
			/// properties mean no channel can be swapped out from under its registered handlers.
			/// </summary>
			public INotify<SeedChangedArgs> SeedChanged { get; } = new Notifier<SeedChangedArgs>();
			public INotify<NoArgs> LanguageChanged { get; } = new Notifier<NoArgs>();
			public INotify<DeviceChangeEventArgs> HidDevicePluggedIn { get; } = new Notifier<DeviceChangeEventArgs>();
			public INotify<DeviceChangeEventArgs> HidDeviceRemoved { get; } = new Notifier<DeviceChangeEventArgs>();
			public INotify<DeviceChangedArgs> DeviceChanged { get; } = new Notifier<DeviceChangedArgs>();
			public INotify<NoArgs> EditorClosing { get; } = new Notifier<NoArgs>();
			public INotify<HidControlEventArgs> ControlValueChanged { get; } = new Notifier<HidControlEventArgs>();
			public INotify<NewProfileDataArgs> NewProfileData { get; } = new Notifier<NewProfileDataArgs>();
			public INotify<ShiftStateSelectionChangeArgs> ShiftStateSelectionChange { get; } = new Notifier<ShiftStateSelectionChangeArgs>();
			public INotify<ControlSelectionChangeArgs> ControlSelectionChange { get; } = new Notifier<ControlSelectionChangeArgs>();
			public INotify<ControlDataChangeArgs> ControlDataChange { get; } = new Notifier<ControlDataChangeArgs>();
			public INotify<ShiftStateDeletedArgs> ShiftStateDeleted { get; } = new Notifier<ShiftStateDeletedArgs>();
			public INotify<ShiftStateAddedArgs> ShiftStateAdded { get; } = new Notifier<ShiftStateAddedArgs>();
			/// <summary>
			/// This channel uses plain EventArgs, not NoArgs like LanguageChanged and
			/// EditorClosing.
			/// </summary>
			public INotify<EventArgs> EditorLostFocus { get; } = new Notifier<EventArgs>();
			public INotify<SetViewByIdArgs> SetViewById { get; } = new Notifier<SetViewByIdArgs>();
			public INotify<ToolStripVisibleArgs> ToolStripVisible { get; } = new Notifier<ToolStripVisibleArgs>();
		}
	}
}
