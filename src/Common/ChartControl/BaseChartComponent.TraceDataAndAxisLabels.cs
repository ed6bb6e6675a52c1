/*
 * Turns chart data into drawable shapes, asks an external data source for trace data through
 * events, and lays out the X and Y axis grid labels on the canvas. Line traces and histogram bars
 * are mapped to canvas coordinates through a MatrixTransform, and the trigger level becomes a
 * frozen horizontal StreamGeometry. A data request widens the visible X range on both sides and
 * records that range, so the conditional update methods ask again only when the view moves outside
 * it. X labels are formatted by XAxisLabelType, measured with FormattedText, and shown or hidden
 * in a fixed processing order so they don't overlap. Y labels are built by stepping down from a
 * top value, collected once each in a sorted list, reversed so the largest value is on top, and
 * thinned to fit the canvas height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    public abstract partial class BaseChartComponent : UserControl
    {
        #region methods

        /// <summary>
        /// Given the data points of a trace, this will convert the points to a pointcollection for a polyline.
        /// </summary>        
        protected virtual void BuildLineTrace(List<Point> dataPoints, MatrixTransform transformMatrix, out List<List<Point>> validLines)
        {
            // validLines starts with one inner list and no other list is ever added, so every kept
            // point ends up in that single polyline, in input order.
            validLines = new List<List<Point>>();
            validLines.Add(new List<Point>());

            Point p;
            for (int i = 0; i < dataPoints.Count; i++)
            {
                p = dataPoints[i];
                // Only Y is tested. A point with NaN or infinite Y is dropped and the line joins
                // its neighbours directly: 5 input points with one NaN Y give a polyline of 4
                // points. A non-finite X is not tested and goes to the transform.
                if (double.IsNaN(p.Y) || double.IsNegativeInfinity(p.Y) || double.IsPositiveInfinity(p.Y))
                {
                    continue;
                }

                // The transform runs after the filter, so a dropped point never reaches the
                // matrix.
                p = transformMatrix.Transform(p);

                validLines.Last().Add(p);
            }
        }

        /// <summary>
        /// Given the data points of a trace, this will convert the points to a pointcollection for a polyline.
        /// </summary>        
        protected virtual void BuildHistogramLines(ChartObjectData data, MatrixTransform transformMatrix, out List<List<Point>> validLines, out Rect validRectangle)
        {
            // One bar is drawn from exactly two data points. The output is four canvas points: the
            // baseline under point1, point1, point2, and the baseline under point2. The last two
            // are shifted 1 unit left. validRectangle spans from the first baseline corner to the
            // shifted top of point2.
            List<Point> dataPoints = data.DataPoints;
            validLines = new List<List<Point>>();
            validLines.Add(new List<Point>());
            Point P;
            Point transP;
            double lineWidth = 1.0;
            // Any other count, including an empty list, throws a general Exception before any
            // point is added.
            if (dataPoints.Count != 2)
            {
                throw new Exception("Please provide only 2 points for each bar.");
            }
            Point point1 = dataPoints[0];
            Point point2 = dataPoints[1];

            // The baseline corner uses data Y = 0, so bars rise or fall from zero in data space,
            // whatever the transform maps zero to.
            P = new Point(point1.X, 0);
            transP = transformMatrix.Transform(P);
            validLines.Last().Add(transP);

            Point R1;
            // R1 keeps the transformed baseline corner under point1 as one corner of
            // validRectangle.
            R1 = transP;
            P = point1;
            transP = transformMatrix.Transform(P);
            validLines.Last().Add(transP);
            P = new Point(point2.X, point2.Y);
            transP = transformMatrix.Transform(P);
            // The 1-unit shift is made in canvas space after the transform, so it stays 1 unit at
            // every zoom level.
            transP = new Point(transP.X - lineWidth, transP.Y);
            validLines.Last().Add(transP);

            Point R2 = transP;
            P = new Point(point2.X, 0);
            transP = transformMatrix.Transform(P);
            transP = new Point(transP.X - lineWidth, transP.Y);
            validLines.Last().Add(transP);

            // Rect(Point, Point) takes the smaller X and Y as its origin whichever corner is given
            // first. With R1 = (10,200) and R2 = (49,120) the rect is X 10, Y 120, width 39,
            // height 80.
            validRectangle = new Rect(R1, R2);

        }

        /// <summary>
        /// Returns the geometry for the trigger level. Is it used in the function Render()
        /// before the Measurement Dots are drawn on the graph.
        /// </summary>
        protected virtual StreamGeometry BuildTriggerLevel()
        {
            // The Line is used only to hold the two end points. It is not added to any panel here.
            // The line spans the full canvas width at the canvas Y that
            // GetTriggerLevelCanvasPosition(false) returns.
            Line triggerLevelLine = new Line();
            triggerLevelLine.X1 = 0;
            triggerLevelLine.Y1 = GetTriggerLevelCanvasPosition(false);
            triggerLevelLine.X2 = mainCanvas.ActualWidth;
            triggerLevelLine.Y2 = triggerLevelLine.Y1;

            StreamGeometry geometryTriggerLevel = new StreamGeometry();
            using (StreamGeometryContext ctx = geometryTriggerLevel.Open())
            {
                // The figure is open and has one segment, so it encloses no area. Only its stroke
                // is visible even though it is marked as filled.
                ctx.BeginFigure(new Point(triggerLevelLine.X1, triggerLevelLine.Y1), true/* is filled */, false /* is closed */);
                ctx.LineTo(new Point(triggerLevelLine.X2, triggerLevelLine.Y2), true /* is stroked */, true /* is smooth join */);
            }
            // Freezing makes the geometry read-only, so WPF stops tracking changes on it and it
            // can be used from other threads.
            geometryTriggerLevel.Freeze();

            return geometryTriggerLevel;
        }


        /// <summary>
        /// This is the main method for requesting data from the datasource
        /// which the User Control is connected to.
        /// </summary>
        public virtual void UpdateTraceDataFromDataSourceAndUpdate()
        {
            // Data is requested first and UpdateAndCallback runs afterwards, whether or not any
            // request was raised.
            UpdateTraceDataFromDataSource();
            UpdateAndCallback();
        }

        /// <summary>
        /// This is the main method for requesting data from the datasource
        /// which the User Control is connected to.
        /// </summary>
        public virtual void UpdateTraceDataFromDataSource()
        {
            // The visible range is widened by a fraction of the span on each side. With StartX
            // 100, SpanX 50 and a fraction of 0.1, this requests 95 with span 60, covering 95 to
            // 155. Math.Abs keeps the widening positive for a negative span.
            double extendedStart = StartX - Math.Abs(SpanX) * updateDataFromDataSourcePercentExtraToRequest;
            double extendedSpan = Math.Abs(SpanX) * (1 + updateDataFromDataSourcePercentExtraToRequest * 2);
            UpdateTraceDataFromDataSource(extendedStart, extendedSpan);
        }

        /// <summary>
        /// This is the main method for requesting data from the datasource
        /// which the User Control is connected to.
        /// </summary>
        public virtual void UpdateTraceDataFromDataSource(double startX, double spanX)
        {
            // When no chart object is displayed, nothing happens, including the update of the
            // last-request fields, so the conditional methods keep comparing against the previous
            // range.
            if (GetNumberOfDisplayedChartObjects(chartObjects) > 0)
            {
                double actualWidth = MainCanvasActualWidth;
                // The width is floored at 100 so the per-pixel values below are not based on a
                // zero or tiny width.
                if (actualWidth < 100)
                {
                    actualWidth = 100; //size will not be correct until after show is called.
                }

                // The abort event is raised before the new request so that handlers can cancel a
                // request still pending.
                if (AbortUpdateTraceDataFromDataSourceCustom != null)
                {
                    AbortUpdateTraceDataFromDataSourceCustom(this, new EventArgs());
                }

                int minReducedPoints = 100;
                // The recorded range is the widened one passed in, and it is what the conditional
                // methods test the view against.
                lastUpdateDataFromDataSourceStartX = startX;
                lastUpdateDataFromDataSourceSpanX = spanX;
                // The per-pixel value is taken from the visible SpanX, not from the widened spanX
                // parameter. With SpanX 50 over 500 pixels it is 0.1.
                double spanXPerPixel = SpanX / actualWidth;
                if (spanXPerPixel == 0)
                {
                    // A zero per-pixel value is replaced with Double.MinValue, so handlers never
                    // receive 0 here.
                    spanXPerPixel = Double.MinValue;
                }

                // Rough data is requested only while the user is zooming or panning.
                bool useFastRough = false;
                if (isZooming || isPanning)
                {
                    useFastRough = true;
                }

                UpdateTraceDataFromDataSourceEventArgs args = new UpdateTraceDataFromDataSourceEventArgs();
                args.StartX = startX;
                args.SpanX = spanX;
                args.SpanXPerPixel = spanXPerPixel;
                args.MinReducedPoints = minReducedPoints;
                args.UseFastRoughData = useFastRough;

                // Each additional X axis gets its own entry with that axis's own Start and Span,
                // without the widening applied to the main axis. Dictionary.Add throws if the same
                // AxisScale appears twice in AdditionalXAxes.
                Dictionary<AxisScale, UpdateTraceDataFromDataSourceInfo> HorizontalAxisUpdateInfos = new Dictionary<AxisScale, UpdateTraceDataFromDataSourceInfo>();
                foreach (AxisScale scale in AdditionalXAxes)
                {
                    UpdateTraceDataFromDataSourceInfo info = new UpdateTraceDataFromDataSourceInfo();
                    info.StartX = scale.Start;
                    info.SpanX = scale.Span;
                    info.GraphTimePerPixel = scale.Span / actualWidth;
                    if (info.GraphTimePerPixel == 0) { info.GraphTimePerPixel = Double.MinValue; }
                    info.MinReducedPoints = minReducedPoints;
                    info.UseFastRoughData = useFastRough;
                    HorizontalAxisUpdateInfos.Add(scale, info);
                }
                args.HorizontalAxisUpdateInfos = HorizontalAxisUpdateInfos;

                // With no handler subscribed, the arguments are built and then dropped.
                if (UpdateTraceDataFromDataSourceCustom != null)
                {
                    UpdateTraceDataFromDataSourceCustom(this, args);
                }
            }
        }

        /// <summary>
        /// Clears all datapoints from the chartobjects without removing the chartobject itself
        /// </summary>
        public virtual void ClearDataPoints()
        {
            // The lock keeps out only other code that locks this same instance while the chart
            // objects are cleared.
            lock (this)
            {
                foreach (ChartObject chartObject in chartObjects)
                {
                    chartObject.ClearDataPoints();
                }
            }
        }


        /// <summary>
        /// This is the main method for requesting data from the datasource
        /// which the User Control is connected to.
        /// </summary>
        protected virtual void UpdateTraceDataFromDataSourceConditional()
        {
            // A new request is made only when the visible range leaves the last requested range.
            // With 95 to 155 recorded, a view of 97 to 150 makes no request, while a view of 97 to
            // 160 does.
            if (StartX < lastUpdateDataFromDataSourceStartX || EndX > lastUpdateDataFromDataSourceStartX + lastUpdateDataFromDataSourceSpanX)
            {
                UpdateTraceDataFromDataSource();
            }
        }

        /// <summary>
        /// This is the main method for requesting data from the datasource
        /// which the User Control is connected to.
        /// </summary>
        protected virtual void UpdateTraceDataFromDataSourceConditionalAndUpdate()
        {
            // Same range test as the method above, but UpdateAndCallback runs in every case.
            if (StartX < lastUpdateDataFromDataSourceStartX || EndX > lastUpdateDataFromDataSourceStartX + lastUpdateDataFromDataSourceSpanX)
            {
                UpdateTraceDataFromDataSource();
            }
            UpdateAndCallback();
        }

        /// <summary>
        /// Find the most frequently occurring prefix (from savedPrefix) which will be used for all the labels
        /// </summary>
        protected virtual string findBestPrefix(string[] savedPrefix)
        {
            try
            {
                // An empty array returns "". A null array throws NullReferenceException, which the
                // catch rethrows.
                if (savedPrefix.Length == 0)
                    return "";
                // Equal strings are grouped and the groups are ordered by size, largest first.
                // GroupBy keeps the order in which keys first appear and OrderBy is stable, so a
                // tie goes to the prefix seen first. {"k","m","k",""} gives "k", and an all-null
                // array gives null.
                var mostCommonItem = (from item in savedPrefix
                                      group item by item into g
                                      orderby g.Count() descending
                                      select g.Key)
                                      .First();
                return mostCommonItem;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills in the text of each X grid label, measures it, decides its visibility and left
        /// position in priority order, and then places either the X axis caption or the custom
        /// caption content.
        /// </summary>
        protected virtual void RenderXGridLabels(GridBase gridBase)
        {
            double labelStep;
            if (XAxisDataType == XAxisDataType.Double)
            {
                // This is the X distance between adjacent labels. With SpanX 10 and 6 labels it is
                // 2, so label 3 sits at StartX + 6. A Long axis labels from StartXLong and
                // SpanXLong instead.
                labelStep = SpanX / (gridBase.XLabels.Count - 1);
            }
            else
            {
                // Non-Double data gets a step of 0, so StartX-based labels all compute the same
                // position.
                labelStep = 0;
            }

            Point textSize;
            string savedPrefix = null;
            if (XAxisUnitsBehavior == XAxisUnitsBehavior.ForcePrefix)
            {
                // Entries are filled only for Double labels. For other label types the
                // array stays all null and findBestPrefix returns null.
                string[] prefixes = new string[gridBase.XLabels.Count];

                foreach (TextBlock textBlock in gridBase.XLabels)
                {
                    // IndexOf searches the list for every label, so this loop grows quadratically
                    // with the label count.
                    int index = gridBase.XLabels.IndexOf(textBlock);
                    if (XAxisLabelType == XAxisLabelType.Double)
                    {
                        double denormalizedPosition = StartX + (index * labelStep);
                        // The prefix is the first character of the second space-separated token of
                        // the rounded text. If XLabelRound returned "2.5 ms", the prefix would be
                        // "m", and text with no unit token gives "".
                        string[] splitString = XLabelRound(denormalizedPosition, null).Split(' ');
                        if (splitString.Length == 1 || (string.IsNullOrWhiteSpace(splitString[1])))
                        {
                            prefixes[index] = "";
                        }
                        else
                        {
                            prefixes[index] = splitString[1].Substring(0, 1);
                        }
                    }
                }
                // The winning prefix is passed to XLabelRound below so that every Double label
                // uses the same prefix.
                savedPrefix = findBestPrefix(prefixes);
            }
            // Processing order matters: the overlap tests compare a label only with labels already
            // processed. The first and last labels always come first. With 6 labels and
            // DrawEveryOther, the order is 0, 5, 2, 4, 1, 3.
            int firstIndex = 0;
            int lastIndex = gridBase.XLabels.Count - 1;
            int middleIndex = gridBase.XLabels.Count / 2; // integer division which will result in non-exact middle for even counts
            List<int> distributedLabelIndexes = new List<int>();
            distributedLabelIndexes.Add(firstIndex);
            distributedLabelIndexes.Add(lastIndex);
            // add first label and last label
            // Also will try to put a label in every even slot if there's room
            if (XAxisLabelDrawBehavior == XAxisLabelDrawBehavior.DrawEveryOther)
            {
                // Even interior indexes come before the odd ones. With 6 labels, this adds 2 and
                // 4.
                for (int i = 2; i < gridBase.XLabels.Count - 1; i += 2)
                {
                    if (!distributedLabelIndexes.Contains(i))
                    {
                        distributedLabelIndexes.Add(i);
                    }
                }
            }
            // add first label, last label and middle which results in at most 3 labels
            // Draws in middle if there's no contention from first and last
            else if (XAxisLabelDrawBehavior == XAxisLabelDrawBehavior.DrawFirstMiddleLast)
            {
                // With 7 labels the middle is 3, giving the order 0, 6, 3, 1, 2, 4, 5.
                distributedLabelIndexes.Add(middleIndex);
            }
            // add all labels
            for (int i = 0; i < gridBase.XLabels.Count; i++)
            {
                // The remaining indexes are added in ascending order, so every label index appears
                // in the processing list.
                if (!distributedLabelIndexes.Contains(i))
                {
                    distributedLabelIndexes.Add(i);
                }
            }

            // Every label gets a fresh draw info, so visibility and position from earlier renders
            // are not carried over.
            Dictionary<int, GridLabelDrawInfo> drawInfoDictionary = new Dictionary<int, GridLabelDrawInfo>();
            foreach (int index in distributedLabelIndexes)
            {
                drawInfoDictionary.Add(index, new GridLabelDrawInfo());
            }

            // Once one interior label fails the overlap test, this flag turns false, and no later
            // interior label in processing order is tested or positioned.
            bool drawLabels = true;
            double mainCanvasWidth = mainCanvas.ActualWidth;
            double widthSoFar = 0.0;
            double spacing = 4.0;

            // This check runs after the index list is built. With no labels the list holds 0 and
            // -1, but it is never read.
            if (gridBase.XLabels.Count == 0)
            {
                return;
            }
            foreach (int index in distributedLabelIndexes)
            {
                TextBlock label = gridBase.XLabels[index];

                {
                    if (XAxisLabelType == XAxisLabelType.Double)
                    {
                        double denormalizedPosition = StartX + (index * labelStep);
                        // A position within 1% of a step from zero is snapped to exactly 0, so
                        // round-off such as 1e-15 is shown as 0. With a step of 0 the test never
                        // passes.
                        if (Math.Abs(denormalizedPosition) < labelStep * 0.01)
                        {
                            denormalizedPosition = 0;
                        }
                        label.Text = XLabelRound(denormalizedPosition, savedPrefix);
                    }
                    else if (XAxisLabelType == XAxisLabelType.DateTime)
                    {
                        // The position is taken as seconds after RealTimeClockStartTime. Only
                        // placeholders 1 to 3 are used: short date on the first line, then long
                        // time and milliseconds padded to three digits, as in "007ms". The weekday
                        // and time arguments are ignored.
                        DateTime time = RealTimeClockStartTime + TimeSpan.FromSeconds(StartX + (index * labelStep));
                        label.Text = string.Format("{1}\n{2} {3:D3}ms", time.DayOfWeek.ToString().Substring(0, 3), time.ToShortDateString(), time.ToLongTimeString(), time.Millisecond, time);
                    }
                    else if (XAxisLabelType == XAxisLabelType.DateTimeUTC)
                    {
                        DateTime time = (RealTimeClockStartTime + TimeSpan.FromSeconds(StartX + (index * labelStep))).ToUniversalTime();
                        // ToUniversalTime treats an Unspecified or Local time as local time. The
                        // label reads as the date in yyyy-MM-dd with "(UTC)", then HH:mm:ss and
                        // the padded milliseconds.
                        label.Text = string.Format("{0} (UTC)\n{1} {2:D3}ms", time.ToString("yyyy-MM-dd"), time.ToString("HH:mm:ss"), time.Millisecond);
                    }
                    else if (XAxisLabelType == XAxisLabelType.Long)
                    {
                        // This uses StartXLong and SpanXLong instead of StartX and labelStep,
                        // so it ignores XAxisDataType.
                        label.Text = string.Format("{0}", StartXLong + (index * SpanXLong / (gridBase.XLabels.Count - 1)));
                    }
                    else if (XAxisLabelType == XAxisLabelType.FirstDateTime)
                    {
                        double denormalizedPosition = StartX + (index * labelStep);
                        // Only a label sitting at position 0, within 1e-9, shows the date and
                        // time. Every other label shows a rounded number, so with StartX 0 only
                        // the first label is a date.
                        if (Math.Abs(denormalizedPosition) < 0.000000001)
                        {
                            DateTime time = RealTimeClockStartTime + TimeSpan.FromSeconds(denormalizedPosition);
                            label.Text = string.Format("{1}\n{2}", time.DayOfWeek.ToString().Substring(0, 3), time.ToShortDateString(), time.ToString("HH:mm:ss.fff"));
                        }
                        else
                        {
                            label.Text = XLabelRound(StartX + (index * labelStep), null);
                        }
                    }
                    else
                    {
                        // Any label type not handled above throws here and stops the whole layout.
                        throw new NotImplementedException();
                    }
                }

                // Building FormattedText to see what the width of the string is.
                // Added font size, so that it will take into account: if the print is bold or not, the font size and the fond family that will 
                // affect the size of the print in the screen
                FormattedText ft = new FormattedText(label.Text,
                                     System.Globalization.CultureInfo.CurrentCulture,
                                     FlowDirection.LeftToRight,
                                     new Typeface(label.FontFamily, label.FontStyle, label.FontWeight, label.FontStretch),
                    label.FontSize,
                                     label.Foreground);
                // Width adds the 4-unit spacing on each side of the text. WidthText is the bare
                // text width and is used to centre interior labels.
                GridLabelDrawInfo info = drawInfoDictionary[index];
                info.Width = ft.Width + spacing * 2.0;
                info.WidthText = ft.Width;
                if (XAxisLabelDrawBehavior == XAxisLabelDrawBehavior.DrawEveryOther)
                {
                    if (index == firstIndex)
                    {
                        // The first label is pulled left past the canvas edge by the smaller of 10
                        // and a quarter of its width. A 60-wide label starts at -10, and a 20-wide
                        // label starts at -5.
                        info.Left = 0.0 - Math.Min(10.0, info.Width / 4);
                        // widthSoFar holds the widths of labels already processed, so for the
                        // first label only its own width is tested against the canvas width.
                        if (info.Width + widthSoFar <= mainCanvasWidth)
                            info.IsVisible = true;
                    }
                    else if (index == lastIndex)
                    {
                        // The last label is right-aligned and pushed out by the same amount. On a
                        // 500-wide canvas, a 60-wide label starts at 500 - 60 + 10 = 450.
                        info.Left = mainCanvasWidth - info.Width + Math.Min(10.0, info.Width / 4);
                        if (info.Width + widthSoFar <= mainCanvasWidth)
                            info.IsVisible = true;

                    }
                    else if (drawLabels)
                    {
                        // The label is centred on its grid line. With a 500-wide canvas and 11 X
                        // grid lines there are 50 units per interval, so index 4 with 30-wide text
                        // starts at 200 - 15 = 185.
                        info.Left = mainCanvasWidth / (gridBase.XDataLines.Count - 1) * index - info.WidthText / 2.0;
                        // The label stays valid unless a processed, visible label on either side
                        // comes within `spacing` of it. The right-side scan also covers the last
                        // label, which was processed earlier.
                        bool valid = true;

                        // test if previous index overlaps with current index if previous index was drawn
                        for (int i = index - 1; i >= 0; i--)
                        {
                            GridLabelDrawInfo previousInfo = drawInfoDictionary[i];
                            if (previousInfo.Processed && previousInfo.IsVisible)
                            {
                                if (previousInfo.Right + spacing > info.Left)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                        }
                        if (valid)
                        {
                            for (int i = index + 1; i <= lastIndex; i++)
                            {
                                GridLabelDrawInfo previousInfo = drawInfoDictionary[i];
                                if (previousInfo.Processed && previousInfo.IsVisible)
                                {
                                    if (previousInfo.Left - spacing < info.Right)
                                    {
                                        valid = false;
                                        break;
                                    }
                                }
                            }
                        }

                        info.IsVisible = valid;//features currently looking a bit ugly if overlappint is done so
                        // Clearing drawLabels here is what stops all later interior labels in the
                        // processing order.
                        if (valid == false)
                            drawLabels = false;
                    }
                    // widthSoFar grows for hidden labels too, and it is used only by the first,
                    // last and middle visibility tests.
                    widthSoFar += info.Width;
                    info.Processed = true;
                }
                else if (XAxisLabelDrawBehavior == XAxisLabelDrawBehavior.DrawFirstMiddleLast)
                {
                    // Same placement rules as DrawEveryOther, with an added case for the middle
                    // label.
                    if (index == firstIndex)
                    {
                        info.Left = 0.0 - Math.Min(10.0, info.Width / 4);
                        if (info.Width + widthSoFar <= mainCanvasWidth)
                            info.IsVisible = true;
                    }
                    else if (index == lastIndex)
                    {
                        info.Left = mainCanvasWidth - info.Width + Math.Min(10.0, info.Width / 4);
                        if (info.Width + widthSoFar <= mainCanvasWidth)
                            info.IsVisible = true;

                    }
                    else if (index == middleIndex)
                    {
                        // The middle label is centred like an interior label but is checked only
                        // against the total width, not against its neighbours.
                        info.Left = mainCanvasWidth / (gridBase.XDataLines.Count - 1) * index - info.WidthText / 2.0;
                        if (info.Width + widthSoFar <= mainCanvasWidth)
                            info.IsVisible = true;
                    }
                    else if (drawLabels)
                    {
                        // Labels other than first, middle and last go through the same overlap
                        // test as in DrawEveryOther.
                        info.Left = mainCanvasWidth / (gridBase.XDataLines.Count - 1) * index - info.WidthText / 2.0;
                        bool valid = true;

                        // test if previous index overlaps with current index if previous index was drawn
                        for (int i = index - 1; i >= 0; i--)
                        {
                            GridLabelDrawInfo previousInfo = drawInfoDictionary[i];
                            if (previousInfo.Processed && previousInfo.IsVisible)
                            {
                                if (previousInfo.Right + spacing > info.Left)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                        }
                        if (valid)
                        {
                            for (int i = index + 1; i <= lastIndex; i++)
                            {
                                GridLabelDrawInfo previousInfo = drawInfoDictionary[i];
                                if (previousInfo.Processed && previousInfo.IsVisible)
                                {
                                    if (previousInfo.Left - spacing < info.Right)
                                    {
                                        valid = false;
                                        break;
                                    }
                                }
                            }
                        }

                        info.IsVisible = valid;//features currently looking a bit ugly if overlappint is done so
                        if (valid == false)
                            drawLabels = false;
                    }
                    widthSoFar += info.Width;
                    info.Processed = true;
                }


                // The brush is set after measuring. Foreground does not change the text width, so
                // the earlier measurement still holds.
                label.Foreground = this.XGridLabelsBrush;
            }
            // The second pass applies the results. Hidden labels keep their layout space, unlike
            // Collapsed ones, and only the left position is set here.
            foreach (int index in distributedLabelIndexes)
            {
                TextBlock label = gridBase.XLabels[index];
                GridLabelDrawInfo info = drawInfoDictionary[index];
                if (info.IsVisible)
                {
                    Canvas.SetLeft(label, info.Left);
                    label.Visibility = Visibility.Visible;
                }
                else
                {
                    label.Visibility = Visibility.Hidden;
                }
            }

            // the two-line date labels take the place of the x axis text when the middle label is shown
            bool drawXAxisText = true;
            // The two-line date labels are taken to fill the caption area once the middle label is
            // visible. drawInfoDictionary has every index, so the lookup succeeds whenever there
            // are labels.
            if (XAxisLabelType == XAxisLabelType.DateTime || XAxisLabelType == XAxisLabelType.DateTimeUTC)
            {
                if (drawInfoDictionary[middleIndex].IsVisible)
                {
                    drawXAxisText = false;
                }
            }

            if (drawXAxisText)
            {
                // draw x axis text if allow custom x axis false - default behavior
                if (AllowCustomXGridLabel == false)
                {
                    gridBase.XLabel.Text = XAxisText;
                    gridBase.XLabel.FontSize = 12;
                    gridBase.XLabel.Foreground = this.XLabelBrush;
                    textSize = GetTextSize(gridBase.XLabel);
                    // The caption is centred horizontally in the bottom canvas and sits 6 units
                    // below its vertical centre.
                    Canvas.SetTop(gridBase.XLabel, bottomCanvas.ActualHeight / 2.0 - textSize.Y / 2.0 + 6);
                    Canvas.SetLeft(gridBase.XLabel, (bottomCanvas.ActualWidth / 2.0) - (textSize.X / 2.0));
                    gridBase.XLabel.Visibility = Visibility.Visible;
                }
                // draw user specified x axis label text
                else
                {
                    // DesiredSize is the size from the last WPF measure pass, so it is zero until
                    // the content has been measured.
                    textSize = new Point(XGridLabelCustomContent.DesiredSize.Width, XGridLabelCustomContent.DesiredSize.Height);
                    Canvas.SetTop(XGridLabelCustomContentPresenter, bottomCanvas.ActualHeight / 2.0 + 5);
                    Canvas.SetLeft(XGridLabelCustomContentPresenter, (bottomCanvas.ActualWidth / 2.0) - (textSize.X / 2.0));
                }
            }
            else if (AllowCustomXGridLabel == false)
            {
                // In custom mode the presenter's visibility is left unchanged when the date labels
                // take the caption's place.
                gridBase.XLabel.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Helper method for transforming X grid label values based on user setup
        /// </summary>
        protected virtual string FormatXValue(double time)
        {
            string formatedLabel = "";
            // A subscribed handler takes priority, and the string it sets is returned unchanged,
            // even if it is null.
            if (FormatXValueRequest != null)
            {
                FormatValueRequestEventArgs args1 = new FormatValueRequestEventArgs();
                args1.Value = time;
                this.OnFormatXValueRequest(args1);
                return args1.String;
            }
            if (XAxisLabelType == XAxisLabelType.Double)
            {
                formatedLabel = XLabelRound(time, null);
            }
            else if (XAxisLabelType == XAxisLabelType.DateTime)
            {
                DateTime timedisplay = this.RealTimeClockStartTime + TimeSpan.FromSeconds(time);
                formatedLabel = string.Format("{1}\n{2} {3:D3}ms", timedisplay.DayOfWeek.ToString().Substring(0, 3), timedisplay.ToShortDateString(), timedisplay.ToLongTimeString(), timedisplay.Millisecond, timedisplay);
            }
            else if (XAxisLabelType == XAxisLabelType.DateTimeUTC)
            {
                DateTime timedisplay = (this.RealTimeClockStartTime + TimeSpan.FromSeconds(time)).ToUniversalTime();
                formatedLabel = string.Format("{0} (UTC)\n{1} {2:D3}ms", timedisplay.ToString("yyyy-MM-dd"), timedisplay.ToString("HH:mm:ss"), timedisplay.Millisecond);
            }
            else if (XAxisLabelType == XAxisLabelType.Long)
            {
                // The Long type throws here, whereas RenderXGridLabels formats it from StartXLong.
                throw new NotImplementedException();
            }
            else if (this.XAxisLabelType == XAxisLabelType.FirstDateTime)
            {
                double denormalizedPosition = time;
                // The same 1e-9 zero test as the FirstDateTime X labels: only a value of 0 becomes
                // a date.
                if (Math.Abs(denormalizedPosition) < 0.000000001)
                {
                    DateTime timedisplay = RealTimeClockStartTime + TimeSpan.FromSeconds(denormalizedPosition);
                    formatedLabel = string.Format("{1}\n{2}", timedisplay.DayOfWeek.ToString().Substring(0, 3), timedisplay.ToShortDateString(), timedisplay.ToString("HH:mm:ss.fff"));
                }
                else
                {
                    formatedLabel = XLabelRound(time, null);
                }
            }
            else
            {
                throw new NotImplementedException();
            }
            return formatedLabel;
        }

        /// <summary>
        /// Renders the Y grid labels
        /// </summary>        
        protected virtual void RenderYGridLabels(GridBase gridBase)
        {
            Point textSize = new Point(0, 0);
            double labelStep = 0;

            double minValue = 2;
            double maxValue = -2;

            double startValue = 0;

            Matrix workingMatrix = new Matrix();

            // On a per-trace axis each visible chart object overwrites workingMatrix and labelStep
            // in turn, so the last visible object sets the axis.
            if (IsYAxisSameForAllTraces == false) // individual vertical axis for each actually displayed chart
            {
                foreach (ChartObject chartObject in chartObjects)
                {
                    if (chartObject.IsVisible == true)
                    {
                        ChartObjectData data = chartObject.Data;
                        if ((chartObject.IsVisible == true)
                            && (data.DataPoints != null) && (data.DataPoints.Count > 0))
                        {
                            for (int i = 0; i < data.DataPoints.Count; i++)
                            {
                                if (IsValidMeasurement(data.DataPoints[i].Y))
                                {
                                    if (data.DataPoints[i].Y > maxValue)
                                    {
                                        maxValue = data.DataPoints[i].Y;
                                    }

                                    if (data.DataPoints[i].Y < minValue)
                                    {
                                        minValue = data.DataPoints[i].Y;
                                    }
                                }
                            }
                            if (data.DataPoints.Count > 0)
                            {
                                // ** The first point of a trace is the vertical scale baseline
                                workingMatrix = Canvas2DataTransformation(true, chartObject.VerticalControl.Value, chartObject.VerticalScale, null, null);
                                if (chartObject.VerticalScale <= VerticalScaleMin)
                                {
                                    chartObject.VerticalScale = VerticalScaleMin;
                                }
                                labelStep = chartObject.VerticalScale;
                            }
                        }
                        else if (chartObject.IsVisible == true)
                        {
                            workingMatrix = Canvas2DataTransformation(true, chartObject.VerticalControl.Value, chartObject.VerticalScale, null, null);
                            // A visible object with no data and a scale at or below the minimum
                            // ends the method before any label is laid out, while the branch above
                            // clamps the scale instead.
                            if (chartObject.VerticalScale <= VerticalScaleMin)
                            {
                                return;
                            }
                            labelStep = chartObject.VerticalScale;
                        }

                        // ** if there are no visible chart objects, then maxValue and minValue will be wrong.
                        else
                        {
                            maxValue = 2;
                            minValue = -2;
                            labelStep = 0.5;
                        }
                    }

                }
                // ** Convert first point of baseline of vertical axis into the requested coordinate system
                Point xform = workingMatrix.Transform(new Point(0, 0));
                // The canvas top (0,0) mapped into data gives the top label value, and the min and
                // max scan results are replaced here. With no visible object the matrix stays
                // identity, which gives a top of 0 and a step of 0.
                maxValue = xform.Y;

            }
            else // same Y axis
            {
                // On a shared axis the top is EndY and the step is SpanY divided by (NumberYGrid +
                // 1). A span of 10 with 9 grid lines gives a step of 1.
                maxValue = EndY;
                labelStep = SpanY / (gridBase.NumberYGrid + 1);
            }
            startValue = maxValue; // ** The first point of a trace is the vertical scale baseline

            double workingValue = 0;
            // Starting one step above the top makes the first subtraction yield the top value
            // itself.
            workingValue = startValue + labelStep;
            SortedList<double, string> uniqueyValues = new SortedList<double, string>(gridBase.YLabels.Count);
            int labelIndex = 0;

            foreach (TextBlock textBlock in gridBase.YLabels)
            {
                // Decimal subtraction avoids binary drift: 0.3 - 0.1 in double is
                // 0.19999999999999998, while in decimal it is 0.2. The casts throw
                // OverflowException for NaN, infinity or magnitudes beyond the decimal range.
                workingValue = (double)((decimal)workingValue - (decimal)labelStep);
                try
                {

                    // Repeated values are stored once. With a step of 0 every label produces the
                    // same value, so the list holds a single entry. SortedList keeps its keys in
                    // ascending order.
                    if (uniqueyValues.ContainsKey(workingValue) == false)
                    {
                        string y1 = YLabelRound(workingValue);
                        uniqueyValues.Add(workingValue, y1);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                labelIndex++;
            }
            // The extra rounding pass runs only when there are at least two values and no custom Y
            // formatter is subscribed.
            if (uniqueyValues.Count > 1 && FormatYLabelValueRequest == null)
            {
                ChkNRound2AnExtralevel(0, uniqueyValues);
            }

            labelIndex = 0;
            if (uniqueyValues.Count > gridBase.YLabels.Count)
            {
                return;
            }

            try
            {
                IList<string> uniqueyValues1 = uniqueyValues.Values;
                List<string> uniqueyValues2 = new List<string>();
                foreach (string k in uniqueyValues1)
                    uniqueyValues2.Add(k);
                try
                {
                    // The ascending values are reversed so that the label at index 0, the top one,
                    // gets the largest value.
                    uniqueyValues2.Reverse();
                    MakeAllExponential(ref uniqueyValues2);

                }
                catch (Exception ex)
                {
                    throw ex;
                }

                int ind = 0;
                try
                {

                    if (gridBase.YLabels.Count == 0)
                    {
                        return;
                    }
                    textSize = GetTextSize(gridBase.YLabels[0]);
                    double archSpaceBtwLabels = textSize.Y;
                    // This is how many label heights fit in the canvas, with a minimum of 1. A
                    // 300-high canvas with 15-high text gives 20.
                    int totalVisibleLabels = Math.Max(1, (int)(mainCanvas.ActualHeight / archSpaceBtwLabels));
                    // This is floating-point division. With 11 grid lines and room for 4 labels it
                    // gives 10 / 4 = 2.5. When not even one label height fits, room for one label
                    // is assumed.
                    double labelInterval = (double)(gridBase.YDataLines.Count - 1) / totalVisibleLabels;
                    double workingInterval = 0;

                    // Label width starts at 36, and only a wider measured text raises it.
                    // YaxisLabelsWidth adds the 5-unit spacing to the final width.
                    double lableWidth = 36;
                    int minLabelSpacing = 5;
                    foreach (TextBlock axisLabel in gridBase.YLabels)
                    {
                        // When repeats were collapsed and there are fewer values than labels, the
                        // remaining labels repeat the last and smallest value.
                        if (ind < uniqueyValues2.Count)
                        {
                            axisLabel.Text = uniqueyValues2.ElementAt(ind++);
                        }
                        else
                        {
                            axisLabel.Text = uniqueyValues2.Last();
                        }


                        FormattedText formattedText1 = new FormattedText(
                                            axisLabel.Text,
                                            System.Globalization.CultureInfo.CurrentCulture,
                                            FlowDirection.LeftToRight,
                                            new Typeface(axisLabel.FontFamily, axisLabel.FontStyle, axisLabel.FontWeight, axisLabel.FontStretch),
                                            axisLabel.FontSize,
                                            axisLabel.Foreground);
                        if (lableWidth < formattedText1.Width)
                            lableWidth = formattedText1.Width;
                    }
                    YaxisLabelsWidth = lableWidth + minLabelSpacing;
                    SetTraceLabelWidth();
                    foreach (TextBlock axisLabel in gridBase.YLabels)
                    {
                        workingInterval += 1;

                        // The counter grows before the test. With an interval of 2.5 and 11 grid
                        // lines, labels 0, 3, 6, 9 and 10 are visible. The first and last grid
                        // lines are always labelled.
                        if (workingInterval > labelInterval || labelIndex == 0 || labelIndex == gridBase.YDataLines.Count - 1)
                        {
                            workingInterval = 0;
                            axisLabel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            axisLabel.Visibility = Visibility.Hidden;
                        }
                        textSize = GetTextSize(axisLabel);

                        // The label is centred on its grid line. With a 300-high canvas, 11 lines
                        // and 16-high text, label 2 is at 60 - 8 = 52 and is then placed at 50.
                        workingValue = mainCanvas.ActualHeight / (gridBase.YDataLines.Count - 1) * labelIndex - (textSize.Y / 2.0);

                        if (labelIndex == 0)
                        {
                            Canvas.SetTop(axisLabel, workingValue - 2);
                        }
                        else if (labelIndex == gridBase.YLabels.Count)
                        {
                            Canvas.SetTop(axisLabel, workingValue - 4);
                        }
                        else
                        {
                            Canvas.SetTop(axisLabel, workingValue - 2);
                        }

                        labelIndex++;
                        axisLabel.Foreground = this.YGridLabelsBrush;
                        FormattedText formattedText = new FormattedText(
                                            axisLabel.Text,
                                            System.Globalization.CultureInfo.CurrentCulture,
                                            FlowDirection.LeftToRight,
                                            new Typeface(axisLabel.FontFamily, axisLabel.FontStyle, axisLabel.FontWeight, axisLabel.FontStretch),
                                            axisLabel.FontSize,
                                            axisLabel.Foreground);
                        // Fixing the width to the measured text right-aligns every label 5 units
                        // left of the Y axis margin.
                        axisLabel.Width = formattedText.Width;

                        Canvas.SetLeft(axisLabel, GetYaxisMargin() - minLabelSpacing - axisLabel.Width);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }




            if (AllowCustomYGridLabel == false)
            {
                // The caption sits above the canvas with its bottom 7 units above the top edge.
                gridBase.YLabel.FontSize = 12;
                gridBase.YLabel.Text = YAxisText;
                gridBase.YLabel.Foreground = this.YLabelBrush;
                textSize = GetTextSize(gridBase.YLabel);
                Canvas.SetTop(gridBase.YLabel, -textSize.Y - 7);
                Canvas.SetLeft(gridBase.YLabel, 0.0);
            }
            else
            {
                // Custom content uses its DesiredSize and is placed 14 units above the canvas top.
                textSize = new Point(YGridLabelCustomContent.DesiredSize.Width, YGridLabelCustomContent.DesiredSize.Height);
                Canvas.SetTop(YGridLabelCustomContentPresenter, -textSize.Y - 14);
                Canvas.SetLeft(YGridLabelCustomContentPresenter, 0.0);
            }
        }

        /// <summary>
        /// Transform the values which will be displayed in labels in exponential format
        /// </summary>
        protected virtual void MakeAllExponential(ref List<string> list)
        {
            // A null or empty list is left unchanged.
            if (list == null || list.Count < 1)
            {
                return;
            }
            bool isformatRequired = false;
            try
            {
                foreach (string label in list)
                {
                    // One label containing a lowercase 'e' is enough to switch every parsable,
                    // non-zero label to exponential form.
                    if (label.Contains('e'))
                    {
                        isformatRequired = true;
                        break;
                    }
                }
                if (isformatRequired)
                {
                    int labelCount = list.Count;
                    for (int i = 0; i < labelCount; i++)
                    {
                        try
                        {
                            double number;
                            // Parsing uses the current culture. Entries that fail to parse, and
                            // zero, are left unchanged.
                            bool result = double.TryParse(list[i], out number);
                            if (result && number != 0.0)
                            {
                                // The precision is the length of the number's default text minus
                                // one. 0.25 prints as "0.25", giving precision 3 and "2.500e-001"
                                // before the zeros are stripped.
                                int Precision = number.ToString().Count() - 1;
                                string exponentialText = string.Format("{0:e" + Precision + "}", number);
                                list[i] = RemoveExtraZeros(exponentialText);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Used for extra rounding for labels and gridlines
        /// </summary>
        protected virtual string ReRounding(int n, double val)
        {
            // Zero returns "0" whatever n is.
            if (val == 0)
            {
                return "0";
            }
            string txt = string.Format("{0:f" + (5 + n) + "}", val);
            try
            {
                if (n == 0)
                {
                    // When n is 0, values of magnitude at least 0.01 are returned in fixed format
                    // with 5 decimals, without removing zeros, so 0.5 gives "0.50000". From 0.001
                    // up they get 6 decimals, so 0.005 gives "0.005000".
                    if (Math.Abs(val) >= 0.01)
                    {
                        return string.Format("{0:f" + (5 + n) + "}", val);
                    }
                    else if (Math.Abs(val) >= 0.001)
                    {
                        return string.Format("{0:f" + (6 + n) + "}", val);
                    }
                    else
                    {
                        txt = string.Format("{0:e" + (6 + n) + "}", val);
                    }

                }
                else if (n == 1)
                {
                    // When n is 1 the format is fixed with 7 decimals from 0.01 up, and
                    // exponential with 7 digits below that.
                    if (Math.Abs(val) >= 0.01)
                    {
                        txt = string.Format("{0:f" + (6 + n) + "}", val);
                    }
                    else
                    {
                        txt = string.Format("{0:e" + (6 + n) + "}", val);
                    }
                }
                else
                {
                    // Any other n gives exponential format with 4 + n digits, or 5 + n below 0.01.
                    // With n 2, 123 gives "1.230000e+002" before the zeros are stripped.
                    if (Math.Abs(val) >= 0.01)
                    {
                        txt = string.Format("{0:e" + (4 + n) + "}", val);
                    }
                    else
                    {
                        txt = string.Format("{0:e" + (5 + n) + "}", val);
                    }
                }
                txt = RemoveExtraZeros(txt);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return txt;
        }
        #endregion
    }
}
