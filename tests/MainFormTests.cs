/*
 * Runs the whole editor inside a HostForm and checks it end to end: the view shown at start,
 * control values fed through ConnectedDevicesManager, changes to the device list, and saving,
 * reopening and closing a changed profile. The constructor points ZALVAZO_ROOT at the bin folder
 * two levels above the test binaries and ZALVAZO_DEVICES at a temporary file. It writes one device
 * line into that file, waits until the device is known and then shows the host; Dispose disposes
 * the host and deletes the file. Wait and Plug pump the message loop, because device events are
 * posted to the UI thread's synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BmpView;
using EditorHost;
using SaiNode.Schema.SD;
using Xunit;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.DeviceSeeds;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ProfileEvents;
using Zalvazo.ViewData;
using View = BmpView.View;

namespace Zalvazo.Tests
{
	/// <summary>
	/// The editor as EditorHost starts it: the shipped definitions and controller DLL in bin/, a
	/// device file of the test's own.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// Id of the control the tests feed values for; it is matched against grid cells and
		/// highlight regions.
		/// </summary>
		private const uint Trigger = 589825;
		/// <summary>
		/// One line for the device file; tests change its link name to plug in a different device.
		/// </summary>
		private const string Sample = "standin-hid-0738-2215-1  0x0738  0x2215  ed4901e4-3f06-44bb-95de-6a9ec02b5a87  90d8d3e2-5d96-4863-88db-b2f493288cf1  1.0.0.0\n";

		/// <summary>
		/// Created empty with the test object and deleted in Dispose.
		/// </summary>
		private readonly string m_devices = Path.GetTempFileName();
		private readonly HostForm m_host;

		public MainFormTests()
		{
			// The UI thread's context, as Application.Run would give it: device events are posted to it.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			Environment.SetEnvironmentVariable("ZALVAZO_ROOT", Path.GetFullPath(Path.Combine(GridTestHelpers.TestBin, "..", "..", "bin")));
			Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", m_devices);
			// Blocks until the device in Sample has an alias, so every test starts with it plugged
			// in; otherwise the constructor fails after about 5 s.
			Plug(Sample, () => TorontoDevice.GetAlias("standin-hid-0738-2215-1") != Guid.Empty);
			// Puts the pointer outside the host, which is placed at (20, 20).
			Cursor.Position = Point.Empty;
			m_host = new HostForm { StartPosition = FormStartPosition.Manual, Location = new Point(20, 20) };
			m_host.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			m_host.Dispose();
			Environment.SetEnvironmentVariable("ZALVAZO_DEVICES", null);
			System.IO.File.Delete(m_devices);
		}

		#region Helpers
		private static View ShownView
		{
			get { return (View)ViewManager.Instance.Manager.ShownView; }
		}

		private static T Field<T>(View view, string name)
		{
			// Reads a private instance field declared on View. A wrong name makes GetField return
			// null, so the call throws.
			return (T)typeof(View).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
		}

		private static DataView Grid
		{
			get { return Field<DataView>(ShownView, "m_cellDataControl"); }
		}

		private static ActiveHighlight Region(uint hid)
		{
			// First throws if the shown view has no region for hid.
			return Field<List<ActiveHighlight>>(ShownView, "m_activeHighlightList").First(h => h.Hid == hid);
		}

		/// <summary>Pumps the UI thread until done() holds (at most 5 s).</summary>
		private static bool Wait(Func<bool> done)
		{
			// 250 rounds with a 20 ms sleep give the 5 s limit. done is checked once more after
			// the loop, so a condition met in the last round still counts.
			for (int i = 0; i < 250 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		private void Plug(string lines, Func<bool> done)
		{
			System.IO.File.WriteAllText(m_devices, lines);
			// Before Start the device list is read on first use; after it, at the next poll.
			Assert.True(Wait(done));
		}

		private ToolStripItem Button(string text)
		{
			// Single requires exactly one tool strip on the editor and exactly one item with this
			// text.
			return m_host.Editor.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == text);
		}

		private static Shift FirstShift
		{
			// The first Shift found by a recursive search under the current controller.
			get { return ProfileDoc.Instance.Profile.CurrentController.FindChildRecursive(Shift.StaticTag) as Shift; }
		}
		#endregion

		[Fact]
		public void StartsWithProductViewAndFirstShift()
		{
			View view = ShownView;
			Assert.True(view.Visible);
			Assert.Same(m_host.Editor, view.Parent.Parent);
			// The picture came from the controller DLL's streams; the grid shows the definition's first shift.
			Assert.Equal(new Size(360, 300), Field<Bitmap>(view, "m_staticPiccy").Size);
			// The loaded profile's controller is the definition that the seeds mark as current.
			Assert.Equal(Seeds.Instance.CurBalias, ProfileDoc.Instance.Profile.CurrentController.Guid);
			Assert.Same(FirstShift, Grid.CurrentDisplayedShift);
			Assert.Contains(Grid.Grid.Columns[0].OrderedCells, cell => cell != null && cell.ContainsHid(Trigger));
		}

		[Fact]
		public void ControlValueReachesViewOnlyWhileHidInputIsActive()
		{
			ConnectedDevicesManager manager = ConnectedDevicesManager.Instance.Manager;
			try
			{
				// A value for Trigger lights its region and makes the grid select its cell.
				manager.FeedControlValue(Trigger, 1, 1);
				Assert.True(Region(Trigger).Active);
				Assert.True(Grid.SelectedCell.ContainsHid(Trigger));

				// Deactivating drops the lit region, and values no longer arrive.
				m_host.Editor.DeactivateHidControlInput();
				Assert.False(Region(Trigger).Active);
				// Moves the selection to another control first, so the check below shows the fed
				// value did not select Trigger's cell again.
				Grid.SelectControl(589826u, 0);
				manager.FeedControlValue(Trigger, 1, 1);
				Assert.False(Region(Trigger).Active);
				Assert.False(Grid.SelectedCell.ContainsHid(Trigger));
			}
			finally
			{
				// Turns input back on and feeds 0 for Trigger, so the next test starts from the
				// same state.
				m_host.Editor.ActiveHidControlInput();
				manager.FeedControlValue(Trigger, 0, 1);
			}
		}

		[Fact]
		public void DeviceFileChangesReachTheEditor()
		{
			const string Link = "standin-hid-0738-2215-9";
			List<string> plugged = new List<string>(), removed = new List<string>();
			// Each handler records link names. They are unregistered in finally because
			// EventsInstance.Events is shared across tests.
			Handler<DeviceChangeEventArgs> onPlug = a => plugged.Add(a.Device.LinkName);
			Handler<DeviceChangeEventArgs> onRemove = a => removed.Add(a.Device.LinkName);
			EventsInstance.Events.HidDevicePluggedIn.Register(onPlug);
			EventsInstance.Events.HidDeviceRemoved.Register(onRemove);
			try
			{
				// Unplugged: the editor shows the definition with no device (a new view); plugged in again, with it.
				View before = ShownView;
				// An empty device file removes the only device. Waiting for a different ShownView
				// checks that the editor built a new view.
				Plug("", () => removed.Contains("standin-hid-0738-2215-1") && ShownView != before);
				before = ShownView;
				// The link name now ends in -9, so the editor sees another device and not the old
				// one again.
				Plug(Sample.Replace("2215-1", "2215-9"), () => plugged.Contains(Link) && ShownView != before);
				Assert.True(ShownView.Visible);
			}
			finally
			{
				EventsInstance.Events.HidDevicePluggedIn.Unregister(onPlug);
				EventsInstance.Events.HidDeviceRemoved.Unregister(onRemove);
			}
		}

		[Fact]
		public void ChangedProfileSavesReopensAndCloseAsks()
		{
			ProfileDocument doc = ProfileDoc.Instance.Profile;
			string path = Path.GetTempFileName();
			System.IO.File.Copy(Path.Combine(GridTestHelpers.TestBin, "Profiles", "Sample.xml"), path, true);
			try
			{
				Assert.True(doc.Open(path));
				FirstShift.Name = "Combat";
				// The broadcast tells listeners about the renamed shift; IsDirty is true after it.
				EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(FirstShift));
				Assert.True(doc.IsDirty);
				Button("Save").PerformClick();
				Assert.False(doc.IsDirty);

				// New replaces the profile, so the grid stops showing the renamed shift until the
				// saved file is opened again.
				Button("New").PerformClick();
				Assert.NotEqual("Combat", Grid.CurrentDisplayedShift.Name);
				Assert.True(doc.Open(path));
				Assert.Equal("Combat", Grid.CurrentDisplayedShift.Name);
				// The grid's private Profile must be the reopened profile, not one it kept from
				// before.
				Assert.Same(doc.CurrentProfile, typeof(ViewGrid).GetProperty("Profile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Grid));

				// Closing with a change asks; Cancel keeps the editor open.
				EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(FirstShift));
				string asked = null;
				// Close shows a modal box and waits inside it, so a timer running in that box's
				// message loop answers it. After 500 ms the timer takes the last open form,
				// records its title and presses Cancel.
				System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 500 };
				answer.Tick += delegate
				{
					answer.Stop();
					Form box = Application.OpenForms.Cast<Form>().Last();
					asked = box.Text;
					box.Controls.OfType<System.Windows.Forms.Button>().Single(b => b.Text.Replace("&", "") == "Cancel").PerformClick();
				};
				answer.Start();
				m_host.Close();
				Assert.Equal("Profile", asked);
				Assert.False(m_host.IsDisposed);
				Assert.True(m_host.Visible);
			}
			finally
			{
				// Clears the change left by the second broadcast so the shared document is not
				// left dirty.
				doc.IsDirty = false;
				System.IO.File.Delete(path);
			}
		}
	}
}
