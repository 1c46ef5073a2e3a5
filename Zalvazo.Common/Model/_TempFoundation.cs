// TEMPORARY: minimal stand-ins for helper A's Foundation/stubs types until they land in main; delete then.
using System;
using System.Collections.Generic;
using SD = SaiNode.Schema.SD;

namespace Zalvazo
{
	public static class Folders { public static string Seeds { get { return System.IO.Path.Combine(Environment.GetEnvironmentVariable("ZALVAZO_ROOT") ?? AppDomain.CurrentDomain.BaseDirectory, "Seeds"); } } }
}
namespace Zalvazo.Devices
{
	public class Device { public string LinkName { get; set; } public Guid Alias { get; set; } public Guid Balias { get; set; } }
	public class DeviceList { public IEnumerable<Device> Devices { get { return new Device[0]; } } }
	public class ConnectedDevicesManager { public static class Instance { public static readonly ConnectedDevicesManager Manager = new ConnectedDevicesManager(); } public DeviceList DeviceList = new DeviceList(); }
	public static class TorontoDevice { public static Guid GetBalias(string link) { return Guid.Empty; } }
}
namespace Zalvazo.Interfaces
{
	public delegate void Handler<T>(T args);
	public class Notifier<T> { private Handler<T> m_h; public void Register(Handler<T> h) { m_h += h; } public void Unregister(Handler<T> h) { m_h -= h; } public void Broadcast(T a) { if (m_h != null) m_h(a); } }
}
namespace Zalvazo.ProfileEvents
{
	using Zalvazo.CustomArgs;
	using Zalvazo.Interfaces;
	public static class EventsInstance
	{
		public static readonly Ev Events = new Ev();
		public class Ev
		{
			public Notifier<SeedChangedArgs> SeedChanged = new Notifier<SeedChangedArgs>();
			public Notifier<NewProfileDataArgs> NewProfileData = new Notifier<NewProfileDataArgs>();
			public Notifier<ControlDataChangeArgs> ControlDataChange = new Notifier<ControlDataChangeArgs>();
			public Notifier<ShiftStateAddedArgs> ShiftStateAdded = new Notifier<ShiftStateAddedArgs>();
			public Notifier<ShiftStateDeletedArgs> ShiftStateDeleted = new Notifier<ShiftStateDeletedArgs>();
		}
	}
}
namespace Zalvazo.CustomArgs
{
	public class SeedChangedArgs { public SeedChangedArgs(Zalvazo.DeviceSeeds.Seed s) { Seed = s; } public Zalvazo.DeviceSeeds.Seed Seed { get; private set; } }
	public class NewProfileDataArgs { public NewProfileDataArgs(SD.Profile p, SD.Controller c) { } }
	public class ControlDataChangeArgs { public ControlDataChangeArgs(object d) { } }
	public class ShiftStateAddedArgs { public ShiftStateAddedArgs(SD.Shift s) { } }
	public class ShiftStateDeletedArgs { }
}
