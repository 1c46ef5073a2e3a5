using System;
using System.Collections.Generic;
using System.Linq;
using Zalvazo.Devices;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEvents;

namespace Zalvazo.Profiler
{
	/// <summary>
	/// A profiler plug-in: told which of the profiler's supported devices are plugged in each time the devices
	/// change, and closed with the profiler.
	/// </summary>
	public interface IProfilerPlugin
	{
		void DevicesChanged(List<Device> devices);
		void Close();
	}

	/// <summary>
	/// Watches the plugged-in devices and tells each plug-in which devices with a supported alias are present.
	/// The device manager sends its plug and removal events to the thread that first started it.
	/// </summary>
	public class ProfilerControl
	{
		#region Member Variables
		private readonly List<Guid> m_supportedAliases = new List<Guid>();
		private readonly List<IProfilerPlugin> m_plugins = new List<IProfilerPlugin>();
		#endregion

		#region public methods

		public void AddSupportedAlias(Guid alias)
		{
			m_supportedAliases.Add(alias);
		}

		public void AddPlugin(IProfilerPlugin plugin)
		{
			m_plugins.Add(plugin);
		}

		public void Start()
		{
			IProfileEvents events = EventsInstance.Events;
			events.HidDevicePluggedIn.Register(new Handler<DeviceChangeEventArgs>(Event_DevicesChanged));
			events.HidDeviceRemoved.Register(new Handler<DeviceChangeEventArgs>(Event_DevicesChanged));
			ConnectedDevicesManager.Instance.Manager.Start();
			UpdatePlugins();
		}

		/// <summary>
		/// Stops watching and closes the plug-ins, which removes what they show.
		/// </summary>
		public void Close()
		{
			IProfileEvents events = EventsInstance.Events;
			events.HidDevicePluggedIn.Unregister(new Handler<DeviceChangeEventArgs>(Event_DevicesChanged));
			events.HidDeviceRemoved.Unregister(new Handler<DeviceChangeEventArgs>(Event_DevicesChanged));
			foreach (IProfilerPlugin plugin in m_plugins)
				plugin.Close();
		}

		#endregion

		#region private methods

		private void UpdatePlugins()
		{
			List<Device> devices = ConnectedDevicesManager.Instance.Manager.DeviceList.Devices.Where(d => m_supportedAliases.Contains(d.Alias)).ToList();
			foreach (IProfilerPlugin plugin in m_plugins)
				plugin.DevicesChanged(devices);
		}

		private void Event_DevicesChanged(DeviceChangeEventArgs args)
		{
			UpdatePlugins();
		}

		#endregion
	}
}
