/*
 * Where the program finds its controllers, definitions, profiles and manuals. The root is read on
 * every call (environment ZALVAZO_ROOT, else appSettings "ZalvazoRoot", else the program's folder),
 * so runs and tests can point it at folders on this machine.
 */
using System;
using System.Configuration;
using System.IO;

namespace Zalvazo
{
	public static class Folders
	{
		private static string Setting(string environment, string appSetting)
		{
			string value = Environment.GetEnvironmentVariable(environment);
			return string.IsNullOrEmpty(value) ? ConfigurationManager.AppSettings[appSetting] : value;
		}

		private static string Root
		{
			get
			{
				string root = Setting("ZALVAZO_ROOT", "ZalvazoRoot");
				return string.IsNullOrEmpty(root) ? AppDomain.CurrentDomain.BaseDirectory : root;
			}
		}

		private static string Sub(string name)
		{
			return Path.Combine(Root, name) + Path.DirectorySeparatorChar;
		}

		public static string Controllers { get { return Sub("Controllers"); } }
		public static string Seeds { get { return Sub("Seeds"); } }
		public static string Profile { get { return Sub("Profiles"); } }
		/// <summary>Ends with a separator: the host appends the manual's file name.</summary>
		public static string Manuals { get { return Sub("Manuals"); } }
		/// <summary>No trailing separator: callers append "\name".</summary>
		public static string MadCatzRoot { get { return Root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); } }
		public static string MadCatzProgramsRoot { get { return Path.Combine(Root, "Programs"); } }

		/// <summary>The device stand-in's list of plugged-in devices (see stubs/).</summary>
		public static string DeviceFile
		{
			get
			{
				string file = Setting("ZALVAZO_DEVICES", "DeviceFile");
				return string.IsNullOrEmpty(file) ? Path.Combine(Root, "devices.txt") : file;
			}
		}
	}
}

namespace Zalvazo.File
{
	public static class Filenames
	{
		/// <summary>The controller DLL of a controller definition (its balias).</summary>
		public static string MakeDeviceDLLFilename(Guid balias)
		{
			return MakeDeviceDLLFilename(balias.ToString("D"));
		}

		public static string MakeDeviceDLLFilename(string name)
		{
			return Path.Combine(Folders.Controllers, name + ".dll");
		}
	}
}
