using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using X_55_Rhino_Profiler.Properties;
using Zalvazo;
using Zalvazo.Profiler;
using Zalvazo.Profiler.Plugins;

namespace X_55_Rhino_Profiler
{
	public partial class Profiler : Window
	{
		private static readonly String ControllerProfileDirectory = Zalvazo.Folders.MadCatzRoot + "\\X-55 Rhino";
		private static readonly String ProfileLinksFilename = ControllerProfileDirectory + @"\ProgramLinks.xml";
		private static readonly String StFilename = Zalvazo.Folders.MadCatzProgramsRoot + @"\X-55 Rhino\HUD.exe";
		private System.Threading.Mutex m_singleInstanceMutex = new System.Threading.Mutex(true, "{31585AB9-F017-4946-826A-F3F4E6FAB934}");
		private ProfilerControl m_profiler = null;

		// Ctor - Initialises the Dialog before it is displayed
		public Profiler()
		{
			InitializeComponent();
			Visibility = System.Windows.Visibility.Hidden;
			// A window never shown gets no handle, so OnSourceInitialized would never run: make the handle now.
			new System.Windows.Interop.WindowInteropHelper(this).EnsureHandle();
		}

		// Called after the class is initialised, but before the window is made visible
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			//Check for another running instance. If there is then quit.
			if (!m_singleInstanceMutex.WaitOne(TimeSpan.Zero, true))
			{
				Close();
				return;
			}

			DeviceGroupProfiler profiler = new DeviceGroupProfiler("X-55 Rhino", X_55_Rhino_Profiler.Properties.Resources.RhinoUnprofiled, X_55_Rhino_Profiler.Properties.Resources.RhinoProfiled, StFilename, ControllerProfileDirectory);
			profiler.AddSupportedDevice(0x738, 0x2215);
			profiler.AddSupportedDevice(0x738, 0xA215);

			//Create ProfilerControl.
			m_profiler = new ProfilerControl();
			m_profiler.AddSupportedAlias(new Guid("{96130127-8156-467c-959a-6129d94f8d48}"));
			m_profiler.AddSupportedAlias(new Guid("{519801CA-7E40-4576-A5F3-C786CCA1E2C2}"));
			m_profiler.AddPlugin(profiler);
			m_profiler.Start();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			if (m_profiler != null)
			{
				m_profiler.Close();
			}
		}
	}
}
