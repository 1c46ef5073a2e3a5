/*
 * Controls of the SD schema. The controller's ControlList holds one template per physical control
 * (its Name, its place, what it can do); each shift's AssignmentList holds a control of the same
 * class and Hid that says what it does in that shift (its role and, under it, the programming).
 */
using System;
using System.Collections.Generic;
using SaiNode;

namespace SaiNode.Schema.SD
{
	public partial class PersistRole
	{
		/// <summary>
		/// A control's role: unprogrammed, taken from the fallback shift, programmed with a command
		/// (the Bands of a button, axis or hat), or a hat's or axis's own role.
		/// </summary>
		public enum EnumRoleType
		{
			Unprogrammed = 0,
			Fallback = 1,
			Programmed = 2,
			Directional = 3,
			MouseX = 4,
			MouseY = 5,
			Mouse = 6,
			Axis = 7
		}
	}

	public partial class PersistEnvelopes
	{
		public enum EnumEnvelopeType
		{
			Unprogrammed = 0,
			Fallback = 1,
			Sensitivity = 2
		}
	}

	/// <summary>What MouseSlider edits: a mouse pointer control or a hat's mouse role.</summary>
	public interface IMousePointer
	{
		int MiddleHandlePosition { get; set; }
	}

	/// <summary>A HID usage; as a child of a SelectionSet, one button of the shift's combination.</summary>
	public partial class BaseHid : Base
	{
		public const string StaticTag = "hid";

		public BaseHid() : base(StaticTag) { }
		protected BaseHid(string tag) : base(tag) { }

		public static BaseHid CreateNode(Base parent) { return Create<BaseHid>(parent); }

		public uint Hid
		{
			get { return GetUInt("hid"); }
			set { Set("hid", value); }
		}
	}

	public partial class NodeControl : BaseHid
	{
		public new const string StaticTag = "control";
		private NodeControl m_template;

		public NodeControl() : base(StaticTag) { }
		protected NodeControl(string tag) : base(tag) { }

		public string Name
		{
			get { return GetValue("name") ?? (Template != null ? Template.Name : string.Empty); }
			set { SetValue("name", value); }
		}

		/// <summary>
		/// A template's place in ControlList.Controls; a shift's control takes its template's, so
		/// that ControlList.Controls, Shift.Controls and the grid rows share one numbering. A control
		/// with no template of its own (a mouse pointer's axis) takes its owner's.
		/// </summary>
		public int Index
		{
			get
			{
				ControlList list = FindAncestor<ControlList>();
				if (list != null)
					return list.Controls.IndexOf(this);
				if (Template != null)
					return Template.Index;
				NodeControl owner = Parent as NodeControl;
				return owner != null ? owner.Index : -1;
			}
		}

		/// <summary>The ControlList entry with this Hid; null for the templates themselves.</summary>
		public NodeControl Template
		{
			get
			{
				if (m_template != null || FindAncestor<ControlList>() != null)
					return m_template;
				Controller controller = FindAncestor<Controller>();
				ControlList list = controller == null ? null : controller.FindChild(ControlList.StaticTag) as ControlList;
				return list == null ? null : list.FindControl(Hid);
			}
			set { m_template = value; }
		}

		/// <summary>A value of this node, else of its template.</summary>
		protected string GetTemplateValue(string name)
		{
			return GetValue(name) ?? (Template != null ? Template.GetValue(name) : null);
		}
	}

	public partial class ControlProgrammable : NodeControl
	{
		public new const string StaticTag = "programmable";

		public ControlProgrammable() : base(StaticTag) { }
		protected ControlProgrammable(string tag) : base(tag) { }

		public PersistRole.EnumRoleType RoleType
		{
			get { return GetEnum("role", PersistRole.EnumRoleType.Unprogrammed); }
			set { Set("role", value); }
		}

		public PersistEnvelopes.EnumEnvelopeType EnvelopeType
		{
			get { return GetEnum("envelope", PersistEnvelopes.EnumEnvelopeType.Unprogrammed); }
			set { Set("envelope", value); }
		}

		/// <summary>The control whose programming applies: this one, or the end of its fallback chain.</summary>
		public ControlProgrammable RoleProgramming
		{
			get { return RoleType == PersistRole.EnumRoleType.Fallback ? RoleFallbackEndPoint : this; }
		}

