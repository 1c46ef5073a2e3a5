using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using SmartTechnology;

namespace Zalvazo.Helpers
{
    /// <summary>
    /// The editor window has no frame (WindowStyle None): maximised, it would cover the task bar, and nothing
    /// would keep it from being made smaller than MainWindow.WindowMinimumWidth/Height. Its WM_GETMINMAXINFO is
    /// answered here with the work area of its monitor and that minimum.
    /// </summary>
    public static class MaximiseWindow
    {
        #region Native

        private const int WM_GETMINMAXINFO = 0x0024;
        private const int MONITOR_DEFAULTTONEAREST = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int x, y; }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int left, top, right, bottom; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO { public POINT ptReserved, ptMaxSize, ptMaxPosition, ptMinTrackSize, ptMaxTrackSize; }

        [StructLayout(LayoutKind.Sequential)]
        private class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor, rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, [In, Out] MONITORINFO info);

        #endregion

        /// <summary>
        /// Hooks the application's main window, the editor; called once its handle exists (SourceInitialized).
        /// </summary>
        public static void InstallWndProcHook()
        {
            IntPtr handle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            HwndSource.FromHwnd(handle).AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
                MONITORINFO info = new MONITORINFO();
                IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                if ((monitor != IntPtr.Zero) && GetMonitorInfo(monitor, info))
                {
                    // The maximised position is relative to the monitor's own corner.
                    mmi.ptMaxPosition.x = info.rcWork.left - info.rcMonitor.left;
                    mmi.ptMaxPosition.y = info.rcWork.top - info.rcMonitor.top;
                    mmi.ptMaxSize.x = info.rcWork.right - info.rcWork.left;
                    mmi.ptMaxSize.y = info.rcWork.bottom - info.rcWork.top;
                }
                mmi.ptMinTrackSize.x = MainWindow.WindowMinimumWidth;
                mmi.ptMinTrackSize.y = MainWindow.WindowMinimumHeight;
                Marshal.StructureToPtr(mmi, lParam, true);
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
