/*
 * The parts of the profile being edited, and the operations the views run on it.
 */
using System;
using System.Collections.Generic;
using SaiNode;
using SaiNode.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;

namespace Zalvazo.ProfileControl
{
	/// <summary>The loaded profile's lists; ProfileDoc fills them on every load.</summary>
	public class ProfileParts
	{
		private static readonly ProfileParts s_instance = new ProfileParts();

		public static ProfileParts Instance { get { return s_instance; } }

		public Profile Profile { get; private set; }
		public Controller Controller { get; private set; }
		public ControlList ControlList { get; private set; }
		public ShiftList ShiftList { get; private set; }
		public CommandList CommandList { get; private set; }

		public void SetProfile(Profile profile)
		{
			Profile = profile;
			Controller = profile == null ? null : profile.Controller;
			ControlList = Controller == null ? null : Controller.FindChild(SaiNode.Schema.SD.ControlList.StaticTag) as ControlList;
			ShiftList = Controller == null ? null : Controller.FindChild(SaiNode.Schema.SD.ShiftList.StaticTag) as ShiftList;
			CommandList = Controller == null ? null : Controller.FindChild(SaiNode.Schema.SD.CommandList.StaticTag) as CommandList;
		}
	}

	public static class ProfileOperations
	{
		/// <summary>A command of the profile, else of the current seed's default commands; null if none.</summary>
		public static Command FindCommand(Guid guid)
		{
			CommandList commands = ProfileParts.Instance.CommandList;
			Command command = commands == null ? null : commands.GetCommand(guid);
			Seed seed = Seeds.Instance.CurSeed;
			if (command == null && seed != null && seed.CommandList != null)
				command = seed.CommandList.GetCommand(guid);
			return command;
		}

		/// <summary>Every command Guid that a band, directional or shift command of the saved shifts names.</summary>
		public static List<Guid> UsedCommandGuids()
		{
			List<Guid> used = new List<Guid>();
			AddUsed(ProfileParts.Instance.ShiftList, used);
			return used;
		}

		private static void AddUsed(Base node, List<Guid> used)
		{
			if (node == null)
				return;
			foreach (Base child in node)
			{
				if (!child.Save)
					continue;
				NodeCommandAssignment assignment = child as NodeCommandAssignment;
				Directional directional = child as Directional;
				if (assignment != null)
					AddGuid(assignment.Command, used);
				if (directional != null)
				{
					AddGuid(directional.Up, used);
					AddGuid(directional.Down, used);
				}
				AddUsed(child, used);
			}
		}

		private static void AddGuid(Guid guid, List<Guid> used)
		{
			if (guid != Guid.Empty && !used.Contains(guid))
				used.Add(guid);
		}

		/// <summary>
		/// True when some shift's fallbacks loop, or when, roles taken through the fallbacks, two
		/// controls of one shift drive the same mouse axis (the Mouse role drives both).
		/// </summary>
		public static bool ShiftStateClash(ShiftList shiftList)
		{
			if (shiftList == null)
				return false;
			foreach (Shift shift in shiftList.Shifts)
			{
				if (shiftList.FallbacksLoop(shift))
					return true;
				int x = 0, y = 0;
				foreach (NodeControl node in shift.Controls)
				{
					ControlProgrammable control = node as ControlProgrammable;
					if (control == null)
						continue;
					PersistRole.EnumRoleType role = control.RoleProgramming.RoleType;
					if (role == PersistRole.EnumRoleType.MouseX || role == PersistRole.EnumRoleType.Mouse)
						++x;
					if (role == PersistRole.EnumRoleType.MouseY || role == PersistRole.EnumRoleType.Mouse)
						++y;
				}
				if (x > 1 || y > 1)
					return true;
			}
			return false;
		}

		/// <summary>Gives the control the role, first making the child node that role keeps its settings in.</summary>
		public static void SetControlRole(ControlProgrammable control, PersistRole.EnumRoleType role)
		{
			if (role == PersistRole.EnumRoleType.MouseX && control.FindChild(MouseX.StaticTag) == null)
				MouseX.CreateNode(control);
			if (role == PersistRole.EnumRoleType.MouseY && control.FindChild(MouseY.StaticTag) == null)
				MouseY.CreateNode(control);
			if (role == PersistRole.EnumRoleType.Mouse && control.FindChild(Mouse.StaticTag) == null)
				Mouse.CreateNode(control);
			control.RoleType = role;
			Zalvazo.ProfileEvents.EventsInstance.Events.ControlDataChange.Broadcast(new ControlDataChangeArgs(control));
		}
	}

	public static class CommandOperations
	{
		/// <summary>
		/// A command the in-place key editor can show: no blocks yet, or one block of key presses
		/// or macro steps. Anything else needs the advanced dialog.
		/// </summary>
		public static bool IsSimpleCommand(CommandAction command)
		{
			if (command == null)
				return false;
			int blocks = 0;
			foreach (Base child in command)
			{
				ActionBlock block = child as ActionBlock;
				if (block == null || block.BlockType == ActionBlock.EnumBlockType.Delay || ++blocks > 1)
					return false;
			}
			return true;
		}
	}
}
