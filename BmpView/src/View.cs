/*
 * Shows a device as a bitmap with clickable, highlightable regions, next to a grid of cells
 * (DataView) and a shift-state combo box. Initialize must run first: it reads a schema config from
 * the caller's resources, loads the static and active images, builds one ActiveHighlight per
 * graphic, and creates the cell control that most later handlers use. InitData then feeds it
 * profile data. From the constructor on, the view listens to shared profile events until Close
 * unregisters them. Mouse movement, button presses, cell hover and live control values all set
 * highlights active or inactive and invalidate their rectangles, and the panel's Paint handler
 * redraws those rectangles from either image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SaiNode;
using SaiNode.Schema;
using Zalvazo.Interfaces;
using Zalvazo.Devices;
using Zalvazo.Exceptions;
using Zalvazo.CustomArgs;
using Zalvazo.ViewData;
using Pr0fileEditorForms;
using SD = SaiNode.Schema.SD;

namespace BmpView
{
	/// <summary>
	/// Hosts the bitmap panel on the left, and the shift combo and cell grid to its right, all laid
	/// out by Event_View_SizeChanged.
	/// </summary>
	public class View : SaiProfileCommon.ViewBase, IDeviceView, IProfileView
	{
		/// <summary>
		/// Name of the schema config opened through the IGetStreamData passed to Initialize; a null
		/// stream from it ends in ViewFailedException.
		/// </summary>
		private const String ConfigFilename = "BmpView.vue";

		private SD.Controller   m_controller                       = null;
		private SD.ControlList  m_controlList                      = null;

		private Icon            m_newIcon                          = null;
		private Bitmap           m_staticPiccy                      = null;
		private Bitmap           m_activePiccy                      = null;
		/// <summary>
		/// Highlights for buttons and axes; these are hit-tested on hover and click, driven by
		/// control values, and painted whether active or not.
		/// </summary>
		private List<ActiveHighlight>    m_activeHighlightList      = new List<ActiveHighlight>();
		/// <summary>
		/// Highlights read from HidGroupedControl nodes; they are only consulted when a click
		/// overlaps several normal highlights, and only their active state is painted.
		/// </summary>
		private List<ActiveHighlight>    m_activeHighlightGroupedControlsList = new List<ActiveHighlight>();

		private IProfileEvents  m_profileEvents                    = null;
		private String m_viewName = "Product View";
		/// <summary>
		/// Highlight the mouse last activated by hovering or clicking; MouseUp or moving off it
		/// deactivates it and resets this to null.
		/// </summary>
		private ActiveHighlight m_mouseButtonPressedOn             = null;
		/// <summary>
		/// Grid cell under the mouse, kept so that entering another cell, or moving back over the
		/// bitmap, can switch its highlights off first.
		/// </summary>
		private ICell m_lastMouseCell                              = null;
		private DataView m_cellDataControl                         = null;
		/// <summary>
		/// HID recorded by a control-selection event, with zero meaning none pending;
		/// Event_ControlValueChanged selects the matching cell when that HID next reports while its
		/// highlight is active, then clears it.
		/// </summary>
		private uint m_newControlSelected                          = 0;
		private ComboBox m_shiftList;
		private DoubleBufferedPanel m_bmpPanel;
		private DoubleBufferedPanel m_cellGrid;
		private IContainer components;

		/// <summary>
		/// Registers with the shared profile events before the config is loaded, so those handlers
		/// can fire before Initialize has created the cell control.
		/// </summary>
		public View()
		{
			InitializeComponent();
			InitializeEvents();

			m_viewName = Localize.BmpView != null ? Localize.BmpView : "Product View";

			PR(ViewName + " created");

			this.Dock = DockStyle.Fill;

			m_bmpPanel.MouseMove += this.Event_BmpPanel_MouseMove;

			this.VisibleChanged += this.Event_View_VisibleChanged;
		}

		public String ViewName
		{
			get { return m_viewName; }
			set
			{
				PR("<" + m_viewName + "> now known as <" + value + ">");
				m_viewName = value;
			}
		}

		/// <summary>
		/// A set icon takes precedence; otherwise each get builds a new Icon from the embedded
		/// resource stream.
		/// </summary>
		public Icon ViewIcon
		{
			get
			{
				// If we have set the image, then return it.
				if (null != m_newIcon)
					return m_newIcon;

				// Else return our own
				System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
				using (Stream stream = myAssembly.GetManifestResourceStream("BmpView.BmpView.ico"))
					return (new Icon(stream));
			}
			set
			{
				m_newIcon = value;
			}
		}

		/// <summary>
		/// True only with two or more shifts, so a profile with a single shift hides the combo and
		/// gives its height to the cell grid.
		/// </summary>
		private bool ShowingShiftList
		{
			get
			{
				bool result = false;
				if( m_shiftList != null && m_shiftList.Items.Count > 1 )
				{
					result = true;
				}
				return result;
			}
		}

		/// <summary>
		/// Any failure, a missing config node included (it surfaces as NullReferenceException),
		/// hides the view and is rethrown as ViewFailedException with a message chosen by the
		/// exception type.
		/// </summary>
		public void Initialize( IGetStreamData resources )
		{
			this.Text = ViewName;
			try
			{
				GenericSchemaReader reader = new GenericSchemaReader( BmpViewSchema.Instance );

				Stream configStream = resources.OpenStream(ConfigFilename);
				if( null == configStream )
				{
					throw new ViewConfigFileNotFoundException( "Unable to get config stream from the controller dll" );
				}

				if (reader.Open(configStream))
				{
					PR("Opened: " + ConfigFilename);
				}
				else
				{
					throw (new ViewConfigFileNotFoundException("Unable to read data from " + ConfigFilename));
				}

				// Initialize Pictures
				string staticImage = (reader.Root.FindChildRecursive( StaticImage.StaticTag ) as StaticImage).Value;
				string activeImage = (reader.Root.FindChildRecursive( ActiveImage.StaticTag ) as ActiveImage).Value;
				// If either image name is empty nothing is loaded, m_activePiccy stays null, and
				// the next line throws a NullReferenceException that is reported as config errors.
				if ((!String.IsNullOrEmpty(staticImage))&&(!String.IsNullOrEmpty(activeImage)))
				{
					InitPictures(resources.OpenStream(staticImage), resources.OpenStream(activeImage));
				}
				// The top-left pixel of the active image is taken as its transparent key;
				// ActiveHighlightHit compares against that pixel as well.
				Color transparent = m_activePiccy.GetPixel(0, 0);
				m_activePiccy.MakeTransparent(transparent);

				// Initialize Change View buttons
				ChangeView changeView = reader.Root.FindChildRecursive(ChangeView.StaticTag) as ChangeView;

				// Initialize Active Highlights
				UInt32 activeHid = 0;
				String activeType = null;
				UInt32 activeDefault = 0;
				UInt32 activeDeadzone = 0;
				// Each child of the Controls node describes one control, and its ActiveGraphics
				// children become highlights that share its HID and type.
				foreach (SaiNode.Base controls in reader.Root.FindChildRecursive(BmpView.Controls.StaticTag))
				{
					HidButton hidButton = controls as HidButton;
					HidAxis hidAxis = controls as HidAxis;
					HidGroupedControl hidGroupedControl = controls as HidGroupedControl;
					if (null != hidButton)
					{
						activeHid = hidButton.Hid;
						activeType = HidButton.StaticTag;
						activeDefault = 0;
						activeDeadzone = 0;
					}
					if (null != hidAxis)
					{
						activeHid = hidAxis.Hid;
						activeType = HidAxis.StaticTag;
						activeDefault = hidAxis.Default;
						activeDeadzone = hidAxis.DeadZone;
					}
					// A grouped control sets only Hid and Type, so Default and Deadzone keep the
					// values left by the previous button or axis.
					if (null != hidGroupedControl)
					{
						activeHid = hidGroupedControl.Hid;
						activeType = HidGroupedControl.StaticTag;
					}

					// A control with several ActiveGraphics children gets several highlights with
					// the same HID.
					foreach (SaiNode.Base control in controls)
					{
						if (control.Tag == ActiveGraphics.StaticTag)
						{
							ActiveHighlight highlight = new ActiveHighlight();
							highlight.Hid = activeHid;
							highlight.Type = activeType;
							highlight.Default = activeDefault;
							highlight.Value = (int)activeDefault;
							highlight.Deadzone = activeDeadzone;

							ActivePos activePos = control.FindChild(ActivePos.StaticTag) as ActivePos;
							ActiveSize activeSize = control.FindChild(ActiveSize.StaticTag) as ActiveSize;
							ActiveFromPos activeFromPos = control.FindChild(ActiveFromPos.StaticTag) as ActiveFromPos;
							// Without ActiveSize both rectangles keep their default; without
							// ActiveFromPos the image slice is read from the same place it is
							// drawn, so no offset applies.
							if (null != activeSize)
							{
								if (null != activePos)
								{
									highlight.UpdatePosition = new Rectangle(activePos.PosX, activePos.PosY, activeSize.Width, activeSize.Height);
								}
								if (null != activeFromPos)
								{
									highlight.FromPosition = new Rectangle(activeFromPos.PosX, activeFromPos.PosY, activeSize.Width, activeSize.Height);
								}
								else
								{
									highlight.FromPosition = highlight.UpdatePosition;
								}
							}
							// Grouped highlights go to their own list so a single-hit click on the
							// bitmap never selects them directly.
							if (highlight.Type == HidGroupedControl.StaticTag)
							{
								m_activeHighlightGroupedControlsList.Add(highlight);
							}
							else
							{
								m_activeHighlightList.Add(highlight);
							}
						}
					}
				}

				// Initialize Cell Control
				m_cellDataControl = new DataView();
				m_cellDataControl.MouseEnterCell += new EventHandler<MouseCellEventArgs>(Event_CellDataControl_MouseEnterCell);
				m_cellDataControl.MouseLeaveCell += new EventHandler<MouseCellEventArgs>(Event_CellDataControl_MouseLeaveCell);
				m_cellDataControl.MouseEnter += new EventHandler(Event_View_MouseEnter);
				m_bmpPanel.MouseEnter += new EventHandler(Event_View_MouseEnter);
				// At this point the grid takes whatever width is left beside the static image;
				// Event_View_SizeChanged below recomputes it from the current view size.
				m_cellGrid.Size = new Size( this.Size.Width - m_staticPiccy.Size.Width, this.Size.Height - (m_shiftList.Visible ? m_shiftList.Height : 0));
				m_cellDataControl.ResizeTo(m_cellGrid.Size);
				m_cellGrid.Controls.Add(m_cellDataControl);

				// Change-view buttons are optional; without a ChangeView node the panel shows only
				// the bitmap.
				if( changeView != null )
				{
					AddChangeViewButtons( changeView, resources, m_bmpPanel );
				}

				// Move the main editor over and out of the way of the controls
				Event_View_SizeChanged( this, new EventArgs() );
			}
			catch (ViewConfigFileNotFoundException viewConfigFileEx)
			{
				PR(viewConfigFileEx.Message);
				Hide();
				String userMessage = "The config file for this device was not found. " + viewConfigFileEx.Message;
				throw (new ViewFailedException(userMessage));
			}
			catch (NullReferenceException nullRefEx)
			{
				PR(nullRefEx.Message);
				this.Hide();
				String userMessage = "The config file for this device has errors. " + nullRefEx.Message;
				throw (new ViewFailedException(userMessage));
			}
			catch (FileNotFoundException fnfEx)
			{
				PR(fnfEx.Message);
				this.Hide();
				String userMessage = "No config file found for this device. " + fnfEx.Message;
				throw (new ViewFailedException(userMessage));
			}
			catch (Exception ex)
			{
				PR(ex.Message);
				this.Hide();
				String userMessage = "The view for this device failed to load. " + ex.Message;
				throw (new ViewFailedException(userMessage));
			}
		}

		/// <summary>
		/// Requires Initialize to have created m_cellDataControl; it also runs the same path as a
		/// NewProfileData broadcast, which rebuilds the shift combo.
		/// </summary>
		public void InitData( SD.Profile profile, SD.Controller controller )
		{
			m_cellDataControl.InitData(profile, controller);
			Event_NewProfileData(new NewProfileDataArgs(profile, controller));

			// Init the control list in case we get a data change before the controls are selected
			m_controlList = controller.FindChildRecursive(SD.ControlList.StaticTag) as SD.ControlList;
		}

		public void AddControlToView( Control control )
		{
			m_bmpPanel.Controls.Add( control );
		}

		/// <summary>
		/// The explicit interface members below only forward to the ViewBase implementation.
		/// </summary>
		void IDeviceView.SetId( String id )
		{
			base.SetId( id );
		}

		void IProfileView.Invalidate()
		{
			base.Invalidate();
		}

		Size IProfileView.Size
		{
			get { return base.Size; }
			set { base.Size = value; }
		}

		bool IProfileView.Visible
		{
			get { return base.Visible; }
			set { base.Visible = value; }
		}

		String IProfileView.Id
		{
			get { return base.Id; }
		}

		/// <summary>
		/// Unregisters every handler added in InitializeEvents; after this the view no longer
		/// reacts to profile broadcasts.
		/// </summary>
		public void Close()
		{
			UninitializeEvents();
		}

		/// <summary>
		/// Takes the shared events instance; the same object is kept so UninitializeEvents can
		/// unregister from it later.
		/// </summary>
		private void InitializeEvents()
		{
			m_profileEvents = Zalvazo.ProfileEvents.EventsInstance.Events;
			m_profileEvents.ControlValueChanged.Register(Event_ControlValueChanged);
			m_profileEvents.NewProfileData.Register(Event_NewProfileData);
			m_profileEvents.ShiftStateSelectionChange.Register(Event_ShiftstateSelectionChange);
			m_profileEvents.ControlSelectionChange.Register(Event_ControlSelectionChange);
			m_profileEvents.ControlDataChange.Register(Event_ControlDataChanged);
			m_profileEvents.ShiftStateDeleted.Register(Event_ShiftStateDeleted);
			m_profileEvents.ShiftStateAdded.Register(Event_ShiftStateAdded);
			m_profileEvents.EditorLostFocus.Register(Event_EditorLostFocus);
		}

		private void UninitializeEvents()
		{
			m_profileEvents.ControlValueChanged.Unregister(Event_ControlValueChanged);
			m_profileEvents.NewProfileData.Unregister(Event_NewProfileData);
			m_profileEvents.ShiftStateSelectionChange.Unregister(Event_ShiftstateSelectionChange);
			m_profileEvents.ControlSelectionChange.Unregister(Event_ControlSelectionChange);
			m_profileEvents.ControlDataChange.Unregister(Event_ControlDataChanged);
			m_profileEvents.ShiftStateDeleted.Unregister(Event_ShiftStateDeleted);
			m_profileEvents.ShiftStateAdded.Unregister(Event_ShiftStateAdded);
			m_profileEvents.EditorLostFocus.Unregister(Event_EditorLostFocus);
			PR(ViewName + ": Closed");
		}

		/// <summary>
		/// The bitmap panel is sized to the static image, which is the coordinate space for all
		/// highlight rectangles.
		/// </summary>
		private void InitPictures(Stream staticImage, Stream activeImage)
		{
			if (null != staticImage)
			{
				m_staticPiccy = new Bitmap(staticImage);
				m_bmpPanel.Size = new Size(m_staticPiccy.Size.Width, m_staticPiccy.Size.Height);
			}

			if (null != activeImage)
			{
				m_activePiccy = new Bitmap(activeImage);
			}
		}

		/// <summary>
		/// Each ViewButton child needs Id, Default and ActivePos; Over, Pressed and Anchor are
		/// optional, and a button missing a required part is skipped after logging.
		/// </summary>
		private void AddChangeViewButtons(ChangeView changeViewNode, IGetStreamData resources, Panel addToPanel )
		{
			foreach( SaiNode.Base subNode in changeViewNode )
			{
				ViewButton viewButton = subNode as ViewButton;
				if( viewButton != null )
				{
					Id _id = null;
					Anchor _anchor = null;
					Default _default = null;
					Over _over = null;
					Pressed _pressed = null;
					ActivePos _pos = null;

					foreach( SaiNode.Base button in viewButton )
					{
						switch( button.Tag )
						{
							case BmpView.Id.StaticTag:
								_id = button as Id;
								break;
							case ActivePos.StaticTag:
								_pos = button as ActivePos;
								break;
							case Default.StaticTag:
								_default = button as Default;
								break;
							case Over.StaticTag:
								_over = button as Over;
								break;
							case Pressed.StaticTag:
								_pressed = button as Pressed;
								break;
							case BmpView.Anchor.StaticTag:
								_anchor = button as Anchor;
								break;
						}
					}

					// When several parts are missing, each one gets its own log line.
					if( _id == null || _default == null || _pos == null )
					{
						PR("Change view button creation failed: ");
						if( _id == null )
							PR("id is not set\n");
						if( _default == null )
							PR("default is not set\n");
						if( _pos == null )
							PR("pos is not set\n");
					}
					else
					{
						ChangeViewButton button = new ChangeViewButton();
						button.Tag = _id.Value;
						button.imageDefault = new Bitmap(resources.OpenStream(_default.Value));

						if( _over != null )
							button.imageOver = new Bitmap(resources.OpenStream(_over.Value));
						if( _pressed != null )
							button.imagePressed = new Bitmap(resources.OpenStream(_pressed.Value));

						// Without an anchor the button keeps the WinForms default, top left.
						String[] anchors = (null == _anchor) ? new String[] { "top", "left" } : _anchor.Value.Split(',');
						AnchorStyles anchor = AnchorStyles.None;
						// Entries are lower-cased but not trimmed, so "top,right" matches both
						// words while "top, right" matches only "top"; unknown words add nothing,
						// and all unknown gives AnchorStyles.None.
						foreach( String s in anchors )
						{
							switch( s.ToLower() )
							{
								case "left":
									anchor |= AnchorStyles.Left;
									break;
								case "right":
									anchor |= AnchorStyles.Right;
									break;
								case "top":
									anchor |= AnchorStyles.Top;
									break;
								case "bottom":
									anchor |= AnchorStyles.Bottom;
									break;
							}
						}

						button.Anchor = anchor;
						button.Location = new Point(_pos.PosX, _pos.PosY);
						button.Click += Event_ChangeView_Click;

						addToPanel.Controls.Add(button);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the controller and control list, rebuilds the combo, then puts the combo back
		/// on its first entry even if UpdateShiftListCombo kept another shift in the grid.
		/// </summary>
		private void Event_NewProfileData(NewProfileDataArgs args)
		{
			m_controller = args.Controller;
			m_controlList = m_controller.FindChildRecursive(SD.ControlList.StaticTag) as SD.ControlList;

			UpdateShiftListCombo();
			if (m_shiftList.Items.Count > 0)
				m_shiftList.SelectedIndex = 0;
		}

		/// <summary>
		/// Without a ShiftList node the grid shows no shift and the combo items are left as they
		/// were.
		/// </summary>
		private void UpdateShiftListCombo()
		{
			SD.ShiftList shiftList = m_controller.FindChildRecursive(SD.ShiftList.StaticTag) as SD.ShiftList;
			if(shiftList != null)
			{
				m_shiftList.Items.Clear();

				foreach(SaiNode.Base node in shiftList)
				{
					SD.Shift shift = node as SD.Shift;
					if( null != shift )
					{
						m_shiftList.Items.Add(shift);
					}
				}
				if( m_shiftList.Items.Count > 0 )
				{
					// A change to the shown shift comes here too: keep showing it while it is in the list.
					SD.Shift shown = m_cellDataControl.CurrentDisplayedShift;
					// IndexOf gives -1 for a shift no longer listed, so Math.Max falls back to the
					// first entry; e.g. after deleting the second of three shifts while it was
					// shown, index 0 is shown.
					int index = null == shown ? 0 : Math.Max(0, m_shiftList.Items.IndexOf(shown));
					m_cellDataControl.CurrentDisplayedShift = m_shiftList.Items[index] as SD.Shift;
					m_shiftList.SelectedIndex = index;
				}
				// Showing or hiding the combo changes the grid's top and height, so the layout is
				// redone.
				m_shiftList.Visible = this.ShowingShiftList;
				Event_View_SizeChanged(this, new EventArgs());
			}
			else
			{
				m_cellDataControl.CurrentDisplayedShift = null;
			}
		}

		/// <summary>
		/// Hit-tests one highlight at a point in panel coordinates. The point is moved by the
		/// offset between FromPosition and UpdatePosition to read the active image: with
		/// UpdatePosition at (100,50) and FromPosition at (300,50), point (110,60) reads pixel
		/// (310,60). It is a hit only when that pixel lies inside the image, the original point
		/// lies inside UpdatePosition, and the pixel differs from the one at (0,0).
		/// </summary>
		private bool ActiveHighlightHit( ActiveHighlight testHighlight, int positionX, int positionY )
		{
			// Adjust position according to the update position so that it points
			// at the corresponding pixel in the whole-image.
			int hitTestX = positionX + (testHighlight.FromPosition.X - testHighlight.UpdatePosition.X);
			int hitTestY = positionY + (testHighlight.FromPosition.Y - testHighlight.UpdatePosition.Y);

			// If the testing position is inside the area being tested...
			if (hitTestX >= 0 && hitTestY >= 0 && hitTestX < m_activePiccy.Width && hitTestY < m_activePiccy.Height)
			{
				// If the testing position has a colour which is not the
				// transparent colour...
				Color c = m_activePiccy.GetPixel(hitTestX, hitTestY);
				Color transparent = m_activePiccy.GetPixel(0, 0);
				// Both the rectangle check and the colour check have to pass; a point outside the
				// rectangle fails even if its mapped pixel is opaque.
				if (testHighlight.UpdatePosition.Contains( positionX, positionY ))
				{
					if (c == transparent)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Repaints the highlights that touch the clip rectangle, one pass for inactive ones and
		/// one for active ones, so active slices are drawn over restored static regions.
		/// </summary>
		private void PaintActiveHighlights( List<ActiveHighlight> activeHighlightList, Graphics graphics, Rectangle rectangle, bool paintInactive, bool paintActive )
		{
			if (paintInactive)
			{
				foreach (ActiveHighlight highlight in activeHighlightList)
				{
					if ((rectangle.IntersectsWith(highlight.UpdatePosition)) && (!highlight.Active))
					{
						// An inactive highlight is restored from the same rectangle of the static
						// image, clearing any active slice drawn there before.
						graphics.DrawImage(m_staticPiccy, highlight.UpdatePosition, highlight.UpdatePosition, GraphicsUnit.Pixel);
					}
				}
			}
			if (paintActive)
			{
				foreach (ActiveHighlight highlight in activeHighlightList)
				{
					if ((rectangle.IntersectsWith(highlight.UpdatePosition)) && (highlight.Active))
					{
						// An active highlight copies its FromPosition slice of the active image
						// into its UpdatePosition on the panel.
						graphics.DrawImage(m_activePiccy, highlight.UpdatePosition, highlight.FromPosition, GraphicsUnit.Pixel);
					}
				}
			}
		}

		/// <summary>
		/// Only shift data rebuilds the combo, but the layout is redone for any data change.
		/// </summary>
		private void Event_ControlDataChanged( ControlDataChangeArgs args )
		{
			SD.Shift shift = args.Data as SD.Shift;
			if( null != shift )
			{
				UpdateShiftListCombo();
			}
			// Update the position of the main editor if the data got erased
			Event_View_SizeChanged( this, new EventArgs() );
		}

		/// <summary>
		/// Applies a live control value to every highlight with that HID. Nothing is done while the
		/// view is hidden, while no shift is shown, or while an in-place edit is active.
		/// </summary>
		private void Event_ControlValueChanged(HidControlEventArgs args)
		{
			if (!Visible) return;
			if (null == args) return;
			if (null == m_cellDataControl.CurrentDisplayedShift) return;

			if( SaiInplaceEdit.InplaceEditManager.Instance.Active )
			{
				return;
			}

			foreach (ActiveHighlight highlight in m_activeHighlightList)
			{
				if (highlight.Hid == args.Id)
				{
					bool wasActive = highlight.Active;
					highlight.Value = args.Value;
					// A HID chosen by a selection event is selected in the grid only once its
					// highlight was already active before this value arrived.
					if (m_newControlSelected == args.Id)
					{
						if (wasActive)
						{
							m_cellDataControl.SetCellControl(args.Id, args.Sender, 0);
							m_cellDataControl.SelectControl(args.Id, 0);
							m_newControlSelected = 0;
						}
					}
					// Comparing Active before and after assigning Value means the panel is
					// repainted only when that assignment flips it, and a newly active highlight
					// with a sender also selects its cell.
					if (wasActive != highlight.Active)
					{
						m_bmpPanel.Invalidate(highlight.UpdatePosition);
						if( highlight.Active && args.Sender != null )
						{
							m_cellDataControl.SetCellControl(args.Id, args.Sender, 0);
							m_cellDataControl.SelectControl(args.Id, 0);
						}
					}
					m_cellDataControl.HighlightControl();
				}
			}
		}

		/// <summary>
		/// When the shift is not in the combo, IndexOf returns -1 and the combo shows no selection.
		/// </summary>
		private void Event_ShiftstateSelectionChange(ShiftStateSelectionChangeArgs args)
		{
			m_cellDataControl.CurrentDisplayedShift = args.ShiftState;
			m_shiftList.SelectedIndex = m_shiftList.Items.IndexOf(m_cellDataControl.CurrentDisplayedShift);
		}

		/// <summary>
		/// Only records the HID of the selected control; the grid selection follows later in
		/// Event_ControlValueChanged.
		/// </summary>
		private void Event_ControlSelectionChange(ControlSelectionChangeArgs e)
		{
			if (!Visible) return;
			if (null == m_controlList) return;
			if (null == m_controlList.Controls) return;
			if (null == m_cellDataControl.CurrentDisplayedShift) return;

			SD.NodeControl profileControl = m_controlList.Controls[e.Index];
			if (profileControl != null)
			{
				PR("New control selected - " + profileControl.Hid.ToString("x"));
				m_newControlSelected = profileControl.Hid;
			}
			else
			{
				PR("Not a NodeControl");
				PR("Index: " + e.Index + " Children: " + m_controlList.NChildren );
			}
		}

		/// <summary>
		/// Clearing the shown shift first makes the rebuild fall back to the first remaining shift.
		/// </summary>
		private void Event_ShiftStateDeleted( ShiftStateDeletedArgs e )
		{
			m_cellDataControl.CurrentDisplayedShift = null;
			UpdateShiftListCombo();
		}

		/// <summary>
		/// With a shift already shown nothing changes here; the combo picks up the new shift
		/// through a later rebuild.
		/// </summary>
		private void Event_ShiftStateAdded( ShiftStateAddedArgs e )
		{
			if( m_cellDataControl.CurrentDisplayedShift == null )
			{
				// This was the first shift added, so show it
				UpdateShiftListCombo();
				m_cellDataControl.CurrentDisplayedShift = e.ShiftState;
				// Update the position of the main editor if the data got erased
				Event_View_SizeChanged( this, new EventArgs() );
			}
		}

		/// <summary>
		/// Deactivates and repaints every normal highlight; grouped highlights keep their state.
		/// </summary>
		private void Event_EditorLostFocus( EventArgs args )
		{
			foreach (ActiveHighlight highlight in m_activeHighlightList)
			{
				highlight.Active = false;
				m_bmpPanel.Invalidate(highlight.UpdatePosition);
			}

			PR("Editor Lost Focus");
			Invalidate();
		}

		/// <summary>
		/// Turns hover over the bitmap into the same hit logic as a click, without selection.
		/// Nothing happens while a button is held.
		/// </summary>
		private void Event_BmpPanel_MouseMove(object sender, MouseEventArgs e)
		{
			// A copy with no button, so the down and up handlers below only highlight and set the
			// cursor instead of selecting.
			MouseEventArgs mArgs = new MouseEventArgs(MouseButtons.None, 0, e.X, e.Y, e.Delta);

			if( e.Button != MouseButtons.None )
			{
				// If mouse is down already, dont continue
				return;
			}

			// Coming back from the grid clears the highlights of the cell last hovered there.
			if (m_lastMouseCell != null)
			{
				Event_CellDataControl_MouseLeaveCell(this, new MouseCellEventArgs(null, new Rectangle()));
			}

			// Staying inside the same highlight keeps it active without rescanning; leaving it
			// releases it before looking for a new one.
			if (m_mouseButtonPressedOn != null)
			{
				if (ActiveHighlightHit(m_mouseButtonPressedOn, e.X, e.Y))
				{
					// Still on active control
					return;
				}
				else
				{
					Event_View_MouseUp(sender, mArgs);
				}
			}

			Event_View_MouseDown( sender, mArgs );
		}

		/// <summary>
		/// Collects the normal highlights hit at the point, maps the first one to its profile
		/// control by HID, and then acts on the number of hits. None releases nothing and only
		/// resets the cursor; one activates that highlight; more than one is treated as a grouped
		/// control. Only left and right buttons broadcast a selection.
		/// </summary>
		private void Event_View_MouseDown(object sender, MouseEventArgs e)
		{
			Int32 hitCount = 0;
			ActiveHighlight firstHighlight = null;
			SD.NodeControl nodeControl = null;
			Cursor newCursor = Cursors.Default;

			if( MouseButtons.None == e.Button || MouseButtons.Left == e.Button || MouseButtons.Right == e.Button )
			{
				foreach (ActiveHighlight highlight in m_activeHighlightList)
				{
					if (highlight.UpdatePosition.Contains(e.Location) && ActiveHighlightHit(highlight, e.X, e.Y))
					{
						hitCount++;
						if (firstHighlight == null)
						{
							firstHighlight = highlight;
						}
					}
				}

				if (firstHighlight == null)
				{
					Cursor = Cursors.Default;
					return;
				}

				// The first highlight must match a control in the list by HID, otherwise the
				// cursor is reset and nothing is selected.
				if (m_controlList != null)
				{
					foreach (SD.NodeControl control in m_controlList.Controls)
					{
						if (control.Hid == firstHighlight.Hid)
						{
							nodeControl = control;
							break;
						}
					}
				}

				if (null == nodeControl)
				{
					Cursor = newCursor;
					return;
				}

				// The grid cell is looked up by the control's Index in the first column's ordered
				// cells; a hand cursor shows when that cell has a menu.
				if (hitCount == 1)
				{
					ICell cell = m_cellDataControl.Grid.Columns[0].OrderedCells[nodeControl.Index];
					if (cell != null)
					{
						if (cell.HasCellMenu)
						{
							newCursor = Cursors.Hand;
						}
					}
					if (firstHighlight.Active == false)
					{
						firstHighlight.Active = true;
						m_bmpPanel.Invalidate(firstHighlight.UpdatePosition);
						m_mouseButtonPressedOn = firstHighlight;
					}
					if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
					{
						m_profileEvents.ControlSelectionChange.Broadcast(new ControlSelectionChangeArgs(nodeControl.Index));
						m_cellDataControl.SelectControl(nodeControl.Index, 0);
						m_cellDataControl.HighlightControl();

						// The right-click menu opens unless the cell is both disabled and a shift
						// button.
						if( cell != null && e.Button == MouseButtons.Right && (!cell.Disabled || !cell.IsShiftButton) )
						{
							// The point passed on is shifted left by the panel width and down by
							// the panel's Y position, minus the tool-window caption height.
							cell.Clicked( e.Location.X-m_bmpPanel.Width, e.Location.Y+m_bmpPanel.Location.Y-SystemInformation.ToolWindowCaptionHeight, m_cellDataControl.SelectedRectangle, m_cellDataControl.SelectedRectangle, m_cellDataControl, new MouseEventArgs( MouseButtons.Right, 1, e.X, e.Y, e.Delta ), 1 );
						}
					}
				}
				else if (hitCount > 1)
				{
					// We have clicked on a grouped control.
					// Get the parent control (referenced to) and use its hid.
					SD.NodeControl parentControl = null;
					// Reached only after a non-null list was found above, so this return does not
					// happen in practice.
					if (null == m_controlList)
					{
						return;
					}

					// Walks up the chain of NodeControl parents to the topmost one.
					parentControl = nodeControl.Parent as SD.NodeControl;
					while (null != parentControl)
					{
						nodeControl = nodeControl.Parent as SD.NodeControl;
						parentControl = nodeControl.Parent as SD.NodeControl;
					}
					// Only the first grouped highlight hit at the point is activated and, for left
					// or right buttons, selected through its own HID.
					foreach (ActiveHighlight highlight in m_activeHighlightGroupedControlsList)
					{
						if (highlight.UpdatePosition.Contains(e.Location) && ActiveHighlightHit(highlight, e.X, e.Y))
						{
							highlight.Active = true;
							if (highlight.Hid > 0 && m_controller != null && m_controlList.Controls != null)
							{
								foreach (SD.NodeControl control in m_controlList.Controls)
								{
									if (control.Hid == highlight.Hid)
									{
										if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
										{
											m_profileEvents.ControlSelectionChange.Broadcast(new ControlSelectionChangeArgs(control.Index));
											m_cellDataControl.SelectControl(highlight.Hid, 0);
											m_cellDataControl.HighlightControl();
										}
										break;
									}
								}
							}
							// Tracking the grouped highlight lets MouseMove and MouseUp release it
							// like a normal one.
							m_mouseButtonPressedOn = highlight;
							m_bmpPanel.Invalidate(highlight.UpdatePosition);
							break;
						}
					}
				}
				Cursor = newCursor;
			}
		}

		/// <summary>
		/// Releases the highlight the mouse activated, if any; a hover call passes no button and is
		/// accepted too.
		/// </summary>
		private void Event_View_MouseUp(Object sender, MouseEventArgs e)
		{
			if ( MouseButtons.None == e.Button || MouseButtons.Left == e.Button || MouseButtons.Right == e.Button )
			{
				if (m_mouseButtonPressedOn != null)
				{
					m_mouseButtonPressedOn.Active = false;
					m_bmpPanel.Invalidate(m_mouseButtonPressedOn.UpdatePosition);
					m_mouseButtonPressedOn = null;
				}
			}
		}

		/// <summary>
		/// Paints the static image inside the clip, then normal highlights in both states, then
		/// only the active grouped ones on top.
		/// </summary>
		private void Event_View_Paint(object sender, PaintEventArgs pea)
		{
			if (!Visible) 
				return;

			pea.Graphics.DrawImage(m_staticPiccy, pea.ClipRectangle, pea.ClipRectangle, GraphicsUnit.Pixel);
			PaintActiveHighlights(m_activeHighlightList, pea.Graphics, pea.ClipRectangle, true, true);
			PaintActiveHighlights(m_activeHighlightGroupedControlsList, pea.Graphics, pea.ClipRectangle, false, true);
		}

		/// <summary>
		/// Fires only for user choices; the broadcast comes back through
		/// Event_ShiftstateSelectionChange, which updates the grid.
		/// </summary>
		private void Event_ShiftList_SelectionChangeCommitted( object sender, EventArgs e )
		{
			SD.Shift shift = m_shiftList.SelectedItem as SD.Shift;
			if( null != shift )
			{
				m_profileEvents.ShiftStateSelectionChange.Broadcast( new ShiftStateSelectionChangeArgs(shift) );
			}
		}

		/// <summary>
		/// The button's Tag holds the Id value set when it was built, and it is passed on as the
		/// view id to switch to.
		/// </summary>
		private void Event_ChangeView_Click( object sender, EventArgs e )
		{
			ChangeViewButton viewButton = sender as ChangeViewButton;

			if( viewButton == null )
				return;

			if( m_profileEvents == null )
				return;

			string viewId = viewButton.Tag as string;

			if( viewId == null )
				return;

			m_profileEvents.SetViewById.Broadcast( new SetViewByIdArgs(viewId) );
		}

		/// <summary>
		/// Only becoming visible broadcasts; hiding sends nothing.
		/// </summary>
		private void Event_View_VisibleChanged(object sender, EventArgs e)
		{
			if( m_profileEvents == null )
				return;
			if( Visible == true )
				m_profileEvents.ToolStripVisible.Broadcast(new ToolStripVisibleArgs(true));
		}

		/// <summary>
		/// Lays out the view: the bitmap panel on the left, vertically centred, and the combo and
		/// grid filling the width to its right. Nothing is done before the static image is loaded.
		/// </summary>
		private void Event_View_SizeChanged(object sender, EventArgs e)
		{
			if ( null == m_staticPiccy )
				return;

			// E.g. a 760-wide view with a 550-wide image gives the combo and grid a width of 210,
			// both starting at x 550.
			m_cellGrid.Location = new Point( m_staticPiccy.Size.Width, ShowingShiftList ? m_shiftList.Height : 0 );
			m_shiftList.Location = new Point( m_staticPiccy.Size.Width, 0 );
			m_shiftList.Width = Size.Width - m_staticPiccy.Size.Width;

			m_cellGrid.Size = new Size( m_shiftList.Width, Size.Height - (ShowingShiftList ? m_shiftList.Height : 0) );

			if( m_cellDataControl != null )
			{
				m_cellDataControl.ResizeTo(m_cellGrid.Size);
			}

			// Half the spare height, by shifting right one bit: a 435-high view and a 400-high
			// image put the panel at y 17.
			m_bmpPanel.Location = new Point( 0, (this.Height - m_staticPiccy.Height) >> 1 );
		}

		/// <summary>
		/// Turns off the highlights of the previous cell before lighting those whose HIDs the new
		/// cell contains.
		/// </summary>
		private void Event_CellDataControl_MouseEnterCell(object sender, MouseCellEventArgs e)
		{
			Event_ActiveHighlights_SetState(m_lastMouseCell, false);
			Event_ActiveHighlights_SetState(e.Cell, true);
			m_lastMouseCell = e.Cell;
		}

		/// <summary>
		/// Turns off both the remembered cell and the one reported, and forgets the remembered
		/// cell.
		/// </summary>
		private void Event_CellDataControl_MouseLeaveCell(object sender, MouseCellEventArgs e)
		{
			Event_ActiveHighlights_SetState(m_lastMouseCell, false);
			Event_ActiveHighlights_SetState(e.Cell, false);
			m_lastMouseCell = null;
		}

		/// <summary>
		/// A null cell changes nothing; otherwise each normal highlight whose HID the cell contains
		/// gets the state and a repaint.
		/// </summary>
		private void Event_ActiveHighlights_SetState(ICell cell, bool active)
		{
			if (cell != null)
			{
				foreach (ActiveHighlight highlight in m_activeHighlightList)
				{
					if (cell.ContainsHid(highlight.Hid))
					{
						highlight.Active = active;
						m_bmpPanel.Invalidate(highlight.UpdatePosition);
					}
				}
			}
		}

		private void Event_View_MouseEnter(object sender, EventArgs e)
		{
			// Set focus so it gets key events
			m_cellDataControl.Focus();
		}

		private void PR( String message )
		{
		}

		/// <summary>
		/// Both bitmaps are disposed whatever the value of disposing; the designer components only
		/// when it is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if( m_staticPiccy != null )
				m_staticPiccy.Dispose();
			if( m_activePiccy != null )
				m_activePiccy.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_shiftList = new System.Windows.Forms.ComboBox();
			this.m_bmpPanel = new DoubleBufferedPanel();
			this.m_cellGrid = new DoubleBufferedPanel();
			this.SuspendLayout();
			// 
			// m_shiftList
			// 
			this.m_shiftList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
							| System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.m_shiftList.Cursor = System.Windows.Forms.Cursors.Hand;
			this.m_shiftList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_shiftList.Font = System.Drawing.SystemFonts.DefaultFont;
			this.m_shiftList.Location = new System.Drawing.Point(579, 0);
			this.m_shiftList.Name = "cbShiftList";
			this.m_shiftList.Size = new System.Drawing.Size(181, 21);
			this.m_shiftList.TabIndex = 3;
			this.m_shiftList.SelectionChangeCommitted += new System.EventHandler(this.Event_ShiftList_SelectionChangeCommitted);
			// 
			// m_bmpPanel
			// 
			this.m_bmpPanel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_bmpPanel.ImeMode = System.Windows.Forms.ImeMode.On;
			this.m_bmpPanel.Location = new System.Drawing.Point(0, 0);
			this.m_bmpPanel.Name = "BmpPanel";
			this.m_bmpPanel.Size = new System.Drawing.Size(550, 550);
			this.m_bmpPanel.TabIndex = 4;
			this.m_bmpPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.Event_View_Paint);
			this.m_bmpPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Event_View_MouseDown);
			this.m_bmpPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Event_View_MouseUp);
			// 
			// m_cellGrid
			// 
			this.m_cellGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
							| System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.m_cellGrid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_cellGrid.Location = new System.Drawing.Point(579, 24);
			this.m_cellGrid.Margin = new System.Windows.Forms.Padding(0);
			this.m_cellGrid.Name = "CellGrid";
			this.m_cellGrid.Size = new System.Drawing.Size(181, 411);
			this.m_cellGrid.TabIndex = 1;
			// 
			// View
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.Controls.Add(this.m_shiftList);
			this.Controls.Add(this.m_cellGrid);
			this.Controls.Add(this.m_bmpPanel);
			this.Name = "View";
			this.Size = new System.Drawing.Size(760, 435);
			this.VisibleChanged += new System.EventHandler(this.Event_View_SizeChanged);
			this.SizeChanged += new System.EventHandler(this.Event_View_SizeChanged);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
