/*
 * STAND-IN for the controller hardware and its driver (nothing here talks to a device): the device
 * link, its live control values and the driver version, as the driver would report them. The
 * devices come from the device file read by ConnectedDevicesManager (see data/devices.txt).
 */
using System;
using System.Collections.Generic;

namespace Zalvazo.Devices
{
	/// <summary>One plugged-in device: a line of the device file.</summary>
	public class Device
	{
		public Device(string linkName, ushort vendorId, ushort productId, Guid alias, Guid balias, VersionInfo driverVersion)
		{
			LinkName = linkName;
			VendorId = vendorId;
			ProductId = productId;
			Alias = alias;
			Balias = balias;
			DriverVersion = driverVersion;
		}

		public string LinkName { get; private set; }
		public ushort VendorId { get; private set; }
		public ushort ProductId { get; private set; }
		/// <summary>The skin id the driver reports for this device.</summary>
		public Guid Alias { get; private set; }
		/// <summary>The controller definition (seed) Guid the driver reports for this device.</summary>
		public Guid Balias { get; private set; }
		public VersionInfo DriverVersion { get; private set; }
	}

	/// <summary>The devices plugged in now.</summary>
	public class DeviceList
	{
		private readonly ConnectedDevicesManager m_manager;

		internal DeviceList(ConnectedDevicesManager manager)
		{
			m_manager = manager;
		}

		public IEnumerable<Device> Devices
		{
			get { return m_manager.Current; }
		}
	}

	public class VersionInfo
	{
		private readonly string m_version;

		public VersionInfo(string version)
		{
			m_version = version;
		}

		public override string ToString()
		{
			return m_version;
		}
	}

	/// <summary>The live state of one control: its raw value and that value's maximum.</summary>
	public class HidControl
	{
		public HidControl(uint id)
		{
			Id = id;
		}

		public uint Id { get; private set; }
		public int Value { get; set; }
		public int Max { get; set; }
	}

	public class DeviceChangeEventArgs : EventArgs
	{
		public DeviceChangeEventArgs(Device device) { Device = device; }
		public Device Device { get; private set; }
	}

	/// <summary>Id is the control's HID id (uint, as the views' SelectControl(uint hid, ..) needs).</summary>
	public class HidControlEventArgs : EventArgs
	{
		public HidControlEventArgs(uint id, int value, HidControl sender) { Id = id; Value = value; Sender = sender; }
		public uint Id { get; private set; }
		public int Value { get; private set; }
		public HidControl Sender { get; private set; }
	}
}
