/*
 * STAND-IN for the driver's device manager. The plugged-in devices are the lines of a text file
 * (Folders.DeviceFile; format in data/devices.txt). After Start the file is polled: a line that
 * appears broadcasts HidDevicePluggedIn, one that goes broadcasts HidDeviceRemoved. A caller feeds
 * live control values with FeedControlValue (the file's "value" lines do it too), which broadcasts
 * ControlValueChanged unless the editor has let the input go (InputActive).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEvents;

namespace Zalvazo.Devices
{
	public class ConnectedDevicesManager
	{
		public static class Instance
		{
			public static readonly ConnectedDevicesManager Manager = new ConnectedDevicesManager();
		}

		private const int PollMilliseconds = 300;

		private volatile Device[] m_devices;
		private readonly Dictionary<uint, HidControl> m_controls = new Dictionary<uint, HidControl>();
		private Timer m_timer;
		private SynchronizationContext m_context;
		private readonly Dictionary<uint, int> m_values = new Dictionary<uint, int>();

		private ConnectedDevicesManager()
		{
			DeviceList = new DeviceList(this);
		}

		public DeviceList DeviceList { get; private set; }

		/// <summary>Read on first use, so devices are known before Start (the host picks one first).</summary>
		internal Device[] Current
		{
			get { return m_devices ?? (m_devices = Read()); }
		}

		/// <summary>
		/// Starts watching the device file. Plug and removal events go to the thread that called
		/// Start last (the UI thread), as its handlers rebuild the view.
		/// </summary>
		public void Start()
		{
			m_context = SynchronizationContext.Current;
			if (m_timer != null)
				return;
			m_devices = Current;
			m_timer = new Timer(delegate { Poll(); }, null, PollMilliseconds, PollMilliseconds);
		}

		private void Poll()
		{
			Device[] old = Current;
			Device[] now;
			try
			{
				now = Read();
				PollValues();
			}
			catch (Exception e) when (e is IOException || e is FormatException)
			{
				return; // being written: try again at the next tick
			}
			m_devices = now;

			IProfileEvents events = EventsInstance.Events;
			foreach (Device device in old.Where(o => !now.Any(n => Same(n, o))))
				Post(delegate { events.HidDeviceRemoved.Broadcast(new DeviceChangeEventArgs(device)); });
			foreach (Device device in now.Where(n => !old.Any(o => Same(n, o))))
				Post(delegate { events.HidDevicePluggedIn.Broadcast(new DeviceChangeEventArgs(device)); });
		}

		private static bool Same(Device a, Device b)
		{
			return string.Equals(a.LinkName, b.LinkName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>On the thread that called Start last, else here.</summary>
		private void Post(SendOrPostCallback call)
		{
			if (m_context == null)
				call(null);
			else
				m_context.Post(call, null);
		}

		/// <summary>
		/// The driver reports control values only to the application that holds the input; the
		/// editor lets it go while its window is inactive.
		/// </summary>
		public bool InputActive { get; set; } = true;

		/// <summary>
		/// Sets the control's value as the device would report it and, while the input is held,
		/// broadcasts it on the caller's thread.
		/// </summary>
		public HidControl FeedControlValue(uint hid, int value, int max)
		{
			HidControl control;
			lock (m_controls)
			{
				if (!m_controls.TryGetValue(hid, out control))
					m_controls[hid] = control = new HidControl(hid);
			}
			control.Max = max;
			control.Value = value;
			if (InputActive)
				EventsInstance.Events.ControlValueChanged.Broadcast(new HidControlEventArgs(hid, value, control));
			return control;
		}

		/// <summary>
		/// One device a line: link name, vendor id, product id (hex), alias, balias, driver version,
		/// separated by white space; '#' starts a comment line. No file means no device.
		/// </summary>
		private static Device[] Read()
		{
			string file = Folders.DeviceFile;
			if (!System.IO.File.Exists(file))
				return new Device[0];

			var devices = new List<Device>();
			foreach (string line in System.IO.File.ReadAllLines(file))
			{
				string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length < 6 || f[0].StartsWith("#"))
					continue;
				devices.Add(new Device(f[0], Hex(f[1]), Hex(f[2]), new Guid(f[3]), new Guid(f[4]), new VersionInfo(f[5])));
			}
			return devices.ToArray();
		}

		/// <summary>
		/// Lines "value hid value max" (decimal) play a control as a user moving it would: each value
		/// that changes in the file is fed as the device would report it.
		/// </summary>
		private void PollValues()
		{
			if (!System.IO.File.Exists(Folders.DeviceFile))
				return;
			foreach (string line in System.IO.File.ReadAllLines(Folders.DeviceFile))
			{
				string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length != 4 || f[0] != "value")
					continue;
				uint hid = uint.Parse(f[1], CultureInfo.InvariantCulture);
				int value = int.Parse(f[2], CultureInfo.InvariantCulture);
				int max = int.Parse(f[3], CultureInfo.InvariantCulture);
				int last;
				if (m_values.TryGetValue(hid, out last) && last == value)
					continue;
				m_values[hid] = value;
				Post(delegate { FeedControlValue(hid, value, max); });
			}
		}

		private static ushort Hex(string text)
		{
			return ushort.Parse(text.StartsWith("0x") ? text.Substring(2) : text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}
	}
}
