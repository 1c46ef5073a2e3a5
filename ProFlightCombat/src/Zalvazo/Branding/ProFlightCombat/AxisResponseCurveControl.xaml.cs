/*
 * Keeps a CurveValues model, a response-curve editor, four numeric text boxes and two sliders in
 * step, and tells listeners through ValueChanged. Typed text is range-checked into the model and
 * then pushed into the editor. Drags in the editor come back through its change events, which
 * rewrite the boxes and sliders, update the model, drop any highlighted preset and fire
 * ValueChanged. The editor's values are scaled by CurveValues.MaxAttributeValue to get the whole
 * numbers that the boxes and model hold. Preset buttons carry four values in their Tag and apply
 * them by writing the text boxes, so presets follow the same path as typing.
 */
namespace Zalvazo.Branding.ProFlightCombat
{
    using System;
    using System.Resources;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Pr0fileEditorForms;
    using Zalvazo.WPF_ControlLib;

    /// <summary>
    /// Interaction logic for AxisResponseCurveControl.xaml
    /// </summary>
    public partial class AxisResponseCurveControl : UserControl
    {
        #region Member Variables
        /// <summary>
        /// The model behind the boxes. The Values setter replaces it as a whole, and every text and
        /// editor handler changes it in place.
        /// </summary>
        private CurveValues m_curveValues = new CurveValues();
        /// <summary>
        /// The preset button last clicked. It stays null until a preset is clicked, and it is kept
        /// after being unchecked, so later unchecks set the same button again.
        /// </summary>
        private ImageRadioButton m_selectedDefaultCurveProfile;
        #endregion

        #region Private Methods
        /// <summary>
        /// Range checks the number box and resets to the MAX or MIN if outside the boundries
        /// </summary>
        /// <param name="control">The number box control</param>
        /// <returns>The current box amoutnt</returns>
        private static ushort RangeCheckNumberBox(TextBox control)
        {
            // Null or empty text returns this 0 without touching the box, so a cleared box reads
            // as 0.
            ushort retValue = 0;

            if (control == null)
            {
                return retValue;
            }
            if (string.IsNullOrEmpty(control.Text))
            {
                return retValue;
            }
            // TryParse leaves retValue at 0 when it fails, for example on text too large for a
            // ushort.
            if (ushort.TryParse(control.Text, out retValue))
            {
                if (retValue < 0)
                {
                    control.Text = string.Empty;
                    retValue = 0;
                }
                // Clamping rewrites the text, which raises TextChanged again, and that second pass
                // parses the maximum and leaves it alone. If the maximum were 1000, typing 1500
                // would rewrite the box to 1000 and return 1000.
                if (retValue > CurveValues.MaxAttributeValue)
                {
                    control.Text = CurveValues.MaxAttributeValue.ToString();
                    retValue = CurveValues.MaxAttributeValue;
                }
            }
            else
            {
                // Clearing the text raises TextChanged again, and that pass takes the empty-text
                // path and returns 0.
                control.Text = string.Empty;
            }
            return retValue;
        }

        /// <summary>
        /// Sets the attribute values from the given string value
        /// </summary>
        /// <param name="valueString">The value string</param>
        private void SetAttributeValuesFromString(string valueString)
        {
            // Null or empty Tag text leaves all four boxes as they were.
            if (string.IsNullOrEmpty(valueString))
            {
                return;
            }
            // Splits on both spaces and commas, so "10,20,30,40" and "10 20 30 40" both give four
            // parts. "10, 20, 30, 40" gives seven parts, because each comma-space pair leaves an
            // empty entry, and then nothing is applied.
            string[] bits = valueString.Split(new char[] { ' ', ',' });
            if (bits.Length == 4)
            {
                // Writing each box raises its TextChanged handler, which range-checks the value
                // into the model and moves the editor.
                w_deadbandValue.Text = bits[0];
                w_curvatureValue.Text = bits[1];
                w_xSaturationValue.Text = bits[2];
                w_ySaturationValue.Text = bits[3];
            }
        }

