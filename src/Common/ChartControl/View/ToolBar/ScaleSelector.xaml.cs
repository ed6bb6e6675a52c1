using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for ScaleSelector.xaml
    /// </summary>
    public partial class ScaleSelector : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleSelector" /> class.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public ScaleSelector()
        {
            // Unit is set before Unit_Internal. Changing Unit from null to "" runs
            // HandleUnitChanged, which already writes " /". The explicit write that follows fixes
            // the suffix either way, so a control with no unit shows only " /".
            InitializeComponent();
            Unit = "";
            Unit_Internal = " /";
        }

        // Currently selected Scale
        /// <summary>
        /// Gets or sets the current user provided value for the scale in the combo box.
        /// </summary>
        /// <value>
        /// The current value.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public ScaleViewModel SelectedScale
        {
            get { return (ScaleViewModel)GetValue(SelectedScaleProperty); }
            set { SetValue(SelectedScaleProperty, value); }
        }

        /// <summary>
        /// SelectedScale dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedScaleProperty =
            DependencyProperty.Register(
                "SelectedScale",
                typeof(ScaleViewModel),
                typeof(ScaleSelector),
                new UIPropertyMetadata(null, HandleSelectedScaleChanged));

        /// <summary>
        /// HandleSelectedScaleChanged is the PropertyChanged handler for the SelectedScale property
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
        public static void HandleSelectedScaleChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            // A picked scale is copied into SelectedScaleValue unless the change comes from
            // SetSelectedScale while the guard is raised.
            ScaleSelector t = obj as ScaleSelector;

            if (args.NewValue != null)
            {
                ScaleViewModel scale = (ScaleViewModel)args.NewValue;
                if (!t.InSelectedScaleValueChangedCode)
                {
                    // If the picked preset has the same value as the current SelectedScaleValue,
                    // no value change is raised. The picked item itself then stays selected and is
                    // not rebuilt.
                    t.SelectedScaleValue = scale.Value;
                }
            }
            else
            {
                if (!t.InSelectedScaleValueChangedCode)
                {
                    // A null selection maps to 0.0. If the value was not already 0.0, then outside
                    // time mode, with ScaleItems set, this rebuilds SelectedScale as a scale of
                    // value 0, so the selection does not stay null. If the value was already 0.0,
                    // no callback runs and SelectedScale stays null.
                    t.SelectedScaleValue = 0.0;
                }
            }
        }

        // Link to and update the SelectedScaleValue when the user selects one.
        /// <summary>
        /// Gets or sets a value indicating the value to set from the SelectedScale property.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public double SelectedScaleValue
        {
            get { return (double)GetValue(SelectedScaleValueProperty); }
            set { SetValue(SelectedScaleValueProperty, value); }
        }

        /// <summary>
        /// SelectedScaleValue dependency property
        /// </summary>
        public static readonly DependencyProperty SelectedScaleValueProperty =
            DependencyProperty.Register(
                "SelectedScaleValue",
                typeof(double),
                typeof(ScaleSelector),
                new UIPropertyMetadata(0.0, HandleSelectedScaleValueChanged));

        /// <summary>
        /// HandleSelectedScaleValueChanged is the PropertyChanged handler for SelectedScaleValue
        /// dependency property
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
        public static void HandleSelectedScaleValueChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ScaleSelector t = obj as ScaleSelector;
            double value = (double)args.NewValue;
            // Outside time mode each new value rebuilds SelectedScale at once. In time mode the
            // rebuild waits for TimeValueChangedCommand.
            if (!t.IsTimeMode)
            {
                // The guard is raised before SetSelectedScale, so the SelectedScale callback it
                // triggers does not write SelectedScaleValue back.
                t.InSelectedScaleValueChangedCode = true;

                // Uses the stored property value; it equals args.NewValue at this point.
                t.SetSelectedScale(t.SelectedScaleValue);

                t.InSelectedScaleValueChangedCode = false;
            }
        }

        /// <summary>
        /// Gets the TimeValueChangedCommand command that applies the current SelectedScaleValue.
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
                    // Created on first read and then reused. The command parameter is ignored.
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
            // Applies SelectedScaleValue in time mode too. The guard is not raised here, so the
            // new SelectedScale also writes its Value back into SelectedScaleValue.
            SetSelectedScale(SelectedScaleValue);
        }

        /// <summary>
        /// Handler for PreviewMouseDown event for Combobox.
        /// </summary>
        /// <param name="sender">
        /// Generic parameter.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        // We need to provide a list of ScaleViewModels to choose from.
        /// <summary>
        /// Gets or sets the ScaleItems, which is the items where the MarkerComboBox gets th list of selectable scale values.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public ObservableCollection<ScaleViewModel> ScaleItems
        {
            get { return (ObservableCollection<ScaleViewModel>)GetValue(ScaleItemsProperty); }
            set { SetValue(ScaleItemsProperty, value); }
        }

        /// <summary>
        /// ScaleItems dependency property
        /// </summary>
        public static readonly DependencyProperty ScaleItemsProperty =
            DependencyProperty.Register(
                "ScaleItems",
                typeof(ObservableCollection<ScaleViewModel>),
                typeof(ScaleSelector),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the editable component value of the combobox.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public string EditValue
        {
            get { return (string)GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        /// <summary>
        /// EditValue dependency property
        /// </summary>
        public static readonly DependencyProperty EditValueProperty =
            DependencyProperty.Register(
                "EditValue",
                typeof(string),
                typeof(ScaleSelector),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the minimum value of the selected Scale value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        /// <remarks>
        /// This property is only used (and required) when the scale selector is in "Time mode",
        /// which is when the control's "IsTimeMode" property is false.  When the Scale that
        /// this Scale selector is displaying IsTimeMode is true, all scales are conceptually
        /// the same, so the scale selector figures out this number internally based on the
        /// sample rate of the trace data.
        /// </remarks>
        public double MinValue
        {
            // Double.MinValue is the most negative finite double, not the smallest positive one,
            // so by default no lower limit applies.
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// MinValue dependency property
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(
                "MinValue",
                typeof(double),
                typeof(ScaleSelector),
                new PropertyMetadata(Double.MinValue));


        /// <summary>
        /// Gets or sets the default value of the selected Scale value used for reset function
        /// e.g. By double clicking the scale slider thumb.
        /// Default assumed to be Max Scale value without Zoom
        /// </summary>
        /// <value>
        /// The default value.
        /// </value>
        /// <remarks>
        /// This property is only used (and required) when the scale selector is in "Time mode",
        /// which is when the control's "IsTimeMode" property is false.  When the Scale that
        /// this Scale selector is displaying IsTimeMode is true, all scales are conceptually
        /// the same, so the scale selector figures out this number internally based on the
        /// sample rate of the trace data.
        /// </remarks>
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        /// <summary>
        /// DefaultValue dependency property
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register(
                "DefaultValue",
                typeof(double),
                typeof(ScaleSelector),
                new PropertyMetadata(0.0));


        /// <summary>
        /// Gets or sets the maximum value of the selected Scale value.
        /// </summary>
        /// <value>
        /// The miximum value.
        /// </value>
        /// <remarks>
        /// This property is only used (and required) when the scale selector is in "Time mode",
        /// which is when the control's "IsTimeMode" property is false.  When the Scale that
        /// this Scale selector is displaying IsTimeMode is true, all scales are conceptually
        /// the same, so the scale selector figures out this number internally based on the
        /// sample rate of the trace data.
        /// </remarks>
        public double MaxValue
        {
            // Double.MaxValue leaves the upper limit open by default.
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// MaxValue dependency property
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(
                "MaxValue",
                typeof(double),
                typeof(ScaleSelector),
                new PropertyMetadata(Double.MaxValue));

        /// <summary>
        /// Gets or sets the timemode value used to set the mode of the slider-
        /// True if it's being used in a time control
        /// false if it's being used in a linear value control.
        /// </summary>
        /// <value>
        /// True if control is in clock time mode.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool IsTimeMode
        {
            get { return (bool)GetValue(IsTimeModeProperty); }
            set { SetValue(IsTimeModeProperty, value); }
        }

        /// <summary>
        /// IsTimeMode dependency property
        /// </summary>
        public static readonly DependencyProperty IsTimeModeProperty =
            DependencyProperty.Register(
                "IsTimeMode",
                typeof(bool),
                typeof(ScaleSelector),
                new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether text of the value should appear in the textbox.
        /// </summary>
        /// <value>
        /// True if control displays its value as text.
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
                typeof(ScaleSelector),
                new PropertyMetadata(true));

        // Align the scale to X or Y so it works in both horizontal and vertical views.
        /// <summary>
        /// Gets or sets a value indicating whether the Scale is aligned along the X or Y axis.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public ScaleSelectorDirection Direction
        {
            get { return (ScaleSelectorDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// Direction dependency property
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register(
                "Direction",
                typeof(ScaleSelectorDirection),
                typeof(ScaleSelector),
                new PropertyMetadata(ScaleSelectorDirection.Horizontal));



        /// <summary>
        /// Set the selected value as well as the display unit string.
        /// </summary>
        /// <param name="value">
        /// The scale value to select.
        /// </param>
        /// <remarks>
        /// None.
        /// </remarks>
        private void SetSelectedScale(double value)
        {
            // With no ScaleItems nothing is rebuilt, and SelectedScale keeps its old value even
            // though SelectedScaleValue may already have changed.
            if (ScaleItems != null)
            {
                // ScaleItems must hold at least one item: its first entry supplies the
                // FormatScaleCustom used for every rebuilt scale, and an empty list throws here.
                // The new scale takes this control's current Unit, not the unit of the picked
                // item.
                SelectedScale = new ScaleViewModel(value, Unit, ScaleItems[0].FormatScaleCustom);
                // Every rebuild of SelectedScale closes the edit popup, including a rebuild driven
                // by a binding.
                ToggledPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Gets or sets the unit string used to increment the scale up and down.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// Get and set the string that we'll use for the Frequency, Distance or Time unit that we need to convert
        /// into scalable units.  It's merely " /" by default, just in case someone forgets to set it in
        /// time mode, in which case the SelectedScale = WhateverViewModel() will overwrite it.
        /// </remarks>
        public string Unit
        {
            // Changing Unit does not rebuild SelectedScale. The new unit only takes effect at the
            // next SetSelectedScale.
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Set the properties called Unit and Unit_Internal
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register(
                "Unit",
                typeof(string),
                typeof(ScaleSelector),
                new UIPropertyMetadata(null, HandleUnitChanged));

        /// <summary>
        /// HandleUnitChanged is the PropertyChanged handler for UnitProperty
        /// </summary>
        /// <param name="obj">
        /// The object that is a property of.
        /// </param>
        /// <param name="args">
        /// The property change args.
        /// </param>
        /// <remarks>
        /// None.
        /// </remarks>
        public static void HandleUnitChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            ScaleSelector t = (obj) as ScaleSelector;

            // A null Unit leaves Unit_Internal as it was. Example: Unit "(Hz)" gives Unit_Internal
            // "(Hz) /".
            if (args.NewValue != null)
            {
                string newValue = (string)args.NewValue;

                t.Unit_Internal = newValue + " /";
            }
        }

        /// <summary>
        /// Gets or sets the string that includes the unit and then the
        /// divide by on that.  So it's like " (Hz) /" if this is a frequency
        /// scale, or " (Sec) /" is this is a time scale.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public string Unit_Internal
        {
            get { return (string)GetValue(Unit_InternalProperty); }
            set { SetValue(Unit_InternalProperty, value); }
        }

        /// <summary>
        /// Unit_Internal dependency property
        /// </summary>
        public static readonly DependencyProperty Unit_InternalProperty =
            DependencyProperty.Register(
                "Unit_Internal",
                typeof(string),
                typeof(ScaleSelector),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets a value indicating whether the non-editable part of the combobox should 
        /// be displayed as an editable textbox (i.e. editmode).
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        /// <summary>
        /// IsInEditMode dependency property
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register(
                "IsInEditMode",
                typeof(bool),
                typeof(ScaleSelector),
                new PropertyMetadata(false));

        /// <summary>
        /// ScalesListListBox_SelectionChanged.
        /// </summary>
        /// <param name="sender">
        /// Generic parameter.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void ScalesListListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Closes the preset list on any selection change, including changes made by code or by
            // a binding, not only by a click.
            ScalesListToggledPopup.IsOpen = false;
        }

        /// <summary>
        /// Set the editvalue.
        /// </summary>
        /// <param name="d">
        /// The value to set.
        /// </param>
        /// <remarks>
        /// None.
        /// </remarks>
        private void SetEditValue(double d)
        {
            EditValue = d.ToString();
        }

        /// <summary>
        /// ToggledPopup_Opened.
        /// </summary>
        /// <param name="sender">
        /// Generic parameter.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void ToggledPopup_Opened(object sender, EventArgs e)
        {
            // If SelectedScale is not set, the text comes from SelectedScaleValue. The edit text is
            // refreshed from the current scale on every opening, so text left over from an earlier
            // opening is discarded. ToString uses the current culture, so 0.5 shows as "0,5" where
            // the comma is the decimal separator.
            EditValue = SelectedScale != null ? SelectedScale.Value.ToString() : SelectedScaleValue.ToString();
        }

        /// <summary>
        /// ToggledPopup_Closed.
        /// </summary>
        /// <param name="sender">
        /// Generic parameter.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void ToggledPopup_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ToggledPopup_PreviewKeyDown.
        /// </summary>
        /// <param name="sender">
        /// Generic parameter.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void ToggledPopup_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// CancelEdit.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        private void CancelEdit()
        {
            ToggledPopup.IsOpen = false;
        }

        /// <summary>
        /// ScalesListButton_MouseWheel.
        /// </summary>
        /// <param name="sender">
        /// Generic parameter.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void ScalesListButton_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int delta = e.Delta;
        }

        /// <summary>
        /// Gets or sets an internal command that is executed when the down button is clicked.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public ICommand DownButtonCommand
        {
            get { return (ICommand)GetValue(DownButtonCommandProperty); }
            set { SetValue(DownButtonCommandProperty, value); }
        }

        /// <summary>
        /// DownButtonCommand dependency property
        /// </summary>
        public static readonly DependencyProperty DownButtonCommandProperty =
            DependencyProperty.Register(
                "DownButtonCommand",
                typeof(ICommand),
                typeof(ScaleSelector),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets an internal command that is executed when the up button is clicked.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public ICommand UpButtonCommand
        {
            get { return (ICommand)GetValue(UpButtonCommandProperty); }
            set { SetValue(UpButtonCommandProperty, value); }
        }

        /// <summary>
        /// UpButtonCommand dependency property
        /// </summary>
        public static readonly DependencyProperty UpButtonCommandProperty =
            DependencyProperty.Register(
                "UpButtonCommand",
                typeof(ICommand),
                typeof(ScaleSelector),
                new PropertyMetadata(null));


        /// <summary>
        /// ExecuteDownButtonCommand.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        private void ExecuteDownButtonCommand()
        {
            if (DownButtonCommand != null)
            {
                DownButtonCommand.Execute(null);
            }
        }

        /// <summary>
        /// ExecuteUpButtonCommand.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        private void ExecuteUpButtonCommand()
        {
            if (UpButtonCommand != null)
            {
                UpButtonCommand.Execute(null);
            }
        }

        /// <summary>
        /// Indicator of whether we're in the InSelectedScaleValueChangedCode already or not.
        /// When the SelectedScaleValue is changed (from user or code), we need to know
        /// if this is from within our own SetSelectedScale code or from outside since
        /// SetSelectedScale does an update of SelectedScaleValue, which would cause us
        /// to enter a recursive loop.
        /// </summary>
        protected bool InSelectedScaleValueChangedCode = false;
    }
}
