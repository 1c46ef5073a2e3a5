/*
 * The profile document being edited: loaded from a file, or made new from the current controller
 * definition; saved back to a file in the same format.
 */
using System;
using SaiNode;
using SaiNode.Schema;
using SaiNode.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileControl;

namespace Zalvazo.ProfileEditorControl
{
	public class ProfileDoc
	{
		private static readonly ProfileDoc s_instance = new ProfileDoc();

		public static ProfileDoc Instance { get { return s_instance; } }

		public ProfileDocument Profile { get; private set; }

		private ProfileDoc()
		{
			Profile = new ProfileDocument();
		}
	}

	public class ProfileDocument
	{
		public ProfileDocument()
		{
			Doc = new Document(this);
			// Every edit the views report makes the document dirty.
			Zalvazo.ProfileEvents.EventsInstance.Events.ControlDataChange.Register(delegate { IsDirty = true; });
			Zalvazo.ProfileEvents.EventsInstance.Events.ShiftStateAdded.Register(delegate { IsDirty = true; });
			Zalvazo.ProfileEvents.EventsInstance.Events.ShiftStateDeleted.Register(delegate { IsDirty = true; });
		}

		public Document Doc { get; private set; }
		public Profile CurrentProfile { get; private set; }
		public Controller CurrentController { get { return CurrentProfile == null ? null : CurrentProfile.Controller; } }
		public bool IsDirty { get; set; }

		/// <summary>Where the open and save dialogs start.</summary>
		public string InitialDirectory { get; private set; }

		public void SetInitialDirectory(string directory)
		{
			InitialDirectory = directory;
		}

		/// <summary>Opens a profile file; false (and nothing changes) if it is not one.</summary>
		public bool Open(string path)
		{
			GenericSchemaReader reader = new GenericSchemaReader(SDSchema.Instance);
			Profile profile = reader.Open(path) ? reader.Root as Profile : null;
			if (profile == null || profile.Controller == null)
				return false;
			SetProfile(profile, path);
			return true;
		}

		/// <summary>A new, untitled profile: a copy of the current controller definition.</summary>
		public bool New()
		{
			Seed seed = Seeds.Instance.CurSeed;
			if (seed == null)
				return false;
			SetProfile(seed.Definition.Clone(null) as Profile, null);
			return true;
		}

		/// <summary>Called before Doc.File.Save(path): the document takes that path.</summary>
		public void OnSavingDoc(string path)
		{
			Doc.Title.Path = path;
		}

		internal void Save(string path)
		{
			GenericSchemaWriter.Save(CurrentProfile, path);
			IsDirty = false;
		}

		private void SetProfile(Profile profile, string path)
		{
			CurrentProfile = profile;
			Doc.Title.Path = path;
			AddNewShiftTemplate(profile.Controller.FindChild(ShiftList.StaticTag) as ShiftList);
			ProfileParts.Instance.SetProfile(profile);
			IsDirty = false;
			Zalvazo.ProfileEvents.EventsInstance.Events.NewProfileData.Broadcast(new NewProfileDataArgs(profile, CurrentController));
		}

		/// <summary>
		/// The new-shift column edits a shift that is not in the file until it is created: a copy of
		/// the first shift that falls back to it for everything, under a NotSavedNode.
		/// </summary>
		private static void AddNewShiftTemplate(ShiftList shiftList)
		{
			Shift first = shiftList == null ? null : shiftList.FindChild(Shift.StaticTag) as Shift;
			if (first == null)
				return;
			Shift template = first.Clone(new NotSavedNode { Parent = shiftList }) as Shift;
			template.Name = string.Empty;
			template.Guid = Guid.NewGuid();
			template.Fallback = first.Guid;
			template.AssignShiftCommand(Guid.Empty);
			Base selectionSet = template.FindChild(SelectionSet.StaticTag);
			if (selectionSet != null)
				selectionSet.ForEach(child => child.Parent = null);
			foreach (ControlProgrammable control in template.AssignedControls)
			{
				control.RoleType = PersistRole.EnumRoleType.Fallback;
				control.EnvelopeType = PersistEnvelopes.EnumEnvelopeType.Fallback;
			}
		}
	}

	public class Document
	{
		internal Document(ProfileDocument owner)
		{
			Title = new DocumentTitle();
			File = new DocumentFile(owner);
		}

		public DocumentTitle Title { get; private set; }
		public DocumentFile File { get; private set; }
	}

	public class DocumentTitle
	{
		/// <summary>The file the document was loaded from or saved to; null while untitled.</summary>
		public string Path { get; set; }
	}

	public class DocumentFile
	{
		private readonly ProfileDocument m_owner;

		internal DocumentFile(ProfileDocument owner)
		{
			m_owner = owner;
		}

		public void Save(string path)
		{
			m_owner.Save(path);
		}
	}
}
