using System.Drawing;

namespace X_55_Rhino_Profiler.Properties
{
	/// <summary>
	/// The tray icons of the profiler, embedded from Resources/*.ico (placeholders).
	/// </summary>
	internal static class Resources
	{
		internal static Icon RhinoUnprofiled
		{
			get { return LoadIcon("RhinoUnprofiled"); }
		}

		internal static Icon RhinoProfiled
		{
			get { return LoadIcon("RhinoProfiled"); }
		}

		private static Icon LoadIcon(string name)
		{
			using (System.IO.Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("X_55_Rhino_Profiler.Resources." + name + ".ico"))
			{
				return new Icon(stream);
			}
		}
	}
}
