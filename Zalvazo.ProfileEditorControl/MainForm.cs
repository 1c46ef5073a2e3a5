/*
 * The WinForms profile editor a host window holds (a UserControl, so a WindowsFormsHost can take
 * it). ShowController builds the controller's product view from the controller DLL's streams and
 * the profile ProfileDoc holds; the tool strip runs ProfileDoc's profile commands. Live control
 * values reach the views only while the host has the editor's HID input active.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.DeviceSeeds;
using Zalvazo.Exceptions;
using Zalvazo.Interfaces;

namespace Zalvazo.ProfileEditorControl
{
	public class MainForm : UserControl
	{
		#region Member Variables
		/// <summary>
		/// The id the product view answers to in SetViewById.
		/// </summary>
		private const string ProductViewId = "BmpView";
		private const string ProfileFilter = "Profiles (*.xml)|*.xml|All files (*.*)|*.*";

		private IProfileEvents m_profileEvents = Zalvazo.ProfileEvents.EventsInstance.Events;
		private ViewManager m_viewManager = ViewManager.Instance.Manager;

		private ToolStrip m_toolStrip;
		private ToolStripButton m_newButton;
		private ToolStripButton m_openButton;
		private ToolStripButton m_saveButton;
		private ToolStripButton m_saveAsButton;
		private Panel m_viewPanel;
		#endregion

		#region Constructors
		public MainForm()
		{
			InitializeComponent();
			m_profileEvents.SetViewById.Register(Event_SetViewById);
			m_profileEvents.ToolStripVisible.Register(Event_ToolStripVisible);
			m_profileEvents.NewProfileData.Register(Event_NewProfileData);
		}
		#endregion

		#region public methods
		/// <summary>
		/// Replaces the shown views with the product view of this controller DLL, filled from the
		/// current controller definition and profile. A profile of another definition (or none yet)
		/// gives way to a new one for this definition. A view whose config fails is left out. The
		/// alias (the device's skin id) changes nothing in the product view.
		/// </summary>
		public void ShowController(IProfileDevice device, Guid alias)
		{
			CloseViews();

			ProfileDocument doc = ProfileDoc.Instance.Profile;
			if (doc.CurrentController == null || doc.CurrentController.Guid != Seeds.Instance.CurBalias)
			{
				doc.New();
			}

			BmpView.View view = new BmpView.View();
			((IDeviceView)view).SetId(ProductViewId);
			m_viewPanel.Controls.Add(view);
			try
			{
				view.Initialize(device);
				view.InitData(doc.CurrentProfile, doc.CurrentController);
				m_viewManager.Add(view);
			}
			catch (ViewFailedException e)
			{
				PR(e.Message);
				view.Close();
				view.Dispose();
			}
		}

		/// <summary>
		/// Asks to save a changed profile: yes saves (false if that is cancelled), no discards,
		/// cancel returns false so the host keeps the editor open.
		/// </summary>
		public bool AskForClose()
		{
			if (!ProfileDoc.Instance.Profile.IsDirty)
				return true;
			switch (MessageBox.Show(this, "The profile has changed. Save the changes?", "Profile", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
			{
				case DialogResult.Yes:
					return Save(false);
				case DialogResult.No:
					return true;
				default:
					return false;
			}
		}

		public void ActiveHidControlInput()
		{
			ConnectedDevicesManager.Instance.Manager.InputActive = true;
		}

		/// <summary>
		/// Live values stop reaching the views, and the views drop the regions they had lit.
		/// </summary>
		public void DeactivateHidControlInput()
		{
			ConnectedDevicesManager.Instance.Manager.InputActive = false;
			m_profileEvents.EditorLostFocus.Broadcast(EventArgs.Empty);
		}
		#endregion

		#region private methods
		/// <summary>
		/// The views leave the profile events before they go.
		/// </summary>
		private void CloseViews()
		{
			foreach (IProfileView view in m_viewManager.Views)
			{
				((BmpView.View)view).Close();
				((Control)view).Dispose();
			}
			m_viewManager.Clear();
		}

		/// <summary>
		/// Writes the profile to its file, asking for one first when it has none or saveAs is set.
		/// False when the user cancels the file dialog.
		/// </summary>
		private bool Save(bool saveAs)
		{
			string path = ProfileDoc.Instance.Profile.Doc.Title.Path;
			if (saveAs || string.IsNullOrEmpty(path))
			{
				using (SaveFileDialog dialog = new SaveFileDialog())
				{
					dialog.Filter = ProfileFilter;
					dialog.InitialDirectory = ProfileDoc.Instance.Profile.InitialDirectory;
					if (dialog.ShowDialog(this) != DialogResult.OK)
						return false;
					path = dialog.FileName;
				}
			}
			ProfileDoc.Instance.Profile.OnSavingDoc(path);
			ProfileDoc.Instance.Profile.Doc.File.Save(path);
			return true;
		}

		private void PR(string message)
		{
			Console.WriteLine("PE: " + message);
		}
		#endregion

		#region Events
		private void Event_New_Click(object sender, EventArgs e)
		{
			if (AskForClose())
				ProfileDoc.Instance.Profile.New();
		}

		private void Event_Open_Click(object sender, EventArgs e)
		{
			if (!AskForClose())
				return;
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = ProfileFilter;
				dialog.InitialDirectory = ProfileDoc.Instance.Profile.InitialDirectory;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					ProfileDoc.Instance.Profile.Open(dialog.FileName);
			}
		}

		private void Event_Save_Click(object sender, EventArgs e)
		{
			Save(false);
		}

		private void Event_SaveAs_Click(object sender, EventArgs e)
		{
			Save(true);
		}

		private void Event_SetViewById(SetViewByIdArgs args)
		{
			m_viewManager.Show(args.ViewId);
		}

		/// <summary>
		/// A profile opened or made new is shown in every view.
		/// </summary>
		private void Event_NewProfileData(NewProfileDataArgs args)
		{
			foreach (IProfileView view in m_viewManager.Views)
			{
				((BmpView.View)view).InitData(args.Profile, args.Controller);
			}
		}

		private void Event_ToolStripVisible(ToolStripVisibleArgs args)
		{
			m_toolStrip.Visible = args.Visible;
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CloseViews();
				m_profileEvents.SetViewById.Unregister(Event_SetViewById);
				m_profileEvents.ToolStripVisible.Unregister(Event_ToolStripVisible);
				m_profileEvents.NewProfileData.Unregister(Event_NewProfileData);
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.m_toolStrip = new ToolStrip();
			this.m_newButton = new ToolStripButton();
			this.m_openButton = new ToolStripButton();
			this.m_saveButton = new ToolStripButton();
			this.m_saveAsButton = new ToolStripButton();
			this.m_viewPanel = new Panel();
			this.m_toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_toolStrip
			// 
			this.m_toolStrip.GripStyle = ToolStripGripStyle.Hidden;
			this.m_toolStrip.Items.AddRange(new ToolStripItem[] { this.m_newButton, this.m_openButton, this.m_saveButton, this.m_saveAsButton });
			this.m_toolStrip.Name = "ToolStrip";
			this.m_toolStrip.Visible = false;
			this.m_newButton.Text = "New";
			this.m_newButton.Click += new EventHandler(this.Event_New_Click);
			this.m_openButton.Text = "Open...";
			this.m_openButton.Click += new EventHandler(this.Event_Open_Click);
			this.m_saveButton.Text = "Save";
			this.m_saveButton.Click += new EventHandler(this.Event_Save_Click);
			this.m_saveAsButton.Text = "Save As...";
			this.m_saveAsButton.Click += new EventHandler(this.Event_SaveAs_Click);
			// 
			// m_viewPanel
			// 
			this.m_viewPanel.Dock = DockStyle.Fill;
			this.m_viewPanel.Name = "ViewPanel";
			// 
			// MainForm
			// 
			this.Controls.Add(this.m_viewPanel);
			this.Controls.Add(this.m_toolStrip);
			this.Name = "MainForm";
			this.Size = new Size(900, 600);
			this.m_toolStrip.ResumeLayout(false);
			this.m_toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
