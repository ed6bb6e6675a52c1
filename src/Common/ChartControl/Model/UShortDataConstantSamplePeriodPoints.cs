using System;

namespace Keysight.BenchVue.Common.ChartControl.Model
{
    /// <summary>
    /// UInt16 snapshot of a reduction for drawing. Min, Avg and Max share indices, and only Length
    /// entries from StartIndex hold data.
    /// </summary>
    public class UShortDataConstantSamplePeriodPoints
    {
        public UInt16[] Min { get; set; }
        public UInt16[] Avg { get; set; }
        public UInt16[] Max { get; set; }
        public Int64[] RawPointCounts { get; set; }
        public UInt16 ValueRangeMin { get; set; }
        public UInt16 ValueRangeMax { get; set; }
        public Int64[] XLongValues { get; set; }
        public Int32 StartIndex { get; set; }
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
        /// End of the whole chart range, independent of StartIndex and Length.
        /// </summary>
        public Double OverallEndTime { get { return OverallStartTime + OverallSpanTime; } }
        /// <summary>
        /// Start time of the first shown bucket. With StartTime 1.0, StartIndex 4 and Period 0.25,
        /// this is 2.0.
        /// </summary>
        public Double ReductionStartTime { get { return StartTime + StartIndex * Period; } }
        public Double ReductionSpanTime { get { return Length * Period; } }
        /// <summary>
        /// With Length 8 in that example, the span is 2.0 and the end is 4.0.
        /// </summary>
        public Double ReductionEndTime { get { return ReductionStartTime + ReductionSpanTime; } }

        /// <summary>
        /// Measured from StartTime, so index 4 gives the same 2.0 as ReductionStartTime above.
        /// </summary>
        public Double GetTimeAtIndex(Int32 index) { return StartTime + Period * index; }
    }
}
