/*
 * Lays out a chart grid in data coordinates: vertical lines across the X range, horizontal lines
 * across the Y range, and an index label for each line, with a second label set for the right
 * side. Callers set the range and interior line counts, then call GenerateGridLines, which
 * rebuilds every list and records the bounding rectangle. The Line and TextBlock objects are only
 * created here, not added to any panel.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class GridBase
    {
        public enum GridTypeEnum { Major, Minor };
        /// <summary>
        /// Interior line counts: each axis gets this many plus two edge lines, so the default 9
        /// gives 11 X lines and 10 intervals.
        /// </summary>
        private int numberYGrid = 7;
        private int numberXGrid = 9;

        /// <summary>
        /// The range defaults to -1 to 1 on both axes until set.
        /// </summary>
        private double startY = -1;
        private double endY = 1;
        private double startX = -1;
        private double endX = 1;

        private List<Line> xDataLines = new List<Line>();
        private List<Line> yDataLines = new List<Line>();

        private List<TextBlock> yLabels = new List<TextBlock>();
        private List<TextBlock> rightyLabels = new List<TextBlock>();
        private List<TextBlock> xLabels = new List<TextBlock>();

        /// <summary>
        /// Stays a zero-sized rectangle at the origin until GenerateGridLines records the bounds.
        /// </summary>
        private Rect maxRectangle = new Rect(new Point(0, 0), new Point(0, 0));

        public TextBlock YLabel = new TextBlock();
        public TextBlock YRightLabel = new TextBlock();
        public TextBlock XLabel = new TextBlock();
        public GridBase()
        {
        }

        public List<Line> XDataLines
        {
            get
            {
                return xDataLines;
            }
            set
            {
                xDataLines = value;
            }
        }
        public List<Line> YDataLines
        {
            get
            {
                return yDataLines;
            }
            set
            {
                yDataLines = value;
            }
        }

        public List<TextBlock> YLabels
        {
            get
            {
                return yLabels;
            }
            set
            {
                yLabels = value;
            }
        }
        public List<TextBlock> RightYLabels
        {
            get
            {
                return rightyLabels;
            }
            set
            {
                rightyLabels = value;
            }
        }
        public List<TextBlock> XLabels
        {
            get
            {
                return xLabels;
            }
            set
            {
                xLabels = value;
            }
        }

        public Rect MaxRectangle
        {
            get { return maxRectangle; }
            set { maxRectangle = value; }
        }

        /// <summary>
        /// The fields of maxRectangle are assigned in place because Rect is a struct; going through
        /// the MaxRectangle property would change a copy. WPF's Rect rejects a negative Width or
        /// Height, so x2 below x1 or y2 below y1 throws.
        /// </summary>
        public void SetMaxRectangle(double x1, double y1, double x2, double y2)
        {
            maxRectangle.X = x1;
            maxRectangle.Y = y1;
            maxRectangle.Width = x2 - x1;
            maxRectangle.Height = y2 - y1;
        }

        public int NumberYGrid
        {
            get { return numberYGrid; }
            set { numberYGrid = value; }
        }

        public int NumberXGrid
        {
            get { return numberXGrid; }
            set { numberXGrid = value; }
        }

        public double StartY
        {
            get { return startY; }
            set { startY = value; }
        }
        public double EndY
        {
            get { return endY; }
            set { endY = value; }
        }

        public double StartX
        {
            get { return startX; }
            set { startX = value; }
        }
        public double EndX
        {
            get { return endX; }
            set { endX = value; }
        }

        /// <summary>
        /// Spacing between horizontal lines: with the default -1 to 1 and 7 interior lines, 2 / 8
        /// gives 0.25.
        /// </summary>
        public double verticalScale
        {
            get
            {
                return (this.EndY - this.StartY) / (this.NumberYGrid + 1);
            }
        }
        /// <summary>
        /// Spacing between vertical lines: -1 to 1 with 9 interior lines gives 2 / 10 = 0.2.
        /// </summary>
        public double HorizontalScale
        {
            get
            {
                return (this.EndX - this.StartX) / (this.NumberXGrid + 1);
            }
        }

        public double SpanY
        {
            get
            {
                return this.EndY - this.StartY;
            }
        }
        public double SpanX
        {
            get
            {
                return this.EndX - this.StartX;
            }
        }

        #region Generate Grid Lines

        /// <summary>
        /// This function will generate the internal datapoints required to draw
        /// a grid line.
        /// </summary>
        public void GenerateGridLines()
        {
            double startTry = 0;
            double startYTry = 0;

            double endTry = 0;
            double endYTry = 0;

            startTry = StartX;
            startYTry = StartY;
            endTry = EndX;
            endYTry = EndY;

            // The same list instances are emptied and refilled, so repeated calls replace earlier
            // output and anyone holding these lists sees the new contents.
            this.XDataLines.Clear();
            this.YDataLines.Clear();

            this.XLabels.Clear();
            this.YLabels.Clear();
            this.RightYLabels.Clear();

            // Runs from 0 to NumberXGrid + 1 inclusive; with defaults the lines fall at about -1,
            // -0.8, and so on up to 1, each spanning StartY to EndY.
            for (int i = 0; i <= numberXGrid + 1; i++)
            {
                Line line = new Line();
                double temp = StartX + (i * HorizontalScale);

                line.X1 = temp;
                line.Y1 = startYTry;
                line.X2 = temp;
                line.Y2 = endYTry;

                this.XDataLines.Add(line);

                TextBlock label = new TextBlock();
                // Labels carry the line index, not the coordinate, formatted with the invariant
                // culture so the text is the same in every locale.
                label.Text = i.ToString(CultureInfo.InvariantCulture);
                this.XLabels.Add(label);
            }

            for (int i = 0; i <= numberYGrid + 1; i++)
            {
                Line line = new Line();
                double temp = StartY + (i * verticalScale);

                line.X1 = startTry;
                line.Y1 = temp;
                line.X2 = endTry;
                line.Y2 = temp;

                this.YDataLines.Add(line);

                TextBlock label = new TextBlock();
                label.Text = i.ToString(CultureInfo.InvariantCulture);
                label.IsHitTestVisible = false;
                // The label's Canvas top is the data-space Y value; X labels get no position here.
                Canvas.SetTop(label, temp);
                this.YLabels.Add(label);

                // A separate TextBlock is made for the right side because a WPF element can belong
                // to only one parent panel.
                label = new TextBlock();
                label.Text = i.ToString(CultureInfo.InvariantCulture);
                label.IsHitTestVisible = false;
                Canvas.SetTop(label, temp);
                this.RightYLabels.Add(label);
            }

            this.SetMaxRectangle(startTry, startYTry, endTry, endYTry);
        }
        #endregion

    }
}