        /// <summary>
        /// Unchecks the currently selected default curve profile
        /// </summary>
        private void UncheckDefaultCurveProfile()
        {
            if (m_selectedDefaultCurveProfile == null)
            {
                return;
            }
            // This only clears the check mark. The reference is kept.
            m_selectedDefaultCurveProfile.IsChecked = false;
        }

        /// <summary>
        /// Fires the value changed event for any interested clients
        /// </summary>
        private void FireValueChanged()
        {
            // Passes null event arguments, so subscribers must not read e.
            if (ValueChanged != null)
            {
                ValueChanged(this, null);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Adding and removes Event handler for this control
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the AxisResponseCurveControl class.
        /// </summary>
        public AxisResponseCurveControl()
        {
            // w_curveEditor exists only after InitializeComponent, so the subscriptions below must
            // come after it.
            InitializeComponent();
            // These subscriptions carry changes made in the editor graph back into the text boxes,
            // sliders and model.
            w_curveEditor.w_responseCurve.CurvatureChanged += new RoutedEventHandler(this.Event_ResponseCurve_CurvatureChanged);
            w_curveEditor.w_responseCurve.DeadbandChanged += new RoutedEventHandler(this.Event_ResponseCurve_DeadbandChanged);
            w_curveEditor.w_responseCurve.SaturationYChanged += new RoutedEventHandler(this.Event_ResponseCurve_SaturationYChanged);
            w_curveEditor.w_responseCurve.SaturationXChanged += new RoutedEventHandler(this.Event_ResponseCurve_SaturationXChanged);
            w_curveEditor.w_responseCurve.CurveTypeChanged += new RoutedEventHandler(this.Event_ResponseCurve_CurveTypeChanged);
        }
        #endregion

        #region Public Accessors
        /// <summary>
        /// Gets or sets the curve values to be used by this control
        /// </summary>
        public CurveValues Values
        {
            get { return m_curveValues; }
            // Stores the given instance as it is and redraws from it at once. From then on, the
            // control edits that same instance.
            set { m_curveValues = value; UpdateCurve(); }
        }

        /// <summary>
        /// Gets the actual reponse curve control (for things like colour assignments)
        /// </summary>
        public AxisResponseCurveEditor CurveEditor
        {
            get { return w_curveEditor; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Applies the localization strings to each of the localizable labels on this control
        /// </summary>
        public void ApplyLocalizationStrings()
        {
            // Each label is upper-cased after lookup. Nothing in this class calls this method, so
            // the owner must call it.
            w_attributeTitle.Content = Localize.AttributeValue.ToUpper();
            w_attributeLabel.Content = Localize.Attribute.ToUpper();
            w_attributeValueLabel.Content = Localize.Value.ToUpper();
            w_deadbandLabel.Content = Localize.Deadband.ToUpper();
            w_curvatureLabel.Content = Localize.Curvature.ToUpper();
            w_deadbandSliderLabel.Content = Localize.Deadband.ToUpper();
            w_curvatureSliderLabel.Content = Localize.Curvature.ToUpper();
            w_curveProfileTitle.Content = Localize.CurveProfiles.ToUpper();
            // The X/Y prefix is joined before upper-casing, so the whole label comes out upper
            // case.
            w_xSaturationLabel.Content = ("X - " + Localize.SaturationShort).ToUpper();
            w_ySaturationLabel.Content = ("Y - " + Localize.SaturationShort).ToUpper();
        }
        /// <summary>
        /// Updates the internal curve editor graph with the stored values
        /// </summary>
        public void UpdateCurve()
        {
            // Pushes the model's calculator forms into the editor, not the whole numbers shown in
            // the boxes.
            w_curveEditor.w_responseCurve.CurveType = m_curveValues.Curve;
            w_curveEditor.w_responseCurve.SaturationX = m_curveValues.XSaturationForCalculator;
            w_curveEditor.w_responseCurve.SaturationY = m_curveValues.YSaturationForCalculator;
            w_curveEditor.w_responseCurve.Deadband = m_curveValues.DeadbandForCalculator;
            w_curveEditor.w_responseCurve.Curvature = m_curveValues.CurvatureForCalculator;
            // Setting IsChecked raises the radio's Checked handler, which sets the same curve type
            // on the editor again. It does not raise Click, so the preset is not dropped by that
            // route. Curve types other than these two leave both radios as they were.
            switch (m_curveValues.Curve)
            {
                case Zalvazo.WPF_ControlLib.AxisResponseCurve.CurveType.J_Curve:
                    w_jCurveRadio.IsChecked = true;
                    break;
                case Zalvazo.WPF_ControlLib.AxisResponseCurve.CurveType.Linear:
                    w_sCurveRadio.IsChecked = true;
                    break;
            }
            // Loaded values need not match any preset, so the preset highlight is dropped.
            UncheckDefaultCurveProfile();
        }

        /// <summary>
        /// Gets the curve data to be used for the .dll activations
        /// </summary>
        /// <param name="bitCount">The number of bits to write out</param>
        /// <returns>A byte array of the curve data to be used for dlls</returns>
        public byte[] GetCurveData(int bitCount)
        {
            // bitCount is passed straight to the editor, which builds the bytes.
            return w_curveEditor.w_responseCurve.GetResponseCurveData(bitCount);
        }
        #endregion

        #region Event Callbacks
        /// <summary>
        /// The response curve control values changed events handled here
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The routed event arguments</param>
        private void Event_ResponseCurve_CurveTypeChanged(object sender, RoutedEventArgs e)
        {
            // Fires ValueChanged but, unlike the other editor handlers, leaves the preset
            // highlight alone.
            this.m_curveValues.Curve = this.w_curveEditor.w_responseCurve.CurveType;
            FireValueChanged();
        }

        private void Event_ResponseCurve_SaturationXChanged(object sender, RoutedEventArgs e)
        {
            // Scales the editor's value by MaxAttributeValue, rounded to the nearest whole number, so
            // a typed value that comes back as 28.999... stays 29. With a maximum of 1000, 0.7504
            // gives 750.
            ushort resultValue = (ushort)Math.Round(this.w_curveEditor.w_responseCurve.SaturationX * CurveValues.MaxAttributeValue);
            // Writing the box raises its TextChanged handler, which stores the parsed value and
            // pushes it back into the editor before the line below stores it again.
            w_xSaturationValue.Text = resultValue.ToString();
            m_curveValues.XSaturation = resultValue;
            UncheckDefaultCurveProfile();
            FireValueChanged();

        }

        private void Event_ResponseCurve_SaturationYChanged(object sender, RoutedEventArgs e)
        {
            // Uses the same scaling and rounding as X saturation.
            ushort resultValue = (ushort)Math.Round(this.w_curveEditor.w_responseCurve.SaturationY * CurveValues.MaxAttributeValue);
            w_ySaturationValue.Text = resultValue.ToString();
            m_curveValues.YSaturation = resultValue;
            UncheckDefaultCurveProfile();
            FireValueChanged();
        }

        private void Event_ResponseCurve_DeadbandChanged(object sender, RoutedEventArgs e)
        {
            // Uses the same scaling. The slider is moved too, and its ValueChanged handler then
            // sets the editor to the value it already holds.
            ushort resultValue = (ushort)Math.Round(this.w_curveEditor.w_responseCurve.Deadband * CurveValues.MaxAttributeValue);
            w_deadbandValue.Text = resultValue.ToString();
            w_deadbandSlider.Value = this.w_curveEditor.w_responseCurve.Deadband;
            m_curveValues.Deadband = resultValue;
            UncheckDefaultCurveProfile();
            FireValueChanged();
        }

        private void Event_ResponseCurve_CurvatureChanged(object sender, RoutedEventArgs e)
        {
            // Maps curvature from -1..1 onto the whole-number scale: -1 gives 0 and 0 gives
            // MaxAttributeValue / 2. With a maximum of 1000, 0.5 gives 500 + 250 = 750.
            ushort resultValue = (ushort)Math.Round((this.w_curveEditor.w_responseCurve.Curvature * (CurveValues.MaxAttributeValue / 2)) + (CurveValues.MaxAttributeValue / 2));
            w_curvatureValue.Text = resultValue.ToString();
            // Keeps the curvature slider, whose range is also -1 to 1, at the editor's value.
            w_curveatureSlider.Value = this.w_curveEditor.w_responseCurve.Curvature;

            m_curveValues.Curvature = resultValue;
            UncheckDefaultCurveProfile();
            FireValueChanged();
        }

        /// <summary>
        /// A key has been pressed within the number textboxes
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The event arguments</param>
        private void Event_PreviewKeyDown_DigitsOnly(object sender, KeyEventArgs e)
        {
            TextBox tBox = sender as TextBox;
            // Once a box holds four or more characters, only the arrow, Backspace and Delete keys
            // get through, which caps typed entries at four digits.
            if (tBox != null && tBox.Text.Length >= 4)
            {
                switch (e.Key)
                {
                    case Key.Left:
                    case Key.Right:
                    case Key.Back:
                    case Key.Delete:
                        break;
                    default:
                        e.Handled = true;
                        break;
                }
            }

            // Lets through only digits, arrows and deletion keys. Every other key is swallowed by
            // marking it handled.
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                case Key.Back:
                case Key.Delete:
                    break;
                case Key.Enter:
                    // Enter moves keyboard focus using the First traversal request instead of
                    // being typed. It is not marked handled.
                    this.MoveFocus(m_traveralRequest);
                    break;
                default:
                    e.Handled = true;
                    break;
            }
        }
        /// <summary>
        /// One request object is reused for every Enter press, and it always asks for
        /// FocusNavigationDirection.First.
        /// </summary>
        private TraversalRequest m_traveralRequest = new TraversalRequest(FocusNavigationDirection.First);
        /// <summary>
        /// The deadband number box 
        /// after doing a range check and updating the display if necessary
        /// please update the response curve curvature aspects to show the modified threshold
        /// </summary>
        /// <param name="sender">The textbox of the deadband number</param>
        /// <param name="e">The event arguments</param>
        private void Event_DeadBandValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stores the clamped number, then pushes the model's calculator form into the editor.
            // This handler does not fire ValueChanged itself.
            m_curveValues.Deadband = RangeCheckNumberBox(sender as TextBox);
            this.w_curveEditor.w_responseCurve.Deadband = m_curveValues.DeadbandForCalculator;
        }

        /// <summary>
        /// The curvature number box 
        /// after doing a range check and updating the display if necessary
        /// please update the response curve diagonal aspects to show the modified threshold
        /// </summary>
        /// <param name="sender">The textbox of the curvature number</param>
        /// <param name="e">The event arguments</param>
        private void Event_CurvatureValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Curvature text is a whole number from 0 to MaxAttributeValue, the same scale that
            // Event_ResponseCurve_CurvatureChanged produces.
            m_curveValues.Curvature = RangeCheckNumberBox(sender as TextBox);
            this.w_curveEditor.w_responseCurve.Curvature = m_curveValues.CurvatureForCalculator;
        }

        /// <summary>
        /// The X saturation number box 
        /// after doing a range check and updating the display if necessary
        /// please update the response curve horizontal aspects to show the modified threshold
        /// </summary>
        /// <param name="sender">The textbox of the X saturation number</param>
        /// <param name="e">The event arguments</param>
        private void Event_XSaturationValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Follows the same range-check-then-push order as deadband.
            m_curveValues.XSaturation = RangeCheckNumberBox(sender as TextBox);
            this.w_curveEditor.w_responseCurve.SaturationX = m_curveValues.XSaturationForCalculator;
        }

