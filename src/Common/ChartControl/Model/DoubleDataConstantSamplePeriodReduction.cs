namespace Keysight.BenchVue.Common.ChartControl.Model
{
    using System;
    using System.Diagnostics.Contracts;

    /// <summary>
    /// Reduces evenly spaced double samples into buckets, each holding a min, an average, a max and
    /// a raw sample count. Data can arrive over several Add calls. The last bucket of one call may
    /// stay open, and the next call completes it. With a factor of 1 or less this becomes a store
    /// that keeps every sample in its own bucket.
    /// </summary>
    public class DoubleDataConstantSamplePeriodReduction
    {
        /// <summary>
        /// Minimum level of reduced data (length equals pixel horizontal resolution of chart)
        /// </summary>
        public Double[] MinReducedData { get; set; }
        /// <summary>
        /// Average level of reduced data (length equals pixel horizontal resolution of chart)
        /// </summary>
        public Double[] AvgReducedData { get; set; }
        public Int64[] RawPointCounts { get; set; }
        /// <summary>
        /// Maximum level of reduced data (length equals pixel horizontal resolution of chart)
        /// </summary>
        public Double[] MaxReducedData { get; set; }
        /// <summary>
        /// Number of buckets allocated. The Init methods set it before Initialize sizes the arrays
        /// to it. Samples whose bucket index reaches Length are dropped.
        /// </summary>
        public Int32 Length;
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
        /// <summary>
        /// Input position of the next sample, counted across all calls. GetReductionIndex adds it
        /// so that bucket boundaries carry on from one call to the next. It does not move in store
        /// mode.
        /// </summary>
        public Int64 TotalInputOffset;
        /// <summary>
        /// Buckets that are closed. An open bucket, if there is one, sits at this index.
        /// </summary>
        private Int32 CompleteReductionBucketCount;
        /// <summary>
        /// Indicates that the data contains at least one more sample than the CompleteReductionBucketCount
        /// </summary>
        private Boolean HasIncompletePoint;
        /// <summary>
        /// Samples that earlier calls already folded into the open bucket. The next call resumes
        /// its count from here and does not report them as consumed twice.
        /// </summary>
        private Int64 LastReductionIndexTotalPoints;
        /// <summary>
        /// Carries the open bucket's invalid mark into the next call, so later samples stay out of
        /// its min, max and average.
        /// </summary>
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
        /// Indicates that this is a store only reduction: reduces min, avg and max data
        /// </summary>
        public bool IsStore { get; private set; }

        /// <summary>
        /// Indicates that a separate average is also being reduced and stored
        /// </summary>
        public bool HasAverage;

        /// <summary>
        /// Sizes the buckets from a wanted number of input samples per bucket. Length =
        /// ceil(rawDataCount / factor). Period is then spread over the whole record so every bucket
        /// covers the same time. For example, 1000 samples at 0.001 with factor 3 give Length 334,
        /// Period about 0.002994 and an effective ReductionFactor of about 2.994.
        /// </summary>
        public void InitWithReductionFactor(double reductionFactor, Int64 rawDataCount, Double rawDataPeriod, Double dataStartTime, Double overallStartTime, Double overallSpanTime)
        {
            // Rejected up front because the Length computed below would be meaningless.
            if (double.IsNaN(reductionFactor) || double.IsInfinity(reductionFactor))
            {
                throw new Exception("Unexpected reduction factor");
            }

            // A factor of 1 or less would make buckets shorter than one sample. Each Init sets
            // IsStore afresh, so a later Init with a larger factor reduces again.
            // Use a store here so calling users can still treat this as a reduction
            // with a reductionFactor of 1
            IsStore = reductionFactor <= 1;

            if (IsStore == false)
            {
                // Use Ceiling to make sure the last, incomplete group of data gets included
                Length = (Int32)Math.Ceiling(1.0 * rawDataCount / reductionFactor);
                // Recomputing Period from Length makes the factor exactly rawDataCount / Length,
                // so the buckets tile the record and the last one is not left short. Length is an
                // Int32, so rawDataCount must fit in one.
                Period = rawDataCount * rawDataPeriod / Length;
                ReductionFactor = Period / rawDataPeriod;
            }
            else
            {
                // Store mode keeps one bucket per input sample at the input period, as if the
                // factor were 1.
                Length = (Int32)rawDataCount;
                Period = rawDataPeriod;
                ReductionFactor = 1;
            }

            StartTime = dataStartTime;
            OverallStartTime = overallStartTime;
            OverallSpanTime = overallSpanTime;

            // Initialize discards any data held and allocates empty arrays of the new Length.
            Initialize();
        }

        /// <summary>
        /// Sizes the buckets from a wanted bucket period instead. The factor is Period /
        /// rawDataPeriod, and Period is kept as given, so the last bucket can hold fewer samples
        /// than the others. For example, 0.625 over 0.25 gives factor 2.5, and 1000 samples give
        /// Length 400.
        /// </summary>
        public void InitWithReducedDataPeriod(Double reducedDataPeriod, Int64 rawDataCount, Double rawDataPeriod, Double dataStartTime, Double overallStartTime, Double overallSpanTime)
        {
            if (double.IsNaN(reducedDataPeriod) || double.IsInfinity(reducedDataPeriod))
            {
                throw new Exception("Unexpected min period");
            }

            Period = reducedDataPeriod;
            ReductionFactor = Period / rawDataPeriod;
            // A bucket period no longer than the input period falls back to store mode. Period is
            // then reset to rawDataPeriod.
            // Use a store here so calling users can still treat this as a reduction
            // with a reductionFactor of 1
            IsStore = ReductionFactor <= 1;

            if (IsStore == false)
            {
                // Use Ceiling to make sure the last, incomplete group of data gets included
                Length = (Int32)Math.Ceiling(1.0 * rawDataCount / ReductionFactor);
            }
            else
            {
                Length = (Int32)rawDataCount;
                Period = rawDataPeriod;
                ReductionFactor = 1;
            }

            StartTime = dataStartTime;
            OverallStartTime = overallStartTime;
            OverallSpanTime = overallSpanTime;

            Initialize();
        }

        /// <summary>
        /// Resets to empty, with buffers sized to Length. HasAverage is always switched on here, so
        /// the Avg branches in the Add methods run after any Init. IsStore keeps its value. Arrays
        /// handed out earlier by GetPointsStructure keep their old data, because new arrays are
        /// allocated rather than cleared.
        /// </summary>
        public void Initialize()
        {
            HasAverage = true;

            MinReducedData = new double[Length];
            AvgReducedData = new double[Length];
            MaxReducedData = new double[Length];
            RawPointCounts = new Int64[Length];
            Count = 0;
            CompleteReductionBucketCount = 0;
            HasIncompletePoint = false;
            InputOffset = 0;
            TotalInputOffset = 0;

            LastReductionIndexTotalPoints = 0;
        }

        /// <summary>
        /// Adds input[startIndex .. startIndex + length) and returns how many samples were taken.
        /// The next call must start with the sample after those taken, because bucket positions
        /// follow TotalInputOffset and not startIndex. Samples whose bucket would be at or beyond
        /// Length are not taken, so the return value can be less than length. A zero length returns
        /// zero and changes no bucket.
        /// </summary>
        public Int32 Add(Double[] input, Int32 startIndex, Int32 length)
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
            double avg = 0.0;
            double max = 0.0;
            double min = 0.0;
            double value;
            Boolean invalidValueInThisReductionGroup = false;

            if (IsStore)
            {
                // All input data is kept in this case
                Int64 destinationStart = CompleteReductionBucketCount;
                // Store mode writes straight after the buckets already held. Array.Copy throws if
                // more samples arrive than Length leaves room for.
                Array.Copy(input, startIndex, MinReducedData, destinationStart, length);
                Array.Copy(input, startIndex, AvgReducedData, destinationStart, length);
                Array.Copy(input, startIndex, MaxReducedData, destinationStart, length);
                for (Int32 i = (Int32)destinationStart; i < destinationStart + length; i++)
                {
                    RawPointCounts[i] = 1;
                }

                // Account for using all the input samples
                CompleteReductionBucketCount += length;
                // In store mode every bucket is complete, so Count equals the number of samples
                // held.
                Count = CompleteReductionBucketCount;

                // Account for all the input samples used
                consumedInputCount = length;
            }
            else
            {
                // Reduce them to there final position
                if (HasIncompletePoint == true)
                {
                    // Insert new data here where the incomplete data was
                    lastReductionIndex = CompleteReductionBucketCount;
                }
                else
                {
                    // Start by inserting over the top of the last available reduction bucket
                    // This will only occur once at the very beginning of processing when no points
                    // are present and CompleteReductionBucketCount == 0
                    lastReductionIndex = CompleteReductionBucketCount - 1;
                }

                // Counts samples in the bucket being built, including any carried over from an
                // earlier call.
                var countRawPoints = 0L;
                if (length > 0)
                {
                    // Handle the first data point here...don't need to run comparisons against initialized values for max and min
                    max = min = avg = 0.0;

                    for (var arrayIndex = startIndex; arrayIndex < (startIndex + length); arrayIndex++)
                    {
                        value = input[arrayIndex];
                        // Detect if at the last valid point
                        reductionIndex = GetReductionIndex(arrayIndex - startIndex + TotalInputOffset);
                        // A sample whose bucket index is above lastReductionIndex opens a new
                        // bucket. With factor 2.5, inputs 0, 1 and 2 map to bucket 0, inputs 3 and
                        // 4 to bucket 1, and input 5 to bucket 2.
                        if (reductionIndex > lastReductionIndex)
                        {
                            avg = value;
                            countRawPoints = 1;
                            // Min starts at Double.MaxValue and max at Double.MinValue, so the
                            // comparisons below replace both with the first sample.
                            // Double.MinValue is the most negative double, not the smallest
                            // positive one.
                            min = Double.MaxValue;
                            max = Double.MinValue;
                            lastReductionIndex = reductionIndex;
                            invalidValueInThisReductionGroup = false;

                            LastReductionIndexTotalPoints = 0;
                        }
                        else
                        {
                            // Only the first sample of a call can continue a bucket written by an
                            // earlier call. It reloads that bucket's min, average, max, count and
                            // invalid mark before folding in.
                            if (arrayIndex == startIndex)
                            {
                                // At last incomplete reduction point, so load existing data
                                countRawPoints = LastReductionIndexTotalPoints;
                                invalidValueInThisReductionGroup = LastReductionIndexInvalidValuePresentInReductionIndex;

                                min = MinReducedData[lastReductionIndex];
                                if (HasAverage)
                                    avg = AvgReducedData[lastReductionIndex];
                                max = MaxReducedData[lastReductionIndex];
                            }
                            countRawPoints++;
                            // Running mean over countRawPoints samples. For example, an average of
                            // 2 over 3 samples plus a 6 gives (2 * 3 + 6) / 4 = 3. Skipped once
                            // the bucket is invalid, so the Infinity mark stays.
                            if (HasAverage && (invalidValueInThisReductionGroup == false))
                                avg = (avg * (countRawPoints - 1) + value) / countRawPoints;
                        }

                        if (invalidValueInThisReductionGroup == false)
                        {
                            // An invalid reading marks the whole bucket. Min, max and average
                            // become +Infinity, and later samples in the same bucket leave them
                            // untouched. The mark clears when a new bucket opens.
                            if (ChartUtilities.IsValidMeasurement(value) == false)
                            {
                                // No processing should be done on any more data or any more data should be forced into the average
                                // Force the exception plot by setting average, min and max to infinity
                                invalidValueInThisReductionGroup = true;
                                min = max = avg = double.PositiveInfinity;
                            }

                            if (invalidValueInThisReductionGroup == false)
                            {
                                // Add new reduction value to existing reduction
                                if (value < min)
                                    min = value;
                                if (value > max)
                                    max = value;
                            }
                        }

                        // Looks one sample ahead. The bucket is written when the next sample would
                        // fall in a new bucket or when this is the last input sample, so an open
                        // bucket is stored at the end of every call.
                        reductionIndex = GetReductionIndex(arrayIndex - startIndex + 1 + TotalInputOffset);
                        if ((reductionIndex > lastReductionIndex) || (arrayIndex + 1 == (startIndex + length)))
                        {
                            // Buckets at or beyond Length are neither written nor counted as
                            // consumed.
                            if (lastReductionIndex < Length)
                            {
                                // Count rises the first time a bucket is written, so it includes
                                // an open trailing bucket. Later writes to the same bucket do not
                                // raise it again.
                                if (HasIncompletePoint == false)
                                    Count++;
                                HasIncompletePoint = true;

                                MinReducedData[lastReductionIndex] = min;
                                if (HasAverage)
                                    AvgReducedData[lastReductionIndex] = avg;
                                MaxReducedData[lastReductionIndex] = max;
                                RawPointCounts[lastReductionIndex] = countRawPoints;

                                // Count the number of input points used...subtract off any leftover points since they are being reduced again in the next block of input data
                                consumedInputCount += (Int32)(countRawPoints - LastReductionIndexTotalPoints);
                                // For example, 2 samples left in the open bucket by the last call
                                // plus 3 here give countRawPoints 5 and add 3 to
                                // consumedInputCount. Clearing the carry-over stops later buckets
                                // in this call from subtracting it again.
                                if (LastReductionIndexTotalPoints > 0)
                                    LastReductionIndexTotalPoints = 0;

                                // A closed bucket advances CompleteReductionBucketCount, so the
                                // next call starts a fresh bucket after it.
                                if (reductionIndex > lastReductionIndex)
                                {
                                    // New reduction value has been added, remember that this is no longer a partial value
                                    HasIncompletePoint = false;
                                    CompleteReductionBucketCount++;
                                }
                                else if (arrayIndex + 1 == (startIndex + length))
                                {
                                    // At the last available input value and there is no total record for this reduction
                                    LastReductionIndexTotalPoints = countRawPoints;
                                    // Saved so the next call resumes this bucket with the same
                                    // sample count and invalid mark.
                                    LastReductionIndexInvalidValuePresentInReductionIndex = invalidValueInThisReductionGroup;
                                }
                            }
                        }
                    }
                }

                // Both offsets advance only by the samples taken, so bucket indices in the next
                // call line up with them.
                InputOffset += consumedInputCount;
                TotalInputOffset += consumedInputCount;
            }

            return consumedInputCount;
        }

        /// <summary>
        /// Reduces data that is already in min, average and max form. minInput or maxInput may be
        /// null, and avgInput then stands in for it, so avgInput is required. rawPointCounts gives
        /// the raw samples behind each entry; when it is null, each entry counts as one. The return
        /// value and carry-over follow the same rules as Add.
        /// </summary>
        public Int32 AddMinAvgMax(Double[] minInput, Double[] avgInput, Double[] maxInput, Int64[] rawPointCounts, Int32 startIndex, Int32 length)
        {
            var consumedInputCount = 0;
            Int64 lastReductionIndex;
            Int64 reductionIndex;
            var avg = double.NaN;
            Double max;
            Double min;
            var value = double.NaN;
            var invalidValueInThisReductionGroup = false;

            if (IsStore)
            {
                // All input data is kept in this case
                var destinationStart = CompleteReductionBucketCount;
                Array.Copy(minInput, startIndex, MinReducedData, destinationStart, length);
                if (HasAverage)
                {
                    Array.Copy(avgInput, startIndex, AvgReducedData, destinationStart, length);
                }
                Array.Copy(maxInput, startIndex, MaxReducedData, destinationStart, length);
                // Raw counts are copied when given. Otherwise each stored entry stands for one
                // sample.
                if (rawPointCounts != null)
                {
                    Array.Copy(rawPointCounts, startIndex, RawPointCounts, destinationStart, length);
                }
                else
                {
                    for (var i = destinationStart; i < destinationStart + length; i++)
                    {
                        RawPointCounts[i] = 1;
                    }
                }

                // Account for using all the input samples
                CompleteReductionBucketCount += length;
                Count = CompleteReductionBucketCount;

                // Account for all the input samples used
                consumedInputCount = length;
            }
            else
            {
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
                    max = min = avg = 0.0;

                    for (var arrayIndex = startIndex; arrayIndex < startIndex + length; arrayIndex++)
                    {
                        // A null minInput or maxInput falls back to the average, so that bucket
                        // edge follows the average.
                        Double valueMin = minInput != null ? minInput[arrayIndex] : avgInput[arrayIndex];
                        if (HasAverage)
                        {
                            value = avgInput[arrayIndex];
                        }    
                        var valueMax = maxInput != null ? maxInput[arrayIndex] : avgInput[arrayIndex];

                        // Detect if at the last valid point
                        reductionIndex = GetReductionIndex(arrayIndex - startIndex + TotalInputOffset);
                        if (reductionIndex > lastReductionIndex)
                        {
                            if (HasAverage)
                            {
                                avg = value;
                            }
                            countRawPoints = 1;
                            min = Double.MaxValue;
                            max = Double.MinValue;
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
                                if (HasAverage)
                                {
                                    avg = AvgReducedData[lastReductionIndex];
                                }
                                max = MaxReducedData[lastReductionIndex];
                            }
                            countRawPoints++;

                            if (HasAverage && (invalidValueInThisReductionGroup == false))
                            {
                                avg = (avg * (countRawPoints - 1) + value) / countRawPoints;
                            }
                        }

                        if (invalidValueInThisReductionGroup == false)
                        {
                            // An invalid min, average or max marks the bucket, as in Add.
                            if (ChartUtilities.IsValidMeasurement(valueMin) == false || (HasAverage && ChartUtilities.IsValidMeasurement(value) == false) || ChartUtilities.IsValidMeasurement(valueMax) == false)
                            {
                                // No processing should be done on any more data or any more data should be forced into the average
                                invalidValueInThisReductionGroup = true;
                                min = max = avg = double.PositiveInfinity;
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
                                    // Raw counts are summed into the bucket as entries arrive,
                                    // which relies on Initialize having zeroed the array. Entries
                                    // that arrive after the bucket is marked invalid add nothing.
                                    // countRawPoints, by contrast, counts input entries and drives
                                    // the consumed count.
                                    RawPointCounts[lastReductionIndex] += (rawPointCounts != null)
                                        ? rawPointCounts[arrayIndex]
                                        : 1;
                                }
                            }
                        }

                        reductionIndex = GetReductionIndex(arrayIndex - startIndex + 1 + TotalInputOffset);
                        if (reductionIndex > lastReductionIndex || arrayIndex + 1 == startIndex + length)
                        {
                            if (lastReductionIndex < Length)
                            {
                                if (HasIncompletePoint == false)
                                    Count++;
                                HasIncompletePoint = true;

                                MinReducedData[lastReductionIndex] = min;
                                if (HasAverage)
                                {
                                    AvgReducedData[lastReductionIndex] = avg;
                                }
                                MaxReducedData[lastReductionIndex] = max;

                                // Count the number of input points used...subtract off any leftover points since they are being reduced again in the next block of input data
                                consumedInputCount += (Int32)(countRawPoints - LastReductionIndexTotalPoints);
                                if (LastReductionIndexTotalPoints > 0)
                                    LastReductionIndexTotalPoints = 0;

                                // Unlike Add, the carry-over is saved at the last input even when
                                // the bucket closes. It is cleared again when the next call opens
                                // a new bucket.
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
            }

            return consumedInputCount;
        }

        /// <summary>
        /// Reduces interleaved pairs: minMaxInput holds a min and then a max for each entry. length
        /// counts doubles, two per entry, and bucket positions use the pair index. For example,
        /// startIndex 0 and length 6 hold three pairs with pair indices 0, 1 and 2.
        /// </summary>
        public Int32 AddPeakToPeak(Double[] minMaxInput, Int64[] rawPointCounts, Int32 startIndex, Int32 length)
        {
            var consumedInputCount = 0;
            Int64 lastReductionIndex;
            Int64 reductionIndex;
            var avg = double.NaN;
            Double min;
            Double max;
            var value = double.NaN;
            var invalidValueInThisReductionGroup = false;

            if (IsStore)
            {
                // All input data is kept in this case
                var destinationStart = CompleteReductionBucketCount;
                for (var i = startIndex; i < startIndex + length; i += 2)
                {
                    MinReducedData[destinationStart + (i - startIndex) / 2] = minMaxInput[i];
                    MaxReducedData[destinationStart + (i - startIndex) / 2] = minMaxInput[i + 1];
                }
                if (rawPointCounts != null)
                {
                    Array.Copy(rawPointCounts, startIndex / 2, RawPointCounts, destinationStart, length / 2);
                }
                else
                {
                    for (var i = destinationStart; i < destinationStart + length / 2; i++)
                    {
                        RawPointCounts[i] = 1;
                    }
                }

                // Account for using all the input samples
                CompleteReductionBucketCount += length / 2;
                Count = CompleteReductionBucketCount;

                // Account for all the input samples used
                consumedInputCount = length;
            }
            else
            {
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
                    max = min = avg = 0.0;

                    for (var arrayIndex = startIndex; arrayIndex < startIndex + length; arrayIndex += 2)
                    {
                        Double valueMin = minMaxInput[arrayIndex];
                        Double valueMax = minMaxInput[arrayIndex+1];
                        value = (valueMin + valueMax) / 2;

                        // Detect if at the last valid point
                        reductionIndex = GetReductionIndex((arrayIndex - startIndex) / 2+ TotalInputOffset);
                        if (reductionIndex > lastReductionIndex)
                        {
                            if (HasAverage)
                            {
                                avg = value;
                            }
                            countRawPoints = 1;
                            min = Double.MaxValue;
                            max = Double.MinValue;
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
                                if (HasAverage)
                                {
                                    avg = AvgReducedData[lastReductionIndex];
                                }
                                max = MaxReducedData[lastReductionIndex];
                            }
                            countRawPoints++;

                            if (HasAverage && (invalidValueInThisReductionGroup == false))
                            {
                                avg = (avg * (countRawPoints - 1) + value) / countRawPoints;
                            }
                        }

                        if (invalidValueInThisReductionGroup == false)
                        {
                            if (ChartUtilities.IsValidMeasurement(valueMin) == false || (HasAverage && ChartUtilities.IsValidMeasurement(value) == false) || ChartUtilities.IsValidMeasurement(valueMax) == false)
                            {
                                // No processing should be done on any more data or any more data should be forced into the average
                                invalidValueInThisReductionGroup = true;
                                min = max = avg = double.PositiveInfinity;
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
                                    RawPointCounts[lastReductionIndex] += (rawPointCounts != null)
                                        ? rawPointCounts[arrayIndex / 2]
                                        : 1;
                                }
                            }
                        }

                        // Index of the next pair. The last pair is detected with arrayIndex + 2
                        // because each entry takes two slots.
                        reductionIndex = GetReductionIndex((arrayIndex - startIndex) / 2 + 1 + TotalInputOffset);
                        if (reductionIndex > lastReductionIndex || arrayIndex + 2 == startIndex + length)
                        {
                            if (lastReductionIndex < Length)
                            {
                                if (HasIncompletePoint == false)
                                    Count++;
                                HasIncompletePoint = true;

                                MinReducedData[lastReductionIndex] = min;
                                if (HasAverage)
                                {
                                    AvgReducedData[lastReductionIndex] = avg;
                                }
                                MaxReducedData[lastReductionIndex] = max;

                                // Count the number of input points used...subtract off any leftover points since they are being reduced again in the next block of input data
                                consumedInputCount += (Int32)(countRawPoints - LastReductionIndexTotalPoints);
                                if (LastReductionIndexTotalPoints > 0)
                                    LastReductionIndexTotalPoints = 0;

                                if (arrayIndex + 2 == (startIndex + length))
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
            }

            return consumedInputCount;
        }

        /// <summary>
        /// Bucket for an absolute input index: floor(dataIndex / ReductionFactor). The cast
        /// truncates toward zero, which is floor for the non-negative indices used here. With
        /// factor 2.994, index 2 maps to bucket 0 and index 3 to bucket 1.
        /// </summary>
        private Int64 GetReductionIndex(Int64 dataIndex)
        {
            return (Int64)(dataIndex / ReductionFactor);
        }

        /// <summary>
        /// Start time of a bucket index, measured from StartTime. With StartTime 0 and Period
        /// 0.0025, index 4 gives 0.01.
        /// </summary>
        public Double GetTimeAtIndex(Int32 index) { return StartTime + index * Period; }

        /// <summary>
        /// Packages the current buckets for drawing. The arrays are shared, not copied, so later
        /// Add calls change what the returned object shows, while its Length stays at the Count of
        /// this call. Avg is left null when HasAverage is off.
        /// </summary>
        public DoubleDataConstantSamplePeriodPoints GetPointsStructure()
        {
            var points = new DoubleDataConstantSamplePeriodPoints();

            points.Min = MinReducedData;
            if (HasAverage)
                points.Avg = AvgReducedData;
            points.Max = MaxReducedData;
            points.RawPointCounts = RawPointCounts;
            points.StartIndex = 0; // The internal _minReducedData array always starts at position 0: nothing assumes data has been removed from the start of this array
            points.Length = Count;
            points.Period = Period;
            points.StartTime = StartTime;
            points.OverallStartTime = OverallStartTime;
            points.OverallSpanTime = OverallSpanTime;
            return points;
        }
    }
}
