/*
 * Lets the user edit a TimeSpan as separate day, hour, minute, second and millisecond text boxes,
 * keeping the boxes and the Duration dependency property in step. Keystrokes, paste and cut are
 * intercepted per box, applied as fixed-width digit edits clamped to the limit held in each box's
 * Tag, and then folded back into Duration by CalculateValue. Setting Duration, whether from code,
 * binding or the up/down helpers, reformats every box through DeriveTextFromValue. While a box has
 * focus an up/down button adorner sits over it. The value seen on first focus is kept so Escape
 * can restore it, while Return keeps the edit.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.Controls.MagicInput;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for DurationInputControl.xaml
    /// </summary>
    public partial class DurationInputControl : UserControl
    {
        /// <summary>
        /// Wires the same paste and command interception onto all five boxes so each behaves
        /// identically. Size and enabled changes are hooked here because no XAML triggers in this
        /// class cover them.
        /// </summary>
        public DurationInputControl()
        {
            InitializeComponent();
            // Every paste into a box is routed through OnPaste, which either rewrites the text
            // itself or cancels the paste, so raw clipboard text never reaches a box.
            DataObject.AddPastingHandler(DaysInput, OnPaste);
            DataObject.AddPastingHandler(HoursInput, OnPaste);
            DataObject.AddPastingHandler(MinutesInput, OnPaste);
            DataObject.AddPastingHandler(SecondsInput, OnPaste);
            DataObject.AddPastingHandler(MillisecondsInput, OnPaste);

            // Passing true for handledEventsToo means CommandExecuted still runs when the TextBox
            // has already marked the command as handled, so Cut can be replaced with
            // digit-preserving behaviour.
            DaysInput.AddHandler(CommandManager.PreviewExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
            HoursInput.AddHandler(CommandManager.PreviewExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
            MinutesInput.AddHandler(CommandManager.PreviewExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
            SecondsInput.AddHandler(CommandManager.PreviewExecutedEvent, new RoutedEventHandler(CommandExecuted), true);
            MillisecondsInput.AddHandler(CommandManager.PreviewExecutedEvent, new RoutedEventHandler(CommandExecuted), true);

            // Keeps the background adorner as wide as the control and dims the separator text when
            // the control is disabled.
            this.SizeChanged += DurationInputControl_SizeChanged;
            this.IsEnabledChanged += DurationInputControl_IsEnabledChanged;
        }

        /// <summary>
        /// Replaces the TextBox's own Cut so that a box never shrinks: the selected digits go to
        /// the clipboard and are overwritten with zeros in place. For example, cutting "3" from
        /// "35" leaves "05" in the box and places "3" on the clipboard.
        /// </summary>
        void CommandExecuted(object sender, RoutedEventArgs e)
        {
            // Only Cut is intercepted; every other command (Copy, Paste, Undo and so on) passes
            // through untouched.
            if (((ExecutedRoutedEventArgs)e).Command == ApplicationCommands.Cut)
            {
                TextBox tb = sender as TextBox;
                // grab data and place in clipboard
                int start = tb.SelectionStart;
                int length = tb.SelectionLength;

                string txt = tb.Text;
                // SelectionStart and SelectionLength always describe a range inside Text, so
                // Substring cannot run past the end here.
                string data = txt.Substring(start, length);
                try
                {
                    // Clipboard access can throw when another process holds the clipboard. Any
                    // failure is swallowed so the zeroing of the text still happens.
                    Utility.TryForceCloseClipboard();
                    Clipboard.SetText(data);
                }
                catch (Exception) { }

                
                // replace selection in textbox with '0'
                char[] chars = txt.ToCharArray();
                // Each selected character becomes '0', so the text keeps its length and the box
                // keeps its fixed digit width.
                for (int i = start; i < start + length; i++)
                {
                    chars[i] = '0';

                    // Stops once the last character has been written, so the loop never indexes
                    // past the end of the array.
                    if (i + 1 >= chars.Length)
                        break;
                }
                // Marking the event handled stops the TextBox from running its own Cut, which
                // would delete the characters instead.
                tb.Text = new string(chars);

                // finish the command
                e.Handled = true;
                // The Duration update is queued through Utility.BeginInvokeSafe rather than run
                // inline, so the new text is parsed once the command routing has finished.
                Utility.BeginInvokeSafe(() =>
                {
                    CalculateValue();
                });
            }
        }

        /// <summary>
        /// Disabled controls show their separator text at half opacity through the bindable
        /// TextBlockOpacity property.
        /// </summary>
        void DurationInputControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            double opacity = this.IsEnabled ? 1.0 : 0.5;
            TextBlockOpacity = opacity;
        }

        /// <summary>
        /// The background adorner is sized to the control's full width, so it is resized whenever
        /// the control resizes.
        /// </summary>
        void DurationInputControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_BackgroundAdorner != null)
                _BackgroundAdorner.Width = ActualWidth;
        }

        #region Dependency Property
        /// <summary>
        /// The value being edited. Writing it, from inside or outside the control, causes
        /// DeriveTextFromValue to reformat every box.
        /// </summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Defaults to TimeSpan.Zero, so a fresh control shows 00 days, 00:00:00 and 000
        /// milliseconds.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration",
                typeof(TimeSpan),
                typeof(DurationInputControl),
                new UIPropertyMetadata(TimeSpan.Zero, DurationChanged));

        /// <summary>
        /// Static callback required by the dependency property system; it forwards to the instance
        /// that owns the changed value.
        /// </summary>
        public static void DurationChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as DurationInputControl).HandleDurationChanged(args.OldValue, args.NewValue);
        }

        private void HandleDurationChanged(object oldValue, object newValue)
        {
            DeriveTextFromValue();
        }


        /// <summary>
        /// Controls whether the caret may move right from seconds into milliseconds and whether
        /// milliseconds get a helper label. CalculateValue always reads the milliseconds box
        /// whatever this is set to.
        /// </summary>
        public bool ShowMilliseconds
        {
            get { return (bool)GetValue(ShowMillisecondsProperty); }
            set { SetValue(ShowMillisecondsProperty, value); }
        }

        public static readonly DependencyProperty ShowMillisecondsProperty =
            DependencyProperty.Register("ShowMilliseconds",
                typeof(bool),
                typeof(DurationInputControl),
                new UIPropertyMetadata(false, ShowMillisecondsChanged));

        public static void ShowMillisecondsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as DurationInputControl).HandleShowMillisecondsChanged(args.OldValue, args.NewValue);
        }

        private void HandleShowMillisecondsChanged(object oldValue, object newValue)
        {
            bool oldBool = (bool)oldValue;
            bool newBool = (bool)newValue;
        }


        /// <summary>
        /// Defaults to true; it has no callback and nothing in this class reads it.
        /// </summary>
        public bool ShowDays
        {
            get { return (bool)GetValue(ShowDaysProperty); }
            set { SetValue(ShowDaysProperty, value); }
        }

        public static readonly DependencyProperty ShowDaysProperty =
            DependencyProperty.Register("ShowDays",
                typeof(bool),
                typeof(DurationInputControl),
                new PropertyMetadata(true));



        /// <summary>
        /// Upper bound enforced by IncrementBox. The default, TimeSpan.MaxValue, means no limit
        /// until a value is set. Typed or pasted values are not checked against it.
        /// </summary>
        public TimeSpan MaximumDuration
        {
            get { return (TimeSpan)GetValue(MaximumDurationProperty); }
            set { SetValue(MaximumDurationProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Maximum.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximumDurationProperty =
            DependencyProperty.Register("MaximumDuration", typeof(TimeSpan), typeof(DurationInputControl), new PropertyMetadata(TimeSpan.MaxValue));




        /// <summary>
        /// Lower bound enforced by DecrementBox. It defaults to TimeSpan.MinValue, so only the
        /// per-field floor of zero applies.
        /// </summary>
        public TimeSpan MinimumDuration
        {
            get { return (TimeSpan)GetValue(MinimumDurationProperty); }
            set { SetValue(MinimumDurationProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Minimum.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimumDurationProperty =
            DependencyProperty.Register("MinimumDuration", typeof(TimeSpan), typeof(DurationInputControl), new PropertyMetadata(TimeSpan.MinValue));

        /// <summary>
        /// Opacity for the control's text, switched between 1.0 and 0.5 by the enabled-change
        /// handler.
        /// </summary>
        public double TextBlockOpacity
        {
            get { return (double)GetValue(TextBlockOpacityProperty); }
            set { SetValue(TextBlockOpacityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for TextBlockOpacity.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextBlockOpacityProperty =
            DependencyProperty.Register("TextBlockOpacity", typeof(double), typeof(DurationInputControl), new PropertyMetadata(1.0));
        #endregion

        #region Fields

        /// <summary>
        /// Snapshot of Duration taken when editing starts in InputGotFocus. Escape restores it.
        /// </summary>
        TimeSpan _PreviousDuration;

        /// <summary>
        /// The allowed single-character inputs. Typed text must match one entry exactly, and pasted
        /// text must be made of these characters only.
        /// </summary>
        List<string> numbers = new List<string>() { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        /// <summary>
        /// The up/down adorner over the currently focused box. It is null when no editing session
        /// is active, which InputGotFocus uses to avoid creating a second one.
        /// </summary>
        DurationAdornerContentPresenter _InputAdorner = null;
        /// <summary>
        /// Full-width background adorner. ClearBackgroundBlackout removes it from the control's own
        /// adorner layer and resets it to null.
        /// </summary>
        DurationAdornerContentPresenter _BackgroundAdorner = null;
        /// <summary>
        /// Maps each box to its helper label adorner. ClearHelperAdorners removes every entry from
        /// its box's adorner layer and then empties the map.
        /// </summary>
        Dictionary<TextBox, DurationAdornerContentPresenter> _BoxToAdorner = new Dictionary<TextBox, DurationAdornerContentPresenter>();
        /// <summary>
        /// Set by InputLostFocus when the days box was the one losing focus.
        /// BackgroundBorder_GotFocus reads it to send focus backward instead of back into the days
        /// box.
        /// </summary>
        bool _DaysInputLastHadFocus = false;

        #endregion

        #region Paste Handling

        /// <summary>
        /// Applies a paste as a fixed-width digit edit. Non-text data, any non-digit character and
        /// unparseable results cancel the paste. Valid input is inserted or replaces the selection,
        /// clamped to the box's maximum and zero-padded. The paste command itself is always
        /// cancelled, because the text has already been set here.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Passing true allows automatic format conversion, so text offered in any convertible
            // text format is accepted.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }

            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // A single character that is not a digit, including a sign or a space, rejects the
                // whole paste.
                if (!numbers.Contains(chars[i].ToString()))
                {
                    e.CancelCommand();
                    e.Handled = true;
                    return;
                }
            }

            var tb = sender as TextBox;
            var index = tb.SelectionStart;
            var length = tb.SelectionLength;

            var txt = tb.Text;

            // Each box's Tag holds its upper limit as a decimal string. A missing or non-numeric
            // Tag makes int.Parse throw.
            var max = int.Parse(tb.Tag as string);
            // Milliseconds are three digits wide and every other field is two, which sets both the
            // padding and the output format.
            int numDigits = tb == MillisecondsInput ? 3 : 2;
            var fmt = "{0:00}";
            var fmt3 = "{0:000}";

            // With no selection the pasted digits are inserted at the caret. For example, "05"
            // with the caret at 2 and "7" pasted becomes "057", which is parsed as 57 below.
            if (length == 0)
            {
                txt = txt.Insert(index, text);
            }
            else
            {
                // A selection is replaced by the pasted text. The result is then left-padded so
                // that, for example, pasting "" over "12" still yields "00".
                txt = txt.Remove(index, length);
                txt = txt.Insert(index, text);

                // Left-padding keeps the field width, so replacing a whole two-digit value with
                // "7" gives "07".
                while (txt.Length < numDigits) { txt = "0" + txt; }
            }

            int y = 0;
            // Text too long for an int fails TryParse and the paste is cancelled rather than
            // clamped.
            if (int.TryParse(txt, out y))
            {
                // For example, with a Tag of "59" and a result of 75, the box shows "59".
                if (y > max)
                {
                    txt = String.Format(numDigits == 2 ? fmt : fmt3, max);
                }
                else
                {
                    txt = String.Format(numDigits == 2 ? fmt : fmt3, int.Parse(txt));
                }
            }
            else
            {
                // An empty or unparseable result cancels the paste and leaves the box unchanged.
                e.CancelCommand();
                e.Handled = true;
                return;
            }

            tb.Text = txt;

            // Handled plus CancelCommand stops the TextBox from inserting the clipboard text a
            // second time on top of the text set above.
            e.Handled = true;
            e.CancelCommand();

            // Duration is recomputed after the paste has fully unwound, as in the cut path.
            Utility.BeginInvokeSafe(() => {
                CalculateValue();
            });
        }

        #endregion

        /// <summary>
        /// A click on a separator between two fields moves keyboard focus to the field on its
        /// right, for example from the day/hour separator to hours.
        /// </summary>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb == DayHour)
            {
                HoursInput.Focus();
                Keyboard.Focus(HoursInput);
            }
            if (tb == HourMinute)
            {
                MinutesInput.Focus();
                Keyboard.Focus(MinutesInput);
            }
            if (tb == MinuteSecond)
            {
                SecondsInput.Focus();
                Keyboard.Focus(SecondsInput);
            }
            if (tb == SecondMillisecond)
            {
                MillisecondsInput.Focus();
                Keyboard.Focus(MillisecondsInput);
            }
        }

        #region Key Eventing

        /// <summary>
        /// Handles each typed character as an overwrite-or-insert edit in a fixed-width digit box,
        /// clamps the result to the box's Tag maximum, advances the caret, and moves to the next
        /// box once the last digit has been typed. The event is always marked handled, so the
        /// TextBox never inserts the character itself.
        /// </summary>
        private void DigitPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Text must be exactly one digit. Letters, signs and multi-character compositions
            // are swallowed.
            if (!numbers.Contains(e.Text))
            {
                e.Handled = true;
                return;
            }

            TextBox tb = sender as TextBox;

            // Tag holds the field's maximum as a decimal string, the same convention OnPaste uses.
            int max = int.Parse(tb.Tag as string);
            int numDigits = 2;
            if (tb == MillisecondsInput)
            {
                numDigits = 3;
            }

            string start = tb.Text;
            char[] chars = start.ToCharArray();

            int index = tb.CaretIndex;
            // A full box is edited in overwrite mode, while a box shorter than its width is edited
            // in insert mode.
            if ((tb.Text + e.Text).Length > numDigits)
            {
                // Typing with the caret already past the last digit moves to the next box. The
                // typed digit is dropped, not carried over.
                if (index == numDigits)
                {
                    MoveCursorRight(tb);
                    e.Handled = true;
                    return;
                }

                // Overwrite: for example, "12" with the caret at 0 and "5" typed becomes "52".
                chars[index] = e.Text[0];
                tb.Text = new string(chars);
                e.Handled = true;
            }
            else
            {
                // Insert: builds a string one character longer with the typed digit at the caret.
                // For example, "1" with the caret at 1 and "4" typed becomes "14".
                char[] holder = new char[start.Length + 1];
                for (int i = 0; i < holder.Length; i++)
                {
                    if (i < index)
                    {
                        holder[i] = chars[i];
                    }
                    else if (i == index)
                    {
                        holder[i] = e.Text[0];
                    }
                    else
                    {
                        holder[i] = chars[i - 1];
                    }
                }

                tb.Text = new string(holder);
                e.Handled = true;
            }

            

            // Clamps to the Tag maximum. For example, with a maximum of 23, "52" becomes "23".
            if (int.Parse(tb.Text) > max)
            {
                tb.Text = max.ToString();
            }

            // The caret advances past the digit just written. Reaching the field width hands off
            // to the next box, and when no next box exists the caret stays at the end.
            index++;
            if (index >= numDigits)
            {
                // MoveCursorRight returns false from the last visible box (seconds with
                // milliseconds hidden, or milliseconds itself), in which case the caret is parked
                // at the end.
                if (!MoveCursorRight(tb))
                    tb.CaretIndex = numDigits;
            }
            else
            {
                tb.CaretIndex = index;
            }

            e.Handled = true;

            Utility.BeginInvokeSafe(() =>
            {
                CalculateValue();
            });
        }

        /// <summary>
        /// Maps navigation and editing keys onto the field model. Arrows move between digits and
        /// boxes, Backspace and Delete zero the digit before the caret, and Up and Down step the
        /// field's value.
        /// </summary>
        private void DigitPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Escape ends the editing session and restores the Duration captured when focus
                // first entered the control, discarding all edits.
                case Key.Escape:
                    ClearAdorner(sender as TextBox);
                    ClearBackgroundBlackout();
                    ClearHelperAdorners();
                    ApplyPreviousDuration();
                    GiveUpFocus();
                    break;

                // Space acts as "next digit", so it never reaches the box as a character.
                case Key.Space:
                    AdvanceCaret(sender as TextBox);
                    e.Handled = true;
                    break;

                // Return ends the session like Escape but keeps the edited Duration.
                case Key.Return:
                    ClearAdorner(sender as TextBox);
                    ClearBackgroundBlackout();
                    ClearHelperAdorners();
                    GiveUpFocus();
                    break;

                // Delete behaves the same as Backspace here: both zero the digit before the caret,
                // and Duration is recomputed immediately rather than deferred.
                case Key.Back:
                case Key.Delete:
                    BacktrackCaret(sender as TextBox);
                    e.Handled = true;
                    CalculateValue();
                    break;

                case Key.Left:
                    BacktrackCaret(sender as TextBox, false);
                    e.Handled = true;
                    break;

                case Key.Right:
                    AdvanceCaret(sender as TextBox);
                    e.Handled = true;
                    break;

                // Up and Down are not marked handled, so the key event keeps routing after the
                // value step.
                case Key.Up:
                    IncrementBox(sender as TextBox);
                    break;

                case Key.Down:
                    DecrementBox(sender as TextBox);
                    break;

                case Key.PageUp:
                case Key.PageDown:
                case Key.End:
                case Key.Home:
                    // disregard these keys
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the caret one digit right. In a two-digit box, moving past position 2 hands off to
        /// the next box. The milliseconds box never hands off; its caret just stops at the end of
        /// its text.
        /// </summary>
        private void AdvanceCaret(TextBox box)
        {
            var index = box.CaretIndex + 1;
            if (box != MillisecondsInput)
            {
                if (index > 2)
                {
                    MoveCursorRight(box);
                }
                else
                {
                    box.CaretIndex = index;
                }
            }
            else
            {
                // The caret is already at the end of the milliseconds text, so it stays put.
                if (index > box.Text.Length) { }
                else
                {
                    box.CaretIndex = index;
                }
            }
        }

        /// <summary>
        /// Moves the caret one digit left. From position 0 it moves to the end of the previous box.
        /// When clear is true the digit passed over is set to '0' rather than removed, so the width
        /// stays fixed.
        /// </summary>
        private void BacktrackCaret(TextBox box, bool clear = true)
        {
            var index = box.CaretIndex - 1;
            if (index < 0)
            {
                MoveCursorLeft(box);
            }
            else
            {
                // Left arrow passes clear as false and only moves; Backspace and Delete use the
                // default and zero the digit.
                if (clear)
                {
                    char[] chars = box.Text.ToCharArray();
                    chars[index] = '0';
                    string newText = new string(chars);
                    box.Text = newText;
                }
                box.CaretIndex = index;
            }
        }

        /// <summary>
        /// Moves focus and caret to the start of the next box in the order days, hours, minutes,
        /// seconds, milliseconds. Returns false only when there is nowhere to go: from seconds
        /// while milliseconds are hidden, or from milliseconds.
        /// </summary>
        private bool MoveCursorRight(TextBox from)
        {
            if (from == DaysInput)
            {
                HoursInput.Focus();
                Keyboard.Focus(HoursInput);
                HoursInput.CaretIndex = 0;
            }
            else if (from == HoursInput)
            {
                MinutesInput.Focus();
                Keyboard.Focus(MinutesInput);
                MinutesInput.CaretIndex = 0;
            }
            else if (from == MinutesInput)
            {
                SecondsInput.Focus();
                Keyboard.Focus(SecondsInput);
                SecondsInput.CaretIndex = 0;
            }
            else if (from == SecondsInput)
            {
                // Milliseconds are skipped as a destination when hidden, so the caret cannot enter
                // an invisible box.
                if (ShowMilliseconds)
                {
                    MillisecondsInput.Focus();
                    Keyboard.Focus(MillisecondsInput);
                    MillisecondsInput.CaretIndex = 0;
                }
                else
                {
                    return false;
                }
            }
            else if (from == MillisecondsInput) { return false; }

            return true;
        }

        /// <summary>
        /// Moves focus to the end of the previous box. Days is the leftmost box, so nothing happens
        /// from there.
        /// </summary>
        private void MoveCursorLeft(TextBox from)
        {
            if (from == DaysInput)
            {

            }
            else if (from == HoursInput)
            {
                DaysInput.Focus();
                Keyboard.Focus(DaysInput);
                // Caret position 2 is the end of a two-digit box, so editing continues from its
                // last digit.
                DaysInput.CaretIndex = 2;
            }
            else if (from == MinutesInput)
            {
                HoursInput.Focus();
                Keyboard.Focus(HoursInput);
                HoursInput.CaretIndex = 2;
            }
            else if (from == SecondsInput)
            {
                MinutesInput.Focus();
                Keyboard.Focus(MinutesInput);
                MinutesInput.CaretIndex = 2;
            }
            else if (from == MillisecondsInput)
            {
                SecondsInput.Focus();
                Keyboard.Focus(SecondsInput);
                SecondsInput.CaretIndex = 2;
            }
        }

        /// <summary>
        /// Rebuilds Duration from the five boxes. Each box must hold an integer string, which the
        /// input handlers keep true by always writing digits. For example,
        /// "01","02","03","04","005" gives 1 day 2:03:04.005.
        /// </summary>
        private void CalculateValue()
        {
            int d = int.Parse(DaysInput.Text);
            int h = int.Parse(HoursInput.Text);
            int m = int.Parse(MinutesInput.Text);
            int s = int.Parse(SecondsInput.Text);
            int ms = int.Parse(MillisecondsInput.Text);

            // The TimeSpan constructor normalises overflowing parts into larger units, for example
            // 90 seconds into 1 minute 30 seconds.
            TimeSpan duration = new TimeSpan(d, h, m, s, ms);
            Duration = duration;

            // Update the textbox from internal duration
            if (Duration != duration)
            {
                // Assigning a different Duration already reformats the boxes through the change
                // callback. This call reformats them again only when the stored value ends up
                // differing from the one just computed.
                DeriveTextFromValue();
            }
        }

        #endregion

        /// <summary>
        /// Writes every field of Duration back into its box, zero-padded to width: for example, 5
        /// hours shows as "05" and 7 milliseconds as "007". Days above 99 simply show more digits.
        /// </summary>
        private void DeriveTextFromValue()
        {
            DaysInput.Text = String.Format("{0:00}", Duration.Days);
            HoursInput.Text = String.Format("{0:00}", Duration.Hours);
            MinutesInput.Text = String.Format("{0:00}", Duration.Minutes);
            SecondsInput.Text = String.Format("{0:00}", Duration.Seconds);
            MillisecondsInput.Text = String.Format("{0:000}", Duration.Milliseconds);
        }

        /// <summary>
        /// Restores the Duration captured when the editing session began. The change callback then
        /// rewrites the boxes.
        /// </summary>
        private void ApplyPreviousDuration()
        {
            Duration = _PreviousDuration;
        }

        #region Input Focus Handling

        /// <summary>
        /// Starts an editing session when a box gains focus and no session is active. Moving
        /// between boxes while the up/down adorner is still alive reuses the session and keeps the
        /// original snapshot.
        /// </summary>
        private void InputGotFocus(object sender, RoutedEventArgs e)
        {
            if (_InputAdorner == null)
            {

                // Snapshot taken only at session start, so Escape returns to the value before any
                // box in this session was edited.
                _PreviousDuration = Duration;
                ClearHelperAdorners();
                ShowBackgroundBlackout();
                // Setup up/down adorner
                _InputAdorner = new DurationAdornerContentPresenter(sender as TextBox);

                // The up/down adorner is told whether it sits on the milliseconds box. Its
                // commands step the focused field through HandleUpCommand and HandleDownCommand.
                UpDownButtonAdorner upDown = new UpDownButtonAdorner();
                upDown.SetAdornedElement(sender as TextBox, sender == MillisecondsInput, sender as TextBox);
                upDown.LostFocus += adorner_LostFocus;
                upDown.EscapePressed += adorner_EscapePressed;
                upDown.ButtonLabel = GetRelatedLabel(sender as TextBox);
                upDown.UpCommand = new RelayCommand(param => HandleUpCommand(param));
                upDown.DownCommand = new RelayCommand(param => HandleDownCommand(param));

                _InputAdorner.Content = upDown;
                _InputAdorner.UpDownAdorner = upDown;
                // Shifts the adorner up by the amount it reports needing, so its buttons line up
                // over the box.
                _InputAdorner.Margin = new Thickness(0, -1.0 * upDown.RequiredVerticalOffset, 0, 0);


                // Adds the up/down adorner to the adorner layer found for the focused box.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(sender as TextBox);
                layer.Add(_InputAdorner);



                // Helper labels go on every box except the focused one.
                ShowHelperAdorners(sender as TextBox);
            }
        }

        /// <summary>
        /// Escape pressed while the up/down adorner has focus gets the same treatment as Escape in
        /// a box: the session is torn down and the snapshot is restored.
        /// </summary>
        void adorner_EscapePressed(object sender, EventArgs e)
        {
            UpDownButtonAdorner adorner = sender as UpDownButtonAdorner;
            ClearAdorner(adorner.AdornedBox);
            ClearBackgroundBlackout();
            ClearHelperAdorners();
            ApplyPreviousDuration();
            GiveUpFocus();
        }

        /// <summary>
        /// Runs when the up/down adorner loses focus. If focus went back to its own box, only the
        /// visual state changes. If focus left both the box and the adorner, the adorner is
        /// removed, and if nothing in the control holds focus the whole session is cleaned up.
        /// </summary>
        private void adorner_LostFocus(object sender, RoutedEventArgs e)
        {
            UpDownButtonAdorner adorner = sender as UpDownButtonAdorner;
            // The adorner is a separate focus target, so focus moving between it and its own box
            // must not end the session.
            if (adorner != null && Keyboard.FocusedElement == adorner.AdornedBox)
            {
                VisualStateManager.GoToState(adorner.AdornedBox, "MagicNormal", false);
            }
            else if (_InputAdorner != null && !_InputAdorner.UpDownAdorner.CheckFocus())
            {
                ClearAdorner(adorner.AdornedBox);
            }

            // The days-box flag is reset here so a later focus on the background border starts
            // from the days box again.
            if (!AnyoneHasFocus())
            {
                _DaysInputLastHadFocus = false;
                ClearHelperAdorners();
                ClearBackgroundBlackout();
            }
        }

        /// <summary>
        /// Runs when a box loses focus. It keeps the up/down adorner while that adorner holds
        /// focus, and otherwise removes it. The last box to lose focus decides
        /// _DaysInputLastHadFocus.
        /// </summary>
        void InputLostFocus(object sender, RoutedEventArgs e)
        {
            // Recorded before anything else, so BackgroundBorder_GotFocus can tell a backward move
            // out of the days box from a fresh entry.
            _DaysInputLastHadFocus = sender == DaysInput;

            if (_InputAdorner != null)
            {
                // Focus moving into the up/down buttons keeps the box looking focused rather than
                // ending the session.
                if (!_InputAdorner.UpDownAdorner.CheckFocus())
                {
                    // Clear up/down adorner
                    ClearAdorner(sender as TextBox);
                    VisualStateManager.GoToState(sender as TextBox, "MagicNormal", false);
                }
                else
                {
                    VisualStateManager.GoToState(sender as TextBox, "MagicFocused", false);
                    // do not go to NormalKeyboard state since attention is being held
                }
            }

            if (!AnyoneHasFocus())
            {
                ClearHelperAdorners();
                ClearBackgroundBlackout();
            }
        }

        /// <summary>
        /// Moves logical focus to the nearest focusable ancestor, found by walking Parent links, in
        /// this control's focus scope. If none is found, null is passed, which clears the scope's
        /// focused element.
        /// </summary>
        private void GiveUpFocus()
        {
            // The cast assumes every parent in the chain is a FrameworkElement.
            FrameworkElement elem = (FrameworkElement)Parent;
            while (elem != null && elem != null && !elem.Focusable)
            {
                elem = (FrameworkElement)elem.Parent;
            }
            // SetFocusedElement sets logical focus in the scope rather than calling Focus on the
            // element.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), elem);
        }

        public void HandleUpCommand(object param)
        {
            var tb = param as TextBox;
            IncrementBox(tb);
        }

        /// <summary>
        /// Adds one unit to the field the box represents. A field already at its cap (99 days, 23
        /// hours, 59 minutes, 59 seconds, 999 ms) stays put, with no carry into the next unit. A
        /// step that would exceed MaximumDuration is refused and any running auto-repeat on the
        /// up/down adorner is stopped.
        /// </summary>
        public void IncrementBox(TextBox box)
        {
            var start = Duration;

            // The cap is checked on the current field value, so 23 hours plus one is refused
            // rather than becoming 1 day 0 hours.
            if (box == DaysInput)
            {
                if (start.Days < 99)
                {
                    start += TimeSpan.FromDays(1);
                }
            }
            else if (box == HoursInput)
            {
                if (start.Hours < 23)
                {
                    start += TimeSpan.FromHours(1);
                }
            }
            else if (box == MinutesInput)
            {
                if (start.Minutes < 59)
                {
                    start += TimeSpan.FromMinutes(1);
                }
            }
            else if (box == SecondsInput)
            {
                if (start.Seconds < 59)
                {
                    start += TimeSpan.FromSeconds(1);
                }
            }
            else if (box == MillisecondsInput)
            {
                if (start.Milliseconds < 999)
                {
                    start += TimeSpan.FromMilliseconds(1);
                }
            }

            // Stopping the spin keeps a held-down button from retrying the refused step over and
            // over.
            if (start > MaximumDuration)
            {
                if (_InputAdorner != null && _InputAdorner.UpDownAdorner != null)
                {
                    _InputAdorner.UpDownAdorner.KillSpinIncrement();
                }
                return;
            }

            Duration = start;
        }

        public void HandleDownCommand(object param)
        {
            var tb = param as TextBox;
            DecrementBox(tb);
        }

        /// <summary>
        /// Subtracts one unit from the field the box represents, stopping at zero for that field
        /// with no borrow from larger units. A result below MinimumDuration is refused and any
        /// auto-repeat is stopped.
        /// </summary>
        public void DecrementBox(TextBox box)
        {
            var start = Duration;

            if (box == DaysInput)
            {
                if (start.Days > 0)
                {
                    start -= TimeSpan.FromDays(1);
                }
            }
            else if (box == HoursInput)
            {
                if (start.Hours > 0)
                {
                    start -= TimeSpan.FromHours(1);
                }
            }
            else if (box == MinutesInput)
            {
                if (start.Minutes > 0)
                {
                    start -= TimeSpan.FromMinutes(1);
                }
            }
            else if (box == SecondsInput)
            {
                if (start.Seconds > 0)
                {
                    start -= TimeSpan.FromSeconds(1);
                }
            }
            else if (box == MillisecondsInput)
            {
                if (start.Milliseconds > 0)
                {
                    start -= TimeSpan.FromMilliseconds(1);
                }
            }

            // With the default MinimumDuration of TimeSpan.MinValue this check never refuses, so
            // only the per-field floor of zero applies.
            if (start < MinimumDuration)
            {
                if (_InputAdorner != null && _InputAdorner.UpDownAdorner != null)
                {
                    _InputAdorner.UpDownAdorner.KillSpinIncrement();
                }
                return;
            }

            Duration = start;
        }

        /// <summary>
        /// Removes the up/down adorner and detaches its handlers, ending the session's adorner. The
        /// box is always returned to its normal visual state, even when no adorner existed.
        /// </summary>
        void ClearAdorner(TextBox adornedBox)
        {
            if (_InputAdorner != null)
            {
                // Clear up/down adorner
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(adornedBox);
                layer.Remove(_InputAdorner);

                _InputAdorner.LostFocus -= adorner_LostFocus;
                _InputAdorner.UpDownAdorner.EscapePressed -= adorner_EscapePressed;
                _InputAdorner.UpDownAdorner = null;
                _InputAdorner = null;
            }

            VisualStateManager.GoToState(adornedBox, "MagicNormal", false);
        }

        /// <summary>
        /// True when focus is on the up/down adorner or on any of the five boxes. Callers use it to
        /// decide whether the whole session should end.
        /// </summary>
        private bool AnyoneHasFocus()
        {
            // The adorner's own focus check comes first, since keyboard focus there is not one of
            // the boxes.
            if (_InputAdorner != null && _InputAdorner.UpDownAdorner.CheckFocus())
            {
                return true;
            }

            var elem = Keyboard.FocusedElement;
            return elem == DaysInput ||
                elem == HoursInput ||
                elem == MinutesInput ||
                elem == SecondsInput ||
                elem == MillisecondsInput;
        }



        // background blackout
        private void ShowBackgroundBlackout()
        {
        }

        /// <summary>
        /// Removes the background adorner from the control's own adorner layer, if one is present,
        /// and resets it to null.
        /// </summary>
        private void ClearBackgroundBlackout()
        {
            if (_BackgroundAdorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                layer.Remove(_BackgroundAdorner);
                _BackgroundAdorner = null;
            }
        }



        // helper text for textboxes that are not focused: ex: 'MM' for minutes
        private void ShowHelperAdorners(TextBox focused)
        {
            if (DaysInput != focused)
            {
                AddHelper(DaysInput, GetRelatedLabel(DaysInput));
            }

            if (HoursInput != focused)
            {
                AddHelper(HoursInput, GetRelatedLabel(HoursInput));
            }

            if (MinutesInput != focused)
            {
                AddHelper(MinutesInput, GetRelatedLabel(MinutesInput));
            }

            if (SecondsInput != focused)
            {
                AddHelper(SecondsInput, GetRelatedLabel(SecondsInput));
            }

            if (MillisecondsInput != focused)
            {
                if (ShowMilliseconds)
                {
                    AddHelper(MillisecondsInput, GetRelatedLabel(MillisecondsInput));
                }
            }
        }

        private void AddHelper(TextBox box, string text)
        {
        }

        /// <summary>
        /// Removes every helper label, returns each labelled box to its normal state, and empties
        /// the map so the next session starts fresh.
        /// </summary>
        private void ClearHelperAdorners()
        {
            lock (_BoxToAdorner)
            {
                foreach (TextBox box in _BoxToAdorner.Keys)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(box);
                    layer.Remove(_BoxToAdorner[box]);
                    VisualStateManager.GoToState(box, "MagicNormal", false);
                }
                _BoxToAdorner.Clear();
            }
        }

        /// <summary>
        /// Returns the two-letter label shown on the up/down adorner and on helper labels for each
        /// box, for example "HH" for hours.
        /// </summary>
        private string GetRelatedLabel(TextBox box)
        {
            if (box == DaysInput)
            {
                return "DD";
            }
            else if (box == HoursInput)
            {
                return "HH";
            }
            else if (box == MinutesInput)
            {
                return "MM";
            }
            else if (box == SecondsInput)
            {
                return "SS";
            }
            else if (box == MillisecondsInput)
            {
                return "MS";
            }
            // Any other box gets an empty label.
            return "";
        }

        /// <summary>
        /// Runs when the background border gains focus, which happens when tab navigation lands on
        /// it. Entering from outside moves focus into the days box. Arriving straight after the
        /// days box lost focus, as when tabbing backward, continues backward past the control
        /// instead of bouncing into days again.
        /// </summary>
        private void BackgroundBorder_GotFocus(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before moving focus, so the next border focus is treated as a
            // fresh entry.
            if (_DaysInputLastHadFocus)
            {
                _DaysInputLastHadFocus = false;

                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Previous);
                bool foundFocus = ((UIElement)sender).MoveFocus(request);

                if (!foundFocus)
                {
                    DaysInput.Focus();
                }
            }
            else
            {
                DaysInput.Focus();
            }
        }

        /// <summary>
        /// Focuses the days box now and queues focus onto the seconds box through
        /// Utility.BeginInvokeSafe, so seconds ends up focused once the days focus handling has
        /// run.
        /// </summary>
        public void SecondsFocusHack()
        {
            DaysInput.Focus();
            Utility.BeginInvokeSafe(() =>
            {
                SecondsInput.Focus();
            });
        }

        #endregion

    }
}
