using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalvazo.Devices;
using Zalvazo.Profiler;
using Zalvazo.Profiler.Plugins;

namespace Zalvazo.Tests
{
	/// <summary>Tests that point ZALVAZO_DEVICES at their own device file run alone.</summary>
	[CollectionDefinition("DeviceFile", DisableParallelization = true)]
	public class DeviceFileCollection
	{
	}

	/// <summary>
	/// The X-55 Rhino Profiler's jobs as its window sets them up, driven through the device stand-in's file.
	/// The device file is named by the process-wide environment, hence the collection.
	/// </summary>
	[Collection("DeviceFile")]
	public class AppsTests : IDisposable
	{
		private const string Stick = "rhino-stick 0x0738 0x2215 96130127-8156-467c-959a-6129d94f8d48 90d8d3e2-5d96-4863-88db-b2f493288cf1 1.0";
		private const string Throttle = "rhino-throttle 0x0738 0xA215 519801CA-7E40-4576-A5F3-C786CCA1E2C2 90d8d3e2-5d96-4863-88db-b2f493288cf1 1.0";
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "AppsTests-" + Guid.NewGuid().ToString("N"));
		private readonly string m_deviceFile;
		private readonly string m_oldDeviceFile = Environment.GetEnvironmentVariable("ZALVAZO_DEVICES");
		private readonly Icon m_unprofiled = SystemIcons.Application;
		private readonly Icon m_profiled = SystemIcons.Information;
		private readonly DeviceGroupProfiler m_group;
		private readonly ProfilerControl m_profiler = new ProfilerControl();

		public AppsTests()
		{
			// The UI thread's context, as the profiler's window has it: device events are posted to it.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			Directory.CreateDirectory(m_dir);
			m_deviceFile = Path.Combine(m_dir, "devices.txt");
			Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", m_deviceFile);
			// as Profiler.OnSourceInitialized sets it up
			m_group = new DeviceGroupProfiler("X-55 Rhino", m_unprofiled, m_profiled, Path.Combine(m_dir, "HUD.exe"), m_dir);
			m_group.AddSupportedDevice(0x738, 0x2215);
			m_group.AddSupportedDevice(0x738, 0xA215);
			m_profiler.AddSupportedAlias(new Guid("{96130127-8156-467c-959a-6129d94f8d48}"));
			m_profiler.AddSupportedAlias(new Guid("{519801CA-7E40-4576-A5F3-C786CCA1E2C2}"));
			m_profiler.AddPlugin(m_group);
		}

		public void Dispose()
		{
			m_profiler.Close();
			Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", m_oldDeviceFile);
			Directory.Delete(m_dir, true);
		}

		/// <summary>Writes the device file, waits until the stand-in's manager has read it and takes its events.</summary>
		private void Plug(params string[] lines)
		{
			System.IO.File.WriteAllLines(m_deviceFile, lines);
			ConnectedDevicesManager.Instance.Manager.Start();
			string[] names = lines.Select(l => l.Split(' ')[0]).OrderBy(n => n).ToArray();
			WaitFor(() => ConnectedDevicesManager.Instance.Manager.DeviceList.Devices.Select(d => d.LinkName).OrderBy(n => n).SequenceEqual(names));
			Thread.Sleep(50);
			Application.DoEvents();
		}

		private static void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.ElapsedMilliseconds < 5000)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(condition());
		}

		private ToolStripItemCollection Menu
		{
			get { return m_group.m_notifyIcon.ContextMenuStrip.Items; }
		}

		[Fact]
		public void IconFollowsTheGroupsDevicesWithASupportedAlias()
		{
			// Same ids with another skin, and a supported skin on another product: neither is the group's.
			Plug("other-skin 0x0738 0x2215 ed4901e4-3f06-44bb-95de-6a9ec02b5a87 90d8d3e2-5d96-4863-88db-b2f493288cf1 1.0",
				"other-product 0x0738 0x1234 96130127-8156-467c-959a-6129d94f8d48 90d8d3e2-5d96-4863-88db-b2f493288cf1 1.0");
			m_profiler.Start();
			Assert.Null(m_group.m_notifyIcon);

			Plug(Stick);
			WaitFor(() => m_group.m_notifyIcon != null && m_group.m_notifyIcon.Icon == m_unprofiled);
			Assert.Equal("X-55 Rhino", m_group.m_notifyIcon.Text);

			Plug(Throttle);
			Assert.NotNull(m_group.m_notifyIcon);
			Plug();
			WaitFor(() => m_group.m_notifyIcon == null);
		}

		[Fact]
		public void ChoosingAProfileSendsItToTheGroupAndClearingTakesItBack()
		{
			string combat = Path.Combine(m_dir, "Combat.xml");
			System.IO.File.WriteAllText(combat, "<Profile/>");
			Plug(Stick);
			m_profiler.Start();
			WaitFor(() => m_group.m_notifyIcon != null);
			Assert.Equal(new[] { "Combat", "", "Clear Profile", "Start Editor" }, Menu.Cast<ToolStripItem>().Select(i => i.Text));
			Assert.False(Menu[2].Enabled);

			Menu[0].PerformClick();
			Assert.Equal(combat, DeviceProfiles.Active("rhino-stick"));
			Assert.Same(m_profiled, m_group.m_notifyIcon.Icon);
			Assert.True(((ToolStripMenuItem)Menu[0]).Checked);

			// A device of the group arriving later gets the active profile too.
			Plug(Stick, Throttle);
			WaitFor(() => DeviceProfiles.Active("rhino-throttle") == combat);

			Menu[2].PerformClick();
			Assert.Null(DeviceProfiles.Active("rhino-stick"));
			Assert.Null(DeviceProfiles.Active("rhino-throttle"));
			Assert.Same(m_unprofiled, m_group.m_notifyIcon.Icon);
		}

		[Fact]
		public void CloseRemovesTheIconAndStopsWatching()
		{
			Plug(Stick);
			m_profiler.Start();
			WaitFor(() => m_group.m_notifyIcon != null);
			m_profiler.Close();
			Assert.Null(m_group.m_notifyIcon);

			Plug(Throttle);
			Assert.Null(m_group.m_notifyIcon);
		}
	}
}

namespace Zalvazo.Tests
{
	/// <summary>MainWindow's single-controller start: the lone controller DLL installs its own definition.</summary>
	public class SingleControllerTests
	{
		[Fact]
		public void LoneControllerDllInstallsItsDefinition()
		{
			string bin = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SingleControllerTests).Assembly.CodeBase).LocalPath), "..", "..", "bin");
			Guid balias = new Guid("90d8d3e2-5d96-4863-88db-b2f493288cf1");
			var dll = (Zalvazo.Interfaces.IControllerDllContainsSeed)Zalvazo.Helpers.Reflection.GrabInterface(Path.Combine(bin, "Controllers", balias + ".dll"), "IControllerDllContainsSeed");

			Zalvazo.DeviceSeeds.Seeds.Instance.InitializeAnEmptySeedList();
			dll.InstallSeed();
			Zalvazo.DeviceSeeds.Seeds.Instance.CurIndex = 0;
			Assert.Equal(1, Zalvazo.DeviceSeeds.Seeds.Instance.SeedCount);
			Assert.Equal(balias, Zalvazo.DeviceSeeds.Seeds.Instance.CurBalias);
		}
	}
}
