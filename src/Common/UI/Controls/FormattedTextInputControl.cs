/*
 * Implements a numeric entry control that shows a double Value as formatted text with units and
 * prefix while displaying, and as the raw number while editing, switching between the two through
 * SwitchMode. Clicking or focusing the text starts editing; Return or losing focus commits, and
 * Escape reverts. Committing parses the text with FormatUtilities, clamps the result to Min and
 * Max, and posts limit or parse notifications to the shared error manager under a per-instance
 * anchor tag. The public Mode field is the shared state that the Value, Units and focus handlers
 * check before touching the text. FocusHelper moves keyboard focus, deferring it through the
 * dispatcher when the element does not yet hold focus.
 */
using System;

using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.UI.ErrorManager;
using Keysight.BenchVue.Common.TypeSystem;
using System.Windows.Threading;
using Keysight.BenchVue.Common.Resources;


namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for FormattedTextInputControl.xaml
    /// </summary>
    public partial class FormattedTextInputControl : UserControl
    {
        #region Properties

        #region ErrorAnchorTag

        /// <summary>
        /// ErrorAnchorTag
        /// </summary>
        public static readonly DependencyProperty ErrorAnchorTagProperty =
            DependencyProperty.Register("ErrorAnchorTag", typeof(string), typeof(FormattedTextInputControl), new UIPropertyMetadata(null));

        /// <summary>
        /// ErrorAnchorTag
        /// </summary>
        public string ErrorAnchorTag
        {
            get { return (string)GetValue(ErrorAnchorTagProperty); }
            set { SetValue(ErrorAnchorTagProperty, value); }
        }

        #endregion

        #region Value

        /// <summary>
        /// Value of this input
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(FormattedTextInputControl),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(HandleValueChanged)));

        /// <summary>
        /// Property changed callback for value change
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Value changes only rewrite the text in display mode; while editing, the text the
            // user is typing is left untouched until the mode switches back to display and
            // reformats it.
            var ct = obj as FormattedTextInputControl;
            if (ct.Mode == FormattedTextInputControlMode.Display)
            {
                ct.UpdateWhenValueChanged();
            }
        }

        private void UpdateWhenValueChanged()
        {
            // Uses the same formatting arguments as FormatNumber, then reapplies the enabled or
            // disabled visual state, since the text change alone does not set one.
            EditText.Text = FormatUtilities.FormatNumber(Value, Precision, ShowDecimalTrailingZeros, Units, ShowPrefix, SpaceBetweenValueAndUnit);
            if (IsEnabled == false)
            {
                VisualStateManager.GoToState(this, "Disabled", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", true);
            }
        }


        /// <summary>
        /// Value of this input
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion

        #region Precision
        /// <summary>
        /// Precision (rounding)
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register("Precision", typeof(int), typeof(FormattedTextInputControl),
            new FrameworkPropertyMetadata(3));

        /// <summary>
        /// Precision (rounding)
        /// </summary>
        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }
        #endregion

        #region ShowDecimalTrailingZeros
        /// <summary>
        /// Display trailing decimal zeros after value
        /// </summary>
        public static readonly DependencyProperty ShowDecimalTrailingZerosProperty =
            DependencyProperty.Register("ShowDecimalTrailingZeros", typeof(bool), typeof(FormattedTextInputControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Display trailing decimal zeros after value
        /// </summary>
        public bool ShowDecimalTrailingZeros
        {
            get { return (bool)GetValue(ShowDecimalTrailingZerosProperty); }
            set { SetValue(ShowDecimalTrailingZerosProperty, value); }
        }

        #endregion

        #region ShowPrefix
        /// <summary>
        /// Show unit prefix in formatting
        /// </summary>
        public static readonly DependencyProperty ShowPrefixProperty =
            DependencyProperty.Register("ShowPrefix", typeof(bool), typeof(FormattedTextInputControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Show unit prefix in formatting
        /// </summary>
        public bool ShowPrefix
        {
            get { return (bool)GetValue(ShowPrefixProperty); }
            set { SetValue(ShowPrefixProperty, value); }
        }

        #endregion

        #region Min
        /// <summary>
        /// Min value allowed
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(double), typeof(FormattedTextInputControl),
            new UIPropertyMetadata(double.MinValue, new PropertyChangedCallback(MinChangeCallback)));

        /// <summary>
        /// Min value allowed
        /// </summary>
        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        private static void MinChangeCallback(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ct = source as FormattedTextInputControl;
            // When the old value is double.MinValue, the registered default, the re-check is
            // skipped, so the first assignment away from the default does not clamp Value. Later
            // changes re-run CommitChange on the current Value rather than on the text. For
            // example, Value 5 with Min moved from 0 to 10 sets Value to 10 and posts the
            // minimum-limit notification.
            if ((double)e.OldValue != double.MinValue)
            {
                ct.CommitChange(false, ct.Value);
            }
        }
        #endregion

        #region SpaceBetweenValueAndUnit
        /// <summary>
        /// Put a space between value and unit in formatting
        /// </summary>
        public static readonly DependencyProperty SpaceBetweenValueAndUnitProperty =
            DependencyProperty.Register("SpaceBetweenValueAndUnit", typeof(bool), typeof(FormattedTextInputControl),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Put a space between value and unit in formatting
        /// </summary>
        public bool SpaceBetweenValueAndUnit
        {
            get { return (bool)GetValue(SpaceBetweenValueAndUnitProperty); }
            set { SetValue(SpaceBetweenValueAndUnitProperty, value); }
        }

        #endregion

        #region Max
        /// <summary>
        /// Maximum value allowed
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(double), typeof(FormattedTextInputControl),
            new UIPropertyMetadata(double.MaxValue, new PropertyChangedCallback(MaxChangeCallback)));

        /// <summary>
        /// Maximum value allowed
        /// </summary>
        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        private static void MaxChangeCallback(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var ct = source as FormattedTextInputControl;
            // Mirrors the Min callback: the first change away from the double.MaxValue default is
            // skipped, and later changes clamp the current Value. For example, Value 8 with Max
            // lowered from 10 to 6 becomes 6.
            if ((double)e.OldValue != double.MaxValue)
            {
                ct.CommitChange(false, ct.Value);
            }
        }
        #endregion

        #region Units
        /// <summary>
        /// Unit type
        /// </summary>
        public static readonly DependencyProperty UnitsProperty =
            DependencyProperty.Register("Units", typeof(string), typeof(FormattedTextInputControl),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(HandleUnitsChanged)));

        /// <summary>
        /// Unit type
        /// </summary>
        public string Units
        {
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        /// <summary>
        /// Property changed callback for units change
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        public static void HandleUnitsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var ct = obj as FormattedTextInputControl;
            // Re-entering display mode reformats the text with the new units, and it also clears
            // keyboard focus and resets the visual state. In edit mode the raw number carries no
            // units, so nothing is done.
            if (ct.Mode == FormattedTextInputControlMode.Display)
            {
                ct.SwitchMode(FormattedTextInputControlMode.Display);
            }
        }
        #endregion
        #endregion

        #region Labels
        /// <summary>
        /// Min string
        /// </summary>
        public string MinLimitString
        {
            // The limit strings are used as format strings in CommitChange, with argument 0 the
            // rejected value and argument 1 the limit, both formatted; BadParseString receives the
            // raw text as argument 0.
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFormattedTextInputMinLimit"); }
        }
        /// <summary>
        /// Max string
        /// </summary>
        public string MaxLimitString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFormattedTextInputMaxLimit"); }
        }

        /// <summary>
        /// Badparse string
        /// </summary>
        public string BadParseString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFormattedTextInputBadParse"); }
        }

        #endregion

        #region Mode control
        /// <summary>
        /// Input mode
        /// </summary>
        public FormattedTextInputControlMode Mode;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public FormattedTextInputControl()
        {
            // The tag is generated before it is handed to PoppableContainer, so the anchor
            // registered at construction is the unique generated value; display mode is entered
            // only once the control has loaded.
            InitializeComponent();
            GenerateErrorTag();
            Loaded += new RoutedEventHandler(FormattedTextInputControl_Loaded);
            PoppableContainer.SetErrorManagerAnchorTag(this, ErrorAnchorTag);
        }

        private void GenerateErrorTag()
        {
            // A fresh GUID per instance keeps notifications from two controls under separate
            // anchors.
            ErrorAnchorTag = "FormattedTextInput" + Guid.NewGuid().ToString();
        }

        private void FormattedTextInputControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded puts the control in display mode, formatting the initial Value; the state
            // calls after it repeat the final step of SwitchMode.
            SwitchMode(FormattedTextInputControlMode.Display);
            if (IsEnabled == false)
            {
                VisualStateManager.GoToState(this, "Disabled", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", true);
            }
        }
        private void DisplayText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the display text starts editing, while a click during editing leaves the
            // text and caret alone.
            if (Mode != FormattedTextInputControlMode.Edit)
            {
                SwitchMode(FormattedTextInputControlMode.Edit);
            }
        }

        #region Events

        private void EditText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only a change still in edit mode is committed; if Return or Escape has already
            // switched to display, Mode is Display and the now-formatted text is not parsed again.
            // Passing true makes a parse failure drop back to display instead of showing the error
            // state.
            if (Mode == FormattedTextInputControlMode.Edit)
            {
                CommitChange(true);
            }
            SwitchMode(FormattedTextInputControlMode.Display);
        }
        private void EditText_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus arriving by keyboard also starts editing, so tabbing in shows the raw number.
            SwitchMode(FormattedTextInputControlMode.Edit);
        }

        private void EditText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handling keys at the preview stage lets Return and Escape be acted on before the
            // text box processes them.
            EditText_KeyDown(sender, e);
        }

        private void EditText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return commits from the text, not from a supplied value, and then reformats
                // Value for display; on a parse failure Value is unchanged, so the old value
                // reappears.
                CommitChange(false);
                SwitchMode(FormattedTextInputControlMode.Display);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape discards the typed text, because display mode rewrites the text from the
                // unchanged Value.
                CancelChange();
            }
        }
        #endregion

        private string FormatNumber(double val)
        {
            return FormatUtilities.FormatNumber(val, Precision, ShowDecimalTrailingZeros, Units, ShowPrefix, SpaceBetweenValueAndUnit);
        }
        private double DeformatNumber(string val)
        {
            // Any exception thrown here is caught by CommitChange and reported as a bad parse.
            return FormatUtilities.DeformatNumber(val);
        }

        /// <summary>
        /// Commit the change
        /// </summary>
        /// <param name="lostfocus">triggered by loss of focus?</param>
        /// <param name="newVal">new value to commit</param>
        private void CommitChange(bool lostfocus, double newVal = double.NaN)
        {
            // The raw text is read before the try so that the bad-parse message can quote it.
            string valueString = EditText.Text;
            try
            {
                #region Checks
                // NaN is the default that means "parse the edit text"; the Min and Max callbacks
                // pass the current Value so it is re-checked without parsing. A passed value that
                // is itself NaN also falls through to parsing.
                if (double.IsNaN(newVal))
                {
                    newVal = DeformatNumber(valueString);
                }
                // Out-of-range input is clamped, not rejected. With Min 0, Max 10 and text that
                // parses to 12, Value becomes 10 and the notification formats 12 and 10. A NaN
                // result fails both comparisons and is stored as Value.
                if (newVal < Min)
                {
                    Value = Min;
                    CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(ErrorAnchorTag, CommonErrorSeverity.Message, string.Format(MinLimitString, FormatNumber(newVal), FormatNumber(Min))));
                }
                else if (newVal > Max)
                {
                    Value = Max;
                    CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(ErrorAnchorTag, CommonErrorSeverity.Message, string.Format(MaxLimitString, FormatNumber(newVal), FormatNumber(Max))));
                }
                else
                {
                    Value = newVal;
                }
                #endregion
            }
            catch (Exception)
            {
                // Any exception from parsing or from setting Value lands here. When lostfocus is
                // false, the Error visual state is applied and the mode is left to the caller; on
                // lost focus the control returns to display, showing the unchanged Value. Both
                // paths post the bad-parse notification with the raw text.
                if (!lostfocus)
                {
                    VisualStateManager.GoToState(this, "Error", true);
                }
                else
                {
                    SwitchMode(FormattedTextInputControlMode.Display);
                }
                CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(ErrorAnchorTag, CommonErrorSeverity.Message, string.Format(BadParseString, valueString)));
            }
        }

        /// <summary>
        /// Revert change
        /// </summary>
        private void CancelChange()
        {
            SwitchMode(FormattedTextInputControlMode.Display);
        }

        /// <summary>
        /// Switch between edit and display mode
        /// </summary>
        private void SwitchMode(FormattedTextInputControlMode mode)
        {
            // Mode is stored before the text changes, since the Value and Units callbacks and the
            // focus handlers branch on it.
            this.Mode = mode;
            switch (mode)
            {
                case FormattedTextInputControlMode.Edit:
                    VisualStateManager.GoToState(this, "Edit", true);
                    // Editing shows Value.ToString() without precision, prefix or units, so the
                    // full stored number is edited; selecting zero characters at the end places
                    // the caret after the last character.
                    EditText.Text = Value.ToString();
                    FocusHelper.Focus(EditText);
                    EditText.Select(EditText.Text.Length, 0);
                    break;
                case FormattedTextInputControlMode.Display:
                    VisualStateManager.GoToState(this, "Normal", true);
                    // Display replaces any typed text with the formatted Value and drops keyboard
                    // focus.
                    EditText.Text = FormatNumber(Value); // force format
                    Keyboard.ClearFocus();
                    break;
            }
            // This runs after either branch, so the state left applied is Normal or Disabled,
            // following IsEnabled.
            if (IsEnabled == false)
            {
                VisualStateManager.GoToState(this, "Disabled", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", true);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
            // The I-beam cursor marks the whole control as text; setting Cursor to null on leave
            // restores the inherited cursor.
            Cursor = Cursors.IBeam;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // While focused, leaving with the mouse keeps the current visual state instead of
            // returning to Neutral.
            if (hasFocus == false)
            {
                VisualStateManager.GoToState(this, "Neutral", true);
            }
            Cursor = null;
        }

        /// <summary>
        /// Set and cleared by the control's own focus handlers below, and read only by MouseLeave.
        /// </summary>
        private bool hasFocus = false;
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            hasFocus = true;
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            hasFocus = false;
        }

        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the visual state in step with IsEnabled when it changes after load.
            if(IsEnabled == false)
            {
                VisualStateManager.GoToState(this, "Disabled", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", true);
            }
        }
    }
    /// <summary>
    /// Utility class for Focus
    /// </summary>
    public static class FocusHelper
    {
        /// <summary>
        /// Set focus to an element
        /// </summary>
        /// <param name="element"></param>
        public static void Focus(UIElement element)
        {
            // When the element is not focused, focus is queued on the dispatcher at Input
            // priority, so it is applied after the current handler finishes; Focus sets logical
            // and keyboard focus, and Keyboard.Focus repeats the keyboard part. An element that is
            // already focused has keyboard focus reasserted immediately.
            if (element.IsFocused == false)
            {
                element.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                            new ThreadStart(() =>
                            {
                                element.Focus();
                                Keyboard.Focus(element);
                            }));
            }
            else
            {
                Keyboard.Focus(element);
            }
        }
    }

}
