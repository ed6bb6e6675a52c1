/*
 * Unit tests for the chart control: the constant-sample-period reduction that folds samples into
 * min, average and max buckets, the scale view model's label, equality and custom formatter, and
 * the chart string table checked against its designer file. Each reduction test builds a fresh
 * reduction through the helper, feeds it values and reads the reduced arrays back.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Keysight.BenchVue.Common.ChartControl;
using Keysight.BenchVue.Common.ChartControl.Model;
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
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

            // Add returns 6, the count of values taken; with factor 2 the pairs (1,5), (2,8) and
            // (3,4) give minima 1, 2, 3, averages 3, 5, 3.5 and maxima 5, 8, 4.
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

            // The trailing 2 is left in an open bucket, and the 8 from the next call completes it,
            // so the second bucket is (2,8) and not a lone 2.
            reduction.Add(new[] { 1.0, 5.0, 2.0 }, 0, 3);
            reduction.Add(new[] { 8.0 }, 0, 1);

            Assert.Equal(new[] { 1.0, 2.0 }, reduction.MinReducedData);
            Assert.Equal(new[] { 5.0, 8.0 }, reduction.MaxReducedData);
        }

        [Fact]
        public void ReductionMarksABucketWithAnOverloadReadingAsInvalid()
        {
            var reduction = Reduction(2, 4);

            // The 9.9e37 reading lands in the first bucket (1, 9.9e37), which then reads positive
            // infinity in min, average and max, while the second bucket (2,3) stays ordinary.
            reduction.Add(new[] { 1.0, 9.9e37, 2.0, 3.0 }, 0, 4);

            Assert.Equal(double.PositiveInfinity, reduction.MinReducedData[0]);
            Assert.Equal(double.PositiveInfinity, reduction.MaxReducedData[0]);
            Assert.Equal(2.0, reduction.MinReducedData[1]);
            Assert.Equal(double.PositiveInfinity, reduction.AvgReducedData[0]);
        }

        [Fact]
        public void PeakToPeakReductionKeepsEachBucketsMinAndMax()
        {
            var reduction = Reduction(2, 4);

            // Peak-to-peak input comes as min/max pairs, so at factor 2 a bucket spans four
            // values: 1,3,2,6 gives min 1 and max 6, and 0,4,5,7 gives min 0 and max 7.
            reduction.AddPeakToPeak(new[] { 1.0, 3.0, 2.0, 6.0, 0.0, 4.0, 5.0, 7.0 }, null, 0, 8);

            Assert.Equal(new[] { 1.0, 0.0 }, reduction.MinReducedData);
            Assert.Equal(new[] { 6.0, 7.0 }, reduction.MaxReducedData);
        }

        [Fact]
        public void PeakToPeakStoreKeepsOnePairPerBucketFromTheStartIndex()
        {
            var reduction = Reduction(1, 2);

            // Reading starts at index 2, so both 9s are skipped; the four values counted from
            // there form the pairs (1,3) and (2,6), one bucket each at factor 1.
            reduction.AddPeakToPeak(new[] { 9.0, 9.0, 1.0, 3.0, 2.0, 6.0 }, null, 2, 4);

            Assert.Equal(2, reduction.Count);
            Assert.Equal(new[] { 1.0, 2.0 }, reduction.MinReducedData);
            Assert.Equal(new[] { 3.0, 6.0 }, reduction.MaxReducedData);
        }

        [Fact]
        public void ReductionInitializedAgainAfterAStoreReducesAgain()
        {
            var reduction = Reduction(1, 4);
            // Re-initialising a factor-1 reduction with factor 2 must take effect, so four values
            // give two minima and not four.
            reduction.InitWithReductionFactor(2, 4, 1.0, 10.0, 10.0, 4);
            reduction.Add(new[] { 1.0, 5.0, 2.0, 8.0 }, 0, 4);
            Assert.Equal(new[] { 1.0, 2.0 }, reduction.MinReducedData);

            reduction = Reduction(1, 4);
            // A reduced period of 2.0 over four samples halves them to a Length of 2, as factor 2
            // does.
            reduction.InitWithReducedDataPeriod(2.0, 4, 1.0, 10.0, 10.0, 4);
            Assert.Equal(2, reduction.Length);
        }

        [Fact]
        public void ScaleLabelFollowsItsValueAndUnit()
        {
            var scale = new ScaleViewModel(0.002, "V");
            Assert.Equal("2 mV /", scale.Label);

            // Setting Value rebuilds the label: 0.002 is shown as 2 with the m prefix, 5000 as 5
            // with the k prefix.
            scale.Value = 5000;
            Assert.Equal("5 kV /", scale.Label);
        }

        [Fact]
        public void CustomScaleFormatterReplacesTheDefaultLabel()
        {
            var scale = new ScaleViewModel(10, "s", (value, unit) => value + " " + unit + " per div");

            Assert.Equal("10 s per div", scale.Label);
        }

        [Fact]
        public void EqualScalesAreKeptOnceInAHashSet()
        {
            // Scales with equal value and unit compare equal and hash alike, so the set holds one.
            var scales = new System.Collections.Generic.HashSet<ScaleViewModel> { new ScaleViewModel(0.5, "V"), new ScaleViewModel(0.5, "V") };

            Assert.Single(scales);
        }

        [Fact]
        public void ChartStringTableHoldsTheTextsItsDesignerDocuments()
        {
            // The designer file is found from this source file's compile-time path, so the source
            // tree must exist where the tests run.
            string designer = File.ReadAllText(Path.Combine(Path.GetDirectoryName(SourceFile()), "../src/Common/ChartControl/Resources/Strings/Strings.Designer.cs"));
            // Each match captures a documented text from its "similar to" line and the name of the
            // string property declared under it.
            MatchCollection documented = Regex.Matches(designer, @"similar to (.*)\.\r?\n\s*/// </summary>\s*internal static string (\w+)");

            Assert.NotEmpty(documented);
            foreach (Match text in documented)
                Assert.Equal(text.Groups[1].Value, CommonUIStringProvider.Instance.AppStringProvider.GetString(text.Groups[2].Value));
        }

        private static string SourceFile([CallerFilePath] string path = "") => path;
    }
}
