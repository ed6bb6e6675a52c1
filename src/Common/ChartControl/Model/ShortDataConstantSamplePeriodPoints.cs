using System;

namespace Keysight.BenchVue.Common.ChartControl.Model
{
    /// <summary>
    /// Int16 snapshot of a reduction for drawing. Min, Avg and Max share indices, and only Length
    /// entries from StartIndex hold data.
    /// </summary>
    public class ShortDataConstantSamplePeriodPoints
    {
        public Int16[] Min { get; set; }
        public Int16[] Avg { get; set; }
        public Int16[] Max { get; set; }
        public Int64[] RawPointCounts { get; set; }
        /// <summary>
        /// Not filled in by ShortDataConstantSamplePeriodReduction.GetPointsStructure.
        /// </summary>
        public Int16 ValueRangeMin { get; set; }
        public Int16 ValueRangeMax { get; set; }
        public Int64[] XLongValues { get; set; }
        public Int32 StartIndex { get; set; }
        /// <summary>
        /// Counts buckets, so ReductionSpanTime is Length * Period.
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
        /// Measured from StartTime, so index is an absolute array position. With StartTime 1.0 and
        /// Period 0.25, index 8 gives 3.0.
        /// </summary>
        public Double GetTimeAtIndex(Int32 index) { return StartTime + Period * index; }
    }

}
