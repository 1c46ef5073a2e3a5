/*
 * The controller DLL's entry point, found by the host through IProfileDevice: it hands out the
 * ProFlightCombat skin as the application view and, as IGetStreamData, the files its views read
 * (BmpView.vue and its pictures), which the build embeds under their file names.
 */
using System.IO;
using Zalvazo.Interfaces;

namespace Zalvazo.Branding.ProFlightCombat
{
    /// <summary>
    /// The ProFlightCombat controller
    /// </summary>
    public class ProFlightCombatDevice : IProfileDevice, IGetStreamData
    {
        /// <summary>
        /// This DLL carries one skin, so every skin id gets it. A new view each time, because the
        /// host uninitialises the old one when it loads another.
        /// </summary>
        public IApplicationView ApplicationView(string skinId)
        {
            return new ProFlightCombat();
        }

        /// <summary>
        /// The embedded file of that name, or null when the DLL has none
        /// </summary>
        public Stream OpenStream(string name)
        {
            return typeof(ProFlightCombatDevice).Assembly.GetManifestResourceStream(name);
        }
    }
}
