/*
 * Shows a fixed feed title in the w_title label, optionally in upper case, and reapplies the
 * chosen casing whenever the template is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Zalvazo.Branding.ProFlightCombat
{
    /// <summary>
    /// A control that shows the RSS feed title.
    /// </summary>
    public partial class RssFeed : UserControl
    {
        #region fields

        private const string TITLE = "ProFlight RSS Feed //";

        private bool m_titleToUpper = false;

        #endregion

        
        /// <summary>
        /// Empty constructor; initializes components
        /// </summary>
        public RssFeed()
        {
            InitializeComponent();
         
        }

        #region properties

        /// <summary>
        /// Gets or sets a value indicating whether the title is shown in upper case
        /// </summary>
        [System.ComponentModel.Category("RssFeed")]
        public bool TitletoUpper
        {
            get
            {
                return m_titleToUpper;
            }
            set
            {
                // The setter updates the label at once, so it can only be used after
                // InitializeComponent has created w_title. ToUpper uses the current culture.
                m_titleToUpper = value;
                if (m_titleToUpper == true)
                    w_title.Content = TITLE.ToUpper();
                else
                    w_title.Content = TITLE;
            }
        }

        #endregion // properties

        /// <summary>
        /// Initiates styling of the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Running the setter again with the stored flag restores the right casing on the label
            // after a template is applied.
            TitletoUpper = m_titleToUpper;
        }
    }
}
