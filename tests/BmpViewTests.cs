/*
 * Tests the bitmap product view on a shown form. The constructor calls OpenSample, initialises the
 * view from the controller files on disk and fills it with the current profile and controller, so
 * each test starts on the first shift with every region dark. Private View fields are read by name
 * through reflection. Broadcasts on the shared profile event channels are caught with Heard, which
 * listens only while one action runs. Device input comes through FeedControlValue, and mouse input
 * by calling the controls' On handlers with built event arguments. Dispose closes the view before
 * it disposes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BmpView;
using View = BmpView.View;
using SaiNode.Schema.SD;
using Xunit;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.Exceptions;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ProfileEvents;
using Zalvazo.ViewData;
using static Zalvazo.Tests.GridTestHelpers;

namespace Zalvazo.Tests
{
	/// <summary>
	/// The product view as MainForm builds it: on a shown form, initialised from the controller DLL's
	/// shipped files (BmpView.vue and its pictures) and filled with the sample profile.
	/// </summary>
	public class BmpViewTests : IDisposable
	{
		/// <summary>
		/// HID ids of the controls the tests touch. MiniStick is the group whose own region sits
		/// apart from the others, and MousePointer is the control whose mouse axes the shift test
		/// checks.
		/// </summary>
		private const uint Trigger = 589825, Rudder = 65589, MiniStick = 131074, MousePointer = 131073;

		/// <summary>The streams the controller DLL embeds, read from the files it embeds; the one named edited is given as edit makes its text.</summary>
		private class ControllerFiles : IGetStreamData
		{
			/// <summary>
			/// Name of the one stream that is rewritten before it is served; null rewrites none.
			/// </summary>
			private readonly string m_edited;
			private readonly Func<string, string> m_edit;

			/// <summary>
			/// Both arguments are left out for the files exactly as shipped.
			/// </summary>
			public ControllerFiles(string edited = null, Func<string, string> edit = null)
			{
				m_edited = edited;
				m_edit = edit;
			}

			public Stream OpenStream(string name)
			{
				// Streams are read from the Controller folder of the ProFlightCombat project, two
				// levels above TestBin. A file that is not there gives null rather than an
				// exception, as NoStreams does for every name.
				string path = Path.Combine(TestBin, "..", "..", "ProFlightCombat", "Controller", name);
				// Only the named file is changed. Its text is read whole, passed through m_edit
				// and served from memory as UTF-8. For example, Static.png becomes the bytes of
				// "not a picture".
				if (name == m_edited)
					return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(m_edit(System.IO.File.ReadAllText(path))));
				return System.IO.File.Exists(path) ? System.IO.File.OpenRead(path) : null;
			}
		}

		/// <summary>
		/// Answers null for every name, so Initialize finds not even its config and fails.
		/// </summary>
		private class NoStreams : IGetStreamData
		{
			public Stream OpenStream(string name) { return null; }
		}

		/// <summary>
		/// The shared channels the view broadcasts on and listens to; Heard registers on them.
		/// </summary>
		private readonly IProfileEvents m_events = EventsInstance.Events;
		/// <summary>
		/// A fixed client size and manual placement keep the layout, and so the region and cell
		/// points, the same on every run.
		/// </summary>
		private readonly Form m_form = new Form { ClientSize = new Size(900, 500), StartPosition = FormStartPosition.Manual, Location = new Point(20, 20) };
		private readonly View m_view;

		public BmpViewTests()
		{
			// The sample must be open before InitData reads its current profile and controller.
			OpenSample();
			m_view = new View();
			// The pointer off the form: its moves would light regions too.
			Cursor.Position = Point.Empty;
			((IDeviceView)m_view).SetId("BmpView");
			m_form.Controls.Add(m_view);
			m_form.Show();
			m_view.Initialize(new ControllerFiles());
			m_view.InitData(ProfileDoc.Instance.Profile.CurrentProfile, ProfileDoc.Instance.Profile.CurrentController);
			// Messages queued by showing and filling the view are handled before any test reads
			// its state.
			Application.DoEvents();
		}

		public void Dispose()
		{
			m_view.Close();
			m_form.Dispose();
		}

		#region Helpers
		/// <summary>
		/// Reads a private instance field of View by name, from the given view or, when none is
		/// given, from the test's own. A misspelt name makes GetField return null, so GetValue
		/// throws.
		/// </summary>
		private T Field<T>(string name, View view = null)
		{
			return (T)typeof(View).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view ?? m_view);
		}

		/// <summary>
		/// The click count is 0 for a plain move and 1 for any button, as a single press reports
		/// it.
		/// </summary>
		private static MouseEventArgs Mouse(MouseButtons button, int x, int y)
		{
			return new MouseEventArgs(button, button == MouseButtons.None ? 0 : 1, x, y, 0);
		}

		/// <summary>
		/// First throws when no region has the hid. The mini-stick's group region is kept in
		/// m_activeHighlightGroupedControlsList, so it is not searched here.
		/// </summary>
		private ActiveHighlight Region(uint hid)
		{
			return Field<List<ActiveHighlight>>("m_activeHighlightList").First(h => h.Hid == hid);
		}

		private static Point Centre(ActiveHighlight region)
		{
			// Integer halves: a region at X 100 with width 41 gives a centre X of 100 + 20 = 120.
			return new Point(region.UpdatePosition.X + region.UpdatePosition.Width / 2, region.UpdatePosition.Y + region.UpdatePosition.Height / 2);
		}

		private DataView Grid { get { return Field<DataView>("m_cellDataControl"); } }

		private static NodeControl Control(uint hid)
		{
			// Looks the control up in the current controller's ControlList. Its Index is the value
			// that selection events and grid cells are checked against.
			return (ProfileDoc.Instance.Profile.CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList).FindControl(hid);
		}

		/// <summary>Collects what a channel broadcasts while action runs.</summary>
		private static List<T> Heard<T>(INotify<T> channel, Action action)
		{
			List<T> heard = new List<T>();
			Handler<T> handler = delegate(T args) { heard.Add(args); };
			channel.Register(handler);
			try { action(); }
			finally { channel.Unregister(handler); }
			return heard;
		}
		#endregion

		[Fact]
		public void InitializeBuildsRegionsAndGridForFirstShift()
		{
			// A region per ActiveGraphics of the shipped config, the mini-stick's group region apart.
			Assert.Equal(15, Field<List<ActiveHighlight>>("m_activeHighlightList").Count);
			// Single also proves there is exactly one grouped region.
			Assert.Equal(MiniStick, Field<List<ActiveHighlight>>("m_activeHighlightGroupedControlsList").Single().Hid);
			Assert.Equal(new Size(360, 300), Field<Bitmap>("m_staticPiccy").Size);
			// No control value has been fed yet, so every region starts unlit.
			Assert.All(Field<List<ActiveHighlight>>("m_activeHighlightList"), h => Assert.False(h.Active));

			// After InitData the grid shows the first shift, Normal, in its first column.
			Assert.Equal("Normal", Grid.CurrentDisplayedShift.Name);
			// The first column's cell at the trigger's control index holds the trigger's hid.
			Assert.True(Grid.Grid.Columns[0].OrderedCells[Control(Trigger).Index].ContainsHid(Trigger));
		}

		[Fact]
		public void AMissingConfigOrBadPictureFailsTheViewWhatItMayLackDoesNot()
		{
			View view = new View();
			try
			{
				// With no config stream the view throws ViewFailedException, and its message says
				// the file was not found.
				ViewFailedException e = Assert.Throws<ViewFailedException>(() => view.Initialize(new NoStreams()));
				Assert.Contains("not found", e.Message);
				// A static picture whose bytes are text fails the view too.
				Assert.Throws<ViewFailedException>(() => view.Initialize(new ControllerFiles("Static.png", png => "not a picture")));
			}
			finally
			{
				// Each throwaway view is closed and disposed even when an assertion fails.
				view.Close();
				view.Dispose();
			}

			// A change-view button may have no anchor, and a controller no shifts.
			view = new View();
			try
			{
				// Every anchor element is removed from the config, and the button keeps the
				// default Top|Left anchor.
				view.Initialize(new ControllerFiles("BmpView.vue", vue => System.Text.RegularExpressions.Regex.Replace(vue, "<anchor [^>]*>", string.Empty)));
				Assert.Equal(AnchorStyles.Top | AnchorStyles.Left, Field<Panel>("m_bmpPanel", view).Controls.OfType<ChangeViewButton>().Single().Anchor);
				Controller controller = ProfileDoc.Instance.Profile.CurrentController;
				// Unparenting the ShiftList takes it out of the controller before InitData runs.
				controller.FindChildRecursive(ShiftList.StaticTag).Parent = null;
				view.InitData(ProfileDoc.Instance.Profile.CurrentProfile, controller);
				Assert.Empty(Field<ComboBox>("m_shiftList", view).Items);
			}
			finally
			{
				view.Close();
				view.Dispose();
			}
		}

		[Fact]
		public void ControlValueLightsRegionAndSelectsCell()
		{
			// FeedControlValue takes the hid, the value and its maximum. Value 1 of max 1 presses
			// the trigger, which lights its region and selects its grid cell; value 0 puts the
			// region out again.
			ConnectedDevicesManager.Instance.Manager.FeedControlValue(Trigger, 1, 1);
			Assert.True(Region(Trigger).Active);
			Assert.True(Grid.SelectedCell.ContainsHid(Trigger));
			ConnectedDevicesManager.Instance.Manager.FeedControlValue(Trigger, 0, 1);
			Assert.False(Region(Trigger).Active);

			// An axis lights only beyond its dead zone around the rest value (512 +- 64).
			ConnectedDevicesManager.Instance.Manager.FeedControlValue(Rudder, 570, 1023);
			Assert.False(Region(Rudder).Active);
			ConnectedDevicesManager.Instance.Manager.FeedControlValue(Rudder, 400, 1023);
			Assert.True(Region(Rudder).Active);
			Assert.True(Grid.SelectedCell.ContainsHid(Rudder));
		}

		[Fact]
		public void MouseOverRegionLightsItClickSelectsControlRightClickOpensItsMenu()
		{
			Panel panel = Field<Panel>("m_bmpPanel");
			Point trigger = Centre(Region(Trigger));
			// A move with no button at the trigger's centre is enough to light the region.
			Call(panel, "OnMouseMove", Mouse(MouseButtons.None, trigger.X, trigger.Y));
			Assert.True(Region(Trigger).Active);

			// A left press broadcasts exactly one ControlSelectionChange, which carries the
			// control's index, and the grid selects the matching cell.
			List<ControlSelectionChangeArgs> selected = Heard(m_events.ControlSelectionChange, () => Call(panel, "OnMouseDown", Mouse(MouseButtons.Left, trigger.X, trigger.Y)));
			Assert.Equal(Control(Trigger).Index, selected.Single().Index);
			Assert.True(Grid.SelectedCell.ContainsHid(Trigger));

			// Where the mini-stick's X and Y regions overlap, the click picks the mini-stick group.
			Point stick = Centre(Region(65587));
			selected = Heard(m_events.ControlSelectionChange, () => Call(panel, "OnMouseDown", Mouse(MouseButtons.Left, stick.X, stick.Y)));
			Assert.Equal(Control(MiniStick).Index, selected.Single().Index);

			// A spot off every region (the active picture's key colour) selects nothing.
			Assert.Empty(Heard(m_events.ControlSelectionChange, () => Call(panel, "OnMouseDown", Mouse(MouseButtons.Left, 20, 150))));

			// A right-click opens the cell's command menu.
			Call(panel, "OnMouseDown", Mouse(MouseButtons.Right, trigger.X, trigger.Y));
			// The menu is closed again so it does not stay open after the test.
			ContextMenuStrip menu = ShownMenu();
			Assert.Contains(menu.Items.Cast<ToolStripItem>(), item => item.Text == Pr0fileEditorForms.Localize.Unprogrammed);
			menu.Close();
		}

		[Fact]
		public void HoveringGridCellLightsItsRegion()
		{
			ViewGrid grid = Grid;
			grid.SelectControl(Control(Trigger).Index, 0);
			Rectangle cell = grid.SelectedRectangle;
			// The real cursor and the move event are both put on the cell's centre. The cursor
			// goes back off the form before OnMouseLeave, so the pointer's place agrees with the
			// leave.
			Cursor.Position = grid.PointToScreen(new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
			Call(grid, "OnMouseMove", Mouse(MouseButtons.None, cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
			Assert.True(Region(Trigger).Active);
			Cursor.Position = Point.Empty;
			Call(grid, "OnMouseLeave", EventArgs.Empty);
			Assert.False(Region(Trigger).Active);
		}

		[Fact]
		public void ShiftSelectorFollowsShiftsAndBroadcastsChoice()
		{
			ComboBox shifts = Field<ComboBox>("m_shiftList");
			Assert.True(shifts.Visible);
			// The second item, read before any change, so the later checks can compare by
			// reference.
			Shift pinkie = (Shift)shifts.Items[1];

			shifts.SelectedIndex = 1;
			// Setting SelectedIndex alone is not the user's pick. The broadcast is checked around
			// OnSelectionChangeCommitted, which the pick raises.
			List<ShiftStateSelectionChangeArgs> chosen = Heard(m_events.ShiftStateSelectionChange, () => Call(shifts, "OnSelectionChangeCommitted", EventArgs.Empty));
			Assert.Same(pinkie, chosen.Single().ShiftState);
			Assert.Same(pinkie, Grid.CurrentDisplayedShift);
			Assert.Same(pinkie, Grid.Grid.Columns[0].ShiftState);
			// Showing it changes nothing in it; a change to it keeps it shown.
			Assert.All(pinkie.FindControl(MousePointer).OfType<ControlMouseAxis>(), axis => Assert.Equal(PersistEnvelopes.EnumEnvelopeType.Fallback, axis.EnvelopeType));
			m_events.ControlDataChange.Broadcast(new ControlDataChangeArgs(pinkie));
			Assert.Same(pinkie, Grid.CurrentDisplayedShift);

			// Deleted from its header, as the grid does it: out of the list, ShiftStateDeleted, a change of the list.
			ShiftList list = (ShiftList)pinkie.Parent;
			pinkie.Parent = null;
			m_events.ShiftStateDeleted.Broadcast(new ShiftStateDeletedArgs(pinkie.Guid));
			m_events.ControlDataChange.Broadcast(new ControlDataChangeArgs(list));
			// Only Normal is left. The selector hides when it has a single entry, and the grid
			// falls back to showing Normal.
			Assert.Equal(1, shifts.Items.Count);
			Assert.False(shifts.Visible);
			Assert.Equal("Normal", Grid.CurrentDisplayedShift.Name);

			// Added from the new-shift column: ShiftStateAdded, then a change of the new shift.
			pinkie.Parent = list;
			m_events.ShiftStateAdded.Broadcast(new ShiftStateAddedArgs(pinkie));
			m_events.ControlDataChange.Broadcast(new ControlDataChangeArgs(pinkie));
			// Broadcasting ShiftStateAdded and then the change puts the shift back in the list and
			// shows the selector again.
			Assert.Equal(2, shifts.Items.Count);
			Assert.True(shifts.Visible);
		}

		[Fact]
		public void ChangeViewButtonAsksForItsView()
		{
			ChangeViewButton button = Field<Panel>("m_bmpPanel").Controls.OfType<ChangeViewButton>().Single();
			// The click broadcasts SetViewById once, with the id the constructor gave the view.
			List<SetViewByIdArgs> asked = Heard(m_events.SetViewById, () => Call(button, "OnClick", EventArgs.Empty));
			Assert.Equal("BmpView", asked.Single().ViewId);
		}

		[Fact]
		public void BecomingVisibleShowsToolStrip()
		{
			// The view is hidden first, so setting Visible to true is a real change that raises
			// ToolStripVisible.
			m_view.Visible = false;
			List<ToolStripVisibleArgs> shown = Heard(m_events.ToolStripVisible, () => m_view.Visible = true);
			Assert.True(shown.Single().Visible);
		}
	}
}
