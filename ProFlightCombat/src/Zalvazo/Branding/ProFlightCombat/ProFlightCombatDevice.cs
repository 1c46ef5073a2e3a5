/*
 * The controller DLL's entry point, found by the host through IProfileDevice: it hands out the
 * ProFlightCombat skin as the application view and, as IGetStreamData, the files its views read
 * (BmpView.vue and its pictures), which the build embeds under their file names. Alone in the
 * controllers folder it also installs the controller definition it carries.
 */
using System.IO;
using System.Windows.Forms.Integration;
using SaiNode.Schema;
using SaiNode.Schema.SD;
using Zalvazo.DeviceSeeds;
using Zalvazo.Interfaces;

namespace Zalvazo.Branding.ProFlightCombat
{
    /// <summary>
    /// The ProFlightCombat controller
    /// </summary>
    public class ProFlightCombatDevice : IProfileDevice, IGetStreamData, IControllerDllContainsSeed
    {
        /// <summary>
        /// This DLL carries one skin, so every skin id gets it. A new view each time, because the
        /// host uninitialises the old one when it loads another. The host moves its profile editor
        /// into the view's ProfileEditor, which the skin's first page shows.
        /// </summary>
        public IApplicationView ApplicationView(string skinId)
        {
            ProFlightCombat view = new ProFlightCombat();
            view.ProfileEditor = new WindowsFormsHost();
            view.AddPage(0).Content = view.ProfileEditor;
            return view;
        }

        /// <summary>
        /// The embedded file of that name, or null when the DLL has none
        /// </summary>
        public Stream OpenStream(string name)
        {
            return typeof(ProFlightCombatDevice).Assembly.GetManifestResourceStream(name);
        }

        /// <summary>
        /// In single-controller mode the host loads no seed folder: the definition embedded in this
        /// DLL joins the (emptied) seed list instead.
        /// </summary>
        public void InstallSeed()
        {
            using (Stream stream = OpenStream(SeedFilename))
            {
                GenericSchemaReader reader = new GenericSchemaReader(SDSchema.Instance);
                if (stream != null && reader.Open(stream) && reader.Root is Profile)
                {
                    Seeds.Instance.Add(new Seed((Profile)reader.Root));
                }
            }
        }

        private const string SeedFilename = "ProFlightCombat.xml";
    }
}
