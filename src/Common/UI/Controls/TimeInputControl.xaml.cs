/*
 * A WPF text box for editing a duration held in seconds, shown as hhh:mm:ss[.mmm] or, with weeks
 * and days on, WW.DD.HH:MM:SS[.mmm]. Every value given to the Time dependency property passes
 * through SetTime, which keeps an in-range copy in InternalTime, and FormatTime renders that copy
 * into ValueEntryBox. Focusing the box starts an edit session that saves LastTime and shows a
 * legend in a ControlAdorner. Keystrokes overwrite digits in place, and each one is reparsed and
 * pushed back into Time. Losing focus or pressing Return commits and runs TimeChangedCommand,
 * while Escape or a rejected value during editing restores LastTime.
 */
using Keysight.BenchVue.Common.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Globalization;
using System.Linq;
using Keysight.BenchVue.Common.UI.ErrorManager;


namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class TimeInputControl : UserControl
    {
        /// <summary>
        /// The sign and the split fields below are scratch state that both GetTime and
        /// ProcessTimeText write as they parse text. IsNegative holds the sign apart because the
        /// first field is stored as its absolute value.
        /// </summary>
        private bool IsNegative;
        private int Weeks;
        private int Days;
        private int Hours;
        private int Minutes;
        private int Seconds;
        private int Milliseconds;
        /// <summary>
        /// Set while UpdateTimeText writes the box, so a redraw is never handled as user input.
        /// </summary>
        private bool IsTextChangeHandleFrozen;
        /// <summary>
        /// Value of InternalTime saved when an edit session starts; CancelChanges restores it.
        /// </summary>
        private double LastTime;
        /// <summary>
        /// Last accepted value in seconds. SetTime writes it only for values inside Min..Max, and
        /// FormatTime renders it.
        /// </summary>
        private double InternalTime;
        /// <summary>
        /// Key under which this control is registered with the error manager, so warnings are shown
        /// anchored to it.
        /// </summary>
        private string _errorAnchorTag;

        public TimeInputControl()
        {
            InitializeComponent();
            IsTextChangeHandleFrozen = false;

            Loaded += TimeInputControl_Loaded;
            // The anchor is registered at construction and removed on Unloaded; Loaded only
            // redraws the text.
            this.GenerateErrorTag();
            CommonUIErrorManager.Instance.AddErrorAnchor(_errorAnchorTag, this);
            this.Unloaded += TimeInputControl_Unloaded;
        }

        private void TimeInputControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unregisters the anchor that the constructor added.
            if(_errorAnchorTag != null)
            {
                CommonUIErrorManager.Instance.RemoveAnchor(_errorAnchorTag);
            }
        }

        private void GenerateErrorTag()
        {
            // A fixed prefix plus a fresh GUID gives each instance a distinct tag, even when
            // several of these controls share a view.
            _errorAnchorTag = "HorizontalMarkersToolbarControl" + Guid.NewGuid().ToString();
        }

        private void ShowMessage(string displayMessage)
        {
            // Warnings are dropped while the control is hidden, so an out-of-range value set on a
            // hidden control just leaves the previous value in place.
            if (IsVisible)
            {
                CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(_errorAnchorTag, CommonErrorSeverity.Message, displayMessage));
            }
        }

        #region Data Bindings
        /// <summary>
        /// Switching the weeks/days layout redraws the text, because FormatTime and both parsers
        /// change their field order with it.
        /// </summary>
        public static readonly DependencyProperty IsWeeksDaysEnabledProperty =
             DependencyProperty.Register("IsWeeksDaysEnabled",
                 typeof(bool),
                 typeof(TimeInputControl),
               new UIPropertyMetadata(false, HandleIsWeeksDaysEnabledChanged));

        public bool IsWeeksDaysEnabled
        {
            get { return (bool)GetValue(IsWeeksDaysEnabledProperty); }
            set { SetValue(IsWeeksDaysEnabledProperty, value); }
        }

        public static void HandleIsWeeksDaysEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as TimeInputControl).UpdateTimeText();
        }

        /// <summary>
        /// Has no change callback. A new value takes effect at the next UpdateTimeText and decides
        /// both the text format and whether the text input handler treats the dot before
        /// milliseconds as a separator.
        /// </summary>
        public static readonly DependencyProperty IsMillisecondsEnabledProperty =
            DependencyProperty.Register("IsMillisecondsEnabled",
                typeof(bool),
                typeof(TimeInputControl),
              new UIPropertyMetadata(true));

        public bool IsMillisecondsEnabled
        {
            get { return (bool)GetValue(IsMillisecondsEnabledProperty); }
            set { SetValue(IsMillisecondsEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsTimeLegendEnabledProperty =
            DependencyProperty.Register("IsTimeLegendEnabled",typeof(bool),typeof(TimeInputControl));

        public bool IsTimeLegendEnabled
        {
            get { return (bool)GetValue(IsTimeLegendEnabledProperty); }
            set { SetValue(IsTimeLegendEnabledProperty, value); }
        }

        public static readonly DependencyProperty SupportsNegativeTimeProperty =
            DependencyProperty.Register("SupportsNegativeTime", typeof(bool), typeof(TimeInputControl));

        public bool SupportsNegativeTime
        {
            get { return (bool)GetValue(SupportsNegativeTimeProperty); }
            set { SetValue(SupportsNegativeTimeProperty, value); }
        }

        /// <summary>
        /// Upper limit that only PreviewTextInput checks, clamping typed text to it. The default of
        /// 3599999 s equals 999 h 59 m 59 s, which still fits the three-digit hour field.
        /// </summary>
        public static readonly DependencyProperty MaximumTimeProperty =
            DependencyProperty.Register("MaximumTime",
                typeof(double),
                typeof(TimeInputControl),
                new UIPropertyMetadata(3599999.0));

        public double MaximumTime
        {
            get { return (double)GetValue(MaximumTimeProperty); }
            set { SetValue(MaximumTimeProperty, value); }
        }


        /// <summary>
        /// Min and Max bound every value SetTime accepts. The defaults span the whole double range,
        /// so no limit applies until they are set.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min",
                typeof(double),
                typeof(TimeInputControl),
                new UIPropertyMetadata(Double.MinValue));

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public static readonly DependencyProperty FallBackOnOutOfRangeValueProperty = DependencyProperty.Register(
            "FallBackOnOutOfRangeValue", typeof(bool), typeof(TimeInputControl), new PropertyMetadata(false));

        /// <summary>
        /// When true, an out-of-bounds input will be replaced with the Min/Max value instead of reverting.
        /// </summary>
        public bool FallBackOnOutOfRangeValue
        {
            get { return (bool)this.GetValue(FallBackOnOutOfRangeValueProperty); }
            set { this.SetValue(FallBackOnOutOfRangeValueProperty, value); }
        }

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max",
                typeof(double),
                typeof(TimeInputControl),
                new UIPropertyMetadata(Double.MaxValue));

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// Every assignment goes through SetTime, so a value outside Min/Max raises a warning and
        /// Time falls back to LastTime while editing, else to its previous value.
        /// </summary>
        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", 
                typeof(double), 
                typeof(TimeInputControl),
                new UIPropertyMetadata(0.0, HandleTimeChanged));
       
        public double Time
        {
            get { return (double)GetValue(TimeProperty); }
            set 
            {
                SetValue(TimeProperty, value); 
            }
        }

        /// <summary>
        /// Each assignment is validated and redrawn. The final SetCurrentValue re-enters this
        /// callback only when the kept value differs from the assigned one. On that second pass it
        /// writes the same value again, so no further change is raised.
        /// </summary>
        public static void HandleTimeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as TimeInputControl).SetTime((double)args.NewValue);
            (obj as TimeInputControl).UpdateTimeText();
            // A rejected value is replaced by the kept one, so Time and its binding hold what is shown.
            (obj as TimeInputControl).SetCurrentValue(TimeProperty, (obj as TimeInputControl).InternalTime);
        }

        public static readonly DependencyProperty IsScaleModeProperty =
          DependencyProperty.Register("IsScaleMode",
              typeof(bool),
              typeof(TimeInputControl), new PropertyMetadata(false));

        public bool IsScaleMode
        {
            get { return (bool)GetValue(IsScaleModeProperty); }
            set { SetValue(IsScaleModeProperty, value); }
        }

        public static readonly DependencyProperty TimeChangedCommandProperty =
            DependencyProperty.Register("TimeChangedCommand",
                typeof(ICommand),
                typeof(TimeInputControl),
                new PropertyMetadata(null));

        public ICommand TimeChangedCommand
        {
            get { return (ICommand)GetValue(TimeChangedCommandProperty); }
            set { SetValue(TimeChangedCommandProperty, value); }
        }

        /// <summary>
        /// The command gets no parameter, so its handler has to read the committed value from Time.
        /// </summary>
        private void ExecuteTimeChanged()
        {
            if (TimeChangedCommand != null)
            {
                TimeChangedCommand.Execute(null);
            }
        }

        /// <summary>
        /// The default message is looked up once, when the property is registered, not for each
        /// instance.
        /// </summary>
        public static readonly DependencyProperty MinValueCustomWarningMessageProperty =
            DependencyProperty.Register("MinValueCustomWarningMessage",
                typeof(string),
                typeof(TimeInputControl),
                new UIPropertyMetadata(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUITimeControlMinLimit")));

        public string MinValueCustomWarningMessage
        {
            get { return (string)GetValue(MinValueCustomWarningMessageProperty); }
            set { SetValue(MinValueCustomWarningMessageProperty, value); }
        }
        
        public static readonly DependencyProperty MaxValueCustomWarningMessageProperty =
            DependencyProperty.Register("MaxValueCustomWarningMessage",
                typeof(string),
                typeof(TimeInputControl),
                new UIPropertyMetadata(CommonStringProvider.Instance.AppStringProvider.GetString("CommonUITimeControlMaxLimit")));

        public string MaxValueCustomWarningMessage
        {
            get { return (string)GetValue(MaxValueCustomWarningMessageProperty); }
            set { SetValue(MaxValueCustomWarningMessageProperty, value); }
        }
        #endregion

        #region Private Methods
        private void TimeInputControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Redraws from InternalTime so the text matches the kept value each time the control
            // is loaded.
            UpdateTimeText();
        }

        /// <summary>
        /// Builds the tooltip from the fields last parsed, not from InternalTime. Weeks and days
        /// are left out, and Milliseconds is passed even when the format has no slot for it.
        /// </summary>
        private void SetToolTip()
        {
            string format;
            if (IsMillisecondsEnabled)
            {
                format = (IsNegative ? "-" : String.Empty) + "{0} h {1} m {2} s {3} ms";
            }
            else
            {
                format = (IsNegative ? "-" : String.Empty) + "{0} h {1} m {2} s";
            }

            ToolTip = String.Format(CultureInfo.InvariantCulture, format, Hours, Minutes, Seconds, Milliseconds);
        }

        /// <summary>
        /// The order matters. Text is parsed into Time before the redraw, and edit mode is closed
        /// before the command runs. A TimeChangedCommand handler therefore sees the committed Time
        /// with the control already out of edit mode.
        /// </summary>
        private void CommitChanges()
        {
            UpdateTime();
            UpdateTimeText();
            ClearEditState();
            ExecuteTimeChanged();
        }

        /// <summary>
        /// When the Text Entry control is given a value
        /// it doesn't necessiarily get updated if a Popup is 
        /// open
        /// </summary>
        private void UpdateTime()
        {
            // Process it to set all elements.
            ProcessTimeText(ValueEntryBox.Text);

            // Assign to Time property.
            Time = InternalTime;
            // Reads Time back, because assigning it runs HandleTimeChanged, and InternalTime must
            // match whatever that callback kept.
            InternalTime = Time;
        }

        /// <summary>
        /// Rejects a value outside Min/Max by showing a warning and, while editing, reverting to
        /// LastTime; otherwise InternalTime keeps its value. Accepted values only update
        /// InternalTime, not the text.
        /// </summary>
        private void SetTime(double time)
        {
            // Check to see if we need to limit input
            if ((time < Min || time > Max))
            {
                // Example: with Min 0 and Max 60, a value of 75 shows the Max message and -5 shows
                // the Min message. If an edit is open, CancelChanges then restores LastTime and
                // leaves edit mode.
                string warningMsg = MaxValueCustomWarningMessage;
                if (time < Min)
                {
                    warningMsg = MinValueCustomWarningMessage;
                }
                ShowMessage(warningMsg);
                if (isInEditState)
                {
                    CancelChanges();
                }
            }
            else
            {
                InternalTime = time;
            }
        }

        private void UpdateTimeText()
        {
            // Freezing the handler around the write keeps the redraw from being treated as typing.
            IsTextChangeHandleFrozen = true;
            ValueEntryBox.Text = FormatTime(InternalTime);
            IsTextChangeHandleFrozen = false;
        }

        private void CancelChanges()
        {
            // Escape and rejected values end up here; InternalTime goes back to the value
            // EnableEditState saved.
            InternalTime = LastTime;
            UpdateTimeText();
            ClearEditState();
        }

        private void ClearEditState()
        {
            // Clear the adorner layer top element
            try
            {
                // GetAdornerLayer returns null when no layer is found. The resulting exception is
                // swallowed, so leaving edit mode still resets focus and state.
                Adorner[] adorners = AdornerLayer.GetAdornerLayer(ValueEntryBox).GetAdorners(ValueEntryBox);
                if (adorners != null)
                {
                    // Removes every adorner on the box, not only the legend that EnableEditState
                    // added.
                    foreach (Adorner currentAdorner in adorners)
                        AdornerLayer.GetAdornerLayer(ValueEntryBox).Remove(currentAdorner);
                }
            }
            catch
            {
            }


            // Reset the focus to the next logical element in the parent
            DependencyObject d = Parent;
            // Walks up from the logical parent through visual parents to the first focusable
            // element and focuses it, which takes focus off the box. If none is found, focus stays
            // where it is.
            while (d != null)
            {
                UIElement p = d as UIElement;
                if (p != null && p.Focusable)
                {
                    p.Focus();
                    break;
                }
                d = VisualTreeHelper.GetParent(d);
            }


            // GoToState does nothing if the markup defines no state with this name.
            VisualStateManager.GoToState(this, "Normal", true);

            isInEditState = false;
        }

        /// <summary>
        /// True between EnableEditState and ClearEditState. SetTime uses it to decide whether a
        /// rejected value also cancels the edit.
        /// </summary>
        protected bool isInEditState = false;

        private void EnableEditState()
        {
            // Each edit session builds a fresh legend and passes it the current millisecond
            // setting, so its label matches the text format.
            TimeInputControlPopup adornerContent = new TimeInputControlPopup();

            adornerContent.IsMillisecondsEnabled = IsMillisecondsEnabled;

            ControlAdorner controlAdorner = new ControlAdorner(ValueEntryBox);
            controlAdorner.Child = adornerContent;

            AdornerLayer.GetAdornerLayer(ValueEntryBox).Add(controlAdorner);
            VisualStateManager.GoToState(this, "Edit", true);

            // Saved after the legend is shown; Escape and rejected values restore it.
            LastTime = InternalTime;
            isInEditState = true;
        }
        #endregion

        #region UI Events

        private void ValueEntryBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the box starts an edit session.
            EnableEditState();
        }

        private void ValueEntryBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitChanges();
        }

        /// <summary>
        /// Each focus-loss event commits on its own, so the command can run once for each of them.
        /// </summary>
        private void ValueEntryBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitChanges();
        }

        private void ValueEntryBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The caret position and text are read before any change, and all separator indices
            // below come from this snapshot.
            int selectStart = ValueEntryBox.SelectionStart;
            var curText = ValueEntryBox.Text;
          
            if (!IsTextChangeHandleFrozen)
            {
                try
                {
                    // We can have W.DD:HH:MM:SS.mmm
                    int startHourTimeIndex = curText.IndexOf(":");
                    // Example: in 001:02:03.456 the colons are at 3 and 6 and the millisecond dot
                    // is at 9. In 01.02.03:04:05.006 the week and day dots are at 2 and 5. Unused
                    // separators stay at -999, a position no caret can have.
                    int startMinuteTimeIndex = curText.IndexOf(":", startHourTimeIndex + 1);
                    int startSecondTimeIndex = -999;
                    int weekDotIndex = -999;
                    int dayDotIndex = -999;

                    if (IsMillisecondsEnabled)
                    {
                        startSecondTimeIndex = curText.IndexOf(".", startMinuteTimeIndex + 1);
                    }

                    if (IsWeeksDaysEnabled)
                    {
                        weekDotIndex = curText.IndexOf(".");
                        dayDotIndex = curText.IndexOf(".", weekDotIndex + 1);
                    }
                   
                    // Typing never inserts. A digit overwrites the character under the caret, and
                    // nothing changes at a separator or at the end of the text. Example: with the
                    // caret at 1 in 001:02:03.456, the key 5 gives 051:02:03.456 with the caret at
                    // 2.
                    if (selectStart >= 0 && selectStart < ValueEntryBox.Text.Length && selectStart != startHourTimeIndex
                        && selectStart != startMinuteTimeIndex && selectStart != startSecondTimeIndex
                        && selectStart != weekDotIndex && selectStart != dayDotIndex)
                    {
                        // Only the first character of the composition is used; anything other than
                        // a digit or an allowed leading minus is ignored.
                        string newDigit = e.Text[0].ToString();

                        // A minus is added only at caret 0 when negative times are allowed, and
                        // the caret is placed after it.
                        if (SupportsNegativeTime && selectStart == 0 && newDigit == "-")
                        {                           
                            ValueEntryBox.Text = ("-") + ValueEntryBox.Text;
                            ValueEntryBox.SelectionStart = 1;
                            ValueEntryBox.SelectionLength = 0;                            
                        }
                        else if (Int32.TryParse(newDigit, out int newIntValue))
                        {
                            ValueEntryBox.Text = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", curText.Substring(0, selectStart), newDigit, curText.Substring(selectStart + 1, curText.Length - (selectStart + 1)));
                            ValueEntryBox.SelectionStart = selectStart + 1;
                            ValueEntryBox.SelectionLength = 0;
                        }

                        
                    }

                    // Check if we've entered a delimiter char, and skip it.
                    if (ValueEntryBox.SelectionStart == startHourTimeIndex)
                    {
                        // When the caret lands on a separator it steps past it, so the next digit
                        // goes into the following field. Example: typing at 2 moves the caret to
                        // 3, a colon, and then on to 4.
                        ValueEntryBox.SelectionStart++;
                    }
                    if (ValueEntryBox.SelectionStart == startMinuteTimeIndex)
                    {
                        ValueEntryBox.SelectionStart++;
                    }
                    if (ValueEntryBox.SelectionStart == startSecondTimeIndex)
                    {
                        ValueEntryBox.SelectionStart++;
                    }
                    if (ValueEntryBox.SelectionStart == weekDotIndex || ValueEntryBox.SelectionStart == dayDotIndex)
                    {
                        ValueEntryBox.SelectionStart++;
                    }

                    // If the edited text reads above MaximumTime, the value is clamped to it and
                    // redrawn. The caret is put back where the typing left it, not where the
                    // redraw would put it.
                    if (GetTime(ValueEntryBox.Text) > MaximumTime)
                    {
                        var selectValue = ValueEntryBox.SelectionStart;
                        SetTime(MaximumTime);
                        UpdateTimeText();
                        ValueEntryBox.SelectionStart = selectValue;
                    }
                }
                catch (Exception exc)
                {
                    // Any failure during editing is shown in a message box instead of propagating
                    // out of the handler.
                    System.Windows.MessageBox.Show("TimeControl: " + exc.Message);
                }
                // Double chance to show up in listbox dropdowns.. circumvent default handling behavior 
                e.Handled = true;

                // Setting e.Handled stops the TextBox from inserting the character itself. The
                // text is then reparsed into Time and redrawn on every keystroke, so bindings
                // update while the user types.
                UpdateTime();
                UpdateTimeText();
            }
        }

        private void ValueEntryBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int selectStart;
            string curText = ValueEntryBox.Text;

            // Do special handling for backspace and delete
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                // Delete and Backspace never remove characters either. They write 0 so the field
                // layout stays fixed; the only character they remove is a leading minus.
                selectStart = ValueEntryBox.SelectionStart;

                if (selectStart >= 0 && e.Key == Key.Delete)
                {
                    if (selectStart < curText.Length)
                    {
                        // At caret 0 with a minus present, Delete drops the first character, which
                        // is the minus.
                        if (selectStart == 0 && SupportsNegativeTime && ValueEntryBox.Text.Contains("-"))
                        {
                            ValueEntryBox.Text = ValueEntryBox.Text.Substring(1, ValueEntryBox.Text.Length - 1);
                            ValueEntryBox.SelectionStart = 0;
                        }
                        else
                        {
                            char[] curChars = curText.ToCharArray();

                            // Delete on a separator zeroes the digit after it, and the caret stops
                            // on that digit. Example: caret 3 in 001:52:03 zeroes index 4, giving
                            // 001:02:03 with the caret at 4.
                            if (curChars[selectStart] == ':' || curChars[selectStart] == '.')
                            {
                                selectStart += 1;
                            }
                            curChars[selectStart] = '0';
                            ValueEntryBox.Text = new String(curChars);
                            ValueEntryBox.SelectionStart = selectStart;
                        }
                    }
                }
                else if (selectStart > 0 && e.Key == Key.Back && selectStart > 0)
                {

                    // Backspace just after a leading minus removes it and puts the caret at 0.
                    if (selectStart == 1 && SupportsNegativeTime && ValueEntryBox.Text.Contains("-"))
                    {
                        ValueEntryBox.Text = ValueEntryBox.Text.Substring(1, ValueEntryBox.Text.Length - 1);
                        ValueEntryBox.SelectionStart = 0;
                    }
                    else
                    {
                        char[] curChars = curText.ToCharArray();
                        // Backspace over a separator zeroes the digit before it. Example: caret 4
                        // in 051:02:03 steps to 3 and zeroes index 2, giving 050:02:03 with the
                        // caret at 2.
                        if (curChars[selectStart - 1] == ':' || curChars[selectStart - 1] == '.')
                        {
                            selectStart -= 1;
                        }
                        curChars[selectStart - 1] = '0';
                        ValueEntryBox.Text = new String(curChars);
                        ValueEntryBox.SelectionStart = selectStart - 1;
                    }
                }

                // As with typing, each deletion is pushed into Time and redrawn. The key is then
                // marked handled so the TextBox does not delete anything itself.
                UpdateTime();
                UpdateTimeText();
                e.Handled = true;
            }
            else if (e.Key == Key.Space)
            {
                // Intentionally did not do this above since we want to pass it above
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Return commits as focus loss does; Escape restores LastTime and leaves edit
                // mode.
                CommitChanges();
            }
            else if (e.Key == Key.Escape)
            {
                CancelChanges();
            }

        }

        /// <summary>
        /// Retrieves approxiamtely the Time according to the Individual Step values: Hours, Minutes, Seconds, Milliseconds.
        /// </summary>
        private double GetTime(string text)
        {
            // Splits on both separators and assigns tokens to fields by position: weeks, days,
            // hours, minutes, seconds and ms with weeks/days on, otherwise hours, minutes, seconds
            // and ms. Fields with no token keep their previous values. A parse failure or an extra
            // token returns 0, but fields already parsed stay changed.
            try
            {                
                var tokens = text.Split(new char[] { ':', '.' });

                int j = 0;
                foreach (var str in tokens)
                {
                    if (str != ":" && str != ".")
                    {
                        if (IsWeeksDaysEnabled)
                        {
                            switch (j)
                            {
                                case 0:
                                    Weeks = Int32.Parse(str);
                                    // The sign exists only on the first token. Contains keeps it
                                    // even for -000, where Parse alone would lose it.
                                    IsNegative = str.Contains("-");
                                    Weeks = Math.Abs(Weeks);
                                    break;
                                case 1:
                                    Days = Int32.Parse(str);
                                    break;
                                case 2:
                                    Hours = Int32.Parse(str);
                                    break;
                                case 3:
                                    Minutes = Int32.Parse(str);
                                    break;
                                case 4:
                                    Seconds = Int32.Parse(str);
                                    break;
                                case 5:
                                    Milliseconds = Int32.Parse(str);
                                    break;
                                default:
                                    throw new Exception("Unexpected time token in time entry control.");
                            }
                        }
                        else
                        {
                            switch (j)
                            {
                                case 0:
                                    Hours = Int32.Parse(str);
                                    IsNegative = str.Contains("-");
                                    Hours = Math.Abs(Hours);
                                    break;
                                case 1:
                                    Minutes = Int32.Parse(str);
                                    break;
                                case 2:
                                    Seconds = Int32.Parse(str);
                                    break;
                                case 3:
                                    Milliseconds = Int32.Parse(str);
                                    break;
                                default:
                                    throw new Exception("Unexpected time token in time entry control.");
                            }
                        }

                        j++;
                    }
                }

                // Example: 001:02:03.456 gives 3600 + 120 + 3 + 0.456 = 3723.456. With weeks on,
                // 01.02.03:04:05.006 gives 604800 + 172800 + 10800 + 240 + 5 + 0.006 = 788645.006.
                return (IsNegative ? -1 : 1) * ((IsWeeksDaysEnabled ? Weeks * 7 * 24 * 3600 + Days * 24 * 3600 : 0) + Hours * 3600 + Minutes * 60 + Seconds + Milliseconds / 1000.0);
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// Sets the elements- wk, days, hours, seconds, milliseconds according to the displayed text.
        /// </summary>
        private void ProcessTimeText(string text)
        {
            // Parses exactly as GetTime does, but passes the total to SetTime, so an in-range
            // result becomes InternalTime. On a parse failure nothing is passed on and
            // InternalTime keeps its value.
            try
            {
                var tokens = text.Split(new char[] { ':', '.' });

                int j = 0;

                foreach (var str in tokens)
                {
                    if (str != ":" && str != ".")
                    {
                        if (IsWeeksDaysEnabled)
                        {
                            switch (j)
                            {
                                case 0:
                                    Weeks = Int32.Parse(str);
                                    IsNegative = str.Contains("-");
                                    Weeks = Math.Abs(Weeks);
                                    break;
                                case 1:
                                    Days = Int32.Parse(str);
                                    break;
                                case 2:
                                    Hours = Int32.Parse(str);
                                    break;
                                case 3:
                                    Minutes = Int32.Parse(str);
                                    break;
                                case 4:
                                    Seconds = Int32.Parse(str);
                                    break;
                                case 5:
                                    Milliseconds = Int32.Parse(str);
                                    break;
                                default:
                                    throw new Exception("Unexpected time token in time entry control.");
                            }
                        }
                        else
                        {
                            switch (j)
                            {
                                case 0:
                                    Hours = Int32.Parse(str);
                                    IsNegative = str.Contains("-");
                                    Hours = Math.Abs(Hours);
                                    break;
                                case 1:
                                    Minutes = Int32.Parse(str);
                                    break;
                                case 2:
                                    Seconds = Int32.Parse(str);
                                    break;
                                case 3:
                                    Milliseconds = Int32.Parse(str);
                                    break;
                                default:
                                    throw new Exception("Unexpected time token in time entry control.");
                            }
                        }
                        j++;
                    }
                }

                // Same arithmetic as GetTime; Min and Max are applied inside SetTime.
                SetTime((IsNegative ? -1 : 1) * ((IsWeeksDaysEnabled ? Weeks * 7 * 24 * 3600 + Days * 24 * 3600 : 0) + Hours * 3600 + Minutes * 60 + Seconds + Milliseconds / 1000.0));               
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// The old format method for :  hh:mm:ss.sss
        /// </summary>
        private string FormatTime_ORIGINAL(double time)
        {
           
            // Formats without weeks or days. Whole hours are whatever remains after minutes,
            // seconds and ms are removed, so days roll into hours. Example: 90061.5 s is 1 day 1 h
            // 1 m 1.5 s and gives 025:01:01.500.
            var isNegated = (Math.Sign(time) < 0);
            time = Math.Abs(time);

            // Check to see if we're going to overflow
            TimeSpan span;
            // A magnitude beyond what TimeSpan can hold is shown as zero instead of throwing; the
            // minus is still kept.
            if (time >= TimeSpan.MinValue.TotalSeconds && time <= TimeSpan.MaxValue.TotalSeconds)
            {
                span = TimeSpan.FromSeconds(time);
            }
            else
            {
                span = TimeSpan.FromSeconds(0);
            }

            int min = span.Minutes;
            int sec = span.Seconds;
            int ms = span.Milliseconds;

            // Subtracting the smaller parts leaves only whole hours, including any days.
            span -= (TimeSpan.FromMinutes(min) + TimeSpan.FromSeconds(sec) + TimeSpan.FromMilliseconds(ms));

            int hr = (int)span.TotalHours;

            string format;
            if (IsMillisecondsEnabled)
            {
                format = (isNegated ? "-" : String.Empty) + "{0:D3}:{1:D2}:{2:D2}.{3:D3}";
            }
            else
            {
                format = (isNegated ? "-" : String.Empty) + "{0:D3}:{1:D2}:{2:D2}";
            }

            return String.Format(CultureInfo.InvariantCulture, format, hr, min, sec, ms);
           
        }

        private string FormatTime(double time)
        {

            // Sign and magnitude are split, so TimeSpan only ever sees a non-negative value and
            // the minus is added to the format string.
            var isNegated = (Math.Sign(time) < 0);
            time = Math.Abs(time);

            // Check to see if we're going to overflow
            TimeSpan span;
            if (time >= TimeSpan.MinValue.TotalSeconds && time <= TimeSpan.MaxValue.TotalSeconds)
            {
                span = TimeSpan.FromSeconds(time);
            }
            else
            {
                span = TimeSpan.FromSeconds(0);
            }

            
            // Example: 788645 s is 9 days 3 h 4 m 5 s, and the 9 days become 1 week and 2 days.
            int week = span.Days/7;
            int days = span.Days - 7 * week;

            // Without weeks/days the hour field holds the whole duration in hours, so 90061.5 s
            // shows 025. With them it holds only the remainder from 0 to 23.
            int hours = IsWeeksDaysEnabled ? span.Hours : (int)span.TotalHours;
            int mins = span.Minutes;
            int secs = span.Seconds;
            int millsecs = span.Milliseconds;

            string newStr = string.Empty;
            string format1 = string.Empty;

            if (IsMillisecondsEnabled)
            {
                if (IsWeeksDaysEnabled)
                {
                    // This layout must match the token order that GetTime and ProcessTimeText read
                    // back and the separator positions that PreviewTextInput skips. D2 and D3 pad
                    // the fields so digits stay at fixed positions while they are overwritten.
                    format1 = (isNegated ? "-" : String.Empty) + "{0:D2}.{1:D2}.{2:D2}:{3:D2}:{4:D2}.{5:D3}";
                    newStr = String.Format(CultureInfo.InvariantCulture, format1, week, days, hours, mins, secs, millsecs);
                }
                else
                {
                    format1 = (isNegated ? "-" : String.Empty) + "{0:D3}:{1:D2}:{2:D2}.{3:D3}";
                    newStr = String.Format(CultureInfo.InvariantCulture, format1, hours, mins, secs, millsecs);
                }
            }
            else
            {
                if (IsWeeksDaysEnabled)
                {
                    format1 = (isNegated ? "-" : String.Empty) + "{0:D2}.{1:D2}.{2:D2}:{3:D2}:{4:D2}";
                    newStr = String.Format(CultureInfo.InvariantCulture, format1, week, days, hours, mins, secs);
                }
                else
                {
                    // D3 is only a minimum width: 1000 hours or more widen the field and shift
                    // every separator right by one.
                    format1 = (isNegated ? "-" : String.Empty) + "{0:D3}:{1:D2}:{2:D2}";
                    newStr = String.Format(CultureInfo.InvariantCulture, format1, hours, mins, secs);
                }
            }

            return newStr;
        }

        #endregion

        /// <summary>
        /// Marks any command routed to this binding as unavailable and stops it from travelling
        /// further.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = false;
        }
    }


    /// <summary>
    /// Places one FrameworkElement in the adorned element's adorner layer. Child must be set before
    /// layout, because the visual count is fixed at 1 and measure and arrange use the child
    /// directly.
    /// </summary>
    public class ControlAdorner : Adorner
    {
        FrameworkElement _child = null;
        FrameworkElement _adornedFrameworkElement;

        public ControlAdorner(FrameworkElement adornedElement)
            : base(adornedElement)
        {
            _adornedFrameworkElement = adornedElement;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the only valid index.
            if (index != 0) throw new ArgumentOutOfRangeException();
            return _child;
        }

        public FrameworkElement Child
        {
            get { return _child; }
            set
            {
                // Detaching the previous child first keeps the adorner at a single visual child.
                if (_child != null)
                {
                    RemoveVisualChild(_child);
                }

                _child = value;

                if (_child != null)
                {
                    AddVisualChild(_child);
                }
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The child is measured with the adorner's full constraint, and its desired size
            // becomes the adorner's.
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Shifts the child 3 units right and up by its own height, so it sits just above the
            // box. Example: a legend 20 units high is placed at y = -20.
            _child.Arrange(new Rect(new Point(3, -1 * _child.ActualHeight), finalSize));
            return new Size(_child.ActualWidth, _child.ActualHeight);
        }
    }
}
