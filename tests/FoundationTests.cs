/*
 * Checks small pieces the editor builds on: the Notifier handler list, loading an interface's
 * class out of a plugin DLL by reflection, bringing back the UI culture through Language, and the
 * Localize resource class. Only the broadcast test uses m_calls, and the culture test restores the
 * thread's culture in finally.
 */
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
		/// <summary>
		/// Running total of the arguments Count has received; Count is a named method so that
		/// Unregister can be given a new delegate for it.
		/// </summary>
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
			// Broadcast(1) reached both handlers; this one reaches only the anonymous one, so
			// m_calls stays 1 and other ends at 1 + 10 = 11.
			notifier.Broadcast(10);
			Assert.Equal(1, m_calls);
			Assert.Equal(11, other);
		}

		[Fact]
		public void GrabInterfaceFindsTheClassBesideWpfClassesAndNullWithout()
		{
			string plugin = Path.Combine(GridTestHelpers.TestBin, "data", "WpfPlugin.dll");
			// The runtime type of the returned object shows which class was found; for an
			// interface name with no class in the DLL, GrabInterface returns null.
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
				// The culture given to SetCulture comes back even though the thread was switched
				// to "en" directly in between.
				Language.RestoreLocalization();
				Assert.Equal(1031, Thread.CurrentThread.CurrentUICulture.LCID);
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = before;
				// Also clears any process-wide default so threads created later do not start in
				// 1031.
				CultureInfo.DefaultThreadCurrentUICulture = null;
			}
		}

		/// <summary>A name the code reads that the resource file lacks would come back null.</summary>
		[Fact]
		public void LocalizeHasEveryStringAndPicture()
		{
			foreach (PropertyInfo property in typeof(Pr0fileEditorForms.Localize).GetProperties(BindingFlags.Public | BindingFlags.Static))
			{
				object value = property.GetValue(null);
				// Anything but an Image or a non-empty string fails, with the property's name as
				// the message, and null fails too.
				Assert.True(value is Image || !string.IsNullOrEmpty(value as string), property.Name);
			}
		}
	}
}
