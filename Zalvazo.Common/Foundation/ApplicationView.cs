/*
 * What a controller DLL offers its host: the entry class (IProfileDevice), the WPF skin it hands out
 * (IApplicationView, a UserControl) and, in single-controller mode, its own definition. Mono loads
 * these types as long as the WPF members are not called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.Integration;
using SaiNode.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;

namespace Zalvazo.Interfaces
{
	/// <summary>
	/// The class the host looks for in a controller DLL; it also hands out the files the editor's
	/// views read.
	/// </summary>
	public interface IProfileDevice : IGetStreamData
	{
		/// <summary>The skin for a device alias (skinId is the alias Guid as a string).</summary>
		IApplicationView ApplicationView(string skinId);
	}

	/// <summary>The skin: a WPF UserControl that also implements IShowSeedList.</summary>
	public interface IApplicationView
	{
		event EventHandler Close_Clicked;
		event EventHandler Maximize_Clicked;
		event EventHandler Minimize_Clicked;
		event EventHandler ShowTips_Clicked;
		event EventHandler ProgrammingVisible_Changed;
		event ContactUsEventHandler ContactUs_Clicked;
		event DownloadProfilesEventHandler DownloadProfiles_Clicked;
		event DownloadSoftwareEventHandler DownloadSoftware_Clicked;
		event ViewManualEventHandler ViewManual_Clicked;

		bool WindowResizeable { get; }
		int WindowWidth { get; }
		int WindowHeight { get; }
		string DriverVersionString { get; set; }
		string SoftwareVersionString { get; set; }
		/// <summary>Where the host puts the WinForms editor; null when the skin has no place for it.</summary>
		WindowsFormsHost ProfileEditor { get; }

		void Initialize(Controller controller, Profile profile);
		void Uninitialize();
	}

	/// <summary>The definitions a skin offers to pick from.</summary>
	public interface IShowSeedList
	{
		List<Seed> SeedList { get; set; }
	}

	/// <summary>A single-controller DLL that adds its own definition to the (emptied) seed list.</summary>
	public interface IControllerDllContainsSeed
	{
		void InstallSeed();
	}
}
