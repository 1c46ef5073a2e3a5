/*
 * Opens the URL held in each button's Tag when the button is clicked, by passing it to
 * Process.Start. Any exception from that call, including one from a missing or invalid Tag, is
 * caught and ignored, so a click never throws.
 */
using System;
using System.Windows;
using System.Diagnostics;
using Zalvazo.WPF_ControlLib;


namespace ProFlightCombat
{
    public partial class SocialNetworkingLinks
    {
        #region Constructor 

        public SocialNetworkingLinks()
        {
            InitializeComponent();
        }
	#endregion 

        private void Event_Button_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null) return;

            LaunchUrl(element.Tag as string);
        }

        private void LaunchUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
            }
        }

    }
}
