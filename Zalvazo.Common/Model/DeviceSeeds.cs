/*
 * Controller definitions ("seeds"): one file per controller in the seed folder, in the profile's
 * own format. The current seed is the definition being edited; its Guid is the devices' balias.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SaiNode.Schema;
using SaiNode.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;

namespace Zalvazo.DeviceSeeds
{
	public partial class Seed
	{
		public Seed(Profile definition)
		{
			Definition = definition;
		}

		/// <summary>The definition: a profile holding the controller, its default commands and shifts.</summary>
		public Profile Definition { get; private set; }
		public Controller Controller { get { return Definition.Controller; } }
		public Guid Guid { get { return Controller.Guid; } }
		public string Name { get { return Controller.Name; } }
		public CommandList CommandList { get { return Controller.FindChild(CommandList.StaticTag) as CommandList; } }

		public override string ToString()
		{
			return Name;
		}
	}

	public class Seeds : IEnumerable<Seed>
	{
		private static readonly Seeds s_instance = new Seeds();
		private readonly List<Seed> m_seeds = new List<Seed>();
		private int m_curIndex = -1;
		private string m_cmdLineLink;

		public static Seeds Instance { get { return s_instance; } }

		#region The list
		/// <summary>Reads every definition in the seed folder (again: earlier ones are dropped).</summary>
		public void LoadSeeds()
		{
			InitializeAnEmptySeedList();
			if (!Directory.Exists(Folders.Seeds))
				return;
			string[] files = Directory.GetFiles(Folders.Seeds, "*.xml");
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			foreach (string file in files)
			{
				GenericSchemaReader reader = new GenericSchemaReader(SDSchema.Instance);
				Profile definition = reader.Open(file) ? reader.Root as Profile : null;
				if (definition != null && definition.Controller != null)
					Add(new Seed(definition));
			}
		}

		public void InitializeAnEmptySeedList()
		{
			m_seeds.Clear();
			m_curIndex = -1;
		}

		/// <summary>For a controller DLL that installs its own seed.</summary>
		public void Add(Seed seed)
		{
			m_seeds.Add(seed);
		}

		public int SeedCount { get { return m_seeds.Count; } }

		public IEnumerator<Seed> GetEnumerator()
		{
			return m_seeds.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>With several definitions the view lets the user pick one, so no device is needed.</summary>
		public bool ShowSeedList { get { return m_seeds.Count > 1; } }
		#endregion

		#region The current seed
		/// <summary>Setting picks that seed and broadcasts SeedChanged (when there is one).</summary>
		public int CurIndex
		{
			get { return m_curIndex; }
			set
			{
				m_curIndex = value;
				if (CurSeed != null)
					Zalvazo.ProfileEvents.EventsInstance.Events.SeedChanged.Broadcast(new SeedChangedArgs(CurSeed));
			}
		}

		public Seed CurSeed { get { return m_curIndex >= 0 && m_curIndex < m_seeds.Count ? m_seeds[m_curIndex] : null; } }

		public Guid CurBalias { get { return CurSeed == null ? Guid.Empty : CurSeed.Guid; } }

		public bool CurSeedPluggedIn { get { return CurSeed != null && FindPluggedInDeviceWithBalias(CurSeed.Guid) != null; } }

		/// <summary>Picks the definition of the command line's device, else of a plugged-in device; false if none.</summary>
		public bool SetInitialSeed()
		{
			Guid balias = string.IsNullOrEmpty(CmdLineLink) ? Guid.Empty : TorontoDevice.GetBalias(CmdLineLink);
			int index = m_seeds.FindIndex(s => s.Guid == balias);
			foreach (Device device in DeviceList.Devices)
				if (index < 0)
					index = m_seeds.FindIndex(s => s.Guid == device.Balias);
			if (index < 0)
				return false;
			CurIndex = index;
			return true;
		}

		/// <summary>The device link named on the command line ("-link NAME"), or null.</summary>
		public string CmdLineLink
		{
			get
			{
				if (m_cmdLineLink == null)
				{
					string[] args = Environment.GetCommandLineArgs();
					int at = Array.FindIndex(args, a => a == "-link" || a == "/link");
					m_cmdLineLink = at >= 0 && at + 1 < args.Length ? args[at + 1] : string.Empty;
				}
				return m_cmdLineLink;
			}
		}
		#endregion

		#region Devices
		public DeviceList DeviceList { get { return ConnectedDevicesManager.Instance.Manager.DeviceList; } }

		public Device FindDeviceWithLinkName(string linkName)
		{
			foreach (Device device in DeviceList.Devices)
				if (string.Equals(device.LinkName, linkName, StringComparison.OrdinalIgnoreCase))
					return device;
			return null;
		}

		public Device FindPluggedInDeviceWithAlias(Guid alias)
		{
			foreach (Device device in DeviceList.Devices)
				if (device.Alias == alias)
					return device;
			return null;
		}

		public Device FindPluggedInDeviceWithBalias(Guid balias)
		{
			foreach (Device device in DeviceList.Devices)
				if (device.Balias == balias)
					return device;
			return null;
		}
		#endregion
	}
}
