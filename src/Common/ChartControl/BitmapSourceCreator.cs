using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;


namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Provides low level drawing functions that assume speed is of the upmost importance
    /// </summary>
    public class BitmapSourceCreator
    {
        #region Variables

        /// <summary>
        /// Width of the bitmap
        /// </summary>
        public int BitmapWidth
        {
            get;
            private set;
        }

        /// <summary>
        /// Height of the bitmap
        /// </summary>
        public int BitmapHeight
        {
            get;
            private set;
        }


        /// <summary>
        /// Pixel array that will be used when calling InvalidateVisual to redraw the screen
        /// </summary>
        protected byte[] PixelData;
        /// <summary>
        /// Total number of pixels in the chart
        /// </summary>
        public int PixelCount { get { return BitmapWidth * BitmapHeight; } }

        /// <summary>
        /// Sync variable for writing to pixel data from
        /// </summary>
        protected Object PixelDataLock = new Object();
        
        /// <summary>
        /// Custom palette that can be quicker to draw
        /// </summary>
        protected BitmapPalette Palette;
        /// <summary>
        /// Color values that go into the palette
        /// </summary>
        protected System.Windows.Media.Color[] PaletteColors;
        /// <summary>
        /// Index of the transparent color. Useful for clearing the pixel array quickly
        /// </summary>
        protected const int TRANSPARENT_COLOR_INDEX = 0;
        /// <summary>
        /// Max number of colors that can be used in a scaled screen (256)
        /// </summary>
        protected const int PALETTE_COLOR_COUNT = 256;
        /// <summary>
        /// Number of colors that have currently been added to the palette
        /// </summary>
        protected byte PaletteColorsCount;
        /// <summary>
        /// Not a Point (used to tell DrawLine that it does not need to check hit detection)
        /// </summary>
        private readonly Point NOT_A_POINT = new Point(Double.NaN, Double.NegativeInfinity);

        /// <summary>
        /// X and Y values of DPI for generating and drawing frames
        /// </summary>
        protected double DpiX, DpiY;
        /// <summary>
        /// Whether the class is able to render visuals
        /// </summary>
        public bool IsAbleToRender;
        #endregion
        #region Functions
        /// <summary>
        /// Default Constructor
        /// </summary>
        public BitmapSourceCreator()
        {
            // PixelData and the palette stay null with this constructor. While PaletteColors is
            // null, GetColorIndex returns 0.
            IsAbleToRender = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="width">Width of the image</param>
        /// <param name="height">Height of the image</param>
        /// <param name="dpiX">DPI in the X axis</param>
        /// <param name="dpiY">DPI in the Y axis</param>
        public BitmapSourceCreator(int width, int height, double dpiX, double dpiY)
        {
            BitmapWidth = width;
            BitmapHeight = height;
            DpiX = dpiX;
            DpiY = dpiY;
            // The palette must exist before any colour index is handed out. PixelData holds one
            // byte per pixel, and each byte is a palette index.
            ClearPalette();
            PixelData = new byte[PixelCount];

            IsAbleToRender = true;
        }

        /// <summary>
        /// Sets the default palette color values to transparent
        /// </summary>
        /// <returns>The default palette color array</returns>
        protected static System.Windows.Media.Color[] SetDefaultPaletteColors()
        {
            System.Windows.Media.Color[] colors = new System.Windows.Media.Color[PALETTE_COLOR_COUNT];
            for (int i = 0; i < PALETTE_COLOR_COUNT; i++)
            {
                colors[i] = System.Windows.Media.Colors.Transparent;
            }
            return colors;
        }

        /// <summary>
        /// Generates a bitmap palette with the current colors in the palette array.
        /// This allows the DrawImpl to more quickly read from the pixel array and output to the image.
        /// Only generates the palette if the palette array exists.
        /// </summary>
        public virtual void GeneratePalette()
        {
            if (PaletteColors != null)
            {
                // Generate a bitmap palette from the palette colors.
                Palette = new BitmapPalette(PaletteColors);
            }
        }


        /// <summary>
        /// Clear dot color values from the palette (set them to transparent)
        /// </summary>
        public void ClearPalette()
        {
            // reset the palette to the default (transparent) colors
            PaletteColors = SetDefaultPaletteColors();
            // Index 0 is reserved for transparent, so the first colour added gets index 1, and
            // zeroed pixels show as transparent.
            PaletteColorsCount = 1;

            // re-generate the Palette
            GeneratePalette();
        }

        /// <summary>
        /// It determines what color in the palette to search for.
        /// It then searches for that color. If, the color has to be added to the palette, it does that as well.
        /// </summary>
        /// <param name="color">The color to look for within the current palette or add to the current palette.</param>
        /// <returns>The index of the color within the palette.</returns>
        public byte GetColorIndex(System.Windows.Media.Color color)
        {
            // check for null
            if (PaletteColors == null) return PaletteColorsCount;

            // Adds a color to the current palette.
            byte colorIndex;

            // Search for the color in the current palette.
            //it maps a color index to the palette color
            for (colorIndex = 0; colorIndex < PaletteColorsCount; ++colorIndex)
            {
                // The search starts at 0, so asking for Colors.Transparent returns 0 without
                // adding an entry. A new colour is stored in PaletteColors only, and Palette
                // reflects it after the next GeneratePalette call.
                if (PaletteColors[colorIndex] == color)
                {
                    // Return the index of the found color.
                    // the pixelColor gets set to its own index number, which is used 
                    //by the render to find what index to use to draw it
                    return colorIndex;
                }
            }

            // Add the color to the palette since it was not found.
            PaletteColors[PaletteColorsCount] = color;

            return PaletteColorsCount++;
        }

        /// <summary>
        /// Set a pixel with a color index in the PixelData array
        /// </summary>
        /// <param name="x">X coordinate of the pixel</param>
        /// <param name="y">Y coordinate of the pixel</param>
        /// <param name="colorIndex">Color index that will be used to set the pixel</param>
        protected void SetPixel(int x, int y, byte colorIndex)
        {
            // SetPixel takes PixelDataLock itself. The NoLock variant is for callers already
            // inside the lock, such as the line drawers.
            lock (PixelDataLock)
            {
                SetPixelNoLock(x, y, colorIndex);
            }
        }

        /// <summary>
        /// Set a pixel with a color index in the PixelData array
        /// </summary>
        /// <param name="x">X coordinate of the pixel</param>
        /// <param name="y">Y coordinate of the pixel</param>
        /// <param name="colorIndex">Color index that will be used to set the pixel</param>
        protected void SetPixelNoLock(int x, int y, byte colorIndex)
        {
            // bounds exceeded? Probably because of a scrollbar or ZOOM event.
            if (x >= 0 && x < BitmapWidth && y >= 0 && y < BitmapHeight)
            {
                // The bitmap width is equal to a single row in the pixel data.
                // Multiplying the Y coordinate by the width gives the total length of the rows
                // traversed from the origin (0,0). Add to this total the x coordinate to get
                // to the point you want to travel to.
                int yOffset = y * BitmapWidth;
                // The layout is row-major. With width 800, pixel (3, 2) is at 2 * 800 + 3 = 1603.
                PixelData[yOffset + x] = colorIndex;
            }
        }

        /// <summary>
        /// Draw lines using the pixel array. Takes an array of x, y points and connects them
        /// </summary>
        /// <param name="points">Array of points to connect</param>
        /// <param name="colorIndex">Color index to set the line color to</param>
        public void DrawLines(Point[] points, byte colorIndex)
        {
                // Draw the lines
                for (int i = 1; i < points.Length; i++)
                {
                    // This overload truncates toward zero, while the checkHit overload uses
                    // Math.Floor. They differ for negatives: -0.5 becomes 0 here and -1 there.
                    DrawLine((int) points[i - 1].X, (int) points[i - 1].Y, (int) points[i].X, (int) points[i].Y, 0xFFFFFFFFu, colorIndex, 1);
                }
            
        }

        /// <summary>
        /// Draw lines using the pixel array. Takes a list of x, y points and connects them
        /// </summary>
        /// <param name="points">List of points to connect</param>
        /// <param name="colorIndex">Color index to set the line color to</param>
        /// <param name="thickness">Thickness of the line to draw (from 1 to infinity)</param>
        public bool DrawLines(List<Point> points, byte colorIndex, int thickness, uint dash, Point checkHit)
        {
            // Lists with fewer than two points draw nothing and return false. A hit on any segment
            // makes the result true, and every segment is still drawn.
            var ret = false;
                // Draw the lines
                for (int i = 1; i < points.Count; i++)
                {
                    if (DrawLine((int)Math.Floor(points[i - 1].X), (int)Math.Floor(points[i - 1].Y), (int)Math.Floor(points[i].X), (int)Math.Floor(points[i].Y), dash, colorIndex, thickness, checkHit))
                        ret = true;
                }
            return ret;
        }

        /// <summary>
        /// Draw lines using the pixel array. Takes a list of x, y points and connects them
        /// </summary>
        /// <param name="points">List of points to connect</param>
        /// <param name="colorIndex">Color index to set the line color to</param>
        /// <param name="thickness">Thickness of the line to draw (from 1 to infinity)</param>
        public void DrawLines(List<Point> points, byte colorIndex, int thickness, uint dash)
        {
            // Draw the lines
            for (int i = 1; i < points.Count; i++)
            {
                DrawLine((int) points[i - 1].X, (int) points[i - 1].Y, (int) points[i].X, (int) points[i].Y, dash, colorIndex, thickness);
            }
        }

        /// <summary>
        /// Draw lines using the pixel array. Takes a list of x, y points and connects them
        /// </summary>
        /// <param name="points">List of points to connect</param>
        /// <param name="colorIndex">Color index to set the line color to</param>
        public void DrawLines(List<Point> points, uint dash, byte colorIndex)
        {
            // Draw the lines
            for (int i = 1; i < points.Count; i++)
            {
                DrawLine((int) points[i - 1].X, (int) points[i - 1].Y, (int) points[i].X, (int) points[i].Y, dash, colorIndex, 1);
            }
        }

        public void SetPixel(Point point, byte colorIndex)
        {
            SetPixel((int)point.X, (int)point.Y, colorIndex);
        }

        public int PointsOffScreen(int x1, int y1, int x2, int y2)
        {
            var count = 0;

            // This counts how many ends (0, 1 or 2) have either coordinate outside the bitmap.
            // DrawLine replaces both ends when the count is 2.
            if (PointOffScreen(x1, true) || PointOffScreen(y1, false))
                count++;
            if (PointOffScreen(x2, true) || PointOffScreen(y2, false))
                count++;

            return count;
        }

        public bool PointOffScreen(int point, bool x)
        {
            // The range includes BitmapWidth and BitmapHeight, which are one past the last pixel
            // index.
            if (x)
                return ((point < 0 || point > BitmapWidth));
            else
                return ((point < 0 || point > BitmapHeight));
        }

        public int SnapToEdge(int pt, bool x)
        {
            long pt2 = pt;
            if (x)
            {
                // This picks the nearer edge, and long stops BitmapWidth - pt from overflowing.
                // Example with width 800: -50 snaps to 0 and 900 snaps to 800.
                if (Math.Abs(pt2) < Math.Abs(BitmapWidth - pt2))
                    return 0;
                else return BitmapWidth;
            }
            else
            {
                if (Math.Abs(pt2) < Math.Abs(BitmapHeight - pt2))
                    return 0;
                else return BitmapHeight;
            }
        }

        /// <summary>
        /// True means both ends lie beyond the same edge, so nothing of the segment can show.
        /// </summary>
        public bool InvalidPair(int x1, int y1, int x2, int y2)
        {
            // cannot draw a line if both points are off the same side of the screen
            if (x1 < 0 && x2 < 0)
                return true;
            if (x1 > BitmapWidth && x2 > BitmapWidth)
                return true;
            if (y1 < 0 && y2 < 0)
                return true;
            if (y1 > BitmapHeight && y2 > BitmapHeight)
                return true;
            return false;
        }

        public long ScoreIntercept(int x, int y, int ix, int iy)
        {
            long retVal = 0;
            try
            {
                // 2^32 - 1 marks an unusable intercept and exceeds any on-screen distance, so a <
                // comparison never prefers it over a visible intercept. Math.Abs throws
                // OverflowException for int.MinValue, and the catch maps that case to the same
                // score.
                retVal = (long)(Math.Pow(2, 32) - 1);
                // unless the intercept is on the graph, score highly
                if (PointOffScreen(ix, true) || PointOffScreen(iy, false))
                {
                    retVal = (long)(Math.Pow(2, 32) - 1);
                }
                else
                {
                    // small number indicates best fit
                    retVal = Math.Abs(ix - x) + Math.Abs(iy - y);
                }
            }
            catch (Exception)
            {
                retVal = (long)(Math.Pow(2, 32) - 1);
            }

            return retVal;
        }
        /// <summary>
        /// Checks whether two points are less than 5 pixels apart on both the x and y axis
        /// </summary>
        public bool CheckHit(Point a, Point b)
        {
            // Both axes must differ by less than 5 after rounding up. Example: (10.2, 20) and (14,
            // 24) round to (11, 20) and (14, 24). The differences are 3 and 4, so this is a hit.
            // (10, 20) and (15, 20) differ by 5 and miss.
            if (Math.Abs(Math.Ceiling(a.X) - Math.Ceiling(b.X)) < 5 && Math.Abs(Math.Ceiling(a.Y) - Math.Ceiling(b.Y)) < 5)
                return true;

            return false;
        }
        /// <summary>
        /// Draw a Line (horizontal, vertical or diagonal)
        /// </summary>
        /// <param name="x1">Starting x coordinate</param>
        /// <param name="y1">Starting y coordinate</param>
        /// <param name="x2">Ending x coordinate</param>
        /// <param name="y2">Ending y coordinate</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">Color index of the line</param>
        /// <param name="thickness">Thickness of the line</param>
        /// <returns>Returns whether the checkPoint is within 5 pixel on either x or y</returns>
        public bool DrawLine(int x1, int y1, int x2, int y2, uint dash, byte colorIndex, int thickness)
        {
            return DrawLine(x1, y1, x2, y2, dash, colorIndex, thickness, NOT_A_POINT);
        }

        /// <summary>
        /// Draw a Line (horizontal, vertical or diagonal)
        /// </summary>
        /// <param name="x1">Starting x coordinate</param>
        /// <param name="y1">Starting y coordinate</param>
        /// <param name="x2">Ending x coordinate</param>
        /// <param name="y2">Ending y coordinate</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="checkPoint">Point to see if it exists on the drawing line</param>
        /// <param name="colorIndex">Color index of the line</param>
        /// <param name="thickness">Thickness of the line</param>
        /// <returns>Returns whether the checkPoint is within 5 pixel on either x or y</returns>
        public bool DrawLine(int x1, int y1, int x2, int y2, uint dash, byte colorIndex, int thickness, Point checkPoint)
        {
            var ret = false;

            // When both ends lie beyond the same edge, no part of the segment can be visible, so
            // the method returns before any clipping maths.
            if(InvalidPair(x1, y1, x2, y2))
                return ret;

            var off = PointsOffScreen(x1, y1, x2, y2);
            // Ends lying exactly at BitmapWidth or BitmapHeight count as on screen here and are
            // kept, but SetPixelNoLock later skips those pixels.
            if ( off > 0)//cull points that cannot be plotted
            {
                // For vertical and horizontal lines, each off-screen coordinate is snapped to the
                // nearer edge and no intercept is needed. Example: with height 600, y1 = -40
                // becomes 0 and y2 = 900 becomes 600.
                if (x1 == x2)//vertical line
                {
                    if (PointOffScreen(y1, false))
                        y1 = SnapToEdge(y1, false);
                    if (PointOffScreen(y2, false))
                        y2 = SnapToEdge(y2, false);
                    if (PointOffScreen(x1, true))
                        x1 = SnapToEdge(x1, true);
                    if (PointOffScreen(x2, true))
                        x2 = SnapToEdge(x2, true);

                }
                else if (y1 == y2)//horizontal line
                {
                    if (PointOffScreen(y1, false))
                        y1 = SnapToEdge(y1, false);
                    if (PointOffScreen(y2, false))
                        y2 = SnapToEdge(y2, false);
                    if (PointOffScreen(x1, true))
                        x1 = SnapToEdge(x1, true);
                    if (PointOffScreen(x2, true))
                        x2 = SnapToEdge(x2, true);
                }
                else
                {
                    // The intercepts belong to the infinite line through both ends, and they are
                    // the only places an off-screen end can be moved to. Example: with a bitmap
                    // 100 wide and the ends (-10, 0) and (90, 50), s = 0.5 and b = 5, so xIntTop =
                    // -10, yIntLeft = 5 and yIntRight = 55. Here x1 != x2 and y1 != y2, so s is
                    // defined and nonzero.
                    var s = ((double)(y1 - y2) / (x1 - x2));//slope f'g'
                    var b = y1 - (s * x1);//y intercept b
                    var xIntTop = (int)Math.Ceiling(-b / s);//get point x intercept where the y value is 0
                    var xIntBot = (int)Math.Ceiling((BitmapHeight - b) / s);//get point x intercept where the y value is the height of the screen
                    var yIntLeft = (int)Math.Ceiling(b);//get point y intercept where the x value is 0
                    var yIntRight = (int)Math.Ceiling((s * BitmapWidth) + b);//get point y intercept value is the width of the screen

                    var found1 = false;
                    var found2 = false;
                    // With both ends off screen, the edges are tried in the order top, bottom,
                    // left, right. The first two whose intercept lies inside the bitmap replace
                    // the two ends. If fewer than two are found, the line misses the bitmap and
                    // nothing is drawn.
                    if (off == 2)//both points are off
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (i == 0)//check for up
                            {
                                if (!PointOffScreen(xIntTop, true))
                                {
                                    x1 = xIntTop;
                                    y1 = 0;
                                    found1 = true;
                                }
                            }
                            else if (i == 1)//check down
                            {
                                if (!PointOffScreen(xIntBot, true))
                                {
                                    //if we have already found the snap of a different point
                                    if (found1)
                                    {
                                        x2 = xIntBot;
                                        y2 = BitmapHeight;
                                        found2 = true;
                                        break;
                                    } //else this is the first found
                                    else
                                    {
                                        x1 = xIntBot;
                                        y1 = BitmapHeight;
                                        found1 = true;
                                    }
                                }
                            }
                            else if (i == 2)//check left
                            {
                                if (!PointOffScreen(yIntLeft, false))
                                {
                                    if (found1)
                                    {
                                        x2 = 0;
                                        y2 = yIntLeft;
                                        found2 = true;
                                        break;
                                    } //else this is the first found
                                    else
                                    {
                                        x1 = 0;
                                        y1 = yIntLeft;
                                        found1 = true;
                                    }
                                }
                            }
                            else if (i == 3)//check right
                            {
                                if (!PointOffScreen(yIntRight, false))
                                {
                                    if (found1)
                                    {
                                        x2 = BitmapWidth;
                                        y2 = yIntRight;
                                        found2 = true;
                                        break;
                                    }
                                    x1 = BitmapWidth;
                                    y1 = yIntRight;
                                    found1 = true;
                                }
                            }
                        }
                        if (!(found1 && found2))
                            return ret;
                    }

                    else if (PointOffScreen(x1, true) || PointOffScreen(y1, false))//scale the point that is off screen
                    {
                        // When one end is off screen on both axes, each edge intercept is scored
                        // by its Manhattan distance from that end, and the lowest score wins. Ties
                        // keep the earlier candidate. If no intercept is visible, all scores equal
                        // 2^32 - 1 and the left intercept stays.
                        if (PointOffScreen(x1, true))//scale x
                        {
                            if (PointOffScreen(y1, false))
                            {
                                var best = ScoreIntercept(x1, y1, 0, yIntLeft);//see how closely the intercept fits with these angles
                                long temp;
                                int standardX = 0;
                                int standardY = yIntLeft;

                                if ((temp = ScoreIntercept(x1, y1, BitmapWidth, yIntRight)) < best)//next closest fit
                                {
                                    best = temp;
                                    standardX = BitmapWidth;
                                    standardY = yIntRight;
                                }
                                if ((temp = ScoreIntercept(x1, y1, xIntTop, 0)) < best)
                                {
                                    best = temp;
                                    standardX = xIntTop;
                                    standardY = 0;
                                }
                                if ((temp = ScoreIntercept(x1, y1, xIntBot, BitmapHeight)) < best)
                                {
                                    standardX = xIntBot;
                                    standardY = BitmapHeight;
                                }
                                x1 = standardX;
                                y1 = standardY;
                            }
                            else
                            {
                                // When only x is off screen, the end moves to the intercept on the
                                // nearer vertical edge. If that intercept lies outside the bitmap,
                                // nothing is drawn. The long casts stop BitmapWidth - x1 from
                                // overflowing for extreme x1.
                                if (Math.Abs((long)x1) < Math.Abs((long)BitmapWidth - x1))//its closer to the left side
                                {
                                    if (!PointOffScreen(yIntLeft, false))
                                    {
                                        x1 = 0;
                                        y1 = yIntLeft;
                                    }
                                    else
                                    {
                                        return ret;
                                    }
                                }
                                else//it is closer to the right side
                                {
                                    if (!PointOffScreen(yIntRight, false))
                                    {
                                        x1 = BitmapWidth;
                                        y1 = yIntRight;
                                    }
                                    else
                                    {
                                        return ret;
                                    }
                                }
                            }
                        }
                        else//scale y
                        {
                            // When only y is off screen, the same rule applies using the nearer of
                            // the top and bottom intercepts.
                            if (Math.Abs((long)y1) < Math.Abs((long)BitmapHeight - y1))
                            {
                                if (!PointOffScreen(xIntTop, true))
                                {
                                    x1 = xIntTop;
                                    y1 = 0;
                                }
                                else
                                {
                                    return ret;
                                }
                            }
                            else
                            {
                                if (!PointOffScreen(xIntBot, true))
                                {
                                    x1 = xIntBot;
                                    y1 = BitmapHeight;
                                }
                                else
                                {
                                    return ret;
                                }
                            }
                        }
                    }

                    else if (PointOffScreen(x2, true) || PointOffScreen(y2, false))//scale the point that is off screen
                    {
                        // This mirrors the handling of the first end. It is reached only when the
                        // first end is on screen.
                        if (PointOffScreen(x2, true))//scale x
                        {
                            if (PointOffScreen(y2, false))
                            {
                                var best = ScoreIntercept(x2, y2, 0, yIntLeft);//see how closely the intercept fits with these angles
                                long temp;
                                int standardX = 0;
                                int standardY = yIntLeft;

                                if ((temp = ScoreIntercept(x2, y2, BitmapWidth, yIntRight)) < best)//next closest fit
                                {
                                    best = temp;
                                    standardX = BitmapWidth;
                                    standardY = yIntRight;
                                }
                                if ((temp = ScoreIntercept(x2, y2, xIntTop, 0)) < best)
                                {
                                    best = temp;
                                    standardX = xIntTop;
                                    standardY = 0;
                                }
                                if ((temp = ScoreIntercept(x2, y2, xIntBot, BitmapHeight)) < best)
                                {
                                    standardX = xIntBot;
                                    standardY = BitmapHeight;
                                }
                                x2 = standardX;
                                y2 = standardY;
                            }
                            else
                            {
                                if (Math.Abs((long)x2) < Math.Abs((long)BitmapWidth - x2))//its closer to the left side
                                {
                                    if (!PointOffScreen(yIntLeft, false))
                                    {
                                        x2 = 0;
                                        y2 = yIntLeft;
                                    }
                                    else
                                        return ret;
                                }
                                else//it is closer to the right side
                                {
                                    if (!PointOffScreen(yIntRight, false))
                                    {
                                        x2 = BitmapWidth;
                                        y2 = yIntRight;
                                    }
                                    else
                                        return ret;
                                }
                            }
                        }
                        else//scale y
                        {
                            if (Math.Abs((long)y2) < Math.Abs((long)BitmapHeight - y2))
                            {
                                if (!PointOffScreen(xIntTop, true))
                                {
                                    x2 = xIntTop;
                                    y2 = 0;
                                }
                                else
                                    return ret;
                            }
                            else
                            {
                                if (!PointOffScreen(xIntBot, true))
                                {
                                    x2 = xIntBot;
                                    y2 = BitmapHeight;
                                }
                                else
                                    return ret;
                            }
                        }
                    }
                }
            }

            // A segment that collapses to one point sets a single pixel and skips hit detection,
            // so this path always returns false.
            if (x1 == x2 && y1 == y2)//being the same point, set just one pixel and exit
            {
                SetPixelNoLock(x1, y1, colorIndex);
                return ret;
            }
            
            if (x1 == x2)
            {
                if (DrawLineVertical(x1, y1, y2, dash, colorIndex, thickness, checkPoint))
                    ret = true;
            }
            else if (y1 == y2)
            {
                if (DrawLineHorizontal(y1, x1, x2, dash, colorIndex, thickness, checkPoint))
                    ret = true;
            }
            else
            {
                System.Windows.Point[] points = ConnectDotsArray(x1, y1, x2, y2, dash);
                System.Windows.Point curPv;
                var hit = 0;
                var tempHit = 0;


                // The whole diagonal is written under one lock, so another locked writer cannot
                // interleave pixels midway through a line.
                lock (PixelDataLock)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        //skip unused array items
                        var p = points[i];
                        // ConnectDotsArray leaves unfilled slots at the default (0, 0), and those
                        // slots are skipped here.
                        if (p.X == p.Y && p.X == 0)
                            continue;

                        // Equals is used rather than == because NOT_A_POINT has a NaN X.
                        // Double.Equals treats NaN as equal to itself, while == on NaN is always
                        // false.
                        if (!checkPoint.Equals(NOT_A_POINT))
                        {
                            if (CheckHit(checkPoint, points[i]))
                                ret = true;
                        }
                        curPv = points[i];
                        var dashAmount = thickness;
                        if (DashDrawPixel(dash, hit, out tempHit))
                        {
                            //Draw a single dot
                            SetPixelNoLock((int)curPv.X, (int)curPv.Y, colorIndex);

                            //draw with thickness
                            if (thickness == 1)
                                continue;

                            // For thickness t > 1, each drawn point gets a square from floor(X -
                            // t) up to but not including ceil(X + t). Example: t = 2 at (10, 20)
                            // fills x 8 to 11 and y 18 to 21, a 4 x 4 block.
                            for (int x = (int)Math.Floor(curPv.X - dashAmount); x < (int)Math.Ceiling(curPv.X + dashAmount); x++)
                            {
                                for (int y = (int)Math.Floor(curPv.Y - dashAmount); y < (int)Math.Ceiling(curPv.Y + dashAmount); y++)
                                {
                                    SetPixelNoLock(x, y, colorIndex);
                                }
                            }
                        }
                        hit = tempHit;
                    }
                }
            }

            return ret;
        }

        //we do this so that dashes will continue based on when the dashHit last was at.
        private static bool DashDrawPixel(uint dashPattern, int bitCounter, out int counterIncremented)
        {
            // The dash pattern is eight 4-bit nibbles read from the high end. Counter 0 selects
            // 0xF0000000 and counter 7 selects 0x0000000F. A pixel is drawn only when all four
            // bits of the selected nibble are set. So 0xFFFF0000 gives four pixels on then four
            // off, and 0xFFFFFFFF is solid. The constant is a uint, so the shift is logical and
            // brings in zeros from the left.
            var mask = 0xF0000000 >> (bitCounter * 4);
            bool ret = false;
            if ((dashPattern & mask) == mask)
            {
                ret = true;
            }
            // The counter wraps after eight steps so the pattern repeats. Callers pass the
            // returned value back in on the next call, which carries the dash phase from one pixel
            // to the next.
            counterIncremented = ++bitCounter;
            if (counterIncremented >= 8)
                counterIncremented = 0;
            return ret;
        }
        /// <summary>
        /// Draw a vertical line
        /// </summary>
        /// <param name="x">Value for the X coordinate (x1 == x2 for a vertical line drawn)</param>
        /// <param name="y1">Starting Y coordinate</param>
        /// <param name="y2">Ending Y coordinate</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">Color index of the line</param>
        /// <param name="thickness">Thickness of the line</param>
        private void DrawLineVertical(int x, int y1, int y2, uint dash, byte colorIndex, int thickness)
        {
            DrawLineVertical(x, y1, y2, dash, colorIndex, thickness, NOT_A_POINT);
        }


        /// <summary>
        /// Draw a vertical line
        /// </summary>
        /// <param name="x">Value for the X coordinate (x1 == x2 for a vertical line drawn)</param>
        /// <param name="y1">Starting Y coordinate</param>
        /// <param name="y2">Ending Y coordinate</param>
        /// <param name="checkPoint">Point to be checked for its validity for hit detection. Send a Null point if no hit detection required</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">Color index of the line</param>
        /// <param name="thickness">Thickness of the line</param>
        /// <returns>Returns whether the checkPoint is within 5 pixel on either x or y</returns>
        private bool DrawLineVertical(int x, int y1, int y2, uint dash, byte colorIndex, int thickness, Point checkPoint)
        {
            var ret = false;

            lock (PixelDataLock)

            {
                // Both end rows are included: y1 = 5 and y2 = 8 give 4 pixels. Lines longer than
                // 2147483 pixels draw nothing and return false, because the check below fires
                // before the first pixel is set.
                int numberOfPixels = Math.Abs(y2 - y1) + 1;
                int increment = Math.Sign(y2 - y1);
                int y = y1;

                int hit = 0;
                int tempHit = 0;

                // Thickness t > 1 spans columns x - t to x + t - 1, which is 2t columns, while
                // thickness 1 or less draws one column. Example: x = 10 and t = 3 cover columns 7
                // to 12.
                int offset;
                if (thickness <= 1)
                    offset = 0;
                else
                    offset = thickness;

                //Draw the line, vertically
                for (int i = 0; i < numberOfPixels; i++, y += increment)
                {
                    //something stupid may have happened - avoid system crash by returning
                    if (numberOfPixels > 2147483)
                        return ret;

                    for (int j = x - offset; j < x + thickness; j++)
                    {
                        // The dash counter advances once per column as well as per row, so on a
                        // thick line the pattern also runs across the stroke width.
                        if (DashDrawPixel(dash, hit, out tempHit))
                        {
                            SetPixelNoLock(j, y, colorIndex);
                        }
                        hit = tempHit;

                        // Hit testing checks every candidate pixel, including those the dash
                        // pattern left undrawn.
                        if (!checkPoint.Equals(NOT_A_POINT))
                        {
                            if (CheckHit(new Point(j, y), checkPoint))
                                ret = true;
                        }
                    }

                }
            }
            return ret;
        }

        /// <summary>
        /// Draw a horizontal line
        /// </summary>
        /// <param name="y">Value for the Y coordinate (y1 == y2 for a horizontal line drawn)</param>
        /// <param name="x1">Starting X coordinate</param>
        /// <param name="x2">Ending X coordinate</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">Color index of the line</param>
        /// <param name="thickness">Thickness of the line</param>
        private void DrawLineHorizontal(int y, int x1, int x2, uint dash, byte colorIndex, int thickness)
        {
            DrawLineHorizontal(y, x1, x2, dash, colorIndex, thickness, NOT_A_POINT);
        }
        

        /// <summary>
        /// Draw a horizontal line
        /// </summary>
        /// <param name="y">Value for the Y coordinate (y1 == y2 for a horizontal line drawn)</param>
        /// <param name="x1">Starting X coordinate</param>
        /// <param name="x2">Ending X coordinate</param>
        /// <param name="checkPoint">Point to be checked for its validity for hit detection. Send a Null point if no hit detection required</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">Color index of the line</param>
        /// <param name="thickness">Thickness of the line</param>
        /// <returns>Returns whether the checkPoint is within 5 pixel on either x or y</returns>
        private bool DrawLineHorizontal(int y, int x1, int x2, uint dash, byte colorIndex, int thickness, Point checkPoint)
        {
            var ret = false;

            int hit = 0;
            int tempHit = 0;
            lock (PixelDataLock)
            {
                //Create the x increment. (either you are drawing left or right
                int increment = x1 < x2 ? 1 : -1;
                // Both end columns are included. When x1 == x2 the increment is -1, but only one
                // pixel is drawn.
                int numberOfPixels = Math.Abs(x2 - x1) + 1;
                int x = x1;

                // Thickness follows the same rule as the vertical case, spanning rows y - t to y +
                // t - 1.
                int offset;
                if (thickness <= 1)
                    offset = 0;
                else
                    offset = thickness;

                //Draw the line, horizontally
                for (int i = 0; i < numberOfPixels; i++)
                {
                    for (int j = y - offset; j < y + thickness; j++)
                    {
                        if (DashDrawPixel(dash, hit, out tempHit))
                        {
                            SetPixelNoLock(x, j, colorIndex);
                        }
                        hit = tempHit;

                        if (!checkPoint.Equals(NOT_A_POINT))
                        {
                            if (CheckHit(new Point(x, j), checkPoint))
                                ret = true;
                        }
                    }
                    x += increment;
                }
            }

            return ret;
        }


        /// <summary>
        /// Draw a Line (horizontal, vertical or diagonal)
        /// </summary>
        /// <param name="x1">Starting x coordinate</param>
        /// <param name="y1">Starting y coordinate</param>
        /// <param name="x2">Ending x coordinate</param>
        /// <param name="y2">Ending y coordinate</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">Color index of the line</param>
        /// <param name="thickness">Thickness of the line</param>
        public void DrawLine(double x1, double y1, double x2, double y2, uint dash, byte colorIndex, int thickness)
        {
            DrawLine((int)x1, (int)y1, (int)x2, (int)y2, dash, colorIndex, thickness);
        }

        /// <summary>
        /// Connects dot list using Vector
        /// </summary>
        /// <param name="x1">Starting x point</param>
        /// <param name="y1">Starting y point</param>
        /// <param name="x2">Ending x point</param>
        /// <param name="y2">Ending y point</param>
        /// <returns>Dot list with all of the points</returns>
        protected static List<Point> ConnectDots(int x1, int y1, int x2, int y2)
        {
            //clipping - to stop low level systems from generating random points
            x1 = Math.Max(0, x1);
            x2 = Math.Max(0, x2);
            y1 = Math.Max(0, y1);
            y2 = Math.Max(0, y2);

            int x, y, e, stp, fault, overrun;

            // List to hold the points
            var pts = new List<Point>();
            pts.Add(new Point(x1, y1));

            // is this plot more horizontal than vertical or vice versa?
            var absDiffX = Math.Abs(x2 - x1);
            var absDiffY = Math.Abs(y2 - y1);


            if (absDiffX > absDiffY)
            {
                // swap cords
                if (x1 > x2)
                {
                    // Swapping makes the loop always run toward increasing x. stp is the y
                    // direction from the new start toward the other end.
                    x = x2;
                    y = y2;
                    x2 = x1;
                    stp = y1 > y ? 1 : -1;
                }
                else
                {
                    x = x1;
                    y = y1;
                    stp = y2 > y ? 1 : -1;
                }


                // Example for (0, 0) to (4, 2): fault starts at 0, e = 4 and overrun = -4. The
                // points are (0, 0), (1, 1), (2, 1), (3, 2), (4, 2).
                fault = 2 * absDiffY - absDiffX ;
                e = 2 * absDiffY;
                overrun = 2 * (absDiffY - absDiffX);


                while (x < x2)
                {
                    x++;
                    if (fault < 0) fault += e;
                    else
                    {
                        y += stp;
                        fault += overrun;
                    }
                    pts.Add(new Point(x, y));
                }

            }
            else
            {
                // swap cords
                if (y1 > y2)
                {
                    x = x2;
                    y = y2;
                    y2 = y1;
                    stp = x1 > x ? 1 : -1;
                }
                else
                {
                    x = x1;
                    y = y1;
                    stp = x2 > x ? 1 : -1;
                }


                // This mirrors the branch above with the x and y roles exchanged, for lines
                // steeper than 45 degrees.
                fault = 2 * absDiffX - (absDiffY);
                e = 2 * absDiffX;
                overrun = 2 * (absDiffX - absDiffY);


                while (y < y2)
                {
                    y++;
                    if (fault < 0) fault += e;
                    else
                    {
                        x += stp;
                        fault += overrun;
                    }
                    pts.Add(new Point(x, y));
                }
            }
            return pts;
        }

        /// <summary>
        /// This returns Bresenham points keeping only those the dash pattern allows, unlike
        /// ConnectDots, which keeps every point.
        /// </summary>
        protected static Point[] ConnectDotsArray(int x1, int y1, int x2, int y2, uint dash)
        {
            int x, y, e, fault, overrun, stp;
            // The dash counter starts at 0 on every call, so the pattern restarts at the start of
            // each segment.
            int hit = 0, tempHit = 0;
            //clipping - to stop low level systems from generating random points
            x1 = Math.Max(0, x1);
            x2 = Math.Max(0, x2);
            y1 = Math.Max(0, y1);
            y2 = Math.Max(0, y2);
            var absDiffX = Math.Abs(x1 - x2) + 1;
            var absDiffY = Math.Abs(y1 - y2) + 1;
            // The start point plus one point per step along the longer axis is the most that can
            // be stored. absDiffX + absDiffY, each already +1, is always at least that. Example:
            // (0, 0) to (4, 2) allocates 5 + 3 = 8 slots and fills at most 5.
            var pts = new Point[absDiffX + absDiffY];
            var count = 0;

            pts[count++] = new Point(x1, y1);

            // is this plot more horizontal than vertical or vice versa?
            var diffX = Math.Abs(x2 - x1);
            var diffY = Math.Abs(y2 - y1);

            // This is Bresenham's method. It advances one pixel along the longer axis each step
            // and moves the shorter axis when the error term is non-negative.
            if (diffX > diffY)
            {
                // swap cords
                if (x1 > x2)
                {
                    x = x2;
                    y = y2;
                    x2 = x1;
                    stp = y1 > y ? 1 : -1;
                }
                else
                {
                    x = x1;
                    y = y1;
                    stp = y2 > y ? 1 : -1;
                }


                fault = 2 * diffY - diffX;
                e = 2 * diffY;
                overrun = 2 * (diffY - diffX);

                while (x < x2)
                {
                    x++;
                    if (fault < 0) fault += e;
                    else
                    {
                        y += stp;
                        fault += overrun;
                    }
                    // without this check, horizontal lines would be dashed too no matter what the nibble says
                    if (DashDrawPixel(dash, hit, out tempHit))
                        pts[count++] = new Point(x, y);
                    hit = tempHit;
                }
            }
            else
            {
                // swap cords
                if (y1 > y2)
                {
                    x = x2;
                    y = y2;
                    y2 = y1;
                    stp = x1 > x ? 1 : -1;
                }
                else
                {
                    x = x1;
                    y = y1;
                    stp = x2 > x ? 1 : -1;
                }


                fault = 2 * diffX - (diffY);
                e = 2 * diffX;
                overrun = 2 * (diffX - diffY);

                while (y < y2)
                {
                    y++;
                    if (fault < 0) fault += e;
                    else
                    {
                        x += stp;
                        fault += overrun;
                    }
                    if (DashDrawPixel(dash, hit, out tempHit))
                        pts[count++] = new Point(x, y);
                    hit = tempHit;
                }
            }
            return pts;
        }

        /// <summary>
        /// Colors a rectagle top to bottom
        /// </summary>
        /// <param name="x1">Starting x point</param>
        /// <param name="y1">Starting y point</param>
        /// <param name="x2">Ending x point</param>
        /// <param name="y2">Ending y point</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">Index of color</param>
        public bool FillRectagle(int x1, int y1, int x2, int y2, uint dash, byte colorIndex, Point checkPoint)
        {
            var ret = false;
            // Every row from the smaller y to the larger y is drawn, both included, as a one-pixel
            // horizontal line. The result is true if any row reports a hit.
            for (int i = Math.Min(y1, y2); i <= Math.Max(y1, y2); i++)
            {
                if (DrawLine(x1, i, x2, i, dash, colorIndex, 1, checkPoint))
                    ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Colors a rectagle with horizontal lines every 10 pixels
        /// </summary>
        /// <param name="x1">Starting x point</param>
        /// <param name="y1">Starting y point</param>
        /// <param name="x2">Ending x point</param>
        /// <param name="y2">Ending y point</param>
        /// <param name="dash">dash distribution</param>
        /// <param name="colorIndex">color index</param>
        public bool FillRectagleDiagonal(int x1, int y1, int x2, int y2, uint dash, byte colorIndex, Point checkPoint)
        {
            var ret = false;
            // Only every tenth row from the smaller y is drawn, so the larger y is drawn only when
            // the height difference is a multiple of 10. Example: y 0 to 25 draws rows 0, 10 and
            // 20.
            for (int i = Math.Min(y1, y2); i <= Math.Max(y1, y2); i += 10)
            {
                if (DrawLine(x1, i, x2, i, dash, colorIndex, 1, checkPoint))
                    ret = true;
            }
            return ret;
        }
        #endregion

        #region Render
        /// <summary>
        /// Clear all of the pixels in the pixel array (set them to zero making them transparent)
        /// </summary>
        public virtual void Clear()
        {
            lock (PixelDataLock)
            {
                try
                {
                    // Zero is TRANSPARENT_COLOR_INDEX, so clearing the array blanks the image. The
                    // palette is reset as well, so colour indexes obtained before Clear no longer
                    // map to their colours and must be requested again.
                    Array.Clear(PixelData, 0, PixelData.Length);

                    // reset the palette to the default (transparent) colors
                    ClearPalette();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// The pixels drawn so far as an image of the bitmap's size, coloured by the palette.
        /// Null when there is nothing to render.
        /// </summary>
        public WriteableBitmap GetBoundedBitmap()
        {
            if (!IsAbleToRender || PixelData == null || PixelCount == 0)
            {
                return null;
            }
            lock (PixelDataLock)
            {
                WriteableBitmap bitmap = new WriteableBitmap(BitmapWidth, BitmapHeight, DpiX, DpiY, PixelFormats.Indexed8, Palette);
                bitmap.WritePixels(new Int32Rect(0, 0, BitmapWidth, BitmapHeight), PixelData, BitmapWidth, 0);
                return bitmap;
            }
        }
        #endregion
    }
}
