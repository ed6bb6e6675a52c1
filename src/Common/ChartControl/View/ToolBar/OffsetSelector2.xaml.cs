using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for OffsetSelector2.xaml
    /// </summary>
    public partial class OffsetSelector2 : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OffsetSelector2"/> class.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public OffsetSelector2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the offset selector (slider) shows popup control for the interaction.
        /// </summary>
        /// <value>
        /// True if users can interact with the offset selector via the popup control.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool ShowPopup
        {
            get { return (bool)GetValue(ShowPopupProperty); }
            set { SetValue(ShowPopupProperty, value); }
        }

        /// <summary>
        /// ShowPopup dependency property
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty =
            DependencyProperty.Register(
                "ShowPopup",
                typeof(bool),
                typeof(OffsetSelector2),
                new PropertyMetadata(true));


        /// <summary>
        /// Gets or sets a value indicating whether the prefix (- and +) should be displayed.
        /// </summary>
        /// <value>
        /// True if the prefix is displayed.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool ShowPrefix
        {
            get { return (bool)GetValue(ShowPrefixProperty); }
            set { SetValue(ShowPrefixProperty, value); }
        }

        /// <summary>
        /// ShowPrefix dependency property
        /// </summary>
        public static readonly DependencyProperty ShowPrefixProperty =
            DependencyProperty.Register(
                "ShowPrefix",
                typeof(bool),
                typeof(OffsetSelector2),
                new PropertyMetadata(true));


        /// <summary>
        /// Gets or sets the current setting for the offset selector (slider).
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public double Offset
        {
            // Defaults to 0.0. Every change goes through HandleOffsetChanged, including changes
            // that come in through a binding.
            get { return (double) GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        /// <summary>
        /// Offset dependency property
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register(
                "Offset",
                typeof(double),
                typeof(OffsetSelector2),
                new UIPropertyMetadata(0.0, HandleOffsetChanged));

        /// <summary>
        /// HandleOffsetChanged is the PropertyChanged handler for the Offset property
        /// </summary>
        /// <param name="obj">
        /// The object that this is a property of.
        /// </param>
        /// <param name="args">
        /// The property change arguments.
        /// </param>
        /// <remarks>
        /// None.
        /// </remarks>
        public static void HandleOffsetChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            // Offset and OffsetValue mirror each other. A change to Offset made from outside is
            // copied into OffsetValue. A change that SetOffset makes while the guard is raised is
            // not copied back, which stops the two handlers from calling each other again.
            OffsetSelector2 t = obj as OffsetSelector2;
            double offset = (double) args.NewValue;
            if (!t.InOffsetValueChangedCode)
            {
                t.OffsetValue = offset;
            }
        }

        // This is a property used for Time Mode. It allows the user to enter non-3-4-5
        // times. We need to set and get the real value externally.
        /// <summary>
        /// Gets or sets the current user provided value for the offset selector in time mode.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public double OffsetValue
        {
            // Holds the typed value. In clock time mode it can differ from Offset until
            // TimeValueChangedCommand applies it.
            get { return (double)GetValue(OffsetValueProperty); }
            set { SetValue(OffsetValueProperty, value); }
        }

        /// <summary>
        /// OffsetValue dependency property
        /// </summary>
        public static readonly DependencyProperty OffsetValueProperty =
            DependencyProperty.Register(
                "OffsetValue",
                typeof(double),
                typeof(OffsetSelector2),
                new UIPropertyMetadata(0.0, HandleOffsetValueChanged));

        /// <summary>
        /// HandleOffsetValueChanged is the PropertyChanged handler for
        /// the OffsetValue property.
        /// This property allows the user to set a non-3-4-5 value.
        /// We also need it to get the Offset from this value
        /// so that we update the Offset whenever our user
        /// control gets OffsetValue updated.
        /// </summary>
        /// <param name="obj">
        /// The object that this is a property of.
        /// </param>
        /// <param name="args">
        /// The property change arguments.
        /// </param>
        /// <remarks>
        /// None.
        /// </remarks>
        public static void HandleOffsetValueChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            OffsetSelector2 t = obj as OffsetSelector2;
            _ = (double)args.NewValue;
            // Outside clock time mode a new OffsetValue is pushed into Offset at once. In clock
            // time mode Offset keeps its old value, and changes only when TimeValueChangedCommand
            // is executed.
            if (!t.IsClockTimeMode)
            {
                // The guard must be raised before SetOffset, because writing Offset re-enters
                // HandleOffsetChanged, which would otherwise write OffsetValue again. The flag is
                // a plain bool, not a counter, so this handler must not be re-entered while it is
                // raised.
                t.InOffsetValueChangedCode = true;

                // Passes the stored property value; it equals args.NewValue, because the callback
                // runs after the new value is stored.
                t.SetOffset(t.OffsetValue);

                // Lowered after the write so that later outside changes to Offset reach
                // OffsetValue again.
                t.InOffsetValueChangedCode = false;
            }
        }

        /// <summary>
        /// Update the Offset
        /// </summary>
        /// <param name="value">
        /// The value that the value is to be set to.
        /// </param>
        /// <remarks>
        /// None.
        /// </remarks>
        public void SetOffset(double value)
        {
            // Writing the value Offset already holds raises no change callback, since dependency
            // properties compare the old and new values.
            Offset = value;
        }

        // The Slider has a default 1.0 IntervalPositionChange.
        // It's OK for Frequency Offset but not for Time Offset.
        /// <summary>
        /// Gets or sets a value indicating how much to change the offset selector (slider)
        /// when the user spins it up or down.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public double OffsetIncrement
        {
            get { return (double)GetValue(OffsetIncrementProperty); }
            set { SetValue(OffsetIncrementProperty, value); }
        }

        /// <summary>
        /// OffsetIncrement dependency property
        /// </summary>
        public static readonly DependencyProperty OffsetIncrementProperty =
            DependencyProperty.Register(
                "OffsetIncrement",
                typeof(double),
                typeof(OffsetSelector2),
                new PropertyMetadata(0.1));

        /// <summary>
        /// Gets or sets a value indicating how the units for the offset selector
        /// should appear in the textbox.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Unit dependency property
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register(
                "Unit",
                typeof(string),
                typeof(OffsetSelector2),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets a value indicating whether text of the value should appear in the textbox.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool IsTextControlVisible
        {
            get { return (bool)GetValue(IsTextControlVisibleProperty); }
            set
            {
                SetValue(IsTextControlVisibleProperty, value);
            }
        }

        /// <summary>
        ///  IsTextControlVisible dependency property
        /// </summary>
        public static readonly DependencyProperty IsTextControlVisibleProperty =
            DependencyProperty.Register(
                "IsTextControlVisible",
                typeof(bool),
                typeof(OffsetSelector2),
                new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating that this slider is in time mode.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool IsClockTimeMode
        {
            get { return (bool)GetValue(IsClockTimeModeProperty); }
            set { SetValue(IsClockTimeModeProperty, value); }
        }

        /// <summary>
        /// IsClockTimeMode dependency property
        /// </summary>
        public static readonly DependencyProperty IsClockTimeModeProperty =
            DependencyProperty.Register(
                "IsClockTimeMode",
                typeof(bool),
                typeof(OffsetSelector2),
                new PropertyMetadata(false));

        /// <summary>
        /// Gets the TimeValueChangedCommand command that applies the current offset value.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public ICommand TimeValueChangedCommand
        {
            get
            {
                if (_TimeValueChangedCommand == null)
                {
                    // Created on first read and then reused, so every binding gets the same
                    // command instance. The command parameter is ignored.
                    _TimeValueChangedCommand = new RelayCommand(param => this.HandleTimeValueChangedCommand());
                }
                return _TimeValueChangedCommand;
            }
        }
        private ICommand _TimeValueChangedCommand;

        /// <summary>
        /// Updates the displayed value as needed.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public void HandleTimeValueChangedCommand()
        {
            // Applies OffsetValue to Offset even in clock time mode, where
            // HandleOffsetValueChanged skips it. The guard is not raised here, so
            // HandleOffsetChanged copies the value back into OffsetValue. That value is the one
            // OffsetValue already holds, so no further callback follows.
            SetOffset(OffsetValue);
        }

        /// <summary>
        /// Gets or sets the minimum value of the offset control.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public double Min
        {
            // The default is -Double.MaxValue, the most negative finite double, so no lower bound
            // applies until one is set.
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        /// <summary>
        /// Min dependency property
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register(
                "Min",
                typeof(double),
                typeof(OffsetSelector2),
                new UIPropertyMetadata(-Double.MaxValue));

        /// <summary>
        /// Gets or sets the maximum value of the offset control.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public double Max
        {
            // The default is Double.MaxValue, which leaves the upper bound open. Nothing here
            // keeps Min at or below Max.
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// Max dependency property
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register(
                "Max",
                typeof(double),
                typeof(OffsetSelector2),
                new UIPropertyMetadata(Double.MaxValue));

        /// <summary>
        /// Gets or sets the custom (overridable) message for when a value less than the
        /// minimum value is entered in the text control of a Time-mode <see cref="ScaleSelector"/>.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        /// <remarks>
        /// This message is specific to when the <see cref="ScaleSelector"/> is in "Time mode",
        /// which is when the control's "IsTimeMode" property is false.
        /// </remarks>
        public string MinValueCustomWarningMessageForTimeControl
        {
            // The default text is looked up once, when the type is first initialized, and every
            // instance shares it. A later change in the string provider does not alter it for
            // instances that keep the default.
            get { return (string)GetValue(MinValueCustomWarningMessageForTimeControlProperty); }
            set { SetValue(MinValueCustomWarningMessageForTimeControlProperty, value); }
        }

        /// <summary>
        /// MinValueCustomWarningMessageForTimeControl dependency property
        /// </summary>
        public static readonly DependencyProperty MinValueCustomWarningMessageForTimeControlProperty =
            DependencyProperty.Register(
                "MinValueCustomWarningMessageForTimeControl",
                typeof(string),
                typeof(OffsetSelector2),
                new UIPropertyMetadata(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUITimeControlMinLimit")));

        /// <summary>
        /// Gets or sets the custom (overridable) message for when a value greater than the
        /// maximum value is entered in the text control of a Clock-mode <see cref="ScaleSelector"/>.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        /// <remarks>
        /// This message is specific to when the <see cref="ScaleSelector"/> is in "Time mode",
        /// which is when the control's "IsTimeMode" property is false.
        /// </remarks>
        public string MaxValueCustomWarningMessageForTimeControl
        {
            // Like the minimum message, the default is read once during type initialization and
            // shared by all instances.
            get { return (string)GetValue(MaxValueCustomWarningMessageForTimeControlProperty); }
            set { SetValue(MaxValueCustomWarningMessageForTimeControlProperty, value); }
        }

        /// <summary>
        /// MaxValueCustomWarningMessageForTimeControl dependency property
        /// </summary>
        public static readonly DependencyProperty MaxValueCustomWarningMessageForTimeControlProperty =
            DependencyProperty.Register(
                "MaxValueCustomWarningMessageForTimeControl",
                typeof(string),
                typeof(OffsetSelector2),
                new UIPropertyMetadata(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUITimeControlMaxLimit")));

        /// <summary>
        /// Gets or sets a value indicating whether the OffsetSelector2 should bind it's text value
        /// to a weeks/days paradigm.
        /// </summary>
        /// <value>
        /// True if the control displays in the weeks/days paradigm.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool IsWeeksDaysEnabled
        {
            get { return (bool)GetValue(IsWeeksDaysEnabledProperty); }
            set { SetValue(IsWeeksDaysEnabledProperty, value); }
        }

        /// <summary>
        /// IsWeeksDaysEnabled dependency property
        /// </summary>
        public static readonly DependencyProperty IsWeeksDaysEnabledProperty =
            DependencyProperty.Register(
                "IsWeeksDaysEnabled",
                typeof(bool),
                typeof(OffsetSelector2),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether an entered value that is out of range
        /// should fall back to the last valid value.
        /// </summary>
        /// <value>
        /// True if we fall back on out of range values.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool FallBackOnOutOfRangeValue
        {
            get { return (bool)GetValue(FallBackOnOutOfRangeValueProperty); }
            set { SetValue(FallBackOnOutOfRangeValueProperty, value); }
        }

        /// <summary>
        /// FallBackOnOutOfRangeValue dependency property.
        /// </summary>
        public static readonly DependencyProperty FallBackOnOutOfRangeValueProperty =
            DependencyProperty.Register(
                "FallBackOnOutOfRangeValue",
                typeof(bool),
                typeof(OffsetSelector2),
                new PropertyMetadata(false));

        /// <summary>
        /// Indicator of whether we're in the SetOffset code already or not.
        /// When the OffsetValue is changed (from user or code), we need to know
        /// if this is from within our own SetOffset code or from outside since
        /// SetOffset does an update of the OffsetValue, which would cause us
        /// to enter a recursive loop.
        /// </summary>
        protected bool InOffsetValueChangedCode = false;
    }
}
