/*
 * Turns axis values into label strings and builds the chart's child controls on its canvases and
 * main grid. YLabelRound and XLabelRound pick between text supplied by an event handler,
 * configurable decimal places, and fixed format strings; YLabelRound passes very small values to
 * RemoveExtraZeros to shorten scientific notation. RenderYRightGridLabels works out each
 * right-axis value from a top value and a per-step scale, then positions the TextBlocks that
 * AddLabelOjects has moved from a GridBase into the bottom, left and right canvases. The Add*
 * methods create the title, location bar, reference buttons, trace panel and overlay controls. The
 * rest manage the chartObjects list and their vertical offsets, and pick values from ordered scale
 * lists.
 */
using System;
using Keysight.BenchVue.Common.ChartControl.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Provides a customizable framework for building charts.
    /// </summary>
    public abstract partial class BaseChartComponent : UserControl
    {
        /// <summary>
        /// Returns a string without extra zeros at the end of the number when formatted in scientific 
        /// notation. 
        /// </summary>
        /// <param name="strArg">String argument.</param>
        /// <returns>String with no extra zeros.</returns>
        /// <example>
        /// RemoveExtraZeros("1.0e-001") returns "1.0e-1".
        /// </example>
        protected virtual String RemoveExtraZeros(String strArg)
        {
            string t = strArg;
            try
            {
                // double.Parse uses the current culture, and a string it cannot read throws out of
                // this method. A zero value in any form, such as "0.0e+000", returns "0" before
                // any splitting.
                if (double.Parse(strArg) == 0)
                {
                    return "0";
                }

                // Only a lowercase 'e' counts, so fixed-point text such as "0.25" comes back
                // unchanged.
                if (!t.Contains('e') || t.Count() < 1)
                {
                    return strArg;
                }

                // Splitting on 'e' gives the mantissa in str[0] and the exponent, with its sign,
                // in str[1].
                string[] str = t.Split('e');
                if (str.Count() > 1)
                {
                    // Trailing zeros are stripped from the mantissa, so "1.50" becomes "1.5" and
                    // "1.0" becomes "1.". The second pass below puts a zero back after a bare
                    // point.
                    string beforeE = str[0];
                    //remove trailing zeros from beforeE
                    while (beforeE.Count() > 0 && beforeE.Last() == '0')
                    {
                        beforeE = beforeE.Remove(beforeE.Count() - 1, 1);
                    }

                    //get afterE, remove leading zeros
                    string afterE = str[1];
                    // The exponent part must not be empty here, or indexing its first character
                    // throws.
                    char firstChar = afterE[0];

                    // A signed exponent loses its sign, then at most one leading zero (the loop
                    // leaves after its first pass), and then gets the sign back. For example
                    // "4.2e-004" becomes "4.2e-04".
                    if (firstChar == '+' || firstChar == '-')
                    {
                        afterE = afterE.Remove(0, 1);
                        while (beforeE.Count() > 0 && afterE.First() == '0')
                        {
                            afterE = afterE.Remove(0, 1);
                            break;
                        }
                        afterE = firstChar + afterE;
                    }
                    else
                    {
                        // An unsigned exponent also loses only one leading zero.
                        if (beforeE.Count() > 0 && afterE.First() == '0')
                        {
                            afterE = afterE.Remove(0, 1);

                        }
                    }

                    t = beforeE + "e" + afterE;
                }

                // This second pass adds a "0" when the mantissa now ends in '.', so "1.0e+003"
                // comes out as "1.0e+03" and not "1.e+03".
                str = t.Split('e');
                if (str.Count() > 1)
                {
                    string beforeE = str[0];
                    if (beforeE.Last() == '.')
                    {
                        beforeE = beforeE + "0";
                    }
                    t = beforeE + "e" + str[1];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return t;
        }

        /// <summary>
        /// Rounding to a decimal value.
        /// Solves the issue of having too many decimals after rounding by rounding iteratively and
        /// checking for repeats.
        /// </summary>
        /// <param name="n">Level of rounding.</param>
        /// <param name="mapVal2strRVal">Rounding map from values to rounding strings.</param>
        protected virtual void ChkNRound2AnExtralevel(int n, SortedList<double, String> mapVal2strRVal)
        {
            // Recursion stops once the level reaches 3. A first call with n = 0 therefore reworks
            // the map at most three times, with levels 0, 1 and 2.
            if (n >= 3)
            {
                return;
            }
            try
            {
                // lvlEnough becomes true when two neighbouring entries, taken in ascending key
                // order because the list is a SortedList, have the same string. That means the
                // current rounding has merged distinct values into one label.
                bool lvlEnough = false;
                for (int i = 0; i < mapVal2strRVal.Count - 1; i++)
                {
                    if (mapVal2strRVal.ElementAt(i).Value == mapVal2strRVal.ElementAt(i + 1).Value)
                    {
                        lvlEnough = true;
                        break;
                    }
                }
                if (lvlEnough == true)
                {
                    // Writing through the indexer with a key that already exists replaces only the
                    // value. Entry positions do not move, so the ElementAt indexing in this loop
                    // and the next stays aligned.
                    for (int i = 0; i < mapVal2strRVal.Count; i++)
                    {
                        double valOrg = mapVal2strRVal.ElementAt(i).Key;
                        mapVal2strRVal[valOrg] = valOrg.ToString();//restore the very original value to a string (it's a must 
                        //because the original value could have more than n digit after the decimal, but we rounded 
                        //it to n-digit presentation in the first time of the n-Rounding
                    }

                    for (int i = 0; i < mapVal2strRVal.Count; i++)
                    {
                        double val = mapVal2strRVal.ElementAt(i).Key;
                        // val2 is parsed back from the string written by the loop above. The
                        // rerounding therefore starts from the full value and not from the earlier
                        // rounded label.
                        double val2 = double.Parse(mapVal2strRVal.ElementAt(i).Value);
                        String reRound = ReRounding(n, val2);//Large range Rounding
                        if (mapVal2strRVal.ContainsKey(val))
                        {
                            mapVal2strRVal[val] = reRound;
                        }
                    }

                    // The adjacent-duplicate check runs again one level higher on the reworked
                    // strings. It ends when no neighbours match or when the level cap is reached.
                    ChkNRound2AnExtralevel(n + 1, mapVal2strRVal);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Rounding function for the Y label.
        /// </summary>
        /// <param name="val">Value to be rounded.</param>
        /// <returns>Rounded string.</returns>
        protected virtual String YLabelRound(double val)
        {
            // When any handler is attached to FormatYLabelValueRequest, it fully decides the text.
            // The method returns whatever String the handlers leave in the event args.
            if (FormatYLabelValueRequest != null)
            {
                FormatValueRequestEventArgs checkEv = new FormatValueRequestEventArgs();
                checkEv.Value = val;
                OnFormatYLabelValueRequest(checkEv);
                return checkEv.String;
            }

            // With configurable decimal places, formatting goes to FormatUtilities, which receives
            // DecimalPlacesY.
            if (IsYAxisDecimalPlacesConfigurable == true)
            {
                return FormatUtilities.FormatNumber(val, this.DecimalPlacesY, true, "", true, false, true);
            }

            val.ToString();
            if (val == 0)
            {
                return "0";
            }
            // For example, 2.5 gives "2.50" and 0.0042 gives "0.004" through f3. Formatting
            // 0.00042 with f3 would give "0.000", so it goes to scientific notation: "{0:e1}"
            // yields "4.2e-004", which RemoveExtraZeros shortens to "4.2e-04". The decimal
            // separator follows the current culture.
            if (Math.Abs(val) >= 0.01)
            {
                return string.Format("{0:f2}", val);
            }
            else if (Math.Abs(val) >= 0.001)
            {
                return string.Format("{0:f3}", val);
            }
            else
            {
                return RemoveExtraZeros(string.Format("{0:e1}", val));//we sacrifice accuracy for aesthetics on the grid ruler
            }
        }

        /// <summary>
        /// Rendering the right Y grid labels.
        /// </summary>
        /// <param name="gridBase">Grid of the chart.</param>
        protected virtual void RenderYRightGridLabels(GridBase gridBase)
        {
            int i = 0;
            double value = 0;
            Point size;
            // The extremes start at the opposite limits so that the first data point seen replaces
            // both.
            double maxValue = double.MinValue;
            double minValue = double.MaxValue;
            double scale = 0;
            Matrix xForm = new Matrix();
            //Use coupled axis for right axis.
            if (IsYAxisSameForAllTraces == false)
            {
                // In this branch every visible trace that has points overwrites scale and xForm.
                // The last such trace in chartObjects order therefore sets the right-axis step and
                // the top value.
                foreach (ChartObject item in chartObjects)
                {
                    if (item.IsVisible)
                    {
                        ChartObjectData data = item.Data;
                        if (item.IsVisible && data.DataPoints.Count > 0)
                        {
                            for (int j = 0; j < data.DataPoints.Count; j++)
                            {
                                if (data.DataPoints[j].Y > maxValue)
                                {
                                    maxValue = data.DataPoints[j].Y;
                                }
                                if (data.DataPoints[j].Y < minValue)
                                {
                                    minValue = data.DataPoints[j].Y;
                                }
                            }
                            if (data.DataPoints.Count > 0)
                            {
                                scale = item.VerticalScale;
                                // The matrix comes from Canvas2DataTransformation with this
                                // trace's vertical offset and vertical scale.
                                xForm = Canvas2DataTransformation(false, item.VerticalControl.Value, item.VerticalScale, null, null);
                            }
                        }
                    }
                }
                // WPF canvas coordinates start at the top-left, so (0, 0) is the top edge, and its
                // transformed Y becomes the value of the first label. If no visible trace has
                // points, xForm stays the identity and scale stays 0, so every label is computed
                // as 0.
                Point temp = xForm.Transform(new Point(0, 0));
                maxValue = temp.Y;
            }
            else
            {
                maxValue = EndRightY;
                // With a shared axis the top value is EndRightY, and the step divides the span
                // over the gaps between grid lines. For example, SpanRightY 10 with NumberYGrid 4
                // gives a step of 2.
                scale = SpanRightY / (gridBase.NumberYGrid + 1);
            }
            foreach (TextBlock t in gridBase.RightYLabels)
            {
                // Labels count down from the top. With a top of 5 and a step of 2, they read 5, 3,
                // 1, -1 and so on.
                value = maxValue - scale * i;
                // Values within 1% of a step are snapped to zero, so floating-point residue shows
                // as "0" and not in scientific notation. For example, a top of 1.0 with a step of
                // 0.1 gives roughly -1e-16 at i = 10, which becomes 0.
                if (Math.Abs(value) < 1e-2 * scale)
                {
                    value = 0;
                }
                t.Text = YLabelRound(value);
                size = GetTextSize(t);
                // Each label is centred on its grid line by subtracting half its height. The
                // spacing is the canvas height divided by the gaps between YDataLines, which needs
                // at least two lines.
                double marginTop = (mainCanvas.ActualHeight / (gridBase.YDataLines.Count - 1) * i) - (size.Y / 2);
                // The bottom label moves up by another half height so that it sits fully above the
                // lower edge and does not hang half below it.
                if (gridBase.RightYLabels.IndexOf(t) == gridBase.RightYLabels.Count - 1)
                {
                    marginTop = marginTop - size.Y / 2;
                }
                Canvas.SetTop(t, marginTop);
                Canvas.SetLeft(t, 7);
                i++;
                t.Foreground = YRightGridLabelsBrush;
            }
            gridBase.YRightLabel.Foreground = YRightLabelBrush;
            gridBase.YRightLabel.Text = YRightAxisText;
            size = GetTextSize(gridBase.YRightLabel);
            // A negative Top places the axis title above the right canvas. The Left value
            // right-aligns the title to the canvas width, minus 4.
            Canvas.SetTop(gridBase.YRightLabel, -1.0 * size.Y - 7);
            Canvas.SetLeft(gridBase.YRightLabel, -1.0 * size.X + rightCanvas.ActualWidth - 4);
        }

        /// <summary>
        /// Adding label objects with brush and assorted components.
        /// </summary>
        /// <param name="gridBase">Grid componenet of the chart.</param>
        protected virtual void AddLabelOjects(GridBase gridBase)
        {
            //Adding x label.
            List<UIElement> temp = new List<UIElement>();
            // Old TextBlocks are removed before new ones are added, so repeated calls do not pile
            // up labels. They are first gathered into temp because removing from Children while
            // enumerating it throws.
            if (IsGridXLabelingEnabled)
            {
                temp.Clear();
                foreach (UIElement t in bottomCanvas.Children)
                {
                    if (t is TextBlock)
                    {
                        temp.Add(t);
                    }
                }
                foreach (UIElement t in temp)
                {
                    bottomCanvas.Children.Remove(t);
                }
                // Grid labels are not hit-testable, so mouse input passes through them to the
                // chart elements underneath.
                foreach (TextBlock t in gridBase.XLabels)
                {
                    t.Background = Brushes.Transparent;
                    t.Padding = new Thickness(0);
                    t.IsHitTestVisible = false;

                    bottomCanvas.Children.Add(t);
                }

                // clean up old presenter
                if (AllowCustomXGridLabel == false)
                {
                    // Switching back to the default label removes any custom presenter left over
                    // from an earlier call.
                    if (XGridLabelCustomContentPresenter != null)
                    {
                        bottomCanvas.Children.Remove(XGridLabelCustomContentPresenter);
                    }

                    TextBlock XLabel = gridBase.XLabel;
                    XLabel.Background = Brushes.Transparent;
                    XLabel.FontSize = 14;
                    XLabel.Padding = new Thickness(0);
                    XLabel.IsHitTestVisible = false;

                    // class default textblock
                    bottomCanvas.Children.Add(gridBase.XLabel);
                }
                else
                {
                    // the user then has full control over this label
                    if (XGridLabelCustomContentPresenter != null)
                    {
                        bottomCanvas.Children.Remove(XGridLabelCustomContentPresenter);
                    }
                    // A fresh ContentPresenter is created on each call after the old one is
                    // removed, so at most one remains on the canvas. Its content is set only when
                    // XGridLabelCustomContent is not null.
                    XGridLabelCustomContentPresenter = new ContentPresenter();
                    if (XGridLabelCustomContent != null)
                    {
                        XGridLabelCustomContentPresenter.Content = XGridLabelCustomContent;
                    }
                    bottomCanvas.Children.Add(XGridLabelCustomContentPresenter);
                }
            }
            else
            {
                temp.Clear();
                foreach (UIElement t in bottomCanvas.Children)
                {
                    if (t is TextBlock)
                    {
                        temp.Add(t);
                    }
                }
                foreach (UIElement t in temp)
                {
                    bottomCanvas.Children.Remove(t);
                }
            }
            // XAxisHorizontalLabel is added with a white foreground whether or not X grid labeling
            // is enabled.
            XAxisHorizontalLabel.Foreground = Brushes.White;
            bottomCanvas.Children.Add(XAxisHorizontalLabel);


            //Adding y label.
            if (IsGridYLabelingEnabled)
            {
                temp.Clear();
                foreach (UIElement t in leftCanvas.Children)
                {
                    if (t is TextBlock)
                    {
                        temp.Add(t);
                    }
                }
                foreach (UIElement t in temp)
                {
                    leftCanvas.Children.Remove(t);
                }
                foreach (TextBlock t in gridBase.YLabels)
                {
                    t.Background = Brushes.Transparent;
                    t.Padding = new Thickness(0);
                    t.IsHitTestVisible = false;
                    leftCanvas.Children.Add(t);
                }

                // clean up old presenter
                if (AllowCustomYGridLabel == false)
                {
                    if (YGridLabelCustomContentPresenter != null)
                    {
                        leftCanvas.Children.Remove(YGridLabelCustomContentPresenter);
                    }

                    TextBlock YLabel = gridBase.YLabel;
                    YLabel.Background = Brushes.Transparent;
                    YLabel.FontSize = 14;
                    YLabel.Padding = new Thickness(0);
                    YLabel.IsHitTestVisible = false;
                    leftCanvas.Children.Add(gridBase.YLabel);
                }
                else
                {
                    // the user then has full control over this label
                    // will ignore YAxisText
                    if (YGridLabelCustomContentPresenter != null)
                    {
                        leftCanvas.Children.Remove(YGridLabelCustomContentPresenter);
                    }
                    YGridLabelCustomContentPresenter = new ContentPresenter();
                    if (YGridLabelCustomContent != null)
                    {
                        YGridLabelCustomContentPresenter.Content = YGridLabelCustomContent;
                    }
                    leftCanvas.Children.Add(YGridLabelCustomContentPresenter);
                }
            }

            //Adding right y label.
            if (IsGridRightYLabelingEnabled)
            {
                temp.Clear();
                foreach (UIElement t in rightCanvas.Children)
                {
                    if (t is TextBlock)
                    {
                        temp.Add(t);
                    }
                }
                foreach (UIElement t in temp)
                {
                    rightCanvas.Children.Remove(t);
                }
                //We do not provide setting for the right grid label text size.
                foreach (TextBlock t in gridBase.RightYLabels)
                {
                    t.Background = Brushes.Transparent;
                    t.Padding = new Thickness(0);
                    t.IsHitTestVisible = false;

                    rightCanvas.Children.Add(t);
                }
                TextBlock YRightLabel = gridBase.YRightLabel;
                YRightLabel.Background = Brushes.Transparent;
                YRightLabel.FontSize = 14;
                YRightLabel.Padding = new Thickness(0);
                YRightLabel.IsHitTestVisible = false;
                rightCanvas.Children.Add(gridBase.YRightLabel);
            }
        }

        /// <summary>
        /// Rounding function for the X label.
        /// </summary>
        /// <param name="val">Value to be rounded.</param>
        /// <returns>Rounded character string.</returns>
        protected virtual String XLabelRound(double val, String forcedPrefix = null)
        {
            // Any XAxisLabelFormat value not handled below falls to the default case and throws.
            switch (this.XAxisLabelFormat)
            {
                case XAxisLabelFormat.Simple:
                    {
                        // Zero returns a bare "0", with no unit.
                        if (val == 0)
                        {
                            return "0";
                        }
                        String unit;
                        // The unit symbol is appended after a single space. With no symbol,
                        // nothing is appended.
                        if (XAxisUnitSymbol != null)//number follow by a unit
                        {
                            unit = " " + XAxisUnitSymbol;
                        }
                        else
                        {
                            unit = "";
                        }

                        // Values of magnitude 1e-3 or more get three decimals, so 0.25 with unit
                        // "s" gives "0.250 s". Smaller values use one-decimal scientific notation,
                        // so 0.0005 gives "5.0e-004 s".
                        if (IsXAxisDecimalPlacesConfigurable == true)
                        {
                            return FormatUtilities.FormatNumber(val, this.DecimalPlacesX, true, unit, true, true, true);
                        }
                        else if (Math.Abs(val) >= 1e-1)
                        {
                            return string.Format("{0:f3}{1}", val, unit);
                        }
                        else if (Math.Abs(val) >= 1e-3)
                        {
                            return string.Format("{0:f3}{1}", val, unit);
                        }
                        else
                        {
                            return string.Format("{0:e1}{1}", val, unit);
                        }
                    }
                case XAxisLabelFormat.Formatted:
                    {
                        String strReturned;
                        int prec = 0;
                        bool ConsiderSpan = true;
                        // Each threshold scales with the number of grid intervals times 10. With
                        // NumberXGrid 9 the multiplier is 100, so a SpanX up to 1e-4 gives prec 3,
                        // up to 0.1 gives prec 2, up to 100 gives prec 1, and anything larger
                        // keeps 0. gridBase here is the class member, not a parameter.
                        if (SpanX <= (1e-6) * (gridBase.NumberXGrid + 1) * 10)
                        {
                            prec = 3;
                        }
                        else if (SpanX <= 1e-3 * (gridBase.NumberXGrid + 1) * 10)
                        {
                            prec = 2;
                        }
                        else if (SpanX <= (1) * (gridBase.NumberXGrid + 1) * 10)
                        {
                            prec = 1;
                        }
                        // ConsiderSpan is turned off only when the value and both ends of the X
                        // axis all have magnitude below 1.
                        if (Math.Abs(val) < 1 && Math.Abs(StartX) < 1 && Math.Abs(EndX) < 1)
                        {
                            ConsiderSpan = false;
                        }

                        // forcedPrefix goes straight through to FormatTime. The final argument is
                        // DecimalPlacesX when that is configurable, and 3 otherwise.
                        if (IsXAxisDecimalPlacesConfigurable == true)
                        {
                            strReturned = ChartUtilities.FormatTime(val, XAxisUnitSymbol, prec, ConsiderSpan, false, forcedPrefix, this.DecimalPlacesX);
                        }
                        else
                        {
                            string foramtedX = ChartUtilities.FormatTime(val, XAxisUnitSymbol, prec, ConsiderSpan, false, forcedPrefix, 3);
                            strReturned = foramtedX;
                        }

                        return strReturned;
                    }
                case XAxisLabelFormat.Custom:
                    {
                        // The handler receives the unit symbol in String and the number in Value.
                        // Whatever String the handler leaves is returned. Without a handler, the
                        // value gets three decimals plus the unit.
                        if (FormatXLabelValueRequest != null)
                        {
                            FormatValueRequestEventArgs checkEv = new FormatValueRequestEventArgs();
                            checkEv.String = XAxisUnitSymbol;
                            checkEv.Value = val;
                            OnFormatXLabelValueRequest(checkEv);
                            return (checkEv.String);
                        }
                        else
                        {
                            String unit;
                            if (XAxisUnitSymbol != null)//number follow by a unit
                            {
                                unit = " " + XAxisUnitSymbol;
                            }
                            else
                            {
                                unit = "";
                            }
                            return string.Format("{0:f3}{1}", val, unit);
                        }
                    }
                default:
                    throw new Exception("Undefined.");
            }
        }

        /// <summary>
        /// Adding title content.
        /// </summary>
        protected virtual void AddTitle()
        {
            // TitleLabel goes on topCanvas2 and TopLeftLabel on topCanvas. Both take TitleBrush as
            // their foreground.
            TitleLabel = new TextBlock();
            TitleLabel.Foreground = TitleBrush;
            TitleLabel.Background = Brushes.Transparent;
            TitleLabel.Padding = new Thickness(0);
            TitleLabel.Margin = new Thickness(0);
            topCanvas2.Children.Add(TitleLabel);

            TopLeftLabel = new TextBlock();
            TopLeftLabel.Foreground = TitleBrush;
            TopLeftLabel.Background = Brushes.Transparent;
            TitleLabel.Padding = new Thickness(0);
            TitleLabel.Margin = new Thickness(0);
            topCanvas.Children.Add(TopLeftLabel);
        }

        /// <summary>
        /// Adding top title content.
        /// </summary>
        protected virtual void AddTopTitle()
        {
            TopTitleLabel = new TextBlock();
            TopTitleLabel.Foreground = TitleBrush;
            TopTitleLabel.Background = Brushes.Transparent;
            TopTitleLabel.Margin = new Thickness(4);
            TopTitleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            TopTitleLabel.VerticalAlignment = VerticalAlignment.Center;
            TopTitleLabel.IsHitTestVisible = false;

            // Grid.SetRow rejects a negative row, so RowNeg1 must already be in
            // mainGrid.RowDefinitions, or IndexOf returns -1 and this placement throws.
            mainGrid.Children.Add(TopTitleLabel);
            Grid.SetColumn(TopTitleLabel, 1);
            Grid.SetRow(TopTitleLabel, mainGrid.RowDefinitions.IndexOf(RowNeg1));
        }

        /// <summary>
        /// Adding location bar.
        /// </summary>
        protected virtual void AddLocationBar()
        {
            //Adding location bar.

            this.LocationBar = new LocationBar();
            // Width is kept between 150 and 500, and the bar sits in column 1 of the row that
            // holds Row0. Like RowNeg1 above, Row0 must be one of mainGrid's row definitions.
            this.LocationBar.Margin = new Thickness(2, 1, 2, 1);
            this.LocationBar.MinWidth = 150;
            this.LocationBar.MaxWidth = 500;

            Grid.SetRow(this.LocationBar, mainGrid.RowDefinitions.IndexOf(Row0));
            Grid.SetColumn(this.LocationBar, 1);
            mainGrid.Children.Add(this.LocationBar);

            // The three LocationBar requests are routed to this control's handlers, which is how
            // the bar moves the view and gets time labels.
            this.LocationBar.MoveRequest += new EventHandler<LocationBarMoveEventArgs>(LocationBar_MoveRequest);
            this.LocationBar.MoveLocationRequest += new EventHandler<LocationBarMoveEventArgs>(LocationBar_MoveLocationRequest);
            this.LocationBar.TimeLabelRequest += new EventHandler<LocationBarTimeLabelRequest>(LocationBar_TimeLabelRequest);

        }

        /// <summary>
        /// Adding horizontal reference buttons
        /// </summary>
        protected virtual void AddHorizontalReferenceButtons()
        {
            // Tool Tips
            LeftHorRefButton.ToolTip = Keysight.BenchVue.Common.Resources.Resources.CommonStrings.CommonUIChartHorizontalReferenceLeftTooltip;
            CenterHorRefButton.ToolTip = Keysight.BenchVue.Common.Resources.Resources.CommonStrings.CommonUIChartHorizontalReferenceCenterTooltip;
            RightHorRefButton.ToolTip = Keysight.BenchVue.Common.Resources.Resources.CommonStrings.CommonUIChartHorizontalReferenceRightTooltip;

            // Add em
            bottomCanvas2.Children.Add(LeftHorRefButton);
            bottomCanvas2.Children.Add(CenterHorRefButton);
            bottomCanvas2.Children.Add(RightHorRefButton);

            // Attach them
            LeftHorRefButton.Click += HorizontalRefeferenceSelectionButton_Click;
            CenterHorRefButton.Click += HorizontalRefeferenceSelectionButton_Click;
            RightHorRefButton.Click += HorizontalRefeferenceSelectionButton_Click;
        }

        /// <summary>
        /// Adding trace control panel.
        /// </summary>
        protected virtual void AddTraceInfoPanel()
        {
            TraceInfoPanel = new TraceInfoPanel2();
            TraceInfoPanelViewModel = new TraceInfoPanel2ViewModel();
            TraceInfoPanel.DataContext = TraceInfoPanelViewModel;

            this.TraceInfoPanelViewModel.SetScale(1.2345, "V /");
            this.TraceInfoPanelViewModel.SetOffset(5.123456, "V");
            
            // Add this panel to the end - make sure the zorder higher than debug text
            this.chartCanvas.Children.Add(TraceInfoPanel);
        }
        
                
        /// <summary>
        /// Creates two small debug TextBlocks on mainCanvasOverlay, one at the top-left and one at
        /// the bottom-left. The hard-coded gray is replaced by the application resource
        /// "Control.Color.MediumLight" when that resource exists. The resource must be a Color,
        /// since it is cast before being wrapped in a SolidColorBrush. Application.Current is null
        /// when no WPF Application is running, and then the gray stays.
        /// </summary>
        protected virtual void AddDebugControls()
        {
            BrushConverter bc = new BrushConverter();
            DebugText = new TextBlock();
            DebugText.Foreground = (Brush)bc.ConvertFromString("#636363");

            if(Application.Current != null)
            {
                object tempColor = Application.Current.TryFindResource("Control.Color.MediumLight");
                if (tempColor != null)
                {
                    Brush tempBrush = new SolidColorBrush((Color)tempColor);
                    DebugText.Foreground = tempBrush;
                }
            }
            DebugText.FontSize = 9;
            DebugText.Background = Brushes.Transparent;
            Canvas.SetLeft(DebugText, 2);
            Canvas.SetTop(DebugText, 2);
            mainCanvasOverlay.Children.Add(DebugText);//put here for debugging perpose

            //Added for debugging the mouse cursor return position
            DebugText2 = new TextBlock();
            DebugText2.Foreground = (Brush)bc.ConvertFromString("#636363");
            if (Application.Current != null)
            {
                object tempColor = Application.Current.TryFindResource("Control.Color.MediumLight");
                if (tempColor != null)
                {
                    Brush tempBrush = new SolidColorBrush((Color)tempColor);
                    DebugText2.Foreground = tempBrush;
                }
            }
            DebugText2.Background = Brushes.Transparent;
            DebugText2.FontSize = 9;
            Canvas.SetLeft(DebugText2, 2);
            Canvas.SetBottom(DebugText2, 2);
            mainCanvasOverlay.Children.Add(DebugText2);
            //End added for debugging
        }


        /// <summary>
        /// Builds the hover readout on mainCanvasOverlay: a three-row grid for the label, Y and X
        /// texts, a 9-pixel circle, a dashed vertical path and its label. All start hidden.
        /// "#aa000000" is black with partial alpha, so the chart stays faintly visible behind the
        /// readout. This method also creates PointToolTipsForChartObjects, so it must run before
        /// RemoveAllChartObjects, which enumerates that dictionary.
        /// </summary>
        protected virtual void AddMouseCursorTraceValueTextBlock()
        {
            BrushConverter bc = new BrushConverter();
            MouseCursorTraceValueGrid = new Grid();
            MouseCursorTraceValueGrid.RowDefinitions.Add(new RowDefinition());
            MouseCursorTraceValueGrid.RowDefinitions.Add(new RowDefinition());
            MouseCursorTraceValueGrid.RowDefinitions.Add(new RowDefinition());
            MouseCursorTraceValueGrid.Background = (Brush)bc.ConvertFromString("#aa000000");
            MouseCursorTraceValueGrid.Visibility = Visibility.Hidden;

            MouseCursorTraceLabelTextBlock = new TextBlock();
            MouseCursorTraceLabelTextBlock.Padding = new Thickness(5, 2, 5, 0);
            Grid.SetRow(MouseCursorTraceLabelTextBlock, 0);
            MouseCursorTraceValueGrid.Children.Add(MouseCursorTraceLabelTextBlock);

            MouseCursorTraceValueYTextBlock = new TextBlock();
            MouseCursorTraceValueYTextBlock.Padding = new Thickness(5, 3, 5, 1); ;
            Grid.SetRow(MouseCursorTraceValueYTextBlock, 1);
            MouseCursorTraceValueGrid.Children.Add(MouseCursorTraceValueYTextBlock);

            MouseCursorTraceValueXTextBlock = new TextBlock();
            MouseCursorTraceValueXTextBlock.Padding = new Thickness(5, 1, 5, 2);
            Grid.SetRow(MouseCursorTraceValueXTextBlock, 2);
            MouseCursorTraceValueGrid.Children.Add(MouseCursorTraceValueXTextBlock);
            mainCanvasOverlay.Children.Add(MouseCursorTraceValueGrid);

            MouseCursorTraceCircle = new Ellipse();// Had to add this object if not the ellipse of each chartobject won't show
            MouseCursorTraceCircle.Width = 9;
            MouseCursorTraceCircle.Height = 9;
            MouseCursorTraceCircle.Visibility = Visibility.Hidden;
            mainCanvasOverlay.Children.Add(MouseCursorTraceCircle);

            mouseXPositonPath = new Path();
            mouseXPositonPath.Stroke = Brushes.White;
            mouseXPositonPath.Opacity = 0.7;
            mouseXPositonPath.StrokeThickness = 2;
            // A dash array of 1, 1 draws equal dashes and gaps, each one stroke thickness long.
            mouseXPositonPath.StrokeDashArray = new DoubleCollection(new double[] { 1, 1 });
            mouseXPositonPath.Visibility = Visibility.Hidden;
            mainCanvasOverlay.Children.Add(mouseXPositonPath);

            mouseXPositionPathLabel = new TextBlock();
            mouseXPositionPathLabel.Foreground = XLabelBrush;
            
            mouseXPositionPathLabel.Background = (Brush)bc.ConvertFromString("#aa000000");
            mouseXPositionPathLabel.Visibility = Visibility.Hidden;
            mainCanvasOverlay.Children.Add(mouseXPositionPathLabel);
            PointToolTipsForChartObjects = new Dictionary<ChartObject, PointToolTip>();
        }
        /// <summary>
        /// Creates the per-trace ellipse dictionary only when all data points are displayed. An
        /// existing dictionary is kept when this runs again.
        /// </summary>
        void InitializeDataPointEccipse()
        {
            if (IsDisplayAllDataPoints)
            {
                if (DataPointForChartObjects == null)
                {
                    DataPointForChartObjects = new Dictionary<string, List<Ellipse>>();
                }
            }
        }

        /// <summary>
        /// Returns the number of displayed chart objects.
        /// </summary>
        /// <param name="objects">List of chart objects.</param>
        /// <returns>Number of displayed (non-hidden) chart objects.</returns>
        protected virtual int GetNumberOfDisplayedChartObjects(List<ChartObject> objects)
        {
            // Counts only items whose IsVisible is true. An empty list gives 0.
            int n = 0;
            foreach (ChartObject item in objects)
            {
                if (item.IsVisible)
                {
                    n++;
                }
            }
            return n;
        }

        /// <summary>
        /// This function cannot be used because it causes a memory leak.
        /// </summary>
        /// <param name="chartObject">Chart object to be added.</param>
        protected virtual void AddChartObject(ChartObject chartObject)
        {
            // The message box appears only while shownDeprecatedError is false. The flag then
            // stops it from being shown again.
            if (!shownDeprecatedError)
            {
                MessageBox.Show(Keysight.BenchVue.Common.Resources.Resources.CommonStrings.MESSAGE_ErrorWhileAddingNewTrace);
                shownDeprecatedError = true;
            }

            chartObject.TraceTextWidthChanged += new EventHandler(ChartObject_TraceVisibilityChanged);
            // An object already in chartObjects is not added again and gets no second vertical
            // offset.
            if (!chartObjects.Contains(chartObject))
            {
                chartObjects.Add(chartObject);
                AddVerticalOffset(chartObject);
            }
        }

        /// <summary>
        /// Called when the trace text width changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartObject_TraceVisibilityChanged(object sender, EventArgs e)
        {
            // Recalculates the trace label width whenever a chart object reports that its trace
            // text width has changed.
            SetTraceLabelWidth();
        }

        /// <summary>
        /// Removing chart object from chart.
        /// </summary>
        /// <param name="chartObject">Object to be removed.</param>
        public virtual void RemoveChartObject(ChartObject chartObject)
        {

            // Removes the object only if it is present, and also removes the vertical control that
            // AddChartObject registered for it.
            if (chartObjects.Contains(chartObject))
            {
                chartObjects.Remove(chartObject);

                RemoveVerticalOffset(chartObject.VerticalControl);
            }
        }

        /// <summary>
        /// Removing all chart objects from chart.
        /// </summary>
        public virtual void RemoveAllChartObjects()
        {
            List<ChartObject> omitList = new List<ChartObject>();
            foreach (ChartObject item in PointToolTipsForChartObjects.Keys)
            {
                // rather than iterate the dictionary and remove items from it, which raises an exception
                // make a copy to avoid the exception
                omitList.Add(item);
            }

            foreach (ChartObject item in omitList)
            {
                // add in this check in case subsequent recursion removes the item before iterating on it
                if (PointToolTipsForChartObjects.ContainsKey(item))
                {
                    // Each tool tip's four elements are taken off the overlay and also hidden, so
                    // any reference to them still held elsewhere stays invisible.
                    PointToolTip omitted = PointToolTipsForChartObjects[item];
                    mainCanvasOverlay.Children.Remove(omitted.LabelTextBlock);
                    mainCanvasOverlay.Children.Remove(omitted.YTextBlock);
                    mainCanvasOverlay.Children.Remove(omitted.XTextBlock);
                    mainCanvasOverlay.Children.Remove(omitted.Circle);
                    omitted.LabelTextBlock.Visibility = Visibility.Hidden;
                    omitted.YTextBlock.Visibility = Visibility.Hidden;
                    omitted.XTextBlock.Visibility = Visibility.Hidden;
                    omitted.Circle.Visibility = Visibility.Hidden;
                }
                // This removal sits outside the ContainsKey check. Dictionary.Remove on a key that
                // is already gone just returns false.
                PointToolTipsForChartObjects.Remove(item);
            }

            // Ellipse markers exist only in the display-all-points mode, so they are removed by
            // each trace's Identification only then.
            if (IsDisplayAllDataPoints)
            {
                foreach (ChartObject item in chartObjects)
                {
                    RemoveEllipseDataPoints(item.Identification);
                }
            }

            // Offsets are removed while the list still holds the objects. Clearing the list first
            // would lose the vertical controls.
            foreach (ChartObject item in chartObjects)
            {
                RemoveVerticalOffset(item.VerticalControl);
            }
            chartObjects.Clear();

        }

        /// <summary>
        /// Setting the vertical offset for the given chart object.
        /// </summary>
        /// <param name="chartObject">Chart object to be changed.</param>
        /// <param name="value">Value to be set.</param>
        public virtual void SetVerticalOffset(ChartObject chartObject, double value)
        {
            // The comparison runs before the assignment, so VerticalOffsetChanged fires only when
            // the value really changes. Handlers for the main object run before the coupled
            // objects are updated, so at that moment they still see the coupled objects' old
            // values.
            bool changed = chartObject.VerticalControl.Value != value;
            chartObject.VerticalControl.Value = value;
            if (changed)
            {
                OnVerticalOffsetChanged(new VerticalOffsetChangedEventArgs(chartObject, value));
            }
            // Every coupled object gets the same value and raises its own event only if its value
            // changed.
            foreach (var item in chartObject.CoupledChartObjects)
            {
                bool itemChanged = item.VerticalControl.Value != value;
                item.VerticalControl.Value = value;
                if (itemChanged)
                {
                    OnVerticalOffsetChanged(new VerticalOffsetChangedEventArgs(item, value));
                }
            }
        }

        /// <summary>
        /// Returns the value at the specified marker video point for a given chart object.
        /// </summary>
        /// <param name="chartObject">Chart object to be returned.</param>
        /// <param name="key">Key of the specified object in the dictionary.</param>
        /// <returns>Value at the specified marker video point.</returns>
        public virtual double GetTraceValueAtHorizontalMarker(ChartObject chartObject, String key)
        {
            MarkerOffset horMarkOffset = HorizontalMarkers[key];
            Matrix tr;
            // Left-axis traces use the left grid-to-data matrix and all others the right one, each
            // built from the trace's own offset and scale. Only the marker's GridValue is
            // transformed, and its resulting Y is returned.
            if (chartObject.YAxisType == YAxisType.Left)
            {
                tr = Grid2DataTransformation(chartObject.VerticalControl.Value, chartObject.VerticalScale, null, null);
            }
            else
            {
                tr = Grid2DataRightTransformation(chartObject.VerticalControl.Value, chartObject.VerticalScale, null, null);
            }
            Point p = tr.Transform(new Point(0, horMarkOffset.GridValue));
            return p.Y;
        }

        /// <summary>
        /// Returns the closest scale within the specified error margin.  If error margin is
        /// greater than 0 and scale is smaller than the smallest scale, it returns
        /// the smallest scale instead.
        /// </summary>
        /// <param name="scale">Scale to refer to.</param>
        /// <param name="scales">List of scales.</param>
        /// <param name="greaterThan">If true, error margin is exclusive.</param>
        /// <param name="errorMargin">Margin for error (in decimal).</param>
        /// <returns>Closest scale within margin for error.</returns>
        public virtual double GetClosestScale(double scale, List<double> scales, bool greaterThan, double errorMargin)
        {
            double returnedScale = scale;
            // The scales are treated as descending: the first entry below scale * (1 -
            // errorMargin) marks the boundary. For example, with scales [10, 5, 2, 1], scale 4 and
            // margin 0.1, the threshold is 3.6 and the first smaller entry is 2 at k = 2.
            // greaterThan returns 5 from k - 1, and otherwise 2 is returned.
            int closestScaleIndex = scales.Count - 1;
            for (int k = 0; k < scales.Count; k++)
            {
                if (scale * (1.0 - errorMargin) > scales[k])//less sensible
                {
                    if (greaterThan == true)//except the special case noted above, scale outside the range go with the upper scale, others go with the down one.
                    {
                        closestScaleIndex = k - 1;
                    }
                    else
                    {
                        closestScaleIndex = k;
                    }
                    break;
                }
            }
            // If no entry is below the threshold, the index stays at the last, smallest scale. If
            // the first entry already matches with greaterThan, the index is -1 and the input
            // scale comes back unchanged. An empty list also returns the input.
            if (closestScaleIndex >= 0)
            {
                returnedScale = scales[closestScaleIndex];
            }
            return returnedScale;
        }

        /// <summary>
        /// Getting the next scale.
        /// Error margins have been removed because they cause inconsistencies for uiverifier.
        /// </summary>
        /// <param name="scale">Scale to refer to.</param>
        /// <param name="scales">List of scales.</param>
        /// <param name="greaterThan">If true, error margin is exclusive.</param>
        /// <returns>Closest scale within margin for error.</returns>
        public virtual double GetNextScale(double scale, List<double> scales, bool greaterThan)
        {
            double returnedScale = scale;
            // Steps only when scale lies between the first (largest) and last (smallest) entries,
            // and otherwise returns it unchanged. An empty list throws on scales[0].
            if ((scale <= scales[0]) && (scale >= scales[scales.Count - 1]))
            {
                int num;
                // The 1e-3 margin makes a value just under an entry count as that entry. For
                // example, 4.998 * 1.001 ≈ 5.003 is above 5, so 4.998 steps as if it were 5.
                double erroMar = 1e-3;
                num = scales.Count - 1;
                for (int k = 0; k < scales.Count; k++)
                {
                    if (scale * (1.0 + erroMar) > scales[k])//less sensible
                    {
                        if (greaterThan == true)//except the special case noted above, scale outside the range go with the upper scale, others go with the down one.
                        {
                            // With scales [10, 5, 2, 1] and scale 5, the match is k = 1.
                            // greaterThan steps up to 10 and otherwise steps down to 2.
                            num = k - 1;
                        }
                        else
                        {
                            num = k + 1;
                        }
                        break;
                    }
                }
                // Stepping past either end is clamped. Going up from the first entry stays at the
                // largest scale, and going down from the last stays at the smallest.
                if (num < 0)
                {
                    num = 0;
                }
                if (num >= scales.Count)
                {
                    num = scales.Count - 1;
                }
                returnedScale = scales[num];
            }
            return returnedScale;
        }
    }
}
