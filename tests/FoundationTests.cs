using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;
using Zalvazo.Helpers;
using Zalvazo.Interfaces;
using Zalvazo.Localization;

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

		/// <summary>A name the code reads that the resource file lacks would come back null.</summary>
		[Fact]
		public void LocalizeHasEveryStringAndPicture()
		{
			foreach (PropertyInfo property in typeof(Pr0fileEditorForms.Localize).GetProperties(BindingFlags.Public | BindingFlags.Static))
			{
				object value = property.GetValue(null);
				Assert.True(value is Image || !string.IsNullOrEmpty(value as string), property.Name);
			}
		}

		/// <summary>The host opens the manuals folder's copy when the manual's url and file both fail.</summary>
		[Fact]
		public void UrlLaunchIsFalseWhenNothingOpens()
		{
			string missing = Path.Combine(TestBin, "missing.html");
			Assert.False(Zalvazo.Internet.Url.Launch(missing, missing));
		}
	}
}
