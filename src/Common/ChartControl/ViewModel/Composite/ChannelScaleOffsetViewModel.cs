/*
 * Holds the per-channel state behind a vertical scale/offset control: whether the channel is on,
 * the selected scale from a step list, the vertical offset, and the labels and tooltips the view
 * binds to. Each of the three values has two kinds of setters. The ..._ToView_Control methods only
 * store the field and raise a property change. The property setters and button commands go through
 * ...ToViewModel: for scale and offset, depending on InteractionMode, this either only updates the
 * control or first pushes the value to the chart object found in Chart by ChartObjectKey, then
 * raises ScaleChanged, OffsetChanged or IsOnChanged for outside listeners. The ..._ControlAndChart
 * methods update the control and raise those events directly, without touching the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;
using System.Collections.ObjectModel;
using Keysight.BenchVue.Common.ChartControl.ViewModel;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using Keysight.BenchVue.Common.Resources.Resources;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel.Composite
{
    public class ChannelScaleOffsetViewModel : ViewModelBase
    {
        /// <summary>
        /// Public field, so changing it raises no notification. The scale and offset setters act
        /// only on ToInstrument and Manipulative; with any other value they update neither chart
        /// nor control, though ScaleChanged and OffsetChanged still fire.
        /// </summary>
        public ChannelScaleOffsetInteractionMode InteractionMode;

        /// <summary>
        /// Compared against ChartObject.Key to find this channel's chart object in
        /// Chart.ChartObjects. When nothing matches, the scale buttons do nothing and the
        /// manipulative setters leave the chart untouched.
        /// </summary>
        public String ChartObjectKey { get; set; }

        /// <summary>
        /// Like the other simple properties through IsNumericAdjustmentVisible, this one stores the
        /// value and raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        protected Brush _Brush;
        public Brush Brush
        {
            get { return _Brush; }
            set
            {
                _Brush = value; RaiseChanged(() => Brush);
            }
        }

        protected String _Label;
        public String Label
        {
            get { return _Label; }
            set
            {
                _Label = value; RaiseChanged(() => Label);
            }
        }

        protected String _ValueLabel;
        public String ValueLabel
        {
            get { return _ValueLabel; }
            set
            {
                _ValueLabel = value; RaiseChanged(() => ValueLabel);
            }
        }

        protected Visibility _LabelVisibility = Visibility.Collapsed;
        public Visibility LabelVisibility
        {
            get { return _LabelVisibility; }
            set 
            {
                _LabelVisibility = value; RaiseChanged(() => LabelVisibility);
            }
        }

        protected String _Description;
        public String Description
        {
            get { return _Description; }
            set
            {
                _Description = value; RaiseChanged(() => Description);
            }
        }

        protected String _ChannelId;
        public String ChannelId
        {
            get { return _ChannelId; }
            set
            {
                _ChannelId = value; RaiseChanged(() => ChannelId);
            }
        }

        /// <summary>
        /// Passed to every ScaleViewModel built by CreateScaleViewModel. Changing it later does not
        /// alter items already in VerticalScaleItems.
        /// </summary>
        protected String _UnitSymbol;
        public String UnitSymbol
        {
            get { return _UnitSymbol; }
            set
            {
                _UnitSymbol = value; RaiseChanged(() => UnitSymbol);
            }
        }



        protected Boolean _IsEnabled = true;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; RaiseChanged(() => IsEnabled); }
        }

        protected bool _IsNumericAdjustmentVisible = true;
        public bool IsNumericAdjustmentVisible
        {
            get { return _IsNumericAdjustmentVisible; }
            set { _IsNumericAdjustmentVisible = value; RaiseChanged(() => IsNumericAdjustmentVisible); }
        }

        protected Boolean _IsOn;
        /// <summary>
        /// The setter routes through SetIsOnToViewModel, which raises IsOnChanged.
        /// SetIsOnToView_Control sets the same field without any event.
        /// </summary>
        public bool IsOn
        {
            get { return _IsOn; }
            set
            {
                SetIsOnToViewModel(value);
            }
        }

        /// <summary>
        /// Updates the bound control only. It stores the value and raises a change for IsOn, but
        /// not for IsOnToolTip, and it raises no IsOnChanged.
        /// </summary>
        public void SetIsOnToView_Control(Boolean value)
        {
            _IsOn = value;
            RaiseChanged(() => IsOn);
        }

        protected void SetIsOnToViewModel(Boolean value)
        {
            // IsOnChanged runs before _IsOn is stored, so handlers still read the previous IsOn.
            // It is raised only when a handler is attached.
            if (this.IsOnChanged != null)
            {
                this.IsOnChanged(this, new IsOnChangedEventArgs(value));
            }
            _IsOn = value;
            RaiseChanged(() => IsOn);
            RaiseChanged(() => IsOnToolTip);
        }

        /// <summary>
        /// Computed on each read from IsOn and CommonStrings. SetIsOnToViewModel raises its change
        /// notification after IsOn changes.
        /// </summary>
        public String IsOnToolTip
        {
            get
            {
                if (IsOn == true)
                {
                    return CommonStrings.CommonUIChartToolToggleChannelOnToolTip;
                }
                return CommonStrings.CommonUIChartToolToggleChannelOffToolTip;
            }
        }


        /// <summary>
        /// Unlike SetIsOnToViewModel, this stores the value first and raises IsOnChanged
        /// afterwards, so handlers here read the new IsOn. IsOnToolTip gets no change notification
        /// on this path.
        /// </summary>
        public void SetIsOnToView_ControlAndChart(Boolean value)
        {
            SetIsOnToView_Control(value);
            if (this.IsOnChanged != null)
            {
                this.IsOnChanged(this, new IsOnChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Base list of scale steps. GetNextVerticalScale steps through their values, and
        /// UpdateVerticalScaleList treats any item of VerticalScaleItems not in this list as a
        /// custom entry to discard.
        /// </summary>
        public List<ScaleViewModel> OriginalScaleItems;
        protected ObservableCollection<ScaleViewModel> _VerticalScaleItems;
        /// <summary>
        /// Items offered for selection. UpdateVerticalScaleList keeps these as the
        /// OriginalScaleItems plus at most one custom value. Its first item supplies the formatter
        /// for every new ScaleViewModel.
        /// </summary>
        public ObservableCollection<ScaleViewModel> VerticalScaleItems
        {
            get { return _VerticalScaleItems; }
            set { _VerticalScaleItems = value; RaiseChanged(() => VerticalScaleItems); }
        }

        public String VerticalScaleToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolVerticalScaleToolToolTip;
            }
        }

        /// <summary>
        /// This getter reads the first item, so VerticalScaleItems must be set and non-empty before
        /// CreateScaleViewModel is called, or it throws.
        /// </summary>
        public virtual ScaleViewModel.FormatScaleCustomDelegate ScaleViewModelFormatScaleCustom
        {
            get
            {
                return this.VerticalScaleItems[0].FormatScaleCustom;
            }
        }



        protected ScaleViewModel _VerticalScale;
        public ScaleViewModel VerticalScale
        {
            get { return _VerticalScale; }
            set
            {
                SetVerticalScaleToViewModel(value);
            }
        }

        /// <summary>
        /// Stores the scale and raises a change for VerticalScale only, with no chart call and no
        /// ScaleChanged. A zero value is rejected with an exception before anything is stored, and
        /// a null value fails on the Value read.
        /// </summary>
        public void SetVerticalScaleToView_Control(ScaleViewModel value)
        {
            if (value.Value == 0)
            {
                throw new Exception("Scale cannot be set to 0");
            }
            _VerticalScale = value;
            RaiseChanged(() => VerticalScale);
        }

        /// <summary>
        /// Min, max and default are plain stored values. GetNextVerticalScale clamps against
        /// Chart.VerticalScaleMin and Chart.VerticalScaleMax, not these.
        /// </summary>
        protected double _VerticalScaleMinValue;
        public double VerticalScaleMinValue
        {
            get { return _VerticalScaleMinValue; }
            set
            {
                _VerticalScaleMinValue = value;
                RaiseChanged(() => VerticalScaleMinValue);
            }
        }

        protected double _VerticalScaleMaxValue;
        public double VerticalScaleMaxValue
        {
            get { return _VerticalScaleMaxValue; }
            set
            {
                _VerticalScaleMaxValue = value;
                RaiseChanged(() => VerticalScaleMaxValue);
            }
        }

        protected double _VerticalScaleDefaultValue;
        public double VerticalScaleDefaultValue
        {
            get { return _VerticalScaleDefaultValue; }
            set
            {
                _VerticalScaleDefaultValue = value;
                RaiseChanged(() => VerticalScaleDefaultValue);
            }
        }

        protected ICommand _VerticalScaleUpButtonCommand;
        /// <summary>
        /// Created on first read and reused afterwards, so bindings get the same command instance.
        /// The other three commands follow the same pattern.
        /// </summary>
        public ICommand VerticalScaleUpButtonCommand
        {
            get
            {
                if (_VerticalScaleUpButtonCommand == null)
                {
                    _VerticalScaleUpButtonCommand = new RelayCommand(param => this.HandleVerticalScaleUpButtonCommand());
                }
                return _VerticalScaleUpButtonCommand;
            }
        }
        /// <summary>
        /// With a chart, this steps the current scale up one entry (or doubles it past the end of
        /// the list) and applies it through SetVerticalScaleToViewModel, but only if a chart object
        /// matches ChartObjectKey. Without a chart, the step is left to ScaleUpPressed handlers;
        /// that event is not raised in the chart case.
        /// </summary>
        public void HandleVerticalScaleUpButtonCommand()
        {
            // This code is used when we do not have a chart object, for things like Divide/Multiply/Filter
            if (this.Chart != null)
            {
                if (this.Chart.ChartObjects.Find(chartObject0 => chartObject0.Key == this.ChartObjectKey) != null)
                {
                    double scale = this.GetNextVerticalScale(_VerticalScale.Value, true, true);
                    ScaleViewModel scaleViewModel = CreateScaleViewModel(scale);
                    SetVerticalScaleToViewModel(scaleViewModel);
                }
            }
            else if (this.ScaleUpPressed != null)
            {
                this.ScaleUpPressed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// When false, the manipulative scale and offset setters change the chart object but skip
        /// Chart.Update, leaving any Update call to the caller.
        /// </summary>
        public bool CallChartUpdate = true;

        /// <summary>
        /// Asks the chart for the neighbouring step among the OriginalScaleItems values. If
        /// goBeyondList is set and the chart returns the input unchanged, the scale is doubled or
        /// halved instead, and the result is then clamped to Chart.VerticalScaleMin through
        /// VerticalScaleMax. Example: scale 10 at the top of the list, going up, gives 20, which
        /// becomes 15 if VerticalScaleMax is 15. Needs Chart and OriginalScaleItems to be set.
        /// </summary>
        protected virtual double GetNextVerticalScale(double scale, bool greaterThan, bool goBeyondList)
        {
            List<double> doubleScaleItems = new List<double>();
            foreach (ScaleViewModel scaleViewModel in this.OriginalScaleItems)
            {
                doubleScaleItems.Add(scaleViewModel.Value);
            }

            double newScale = this.Chart.GetNextScale(scale, doubleScaleItems, greaterThan);
            if (goBeyondList == true && newScale == scale)
            {
                if (greaterThan)
                {
                    newScale *= 2.0;
                }
                else
                {
                    newScale /= 2.0;
                }
            }

            if (newScale < this.Chart.VerticalScaleMin)
            {
                newScale = this.Chart.VerticalScaleMin;
            }

            if (newScale > this.Chart.VerticalScaleMax)
            {
                newScale = this.Chart.VerticalScaleMax;
            }

            // A zero step is refused here, matching the zero check in
            // SetVerticalScaleToView_Control.
            if (newScale == 0)
            {
                throw new Exception("Scale == 0");
            }

            return newScale;
        }

        protected ICommand _VerticalScaleDownButtonCommand;
        public ICommand VerticalScaleDownButtonCommand
        {
            get
            {
                if (_VerticalScaleDownButtonCommand == null)
                {
                    _VerticalScaleDownButtonCommand = new RelayCommand(param => this.HandleVerticalScaleDownButtonCommand());
                }
                return _VerticalScaleDownButtonCommand;
            }
        }
        /// <summary>
        /// Mirror of the up handler: with a chart it steps down (or halves past the end of the
        /// list), and without one it raises ScaleDownPressed.
        /// </summary>
        public void HandleVerticalScaleDownButtonCommand()
        {
            // This code is used when we do not have a chart object, for things like Divide/Multiply/Filter
            if (this.Chart != null)
            {
                if (this.Chart.ChartObjects.Find(chartObject0 => chartObject0.Key == this.ChartObjectKey) != null)
                {
                    double scale = this.GetNextVerticalScale(_VerticalScale.Value, false, true);
                    ScaleViewModel scaleViewModel = CreateScaleViewModel(scale);
                    SetVerticalScaleToViewModel(scaleViewModel);
                }
            }
            else if (this.ScaleDownPressed != null)
            {
                this.ScaleDownPressed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Accepts a scale that may not be in the step list. When it differs exactly from the
        /// current scale, the list is rebuilt to include it and it becomes VerticalScale, with no
        /// chart call and no ScaleChanged; an equal value changes nothing. VerticalScale must
        /// already be set.
        /// </summary>
        public void SetVerticalScaleToView_Control_CustomValue(double newScale)
        {
            if (newScale != VerticalScale.Value)
            {
                ScaleViewModel cursor = this.UpdateVerticalScaleList(newScale);
                SetVerticalScaleToView_Control(cursor);
            }
        }

        /// <summary>
        /// Adds ScaleChanged to the control-only update and raises it even when the value matched
        /// the current scale. The call does not check for handlers, so one must be attached.
        /// </summary>
        public void SetVerticalScaleToView_ControlAndChart_CustomValue(double newScale)
        {
            this.SetVerticalScaleToView_Control_CustomValue(newScale);
            this.ScaleChanged(this, new ScaleChangedEventArgs(newScale));
        }

        /// <summary>
        /// Drops earlier custom entries, then places newScale among the original steps. An original
        /// within 1e-20 is reused as is; otherwise a new item goes before the first original
        /// smaller than newScale, or is appended after the last. This keeps order when
        /// OriginalScaleItems runs from largest to smallest. Example: originals 10, 5, 2, 1 with
        /// newScale 3 give 10, 5, 3, 2, 1, and newScale 0.5 is appended. An empty original list
        /// returns null.
        /// </summary>
        public ScaleViewModel UpdateVerticalScaleList(double newScale)
        {
            List<ScaleViewModel> newList = new List<ScaleViewModel>();
            // Custom items are gathered first and removed in a second loop, since the collection
            // cannot be changed while it is being enumerated.
            foreach (ScaleViewModel scaleViewModel in this.VerticalScaleItems)
            {
                if (this.OriginalScaleItems.Contains(scaleViewModel) == false)
                {
                    newList.Add(scaleViewModel);
                }
            }
            foreach (ScaleViewModel scaleViewModel in newList)
            {
                this.VerticalScaleItems.Remove(scaleViewModel);
            }

            ScaleViewModel cursor = null;

            foreach (ScaleViewModel scaleViewModel in this.OriginalScaleItems)
            {
                if (Math.Abs((newScale - scaleViewModel.Value)) < 1.0e-20)
                {
                    cursor = scaleViewModel;
                    break;
                }
                if (newScale > scaleViewModel.Value)
                {
                    // The original must also be present in VerticalScaleItems; otherwise IndexOf
                    // gives -1 and Insert throws.
                    int i = this.VerticalScaleItems.IndexOf(scaleViewModel);
                    cursor = this.CreateScaleViewModel(newScale);
                    this.VerticalScaleItems.Insert(i, cursor);
                    break;
                }
                // Reached only when no earlier original matched or was smaller, so newScale is not
                // greater than any of them and goes at the end.
                if (scaleViewModel == this.OriginalScaleItems.Last())
                {
                    cursor = this.CreateScaleViewModel(newScale);
                    this.VerticalScaleItems.Add(cursor);
                }
            }

            return cursor;
        }



        /// <summary>
        /// Uses the current UnitSymbol and the formatter taken from VerticalScaleItems[0].
        /// </summary>
        protected ScaleViewModel CreateScaleViewModel(double value)
        {
            return new ScaleViewModel(value, this.UnitSymbol, this.ScaleViewModelFormatScaleCustom);
        }

        public event EventHandler ScaleUpPressed;
        public event EventHandler ScaleDownPressed;

        /// <summary>
        /// A null value is ignored. In ToInstrument mode the value goes straight to the control. In
        /// Manipulative mode with a chart, the chart object gets the requested scale, and the
        /// control gets a new item built from chartObject.VerticalScale, so the view and
        /// ScaleChanged report whatever the chart stored; if no chart object matches, the control
        /// gets the requested value. ScaleChanged fires in every mode whenever handlers are
        /// attached.
        /// </summary>
        protected void SetVerticalScaleToViewModel(ScaleViewModel value)
        {
            if (value == null)
            {
                return;
            }
            
            if (this.InteractionMode == ChannelScaleOffsetInteractionMode.ToInstrument)
            {
                SetVerticalScaleToView_Control(value);
            }
            else if (this.InteractionMode == ChannelScaleOffsetInteractionMode.Manipulative 
                && this.Chart != null)
            {
                ChartObject chartObject = this.Chart.ChartObjects.Find(chartObject0 => chartObject0.Key == this.ChartObjectKey);
                if (chartObject != null)
                {
                    this.Chart.SetVerticalScale(chartObject, value.Value);
                    double scale = chartObject.VerticalScale;
                    value = this.CreateScaleViewModel(scale);
                    if (this.CallChartUpdate == true)
                    {
                        this.Chart.Update();
                    }
                } 
                SetVerticalScaleToView_Control(value);
            }
            
            if (this.ScaleChanged != null)
            {
                this.ScaleChanged(this, new ScaleChangedEventArgs(value.Value));
            }
        }

        protected Double _VerticalOffset;
        public Double VerticalOffset
        {
            get { return _VerticalOffset; }
            set
            {
                SetVerticalOffsetToViewModel(value);
            }
        }

        public String VerticalOffsetToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolVerticalOffsetToolToolTip;
            }
        }


        /// <summary>
        /// Control-only offset update: stores the value and raises a change for VerticalOffset,
        /// with no chart call and no OffsetChanged.
        /// </summary>
        public void SetVerticalOffsetToView_Control(double value)
        {
            _VerticalOffset = value;
            RaiseChanged(() => VerticalOffset);
        }

        /// <summary>
        /// Raises OffsetChanged without checking for handlers, so one must be attached.
        /// </summary>
        public void SetVerticalOffsetToView_ControlAndChart(double value)
        {
            SetVerticalOffsetToView_Control(value);
            this.OffsetChanged(this, new OffsetChangedEventArgs(value));
        }

        protected ICommand _VerticalOffsetUpButtonCommand;
        public ICommand VerticalOffsetUpButtonCommand
        {
            get
            {
                if (_VerticalOffsetUpButtonCommand == null)
                {
                    _VerticalOffsetUpButtonCommand = new RelayCommand(param => this.HandleVerticalOffsetUpButtonCommand());
                }
                return _VerticalOffsetUpButtonCommand;
            }
        }
        /// <summary>
        /// Moves the offset by a tenth of the current scale, subtracting for the up button. A
        /// result within 1e-10 of zero is stored as exactly 0, so repeated steps do not leave a
        /// rounding remainder. Example: an offset of 0.10000000000000003 with delta 0.1 becomes 0.
        /// VerticalScale must be set. OffsetUpPressed fires afterwards in every mode, unlike the
        /// scale buttons.
        /// </summary>
        public void HandleVerticalOffsetUpButtonCommand()
        {
            double delta = this.VerticalScale.Value / 10.0;
            if (Math.Abs(this.VerticalOffset - delta) < 1.0e-10)
            {
                SetVerticalOffsetToViewModel(0);
            }
            else
            {
                SetVerticalOffsetToViewModel(this.VerticalOffset - delta);
            }
            if (this.OffsetUpPressed != null)
            {
                this.OffsetUpPressed(this, EventArgs.Empty);
            }
        }

        protected ICommand _VerticalOffsetDownButtonCommand;
        public ICommand VerticalOffsetDownButtonCommand
        {
            get
            {
                if (_VerticalOffsetDownButtonCommand == null)
                {
                    _VerticalOffsetDownButtonCommand = new RelayCommand(param => this.HandleVerticalOffsetDownButtonCommand());
                }
                return _VerticalOffsetDownButtonCommand;
            }
        }
        
        /// <summary>
        /// Same as the up handler, but the step is added instead of subtracted, and
        /// OffsetDownPressed fires afterwards.
        /// </summary>
        public void HandleVerticalOffsetDownButtonCommand()
        {
            double delta = this.VerticalScale.Value / 10.0;
            if (Math.Abs(this.VerticalOffset + delta) < 1.0e-10)
            {
                SetVerticalOffsetToViewModel(0);
            }
            else
            {
                SetVerticalOffsetToViewModel(this.VerticalOffset + delta);
            }
            if (this.OffsetDownPressed != null)
            {
                this.OffsetDownPressed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The offset press events fire after every offset step; the scale press events fire only
        /// when there is no Chart.
        /// </summary>
        public event EventHandler OffsetUpPressed;
        public event EventHandler OffsetDownPressed;
        public event EventHandler<ScaleChangedEventArgs> ScaleChanged;
        public event EventHandler<OffsetChangedEventArgs> OffsetChanged;
        public event EventHandler<IsOnChangedEventArgs> IsOnChanged;

        public bool IsVerticalOffsetChartControlDragInProgress = false;

        /// <summary>
        /// Follows SetVerticalScaleToViewModel, except that both the control and OffsetChanged get
        /// the requested value. In Manipulative mode the control is updated only when a chart
        /// object matches ChartObjectKey.
        /// </summary>
        protected void SetVerticalOffsetToViewModel(double value)
        {
            if (this.InteractionMode == ChannelScaleOffsetInteractionMode.ToInstrument)
            {
                SetVerticalOffsetToView_Control(value);
            }
            else if (this.InteractionMode == ChannelScaleOffsetInteractionMode.Manipulative
                && this.Chart != null)
            {
                ChartObject chartObject = this.Chart.ChartObjects.Find(chartObject0 => chartObject0.Key == this.ChartObjectKey);
                if (chartObject != null)
                {
                    this.Chart.SetVerticalOffset(chartObject, value);
                    double offset = chartObject.VerticalOffset;
                    if (this.CallChartUpdate == true)
                    {
                        this.Chart.Update();
                    }
                    SetVerticalOffsetToView_Control(value);
                }
            }
            if (this.OffsetChanged != null)
            {
                this.OffsetChanged(this, new OffsetChangedEventArgs(value));
            }
        }

        protected Boolean _ShowPrefix;
        public Boolean ShowPrefix
        {
            get { return _ShowPrefix; }
            set { _ShowPrefix = value; RaiseChanged(() => this.ShowPrefix); }
        }

        protected Boolean _ShowPopup;
        public Boolean ShowPopup
        {
            get { return this._ShowPopup; }
            set { this._ShowPopup = value; this.RaiseChanged(() => this.ShowPopup); }
        }

        protected BaseChartComponent _Chart;
        /// <summary>
        /// Chart whose objects the manipulative setters change. When it is null, the scale buttons
        /// defer to ScaleUpPressed and ScaleDownPressed.
        /// </summary>
        public BaseChartComponent Chart
        {
            get { return _Chart; }
            set { _Chart = value; RaiseChanged(() => Chart); }
        }

        /// <summary>
        /// The tooltip properties read CommonStrings on each get, so they pick up new text when
        /// bindings re-read them after this notification.
        /// </summary>
        public void OnLanguageChanged()
        {
            this.OnPropertyChanged(string.Empty);
        }
    }
    
    /// <summary>
    /// Carries the scale reported by ScaleChanged. In Manipulative mode with a matching chart
    /// object, this is the value read back from the chart.
    /// </summary>
    public class ScaleChangedEventArgs : EventArgs
    {
        public double Scale;
        public ScaleChangedEventArgs(double scale)
        {
            this.Scale = scale;
        }
    }
    /// <summary>
    /// Carries the offset reported by OffsetChanged, which is the requested value on both paths
    /// that raise it.
    /// </summary>
    public class OffsetChangedEventArgs : EventArgs
    {
        public double Offset;
        public OffsetChangedEventArgs(double offset)
        {
            this.Offset = offset;
        }
    }
    /// <summary>
    /// Carries the new on state. When raised from SetIsOnToViewModel, the sender's IsOn still
    /// returns the old state.
    /// </summary>
    public class IsOnChangedEventArgs : EventArgs
    {
        public Boolean IsOn;
        public IsOnChangedEventArgs(Boolean isOn)
        {
            this.IsOn = isOn;
        }
    }
}
