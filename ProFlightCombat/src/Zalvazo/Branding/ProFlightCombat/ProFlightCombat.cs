/*
 * Provides the main view a host application loads. It reports a fixed 900 by 675 window that can't
 * be resized, inserts styled tab pages into the w_navigation tab control on request, and turns its
 * minimise, maximise and close button clicks into events for the host to handle. Version strings
 * come in through properties whose setters notify the host. On close it first saves the shared
 * profile document if that document has a path and unsaved changes, and only then raises
 * Close_Clicked, so every host handler runs after the save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using Zalvazo.Interfaces;
using Zalvazo;
using ProFlightCombat.Properties;
using Zalvazo.Helpers;
using System.Globalization;
using Microsoft.Win32;
using Zalvazo.WPF_ControlLib;
using System.Windows.Media.Effects;
using SaiNode.Schema.SD;


namespace Zalvazo.Branding.ProFlightCombat
{
    /// <summary>
    /// Interaction logic for ProFlightCombat.xaml
    /// </summary>
    public partial class ProFlightCombat : UserControl, IApplicationView, IShowSeedList, System.Windows.Markup.IComponentConnector
    {

        #region fields

        /// <summary>
        /// These back WindowResizeable, WindowWidth and WindowHeight, so the host always gets a 900
        /// by 675 window from this view that can't be resized.
        /// </summary>
        private const bool IsWindowResizeable = false;
        private const int FixedWindowWidth = 900;
        private const int FixedWindowHeight = 675;

        /// <summary>
        /// Hold the last values given to DriverVersionString and SoftwareVersionString, and stay
        /// null until the host sets them.
        /// </summary>
        private string m_driverVersion;
        private string m_softwareVersion;

        #endregion // fields

        #region ViewEvents

        /// <summary>
        /// Every event raised here passes this view as sender and null, not EventArgs.Empty, as its
        /// arguments, so handlers must not read the arguments.
        /// </summary>
        public event EventHandler ViewInitialized;
        public event EventHandler ViewUninitialized;
        public event EventHandler Close_Clicked;
        public event EventHandler Maximize_Clicked;
        public event EventHandler Minimize_Clicked;
        public event EventHandler ShowTips_Clicked;
        public event Zalvazo.CustomArgs.DownloadProfilesEventHandler DownloadProfiles_Clicked;
        public event Zalvazo.CustomArgs.DownloadSoftwareEventHandler DownloadSoftware_Clicked;
        public event Zalvazo.CustomArgs.ViewManualEventHandler ViewManual_Clicked;
        public event Zalvazo.CustomArgs.ContactUsEventHandler ContactUs_Clicked;
        public event EventHandler ProgrammingVisible_Changed;
        public event EventHandler SoftwareVersionUpdated;
        public event EventHandler DriverVersionUpdated;

        #endregion //ViewEvents


        /// <summary>
        /// Empty constructor; initializes components
        /// </summary>
        public ProFlightCombat()
        {
            this.InitializeComponent();
        }



        /// <summary>
        /// A value indicating whether the application is resizeable
        /// </summary>
        public bool WindowResizeable
        {
            get { return IsWindowResizeable; }
        }

        /// <summary>
        /// A value indicating the width of the window
        /// </summary>
        public int WindowWidth
        {
            get { return FixedWindowWidth; }
        }

        /// <summary>
        /// A value indicating the height of the window
        /// </summary>
        public int WindowHeight
        {
            get { return FixedWindowHeight; }
        }

        /// <summary>
        /// Driver version
        /// </summary>
        public string DriverVersionString
        {
            get { return m_driverVersion; }
            // The value is stored before the event fires, so a DriverVersionUpdated handler that
            // reads DriverVersionString sees the new string. The event fires on every set, even
            // when the value is unchanged.
            set { m_driverVersion = value; if (null != DriverVersionUpdated) DriverVersionUpdated(this, null); }
        }

        /// <summary>
        /// Software version
        /// </summary>
        public string SoftwareVersionString
        {
            get { return m_softwareVersion; }
            // Follows the same order as the driver version: store the value, then raise
            // SoftwareVersionUpdated on every set.
            set { m_softwareVersion = value; if (null != SoftwareVersionUpdated) SoftwareVersionUpdated(this, null); }
        }
        /// <summary>
        /// The list of seeds that will be displayed when a device is clicked
        /// </summary>
        public List<Zalvazo.DeviceSeeds.Seed> SeedList { get; set; }

        /// <summary>
        /// Profile Editor to inject into the application interface.
        /// </summary>
        public System.Windows.Forms.Integration.WindowsFormsHost ProfileEditor { get; set; }

        /// <summary>
        /// Lits of languages that that the editor and the application supports.
        /// </summary>
        public List<System.Globalization.CultureInfo> LanguageList { get; set; }

        /// <summary>
        /// Calls the save function of the profile editor when closing.
        /// </summary>
        public static void Save()
        {
            // A profile is saved only if it is already bound to a file path. An untitled profile
            // with an empty or null path is left as it is, and closing never asks for a location.
            if (!string.IsNullOrEmpty(Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.Doc.Title.Path))
            {
                // A profile with no changes is skipped, so closing without edits writes nothing.
                if (Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.IsDirty)
                {
                    // OnSavingDoc is called with the path before File.Save writes the document to
                    // that same path. Keep this order if either step changes.
                    Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.OnSavingDoc(Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.Doc.Title.Path);
                    Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.Doc.File.Save(Zalvazo.ProfileEditorControl.ProfileDoc.Instance.Profile.Doc.Title.Path);
                }
            }
        }

        /// <summary>
        /// Initialize() is called when the view is instantiated by the host.  
        /// </summary>
        public void Initialize(Controller controller, SaiNode.Schema.SD.Profile profile)
        {
            // Inform the host the view is initialilzed.
            if (null != ViewInitialized)
                ViewInitialized(this, null);
        }

        /// <summary>
        /// Informs the host that the view is uninitialized.
        /// </summary>
        public void Uninitialize()
        {
            // The null check lets the view be uninitialized even when the host never subscribed.
            if (null != ViewUninitialized)
                ViewUninitialized(this, null);
        }

        /// <summary>
        /// Inserts a new page into the tab control at the given index.
        /// </summary>
        /// <returns>Returns the tab item that was just added to the tab control.</returns>
        public TabItem AddPage(int index)
        {
            TabItem newTab = new TabItem();
            // The index is clamped into 0..Items.Count so Insert never throws. With 4 existing
            // tabs, -3 inserts at the front and 10 appends as the fifth tab.
            if (index < 0)
                index = 0;
            if (index > w_navigation.Items.Count)
                index = w_navigation.Items.Count;
            w_navigation.Items.Insert(index, newTab);
            // The style is looked up by key in this control's resources after the tab is inserted.
            // If the key is missing or the resource is not a Style, the as cast yields null and
            // the tab keeps its default look.
            newTab.Style = Resources["TabItemStyle1"] as Style;
            return newTab;
        }

        /// <summary>
        /// Removes warning like "The event 'Zalvazo.Branding.ProFlightCombat.ProFlightCombat.ShowTips_Clicked' is never used".
        /// </summary>
        private void RemoveCompilerWarnings()
        {
            this.ShowTips_Clicked(this, null);
            this.DownloadProfiles_Clicked(this, null);
            this.DownloadSoftware_Clicked(this, null);
            this.ViewManual_Clicked(this, null);
            this.ContactUs_Clicked(this, null);
            this.ProgrammingVisible_Changed(this, null);
        }



        #region Events

        /// <summary>
        /// Method that is called when the close button is clicked.    
        /// </summary>
        /// <remarks>Saves the profile if it has changed.</remarks>
        private void Event_Close_Click(object sender, RoutedEventArgs e)
        {
            // The save runs before Close_Clicked is raised, so a changed profile is written before
            // any host handler responds to the close.
            ProFlightCombat.Save();

            if (null != Close_Clicked)
                Close_Clicked(this, null);
        }

        /// <summary>
        /// Method that is called when the maximize button is clicked.
        /// </summary>
        private void Event_Maximize_Click(object sender, RoutedEventArgs e)
        {
            // Only forwards the request to the host, which does any resizing; WindowResizeable
            // still reports false.
            if (null != Maximize_Clicked)
                Maximize_Clicked(this, null);
        }

        /// <summary>
        /// Method that is called when the minimize button is clicked.
        /// </summary>
        private void Event_Minimize_Click(object sender, RoutedEventArgs e)
        {
            // Only forwards the click to the host; nothing happens when no handler is attached.
            if (null != Minimize_Clicked)
                Minimize_Clicked(this, null);
        }

        #endregion

    }
}
