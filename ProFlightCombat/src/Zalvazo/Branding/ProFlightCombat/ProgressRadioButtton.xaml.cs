/*
 * Lays a status strip, a bottom progress bar and a tinted background fill over an inner radio
 * button. DataState recolours the strip through its dependency-property callback, and the inner
 * radio's Checked is re-raised as this control's own bubbling Checked event. StartProgress and
 * EndProgress play storyboards that BuildAnimations creates on Loaded, so neither may be called
 * before Loaded has run. The start story's completion reveals the bar, and the finish story's
 * completion resets Progress to 0.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zalvazo.WPF_ControlLib;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Zalvazo.Branding.ProFlightCombat
{
    public partial class ProgressRadioButtton
    {
        #region Events
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProgressRadioButtton));
        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }
        #endregion

        #region Properties
        /// <summary>
        ///     Dependancy property for properties which require notify property changed improvments
        /// </summary>
        public static readonly DependencyProperty DataStateProperty = DependencyProperty.Register("DataState", typeof(State), typeof(ProgressRadioButtton), new PropertyMetadata(new PropertyChangedCallback(Event_DataStateProperty_Changed)));
        /// <summary>
        /// Holds the enum's default, None, until it is set. The callback does not run for that
        /// default, so the strip keeps its Transparent fill from the XAML.
        /// </summary>
        [Category("ProgressRadioButton")]
        public State DataState
        {
            get { return (State)GetValue(DataStateProperty); }
            set { SetValue(DataStateProperty, value); }
        }

        /// <summary>
        /// IsChecked, GroupName, Text and the text layout properties forward to the inner controls
        /// as plain CLR properties, so XAML can set them but bindings cannot target them.
        /// </summary>
        [Category("ProgressRadioButton")]
        public bool? IsChecked
        {
            get { return w_radio.IsChecked; }
            set { w_radio.IsChecked = value; }
        }

        [Category("ProgressRadioButton")]
        public string GroupName
        {
            get { return w_radio.GroupName; }
            set { w_radio.GroupName = value; }
        }

        [Category("ProgressRadioButton")]
        public string Text
        {
            get { return (string)w_text.Content; }
            set { w_text.Content = value; }
        }

        [Category("ProgressRadioButton")]
        public HorizontalAlignment TextHAlignment
        {
            get
            {
                return w_text.HorizontalAlignment;
            }
            set
            {
                w_text.HorizontalAlignment = value;
            }
        }

        [Category("ProgressRadioButton")]
        public VerticalAlignment TextVAlignment
        {
            get
            {
                return w_text.VerticalAlignment;
            }
            set
            {
                w_text.VerticalAlignment = value;
            }
        }

        [Category("ProgressRadioButton")]
        public Thickness TextPadding
        {
            get
            {
                return w_text.Padding;
            }
            set
            {
                w_text.Padding = value;
            }
        }

        /// <summary>
        /// The setter clamps the value and resizes the bar at once. The width comes from
        /// ActualWidth at that moment and is not recomputed when the control resizes.
        /// </summary>
        [Category("ProgressRadioButton")]
        public int Progress
        {
            get { return m_progress; }
            set { m_progress = value; UpdateProgress(); }
        }
        #endregion

        #region Constant Properties
        private const double AnimationSpeed = 200;
        private static readonly Brush ValidBrush = Brushes.Green;
        private static readonly Brush InvalidBrush = Brushes.Yellow;
        #endregion

        #region Private Variables
        private int m_progress = 0;
        private DoubleAnimation m_startProgressAnim;
        private DoubleAnimation m_finishProgressAnim;
        private Storyboard m_startProgressStory;
        private Storyboard m_finishProgressStory;
        #endregion

        #region Constructor
        public ProgressRadioButtton()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Event_ProgressRadioButtton_Loaded);
        }
        #endregion

        #region State Enum
        public enum State { None, Valid, Invalid }
        #endregion

        #region Helper Methods
        private static void Event_DataStateProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProgressRadioButtton ctrl = (ProgressRadioButtton)d;
            ctrl.UpdateStateDisplay((State)e.NewValue);
        }

        private void UpdateProgress()
        {
            if (m_progress > 100) m_progress = 100;
            if (m_progress < 0) m_progress = 0;

            // With ActualWidth 200, a Progress of 25 gives a bar 50 wide, and 130 is clamped to
            // 100, giving 200. Before layout ActualWidth is 0, so the bar is 0 wide.
            w_progress.Width = (ActualWidth * ((double)m_progress / 100));
        }

        public void StartProgress()
        {
            // Hides the bar and tints the fill yellow while the fill grows. The bar becomes
            // visible again only in Event_StartProgressStory_Completed.
            w_progress.Width = 0;
            w_progress.Visibility = Visibility.Collapsed;
            w_backgroundFill.Fill = InvalidBrush;
            m_startProgressStory.Begin();
        }

        public void EndProgress()
        {
            // Turns the fill green and runs the shrink. The finish animation has an explicit From,
            // so the fill jumps to full width first even if the start story had not finished.
            w_backgroundFill.Fill = ValidBrush;
            w_progress.Width = 0;
            m_finishProgressStory.Begin();
        }

        private void UpdateStateDisplay(State newState)
        {
            switch (newState)
            {
                case State.Valid:
                    w_status.Fill = ValidBrush;
                    break;
                case State.Invalid:
                    w_status.Fill = InvalidBrush;
                    break;
                default:
                    w_status.Fill = Brushes.Transparent;
                    break;
            }
        }

        private void BuildAnimations()
        {
            m_startProgressStory = new Storyboard();
            // HoldEnd keeps the animated width after completion; without it the fill would snap
            // back to its local Width of 0 from the XAML. Starting the other storyboard replaces
            // the held value, since both target the same property.
            m_startProgressStory.FillBehavior = FillBehavior.HoldEnd;
            // From and To are fixed from ActualWidth when this runs. A control 180 wide at load
            // animates the fill from 0 to 180 over 200 ms, even after a later resize.
            m_startProgressAnim = new DoubleAnimation(0, ActualWidth, new Duration(TimeSpan.FromMilliseconds(AnimationSpeed)), FillBehavior.HoldEnd);
            Storyboard.SetTarget(m_startProgressAnim, w_backgroundFill);
            Storyboard.SetTargetProperty(m_startProgressAnim, new PropertyPath(FrameworkElement.WidthProperty));
            m_startProgressStory.Children.Add(m_startProgressAnim);
            m_startProgressStory.Completed += new EventHandler(Event_StartProgressStory_Completed);

            m_finishProgressStory = new Storyboard();
            m_finishProgressStory.FillBehavior = FillBehavior.HoldEnd;
            m_finishProgressAnim = new DoubleAnimation(ActualWidth, 0, new Duration(TimeSpan.FromMilliseconds(AnimationSpeed)), FillBehavior.HoldEnd);
            Storyboard.SetTarget(m_finishProgressAnim, w_backgroundFill);
            Storyboard.SetTargetProperty(m_finishProgressAnim, new PropertyPath(FrameworkElement.WidthProperty));
            m_finishProgressStory.Children.Add(m_finishProgressAnim);
            m_finishProgressStory.Completed += new EventHandler(Event_FinishProgressStory_Completed);
        }
        #endregion

        #region Event Handlers
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            w_progress.Fill = ValidBrush;
            w_progress.HorizontalAlignment = HorizontalAlignment.Left;
            // The fill is anchored right, so its width animation grows from the right edge. The
            // bar is anchored left and grows from the left.
            w_backgroundFill.HorizontalAlignment = HorizontalAlignment.Right;
            w_radio.Checked += new RoutedEventHandler(Event_Radio_Checked);
            w_progress.Width = 0;
        }

        private void Event_ProgressRadioButtton_Loaded(object sender, RoutedEventArgs e)
        {
            // Built here rather than in the constructor so that ActualWidth is measured. Loaded
            // can fire again when the control re-enters the visual tree, which rebuilds the
            // storyboards with the new width.
            BuildAnimations();
        }

        private void Event_FinishProgressStory_Completed(object sender, EventArgs e)
        {
            // Going through the setter sets the bar width back to 0.
            Progress = 0;
        }

        private void Event_StartProgressStory_Completed(object sender, EventArgs e)
        {
            w_progress.Visibility = Visibility.Visible;
        }

        private void Event_Radio_Checked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CheckedEvent));
        }
        #endregion
    }
}
