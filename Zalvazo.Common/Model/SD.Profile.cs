/*
 * The profile and controller-definition nodes of the SD schema:
 *   profile > controller > controllist (templates), commandlist (commands), shiftlist (shifts)
 *   shift > selectionset (hid: the buttons that select it), shiftcommand, assignmentlist (controls)
 */
using System;
using System.Collections.Generic;
using SaiNode;

namespace SaiNode.Schema.SD
{
	public partial class Profile : Base
	{
		public const string StaticTag = "profile";

		public Profile() : base(StaticTag) { }

		public Controller Controller { get { return FindChild(Controller.StaticTag) as Controller; } }
	}

	/// <summary>A controller definition; its Guid is the definition's balias.</summary>
	public partial class Controller : Base
	{
		public const string StaticTag = "controller";

		public Controller() : base(StaticTag) { }

		public Guid Guid
		{
			get { return GetGuid("guid"); }
			set { Set("guid", value); }
		}

		public string Name
		{
			get { return GetString("name"); }
			set { SetValue("name", value); }
		}
	}

	public partial class ControlList : Base
	{
		public const string StaticTag = "controllist";

		public ControlList() : base(StaticTag) { }

		/// <summary>Every template, nested ones included, in file order: position = NodeControl.Index.</summary>
		public List<NodeControl> Controls
		{
			get
			{
				List<NodeControl> controls = new List<NodeControl>();
				AddControls(this, controls);
				return controls;
			}
		}

		private static void AddControls(Base node, List<NodeControl> controls)
		{
			foreach (Base child in node)
			{
				NodeControl control = child as NodeControl;
				if (control != null)
				{
					controls.Add(control);
					AddControls(control, controls);
				}
			}
		}

		public NodeControl FindControl(uint hid)
		{
			return Controls.Find(c => c.Hid == hid);
		}
	}

	#region Commands
	public partial class CommandList : Base
	{
		public const string StaticTag = "commandlist";

		public CommandList() : base(StaticTag) { }

		public Command GetCommand(Guid guid)
		{
			foreach (Base child in this)
			{
				Command command = child as Command;
				if (command != null && command.Guid == guid)
					return command;
			}
			return null;
		}
	}

	public partial class Command : Base
	{
		protected Command(string tag) : base(tag) { }

		public string Name
		{
			get { return GetString("name"); }
			set { SetValue("name", value); }
		}

		public Guid Guid
		{
			get { return GetGuid("guid"); }
			set { Set("guid", value); }
		}
	}

	/// <summary>Key presses, a macro or an advanced command: a list of ActionBlocks.</summary>
	public partial class CommandAction : Command
	{
		public const string StaticTag = "commandaction";

		public CommandAction() : base(StaticTag) { }

		/// <summary>A command made in the editor comes with its own Guid: empty references must not name it.</summary>
		public static CommandAction CreateNode(Base parent)
		{
			CommandAction command = Create<CommandAction>(parent);
			command.Guid = Guid.NewGuid();
			return command;
		}
	}

	public partial class CommandCycle : Command
	{
		public const string StaticTag = "commandcycle";

		public CommandCycle() : base(StaticTag) { }
	}

	public partial class CommandTemporal : Command
	{
		public const string StaticTag = "commandtemporal";

		public CommandTemporal() : base(StaticTag) { }
	}

	public partial class ActionBlock : Base
	{
		public const string StaticTag = "actionblock";

		/// <summary>KeyBlock: key presses; Joy: a macro's steps; Delay: a pause (only in advanced commands).</summary>
		public enum EnumBlockType
		{
			KeyBlock,
			Joy,
			Delay
		}

		/// <summary>KeyUp: press then release; D: held while the control is down.</summary>
		public enum EnumPlaybackType
		{
			KeyUp,
			D
		}

		public ActionBlock() : base(StaticTag) { }

		public static ActionBlock CreateNode(Base parent) { return Create<ActionBlock>(parent); }

		public EnumBlockType BlockType
		{
			get { return GetEnum("type", EnumBlockType.KeyBlock); }
			set { Set("type", value); }
		}

		public EnumPlaybackType PlaybackType
		{
			get { return GetEnum("playback", EnumPlaybackType.KeyUp); }
			set { Set("playback", value); }
		}

		/// <summary>The keys, as the command editor writes them.</summary>
		public string Keys
		{
			get { return GetString("keys"); }
			set { SetValue("keys", value); }
		}
	}
	#endregion

	#region Shifts
	public partial class ShiftList : Base
	{
		public const string StaticTag = "shiftlist";
		private HashSet<uint> m_shiftButtons = new HashSet<uint>();

		public ShiftList() : base(StaticTag) { }

