/*
 * The profile event bus: each channel is a Notifier that calls every registered handler on Broadcast,
 * and the interfaces a view plug-in and a controller DLL share with their host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;

namespace Zalvazo.Interfaces
{
	public delegate void Handler<T>(T args);

	public interface INotify<T>
	{
		void Register(Handler<T> handler);
		void Unregister(Handler<T> handler);
		void Broadcast(T args);
	}

	public class Notifier<T> : INotify<T>
	{
		private readonly List<Handler<T>> m_handlers = new List<Handler<T>>();

		public void Register(Handler<T> handler)
		{
			lock (m_handlers) m_handlers.Add(handler);
		}

		/// <summary>
		/// Callers pass a new delegate for the same method (View.UninitializeEvents), which is equal
		/// to the registered one, so List.Remove finds it.
		/// </summary>
		public void Unregister(Handler<T> handler)
		{
			lock (m_handlers) m_handlers.Remove(handler);
		}

		/// <summary>
		/// Calls a copy of the list, so a handler may register or unregister while it runs.
		/// </summary>
		public void Broadcast(T args)
		{
			Handler<T>[] handlers;
			lock (m_handlers) handlers = m_handlers.ToArray();
			foreach (Handler<T> handler in handlers)
				handler(args);
		}
	}

	public interface IProfileEvents
	{
		INotify<SeedChangedArgs> SeedChanged { get; }
		INotify<NoArgs> LanguageChanged { get; }
		INotify<DeviceChangeEventArgs> HidDevicePluggedIn { get; }
		INotify<DeviceChangeEventArgs> HidDeviceRemoved { get; }
		INotify<DeviceChangedArgs> DeviceChanged { get; }
		INotify<NoArgs> EditorClosing { get; }
		INotify<HidControlEventArgs> ControlValueChanged { get; }
		INotify<NewProfileDataArgs> NewProfileData { get; }
		INotify<ShiftStateSelectionChangeArgs> ShiftStateSelectionChange { get; }
		INotify<ControlSelectionChangeArgs> ControlSelectionChange { get; }
		INotify<ControlDataChangeArgs> ControlDataChange { get; }
		INotify<ShiftStateDeletedArgs> ShiftStateDeleted { get; }
		INotify<ShiftStateAddedArgs> ShiftStateAdded { get; }
		INotify<EventArgs> EditorLostFocus { get; }
		INotify<SetViewByIdArgs> SetViewById { get; }
		INotify<ToolStripVisibleArgs> ToolStripVisible { get; }
	}

	/// <summary>
	/// A controller DLL hands out the files its views read (BmpView.vue and its pictures) by name;
	/// null when it holds no such file.
	/// </summary>
	public interface IGetStreamData
	{
		Stream OpenStream(string name);
	}

	public interface IDeviceView
	{
		void SetId(string id);
	}

	public interface IProfileView
	{
		void Invalidate();
		Size Size { get; set; }
		bool Visible { get; set; }
		string Id { get; }
	}
}
