/*
 * Builds a fixed-width tips window in code, with no XAML. Its checkbox writes the show-at-startup
 * choice into the user settings and saves them on every click. The static ShowStartupPage reads
 * the same setting, so a caller can check it before opening the page.
 */
using System.Windows;
using System.Windows.Controls;
using SmartTechnology.Properties;

namespace SmartTechnology
{
    /// <summary>
    /// The startup tips page: a few hints on the editor, and the user's choice whether the page opens at startup.
    /// </summary>
    public class StartupPage : Window
    {
        private const string Tips =
            "Choose the controller definition from the list when more than one is installed.\n\n" +
            "Select a control in the picture or in the grid to see and change its command.\n\n" +
            "Save your profile before closing: the editor asks if there are unsaved changes.";

        public StartupPage()
        {
            Title = "Tips";
            Width = 400;
            // Only the width is fixed; the height follows the wrapped text, the checkbox and the
            // button.
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The box starts from the saved choice, so reopening the page shows what was last
            // chosen.
            CheckBox showAtStartup = new CheckBox { Content = "Show this page at startup", IsChecked = ShowStartupPage, Margin = new Thickness(10) };
            showAtStartup.Click += delegate
            {
                // IsChecked is a nullable bool; comparing it with true turns an unset state into
                // false.
                Settings.Default.ShowStartupPage = (showAtStartup.IsChecked == true);
                Settings.Default.Save();
            };
            Button close = new Button { Content = "Close", Width = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += delegate { Close(); };

            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = Tips, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) });
            panel.Children.Add(showAtStartup);
            panel.Children.Add(close);
            Content = panel;
        }

        /// <summary>
        /// True while the user wants the tips page at startup (the default).
        /// </summary>
        public static bool ShowStartupPage
        {
            get { return Settings.Default.ShowStartupPage; }
        }
    }
}