		public IEnumerable<Shift> Shifts
		{
			get
			{
				foreach (Base child in this)
					if (child is Shift)
						yield return (Shift)child;
			}
		}

		public Shift FindShift(Guid guid)
		{
			foreach (Shift shift in Shifts)
				if (shift.Guid == guid)
					return shift;
			return null;
		}

		/// <summary>Notes the buttons that some shift's selection set uses; IsShiftButton answers from it.</summary>
		public void UpdateShiftButtonList()
		{
			HashSet<uint> buttons = new HashSet<uint>();
			foreach (Shift shift in Shifts)
				buttons.UnionWith(shift.SelectionHids);
			m_shiftButtons = buttons;
		}

		public bool IsShiftButton(uint hid)
		{
			return m_shiftButtons.Contains(hid);
		}

		/// <summary>Another shift selected by the same buttons as shift, or null.</summary>
		public Shift ClashesWithSelectionSet(Shift shift)
		{
			HashSet<uint> buttons = shift.SelectionHids;
			foreach (Shift other in Shifts)
				if (!ReferenceEquals(other, shift) && buttons.SetEquals(other.SelectionHids))
					return other;
			return null;
		}

		/// <summary>A fallback naming a shift that is gone becomes "no fallback".</summary>
		public static void UpdateFallbacks(ShiftList shiftList)
		{
			if (shiftList == null)
				return;
			foreach (Shift shift in shiftList.Shifts)
				if (shift.Fallback != Guid.Empty && shiftList.FindShift(shift.Fallback) == null)
					shift.Fallback = shift.Guid;
		}

		/// <summary>The control that control would take its role from in shift, following the fallbacks.</summary>
		public ControlProgrammable RoleFallbackControl(Shift shift, ControlProgrammable control)
		{
			return FallbackControl(shift, control, c => c.RoleType == PersistRole.EnumRoleType.Fallback);
		}

		/// <summary>
		/// Walks shift's fallback shifts to the first one whose control with control's Hid does not
		/// fall back; that control, else the last one found. Null when shift has no fallback or the
		/// chain loops.
		/// </summary>
		internal ControlProgrammable FallbackControl(Shift shift, ControlProgrammable control, Func<ControlProgrammable, bool> fallsBack)
		{
			ControlProgrammable found = null;
			HashSet<Shift> seen = new HashSet<Shift> { shift };
			for (Shift next = shift.FallbackShift(this); next != null; next = next.FallbackShift(this))
			{
				if (!seen.Add(next))
					return null;
				ControlProgrammable c = next.FindControl(control.Hid);
				if (c == null)
					break;
				found = c;
				if (!fallsBack(c))
					break;
			}
			return found;
		}

		/// <summary>True when some shift's fallbacks loop back to it.</summary>
		internal bool FallbacksLoop(Shift shift)
		{
			HashSet<Shift> seen = new HashSet<Shift> { shift };
			for (Shift next = shift.FallbackShift(this); next != null; next = next.FallbackShift(this))
				if (!seen.Add(next))
					return true;
			return false;
		}
	}

	public partial class Shift : Base
	{
		public const string StaticTag = "shift";

		public Shift() : base(StaticTag) { }

		public static Shift CreateNode(Base parent) { return Create<Shift>(parent); }

		public string Name
		{
			get { return GetString("name"); }
			set { SetValue("name", value); }
		}

		public Guid Guid
		{
			get { return GetGuid("guid"); }
			set { Set("guid", value); }
		}

		/// <summary>The shift whose programming controls in the fallback role use; empty or own Guid: none.</summary>
		public Guid Fallback
		{
			get { return GetGuid("fallback"); }
			set { Set("fallback", value); }
		}

		public override string ToString()
		{
			return Name;
		}

		internal Shift FallbackShift(ShiftList shiftList)
		{
			return Fallback == Guid.Empty || Fallback == Guid ? null : shiftList.FindShift(Fallback);
		}

		/// <summary>The shift's controls, each at its Index (null where it has none).</summary>
		public List<NodeControl> Controls
		{
			get
			{
				Controller controller = FindAncestor<Controller>();
				ControlList list = controller == null ? null : controller.FindChild(ControlList.StaticTag) as ControlList;
				NodeControl[] controls = new NodeControl[list == null ? 0 : list.Controls.Count];
				foreach (ControlProgrammable control in AssignedControls)
				{
					int index = control.Index;
					if (index >= 0 && index < controls.Length && controls[index] == null)
						controls[index] = control;
				}
				return new List<NodeControl>(controls);
			}
		}

