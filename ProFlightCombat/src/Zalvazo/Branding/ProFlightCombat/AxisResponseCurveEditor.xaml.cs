/*
 * Keeps two guide lines over a response-curve control aligned with two saturation sliders, and
 * places a crosshair image at a given axis position. Each slider's ValueChanged handler moves only
 * its own line, and the Loaded handler places both once, because all positions come from
 * ActualWidth and ActualHeight, which are zero until layout has run. Every update copies the
 * element's Margin, changes one or two sides, and writes it back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Zalvazo.Branding.ProFlightCombat
{
    /// <summary>
    /// UserControl that edits the axis response curve
    /// </summary>
    public partial class AxisResponseCurveEditor : UserControl 
    {
        #region Constructor

        public        AxisResponseCurveEditor()
        {
            //Required Init function for the xaml elements
            InitializeComponent();

            //Once the control is loaded we can do operations that need to know the actual
            //height width of our UI, this wasn't available prior to this
            Loaded          += Event_AxisResponseCurveEditor_Loaded;
        }

        #endregion Constructor

        #region Properties

        public Visibility CrosshairVisibility
        {
            get { return this.w_crossHair.Visibility; }
            set { this.w_crossHair.Visibility = value; }
        }

        #endregion Properties

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        private void UpdateHorizontalLinePosition()
        {
            if (w_horizontalLine != null)
            {
                Thickness currentMargin = w_horizontalLine.Margin;
                // The line's own height is subtracted so that at the slider maximum the line still
                // sits inside the curve area.
                currentMargin.Bottom = CalculatePosition(w_ySaturation.Minimum, w_ySaturation.Maximum, w_responseCurve.ActualHeight - w_horizontalLine.ActualHeight, w_ySaturation.Value);

                w_horizontalLine.Margin = currentMargin;
            }

        }

        private void UpdateVerticalLinePosition()
        {
            if (w_verticalLine != null)
            {
                Thickness currentMargin = w_verticalLine.Margin;
                // Same mapping as the horizontal line, applied to the Left margin and the widths.
                currentMargin.Left = CalculatePosition(w_xSaturation.Minimum, w_xSaturation.Maximum, w_responseCurve.ActualWidth - w_verticalLine.ActualWidth, w_xSaturation.Value);
                w_verticalLine.Margin = currentMargin;
            }

        }

        /// <summary>
        /// xPercent and yPercent are fractions from 0 to 1, since they multiply the sizes directly.
        /// </summary>
        public void UpdateCrossHairPosition(double xPercent, double yPercent)
        {
            if (w_crossHair != null)
            {
                Thickness currentMargin = w_crossHair.Margin;

                double width = w_responseCurve.ActualWidth * xPercent;
                double height = w_responseCurve.ActualHeight * yPercent;

                // Half the image size is subtracted to centre it on the point: width 200 and
                // xPercent 0.5 give 100, minus 8 for a 16-wide image, so Left is 92.
                currentMargin.Left = width - (w_crossHair.Width / 2);
                currentMargin.Bottom = height - (w_crossHair.Height / 2);

                // Top and Right are cleared because the image is aligned left and bottom, so only
                // Left and Bottom should place it.
                currentMargin.Top = 0;
                currentMargin.Right = 0;

                w_crossHair.Margin = currentMargin;
            }

        }

        /// <summary>
        /// Maps value linearly from min..max onto 0..width: min 0, max 100, value 25 and width 190
        /// give 0.25 × 190 = 47.5.
        /// </summary>
        private double CalculatePosition(double min, double max, double width, double value)
        {
            double range = max - min;
            double valueInRange = value - min;
            double valuePercentage = 1 / range * valueInRange;
            double finalValue = width * valuePercentage;

            return finalValue;
        }

        #endregion Methods

        #region Event Handler

        /// <summary>
        /// Called after layout, so the sizes that CalculatePosition uses are no longer zero.
        /// </summary>
        private void Event_AxisResponseCurveEditor_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateVerticalLinePosition();
            UpdateHorizontalLinePosition();
        }

        private void Event_XSaturation_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateVerticalLinePosition();
        }

        private void Event_YSaturation_ValueChanged(object sender, RoutedEventArgs e)
        {
            UpdateHorizontalLinePosition();
        }

        #endregion Event Handler
    }
}
