/*
 * Backs a WPF datalog chart's toolbar: it holds the bound state for the scale, offset, marker,
 * annotation, trace-brush, zoom, auto-scale, auto-scroll and graph-settings controls and turns
 * their commands into calls on a BaseChartComponent. A chart is attached once through
 * ChartReference. SetupChart then builds the scale lists, subscribes to chart events and writes
 * limits, axis text and auto-scroll flags into it. The ...ToViewModel setters, reached from
 * bindings, and most ..._ControlAndChart setters, called from code, write to the chart. The
 * ..._Control setters only update the bound value, for cases where the chart already holds it.
 * Subclasses extend tools through the empty virtual On...Command hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Keysight.BenchVue.Common.ChartControl.Model;
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
using Keysight.BenchVue.Common.ChartControl.View.ToolBar;
using Keysight.BenchVue.Common.Resources.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI;
using Keysight.CommunicationsFabric.Protocol;
using System.Text;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel.Composite
{
    public partial class DatalogChartCommonViewModel : ViewModelBase
    {
        /// <summary>
        /// Created by the ChartReference setter from the attached chart, so it is null until a
        /// chart is set. HandleOpenGraphSettingsCommand returns without showing anything while it
        /// is null.
        /// </summary>
        private GraphSettings graphSettings;

        public GraphSettings GraphSettings
        {
            get
            {
                return graphSettings;
            }

            set
            {
                graphSettings = value;
            }
        }
        
        /// <summary>
        /// Mirrors one trace's scale and offset into the vertical controls, then asks the chart to
        /// announce the new scale. The controls are updated first. If the announcement comes back
        /// through ChartReference_VerticalScaleChanged for the first trace, the equality check in
        /// SetVerticalScaleToView_Control_CustomValue then finds the same value and does nothing.
        /// </summary>
        protected void UpdateVerticalScale(ChartObject value)
        {
            SetVerticalScaleToView_Control_CustomValue(value.VerticalScale);
            SetVerticalOffsetToView_Control(value.VerticalOffset);
            ChartReference.OnVerticalScaleChanged(
                new VerticalScaleChangedEventArgs(value, value.VerticalScale));
        }

        #region View methods

        // Bottom Panel
        protected Visibility _BottomPanelVisibility;

        // Acquisition Progress Bar
        protected Visibility _AcquisitionProgressBarVisibility;
        /// <summary>
        /// Percent and caption of the acquisition progress bar; they are only stored and announced,
        /// and the chart is not involved.
        /// </summary>
        protected int _AcquisitionProgressBarValue;
        protected string _AcquisitionProgressBarText;
        

        // Horizontal Scale
        protected List<ScaleViewModel> OriginalHorizontalScales;
        /// <summary>
        /// The list bound to the horizontal scale selector. It starts as a copy of
        /// OriginalHorizontalScales (declared just above), and UpdateHorizontalScaleList keeps at
        /// most one extra custom entry in it besides the original ones.
        /// </summary>
        protected ObservableCollection<ScaleViewModel> _HorizontalScaleItems;
        protected ScaleViewModel _HorizontalScale;
        protected ICommand _HorizontalScaleUpButtonCommand;
        protected ICommand _HorizontalScaleDownButtonCommand;
        protected bool _IsHorizontalScaleEnabled;
        protected Visibility _HorizontalScaleVisibility;
        /// <summary>
        /// Set to true only around the view model's own ChartReference.SetHorizontalScale calls. If
        /// the chart raises ViewChanged during that call, ChartReference_ViewChanged sees the flag
        /// and skips re-selecting the scale, so the selector is set once, by the caller, after the
        /// data refresh.
        /// </summary>
        protected bool ignoreHorizontalScaleUpdate;

        // Horizontal Offset
        protected double _HorizontalOffset;
        protected Visibility _HorizontalOffsetVisibility;
        /// <summary>
        /// Step used by the horizontal offset buttons. InitHorizontal and
        /// ChartReference_ViewChanged keep it equal to the chart's current HorizontalScale, so one
        /// click moves the start by one scale value.
        /// </summary>
        protected double _HorizontalOffsetIncrement;
        protected ICommand _HorizontalOffsetUpButtonCommand;
        protected ICommand _HorizontalOffsetDownButtonCommand;

        // Horizontal Axis Label - Units Selector
        protected string _HorizontalUnitSymbol;

        private bool _IsHorizontalAxisTypeSelectorEnabled;

        // Horizontal Axis Label - Type Selector
        protected Visibility _HorizontalAxisTypeSelectorVisibility;
        protected XAxisLabelType _HorizontalAxisLabelType;
        
        // Horizontal Markers Controls
        protected ICommand _HorizontalMarkersToolCommand;

        /// <summary>
        /// Toggle state of the horizontal markers button. It starts off and is flipped by
        /// HandleHorizontalMarkersToolCommand, by the chart's MarkerVisibilityChanged event, or by
        /// SetHorizontalMarkersToolOnToView_ControlAndChart.
        /// </summary>
        protected bool _IsHorizontalMarkersToolOn = false;
        protected bool _IsHorizontalMarkersToolEnabled;
        protected Visibility _HorizontalMarkersToolVisibility;
        
        // Vertical Scale
        protected List<ScaleViewModel> OriginalVerticalScales;
        /// <summary>
        /// The bound vertical selector list. Unlike the horizontal one it can also be replaced
        /// wholesale by UpdateVerticalScale, which leaves OriginalVerticalScales as it was.
        /// </summary>
        protected ObservableCollection<ScaleViewModel> _VerticalScaleItems;
        protected string _VerticalUnitSymbol;
        protected ScaleViewModel _VerticalScale;
        protected Visibility _VerticalScaleVisibility;
        protected bool _IsVerticalScaleEnabled;
        protected ICommand _VerticalScaleUpButtonCommand ;
        protected ICommand _VerticalScaleDownButtonCommand ;
        
        // Vertical Offset
        protected double _VerticalOffset;
        protected Visibility _VerticalOffsetVisibility;
        protected ICommand _VerticalOffsetUpButtonCommand;  
        protected ICommand _VerticalOffsetDownButtonCommand; 

        // Vertical Markers Tool Controls
        protected ICommand _VerticalMarkersToolCommand;
        /// <summary>
        /// Toggle state of the vertical markers button, initially off and kept in step with the
        /// chart by the same three paths as the horizontal flag.
        /// </summary>
        protected bool _IsVerticalMarkersToolOn=false;
        protected bool _IsVerticalMarkersToolEnabled;
        /// <summary>
        /// When either grayed-out flag is true, a click on that markers button only calls its
        /// On...Command hook and toggles nothing. The property setters also switch the chart's
        /// matching context-menu markers off.
        /// </summary>
        protected bool _isVerticalMarkerToolBarBtnGrayedOut = false;
        protected bool _isHorizontalMarkersToolBarBtnGrayedOut = false;
        protected string _HorizontalMarkerToolCustomGrayoutMessage;
        protected string _VerticalMarkerToolCustomGrayoutMessage;
        protected Visibility _VerticalMarkersToolVisibility;

        // Annotation Tool Controls
        protected ICommand _AnnotationToolCommand;
        /// <summary>
        /// Annotation toggle. It is set from the chart's IsInAnnotationMode when clicked and reset
        /// to false when the chart reports that an annotation insert has completed.
        /// </summary>
        protected bool _IsAnnotationToolOn;
        protected bool _IsAnnotationToolEnabled;
        protected Visibility _AnnotationToolVisibility;

        // Brush Tool Controls
        protected SolidColorBrush _TraceBrushToolBrush;
        protected bool _IsTraceBrushToolEnabled;
        protected Visibility _TraceBrushToolVisibility;
        /// <summary>
        /// Palette shown by the trace brush picker, filled by InitStandardBrushes with three shades
        /// per standard trace colour.
        /// </summary>
        protected ObservableCollection<SolidColorBrush> _TraceBrushToolStandardBrushes;

        // Filter Tool Controls
        protected ICommand _FilterToolCommand;
        protected bool _IsFilterToolEnabled;
        protected Visibility _FilterToolVisibility;

        // Settings Tool Controls
        protected ICommand _SettingsToolCommand;
        protected bool _IsSettingsToolEnabled;
        protected Visibility _SettingsToolVisibility;

        // AutoScale Tool Controls
        protected ICommand _AutoScaleToolCommand;
        protected bool _IsAutoScaleToolEnabled;
        protected Visibility _AutoScaleToolVisibility;

        // Horizontal AutoScale Tool Controls
        protected ICommand _HorizontalAutoScaleToolCommand;
        protected bool _IsHorizontalAutoScaleToolEnabled;
        protected Visibility _HorizontalAutoScaleToolVisibility;

        // Vertical AutoScale Tool Controls
        protected ICommand _VerticalAutoScaleToolCommand;
        protected bool _IsVerticalAutoScaleToolEnabled;
        protected Visibility _VerticalAutoScaleToolVisibility;

        // AutoScroll Tool Controls
        protected ICommand _AutoScrollToolCommand;
        /// <summary>
        /// Auto-scroll toggle. The constructor sets it to true through DefaultValues, and
        /// SetupChart copies it into the chart once one is attached.
        /// </summary>
        protected bool _IsAutoScrollToolOn;
        protected bool _IsAutoScrollToolEnabled;
        protected Visibility _AutoScrollToolVisibility;

        // AutoScroll Type Selector
        protected bool _IsAutoScrollTypeSelectorEnabled;
        protected Visibility _AutoScrollTypeSelectorVisibility;
        protected bool _IsAutoScrollAutoScaleXOn;
        protected bool _IsAutoScrollAutoScaleYOn;

        // Zoom In Region Tool Controls
        protected ICommand _ZoomInRegionToolCommand;
        protected bool _IsZoomInRegionToolOn;
        protected bool _IsZoomInRegionToolEnabled;
        protected Visibility _ZoomInRegionToolVisibility;

        // Zoom In Tool Controls
        protected ICommand _ZoomInToolCommand;
        protected bool _IsZoomInToolEnabled;
        protected Visibility _ZoomInToolVisibility;

        // Zoom Out Tool Controls
        protected ICommand _ZoomOutToolCommand;
        protected bool _IsZoomOutToolEnabled;
        protected Visibility _ZoomOutToolVisibility;

        // ZoomInOut Type Selector
        protected bool _IsZoomInOutTypeSelectorEnabled;
        protected Visibility _ZoomInOutTypeSelectorVisibility;
        /// <summary>
        /// Chooses between the chart's plain and XY zoom calls in the zoom in and zoom out
        /// handlers. It is saved and restored by name in the settings map.
        /// </summary>
        protected ZoomInOutType _ZoomInOutType;

        // Empty Place Holder
        protected Visibility _IsEmptyPlaceHolderVisibile=Visibility.Visible;
        protected FrameworkElement _EmptyPlaceHolderContent;
        protected bool _IsEmptyPlaceHolderEnabled = true;

        // Graph Settings
        protected Visibility _GraphSettingsVisibility;
        private ICommand _openGraphSettingsCommand;
        /// <summary>
        /// Starts true, so GraphSettingsToolTip returns the enabled tooltip text until the property
        /// is cleared.
        /// </summary>
        private bool _IsGraphSettingsEnabled = true;
        /// <summary>
        /// Refers to the dialog only while HandleOpenGraphSettingsCommand is blocked in ShowDialog;
        /// it is reset to null when the dialog closes.
        /// </summary>
        protected GraphSettingsDlg _graphSettingDialog = null;

        // Chart Component
        protected BaseChartComponent _ChartReference;
        /// <summary>
        /// Two user controls exposed for the view to host; this class only stores them and raises
        /// change notifications.
        /// </summary>
        private UserControl _ChartLargeContent;
        private UserControl _ChartSmallContent;

        // Bottom Panel
        public Visibility BottomPanelVisibility
        {
            get { return _BottomPanelVisibility; }
            set
            {
                _BottomPanelVisibility = value;
                RaiseChanged(() => BottomPanelVisibility);
            }
        }

        // Acquisition Progress Bar
        public Visibility AcquisitionProgressBarVisibility
        {
            get { return _AcquisitionProgressBarVisibility; }
            set
            {
                _AcquisitionProgressBarVisibility = value;
                RaiseChanged(() => AcquisitionProgressBarVisibility);
            }
        }
        public int AcquisitionProgressBarValue
        {
            get { return _AcquisitionProgressBarValue; }
            set
            {
                _AcquisitionProgressBarValue = value;
                RaiseChanged(() => AcquisitionProgressBarValue);
            }
        }
        public string AcquisitionProgressBarText
        {
            get { return _AcquisitionProgressBarText; }
            set
            {
                _AcquisitionProgressBarText = value;
                RaiseChanged(() => AcquisitionProgressBarText);
            }
        }

        // Horizontal Scale
        public string DefaultHorizontalUnit
        {
            get
            {
                return CommonStrings.CommonUIChartDefaultHorizontalUnit;
            }
        }
        /// <summary>
        /// The short unit used as HorizontalUnitSymbol by DefaultValues and as the unit of each
        /// entry built by CreateHorizontalScales.
        /// </summary>
        public string DefaultHorizontalUnitShort
        {
            get
            {
                return "s";
            }
        }
        public string DefaultHorizontalLabel
        {
            get
            {
                return CommonStrings.CommonUIChartDefaultHorizontalLabel;
            }
        }
        public ObservableCollection<ScaleViewModel> HorizontalScaleItems
        {
            get { return _HorizontalScaleItems; }
            set
            {
                _HorizontalScaleItems = value;
                RaiseChanged(() => HorizontalScaleItems);
            }
        }
        /// <summary>
        /// The selector's two-way binding lands in SetHorizontalScaleToViewModel, which writes to
        /// the chart. Code that only needs the selector to show a value calls
        /// SetHorizontalScaleToUIScaleSelector, which leaves the chart alone.
        /// </summary>
        public ScaleViewModel HorizontalScale
        {
            get
            {
                return _HorizontalScale;
            }
            set
            {
                SetHorizontalScaleToViewModel(value);
            }
        }
        public ICommand HorizontalScaleUpButtonCommand
        {
            get
            {
                if (this._HorizontalScaleUpButtonCommand == null)
                {
                    this._HorizontalScaleUpButtonCommand = new RelayCommand(
                        param => { this.HandleHorizontalScaleUpButtonCommand(); });
                }

                return this._HorizontalScaleUpButtonCommand;
            }
        }
        /// <summary>
        /// Moves one step to a larger time scale. GetNextHorizontalScale picks the next original
        /// entry, or doubles the value when the list offers nothing larger, and clamps the result
        /// to the chart limits. The ControlAndChart setter then inserts a custom selector entry if
        /// needed and applies the value to the chart.
        /// </summary>
        public void HandleHorizontalScaleUpButtonCommand()
        {
            double newScale = GetNextHorizontalScale(greaterThan: true, goBeyondList: true);
            SetHorizontalScaleToView_ControlAndChart(newScale);
        }
        public ICommand HorizontalScaleDownButtonCommand
        {
            get
            {
                if (this._HorizontalScaleDownButtonCommand == null)
                {
                    this._HorizontalScaleDownButtonCommand = new RelayCommand(
                        param => { this.HandleHorizontalScaleDownButtonCommand(); });
                }

                return this._HorizontalScaleDownButtonCommand;
            }
        }
        /// <summary>
        /// Same as the up handler in the other direction: the next smaller original entry, or half
        /// the value past the end of the list, still clamped to horizontalScaleMin.
        /// </summary>
        public void HandleHorizontalScaleDownButtonCommand()
        {
            double newScale = GetNextHorizontalScale(greaterThan: false, goBeyondList: true);
            SetHorizontalScaleToView_ControlAndChart(newScale);
        }
        public bool IsHorizontalScaleEnabled
        {
            get { return _IsHorizontalScaleEnabled; }
            set
            {
                _IsHorizontalScaleEnabled = value;
                RaiseChanged(() => IsHorizontalScaleEnabled);
            }
        }
        public Visibility HorizontalScaleVisibility
        {
            get { return _HorizontalScaleVisibility; }
            set
            {
                _HorizontalScaleVisibility = value;
                RaiseChanged(() => HorizontalScaleVisibility);
            }
        }

        /// <summary>
        /// Replaces the selected horizontal scale and notifies the bindings without touching the
        /// chart. This is the last step of both the _Control_CustomValue and the _ControlAndChart
        /// paths.
        /// </summary>
        public void SetHorizontalScaleToUIScaleSelector(ScaleViewModel value)
        {
            _HorizontalScale = value;
            RaiseChanged(() => HorizontalScale);
        }

        public string HorizontalScaleToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalScaleToolToolTip;
            }
        }

        /// <summary>
        /// Binding path for the scale selector. It applies the chosen value to the chart, with
        /// ignoreHorizontalScaleUpdate set around the call, and reloads trace data. It then stores
        /// a new ScaleViewModel built from the chart's resulting HorizontalScale, formatted with
        /// the formatter of the first selector item, so HorizontalScaleItems must not be empty. A
        /// null value changes nothing. No change notification is raised, because the binding
        /// already shows the value.
        /// </summary>
        protected void SetHorizontalScaleToViewModel(ScaleViewModel value)
        {
            if (value != null)
            {
                ignoreHorizontalScaleUpdate = true;
                ChartReference.SetHorizontalScale(value.Value);
                ignoreHorizontalScaleUpdate = false;

                ChartReference.UpdateTraceDataFromDataSourceAndUpdate();
                _HorizontalScale = new ScaleViewModel(ChartReference.HorizontalScale, HorizontalUnitSymbol, HorizontalScaleItems[0].FormatScaleCustom);
            }
        }
        /// <summary>
        /// Updates only the selector after the chart's scale changed elsewhere. If the value equals
        /// the current selection nothing happens. Otherwise UpdateHorizontalScaleList finds or
        /// inserts a matching entry and that entry becomes the selection. Before any scale is
        /// selected, the null check lets the first call through.
        /// </summary>
        public void SetHorizontalScaleToView_Control_CustomValue(double newScale)
        {
            if (HorizontalScale == null || newScale != HorizontalScale.Value)
            {
                ScaleViewModel newSelectedScaleVM = UpdateHorizontalScaleList(newScale);

                SetHorizontalScaleToUIScaleSelector(newSelectedScaleVM);
            }
        }
        /// <summary>
        /// Code path that drives both the selector and the chart. The order is: fix up the list,
        /// refuse a zero scale before the chart is touched, apply the scale with the ignore flag
        /// set, reload trace data for the new span, and only then select the entry. A value equal
        /// to the current selection makes the whole method a no-op.
        /// </summary>
        public void SetHorizontalScaleToView_ControlAndChart(double newScale)
        {
            if (HorizontalScale == null || newScale != HorizontalScale.Value)
            {
                ScaleViewModel newSelectedScaleVM = UpdateHorizontalScaleList(newScale);

                if (newSelectedScaleVM.Value == 0)
                {
                    throw new Exception("Scale == 0");
                }
                ignoreHorizontalScaleUpdate = true;
                ChartReference.SetHorizontalScale(newSelectedScaleVM.Value);
                ignoreHorizontalScaleUpdate = false;

                ChartReference.UpdateTraceDataFromDataSourceAndUpdate();

                SetHorizontalScaleToUIScaleSelector(newSelectedScaleVM);
            }
        }
        /// <summary>
        /// Finds the selector entry for newScale, creating one when newScale is not an original
        /// value. Custom entries left from earlier calls are removed first, so at most one
        /// non-original entry exists at a time.
        /// </summary>
        protected ScaleViewModel UpdateHorizontalScaleList(double newScale)
        {
            List<ScaleViewModel> tobeRemoved = new List<ScaleViewModel>();
            foreach (ScaleViewModel item in HorizontalScaleItems)
            {
                // Look for VM that is not inthe original list
                if (!OriginalHorizontalScales.Contains(item))
                {
                    tobeRemoved.Add(item);
                }
            }
            foreach (ScaleViewModel vm in tobeRemoved)
            {
                HorizontalScaleItems.Remove(vm);
            }
            ScaleViewModel newSelectedScaleVM = null;
            // Walks the originals in list order. An exact match (within 1e-20) is reused. The
            // first original that is smaller than newScale gets a new entry inserted at its index.
            // If neither happens by the last original, the new entry is appended. For originals
            // 10, 5, 2, 1 and newScale 3: 10 and 5 are passed over, 2 is smaller, so 3 is inserted
            // at 2's index, giving 10, 5, 3, 2, 1.
            foreach (ScaleViewModel vm in OriginalHorizontalScales)
            {
                // Each horizontalScaleItem
                // Look for match to value
                if (Math.Abs(newScale - vm.Value) < 1e-20)
                {
                    newSelectedScaleVM = vm;
                    break;
                }
                // Look for greaterThan
                else if (newScale > vm.Value)
                {
                    int newIndex = HorizontalScaleItems.IndexOf(vm);
                    newSelectedScaleVM = new ScaleViewModel(newScale, HorizontalUnitSymbol, new ScaleViewModel.FormatScaleCustomDelegate(TimeFormatScaleCustomDelegate));
                    HorizontalScaleItems.Insert(newIndex, newSelectedScaleVM);
                    break;
                }
                else if (vm == OriginalHorizontalScales.Last())
                {
                    newSelectedScaleVM = new ScaleViewModel(newScale, HorizontalUnitSymbol, new ScaleViewModel.FormatScaleCustomDelegate(TimeFormatScaleCustomDelegate));
                    HorizontalScaleItems.Add(newSelectedScaleVM);
                }
            }  // foreach
            // With a non-empty original list, the branch taken at the last element always produces
            // an entry. Reaching here therefore means OriginalHorizontalScales was empty.
            if (newSelectedScaleVM == null)
            {
                throw new Exception("newSelectedScaleVM is null");
            }
	        return newSelectedScaleVM;
        }

	    /// <summary>
	    /// Computes the neighbouring scale from the original values, not from the displayed list.
	    /// If ChartReference.GetNextScale returns the current value, which happens at an end of the
	    /// list, goBeyondList doubles or halves it instead. The result is always clamped to
	    /// [horizontalScaleMin, horizontalScaleMax]. With the SetupChart limits, stepping down from
	    /// 0.001 halves it to 0.0005, which is clamped back to 0.001. The ControlAndChart setter
	    /// then sees an unchanged value and does nothing.
	    /// </summary>
	    protected virtual double GetNextHorizontalScale(bool greaterThan, bool goBeyondList)
	    {
            List<double> scales = new List<double>();
            foreach (ScaleViewModel vm in OriginalHorizontalScales)
            {
                scales.Add(vm.Value);
            }
            double newScale = ChartReference.GetNextScale(
                HorizontalScale.Value,
                scales,
                greaterThan);

            // If goBeyondList is true, try to go to next item not in list by multiplying by 2
            if (goBeyondList)
            {
                if (newScale == HorizontalScale.Value)
                {
                    if (greaterThan)
                    {
                        newScale *= 2;
                    }
                    else
                    {
                        newScale /= 2;
                    }
                }
            }
            // Even if goBeyondList is false, make sure we don't go ourside the allowed scale
            if (newScale < ChartReference.horizontalScaleMin)
            {
                newScale = ChartReference.horizontalScaleMin;
            }
            if (newScale > ChartReference.horizontalScaleMax)
            {
                newScale = ChartReference.horizontalScaleMax;
            }

            // A zero limit or a zero entry could produce a zero scale. It is rejected here because
            // a zero time scale would give the chart an empty span.
            if (newScale == 0)
            {
                throw new Exception("Scale == 0");
            }

            return newScale;
	    }
        /// <summary>
        /// Builds the horizontal selector entries from the chart's HorizontalScales in the chart's
        /// order, keeping only values within the chart's current horizontalScaleMin and
        /// horizontalScaleMax (both inclusive). Each entry carries the unit "s" and
        /// TimeFormatScaleCustomDelegate, so values of a minute or more are shown as clock times.
        /// </summary>
        protected virtual List<ScaleViewModel> CreateHorizontalScales(double scaleFactor)
        {
            List<double> scales = ChartReference.HorizontalScales.ToList();
            
            List<ScaleViewModel> timeScale = new List<ScaleViewModel>();
            string unit = DefaultHorizontalUnitShort;

            foreach (double scale in scales)
            {
                if ((scale <= ChartReference.horizontalScaleMax) && 
                    (scale >= ChartReference.horizontalScaleMin))
                {
                    ScaleViewModel newScale = new ScaleViewModel(scale, unit, 
                        new ScaleViewModel.FormatScaleCustomDelegate(this.TimeFormatScaleCustomDelegate));
                    timeScale.Add(newScale);
                }
            }
            
	        return timeScale;
	    }

        /// <summary>
        /// Label formatter for horizontal scale entries; each label ends with " /". Values of 60 s
        /// and above use the clock form of FormatTime with millisecond precision: 120 gives "02:00
        /// /", 3600 gives "01:00:00 /" and 86400 gives "01 d /". Smaller values go to
        /// FormatUtilities.FormatNumber with three digits and the unit placed before the slash.
        /// </summary>
        protected string TimeFormatScaleCustomDelegate(double value, string unit)
        {
            if (value >= 60)
            {
                string formatted = this.FormatTime(value, null, 1, true, false, null);
                return formatted + " /";
            }
            else
            {
                string formatted = FormatUtilities.FormatNumber(value, 3, false, unit + " /", true, true, false, null);
                return formatted;
            }
        }

        /// <summary>
        /// Turns a time in seconds into text. With showHMS it splits the absolute value into weeks,
        /// days, hours, minutes and whole seconds, writes the largest non-zero field, then appends
        /// up to three groups of three fractional digits as set by precision. Without showHMS the
        /// number is formatted by FormatUtilities, optionally with a forced prefix. A negative
        /// input gets a leading minus sign in the HMS form.
        /// </summary>
        protected virtual string FormatTime(double time0, string unit, int precision, bool showHMS, bool showLeadingZeros, string forcedPrefix = null)
        {
            int days = 0;
            int weeks = 0;
            int hours;
            int minutes;
            int seconds;
            int milliseconds;
            int microseconds;

            StringBuilder builder = new StringBuilder(128);

            int sign = Math.Sign(time0);
            double absTime = Math.Abs(time0);

            bool isNumeric = true;

            if (showHMS)
            {
                // done makes later fields print with two digits once a larger field has been
                // written. When showLeadingZeros is true it starts true, so the first (weeks)
                // branch is taken and only the weeks count is written.
                bool done = showLeadingZeros;

                // Compute weeks, days, hours, minutes, seconds, and milliseconds
                weeks = (int)(absTime / 604800.0); //next lowest integer of the # weeks passed in
                absTime -= weeks * 604800; // 7 days * 86400 seconds per day

                // Each step removes the whole units it took, leaving the remainder for the next
                // smaller unit. For 3725.25: weeks 0, days 0, hours 1 leaving 125.25, minutes 2
                // leaving 5.25, seconds 5 leaving 0.25.
                days = (int)(absTime / 86400.0);
                absTime -= days * 86400;

                hours = (int)(absTime / 3600.0);
                absTime -= hours * 3600;

                minutes = (int)(absTime / 60.0);
                absTime -= minutes * 60;

                seconds = (int)(absTime);
                absTime -= seconds;

                // Build time string
                if (sign < 0)
                    builder.Append("-");

                // Only one branch of this chain runs. Weeks or days are written alone with a unit
                // letter. Hours start an hh:mm:ss form, and minutes start an mm:ss form.
                // Continuing 3725.25, the hours branch writes "01:", sets done, then writes "02:"
                // and "05". The fraction step adds the decimal separator and "250", giving
                // "01:02:05.250" in a culture that uses a point.
                if (done || (weeks != 0))
                {
                    builder.AppendFormat("{0:D2}", weeks);
                    builder.Append(" w");
                    isNumeric = false;
                }
                else if (done || (days != 0))
                {
                    builder.AppendFormat("{0:D2}", days);
                    builder.Append(" d");
                    isNumeric = false;
                }
                else if (done || (hours != 0))
                {
                    builder.AppendFormat("{0:D2}:", hours);
                    isNumeric = false;

                    if (hours != 0)
                        done = true;

                    if (done || (minutes != 0))
                    {
                        builder.AppendFormat("{0:D2}:", minutes);
                        isNumeric = false;
                    }

                    if (minutes != 0)
                        done = true;

                    if (done)
                        builder.AppendFormat("{0:D2}", seconds);
                    else
                    {
                        // With no larger field written, seconds are printed with just as many
                        // digits as they have: 45 gives "{0:D2}" and "45", 7 gives "{0:D1}" and
                        // "7". Zero seconds are written as "0".
                        string fmt = string.Format("{{0:D{0}}}", seconds != 0 ? (int)Math.Log10(Math.Abs(seconds)) + 1 : 1);
                        builder.AppendFormat(fmt, seconds);
                    }
                }
                else if (done || (minutes != 0))
                {
                    builder.AppendFormat("{0:D2}:", minutes);
                    isNumeric = false;

                    if (minutes != 0)
                        done = true;

                    if (done)
                        builder.AppendFormat("{0:D2}", seconds);
                    else
                    {
                        string fmt = string.Format("{{0:D{0}}}", seconds != 0 ? (int)Math.Log10(Math.Abs(seconds)) + 1 : 1);
                        builder.AppendFormat(fmt, seconds);
                    }
                }
                else if (done || (seconds != 0))
                {
                    if (done)
                        builder.AppendFormat("{0:D2}", seconds);
                    else
                    {
                        string fmt = string.Format("{{0:D{0}}}", seconds != 0 ? (int)Math.Log10(Math.Abs(seconds)) + 1 : 1);
                        builder.AppendFormat(fmt, seconds);
                    }
                }

                // The fraction is added only when precision is positive and something remains
                // after whole seconds. Each further group of three digits needs a higher precision
                // and a non-zero remainder. The separator comes from the current culture, so the
                // result differs between locales.
                if ((precision > 0) && (absTime != 0))
                {
                    milliseconds = (int)(absTime * 1000);
                    absTime -= milliseconds / 1000.0;

                    string ds = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    builder.AppendFormat("{0}{1:D3}", ds, milliseconds);

                    if ((precision > 1) && (absTime != 0))
                    {
                        microseconds = (int)(absTime * 1000000);
                        absTime -= microseconds / 1000000.0;

                        builder.AppendFormat("{0:D3}", microseconds);
                    }

                    if ((precision > 2) && (absTime != 0))
                    {
                        int nanoseconds = (int)(absTime * 1000000000);
                        absTime -= nanoseconds / 100000000000L;

                        builder.AppendFormat("{0:D3}", nanoseconds);
                    }
                }

				// The unit is appended only when no clock field (w, d or colon form) was written.
				// An input of exactly 0 writes no field at all, so the result is just the optional
				// unit.
				if (isNumeric)
	                return string.Format("{0}{1}", builder.ToString(), (unit != null) ? " " + unit : "");
	            else
	                return builder.ToString();
            }
            else
            {
                // Non-HMS path: FormatUtilities formats the signed value with at most 12 digits
                // and 3 decimals. When forcedPrefix is given, that prefix is used instead of one
                // chosen from the value's magnitude.
                if (forcedPrefix == null)
                {
                    string formattedNumber = FormatUtilities.FormatNumberMaxDigits(time0, 12, 3, false, unit, true, true, null);
                    return formattedNumber;
                }
                else
                {
                    string formattedNumber = FormatUtilities.FormatNumberForcedPrefix(time0, forcedPrefix, 12, 3, false, unit, true, true, null);
                    return formattedNumber;
                }
            }
        }

        /// <summary>
        /// True once the largest allowed horizontal scale reaches one day (86400 s). With the
        /// 100-hour maximum that SetupChart sets (360000 s) this is true.
        /// </summary>
        public bool IsHorizontalScaleWeeksDaysEnabled
        {
            get
            {
                bool isHorizontalScaleWeeksDaysEnabled = false;

                if (ChartReference.horizontalScaleMax >= 86400)
                    isHorizontalScaleWeeksDaysEnabled = true;

                return isHorizontalScaleWeeksDaysEnabled;
            }
        }

        /// <summary>
        /// Same day threshold, but applied to ten times the maximum scale, so it becomes true when
        /// horizontalScaleMax is 8640 s or more.
        /// </summary>
        public bool IsHorizontalOffsetWeeksDaysEnabled
        {
            get
            {
                bool isHorizontalOffsetWeeksDaysEnabled = false;

                if ((ChartReference.horizontalScaleMax * 10) >= 86400)
                    isHorizontalOffsetWeeksDaysEnabled = true;

                return isHorizontalOffsetWeeksDaysEnabled;
            }
        }
        /// <summary>
        /// The originals and the bound list must both exist before the current scale is selected,
        /// because UpdateHorizontalScaleList reads both. The offset field and the increment are
        /// then taken from the chart. Finally the plain numeric axis label type is written into the
        /// chart, and the chart's resulting type is stored.
        /// </summary>
        protected void InitHorizontal()
        {
            List<ScaleViewModel> scales = CreateHorizontalScales(1);
            OriginalHorizontalScales = scales;
            HorizontalScaleItems = new ObservableCollection<ScaleViewModel>( scales);

            SetHorizontalScaleToView_Control_CustomValue(ChartReference.HorizontalScale);
            SetHorizontalOffsetToView_Control(ChartReference.StartX);
            HorizontalOffsetIncrement = ChartReference.HorizontalScale;
            SetHorizontalAxisLabelTypeToView_ControlAndChart(XAxisLabelType.Double);
        }

        /// <summary>
        /// Bindings and the offset buttons both assign here. The value goes through
        /// SetHorizontalOffsetToViewModel, so what is stored afterwards is the chart's coerced
        /// start, which may differ from the value assigned.
        /// </summary>
        public double HorizontalOffset
        {
            get { return _HorizontalOffset; }
            set
            {
                SetHorizontalOffsetToViewModel(value);
            }
        }
        public Visibility HorizontalOffsetVisibility
        {
            get { return _HorizontalOffsetVisibility; }
            set
            {
                _HorizontalOffsetVisibility = value;
                RaiseChanged(() => HorizontalOffsetVisibility);
            }
        }
        public double HorizontalOffsetIncrement
        {
            get { return _HorizontalOffsetIncrement; }
            set
            {
                _HorizontalOffsetIncrement = value;
                RaiseChanged(() => HorizontalOffsetIncrement);
            }
        }
        public ICommand HorizontalOffsetUpButtonCommand
        {
            get
            {
                if (this._HorizontalOffsetUpButtonCommand == null)
                {
                    this._HorizontalOffsetUpButtonCommand = new RelayCommand(
                        param => { this.HandleHorizontalOffsetUpButtonCommand(); });
                }

                return this._HorizontalOffsetUpButtonCommand;
            }
        }
        /// <summary>
        /// Adds one increment to the start. If the sum is within 1e-10 of zero it is stored as
        /// exactly 0, so floating-point residue such as 5e-17 does not show up as a tiny offset.
        /// For example, -0.3 + 0.3 becomes 0.
        /// </summary>
        public void HandleHorizontalOffsetUpButtonCommand()
        {
            if (Math.Abs(HorizontalOffset + HorizontalOffsetIncrement) < 0.0000000001)
            {
                HorizontalOffset = 0;
            }
            else
            {
                HorizontalOffset += HorizontalOffsetIncrement;
            }
        }
        public ICommand HorizontalOffsetDownButtonCommand
        {
            get
            {
                if (this._HorizontalOffsetDownButtonCommand == null)
                {
                    this._HorizontalOffsetDownButtonCommand = new RelayCommand(
                        param => { this.HandleHorizontalOffsetDownButtonCommand(); });
                }

                return this._HorizontalOffsetDownButtonCommand;
            }
        }
        /// <summary>
        /// Mirror of the up handler: it subtracts the increment and snaps results within 1e-10 of
        /// zero to 0.
        /// </summary>
        public void HandleHorizontalOffsetDownButtonCommand()
        {
            if (Math.Abs(HorizontalOffset - HorizontalOffsetIncrement) < 0.0000000001)
            {
                HorizontalOffset = 0;
            }
            else
            {
                HorizontalOffset -= HorizontalOffsetIncrement;
            }
        }
        /// <summary>
        /// Shows a start value that the chart already has, without writing it back or coercing it;
        /// used by InitHorizontal and the ViewChanged handler.
        /// </summary>
        public void SetHorizontalOffsetToView_Control(double value)
        {
            _HorizontalOffset = value;
            RaiseChanged(() => HorizontalOffset);
        }
        public string HorizontalUnitSymbol
        {
            get { return _HorizontalUnitSymbol; }
            set
            {
                _HorizontalUnitSymbol = value;
                RaiseChanged(() => HorizontalUnitSymbol);
            }
        }

        public string HorizontalOffsetToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalOffsetToolToolTip;
            }
        }
        /// <summary>
        /// The chart first bounds the requested start. The coerced start is then applied, the chart
        /// settings and trace data are refreshed, and the coerced value is stored and announced, so
        /// an out-of-range entry in the offset box snaps to the accepted value.
        /// </summary>
        protected void SetHorizontalOffsetToViewModel(double value)
        {
            double startX = ChartReference.BoundCoerceStartX(value);
            ChartReference.StartX = startX;
            ChartReference.UpdateOnSettingsChanged();
            ChartReference.UpdateTraceDataFromDataSourceAndUpdate();
            _HorizontalOffset = startX;
            RaiseChanged(() => HorizontalOffset);
        }

        // AxisTypeSelector
        public bool IsHorizontalAxisTypeSelectorEnabled
        {
            get { return _IsHorizontalAxisTypeSelectorEnabled; }
            set
            {
                _IsHorizontalAxisTypeSelectorEnabled = value;
                RaiseChanged(() => IsHorizontalAxisTypeSelectorEnabled);
            }
        }
        public string HorizontalAxisTypeSelectorHeader
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalAxisTypeSelectorHeader;
            }
        }
        public string HorizontalAxisTypeSelectorToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalAxisTypeSelectorToolTip;
            }
        }
        public Visibility HorizontalAxisTypeSelectorVisibility
        {
            get { return _HorizontalAxisTypeSelectorVisibility; }
            set
            {
                _HorizontalAxisTypeSelectorVisibility = value;
                RaiseChanged(() => HorizontalAxisTypeSelectorVisibility);
            }
        }
        public XAxisLabelType HorizontalAxisLabelType
        {
            get { return _HorizontalAxisLabelType; }
            set
            {
                SetHorizontalAxisLabelTypeToViewModel(value);
            }
        }
        /// <summary>
        /// The chart may adjust the requested label type, so the stored value is read back from
        /// ChartReference.XAxisLabelType rather than taken from the argument. The code-facing
        /// setter below does exactly the same steps.
        /// </summary>
        protected void SetHorizontalAxisLabelTypeToViewModel(XAxisLabelType value)
        {
                ChartReference.SetXAxisLabelType(value);
                _HorizontalAxisLabelType = ChartReference.XAxisLabelType;
                RaiseChanged(() => HorizontalAxisLabelType);
        }
        public void SetHorizontalAxisLabelTypeToView_ControlAndChart(XAxisLabelType value)
        {
                ChartReference.SetXAxisLabelType(value);
                _HorizontalAxisLabelType = ChartReference.XAxisLabelType;
                RaiseChanged(() => HorizontalAxisLabelType);
        }

        public string HorizontalAxisTypeRelativeTime
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalAxisTypeRelativeToTrigger;
            }
        }
        public string HorizontalAxisTypeDateTime
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalAxisTypeDateTime;
            }
        }

        public string HorizontalAxisTypeDateTimeUTC
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalAxisTypeDateTimeUTC;
            }
        }
        protected void InitHorizontalAxisTypeSelector()
        {
        }

        // Horizontal Markers Controls
        public ICommand HorizontalMarkersToolCommand
        {
            get
            {
                if (_HorizontalMarkersToolCommand == null)
                {
                    _HorizontalMarkersToolCommand = new RelayCommand(param => { HandleHorizontalMarkersToolCommand(); });
                }
                return _HorizontalMarkersToolCommand;
            }
        }
        /// <summary>
        /// Flips the horizontal markers. If the button is grayed out, only the subclass hook runs
        /// and nothing is toggled. Otherwise the chart flag is set, markers "1" and "2" are enabled
        /// through the context-menu path when the selected trace is the marker source, every
        /// horizontal marker's visibility is set, and the chart is refreshed before the hook runs.
        /// </summary>
        public virtual void HandleHorizontalMarkersToolCommand()
        {
            if (IsHorizontalMarkersToolBarBtnGrayedOut)
            {
                OnHorizontalMarkersToolCommand();
                return;
            }
            bool isOn = !IsHorizontalMarkersToolOn;
            ChartReference.AreHorizontalMarkersEnabled = isOn;
            // Marker keys "1" and "2" are looked up directly, so the chart must hold markers with
            // those keys whenever IsSelectedTraceAsSourceForMarkers is true.
            if (ChartReference.IsSelectedTraceAsSourceForMarkers)
            {
                ChartReference.EnableMarkersFromContextMenu(ChartReference.HorizontalMarkers["1"], MarkerType.Horizontal1, isOn);
                ChartReference.EnableMarkersFromContextMenu(ChartReference.HorizontalMarkers["2"], MarkerType.Horizontal2, isOn);
            }
            foreach (MarkerOffset marker in ChartReference.HorizontalMarkers.Values)
            {
                marker.Visibility = isOn ? Visibility.Visible : Visibility.Collapsed;
            }
            IsHorizontalMarkersToolOn = isOn;
            ChartReference.UpdateOnSettingsChanged();
            ChartReference.Update();

            OnHorizontalMarkersToolCommand();
        }
        public virtual void OnHorizontalMarkersToolCommand()
        {
            // do nothing, children implement    
        }
        public string HorizontalMarkersToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalMarkersToolTip;
            }
        }
        /// <summary>
        /// Stores and announces the toggle only. Chart markers follow only through
        /// HandleHorizontalMarkersToolCommand or SetHorizontalMarkersToolOnToView_ControlAndChart.
        /// </summary>
        public bool IsHorizontalMarkersToolOn
        {
            get { return _IsHorizontalMarkersToolOn; }
            set
            {
                _IsHorizontalMarkersToolOn = value;
                RaiseChanged(() => IsHorizontalMarkersToolOn);
            }
        }
        /// <summary>
        /// Sets the chart's enable flag and the toggle together and refreshes the chart. Unlike the
        /// command handler, it leaves each marker's Visibility, the context-menu markers and the
        /// subclass hook alone.
        /// </summary>
        public void SetHorizontalMarkersToolOnToView_ControlAndChart(bool isOn)
        {
            ChartReference.AreHorizontalMarkersEnabled = isOn;
            IsHorizontalMarkersToolOn = isOn;
            ChartReference.UpdateOnSettingsChanged();
            ChartReference.Update();
        }
        public bool IsHorizontalMarkersToolEnabled
        {
            get { return _IsHorizontalMarkersToolEnabled; }
            set
            {
                _IsHorizontalMarkersToolEnabled = value;
                RaiseChanged(() => IsHorizontalMarkersToolEnabled);
            }
        }
        public Visibility HorizontalMarkersToolVisibility
        {
            get { return _HorizontalMarkersToolVisibility; }
            set
            {
                _HorizontalMarkersToolVisibility = value;
                RaiseChanged(() => HorizontalMarkersToolVisibility);
            }
        }

        // Vertical Scale
        public string DefaultVerticalUnit
        {
            get
            {
                return CommonStrings.CommonUIChartDefaultVerticalUnit;
            }
        }
        public string DefaultVerticalUnitSymbol
        {
            get
            {
                return CommonStrings.CommonUIChartDefaultVerticalUnitSymbol;
            }
        }
        public string DefaultVerticalLabel
        {
            get
            {
                return CommonStrings.CommonUIChartDefaultVerticalLabel;
            }
        }
        /// <summary>
        /// The trace that the vertical scale, offset and brush controls act on and mirror. It
        /// returns null when no chart is attached or the chart has no objects, and every caller
        /// here checks for that.
        /// </summary>
        public virtual ChartObject FirstChartObject
        {
            get
            {
                if (ChartReference != null &&
                    ChartReference.ChartObjects != null && ChartReference.ChartObjects.Count > 0)
                    return ChartReference.ChartObjects.First();
                else
                    return null;
            }
        }
        public ObservableCollection<ScaleViewModel> VerticalScaleItems
        {
            get { return _VerticalScaleItems; }
            set
            {
                _VerticalScaleItems = value;
                RaiseChanged(() => VerticalScaleItems);
            }
        }
        public string VerticalUnitSymbol
        {
            get { return _VerticalUnitSymbol; }
            set
            {
                _VerticalUnitSymbol = value;
                RaiseChanged(() => VerticalUnitSymbol);
            }
        }
        /// <summary>
        /// The selector's binding writes through SetVerticalScaleToViewModel, which applies the
        /// value to the first trace. Code that only updates the display uses
        /// SetVerticalScaleToView_Control.
        /// </summary>
        public ScaleViewModel VerticalScale
        {
            get
            {
                return _VerticalScale;
            }
            set
            {
                SetVerticalScaleToViewModel(value);
            }
        }
        public Visibility VerticalScaleVisibility
        {
            get { return _VerticalScaleVisibility; }
            set
            {
                _VerticalScaleVisibility = value;
                RaiseChanged(() => VerticalScaleVisibility);
            }
        }
        public bool IsVerticalScaleEnabled
        {
            get { return _IsVerticalScaleEnabled; }
            set
            {
                _IsVerticalScaleEnabled = value;
                RaiseChanged(() => IsVerticalScaleEnabled);
            }
        }
        public ICommand VerticalScaleUpButtonCommand
        {
            get
            {
                if (this._VerticalScaleUpButtonCommand == null)
                {
                    this._VerticalScaleUpButtonCommand = new RelayCommand(
                        param => { this.HandleVerticalScaleUpButtonCommand(); });
                }

                return this._VerticalScaleUpButtonCommand;
            }
        }
        /// <summary>
        /// Steps the first trace's vertical scale up. GetNextVerticalScale picks the next original
        /// entry, or doubles the value past the end of the list, clamped to the chart's vertical
        /// limits. The ControlAndChart setter then applies it.
        /// </summary>
        public void HandleVerticalScaleUpButtonCommand()
        {
            double newScale = GetNextVerticalScale(greaterThan: true, goBeyondList: true);

            SetVerticalScaleToView_ControlAndChart_CustomValue(newScale);
        }
        public ICommand VerticalScaleDownButtonCommand
        {
            get
            {
                if (this._VerticalScaleDownButtonCommand == null)
                {
                    this._VerticalScaleDownButtonCommand = new RelayCommand(
                        param => { this.HandleVerticalScaleDownButtonCommand(); });
                }
                return this._VerticalScaleDownButtonCommand;
            }
        }
        /// <summary>
        /// Steps down, halving past the smallest original entry, with the result still clamped to
        /// VerticalScaleMin.
        /// </summary>
        public void HandleVerticalScaleDownButtonCommand()
        {
            double newScale = GetNextVerticalScale(greaterThan: false, goBeyondList: true);

            SetVerticalScaleToView_ControlAndChart_CustomValue(newScale);
        }
        /// <summary>
        /// Sets the selection and notifies without touching the chart. A null value is accepted, as
        /// InitVertical can pass one.
        /// </summary>
        public void SetVerticalScaleToView_Control(ScaleViewModel value)
        {
            _VerticalScale = value;
            RaiseChanged(() => VerticalScale);
        }
        public string VerticalScaleToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolVerticalScaleToolToolTip;
            }
        }
        /// <summary>
        /// Binding path. The chart is updated even when there is no first trace, but only the first
        /// trace's scale is changed. The selection is stored without a change notification, since
        /// the binding already holds it. A null value is ignored.
        /// </summary>
        protected void SetVerticalScaleToViewModel(ScaleViewModel value)
        {
            if (value != null)
            {
                if (FirstChartObject != null)
                {
                    ChartReference.SetVerticalScale(FirstChartObject, value.Value);
                }
                ChartReference.Update();
                _VerticalScale = value;
            }
        }
        /// <summary>
        /// Display-only update after the chart changed the first trace's scale. An equal value is
        /// skipped. Otherwise an entry is found or inserted by UpdateVerticalScaleList and then
        /// selected.
        /// </summary>
        public void SetVerticalScaleToView_Control_CustomValue(double newScale)
        {
            if (VerticalScale == null || newScale != VerticalScale.Value)
            {
                ScaleViewModel newSelectedScaleVM = this.UpdateVerticalScaleList(newScale);

                SetVerticalScaleToView_Control(newSelectedScaleVM);
            }
        }
        /// <summary>
        /// Code path that applies a scale to the first trace and the selector. The list is updated
        /// first, a zero value is rejected before the chart is touched, the chart is redrawn, and
        /// the entry is selected last. An unchanged value does nothing.
        /// </summary>
        public void SetVerticalScaleToView_ControlAndChart_CustomValue(double newScale)
        {
            if (VerticalScale == null || newScale != VerticalScale.Value)
            {
                ScaleViewModel newSelectedScaleVM = this.UpdateVerticalScaleList(newScale);

                if (newSelectedScaleVM.Value == 0)
                {
                    throw new Exception("Scale == 0");
                }

                if (FirstChartObject != null)
                {
                    ChartReference.SetVerticalScale(FirstChartObject, newSelectedScaleVM.Value);
                }
                ChartReference.Update();

                SetVerticalScaleToView_Control(newSelectedScaleVM);
            }
        }
        /// <summary>
        /// Same stepping rule as GetNextHorizontalScale, applied to the vertical originals and
        /// limits. With the limits SetupChart sets (1e-6 to 1e6), pressing up at 1e6 doubles to 2e6
        /// if GetNextScale returns the current value. The result is clamped back to 1e6, so the
        /// following setter sees no change.
        /// </summary>
        protected virtual double GetNextVerticalScale(bool greaterThan, bool goBeyondList)
        {
            List<double> scales = new List<double>();
            foreach (ScaleViewModel vm in OriginalVerticalScales)
            {
                scales.Add(vm.Value);
            }
            double newScale = ChartReference.GetNextScale(
                VerticalScale.Value,
                scales,
                greaterThan);

            // If goBeyondList is true, try to go to next item not in list by multiplying by 2
            if (goBeyondList)
            {
                if (newScale == VerticalScale.Value)
                {
                    if (greaterThan)
                    {
                        newScale *= 2;
                    }
                    else
                    {
                        newScale /= 2;
                    }
                }
            }
            // Even if goBeyondList is false, make sure we don't go ourside the allowed scale
            if (newScale < ChartReference.VerticalScaleMin)
            {
                newScale = ChartReference.VerticalScaleMin;
            }
            if (newScale > ChartReference.VerticalScaleMax)
            {
                newScale = ChartReference.VerticalScaleMax;
            }

            if (newScale == 0)
            {
                throw new Exception("Scale == 0");
            }

            return newScale;
        }
        /// <summary>
        /// Same search as UpdateHorizontalScaleList: stale custom entries are removed, an exact
        /// original match is reused, otherwise a new entry is inserted before the first smaller
        /// original or appended after the last. New entries are created from the value alone,
        /// without unit or formatter. If OriginalVerticalScales is empty the loop does not run and
        /// null is returned.
        /// </summary>
        protected ScaleViewModel UpdateVerticalScaleList(double newScale)
        {
            List<ScaleViewModel> tobeRemoved = new List<ScaleViewModel>();
            foreach (ScaleViewModel item in VerticalScaleItems)
            {
                // Look for VM that is not inthe original list
                if (!OriginalVerticalScales.Contains(item))
                {
                    tobeRemoved.Add(item);
                }
            }
            foreach (ScaleViewModel vm in tobeRemoved)
            {
                VerticalScaleItems.Remove(vm);
            }
            ScaleViewModel newSelectedScaleVM = null;
            foreach (ScaleViewModel vm in OriginalVerticalScales)
            {
                // Each VerticalScaleItem
                // Look for match to value
                if (Math.Abs(newScale - vm.Value) < 0.00000000000000000001)
                {
                    newSelectedScaleVM = vm;
                    break;
                }
                // Look for greaterThan
                else if (newScale > vm.Value)
                {
                    int newIndex = VerticalScaleItems.IndexOf(vm);
                    newSelectedScaleVM = new ScaleViewModel(newScale);
                    VerticalScaleItems.Insert(newIndex, newSelectedScaleVM);
                    break;
                }
                else if (vm == OriginalVerticalScales.Last())
                {
                    newSelectedScaleVM = new ScaleViewModel(newScale);
                    VerticalScaleItems.Add(newSelectedScaleVM);
                }
            }  // foreach
            return newSelectedScaleVM;
        }
        /// <summary>
        /// Builds vertical selector entries from the chart's VerticalScales in the chart's order,
        /// using the chart's limits or, when a trace is given, that trace's own limits (both
        /// inclusive). Every entry takes the current VerticalUnitSymbol, so the unit must be set
        /// before this runs.
        /// </summary>
        protected List<ScaleViewModel> CreateVerticalScales(double scaleFactor, ChartObject chart = null)
        {
            double max = ChartReference.VerticalScaleMax;
            double min = ChartReference.VerticalScaleMin;
            if (chart != null)
            {
                max = chart.VerticalScaleMax;
                min = chart.VerticalScaleMin;
            }
            List<double> scales = ChartReference.VerticalScales.ToList();
	        List<ScaleViewModel> voltageScale = new List<ScaleViewModel>();
            string voltageUnit = VerticalUnitSymbol;

            foreach (double scale in scales)
            {
                if (scale <= max && scale >= min)
                {
                    ScaleViewModel newScale = new ScaleViewModel(scale, voltageUnit);
                    voltageScale.Add(newScale);
                }
            } 

	        return voltageScale;
        }

        /// <summary>
        /// Rebuilds the bound vertical list. When any trace is visible, the limits come from the
        /// first selected chart object, which must therefore exist at that point; otherwise the
        /// chart-wide limits are used. OriginalVerticalScales is not touched here.
        /// </summary>
        protected void UpdateVerticalScale()
        {
            List<ScaleViewModel> scales = new List<ScaleViewModel>();
            if (ChartReference.ChartObjects.Where(e=>e.IsVisible).Count()>0)
            {
                scales = CreateVerticalScales(1, ChartReference.selectedChartObjects[0]);
            }
            else
            {
                scales = CreateVerticalScales(1, null);
            }
            VerticalScaleItems = new ObservableCollection<ScaleViewModel>(scales);
        }
        /// <summary>
        /// Builds the originals and the bound list, then mirrors the first trace's scale and
        /// offset. With no trace it selects the entry whose value is exactly 1 (or null if the
        /// limits exclude 1) and shows offset 0.
        /// </summary>
        protected void InitVertical()
        {
            List<ScaleViewModel> scales = CreateVerticalScales(1);
            OriginalVerticalScales = scales;
            VerticalScaleItems = new ObservableCollection<ScaleViewModel>(scales);
            if (FirstChartObject != null)
            {
                SetVerticalScaleToView_Control_CustomValue(FirstChartObject.VerticalScale);
                SetVerticalOffsetToView_Control(FirstChartObject.VerticalOffset);
            }
            else
            {
                SetVerticalScaleToView_Control(scales.Find(scale => scale.Value == 1));
                SetVerticalOffsetToView_Control(0);
            }
        }

        /// <summary>
        /// Bound setter. Every assignment, including the button handlers' += and -=, goes through
        /// SetVerticalOffsetToViewModel and so writes to the first trace.
        /// </summary>
        public double VerticalOffset
        {
            get { return _VerticalOffset; }
            set
            {
                SetVerticalOffsetToViewModel(value);
            }
        }
        public Visibility VerticalOffsetVisibility
        {
            get { return _VerticalOffsetVisibility; }
            set
            {
                _VerticalOffsetVisibility = value;
                RaiseChanged(() => VerticalOffsetVisibility);
            }
        }
        public ICommand VerticalOffsetUpButtonCommand
        {
            get
            {
                if (this._VerticalOffsetUpButtonCommand == null)
                {
                    this._VerticalOffsetUpButtonCommand = new RelayCommand(
                        param => { this.HandleVerticalOffsetUpButtonCommand(); });
                }

                return this._VerticalOffsetUpButtonCommand;
            }
        }
        /// <summary>
        /// The step is a tenth of the current vertical scale, so VerticalScale must not be null. Up
        /// subtracts the step. With scale 2 the step is 0.2, and an offset of 0.2 lands within
        /// 1e-10 of zero and is stored as exactly 0.
        /// </summary>
        public void HandleVerticalOffsetUpButtonCommand()
        {
            double offset = VerticalScale.Value / 10;
            if (Math.Abs(VerticalOffset - offset) < 0.0000000001)
            {
                VerticalOffset = 0;
            }
            else
            {
                VerticalOffset -= offset;
            }
        }
        public ICommand VerticalOffsetDownButtonCommand
        {
            get
            {
                if (this._VerticalOffsetDownButtonCommand == null)
                {
                    this._VerticalOffsetDownButtonCommand = new RelayCommand(
                        param => { this.HandleVerticalOffsetDownButtonCommand(); });
                }

                return this._VerticalOffsetDownButtonCommand;
            }
        }
        /// <summary>
        /// Down adds a tenth of the scale, the opposite sign to the up handler, and snaps results
        /// near zero to 0 in the same way.
        /// </summary>
        public void HandleVerticalOffsetDownButtonCommand()
        {
            double offset = VerticalScale.Value / 10;
            if (Math.Abs(VerticalOffset + offset) < 0.0000000001)
            {
                VerticalOffset = 0;
            }
            else
            {
                VerticalOffset += offset;
            }
        }
        /// <summary>
        /// Shows an offset the chart already has, without writing it back; used by InitVertical and
        /// the chart's VerticalOffsetChanged event.
        /// </summary>
        public void SetVerticalOffsetToView_Control(double value)
        {
            _VerticalOffset = value;
            RaiseChanged(() => VerticalOffset);
        }
        public string VerticalOffsetToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolVerticalOffsetToolToolTip;
            }
        }
        /// <summary>
        /// Writes the offset to the first trace if there is one, redraws, then stores and announces
        /// the value even when no trace exists.
        /// </summary>
        protected void SetVerticalOffsetToViewModel(double value)
        {
            if (FirstChartObject != null)
            {
                ChartReference.SetVerticalOffset(FirstChartObject, value);
            }
            ChartReference.Update();
            _VerticalOffset = value;
            RaiseChanged(() => VerticalOffset);
        }

        // Vertical Markers Controls
        public ICommand VerticalMarkersToolCommand
        {
            get
            {
                if (_VerticalMarkersToolCommand == null)
                {
                    _VerticalMarkersToolCommand = new RelayCommand(param => { HandleVerticalMarkersToolCommand(); });
                }
                return _VerticalMarkersToolCommand;
            }
        }
        /// <summary>
        /// Vertical counterpart of HandleHorizontalMarkersToolCommand with the same order of steps.
        /// It uses the vertical grayed-out flag, markers "1" and "2" of the vertical set, and the
        /// Vertical1 and Vertical2 marker types.
        /// </summary>
        public virtual void HandleVerticalMarkersToolCommand()
        {
            if (IsVerticalMarkerToolBarBtnGrayedOut)
            {
                OnVerticalMarkersToolCommand();
                return;
            }
            bool isOn = !IsVerticalMarkersToolOn;
            ChartReference.AreVerticalMarkersEnabled = isOn;
            if (ChartReference.IsSelectedTraceAsSourceForMarkers)
            {
                ChartReference.EnableMarkersFromContextMenu(ChartReference.VerticalMarkers["1"], MarkerType.Vertical1, isOn);
                ChartReference.EnableMarkersFromContextMenu(ChartReference.VerticalMarkers["2"], MarkerType.Vertical2, isOn);
            }
            foreach (MarkerOffset marker in ChartReference.VerticalMarkers.Values)
            {
                marker.Visibility = isOn ? Visibility.Visible : Visibility.Collapsed;
            }
            IsVerticalMarkersToolOn = isOn;
            ChartReference.UpdateOnSettingsChanged();
            ChartReference.Update();

            OnVerticalMarkersToolCommand();
        }
        public virtual void OnVerticalMarkersToolCommand()
        {
            // do nothing, children implement
        }
        public string VerticalMarkersToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolVerticalMarkersToolTip;
            }
        }
        public bool IsVerticalMarkersToolOn
        {
            get { return _IsVerticalMarkersToolOn; }
            set
            {
                _IsVerticalMarkersToolOn = value;
                RaiseChanged(() => IsVerticalMarkersToolOn);
            }
        }
        public void SetVerticalMarkersToolOnToView_ControlAndChart(bool isOn)
        {
            ChartReference.AreVerticalMarkersEnabled = isOn;
            IsVerticalMarkersToolOn = isOn;
            ChartReference.UpdateOnSettingsChanged();
            ChartReference.Update();
        }
        public bool IsVerticalMarkersToolEnabled
        {
            get { return _IsVerticalMarkersToolEnabled; }
            set
            {
                _IsVerticalMarkersToolEnabled = value;
                RaiseChanged(() => IsVerticalMarkersToolEnabled);
            }
        }
        /// <summary>
        /// Besides storing the flag, this writes its inverse into the chart's context-menu switch
        /// for vertical markers, so it must not be set before ChartReference is assigned.
        /// </summary>
        public bool IsVerticalMarkerToolBarBtnGrayedOut
        {
            get { return _isVerticalMarkerToolBarBtnGrayedOut; }
            set
            {
                _isVerticalMarkerToolBarBtnGrayedOut = value;
                ChartReference.IsVerticalMarkersFromConextMenuEnabled = !value;
                RaiseChanged(() => IsVerticalMarkerToolBarBtnGrayedOut);
            }
        }
        /// <summary>
        /// Horizontal counterpart: graying the button out also disables the chart's horizontal
        /// context-menu markers, and ChartReference must already be set.
        /// </summary>
        public bool IsHorizontalMarkersToolBarBtnGrayedOut
        {
            get { return _isHorizontalMarkersToolBarBtnGrayedOut; }
            set
            {
                _isHorizontalMarkersToolBarBtnGrayedOut = value;
                ChartReference.IsHorizontalMarkersFromConextMenuEnabled = !value;
                RaiseChanged(() => IsHorizontalMarkersToolBarBtnGrayedOut);
            }
        }
        public string HorizontalMarkerToolCustomGrayoutMessage
        {
            get
            {
                return _HorizontalMarkerToolCustomGrayoutMessage;
            }
            set
            {
                _HorizontalMarkerToolCustomGrayoutMessage = value;
                RaiseChanged(() => HorizontalMarkerToolCustomGrayoutMessage);
            }
        }
        public string VerticalMarkerToolCustomGrayoutMessage
        {
            get
            {
                return _VerticalMarkerToolCustomGrayoutMessage;
            }
            set
            {
                _VerticalMarkerToolCustomGrayoutMessage = value;
                RaiseChanged(() => VerticalMarkerToolCustomGrayoutMessage);
            }
        }
        public Visibility VerticalMarkersToolVisibility
        {
            get { return _VerticalMarkersToolVisibility; }
            set
            {
                _VerticalMarkersToolVisibility = value;
                RaiseChanged(() => VerticalMarkersToolVisibility);
            }
        }

        // Annotation Tool Controls
        public ICommand AnnotationToolCommand
        {
            get
            {
                if (_AnnotationToolCommand == null)
                {
                    _AnnotationToolCommand = new RelayCommand(param => { HandleAnnotationToolCommand(); });
                }
                return _AnnotationToolCommand;
            }
        }
        /// <summary>
        /// The new state is the inverse of the chart's own IsInAnnotationMode, not of
        /// IsAnnotationToolOn, so the toggle stays correct after the chart leaves annotation mode
        /// by itself.
        /// </summary>
        public virtual void HandleAnnotationToolCommand()
        {
            bool isOn = !ChartReference.IsInAnnotationMode;
            ChartReference.SetAnnotationMode(isOn);
            IsAnnotationToolOn = isOn;

            OnAnnotationToolCommand();
        }
        public virtual void OnAnnotationToolCommand()
        {
            // do nothing, children implement
        }
        public string AnnotationToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolAnnotationToolTip;
            }
        }
        public bool IsAnnotationToolOn
        {
            get { return _IsAnnotationToolOn; }
            set
            {
                _IsAnnotationToolOn = value;
                RaiseChanged(() => IsAnnotationToolOn);
            }
        }
        /// <summary>
        /// Sets annotation mode from code and mirrors it in the toggle, without calling the
        /// subclass hook.
        /// </summary>
        public void SetAnnotationToolOnToView_ControlAndChart(bool isOn)
        {
            ChartReference.SetAnnotationMode(isOn);
            IsAnnotationToolOn = isOn;
        }
        public bool IsAnnotationToolEnabled
        {
            get { return _IsAnnotationToolEnabled; }
            set
            {
                _IsAnnotationToolEnabled = value;
                RaiseChanged(() => IsAnnotationToolEnabled);
            }
        }
        public Visibility AnnotationToolVisibility
        {
            get { return _AnnotationToolVisibility; }
            set
            {
                _AnnotationToolVisibility = value;
                RaiseChanged(() => AnnotationToolVisibility);
            }
        }
        /// <summary>
        /// Subscribed in SetupChart. Once the chart finishes inserting an annotation, the toggle
        /// button is released. Only the bound flag is cleared; the chart's mode is not changed
        /// here.
        /// </summary>
        private void ChartReference_AnnotationInsertCompleted(object sender, EventArgs e)
        {
            IsAnnotationToolOn = false;
        }

        private void ChartReference_AnnotationInsert(object sender, AnnotationInsertEventArgs e)
        {
        }

        // Brush Tool Controls
        public SolidColorBrush TraceBrushToolBrush
        {
            // Assignments from the picker binding and from InitTraceBrushTool go through
            // SetTraceBrushToolBrushToViewModel, which paints the first trace and redraws.
            get { return _TraceBrushToolBrush; }
            set
            {
                SetTraceBrushToolBrushToViewModel(value);
            }
        }
        /// <summary>
        /// Updates the picker's value and notifies, leaving the chart's traces as they are.
        /// </summary>
        public void SetTraceBrushToolBrushToView_Picker(SolidColorBrush value)
        {
            _TraceBrushToolBrush = value;
            RaiseChanged(() => TraceBrushToolBrush);
        }
        /// <summary>
        /// Forwards only to the picker update; no trace brush is written by this call.
        /// </summary>
        public void SetTraceBrushToolBrushToView_ControlAndChart(SolidColorBrush value)
        {
            SetTraceBrushToolBrushToView_Picker(value);
        }
        /// <summary>
        /// Applies the brush stored in _TraceBrushToolBrush to the first trace, if one exists. The
        /// field therefore has to be assigned before this is called, which
        /// SetTraceBrushToolBrushToViewModel does on the line before its call.
        /// </summary>
        public void SetTraceBrushToolBrushToView_Chart(SolidColorBrush value)
        {
            if (FirstChartObject != null)
            {
                FirstChartObject.Brush = _TraceBrushToolBrush;
            }
        }
        /// <summary>
        /// Stores the brush, paints the first trace with it and redraws. During construction no
        /// chart is attached, so only the field changes. No change notification is raised, because
        /// the picker binding already holds the value.
        /// </summary>
        protected void SetTraceBrushToolBrushToViewModel(SolidColorBrush value)
        {
            _TraceBrushToolBrush = value;
            SetTraceBrushToolBrushToView_Chart(value);
            if (ChartReference != null)
            {
                ChartReference.Update();
            }
        }
        public bool IsTraceBrushToolEnabled
        {
            get { return _IsTraceBrushToolEnabled; }
            set
            {
                _IsTraceBrushToolEnabled = value;
                RaiseChanged(() => IsTraceBrushToolEnabled);
            }
        }
        public Visibility TraceBrushToolVisibility
        {
            get { return _TraceBrushToolVisibility; }
            set
            {
                _TraceBrushToolVisibility = value;
                RaiseChanged(() => TraceBrushToolVisibility);
            }
        }
        public ObservableCollection<SolidColorBrush> TraceBrushToolStandardBrushes
        {
            get { return _TraceBrushToolStandardBrushes; }
            set
            {
                _TraceBrushToolStandardBrushes = value;
                RaiseChanged(() => TraceBrushToolStandardBrushes);
            }
        }
        public string TraceBrushToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolTraceBrushToolToolTip;
            }
        }
        /// <summary>
        /// Index 1 of the palette is the unshaded first standard colour, since each colour
        /// contributes darker, base and lighter brushes in that order.
        /// </summary>
        protected virtual void InitTraceBrushTool()
        {
            InitStandardBrushes();
            TraceBrushToolBrush = TraceBrushToolStandardBrushes[1];
        }
        /// <summary>
        /// Looks up StandardTrace1Color through StandardTrace12Color from resources reachable by a
        /// new FrameworkElement, that is the application resources. FindResource throws if a key is
        /// not found, so all twelve must be defined. Each colour yields three brushes, 36 in total:
        /// 40% of the way from black, the colour itself, and 40% of the way from white.
        /// </summary>
        protected void InitStandardBrushes()
        {
            List<SolidColorBrush> standardBrushes = new List<SolidColorBrush>();
            FrameworkElement container = new FrameworkElement();
            for (int i = 1; i <= 12; i++)
            {
                string key = string.Format("StandardTrace{0}Color", i);
                SolidColorBrush newBrush = new SolidColorBrush((Color)container.FindResource(key));
                // Interpolating from black by 0.4 scales each channel to 40%: a red channel of 200
                // becomes 80. From white the channel becomes 255 + (200 - 255) * 0.4 = 233. Alpha
                // stays 255 when both ends are opaque.
                SolidColorBrush darkerBrush = InterpolateBrushes(Brushes.Black, newBrush, 0.4f);
                standardBrushes.Add(darkerBrush);
                standardBrushes.Add(newBrush);
                darkerBrush = InterpolateBrushes(Brushes.White, newBrush, 0.4f);
                standardBrushes.Add(darkerBrush);
            }
            TraceBrushToolStandardBrushes = new ObservableCollection<SolidColorBrush>(standardBrushes);
        }
        /// <summary>
        /// Linear blend per channel: percentage 0 gives color1 and 1 gives color2. Convert.ToByte
        /// rounds to the nearest byte, with ties to even, and throws OverflowException if a result
        /// falls outside 0 to 255, which a percentage outside 0 to 1 can cause. For percentage 0.5
        /// between R=0 and R=255 the result is 127.5, rounded to 128.
        /// </summary>
        protected virtual Color InterpolateColors(Color color1, Color color2, float percentage)
        {
            // inputs are made up of 4 double values with 0.0 < v < 1.0
            double _a1 = color1.A / 255.0;
            double _r1 = color1.R / 255.0;
            double _g1 = color1.G / 255.0;
            double _b1 = color1.B / 255.0;
            double _a2 = color2.A / 255.0;
            double _r2 = color2.R / 255.0;
            double _g2 = color2.G / 255.0;
            double _b2 = color2.B / 255.0;

            byte _a = Convert.ToByte((_a1 + (_a2 - _a1) * percentage) * 255);
            byte _r = Convert.ToByte((_r1 + (_r2 - _r1) * percentage) * 255);
            byte _g = Convert.ToByte((_g1 + (_g2 - _g1) * percentage) * 255);
            byte _b = Convert.ToByte((_b1 + (_b2 - _b1) * percentage) * 255);

            return Color.FromArgb(_a, _r, _g, _b);
        }
        /// <summary>
        /// Same blend as InterpolateColors, applied to the colours of two solid brushes. The result
        /// is a new brush, so neither input brush is changed.
        /// </summary>
        protected virtual SolidColorBrush InterpolateBrushes(SolidColorBrush color1, SolidColorBrush color2, float percentage)
        {
            // inputs are made up of 4 double values with 0.0 < v < 1.0
            double _a1 = color1.Color.A / 255.0;
            double _r1 = color1.Color.R / 255.0;
            double _g1 = color1.Color.G / 255.0;
            double _b1 = color1.Color.B / 255.0;
            double _a2 = color2.Color.A / 255.0;
            double _r2 = color2.Color.R / 255.0;
            double _g2 = color2.Color.G / 255.0;
            double _b2 = color2.Color.B / 255.0;

            byte _a = Convert.ToByte((_a1 + (_a2 - _a1) * percentage) * 255);
            byte _r = Convert.ToByte((_r1 + (_r2 - _r1) * percentage) * 255);
            byte _g = Convert.ToByte((_g1 + (_g2 - _g1) * percentage) * 255);
            byte _b = Convert.ToByte((_b1 + (_b2 - _b1) * percentage) * 255);

            SolidColorBrush retVal = new SolidColorBrush() { Color = Color.FromArgb(_a, _r, _g, _b) };
            return retVal;
        }

        // Filter Tool Controls
        public ICommand FilterToolCommand
        {
            get
            {
                if (_FilterToolCommand == null)
                {
                    _FilterToolCommand = new RelayCommand(param => { HandleFilterToolCommand(); });
                }
                return _FilterToolCommand;
            }
        }
        /// <summary>
        /// Only forwards to the subclass hook; the filter tool has no behaviour in this class.
        /// </summary>
        public virtual void HandleFilterToolCommand()
        {

            OnFilterToolCommand();
        }
        public virtual void OnFilterToolCommand()
        {
            // do nothing, children implement
        }
        public string FilterToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolFilterToolTip;
            }
        }
        public bool IsFilterToolEnabled
        {
            get { return _IsFilterToolEnabled; }
            set
            {
                _IsFilterToolEnabled = value;
                RaiseChanged(() => IsFilterToolEnabled);
            }
        }
        public Visibility FilterToolVisibility
        {
            get { return _FilterToolVisibility; }
            set
            {
                _FilterToolVisibility = value;
                RaiseChanged(() => FilterToolVisibility);
            }
        }

        // Settings Tool Controls
        public ICommand SettingsToolCommand
        {
            get
            {
                if (_SettingsToolCommand == null)
                {
                    _SettingsToolCommand = new RelayCommand(param => { HandleSettingsToolCommand(); });
                }
                return _SettingsToolCommand;
            }
        }
        /// <summary>
        /// Only forwards to the subclass hook.
        /// </summary>
        public virtual void HandleSettingsToolCommand()
        {

            OnSettingsToolCommand();
        }
        public virtual void OnSettingsToolCommand()
        {
            // do nothing, children implement    
        }
        public string SettingsToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolSettingsToolTip;
            }
        }
        public bool IsSettingsToolEnabled
        {
            get { return _IsSettingsToolEnabled; }
            set
            {
                _IsSettingsToolEnabled = value;
                RaiseChanged(() => IsSettingsToolEnabled);
            }
        }
        public Visibility SettingsToolVisibility
        {
            get { return _SettingsToolVisibility; }
            set
            {
                _SettingsToolVisibility = value;
                RaiseChanged(() => SettingsToolVisibility);
            }
        }

        // AutoScale Tool Controls
        public ICommand AutoScaleToolCommand
        {
            get
            {
                if (_AutoScaleToolCommand == null)
                {
                    _AutoScaleToolCommand = new RelayCommand(param => { HandleAutoScaleToolCommand(); });
                }
                return _AutoScaleToolCommand;
            }
        }
        /// <summary>
        /// Runs the same auto-scale call as the horizontal handler, reloads trace data from the
        /// source, then runs the vertical handler's call. The reload sits between the two passes,
        /// so the second pass sees data fetched after the first one changed the view.
        /// </summary>
        public virtual void HandleAutoScaleToolCommand()
        {
            ChartReference.AutoScale(true,false);
            ChartReference.UpdateTraceDataFromDataSource();
            ChartReference.AutoScale(false, true);
            
            OnAutoScaleToolCommand();
        }
        public virtual void OnAutoScaleToolCommand()
        {
            // do nothing, children implement
        }
        public string AutoScaleToolLabel
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScale;
            }
        }
        public string AutoScaleToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScaleToolTip;
            }
        }
        public bool IsAutoScaleToolEnabled
        {
            get { return _IsAutoScaleToolEnabled; }
            set
            {
                _IsAutoScaleToolEnabled = value;
                RaiseChanged(() => IsAutoScaleToolEnabled);
            }
        }
        public Visibility AutoScaleToolVisibility
        {
            get { return _AutoScaleToolVisibility; }
            set
            {
                _AutoScaleToolVisibility = value;
                RaiseChanged(() => AutoScaleToolVisibility);
            }
        }

        // Horizontal AutoScale Tool Controls
        public ICommand HorizontalAutoScaleToolCommand
        {
            get
            {
                if (_HorizontalAutoScaleToolCommand == null)
                {
                    _HorizontalAutoScaleToolCommand = new RelayCommand(param => { HandleHorizontalAutoScaleToolCommand(); });
                }
                return _HorizontalAutoScaleToolCommand;
            }
        }
        /// <summary>
        /// Runs only the first of the two auto-scale passes, without a data reload, then calls the
        /// hook.
        /// </summary>
        public virtual void HandleHorizontalAutoScaleToolCommand()
        {
            ChartReference.AutoScale(true, false);
            OnHorizontalAutoScaleToolCommand();
        }
        public virtual void OnHorizontalAutoScaleToolCommand()
        {
            // do nothing, children implement
        }
        public string HorizontalAutoScaleToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolHorizontalAutoScaleToolTip;
            }
        }
        public bool IsHorizontalAutoScaleToolEnabled
        {
            get { return _IsHorizontalAutoScaleToolEnabled; }
            set
            {
                _IsHorizontalAutoScaleToolEnabled = value;
                RaiseChanged(() => IsHorizontalAutoScaleToolEnabled);
            }
        }
        public Visibility HorizontalAutoScaleToolVisibility
        {
            get { return _HorizontalAutoScaleToolVisibility; }
            set
            {
                _HorizontalAutoScaleToolVisibility = value;
                RaiseChanged(() => HorizontalAutoScaleToolVisibility);
            }
        }

        // Vertical AutoScale Tool Controls
        public ICommand VerticalAutoScaleToolCommand
        {
            get
            {
                if (_VerticalAutoScaleToolCommand == null)
                {
                    _VerticalAutoScaleToolCommand = new RelayCommand(param => { HandleVerticalAutoScaleToolCommand(); });
                }
                return _VerticalAutoScaleToolCommand;
            }
        }
        /// <summary>
        /// Runs only the second of the two auto-scale passes, then calls the hook.
        /// </summary>
        public virtual void HandleVerticalAutoScaleToolCommand()
        {
            ChartReference.AutoScale(false, true);
            
            OnVerticalAutoScaleToolCommand();
        }
        public virtual void OnVerticalAutoScaleToolCommand()
        {
            // do nothing, children implement
        }
        public string VerticalAutoScaleToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolVerticalAutoScaleToolTip;
            }
        }
        public bool IsVerticalAutoScaleToolEnabled
        {
            get { return _IsVerticalAutoScaleToolEnabled; }
            set
            {
                _IsVerticalAutoScaleToolEnabled = value;
                RaiseChanged(() => IsVerticalAutoScaleToolEnabled);
            }
        }
        public Visibility VerticalAutoScaleToolVisibility
        {
            get { return _VerticalAutoScaleToolVisibility; }
            set
            {
                _VerticalAutoScaleToolVisibility = value;
                RaiseChanged(() => VerticalAutoScaleToolVisibility);
            }
        }

        // AutoScroll Tool Controls
        public ICommand AutoScrollToolCommand
        {
            get
            {
                if (_AutoScrollToolCommand == null)
                {
                    _AutoScrollToolCommand = new RelayCommand(param => { HandleAutoScrollToolCommand(); });
                }
                return _AutoScrollToolCommand;
            }
        }
        /// <summary>
        /// Only forwards to the hook. The actual auto-scroll toggle state reaches the chart through
        /// the IsAutoScrollToolOn binding.
        /// </summary>
        public virtual void HandleAutoScrollToolCommand()
        {

            OnAutoScrollToolCommand();
        }
        public virtual void OnAutoScrollToolCommand()
        {
            // do nothing, children implement
        }
        public string AutoScrollToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScrollToolTip;
            }
        }
        public bool IsAutoScrollToolOn
        {
            get { return _IsAutoScrollToolOn; }
            set
            {
                SetIsAutoScrollToolOnToViewModel(value);
            }
        }
        /// <summary>
        /// Binding path: stores, notifies, and writes to the chart when one is attached. With no
        /// chart the value is kept, and SetupChart copies it later.
        /// </summary>
        public void SetIsAutoScrollToolOnToViewModel(bool value)
        {
            _IsAutoScrollToolOn = value;
            RaiseChanged(() => IsAutoScrollToolOn);
            if (ChartReference != null)
            {
                ChartReference.IsAutoScrollEnabled = value;
            }
        }
        /// <summary>
        /// The code-facing variant follows the same steps as the binding path; the null check makes
        /// it usable from the constructor, before a chart is attached.
        /// </summary>
        public void SetIsAutoScrollToolOnToView_ControlAndChart(bool value)
        {
            _IsAutoScrollToolOn = value;
            RaiseChanged(() => IsAutoScrollToolOn);
            if (ChartReference != null)
            {
                ChartReference.IsAutoScrollEnabled = value;
            }
        }
        /// <summary>
        /// Display-only update, used when the chart itself reported the new state, so the value is
        /// not written back to it.
        /// </summary>
        public void SetIsAutoScrollToolOnToView_Control(bool value)
        {
            _IsAutoScrollToolOn = value;
            RaiseChanged(() => IsAutoScrollToolOn);
        }
        public bool IsAutoScrollToolEnabled
        {
            get { return _IsAutoScrollToolEnabled; }
            set
            {
                _IsAutoScrollToolEnabled = value;
                RaiseChanged(() => IsAutoScrollToolEnabled);
            }
        }
        public Visibility AutoScrollToolVisibility
        {
            get { return _AutoScrollToolVisibility; }
            set
            {
                _AutoScrollToolVisibility = value;
                RaiseChanged(() => AutoScrollToolVisibility);
            }
        }

        // AutoScroll Type Selector
        public string AutoScrollTypeSelectorHeader
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScrollSelectorHeader;
            }
        }
        public string AutoScrollTypeSelectorToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScrollSelectorToolTip;
            }
        }
        public string AutoScrollSelectorHorizontalAutoScale
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScrollSelectorAutoScaleX;
            }
        }
        public string AutoScrollSelectorHorizontalAutoScaleToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScrollSelectorAutoScaleXToolTip;
            }
        }
        public string AutoScrollSelectorVerticalAutoScale
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScrollSelectorAutoScaleY;
            }
        }
        public string AutoScrollSelectorVerticalAutoScaleToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolAutoScrollSelectorAutoScaleYToolTip;
            }
        }
        public bool IsAutoScrollTypeSelectorEnabled
        {
            get { return _IsAutoScrollTypeSelectorEnabled; }
            set
            {
                _IsAutoScrollTypeSelectorEnabled = value;
                RaiseChanged(() => IsAutoScrollTypeSelectorEnabled);
            }
        }
        public Visibility AutoScrollTypeSelectorVisibility
        {
            get { return _AutoScrollTypeSelectorVisibility; }
            set
            {
                _AutoScrollTypeSelectorVisibility = value;
                RaiseChanged(() => AutoScrollTypeSelectorVisibility);
            }
        }
        public bool IsAutoScrollAutoScaleXOn
        {
            get { return _IsAutoScrollAutoScaleXOn; }
            set
            {
                SetIsAutoScrollAutoScaleXOnToViewModel(value);
            }
        }
        /// <summary>
        /// Binding path for auto-scale X during auto-scroll. The chart is updated only if attached,
        /// and the bound state is kept either way for SetupChart to copy.
        /// </summary>
        protected void SetIsAutoScrollAutoScaleXOnToViewModel(bool value)
        {
            _IsAutoScrollAutoScaleXOn = value;
            if (ChartReference != null)
            {
                ChartReference.IsAutoScrollAutoScaleXOn = value;
            }
            RaiseChanged(() => IsAutoScrollAutoScaleXOn);
        }
        protected void SetIsAutoScrollAutoScaleXOnToView_ControlAndChart(bool value)
        {
            _IsAutoScrollAutoScaleXOn = value;
            if (ChartReference != null)
            {
                ChartReference.IsAutoScrollAutoScaleXOn = value;
            }
            RaiseChanged(() => IsAutoScrollAutoScaleXOn);
        }
        /// <summary>
        /// Display-only update used by ChartReference_AutoScrollChanged.
        /// </summary>
        protected void SetIsAutoScrollAutoScaleXOnToView_Control(bool value)
        {
            _IsAutoScrollAutoScaleXOn = value;
            RaiseChanged(() => IsAutoScrollAutoScaleXOn);
        }
        public bool IsAutoScrollAutoScaleYOn
        {
            get { return _IsAutoScrollAutoScaleYOn; }
            set
            {
                SetIsAutoScrollAutoScaleYOnToViewModel(value);
            }
        }
        /// <summary>
        /// Binding path for auto-scale Y during auto-scroll, with the same null-chart handling as
        /// the X setter.
        /// </summary>
        public void SetIsAutoScrollAutoScaleYOnToViewModel(bool value)
        {
            _IsAutoScrollAutoScaleYOn = value;
            RaiseChanged(() => IsAutoScrollAutoScaleYOn);
            if (ChartReference != null)
            {
                ChartReference.IsAutoScrollAutoScaleYOn = value;
            }
        }
        public void SetIsAutoScrollAutoScaleYOnToView_ControlAndChart(bool value)
        {
            _IsAutoScrollAutoScaleYOn = value;
            RaiseChanged(() => IsAutoScrollAutoScaleYOn);
            if (ChartReference != null)
            {
                ChartReference.IsAutoScrollAutoScaleYOn = value;
            }
        }
        /// <summary>
        /// Display-only update used by ChartReference_AutoScrollChanged.
        /// </summary>
        public void SetIsAutoScrollAutoScaleYOnToView_Control(bool value)
        {
            _IsAutoScrollAutoScaleYOn = value;
            RaiseChanged(() => IsAutoScrollAutoScaleYOn);
        }

        // Zoom In Region Tool Controls
        public ICommand ZoomInRegionToolCommand
        {
            get
            {
                if (_ZoomInRegionToolCommand == null)
                {
                    _ZoomInRegionToolCommand = new RelayCommand(param => { HandleZoomInRegionToolCommand(); });
                }
                return _ZoomInRegionToolCommand;
            }
        }
        /// <summary>
        /// The chart toggles its region-zoom mode itself, and IsZoomInRegionToolOn is not changed
        /// here. The toggle is cleared later by ChartReference_ZoomInRegionCompleted, or set
        /// through SetZoomInRegionOnFromModel.
        /// </summary>
        public virtual void HandleZoomInRegionToolCommand()
        {
            ChartReference.ZoomInRegionToggle();
            OnZoomInRegionToolCommand();
        }
        public virtual void OnZoomInRegionToolCommand()
        {
            // do nothing, children implement
        }
        public string ZoomInRegionToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInRegionToolTip;
            }
        }
        public bool IsZoomInRegionToolOn
        {
            get { return _IsZoomInRegionToolOn; }
            set
            {
                _IsZoomInRegionToolOn = value;
                RaiseChanged(() => IsZoomInRegionToolOn);
            }
        }
        /// <summary>
        /// Sets the chart's region-zoom mode and mirrors it in the bound toggle.
        /// </summary>
        public void SetZoomInRegionOnFromModel(bool isOn)
        {
            ChartReference.SetIsZoomInRegionOn(isOn);
            IsZoomInRegionToolOn = isOn;
        }
        public bool IsZoomInRegionToolEnabled
        {
            get { return _IsZoomInRegionToolEnabled; }
            set
            {
                _IsZoomInRegionToolEnabled = value;
                RaiseChanged(() => IsZoomInRegionToolEnabled);
            }
        }
        public Visibility ZoomInRegionToolVisibility
        {
            get { return _ZoomInRegionToolVisibility; }
            set
            {
                _ZoomInRegionToolVisibility = value;
                RaiseChanged(() => ZoomInRegionToolVisibility);
            }
        }
        /// <summary>
        /// Subscribed in SetupChart. Once a region zoom finishes, the toggle button is released.
        /// </summary>
        private void ChartReference_ZoomInRegionCompleted(object sender, EventArgs e)
        {
            IsZoomInRegionToolOn = false;
        }

        // Zoom In Tool Controls
        public ICommand ZoomInToolCommand
        {
            get
            {
                if (_ZoomInToolCommand == null)
                {
                    _ZoomInToolCommand = new RelayCommand(param => { HandleZoomInToolCommand(); });
                }
                return _ZoomInToolCommand;
            }
        }
        /// <summary>
        /// NormalZoom and XYZoom select the chart's plain or XY zoom call. Any other ZoomInOutType
        /// value zooms nothing, but the hook still runs.
        /// </summary>
        public virtual void HandleZoomInToolCommand()
        {
            switch (this.ZoomInOutType)
            {
                case ChartControl.Model.ZoomInOutType.NormalZoom:
                    ChartReference.ZoomIn();
                    break;
                case ChartControl.Model.ZoomInOutType.XYZoom:
                    ChartReference.ZoomInXY();
                    break;
            }

            OnZoomInToolCommand();
        }
        public virtual void OnZoomInToolCommand()
        {
            // do nothing, children implement
        }
        public string ZoomInToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInToolTip;
            }
        }
        public bool IsZoomInToolEnabled
        {
            get { return _IsZoomInToolEnabled; }
            set
            {
                _IsZoomInToolEnabled = value;
                RaiseChanged(() => IsZoomInToolEnabled);
            }
        }
        public Visibility ZoomInToolVisibility
        {
            get { return _ZoomInToolVisibility; }
            set
            {
                _ZoomInToolVisibility = value;
                RaiseChanged(() => ZoomInToolVisibility);
            }
        }

        // Zoom Out Tool Controls
        public ICommand ZoomOutToolCommand
        {
            get
            {
                if (_ZoomOutToolCommand == null)
                {
                    _ZoomOutToolCommand = new RelayCommand(param => { HandleZoomOutToolCommand(); });
                }
                return _ZoomOutToolCommand;
            }
        }
        /// <summary>
        /// Same selection as the zoom in handler, calling the chart's matching zoom out method.
        /// </summary>
        public virtual void HandleZoomOutToolCommand()
        {
            switch (this.ZoomInOutType)
            {
                case ChartControl.Model.ZoomInOutType.NormalZoom:
                    ChartReference.ZoomOut();
                    break;
                case ChartControl.Model.ZoomInOutType.XYZoom:
                    ChartReference.ZoomOutXY();
                    break;
            }

            OnZoomOutToolCommand();
        }
        public virtual void OnZoomOutToolCommand()
        {
            // do nothing, children implement
        }
        public string ZoomOutToolToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomOutToolTip;
            }
        }
        public bool IsZoomOutToolEnabled
        {
            get { return _IsZoomOutToolEnabled; }
            set
            {
                _IsZoomOutToolEnabled = value;
                RaiseChanged(() => IsZoomOutToolEnabled);
            }
        }
        public Visibility ZoomOutToolVisibility
        {
            get { return _ZoomOutToolVisibility; }
            set
            {
                _ZoomOutToolVisibility = value;
                RaiseChanged(() => ZoomOutToolVisibility);
            }
        }

        // ZoomInOut Type Selector
        public string ZoomInOutTypeSelectorHeader
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInOutSelectorHeader;
            }
        }
        public string ZoomInOutTypeSelectorToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInOutSelectorToolTip;
            }
        }
        public string ZoomInOutSelectorNormal
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInOutSelectorNormal;
            }
        }
        public string ZoomInOutSelectorNormalToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInOutSelectorNormalToolTip;
            }
        }
        public string ZoomInOutSelectorXY
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInOutSelectorXY;
            }
        }
        public string ZoomInOutSelectorXYToolTip
        {
            get
            {
                return CommonStrings.CommonUIChartToolZoomInOutSelectorXYToolTip;
            }
        }
        public bool IsZoomInOutTypeSelectorEnabled
        {
            get { return _IsZoomInOutTypeSelectorEnabled; }
            set
            {
                _IsZoomInOutTypeSelectorEnabled = value;
                RaiseChanged(() => IsZoomInOutTypeSelectorEnabled);
            }
        }
        public Visibility ZoomInOutTypeSelectorVisibility
        {
            get { return _ZoomInOutTypeSelectorVisibility; }
            set
            {
                _ZoomInOutTypeSelectorVisibility = value;
                RaiseChanged(() => ZoomInOutTypeSelectorVisibility);
            }
        }
        public ZoomInOutType ZoomInOutType
        {
            get { return _ZoomInOutType; }
            set
            {
                _ZoomInOutType = value;
                RaiseChanged(() => ZoomInOutType);
            }
        }

        public Visibility IsEmptyPlaceHolderVisibile
        {
            get { return _IsEmptyPlaceHolderVisibile; }
            set
            {
                _IsEmptyPlaceHolderVisibile = value;
                RaiseChanged(() => IsEmptyPlaceHolderVisibile);
            }
        }

        public FrameworkElement EmptyPlaceHolderContent
        {
            get { return _EmptyPlaceHolderContent; }
            set
            {
                _EmptyPlaceHolderContent = value;
                RaiseChanged(() => EmptyPlaceHolderContent);
            }
        }

        public bool IsEmptyPlaceHolderEnabled
        {
            get { return _IsEmptyPlaceHolderEnabled; }
            set
            {
                _IsEmptyPlaceHolderEnabled = value;
                RaiseChanged(() => IsEmptyPlaceHolderEnabled);
            }
        }

        public Visibility GraphSettingsVisibility
        {
            get { return _GraphSettingsVisibility; }
            set
            {
                _GraphSettingsVisibility = value;
                RaiseChanged(() => GraphSettingsVisibility);
            }
        }

        /// <summary>
        /// GraphSettingsToolTip is derived from this flag, so its change is announced too;
        /// otherwise a bound tooltip would keep showing the old text.
        /// </summary>
        public virtual bool IsGraphSettingsEnabled
        {
            get { return _IsGraphSettingsEnabled; }
            set
            {
                _IsGraphSettingsEnabled = value;
                RaiseChanged(() => IsGraphSettingsEnabled);
                RaiseChanged(() => GraphSettingsToolTip);
            }
        }

        /// <summary>
        /// Picks the enabled or disabled tooltip text from IsGraphSettingsEnabled. Both texts are
        /// virtual, so subclasses can replace either without overriding this.
        /// </summary>
        public virtual string GraphSettingsToolTip
        {
            get
            {
                string retVal = string.Empty;
                if (IsGraphSettingsEnabled)
                {
                    retVal = this.GraphSettingsEnabledToolTip;
                }
                else
                {
                    retVal = this.GraphSettingsDisabledToolTip;
                }
                return retVal;
            }
        }

        public virtual string GraphSettingsEnabledToolTip
        {
            get
            {
                return CommonStrings.GraphSettingsToolTip;
            }
        }

        public virtual string GraphSettingsDisabledToolTip
        {
            get
            {
                return CommonStrings.GraphSettingsDisabledToolTip;
            }
        }

        public ICommand OpenGraphSettingsCommand
        {
            get
            {
                if (this._openGraphSettingsCommand == null)
                {
                    this._openGraphSettingsCommand = new RelayCommand(
                        param => { this.HandleOpenGraphSettingsCommand(); });
                }

                return this._openGraphSettingsCommand;
            }
        }

        /// <summary>
        /// Shows the graph settings of the chart in a modal dialog owned by the main window.
        /// </summary>
        public virtual void HandleOpenGraphSettingsCommand()
        {
            if (this.GraphSettings == null)
            {
                return;
            }
            // The dialog edits the GraphSettings object created for the attached chart. Owner is
            // the application's main window, or null when there is no current Application.
            // ShowDialog blocks until the dialog closes, and the field is cleared afterwards.
            this._graphSettingDialog = new GraphSettingsDlg(this.GraphSettings);
            this._graphSettingDialog.Owner = Application.Current?.MainWindow;
            this._graphSettingDialog.ShowDialog();
            this._graphSettingDialog = null;
        }

        /// <summary>
        /// Flattens selector entries into the plain double array the chart expects, keeping their
        /// order. An empty list gives an empty array.
        /// </summary>
        protected double[] ConvertScalesToChartFormat(List<ScaleViewModel> scales)
        {
            List<double> scaleDoubles = new List<double>();
            foreach (ScaleViewModel scaleModel in scales)
            {
                scaleDoubles.Add(scaleModel.Value);
            }
            return scaleDoubles.ToArray();
        }
        #endregion View methods

        #region Chart Reference and Setup

        // Chart Component
        public BaseChartComponent ChartReference
        {
            get { return _ChartReference; }
            set
            {
                // The chart can be attached only once: a second assignment throws, whether or not
                // the value is the same, because the event handler added below is never removed
                // here.
                if (_ChartReference != null)
                {
                    throw new Exception("Chart Object already set.  Code needs to be written to detach event handlers from current chartreference.");
                }
                _ChartReference = value;
                // The chart gets a back reference to this view model, the marker visibility event
                // is hooked, and GraphSettings is built. All three happen at assignment time,
                // before SetupChart.
                ChartReference.ViewModel = this;
                _ChartReference.MarkerVisibilityChanged += _ChartReference_MarkerVisibilityChanged;
                
                this.GraphSettings = new GraphSettings(_ChartReference);
            }
        }

        /// <summary>
        /// Keeps the marker toggle buttons in step with marker changes made on the chart, for
        /// example from its context menu. Any vertical type updates the vertical toggle and any
        /// horizontal type the horizontal one, and the chart is told to enable those markers. Other
        /// types only trigger the refresh. A null argument is ignored.
        /// </summary>
        protected virtual void _ChartReference_MarkerVisibilityChanged(object sender, MarkerVisibilityChangedEventArgs e)
        {
            if (e != null)
            {
                bool isVisible = e.bShowMarker;
                if (e.eMarkerType == MarkerType.BothVertical || e.eMarkerType == MarkerType.Vertical1 || e.eMarkerType == MarkerType.Vertical2) {
                    this.IsVerticalMarkersToolOn = isVisible;
                    this.ChartReference.EnableMarkers(e.eMarkerType, isVisible);
                }
                else if (e.eMarkerType == MarkerType.BothHorizontal || e.eMarkerType == MarkerType.Horizontal1 || e.eMarkerType == MarkerType.Horizontal2) {
                    this.IsHorizontalMarkersToolOn = isVisible;
                    this.ChartReference.EnableMarkers(e.eMarkerType, isVisible);
                }

                this.ChartReference.UpdateOnSettingsChanged();
                this.ChartReference.Update();
            }
        }

        public UserControl ChartLargeContent
        {
            get { return _ChartLargeContent; }
            set
            {
                _ChartLargeContent = value;
                RaiseChanged(() => ChartLargeContent);
            }
        }

        public UserControl ChartSmallContent
        {
            get { return _ChartSmallContent; }
            set
            {
                _ChartSmallContent = value;
                RaiseChanged(() => ChartSmallContent);
            }
        }
        /// <summary>
        /// Must run after ChartReference is set. InitHorizontal and InitVertical run first, so
        /// CreateHorizontalScales filters against the limits the chart held before this method
        /// assigns its own below. The chart's HorizontalScales is then replaced by that filtered
        /// list.
        /// </summary>
        public virtual void SetupChart()
        {
            // Setup Horizontal
            InitHorizontal();

            // Setup Vertical
            InitVertical();

            // Register for ChartComponent Events
            ChartReference.AutoScrollChanged += ChartReference_AutoScrollChanged;
            ChartReference.ViewChanged += ChartReference_ViewChanged;
            ChartReference.AnnotationInsert += ChartReference_AnnotationInsert;
            ChartReference.AnnotationInsertCompleted += ChartReference_AnnotationInsertCompleted;
            ChartReference.ZoomInRegionCompleted += ChartReference_ZoomInRegionCompleted;
            ChartReference.VerticalScaleChanged += ChartReference_VerticalScaleChanged;
            ChartReference.VerticalOffsetChanged += ChartReference_VerticalOffsetChanged;

            // Setup view area
            ChartReference.HorizontalScales = ConvertScalesToChartFormat(HorizontalScaleItems.ToList());

            // Horizontal scale range is 1 ms to 100 hours (360000 s). Vertical scale range is 1e-6
            // to 1e6. GetNext...Scale clamps to these limits, and the WeeksDaysEnabled properties
            // compare against the horizontal maximum.
            ChartReference.horizontalScaleMin = 0.001;
            ChartReference.horizontalScaleMax = TimeSpan.FromHours(100).TotalSeconds;

            ChartReference.VerticalScaleMin = 1.0 / 1000000.0;
            ChartReference.VerticalScaleMax = 1000000.0;

            ChartReference.HorizontalReferencePosition = HorizontalReferencePositionEnum.Left;
            ChartReference.XAxisText = DefaultHorizontalLabel;
            ChartReference.YAxisText = DefaultVerticalLabel;

            // AutoScroll 
            ChartReference.IsAutoScrollEnabled = IsAutoScrollToolOn;
            // Together with the line above, this copies the auto-scroll flags that DefaultValues
            // or LoadSettingsFromArgMap stored while no chart could receive them.
            ChartReference.IsAutoScrollAutoScaleXOn = IsAutoScrollAutoScaleXOn;
            ChartReference.IsAutoScrollAutoScaleYOn = IsAutoScrollAutoScaleYOn;

            // Update
            ChartReference.Update();

            // Runs after the chart's Update, so the selector shows the horizontal scale the chart
            // ended up with.
            SetHorizontalScaleToView_Control_CustomValue(ChartReference.HorizontalScale);
        }
        /// <summary>
        /// The chart's auto-scroll change is mirrored with the _Control setters only, so nothing is
        /// written back to the chart that raised the event.
        /// </summary>
        void ChartReference_AutoScrollChanged(object sender, AutoScrollChangedEventArgs e)
        {
            SetIsAutoScrollToolOnToView_Control(e.IsAutoScrollEnbled);
            SetIsAutoScrollAutoScaleXOnToView_Control(e.IsAutoScrollAutoScaleXOn);
            SetIsAutoScrollAutoScaleYOnToView_Control(e.IsAutoScrollAutoScaleYOn);
        }
        /// <summary>
        /// Only the first trace's offset is mirrored, because the offset control acts on
        /// FirstChartObject alone.
        /// </summary>
        void ChartReference_VerticalOffsetChanged(object sender, VerticalOffsetChangedEventArgs e)
        {
            if (e.ChartObject == FirstChartObject)
            {
                SetVerticalOffsetToView_Control(e.Offset);
            }
        }
        /// <summary>
        /// As with the offset handler, only a change to the first trace is shown. An unchanged
        /// value is skipped by SetVerticalScaleToView_Control_CustomValue.
        /// </summary>
        void ChartReference_VerticalScaleChanged(object sender, VerticalScaleChangedEventArgs e)
        {
            if (e.ChartObject == FirstChartObject)
            {
                SetVerticalScaleToView_Control_CustomValue(e.Scale);
            }
        }
        /// <summary>
        /// Runs on every chart view change. The selector update is skipped while this class is
        /// itself setting the scale. The offset and the offset step are always refreshed from the
        /// chart.
        /// </summary>
        void ChartReference_ViewChanged(object sender, EventArgs e)
        {
            if (!ignoreHorizontalScaleUpdate)
            {
                SetHorizontalScaleToView_Control_CustomValue(ChartReference.HorizontalScale);
            }
            SetHorizontalOffsetToView_Control(ChartReference.StartX);
            HorizontalOffsetIncrement = ChartReference.HorizontalScale;
        }
        
        #endregion Chart Reference and Setup
        /// <summary>
        /// Hides every control this class exposes. InitDefaultDatalog and
        /// InitDefaultDatalogSingleChannel then show the subsets they need.
        /// </summary>
        public void DefaultVisibility()
        {
            // Horizontal
            BottomPanelVisibility = Visibility.Collapsed;
            AcquisitionProgressBarVisibility = Visibility.Collapsed;
            HorizontalAxisTypeSelectorVisibility = Visibility.Collapsed;
            HorizontalScaleVisibility = Visibility.Collapsed;
            HorizontalOffsetVisibility = Visibility.Collapsed;

            // Vertical
            VerticalScaleVisibility = Visibility.Collapsed;
            VerticalOffsetVisibility = Visibility.Collapsed;

            // Annotation Tool
            AnnotationToolVisibility = Visibility.Collapsed;

            // Filter Tool
            FilterToolVisibility = Visibility.Collapsed;

            // Settings Tool
            SettingsToolVisibility = Visibility.Collapsed;

            // Vertical Markers Tool
            VerticalMarkersToolVisibility = Visibility.Collapsed;

            // Horizontal Markers Tool
            HorizontalMarkersToolVisibility = Visibility.Collapsed;

            // Trace Brush Tool
            TraceBrushToolVisibility = Visibility.Collapsed;

            // AutoScale Tool
            AutoScaleToolVisibility = Visibility.Collapsed;

            // Horizontal AutoScale Tool
            HorizontalAutoScaleToolVisibility = Visibility.Collapsed;

            // Vertical AutoScale Tool
            VerticalAutoScaleToolVisibility = Visibility.Collapsed;

            // ZoomIn Tool
            ZoomInToolVisibility = Visibility.Collapsed;

            // ZoomOut Tool
            ZoomOutToolVisibility = Visibility.Collapsed;

            // ZoomInRegion Tool
            ZoomInRegionToolVisibility = Visibility.Collapsed;

            // ZoomInOut Type Selector
            ZoomInOutTypeSelectorVisibility = Visibility.Collapsed;

            // AutoScroll Tool
            AutoScrollToolVisibility = Visibility.Collapsed;

            AutoScrollTypeSelectorVisibility = Visibility.Collapsed;

            // Graph Settings Tool
            GraphSettingsVisibility = Visibility.Collapsed;
        }
        #region View Enable State

        public double MinHorizontalInterval = 0.5;

        /// <summary>
        /// Enables most tools by default. Visibility, which is collapsed by DefaultVisibility,
        /// decides separately whether each tool is shown.
        /// </summary>
        public void DefaultEnabled()
        {
            // Horizontal
            IsHorizontalAxisTypeSelectorEnabled = true;
            IsHorizontalScaleEnabled = true;

            // Annotation Tool
            IsAnnotationToolEnabled = true;

            // Vertical Markers Tool
            IsVerticalMarkersToolEnabled = true;

            // Horizontal Markers Tool
            IsHorizontalMarkersToolEnabled = true;

            // Trace Brush Tool
            IsTraceBrushToolEnabled = true;

            // Filter Tool
            IsFilterToolEnabled = true;

            // Settings Tool
            IsSettingsToolEnabled = true;

            // ZoomInRegion Tool
            IsZoomInRegionToolEnabled = true;

            // ZoomIn Tool
            IsZoomInToolEnabled = true;

            // ZoomOut Tool
            IsZoomOutToolEnabled = true;

            // ZoomInOut Type Selector
            IsZoomInOutTypeSelectorEnabled = true;

            // AutoScale Tool
            IsAutoScaleToolEnabled = true;

            // Horizontal AutoScale Tool
            IsHorizontalAutoScaleToolEnabled = true;

            // Vertical AutoScale Tool
            IsVerticalAutoScaleToolEnabled = true;

            // AutoScroll Tool
            IsAutoScrollToolEnabled = true;

            // AutoScroll Type Selector
            IsAutoScrollTypeSelectorEnabled = true;
        }
        #endregion View Enable State

        #region Constructors

        /// <summary>
        /// Runs without a chart attached. The brush palette needs the application resources, and
        /// the default values are stored now and copied into the chart later by SetupChart.
        /// Everything ends hidden until one of the InitDefaultDatalog methods is called.
        /// </summary>
        public DatalogChartCommonViewModel()
        {
            InitHorizontalAxisTypeSelector();
            InitTraceBrushTool();
            DefaultEnabled();
            DefaultValues();
            DefaultVisibility();
        }
        #endregion Constructors

        /// <summary>
        /// Shows the bottom panel and the time-axis, zoom, auto-scale, auto-scroll and
        /// graph-settings controls. Markers, annotation, filter, settings, trace brush and the
        /// vertical scale and offset stay hidden.
        /// </summary>
        public void InitDefaultDatalog()
        {
            // Bottom Panel
            BottomPanelVisibility = Visibility.Visible;

            // Acquisition Progress Bar
            AcquisitionProgressBarVisibility = Visibility.Visible;

            // Horizontal Scale
            HorizontalScaleVisibility = Visibility.Visible;

            // Horizontal Offset
            HorizontalOffsetVisibility = Visibility.Visible;
            
            // Horizontal Axis Label - Type Selector
            HorizontalAxisTypeSelectorVisibility = Visibility.Visible;

            // ZoomInRegion Tool
            ZoomInRegionToolVisibility = Visibility.Visible;

            // ZoomIn Tool
            ZoomInToolVisibility = Visibility.Visible;

            // ZoomOut Tool
            ZoomOutToolVisibility = Visibility.Visible;

            // ZoomInOut Type Selector
            ZoomInOutTypeSelectorVisibility = Visibility.Visible;

            // AutoScale Tool
            AutoScaleToolVisibility = Visibility.Visible;

            // Horizontal AutoScale Tool
            HorizontalAutoScaleToolVisibility = Visibility.Visible;

            // Vertical AutoScale Tool
            VerticalAutoScaleToolVisibility = Visibility.Visible;

            // AutoScroll Tool
            AutoScrollToolVisibility = Visibility.Visible;

            // AutoScroll Type Selector
            AutoScrollTypeSelectorVisibility = Visibility.Visible;

            // Graph Settings Tool
            GraphSettingsVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Adds the vertical scale and offset controls, which act on the first trace, to the
        /// standard datalog layout.
        /// </summary>
        public void InitDefaultDatalogSingleChannel()
        {
            InitDefaultDatalog();

            // Vertical Scale
            VerticalScaleVisibility = Visibility.Visible;

            // Vertical Offset
            VerticalOffsetVisibility = Visibility.Visible;
        }

        #region Test and Default Values
        /// <summary>
        /// At construction ChartReference is still null, so these ..._ControlAndChart calls only
        /// set the bound values. SetupChart copies the three auto-scroll flags into the chart
        /// later.
        /// </summary>
        private void DefaultValues()
        {
            // WARNING: If default (initialized) value is different than the model,
            // then need to explicitly set model to the default value

            // Horizontal Scale
            HorizontalUnitSymbol = DefaultHorizontalUnitShort;

            // Vertical Scale
            VerticalUnitSymbol = DefaultVerticalUnitSymbol;

            // AutoScroll 
            SetIsAutoScrollToolOnToView_ControlAndChart(true);
            SetIsAutoScrollAutoScaleXOnToView_ControlAndChart(false);
            SetIsAutoScrollAutoScaleYOnToView_ControlAndChart(true);
        }

        /// <summary>
        /// Fills the progress bar with fixed sample text and a value of 50.
        /// </summary>
        private void TestValues()
        {
            AcquisitionProgressBarText = "00:00:20 - 00:00:40";
            AcquisitionProgressBarValue = 50;
        }
        /// <summary>
        /// Adds five vertical and five horizontal sample markers to the chart, with keys and
        /// captions "3" to "7". Only the first five of the six brushes are used.
        /// </summary>
        private void AddTestMarkers()
        {
            MarkerOffset marker;
            const int verticalMarkerCount = 5;
            const int horizontalMarkerCount = 5;
            Brush[] brushes = new Brush[] { Brushes.Red,
                Brushes.Yellow,
                Brushes.Teal,
                Brushes.Cyan,
                Brushes.Coral,
                Brushes.BurlyWood};
            int count;
            MarkerOffset prevMarker = null;
            for (int index = 0; index < verticalMarkerCount; index++)
            {
                count = index + 3;
                marker = new MarkerOffset() ;
                marker.Key = count.ToString();
                // The loop index is cast directly to MarkerShape, so shapes 0 to 4 must exist in
                // that enum.
                marker.Shape = (MarkerShape)index;
                marker.Orientation = MarkerOrientation.Vertical;
                marker.ControlPosition = MarkerControlPosition.Top;
                marker.Text = count.ToString(CultureInfo.InvariantCulture);
                marker.BorderBrush = brushes[index];
                marker.ChartLineBrush = brushes[index];
                marker.Value = 0;
                marker.GridValue = 0;
                marker.Visibility = Visibility.Collapsed;
                // Each marker is linked to the one before it in both directions, so each
                // orientation forms a chain of associated markers.
                if (prevMarker != null)
                {
                    marker.AssociatedMarkers.Add(prevMarker);
                    prevMarker.AssociatedMarkers.Add(marker);
                }
                prevMarker = marker;
                ChartReference.AddMarker(marker);
            }
            prevMarker = null;
            for (int index = 0; index < horizontalMarkerCount; index++)
            {
                count = index + 3;
                marker = new MarkerOffset();
                marker.Key = count.ToString();
                marker.Shape = (MarkerShape)index;
                marker.Orientation = MarkerOrientation.Horizontal;
                marker.ControlPosition = MarkerControlPosition.Right;
                marker.Text = count.ToString(CultureInfo.InvariantCulture);
                marker.BorderBrush = brushes[index];
                marker.ChartLineBrush = brushes[index];
                marker.Value = 0;
                marker.GridValue = 0;
                marker.Visibility = Visibility.Collapsed;
                if (prevMarker != null)
                {
                    marker.AssociatedMarkers.Add(prevMarker);
                    prevMarker.AssociatedMarkers.Add(marker);
                }
                prevMarker = marker;
                ChartReference.AddMarker(marker);
            }
        }
        /// <summary>
        /// Adds four 5000-point sample traces with annotation categories and a trigger, sets the
        /// chart's data extent to their X range, and refreshes the chart. It needs an attached
        /// chart with a non-zero SpanX.
        /// </summary>
        private void AddTestTraces()
        {
            // Get sandbox chart
            BaseChartComponent Chart = this.ChartReference;
            
            // Setup the annotations categories
            Random rg = new Random();
            AnnotationCollection anns = Chart.Annotations;
            anns.AddCategory("Receive", "#FF0000");
            anns.AddCategory("Send", "#00FFFF");

            List<System.Windows.Point> l = new List<System.Windows.Point>();
            List<long> t = new List<long>();
            int n = 5000;
            for (int i = 0; i < n; ++i)
            {
                // i - n / 2 uses integer 2500, so x runs from -0.5 * SpanX up to just below +0.5 *
                // SpanX, centred on zero. The other traces start at -1 and span one SpanX.
                double x = ((double)i - n / 2) / n * Chart.SpanX;
                double y = Math.Sin(10 * x);
                l.Add(new System.Windows.Point(x,y));
                t.Add(i);
            }
            ChartObject co = new ChartObject();
            co.YAxisType = YAxisType.Left;
            co.Data.DataPoints = l;
            co.Data.XLongValues = t;
            co.Brush = Brushes.Yellow;
            co.Label = "V1";
            co.UnitSymbol = "V";
            Chart.ChartObjects.Add(co);
            co.VerticalControl.Value = -10;
            co.VerticalScale = 3;

            l = new List<System.Windows.Point>();
            t = new List<long>();
            for (int i = 0; i < n; ++i)
            {
                double x = -1 + ((double)i) / n * Chart.SpanX;
                double y = Math.Sin(25 * x);
                l.Add(new System.Windows.Point(x, y+1));
                t.Add(i);
            }
            co = new ChartObject();
            co.YAxisType = YAxisType.Left;
            co.Data.DataPoints = l;
            co.Data.XLongValues = t;
            co.Brush = Brushes.Green;
            co.VerticalScale = 1;
            co.Label = "V2";
            co.UnitSymbol = "V";
            co.VerticalControl.Value = 0;
            Chart.ChartObjects.Add(co);

            // Test triggers
            Chart.TriggerLevel.ParentChartObject = co;
            // The trigger level is tied to the second trace (the 25-rad/s sine shifted up by 1) at
            // level 0.5.
            Chart.TriggerLevel.Value = 0.5;
            Chart.UpdateTrigger(false);

            l = new List<System.Windows.Point>();
            t = new List<long>();
            for (int i = 0; i < n; ++i)
            {
                double x = -1 + ((double)i) / n * Chart.SpanX;
                double y = 0.5 * Math.Sin(60 * x);
                l.Add(new System.Windows.Point(x, y+1));
                t.Add(i);
            }
            co = new ChartObject();
            co.YAxisType = YAxisType.Left;
            co.Data.DataPoints = l;
            co.Data.XLongValues = t;
            co.Brush =  Brushes.LightBlue;
            co.VerticalScale = 1;
            co.Label = "V3";
            co.UnitSymbol = "V";
            co.VerticalControl.Value = -2;
            Chart.ChartObjects.Add(co);

            l = new List<System.Windows.Point>();
            t = new List<long>();
            for (int i = 0; i < n; ++i)
            {
                double x = -1 + ((double)i) / n * Chart.SpanX;
                // Random values in [0, 1) from an unseeded Random, so this trace differs on each
                // run.
                double y = rg.NextDouble();
                l.Add(new System.Windows.Point(x, y));
                t.Add(i);
            }
            co = new ChartObject();
            co.YAxisType = YAxisType.Left;
            co.Data.DataPoints = l;
            co.Data.XLongValues = t;
            co.Brush = Brushes.Purple;
            co.VerticalScale = 1;
            co.VerticalControl.Value = 2;
            co.Label = "V4";
            co.UnitSymbol = "V";
            Chart.ChartObjects.Add(co);

            // Find the maximum extents. Kind of ugly
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            foreach (ChartObject co2 in Chart.ChartObjects)
            {
                foreach (System.Windows.Point p in co2.DataPoints)
                {
                    minX = Math.Min(minX, p.X);
                    maxX = Math.Max(maxX, p.X);
                }
            }

            // The extent uses the smallest and largest X over all traces. With no points the two
            // values stay at double.MaxValue and double.MinValue.
            Chart.DataStartX = minX;
            Chart.DataEndX = maxX;

            Chart.UpdateOnChartObjectsChanged();
            Chart.Update();
        }

        #endregion test values

        #region Language

        /// <summary>
        /// Lets the chart relabel itself, then raises PropertyChanged with a null name. WPF treats
        /// that as a change to every property, so all localized tooltips and labels are read again.
        /// </summary>
        public void OnLanguageChanged()
        {
            ChartReference.UpdateOnLanguageChange();
            // Refresh UI bindings
            OnPropertyChanged(null);
        }
        #endregion Language
        
        #region Settings

        /// <summary>
        /// Name for this view model's settings map. It is static and writable, so every instance
        /// shares it.
        /// </summary>
        public static string SettingsArgMapKey = "DatalogCommonChartViewModelSettings";

        /// <summary>
        /// Applies saved settings through the code-facing setters. The auto-scroll values use
        /// fallbacks of true, false and true, the same as DefaultValues. Zoom type and axis label
        /// type fall back to NormalZoom and Double when their key is absent. The axis label type is
        /// pushed to the chart at once, which needs ChartReference.
        /// </summary>
        public void LoadSettingsFromArgMap(ArgMap chartSettings)
        {
            // To change the format of the chart settings, readin the version data and set defaults when/if necessary
            int chartSettingsVersion = chartSettings.GetInt("SettingsVersion");
            this.SetIsAutoScrollToolOnToView_ControlAndChart(chartSettings.GetBool("IsAutoScrollToolOn", true));
            this.SetIsAutoScrollAutoScaleXOnToView_ControlAndChart(chartSettings.GetBool("IsHorizontalAutoScrollTypeOn", false));
            this.SetIsAutoScrollAutoScaleYOnToView_ControlAndChart(chartSettings.GetBool("IsVerticalAutoScrollTypeOn", true));
            ZoomInOutType newZoomInOutType = default(ZoomInOutType);
            if (chartSettings.ContainsKey("ZoomInOutType"))
            {
                // Enum.Parse throws ArgumentException for a name that ZoomInOutType does not
                // define, so stored values must be enum names as written by SaveSettingsToArgMap.
                newZoomInOutType = (ZoomInOutType)Enum.Parse(typeof(ZoomInOutType), chartSettings.GetString("ZoomInOutType"));
            }
            else
            {
                newZoomInOutType = ZoomInOutType.NormalZoom;
            }
            this.ZoomInOutType = newZoomInOutType;
            XAxisLabelType newXAxisLabelType = default(XAxisLabelType);
            if (chartSettings.ContainsKey("HorizontalAxisLabelType"))
            {
                newXAxisLabelType = (XAxisLabelType)Enum.Parse(typeof(XAxisLabelType), chartSettings.GetString("HorizontalAxisLabelType"));
            }
            else
            {
                newXAxisLabelType = XAxisLabelType.Double;
            }
            this.SetHorizontalAxisLabelTypeToView_ControlAndChart(newXAxisLabelType);
        }

        /// <summary>
        /// Writes format version 1 and the same six keys that LoadSettingsFromArgMap reads. Enums
        /// are stored by name with ToString, so Enum.Parse can restore them. The auto-scale X and Y
        /// flags are stored under the keys IsHorizontalAutoScrollTypeOn and
        /// IsVerticalAutoScrollTypeOn.
        /// </summary>
        public ArgMap SaveSettingsToArgMap()
        {
            ArgMap chartSettings = new ArgMap()
            {
                {"SettingsVersion", 1 },
                {"IsAutoScrollToolOn", this.IsAutoScrollToolOn },
                {"IsHorizontalAutoScrollTypeOn", this.IsAutoScrollAutoScaleXOn },
                {"IsVerticalAutoScrollTypeOn", this.IsAutoScrollAutoScaleYOn },
                {"ZoomInOutType", this.ZoomInOutType.ToString() },
                {"HorizontalAxisLabelType", this.HorizontalAxisLabelType.ToString() }
            };
            return chartSettings;
        }

        #endregion
    }
}