        /// <summary>
        /// The Y saturation number box 
        /// after doing a range check and updating the display if necessary
        /// please update the response curve Virticle aspects to show the modified threshold
        /// </summary>
        /// <param name="sender">The textbox of the Y saturation number</param>
        /// <param name="e">The event arguments</param>
        private void Event_YSaturationValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Follows the same order as the X box, using the Y values.
            m_curveValues.YSaturation = RangeCheckNumberBox(sender as TextBox);
            this.w_curveEditor.w_responseCurve.SaturationY = m_curveValues.YSaturationForCalculator;
        }

        /// <summary>
        /// The J curve profile button has been clicked
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The dynamic evnet arguments</param>
        private void Event_JCurve_Click(object sender, RoutedEventArgs e)
        {
            // Checking the J radio makes its Checked handler set the editor's curve type before
            // the preset values are applied.
            w_jCurveRadio.IsChecked = true;
            FrameworkElement fElement = sender as FrameworkElement;
            // The button's Tag must hold exactly four values separated by single spaces or commas.
            // Any other text is ignored.
            SetAttributeValuesFromString(fElement.Tag as string);
            // Recorded only after the values are applied, so any uncheck reached while applying
            // them acts on the previous preset, not this one.
            m_selectedDefaultCurveProfile = sender as ImageRadioButton;
        }

