/*
 * Keeps a wrap panel of flag radio buttons in step with the current UI culture. Each button's Tag
 * holds a culture LCID as a string. A click parses that LCID, hands it to Language.SetCulture and
 * broadcasts LanguageChanged. Every broadcast, from here or from elsewhere, re-checks the button
 * whose LCID equals CultureInfo.CurrentUICulture. OnApplyTemplate registers that listener, checks
 * the starting flag and sets each flag's tooltip to its culture's native name.
 */
using System;
using System.Windows;
using Pr0fileEditorForms;
using Zalvazo.ProfileEvents;
using Zalvazo.WPF_ControlLib;
using Zalvazo.Localization;
using System.Globalization;
using System.Windows.Controls;

namespace Zalvazo.Branding.ProFlightCombat
{
    /// <summary>
    /// Interaction logic for FlagGrid.xaml
    /// </summary>
    public partial class FlagGrid : UserControl
    {
        public FlagGrid()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            EventsInstance.Events.LanguageChanged.Register(Event_Language_Changed);

            GetLanguage();
            SetToolTips();
        }

        public void ApplyLocalizationStrings()
        {
            w_languageLabel.Content = Localize.SelectLanguage.ToUpper()+" //";
        }

        private void SetLanguage(Int32 id)
        {
            Zalvazo.Localization.Language.SetCulture(id);

            // Broadcasts only after the culture is set, so that listeners, including
            // Event_Language_Changed here, read the new culture.
            EventsInstance.Events.LanguageChanged.Broadcast(new Zalvazo.CustomArgs.NoArgs());
        }

        private void SetToolTips()
        {
            foreach (FrameworkElement child in w_flagPanel.Children)
            {
                Int32 LCID;
                // Children whose Tag is not a numeric string are skipped. A Tag of "1031" parses
                // to 1031, and new CultureInfo(1031) throws if the system has no such culture.
                if (Int32.TryParse(child.Tag as string, out LCID))
                {
                    CultureInfo ci = new CultureInfo(LCID);
                    ImageRadioButton imageRadioButton = child as ImageRadioButton;
                    if (imageRadioButton != null)
                    {
                        imageRadioButton.ToolTip = ci.NativeName.ToUpper();
                    }
                }
            }
        }

        private void GetLanguage()
        {
            Int32 curLang = CultureInfo.CurrentUICulture.LCID;
            foreach (FrameworkElement child in w_flagPanel.Children)
            {
                Int32 LCID;
                if (Int32.TryParse(child.Tag as string, out LCID))
                {
                    // Only the first matching button is checked. If no Tag matches the current
                    // culture, this method changes nothing.
                    if (LCID == curLang)
                    {
                        ImageRadioButton imageRadioButton = child as ImageRadioButton;
                        if (imageRadioButton != null)
                        {
                            imageRadioButton.IsChecked = true;
                            break;
                        }
                    }
                }
            }
        }

        #region Event Handlers

        private void Event_Language_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement flag = sender as FrameworkElement;
            Int32 LCID;
            if (Int32.TryParse(flag.Tag as string, out LCID))
            {
                SetLanguage(LCID);
            }
        }

        private void Event_Language_Changed( Zalvazo.CustomArgs.NoArgs args )
        {
            GetLanguage();
        }

        #endregion
    }
}
