using System.Windows;
using SmartTechnology.Properties;

namespace Zalvazo.Helpers
{
    /// <summary>
    /// Keeps the editor window's place and size in the user settings. Only a resizable window's size is
    /// recorded or restored: a fixed size belongs to an error panel or a fixed-size view, not to the user.
    /// </summary>
    public class WindowRestore
    {
        #region Constructors

        /// <summary>
        /// Puts the window where it was last left. With nothing saved yet, the given place, size and state
        /// are taken as the saved ones.
        /// </summary>
        public WindowRestore(Window window, int width, int height, double left, double top, WindowState state)
        {
            Settings settings = Settings.Default;
            if (settings.width <= 0)
            {
                settings.left = left;
                settings.top = top;
                settings.width = width;
                settings.height = height;
                settings.maximised = (state == WindowState.Maximized);
            }
            window.Left = settings.left;
            window.Top = settings.top;
            RestoreWindowSize(window);
        }

        #endregion

        #region public methods

        public static void RestoreWindowSize(Window window)
        {
            Settings settings = Settings.Default;
            if ((window.ResizeMode == ResizeMode.NoResize) || (settings.width <= 0))
                return;
            window.Width = settings.width;
            window.Height = settings.height;
            if (settings.maximised)
                window.WindowState = WindowState.Maximized;
        }

        public static void Save(Window window)
        {
            // A maximised or minimised window's own size is not the one to come back to.
            Rect bounds = (window.WindowState == WindowState.Normal) ? new Rect(window.Left, window.Top, window.Width, window.Height) : window.RestoreBounds;
            Settings settings = Settings.Default;
            settings.left = bounds.Left;
            settings.top = bounds.Top;
            if (window.ResizeMode != ResizeMode.NoResize)
            {
                settings.width = bounds.Width;
                settings.height = bounds.Height;
                settings.maximised = (window.WindowState == WindowState.Maximized);
            }
            settings.Save();
        }

        #endregion
    }
}