        /// <summary>
        /// The linear curve profile button has been clicked 
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The dynamic evnet arguments</param>
        private void Event_SCurve_Click(object sender, RoutedEventArgs e)
        {
            // Does the same as the J preset handler, but selects the linear curve type.
            w_sCurveRadio.IsChecked = true;
            FrameworkElement fElement = sender as FrameworkElement;
            SetAttributeValuesFromString(fElement.Tag as string);
            m_selectedDefaultCurveProfile = sender as ImageRadioButton;
        }

        /// <summary>
        /// The S curve radio button has been checked, update the response curve to reflect this change
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The dynamic event arguments</param>
        private void Event_SCurve_Checked(object sender, RoutedEventArgs e)
        {
            // If the editor raises CurveTypeChanged, that handler copies the new type into the
            // model and fires ValueChanged.
            w_curveEditor.w_responseCurve.CurveType = AxisResponseCurve.CurveType.Linear;
        }

        /// <summary>
        /// The J curve radio button has been checked, update the response curve to reflect this change
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The dynamic event arguments</param>
        private void Event_JCurve_Checked(object sender, RoutedEventArgs e)
        {
            // Mirrors the linear case, using J_Curve.
            w_curveEditor.w_responseCurve.CurveType = AxisResponseCurve.CurveType.J_Curve;
        }

