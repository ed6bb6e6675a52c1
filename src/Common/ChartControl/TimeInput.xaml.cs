/*
 * Presents a signed time span in seconds as a fixed-width hhh:mm:ss or hhh:mm:ss.fff text box
 * edited in overwrite mode. Typing, Delete and Backspace replace single digits in place and keep
 * the text length fixed, apart from adding or removing a leading minus sign, and paste and cut are
 * blocked. SetTime and Update clamp Time, format it, then parse the text back into the Hours,
 * Minutes, Seconds, Milliseconds and IsNegative fields that the tooltip reads. When editing
 * finishes, the typed text is parsed, reformatted and reported through the bubbling TimeChanged
 * event with the new Time.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    public partial class TimeInput : UserControl
    {
        //Control fields
        private bool IsNegative;
        /// <summary>
        /// Parsed parts of the displayed text, refreshed by ProcessTimeText; Hours holds only the
        /// magnitude, with the sign kept in IsNegative.
        /// </summary>
        private int Hours;
        private int Minutes;
        private int Seconds;
        private int Milliseconds;

        //Behaviour logic
        private bool IsTextChangeHandleFrozen;

        //Export property to reduce boilerplate
        public double Time;

        //Events
        public static readonly RoutedEvent TimeChangedEvent = EventManager.RegisterRoutedEvent("TimeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeInput));
        /// <summary>
        /// Registered without metadata, so the bool properties default to false and the brushes to
        /// null until set; the constructor then assigns brush defaults and turns on edit mode and
        /// the legend.
        /// </summary>
        public static readonly DependencyProperty IsMillisecondsEnabledProperty       = DependencyProperty.Register("IsMillisecondsEnabled", typeof(bool), typeof(TimeInput));
        public static readonly DependencyProperty ForegroundNormalProperty            = DependencyProperty.Register("ForegroundNormal",      typeof(Brush), typeof(TimeInput));
        public static readonly DependencyProperty ForegroundEditProperty              = DependencyProperty.Register("ForegroundEdit",        typeof(Brush), typeof(TimeInput));
        public static readonly DependencyProperty BackgroundNormalProperty            = DependencyProperty.Register("BackgroundNormal",      typeof(Brush), typeof(TimeInput));
        public static readonly DependencyProperty BackgroundEditProperty              = DependencyProperty.Register("BackgroundEdit",        typeof(Brush), typeof(TimeInput));
        public static readonly DependencyProperty IsEditModeEnabledProperty           = DependencyProperty.Register("IsEditModeEnabled",     typeof(bool), typeof(TimeInput));
        public static readonly DependencyProperty IsTimeLegendEnabledProperty         = DependencyProperty.Register("IsTimeLegendEnabled",   typeof(bool), typeof(TimeInput));
        public static readonly DependencyProperty SupportsNegativeTimeProperty        = DependencyProperty.Register("SupportsNegativeTime",  typeof(bool), typeof(TimeInput));

        //Enable/Disable internal millisecond support
        public bool IsMillisecondsEnabled
        {
            get { return (bool)GetValue(IsMillisecondsEnabledProperty); }
            set { SetValue(IsMillisecondsEnabledProperty, value); }
        }

        //Normal brush for the text element
        public Brush ForegroundNormal
        {
            get { return (Brush)GetValue(ForegroundNormalProperty); }
            set { SetValue(ForegroundNormalProperty, value); }
        }

        //Edit-mode brush for the text element
        public Brush ForegroundEdit
        {
            get { return (Brush)GetValue(ForegroundEditProperty); }
            set { SetValue(ForegroundEditProperty, value); }
        }

        //Normal brush for the text element background
        public Brush BackgroundNormal
        {
            get { return (Brush)GetValue(BackgroundNormalProperty); }
            set { SetValue(BackgroundNormalProperty, value); }
        }

        //Edit-mode brush for the text element background
        public Brush BackgroundEdit
        {
            get { return (Brush)GetValue(BackgroundEditProperty); }
            set { SetValue(BackgroundEditProperty, value); }
        }

        //Edit Mode is enabled/disabled
        public bool IsEditModeEnabled
        {
            get { return (bool)GetValue(IsEditModeEnabledProperty); }
            set { SetValue(IsEditModeEnabledProperty, value); }
        }

        //Disable time legend editing props
        public bool IsTimeLegendEnabled
        {
            get { return (bool)GetValue(IsTimeLegendEnabledProperty); }
            set { SetValue(IsTimeLegendEnabledProperty, value); }
        }

        //Supports negative time
        public bool SupportsNegativeTime
        {
            get { return (bool)GetValue(SupportsNegativeTimeProperty); }
            set { SetValue(SupportsNegativeTimeProperty, value); }
        }

        public event RoutedEventHandler TimeChanged
        {
            add { AddHandler(TimeChangedEvent, value); }
            remove { RemoveHandler(TimeChangedEvent, value); }
        }

        /// <summary>
        /// The paste and command hooks are registered on the whole control so they also see input
        /// aimed at the inner text box. SetTime(0) leaves the box showing 000:00:00.
        /// </summary>
        public TimeInput()
        {
            this.InitializeComponent();

            IsTextChangeHandleFrozen = false;

            //Paste events
            DataObject.AddPastingHandler(this, TimeTextBox_Paste);

            //Command events
            CommandManager.AddPreviewExecutedHandler(this, TimeTextBox_CommandPreview);

            ForegroundNormal  = Brushes.White;
            ForegroundEdit    = Brushes.Black;

            BackgroundNormal  = Brushes.Transparent;
            BackgroundEdit    = Brushes.White;

            IsEditModeEnabled = true;
            IsTimeLegendEnabled = true;

            TimeTextBox.DataContext = this; //this = i.e. the component, i.e. this instance. Sets the data context to this object.

            SetTime(0);
        }

        //Update the given time representation
        public void SetTime(double time)
        {
            // Time is in seconds; Update may clamp it and replaces it with the value parsed from
            // the formatted text.
            Time = time;
            Update();
        }

        //Update after input manipulation
        public void Update()
        {
            // The freeze flag makes PreviewTextInput skip its overwrite handling while the text is
            // rewritten. The steps run in this order because the tooltip reads the fields that
            // ProcessTimeText fills from the freshly formatted text.
            IsTextChangeHandleFrozen = true;

            //Coerce the bounds
            CoerceBounds();

            TimeTextBox.Text = FormatTime(Time);
            ProcessTimeText(TimeTextBox.Text);
            SetToolTip();

            IsTextChangeHandleFrozen = false;
        }

        private void SetToolTip()
        {
            string tt_skeleton;

            if (IsMillisecondsEnabled)
                tt_skeleton = (IsNegative ? "-" : "") + "{0} h {1} m {2} s {3} ms";
            else
                tt_skeleton = (IsNegative ? "-" : "") + "{0} h {1} m {2} s";
            // Milliseconds is always passed as the fourth argument and simply goes unused by the
            // shorter format.
            this.ToolTip = string.Format(CultureInfo.InvariantCulture, tt_skeleton, Hours, Minutes, Seconds, Milliseconds);   
        }

        /// <summary>
        /// Clamps Time to plus or minus 3,599,999 seconds, the largest span whose hours still fit
        /// the three-digit field; for example 4,000,000 becomes 3,599,999.
        /// </summary>
        private void CoerceBounds()
        {
            int maxTime;

            maxTime = 60 * 60 * 1000 - 1; //999 hours, 59 minutes and 59 seconds
            if (Time > maxTime)
                Time = maxTime;

            if (Time < -maxTime)
                Time = -maxTime;
        }

        /// <summary>
        /// Splits the magnitude into whole hours, minutes and seconds plus truncated milliseconds,
        /// using decimal so the subtractions do not pile up binary rounding error, then prefixes a
        /// minus for negative input. For example, 3723.5 gives 1 h with 123.5 left, 2 m with 3.5
        /// left, 3 s and 500 ms, shown as 001:02:03.500 or 001:02:03.
        /// </summary>
        private string FormatTime(double time)
        {
            int hrs, min, sec, ms;
            bool neg;

            neg = System.Math.Sign(time) < 0;
            decimal dtime = (decimal)System.Math.Abs(time);
            hrs = (int)(dtime / (3600));
            dtime -= hrs * 3600;
            min = (int)(dtime / 60);
            dtime -= min * 60;
            sec = (int)dtime;
            dtime -= sec;
            ms = (int)(dtime * 1000);

            string tf_skeleton;
            if (IsMillisecondsEnabled)
                tf_skeleton = (neg ? "-" : "") + "{0:D3}:{1:D2}:{2:D2}.{3:D3}";
            else
                tf_skeleton = (neg ? "-" : "") + "{0:D3}:{1:D2}:{2:D2}";
            return string.Format(CultureInfo.InvariantCulture, tf_skeleton, hrs, min, sec, ms);
        }

        //Handle paste event on the text box
        private void TimeTextBox_Paste(object sender, DataObjectPastingEventArgs e)
        {
            // Every paste is cancelled, so text can only arrive one character at a time through
            // PreviewTextInput.
            e.Handled = true;
            e.CancelCommand();
        }

        //Handle external command events on the text box
        private void TimeTextBox_CommandPreview(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocks cut by matching the command's Text case-insensitively, since removing
            // characters would shorten the fixed-width text; other commands such as copy still
            // run.
            if (e.Command is RoutedCommand)
            {
                if (e.Command is RoutedUICommand command)
                {
                    if (command.Text != null && command.Text.ToLower() == "cut")
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Implements overwrite entry: a digit typed at the caret replaces the character there and
        /// the caret advances by one, so the length stays fixed. A minus sign is inserted only at
        /// position 0, only when negative time is supported and only if the text has none yet. A
        /// caret on a colon, on the dot or at the end of the text accepts nothing. Because the
        /// event is marked handled, every other character is discarded.
        /// </summary>
        private void TimeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int currentIdx = TimeTextBox.SelectionStart;
            int intCheck;
            string oldText = TimeTextBox.Text;
            
            if (!IsTextChangeHandleFrozen)
            {
                try
                {
                    //Disallow editing delimiter characters
                    int colonIdx1 = oldText.IndexOf(":");
                    int colonIdx2 = oldText.IndexOf(":", colonIdx1+1);
                    // -999 can never equal a caret position, so with milliseconds off no dot is
                    // guarded.
                    int decIdx  = -999;

                    if (IsMillisecondsEnabled)
                        decIdx = oldText.IndexOf(".", colonIdx2+1);

                    if (currentIdx >= 0 && currentIdx < TimeTextBox.Text.Length  && currentIdx != colonIdx1 && currentIdx != colonIdx2 && currentIdx != decIdx)
                    {
                        string input = e.Text[0].ToString();

                        if (SupportsNegativeTime && currentIdx == 0 && input == "-" && !oldText.Contains("-"))
                        {
                            TimeTextBox.Text = "-" + TimeTextBox.Text;
                            TimeTextBox.SelectionStart  = 1;
                            TimeTextBox.SelectionLength = 0;
                        }
                        else if(int.TryParse(input, out intCheck))
                        {
                            // Example: 001:02:03 with the caret at 5 and input 7 becomes 001:07:03
                            // with the caret at 6, which the correction below then moves past the
                            // colon to 7.
                            TimeTextBox.Text = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", oldText.Substring(0, currentIdx), input, oldText.Substring(currentIdx + 1, oldText.Length - (currentIdx + 1)));
                            TimeTextBox.SelectionStart = currentIdx + 1;
                            TimeTextBox.SelectionLength = 0;
                        }
                    }

                    //Correct caret position
                    if (TimeTextBox.SelectionStart == colonIdx1)
                        TimeTextBox.SelectionStart = TimeTextBox.SelectionStart + 1;
                    if (TimeTextBox.SelectionStart == colonIdx2)
                        TimeTextBox.SelectionStart = TimeTextBox.SelectionStart + 1;
                    if (TimeTextBox.SelectionStart == decIdx)
                        TimeTextBox.SelectionStart = TimeTextBox.SelectionStart + 1;
                }
                catch(System.Exception ex)
                {
                    throw ex;
                }
                e.Handled = true;
            }

            return;
        }

        /// <summary>
        /// Splits on colons and the dot and assigns the terms in order to hours, minutes, seconds
        /// and milliseconds. It throws on a fifth term or on any term int.Parse rejects. The sign
        /// is read from the hours text rather than its numeric value so that -000 still counts as
        /// negative. For example, -001:02:03.500 gives Time = -(3600 + 120 + 3 + 0.5) = -3723.5.
        /// </summary>
        private void ProcessTimeText(string text)
        {
            try
            {
                string[] terms;
                int i;

                terms = text.Split(':', '.');
                i = 0;
                foreach(string term in terms)
                {
                    if(term != ":" && term != ".")
                    {
                        switch (i)
                        {
                            case 0:
                                Hours        = int.Parse(term);
                                IsNegative   = term.Contains('-');
                                Hours        = System.Math.Abs(Hours);
                                break;
                            case 1:
                                Minutes      = int.Parse(term);
                                break;
                            case 2:
                                Seconds      = int.Parse(term);
                                break;
                            case 3:
                                Milliseconds = int.Parse(term);
                                break;
                            default:
                                throw new System.Exception("Unsupported time format in ProcessTimeText.");
                        }
                        i++;
                    }
                }
                Time = (IsNegative ? -1 : 1)*(Hours * 3600 + Minutes * 60 + Seconds + Milliseconds/1000d) ;
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
        }

        //Preview key down to suppress space input
        private void TimeTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int idx;
            string text = TimeTextBox.Text;

            // Delete and Backspace never remove digits: they write 0 over a digit, stepping over
            // an adjacent colon or dot, and only a leading minus sign is actually removed. Both
            // keys are always marked handled, even at the text ends where nothing changes.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                idx = TimeTextBox.SelectionStart;
                char[] textarry;
                if (idx >= 0 && e.Key == Key.Delete && idx < text.Length)
                {
                    //If negative, delete special case
                    if (idx == 0 && SupportsNegativeTime && TimeTextBox.Text.Contains("-"))
                    {
                        TimeTextBox.Text = TimeTextBox.Text.Substring(1, TimeTextBox.Text.Length - 1);
                        TimeTextBox.SelectionStart = 0;
                    }
                    else
                    {
                        textarry = text.ToCharArray();
                        if (textarry[idx] == ':' || textarry[idx] == '.')
                            idx++;
                        textarry[idx] = '0';
                        TimeTextBox.Text = new string(textarry);
                        TimeTextBox.SelectionStart = idx;
                    }
                }
                else if (idx > 0 && e.Key == Key.Back && idx > 0)
                {
                    if (idx == 1 && SupportsNegativeTime && TimeTextBox.Text.Contains("-"))
                    {
                        TimeTextBox.Text = TimeTextBox.Text.Substring(1, TimeTextBox.Text.Length - 1);
                        TimeTextBox.SelectionStart = 0;
                    }
                    else
                    {
                        // Example: 001:02:03 with the caret at 4 finds a colon before it, steps
                        // back to 3, zeroes index 2 to give 000:02:03 and leaves the caret at 2.
                        textarry = text.ToCharArray();
                        if (textarry[idx - 1] == ':' || textarry[idx - 1] == '.')
                            idx--;
                        textarry[idx - 1] = '0';
                        TimeTextBox.Text = new string(textarry);
                        TimeTextBox.SelectionStart = idx - 1;
                    }
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // Space is swallowed; all other keys fall through to the text box.
                e.Handled = true;
            }
                return;
        }

        //Time editing complete
        private void TimeTextBox_TextEditingDone(object sender, RoutedEventArgs e)
        {
            //Hide Legend
            TimeLegendLabel.Visibility = Visibility.Hidden;
            // The typed text is parsed first so that Update clamps and reformats that value, and
            // the event then carries the final clamped Time.
            ProcessTimeText(TimeTextBox.Text);
            Update();
            RaiseEvent(new TimeChangedEventArgs(TimeChangedEvent, Time));
        }

        private void TimeTextBox_TextEditingStart(object sender, RoutedEventArgs e)
        {
            // The tooltip is blanked while editing; cancel restores it from the last parsed
            // fields.
            this.ToolTip = "";
            if (IsTimeLegendEnabled)
            {
                TimeLegendLabel.Visibility = Visibility.Visible;
            }
        }

        private void TimeTextBox_TextEditingCancel(object sender, RoutedEventArgs e)
        {
            SetToolTip();
            if (IsTimeLegendEnabled)
            {
                TimeLegendLabel.Visibility = Visibility.Hidden;
            }
        }
    }

    /// <summary>
    /// Carries Time in seconds after TimeTextBox_TextEditingDone has clamped and reformatted it.
    /// </summary>
    public class TimeChangedEventArgs : RoutedEventArgs
    {
        public double Time { get; private set; }

        public TimeChangedEventArgs(RoutedEvent routedEvent, double time) : base(routedEvent)
        {
            Time = time;
        }
    }
}
