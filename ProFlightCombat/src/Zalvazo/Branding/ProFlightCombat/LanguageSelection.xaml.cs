/*
 * Combines a toggle check box and a FlagGrid into a picker that opens and closes. The XAML
 * triggers fade the grid in on Checked and out on Unchecked over 0.2 s. The code raises bubbling
 * open and closed routed events on every toggle, so containers can react. Open and Close drive the
 * check box, and a LanguageChanged broadcast closes the picker if it is showing.
 */
using System.Windows;

using Zalvazo.WPF_ControlLib;
using Zalvazo.Localization;
using Pr0fileEditorForms;
using Zalvazo.ProfileEvents;
using Zalvazo.Branding.ProFlightCombat;

namespace Zalvazo.Branding.ProFlightCombat
{
    public partial class LanguageSelection 
    {
        /// <summary>
        /// Bubbling routed event registered as "LanguageSelectionOpen". Ancestors can catch it with
        /// AddHandler without holding a reference to this control.
        /// </summary>
        public static readonly RoutedEvent LanguageSelectionOpenEvent = EventManager.RegisterRoutedEvent("LanguageSelectionOpen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LanguageSelection));
        public event RoutedEventHandler LanguageSelectionOpened
        {
            add { AddHandler(LanguageSelectionOpenEvent, value); }
            remove { RemoveHandler(LanguageSelectionOpenEvent, value); }
        }

        public static readonly RoutedEvent LanguageSelectionClosedEvent = EventManager.RegisterRoutedEvent("LanguageSelectionClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LanguageSelection));
        public event RoutedEventHandler LanguageSelectionClosed
        {
            add { AddHandler(LanguageSelectionClosedEvent, value); }
            remove { RemoveHandler(LanguageSelectionClosedEvent, value); }
        }

        public LanguageSelection()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Setup Event Handlers
            w_langguageCheckBox.Checked += Event_LangguageCheckBox_Checked;
            w_langguageCheckBox.Unchecked += Event_LangguageCheckBox_Unchecked;

            EventsInstance.Events.LanguageChanged.Register(Event_Language_Changed);
        }

        public void ApplyLocalizationStrings()
        {
            w_languageSelectGrid.ApplyLocalizationStrings();
        }

        public void Open()
        {
            // Changing IsChecked to true fires Checked, whose handler raises the open event.
            w_langguageCheckBox.IsChecked = true;
        }

        public void Close()
        {
            // Unchecked's handler raises the closed event.
            w_langguageCheckBox.IsChecked = false;
        }

        #region Helper Methods
        private void RaiseLanguageSelectionOpenEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(LanguageSelectionOpenEvent);
            RaiseEvent(e);
        }

        private void RaiseLanguageSelectionClosedEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(LanguageSelectionClosedEvent);
            RaiseEvent(e);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs for every LanguageChanged broadcast, including the one FlagGrid sends after a flag
        /// click, which is how picking a language closes the picker. When the picker is already
        /// closed, nothing is raised.
        /// </summary>
        private void Event_Language_Changed( Zalvazo.CustomArgs.NoArgs args )
        {
            // Close the language selection if it is shown
            if (w_langguageCheckBox.IsChecked == true)
            {
                w_langguageCheckBox.IsChecked = false;
            }
        }

        private void Event_LangguageCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Raise the "close" event
            RaiseLanguageSelectionClosedEvent();
        }

        private void Event_LangguageCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Raise the "open" event
            RaiseLanguageSelectionOpenEvent();
        }

        #endregion

    }
}
