using System;

namespace Keysight.BenchVue.Common.ChartControl.Model
{
    /// <summary>
    /// Snapshot of a reduction for drawing. Min, Avg and Max share indices. Only the Length entries
    /// from StartIndex hold data, even when the arrays are longer.
    /// </summary>
    public class DoubleDataConstantSamplePeriodPoints
    {
        public Double[] Min { get; set; }
        public Double[] Avg { get; set; }
        public Double[] Max { get; set; }
        public Int64[] RawPointCounts { get; set; }
        public Int64[] XLongValues { get; set; }
        public Int32 StartIndex { get; set; }
        /// <summary>
        /// Length counts buckets, not raw samples, so ReductionSpanTime is Length * Period. For
        /// example, 100 buckets of 0.5 span 50.0.
        /// </summary>
        public Int32 Length { get; set; }
        /// <summary>
        /// Time at the exact beginning of the data record (cooresponds to StartIndex)
        /// </summary>
        public Double StartTime { get; set; }
        /// <summary>
        /// Time between reduction values
        /// </summary>
        public Double Period { get; set; }
        /// <summary>
        /// For RealTime, OverallStartTime and StartTime are equal.  For Acquisition, StartTime is the
        /// true time of the start of the record and OverallStartTime is the (possibly longer) period
        /// for the entire chart at the same horizontal scale.
        /// </summary>
        public Double OverallStartTime { get; set; }
        /// <summary>
        /// For RealTime, OverallSpanTime and the reduction span time are equal.  For Acquisition, the
        /// OverallSpanTime is the (possibly longer) reduction time for the entire chart at the same
        /// horizontal scale.
        /// </summary>
        public Double OverallSpanTime { get; set; }

        /// <summary>
        /// Time at the exact end of the overall display (cooresponds to OverallStartTime + OverallSpanTime)
        /// where reduction time is instert.
        /// </summary>
        public Double OverallEndTime { get { return OverallStartTime + OverallSpanTime; } }
        /// <summary>
        /// Time at the exact beginning of this reduction (cooresponds to StartIndex)
        /// </summary>
        public Double ReductionStartTime { get { return StartTime + StartIndex * Period; } }
        /// <summary>
        /// Time length of this reduction (= Length * Period)
        /// </summary>
        public Double ReductionSpanTime { get { return Length * Period; } }
        /// <summary>
        /// Time at the exact end of this reduction
        /// </summary>
        public Double ReductionEndTime { get { return ReductionStartTime + ReductionSpanTime; } }

        /// <summary>
        /// Measured from StartTime, not ReductionStartTime, so index is an absolute position in the
        /// arrays. With StartTime 2.0 and Period 0.5, index 10 gives 7.0.
        /// </summary>
        public Double GetTimeAtIndex(Int32 index) { return StartTime + Period * index; }
    }
}