		/// <summary>The first control along the shifts' fallbacks that does not fall back itself (else the last one).</summary>
		public ControlProgrammable RoleFallbackEndPoint
		{
			get { return FallbackEnd(c => c.RoleType == PersistRole.EnumRoleType.Fallback); }
		}

		public ControlProgrammable EnvelopeProgramming
		{
			get { return EnvelopeType == PersistEnvelopes.EnumEnvelopeType.Fallback ? FallbackEnd(c => c.EnvelopeType == PersistEnvelopes.EnumEnvelopeType.Fallback) : this; }
		}

		private ControlProgrammable FallbackEnd(Func<ControlProgrammable, bool> fallsBack)
		{
			Shift shift = FindAncestor<Shift>();
			ShiftList shiftList = FindAncestor<ShiftList>();
			if (shift == null || shiftList == null || !fallsBack(this))
				return this;
			return shiftList.FallbackControl(shift, this, fallsBack) ?? this;
		}

		/// <summary>The command on the band with that value (1 for a button, 0-8 for a hat position).</summary>
		public Guid Command(uint bandValue)
		{
			Bands bands = FindChild(Bands.StaticTag) as Bands;
			Band band = bands == null ? null : bands.FindBand(bandValue);
			return band == null ? Guid.Empty : band.Command;
		}
	}

	public partial class ControlButton : ControlProgrammable
	{
		public new const string StaticTag = "button";

		public ControlButton() : base(StaticTag) { }

		public bool Latchable { get { return "true" == GetTemplateValue("latchable"); } }

		public bool Latched
		{
			get { return GetBool("latched"); }
			set { Set("latched", value ? "true" : "false"); }
		}

		/// <summary>A button keeps its command on band 1; programmed makes it the button's role.</summary>
		public void AssignCommand(Guid command, bool programmed)
		{
			Bands bands = FindChild(Bands.StaticTag) as Bands ?? Bands.CreateNode(this);
			Band band = bands.FindBand(1);
			if (band == null)
			{
				band = Band.CreateNode(bands);
				band.Value = 1;
			}
			band.Command = command;
			if (programmed)
				RoleType = PersistRole.EnumRoleType.Programmed;
		}

		public void AssignCommand(Command command, bool programmed)
		{
			AssignCommand(command == null ? Guid.Empty : command.Guid, programmed);
		}
	}

	public partial class ControlAxis : ControlProgrammable
	{
		public new const string StaticTag = "axis";

		public enum EnumAxisOrientation
		{
			Normal,
			Reverse
		}

		public ControlAxis() : base(StaticTag) { }

		public EnumAxisOrientation Orientation
		{
			get
			{
				EnumAxisOrientation orientation;
				return Enum.TryParse(GetTemplateValue("orientation"), true, out orientation) ? orientation : EnumAxisOrientation.Normal;
			}
		}
	}

	public partial class ControlHat : ControlProgrammable
	{
		public new const string StaticTag = "hat";

		public ControlHat() : base(StaticTag) { }

		/// <summary>9: eight ways and the centre; 5: four ways and the centre.</summary>
		public uint Way
		{
			get { return GetUInt("way", 9); }
			set { Set("way", value); }
		}

		public bool IsRealHat { get { return "true" == GetTemplateValue("realhat"); } }
	}

	/// <summary>A slider used as buttons: its children are ControlButtons.</summary>
	public partial class ControlSlider : ControlProgrammable
	{
		public new const string StaticTag = "slider";

		public ControlSlider() : base(StaticTag) { }
	}

	/// <summary>A group of axes and buttons on one stick.</summary>
	public partial class ControlMiniStick : ControlProgrammable
	{
		public new const string StaticTag = "ministick";

		public ControlMiniStick() : base(StaticTag) { }
	}

	/// <summary>A pointing control; its children are the X and Y ControlMouseAxis.</summary>
	public partial class ControlMousePointer : ControlProgrammable, IMousePointer
	{
		public new const string StaticTag = "mousepointer";

		public ControlMousePointer() : base(StaticTag) { }

