/*
 * Checks the profile model without a window: saving and reloading the sample profile, shift
 * buttons and selection-set clashes, fallback resolution, the commands a profile uses, and loading
 * the shipped definitions. Every test except the last opens Sample.xml again through the shared
 * ProfileDoc and ProfileParts instances before looking at it. NewShiftTemplate finds the unsaved
 * Shift that backs the new-shift column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SaiNode;
using SaiNode.Schema;
using SaiNode.Schema.SD;
using Xunit;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;
using Zalvazo.ProfileEditorControl;
using Zalvazo.ProfileEvents;

namespace Zalvazo.Tests
{
	public class ModelTests
	{
		/// <summary>
		/// Control ids as they appear in the sample profile and definition.
		/// </summary>
		private const uint Trigger = 589825, FireA = 589826, Pinkie = 589829, Mode = 589830, Throttle = 65586, Rudder = 65589, StickX = 65587;
		/// <summary>
		/// Guid of the definition that the sample profile's controller uses.
		/// </summary>
		private static readonly Guid SeedGuid = new Guid("90d8d3e2-5d96-4863-88db-b2f493288cf1");

		private static ProfileDocument OpenSample()
		{
			// Points ZALVAZO_ROOT at the test output folder, which also holds Profiles/Sample.xml.
			Environment.SetEnvironmentVariable("ZALVAZO_ROOT", GridTestHelpers.TestBin);
			ProfileDocument doc = ProfileDoc.Instance.Profile;
			Assert.True(doc.Open(Path.Combine(GridTestHelpers.TestBin, "Profiles", "Sample.xml")));
			return doc;
		}

		private static Shift ShiftNamed(string name)
		{
			return ProfileParts.Instance.ShiftList.Shifts.First(s => s.Name == name);
		}

		private static Shift NewShiftTemplate()
		{
			// The template sits under a NotSavedNode in the shift list; the save test checks that
			// it is left out of the written file.
			NotSavedNode entry = ProfileParts.Instance.ShiftList.FindChild(NotSavedNode.StaticTag) as NotSavedNode;
			return entry.FindChild(Shift.StaticTag) as Shift;
		}

		[Fact]
		public void SampleProfileChangedSavesAndLoadsBackEqual()
		{
			ProfileDocument doc = OpenSample();
			Assert.Equal(SeedGuid, doc.CurrentController.Guid);
			Assert.False(doc.IsDirty);

			Command chaff = ProfileParts.Instance.CommandList.Cast<Command>().First(c => c.Name == "Chaff burst");
			((ControlButton)ShiftNamed("Normal").FindControl(FireA)).AssignCommand(chaff.Guid, true);
			// A shift is added as the new-shift column does it: the template is cloned into the list.
			Shift added = NewShiftTemplate().Clone(ProfileParts.Instance.ShiftList) as Shift;
			added.Name = "Added";
			// The broadcast lets the document learn about the new shift; IsDirty is checked right
			// after it.
			EventsInstance.Events.ShiftStateAdded.Broadcast(new ShiftStateAddedArgs(added));
			Assert.True(doc.IsDirty);

			// XML of the changed profile, kept for comparison with the profile read back after
			// saving.
			string saved = GenericSchemaWriter.ToXml(doc.CurrentProfile).ToString();
			string path = Path.Combine(Path.GetTempPath(), "ModelTests-" + Guid.NewGuid() + ".xml");
			try
			{
				// OnSavingDoc runs before the file is written, and after both steps IsDirty is
				// false.
				doc.OnSavingDoc(path);
				doc.Doc.File.Save(path);
				Assert.False(doc.IsDirty);
				Assert.True(doc.Open(path));
			}
			finally
			{
				System.IO.File.Delete(path);
			}
			// The reopened document takes its title from the saved path.
			Assert.Equal(path, doc.Doc.Title.Path);
			Assert.Equal(saved, GenericSchemaWriter.ToXml(doc.CurrentProfile).ToString());
			Assert.Equal(chaff.Guid, ShiftNamed("Normal").FindControl(FireA).Command(1));
			// Trigger in the added shift keeps the Fallback role it got from the template.
			Assert.Equal(PersistRole.EnumRoleType.Fallback, ShiftNamed("Added").FindControl(Trigger).RoleType);
			// The template behind the new-shift column is not in the file, and a new one is made on loading.
			Assert.DoesNotContain("notsaved", saved);
			Assert.NotNull(NewShiftTemplate());
		}

		[Fact]
		public void ShiftButtonsAndSelectionSetClashes()
		{
			OpenSample();
			ShiftList shifts = ProfileParts.Instance.ShiftList;
			shifts.UpdateShiftButtonList();
			Assert.True(shifts.IsShiftButton(Pinkie));
			Assert.False(shifts.IsShiftButton(Trigger));

			// The template's empty selection set is that of the unshifted state.
			Shift template = NewShiftTemplate();
			// The template's empty set is equal to Normal's, so Normal is returned as the clashing
			// shift.
			Assert.Same(ShiftNamed("Normal"), shifts.ClashesWithSelectionSet(template));
			SelectionSet set = (SelectionSet)template.FindChild(SelectionSet.StaticTag);
			// With Mode in it, the set matches no shift, so the result is null.
			BaseHid.CreateNode(set).Hid = Mode;
			Assert.Null(shifts.ClashesWithSelectionSet(template));
			// Detaching each child empties the set. With only Pinkie in it, the set matches the
			// Pinkie shift.
			set.ForEach(child => child.Parent = null);
			BaseHid.CreateNode(set).Hid = Pinkie;
			Assert.Same(ShiftNamed("Pinkie"), shifts.ClashesWithSelectionSet(template));
		}

		[Fact]
		public void FallbacksResolveAndClash()
		{
			OpenSample();
			ShiftList shifts = ProfileParts.Instance.ShiftList;
			Shift normal = ShiftNamed("Normal"), pinkie = ShiftNamed("Pinkie");
			// FireA in Pinkie falls back, so its role programming is Normal's control. Trigger is
			// programmed in Pinkie itself, so it resolves to itself.
			Assert.Same(normal.FindControl(FireA), pinkie.FindControl(FireA).RoleProgramming);
			Assert.Same(pinkie.FindControl(Trigger), pinkie.FindControl(Trigger).RoleProgramming);
			Assert.False(ProfileOperations.ShiftStateClash(shifts));

			// Pinkie's stick X falls back to Normal's mouse X: a second mouse X clashes.
			pinkie.FindControl(Throttle).RoleType = PersistRole.EnumRoleType.MouseX;
			Assert.True(ProfileOperations.ShiftStateClash(shifts));
			// Making stick X unprogrammed removes the second mouse X, and the clash goes away.
			pinkie.FindControl(StickX).RoleType = PersistRole.EnumRoleType.Unprogrammed;
			Assert.False(ProfileOperations.ShiftStateClash(shifts));

			// Fallbacks that loop clash, and a control falling back all round them resolves to nothing.
			normal.Fallback = pinkie.Guid;
			Assert.True(ProfileOperations.ShiftStateClash(shifts));
			// Normal now falls back to Pinkie and its FireA is also Fallback, so the chain goes
			// round without reaching a programmed control.
			normal.FindControl(FireA).RoleType = PersistRole.EnumRoleType.Fallback;
			Assert.Null(shifts.RoleFallbackControl(pinkie, pinkie.FindControl(FireA)));
		}

		[Fact]
		public void UsedCommandGuidsListsReferencedCommandsOnly()
		{
			OpenSample();
			Shift normal = ShiftNamed("Normal");
			HashSet<Guid> all = new HashSet<Guid>(ProfileParts.Instance.CommandList.Cast<Command>().Select(c => c.Guid));
			// In the unchanged sample, every command in the list is referenced somewhere.
			Assert.True(all.SetEquals(ProfileOperations.UsedCommandGuids()));

			Guid fire = normal.FindControl(Trigger).Command(1);
			Directional rudder = (Directional)normal.FindControl(Rudder).FindChild(Directional.StaticTag);
			Guid right = rudder.Up;
			((ControlButton)normal.FindControl(Trigger)).AssignCommand(Guid.Empty, true);
			rudder.Up = Guid.Empty;
			// The new-shift template still names both, but it is not part of the profile.
			all.ExceptWith(new[] { fire, right });
			Assert.True(all.SetEquals(ProfileOperations.UsedCommandGuids()));
		}

		[Fact]
		public void LoadSeedsReadsTheShippedDefinition()
		{
			Environment.SetEnvironmentVariable("ZALVAZO_ROOT", GridTestHelpers.TestBin);
			Seeds.Instance.LoadSeeds();
			// Single fails unless exactly one loaded seed has the sample's Guid.
			Seed seed = Seeds.Instance.Single(s => s.Guid == SeedGuid);
			Assert.Equal("ProFlightCombat", seed.Name);
			Shift normal = (Shift)seed.Controller.FindChildRecursive(Shift.StaticTag);
			// The command id in the first shift's Trigger resolves through the seed's own command
			// list.
			Assert.Equal("Fire guns", seed.CommandList.GetCommand(normal.FindControl(Trigger).Command(1)).Name);
			Assert.Equal(18, ((ControlList)seed.Controller.FindChild(ControlList.StaticTag)).Controls.Count);
		}
	}
}
