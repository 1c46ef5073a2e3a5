/*
 * A plain WinForms start for the profile editor. It does the host part of SmartTechnology's main
 * window (WPF, which cannot run here) and no more: it holds a MainForm, loads the controller
 * definitions (seeds) and picks one, loads that definition's controller DLL and shows it in the
 * editor for the plugged-in device, starts the device manager, and asks the editor before closing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Zalvazo;
using Zalvazo.CustomArgs;
using Zalvazo.Devices;
using Zalvazo.DeviceSeeds;
using Zalvazo.File;
using Zalvazo.Helpers;
using Zalvazo.Interfaces;
using Zalvazo.ProfileEditorControl;

namespace EditorHost
{
	public class HostForm : Form
	{
		#region Member Variables
		private MainForm m_mainForm;
		private Guid m_alias = Guid.Empty;
		#endregion

		#region Constructors
		/// <summary>
		/// Events are registered before the seeds load, so the SeedChanged raised by picking the
		/// initial seed already shows its controller.
		/// </summary>
		public HostForm()
		{
			Text = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
			ClientSize = new Size(900, 640);

			IProfileEvents profileEvents = Zalvazo.ProfileEvents.EventsInstance.Events;
			profileEvents.SeedChanged.Register(Event_SeedChanged);
			profileEvents.HidDevicePluggedIn.Register(Event_HidDevicePluggedIn);
			profileEvents.HidDeviceRemoved.Register(Event_HidDeviceRemoved);

			m_mainForm = new MainForm();
			m_mainForm.Dock = DockStyle.Fill;
			Controls.Add(m_mainForm);
			m_mainForm.Font = SystemFonts.DefaultFont;
			m_mainForm.CreateControl();

			ProfileDoc.Instance.Profile.SetInitialDirectory(Folders.Profile);
			Seeds.Instance.LoadSeeds();
			if (!Seeds.Instance.SetInitialSeed())
			{
				Seeds.Instance.CurIndex = 0;
			}
			ConnectedDevicesManager.Instance.Manager.Start();
		}
		#endregion

		#region public properties
		public MainForm Editor
		{
			get { return m_mainForm; }
		}
		#endregion

		#region private methods
		/// <summary>
		/// Loads the definition's controller DLL (else the "default" one) and shows it for the
		/// plugged-in device of that definition; the view is rebuilt only when that device's alias
		/// (the skin id) changes.
		/// </summary>
		private void ShowController(Seed seed, bool always)
		{
			Device device = Seeds.Instance.FindPluggedInDeviceWithBalias(seed.Guid);
			Guid alias = device != null ? TorontoDevice.GetAlias(device.LinkName) : Guid.Empty;
			if (!always && alias == m_alias)
				return;

			IProfileDevice dll = GetDeviceInterface(Filenames.MakeDeviceDLLFilename(seed.Guid));
			if (dll == null)
			{
				dll = GetDeviceInterface(Filenames.MakeDeviceDLLFilename("default"));
			}
			if (dll == null)
			{
				PR("No controller DLL for " + seed.Guid + " in " + Folders.Controllers);
				return;
			}
			m_alias = alias;
			m_mainForm.ShowController(dll, alias);
		}

		private IProfileDevice GetDeviceInterface(string filename)
		{
			return File.Exists(filename) ? Reflection.GrabInterface(filename, "IProfileDevice") as IProfileDevice : null;
		}

		private void PR(string message)
		{
			Console.WriteLine("EH: " + message);
		}
		#endregion

		#region Events
		private void Event_SeedChanged(SeedChangedArgs args)
		{
			ShowController(args.Seed, true);
		}

		private void Event_HidDevicePluggedIn(DeviceChangeEventArgs args)
		{
			PR("Plugged in: " + args.Device.LinkName);
			ShowController(Seeds.Instance.CurSeed, false);
		}

		private void Event_HidDeviceRemoved(DeviceChangeEventArgs args)
		{
			PR("Removed: " + args.Device.LinkName);
			ShowController(Seeds.Instance.CurSeed, false);
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			m_mainForm.ActiveHidControlInput();
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			m_mainForm.DeactivateHidControlInput();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			ViewManager.Instance.Manager.SaveViewsStatus();
			if (!m_mainForm.AskForClose())
			{
				e.Cancel = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IProfileEvents profileEvents = Zalvazo.ProfileEvents.EventsInstance.Events;
				profileEvents.SeedChanged.Unregister(Event_SeedChanged);
				profileEvents.HidDevicePluggedIn.Unregister(Event_HidDevicePluggedIn);
				profileEvents.HidDeviceRemoved.Unregister(Event_HidDeviceRemoved);
			}
			base.Dispose(disposing);
		}
		#endregion
	}

	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new HostForm());
		}
	}
}
