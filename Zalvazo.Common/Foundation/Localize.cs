/*
 * The editor's localized strings (Localize.resx, English) and its menu pictures (plain
 * placeholders in Images/; magenta is their transparent colour).
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Pr0fileEditorForms
{
	/// <summary>
	/// Nothing is cached. Each string property asks the ResourceManager again, and each picture
	/// property decodes a fresh Bitmap from the assembly's embedded resources.
	/// </summary>
	public static class Localize
	{
		/// <summary>
		/// The base name must match the embedded Localize resources of this assembly. A key that is
		/// not there makes GetString return null, not throw.
		/// </summary>
		private static readonly ResourceManager s_resources = new ResourceManager("Pr0fileEditorForms.Localize", typeof(Localize).Assembly);

		/// <summary>Read on every call, so a language change shows at the next paint.</summary>
		private static string Get(string name)
		{
			// Language.Apply sets both CurrentUICulture and DefaultThreadCurrentUICulture, so
			// strings read on device threads follow the chosen language too. A culture with no
			// resources of its own falls back to the neutral English set.
			return s_resources.GetString(name, CultureInfo.CurrentUICulture);
		}

		/// <summary>
		/// The manifest name is built from the picture name; AdvCmd gives
		/// "Pr0fileEditorForms.Images.AdvCmd.bmp". A name with no matching resource yields a null
		/// stream, and the Bitmap constructor then throws.
		/// </summary>
		private static Image Picture(string name)
		{
			// Each call returns a new Bitmap that the caller owns and should dispose. GDI+ needs
			// the source stream to stay open for the Bitmap's whole life.
			return new Bitmap(typeof(Localize).Assembly.GetManifestResourceStream("Pr0fileEditorForms.Images." + name + ".bmp"));
		}

		/// <summary>
		/// Each property passes its own name as the resource key, so the property name and the resx
		/// key must stay identical.
		/// </summary>
		public static string Attribute { get { return Get("Attribute"); } }
		public static string AttributeValue { get { return Get("AttributeValue"); } }
		public static string Bands { get { return Get("Bands"); } }
		public static string BmpView { get { return Get("BmpView"); } }
		public static string Button { get { return Get("Button"); } }
		public static string ButtonComboClick2SelectButtons { get { return Get("ButtonComboClick2SelectButtons"); } }
		public static string Buttons { get { return Get("Buttons"); } }
		public static string CommandNewAdvanced { get { return Get("CommandNewAdvanced"); } }
		public static string CommandNewKeyPresses { get { return Get("CommandNewKeyPresses"); } }
		public static string CommandNewMacro { get { return Get("CommandNewMacro"); } }
		public static string CommandSupress { get { return Get("CommandSupress"); } }
		public static string Curvature { get { return Get("Curvature"); } }
		public static string CurveProfiles { get { return Get("CurveProfiles"); } }
		public static string Deadband { get { return Get("Deadband"); } }
		public static string DeleteUnusedCommands { get { return Get("DeleteUnusedCommands"); } }
		public static string DirectionalAxis { get { return Get("DirectionalAxis"); } }
		public static string DriverNotLoaded { get { return Get("DriverNotLoaded"); } }
		public static string DriverVersion { get { return Get("DriverVersion"); } }
		public static string EditBands { get { return Get("EditBands"); } }
		public static string Fallback { get { return Get("Fallback"); } }
		public static string Latched { get { return Get("Latched"); } }
		public static string Manual { get { return Get("Manual"); } }
		public static string Mouse { get { return Get("Mouse"); } }
		public static string MouseX { get { return Get("MouseX"); } }
		public static string MouseY { get { return Get("MouseY"); } }
		public static string NoFallback { get { return Get("NoFallback"); } }
		public static string Pov { get { return Get("Pov"); } }
		public static string SaturationShort { get { return Get("SaturationShort"); } }
		public static string SelectLanguage { get { return Get("SelectLanguage"); } }
		public static string Sensitivity { get { return Get("Sensitivity"); } }
		/// <summary>
		/// The key is spelled exactly as in the resx entry. Changing the spelling on only one side
		/// makes the lookup return null.
		/// </summary>
		public static string ShiftsateClick2AddCommand { get { return Get("ShiftsateClick2AddCommand"); } }
		public static string ShiftstateClick2SelectFallback { get { return Get("ShiftstateClick2SelectFallback"); } }
		public static string ShiftstateClick2name { get { return Get("ShiftstateClick2name"); } }
		public static string ShiftstateCreate { get { return Get("ShiftstateCreate"); } }
		public static string ShiftstateUnnamed { get { return Get("ShiftstateUnnamed"); } }
		public static string SoftwareVersion { get { return Get("SoftwareVersion"); } }
		public static string Unprogrammed { get { return Get("Unprogrammed"); } }
		public static string Untitled { get { return Get("Untitled"); } }
		public static string Value { get { return Get("Value"); } }
		public static string Way4 { get { return Get("Way4"); } }
		public static string Way8 { get { return Get("Way8"); } }

		/// <summary>
		/// The returned picture still holds its magenta pixels. Making them transparent is up to
		/// the code that draws it.
		/// </summary>
		public static Image AdvCmd { get { return Picture("AdvCmd"); } }
		public static Image DeleteBmp { get { return Picture("DeleteBmp"); } }
		public static Image KeyCmd { get { return Picture("KeyCmd"); } }
		public static Image MacroCmd { get { return Picture("MacroCmd"); } }
		public static Image NoEntry { get { return Picture("NoEntry"); } }
	}
}
