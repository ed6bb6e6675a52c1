using System;
using System.Collections.Generic;
using Keysight.BenchVue.Common.ChartControl;
using Keysight.BenchVue.Common.ChartControl.Model;
using Keysight.BenchVue.Common.TypeSystem;
using Xunit;

namespace Keysight.BenchVue.Tests
{
    public class ChartTests
    {
        private static DoubleDataConstantSamplePeriodReduction Reduction(double factor, int count)
        {
            var reduction = new DoubleDataConstantSamplePeriodReduction();
            reduction.InitWithReductionFactor(factor, count, 1.0, 10.0, 10.0, count);
            return reduction;
        }

        [Fact]
        public void ReductionKeepsMinAverageAndMaxOfEachBucket()
        {
            var reduction = Reduction(2, 6);

            Assert.Equal(6, reduction.Add(new[] { 1.0, 5.0, 2.0, 8.0, 3.0, 4.0 }, 0, 6));

            DoubleDataConstantSamplePeriodPoints points = reduction.GetPointsStructure();
            Assert.Equal(3, points.Length);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, points.Min);
            Assert.Equal(new[] { 3.0, 5.0, 3.5 }, points.Avg);
            Assert.Equal(new[] { 5.0, 8.0, 4.0 }, points.Max);
            Assert.Equal(12.0, points.GetTimeAtIndex(1));
        }

        [Fact]
        public void ReductionContinuesABucketAcrossCalls()
        {
            var reduction = Reduction(2, 4);

            reduction.Add(new[] { 1.0, 5.0, 2.0 }, 0, 3);
            reduction.Add(new[] { 8.0 }, 0, 1);

            Assert.Equal(new[] { 1.0, 2.0 }, reduction.MinReducedData);
            Assert.Equal(new[] { 5.0, 8.0 }, reduction.MaxReducedData);
        }

        [Fact]
        public void ReductionMarksABucketWithAnOverloadReadingAsInvalid()
        {
            var reduction = Reduction(2, 4);

            reduction.Add(new[] { 1.0, 9.9e37, 2.0, 3.0 }, 0, 4);

            Assert.Equal(double.PositiveInfinity, reduction.MinReducedData[0]);
            Assert.Equal(double.PositiveInfinity, reduction.MaxReducedData[0]);
            Assert.Equal(2.0, reduction.MinReducedData[1]);
            Assert.False(ChartUtilities.IsValidMeasurement(reduction.AvgReducedData[0]));
        }

        [Fact]
        public void VisibleSamplesOfConstantPeriodDataReachOneBeyondEachEdge()
        {
            // Samples 5..14 of the data, the first at time 2.0, one every 0.5 s; view 3.1 .. 4.1.
            Assert.True(ChartUtilities.IsTimeSpanWithinDataBounds(false, 3.1, 1.0, 5, 10, 0.5, 2.0,
                out int startIndex, out int count, out double firstSampleTime));
            Assert.Equal(7, startIndex);
            Assert.Equal(4, count);
            Assert.Equal(3.0, firstSampleTime);

            Assert.False(ChartUtilities.IsTimeSpanWithinDataBounds(false, 100, 1.0, 5, 10, 0.5, 2.0, out _, out _, out _));
        }

        [Fact]
        public void NumbersAreWrittenWithPrefixAndUnitAndReadBack()
        {
            string text = FormatUtilities.FormatNumber(0.0015, 3, false, "V", true, true);

            Assert.Equal("1.5 mV", text);
            Assert.Equal(0.0015, FormatUtilities.DeformatNumber(text), 12);
            Assert.Equal("2.50 kHz", FormatUtilities.FormatNumber(2500, 2, true, "Hz", true, true, true));
            Assert.Equal("1234.568", FormatUtilities.FormatNumberMaxDigits(1234.5678, 7, 12, false, "", false, true, null));
        }

        [Fact]
        public void SpecialMeasurementValuesShowTheirText()
        {
            var special = new List<MeasurmentSpecialValueDouble> { new MeasurmentSpecialValueDouble(9.9e37, "Overload") };

            Assert.Equal("Overload", FormatUtilities.FormatNumber(9.9e37, 3, false, "V", true, true, false, special));
        }

        [Fact]
        public void TextWithoutANumberIsRejected()
        {
            Assert.Throws<FormatException>(() => FormatUtilities.DeformatNumber("volts"));
        }
    }
}
