/*
 * Provides the shared base for grid cells that show and edit the command assignments of one
 * programmable control in a profile. Static helpers draw buttons, text and icons. Instance members
 * hold the profile, shift, control and command references that SetReferences fills in before a
 * cell is painted or clicked. Paint fills the background, lets PaintHot draw, and replays the last
 * hot region while the menu button is shown. GetStandardMenu tags each menu item with its target
 * band, button or direction; the click handlers write a command Guid into that target and raise a
 * data-changed notification, opening in-place editors or a dialog for new commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Zalvazo.Interfaces;
using Zalvazo.Menu;
using Zalvazo.ProfileControl;
using Zalvazo.DeviceSeeds;
using SaiNode.Schema;
using SaiNode.Schema.SD;
using SaiEdit;
using Pr0fileEditorForms;
using SaiPaint;
using Zalvazo.Devices;
using SaiInplaceEdit;

namespace Zalvazo.ViewData
{
/// <summary>
/// The virtual members here return neutral defaults: no hit, no children, one unit high and never
/// disabled. A plain CellBase therefore draws only its background.
/// </summary>
public class CellBase : ICell
{
		/// <summary>
		/// Draws a text button. A vertical gradient from ButtonDark to ButtonLight (angle 270)
		/// fills the rectangle after it has been inset one pixel on each side, and the text is
		/// centred inside. The brush is built on the uninset rectangle, so the gradient spans the
		/// full outer bounds.
		/// </summary>
		public static void DrawButton(Graphics graphics, Rectangle rectangle, String text, Boolean hot)
		{
				Brush brush = new LinearGradientBrush(rectangle, UIColors.ButtonDark, UIColors.ButtonLight, 270, false);

				rectangle.Inflate(-1, -1);
				Rectangle buttonRectangle = rectangle;

				graphics.FillRectangle(brush, rectangle);
				brush.Dispose();

				Size size = TextRenderer.MeasureText(text, SystemFonts.DefaultFont);
				// Centring uses integer halves. For example, a 98x22 inner area with text measured
				// at 40x13 moves the text origin 29 pixels across and 4 pixels down.
				rectangle.X += (rectangle.Width - size.Width)/2;
				rectangle.Y += (rectangle.Height - size.Height)/2;
				DrawString(graphics, rectangle, text);
				// A hot button gets an outline in ButtonBorder; otherwise ButtonHighlight is
				// filled over the whole face after the text has been drawn.
				if (hot)
						graphics.DrawRectangle(UIColors.ButtonBorder, buttonRectangle);
				else
						graphics.FillRectangle(UIColors.ButtonHighlight, buttonRectangle);
		}

		/// <summary>
		/// Builds a one-pixel pen from this cell's background brush, used for the outline of a cold
		/// button. The pen is disposed as soon as the static overload returns.
		/// </summary>
		public void DrawButton(Graphics graphics, Rectangle rectangle, Icon icon, Boolean hot)
		{
				using (Pen background = new Pen(this.CellBackground))
						DrawButton(graphics, rectangle, icon, hot, background);
		}

		/// <summary>
		/// Icon button: the face is filled with the gradient and the icon is drawn centred at its
		/// own size. A hot button is then outlined with ButtonBorder, while a cold one receives the
		/// highlight fill and an outline in the background pen.
		/// </summary>
		public static void DrawButton(Graphics graphics, Rectangle rectangle, Icon icon, Boolean hot, Pen background)
		{
				Brush brush = new LinearGradientBrush(rectangle, UIColors.ButtonDark, UIColors.ButtonLight, 270, false);

				rectangle.Inflate(-1, -1);
				// The face is one pixel wider and taller than the inset rectangle because
				// DrawRectangle covers Width+1 by Height+1 pixels, so the fill reaches the same
				// edge as the outline drawn afterwards.
				Rectangle faceRectangle = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width+1, rectangle.Height+1);
				// The icon origin is the centring offset. With an inset width of 18 and a 16-pixel
				// icon, X + 18 - (18 + 16)/2 gives X + 1, leaving one pixel on each side.
				Rectangle iconRectangle = new Rectangle(
						rectangle.X + rectangle.Width - (rectangle.Width + icon.Width)/2,
						rectangle.Y + rectangle.Height - (rectangle.Height + icon.Height)/2,
						icon.Width,
						icon.Height);

				graphics.FillRectangle(brush, faceRectangle);
				brush.Dispose();
				graphics.DrawIconUnstretched(icon, iconRectangle);

				if (hot)
						graphics.DrawRectangle(UIColors.ButtonBorder, rectangle);
				else
				{
						graphics.FillRectangle(UIColors.ButtonHighlight, faceRectangle);
						graphics.DrawRectangle(background, rectangle);
				}
		}

		/// <summary>
		/// Draws text on a single line without wrapping, using the default system font in menu-text
		/// colour, clipped to the given rectangle.
		/// </summary>
		public static void DrawString(Graphics graphics, Rectangle rectangle, String text)
		{
				using (StringFormat stringFormat = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap))
						graphics.DrawString(text, SystemFonts.DefaultFont, SystemBrushes.MenuText, rectangle, stringFormat);
		}

		protected const int MenuXAdjust = -10;
		protected const int MenuYAdjust = 0;
		/// <summary>
		/// Gap is the pixel spacing that separates the edit row, the data area, the menu button and
		/// the fallback icon from each other and from the cell edges.
		/// </summary>
		public const int Gap = 2;
		public const int SideGap = 6;
		/// <summary>
		/// Regions of a cell: All is 0, and the others follow as 1, 2 and 3.
		/// </summary>
		public enum CellRegion
		{
				All = 0,
				MenuButton,
				Name,
				CommandData
		};

		#region Icons
		/// <summary>
		/// The icons are read once from resources embedded in this assembly when the type is first
		/// used, and every cell shares them through the protected properties below.
		/// </summary>
		private static Icon iconFallback = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.Fallback.ico"));
		private static Icon iconComboArrow = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.ComboArrow.ico"));
		private static Icon iconMenuButton = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.MenuBtn.ico"));
		private static Icon iconNoEntry = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.NoEntry.ico"));
		private static Icon iconDelete = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.Delete.ico"));
		private static Icon iconPositionCenter = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos0.ico"));
		private static Icon iconPositionN = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos1.ico"));
		private static Icon iconPositionNE = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos2.ico"));
		private static Icon iconPositionE = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos3.ico"));
		private static Icon iconPositionSE = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos4.ico"));
		private static Icon iconPositionS = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos5.ico"));
		private static Icon iconPositionSW = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos6.ico"));
		private static Icon iconPositionW = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos7.ico"));
		private static Icon iconPositionNW = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.pos8.ico"));
		private static Icon iconIncrement = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.increment.ico"));
		private static Icon iconDecrement = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.decrement.ico"));
		private static Icon iconX = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.x.ico"));
		private static Icon iconY = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zalvazo.ViewData.Resources.y.ico"));

		protected static Icon FallbackIcon
		{
				get
				{
						return CellBase.iconFallback;
				}
		}
		protected static Icon ComboArrowIcon
		{
				get
				{
						return CellBase.iconComboArrow;
				}
		}
		protected static Icon MenuButtonIcon
		{
				get
				{
						return CellBase.iconMenuButton;
				}
		}
		protected static Icon NoEntryIcon
		{
				get
				{
						return CellBase.iconNoEntry;
				}
		}
		protected static Icon DeleteIcon
		{
				get
				{
						return CellBase.iconDelete;
				}
		}
		protected static Icon PositionCenterIcon
		{
				get
				{
						return CellBase.iconPositionCenter;
				}
		}
		protected static Icon PositionNIcon
		{
				get
				{
						return CellBase.iconPositionN;
				}
		}
		protected static Icon PositionNEIcon
		{
				get
				{
						return CellBase.iconPositionNE;
				}
		}
		protected static Icon PositionEIcon
		{
				get
				{
						return CellBase.iconPositionE;
				}
		}
		protected static Icon PositionSEIcon
		{
				get
				{
						return CellBase.iconPositionSE;
				}
		}
		protected static Icon PositionSIcon
		{
				get
				{
						return CellBase.iconPositionS;
				}
		}
		protected static Icon PositionSWIcon
		{
				get
				{
						return CellBase.iconPositionSW;
				}
		}
		protected static Icon PositionWIcon
		{
				get
				{
						return CellBase.iconPositionW;
				}
		}
		protected static Icon PositionNWIcon
		{
				get
				{
						return CellBase.iconPositionNW;
				}
		}
		protected static Icon IncrementIcon
		{
				get
				{
						return CellBase.iconIncrement;
				}
		}
		protected static Icon DecrementIcon
		{
				get
				{
						return CellBase.iconDecrement;
				}
		}
		protected static Icon XIcon
		{
				get
				{
						return CellBase.iconX;
				}
		}
		protected static Icon YIcon
		{
				get
				{
						return CellBase.iconY;
				}
		}

		#endregion

		#region static notifications
		/// <summary>
		/// A single notifier shared by every cell instance. It is exposed only as
		/// INotify&lt;ICellCallbackArgs&gt;, so outside code sees the interface rather than the
		/// Notifier type.
		/// </summary>
		private static Notifier<ICellCallbackArgs> nICellCallback = new Notifier<ICellCallbackArgs>();
		public static INotify<ICellCallbackArgs> ICellCallback
		{
				get
				{
						return nICellCallback;
				}
		}

		#endregion

		/// <summary>
		/// Finds the Bands node among CellControl's children by its static tag. Returns null when
		/// there is no such child or the child is not a Bands node. CellControl must be set.
		/// </summary>
		protected SaiNode.Schema.SD.Bands BandsData
		{
				get
				{
						return this.CellControl.FindChild(SaiNode.Schema.SD.Bands.StaticTag) as SaiNode.Schema.SD.Bands;
				}
		}
		protected SaiNode.Schema.SD.Band BandData { get; set; }
		/// <summary>
		/// Holds the token passed to the most recent HotTrack call; Paint hands it back to HotTrack
		/// when it replays the hot region.
		/// </summary>
		protected int LastRegion { get; set; }

		public Boolean Selected
		{
				get
				{
						return this.m_selected;
				}
				set
				{
						this.m_selected = value;
				}
		}

		/// <summary>
		/// Stores the rectangle the cell occupies; it is virtual, but here it has no side effect.
		/// </summary>
		public virtual Rectangle ControlRectangle
		{
				get
				{
						return this.controlRectangle;
				}
				set
				{
						this.controlRectangle = value;
				}
		}


		/// <summary>
		/// Is the specified community seed command the same as this one?
		/// </summary>
		/// <param name="command">command</param>
		/// <returns>isSeedCommand</returns>
		protected static Boolean IsSeedCommand(CommandAction command)
		{
				// A null command is never a seed command; otherwise the check is made on its Guid.
				if (command == null)
						return false;
				return CellBase.IsSeedCommand(command.Guid);
		}

		/// <summary>
		/// Is the specified community seed command the same as this one?
		/// </summary>
		/// <param name="command">command</param>
		/// <returns>isSeedCommand</returns>
		protected static Boolean IsSeedCommand(Guid command)
		{
				// Scans the command lists of every seed for a CommandAction with the same Guid.
				// Guid.Empty is never matched, seeds without a command list are skipped, and
				// children that are not CommandAction are ignored. The break leaves only the inner
				// loop, so later seeds are still visited, but the result stays true.
				Boolean isSeedCommand = false;
				CommandAction commandAction = null;

				if (command != Guid.Empty)
				{
						foreach (Seed seed in Seeds.Instance)
								if (seed.CommandList != null)
										foreach (SaiNode.Base child in seed.CommandList)
												if ((commandAction = child as CommandAction) != null)
														if (commandAction.Guid == command)
														{
																isSeedCommand = true;
																break;
														}
				}
				return isSeedCommand;
		}


		/// <summary>
		/// Process a command which is from the list of community seed commands.
		/// Simply clone the command and give it a new guid.
		/// </summary>
		/// <param name="command">clone to cloneSeedCommand</param>
		/// <returns>cloneSeedCommand</returns>
		protected CommandAction ProcessSeedCommand(CommandAction command)
		{
				DialogResult dialogResult = DialogResult.OK;
				CommandAction commandAction = command;
				if (dialogResult == DialogResult.OK && command != null)
				{
						// The copy gets a fresh Guid and is attached to this cell's CommandList
						// with Save set, so the profile gains its own command and the seed keeps
						// the original. EditCommand compares the returned Guid with the input to
						// tell whether a copy was made; a null input comes back unchanged.
						commandAction = command.CloneEnsureSave(null) as CommandAction;
						commandAction.Guid = Guid.NewGuid();
						commandAction.Parent = this.CommandList;
						commandAction.Save = true;
				}
				return commandAction;
		}

		#region Properties
		/// <summary>
		/// The fields from here to CommandList are the references that SetReferences assigns
		/// together. Most members that use them dereference CellControl, ShiftList or Notifications
		/// without a null check, so SetReferences must run first.
		/// </summary>
		private Notifications notifications;
		protected Notifications Notifications
		{
				get
				{
						return this.notifications;
				}
				set
				{
						this.notifications = value;
				}
		}

		private HidControl hidControl = null;
		protected HidControl HidControl
		{
				get
				{
						return hidControl;
				}
				set
				{
						hidControl = value;
				}
		}

		private Profile profile = null;
		protected Profile Profile
		{
				get
				{
						return profile;
				}
				set
				{
						profile = value;
				}
		}

		private ControlList controlList = null;
		protected ControlList ControlList
		{
				get
				{
						return this.controlList;
				}
				set
				{
						this.controlList = value;
				}
		}

		private BaseHid templateHid = null;
		protected BaseHid TemplateHid
		{
				get
				{
						return this.templateHid;
				}
				set
				{
						this.templateHid = value;
				}
		}

		private ShiftList shiftList = null;
		protected ShiftList ShiftList
		{
				get
				{
						return this.shiftList;
				}
				set
				{
						this.shiftList = value;
				}
		}

		private Shift shiftState = null;
		protected Shift ShiftState 
		{
				get
				{
						return this.shiftState;
				}
				set
				{
						this.shiftState = value;
				}
		}

		private ControlProgrammable cellControl = null;
		protected ControlProgrammable CellControl 
		{
				get
				{
						return this.cellControl;
				}
				set
				{
						this.cellControl = value;
				}
		}

		private CommandList commandList = null;
		protected CommandList CommandList
		{
				get
				{
						return this.commandList;
				}
				set
				{
						this.commandList = value;
				}
		}

		private Control parent;
		protected Control Parent
		{
				get
				{
						return parent;
				}
				set
				{
						parent = value;
				}
		}

		private ICell parentCell;
		public ICell ParentCell
		{
				get
				{
						return this.parentCell;
				}
				set
				{
						this.parentCell = value;
				}
		}
			
		private Boolean highlighted = false;
		public virtual Boolean HasCellMenu
		{
				get
				{
						return true;
				}
		}
		public virtual Boolean Highlighted 
		{ 
				get
				{
						return this.highlighted;
				}
				set
				{
						// A disabled cell can never be highlighted: any assignment made while
						// Disabled is true stores false.
						this.highlighted = (this.Disabled) ? false : value;
				}
		}

		private Boolean m_isShiftButton = false;
		public Boolean IsShiftButton 
		{
				get
				{
						return this.m_isShiftButton;
				}
				set
				{
						this.m_isShiftButton = value;
				}
		}

		/// <summary>
		/// A base cell is never disabled, so the Highlighted setter stores whatever it is given
		/// unless a derived class overrides this.
		/// </summary>
		public virtual Boolean Disabled
		{
				get
				{
						return false;
				}
		}

		public virtual Boolean ContainsChildren
		{
				get
				{
						return false;
				}
		}

		/// <summary>
		/// Number of grid units the cell spans vertically. Height multiplies by it and
		/// HeaderRectangle divides by it, so it must not be zero.
		/// </summary>
		public virtual int NCellUnitsHigh
		{
				get 
				{ 
						return 1; 
				}
		}

		/// <summary>
		/// Height of a single-line editor row: the default font height plus 6 pixels, for example
		/// 19 for a 13-pixel font.
		/// </summary>
		public static int EditHeight
		{
				get
				{
						return SystemFonts.DefaultFont.Height + 6;
				}
		}

		/// <summary>
		/// The data area below the edit row is three default-font lines tall, for example 39 for a
		/// 13-pixel font.
		/// </summary>
		public static int DataHeight
		{
				get
				{
						return SystemFonts.DefaultFont.Height * 3;
				}
		}

		/// <summary>
		/// Cell height is gap, edit row, gap, then data area. With a 13-pixel font that is 2 + 19 +
		/// 2 + 39 = 62, with no trailing gap.
		/// </summary>
		public static int CellHeight
		{
				get
				{
						return Gap + EditHeight + Gap + DataHeight;
				}
		}

		/// <summary>
		/// TemplateHid viewed as a NodeControl here, and as a ControlProgrammable below. Each is
		/// null when there is no template or the template is of another type.
		/// </summary>
		protected NodeControl TemplateNodeControl
		{
				get
				{
						return this.TemplateHid as NodeControl;
				}
		}

		protected ControlProgrammable TemplateControlProgrammable
		{
				get
				{
						return this.TemplateHid as ControlProgrammable;
				}
		}

		/// <summary>
		/// Never null: a missing template and an empty template name both give String.Empty.
		/// </summary>
		protected String TemplateName
		{
				get
				{
						if (this.TemplateNodeControl == null || String.IsNullOrEmpty(this.TemplateNodeControl.Name))
								return String.Empty;
						else
								return this.TemplateNodeControl.Name;
				}
		}

		/// <summary>
		/// True only when this cell has a control and that control's role is Fallback.
		/// </summary>
		protected Boolean ControlRoleFallback
		{
				get
				{
						return 
								this.CellControl != null &&
								PersistRole.EnumRoleType.Fallback == this.CellControl.RoleType;
				}
		}

		/// <summary>
		/// True when the current shift names a fallback shift other than itself. An empty Guid or a
		/// self-reference means there is no fallback.
		/// </summary>
		protected Boolean UIShiftFallsBack
		{
				get
				{
						return 
								this.ShiftState != null && 
								this.ShiftState.Fallback != Guid.Empty &&
								this.ShiftState.Fallback != this.ShiftState.Guid;
				}
		}

		#endregion

		#region Colours

		protected virtual Brush CellBackground
		{
				get
				{
						return UIColors.CellBackground;
				}
		}

		/// <summary>
		/// Highlight brush for this cell, starting as the shared CellHighlight brush.
		/// HighlightRectangle resets it to that brush if filling with a replacement throws.
		/// </summary>
		private Brush highlightBrush = UIColors.CellHighlight;

		public Brush HighlightBrush
		{
				get
				{
						return this.highlightBrush;
				}
				set
				{
						this.highlightBrush = value;
				}
		}

		#endregion

		#region Painting

		/// <summary>
		/// Hook for drawing cell content. Paint calls it with both flags false after the background
		/// has been filled; the base draws nothing.
		/// </summary>
		protected virtual void PaintHot(Graphics graphics, Rectangle rectangle, Boolean hot, Boolean hotButton)
		{
		}

		//Null objects of this class are used when a display equires empty space or controls that are not found in the SD XML
		public CellBase()
		{
		}

		/// <summary>
		/// Paints through a GraphicsPage wrapper and draws nothing when StartPaint returns false.
		/// Exceptions raised while painting are caught and dropped, so a cell that fails to draw
		/// keeps whatever was painted so far and the caller's paint loop is not interrupted.
		/// </summary>
		public void Paint(Graphics graphics, Rectangle rectangle)
		{
				GraphicsPage graphicsPage = new GraphicsPage(graphics, rectangle);

				try
				{
						if (graphicsPage.StartPaint())
						{
								this.FillRectangle(graphicsPage.graphics, graphicsPage.rectangle);
								this.PaintHot(graphicsPage.graphics, graphicsPage.rectangle, false, false);

								// When the cell is selected but not highlighted and the menu
								// button was last drawn, the last hot region is replayed through
								// HotTrack with hot set, so a repaint keeps the menu button
								// visible.
								if (this.Selected && !this.Highlighted && this.menuButtonDisplayed)
										this.HotTrack(graphicsPage.graphics, graphicsPage.rectangle, this.LastRegion, true);

								graphicsPage.FinishPaint();
						}
				}
				catch (Exception)
				{
				}
		}

		/// <summary>
		/// Set by DrawMenuButton when the button is drawn, and cleared when the button is erased on
		/// an unhighlighted cell. Paint reads it to decide whether to replay the hot region.
		/// </summary>
		private Boolean menuButtonDisplayed = false;
		/// <summary>
		/// No region of a base cell responds to hits.
		/// </summary>
		public virtual Boolean HitTest(Rectangle rectangle, IHitTestCells hitTestCells)
		{
				return false;
		}

		private Boolean m_selected = false;

		public virtual void Clicked(int positionX, int positionY, Rectangle cellRectangle, Rectangle hitRectangle, Control parent, MouseEventArgs e, int token)
		{
		}

		/// <summary>
		/// The base only records the token so that Paint can repeat it later. An override that does
		/// not call this leaves LastRegion unchanged for that replay.
		/// </summary>
		public virtual void HotTrack(Graphics graphics, Rectangle rectangle, int token, Boolean hot)
		{
				this.LastRegion = token;
		}

		#endregion

		#region Properties/References

		/// <summary>
		/// Takes the index from the assigned control first, then from the template, and returns -1
		/// when the cell has neither.
		/// </summary>
		public virtual int Index
		{
				get
				{
						if (this.CellControl != null)
								return this.CellControl.Index;
						else if (this.TemplateNodeControl != null)
								return this.TemplateNodeControl.Index;
						else
								return -1;
				}
		}

		/// <summary>
		/// Uses the same order as Index; 0 marks a cell with neither a control nor a template.
		/// </summary>
		public virtual uint Hid
		{
				get
				{
						if (this.CellControl != null)
								return this.CellControl.Hid;
						else if (this.TemplateHid != null)
								return this.TemplateHid.Hid;
						else
								return 0;
				}
		}

		/// <summary>
		/// Assigns every shared reference in one call. Parent and HidControl are not among them,
		/// although the edit code and dialogs use Parent.
		/// </summary>
		public virtual void SetReferences(Profile profile, ControlList controlList, CommandList commandList, ShiftList shiftList, Shift shift, BaseHid templateHid, ControlProgrammable thisControl, Notifications notify)
		{
				this.Profile = profile;
				this.ControlList = controlList;
				this.TemplateHid = templateHid;
				this.ShiftList = shiftList;
				this.ShiftState = shift;
				this.CellControl = thisControl;
				this.CommandList = commandList;
				this.Notifications = notify;
		}

		#endregion

		#region Drawing Helpers

		private Rectangle controlRectangle;

		/// <summary>
		/// Paints once when the cell becomes highlighted and does nothing if it already is.
		/// Selection is cleared first so that Paint does not replay the hot region. The height
		/// comes from the cell's own Height minus one, for example 62 for one unit of a 62-pixel
		/// grid cell, not from the rectangle passed in.
		/// </summary>
		public virtual void PaintHighlighted(Graphics graphics, Rectangle rectangle)
		{
				if (!this.Highlighted)
				{
						this.m_selected = false;
						this.Highlighted = true;
						Rectangle r = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, this.Height - 1);
						this.Paint(graphics, r);
				}
		}

		/// <summary>
		/// The highlight is cleared before painting but the selection only afterwards, so this
		/// Paint can still replay the hot region of a selected cell whose menu button is shown.
		/// </summary>
		public virtual void PaintUNHighlighted(Graphics graphics, Rectangle rectangle)
		{
				this.Highlighted = false;
				this.Paint(graphics, rectangle);
				this.m_selected = false;
		}

		/// <summary>
		/// If filling with the current brush throws, the brush is reset to the shared CellHighlight
		/// and the fill is tried once more; a second failure is ignored.
		/// </summary>
		protected void HighlightRectangle(Graphics graphics, Rectangle rectangle)
		{
				try
				{
						graphics.FillRectangle(this.HighlightBrush, rectangle);
				}
				catch (Exception e)
				{
						HighlightBrush = UIColors.CellHighlight;
						try
						{
								graphics.FillRectangle(this.HighlightBrush, rectangle);
						}
						catch (Exception x)
						{
						}
				}
		}

		/// <summary>
		/// A base cell stands for one control, so it contains only its own Hid; with no control and
		/// no template that Hid is 0.
		/// </summary>
		public virtual Boolean ContainsHid(uint hid)
		{
				return this.Hid == hid;
		}

		/// <summary>
		/// Stores the control when the Hid matches this cell's, or when hid is 0. A call with 0
		/// therefore sets the reference on any cell it reaches.
		/// </summary>
		public virtual void SetCellControlReference(uint hid, HidControl control)
		{
				if (hid == this.Hid)
						this.HidControl = control;
				if (hid == 0)
						this.HidControl = control;
		}

		/// <summary>
		/// Pixel height is the grid's cell height plus a one-pixel line per unit. With
		/// Grid.CellHeight at 62, a two-unit cell is (62 + 1) * 2 = 126.
		/// </summary>
		public int Height
		{
				get
				{
						return (Grid.CellHeight + 1) * this.NCellUnitsHigh;
				}
		}

		#endregion

		#region Seeding

		public virtual void MarkAsShiftButton()
		{
		}

		/// <summary>
		/// Reads the command Guid programmed for a band value from CellControl's role programming,
		/// so CellControl must be set. AssignedCommand then resolves that Guid through
		/// ProfileOperations.
		/// </summary>
		protected Guid AssignedGuid(uint bandValue)
		{
				return this.CellControl.RoleProgramming.Command(bandValue);
		}

		protected Command AssignedCommand(uint bandValue)
		{
				return ProfileOperations.FindCommand(this.AssignedGuid(bandValue));
		}
		#endregion

		#region Roles

		protected Boolean MouseXTaken
		{
				get
				{
						return this.MouseAxisTaken(PersistRole.EnumRoleType.MouseX);
				}
		}

		protected Boolean MouseYTaken
		{
				get
				{
						return this.MouseAxisTaken(PersistRole.EnumRoleType.MouseY);
				}
		}

		/// <summary>
		/// Checks whether giving this control a mouse-axis role would clash with another shift
		/// state. The role is set tentatively, fallbacks are recomputed and the clash is tested.
		/// The original role is then put back and fallbacks are recomputed again, so the shift list
		/// ends as it started. Any role other than MouseX or MouseY returns false without touching
		/// CellControl.
		/// </summary>
		protected Boolean MouseAxisTaken(PersistRole.EnumRoleType mouseAxis)
		{
				Boolean taken = false;
				if (mouseAxis == PersistRole.EnumRoleType.MouseX || mouseAxis == PersistRole.EnumRoleType.MouseY)
				{
						PersistRole.EnumRoleType currentRole = this.CellControl.RoleType;

						this.CellControl.RoleType = mouseAxis;
						ShiftList.UpdateFallbacks(this.ShiftList);
						taken = ProfileOperations.ShiftStateClash(this.ShiftList);
						this.CellControl.RoleType = currentRole;
						ShiftList.UpdateFallbacks(this.ShiftList);
				}
				return taken;
		}

		/// <summary>
		/// Runs the same probe as MouseAxisTaken for the whole-mouse role, with the same restore
		/// order. CellControl and ShiftList must be set.
		/// </summary>
		protected Boolean MouseTaken
		{
				get
				{
						//we need to know where we are in the process before any role operations occur
						Boolean taken = false;

						PersistRole.EnumRoleType currentRole = this.CellControl.RoleType;

						this.CellControl.RoleType = PersistRole.EnumRoleType.Mouse;
						ShiftList.UpdateFallbacks(this.ShiftList);
						taken = ProfileOperations.ShiftStateClash(this.ShiftList);

						this.CellControl.RoleType = currentRole;
						ShiftList.UpdateFallbacks(this.ShiftList);

						return taken;
				}
		}

		/// <summary>
		/// Briefly marks the control as Fallback and asks the shift list which control it would
		/// then fall back to, restoring the role afterwards. Fallbacks are not recomputed here.
		/// Returns null when ShiftList or ShiftState is missing.
		/// </summary>
		protected ControlProgrammable HypotheticalRoleFallbackControl(ControlProgrammable control)
		{
				ControlProgrammable roleFallbackControl = null;
				//we need to know where we are in the process before any role operations occur

				PersistRole.EnumRoleType currentRole = control.RoleType;

				control.RoleType = PersistRole.EnumRoleType.Fallback;
				if (this.ShiftList != null && this.ShiftState != null)
						roleFallbackControl = this.ShiftList.RoleFallbackControl(this.ShiftState, control);

				control.RoleType = currentRole;

				return roleFallbackControl;
		}

		/// <summary>
		/// Looks at the role of that hypothetical fallback control. For a mouse or mouse-axis role,
		/// the matching Taken probe decides the clash; any other role, or no fallback control,
		/// gives false. The probes change and test this cell's CellControl, not the fallback
		/// control.
		/// </summary>
		protected Boolean RoleFallbackWouldClashWithMiceAxis(ControlProgrammable control)
		{
				Boolean clash = false;
				control = HypotheticalRoleFallbackControl(control);
				if (control != null)
				{
						switch (control.RoleType)
						{
								case PersistRole.EnumRoleType.Mouse:
										if (this.MouseTaken) clash = true;
										break;
								case PersistRole.EnumRoleType.MouseX:
										if (this.MouseXTaken) clash = true;
										break;
								case PersistRole.EnumRoleType.MouseY:
										if (this.MouseYTaken) clash = true;
										break;
						}
				}
				return clash;
		}

		/// <summary>
		/// True only for the Fallback role while the current shift has a fallback shift other than
		/// itself. The envelope overload below applies the same test.
		/// </summary>
		protected Boolean IsFallingBack(PersistRole.EnumRoleType role)
		{
				return
						role == PersistRole.EnumRoleType.Fallback &&
						this.ShiftState != null &&
						this.ShiftState.Fallback != Guid.Empty &&
						this.ShiftState.Fallback != this.ShiftState.Guid;
		}

		protected Boolean IsFallingBack(PersistEnvelopes.EnumEnvelopeType envelope)
		{
				return
						envelope == PersistEnvelopes.EnumEnvelopeType.Fallback &&
						this.ShiftState != null &&
						this.ShiftState.Fallback != Guid.Empty &&
						this.ShiftState.Fallback != this.ShiftState.Guid;
		}

		#endregion

		#region Paint Helpers

		protected void FillRectangle(Graphics graphics, Rectangle rectangle)
		{
				graphics.FillRectangle(this.CellBackground, rectangle);
		}

		/// <summary>
		/// Places the menu button in the top-right corner. For a 200-pixel-wide cell and a 16-pixel
		/// icon, X moves by 200 - 16 - 2 - 2 = 180 and Y by 2, and the box is 17 by 17 so its
		/// outline fits around the icon.
		/// </summary>
		protected static Rectangle MenuButtonRectangle(Rectangle rectangle)
		{
				rectangle.X += rectangle.Width - CellBase.MenuButtonIcon.Width - Gap - Gap;
				rectangle.Y += Gap;
				rectangle.Width = CellBase.MenuButtonIcon.Width + 1;
				rectangle.Height = CellBase.MenuButtonIcon.Height + 1;
				return rectangle;
		}

		/// <summary>
		/// When hot, draws the button with an outline in the background colour and records that it
		/// is shown. Otherwise the area is cleared: a highlighted cell repaints the highlight there
		/// and keeps the shown flag, while an unhighlighted one clears the flag.
		/// </summary>
		protected void DrawMenuButton(Graphics graphics, Rectangle rectangle, Brush cellBackground, Boolean hotButton, Boolean hot)
		{
				if (hot)
				{
						using (Pen background = new Pen(cellBackground))
								DrawButton(graphics, rectangle, CellBase.MenuButtonIcon, hotButton, background);
						this.menuButtonDisplayed = true;
				}
				else
				{
						graphics.FillRectangle(cellBackground, rectangle);
						if (this.Highlighted)
								this.HighlightRectangle(graphics, rectangle);
						else
								this.menuButtonDisplayed = false;
				}
		}

		/// <summary>
		/// Puts the fallback icon in the bottom-right corner, Gap pixels in. In a 200 by 62 cell at
		/// the origin with a 16-pixel icon, it lands at (182, 44).
		/// </summary>
		protected static void DrawFallbackIcon(Graphics graphics, Rectangle rectangle)
		{
				rectangle.X += rectangle.Width - CellBase.FallbackIcon.Width - Gap;
				rectangle.Width = CellBase.FallbackIcon.Width;
				rectangle.Y += rectangle.Height - CellBase.FallbackIcon.Height - Gap;
				rectangle.Height = CellBase.FallbackIcon.Height;
				graphics.DrawIconUnstretched(CellBase.FallbackIcon, rectangle);
		}

		#endregion

		/// <summary>
		/// Forwards a data change from any non-null sender to Notifications; a null sender is
		/// dropped.
		/// </summary>
		protected internal void OnDataChanged(Object sender, EventArgs e)
		{
				if (sender == null)
						return;

				this.Notifications.CallDataChanged(sender);
		}

		#region Assignment Rectangles

		/// <summary>
		/// The description row runs from Gap inside the left edge to Gap before the menu button and
		/// is one edit row tall. In the 200-pixel example its width is 180 - 2 - 2 = 176.
		/// </summary>
		public virtual Rectangle AssignmentDescriptionRectangle(Rectangle rectangle)
		{
				Rectangle menuButtonRectangle = CellBase.MenuButtonRectangle(rectangle);

				rectangle.X += Gap;
				rectangle.Y += Gap;
				rectangle.Height = CellBase.EditHeight;
				rectangle.Width = menuButtonRectangle.X - rectangle.X - Gap;

				return rectangle;
		}

		/// <summary>
		/// The data area starts below the first gap, the edit row and the second gap, and keeps the
		/// full width; with a 13-pixel font it starts 23 pixels down.
		/// </summary>
		public virtual Rectangle AssignmentDataRectangle(Rectangle rectangle)
		{
				rectangle.Y += Gap + CellBase.EditHeight + Gap;
				rectangle.Height = CellBase.DataHeight;

				return rectangle;
		}

		/// <summary>
		/// The header is the first unit of a multi-unit cell. A 126-pixel rectangle over two units
		/// yields 63, using integer division.
		/// </summary>
		public virtual Rectangle HeaderRectangle(Rectangle rectangle)
		{
				rectangle.Height /= this.NCellUnitsHigh;
				return rectangle;
		}

		#endregion

		#region Edit Utilities

		/// <summary>
		/// Each public overload passes exactly one kind of target to the private worker, which tags
		/// every menu item with it.
		/// </summary>
		protected static void AddCommandsFrom(CommandList commandList, Guid commandId, ref List<ToolStripMenuItem> list, EventHandler eventHandler, Band bandData)
		{
				CellBase.AddCommandsFrom(commandList, commandId, ref list, eventHandler, bandData, null, null, null, null, null);
		}

		protected static void AddCommandsFrom(CommandList commandList, Guid commandId, ref List<ToolStripMenuItem> list, EventHandler eventHandler, ControlButton buttonData)
		{
				CellBase.AddCommandsFrom(commandList, commandId, ref list, eventHandler, null, buttonData, null, null, null, null);
		}

		/// <summary>
		/// Up and Down go into separate parameters so that the item tag records the direction; any
		/// other direction adds nothing.
		/// </summary>
		protected static void AddCommandsFrom(CommandList commandList, Guid commandId, ref List<ToolStripMenuItem> list, EventHandler eventHandler, Directional directional, Direction direction)
		{
				switch (direction)
				{
						case Direction.Up:
								CellBase.AddCommandsFrom(commandList, commandId, ref list, eventHandler, null, null, directional, null, null, null);
								break;
						case Direction.Down:
								CellBase.AddCommandsFrom(commandList, commandId, ref list, eventHandler, null, null, null, directional, null, null);
								break;
				}
		}

		protected static void AddCommandsFrom(CommandList commandList, Guid commandId, ref List<ToolStripMenuItem> list, EventHandler eventHandler, Bands copyFromBands, Band bandData)
		{
				CellBase.AddCommandsFrom(commandList, commandId, ref list, eventHandler, null, null, null, null, copyFromBands, bandData);
		}

		/// <summary>
		/// Appends one item per CommandAction in commandlist and creates the list on the first one.
		/// An item is skipped when the list already holds an item whose tagged command has the same
		/// Guid, so two calls on one list merge without duplicates. The tag follows the single
		/// non-null target, with later checks overriding earlier ones.
		/// </summary>
		private static void AddCommandsFrom(CommandList commandlist, Guid commandId, ref List<ToolStripMenuItem> list, EventHandler eventHandler, Band band, ControlButton buttonData, Directional directionalUp, Directional directionalDown, Bands copyFromBands, Band copyFromBand)
		{
				if (commandlist != null)
						foreach (SaiNode.Base child in commandlist)
						{
								CommandAction commandAction = child as CommandAction;
								if (commandAction != null)
								{
										if (list == null)
												list = new List<ToolStripMenuItem>();
										Boolean add = true;

										foreach (ToolStripMenuItem toolStripMenuItem in list)
										{
												MenuItemAssignCommandEventArgs itemArgs = toolStripMenuItem.Tag as MenuItemAssignCommandEventArgs;
												if (itemArgs != null)
												{
														Command command = itemArgs.CommandAction;
														if (commandlist != null && command.Guid == commandAction.Guid)
														{
																add = false;
																break;
														}
												}
										}
										if (add)
										{
												ToolStripMenuItem menuItem = new ToolStripMenuItem();
												menuItem.Text = commandAction.Name;
												if (band != null)
														menuItem.Tag = new MenuItemAssignCommandEventArgs(band, commandAction);

												if (buttonData != null)
														menuItem.Tag = new MenuItemAssignCommandEventArgs(buttonData, commandAction);

												if (directionalUp != null)
														menuItem.Tag = new MenuItemAssignCommandEventArgs(directionalUp, Direction.Up, commandAction);

												if (directionalDown != null)
														menuItem.Tag = new MenuItemAssignCommandEventArgs(directionalDown, Direction.Down, commandAction);

												if (copyFromBands != null)
														menuItem.Tag = new MenuItemAssignCommandEventArgs(copyFromBands, copyFromBand, commandAction);

												menuItem.Click += eventHandler;
												// Puts a check mark on the command currently
												// assigned to the target.
												if (commandAction.Guid == commandId)
														menuItem.CheckState = CheckState.Checked;
												list.Add(menuItem);
										}
								}
						}
		}

		/// <summary>
		/// Each public EditCommand overload fills one target slot of the private EditCommand; a
		/// Direction other than Up or Down starts no edit.
		/// </summary>
		protected void EditCommand(CommandAction command, Rectangle editRectangle, Band band, EditFlags edit)
		{
				this.EditCommand(command, editRectangle, band, null, null, null, edit);
		}

		protected void EditCommand(CommandAction command, Rectangle editRectangle, ControlButton buttonData, EditFlags edit)
		{
				this.EditCommand(command, editRectangle, null, buttonData, null, null, edit);
		}

		protected void EditCommand(CommandAction command, Rectangle editRectangle, Directional directional, Direction direction, EditFlags edit)
		{
				switch (direction)
				{
						case Direction.Up:
								this.EditCommand(command, editRectangle, null, null, directional, null, edit);
								break;
						case Direction.Down:
								this.EditCommand(command, editRectangle, null, null, null, directional, edit);
								break;
				}
		}

		/// <summary>
		/// Bit flags for EditCommand: Command asks for the command editor, Name asks for the name
		/// editor, and CommandAndName (0x06) asks for both.
		/// </summary>
		[Flags]
		protected enum EditFlags
		{
				None			= 0x00,
				Command			= 0x02,
				Name			= 0x04,
				CommandAndName = Command | Name
		};

		/// <summary>
		/// The existing command whose name editor should open once the in-place command editor
		/// finishes. EditCommand sets it and EditCommand_EditName clears it.
		/// </summary>
		private CommandAction editingCommand;

		/// <summary>
		/// Edits a command for one target. A seed command is first copied into the profile, the
		/// copy is edited, and a name edit is forced. A null command means a new one is created.
		/// Commands that CommandOperations treats as simple are edited in place over editRectangle;
		/// any other command goes to the modal ActionCommandDialog.
		/// </summary>
		private void EditCommand(CommandAction command, Rectangle editRectangle, Band band, ControlButton buttonData, Directional directionalUp, Directional directionalDown, EditFlags edit)
		{
				// we will edit a clone, then assign it back when the user clicks on OK to commit the edits
				CommandAction commandClone = null;
				Boolean commandToBeCreated = false;
				Boolean commandIsSeedCommandSoMakeACloneAndUseIt = false;

				Boolean editCommandName  = ((edit & EditFlags.Name) == EditFlags.Name);
				Boolean editCommand = ((edit & EditFlags.Command) == EditFlags.Command);

				// If the copy comes back with the seed's own Guid, no copy was made and the edit
				// is abandoned.
				if (CellBase.IsSeedCommand(command))
				{
						CommandAction newCommand = ProcessSeedCommand(command);
						if (newCommand.Guid == command.Guid)
								return;
						else
						{
								command = newCommand;
								commandIsSeedCommandSoMakeACloneAndUseIt = true;
								editCommandName = true;
						}
				}

				// commandToBeCreated later decides which role the control gets and which finish
				// handler runs.
				if (command == null)
				{
						commandClone = CommandAction.CreateNode(null);
						commandToBeCreated = true;
				}
				else
						commandClone = command.Clone(null) as CommandAction;

				if (CommandOperations.IsSimpleCommand(commandClone))
				{
						InplaceEditSimpleCommand inlineEditCommand = null;

						if (band != null)
						{
								// The editor receives the original command and the target; the
								// clone is handed over further down as the command to edit.
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, command, band, this.Notifications);
								// For a seed copy, the target is repointed at the clone's Guid so
								// that it refers to the edited copy rather than the seed.
								if (commandIsSeedCommandSoMakeACloneAndUseIt)
										band.Command = commandClone.Guid;
						}
						if (buttonData != null)
						{
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, command, buttonData, this.Notifications);
								// Creating a command for a button also sets the control's role to
								// Programmed; for a direction the role becomes Directional.
								if (commandToBeCreated)
										CellControl.RoleType = PersistRole.EnumRoleType.Programmed;
								if (commandIsSeedCommandSoMakeACloneAndUseIt)
										buttonData.AssignCommand(commandClone.Guid, true);
						}
						if (directionalUp != null)
						{
								// The boolean selects the up (true) or down (false) side of the
								// directional target.
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, command, directionalUp, true, this.Notifications);
								if (commandToBeCreated)
										CellControl.RoleType = PersistRole.EnumRoleType.Directional;
								if (commandIsSeedCommandSoMakeACloneAndUseIt)
										directionalUp.Up = commandClone.Guid;
						}
						if (directionalDown != null)
						{
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, command, directionalDown, false, this.Notifications);
								if (commandToBeCreated)
										CellControl.RoleType = PersistRole.EnumRoleType.Directional;
								if (commandIsSeedCommandSoMakeACloneAndUseIt)
										directionalDown.Down = commandClone.Guid;
						}
						// No target was given, so there is nothing to edit.
						if (inlineEditCommand == null)
								return;

						// A change is announced, with a null sender, before the editor opens.
						this.Notifications.DataChanged(null);

						if (editCommand)
						{
								// Make this control the last one to be paint and therefore visible in the z-order
								inlineEditCommand.Visible = false;
								// Any open in-place editor is closed before this one is
								// registered. The editor stays hidden until its bounds and command
								// have been set.
								this.Parent.Controls.Add(inlineEditCommand);
								InplaceEditManager.Instance.Close(false);
								InplaceEditManager.Instance.Register(inlineEditCommand);

								inlineEditCommand.BackColor = SystemColors.Window;
								inlineEditCommand.CellHeight = Grid.CellHeight;
								inlineEditCommand.Location = new Point(editRectangle.X, editRectangle.Y);
								inlineEditCommand.Width = editRectangle.Width;
								inlineEditCommand.Height = editRectangle.Height;

								// The editor works on the clone; for a seed command, that clone is
								// taken from the profile copy, not from the seed.
								inlineEditCommand.Command = commandClone;
								inlineEditCommand.EditRectangle = new Rectangle(inlineEditCommand.Location, inlineEditCommand.Size);
								// A new command chains to EditCommand_InplaceFinished, which names
								// it. An existing command that also needs a name edit chains to
								// EditCommand_EditName, which reads editingCommand.
								if (commandToBeCreated)
										inlineEditCommand.InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>(EditCommand_InplaceFinished);
								else if (editCommandName)
								{
										inlineEditCommand.InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>(EditCommand_EditName);
										this.editingCommand = command;
								}
								inlineEditCommand.Visible = true;
								inlineEditCommand.Select();
								inlineEditCommand.Focus();
						}
						else if (editCommandName)
								this.EditCommandName(command, editRectangle);
				}
				else
				{
						// Dialog path for commands that are not simple. An empty name is replaced
						// with the next free Untitled name and remembered. After OK, that name is
						// restored if the dialog left the name empty, with a fresh name as the
						// last resort, and a change notification follows. The dialog is disposed
						// whether or not it was confirmed.
						ActionCommandDialog dialog = new ActionCommandDialog();
						dialog.Command = command;
						if (String.IsNullOrEmpty(command.Name))
								command.Name = NextNewCommandName(this.CommandList);
						String oldName = String.Empty;
						if (command != null)
								oldName = command.Name;

						// Because the name was filled in above, this is false unless
						// NextNewCommandName returned an empty string.
						dialog.NameFocus = String.IsNullOrEmpty(command.Name);

						if (dialog.ShowDialog(this.Parent) == DialogResult.OK)
						{
								command = dialog.Command;
								if (!String.IsNullOrEmpty(oldName) && String.IsNullOrEmpty(command.Name))
										command.Name = oldName;
								if (String.IsNullOrEmpty(command.Name))
										command.Name = NextNewCommandName(this.CommandList);

								this.Notifications.CallDataChanged(command);
						
						}
						dialog.Dispose();
				}
		}

		/// <summary>
		/// Runs when the in-place editor for a new command closes. On OK, the command gets an
		/// Untitled name if it has none, and the name editor opens in the description row computed
		/// from the editor's rectangle. A cancel, or a sender of another type, does nothing.
		/// </summary>
		void EditCommand_InplaceFinished(Object sender, SaiEdit.Utils.InplaceEditFinishedEventArgs e)
		{
				if (sender == null)
						return;
				if (e == null)
						return;
				if (e.Oked)
				{
						InplaceEditSimpleCommand inplaceEditSimpleCommand = sender as InplaceEditSimpleCommand;
						if (inplaceEditSimpleCommand == null)
								return;

						Command cmnd = inplaceEditSimpleCommand.Command;
						Rectangle nameRectangle = this.AssignmentDescriptionRectangle(inplaceEditSimpleCommand.EditRectangle);
						if (String.IsNullOrEmpty(cmnd.Name))
								cmnd.Name = NextNewCommandName(this.CommandList);
						EditCommandName(cmnd, nameRectangle);
				}
		}

		/// <summary>
		/// On OK, opens the name editor for the command saved in editingCommand. The field is
		/// cleared on every exit after the null checks, so a later finish cannot reuse it.
		/// </summary>
		void EditCommand_EditName(Object sender, SaiEdit.Utils.InplaceEditFinishedEventArgs e)
		{
				if (sender == null)
						return;
				if (e == null)
						return;
				if (e.Oked && editingCommand != null)
				{
						InplaceEditSimpleCommand inplaceEditSimpleCommand = sender as InplaceEditSimpleCommand;
						if (inplaceEditSimpleCommand == null)
								return;

						Rectangle nameRectangle = this.AssignmentDescriptionRectangle(inplaceEditSimpleCommand.EditRectangle);
						EditCommandName(editingCommand, nameRectangle);
				}
				editingCommand = null;
		}

		/// <summary>
		/// Returns the localized Untitled text if no command has that name, otherwise the first
		/// free "Untitled n" counting from 1. For example, with "Untitled" and "Untitled 1" taken,
		/// the result is "Untitled 2". Names compare case-sensitively, every child of commandList
		/// is cast to Command, and commandList must not be null.
		/// </summary>
		public static String NextNewCommandName(CommandList commandList)
		{
				String name = String.Empty;
				for (int i = 0; i < Int32.MaxValue; i++)
				{
						if (i == 0)
								name = Localize.Untitled;
						else
								name = Localize.Untitled + " " + i.ToString();
						foreach (Command testCommand in commandList)
						{
								if (testCommand.Name == name)
								{
										name = String.Empty;
										break;
								}
						}
						if (!String.IsNullOrEmpty(name))
								break;
				}
				return name;
		}

		/// <summary>
		/// Opens the single-line name editor over editRectangle for a non-null command, closing any
		/// other in-place editor first. The text starts fully selected, and the editor takes mouse
		/// capture.
		/// </summary>
		private void EditCommandName(Command command, Rectangle editRectangle)
		{
				if (command != null)
				{
						InplaceEditManager.Instance.Close(false);
						InplaceEditCommandName inplaceEditCommandName = new InplaceEditCommandName(this.Notifications);
						InplaceEditManager.Instance.Register(inplaceEditCommandName);
						inplaceEditCommandName.Visible = false;
						this.Parent.Controls.Add(inplaceEditCommandName);
						inplaceEditCommandName.Cmnd = command;
						inplaceEditCommandName.Location = editRectangle.Location;
						inplaceEditCommandName.Width = editRectangle.Width;
						inplaceEditCommandName.Height = editRectangle.Height;
						inplaceEditCommandName.Text = command.Name;
						inplaceEditCommandName.Visible = true;
						inplaceEditCommandName.SelectAll();
						inplaceEditCommandName.Focus();
						inplaceEditCommandName.Capture = true;
				}
		}
		#endregion

		#region IBandData Members

		/// <summary>
		/// Rebuilds this control's bands as a copy of CopyFromBands. The existing children of
		/// CopyToBands are detached, and the node itself is detached from its parent. A new Bands
		/// node is then created under CellControl with one Band per source child. Returns the new
		/// band that matches SelectedBand, or null when none matches.
		/// </summary>
		private Band CopyBands(Bands CopyToBands, Bands CopyFromBands, Band SelectedBand)
		{
				Band bandRet = null;


				if (CopyToBands != null)
				{
						// Children are gathered into a separate list first, so detaching them
						// happens after the enumeration of CopyToBands has finished.
						List<SaiNode.Base> testNodes = new List<SaiNode.Base>();

						foreach (SaiNode.Base child in CopyToBands)
						{
								if (child != null)
										testNodes.Add(child);
						}
						//Clean out the band children.
						foreach (SaiNode.Base child in testNodes)
						{
								if (child != null)
										child.Parent = null;
						}

						//make sure the bands is removed from the node the child node is attached to
						CopyToBands.Parent = null;
				}

				CopyToBands = Bands.CreateNode(this.CellControl);
				CopyToBands.Save = true;

				if (CopyToBands != null)
						for (int index = 0; index < CopyFromBands.NChildren; ++index)
						{
								Band bandAdd = Band.CreateNode(CopyToBands);
								Band band = CopyFromBands.GetChild(index) as Band;
								if (band != null)
								{
										bandAdd.Value = band.Value;
										bandAdd.Save = true;
										if (SelectedBand != null && band.Equals(SelectedBand))
												bandRet = bandAdd;
								}
						}
				return bandRet;
		}

		#endregion

		/// <summary>
		/// This method and the next is used by derived classes.  Its called when the user
		/// chooses the cell command from the menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnMenuItemFallbackClick(Object sender, EventArgs e)
		{
				// Switches the control to the Fallback role and reports the control as changed.
				CellControl.RoleType = PersistRole.EnumRoleType.Fallback;
				this.Notifications.CallDataChanged(CellControl);
		}

		/// <summary>
		/// This method and the next is used by derived classes.  Its called when the user
		/// chooses the cell command from the menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnMenuItemUnprogrammedClick(Object sender, EventArgs e)
		{
				CellControl.RoleType = PersistRole.EnumRoleType.Unprogrammed;
				this.Notifications.CallDataChanged(CellControl);
		}

		/// <summary>
		/// Opens the delete-unused-commands dialog only when a profile and a command list are set.
		/// The dialog is modal and is disposed once it closes.
		/// </summary>
		protected void DeleteUnusedCommandsClick(Object sender, EventArgs e)
		{
				if (this.Profile != null && this.CommandList != null)
				{
						DeleteUnusedCommandDlg dlg = new DeleteUnusedCommandDlg(this.Profile, this.CommandList, this.Notifications);
						dlg.ShowDialog(this.Parent);
						dlg.Dispose();
				}
		}

		/// <summary>
		/// Each non-null target in the tag starts an edit of a new command. A FallbackBands target
		/// first copies the fallback bands onto this control, then edits the copy of the chosen
		/// band and sets the role to Programmed.
		/// </summary>
		protected void OnMenuItemNewKeyPressesClick(Object sender, EventArgs e)
		{
				ToolStripItem item = sender as ToolStripItem;
				if (item != null)
				{
						// The tag is cast directly, so every item wired to this handler must carry
						// MenuItemEventArgs.
						MenuItemEventArgs menuItemEventArgs = (MenuItemEventArgs)item.Tag;
						Rectangle rectangle = menuItemEventArgs.WorkingRectangle;
						if (menuItemEventArgs.Band != null)
								this.EditCommand(null, rectangle, menuItemEventArgs.Band, EditFlags.Command);

						if (menuItemEventArgs.Control != null)
								this.EditCommand(null, rectangle, menuItemEventArgs.Control, EditFlags.Command);

						if (menuItemEventArgs.DirectionalUp != null)
								this.EditCommand(null, rectangle, menuItemEventArgs.DirectionalUp, Direction.Up, EditFlags.Command);

						if (menuItemEventArgs.DirectionalDown != null)
								this.EditCommand(null, rectangle, menuItemEventArgs.DirectionalDown, Direction.Down, EditFlags.Command);

						if (menuItemEventArgs.FallbackBands != null)
						{
								Band band = this.CopyBands(this.BandsData, menuItemEventArgs.FallbackBands, menuItemEventArgs.FallbackBand);
								if (band != null)
								{
										this.EditCommand(null, rectangle, band, EditFlags.Command);
										CellControl.RoleType = PersistRole.EnumRoleType.Programmed;
								}
						}
				}
		}

		/// <summary>
		/// Opens the in-place editor on a fresh macro command that holds one ActionBlock, with
		/// block type Joy and playback type D. The target is chosen as in the key-presses handler,
		/// and the editor is one grid cell tall. On OK, the finish handler names the new command.
		/// </summary>
		protected void OnMenuItemNewMacroClick(Object sender, EventArgs e)
		{
				ToolStripItem item = sender as ToolStripItem;
				if (item != null)
				{
						MenuItemEventArgs menuItemEventArgs = (MenuItemEventArgs)item.Tag;

						Rectangle rectangle = menuItemEventArgs.WorkingRectangle;
						InplaceEditSimpleCommand inlineEditCommand = null;
						CommandAction commandAction = CommandAction.CreateNode(null);
						ActionBlock block = ActionBlock.CreateNode(commandAction);
						block.BlockType = ActionBlock.EnumBlockType.Joy;
						block.PlaybackType = ActionBlock.EnumPlaybackType.D;

						if (menuItemEventArgs.Band != null)
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, null, menuItemEventArgs.Band, this.Notifications);

						if (menuItemEventArgs.Control != null)
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, null, menuItemEventArgs.Control, this.Notifications);

						if (menuItemEventArgs.DirectionalUp != null)
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, null, menuItemEventArgs.DirectionalUp, true, this.Notifications);

						if (menuItemEventArgs.DirectionalDown != null)
								inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, null, menuItemEventArgs.DirectionalDown, false, this.Notifications);

						if (menuItemEventArgs.FallbackBands != null)
						{
								Band band = this.CopyBands(this.BandsData, menuItemEventArgs.FallbackBands, menuItemEventArgs.FallbackBand);
								if (band != null)
								{
										inlineEditCommand = new InplaceEditSimpleCommand(this.CommandList, null, band, this.Notifications);
										CellControl.RoleType = PersistRole.EnumRoleType.Programmed;
								}
						}
						if (inlineEditCommand == null)
								return;

						InplaceEditManager.Instance.Close(false);
						InplaceEditManager.Instance.Register(inlineEditCommand);
						inlineEditCommand.Visible = false;
						this.Parent.Controls.Add(inlineEditCommand);
						inlineEditCommand.Location = new Point(rectangle.Left, rectangle.Top);
						inlineEditCommand.BackColor = SystemColors.Window;
						inlineEditCommand.Width = rectangle.Width;
						inlineEditCommand.Height = Grid.CellHeight;

						inlineEditCommand.Command = commandAction;
						inlineEditCommand.InplaceFinished += new EventHandler<SaiEdit.Utils.InplaceEditFinishedEventArgs>(this.EditCommand_InplaceFinished);
						inlineEditCommand.Visible = true;
						inlineEditCommand.Select();
						inlineEditCommand.Focus();
				}
		}

		/// <summary>
		/// Creates a command through the modal dialog, prefilled with the next free name. Only on
		/// OK is the command attached to CommandList and assigned to the tagged target; each change
		/// is notified, followed by notifications for the command and for the list.
		/// </summary>
		protected void OnMenuItemNewAdvancedClick(Object sender, EventArgs e)
		{
				ToolStripItem item = sender as ToolStripItem;
				if (item != null)
				{
						MenuItemEventArgs menuItemEventArgs = (MenuItemEventArgs)item.Tag;
						ActionCommandDialog dialog = new ActionCommandDialog(NextNewCommandName(this.CommandList));
						CommandAction command = CommandAction.CreateNode(null);
						dialog.Command = command;
						dialog.NameFocus = true;
						String oldName = String.Empty;
						if (command != null)
								oldName = command.Name;

						if (dialog.ShowDialog(this.Parent) == DialogResult.OK)
						{
								command = dialog.Command;
								// Restores the pre-dialog name if the dialog cleared it, then
								// falls back to a fresh Untitled name.
								if (!String.IsNullOrEmpty(oldName) && String.IsNullOrEmpty(dialog.Command.Name))
										dialog.Command.Name = oldName;
								if (String.IsNullOrEmpty(command.Name))
										command.Name = NextNewCommandName(this.CommandList);
								command.Parent = this.CommandList;

								if (menuItemEventArgs.Band != null)
								{
										menuItemEventArgs.Band.Command = command.Guid;
										this.Notifications.CallDataChanged(menuItemEventArgs.Band);
								}
								if (menuItemEventArgs.Control != null)
								{
										// Buttons take the command through AssignCommand, and the
										// change is reported on CellControl rather than on the
										// button.
										menuItemEventArgs.Control.AssignCommand(command.Guid, true);
										this.Notifications.CallDataChanged(this.CellControl);
								}
								if (menuItemEventArgs.DirectionalUp != null)
								{
										menuItemEventArgs.DirectionalUp.Up = command.Guid;
										this.Notifications.CallDataChanged(menuItemEventArgs.DirectionalUp);
								}
								if (menuItemEventArgs.DirectionalDown != null)
								{
										menuItemEventArgs.DirectionalDown.Down = command.Guid;
										this.Notifications.CallDataChanged(menuItemEventArgs.DirectionalDown);
								}
								if (menuItemEventArgs.FallbackBands != null)
								{
										Band band = this.CopyBands(this.BandsData, menuItemEventArgs.FallbackBands, menuItemEventArgs.FallbackBand);
										if (band != null)
										{
												band.Command = command.Guid;
												CellControl.RoleType = PersistRole.EnumRoleType.Programmed;
												this.Notifications.CallDataChanged(band);
										}
								}
								this.Notifications.CallDataChanged(command);
								this.Notifications.CallDataChanged(this.CommandList);
						}
						dialog.Dispose();
				}
		}

		/// <summary>
		/// Each GetStandardMenu overload picks which target the command items are tagged with; all
		/// of them use the private builder.
		/// </summary>
		protected ColouredMenuStrip GetStandardMenu(ColouredMenuStrip menu, Guid currentCommand, MenuItemEventArgs tagArgs, Boolean doingNothing, Band bandData)
		{
				return GetStandardMenu(menu, currentCommand, tagArgs, doingNothing, bandData, null, null, null, Direction.NONE);
		}

		protected ColouredMenuStrip GetStandardMenu(ColouredMenuStrip menu, Guid currentCommand, MenuItemEventArgs tagArgs, Boolean doingNothing, Band bandData, Bands bandsData)
		{
				return GetStandardMenu(menu, currentCommand, tagArgs, doingNothing, bandData, bandsData, null, null, Direction.NONE);
		}

		protected ColouredMenuStrip GetStandardMenu(ColouredMenuStrip menu, Guid currentCommand, MenuItemEventArgs tagArgs, Boolean doingNothing, ControlButton buttonData)
		{
				return GetStandardMenu(menu, currentCommand, tagArgs, doingNothing, null, null, buttonData, null, Direction.NONE);
		}

		protected ColouredMenuStrip GetStandardMenu(ColouredMenuStrip menu, Guid currentCommand, MenuItemEventArgs tagArgs, Boolean doingNothing, Directional directionData, Direction direction)
		{
				return GetStandardMenu(menu, currentCommand, tagArgs, doingNothing, null, null, null, directionData, direction);
		}

		/// <summary>
		/// Builds or extends a menu. A Default Commands submenu of seed commands comes first, then
		/// new key presses, new macro and new advanced, a separator, delete unused commands,
		/// another separator, do nothing, and finally this profile's commands. None of these are
		/// added when CommandList is null, and a menu passed in keeps its existing items ahead of
		/// the new ones.
		/// </summary>
		private ColouredMenuStrip GetStandardMenu(ColouredMenuStrip currentMenu, Guid currentCommand, MenuItemEventArgs tagArgs, Boolean doingNothing, Band bandData, Bands bandsData, ControlButton buttonData, Directional directionData, Direction direction)
		{
				ColouredMenuStrip menu = currentMenu;
				if (menu == null)
						menu = new ColouredMenuStrip();
				ToolStripMenuItem newPresses = new ToolStripMenuItem();
				newPresses.Text = Localize.CommandNewKeyPresses;
				newPresses.Click += new EventHandler(this.OnMenuItemNewKeyPressesClick);
				newPresses.Image = Localize.KeyCmd;
				newPresses.ImageTransparentColor = Color.Magenta;
				newPresses.Tag = tagArgs;

				ToolStripMenuItem newMacro = new ToolStripMenuItem();
				newMacro.Text = Localize.CommandNewMacro;
				newMacro.Click += new EventHandler(this.OnMenuItemNewMacroClick);
				newMacro.Image = Localize.MacroCmd;
				newMacro.ImageTransparentColor = Color.Magenta;
				newMacro.Tag = tagArgs;

				ToolStripMenuItem newAdvanced = new ToolStripMenuItem();
				newAdvanced.Text = Localize.CommandNewAdvanced;
				newAdvanced.Image = Localize.AdvCmd;
				newAdvanced.ImageTransparentColor = Color.Magenta;
				newAdvanced.Click += new EventHandler(this.OnMenuItemNewAdvancedClick);
				newAdvanced.Tag = tagArgs;

				ToolStripMenuItem menuItemDoNothing = new ToolStripMenuItem();
				menuItemDoNothing.Text = Localize.CommandSupress;
				menuItemDoNothing.Image = Localize.NoEntry;
				menuItemDoNothing.ImageTransparentColor = Color.Magenta;
				menuItemDoNothing.Tag = tagArgs;
				// Do nothing gets a check mark, and no click handler, when it is already in
				// effect.
				if (doingNothing)
						menuItemDoNothing.CheckState = CheckState.Checked;
				else
						menuItemDoNothing.Click += new EventHandler(this.OnMenuItemDoNothingClick);

				ToolStripMenuItem menuItemDeleteUnusedCommands = new ToolStripMenuItem();
				menuItemDeleteUnusedCommands.Text = Localize.DeleteUnusedCommands;
				menuItemDeleteUnusedCommands.Click += new EventHandler(DeleteUnusedCommandsClick);
				menuItemDeleteUnusedCommands.Image = Localize.DeleteBmp;
				menuItemDeleteUnusedCommands.ImageTransparentColor = Color.Magenta;

				if (this.CommandList != null)
				{
						List<ToolStripMenuItem> commandList = null;
						List<ToolStripMenuItem> seedCommandList = null;

						if (buttonData != null)
						{
								CellBase.AddCommandsFrom(this.CommandList, currentCommand, ref commandList, OnAssignCommandClick, buttonData);
								// Seed commands are gathered into their own list, so the duplicate
								// check never compares them with profile commands.
								CellBase.AddCommandsFrom(Seeds.Instance.CurSeed.CommandList, currentCommand, ref seedCommandList, OnAssignCommandClick, buttonData);
						}

						// A single band tags items with that band. A band together with its Bands
						// set tags them with the copy-from pair instead.
						if (bandData != null && bandsData == null)
						{
								CellBase.AddCommandsFrom(this.CommandList, currentCommand, ref commandList, OnAssignCommandClick, bandData);
								CellBase.AddCommandsFrom(Seeds.Instance.CurSeed.CommandList, currentCommand, ref seedCommandList, OnAssignCommandClick, bandData);
						}

						if (bandsData != null && bandData != null)
						{
								CellBase.AddCommandsFrom(this.CommandList, currentCommand, ref commandList, OnAssignCommandClick, bandsData, bandData);
								CellBase.AddCommandsFrom(Seeds.Instance.CurSeed.CommandList, currentCommand, ref seedCommandList, OnAssignCommandClick, bandsData, bandData);
						}

						if (directionData != null)
						{
								CellBase.AddCommandsFrom(this.CommandList, currentCommand, ref commandList, OnAssignCommandClick, directionData, direction);
								CellBase.AddCommandsFrom(Seeds.Instance.CurSeed.CommandList, currentCommand, ref seedCommandList, OnAssignCommandClick, directionData, direction);
						}

						if (seedCommandList != null && seedCommandList.Count > 0)
						{
								// Both command groups are sorted by item text with a
								// case-sensitive comparison under the current UI culture.
								seedCommandList.Sort((ToolStripMenuItem lhs, ToolStripMenuItem rhs) => { return String.Compare(lhs.Text, rhs.Text, false, System.Threading.Thread.CurrentThread.CurrentUICulture); });
								ToolStripMenuItem defaultCommandsItem = new ToolStripMenuItem();
								ColouredMenuStrip subMenu = new ColouredMenuStrip();
								defaultCommandsItem.Text = "Default Commands";
								defaultCommandsItem.DropDown = subMenu;
								foreach (ToolStripMenuItem toolStripMenuItem in seedCommandList)
										subMenu.Items.Add(toolStripMenuItem);
								seedCommandList.Clear();
								menu.Items.Add(defaultCommandsItem);
						}
						// Drops profile commands that are also seed commands, so such a command
						// appears only in the Default Commands submenu. Iterating over an array
						// copy allows removal from the list during the loop.
						if (commandList != null)
						{
								foreach (ToolStripMenuItem toolStripMenuItem in commandList.ToArray())
								{
										MenuItemAssignCommandEventArgs args = toolStripMenuItem.Tag as MenuItemAssignCommandEventArgs;
										if (args != null)
										{
												Guid commandToCheck = Guid.Empty;
												if (args.CommandAction != null )
														commandToCheck = args.CommandAction.Guid;
												if (commandToCheck != Guid.Empty && CellBase.IsSeedCommand(commandToCheck))
														commandList.Remove(toolStripMenuItem);
										}
								}
						}
						menu.Items.AddRange(new ToolStripItem[] { newPresses, newMacro, newAdvanced, new ToolStripSeparator(), menuItemDeleteUnusedCommands, new ToolStripSeparator(), menuItemDoNothing });
						if (commandList != null)
						{
								commandList.Sort((ToolStripMenuItem lhs, ToolStripMenuItem rhs) => { return String.Compare(lhs.Text, rhs.Text, false, System.Threading.Thread.CurrentThread.CurrentUICulture); });
								foreach (ToolStripMenuItem toolStripMenuItem in commandList)
										menu.Items.Add(toolStripMenuItem);
								commandList.Clear();
						}
				}
				menu.Focus();
				menu.AutoClose = true;
				return menu;
		}

		/// <summary>
		/// Clears the assignment on the tagged target by writing Guid.Empty and reports the change.
		/// For a FallbackBands target, the bands are copied first, the copied band is cleared, and
		/// the role becomes Programmed.
		/// </summary>
		protected void OnMenuItemDoNothingClick(Object sender, EventArgs e)
		{
				ToolStripItem item = sender as ToolStripItem;
				if (item != null)
				{
						MenuItemEventArgs menuItemEventArgs = (MenuItemEventArgs)item.Tag;
						if (menuItemEventArgs.Band != null)
						{
								menuItemEventArgs.Band.Command = Guid.Empty;
								this.Notifications.CallDataChanged(menuItemEventArgs.Band);
						}
						if (menuItemEventArgs.Control != null)
						{
								menuItemEventArgs.Control.AssignCommand(Guid.Empty, true);
								this.Notifications.CallDataChanged(this.CellControl);
						}
						if (menuItemEventArgs.DirectionalUp != null)
						{
								menuItemEventArgs.DirectionalUp.Up = Guid.Empty;
								this.Notifications.CallDataChanged(menuItemEventArgs.DirectionalUp);
						}
						if (menuItemEventArgs.DirectionalDown != null)
						{
								menuItemEventArgs.DirectionalDown.Down = Guid.Empty;
								this.Notifications.CallDataChanged(menuItemEventArgs.DirectionalDown);
						}
						if (menuItemEventArgs.FallbackBands != null)
						{
								Band band = this.CopyBands(this.BandsData, menuItemEventArgs.FallbackBands, menuItemEventArgs.FallbackBand);
								if (band != null)
								{
										band.Command = Guid.Empty;
										CellControl.RoleType = PersistRole.EnumRoleType.Programmed;
										this.Notifications.CallDataChanged(band);
								}
						}
				}
		}

		/// <summary>
		/// Assigns the tagged command's Guid to the target recorded in the item's tag and reports
		/// the change. Button assignments report CellControl rather than the button. Items whose
		/// tag is not MenuItemAssignCommandEventArgs are ignored.
		/// </summary>
		protected void OnAssignCommandClick(Object sender, EventArgs e)
		{
				ToolStripItem item = sender as ToolStripItem;
				if (item != null)
				{
						MenuItemAssignCommandEventArgs itemArgs = item.Tag as MenuItemAssignCommandEventArgs;
						if (itemArgs == null)
								return;

						if (itemArgs.BandData != null)
						{
								itemArgs.BandData.Command = itemArgs.CommandAction.Guid;
								this.Notifications.CallDataChanged(itemArgs.BandData);
						}
						if (itemArgs.CellControl != null)
						{
								itemArgs.CellControl.AssignCommand(itemArgs.CommandAction.Guid, true);
								this.Notifications.CallDataChanged(this.CellControl);
						}
						if (itemArgs.DirectionalUp != null)
						{
								itemArgs.DirectionalUp.Up = itemArgs.CommandAction.Guid;
								this.Notifications.CallDataChanged(itemArgs.DirectionalUp);
						}
						if (itemArgs.DirectionalDown != null)
						{
								itemArgs.DirectionalDown.Down = itemArgs.CommandAction.Guid;
								this.Notifications.CallDataChanged(itemArgs.DirectionalDown);
						}
						if (itemArgs.FallbackBands != null)
						{
								Band band = this.CopyBands(this.BandsData, itemArgs.FallbackBands, itemArgs.FallbackBand);
								if (band != null)
								{
										band.Command = itemArgs.CommandAction.Guid;
										CellControl.RoleType = PersistRole.EnumRoleType.Programmed;
										this.Notifications.CallDataChanged(band);
								}
						}
				}
		}
	}
}
