using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    // This function is designed to provide an easy to plot and quick to plot
    // version of the dep data. It analyzes the indep data to identify the
    // gross structure and returns a dep/indep data set that matches the
    // current content. When the view is zoomed, only data that is within
    // the viewport is returned. Within the viewport, it is assumed that
    // the data is plotted as a function of time. Thus, for each pixel
    // horizontally, all of the data is plotted vertically the maximum, 
    // minimum, and first index. Another optimization is that changes that 
    // are equivalent to less than a vertical pixel are not plotted.

    // The idea behind this algorithm is that any dep data collected in a
    // measurement will not take gross indep steps, however, a user may
    // collect data over a series of non-contiguous indep data sets, which
    // will cause gross steps over the length of the data set. If the indep
    // data is monotonically increasing and nearly equivalent over chunks
    // of dep data, the histogram function should be used to break the dep
    // data into appropriate chunks for the plotting function.
    [Obfuscation(Exclude=true, ApplyToMembers=false)]
    class getReducedDataForRectangularDisplay : Function
    {
        protected override int LeastNumParameters { get { return 3; } }
        protected override int MostNumParameters { get { return 6; } }
        public override bool CanCalculateIncrementally { get { return false; } }

        /// <summary>
        /// Summary of the samples falling in one horizontal pixel: the first, last, minimum and
        /// maximum values with their sample indices. The indices stay -1 when no sample fell in the
        /// bucket.
        /// </summary>
        [Serializable()]
        private struct bucket_data_double
        {
            public double first_val;
            public double last_val;
            public double max_val;
            public double min_val;
            public long first_index;
            public long last_index;
            public long max_index;
            public long min_index;
        }

        /// <summary>
        /// The same summary with integer values, so comparisons of long dep data stay exact.
        /// </summary>
        [Serializable()]
        private struct bucket_data_long
        {
            public long first_val;
            public long last_val;
            public long max_val;
            public long min_val;
            public long first_index;
            public long last_index;
            public long max_index;
            public long min_index;
        }

        /// <summary>
        /// p[0] is the dep data, p[1] indep units per horizontal pixel and p[2] dep units per
        /// vertical pixel. Optional p[3] and p[4] give the visible indep range, and optional p[5]
        /// the minimum bucket count. Only indep[0] is read. Dispatches on the element types of
        /// indep and dep, with int handled as long.
        /// </summary>
        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            // Note the non-linearity here. This function is designed for use inside.
            // the application rendering code. As such, it wants linear indices, but
            // rather than always trying to do a linear search, it first tries to do
            // a projection of the range onto the indep data set. This projection is
            // not linear because the indep data may not be evenly spaced in index,
            // so the projection is usually close to where the range occurs, but generally
            // requires a slight bit of correction. Normally, this projection happens 
            // quickly, however this particular function is often used on really long 
            // dep data arrays. Without the projection, the search would be too slow.
            IBVDataItemReadOnly indep_data = indep[0];
            IBVDataItemReadOnly dep_data = p[0];
            long start_index = 0;
            // Each search returns -1 when it finds no index, so the next, slower one is tried.
            // Without p[3] the walk starts at the first sample.
            if (p.Count() > 3)
            {
                start_index = getIndexOfDataNearestTo.proportionalSearchForClosestIndex(p[3], indep_data);
                if (start_index == -1)
                    start_index = getIndexOfDataNearestTo.binarySearchForClosestIndex(p[3], indep_data);
                if (start_index == -1)
                    start_index = getIndexOfDataNearestTo.linearSearchForClosestIndex(p[3], indep_data);
            }
            long stop_index = indep_data.NumElements - 1;
            if (p.Count() > 4)
            {
                stop_index = getIndexOfDataNearestTo.proportionalSearchForClosestIndex(p[4], indep_data);
                if (stop_index == -1)
                    stop_index = getIndexOfDataNearestTo.binarySearchForClosestIndex(p[4], indep_data);
                if (stop_index == -1)
                    stop_index = getIndexOfDataNearestTo.linearSearchForClosestIndex(p[4], indep_data);
            }

            // Both could be double or both could be integer...
            if (indep_data.TypeOfOneElement == typeof(long) || indep_data.TypeOfOneElement == typeof(int))
            {
                double horizontal_pixel_units = (double)p[1].GetItemAsDouble(0);
                double vertical_pixel_units = (double)p[2].GetItemAsDouble(0);
                long start_range = indep_data.GetItemAsLong(0);
                long end_range = indep_data.GetItemAsLong(indep_data.NumElements - 1);
                long min_points = 0;

                // The range bounds are read in the indep element type. Without them the range runs
                // from the first to the last indep value, which assumes ascending indep.
                if (p.Count() > 3)
                    start_range = p[3].GetItemAsLong(0);
                if (p.Count() > 4)
                    end_range = p[4].GetItemAsLong(0);
                if (p.Count() > 5)
                    min_points = p[5].GetItemAsLong(0);

                if (dep_data.TypeOfOneElement == typeof(long) || dep_data.TypeOfOneElement == typeof(int))
                    return get_reduced_data_for_rectangular_plot_long_long(indep_data, dep_data, horizontal_pixel_units, vertical_pixel_units, start_range, end_range, start_index, stop_index, min_points);
                else
                    return get_reduced_data_for_rectangular_plot_long_double(indep_data, dep_data, horizontal_pixel_units, vertical_pixel_units, start_range, end_range, start_index, stop_index, min_points);
            }
            else
            {
                double horizontal_pixel_units = (double)p[1].GetItemAsDouble(0);
                double vertical_pixel_units = (double)p[2].GetItemAsDouble(0);
                double start_range = indep_data.GetItemAsDouble(0);
                double end_range = indep_data.GetItemAsDouble(indep_data.NumElements - 1);
                long min_points = 0;

                if (p.Count() > 3)
                    start_range = p[3].GetItemAsDouble(0);
                if (p.Count() > 4)
                    end_range = p[4].GetItemAsDouble(0);
                if (p.Count() > 5)
                    min_points = p[5].GetItemAsLong(0);

                if (dep_data.TypeOfOneElement == typeof(long) || dep_data.TypeOfOneElement == typeof(int))
                    return get_reduced_data_for_rectangular_plot_double_long(indep_data, dep_data, horizontal_pixel_units, vertical_pixel_units, start_range, end_range, start_index, stop_index, min_points);
                else
                    return get_reduced_data_for_rectangular_plot_double_double(indep_data, dep_data, horizontal_pixel_units, vertical_pixel_units, start_range, end_range, start_index, stop_index, min_points);
            }
        }

        /// <summary>
        /// Integer indep and integer dep. Buckets the samples between start_range and end_range by
        /// horizontal pixel and returns the extreme points of each, as a new variable with dep and
        /// indep values aligned.
        /// </summary>
        private Atomic get_reduced_data_for_rectangular_plot_long_long(IBVDataItemReadOnly indep_data, IBVDataItemReadOnly dep_data,
                double horizontal_pixel_units, double vertical_pixel_units, long start_range, long end_range, long start_index, long stop_index, long min_points)
        {
            long num_buckets;

            // Below about half an indep unit per pixel, every integer indep value gets its own
            // bucket. Otherwise the range is divided by the exact width: range 0 to 1000 at 2.6
            // units per pixel gives 1 + 384 = 385 buckets.
            if (horizontal_pixel_units < 0.51)
                num_buckets = 1 + Math.Abs(end_range - start_range);
            else
                num_buckets = 1 + (long)Math.Abs((end_range - start_range) / horizontal_pixel_units);

            // The missing buckets are split across both ends, with the odd one on the end side.
            // Seven buckets with a minimum of 10 give delta 3, which moves start back one bucket
            // width and end forward two.
            if (num_buckets < min_points)
            {
                // For Dashboard plots, there will be one point per row in the dashboard plot table, but
                // the plots are very small, so we have extra room (the pixel count will be low). As we delete
                // plot traces, we'll want the remaining traces to not be redrawn, so having a fixed number
                // of points, even for really small plots will cause numeric instabilities, where as additional
                // traces get removed, traces that didn't change from previous calculations will change.
                long delta = min_points - num_buckets;
                start_range -= (long)(horizontal_pixel_units * (delta / 2));
                end_range += (long)(horizontal_pixel_units * ((delta / 2) + (delta % 2)));
                num_buckets = min_points;
            }

            long indep_data_length = indep_data.NumElements;
            // With at least as many buckets as samples, reducing cannot shorten the trace, so both
            // arrays are returned whole as clones and no buckets are built.
            if (num_buckets >= indep_data_length)
                return new VariableReference(new Variable((BVDataItem)((IBVBundleItemReadOnly)dep_data).Clone(), (BVDataItem)((IBVBundleItemReadOnly)indep_data).Clone()));

            long current_array_index = start_index;
            using (ISpoolableDataArray<bucket_data_long> buckets_array = SpoolableArrayFactory<bucket_data_long>.CreateWithCapacity(num_buckets))
            {
                bucket_data_long bucket = new bucket_data_long();
                for (long i = 0; i < num_buckets; i++)
                {
                    // Only the indices are reset. The value fields keep the previous bucket's
                    // numbers, so -1 in first_index is the only mark of an empty bucket.
                    bucket.first_index = bucket.last_index = bucket.max_index = bucket.min_index = -1;
                    // Bucket i spans from start_range + i * width up to, but not including,
                    // start_range + (i + 1) * width, truncated to whole indep units: width 10 from
                    // 0 makes bucket 3 cover 30 through 39.
                    long start_point = start_range + (long)(i * horizontal_pixel_units);
                    long stop_point = start_range + (long)((i + 1) * horizontal_pixel_units);
                    // The sentinels make the first sample in a bucket set both the minimum and the
                    // maximum.
                    long min_val = long.MaxValue;
                    long max_val = long.MinValue;
                    if (current_array_index < indep_data_length)
                    {
                        long x = indep_data.GetItemAsLong(current_array_index);
                        long y = dep_data.GetItemAsLong(current_array_index);
                        // The index only moves forward across all buckets, so samples must ascend
                        // in indep from start_index. A sample below the current window is never
                        // consumed and keeps later buckets empty. A sample at or past stop_point
                        // is left for the next bucket.
                        while ((current_array_index < indep_data_length) && (x >= start_point && x < stop_point))
                        {
                            if (bucket.first_index == -1)
                            {
                                bucket.first_index = current_array_index;
                                bucket.first_val = y;
                            }
                            if (y < min_val)
                            {
                                bucket.min_index = current_array_index;
                                bucket.min_val = min_val = y;
                            }
                            if (y > max_val)
                            {
                                bucket.max_index = current_array_index;
                                bucket.max_val = max_val = y;
                            }
                            bucket.last_val = y;
                            bucket.last_index = current_array_index;
                            ++current_array_index;
                            if (current_array_index < indep_data_length)
                            {
                                x = indep_data.GetItemAsLong(current_array_index);
                                y = dep_data.GetItemAsLong(current_array_index);
                            }
                        }
                    }
                    buckets_array[i] = bucket;
                }

                // Sized for two points per bucket plus one point before and one after the range.
                BVDataItem y_data = dep_data.GetNewEmptyClone(4 + (2 * num_buckets));
                BVDataItem x_data = indep_data.GetNewEmptyClone(4 + (2 * num_buckets));

                // When the first bucket caught no sample, the last sample before start_range is
                // emitted so the line enters the viewport from its left edge. The scan runs back
                // from the end of the data.
                if (buckets_array[0].first_index == -1)
                {
                    long i = indep_data_length - 1;
                    while ((i >= 0) && (indep_data.GetItemAsLong(i) >= start_range))
                        --i;
                    if (i >= 0)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                // A last_index of -1 means no bucket with vertical spread has been emitted yet, so
                // empty buckets before it add nothing.
                bucket_data_long previous_bucket = new bucket_data_long();
                previous_bucket.first_index = 0;
                previous_bucket.last_index = -1;
                for (long i = 0; i < num_buckets; ++i)
                {
                    bucket = buckets_array[i];
                    // An empty bucket repeats the last sample of the most recent bucket whose
                    // spread exceeded a vertical pixel, holding the line level across the gap.
                    // Flat buckets never update previous_bucket, so they are not what gets
                    // repeated.
                    if (bucket.first_index == -1)
                    {
                        if (previous_bucket.last_index != -1)
                        {
                            y_data.Append(dep_data, previous_bucket.last_index);
                            x_data.Append(indep_data, previous_bucket.last_index);
                        }
                    }
                    else if (Math.Abs(bucket.max_val - bucket.min_val) <= vertical_pixel_units)
                    {
                        // A spread within one vertical pixel draws as a single point, so only the
                        // maximum is kept.
                        y_data.Append(dep_data, bucket.max_index);
                        x_data.Append(indep_data, bucket.max_index);
                    }
                    else
                    {
                        if ((previous_bucket.first_index == -1) &&
                            (bucket.first_index != bucket.min_index) &&
                            (bucket.first_index != bucket.max_index))
                        {
                            y_data.Append(dep_data, bucket.first_index);
                            x_data.Append(indep_data, bucket.first_index);
                        }

                        // Minimum and maximum are emitted in sample order so the output indep
                        // stays ascending. Equal indices mean the bucket held one sample, which is
                        // emitted once.
                        if (bucket.max_index < bucket.min_index)
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                        }
                        else if (bucket.min_index < bucket.max_index)
                        {
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        else
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        previous_bucket = bucket;
                    }
                }

                // We usually end with a bucket_data_long that wasn't initialized because we miss the for loop
                if (buckets_array[buckets_array.LongLength - 1].first_index == -1)
                {
                    // Finds the first sample beyond end_range so the line leaves the viewport at
                    // its right edge. Nothing is added if the data ends inside the range.
                    long i = 0;
                    while ((i < indep_data_length) && (indep_data.GetItemAsLong(i) <= end_range))
                        ++i;
                    if (i < indep_data_length)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                return new VariableReference(new Variable(y_data, x_data));
            }
        }

        /// <summary>
        /// Double indep and double dep. This is the same reduction as the integer version, with
        /// bucket edges kept as fractional indep values.
        /// </summary>
        private Atomic get_reduced_data_for_rectangular_plot_double_double(IBVDataItemReadOnly indep_data, IBVDataItemReadOnly dep_data,
                 double horizontal_pixel_units, double vertical_pixel_units, double start_range, double end_range, long start_index, long stop_index, long min_points)
        {
            // The bucket count is the range rounded up to whole pixels: 0 to 100 at 3 units per
            // pixel is 33.33, so 34 buckets; 0 to 99 gives exactly 33.
            double inexact_num_buckets = Math.Abs((end_range - start_range) / horizontal_pixel_units);
            long num_buckets = (long)inexact_num_buckets;
            if (inexact_num_buckets != Math.Floor(inexact_num_buckets))
                ++num_buckets;

            if (num_buckets < min_points)
            {
                // For Dashboard plots, there will be one point per row in the dashboard plot table, but
                // the plots are very small, so we have extra room (the pixel count will be low). As we delete
                // plot traces, we'll want the remaining traces to not be redrawn, so having a fixed number
                // of points, even for really small plots will cause numeric instabilities, where as additional
                // traces get removed, traces that didn't change from previous calculations will change.
                long delta = min_points - num_buckets;
                // The missing buckets are split the same way as in the integer variants, with the
                // odd one on the end side.
                start_range -= (long)(horizontal_pixel_units * (delta / 2));
                end_range += (long)(horizontal_pixel_units * ((delta / 2) + (delta % 2)));
                num_buckets = min_points;
            }

            long indep_data_length = indep_data.NumElements;
            if (num_buckets >= indep_data_length)
                return new VariableReference(new Variable((BVDataItem)((IBVBundleItemReadOnly)dep_data).Clone(), (BVDataItem)((IBVBundleItemReadOnly)indep_data).Clone()));

            long current_array_index = start_index;
            using (ISpoolableDataArray<bucket_data_double> buckets_array = SpoolableArrayFactory<bucket_data_double>.CreateWithCapacity(num_buckets))
            {
                bucket_data_double bucket = new bucket_data_double();
                for (long i = 0; i < num_buckets; i++)
                {
                    bucket.first_index = bucket.last_index = bucket.max_index = bucket.min_index = -1;
                    double start_point = start_range + (i * horizontal_pixel_units);
                    double stop_point = start_point + horizontal_pixel_units;
                    double min_val = double.MaxValue;
                    double max_val = double.MinValue;
                    if (current_array_index < indep_data_length)
                    {
                        double x = indep_data.GetItemAsDouble(current_array_index);
                        double y = dep_data.GetItemAsDouble(current_array_index);
                        // The same forward-only walk as the integer version. Buckets are
                        // half-open, so a sample exactly on stop_point starts the next bucket.
                        while ((current_array_index < indep_data_length) && (x >= start_point && x < stop_point))
                        {
                            if (bucket.first_index == -1)
                            {
                                bucket.first_index = current_array_index;
                                bucket.first_val = y;
                            }
                            if (y < min_val)
                            {
                                bucket.min_index = current_array_index;
                                bucket.min_val = min_val = y;
                            }
                            if (y > max_val)
                            {
                                bucket.max_index = current_array_index;
                                bucket.max_val = max_val = y;
                            }
                            bucket.last_val = y;
                            bucket.last_index = current_array_index;
                            ++current_array_index;
                            if (current_array_index < indep_data_length)
                            {
                                x = indep_data.GetItemAsDouble(current_array_index);
                                y = dep_data.GetItemAsDouble(current_array_index);
                            }
                        }
                    }
                    buckets_array[i] = bucket;
                }

                BVDataItem y_data = dep_data.GetNewEmptyClone(4 + (2 * num_buckets));
                BVDataItem x_data = indep_data.GetNewEmptyClone(4 + (2 * num_buckets));

                // When the first bucket is empty, the last sample before start_range is emitted so
                // the line enters from the left edge.
                if (buckets_array[0].first_index == -1)
                {
                    long i = indep_data_length - 1;
                    while ((i >= 0) && (indep_data.GetItemAsDouble(i) >= start_range))
                        --i;
                    if (i >= 0)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                bucket_data_double previous_bucket = new bucket_data_double();
                previous_bucket.first_index = 0;
                previous_bucket.last_index = -1;
                for (long i = 0; i < num_buckets; ++i)
                {
                    bucket = buckets_array[i];
                    // An empty bucket repeats the last sample of the latest bucket with vertical
                    // spread. Nothing is added before such a bucket exists.
                    if (bucket.first_index == -1)
                    {
                        if (previous_bucket.last_index != -1)
                        {
                            y_data.Append(dep_data, previous_bucket.last_index);
                            x_data.Append(indep_data, previous_bucket.last_index);
                        }
                    }
                    else if (Math.Abs(bucket.max_val - bucket.min_val) <= vertical_pixel_units)
                    {
                        y_data.Append(dep_data, bucket.max_index);
                        x_data.Append(indep_data, bucket.max_index);
                    }
                    else
                    {
                        if ((previous_bucket.first_index == -1) &&
                            (bucket.first_index != bucket.min_index) &&
                            (bucket.first_index != bucket.max_index))
                        {
                            y_data.Append(dep_data, bucket.first_index);
                            x_data.Append(indep_data, bucket.first_index);
                        }

                        // Emitted in sample order to keep the output indep ascending; a
                        // single-sample bucket yields one point.
                        if (bucket.max_index < bucket.min_index)
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                        }
                        else if (bucket.min_index < bucket.max_index)
                        {
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        else
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        previous_bucket = bucket;
                    }
                }

                // We usually end with a bucket_data_long that wasn't initialized because we miss the for loop
                if (buckets_array[buckets_array.LongLength - 1].first_index == -1)
                {
                    // Emits the first sample past end_range so the line leaves at the right edge.
                    long i = 0;
                    while ((i < indep_data_length) && (indep_data.GetItemAsDouble(i) <= end_range))
                        ++i;
                    if (i < indep_data_length)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                return new VariableReference(new Variable(y_data, x_data));
            }
        }

        /// <summary>
        /// Integer indep with double dep. Bucket edges are whole indep units as in the long/long
        /// variant, and values are compared as doubles.
        /// </summary>
        private Atomic get_reduced_data_for_rectangular_plot_long_double(IBVDataItemReadOnly indep_data, IBVDataItemReadOnly dep_data,
                double horizontal_pixel_units, double vertical_pixel_units, long start_range, long end_range, long start_index, long stop_index, long min_points)
        {
            long num_buckets;

            // Zero-width rounding is avoided the same way as in the long/long variant: below 0.51
            // units per pixel, each integer indep value gets its own bucket.
            if (horizontal_pixel_units < 0.51)
                num_buckets = 1 + Math.Abs(end_range - start_range);
            else
                num_buckets = 1 + (long)Math.Abs((end_range - start_range) / horizontal_pixel_units);

            if (num_buckets < min_points)
            {
                // For Dashboard plots, there will be one point per row in the dashboard plot table, but
                // the plots are very small, so we have extra room (the pixel count will be low). As we delete
                // plot traces, we'll want the remaining traces to not be redrawn, so having a fixed number
                // of points, even for really small plots will cause numeric instabilities, where as additional
                // traces get removed, traces that didn't change from previous calculations will change.
                long delta = min_points - num_buckets;
                start_range -= (long)(horizontal_pixel_units * (delta / 2));
                end_range += (long)(horizontal_pixel_units * ((delta / 2) + (delta % 2)));
                num_buckets = min_points;
            }

            long indep_data_length = indep_data.NumElements;
            if (num_buckets >= indep_data_length)
                return new VariableReference(new Variable((BVDataItem)((IBVBundleItemReadOnly)dep_data).Clone(), (BVDataItem)((IBVBundleItemReadOnly)indep_data).Clone()));

            long current_array_index = start_index;
            using (ISpoolableDataArray<bucket_data_double> buckets_array = SpoolableArrayFactory<bucket_data_double>.CreateWithCapacity(num_buckets))
            {
                bucket_data_double bucket = new bucket_data_double();
                for (long i = 0; i < num_buckets; i++)
                {
                    bucket.first_index = bucket.last_index = bucket.max_index = bucket.min_index = -1;
                    long start_point = start_range + (long)(i * horizontal_pixel_units);
                    long stop_point = start_range + (long)((i + 1) * horizontal_pixel_units);
                    double min_val = double.MaxValue;
                    double max_val = double.MinValue;
                    if (current_array_index < indep_data_length)
                    {
                        long x = indep_data.GetItemAsLong(current_array_index);
                        double y = dep_data.GetItemAsDouble(current_array_index);
                        // The index only advances, so indep must ascend from start_index for
                        // buckets to fill.
                        while ((current_array_index < indep_data_length) && (x >= start_point && x < stop_point))
                        {
                            if (bucket.first_index == -1)
                            {
                                bucket.first_index = current_array_index;
                                bucket.first_val = y;
                            }
                            if (y < min_val)
                            {
                                bucket.min_index = current_array_index;
                                bucket.min_val = min_val = y;
                            }
                            if (y > max_val)
                            {
                                bucket.max_index = current_array_index;
                                bucket.max_val = max_val = y;
                            }
                            bucket.last_val = y;
                            bucket.last_index = current_array_index;
                            ++current_array_index;
                            if (current_array_index < indep_data_length)
                            {
                                x = indep_data.GetItemAsLong(current_array_index);
                                y = dep_data.GetItemAsDouble(current_array_index);
                            }
                        }
                    }
                    buckets_array[i] = bucket;
                }

                BVDataItem y_data = dep_data.GetNewEmptyClone(4 + (2 * num_buckets));
                BVDataItem x_data = indep_data.GetNewEmptyClone(4 + (2 * num_buckets));

                // With an empty first bucket, the last sample before start_range leads the output.
                if (buckets_array[0].first_index == -1)
                {
                    long i = indep_data_length - 1;
                    while ((i >= 0) && (indep_data.GetItemAsLong(i) >= start_range))
                        --i;
                    if (i >= 0)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                bucket_data_double previous_bucket = new bucket_data_double();
                previous_bucket.first_index = 0;
                previous_bucket.last_index = -1;
                for (long i = 0; i < num_buckets; ++i)
                {
                    bucket = buckets_array[i];
                    // An empty bucket holds the line level at the last sample of the latest bucket
                    // with vertical spread.
                    if (bucket.first_index == -1)
                    {
                        if (previous_bucket.last_index != -1)
                        {
                            y_data.Append(dep_data, previous_bucket.last_index);
                            x_data.Append(indep_data, previous_bucket.last_index);
                        }
                    }
                    else if (Math.Abs(bucket.max_val - bucket.min_val) <= vertical_pixel_units)
                    {
                        y_data.Append(dep_data, bucket.max_index);
                        x_data.Append(indep_data, bucket.max_index);
                    }
                    else
                    {
                        if ((previous_bucket.first_index == -1) &&
                            (bucket.first_index != bucket.min_index) &&
                            (bucket.first_index != bucket.max_index))
                        {
                            y_data.Append(dep_data, bucket.first_index);
                            x_data.Append(indep_data, bucket.first_index);
                        }

                        // Minimum and maximum are emitted in sample order to keep the output indep
                        // ascending.
                        if (bucket.max_index < bucket.min_index)
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                        }
                        else if (bucket.min_index < bucket.max_index)
                        {
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        else
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        previous_bucket = bucket;
                    }
                }

                // We usually end with a bucket_data_long that wasn't initialized because we miss the for loop
                if (buckets_array[buckets_array.LongLength - 1].first_index == -1)
                {
                    // Emits the first sample past end_range so the line leaves at the right edge.
                    long i = 0;
                    while ((i < indep_data_length) && (indep_data.GetItemAsLong(i) <= end_range))
                        ++i;
                    if (i < indep_data_length)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                return new VariableReference(new Variable(y_data, x_data));
            }
        }

        /// <summary>
        /// Double indep with integer dep. The bucket count rounds up as in double/double, and
        /// values are compared exactly as integers.
        /// </summary>
        private Atomic get_reduced_data_for_rectangular_plot_double_long(IBVDataItemReadOnly indep_data, IBVDataItemReadOnly dep_data,
                 double horizontal_pixel_units, double vertical_pixel_units, double start_range, double end_range, long start_index, long stop_index, long min_points)
        {
            double inexact_num_buckets = Math.Abs((end_range - start_range) / horizontal_pixel_units);
            long num_buckets = (long)inexact_num_buckets;
            if (inexact_num_buckets != Math.Floor(inexact_num_buckets))
                ++num_buckets;

            if (num_buckets < min_points)
            {
                // For Dashboard plots, there will be one point per row in the dashboard plot table, but
                // the plots are very small, so we have extra room (the pixel count will be low). As we delete
                // plot traces, we'll want the remaining traces to not be redrawn, so having a fixed number
                // of points, even for really small plots will cause numeric instabilities, where as additional
                // traces get removed, traces that didn't change from previous calculations will change.
                long delta = min_points - num_buckets;
                start_range -= (long)(horizontal_pixel_units * (delta / 2));
                end_range += (long)(horizontal_pixel_units * ((delta / 2) + (delta % 2)));
                num_buckets = min_points;
            }

            long indep_data_length = indep_data.NumElements;
            if (num_buckets >= indep_data_length)
                return new VariableReference(new Variable((BVDataItem)((IBVBundleItemReadOnly)dep_data).Clone(), (BVDataItem)((IBVBundleItemReadOnly)indep_data).Clone()));

            long current_array_index = start_index;
            using (ISpoolableDataArray<bucket_data_long> buckets_array = SpoolableArrayFactory<bucket_data_long>.CreateWithCapacity(num_buckets))
            {
                bucket_data_long bucket = new bucket_data_long();
                for (long i = 0; i < num_buckets; i++)
                {
                    bucket.first_index = bucket.last_index = bucket.max_index = bucket.min_index = -1;
                    double start_point = start_range + (i * horizontal_pixel_units);
                    double stop_point = start_point + horizontal_pixel_units;
                    long min_val = long.MaxValue;
                    long max_val = long.MinValue;
                    if (current_array_index < indep_data_length)
                    {
                        double x = indep_data.GetItemAsDouble(current_array_index);
                        long y = dep_data.GetItemAsLong(current_array_index);
                        // The index only advances, so indep must ascend from start_index for
                        // buckets to fill.
                        while ((current_array_index < indep_data_length) && (x >= start_point && x < stop_point))
                        {
                            if (bucket.first_index == -1)
                            {
                                bucket.first_index = current_array_index;
                                bucket.first_val = y;
                            }
                            if (y < min_val)
                            {
                                bucket.min_index = current_array_index;
                                bucket.min_val = min_val = y;
                            }
                            if (y > max_val)
                            {
                                bucket.max_index = current_array_index;
                                bucket.max_val = max_val = y;
                            }
                            bucket.last_val = y;
                            bucket.last_index = current_array_index;
                            ++current_array_index;
                            if (current_array_index < indep_data_length)
                            {
                                x = indep_data.GetItemAsDouble(current_array_index);
                                y = dep_data.GetItemAsLong(current_array_index);
                            }
                        }
                    }
                    buckets_array[i] = bucket;
                }

                BVDataItem y_data = dep_data.GetNewEmptyClone(4 + (2 * num_buckets));
                BVDataItem x_data = indep_data.GetNewEmptyClone(4 + (2 * num_buckets));

                // With an empty first bucket, the last sample before start_range leads the output.
                if (buckets_array[0].first_index == -1)
                {
                    long i = indep_data_length - 1;
                    while ((i >= 0) && (indep_data.GetItemAsDouble(i) >= start_range))
                        --i;
                    if (i >= 0)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                bucket_data_long previous_bucket = new bucket_data_long();
                previous_bucket.first_index = 0;
                previous_bucket.last_index = -1;
                for (long i = 0; i < num_buckets; ++i)
                {
                    bucket = buckets_array[i];
                    // An empty bucket holds the line level at the last sample of the latest bucket
                    // with vertical spread.
                    if (bucket.first_index == -1)
                    {
                        if (previous_bucket.last_index != -1)
                        {
                            y_data.Append(dep_data, previous_bucket.last_index);
                            x_data.Append(indep_data, previous_bucket.last_index);
                        }
                    }
                    else if (Math.Abs(bucket.max_val - bucket.min_val) <= vertical_pixel_units)
                    {
                        y_data.Append(dep_data, bucket.max_index);
                        x_data.Append(indep_data, bucket.max_index);
                    }
                    else
                    {
                        if ((previous_bucket.first_index == -1) &&
                            (bucket.first_index != bucket.min_index) &&
                            (bucket.first_index != bucket.max_index))
                        {
                            y_data.Append(dep_data, bucket.first_index);
                            x_data.Append(indep_data, bucket.first_index);
                        }

                        // Minimum and maximum are emitted in sample order to keep the output indep
                        // ascending.
                        if (bucket.max_index < bucket.min_index)
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                        }
                        else if (bucket.min_index < bucket.max_index)
                        {
                            y_data.Append(dep_data, bucket.min_index);
                            x_data.Append(indep_data, bucket.min_index);
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        else
                        {
                            y_data.Append(dep_data, bucket.max_index);
                            x_data.Append(indep_data, bucket.max_index);
                        }
                        previous_bucket = bucket;
                    }
                }

                // We usually end with a bucket_data_long that wasn't initialized because we miss the for loop
                if (buckets_array[buckets_array.LongLength - 1].first_index == -1)
                {
                    // Emits the first sample past end_range so the line leaves at the right edge.
                    long i = 0;
                    while ((i < indep_data_length) && (indep_data.GetItemAsDouble(i) <= end_range))
                        ++i;
                    if (i < indep_data_length)
                    {
                        y_data.Append(dep_data, i);
                        x_data.Append(indep_data, i);
                    }
                }

                return new VariableReference(new Variable(y_data, x_data));
            }
        }
    }
}