		/// <summary>The sensitivity both axes use.</summary>
		public int MiddleHandlePosition
		{
			get { return GetInt("sensitivity", 15); }
			set
			{
				Set("sensitivity", value);
				foreach (Base child in this)
				{
					EnvelopeSensitivity sensitivity = child.FindChild(EnvelopeSensitivity.StaticTag) as EnvelopeSensitivity;
					if (sensitivity != null)
						sensitivity.Sensitivity = value;
				}
			}
		}
	}

	public partial class ControlMouseAxis : ControlProgrammable
	{
		public new const string StaticTag = "mouseaxis";

		public ControlMouseAxis() : base(StaticTag) { }

		public static ControlMouseAxis CreateNode(Base parent) { return Create<ControlMouseAxis>(parent); }
	}

	public partial class EnvelopeSensitivity : Base
	{
		public const string StaticTag = "envelopesensitivity";

		public EnvelopeSensitivity() : base(StaticTag) { }

		public static EnvelopeSensitivity CreateNode(Base parent) { return Create<EnvelopeSensitivity>(parent); }

		public int Sensitivity
		{
			get { return GetInt("sensitivity", 15); }
			set { Set("sensitivity", value); }
		}
	}

	/// <summary>Sensitivity of an axis in a mouse role.</summary>
	public partial class SensitivityNode : Base
	{
		protected SensitivityNode(string tag) : base(tag) { }

		public int Sensitivity
		{
			get { return GetInt("sensitivity", 15); }
			set { Set("sensitivity", value); }
		}
	}

	public partial class MouseX : SensitivityNode
	{
		public const string StaticTag = "mousex";

		public MouseX() : base(StaticTag) { }

		public static MouseX CreateNode(Base parent) { return Create<MouseX>(parent); }
	}

	public partial class MouseY : SensitivityNode
	{
		public const string StaticTag = "mousey";

		public MouseY() : base(StaticTag) { }

		public static MouseY CreateNode(Base parent) { return Create<MouseY>(parent); }
	}

	/// <summary>A hat in the mouse role: its pointer sensitivity.</summary>
	public partial class Mouse : Base, IMousePointer
	{
		public const string StaticTag = "mouse";

		public Mouse() : base(StaticTag) { }

		public static Mouse CreateNode(Base parent) { return Create<Mouse>(parent); }

		public int MiddleHandlePosition
		{
			get { return GetInt("sensitivity", 15); }
			set { Set("sensitivity", value); }
		}
	}

	/// <summary>An axis' increment (Up) and decrement (Down) commands.</summary>
	public partial class Directional : Base
	{
		public const string StaticTag = "directional";

		public Directional() : base(StaticTag) { }

		public static Directional CreateNode(Base parent) { return Create<Directional>(parent); }

		public Guid Up
		{
			get { return GetGuid("up"); }
			set { Set("up", value); }
		}

		public Guid Down
		{
			get { return GetGuid("down"); }
			set { Set("down", value); }
		}

		public int Sensitivity
		{
			get { return GetInt("sensitivity", 29); }
			set { Set("sensitivity", value); }
		}
	}

	/// <summary>A node that holds a command Guid (empty: do nothing).</summary>
	public partial class NodeCommandAssignment : Base
	{
		protected NodeCommandAssignment(string tag) : base(tag) { }

		public Guid Command
		{
			get { return GetGuid("command"); }
			set { Set("command", value); }
		}
	}

	public partial class Bands : Base
	{
		public const string StaticTag = "bands";

		public Bands() : base(StaticTag) { }

		public static Bands CreateNode(Base parent) { return Create<Bands>(parent); }

		public Band FindBand(uint value)
		{
			foreach (Base child in this)
			{
				Band band = child as Band;
				if (band != null && band.Value == value)
					return band;
			}
			return null;
		}
	}

	/// <summary>Value: an axis band's upper edge in percent, a hat position 0-8, or 1 for a button.</summary>
	public partial class Band : NodeCommandAssignment
	{
		public const string StaticTag = "band";

		public Band() : base(StaticTag) { }

		public static Band CreateNode(Base parent) { return Create<Band>(parent); }

		public uint Value
		{
			get { return GetUInt("value"); }
			set { Set("value", value); }
		}
	}
}
