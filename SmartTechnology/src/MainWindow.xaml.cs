/*
 * Hosts the profile editor. The main WPF window starts behind a splash screen and embeds a Windows
 * Forms editor form. It chooses the controller DLL that supplies the window's application view and
 * rebuilds that view when the current seed or connected device changes. Startup runs through the
 * constructor (settings check, splash, localization), ProfileEditor_Initialized (handlers, seed
 * loading, single-DLL detection), OnApplyTemplate (error panels or the editor) and
 * OnContentRendered (startup tips). Later, seed-changed and HID plug or removal events go through
 * SetDevice, which picks a device and broadcasts DeviceChanged; Event_DeviceChanged is registered
 * for that event and reloads the view through LoadControllerDLL and InitializeControllerDLL. The
 * fields m_connectedDevice, m_defaultAlias, m_defaultBalias and m_currentSkinId carry state
 * between these handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Forms = System.Windows.Forms;

using Pr0fileEditorForms;
using Zalvazo;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.Interfaces;
using Zalvazo.Helpers;
using Zalvazo.File;
using Zalvazo.Internet;
using Zalvazo.DeviceSeeds;
using Zalvazo.ProfileEditorControl;


namespace SmartTechnology
{
    /// <summary>
    /// Interaction logic for SmartTechnology.xaml
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        #region Member Variables
        /// <summary>
        /// Editor form, first placed in ProfileEditor and later moved into the loaded view's
        /// ProfileEditor host; it stays null until ProfileEditor_Initialized runs, so the
        /// activation and visibility handlers check it first.
        /// </summary>
        private Zalvazo.ProfileEditorControl.MainForm m_mainForm;
        /// <summary>
        /// Prefix that PR puts before every console message.
        /// </summary>
        private const string Identifyer = "ST:";
        private WindowRestore m_windowRestore;
        /// <summary>
        /// Copy of the seed collection made by PopulateProductList and given to each application
        /// view as its SeedList; it is never filled when a single controller DLL is in use.
        /// </summary>
        private List<Seed> m_seeds;
        /// <summary>
        /// Alias and balias of the last device Event_DeviceChanged found by link name;
        /// Event_SeedChanged resets both to Guid.Empty, and SetDevice compares the seed's Guid with
        /// m_defaultBalias.
        /// </summary>
        private Guid m_defaultAlias;
        private Guid m_defaultBalias;
        private const int WindowMinimumWidthConst = 750;
        private const int WindowMinimumHeightConst = 750;
        /// <summary>
        /// Static minimums kept alongside the window's MinWidth and MinHeight; WindowNotResizeable
        /// sets them to 0 and WindowResizeable sets them back to 750.
        /// </summary>
        private static int s_windowMinimumWidth;
        private static int s_windowMinimumHeight;
        /// <summary>
        /// Set when the window becomes resizeable, so the next switch to a fixed size saves the
        /// user's size first.
        /// </summary>
        private bool m_windowSizedChanged = false;
        /// <summary>
        /// While true, a missing device shows the no-controllers panel; it is cleared when the seed
        /// list is shown or when a single DLL installs its own seed.
        /// </summary>
        private bool m_editorNeedsDevicePluggedIn = true;
        private bool m_showStartupTip = true;
        /// <summary>
        /// Skin id (the alias as text) of the view on screen; InitializeControllerDLL skips the
        /// rebuild when asked for the same id.
        /// </summary>
        private string m_currentSkinId = string.Empty;
        /// <summary>
        /// Path of the DLL when the controllers folder holds exactly one, otherwise empty;
        /// IsSingleInstanceDll reads it.
        /// </summary>
        private string m_singleControllerDllFilename = string.Empty;
        private IProfileDevice m_loadedControllerDll = null;
        private IApplicationView m_loadedApplicationView = null;
        private Device m_connectedDevice;
        /// <summary>
        /// Alias and balias taken from the command-line link name the first time SetDevice sees
        /// one; both stay Guid.Empty when no link is given.
        /// </summary>
        private Guid m_linkAlias = Guid.Empty;
        private Guid m_linkBalias = Guid.Empty;
        /// <summary>
        /// True once an error panel is shown; the editor then stays hidden and OnContentRendered
        /// does not offer the startup page.
        /// </summary>
        private bool m_showingError = false;
        private System.Windows.SplashScreen m_splashScreen;
        private ViewManager m_viewManager = ViewManager.Instance.Manager;
        private Zalvazo.Interfaces.IProfileEvents m_profileEvents;
        private Zalvazo.Devices.VersionInfo m_driverVersion;
        /// <summary>
        /// Set by InitializeControllerDLL after a view is built; OnApplyTemplate waits on it for at
        /// most 2000 ms and then continues either way.
        /// </summary>
        private ManualResetEvent m_waitForControllDllToLoad = new ManualResetEvent(false);
        #endregion

        #region Constructors

        /// <summary>
        /// The static minimums are set before anything else so that window sizing starts from 750
        /// by 750.
        /// </summary>
        public MainWindow()
        {
            WindowMinimumWidth = WindowMinimumWidthConst;
            WindowMinimumHeight = WindowMinimumHeightConst;
            // this is the only option I have come up with to stop the app crashing when settings have been corrupted
            // I have yet to find a way to stop these crashes during application startup
            // when debuging
            try
            {
                // Reading any setting forces the settings file to load, so a corrupted file fails
                // here, where the catch below can handle it.
                double left = Properties.Settings.Default.left;
            }
            catch(Exception exception)
            {
                // The settings load failure is read from the inner exception's text: the part
                // between the first pair of parentheses, less the " line N" that follows the path
                // when the error has a line number, is taken as the settings file path. If the
                // text has no parentheses, strs[1] throws an IndexOutOfRangeException instead.
                string str = exception.InnerException.ToString();
                string[] strs = str.Split('(', ')');
                string fileStr = strs[1].Split(new string[] { " line " }, StringSplitOptions.None)[0];
                // When the path names an existing file, it is deleted and a new process of this
                // executable is started to begin with fresh settings; in every case the
                // SystemException "SilentlyShutDown" then propagates out of the constructor.
                if(File.Exists(fileStr))
                {
                    File.Delete(fileStr);
                    Process.Start(new ProcessStartInfo(Assembly.GetExecutingAssembly().Location));
                }
                throw new SystemException("SilentlyShutDown");
            }
            // Show(true) lets WPF close the splash on its own once the application has loaded;
            // CloseSplashScreen may close it earlier.
            m_splashScreen = new SplashScreen("SplashScreen.png");
            m_splashScreen.Show(true);
            // The UI culture is set to English before the saved localization is restored, so
            // English is the base that RestoreLocalization starts from.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
            Zalvazo.Localization.Language.RestoreLocalization();

            m_profileEvents = Zalvazo.ProfileEvents.EventsInstance.Events;
            
            // The context-menu items wired below are created by InitializeComponent, so it has to
            // run first.
            InitializeComponent();

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(Event_IsVisibleChanged);
            
            SourceInitialized += new EventHandler(Event_SourceInitialized);

            ContextMenu_Close.Click += new RoutedEventHandler(Event_CloseButton_Clicked);
            ContextMenu_Maximize.Click += new RoutedEventHandler(Event_MaximizeButton_Clicked);
            ContextMenu_Minimize.Click += new RoutedEventHandler(Event_MinimizeButton_Clicked);

            // The title is the executable's file name without its extension.
            Window.Title = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
        }
        #endregion

        #region public properties

        public static int WindowMinimumWidth
        {
            get { return s_windowMinimumWidth; }
            set { s_windowMinimumWidth = value; }
        }

        public static int WindowMinimumHeight
        {
            get { return s_windowMinimumHeight; }
            set { s_windowMinimumHeight = value; }
        }

        #endregion

        #region private properties

        /// <summary>
        /// True only when CheckForSingleInstanceDllStartup found exactly one DLL.
        /// </summary>
        private bool IsSingleInstanceDll
        {
            get { return !string.IsNullOrEmpty(m_singleControllerDllFilename);}
        }

        private VersionInfo DriverVersion
        {
            get { return m_driverVersion; }
            // Each assignment, including null, refreshes the driver text on the loaded view.
            set
            {
                m_driverVersion = value;
                UpdateDriverVersion();
            }
        }

        #endregion

        #region Event Triggers

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The editor is hidden first and shown again only when no error panel is chosen below.
            ProfileEditor.Visibility = Visibility.Hidden;

            if(m_showingError == true)
                return;

            CloseSplashScreen();

            // The no-seeds panel takes priority: once it sets m_showingError, the no-controllers
            // check below is skipped.
            if (Seeds.Instance.SeedCount == 0)
            {
                this.w_noSeeds.Visibility = Visibility.Visible;
                m_showingError = true;
                WindowNotResizeable((int)this.w_noSeeds.Width, (int)this.w_noSeeds.Height);
            }

            // A visible seed list lets the editor open with no device plugged in, so the
            // no-controllers panel is not shown.
            if (Seeds.Instance.ShowSeedList)
            {
                m_editorNeedsDevicePluggedIn = false;
            }

            if (Seeds.Instance.CurSeedPluggedIn == false && !m_showingError)
            {
                if (m_editorNeedsDevicePluggedIn == true)
                {
                    this.w_noControllers.Visibility = Visibility.Visible;
                    m_showingError = true;
                    WindowNotResizeable((int)this.w_noControllers.Width, (int)this.w_noControllers.Height);
                }
            }

            if (m_showingError == false)
            {
                ProfileEditor.Visibility = Visibility.Visible;
                // The restore helper, with a 500 by 500 default, is created only when the editor
                // itself is shown.
                m_windowRestore = new WindowRestore(this, 500, 500, Left, Top, WindowState);
            }

            // The device manager starts even when an error panel is showing.
            ConnectedDevicesManager.Instance.Manager.Start();
            
            ApplyLocalizationStrings();
            m_waitForControllDllToLoad.WaitOne(2000);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // HID input goes to the editor form only while this window is active; OnDeactivated
            // turns it off again.
            if (m_mainForm != null)
            {
                m_mainForm.ActiveHidControlInput();
            }
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            if (m_mainForm != null)
                m_mainForm.DeactivateHidControlInput();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (m_showingError == true)
            {
                return;
            }

            // Seeds with either of these two baliases never show the startup page.
            Guid balias = Seeds.Instance.CurBalias;
            if (balias.Equals(new Guid("49a934cf-79af-4ad0-8971-84735cec20e1")))
                m_showStartupTip = false;

            if (balias.Equals(new Guid("c265e53d-8e01-4623-82df-a6f16047a580")))
                m_showStartupTip = false;

            if (m_showStartupTip == true)
            {
                // The page appears only if the static StartupPage.ShowStartupPage switch also
                // allows it.
                if (StartupPage.ShowStartupPage == true)
                {
                    StartupPage startupPage = new StartupPage();
                    startupPage.Show();
                }
            }
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // While the window has a fixed size, the right-button-up event is marked handled
            // before the base call, so later handlers along the route see it as handled.
            if (Window.ResizeMode == ResizeMode.NoResize)
            {
                e.Handled = true;
            }
            base.OnMouseRightButtonUp(e);
        }

        #endregion


        #region private methods
        /// <summary>
        /// Returns the window to the 750 by 750 minimum with a resize grip, restores the saved
        /// size, and records that the size may now change.
        /// </summary>
        private void WindowResizeable()
        {
            WindowMinimumWidth = WindowMinimumWidthConst;
            WindowMinimumHeight = WindowMinimumHeightConst;
            this.MinWidth = WindowMinimumWidthConst;
            this.MinHeight = WindowMinimumHeightConst;
            Window.ResizeMode = ResizeMode.CanResizeWithGrip;
            WindowRestore.RestoreWindowSize(this);
            m_windowSizedChanged = true;
        }

        private void WindowNotResizeable(int width, int height)
        {
            // The size is saved only after a resizeable period, so a fixed panel size never
            // overwrites the user's saved size.
            if (m_windowSizedChanged)
            {
                m_windowSizedChanged = false;
                WindowRestore.Save(this);
            }
            // The minimums are cleared and the state set to Normal before the fixed size is
            // applied, so sizes under 750 are accepted and are not overridden by a maximized
            // state.
            WindowMinimumWidth = 0;
            WindowMinimumHeight = 0;
            this.MinWidth = 0;
            this.MinHeight = 0;
            WindowState = WindowState.Normal;
            Window.Width = width;
            Window.Height = height;
            Window.ResizeMode = ResizeMode.NoResize;
        }

        private string CheckForSingleInstanceDllStartup()
        {
            // For example, one DLL in Folders.Controllers returns its path, while zero or two DLLs
            // return an empty string and switch on the multi-DLL path.
            string[] dlls = Directory.GetFiles(Folders.Controllers, "*.dll");
            if (dlls.Length == 1)
            {
                return dlls[0];
            }
            return string.Empty;
        }

        private void CloseSplashScreen()
        {
            if (m_splashScreen != null)
            {
                try
                {
                    // Fades the splash out over 500 ms. Any exception is ignored, and in that case
                    // the field keeps its value.
                    m_splashScreen.Close(new TimeSpan(0, 0, 0, 0, 500)); // close splash
                    m_splashScreen = null;
                }
                catch (System.Exception)
                {
                }
            }
        }

        private void ProfileEditor_Initialized(object sender, EventArgs e)
        {
            // All editor event handlers are registered before seeds are loaded and the initial
            // seed is set.
            IProfileEvents profileEvents = Zalvazo.ProfileEvents.EventsInstance.Events;
            profileEvents.SeedChanged.Register(new Handler<SeedChangedArgs>(Event_SeedChanged));
            profileEvents.LanguageChanged.Register(new Handler<NoArgs>(Event_LanguageChanged));
            profileEvents.HidDevicePluggedIn.Register(new Zalvazo.Interfaces.Handler<Zalvazo.Devices.DeviceChangeEventArgs>(Event_HidDevicePluggedIn));
            profileEvents.HidDeviceRemoved.Register(new Zalvazo.Interfaces.Handler<Zalvazo.Devices.DeviceChangeEventArgs>(Event_HidDeviceRemoved));
            profileEvents.DeviceChanged.Register(new Zalvazo.Interfaces.Handler<Zalvazo.CustomArgs.DeviceChangedArgs>(Event_DeviceChanged));

            m_mainForm = new MainForm();
            ProfileEditor.Child = m_mainForm;
            m_mainForm.Font = System.Drawing.SystemFonts.DefaultFont;
            // CreateControl creates the form's control right away rather than waiting for it to be
            // shown.
            m_mainForm.CreateControl();

            m_singleControllerDllFilename = CheckForSingleInstanceDllStartup();
            if (!IsSingleInstanceDll)
            {
                // Multi-DLL path: profiles start in Folders.Profile, and the seeds are loaded and
                // then copied by PopulateProductList, which loads them once more.
                Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.SetInitialDirectory(Folders.Profile);
                Seeds.Instance.LoadSeeds();
                PopulateProductList();
            }
            else
            {
                // Single-DLL path: if the DLL provides IControllerDllContainsSeed, the seed list
                // is emptied and the DLL installs its own seed, so no device is required and no
                // startup tip is shown.
                IControllerDllContainsSeed controllerDllContainsSeed = (IControllerDllContainsSeed)Reflection.GrabInterface(m_singleControllerDllFilename, "IControllerDllContainsSeed");

                if (controllerDllContainsSeed != null)
                {
                    Seeds.Instance.InitializeAnEmptySeedList();
                    controllerDllContainsSeed.InstallSeed();

                    m_editorNeedsDevicePluggedIn = false;
                    m_showStartupTip = false;
                }
            }

            // When no initial seed can be chosen, the first seed is selected.
            if (!Seeds.Instance.SetInitialSeed())
            {
                Seeds.Instance.CurIndex = 0;
            }
        }

        private void ApplyLocalizationStrings()
        {
            // Both version strings contain localized labels, so both are rebuilt after a language
            // change.
            UpdateDriverVersion();
            UpdateSoftwareVersion();
        }

        /// <summary>
        /// Chooses the device for a seed, optionally guided by a link name. The command-line link
        /// is handled first, then a seed matching the last known device's balias, then the general
        /// search. Each path broadcasts DeviceChanged with its choice, which may be null, and
        /// returns it.
        /// </summary>
        private Device SetDevice(Seed seed, string suggestedLinkName)
        {
            Device connectedDevice = null;
            Guid alias = Guid.Empty;
            Guid suggestedAlias = Guid.Empty;
            Guid suggestedBalias = Guid.Empty;


            // if there is a link then we must sort that out first
            if(!string.IsNullOrEmpty(Zalvazo.DeviceSeeds.Seeds.Instance.CmdLineLink))
            {
                // The link's alias and balias are worked out only while m_linkAlias is still
                // empty, so later calls reuse them.
                if(m_linkAlias == Guid.Empty)
                {
                    m_linkAlias = Zalvazo.Devices.TorontoDevice.GetAlias(Zalvazo.DeviceSeeds.Seeds.Instance.CmdLineLink);
                    m_linkBalias = Zalvazo.Devices.TorontoDevice.GetBalias(Zalvazo.DeviceSeeds.Seeds.Instance.CmdLineLink);
                }
            }
            
            // The seed named by the command-line link: the device whose link name matches the link
            // ignoring case is used when the link gives an alias; otherwise a plugged-in device
            // with m_linkAlias is looked up.
            if(seed.Guid == m_linkBalias)
            {
                Guid ring0Alias = Guid.Empty;
                
                ring0Alias = Zalvazo.Devices.TorontoDevice.GetAlias(Zalvazo.DeviceSeeds.Seeds.Instance.CmdLineLink);
                
                if(ring0Alias != Guid.Empty)
                {
                    foreach(Device device in Zalvazo.DeviceSeeds.Seeds.Instance.DeviceList.Devices)
                    {
                        if(string.Compare(device.LinkName, Zalvazo.DeviceSeeds.Seeds.Instance.CmdLineLink, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            connectedDevice = device;
                            break;
                        }
                    }
                }
                else
                {
                    connectedDevice = Seeds.Instance.FindPluggedInDeviceWithAlias(m_linkAlias);
                }
                Zalvazo.ProfileEvents.EventsInstance.Events.DeviceChanged.Broadcast(new DeviceChangedArgs(connectedDevice));
                return connectedDevice;
            }

            if (connectedDevice == null)
            {
                // An empty suggested link name leaves both suggested ids as Guid.Empty, which the
                // later comparisons treat as no suggestion.
                if (!string.IsNullOrEmpty(suggestedLinkName))
                {
                    suggestedAlias = Zalvazo.Devices.TorontoDevice.GetAlias(suggestedLinkName);
                    suggestedBalias = Zalvazo.Devices.TorontoDevice.GetBalias(suggestedLinkName);
                }
            }

            if (connectedDevice == null)
            {
                // The seed belongs to the last resolved device. If that device has the suggested
                // link name, as when its removal event arrives, it is dropped; otherwise it is
                // kept.
                if (seed.Guid == m_defaultBalias)
                {
                    if (m_connectedDevice != null)
                    {
                        if (string.Compare(m_connectedDevice.LinkName, suggestedLinkName, true) == 0)
                        {
                            m_connectedDevice = null;
                        }
                        else
                        {
                            connectedDevice = m_connectedDevice;
                        }
                    }

                    // For example, after device A is removed, the search tries the suggested link
                    // name if its balias matches the seed, then any plugged-in device with
                    // m_defaultAlias.
                    if (connectedDevice == null)
                    {
                        if (seed.Guid == suggestedBalias)
                        {
                            connectedDevice = Seeds.Instance.FindDeviceWithLinkName(suggestedLinkName);
                            alias = suggestedAlias;
                        }
                    }

                    if(connectedDevice == null)
                        connectedDevice = Seeds.Instance.FindPluggedInDeviceWithAlias(m_defaultAlias);

                    if (connectedDevice == null)
                        alias = m_defaultAlias;

                    Zalvazo.ProfileEvents.EventsInstance.Events.DeviceChanged.Broadcast(new DeviceChangedArgs(connectedDevice));
                    return connectedDevice;
                }
            }

            if (connectedDevice == null)
            {
                // General case: a match by link name when the suggestion's balias equals the seed,
                // otherwise the first plugged-in device with the seed's balias.
                if (seed.Guid == suggestedBalias)
                {
                    connectedDevice = Seeds.Instance.FindDeviceWithLinkName(suggestedLinkName);
                }
                if (connectedDevice == null)
                {
                    connectedDevice = Seeds.Instance.FindPluggedInDeviceWithBalias(seed.Guid);
                }
            }

            Zalvazo.ProfileEvents.EventsInstance.Events.DeviceChanged.Broadcast(new DeviceChangedArgs(connectedDevice));
            return connectedDevice;
        }

        private bool LoadControllerDLL(Guid balias, Guid alias)
        {
            bool retVal = false;

            // In single-DLL mode the interface is loaded and initialized once; later calls return
            // true at once, and ShowController still receives the new alias.
            if (IsSingleInstanceDll)
            {
                if (m_loadedControllerDll == null)
                {
                    m_loadedControllerDll = GetDeviceInterface(m_singleControllerDllFilename);
                    retVal = InitializeControllerDLL(m_loadedControllerDll, alias.ToString());
                }
                else
                {
                    retVal = true;
                }
            }
            else
            {
                // In multi-DLL mode the DLL is chosen by balias each time, with the default DLL
                // used when that one is missing; the alias text becomes the skin id.
                m_loadedControllerDll = GetDeviceInterface(balias);
                retVal = InitializeControllerDLL(m_loadedControllerDll, alias.ToString());
            }

            if (retVal == true)
            {
                m_mainForm.ShowController(m_loadedControllerDll, alias);
            }
            else
            {
                PR("LoadControllerDLL: Failed to get ApplicationView for - " + balias + " - " + alias);
            }

            return retVal;
        }

        private bool InitializeControllerDLL(IProfileDevice device, string skinId)
        {
            bool retVal = false;
            // If the skin id matches the one already shown, the call returns at once. This avoids
            // tearing down and rebuilding the view on repeated DeviceChanged broadcasts for the
            // same seed and alias; Event_SeedChanged clears the id.
            if (string.Compare(m_currentSkinId, skinId, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                return true;
            // Without a device interface the editor cannot show a view, so the user is told and
            // the window is closed.
            if (device == null)
            {
                MessageBoxResult res = MessageBox.Show("The Smart Technology profile editor has failed to start correctly. The most common cause for this problem is missing files. Please check your installation.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                this.Close();
                return false;
            }

            IApplicationView applicationView = null;
            try
            {
                // An exception from the DLL is logged and treated like a null view.
                applicationView = device.ApplicationView(skinId);
            }
            catch(Exception e)
            {
                PR("LoadControllerDLL: Failed to get ApplicationView for skinId - " + skinId);
                PR(e.ToString());
            }

            if(applicationView == null)
            {
                return false;
            }

            // The old view is unhooked and uninitialized before the new one takes its place.
            // Removing with new delegate instances works because delegates compare equal when
            // their target and method match.
            if (m_loadedApplicationView != null)
            {
                m_loadedApplicationView.Close_Clicked -= new EventHandler(Event_CloseButton_Clicked);
                m_loadedApplicationView.Maximize_Clicked -= new EventHandler(Event_MaximizeButton_Clicked);
                m_loadedApplicationView.Minimize_Clicked -= new EventHandler(Event_MinimizeButton_Clicked);
                m_loadedApplicationView.ContactUs_Clicked -= new Zalvazo.CustomArgs.ContactUsEventHandler(Event_ContactUs_Clicked);
                m_loadedApplicationView.DownloadProfiles_Clicked -= new Zalvazo.CustomArgs.DownloadProfilesEventHandler(Event_DownloadProfiles_Clicked);
                m_loadedApplicationView.DownloadSoftware_Clicked -= new Zalvazo.CustomArgs.DownloadSoftwareEventHandler(Event_DownloadSoftware_Clicked);
                m_loadedApplicationView.ViewManual_Clicked -= new Zalvazo.CustomArgs.ViewManualEventHandler(Event_ShowManual_Click);
                m_loadedApplicationView.ShowTips_Clicked -= new EventHandler(Event_ShowStartupTipsPage_Click);
                m_loadedApplicationView.ProgrammingVisible_Changed -= new EventHandler(Event_ProgrammingVisible_Changed);
                m_loadedApplicationView.Uninitialize();
            }

            m_loadedApplicationView = applicationView;

            if (m_loadedApplicationView != null)
            {
                ((IShowSeedList)m_loadedApplicationView).SeedList = m_seeds;
                m_loadedApplicationView.Close_Clicked += new EventHandler(Event_CloseButton_Clicked);
                m_loadedApplicationView.Maximize_Clicked += new EventHandler(Event_MaximizeButton_Clicked);
                m_loadedApplicationView.Minimize_Clicked += new EventHandler(Event_MinimizeButton_Clicked);
                m_loadedApplicationView.ContactUs_Clicked += new Zalvazo.CustomArgs.ContactUsEventHandler(Event_ContactUs_Clicked);
                m_loadedApplicationView.DownloadProfiles_Clicked += new Zalvazo.CustomArgs.DownloadProfilesEventHandler(Event_DownloadProfiles_Clicked);
                m_loadedApplicationView.DownloadSoftware_Clicked += new Zalvazo.CustomArgs.DownloadSoftwareEventHandler(Event_DownloadSoftware_Clicked);
                m_loadedApplicationView.ViewManual_Clicked += new Zalvazo.CustomArgs.ViewManualEventHandler(Event_ShowManual_Click);
                m_loadedApplicationView.ShowTips_Clicked += new EventHandler(Event_ShowStartupTipsPage_Click);
                m_loadedApplicationView.ProgrammingVisible_Changed += new EventHandler(Event_ProgrammingVisible_Changed);

                // The new view starts from the current controller and profile in ProfileDoc.
                m_loadedApplicationView.Initialize(Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.CurrentController, Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.CurrentProfile);

                if ((m_mainForm != null) &&
                    (m_loadedApplicationView.ProfileEditor != null))
                {
                    // The editor form moves into the view's own host, and the managed views are
                    // hidden while this happens.
                    m_viewManager.ViewsVisible = false;
                    m_loadedApplicationView.ProfileEditor.Child = m_mainForm;
                }

                // Each view chooses its sizing: free sizing with the restored size, or a fixed
                // width and height from the view.
                if (m_loadedApplicationView.WindowResizeable)
                {
                    WindowResizeable();
                }
                else
                {
                    WindowNotResizeable(m_loadedApplicationView.WindowWidth, m_loadedApplicationView.WindowHeight);
                }

                // The view replaces everything in LayoutRoot, including whatever view was there
                // before.
                this.LayoutRoot.Children.Clear();
                this.LayoutRoot.Children.Add(m_loadedApplicationView as System.Windows.Controls.UserControl);

                retVal = true;
            }
            else
            {
                PR("LoadControllerDll: Failed to grab an application view");
            }

            UpdateDriverVersion();
            UpdateSoftwareVersion();
            // Setting the event releases the wait in OnApplyTemplate; the skin id is stored only
            // after a view was built.
            m_waitForControllDllToLoad.Set();
            m_currentSkinId = skinId;
            return retVal;
        }

        private void UpdateDriverVersion()
        {
            if (m_loadedApplicationView != null)
            {
                // With no driver, the localized "not loaded" text is shown, or an empty string if
                // that text is null; otherwise the label, " - " and the VersionInfo text.
                if(DriverVersion == null)
                    m_loadedApplicationView.DriverVersionString = Localize.DriverNotLoaded != null ? Localize.DriverNotLoaded : string.Empty;
                else
                    m_loadedApplicationView.DriverVersionString = Localize.DriverVersion + " - " + DriverVersion;
            }
        }

        private void UpdateSoftwareVersion()
        {
            if (m_loadedApplicationView != null)
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                m_loadedApplicationView.SoftwareVersionString = Localize.SoftwareVersion != null ? Localize.SoftwareVersion + " - " + ver : m_loadedApplicationView.SoftwareVersionString;
            }
        }

        private IProfileDevice GetDeviceInterface(Guid balias)
        {
            IProfileDevice profileDevice = null;

            // The DLL name comes from the balias, with the "default" DLL as a fallback when that
            // file gives no interface.
            string fileName = Filenames.MakeDeviceDLLFilename(balias);
            string fileNameDefault = Filenames.MakeDeviceDLLFilename("default");

            profileDevice = GetDeviceInterface(fileName);
            if (profileDevice == null)
            {
                // try default
                profileDevice = GetDeviceInterface(fileNameDefault);
            }

            return profileDevice;
        }

        private IProfileDevice GetDeviceInterface(string filename)
        {
            IProfileDevice profileDevice = null;

            // Returns null when the file is missing or the interface cannot be taken from it.
            if (File.Exists(filename))
            {
                profileDevice = Reflection.GrabInterface(filename, "IProfileDevice") as IProfileDevice;
            }

            return profileDevice;
        }

        private void PopulateProductList()
        {
            // Seeds are reloaded, and m_seeds becomes a new list, so views given the old list keep
            // the old copy.
            Seeds.Instance.LoadSeeds();

            Seeds seeds = Seeds.Instance;
            m_seeds = new List<Seed>();
            foreach (Seed seed in seeds)
            {
                m_seeds.Add(seed);
            }
        }

        #endregion

        #region Events

        private void Event_SourceInitialized(object sender, EventArgs e)
        {
            // The window-procedure hook needs the window handle, which exists once
            // SourceInitialized fires.
            MaximiseWindow.InstallWndProcHook();
        }

        private void Event_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(m_mainForm != null)
            {
                // The managed views follow the window's visibility, but only once the editor form
                // exists.
                this.m_viewManager.ViewsVisible = this.IsVisible;
            }
        }

        private void Event_CloseButton_Clicked(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Event_MinimizeButton_Clicked(object sender, EventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Event_MaximizeButton_Clicked(object sender, EventArgs e)
        {
            // Maximized returns to Normal, and any other state, Minimized included, becomes
            // Maximized.
            switch (this.WindowState)
            {
                case WindowState.Maximized:
                    this.WindowState = WindowState.Normal;
                    break;

                default:
                    this.WindowState = WindowState.Maximized;
                    break;
            }
        }

        private void Event_ProgrammingVisible_Changed(object sender, EventArgs e)
        {
            // The views follow the sender's visibility; a sender that is not a UIElement shows
            // them.
            UIElement element = sender as UIElement;
            if (element != null)
            {
                this.m_viewManager.ViewsVisible = element.IsVisible;
            }
            else
            {
                this.m_viewManager.ViewsVisible = true;
            }
        }

        private void Event_SeedChanged(SeedChangedArgs args)
        {
            // Another seed has its own DLL, so its view is loaded even under the same skin id.
            m_currentSkinId = string.Empty;
            // The device and default ids are cleared so SetDevice searches fresh for the new seed,
            // with no suggested link name.
            m_connectedDevice = null;
            m_defaultAlias = Guid.Empty;
            m_defaultBalias = Guid.Empty;
            SetDevice(args.Seed, string.Empty);
        }

        private void Event_DeviceChanged(DeviceChangedArgs args)
        {
            string linkName = null;
            // No device: the driver text is reset and the DLL for the current seed is loaded,
            // unless that seed's balias equals m_defaultBalias; the link alias is used only when
            // the link names the current seed.
            if(args.Device == null)
            {
                DriverVersion = null;
                m_connectedDevice = null;
                UpdateDriverVersion();
                if (Zalvazo.DeviceSeeds.Seeds.Instance.CurBalias != m_defaultBalias)
                {
                    Guid alias = Guid.Empty;
                    if(m_linkBalias != Guid.Empty)
                    {
                        if(m_linkBalias == Zalvazo.DeviceSeeds.Seeds.Instance.CurBalias)
                        {
                            alias = m_linkAlias;
                        }
                    }

                    LoadControllerDLL(Zalvazo.DeviceSeeds.Seeds.Instance.CurSeed.Guid, alias);
                }
                return;
            }

            linkName = args.Device.LinkName;
            
            // The alias and driver version come from the device's link name, and the device is
            // looked up again in the device list.
            Guid newAlias = Zalvazo.Devices.TorontoDevice.GetAlias(linkName);
            DriverVersion = Zalvazo.Devices.TorontoDevice.GetDriverVersion(linkName);
            
            m_connectedDevice = Zalvazo.DeviceSeeds.Seeds.Instance.FindDeviceWithLinkName(linkName);

            // The DLL is reloaded only for a new alias. For example, a second broadcast for the
            // same device finds newAlias equal to m_defaultAlias and keeps the view.
            if (newAlias != m_defaultAlias)
            {
                LoadControllerDLL(Zalvazo.DeviceSeeds.Seeds.Instance.CurSeed.Guid, newAlias);
            }

            if(m_connectedDevice != null)
            {
                // The defaults are recorded after the reload check, so that the check compares
                // against the previous device.
                m_defaultAlias = Zalvazo.Devices.TorontoDevice.GetAlias(m_connectedDevice.LinkName);
                m_defaultBalias = Zalvazo.Devices.TorontoDevice.GetBalias(m_connectedDevice.LinkName);
            }
        }

        private void Event_HidDevicePluggedIn(Zalvazo.Devices.DeviceChangeEventArgs args)
        {
            // A new device's link name becomes SetDevice's suggestion for the current seed.
            SetDevice(Zalvazo.DeviceSeeds.Seeds.Instance.CurSeed, args.Device.LinkName);
        }

        private void Event_HidDeviceRemoved(Zalvazo.Devices.DeviceChangeEventArgs args)
        {
            if(m_connectedDevice != null)
            {
                // Removal of a device other than the connected one is ignored.
                if(string.Compare(args.Device.LinkName, m_connectedDevice.LinkName, true) != 0)
                {
                    return;
                }
            }
            // Passing the removed device's link name lets SetDevice drop m_connectedDevice when it
            // is that device.
            SetDevice(Zalvazo.DeviceSeeds.Seeds.Instance.CurSeed, args.Device.LinkName);
        }

        private void Event_LanguageChanged(NoArgs args)
        {
            ApplyLocalizationStrings();
        }

        private void Event_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // These steps run before the editor is asked about closing, so they also happen when
            // closing is then cancelled.
            CloseSplashScreen(); // close splash

            WindowRestore.Save(this);

            Zalvazo.ProfileEvents.EventsInstance.Events.EditorClosing.Broadcast(null);

			if (this.m_viewManager != null)
			{
                m_viewManager.SaveViewsStatus();
			}
            
            if (m_mainForm != null)
            {
                // The editor form may refuse to close, for example to keep unsaved work; the close
                // is then cancelled.
                if (!m_mainForm.AskForClose())
                {
                    e.Cancel = true;
                }
            }

			// The view is uninitialized only when closing goes ahead, and any exception from it is
			// ignored.
			if ((m_loadedApplicationView != null) && (!e.Cancel))
			{
                try
                {
                    m_loadedApplicationView.Uninitialize();
                }
                catch
                {
                }
			}
		}

        private void Event_ContactUs_Clicked(object sender, Zalvazo.CustomArgs.ContactUsArgs e)
        {
            // Each of these three handlers passes the URL from its arguments to Url.Launch
            // together with a fixed page of its own.
            Url.Launch(e.url, @"http://www.vendor.example/uk/info/contact.htm");
        }

        private void Event_DownloadProfiles_Clicked(object sender, Zalvazo.CustomArgs.DownloadProfilesArgs e)
        {
            Url.Launch(e.url, @"http://www.vendor.example/uk/down/profiles.htm");
        }

        private void Event_DownloadSoftware_Clicked(object sender, Zalvazo.CustomArgs.DownloadSoftwareArgs e)
        {
            Url.Launch(e.url, @"http://www.vendor.example/uk/down/drivers.php");
        }

        private void Event_ShowManual_Click(object sender, Zalvazo.CustomArgs.ViewManualArgs e)
        {
            bool exists = false;

            // If the view's manual cannot be launched, the localized manual file from
            // Folders.Manuals is opened. Its name is appended directly, so the folder text must
            // already end with a separator.
            exists = Url.Launch(e.url, e.htmlFile);
            if (exists == false)
            {
                string dir = Folders.Manuals;
                string file = dir + Pr0fileEditorForms.Localize.Manual;
                Url.Launch(file, null);
            }
        }

        private void Event_ShowStartupTipsPage_Click(object sender, EventArgs e)
        {
            // Each click opens a new startup page.
            StartupPage startupPage = new StartupPage();
            startupPage.Show();
        }

        #endregion


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window can be dragged by holding the left button anywhere that raises this
            // handler.
            this.DragMove();
        }

        /// <summary>
        /// RoutedEventHandler overload used by the context-menu items; the views use the
        /// EventHandler overload above.
        /// </summary>
        private void Event_CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PR(string message)
        {
            // Diagnostics go only to the console, prefixed with Identifyer.
            Console.WriteLine(Identifyer + " " + message);
        }
    }
}
