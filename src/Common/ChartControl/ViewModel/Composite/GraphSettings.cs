/*
 * Edits a chart's axis ranges, decimal places and trace selection for a graph settings dialog,
 * working directly on the BaseChartComponent given to the constructor instead of keeping its own
 * copy of the ranges. X min and max map onto the chart's StartX and SpanX. Y min and max map onto
 * StartY and SpanY when all traces share one Y axis. Otherwise they become a per-division scale
 * and a centre offset, applied to every trace when shared channel settings is checked or else to
 * the selected traces. The fields _yMin and _yMax hold typed per-trace Y bounds, with 0 meaning
 * unset. Range setters raise change notices for the edited value and its paired limit, and most of
 * them redraw the chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.Resources.Resources;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel.Composite
{
    /// <summary>
    /// Every range getter reads the chart at call time, so values reflect edits made elsewhere on
    /// the chart as soon as a change notice is raised.
    /// </summary>
    public class GraphSettings : ViewModelBase, IGraphRangeSettings
    {
        #region Private Variables
        /// <summary>
        /// The chart whose ranges, trace list and selection list this object reads and mutates; it
        /// is set only by the constructor and never checked for null, so a null chart fails on the
        /// first range or selection access.
        /// </summary>
        protected BaseChartComponent ChartReference;

        private bool _isSharedChannelSettingsVisible;
        private bool _isSharedChannelSettingsChecked;
        private string _SharedChannelSettings = CommonStrings.SharedChannelSettings;
        private string _LabelSelectTraceText = CommonStrings.LabelSelectTraceText;
        private string _GraphSettingTitle = CommonStrings.GraphSettingTitle;
        private string _YAxisSettingsLabel = CommonStrings.YAxisSettingsLabel;
        private string _XAxisSettingsLabel = CommonStrings.XAxisSettingsLabel;
        private string _MinLabel = CommonStrings.MinLabel;
        private string _MaxLabel = CommonStrings.MaxLabel;
        private string _DecimalPlacesLabel = CommonStrings.DecimalPlacesLabel;
        private bool _isHorizontalMinValueFieldVisible = true;
        private bool _isHorizontalMaxValueFieldVisible = true;
        private bool _isVerticalMinValueFieldVisible = true;
        private bool _isVerticalMaxValueFieldVisible = true;
        private bool _isHorizontalDecimalPlacesFieldVisible = true;
        private bool _isVerticalDecimalPlacesFieldVisible = true;
        private bool _isHorizontalMinValueFieldEnabled = true;
        private bool _isHorizontalMaxValueFieldEnabled = true;
        private bool _isVerticalMinValueFieldEnabled = true;
        private bool _isVerticalMaxValueFieldEnabled = true;
        private bool _isXAxisSettingsVisible = true;
        private bool _isXAxisSettingsEnabled = true;
        private bool _isYAxisSettingsEnabled = true;
        private bool _isHorizontalDecimalPlacesFieldEnabled = true;
        private bool _isVerticalDecimalPlacesFieldEnabled = true;
        private bool _isTracesSelectionCtrlVisible = true;
        private bool _isTracesSelectionCtrlEnabled = true;
        private bool _isSharedChannelSettingsEnabled = true;
        /// <summary>
        /// Both time-control messages are looked up by key from the app string provider when the
        /// object is created, not when they are read.
        /// </summary>
        private string _customMessageForTimeControlMaxValue =
            CommonStringProvider.Instance.AppStringProvider.GetString("CommonUITimeControlMaxLimit");
        private string _customMessageForTimeControlMinValue =
            CommonStringProvider.Instance.AppStringProvider.GetString("CommonUITimeControlMinLimit");
        private bool _ShowHorizontalRangeAsTimeControl;
        private List<ChartObject> _CollTraces;
        private string _XAxisSettingsDisabledToolTipText = CommonStrings.XAxisSettingsDisabledToolTipText;
        private string _YAxisSettingsDisabledToolTipText = CommonStrings.YAxisSettingsDisabledToolTipText;
        private string _HorizontalMinValueDisabledToolTipText = CommonStrings.HorizontalMinValueDisabledToolTipText;
        private string _HorizontalMaxValueDisabledToolTipText = CommonStrings.HorizontalMaxValueDisabledToolTipText;
        private string _VerticalMinValueDisabledToolTipText = CommonStrings.VerticalMinValueDisabledToolTipText;
        private string _VerticalMaxValueDisabledToolTipText = CommonStrings.VerticalMaxValueDisabledToolTipText;
        private string _HorizontalDecimalPlacesDisabledToolTipText = CommonStrings.HorizontalDecimalPlacesDisabledToolTipText;
        private string _VerticalDecimalPlacesDisabledToolTipText = CommonStrings.VerticalDecimalPlacesDisabledToolTipText;
        private string _TracesSelectionDisabledToolTipText = CommonStrings.TracesSelectionDisabledToolTipText;
        private string _SharedChannelSettingsDisabledToolTipText = CommonStrings.SharedChannelSettingsDisabledToolTipText;
        private string _horizontalMinMaxToolTipText;
        #endregion // Private Variables
        public GraphSettings(BaseChartComponent chartReference)
        {
            ChartReference = chartReference;
        }

        /// <summary>
        /// To place binding purpose
        /// </summary>
        public virtual string SharedChannelSettings
        {
            get { return _SharedChannelSettings; }
            set { _SharedChannelSettings = value; }
        }

        public virtual bool IsSharedChannelSettingsVisible
        {
            get { return _isSharedChannelSettingsVisible; }
            set { _isSharedChannelSettingsVisible = value; }
        }

        /// <summary>
        /// The checked state decides where per-trace Y edits go: SetVerticalOffset,
        /// SetYAxisUnitPerDiv and DecimalPlacesY read it to choose between all traces and the
        /// selection.
        /// </summary>
        public virtual bool IsSharedChannelSettingsChecked
        {
            get { return _isSharedChannelSettingsChecked; }
            set
            {
                // Checking clears every trace's selection so no single trace stands out;
                // unchecking selects the first trace, if there is one, so later per-trace edits
                // have a target.
                if (value == true)
                {
                    foreach (ChartObject chartObject in ChartReference.ChartObjects)
                    {
                        chartObject.IsSelected = false;
                    }
                    ChartReference.selectedChartObjects.Clear();
                }
                else if (ChartReference.ChartObjects.Count > 0)
                {
                    ChartReference.ChartObjects.First().IsSelected = true;
                    ChartReference.selectedChartObjects.Add(ChartReference.ChartObjects.First());
                }
                else
                {
                    // With no traces at all, only the granulation flag is re-announced, since its
                    // value then depends on IsYAxisSameForAllTraces alone.
                    RaiseChanged(() => IsYaxisGranulationEnabled);
                }
                RaiseChanged(() => VerticalUnit);
                _isSharedChannelSettingsChecked = value;
                // The new state is stored before the chart raises its selection event and redraws,
                // so anything reading this property during those calls sees the new value.
                ChartReference.RaiseChartObjectSelectionChanged();
                ChartReference.Update();
            }
        }

        //XAxis Range Update
        public virtual double XAxisRangeMin
        {
            get { return ChartReference.StartX; }
            // Any typed minimum switches off X auto scroll and auto scale first; otherwise those
            // modes would keep moving the window away from the typed value.
            set
            {
                ChartReference.SetIsAutoScrollAutoScaleXOnAndRaise(false);
                ChartReference.IsAutoScrollEnabled = false;
                // The new start is applied only when it is below XAxisMaxLimit. Otherwise nothing
                // changes, and the change notification makes the field show StartX again.
                if (value < XAxisMaxLimit)
                {
                    // SpanX has to be computed before StartX moves, because XAxisRangeMax is
                    // StartX + SpanX. With StartX 2 and SpanX 8 (max 10), a new min of 4 gives
                    // SpanX 6 and then StartX 4, so the max stays at 10.
                    ChartReference.SpanX = XAxisRangeMax - value;
                    ChartReference.StartX = value;
                }
                // Trace data is reloaded for the new window; an explicit redraw is requested here
                // only when the chart has no data at all.
                ChartReference.UpdateTraceDataFromDataSource();
                if (!ChartReference.HaveAnyChartData())
                {
                    ChartReference.Update();
                }
                RaiseChanged(() => XAxisRangeMin);
                RaiseChanged(() => XAxisMaxLimit);
            }
        }

        public virtual double XAxisRangeMax
        {
            get { return ChartReference.StartX + ChartReference.SpanX; }
            set
            {
                ChartReference.SetIsAutoScrollAutoScaleXOnAndRaise(false);
                ChartReference.IsAutoScrollEnabled = false;
                // Only a value above XAxisMinLimit is applied. StartX stays put and only SpanX
                // grows, so StartX 0 with a new max of 12 gives SpanX 12.
                if (value > XAxisMinLimit)
                {
                    ChartReference.SpanX = value - XAxisRangeMin;
                }
                ChartReference.UpdateTraceDataFromDataSource();
                if (!ChartReference.HaveAnyChartData())
                {
                    ChartReference.Update();
                }
                RaiseChanged(() => XAxisRangeMax);
                RaiseChanged(() => XAxisMinLimit);
            }
        }

        /// <summary>
        /// Read-only mirror of the chart flag that selects between one shared Y range
        /// (StartY/SpanY) and per-trace offset and scale.
        /// </summary>
        public bool IsYAxisSameForAllTraces
        {
            get { return ChartReference.IsYAxisSameForAllTraces; }
        }

        /// <summary>
        /// Zeroing both cached bounds makes the Y getters fall back to values derived from the
        /// first selected trace.
        /// </summary>
        public void ResetMinMaxLimit()
        {
            _yMin = _yMax = 0;
        }
        /// <summary>
        /// Typed Y bounds for per-trace mode; a stored value of 0 is treated as unset, and the
        /// getters then compute the bound from the selected trace instead.
        /// </summary>
        protected double _yMin;
        protected double _yMax;

        /// <summary>
        /// In shared-axis mode or with nothing selected this is StartY. Otherwise it is the cached
        /// _yMin, or the first selected trace's offset minus half the grid height. Example: offset
        /// 5, scale 2 and NumberYGrid 7 give 8 divisions, so min = 5 - 2 × 4 = -3.
        /// </summary>
        public virtual double YAxisRangeMin
        {
            get
            {
                if (ChartReference.IsYAxisSameForAllTraces)
                {
                    return ChartReference.StartY;
                }
                else if (ChartReference.selectedChartObjects.Count <= 0)
                {
                    return ChartReference.StartY;
                }
                else
                {
                    if (_yMin == 0)
                    {
                        return ChartReference.selectedChartObjects.First().VerticalOffset - ChartReference.selectedChartObjects.First().VerticalScale * (((double)(ChartReference.GridBase.NumberYGrid + 1)) / 2);
                    }
                    else
                    {
                        return _yMin;
                    }
                }
            }
            // In shared-axis mode only StartY changes and SpanY is kept, so the top of the range
            // moves by the same amount. In per-trace mode the typed min and current max become a
            // new scale and centre: with max 13, new min -1 and NumberYGrid 7, the scale is 14 / 8
            // = 1.75 and the offset is -1 + 1.75 × 4 = 6.
            set
            {
                ChartReference.SetIsAutoScrollAutoScaleYOnAndRaise(false);
                if (ChartReference.IsYAxisSameForAllTraces)
                {
                    // update all y axis min label at a time
                    ChartReference.StartY = value;
                    ChartReference.Update();
                }
                else
                {
                    _yMin = value;
                    var unitperdiv = (YAxisRangeMax - _yMin) / (ChartReference.GridBase.NumberYGrid + 1);
                    SetYAxisUnitPerDiv(unitperdiv);
                    SetVerticalOffset(_yMin + unitperdiv * (((double)(ChartReference.GridBase.NumberYGrid + 1)) / 2));
                }
                RaiseChanged(() => YAxisRangeMin);
                RaiseChanged(() => YAxisMaxLimit);
            }
        }

        /// <summary>
        /// Applies a centre offset: with shared channel settings checked, every trace is updated
        /// but one event is raised for the first trace only. Otherwise each selected trace is
        /// updated and an event is raised just for those whose offset really changed. With neither,
        /// nothing is changed or redrawn.
        /// </summary>
        protected virtual void SetVerticalOffset(double value)
        {
            if (IsSharedChannelSettingsChecked)
            {
                // update all y axis label at a time
                foreach (ChartObject chartObject in ChartReference.ChartObjects)
                {
                    chartObject.VerticalOffset = value;
                }
                if (ChartReference.ChartObjects.Count > 0)
                {
                    ChartReference.OnVerticalOffsetChanged(new VerticalOffsetChangedEventArgs(ChartReference.ChartObjects.First(), value));
                    ChartReference.Update();
                }
            }
            else if(ChartReference.selectedChartObjects.Count > 0)
            { 
                foreach (ChartObject chartObject in ChartReference.selectedChartObjects)
                {
                    bool isUpdated = false;
                    if (chartObject.VerticalOffset != value)
                    {
                        isUpdated = true;
                    }
                    chartObject.VerticalOffset = value;
                    if (isUpdated)
                    {
                        ChartReference.OnVerticalOffsetChanged(new VerticalOffsetChangedEventArgs(chartObject, value));
                    }
                }
                ChartReference.Update();
            }
        }

        /// <summary>
        /// Mirrors YAxisRangeMin with the sign reversed: offset 5, scale 2 and NumberYGrid 7 give 5
        /// + 2 × 4 = 13.
        /// </summary>
        public virtual double YAxisRangeMax
        {
            get
            {
                if (ChartReference.IsYAxisSameForAllTraces)
                {
                    return ChartReference.StartY + ChartReference.SpanY;
                }
                else if (ChartReference.selectedChartObjects.Count <= 0)
                {
                    return ChartReference.StartY + ChartReference.SpanY;
                }
                else
                {
                    if (_yMax == 0)
                    {
                        return ChartReference.selectedChartObjects.First().VerticalOffset + ChartReference.selectedChartObjects.First().VerticalScale * (((double)(ChartReference.GridBase.NumberYGrid + 1)) / 2);
                    }
                    else
                    {
                        return _yMax;
                    }
                }
            }
            // There is no shared-axis branch here. _yMax is stored in every mode, and the new span
            // reaches the chart through SetYAxisUnitPerDiv. With a shared axis, StartY 0 and
            // NumberYGrid 9, a new max of 20 gives a scale of 20 / 10 = 2 and SpanY 20.
            set
            {
                _yMax = value;
                ChartReference.SetIsAutoScrollAutoScaleYOnAndRaise(false);
                // YAxisRangeMin is read after _yMax has been stored but it does not depend on
                // _yMax, so the min is the one from before this edit.
                var unitperdiv = (_yMax - YAxisRangeMin) / (ChartReference.GridBase.NumberYGrid + 1);
                SetYAxisUnitPerDiv(unitperdiv);
                SetVerticalOffset(_yMax - unitperdiv * (((double)(ChartReference.GridBase.NumberYGrid + 1)) / 2));
                RaiseChanged(() => YAxisRangeMax);
                RaiseChanged(() => YAxisMinLimit);
            }
        }

        /// <summary>
        /// A scale outside the chart's VerticalScaleMin..VerticalScaleMax is not applied; only a
        /// change notice for YAxisRangeMax goes out. Callers still apply their offset afterwards.
        /// </summary>
        protected virtual void SetYAxisUnitPerDiv(double value)
        {
            if (value < ChartReference.VerticalScaleMin || value > ChartReference.VerticalScaleMax)
            {
                RaiseChanged(() => YAxisRangeMax);
            }
            else
            {
                // Precedence is shared Y axis first, then shared channel settings, then the
                // selection; when none of them applies, the scale is dropped.
                if (ChartReference.IsYAxisSameForAllTraces)
                {
                    // update all y axis label at a time
                    ChartReference.SpanY = value * (ChartReference.GridBase.NumberYGrid + 1);
                    ChartReference.Update();
                }
                else if (IsSharedChannelSettingsChecked)
                {
                    foreach (ChartObject chartObject in ChartReference.ChartObjects)
                    {
                        chartObject.VerticalScale = value;
                    }
                    // As in SetVerticalOffset, one event is raised for the first trace to stand
                    // for the whole group, and an empty trace list skips both the event and the
                    // redraw.
                    if (ChartReference.ChartObjects.Count > 0)
                    {
                        ChartReference.OnVerticalScaleChanged(new VerticalScaleChangedEventArgs(ChartReference.ChartObjects.First(), value));
                        ChartReference.Update();
                    }
                }
                else if(ChartReference.selectedChartObjects.Count > 0)
                {
                    foreach (ChartObject chartObject in ChartReference.selectedChartObjects)
                    {
                        bool isUpdated = false;
                        if (chartObject.VerticalScale != value)
                        {
                            isUpdated = true;
                        }
                        chartObject.VerticalScale = value;
                        if(isUpdated)
                        {
                            ChartReference.OnVerticalScaleChanged(new VerticalScaleChangedEventArgs(chartObject, value));
                        }
                    }
                    ChartReference.Update();
                }
            }
        }

        /// <summary>
        /// X decimal places are chart-wide, so the value goes straight to the chart and no trace is
        /// touched.
        /// </summary>
        public virtual int DecimalPlacesX
        {
            get { return ChartReference.DecimalPlacesX; }
            set
            {
                ChartReference.DecimalPlacesX = value;
                RaiseChanged(() => DecimalPlacesX);
                ChartReference.Update();
            }
        }

        /// <summary>
        /// Read from the chart in shared-axis mode and from the first selected trace in per-trace
        /// mode; with no selection in per-trace mode it reports 2.
        /// </summary>
        public virtual int DecimalPlacesY
        {
            get
            {
                if (ChartReference.IsYAxisSameForAllTraces)
                {
                    return ChartReference.DecimalPlacesY;
                }
                else if (ChartReference.selectedChartObjects.Count > 0)
                {
                    return ChartReference.selectedChartObjects.First().DecimalPlacesY;
                }
                else
                {
                    return 2;
                }
            }
            // The chart-level value is written in both branches. Per-trace copies are written only
            // in per-trace mode, to all traces or to the selection. The Y range notices follow so
            // the bound fields are shown again with the new precision.
            set
            {
                if (ChartReference.IsYAxisSameForAllTraces)
                {
                    ChartReference.DecimalPlacesY = value;
                }
                else
                {
                    ChartReference.DecimalPlacesY = value;
                    if(IsSharedChannelSettingsChecked)
                    {
                        foreach (ChartObject chartObject in ChartReference.ChartObjects)
                        {
                            chartObject.DecimalPlacesY = value;
                        }
                    }
                    else if (ChartReference.selectedChartObjects.Count > 0)
                    {
                        foreach (ChartObject chartObject in ChartReference.selectedChartObjects)
                        {
                            chartObject.DecimalPlacesY = value;
                        }
                    }
                }
                RaiseChanged(() => DecimalPlacesY);
                RaiseChanged(() => YAxisRangeMax);
                RaiseChanged(() => YAxisRangeMin);
                ChartReference.Update();
            }
        }

        /// <summary>
        /// True with a shared Y axis, or when at least one visible analog trace exists to carry
        /// per-trace settings.
        /// </summary>
        public virtual bool IsYaxisGranulationEnabled
        {
            get
            {
                return ChartReference.IsYAxisSameForAllTraces || ( !ChartReference.IsYAxisSameForAllTraces && TracesCollectionForGraphSettingDlg.Count > 0);
            }
        }

        public virtual bool ShowHorizontalRangeAsTimeControl
        {
            get { return _ShowHorizontalRangeAsTimeControl; }
            set { _ShowHorizontalRangeAsTimeControl = value; }
        }

        public virtual string LabelSelectTraceText
        {
            get { return _LabelSelectTraceText; }
            set { _LabelSelectTraceText = value; }
        }

        public virtual string GraphSettingTitle
        {
            get { return _GraphSettingTitle; }
            set { _GraphSettingTitle = value; }
        }

        public virtual string YAxisSettingsLabel
        {
            get { return _YAxisSettingsLabel; }
            set { _YAxisSettingsLabel = value; }
        }

        public virtual string XAxisSettingsLabel
        {
            get { return _XAxisSettingsLabel; }
            set { _XAxisSettingsLabel = value;}
        }

        public virtual string MinLabel
        {
            get { return _MinLabel; }
            set { _MinLabel = value; }
        }

        /// <summary>
        /// MaxXLabel and MaxLabel share one backing field, as do MinXLabel and MinLabel, so setting
        /// either name of a pair changes both.
        /// </summary>
        public virtual string MaxXLabel
        {
            get { return _MaxLabel; }
            set { _MaxLabel = value; }
        }

        public virtual string MinXLabel
        {
            get { return _MinLabel; }
            set { _MinLabel = value; }
        }

        public virtual string MaxLabel
        {
            get { return _MaxLabel; }
            set { _MaxLabel = value; }
        }

        public virtual string HorizontalUnit
        {
            get { return ChartReference.XAxisUnitSymbol; }
        }

        /// <summary>
        /// The unit is shown only when exactly one trace is selected; with shared channel settings
        /// checked the selection is cleared, so the unit is empty.
        /// </summary>
        public virtual string VerticalUnit
        {
            get
            {
                if (ChartReference.selectedChartObjects.Count != 1)
                {
                    return "";
                }
                else
                {
                    return ChartReference.selectedChartObjects.First().UnitSymbol;
                }
            }
        }

        public virtual string DecimalPlacesLabel
        {
            get { return _DecimalPlacesLabel; }
            set { _DecimalPlacesLabel = value; }
        }

        public virtual string GraphSettingsControlTooltip
        {
            get { return CommonStrings.GraphSettingsToolTip; }
        }
        /// <summary>
        /// Digit limit for the X fields: 3 when the chart's X labels use the Formatted style, 9
        /// otherwise.
        /// </summary>
        public virtual int MaxPrecisionForHorizontalAxis
        {
            get
            {
                if (ChartReference.XAxisLabelFormat != XAxisLabelFormat.Formatted)
                {
                    return 9;
                }
                else
                {
                    return 3;
                }
            }
        }
        /// <summary>
        /// Builds a new list on every read, keeping only visible analog traces in chart order, so
        /// the dialog never holds stale entries.
        /// </summary>
        public virtual List<ChartObject> TracesCollectionForGraphSettingDlg
        {
            get
            {
                return ChartReference.ChartObjects.Where(e => e.IsVisible && e.Type == ChartObjectType.Analog).ToList();
            }
            set
            {
                _CollTraces = value;
            }
        }
        /// <summary>
        /// Falls back to the first chart object when nothing is selected; that object need not be
        /// selected, visible or analog. Returns null only when the chart has no objects.
        /// </summary>
        public virtual ChartObject SelectedTraceInGraphSettingDlg
        {
            get
            {
                if (ChartReference.selectedChartObjects.Count > 0)
                {
                    return ChartReference.selectedChartObjects[0];
                }
                else if (ChartReference.ChartObjects.Count > 0)
                {
                    return ChartReference.ChartObjects[0];
                }
                else
                {
                    return null;
                }
            }
            // Cached Y bounds are cleared before switching so the new trace shows its own derived
            // range rather than the previous trace's typed one; every value that depends on the
            // selection is then announced again.
            set
            {
                _yMax = _yMin = 0;
                SetSelectedTrace(value);
                RaiseChanged(() => YAxisRangeMax);
                RaiseChanged(() => YAxisRangeMin);
                RaiseChanged(() => VerticalUnit);
                RaiseChanged(() => DecimalPlacesY);
                RaiseChanged(() => YAxisMaxLimit);
                RaiseChanged(() => YAxisMinLimit);
                RaiseChanged(() => SelectedTraceInGraphSettingDlg);
                ChartReference.Update();
            }
        }

        /// <summary>
        /// Leaves exactly one trace selected: the old ones are deselected and dimmed, and the new
        /// one is selected and shown fully opaque. value must not be null, since its members are
        /// set directly.
        /// </summary>
        protected virtual void SetSelectedTrace(ChartObject value)
        {
            foreach (var obj in ChartReference.selectedChartObjects)
            {
                obj.IsSelected = false;
                obj.IsPartiallyOpaque = true;
            }
            ChartReference.selectedChartObjects.Clear();
            value.IsSelected = true;
            value.IsPartiallyOpaque = false;
            ChartReference.selectedChartObjects.Add(value);
            ChartReference.RaiseChartObjectSelectionChanged();
            ChartReference.Update();
        }

        /// <summary>
        /// Lowest maximum the Y field accepts: the current min plus the smallest allowed scale
        /// across all divisions. With min -3, VerticalScaleMin 0.001 and NumberYGrid 7, it is -3 +
        /// 0.008 = -2.992.
        /// </summary>
        public virtual double YAxisMaxLimit
        {
            get
            {
                return YAxisRangeMin + ChartReference.VerticalScaleMin * (ChartReference.GridBase.NumberYGrid + 1);
            }
        }

        /// <summary>
        /// Highest minimum the Y field accepts: the current max less the smallest allowed scale
        /// across all divisions.
        /// </summary>
        public virtual double YAxisMinLimit
        {
            get
            {
                return YAxisRangeMax - (ChartReference.VerticalScaleMin * (ChartReference.GridBase.NumberYGrid + 1));
            }
        }

        /// <summary>
        /// Lowest maximum the X field accepts, used as the guard in the XAxisRangeMax setter. With
        /// StartX 0, horizontalScaleMin 0.1 and NumberXGrid 9, it is 0 + 0.1 × 10 = 1.
        /// </summary>
        public virtual double XAxisMinLimit
        {
            get
            {
                return XAxisRangeMin + ( ChartReference.horizontalScaleMin * (ChartReference.GridBase.NumberXGrid + 1) );
            }
        }

        /// <summary>
        /// Highest minimum the X field accepts, used as the guard in the XAxisRangeMin setter: the
        /// current max less the smallest allowed span.
        /// </summary>
        public virtual double XAxisMaxLimit
        {
            get
            {
                return XAxisRangeMax - (ChartReference.horizontalScaleMin * (ChartReference.GridBase.NumberXGrid + 1) );
            }
        }

        /// <summary>
        /// This and the later visible, enabled and tooltip properties only store what is assigned
        /// to them and raise no change notice.
        /// </summary>
        public virtual bool IsHorizontalMinValueFieldVisible
        {
            get { return _isHorizontalMinValueFieldVisible; }
            set { _isHorizontalMinValueFieldVisible = value; }
        }

        public virtual bool IsHorizontalMaxValueFieldVisible
        {
            get { return _isHorizontalMaxValueFieldVisible; }
            set { _isHorizontalMaxValueFieldVisible = value; }
        }

        public virtual bool IsVerticalMinValueFieldVisible
        {
            get { return _isVerticalMinValueFieldVisible; }
            set { _isVerticalMinValueFieldVisible = value; }
        }

        public virtual bool IsVerticalMaxValueFieldVisible
        {
            get { return _isVerticalMaxValueFieldVisible; }
            set { _isVerticalMaxValueFieldVisible = value; }
        }

        public virtual bool IsHorizontalDecimalPlacesFieldVisible
        {
            get { return _isHorizontalDecimalPlacesFieldVisible; }
            set { _isHorizontalDecimalPlacesFieldVisible = value; }
        }

        public virtual bool IsVerticalDecimalPlacesFieldVisible
        {
            get { return _isVerticalDecimalPlacesFieldVisible; }
            set { _isVerticalDecimalPlacesFieldVisible = value; }
        }

        public virtual bool IsHorizontalMinValueFieldEnabled
        {
            get { return _isHorizontalMinValueFieldEnabled; }
            set { _isHorizontalMinValueFieldEnabled = value; }
        }

        public virtual bool IsHorizontalMaxValueFieldEnabled
        {
            get { return _isHorizontalMaxValueFieldEnabled; }
            set { _isHorizontalMaxValueFieldEnabled = value; }
        }

        public virtual string HorizontalMinMaxToolTipText
        {
            get { return _horizontalMinMaxToolTipText; }
            set { _horizontalMinMaxToolTipText = value; }
        }

        public virtual bool IsVerticalMinValueFieldEnabled
        {
            get { return _isVerticalMinValueFieldEnabled; }
            set { _isVerticalMinValueFieldEnabled = value; }
        }

        public virtual bool IsVerticalMaxValueFieldEnabled
        {
            get { return _isVerticalMaxValueFieldEnabled; }
            set { _isVerticalMaxValueFieldEnabled = value; }
        }

        public virtual bool IsXAxisSettingsVisible
        {
            get { return _isXAxisSettingsVisible; }
            set { _isXAxisSettingsVisible = value; }
        }

        public virtual bool IsXAxisSettingsEnabled
        {
            get { return _isXAxisSettingsEnabled; }
            set { _isXAxisSettingsEnabled = value; }
        }

        public virtual bool IsYAxisSettingsEnabled
        {
            get { return _isYAxisSettingsEnabled; }
            set { _isYAxisSettingsEnabled = value; }
        }

        public virtual bool IsHorizontalDecimalPlacesFieldEnabled
        {
            get { return _isHorizontalDecimalPlacesFieldEnabled; }
            set { _isHorizontalDecimalPlacesFieldEnabled = value; }
        }

        public virtual bool IsVerticalDecimalPlacesFieldEnabled
        {
            get { return _isVerticalDecimalPlacesFieldEnabled; }
            set { _isVerticalDecimalPlacesFieldEnabled = value; }
        }

        public virtual bool IsTracesSelectionCtrlVisible
        {
            get { return _isTracesSelectionCtrlVisible; }
            set { _isTracesSelectionCtrlVisible = value; }
        }

        public virtual bool IsTracesSelectionCtrlEnabled
        {
            get { return _isTracesSelectionCtrlEnabled; }
            set { _isTracesSelectionCtrlEnabled = value; }
        }

        public virtual bool IsSharedChannelSettingsEnabled
        {
            get { return _isSharedChannelSettingsEnabled; }
            set { _isSharedChannelSettingsEnabled = value; }
        }

        /// <summary>
        /// True when horizontalScaleMax × 10 is at least 86400: a scale max of 8640 enables it, and
        /// 8639 does not.
        /// </summary>
        public virtual bool IsHorizontalOffsetWeeksDaysEnabled
        {
            get
            {
                var returnVal = false;
                if (ChartReference.horizontalScaleMax * 10 >= 86400)
                {
                    returnVal = true;
                }
                return returnVal;
            }
        }

        public virtual string CustomMessageForTimeControlMaxValue
        {
            get { return _customMessageForTimeControlMaxValue; }
            set { _customMessageForTimeControlMaxValue = value; }
        }

        public virtual string CustomMessageForTimeControlMinValue
        {
            get { return _customMessageForTimeControlMinValue; }
            set { _customMessageForTimeControlMinValue = value; }
        }

        public virtual string XAxisSettingsDisabledToolTipText
        {
            get { return _XAxisSettingsDisabledToolTipText; }
            set { _XAxisSettingsDisabledToolTipText = value; }
        }

        public virtual string YAxisSettingsDisabledToolTipText
        {
            get { return _YAxisSettingsDisabledToolTipText; }
            set { _YAxisSettingsDisabledToolTipText = value; }
        }

        public virtual string HorizontalMinValueDisabledToolTipText
        {
            get { return _HorizontalMinValueDisabledToolTipText; }
            set { _HorizontalMinValueDisabledToolTipText = value; }
        }

        public virtual string HorizontalMaxValueDisabledToolTipText
        {
            get { return _HorizontalMaxValueDisabledToolTipText; }
            set { _HorizontalMaxValueDisabledToolTipText = value; }
        }

        public virtual string VerticalMinValueDisabledToolTipText
        {
            get { return _VerticalMinValueDisabledToolTipText; }
            set { _VerticalMinValueDisabledToolTipText = value; }
        }

        public virtual string VerticalMaxValueDisabledToolTipText
        {
            get { return _VerticalMaxValueDisabledToolTipText; }
            set { _VerticalMaxValueDisabledToolTipText = value; }
        }

        public virtual string HorizontalDecimalPlacesDisabledToolTipText
        {
            get { return _HorizontalDecimalPlacesDisabledToolTipText; }
            set { _HorizontalDecimalPlacesDisabledToolTipText = value; }
        }

        public virtual string VerticalDecimalPlacesDisabledToolTipText
        {
            get { return _VerticalDecimalPlacesDisabledToolTipText; }
            set { _VerticalDecimalPlacesDisabledToolTipText = value; }
        }

        public virtual string TracesSelectionDisabledToolTipText
        {
            get { return _TracesSelectionDisabledToolTipText; }
            set { _TracesSelectionDisabledToolTipText = value; }
        }

        public virtual string SharedChannelSettingsDisabledToolTipText
        {
            get { return _SharedChannelSettingsDisabledToolTipText; }
            set { _SharedChannelSettingsDisabledToolTipText = value; }
        }
    }
}
