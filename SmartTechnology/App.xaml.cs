using System;
using System.Windows;
using System.Windows.Threading;

namespace SmartTechnology
{
    /// <summary>
    /// Starts the editor window (SmartTechnology.xaml).
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// MainWindow throws SystemException("SilentlyShutDown") from its constructor when its settings were corrupt
        /// (it has already started a fresh copy): the process then ends quietly. Made from StartupUri, the window's
        /// exception arrives wrapped (XamlParseException, TargetInvocationException), so the whole chain is searched.
        /// </summary>
        private void Event_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            for (Exception exception = e.Exception; exception != null; exception = exception.InnerException)
            {
                if (exception.GetType() == typeof(SystemException) && exception.Message == "SilentlyShutDown")
                {
                    e.Handled = true;
                    Shutdown();
                    return;
                }
            }
        }
    }
}
