/*
 * Drives the command grid (a ViewGrid shown through TestView) in a real form on the sample profile
 * and checks what a user would see and change. Each test places the pointer with Cursor.Position,
 * presses or opens menus at client points through the GridTestHelpers methods, then asserts on the
 * grid's columns and cells, scroll positions, cursor shapes, profile nodes and raised events.
 * ProfileParts.Instance and EventsInstance.Events are static and shared between tests, so every
 * handler registered on a profile event is unregistered in a finally block. Each form is disposed
 * by its using block when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PInvoke.ScrollApi;
using Pr0fileEditorForms;
using SaiNode.Schema.SD;
using Xunit;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ProfileEvents;
using Zalvazo.ViewData;
using static Zalvazo.Tests.GridTestHelpers;

namespace Zalvazo.Tests
{
	/// <summary>
	/// The command grid in a form under Xvfb, on the sample profile: the pointer is put on the
	/// screen and pressed through the grid's own hit testing (IDragColumns), as a user would.
	/// </summary>
	public class ViewDataTests
	{
		/// <summary>
		/// HIDs of the sample profile's controls, used to find their rows, cells and profile nodes;
		/// PointerX is the mouse pointer's X axis, which its grid row stands for.
		/// </summary>
		private const uint Trigger = 589825, FireA = 589826, Pinkie = 589829, Throttle = 65586, Rudder = 65589, Hat = 65593, MousePointer = 131073, PointerX = 0x10030, StickX = 65587;

		/// <summary>
		/// SetCursor is called right after the move so the view reacts to the new position at once;
		/// the hover events and view.Cursor checked later depend on this call.
		/// </summary>
		private static void MoveTo(ViewGrid view, Point client)
		{
			Cursor.Position = view.PointToScreen(client);
			view.SetCursor();
		}

		/// <summary>
		/// Item finds a menu entry by its text; the tick shows the control's current role, way or
		/// command.
		/// </summary>
		private static bool Ticked(ToolStrip menu, string text)
		{
			return Item(menu, text).Checked;
		}

		[Fact]
		public void ShowsAColumnPerShiftAndARowPerControlUnderAHeaderStrip()
		{
			TestView view = new TestView(700, 500, null, true);
			using (Form form = view.FindForm())
			{

				// Shift columns come in profile order, and each header cell carries its Shift; the
				// new-shift column is separate and not in Columns.
				Assert.Equal(new[] { "Normal", "Pinkie" }, view.Grid.Columns.Select(c => ((HeaderCell)c.Header).Shift.Name));
				Assert.NotNull(view.Grid.NewShiftColumn.Header as NewHeaderCell);
				// One cell per row, 14 in all, the same count the bare Grid test finds for a
				// column of every control.
				Assert.Equal(new[] { "CellButton", "CellButton", "CellButton", "CellButton", "CellButton", "CellButton", "CellAxis", "CellAxis",
					"Hat", "CellButton", "CellButton", "CellButton", "CellMiniStick", "CellMousePointer" },
					view.Grid.Columns[1].Cells.Select(c => c.GetType().Name));
				// The hat has nine child cells; the tests below use index 1 for North and 3 for
				// East.
				Hat hat = (Hat)view.Grid.Columns[0].Cells[Row(view, Hat)];
				Assert.Equal(9, hat.ChildCells.Count);
				Assert.Equal(3, ((CellGroup)view.Grid.Columns[0].Cells[Row(view, StickX)]).ChildCells.Count);
				// The header strip is one pixel taller than the tallest header cell.
				Assert.Equal(view.Grid.MaxHeaderCellHeight + 1, view.Controls.OfType<ViewGridHeader>().Single().Height);

				// The first row is painted below the header: its text is darker than the cell.
				using (Bitmap bitmap = view.Snapshot())
				{
					Point text = At(view, Trigger, 0, 4);
					// At least one pixel in the 60 after the text origin must have a brightness
					// under 0.5, or the row is hidden under the header.
					Assert.Contains(Enumerable.Range(text.X, 60).Select(x => bitmap.GetPixel(x, text.Y + 6)), c => c.GetBrightness() < 0.5f);
				}
			}
		}

		[Fact]
		public void GridBuildsAColumnForEveryControlOrOneHidAndOrdersItsCellsByControlIndex()
		{
			OpenSample();
			ProfileParts parts = ProfileParts.Instance;
			Shift normal = ShiftNamed("Normal");
			Grid grid = new Grid();
			// A HID of 0 gives a column with a cell for every control, while a real HID gives a
			// column holding only that control's cell.
			grid.AddColumn(0, normal, parts.Profile, parts.CommandList, parts.ControlList, parts.ShiftList, new Notifications());
			grid.AddColumn(Hat, normal, parts.Profile, parts.CommandList, parts.ControlList, parts.ShiftList, new Notifications());

			Assert.Equal(14, grid.Columns[0].CellCount);
			Assert.Equal(Hat, grid.Columns[1].Cells.Single().Hid);
			// A control's index finds its cell, and a grouped control its own child cell.
			foreach (uint hid in new[] { Trigger, StickX })
			{
				// For a grouped control such as StickX, the index maps to its own child cell, not
				// to the group.
				Assert.Equal(hid, grid.Columns[0].OrderedCells[parts.ControlList.FindControl(hid).Index].Hid);
			}
			// For the hat the index maps to the Hat cell itself, not to one of its positions.
			Assert.IsType<Hat>(grid.Columns[1].OrderedCells[parts.ControlList.FindControl(Hat).Index]);
		}

		[Fact]
		public void ScrollsByBarWheelAndKeysAndSelectsAControlByIndexOrHid()
		{
			TestView view = new TestView(520, 300, "Normal");
			using (Form form = view.FindForm())
			{
				// One row is CellHeight plus one pixel; a wheel delta of -120, one notch toward
				// the user, scrolls exactly one row.
				int row = Grid.CellHeight + 1;
				view.Wheel(-120);
				Assert.Equal(row, ScrollApiClass.VScrollPos(view.Handle));
				view.Key(Keys.Up);
				Assert.Equal(0, ScrollApiClass.VScrollPos(view.Handle));
				view.Key(Keys.End);
				int end = ScrollApiClass.VScrollPos(view.Handle);
				// With 14 rows and a 300-pixel view, End scrolls well past ten rows.
				Assert.True(end > 10 * row);
				view.Key(Keys.Home);
				Assert.Equal(0, ScrollApiClass.VScrollPos(view.Handle));

				// The bar is the grid's own child; a click on its arrow goes through OnScroll.
				VScrollBar bar = view.Controls.OfType<VScrollBar>().Single();
				Assert.True(bar.Visible);
				// OnScroll is protected, so reflection calls it; a SmallIncrement from 0 to 1
				// lands on exactly one row of pixels.
				typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(bar, new object[] { new ScrollEventArgs(ScrollEventType.SmallIncrement, 0, 1) });
				Assert.Equal(row, ScrollApiClass.VScrollPos(view.Handle));

				// The mini-stick's X axis, by its index, selects the mini-stick row near the bottom.
				view.SelectControl(ProfileParts.Instance.ControlList.FindControl(StickX).Index, 0);
				// HighlightControl sets Highlighted on the selected cell.
				view.HighlightControl();
				Assert.True(view.SelectedCell.ContainsHid(StickX));
				Assert.True(view.SelectedCell.Highlighted);
				// Selection scrolls the view so the selected cell's rectangle starts inside the
				// client area.
				Assert.True(ScrollApiClass.VScrollPos(view.Handle) > row);
				Assert.True(view.ClientRectangle.Contains(view.SelectedRectangle.Location));

				// The same call also takes a HID; selecting the first row scrolls back to the top.
				view.SelectControl(Trigger, 0);
				Assert.Equal(Trigger, view.SelectedCell.Hid);
				Assert.Equal(0, ScrollApiClass.VScrollPos(view.Handle));
			}

			// With no shift shown there is no column to select in.
			TestView empty = new TestView(520, 400, null);
			using (Form form = empty.FindForm())
			{
				empty.SelectControl(Trigger, 0);
				Assert.Null(empty.SelectedCell);
			}
		}

		[Fact]
		public void HotTracksTheCellUnderThePointerAndRaisesEnterAndLeave()
		{
			TestView view = new TestView(520, 400, "Normal");
			using (Form form = view.FindForm())
			{
				// The pointer starts below the view, outside every cell, before the handlers are
				// attached, so only the moves below are recorded.
				MoveTo(view, new Point(10, view.Height + 30));
				List<string> events = new List<string>();
				view.MouseEnterCell += (s, e) => events.Add("enter " + e.Cell.Hid);
				view.MouseLeaveCell += (s, e) => events.Add("leave " + e.Cell.Hid);

				MoveTo(view, At(view, Trigger, 50, 30, false));
				// A second move inside the same cell raises no second enter, as the exact event
				// list shows.
				MoveTo(view, At(view, Trigger, 60, 35, false));
				Assert.Equal(Trigger, view.SelectedCell.Hid);
				// Moving straight from one cell to another raises the old cell's leave before the
				// new cell's enter.
				MoveTo(view, At(view, FireA, 50, 30, false));

				// Leaving the view raises the last leave and clears the selected cell.
				MoveTo(view, new Point(10, view.Height + 30));

				Assert.Equal(new[] { "enter " + Trigger, "leave " + Trigger, "enter " + FireA, "leave " + FireA }, events);
				Assert.Null(view.SelectedCell);
			}
		}

		[Fact]
		public void ResizesAColumnByItsDividerAndReordersShiftsByDraggingAHeader()
		{
			TestView view = new TestView(600, 400, null, true);
			using (Form form = view.FindForm())
			{
				Column normal = view.Grid.Columns[0];
				// The divider is the column's right edge, at x equal to its width.
				Point divider = new Point(normal.Width, 10);
				// A point in the header's grab gap, left of the delete button, is the plain header.
				Point header = new Point(normal.Width - CellBase.EditHeight - 20, 8);

				// Dragging is off by default: the divider is part of the column, a header drag moves nothing.
				Press(view, header);
				MoveTo(view, new Point(normal.Width + 80, 8));
				view.EndDragColumns(true);
				Assert.Same(normal, view.Grid.Columns[0]);
				MoveTo(view, divider);
				Assert.NotEqual(Cursors.VSplit, view.Cursor);

				// Both switches are needed before a drag; with dragging on, the divider shows the
				// VSplit cursor.
				view.ColumnDraggingEnabled = true;
				view.UseHScroll = true;
				MoveTo(view, divider);
				Assert.Equal(Cursors.VSplit, view.Cursor);
				// No real mouse messages arrive, so each drag step is called in order: start at
				// the press, move the cursor, MoveDragColumns, then end.
				view.StartDragColumns(new MouseEventArgs(MouseButtons.Left, 1, divider.X, divider.Y, 0));
				MoveTo(view, new Point(divider.X + 300, 10));
				view.MoveDragColumns();
				view.EndDragColumns(true);
				// The column starts at InitialColumnWidth and grows by exactly the 300 pixels
				// dragged.
				Assert.Equal(Grid.InitialColumnWidth + 300, normal.Width);

				// The body is now wider than the view: the right key scrolls it and the header with it.
				view.Key(Keys.Right);
				int x = ScrollApiClass.HScrollPos(view.Handle);
				Assert.True(x > 0);
				// The header's Left is the negative of the horizontal scroll position, keeping it
				// in line with the body.
				Assert.Equal(-x, view.Controls.OfType<ViewGridHeader>().Single().Left);
				// Scrolling back keeps the client points below on Normal's header.
				view.Key(Keys.Left);

				// The point is worked out again from the new width, still 20 pixels left of the
				// delete button.
				header.X = normal.Width - CellBase.EditHeight - 20;
				MoveTo(view, header);
				Assert.Equal(Cursors.SizeWE, view.Cursor);
				view.StartDragColumns(new MouseEventArgs(MouseButtons.Left, 1, header.X, header.Y, 0));
				// Releasing 80 pixels past Normal's right edge drops it after Pinkie.
				MoveTo(view, new Point(normal.Width + 80, 8));
				view.MoveDragColumns();
				view.EndDragColumns(true);
				Assert.Equal(new[] { "Pinkie", "Normal" }, view.Grid.Columns.Select(c => c.ShiftState.Name));
			}
		}

		[Fact]
		public void CreatesAShiftFromTheNewShiftColumnAndDeletesOneFromItsHeader()
		{
			TestView view = new TestView(900, 400, null, true);
			using (Form form = view.FindForm())
			{
				// The new-shift column starts after every shift column plus the one-pixel gap
				// after each.
				int left = view.Grid.Columns.Sum(c => c.Width + 1);
				List<Guid> deleted = new List<Guid>();
				Zalvazo.Interfaces.Handler<ShiftStateDeletedArgs> onDeleted = a => deleted.Add(a.ShiftState);
				EventsInstance.Events.ShiftStateDeleted.Register(onDeleted);
				try
				{
					// Name it in place.
					Press(view, new Point(left + 20, 8));
					// Pressing the new-shift header puts an in-place TextBox inside the header
					// strip; the typed name reaches the created shift, as the Launcher checks
					// show.
					TextBox name = view.Controls.OfType<ViewGridHeader>().Single().Controls.OfType<TextBox>().Single();
					name.Text = "Launcher";
					SaiInplaceEdit.InplaceEditManager.Instance.Close(false);

					// Its (empty) button combination is Normal's: Create asks for other buttons first.
					Point create = new Point(left + view.Grid.NewShiftColumn.Width - 10, view.Grid.MaxHeaderCellHeight - 10);
					// Answer sets the reply for a ShiftButtonsDialog before the press shows it;
					// after a cancel no shift is made and two columns remain.
					Action asked = Answer<ShiftButtonsDialog>(d => d.DialogResult = DialogResult.Cancel);
					Press(view, create);
					asked();
					Assert.Equal(2, view.Grid.Columns.Count);

					// The new shift is built from a template Shift kept under the shift list's
					// NotSavedNode; a button added to its SelectionSet makes its combination
					// differ from Normal's, so Create goes ahead without the dialog.
					Shift template = (Shift)((SaiNode.NotSavedNode)ProfileParts.Instance.ShiftList.FindChild(SaiNode.NotSavedNode.StaticTag)).FindChild(Shift.StaticTag);
					BaseHid.CreateNode(template.FindChild(SelectionSet.StaticTag)).Hid = 589830;
					Press(view, create);

					Assert.Equal(new[] { "Normal", "Pinkie", "Launcher" }, view.Grid.Columns.Select(c => c.ShiftState.Name));
					Shift launcher = ShiftNamed("Launcher");
					Assert.Same(launcher, ((HeaderCell)view.Grid.Columns[2].Header).Shift);
					// After creation the template is left with an empty name and its Guid differs
					// from the new shift's, so it is ready for the next shift.
					Assert.Equal(string.Empty, template.Name);
					Assert.NotEqual(launcher.Guid, template.Guid);

					// The delete button of the new shift's header.
					Press(view, new Point(left + view.Grid.Columns[2].Width - 8, 8));
					// Deleting removes the column and the shift from the profile and raises
					// ShiftStateDeleted once, with the shift's Guid.
					Assert.Equal(new[] { "Normal", "Pinkie" }, view.Grid.Columns.Select(c => c.ShiftState.Name));
					Assert.DoesNotContain(launcher, ProfileParts.Instance.ShiftList.Shifts);
					Assert.Equal(new[] { launcher.Guid }, deleted);
				}
				finally
				{
					EventsInstance.Events.ShiftStateDeleted.Unregister(onDeleted);
				}
			}
		}

		[Fact]
		public void ButtonMenuSetsItsRoleAndCommandAndOpensTheEditorsWhileAShiftButtonOnlyLatches()
		{
			TestView view = new TestView(520, 400, "Normal");
			using (Form form = view.FindForm())
			{
				ControlButton trigger = (ControlButton)ShiftNamed("Normal").FindControl(Trigger);
				// A command of the profile's own is listed by name on the top level of the button
				// menu.
				CommandAction own = CommandAction.CreateNode(ProfileParts.Instance.CommandList);
				own.Name = "Eject";
				own.Guid = Guid.NewGuid();
				// Seed commands are not in the profile's list; the menu offers them under "Default
				// Commands".
				Guid zoom = Seeds.Instance.CurSeed.CommandList.Cast<Command>().First(c => c.Name == "Zoom").Guid;

				ContextMenuStrip menu = OpenMenu(view, MenuButton(view, Trigger));
				// The current command is shown ticked as the button role followed by the command's
				// name.
				Assert.True(Ticked(menu, Localize.Button + " = Fire guns"));
				Choose(menu, "Eject");
				Assert.Equal(own.Guid, trigger.Command(1));
				menu = OpenMenu(view, MenuButton(view, Trigger));
				ToolStripItem seedCommand = Item(menu, "Default Commands").DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Zoom");
				seedCommand.PerformClick();
				menu.Hide();
				Assert.Equal(zoom, trigger.Command(1));

				Choose(OpenMenu(view, MenuButton(view, Trigger)), Localize.Unprogrammed);
				Assert.Equal(PersistRole.EnumRoleType.Unprogrammed, trigger.RoleType);
				menu = OpenMenu(view, MenuButton(view, Trigger));
				Assert.True(Ticked(menu, Localize.Unprogrammed));
				Choose(menu, Localize.Fallback);
				Assert.Equal(PersistRole.EnumRoleType.Fallback, trigger.RoleType);
				Assert.True(Ticked(OpenMenu(view, MenuButton(view, Trigger)), Localize.Fallback));
				// Ticked leaves the menu open, so it is hidden before the next press.
				ShownMenu().Hide();

				// Pinkie selects the Pinkie shift: it keeps its command and may only be latched.
				ICell pinkie = view.Grid.Columns[0].Cells[Row(view, Pinkie)];
				Assert.True(pinkie.IsShiftButton);
				menu = OpenMenu(view, MenuButton(view, Pinkie));
				Assert.Equal(new[] { Localize.Latched }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
				Choose(menu, Localize.Latched);
				// Latched is set on the control found in the profile's control list.
				Assert.True(((ControlButton)ProfileParts.Instance.ControlList.FindControl(Pinkie)).Latched);
			}
		}

		[Fact]
		public void AxisMenuSetsBandsDirectionalOrMouseRolesAndCommandsPerBandAndDirection()
		{
			TestView view = new TestView(520, 700, "Normal");
			using (Form form = view.FindForm())
			{
				ControlAxis throttle = (ControlAxis)ShiftNamed("Normal").FindControl(Throttle);
				Guid lookUp = ProfileParts.Instance.CommandList.Cast<Command>().First(c => c.Name == "Look up").Guid;

				// The mini-stick moves the mouse in this shift, so the mouse roles are taken.
				ContextMenuStrip menu = OpenMenu(view, MenuButton(view, Throttle));
				// The throttle starts with the Bands role ticked.
				Assert.True(Ticked(menu, Localize.Bands));
				Assert.False(Item(menu, Localize.MouseX).Enabled);
				Choose(menu, Localize.DirectionalAxis);
				Assert.Equal(PersistRole.EnumRoleType.Directional, throttle.RoleType);
				// Switching to Directional creates a Directional child with a sensitivity of 29.
				Assert.Equal(29, ((Directional)throttle.FindChild(Directional.StaticTag)).Sensitivity);

				// Freeing the mini-stick from its mouse role makes MouseX selectable for the
				// throttle.
				ShiftNamed("Normal").FindControl(StickX).RoleType = PersistRole.EnumRoleType.Unprogrammed;
				Choose(OpenMenu(view, MenuButton(view, Throttle)), Localize.MouseX);
				Assert.Equal(PersistRole.EnumRoleType.MouseX, throttle.RoleType);
				Choose(OpenMenu(view, MenuButton(view, Throttle)), Localize.Bands);
				// Choosing Bands again gives three bands that split the range at 33, 67 and 100.
				Assert.Equal(new uint[] { 33, 67, 100 }, ((Bands)throttle.FindChild(Bands.StaticTag)).Cast<Band>().Select(b => b.Value));

				// A band's menu (right button on the band) and the rudder's increment menu.
				Press(view, At(view, Throttle, 40, view.Grid.MaxRowHeight(Row(view, Throttle)) - 10), MouseButtons.Right);
				Item(ShownMenu(), "Default Commands").DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Look up").PerformClick();
				ShownMenu().Hide();
				Assert.Contains(lookUp, ((Bands)throttle.FindChild(Bands.StaticTag)).Cast<Band>().Select(b => b.Command));

				// Pinkie's throttle falls back to these bands: a command for one goes to Pinkie's own copy of them.
				view.CurrentDisplayedShift = ShiftNamed("Pinkie");
				ControlAxis pinkie = (ControlAxis)ShiftNamed("Pinkie").FindControl(Throttle);
				Guid zoom = Seeds.Instance.CurSeed.CommandList.Cast<Command>().First(c => c.Name == "Zoom").Guid;
				Press(view, At(view, Throttle, 40, view.Grid.MaxRowHeight(Row(view, Throttle)) - 10), MouseButtons.Right);
				Item(ShownMenu(), "Default Commands").DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == "Zoom").PerformClick();
				ShownMenu().Hide();
				// Pinkie's throttle turns Programmed and gets the command in its own bands, while
				// Normal's bands are left unchanged.
				Assert.Equal(PersistRole.EnumRoleType.Programmed, pinkie.RoleType);
				Assert.Contains(zoom, ((Bands)pinkie.FindChild(Bands.StaticTag)).Cast<Band>().Select(b => b.Command));
				Assert.DoesNotContain(zoom, ((Bands)throttle.FindChild(Bands.StaticTag)).Cast<Band>().Select(b => b.Command));
				// Restored so the rudder is found in Normal's column.
				view.CurrentDisplayedShift = ShiftNamed("Normal");

				Directional rudder = (Directional)ShiftNamed("Normal").FindControl(Rudder).FindChild(Directional.StaticTag);
				view.SelectControl(Rudder, 0);
				// One row plus 8 pixels down in the rudder cell hits the Up line; suppressing
				// there clears the Directional's Up command.
				menu = OpenMenu(view, At(view, Rudder, -16, Grid.CellHeight + 1 + 8));
				Choose(menu, Localize.CommandSupress);
				Assert.Equal(Guid.Empty, rudder.Up);
			}
		}

		[Fact]
		public void HatMenuSetsWayAndRoleAndEachPositionItsCommand()
		{
			TestView view = new TestView(520, 800, "Normal");
			using (Form form = view.FindForm())
			{
				ControlHat hat = (ControlHat)ShiftNamed("Normal").FindControl(Hat);
				view.SelectControl(Hat, 0);
				ContextMenuStrip menu = OpenMenu(view, MenuButton(view, Hat));
				// The hat starts 8-way with the Buttons role ticked.
				Assert.True(Ticked(menu, Localize.Way8));
				Assert.True(Ticked(menu, Localize.Buttons));

				// Each position is a row under the hat's header; East (3) has its own menu.
				Hat cell = (Hat)view.Grid.Columns[0].Cells[Row(view, Hat)];
				// The cell's height minus its children's heights is the header height; three child
				// rows below it is East. With a 20-pixel header and 20-pixel rows, East starts at
				// 80 and the press falls at 88.
				int east = cell.Height - cell.ChildCells.Sum(c => c.Height) + 3 * cell.ChildCells[0].Height;
				menu.Hide();
				Choose(OpenMenu(view, At(view, Hat, -16, east + 8)), Localize.CommandSupress);
				Assert.Equal(Guid.Empty, hat.Command(3));

				Choose(OpenMenu(view, MenuButton(view, Hat)), Localize.Fallback);
				Assert.Equal(PersistRole.EnumRoleType.Fallback, hat.RoleType);
				menu = OpenMenu(view, MenuButton(view, Hat));
				Assert.True(Ticked(menu, Localize.Fallback));
				// Fallback and Unprogrammed exclude each other in the menu's ticks.
				Assert.False(Ticked(menu, Localize.Unprogrammed));
				Choose(menu, Localize.Unprogrammed);
				Assert.True(Ticked(OpenMenu(view, MenuButton(view, Hat)), Localize.Unprogrammed));
				// The menu is still open after the Ticked check, so Way4 is picked from it
				// directly.
				Choose(ShownMenu(), Localize.Way4);
				Assert.Equal(5u, ((ControlHat)ProfileParts.Instance.ControlList.FindControl(Hat)).Way);
			}
		}

		[Fact]
		public void MousePointerSetsItsEnvelopeAndALiveValueLightsTheHatPosition()
		{
			TestView view = new TestView(520, 800, "Normal");
			using (Form form = view.FindForm())
			{
				ControlMousePointer pointer = (ControlMousePointer)ShiftNamed("Normal").FindControl(MousePointer);
				// Its row stands for the pointer's X axis.
				view.SelectControl(PointerX, 0);
				ContextMenuStrip menu = OpenMenu(view, MenuButton(view, PointerX));
				Assert.True(Ticked(menu, Localize.Sensitivity));
				Choose(menu, Localize.Unprogrammed);
				// An Unprogrammed envelope is set on every mouse axis and on the pointer itself.
				Assert.All(pointer.OfType<ControlMouseAxis>(), axis => Assert.Equal(PersistEnvelopes.EnumEnvelopeType.Unprogrammed, axis.EnvelopeType));
				Assert.Equal(PersistEnvelopes.EnumEnvelopeType.Unprogrammed, pointer.EnvelopeType);

				// The device reports the hat pushed East: that position is lit, North is not.
				Hat cell = (Hat)view.Grid.Columns[0].Cells[Row(view, Hat)];
				// Forty pixels from the column's right edge and four pixels into the hat's first
				// position row; the lambda below steps down whole position rows from here.
				Point positions = At(view, Hat, view.Grid.Columns[0].Width - 40, cell.Height - cell.ChildCells.Sum(c => c.Height) + 4);
				// A live value of 3 out of a maximum of 8 stands for the hat pushed East.
				view.SetCellControl(Hat, new Zalvazo.Devices.HidControl(Hat) { Value = 3, Max = 8 }, 0);
				view.SelectControl(Hat, 0);
				view.HighlightControl();
				using (Bitmap bitmap = view.Snapshot())
				{
					Func<int, Color> position = p => bitmap.GetPixel(positions.X, positions.Y + p * cell.ChildCells[0].Height);
					// The lit position's blue channel must be at least 40 below North's.
					Assert.True(position(3).B < position(1).B - 40, position(3) + " " + position(1));
				}
			}
		}

		[Fact]
		public void CellEditsReachTheProfileEventsAndTheGridRefreshes()
		{
			TestView view = new TestView(520, 400, "Normal");
			using (Form form = view.FindForm())
			{
				List<object> changed = new List<object>();
				Zalvazo.Interfaces.Handler<ControlDataChangeArgs> onChange = a => changed.Add(a.Data);
				EventsInstance.Events.ControlDataChange.Register(onChange);
				try
				{
					List<ICell> left = new List<ICell>();
					// Records every cell the view reports leaving, including null.
					view.MouseLeaveCell += (s, e) => left.Add(e.Cell);
					ControlButton trigger = (ControlButton)ShiftNamed("Normal").FindControl(Trigger);

					Choose(OpenMenu(view, MenuButton(view, Trigger)), Localize.CommandSupress);

					Assert.Equal(Guid.Empty, trigger.Command(1));
					// The event carries the changed control node itself.
					Assert.Contains(trigger, changed);
					// The grid's responder ran: it drops the hovered cell before repainting.
					Assert.Contains(null, left);
				}
				finally
				{
					// Unregistered so the static event keeps no handler from this test.
					EventsInstance.Events.ControlDataChange.Unregister(onChange);
				}
			}
		}
	}
}
