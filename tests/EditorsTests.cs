/*
 * Drives the profile editor's in-place editors and dialogs on a TestView grid shown in its own
 * form. Menus are chosen and cells pressed at points that the helpers work out, and key and mouse
 * handlers are called directly. Each test then checks the profile model rather than the screen:
 * commands in ProfileParts' CommandList, a shift's controls, bands and fallbacks. A modal dialog
 * is handled with Answer, which is set up before the step that opens the dialog; the Action that
 * Answer returns is called after that step. InplaceEditManager.Instance reports whether an
 * in-place editor is open, and most steps check that it has closed. The last test uses
 * CommandListEditor alone, without a view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;
using Pr0fileEditorForms;
using SaiEdit;
using SaiInplaceEdit;
using SaiNode.Schema.SD;
using SaiNode;
using Xunit;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ViewData;
using static Zalvazo.Tests.GridTestHelpers;

namespace Zalvazo.Tests
{
	public class EditorsTests
	{
		/// <summary>
		/// HID ids of the controls the tests press, type into or slide.
		/// </summary>
		private const uint Trigger = 589825, FireB = 589827, Pinkie = 589829, Mode = 589830, Throttle = 65586, Rudder = 65589, StickX = 65587, MousePointer = 131073, PointerX = 65584;
		/// <summary>
		/// Y of the middle of a cell's data row: below the top gap, the name row and a second gap.
		/// For example, with Gap 2, EditHeight 16 and DataHeight 20 it is 2 + 16 + 2 + 10 = 30.
		/// </summary>
		private static readonly int Data = CellBase.Gap + CellBase.EditHeight + CellBase.Gap + CellBase.DataHeight / 2;

		#region Helpers
		private static void Mouse(Control control, string method, MouseButtons button, int x, int y)
		{
			// The click count is always 1 here, whatever the method.
			Call(control, method, new MouseEventArgs(button, 1, x, y, 0));
		}

		/// <summary>Presses the keys one after another, or holds them all down and then lets go (a chord).</summary>
		private static void Type(Control control, bool chord, params Keys[] keys)
		{
			foreach (Keys key in keys)
			{
				Call(control, "OnKeyDown", new KeyEventArgs(key));
				// Without a chord each key goes up before the next one goes down, so A, B gives
				// down A, up A, down B, up B.
				if (!chord)
				{
					Call(control, "OnKeyUp", new KeyEventArgs(key));
				}
			}
			// For a chord all keys are released after all are down, in the order they were
			// pressed. ControlKey, A gives down Ctrl, down A, up Ctrl, up A.
			foreach (Keys key in chord ? keys : new Keys[0])
			{
				Call(control, "OnKeyUp", new KeyEventArgs(key));
			}
		}

		private static void Click(Control parent, string button)
		{
			// Single throws unless exactly one button on the parent has that text. After the
			// click, queued messages are handled.
			parent.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
			Application.DoEvents();
		}

		/// <summary>Chooses the menu item at the point, types the keys in the editor and OKs; returns the new command.</summary>
		private static CommandAction NewKeys(TestView view, Point menu, MouseButtons button, string item, bool chord, params Keys[] keys)
		{
			CommandList commands = ProfileParts.Instance.CommandList;
			// The count taken beforehand is the index at which the new command is expected.
			int count = commands.NChildren;
			Choose(view, menu, item, button);
			ActionCommandEditor editor = view.Controls.OfType<ActionCommandEditor>().Single();
			Type(editor, chord, keys);
			Click(editor, "OK");
			// Exactly one command is appended, and it sits at the end of the list.
			Assert.Equal(count + 1, commands.NChildren);
			CommandAction made = (CommandAction)commands.GetChild(count);
			// It is named at once: the name editor follows with the new name, over the cell.
			TextBox name = view.Controls.OfType<TextBox>().Single();
			Assert.Equal(made.Name, name.Text);
			Assert.True(editor.Bounds.IntersectsWith(name.Bounds), name.Bounds + " " + editor.Bounds);
			// The name editor is closed so the next step starts with no in-place editor open.
			InplaceEditManager.Instance.Close(false);
			return made;
		}
		#endregion

		[Fact]
		public void NewKeyPressesAreCreatedNamedAndAssignedToAButtonABandAndADirection()
		{
			TestView view = new TestView(520, 450, "Normal");
			using (Form form = view.FindForm())
			{
				Shift normal = ShiftNamed("Normal");
				CommandAction made = NewKeys(view, MenuButton(view, Trigger), MouseButtons.Left, Localize.CommandNewKeyPresses, true, Keys.ControlKey, Keys.A);
				Assert.Equal(Localize.Untitled, made.Name);
				// The chord ControlKey, A makes a single block whose Keys reads "ControlKey+A".
				Assert.Equal("ControlKey+A", ((ActionBlock)made.GetChild(0)).Keys);
				// The trigger's command 1 now refers to the new command by Guid.
				Assert.Equal(made.Guid, normal.FindControl(Trigger).Command(1));

				// The throttle's bands run bottom up: its top band is the one up to 100%.
				made = NewKeys(view, At(view, Throttle, 60, Grid.CellHeight + 6), MouseButtons.Right, Localize.CommandNewKeyPresses, true, Keys.B);
				// The second new command gets the next default name, Untitled followed by " 1".
				Assert.Equal(Localize.Untitled + " 1", made.Name);
				// The band row just below the throttle's name row ends at 100, so the command is
				// stored under 100.
				Assert.Equal(made.Guid, normal.FindControl(Throttle).Command(100));

				// A right-click just below the rudder's name row assigns the command to its Up
				// direction.
				made = NewKeys(view, At(view, Rudder, 60, Grid.CellHeight + 8), MouseButtons.Right, Localize.CommandNewKeyPresses, true, Keys.U);
				Assert.Equal(made.Guid, ((Directional)normal.FindControl(Rudder).FindChild(Directional.StaticTag)).Up);
			}
		}

		[Fact]
		public void AMacroIsRecordedAndEditedInPlaceAndAnAdvancedCommandMadeInItsDialog()
		{
			TestView view = new TestView(520, 450, "Normal");
			using (Form form = view.FindForm())
			{
				ControlProgrammable fireB = ShiftNamed("Normal").FindControl(FireB);
				// Keys pressed one at a time, not as a chord, make a macro: one block with
				// playback type D.
				CommandAction macro = NewKeys(view, MenuButton(view, FireB), MouseButtons.Left, Localize.CommandNewMacro, false, Keys.A, Keys.B);
				ActionBlock block = macro.OfType<ActionBlock>().Single();
				Assert.Equal("A+B", block.Keys);
				Assert.Equal(ActionBlock.EnumPlaybackType.D, block.PlaybackType);
				Assert.Equal(macro.Guid, fireB.Command(1));

				// A click on its keys edits a copy; each key is added, and OK puts the keys back into the command.
				Press(view, At(view, FireB, 40, Data));
				ActionCommandEditor editor = view.Controls.OfType<ActionCommandEditor>().Single();
				// C goes only into the editor's copy; the command keeps "A+B" until OK.
				Type(editor, false, Keys.C);
				Assert.Equal("A+B", macro.OfType<ActionBlock>().Single().Keys);
				Click(editor, "OK");
				Assert.Equal("A+B+C", macro.OfType<ActionBlock>().Single().Keys);
				// OK also ends the in-place edit.
				Assert.False(InplaceEditManager.Instance.Active);

				// Two chords make two blocks: no longer a command the in-place editor can show.
				CommandList commands = ProfileParts.Instance.CommandList;
				int count = commands.NChildren;
				// Answer is set up before Choose opens the dialog, and answered is called after
				// Choose.
				Action answered = Answer<ActionCommandDialog>(dialog =>
				{
					// The key box is the dialog's only read-only TextBox, and keys are sent to its
					// key handlers.
					TextBox keys = dialog.Controls.OfType<TextBox>().Single(t => t.ReadOnly);
					Type(keys, true, Keys.ControlKey, Keys.X);
					// Two chords, Ctrl+X and then Y, give two blocks in that order.
					Type(keys, true, Keys.Y);
					Click(dialog, "OK");
				});
				Choose(view, MenuButton(view, FireB), Localize.CommandNewAdvanced);
				answered();
				CommandAction advanced = (CommandAction)commands.GetChild(count);
				Assert.Equal(Localize.Untitled + " 1", advanced.Name);
				Assert.Equal(new[] { "ControlKey+X", "Y" }, advanced.OfType<ActionBlock>().Select(b => b.Keys));
				// With more than one block the command is no longer simple.
				Assert.False(CommandOperations.IsSimpleCommand(advanced));
				Assert.NotEqual(Guid.Empty, advanced.Guid);
				Assert.Equal(advanced.Guid, fireB.Command(1));
			}
		}

		[Fact]
		public void ACommandIsRenamedInPlaceEnterKeepsTheTextEscapeDropsIt()
		{
			TestView view = new TestView(520, 450, "Normal");
			using (Form form = view.FindForm())
			{
				ControlProgrammable trigger = ShiftNamed("Normal").FindControl(Trigger);
				Point name = At(view, Trigger, 20, CellBase.Gap + 4);
				Press(view, name);
				// A seed's command is edited as the profile's own copy, which the trigger now holds.
				Command command = ProfileOperations.FindCommand(trigger.Command(1));
				TextBox box = view.Controls.OfType<TextBox>().Single();
				// The box opens holding the command's sample name.
				Assert.Equal("Fire guns", box.Text);
				box.Text = "Guns";
				Type(box, false, Keys.Escape);
				Assert.False(InplaceEditManager.Instance.Active);
				Assert.Null(box.Parent);
				Assert.Equal("Fire guns", command.Name);

				// The editor is reopened at the same point; this time Enter commits the new text.
				Press(view, name);
				box = view.Controls.OfType<TextBox>().Single();
				box.Text = "Guns";
				Type(box, false, Keys.Enter);
				Assert.False(InplaceEditManager.Instance.Active);
				Assert.Equal("Guns", command.Name);
			}
		}

		[Fact]
		public void AShiftIsRenamedInPlaceAndFallsBackOnlyWhereNoClashFollows()
		{
			TestView view = new TestView(900, 450, null, true);
			using (Form form = view.FindForm())
			{
				Shift normal = ShiftNamed("Normal"), pinkie = ShiftNamed("Pinkie");
				Control header = view.Controls.OfType<ViewGridHeader>().Single();
				// The second column starts after the first column's width, so 20 pixels further
				// lies inside Pinkie's header.
				int pinkieX = view.Grid.Columns[0].Width + 20;
				Press(view, new Point(pinkieX, CellBase.Gap + 4));
				// The name is emptied and the editor closed; an empty name is stored as the
				// localized unnamed text.
				header.Controls.OfType<TextBox>().Single().Text = string.Empty;
				InplaceEditManager.Instance.Close(false);
				Assert.Equal(Localize.ShiftstateUnnamed, pinkie.Name);

				// Normal falling back to Pinkie, which falls back to Normal, would loop: only "no fallback" is offered.
				int fallbackY = 2 * CellBase.Gap + CellBase.EditHeight + 4;
				Press(view, new Point(20, fallbackY));
				ComboBox list = header.Controls.OfType<ComboBox>().Single();
				// The list holds Shift objects, and the no-fallback entry is one of them, shown by
				// its name.
				Assert.Equal(new[] { Localize.NoFallback }, list.Items.Cast<Shift>().Select(s => s.Name));
				Type(list, false, Keys.Escape);

				// Pinkie is given none; then Normal may fall back to it.
				Press(view, new Point(pinkieX, fallbackY));
				list = header.Controls.OfType<ComboBox>().Single();
				list.SelectedIndex = 0;
				Call(list, "OnSelectionChangeCommitted", EventArgs.Empty);
				Application.DoEvents();
				// Picking no fallback stores the shift's own Guid as its fallback.
				Assert.Equal(pinkie.Guid, pinkie.Fallback);
				// Committing the choice removes the list from the header.
				Assert.Empty(header.Controls.OfType<ComboBox>());

				Press(view, new Point(20, fallbackY));
				list = header.Controls.OfType<ComboBox>().Single();
				// Pinkie now falls back to nothing, so Normal may pick it without making a loop.
				Assert.Equal(new[] { Localize.NoFallback, pinkie.Name }, list.Items.Cast<Shift>().Select(s => s.Name));
				list.SelectedIndex = 1;
				Call(list, "OnSelectionChangeCommitted", EventArgs.Empty);
				Application.DoEvents();
				Assert.Equal(pinkie.Guid, normal.Fallback);
			}
		}

		[Fact]
		public void ANewShiftIsNamedAndGivenItsOwnButtonsThroughTheTwoDialogs()
		{
			TestView view = new TestView(900, 450, null, true);
			using (Form form = view.FindForm())
			{
				// Records whether OK is enabled before any box is checked, after Pinkie is checked
				// and after Mode is checked.
				List<bool> okOffered = new List<bool>();
				Action named = Answer<NameShiftDialog>(dialog =>
				{
					dialog.Controls.OfType<TextBox>().Single().Text = "Launcher";
					Click(dialog, "OK");
				});
				Action chosen = Answer<ShiftButtonsDialog>(dialog =>
				{
					// No buttons are Normal's, the pinkie alone is Pinkie's: OK waits for a combination of its own.
					Button ok = dialog.Controls.OfType<Button>().Single(b => b.Text == "OK");
					CheckedListBox buttons = dialog.Controls.OfType<CheckedListBox>().Single();
					okOffered.Add(ok.Enabled);
					buttons.SetItemChecked(buttons.Items.IndexOf("Pinkie"), true);
					okOffered.Add(ok.Enabled);
					buttons.SetItemChecked(buttons.Items.IndexOf("Mode"), true);
					okOffered.Add(ok.Enabled);
					Click(dialog, "OK");
				});
				// Each shift column is counted with a one-pixel separator, so left is the
				// new-shift column's left edge. The press lands 10 pixels inside its right edge
				// and the bottom of its header.
				int left = view.Grid.Columns.Sum(c => c.Width + 1);
				Press(view, new Point(left + view.Grid.NewShiftColumn.Width - 10, view.Grid.MaxHeaderCellHeight - 10));
				// The name dialog is answered first, then the buttons dialog, in the order they
				// open.
				named();
				chosen();

				// OK is enabled only once Pinkie and Mode are both checked, a set no other shift
				// uses.
				Assert.Equal(new[] { false, false, true }, okOffered);
				Assert.Equal(new[] { "Normal", "Pinkie", "Launcher" }, view.Grid.Columns.Select(c => c.ShiftState.Name));
				Assert.Equal(new[] { Pinkie, Mode }, ShiftNamed("Launcher").SelectionHids.OrderBy(h => h));
			}
		}

		[Fact]
		public void BandsAreEditedInPlaceOkReplacesThemCancelLeavesThem()
		{
			TestView view = new TestView(520, 600, "Normal");
			using (Form form = view.FindForm())
			{
				ControlProgrammable throttle = ShiftNamed("Normal").FindControl(Throttle);
				// At the first scroll position the cell runs past the bottom: the editor opens over it scrolled into view.
				Choose(view, At(view, Throttle, -10, 8, false), Localize.EditBands);
				InplaceBandEditor editor = view.Controls.OfType<InplaceBandEditor>().Single();
				// The editor's bounds must lie wholly inside the view's client area.
				Assert.True(view.ClientRectangle.Contains(editor.Bounds), editor.Bounds.ToString());
				// The throttle runs bottom up, below the name row: the y at the bottom of a percent.
				Func<int, int> y = percent => editor.Height - ((editor.Height - Grid.CellHeight) * percent + 99) / 100;

				// Split the 33-67 band at 50 (both halves keep its command), drag the 33 edge to 20.
				Mouse(editor, "OnMouseDoubleClick", MouseButtons.Left, 30, y(50));
				Mouse(editor, "OnMouseDown", MouseButtons.Left, 30, y(33));
				Mouse(editor, "OnMouseMove", MouseButtons.Left, 30, y(20));
				Mouse(editor, "OnMouseUp", MouseButtons.Left, 30, y(20));
				// The old node is kept so the check after OK can show that it was replaced.
				Bands before = (Bands)throttle.FindChild(Bands.StaticTag);
				Click(editor, "OK");
				Bands bands = (Bands)throttle.FindChild(Bands.StaticTag);
				// OK puts a new Bands node in place instead of changing the old one.
				Assert.NotSame(before, bands);
				// Each band is listed by its upper edge: the dragged 20, the split at 50, then 67
				// and 100.
				Assert.Equal(new uint[] { 20, 50, 67, 100 }, bands.Cast<Band>().Select(b => b.Value));
				Assert.Equal(bands.Cast<Band>().ElementAt(1).Command, bands.Cast<Band>().ElementAt(2).Command);
				Assert.False(InplaceEditManager.Instance.Active);

				// A right-click takes the 50 edge away from the copy; cancel leaves the control's bands alone.
				Choose(view, MenuButton(view, Throttle), Localize.EditBands);
				editor = view.Controls.OfType<InplaceBandEditor>().Single();
				Mouse(editor, "OnMouseDown", MouseButtons.Right, 30, y(50));
				// The right-click removes an edge from the copy, leaving three edges.
				Assert.Equal(3, editor.Bands.NChildren);
				// X is the editor's cancel button.
				Click(editor, "X");
				// The control keeps the same Bands object with its four edges.
				Assert.Same(bands, throttle.FindChild(Bands.StaticTag));
				Assert.Equal(4, bands.NChildren);
				Assert.Empty(view.Controls.OfType<InplaceBandEditor>());
			}
		}

		/// <summary>Presses the cell's slider, lets go at x in it; the slider takes the value there and ends.</summary>
		private static void Slide<T>(TestView view, Point press, int x) where T : Control
		{
			Press(view, press);
			T slider = view.Controls.OfType<T>().Single();
			Assert.True(InplaceEditManager.Instance.Active);
			// x is limited to the slider's width, so int.MaxValue means its right end; y 5 is a
			// point inside it.
			Mouse(slider, "OnMouseUp", MouseButtons.Left, Math.Min(x, slider.Width), 5);
			Application.DoEvents();
			// Releasing the slider ends the edit and removes the slider from the view.
			Assert.False(InplaceEditManager.Instance.Active);
			Assert.Empty(view.Controls.OfType<T>());
		}

		[Fact]
		public void SlidersSetADirectionalAxisAMouseAxisAndTheMousePointerSensitivity()
		{
			TestView view = new TestView(520, 450, "Normal");
			using (Form form = view.FindForm())
			{
				Shift normal = ShiftNamed("Normal");
				Slide<DirectionalSensitivitySlider>(view, At(view, Rudder, -40, Data), 0);
				// Releasing at x 0 gives the lowest sensitivity, 1.
				Assert.Equal(1, ((Directional)normal.FindControl(Rudder).FindChild(Directional.StaticTag)).Sensitivity);

				// The mini-stick's X axis moves the mouse; it sits below the group's header row.
				Slide<AxisSensitivitySlider>(view, At(view, StickX, -40, Grid.CellHeight + 1 + Data), int.MaxValue);
				// Releasing at the right end gives the mouse axis its highest value, 30.
				Assert.Equal(30, ((MouseX)normal.FindControl(StickX).FindChild(MouseX.StaticTag)).Sensitivity);

				Slide<MouseSlider>(view, At(view, PointerX, -40, Data), 0);
				ControlMousePointer pointer = (ControlMousePointer)normal.FindControl(MousePointer);
				// The pointer slider at 0 sets the middle handle and every axis's envelope
				// sensitivity to 1.
				Assert.Equal(1, pointer.MiddleHandlePosition);
				Assert.All(pointer.Cast<Base>(), axis => Assert.Equal(1, ((EnvelopeSensitivity)axis.FindChild(EnvelopeSensitivity.StaticTag)).Sensitivity));
			}
		}

		[Fact]
		public void DeleteUnusedListsExactlyTheUnusedCommandsByKindAndDeletesThem()
		{
			TestView view = new TestView(520, 450, "Normal");
			using (Form form = view.FindForm())
			{
				CommandList commands = ProfileParts.Instance.CommandList;
				// Unused: the trigger's command once it does nothing, and one command of each other kind.
				Choose(view, MenuButton(view, Trigger), Localize.CommandSupress);
				Unused(new CommandAction(), "Macro", ActionBlock.EnumPlaybackType.D);
				Unused(new CommandAction(), "Advanced", ActionBlock.EnumPlaybackType.KeyUp, ActionBlock.EnumPlaybackType.KeyUp);
				Unused(new CommandCycle(), "Cycle");
				Unused(new CommandTemporal(), "Temporal");
				// Maps each listed item's text to the header of its group, captured before
				// anything is deleted.
				Dictionary<string, string> groups = null;
				int afterSelected = 0;
				Action answered = Answer<UnusedCommandDialog>(dialog =>
				{
					groups = dialog.ListView.Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.Group.Header);
					// Deleting the selected Cycle leaves four items, and Delete All then clears
					// the rest before OK.
					dialog.ListView.Items.Cast<ListViewItem>().First(i => i.Text == "Cycle").Selected = true;
					dialog.ButtonDeleteSelected.PerformClick();
					afterSelected = dialog.ListView.Items.Count;
					dialog.ButtonDeleteAll.PerformClick();
					dialog.ButtonOk.PerformClick();
				});
				Choose(view, MenuButton(view, Trigger), Localize.DeleteUnusedCommands);
				answered();

				Assert.Equal(new Dictionary<string, string> { { "Fire guns", "Key Presses" }, { "Macro", "Macros" }, { "Advanced", "Advanced Commands" },
					{ "Cycle", "Cycle Commands" }, { "Temporal", "Temporal Commands" } }, groups);
				Assert.Equal(4, afterSelected);
				// Sixteen commands remain once all five unused ones are deleted.
				Assert.Equal(16, commands.NChildren);
				Assert.DoesNotContain(commands.Cast<Command>(), c => groups.ContainsKey(c.Name));
			}
		}

		/// <summary>
		/// Appends a named command with a new Guid to the profile's list. It gets one block per
		/// playback type given, each with key K, and no control refers to it.
		/// </summary>
		private static void Unused(Command command, string name, params ActionBlock.EnumPlaybackType[] blocks)
		{
			command.Name = name;
			command.Guid = Guid.NewGuid();
			command.Parent = ProfileParts.Instance.CommandList;
			// One D block is listed as a macro and two KeyUp blocks as advanced; cycle and
			// temporal commands get no blocks.
			foreach (ActionBlock.EnumPlaybackType playback in blocks)
			{
				ActionBlock block = ActionBlock.CreateNode(command);
				block.PlaybackType = playback;
				block.Keys = "K";
			}
		}

		[Fact]
		public void TheCommandMenuJoinsProfileAndSeedCommandsSortedWithTheCurrentTickedAndAdoptsACommand()
		{
			OpenSample();
			Notifications notifications = new Notifications();
			List<object> changed = new List<object>();
			// DataChanged payloads are collected so the test can see exactly which node was
			// reported.
			notifications.DataChanged += changed.Add;
			CommandListEditor editor = new CommandListEditor(notifications);
			EventHandler click = delegate { };

			// With no profile list the seed's commands are still offered.
			List<ToolStripMenuItem> seedOnly = null;
			// With no profile list and a null reference, the editor creates the item list itself
			// and fills it from the seed.
			editor.AddCommandsTo(null, click, ref seedOnly);
			Assert.Equal(Seeds.Instance.CurSeed.CommandList.NChildren, seedOnly.Count);

			CommandList commands = ProfileParts.Instance.CommandList;
			CommandAction own = CommandAction.CreateNode(null);
			own.Name = "Aim";
			own.Guid = Guid.NewGuid();
			editor.CommandList = commands;
			// Adding parents the command to the list and raises DataChanged once, with the list.
			editor.AddCommandToCommandList(own);
			Assert.Same(commands, own.Parent);
			Assert.Equal(new object[] { commands }, changed);

			// The sample's commands are the seed's: each is offered once, beside the profile's own.
			ContextMenuStrip menu = new ContextMenuStrip();
			// own is passed as the current command, so its item is the one ticked.
			editor.AddCommandsTo(own, click, ref menu);
			string[] texts = menu.Items.Cast<ToolStripMenuItem>().Select(i => i.Text).ToArray();
			// The seed's commands plus Aim, with none repeated.
			Assert.Equal(seedOnly.Count + 1, texts.Length);
			// Texts are ordered by the current UI culture, with case taken into account.
			Assert.Equal(texts.OrderBy(t => t, StringComparer.Create(CultureInfo.CurrentUICulture, false)), texts);
			Assert.Equal(new[] { "Aim" }, menu.Items.Cast<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text));
		}
	}
}
