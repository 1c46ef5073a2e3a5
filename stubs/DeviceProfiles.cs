/*
 * STAND-IN for the driver's profile download: the real driver loads a profile into the device. Here the
 * profile file sent to each device link is only remembered, so callers can see what a device runs.
 */
using System;
using System.Collections.Generic;

namespace Zalvazo.Devices
{
	public static class DeviceProfiles
	{
		private static readonly Dictionary<string, string> s_profiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Sends the profile file to the device; null clears the device's profile.</summary>
		public static void Send(Device device, string profileFile)
		{
			lock (s_profiles)
			{
				if (profileFile == null)
					s_profiles.Remove(device.LinkName);
				else
					s_profiles[device.LinkName] = profileFile;
			}
		}

		/// <summary>The profile file the device runs; null for none.</summary>
		public static string Active(string linkName)
		{
			lock (s_profiles)
			{
				string file;
				return s_profiles.TryGetValue(linkName, out file) ? file : null;
			}
		}
	}
}