		private static void AddControls(Base node, List<ControlProgrammable> controls)
		{
			if (node == null)
				return;
			foreach (Base child in node)
			{
				ControlProgrammable control = child as ControlProgrammable;
				if (control != null)
				{
					controls.Add(control);
					AddControls(control, controls);
				}
			}
		}

		/// <summary>Every control of the assignment list, nested ones included.</summary>
		public List<ControlProgrammable> AssignedControls
		{
			get
			{
				List<ControlProgrammable> all = new List<ControlProgrammable>();
				AddControls(FindChild(AssignmentList.StaticTag), all);
				return all;
			}
		}

		public ControlProgrammable FindControl(uint hid)
		{
			return AssignedControls.Find(c => c.Hid == hid);
		}

		/// <summary>The Hids of the buttons that select this shift.</summary>
		public HashSet<uint> SelectionHids
		{
			get
			{
				HashSet<uint> hids = new HashSet<uint>();
				Base set = FindChild(SelectionSet.StaticTag);
				if (set != null)
					foreach (Base child in set)
						if (child is BaseHid)
							hids.Add(((BaseHid)child).Hid);
				return hids;
			}
		}

		/// <summary>The command sent on entering the shift; Guid.Empty removes it.</summary>
		public void AssignShiftCommand(Guid command)
		{
			ShiftCommand shiftCommand = FindChild(ShiftCommand.StaticTag) as ShiftCommand;
			if (command == Guid.Empty)
			{
				if (shiftCommand != null)
					shiftCommand.Parent = null;
				return;
			}
			if (shiftCommand == null)
				shiftCommand = ShiftCommand.CreateNode(this);
			shiftCommand.Command = command;
		}
	}

	/// <summary>The buttons (BaseHid children) whose combination selects the shift.</summary>
	public partial class SelectionSet : Base
	{
		public const string StaticTag = "selectionset";

		public SelectionSet() : base(StaticTag) { }

		public static SelectionSet CreateNode(Base parent) { return Create<SelectionSet>(parent); }
	}

	public partial class ShiftCommand : NodeCommandAssignment
	{
		public const string StaticTag = "shiftcommand";

		public ShiftCommand() : base(StaticTag) { }

		public static ShiftCommand CreateNode(Base parent) { return Create<ShiftCommand>(parent); }
	}

	/// <summary>What each control does in the shift.</summary>
	public partial class AssignmentList : Base
	{
		public const string StaticTag = "assignmentlist";

		public AssignmentList() : base(StaticTag) { }
	}
	#endregion

	public class SDSchema : SaiNode.Schema.SchemaBase
	{
		public static readonly SDSchema Instance = new SDSchema();

		private SDSchema() : base(Profile.StaticTag)
		{
			Register(Profile.StaticTag, () => new Profile());
			Register(Controller.StaticTag, () => new Controller());
			Register(ControlList.StaticTag, () => new ControlList());
			Register(CommandList.StaticTag, () => new CommandList());
			Register(CommandAction.StaticTag, () => new CommandAction());
			Register(CommandCycle.StaticTag, () => new CommandCycle());
			Register(CommandTemporal.StaticTag, () => new CommandTemporal());
			Register(ActionBlock.StaticTag, () => new ActionBlock());
			Register(ShiftList.StaticTag, () => new ShiftList());
			Register(Shift.StaticTag, () => new Shift());
			Register(SelectionSet.StaticTag, () => new SelectionSet());
			Register(ShiftCommand.StaticTag, () => new ShiftCommand());
			Register(AssignmentList.StaticTag, () => new AssignmentList());
			Register(BaseHid.StaticTag, () => new BaseHid());
			Register(NodeControl.StaticTag, () => new NodeControl());
			Register(ControlProgrammable.StaticTag, () => new ControlProgrammable());
			Register(ControlButton.StaticTag, () => new ControlButton());
			Register(ControlAxis.StaticTag, () => new ControlAxis());
			Register(ControlHat.StaticTag, () => new ControlHat());
			Register(ControlSlider.StaticTag, () => new ControlSlider());
			Register(ControlMiniStick.StaticTag, () => new ControlMiniStick());
			Register(ControlMousePointer.StaticTag, () => new ControlMousePointer());
			Register(ControlMouseAxis.StaticTag, () => new ControlMouseAxis());
			Register(EnvelopeSensitivity.StaticTag, () => new EnvelopeSensitivity());
			Register(MouseX.StaticTag, () => new MouseX());
			Register(MouseY.StaticTag, () => new MouseY());
			Register(Mouse.StaticTag, () => new Mouse());
			Register(Directional.StaticTag, () => new Directional());
			Register(Bands.StaticTag, () => new Bands());
			Register(Band.StaticTag, () => new Band());
		}
	}
}
