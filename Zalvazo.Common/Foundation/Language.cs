/*
 * The user's UI language: SetCulture switches it and remembers it in a small file, so that
 * RestoreLocalization at the next start puts it back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Zalvazo.Localization
{
	public static class Language
	{
		private static string CultureFile
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalvazo", "Language.txt"); }
		}

		public static void SetCulture(int lcid)
		{
			Apply(new CultureInfo(lcid));
			Directory.CreateDirectory(Path.GetDirectoryName(CultureFile));
			System.IO.File.WriteAllText(CultureFile, lcid.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>Leaves the culture as it is when none was remembered or the file is unreadable.</summary>
		public static void RestoreLocalization()
		{
			int lcid;
			if (System.IO.File.Exists(CultureFile) && int.TryParse(System.IO.File.ReadAllText(CultureFile).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out lcid))
			{
				try { Apply(new CultureInfo(lcid)); }
				catch (CultureNotFoundException) { }
			}
		}

		/// <summary>Threads started later (device events) get the same language.</summary>
		private static void Apply(CultureInfo culture)
		{
			Thread.CurrentThread.CurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
		}
	}
}