        /// <summary>
        /// The J curve radio button has been clicked
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The dynamic event arguments</param>
        private void Event_JCurve_Clicked(object sender, RoutedEventArgs e)
        {
            // Only a user click on a curve-type radio drops the preset. Checks made in code by
            // UpdateCurve or a preset raise Checked but not Click.
            UncheckDefaultCurveProfile();
        }

        /// <summary>
        /// The S curve radio button has been clicked
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The dynamic event arguments</param>
        private void Event_SCurve_Clicked(object sender, RoutedEventArgs e)
        {
            // Drops the preset for the same reason as the J radio click.
            UncheckDefaultCurveProfile();
        }

        /// <summary>
        /// The deadband slider value has been modified by the user, update the response curve to rever with new values
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The route event arguments</param>
        private void Event_DeadbandSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The slider's 0 to 1 range is passed straight to the editor. If the editor raises
            // DeadbandChanged, that handler then updates the box and the model.
            w_curveEditor.w_responseCurve.Deadband = w_deadbandSlider.Value;
        }

        /// <summary>
        /// The curvature slider value has been nodified by the user, update the response curve to reflect with new values
        /// </summary>
        /// <param name="sender">Who sent this event</param>
        /// <param name="e">The routed event arguments</param>
        private void Event_CurvatureSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The slider's -1 to 1 range is passed straight to the editor's curvature.
            w_curveEditor.w_responseCurve.Curvature = w_curveatureSlider.Value;
        }
        #endregion
    }
}
