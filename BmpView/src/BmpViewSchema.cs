/*
 * The schema of BmpView.vue, the product view's config in the controller DLL:
 *   bmpview > staticimage, activeimage (value: picture names; the active picture's pixel (0,0) is its key colour)
 *           > controls > hidbutton | hidaxis | hidgroupedcontrol (hid; an axis also default, deadzone)
 *                        > activegraphics > activepos (posx, posy), activesize (width, height), activefrompos
 *           > changeview > viewbutton > id, activepos, anchor, default, over, pressed (value)
 */
using System;
using SaiNode;
using SaiNode.Schema;

namespace BmpView
{
	/// <summary>
	/// The root schema for the "bmpview" tag: the constructor pairs each child tag with a factory
	/// for its node class, and a config reader built on this schema is given those factories. The
	/// constructor is private, so Instance is the only schema object.
	/// </summary>
	public class BmpViewSchema : SchemaBase
	{
		public const string StaticTag = "bmpview";

		public static readonly BmpViewSchema Instance = new BmpViewSchema();

		private BmpViewSchema() : base( StaticTag )
		{
			// Each tag comes from the StaticTag constant of the class that the factory creates, so
			// a tag and its class cannot drift apart. A new node class must have its own line here
			// before it can be among the factories.
			Register( StaticImage.StaticTag, () => new StaticImage() );
			Register( ActiveImage.StaticTag, () => new ActiveImage() );
			Register( Controls.StaticTag, () => new Controls() );
			Register( HidButton.StaticTag, () => new HidButton() );
			Register( HidAxis.StaticTag, () => new HidAxis() );
			Register( HidGroupedControl.StaticTag, () => new HidGroupedControl() );
			Register( ActiveGraphics.StaticTag, () => new ActiveGraphics() );
			Register( ActivePos.StaticTag, () => new ActivePos() );
			Register( ActiveSize.StaticTag, () => new ActiveSize() );
			Register( ActiveFromPos.StaticTag, () => new ActiveFromPos() );
			Register( ChangeView.StaticTag, () => new ChangeView() );
			Register( ViewButton.StaticTag, () => new ViewButton() );
			Register( Id.StaticTag, () => new Id() );
			Register( Anchor.StaticTag, () => new Anchor() );
			Register( Default.StaticTag, () => new Default() );
			Register( Over.StaticTag, () => new Over() );
			Register( Pressed.StaticTag, () => new Pressed() );
		}
	}

	#region Value nodes (a picture name, a view id or an anchor list)

	/// <summary>
	/// Base for nodes whose whole content is the one "value" attribute. The subclasses below differ
	/// only in their tag.
	/// </summary>
	public class ValueNode : Base
	{
		protected ValueNode( String tag ) : base( tag ) { }

		/// <summary>
		/// Read through GetString on every access; nothing is cached.
		/// </summary>
		public String Value { get { return GetString( "value" ); } }
	}

	public class StaticImage : ValueNode { public const string StaticTag = "staticimage"; public StaticImage() : base( StaticTag ) { } }
	public class ActiveImage : ValueNode { public const string StaticTag = "activeimage"; public ActiveImage() : base( StaticTag ) { } }
	public class Id : ValueNode { public const string StaticTag = "id"; public Id() : base( StaticTag ) { } }
	/// <summary>Comma list of left, right, top, bottom.</summary>
	public class Anchor : ValueNode { public const string StaticTag = "anchor"; public Anchor() : base( StaticTag ) { } }
	/// <summary>
	/// This node holds the view button's default picture name. It is unrelated to HidAxis.Default,
	/// which is a numeric attribute of an axis node.
	/// </summary>
	public class Default : ValueNode { public const string StaticTag = "default"; public Default() : base( StaticTag ) { } }
	public class Over : ValueNode { public const string StaticTag = "over"; public Over() : base( StaticTag ) { } }
	public class Pressed : ValueNode { public const string StaticTag = "pressed"; public Pressed() : base( StaticTag ) { } }

	#endregion

	#region Containers

	/// <summary>
	/// These containers read no attributes of their own and only group child nodes.
	/// </summary>
	public class Controls : Base { public const string StaticTag = "controls"; public Controls() : base( StaticTag ) { } }
	public class ActiveGraphics : Base { public const string StaticTag = "activegraphics"; public ActiveGraphics() : base( StaticTag ) { } }
	public class ChangeView : Base { public const string StaticTag = "changeview"; public ChangeView() : base( StaticTag ) { } }
	/// <summary>
	/// A view button carries its id, activepos, anchor and its default, over and pressed picture
	/// names as child nodes.
	/// </summary>
	public class ViewButton : Base { public const string StaticTag = "viewbutton"; public ViewButton() : base( StaticTag ) { } }

	#endregion

	#region Controls with regions

	/// <summary>
	/// Base of the control nodes that light a region. Each is known by its hid attribute, read as
	/// unsigned.
	/// </summary>
	public class HidNode : Base
	{
		protected HidNode( String tag ) : base( tag ) { }

		public UInt32 Hid { get { return GetUInt( "hid" ); } }
	}

	public class HidButton : HidNode { public const string StaticTag = "hidbutton"; public HidButton() : base( StaticTag ) { } }
	/// <summary>A region for a group of controls (a mini-stick), used where its members' regions overlap.</summary>
	public class HidGroupedControl : HidNode { public const string StaticTag = "hidgroupedcontrol"; public HidGroupedControl() : base( StaticTag ) { } }

	/// <summary>
	/// An axis adds its rest value and dead zone to the hid, both read as unsigned attributes.
	/// </summary>
	public class HidAxis : HidNode
	{
		public const string StaticTag = "hidaxis";

		public HidAxis() : base( StaticTag ) { }

		/// <summary>The rest value.</summary>
		public UInt32 Default { get { return GetUInt( "default" ); } }
		public UInt32 DeadZone { get { return GetUInt( "deadzone" ); } }
	}

	#endregion

	#region Positions and sizes in pixels

	/// <summary>
	/// Shared reader of the signed posx and posy pixel attributes for ActivePos and ActiveFromPos.
	/// </summary>
	public class PosNode : Base
	{
		protected PosNode( String tag ) : base( tag ) { }

		public int PosX { get { return GetInt( "posx" ); } }
		public int PosY { get { return GetInt( "posy" ); } }
	}

	public class ActivePos : PosNode { public const string StaticTag = "activepos"; public ActivePos() : base( StaticTag ) { } }
	/// <summary>Where the region's lit look sits in the active picture, when not at ActivePos.</summary>
	public class ActiveFromPos : PosNode { public const string StaticTag = "activefrompos"; public ActiveFromPos() : base( StaticTag ) { } }

	/// <summary>
	/// Width and height of a lit region in pixels; combined with ActivePos, they give the region's
	/// rectangle.
	/// </summary>
	public class ActiveSize : Base
	{
		public const string StaticTag = "activesize";

		public ActiveSize() : base( StaticTag ) { }

		public int Width { get { return GetInt( "width" ); } }
		public int Height { get { return GetInt( "height" ); } }
	}

	#endregion
}
