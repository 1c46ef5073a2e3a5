using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Zalvazo.Devices;

// The tests look at the tray icon a profiler shows.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Zalvazo.Profiler.Plugins
{
	/// <summary>
	/// Profiles one group of devices (vendor and product ids). While one of them is plugged in, a tray icon named
	/// after the group shows whether a profile is active; its menu sends a profile from the profile directory to
	/// the group's devices, clears it, or starts the editor.
	/// </summary>
	public class DeviceGroupProfiler : IProfilerPlugin
	{
		#region Member Variables
		private const string ProfilePattern = "*.xml";
		private readonly string m_groupName;
		private readonly Icon m_unprofiledIcon;
		private readonly Icon m_profiledIcon;
		private readonly string m_editorExePath;
		private readonly string m_profileDirectory;
		private readonly List<int> m_supportedDevices = new List<int>();
		private List<Device> m_devices = new List<Device>();
		private string m_activeProfile = null;
		internal NotifyIcon m_notifyIcon = null;
		#endregion

		#region Constructors

		public DeviceGroupProfiler(string groupName, Icon unprofiledIcon, Icon profiledIcon, string editorExePath, string profileDirectory)
		{
			m_groupName = groupName;
			m_unprofiledIcon = unprofiledIcon;
			m_profiledIcon = profiledIcon;
			m_editorExePath = editorExePath;
			m_profileDirectory = profileDirectory;
		}

		#endregion

		#region public methods

		public void AddSupportedDevice(int vendorId, int productId)
		{
			m_supportedDevices.Add((vendorId << 16) | productId);
		}

		/// <summary>
		/// Shows the icon while a device of the group is present, and hands the active profile to each device of
		/// the group that has just arrived, so the icon stays true for all of them.
		/// </summary>
		public void DevicesChanged(List<Device> devices)
		{
			List<Device> present = devices.FindAll(d => m_supportedDevices.Contains((d.VendorId << 16) | d.ProductId));
			if (m_activeProfile != null)
			{
				foreach (Device device in present)
				{
					if (!m_devices.Exists(d => string.Equals(d.LinkName, device.LinkName, StringComparison.OrdinalIgnoreCase)))
						DeviceProfiles.Send(device, m_activeProfile);
				}
			}
			m_devices = present;

			if (m_devices.Count == 0)
			{
				Close();
				return;
			}
			if (m_notifyIcon == null)
			{
				m_notifyIcon = new NotifyIcon();
				m_notifyIcon.Text = m_groupName;
				m_notifyIcon.ContextMenuStrip = new ContextMenuStrip();
				m_notifyIcon.ContextMenuStrip.Opening += new CancelEventHandler(Event_MenuOpening);
				m_notifyIcon.Visible = true;
			}
			UpdateIcon();
		}

		public void Close()
		{
			if (m_notifyIcon != null)
			{
				m_notifyIcon.Visible = false;
				m_notifyIcon.ContextMenuStrip.Dispose();
				m_notifyIcon.Dispose();
				m_notifyIcon = null;
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// The menu is built again whenever it changes, and on opening so that it lists the profiles there are now.
		/// </summary>
		private void UpdateIcon()
		{
			m_notifyIcon.Icon = (m_activeProfile == null) ? m_unprofiledIcon : m_profiledIcon;

			ToolStripItemCollection items = m_notifyIcon.ContextMenuStrip.Items;
			items.Clear();
			if (Directory.Exists(m_profileDirectory))
			{
				foreach (string file in Directory.GetFiles(m_profileDirectory, ProfilePattern))
				{
					string profile = file;
					ToolStripMenuItem item = new ToolStripMenuItem(Path.GetFileNameWithoutExtension(profile), null, delegate { SetProfile(profile); });
					item.Checked = string.Equals(profile, m_activeProfile, StringComparison.OrdinalIgnoreCase);
					items.Add(item);
				}
			}
			items.Add(new ToolStripSeparator());
			items.Add(new ToolStripMenuItem("Clear Profile", null, delegate { SetProfile(null); }) { Enabled = (m_activeProfile != null) });
			items.Add(new ToolStripMenuItem("Start Editor", null, delegate { Process.Start(m_editorExePath); }) { Enabled = System.IO.File.Exists(m_editorExePath) });
		}

		private void SetProfile(string profileFile)
		{
			foreach (Device device in m_devices)
				DeviceProfiles.Send(device, profileFile);
			m_activeProfile = profileFile;
			UpdateIcon();
		}

		private void Event_MenuOpening(object sender, CancelEventArgs e)
		{
			UpdateIcon();
		}

		#endregion
	}
}
