/*
 * Describes one chart trace: its key, label, brush and line style, vertical scale and offset,
 * limit settings, and the data it plots. Both constructors pass a key to Construct, which sets
 * defaults and creates the main ChartObjectData, an empty dictionary of per-subtrace data, a
 * transform and a VerticalOffset control linked back to this trace. Label and IsVisible raise
 * TraceTextWidthChanged only when their value actually changes. AddCoupledTrace puts a child in
 * this trace's list and points the child's ParentChartObject here. DataPoints, XLongValues and
 * VerticalOffset read through Data and VerticalControl, so those must not be null when used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using Keysight.BenchVue.Common.ChartControl.Model;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartObject
    {
		/// <summary>
		/// Opacity starts at 50 and is kept within 0 to 255 by the Opacity setter.
		/// </summary>
		private int iOpacity = 50;
		private Brush brush = Brushes.White;

        private string _label;
        public string Key;
        public TraceKey TraceKey;
        private bool isPartiallyOpaque;
        private double verticalScale;
        private bool _isVisible;
        private bool _IsReadOnly;
        private bool _IsVerticalOffsetVisible;
        /// <summary>
        /// Construct does not set either horizontal scale, so both stay null until assigned.
        /// </summary>
        public AxisScale HorizontalAxisScale;
        public AxisScaleLong HorizontalAxisScaleLong;
        public bool RenderAsSteps;

        public int DecimalPlacesX = 2;
        public int DecimalPlacesY = 2;

        public event EventHandler TraceTextWidthChanged;

		public ChartObject()
        {
            Construct(new TraceKey(Category.None, ChannelID.None));
        }
        public ChartObject(TraceKey key)
        {
            Construct(key);
		}

        public string Label
        {
            get { return _label; }
            set
            {
                // Only a real change in text raises TraceTextWidthChanged; assigning the same
                // string again is silent.
                if (_label != value)
                {
                    _label = value;
                    if (TraceTextWidthChanged != null)
                        TraceTextWidthChanged(this, new EventArgs());
                }
            }
        }

        public string Description { get; set; }
        public string Identification { get; set; }
        public double Thickness { get; set; }
        public double EndY { get; set; }
        public uint Dash { get; set; }
        public double SelectedThickness { get; set; }
        public ChartObjectType Type { get; set; }
        public object Tag { get; set; }
        public int Precision { get; set; }

        public int Opacity
        {
            get { return iOpacity; }
            set
            {
                // Accepts 0 through 255 inclusive; -1 or 256 throws ArgumentOutOfRangeException
                // and the previous value stays.
                if (value < 0 || value > 255)
                {
                    throw new ArgumentOutOfRangeException();
                }
                iOpacity = value;
            }
        }

        public bool IsPartiallyOpaque
        {
            get { return isPartiallyOpaque; }
            set
            {
                isPartiallyOpaque = value;
                Brush = brush;
            }
        }

        public Brush Brush
        {
            get { return brush; }
            set
            {
                // A null brush is ignored, so the previous brush stays in place.
                if (value != null)
                {
                    brush = value;
                }
            }
        }

        public YAxisType YAxisType { get; set; }
        public Dictionary<SubTrace, ChartObjectData> Datas { get; set; }
        public ChartObjectData Data { get; set; }
        public MatrixTransform Transform { get; set; }

        public double VerticalScale
        {
            get { return verticalScale; }
            set
            {
                if (value != verticalScale)
                {
                    verticalScale = value;
                }
            }
        }

        public double VerticalScaleMin { get; set; }
        public double VerticalScaleMax { get; set; }
        public List<double> VerticalScales { get; set; }
        public VerticalOffset VerticalControl { get; set; }

        /// <summary>
        /// Reads and writes VerticalControl.Value directly, so the offset is stored in the control,
        /// not in this object.
        /// </summary>
        public double VerticalOffset
        {
            get { return VerticalControl.Value; }
            set { VerticalControl.Value = value; }
        }

        public double VerticalOffsetMin { get; set; }
        public double VerticalOffsetMax { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    if (TraceTextWidthChanged != null)
                        TraceTextWidthChanged(this, new EventArgs());
                }
            }
        }

        public bool IsMinMaxVisible { get; set; }
        public bool IsSelected { get; set; }
        public bool IsLimitCheck { get; set; }
        public LimitCheckType LimitCheckType { get; set; }
        public double LimitMax { get; set; }
        public double LimitMin { get; set; }
        public int ZIndex { get; set; }
        public string UnitSymbol { get; set; }
        public string XUnitSymbol { get; set; }

        /// <summary>
        /// Reads through Data, so after ClearDataPoints this returns null rather than an empty
        /// list.
        /// </summary>
        public List<Point> DataPoints
        {
            get { return Data.DataPoints; }
        }

        public List<long> XLongValues
        {
            get { return Data.XLongValues; }
        }

        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set { _IsReadOnly = value; }
        }

        public bool IsVerticalOffsetVisible
        {
            get { return _IsVerticalOffsetVisible; }
            set
            {
                _IsVerticalOffsetVisible = value;
                // Collapsed rather than Hidden, so a hidden offset control takes no layout space.
                VerticalControl.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public List<ChartObject> CoupledChartObjects { get; set; }
        public ChartObject ParentChartObject { get; set; }
        public bool ContainsOverload { get; set; }
        public ISimpleDoubleDataSource SimpleDoubleDataSource { get; set; }

        private void Construct(TraceKey key)
        {
			// Reading Application.Current.Dispatcher means construction needs a current WPF
			// Application; without one this throws NullReferenceException.
			Thread UIThread = System.Windows.Application.Current.Dispatcher.Thread;
			Thread ccurrentThread = Thread.CurrentThread;

            TraceKey = key;
            Transform = new MatrixTransform();
            // Goes through the Label setter, but no handler can be attached during construction,
            // so no event fires here.
            Label = "";
            Data = new ChartObjectData();
            Datas = new Dictionary<SubTrace, ChartObjectData>();

			VerticalControl = new VerticalOffset();
			VerticalControl.RelatedChartObject = this;

            Brush = Brushes.White;
            VerticalScale = 1;
			// Must come after VerticalControl is created, because this setter writes the control's
			// Visibility.
			IsVerticalOffsetVisible = true;
            IsVisible = true;
            IsMinMaxVisible = true;
            IsSelected = false;

            CoupledChartObjects = new List<ChartObject>();

            Dash = uint.MaxValue;
            Thickness = 1;
            SelectedThickness = 2;

            // Min and max start at the extremes of double, spanning the whole double range until
            // they are set.
            VerticalScaleMin = Double.MinValue;
			VerticalScaleMax = Double.MaxValue;
			VerticalScales = null;

            Precision = -3;
		}
		
        public void ClearDataPoints()
        {
            // The lists are set to null, not cleared, for the main data and each subtrace;
            // XLongValues and YLongValues are left as they are.
            Data.DataPoints = null;
            Data.DoubleDataConstantSamplePeriodPoints = null;
            Data.ShortDataConstantSamplePeriodPoints = null;
            Data.UShortDataConstantSamplePeriodPoints = null;

            foreach (ChartObjectData subTrace in Datas.Values)
            {
                subTrace.DataPoints = null;
                subTrace.DoubleDataConstantSamplePeriodPoints = null;
                subTrace.ShortDataConstantSamplePeriodPoints = null;
                subTrace.UShortDataConstantSamplePeriodPoints = null;
            }
        }

        public void AddCoupledTrace(ChartObject child)
        {
            // A null child is ignored; adding the same child twice stores it twice, and the
            // child's parent is overwritten with this trace.
            if (child != null)
            {
                CoupledChartObjects.Add(child);
                child.ParentChartObject = this;
            }
        }

        public void RemoveCoupledTrace(ChartObject toRemove)
        {
            // Removes one occurrence only and leaves the child's ParentChartObject pointing at
            // this trace.
            if (CoupledChartObjects.Contains(toRemove))
            {
                CoupledChartObjects.Remove(toRemove);
            }
        }
    }
}
