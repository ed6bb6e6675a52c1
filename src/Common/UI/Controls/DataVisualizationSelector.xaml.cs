/*
 * Lets the user pick one of seven data views from a row or column of radio buttons and exposes the
 * pick as SelectedVisualization. The link runs both ways: a button click sets the property, and
 * any change to the property, from a click or from code, runs a callback that checks the matching
 * button. OptionsVisibility decides which buttons are shown. Orientation, CornerRadius and the
 * tooltip texts are only stored as dependency properties and are not read by this code-behind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Plain fields, not dependency properties: changing a field on an instance that is already
    /// assigned does not update the buttons, because the visibility callback runs only when
    /// OptionsVisibility gets a different object. Every field defaults to false, so an instance
    /// with nothing set hides all seven buttons.
    /// </summary>
    public class DataVisualizationOptionsVisibility
    {
        /// <summary>
        /// If true, visibility for this option is Visible
        /// </summary>
        public bool Chart = false;
        /// <summary>
        /// If true, visibility for this option is Visible
        /// </summary>
        public bool Histogram = false;
        /// <summary>
        /// If true, visibility for this option is Visible
        /// </summary>
        public bool Table = false;
        /// <summary>
        /// If true, visibility for this option is Visible
        /// </summary>
        public bool Meter = false;
        /// <summary>
        /// If true, visibility for this option is Visible
        /// </summary>
        public bool Wrench = false;
        /// <summary>
        /// If true, visibility for this option is Visible
        /// </summary>
        public bool Sequence = false;
        /// <summary>
        /// If true, visibility for this option is Visible
        /// </summary>
        public bool Settings = false;
    }

    /// <summary>
    /// Interaction logic for DataVisualizationSelector.xaml
    /// </summary>
    public partial class DataVisualizationSelector : UserControl
    {
        /// <summary>
        /// Default None; the callback runs only when the value actually changes, so setting the
        /// current value again does nothing.
        /// </summary>
        public static readonly DependencyProperty SelectedVisualizationProperty =
          DependencyProperty.Register("SelectedVisualization", typeof(DataVisualizationOptions), typeof(DataVisualizationSelector),
            new UIPropertyMetadata(DataVisualizationOptions.None, HandleSelectedVisualizationChanged));

        public DataVisualizationOptions SelectedVisualization
        {
            get { return (DataVisualizationOptions)GetValue(SelectedVisualizationProperty); }
            set { SetValue(SelectedVisualizationProperty, value); }
        }

        public static void HandleSelectedVisualizationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The callback is registered only for this type, so the cast finds a
            // DataVisualizationSelector.
            DataVisualizationSelector control = obj as DataVisualizationSelector;
            control.ApplyDataVisualizationOption((DataVisualizationOptions)args.NewValue);
        }

        public static readonly DependencyProperty OrientationProperty =
          DependencyProperty.Register("Orientation", typeof(Orientation), typeof(DataVisualizationSelector),
            new UIPropertyMetadata(Orientation.Vertical));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Default null, which leaves the buttons as declared in XAML; setting it back to null
        /// later keeps whatever visibilities were applied last.
        /// </summary>
        public static readonly DependencyProperty OptionsVisibilityProperty =
          DependencyProperty.Register("OptionsVisibility", typeof(DataVisualizationOptionsVisibility), typeof(DataVisualizationSelector),
            new UIPropertyMetadata(null, HandleOptionsVisibilityChanged));

        public DataVisualizationOptionsVisibility OptionsVisibility
        {
            get { return (DataVisualizationOptionsVisibility)GetValue(OptionsVisibilityProperty); }
            set { SetValue(OptionsVisibilityProperty, value); }
        }

        public static void HandleOptionsVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DataVisualizationSelector control = obj as DataVisualizationSelector;
            control.ApplyVisibilitySettings(args.NewValue as DataVisualizationOptionsVisibility);
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DataVisualizationSelector), new UIPropertyMetadata(new CornerRadius(0)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Like the other tooltip properties, this stores text only; nothing in this code-behind
        /// applies it to a button.
        /// </summary>
        public static readonly DependencyProperty HistogramButtonToolTipProperty =
            DependencyProperty.Register("HistogramButtonToolTip", typeof(string), typeof(DataVisualizationSelector), new UIPropertyMetadata(null));

        public string HistogramButtonToolTip
        {
            get { return (string)GetValue(HistogramButtonToolTipProperty); }
            set
            {
                SetValue(HistogramButtonToolTipProperty, value);
            }
        }

        public static readonly DependencyProperty ChartButtonToolTipProperty =
            DependencyProperty.Register("ChartButtonToolTip", typeof(string), typeof(DataVisualizationSelector), new UIPropertyMetadata(null));

        public string ChartButtonToolTip
        {
            get { return (string)GetValue(ChartButtonToolTipProperty); }
            set
            {
                SetValue(ChartButtonToolTipProperty, value);
            }
        }

        /// <summary>
        /// Registered as SequenceButtonTooltip with a lower-case t, and bindings must use exactly
        /// that name.
        /// </summary>
        public static readonly DependencyProperty SequenceButtonTooltipProperty =
            DependencyProperty.Register("SequenceButtonTooltip", typeof(string), typeof(DataVisualizationSelector), new UIPropertyMetadata(null));

        public string SequenceButtonTooltip
        {
            get { return (string)GetValue(SequenceButtonTooltipProperty); }
            set
            {
                SetValue(SequenceButtonTooltipProperty, value);
            }
        }

        public static readonly DependencyProperty WrenchButtonToolTipProperty =
            DependencyProperty.Register("WrenchButtonToolTip", typeof(string), typeof(DataVisualizationSelector), new UIPropertyMetadata(null));

        public string WrenchButtonToolTip
        {
            get { return (string)GetValue(WrenchButtonToolTipProperty); }
            set
            {
                SetValue(WrenchButtonToolTipProperty, value);
            }
        }

        public static readonly DependencyProperty MeterButtonToolTipProperty =
            DependencyProperty.Register("MeterButtonToolTip", typeof(string), typeof(DataVisualizationSelector), new UIPropertyMetadata(null));

        public string MeterButtonToolTip
        {
            get { return (string)GetValue(MeterButtonToolTipProperty); }
            set
            {
                SetValue(MeterButtonToolTipProperty, value);
            }
        }

        public static readonly DependencyProperty TableButtonToolTipProperty =
            DependencyProperty.Register("TableButtonToolTip", typeof(string), typeof(DataVisualizationSelector), new UIPropertyMetadata(null));

        public string TableButtonToolTip
        {
            get { return (string)GetValue(TableButtonToolTipProperty); }
            set
            {
                SetValue(TableButtonToolTipProperty, value);
            }
        }

        #region Constructor
        public DataVisualizationSelector()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Sets the visibility of each button based on which options are enabled.
        /// </summary>
        private void ApplyVisibilitySettings(DataVisualizationOptionsVisibility newSettings)
        {
            // A null settings object is ignored and the current visibilities stay as they are.
            if (newSettings != null) {
                Visibility visible = Visibility.Visible;
                Visibility collapsed = Visibility.Collapsed;

                // Collapsed rather than Hidden, so a turned-off button takes no space in the
                // panel.
                ChartRadioButton.Visibility = newSettings.Chart ? visible : collapsed;
                HistogramRadioButton.Visibility = newSettings.Histogram ? visible : collapsed;
                TableRadioButton.Visibility = newSettings.Table ? visible : collapsed;
                MeterRadioButton.Visibility = newSettings.Meter ? visible : collapsed;
                WrenchRadioButton.Visibility = newSettings.Wrench ? visible : collapsed;
                SequenceRadioButton.Visibility = newSettings.Sequence ? visible : collapsed;
                SettingsStyleRadioButton.Visibility = newSettings.Settings ? visible : collapsed;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The click handler for all seven buttons, despite its name; it finds the clicked button
        /// by comparing references with sender. A sender that matches none leaves the selection
        /// unchanged. Setting the property runs ApplyDataVisualizationOption, which checks the
        /// button that was just clicked once more.
        /// </summary>
        private void ChartRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == ChartRadioButton) {
                SelectedVisualization = DataVisualizationOptions.Chart;
            } else if (sender == HistogramRadioButton) {
                SelectedVisualization = DataVisualizationOptions.Histogram;
            } else if (sender == TableRadioButton) {
                SelectedVisualization = DataVisualizationOptions.Table;
            } else if (sender == MeterRadioButton) {
                SelectedVisualization = DataVisualizationOptions.Meter;
            } else if (sender == WrenchRadioButton) {
                SelectedVisualization = DataVisualizationOptions.Wrench;
            } else if (sender == SequenceRadioButton) {
                SelectedVisualization = DataVisualizationOptions.Sequence;
            } else if (sender == SettingsStyleRadioButton) {
                SelectedVisualization = DataVisualizationOptions.Settings;
            }
        }

        /// <summary>
        /// Only sets the chosen button's IsChecked to true; nothing in this method unchecks the
        /// others.
        /// </summary>
        private void ApplyDataVisualizationOption(DataVisualizationOptions option)
        {
            switch (option) {
                case DataVisualizationOptions.Chart:
                    ChartRadioButton.IsChecked = true;
                    break;
                case DataVisualizationOptions.Histogram:
                    HistogramRadioButton.IsChecked = true;
                    break;
                case DataVisualizationOptions.Meter:
                    MeterRadioButton.IsChecked = true;
                    break;
                case DataVisualizationOptions.Table:
                    TableRadioButton.IsChecked = true;
                    break;
                case DataVisualizationOptions.Wrench:
                    WrenchRadioButton.IsChecked = true;
                    break;
                case DataVisualizationOptions.Sequence:
                    SequenceRadioButton.IsChecked = true;
                    break;
                case DataVisualizationOptions.Settings:
                    SettingsStyleRadioButton.IsChecked = true;
                    break;
                // None and any unlisted value leave the checked state as it is, so setting None
                // does not clear the current selection.
                default:
                    break;
            }
        }
        #endregion
    }
}
