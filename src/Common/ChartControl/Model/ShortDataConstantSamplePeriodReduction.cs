namespace Keysight.BenchVue.Common.ChartControl.Model
{
    using System;
    using System.Diagnostics.Contracts;

    /// <summary>
    /// Int16 version of the double reduction, with no store mode. A factor below 1 throws, and a
    /// factor of exactly 1 gives one bucket per sample.
    /// </summary>
    public class ShortDataConstantSamplePeriodReduction
    {
        public Int32 Length;

        /// <summary>
        /// Minimum level of reduced data (length equals pixel horizontal resolution of chart)
        /// </summary>
        public Int16[] MinReducedData { get; set; }
        /// <summary>
        /// Average level of reduced data (length equals pixel horizontal resolution of chart)
        /// </summary>
        public Int16[] AvgReducedData { get; set; }
        /// <summary>
        /// Maximum level of reduced data (length equals pixel horizontal resolution of chart)
        /// </summary>
        public Int16[] MaxReducedData { get; set; }
        public Int64[] RawPointCounts { get; set; }
        /// <summary>
        /// Count contains the total number of valid data points that are present in the reduction.
        /// This does not include the trailing partial point (if present).
        /// </summary>
        public Int32 Count { get; set; }
        /// <summary>
        /// Number of input data points that contribute to each reduced data point (= 100 / pixel horizontal resolution)
        /// </summary>
        public Double ReductionFactor { get; set; }
        /// <summary>
        /// Time between output data points
        /// </summary>
        public Double Period { get; set; }
        /// <summary>
        /// Time at the exact beginning of the data record
        /// </summary>
        public Double StartTime;
        /// <summary>
        /// Number of points added so far
        /// </summary>
        public Int32 InputOffset { get; set; }
        public Int64 TotalInputOffset;
        private Int32 CompleteReductionBucketCount;
        /// <summary>
        /// Indicates that the data contains at least one more sample than the CompleteReductionBucketCount
        /// </summary>
        private Boolean HasIncompletePoint;
        /// <summary>
        /// Samples already folded into the open bucket by earlier calls. They are subtracted so
        /// they are not reported as consumed twice.
        /// </summary>
        private Int64 LastReductionIndexTotalPoints;
        private Boolean LastReductionIndexInvalidValuePresentInReductionIndex;
        /// <summary>
        /// For RealTime, OverallStartTime and StartTime are equal.  For Acquisition, StartTime is the
        /// true time of the start of the record and OverallStartTime is the (possibly longer) period
        /// for the entire chart at the same horizontal scale.
        /// </summary>
        public Double OverallStartTime;
        /// <summary>
        /// Sum of all the point times in all reductions in ReducedData, so the entire time span
        /// of all the values in ReducedData.
        /// </summary>
        public Double OverallSpanTime;

        /// <summary>
        /// Same sizing as the double reduction, but a factor below 1 throws instead of switching to
        /// a store. For example, 1000 samples at 0.25 with factor 4 give Length 250, Period 1.0 and
        /// ReductionFactor 4.
        /// </summary>
        public void InitWithReductionFactor(double reductionFactor, Int64 rawDataCount, Double rawDataPeriod, Double dataStartTime, Double overallStartTime, Double overallSpanTime)
        {
            if (double.IsNaN(reductionFactor) || double.IsInfinity(reductionFactor))
            {
                throw new Exception("Unexpected reduction factor");
            }

            if (reductionFactor < 1)
            {
                throw new Exception("reductionFactor < 1");
            }

            // Use Ceiling to make sure the last, incomplete group of data gets included
            Length = (Int32)Math.Ceiling(1.0 * rawDataCount / reductionFactor);

            // Period is spread over the whole record, so the factor becomes rawDataCount / Length
            // and the last bucket is not left short.
            Period = rawDataCount * rawDataPeriod / Length;
            ReductionFactor = Period / rawDataPeriod;

            StartTime = dataStartTime;
            OverallStartTime = overallStartTime;
            OverallSpanTime = overallSpanTime;

            Initialize();
        }

        /// <summary>
        /// Period is kept as given, and the factor is Period / rawDataPeriod. For example, 0.75
        /// over 0.25 gives factor 3. Then 1000 samples give Length 334, and the last bucket holds
        /// one sample.
        /// </summary>
        public void InitWithReducedDataPeriod(Double reducedDataPeriod, Int64 rawDataCount, Double rawDataPeriod, Double dataStartTime, Double overallStartTime, Double overallSpanTime)
        {
            if (double.IsNaN(reducedDataPeriod) || double.IsInfinity(reducedDataPeriod))
            {
                throw new Exception("Unexpected min period");
            }

            Period = reducedDataPeriod;
            ReductionFactor = Period / rawDataPeriod;
            if (ReductionFactor < 1)
            {
                throw new Exception("reductionFactor < 1");
            }

            // Use Ceiling to make sure the last, incomplete group of data gets included
            Length = (Int32)Math.Ceiling(1.0 * rawDataCount / ReductionFactor);

            StartTime = dataStartTime;
            OverallStartTime = overallStartTime;
            OverallSpanTime = overallSpanTime;

            Initialize();
        }

        /// <summary>
        /// Allocates new empty arrays sized to Length. Arrays handed out earlier keep their data.
        /// </summary>
        public void Initialize()
        {
            MinReducedData = new Int16[Length];
            AvgReducedData = new Int16[Length];
            MaxReducedData = new Int16[Length];
            RawPointCounts = new Int64[Length];
            Count = 0;
            CompleteReductionBucketCount = 0;
            HasIncompletePoint = false;
            InputOffset = 0;
            TotalInputOffset = 0;

            LastReductionIndexTotalPoints = 0;
        }

        /// <summary>
        /// Same contract as the double Add. It returns the samples taken, drops samples whose
        /// bucket reaches Length, and carries an open bucket between calls through
        /// TotalInputOffset.
        /// </summary>
        public Int32 Add(Int16[] input, Int32 startIndex, Int32 length)
        {
            Contract.Requires(input != null);
            Contract.Requires(MinReducedData != null);
            Contract.Requires(AvgReducedData != null);
            Contract.Requires(MaxReducedData != null);
            Contract.Requires(RawPointCounts != null);
            Contract.Requires(length >= 0);
            Contract.Requires(startIndex >= 0);

            Int32 consumedInputCount = 0;
            Int64 lastReductionIndex;
            Int64 reductionIndex;
            Int16 avg = 0;
            Int16 max = 0;
            Int16 min = 0;
            Int16 value;
            Boolean invalidValueInThisReductionGroup = false;

            // Reduce them to there final position
            if (HasIncompletePoint == true)
            {
                // Insert new data here where the incomplete data was
                lastReductionIndex = CompleteReductionBucketCount;
            }
            else
            {
                // Start by inserting over the top of the last available reduction bucket
                lastReductionIndex = CompleteReductionBucketCount - 1;
            }

            var countRawPoints = 0L;
            if (length > 0)
            {
                // Handle the first data point here...don't need to run comparisons against initialized values for max and min
                max = min = avg = (Int16)0.0;

                for (var arrayIndex = startIndex; arrayIndex < (startIndex + length); arrayIndex++)
                {
                    value = input[arrayIndex];
                    // Detect if at the last valid point
                    reductionIndex = GetReductionIndex(arrayIndex - startIndex + TotalInputOffset);
                    if (reductionIndex > lastReductionIndex)
                    {
                        avg = value;
                        countRawPoints = 1;
                        // Start values chosen so the first sample replaces both min and max.
                        min = Int16.MaxValue;
                        max = Int16.MinValue;
                        lastReductionIndex = reductionIndex;
                        invalidValueInThisReductionGroup = false;

                        LastReductionIndexTotalPoints = 0;
                    }
                    else
                    {
                        // Only the first sample of a call can continue the bucket left open by the
                        // last call. It reloads that bucket's stored values and count.
                        if (arrayIndex == startIndex)
                        {
                            // At last incomplete reduction point, so load existing data
                            countRawPoints = LastReductionIndexTotalPoints;
                            invalidValueInThisReductionGroup =
                                LastReductionIndexInvalidValuePresentInReductionIndex;

                            min = MinReducedData[lastReductionIndex];
                            avg = AvgReducedData[lastReductionIndex];
                            max = MaxReducedData[lastReductionIndex];
                        }
                        countRawPoints++;
                        // The mean is computed in Int64 because countRawPoints is Int64, so avg *
                        // (count - 1) cannot overflow Int16. Integer division truncates, and the
                        // rounding repeats with every sample. For example, an average of 3 over 1
                        // sample plus a 4 gives 7 / 2 = 3.
                        if (invalidValueInThisReductionGroup == false)
                            avg = (Int16)((avg * (countRawPoints - 1) + value) / countRawPoints);
                    }

                    if (invalidValueInThisReductionGroup == false)
                    {
                        // Add new reduction value to existing reduction
                        if (value < min)
                            min = value;
                        if (value > max)
                            max = value;
                    }

                    // Looks one sample ahead. The bucket is written when the next sample opens a
                    // new bucket or at the last input sample.
                    reductionIndex = GetReductionIndex(arrayIndex - startIndex + 1 + TotalInputOffset);
                    if ((reductionIndex > lastReductionIndex) || (arrayIndex + 1 == (startIndex + length)))
                    {
                        // Buckets at or beyond Length are neither written nor counted as consumed.
                        if (lastReductionIndex < Length)
                        {
                            // Count rises the first time a bucket is written, so it includes an
                            // open trailing bucket.
                            if (HasIncompletePoint == false)
                                Count++;
                            HasIncompletePoint = true;

                            MinReducedData[lastReductionIndex] = min;
                            AvgReducedData[lastReductionIndex] = avg;
                            MaxReducedData[lastReductionIndex] = max;
                            RawPointCounts[lastReductionIndex] = countRawPoints;

                            // Count the number of input points used...subtract off any leftover points since they are being reduced again in the next block of input data
                            consumedInputCount += (Int32)(countRawPoints - LastReductionIndexTotalPoints);
                            if (LastReductionIndexTotalPoints > 0)
                                LastReductionIndexTotalPoints = 0;

                            if (reductionIndex > lastReductionIndex)
                            {
                                // New reduction value has been added, remember that this is no longer a partial value
                                HasIncompletePoint = false;
                                CompleteReductionBucketCount++;
                            }
                            else
                            {
                                // The carry-over is kept only when the bucket stays open, so the
                                // next call resumes its count.
                                if (arrayIndex + 1 == (startIndex + length))
                                {
                                    // At the last available input value and there is no total record for this reduction
                                    LastReductionIndexTotalPoints = countRawPoints;
                                    LastReductionIndexInvalidValuePresentInReductionIndex =
                                        invalidValueInThisReductionGroup;
                                }
                            }
                        }
                    }
                }
            }

            // Offsets advance only by samples taken, keeping bucket indices aligned for the next
            // call.
            InputOffset += consumedInputCount;
            TotalInputOffset += consumedInputCount;

            return consumedInputCount;
        }

        /// <summary>
        /// Reduces min, average and max input. avgInput is always read. A null minInput or maxInput
        /// falls back to it, and a null rawPointCounts counts each entry as one raw sample.
        /// </summary>
        public Int32 AddMinAvgMax(Int16[] minInput, Int16[] avgInput, Int16[] maxInput, Int64[] rawPointCounts, Int32 startIndex, Int32 length)
        {
            var consumedInputCount = 0;
            Int64 lastReductionIndex;
            Int64 reductionIndex;
            Int16 avg = 0;
            Int16 max = 0;
            Int16 min = 0;
            Int16 value = 0;
            var invalidValueInThisReductionGroup = false;

            // Reduce them to there final position
            if (HasIncompletePoint == true)
            {
                // Insert new data here where the incomplete data was
                lastReductionIndex = CompleteReductionBucketCount;
            }
            else
            {
                // Start by inserting over the top of the last available reduction bucket
                lastReductionIndex = CompleteReductionBucketCount - 1;
            }

            var countRawPoints = 0L;
            if (length > 0)
            {
                // Handle the first data point here...don't need to run comparisons against initialized values for max and min
                max = min = avg = (Int16)0.0;

                for (var arrayIndex = startIndex; arrayIndex < (startIndex + length); arrayIndex++)
                {
                    Int16 valueMin = (minInput != null) ? minInput[arrayIndex] : avgInput[arrayIndex];
                    value = avgInput[arrayIndex];
                    Int16 valueMax = (maxInput != null) ? maxInput[arrayIndex] : avgInput[arrayIndex];

                    // Detect if at the last valid point
                    reductionIndex = GetReductionIndex(arrayIndex - startIndex + TotalInputOffset);
                    if (reductionIndex > lastReductionIndex)
                    {
                        avg = value;
                        countRawPoints = 1;
                        min = Int16.MaxValue;
                        max = Int16.MinValue;
                        lastReductionIndex = reductionIndex;
                        invalidValueInThisReductionGroup = false;

                        LastReductionIndexTotalPoints = 0;
                    }
                    else
                    {
                        if (arrayIndex == startIndex)
                        {
                            // At last incomplete reduction point, so load existing data
                            countRawPoints = LastReductionIndexTotalPoints;
                            invalidValueInThisReductionGroup = LastReductionIndexInvalidValuePresentInReductionIndex;

                            min = MinReducedData[lastReductionIndex];
                            avg = AvgReducedData[lastReductionIndex];
                            max = MaxReducedData[lastReductionIndex];
                        }
                        countRawPoints++;
                        if (invalidValueInThisReductionGroup == false)
                            avg = (Int16)((avg * (countRawPoints - 1) + value) / countRawPoints);
                    }

                    if (invalidValueInThisReductionGroup == false)
                    {

                        // Add new reduction value to existing reduction
                        if (valueMin < min)
                            min = valueMin;
                        if (valueMax > max)
                            max = valueMax;
                        if (lastReductionIndex < Length)
                        {
                            // Raw counts are summed into the bucket as entries arrive, which
                            // relies on Initialize having zeroed the array.
                            if (rawPointCounts != null)
                                RawPointCounts[lastReductionIndex] += rawPointCounts[arrayIndex];
                            else
                                RawPointCounts[lastReductionIndex] += 1;
                        }
                    }

                    reductionIndex = GetReductionIndex(arrayIndex - startIndex + 1 + TotalInputOffset);
                    if ((reductionIndex > lastReductionIndex) || (arrayIndex + 1 == (startIndex + length)))
                    {
                        if (lastReductionIndex < Length)
                        {
                            if (HasIncompletePoint == false)
                                Count++;
                            HasIncompletePoint = true;

                            MinReducedData[lastReductionIndex] = min;
                            AvgReducedData[lastReductionIndex] = avg;
                            MaxReducedData[lastReductionIndex] = max;

                            // Count the number of input points used...subtract off any leftover points since they are being reduced again in the next block of input data
                            consumedInputCount += (Int32)(countRawPoints - LastReductionIndexTotalPoints);
                            if (LastReductionIndexTotalPoints > 0)
                                LastReductionIndexTotalPoints = 0;

                            if (arrayIndex + 1 == (startIndex + length))
                            {
                                // At the last available input value and there is no total record for this reduction
                                LastReductionIndexTotalPoints = countRawPoints;
                                LastReductionIndexInvalidValuePresentInReductionIndex = invalidValueInThisReductionGroup;
                            }

                            if (reductionIndex > lastReductionIndex)
                            {
                                // New reduction value has been added, remember that this is no longer a partial value
                                HasIncompletePoint = false;
                                CompleteReductionBucketCount++;
                            }
                        }
                    }
                }
            }

            InputOffset += consumedInputCount;
            TotalInputOffset += consumedInputCount;

            return consumedInputCount;
        }

        /// <summary>
        /// floor(dataIndex / ReductionFactor) for the non-negative indices used. With factor 3,
        /// indices 0 to 2 map to bucket 0.
        /// </summary>
        private Int64 GetReductionIndex(Int64 dataIndex)
        {
            return (Int64)(dataIndex / ReductionFactor);
        }

        public Double GetTimeAtIndex(Int32 index) { return StartTime + index * Period; }
        /// <summary>
        /// The arrays are shared, not copied, so later Add calls change what the returned object
        /// shows. Its Length stays at the Count of this call.
        /// </summary>
        public ShortDataConstantSamplePeriodPoints GetPointsStructure()
        {
            return new ShortDataConstantSamplePeriodPoints
            {
                Min = MinReducedData,
                Avg = AvgReducedData,
                Max = MaxReducedData,
                RawPointCounts = RawPointCounts,
                StartIndex = 0, // The internal _minReducedData array always starts at position 0: nothing assumes data has been removed from the start of this array
                Length = Count,
                Period = Period,
                StartTime = StartTime,
                OverallStartTime = OverallStartTime,
                OverallSpanTime = OverallSpanTime
            };
        }
    }
}
