/*
 * Turns a trace's samples into screen-space polylines for a WPF chart. Each builder maps samples
 * through the given MatrixTransform and appends point lists to caller-supplied collections, such
 * as validLines, invalidLines or limitInValidLines, for the caller to draw. BuildPoints and
 * BuildLines split analog data into valid and invalid runs, and draw invalid gaps flat at the last
 * valid height; BuildPoints can also add step corners and record limit-violation runs. The digital
 * and ushort builders put their points into one list. BuildBusPoints draws a bus as high and low
 * rails that cross at each value change, and places value labels on the overlay canvas through
 * RenderDigitalValue. XAxisDataType chooses whether x comes from the point data or timing or from
 * a long array; any other kind throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    ///  The base class for all of the chart components, such as the graph, legend etc.
    /// </summary>
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Walks samples from startIndex up to, but not including, count, so count acts here as an
        /// end index and not as a length as in BuildLines. Each sample is transformed to screen
        /// space. Consecutive valid samples share one list in validLines. A run of invalid samples
        /// becomes one list in invalidLines, drawn flat at the last valid screen y and joined to
        /// the next valid point. limitInValidLines must be non-null whenever
        /// chartObject.IsLimitCheck is set, because it is written without a null test.
        /// </summary>
        protected virtual void BuildPoints(
            ChartObject chartObject,
            List<Point> points,
            List<long> xLongValues,
            int startIndex,
            int count,
            MatrixTransform transformMatrix,
            List<List<Point>> validLines,
            List<List<Point>> invalidLines,
            List<List<Point>> highlightedLines,
            List<List<Point>> limitInValidLines = null)
        {
            // These flags hold the run state. lastWasValid starts true so the first valid sample
            // does not try to close an invalid run. validExists starts false so that sample opens
            // the first valid line.
            bool lastWasInvalid = false;
            bool validExists = false;
            bool lastWasValid = true;
            // Tracks whether a limit-violation list is open. Only a valid sample that passes the
            // check resets it, so invalid samples inside a violation run do not split that run.
            bool limitValidLineExists = false;
            Point lastValidPoint = new Point(0, 0);
            Point lastPoint;
            Point destPoint;
            // Screen position of data (0, 0). Only its Y is used, as the flat height when the
            // range begins with invalid samples.
            Point center = transformMatrix.Transform(new Point(0, 0));

            // construct  the lines
            for (int i = startIndex; i < count; i++)
            {
                // Double takes x from the point itself. Long takes x from xLongValues at the same
                // index and keeps the point's y.
                if (XAxisDataType == XAxisDataType.Double)
                {
                    try
                    {
                        lastPoint = points[i];
                        destPoint = transformMatrix.Transform(lastPoint);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                else if (XAxisDataType == XAxisDataType.Long)
                {
                    lastPoint = new Point(xLongValues[i], points[i].Y);
                    destPoint = transformMatrix.Transform(lastPoint);
                }
                else
                {
                    throw new NotImplementedException();
                }
                
                // Seeds the baseline at the first index of the range. A run of invalid
                // points opening the range is then drawn at the screen y of data 0.
                if (i == startIndex)
                {
                    // Because its X equals the first point's X, the step test below sees a zero
                    // gap and adds no corner before the first point.
                    lastValidPoint = new Point(destPoint.X, center.Y);
                }

                // IsValidMeasurement picks the branch: valid samples extend the current valid
                // line, and others extend or open an invalid run.
                if (IsValidMeasurement(lastPoint.Y))
                {
                    // Bottom-edge lift, the same as CorrectPointOnBottom. A value that AboutEqual
                    // matches to the axis start, with a tolerance of 1% of the axis span, is moved
                    // 2 px up the screen so it is not drawn on the axis edge. Example: StartY 0
                    // and SpanY 10 give a tolerance of 0.1.
                    double percent = 0.01;
                    if (this.IsYAxisSameForAllTraces)
                    {
                        if ((chartObject.YAxisType == YAxisType.Left && AboutEqual(lastPoint.Y, StartY, SpanY * percent)) || 
                            (chartObject.YAxisType == YAxisType.Right && AboutEqual(lastPoint.Y, StartRightY, SpanRightY * percent)))
                        {
                            destPoint = new Point(destPoint.X, destPoint.Y - 2);
                        }
                    }
                    else
                    {
                        // With per-trace axes, the grid's StartY is passed through
                        // Grid2DataTransformation with this trace's VerticalOffset and
                        // VerticalScale, and the result's y is the bottom value. The tolerance is
                        // VerticalScale × (NumberYGrid + 1) × 1%, so scale 2 with 9 grid lines
                        // gives 0.2.
                        Matrix data2Screen = Grid2DataTransformation(chartObject.VerticalOffset, chartObject.VerticalScale);
                        Point zeroPoint = data2Screen.Transform(new Point(0, gridBase.StartY));
                        double yValue = zeroPoint.Y;
                        if (AboutEqual(yValue, lastPoint.Y, chartObject.VerticalScale * (gridBase.NumberYGrid + 1) * percent))
                        {
                            destPoint = new Point(destPoint.X, destPoint.Y - 2);
                        }
                    }

                    lastWasInvalid = false;

                    // The invalid run ended at the last valid y, so this extra point joins it to
                    // the new valid value. lastWasValid is false only after an invalid sample has
                    // opened a list, so invalidLines has a last list here.
                    if (!lastWasValid)
                    {
                        //if the last point isn't valid, add one extra point
                        invalidLines.Last().Add(destPoint);
                    }

                    if (!validExists)
                    {
                        //start a line
                        validLines.Add(new List<Point>());
                        validExists = true;
                    }

                    // A corner is added only between two consecutive valid samples more than 2 px
                    // apart. The corner at (new x, previous y) gives a horizontal segment and then
                    // a vertical one. Example: previous (100, 50) and new (110, 30) give the
                    // corner (110, 50). After an invalid run lastWasValid is still false here, so
                    // no corner is added and the invalid connector is used instead.
                    if (chartObject.RenderAsSteps & lastWasValid)
                    {
                        //add one line for step rendering
                        if ((destPoint.X - lastValidPoint.X > 2))
                        {
                            validLines.Last().Add(new Point(destPoint.X, lastValidPoint.Y));
                        }
                    }


                    // Added after the corner so the polyline reaches the corner first.
                    validLines.Last().Add(destPoint);

                    lastWasInvalid = false;
                    lastWasValid = true;
                    // Kept as the height for the next step corner and for the flat line of any
                    // invalid run that follows.
                    lastValidPoint = destPoint;

                    //check if this point is in valid range
                    if (chartObject.IsLimitCheck)
                    {
                        // Each case marks a valid sample as violating when its data y meets the
                        // condition. A violating sample is appended to the open violation list, or
                        // opens a new one. A passing sample closes the run, so the next violation
                        // starts a new list. LimitCheckType values without a case leave the lists
                        // untouched.
                        switch (chartObject.LimitCheckType)
                        {
                            // Marks values strictly above LimitMax or strictly below LimitMin.
                            // Example: with min 1 and max 5, 6 is marked but 5 is not.
                            case LimitCheckType.OutOfRange:
                                {
                                    if (lastPoint.Y > chartObject.LimitMax || lastPoint.Y < chartObject.LimitMin)
                                    {
                                        if (!limitValidLineExists)
                                        {
                                            limitInValidLines.Add(new List<Point>());
                                            limitValidLineExists = true;
                                        }

                                        limitInValidLines.Last().Add(destPoint);
                                    }
                                    else
                                    {
                                        limitValidLineExists = false;
                                    }
                                }
                                break;
                            // The inverse band: only values strictly between LimitMin and LimitMax
                            // are marked, so values equal to either bound are not.
                            case LimitCheckType.WithInRange:
                                {
                                    if (lastPoint.Y < chartObject.LimitMax && lastPoint.Y > chartObject.LimitMin)
                                    {
                                        if (!limitValidLineExists)
                                        {
                                            limitInValidLines.Add(new List<Point>());
                                            limitValidLineExists = true;
                                        }

                                        limitInValidLines.Last().Add(destPoint);
                                    }
                                    else
                                    {
                                        limitValidLineExists = false;
                                    }
                                }
                                break;
                            // Compares against LimitMax only; LimitMin plays no part in this case.
                            case LimitCheckType.LessThanLimit:
                                {
                                    if (lastPoint.Y < chartObject.LimitMax)
                                    {
                                        if (!limitValidLineExists)
                                        {
                                            limitInValidLines.Add(new List<Point>());
                                            limitValidLineExists = true;
                                        }

                                        limitInValidLines.Last().Add(destPoint);
                                    }
                                    else
                                    {
                                        limitValidLineExists = false;
                                    }

                                }
                                break;
                            // Also uses LimitMax only, marking values strictly above it.
                            case LimitCheckType.MoreThanLimit:
                                {
                                    if (lastPoint.Y > chartObject.LimitMax)
                                    {
                                        if (!limitValidLineExists)
                                        {
                                            limitInValidLines.Add(new List<Point>());
                                            limitValidLineExists = true;
                                        }

                                        limitInValidLines.Last().Add(destPoint);
                                    }
                                    else
                                    {
                                        limitValidLineExists = false;
                                    }
                                }
                                break;
                        }
                    }
                }
                else
                {
                    //if the last point is valid, add one extra point
                    if (lastWasValid & validExists)
                    {
                        // Extends the valid line flat to this invalid sample's x at the last valid
                        // height, so the valid trace ends where the invalid run starts. This is
                        // skipped when the range opens invalid, because no valid line exists yet.
                        validLines.Last().Add(new Point(destPoint.X, lastValidPoint.Y));
                    }

                    // Any later valid sample must now open a new list in validLines.
                    validExists = false;

                    //create a new line if the last point isn't in valid
                    if (!lastWasInvalid)
                    {
                        // The first invalid sample of a run opens a new list that starts at the
                        // last valid y, or at the baseline if nothing valid came before. Later
                        // samples in the same run only append at that same y, so the run stays
                        // flat.
                        invalidLines.Add(new List<Point>());
                        invalidLines.Last().Add(new Point(destPoint.X, lastValidPoint.Y));
                        lastWasInvalid = true;
                        lastWasValid = false;
                    }
                    else
                    {
                        invalidLines.Last().Add(new Point(destPoint.X, lastValidPoint.Y));
                        lastWasValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws a multi-bit bus as two polylines at fixed data heights: a high rail at y 1.0 and a
        /// low rail at y 0. The rails cross at y 0.5 at each value change, with shoulders
        /// segmentWidth px to either side. Only the first index of each run of equal yLongValues is
        /// processed. A value equal to valueRangeMin draws only the low rail, one equal to
        /// valueRangeMax draws only the high rail, and any other value draws both. Each change also
        /// labels the run that just ended.
        /// </summary>
        protected virtual void BuildBusPoints(
            List<Point> points, 
            List<long> xLongValues, 
            List<long> yLongValues, 
            long valueRangeMin, 
            long valueRangeMax,
            Brush labelBrush,
            int startIndex, 
            int count, 
            MatrixTransform transformMatrix, 
            List<List<Point>> validLines, 
            List<List<Point>> invalidLines, 
            List<List<Point>> highlightedLines)
        {
            Point center = new Point(0, 0);
            Point zeroPoint = transformMatrix.Transform(new Point(0, 0));
            Point lowPoint, highPoint;

            // Starting value only. Every RenderDigitalValue call sits in an i != startIndex
            // branch, and the first pass is at startIndex and sets lastValue at its end, so this
            // value is never printed.
            long lastValue = Int64.MaxValue;

            long minValue = valueRangeMin;
            long maxValue = valueRangeMax;
            List<Point> highPoints = new List<Point>();
            List<Point> lowPoints = new List<Point>();

            bool pointLeftExist, pointRightExist;
            Size sizeForValue = new Size();

            // Pixel width of each crossing shoulder. Transitions closer together than twice this
            // width are drawn without the shoulder offset.
            const int segmentWidth = 3;

            // Index of the previously processed transition, -1 before the first pass. It is used
            // to size the label area.
            int lastPointIndex = -1;

            // With no bus values nothing is drawn and the output lists stay unchanged.
            if (yLongValues == null)
            {
                return;
            }

            // Here count is a length, so the window runs from startIndex to startIndex + count -
            // 1.
            for (int i = startIndex; i < startIndex + count; i++)
            {
                // Stops at the first index outside either input list. A negative startIndex draws
                // nothing.
                if (i < 0 || i >= yLongValues.Count || i >= points.Count)
                {
                    break;
                }


                if (XAxisDataType == XAxisDataType.Double)
                {
                    highPoint = points[i];
                }
                else if (XAxisDataType == XAxisDataType.Long)
                {
                    highPoint = new Point(xLongValues[i], points[i].Y);
                }
                else
                {
                    throw new NotImplementedException();
                }

                // Only the data x is kept. The y values come from the fixed heights 0, 0.5 and
                // 1.0, not from the sample.
                double destPointX = highPoint.X;

                long currentValue = yLongValues[i];
                bool hasInterval = false;
                int nextValueFirstShowIndex = -1;

                // Finds nextValueFirstShowIndex, the first later index in the window whose value
                // differs. It serves as the right neighbour for the shoulder test and as the next
                // loop index. Example: values 5, 5, 7 starting at index 0 give 2.
                for (int pointInfoIndex = i + 1; pointInfoIndex < startIndex + count && pointInfoIndex < yLongValues.Count && pointInfoIndex < points.Count; pointInfoIndex++)
                {
                    //find the first different value(not the first data point)
                    // with the bound 'count + startIndex', each segment will only show once
                    if (yLongValues[pointInfoIndex] != currentValue)
                    {
                        hasInterval = true;
                        nextValueFirstShowIndex = pointInfoIndex;
                        break;
                    }
                }
                
                // Both shoulders are drawn unless a neighbouring transition lies within 2 ×
                // segmentWidth px. sizeForValue stays zero on the first pass.
                pointLeftExist = true;
                pointRightExist = true;
                sizeForValue = new Size();

                //create single data point in the graph
                
                highPoint = transformMatrix.Transform(new Point(destPointX, 1.0)); // 1.0 == HighThreshold

                //judge if it should hide the vertical line and value text
                if (i > startIndex && (lastPointIndex >= 0))
                {
                    // The previous transition's data x, read from the same source as this one's.
                    double lastPointValidDestX = XAxisDataType == XAxisDataType.Long ? xLongValues[lastPointIndex] : points[lastPointIndex].X;

                    Point lastPointWithYAxisMax = transformMatrix.Transform(new Point(lastPointValidDestX, 1.0)); // 1.0 == HighThreshold

                    // Screen x gap from the previous transition. Example: a gap of 4 px is under 6
                    // px, so the left shoulder is dropped and the crossing starts at x itself.
                    if ((highPoint.X - lastPointWithYAxisMax.X) < segmentWidth * 2)
                    {
                        pointLeftExist = false;
                    }

                    // sizeForValue becomes the label box for the run that just ended. Its width is
                    // the span from the previous transition to this one, and its height is the
                    // distance from the low rail to the high rail at the previous x.
                    Point lastPoint = transformMatrix.Transform(new Point(lastPointValidDestX, 0d));

                    sizeForValue.Width = highPoint.X - lastPointWithYAxisMax.X;
                    sizeForValue.Height = lastPoint.Y - highPoint.Y;
                }

                // The right-shoulder test uses the next change. It is skipped on the window's last
                // index or when no later value differs.
                if ((i < (startIndex + count - 1)) && hasInterval)
                {
                    double nextPointDestX = XAxisDataType == XAxisDataType.Long ? xLongValues[nextValueFirstShowIndex] : points[nextValueFirstShowIndex].X;
                    Point nextPointWithYAxisMax = transformMatrix.Transform(new Point(nextPointDestX, 1.0));

                    if ((nextPointWithYAxisMax.X - highPoint.X) < segmentWidth * 2)
                    {
                        pointRightExist = false;
                    }
                }

                // Value at the range minimum. If a high rail is open, it slopes to the middle and
                // ends there; the low rail gets a crossing. At the first index the low rail only
                // starts.
                if (currentValue == minValue)
                {
                    if (i == startIndex)
                    {
                        lowPoint = transformMatrix.Transform(new Point(destPointX, 0d));
                        lowPoints.Add(lowPoint);
                    }
                    else
                    {
                        // The finished high rail is handed to validLines and replaced by a new
                        // list, so later points do not extend the stored line.
                        if (highPoints.Count > 0)
                        {
                            highPoint = transformMatrix.Transform(new Point(destPointX, 1.0));
                            highPoint.X -= pointLeftExist ? segmentWidth : 0;
                            highPoints.Add(highPoint);

                            highPoint = transformMatrix.Transform(new Point(destPointX, 0.5)); //0.5 == MiddleThreshold
                            highPoints.Add(highPoint);

                            validLines.Add(highPoints);
                            highPoints = new List<Point>();
                        }

                        // The left shoulder is added only when a low rail is already open.
                        // Otherwise the new low rail starts at the crossing midpoint.
                        if (lowPoints.Count > 0)
                        {
                            lowPoint = transformMatrix.Transform(new Point(destPointX, 0d));
                            lowPoint.X -= pointLeftExist ? segmentWidth : 0;
                            lowPoints.Add(lowPoint);
                        }

                        highPoint =  transformMatrix.Transform(new Point(destPointX, 0.5)); //0.5 == MiddleThreshold
                        lowPoints.Add(highPoint);

                        lowPoint = transformMatrix.Transform(new Point(destPointX, 0d));
                        lowPoint.X += pointRightExist ? segmentWidth : 0;
                        lowPoints.Add(lowPoint);

                        // Labels the previous run. Its right end is this transition's point on the
                        // low rail.
                        RenderDigitalValue(lastValue, labelBrush, transformMatrix.Transform(new Point(destPointX, 0d)), sizeForValue);
                    }
                }
                else if (currentValue == maxValue)
                {
                    // Mirror of the minimum case: the high rail crosses and continues, and any
                    // open low rail rises to the middle and is closed.
                    if (i == startIndex)
                    {
                        highPoint =  transformMatrix.Transform(new Point(destPointX, 1.0)); //1.0 == HighThreshold
                        highPoints.Add(highPoint);
                    }
                    else
                    {
                        if (highPoints.Count > 0)
                        {
                            highPoint = transformMatrix.Transform(new Point(destPointX, 1.0)); //1.0 == HighThreshold
                            highPoint.X -= pointLeftExist ? segmentWidth : 0;
                            highPoints.Add(highPoint);
                        }

                        highPoint =  transformMatrix.Transform(new Point(destPointX, 0.5)); //0.5 == MiddleThreshold
                        highPoints.Add(highPoint);

                        highPoint = transformMatrix.Transform(new Point(destPointX, 1.0)); //1.0 == HighThreshold
                        highPoint.X += pointRightExist ? segmentWidth : 0;
                        highPoints.Add(highPoint);

                        // Closing the low rail at the midpoint narrows the bus to the single high
                        // line.
                        if (lowPoints.Count > 0)
                        {
                            lowPoint = transformMatrix.Transform(new Point(destPointX, 0d));
                            lowPoint.X -= pointLeftExist ? segmentWidth : 0;
                            lowPoints.Add(lowPoint);

                            lowPoint = transformMatrix.Transform(new Point(destPointX, 0.5)); //0.5 == MiddleThreshold
                            lowPoints.Add(lowPoint);

                            validLines.Add(lowPoints);
                            lowPoints = new List<Point>();
                        }

                        RenderDigitalValue(lastValue, labelBrush, transformMatrix.Transform(new Point(destPointX, 0d)), sizeForValue);
                    }
                }
                else
                {
                    // Any other value keeps both rails. Each rail gets a left shoulder, a middle
                    // point and a right shoulder at this x, which draws the crossing X. Example: x
                    // at 100 px gives rail points at 97, 100 (middle) and 103.
                    if (i == startIndex)
                    {
                        highPoint = transformMatrix.Transform(new Point(destPointX, 1.0)); //1.0 == HighThreshold
                        highPoints.Add(highPoint); 

                        lowPoint = transformMatrix.Transform(new Point(destPointX, 0d));
                        lowPoints.Add(lowPoint);
                    }
                    else
                    {
                        if (highPoints.Count > 0)
                        {
                            highPoint = transformMatrix.Transform(new Point(destPointX, 1.0)); //1.0 == HighThreshold
                            highPoint.X -= pointLeftExist ? segmentWidth : 0;
                            highPoints.Add(highPoint);
                        }

                        highPoint = transformMatrix.Transform(new Point(destPointX, 0.5)); //0.5 == MiddleThreshold
                        highPoints.Add(highPoint);

                        highPoint = transformMatrix.Transform(new Point(destPointX, 1.0)); //1.0 == HighThreshold
                        highPoint.X += pointRightExist ? segmentWidth : 0;
                        highPoints.Add(highPoint);

                        if (lowPoints.Count > 0)
                        {
                            lowPoint = transformMatrix.Transform(new Point(destPointX, 0d));
                            lowPoint.X -= pointLeftExist ? segmentWidth : 0;
                            lowPoints.Add(lowPoint);
                        }

                        lowPoint = transformMatrix.Transform(new Point(destPointX, 0.5)); //0.5 == MiddleThreshold
                        lowPoints.Add(lowPoint);

                        lowPoint = transformMatrix.Transform(new Point(destPointX, 0d));
                        lowPoint.X += pointRightExist ? segmentWidth : 0;
                        lowPoints.Add(lowPoint);

                        RenderDigitalValue(lastValue, labelBrush, transformMatrix.Transform(new Point(destPointX, 0d)), sizeForValue);
                    }
                }
                // Kept so that the next transition labels this run.
                lastValue = currentValue;

                lastPointIndex = i;

                // Jumps so that the loop's i++ lands on the next differing value. When no change
                // is left, i lands on the window's last index, which is then processed to close
                // and label the final run.
                if (hasInterval)
                {
                    i = nextValueFirstShowIndex - 1;
                }
                else
                {
                    // quit the for loop
                    if (i != startIndex + count - 1)
                    {
                        i = startIndex + count - 1 - 1;
                    }
                }
            }

            //create the rest of the lines
            if (highPoints.Count > 0)
            {
                // Rails still open when the loop ends are flushed, so the last run is drawn.
                validLines.Add(highPoints);
            }

            if (lowPoints.Count > 0)
            {
                validLines.Add(lowPoints);
            }
        }

        /// <summary>
        /// Places a label for a run whose screen span ends at lastDrawPoint.X and is
        /// sizeForValue.Width wide. The label is centred on the part of that span inside the
        /// canvas, and vertically between the rails. The text goes into
        /// mainCanvasOverlayRenderFrame only when the visible span is wider than the text plus 4
        /// px.
        /// </summary>
        private void RenderDigitalValue(long value, Brush brush, Point lastDrawPoint, Size sizeForValue)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.FontFamily = new FontFamily("Consolas");
            textBlock.FontSize = 14;
            textBlock.Text = FormatDigitalValue(value);

            textBlock.Foreground = brush;
            // The X and Y of GetTextSize's result are used as the text width and height.
            Point sizeOfText = GetTextSize(textBlock);
            double left;
            double showableWidth = 0;
            // The run starts left of the canvas, so the label is centred over the visible part
            // from 0 to the run's end. Example: end at 40 px with 20 px text gives left = 20 − 10
            // = 10 and a visible width of 40. This case is checked first, so a run past both edges
            // also takes this branch.
            if (lastDrawPoint.X - sizeForValue.Width < 0)
            {
                left = (lastDrawPoint.X / 2) - (sizeOfText.X / 2);
                showableWidth = lastDrawPoint.X;
            }
            else if (lastDrawPoint.X > mainCanvas.ActualWidth)
            {
                // The run ends right of the canvas, so the label is centred over the part from the
                // run's start to ActualWidth. Example: start at 700, canvas 800 and text 20 give
                // left = 700 + 50 − 10 = 740.
                left = lastDrawPoint.X - sizeForValue.Width + ((mainCanvas.ActualWidth - (lastDrawPoint.X - sizeForValue.Width)) / 2) - (sizeOfText.X / 2);
                showableWidth = mainCanvas.ActualWidth - (lastDrawPoint.X - sizeForValue.Width);
            }
            else
            {
                // The run is fully on the canvas, so the label is centred on its midpoint.
                // Example: a span from 100 to 160 with 30 px text gives left = 160 − 30 − 15 =
                // 115.
                left = lastDrawPoint.X - sizeForValue.Width / 2 - (sizeOfText.X / 2);
                showableWidth = sizeForValue.Width;
            }

            // The label is shown only when it keeps more than 2 px spare on each side. Narrower
            // runs get no text.
            if (showableWidth > (sizeOfText.X + 4))
            {
                Canvas.SetLeft(textBlock, left);
                // lastDrawPoint.Y is the low rail and sizeForValue.Height is the gap between the
                // rails, so this centres the text vertically between them.
                Canvas.SetTop(textBlock, lastDrawPoint.Y - sizeForValue.Height / 2 - (sizeOfText.Y / 2));
                mainCanvasOverlayRenderFrame.Children.Add(textBlock);
            }
        }

        /// <summary>
        /// Turns a value into label text by DigitalValueFormat: upper-case hex without a prefix,
        /// decimal, or the character with that code. Any other format throws
        /// NotImplementedException. Example: 255 gives FF in hex and 255 in decimal.
        /// </summary>
        private string FormatDigitalValue(ushort value)
        {
            switch (DigitalValueFormat)
            {
                case DigitalValueFormat.Hex:
                    return String.Format("{0:X}", value);
                case DigitalValueFormat.Decimal:
                    return String.Format("{0}", value);
                case DigitalValueFormat.Symbol:
                    return String.Format("{0}", (char) value);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The long version used by RenderDigitalValue. Hex of a negative long gives its 16-digit
        /// two's-complement form, and in an unchecked context the char cast keeps only the low 16
        /// bits.
        /// </summary>
        private string FormatDigitalValue(long value)
        {
            switch (DigitalValueFormat)
            {
                case DigitalValueFormat.Hex:
                    return String.Format("{0:X}", value);
                case DigitalValueFormat.Decimal:
                    return String.Format("{0}", value);
                case DigitalValueFormat.Symbol:
                    return String.Format("{0}", (char)value);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Splits a raw double array into valid and invalid runs like BuildPoints, but adds no step
        /// corners or limit checks. Here count is a length, so samples startIndex through
        /// startIndex + count − 1 are drawn. For Double, x is startTime plus period times the
        /// offset from startIndex: startTime 2, period 0.5 and i = startIndex + 4 give x 4.
        /// </summary>
        protected virtual void BuildLines(
            ChartObject chartObject,
            double[] points,
            long[] XLongValues,
            int startIndex, 
            int count, 
            double period, 
            double startTime, 
            ChartObjectData data, 
            MatrixTransform transformMatrix, 
            List<List<Point>> validLines, 
            List<List<Point>> invalidLines, 
            List<List<Point>> highlightedLines)
        {
            bool lastWasInvalid = false;
            bool validExists = false;
            bool lastWasValid = true;
            Point lastValidPoint = new Point(0, 0);
            Point lastPoint;
            Point destPoint;
            Point center = transformMatrix.Transform(new Point(0, 0));

            // construct  the lines
            for (int i = startIndex; i < startIndex + count; i++)
            {
                if (XAxisDataType == XAxisDataType.Double)
                {
                    lastPoint = new Point(startTime + period * (i - startIndex), points[i]);
                    destPoint = transformMatrix.Transform(lastPoint);
                }
                else if (XAxisDataType == XAxisDataType.Long)
                {
                    lastPoint = new Point(XLongValues[i], points[i]);
                    destPoint = transformMatrix.Transform(lastPoint);
                }
                else
                {
                    throw new NotImplementedException();
                }

                if (i == startIndex)
                {
                    // Seeds the flat height at the screen y of data 0, used when an invalid run
                    // opens the window.
                    lastValidPoint = new Point(destPoint.X, center.Y);
                }

                if (IsValidMeasurement(lastPoint.Y))
                {
                    double percent = 0.01;
                    if (this.IsYAxisSameForAllTraces)
                    {
                        if ((chartObject.YAxisType == YAxisType.Left && AboutEqual(lastPoint.Y, StartY, SpanY * percent)) || 
                            (chartObject.YAxisType == YAxisType.Right && AboutEqual(lastPoint.Y, StartRightY, SpanRightY * percent)))
                        {
                            destPoint = new Point(destPoint.X, destPoint.Y - 2);
                        }
                    }
                    else
                    {
                        // Uses the overload that also takes the trace's horizontal scales.
                        // Otherwise the bottom test matches CorrectPointOnBottom.
                        Matrix data2Screen = Grid2DataTransformation(chartObject.VerticalOffset, chartObject.VerticalScale, chartObject.HorizontalAxisScale, chartObject.HorizontalAxisScaleLong);
                        Point zeroPoint = data2Screen.Transform(new Point(0, gridBase.StartY));
                        double yValue = zeroPoint.Y;
                        if (AboutEqual(yValue, lastPoint.Y, chartObject.VerticalScale * (gridBase.NumberYGrid + 1) * percent))
                        {
                            destPoint = new Point(destPoint.X, destPoint.Y - 2);
                        }
                    }

                    lastWasInvalid = false;

                    // Joins the pending flat invalid run to this valid value. This happens only
                    // after an invalid sample has opened a list.
                    if (!lastWasValid)
                    {
                        //if the last point isn't valid, add one extra point
                        invalidLines.Last().Add(destPoint);
                    }

                    // The first valid sample after a gap opens a new list. Both branches update
                    // lastValidPoint, which is the flat height for any later invalid run.
                    if (!validExists)
                    {
                        //start a line
                        validLines.Add(new List<Point>());
                        validLines.Last().Add(destPoint);
                        validExists = true;
                        lastWasValid = true;
                        lastValidPoint = destPoint;
                    }
                    else
                    {
                        validLines.Last().Add(destPoint);
                        lastWasValid = true;
                        lastValidPoint = destPoint;
                    }
                }
                else
                {
                    //if the last point is valid, add one extra point
                    if (lastWasValid & validExists)
                    {
                        // Extends the valid line flat to this x, so the valid trace ends where the
                        // gap begins.
                        validLines.Last().Add(new Point(destPoint.X, lastValidPoint.Y));
                    }

                    validExists = false;

                    //create a new line if the last point isn't in valid
                    if (!lastWasInvalid)
                    {
                        // The first invalid sample of a run opens a list at the last valid height.
                        // Later samples in the run append at that same height.
                        invalidLines.Add(new List<Point>());
                        invalidLines.Last().Add(new Point(destPoint.X, lastValidPoint.Y));
                        lastWasInvalid = true;
                        lastWasValid = false;
                    }
                    else
                    {
                        invalidLines.Last().Add(new Point(destPoint.X, lastValidPoint.Y));
                        lastWasValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws every sample as one continuous polyline. No sample is tested for validity, so each
        /// point goes into the single list added to validLines after the bottom-edge lift of
        /// CorrectPointOnBottom. x comes from the timing or from XLongValues, as in BuildLines.
        /// </summary>
        protected virtual void BuildLinesUShort(
            ChartObject chartObject,
            ushort[] points,
            long[] XLongValues,
            int startIndex, 
            int count, 
            double period, 
            double startTime, 
            ChartObjectData data, 
            MatrixTransform transformMatrix, 
            List<List<Point>> validLines, 
            List<List<Point>> invalidLines, 
            List<List<Point>> highlightedLines)
        {
            Point center = transformMatrix.Transform(new Point(0, 0));

            //create a list(vector) to store all the valid points
            validLines.Add(new List<Point>());

            // construct  the lines
            for (int i = startIndex; i < startIndex + count; i++)
            {
                Point lastPoint;
                Point destPoint;
                if (XAxisDataType == XAxisDataType.Double)
                {
                    lastPoint = new Point(startTime + period * (i - startIndex), points[i]);
                    destPoint = transformMatrix.Transform(lastPoint);
                }
                else if (XAxisDataType == XAxisDataType.Long)
                {
                    lastPoint = new Point(XLongValues[i], points[i]);
                    destPoint = transformMatrix.Transform(lastPoint);
                }
                else
                {
                    throw new NotImplementedException();
                }

                this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                validLines.Last().Add(destPoint);
            }
        }

        /// <summary>
        /// Create digital lines for short type. 
        /// For digital waveform, min means the value in the low threshold, max means the value in the high threshold.
        /// Avg is invalid.
        /// </summary>
        protected virtual void BuildDigitalShortLines(
            ChartObject chartObject,
            short[] min,
            short[] avg,
            short[] max,
            long[] XLongValues,
            int startIndex,
            int count,
            double period,
            double startTime,
            ChartObjectData data,
            MatrixTransform transformMatrix,
            List<List<Point>> validLines,
            List<List<Point>> invalidLines,
            List<List<Point>> highlightedLines)
        {
            transformMatrix.Transform(new Point(0, 0));

            //create a list(vector) to store all the valid points
            validLines.Add(new List<Point>());

            // Every point from either mode goes into the single list added to validLines above.
            Point lastPoint;
            Point destPoint;

            // construct  the lines
            if (min != null && max != null)
            {
                // Min/max mode: each sample adds its min and then its max at the same x, so the
                // polyline draws a vertical bar per sample, joined to the next sample's min.
                // Example: samples (min 0, max 1) and then (min 1, max 1) give (x0, 0), (x0, 1),
                // (x1, 1), (x1, 1).
                for (int i = startIndex; i < startIndex + count; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        short value;
                        if (j == 0)
                        {
                            value = min[i];
                        }
                        else
                        {
                            value = max[i];
                        }

                        if (XAxisDataType == XAxisDataType.Double)
                        {
                            lastPoint = new Point(startTime + period * (i - startIndex), value);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else if (XAxisDataType == XAxisDataType.Long)
                        {
                            lastPoint = new Point(XLongValues[i], value);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }

                        this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                        validLines.Last().Add(destPoint);
                    }
                }
            }
            else
            {
                // Avg mode, taken when min or max is null, so avg must then be non-null. It draws
                // a step trace: when a value differs from the previous one, a corner at this x
                // with the previous value comes first. Example: avg 0, 0, 1 at x 0, 1, 2 gives
                // (0,0), (1,0), (2,0), (2,1).
                for (int i = startIndex; i < startIndex + count; i++)
                {
                    // 如果跟前一个点不一样，需要画一个垂直线图示
                    if (i > startIndex && avg[i - 1] != avg[i])
                    {
                        if (XAxisDataType == XAxisDataType.Double)
                        {
                            lastPoint = new Point(startTime + period * (i - startIndex), avg[i - 1]);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else if (XAxisDataType == XAxisDataType.Long)
                        {
                            // In Long mode the corner uses this sample's x from XLongValues,
                            // paired with the previous value.
                            lastPoint = new Point(XLongValues[i], avg[i - 1]);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }

                        this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                        validLines.Last().Add(destPoint);
                    }

                    // 实际数据点
                    if (XAxisDataType == XAxisDataType.Double)
                    {
                        lastPoint = new Point(startTime + period * (i - startIndex), avg[i]);
                        destPoint = transformMatrix.Transform(lastPoint);
                    }
                    else if (XAxisDataType == XAxisDataType.Long)
                    {
                        lastPoint = new Point(XLongValues[i], avg[i]);
                        destPoint = transformMatrix.Transform(lastPoint);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }

                    this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                    validLines.Last().Add(destPoint);
                }
            }
        }



        /// <summary>
        /// Create digital lines for ushort type. 
        /// For digital waveform, min means the value in the low threshold, max means the value in the high threshold.
        /// Avg is invalid.
        /// </summary>
        protected virtual void BuildDigitalLines(
            ChartObject chartObject,
            ushort[] min,
            ushort[] avg,
            ushort[] max,
            long[] XLongValues,
            int startIndex,
            int count,
            double period,
            double startTime,
            ChartObjectData data,
            MatrixTransform transformMatrix,
            List<List<Point>> validLines,
            List<List<Point>> invalidLines,
            List<List<Point>> highlightedLines)
        {
            transformMatrix.Transform(new Point(0, 0));

            //create a list(vector) to store all the valid points
            validLines.Add(new List<Point>());

            Point lastPoint;
            Point destPoint;

            // construct  the lines
            if (min != null && max != null)
            {
                // Keeps the polyline continuous. anotherValue holds the level the line last ended
                // on, starting at 0, and each sample is drawn starting from that level. Every pass
                // assigns lastValue, and currentValue is read only when twoToFour is set, which is
                // also when it is assigned, so neither starting value is drawn.
                ushort lastValue = 10;
                ushort currentValue = 10;
                ushort anotherValue = 0;
                for (int i = startIndex; i < startIndex + count; i++)
                {
                     bool twoToFour;

                    // fix the value, so the line will always display at the top of the canvas, and draw in one loop
                    if (min[i] != max[i])
                    {
                        // Min and max differ, so both are drawn at this x. If anotherValue equals
                        // min, min comes first; otherwise max comes first. The second value
                        // becomes the new anotherValue. Example: anotherValue 0 with min 0 and max
                        // 1 gives 0 then 1, and leaves 1.
                        twoToFour = true;
                        if (anotherValue == min[i])
                        {
                            lastValue = min[i];
                            currentValue = max[i];
                        }
                        else
                        {
                            lastValue = max[i];
                            currentValue = min[i];
                        }
                        anotherValue = currentValue;
                    }
                    else
                    {
                        // Min and max are equal. An unchanged level gives one point, and a changed
                        // level gives a vertical from the old level to the new one. Example:
                        // anotherValue 1 with both values 0 gives 1 then 0. On the first sample, a
                        // nonzero level draws a vertical from 0.
                        twoToFour = false;
                        lastValue = min[i];
                        if (lastValue != anotherValue)
                        {
                            twoToFour = true;
                            lastValue = anotherValue;
                            currentValue = min[i];
                            anotherValue = currentValue;
                        }
                        else
                        {
                            anotherValue = lastValue;
                        }
                    }

                    // one loop quickly rendering
                    if (XAxisDataType == XAxisDataType.Double)
                    {
                        lastPoint = new Point(startTime + period * (i - startIndex), lastValue);
                        destPoint = transformMatrix.Transform(lastPoint);
                    }
                    else if (XAxisDataType == XAxisDataType.Long)
                    {
                        lastPoint = new Point(XLongValues[i], lastValue);
                        destPoint = transformMatrix.Transform(lastPoint);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }

                    this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                    validLines.Last().Add(destPoint);

                    // if it is the two threshold types.

                    if (twoToFour)
                    {
                        // two threshold types
                        if (XAxisDataType == XAxisDataType.Double)
                        {
                            // A second point at the same x completes this sample's vertical edge.
                            lastPoint = new Point(startTime + period * (i - startIndex), currentValue);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else if (XAxisDataType == XAxisDataType.Long)
                        {
                            lastPoint = new Point(XLongValues[i], currentValue);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }

                        this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                        validLines.Last().Add(destPoint);
                    }
                }
            }
            else
            {
                // Avg mode behaves as in BuildDigitalShortLines, on ushort data: a corner with the
                // previous value comes before each changed value.
                for (int i = startIndex; i < startIndex + count; i++)
                {

                    // 如果跟前一个点不一样，需要画一个垂直线图示
                    if (i > startIndex && avg[i - 1] != avg[i])
                    {
                        if (XAxisDataType == XAxisDataType.Double)
                        {
                            lastPoint = new Point(startTime + period * (i - startIndex), avg[i - 1]);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else if (XAxisDataType == XAxisDataType.Long)
                        {
                            lastPoint = new Point(XLongValues[i], avg[i - 1]);
                            destPoint = transformMatrix.Transform(lastPoint);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }

                        this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                        validLines.Last().Add(destPoint);
                    }

                    // 实际数据点
                    if (XAxisDataType == XAxisDataType.Double)
                    {
                        lastPoint = new Point(startTime + period * (i - startIndex), avg[i]);
                        destPoint = transformMatrix.Transform(lastPoint);
                    }
                    else if (XAxisDataType == XAxisDataType.Long)
                    {
                        lastPoint = new Point(XLongValues[i], avg[i]);
                        destPoint = transformMatrix.Transform(lastPoint);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }

                    this.CorrectPointOnBottom(chartObject, lastPoint, ref destPoint);

                    validLines.Last().Add(destPoint);
                }
            }
        }

        /// <summary>
        /// Correct Point On Bottom
        /// </summary>
        protected virtual void CorrectPointOnBottom(ChartObject chartObject, Point dataPoint, ref Point point)
        {
            //here need to handle when the value shown on the bottom
            //but its value is not the minimum
            double percent = 0.01;
            // Shared bottom-edge test. dataPoint supplies the data values for the test, and only
            // the screen point passed by ref changes, moved 2 px up the screen. With one shared
            // axis, the value is matched by AboutEqual to StartY or StartRightY, depending on the
            // trace's axis side, with a tolerance of 1% of that axis span. Example: SpanY 20 gives
            // 0.2.
            if (this.IsYAxisSameForAllTraces)
            {
                // make it visible when the value shows on the bottom but is not the min
                if ((chartObject.YAxisType == YAxisType.Left && AboutEqual(dataPoint.Y, StartY, SpanY * percent)) || 
                    (chartObject.YAxisType == YAxisType.Right && AboutEqual(dataPoint.Y, StartRightY, SpanRightY * percent)))
                {
                    point = new Point(point.X, point.Y - 2);
                }
            }
            else
            {
                // With per-trace axes, the grid's StartY is passed through Grid2DataTransformation
                // with this trace's offset and scale, and the result's y is the bottom value. The
                // tolerance is VerticalScale × (NumberYGrid + 1) × 1%, so scale 0.5 with 9 grid
                // lines gives 0.05.
                Matrix data2Screen = Grid2DataTransformation(chartObject.VerticalOffset, chartObject.VerticalScale);
                Point zeroPoint = data2Screen.Transform(new Point(0, gridBase.StartY));
                double yValue = zeroPoint.Y;

                if (AboutEqual(yValue, dataPoint.Y, chartObject.VerticalScale * (gridBase.NumberYGrid + 1) * percent))
                {
                    point = new Point(point.X, point.Y - 2);
                }
            }
        }
    }
}
