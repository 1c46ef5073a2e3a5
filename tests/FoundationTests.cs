using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;
using Zalvazo.Devices;
using Zalvazo.Helpers;
using Zalvazo.Interfaces;
using Zalvazo.Localization;
using Zalvazo.ProfileEvents;

namespace Zalvazo.Tests
{
	public class FoundationTests
	{
		/// <summary>CodeBase, not Location: the runner shadow-copies Tests.dll without tests/bin/data.</summary>
		private static string TestBin
		{
			get { return Path.GetDirectoryName(new Uri(typeof(FoundationTests).Assembly.CodeBase).LocalPath); }
		}

		private int m_calls;
		private void Count(int args) { m_calls += args; }

		[Fact]
		public void BroadcastReachesRegisteredHandlersOnly()
		{
			int other = 0;
			var notifier = new Notifier<int>();
			notifier.Register(Count);
			notifier.Register(delegate(int n) { other += n; });
			notifier.Broadcast(1);
			// A new delegate for the same method unregisters it, as View.UninitializeEvents does.
			notifier.Unregister(Count);
			notifier.Broadcast(10);
			Assert.Equal(1, m_calls);
			Assert.Equal(11, other);
		}

		[Fact]
		public void GrabInterfaceFindsTheClassBesideWpfClassesAndNullWithout()
		{
			string plugin = Path.Combine(TestBin, "data", "WpfPlugin.dll");
			Assert.Equal("WpfPlugin.Streams", Reflection.GrabInterface(plugin, "IGetStreamData").GetType().FullName);
			Assert.Null(Reflection.GrabInterface(plugin, "IProfileEvents"));
		}

		[Fact]
		public void RestoreLocalizationGivesBackTheCultureSet()
		{
			CultureInfo before = Thread.CurrentThread.CurrentUICulture;
			try
			{
				Language.SetCulture(1031);
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
				Language.RestoreLocalization();
				Assert.Equal(1031, Thread.CurrentThread.CurrentUICulture.LCID);
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = before;
				CultureInfo.DefaultThreadCurrentUICulture = null;
			}
		}

		[Fact]
		public void ByteHelpersRoundTripInDeviceOrder()
		{
			Assert.Equal(new byte[] { 0x12, 0x34 }, ((ushort)0x1234).ToBigEndianByteArray());
			Assert.Equal((ushort)0xBEEF, new byte[] { 0, 0xBE, 0xEF }.ToUShort(1, false));

			var data = new byte[7];
			Array.Copy(0x89ABCDEFu.ToByteArray(false), 0, data, 3, 4);
			Assert.Equal(0x89, data[3]);
			Assert.Equal(0x89ABCDEFu, data.ToUInt(3, false));
			Assert.Equal(0x89ABCDEFu, 0x89ABCDEFu.ToByteArray(true).ToUInt(0, true));
		}

		[Fact]
		public void DeviceFileChangeBroadcastsPlugAndRemoval()
		{
			string file = Path.GetTempFileName();
			string old = Environment.GetEnvironmentVariable("ZALVAZO_DEVICES");
			const string Link = "test-link-7";
			var plugged = new ManualResetEvent(false);
			var removed = new ManualResetEvent(false);
			Handler<DeviceChangeEventArgs> onPlug = a => { if (a.Device.LinkName == Link) plugged.Set(); };
			Handler<DeviceChangeEventArgs> onRemove = a => { if (a.Device.LinkName == Link) removed.Set(); };
			EventsInstance.Events.HidDevicePluggedIn.Register(onPlug);
			EventsInstance.Events.HidDeviceRemoved.Register(onRemove);
			try
			{
				Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", file);
				ConnectedDevicesManager.Instance.Manager.Start();
				System.IO.File.WriteAllText(file, "# test\n" + Link + " 0x0738 0x2215 ed4901e4-3f06-44bb-95de-6a9ec02b5a87 90d8d3e2-5d96-4863-88db-b2f493288cf1 2.1\n");
				Assert.True(plugged.WaitOne(5000));
				Assert.Equal(new Guid("90d8d3e2-5d96-4863-88db-b2f493288cf1"), TorontoDevice.GetBalias(Link));
				Assert.Equal("2.1", TorontoDevice.GetDriverVersion(Link).ToString());

				System.IO.File.WriteAllText(file, "");
				Assert.True(removed.WaitOne(5000));
				Assert.Equal(Guid.Empty, TorontoDevice.GetAlias(Link));
			}
			finally
			{
				EventsInstance.Events.HidDevicePluggedIn.Unregister(onPlug);
				EventsInstance.Events.HidDeviceRemoved.Unregister(onRemove);
				Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", old);
				System.IO.File.Delete(file);
			}
		}
	}
}
