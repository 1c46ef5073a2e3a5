/*
 * STAND-IN for the driver's per-link queries: alias, balias and driver version of a device link,
 * answered from the devices the device file lists (ConnectedDevicesManager).
 */
using System;
using System.Linq;

namespace Zalvazo.Devices
{
	public static class TorontoDevice
	{
		private static Device Find(string linkName)
		{
			return ConnectedDevicesManager.Instance.Manager.Current.FirstOrDefault(d => string.Equals(d.LinkName, linkName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Guid.Empty for a link that is not plugged in.</summary>
		public static Guid GetAlias(string linkName)
		{
			Device device = Find(linkName);
			return device == null ? Guid.Empty : device.Alias;
		}

		public static Guid GetBalias(string linkName)
		{
			Device device = Find(linkName);
			return device == null ? Guid.Empty : device.Balias;
		}

		/// <summary>null when the driver does not know the link.</summary>
		public static VersionInfo GetDriverVersion(string linkName)
		{
			Device device = Find(linkName);
			return device == null ? null : device.DriverVersion;
		}
	}
}
