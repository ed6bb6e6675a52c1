/*
 * A numeric entry box that shows Value as formatted text with a prefixed unit suffix, such as "1.5
 * mV", and offers a popup list of prefixed units built from Min, Max, ValuePrecision and Units.
 * The text is split at UnitsStartPosition, which is recomputed as keys are pressed and the text
 * changes. Typing, pasting and deleting left of it are limited to numeric characters. Letters
 * typed right of it drive a type-ahead that tentatively picks a unit from the list and reverts
 * after six seconds unless confirmed. Return, F5 or losing focus commits the edit: SelectUnit
 * reconciles the chosen unit, then CommitChange parses the text, clamps it to Min, Max and the
 * smallest step, posts limit or parse notifications under the control's error anchor, and rewrites
 * the text from Value. Several handlers write InputBox.Text themselves, so they detach
 * TextBox_SelectionChanged and raise _BlockSelectionChangedEvent while they do it.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.ErrorManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for CompactTextControl.xaml
    /// </summary>
    public partial class CompactTextControl : UserControl
    {
        #region Dependency Properties Declarations
        /// <summary>
        /// When false, ShowUnits and HideUnits leave the popup alone, and letters typed in the unit
        /// text are swallowed without any type-ahead suggestion.
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty =
           DependencyProperty.Register("ShowPopup", typeof(bool), typeof(CompactTextControl),
                     new FrameworkPropertyMetadata(true));

        public bool ShowPopup
        {
            get { return (bool)GetValue(ShowPopupProperty); }
            set { SetValue(ShowPopupProperty, value); }
        }

        /// <summary>
        /// Key under which the control registers itself with CommonUIErrorManager on Loaded. The
        /// constructor fills it with a unique tag before InitializeComponent, so markup can still
        /// replace it.
        /// </summary>
        public static readonly DependencyProperty ErrorAnchorTagProperty =
        DependencyProperty.Register("ErrorAnchorTag", typeof(string), typeof(CompactTextControl), new UIPropertyMetadata(null));

        public string ErrorAnchorTag
        {
            get { return (string)GetValue(ErrorAnchorTagProperty); }
            set
            {
                this.SetValue(ErrorAnchorTagProperty, value);
            }
        }

        /// <summary>
        /// Starts as NaN. Every change goes through HandleValueChanged, which reformats the text
        /// only while the input box is not focused.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(CompactTextControl),
                     new UIPropertyMetadata(double.NaN, HandleValueChanged));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Also registered as the ShowPrefix callback, so it ignores its arguments and only
        /// refreshes the display. While InputBox holds keyboard focus the typed text is left alone,
        /// and CommitChange rewrites it after parsing.
        /// </summary>
        public static void HandleValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CompactTextControl ctrl = obj as CompactTextControl;
            if (Keyboard.FocusedElement != ctrl.InputBox)
            {
                ctrl.UpdateWhenValueChanged();
            }

        }

        /// <summary>
        /// Clamps Value into [Min, Max], then redraws the text and the visual state. Clamping
        /// happens only when Min &lt; Max. Writing Value re-enters this method through
        /// HandleValueChanged, so the nested call formats the clamped value before this call
        /// finishes. Example: with Min 0, Max 10 and Value 12, Value becomes 10.
        /// </summary>
        private void UpdateWhenValueChanged()
        {
            if (Value > Max)
            {
                if (Min < Max)
                {
                    Value = Max;
                }
                else
                {
                    //do nothing e.g. stop updating values if event is calling an infinite loop. E.g. Setting min to negative infinity keeps firing evenets with Value setting to itself.
                }
            }
            else if (Value < Min)
            {
                if (Min < Max)
                {
                    Value = Min;
                }
            }
            InputBox.Text = FormatNumber(Value);
            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disabled", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", true);
            }
        }

        #region Commands
        public static readonly DependencyProperty EnterKeyCommandProperty =
        DependencyProperty.Register("EnterKeyCommand", typeof(ICommand), typeof(CompactTextControl),
                     new FrameworkPropertyMetadata(new PropertyChangedCallback(HandleEnterKeyCommandChanged)));

        public System.Windows.Input.ICommand EnterKeyCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(EnterKeyCommandProperty); }
            set { SetValue(EnterKeyCommandProperty, value); }
        }

        private static void HandleEnterKeyCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion Commands
        #region Display Properties
        /// <summary>
        /// Passed straight to FormatUtilities.FormatNumber together with ShowDecimalTrailingZeros,
        /// Units, ShowPrefix and SpaceBetweenValueAndUnit. It affects only the displayed text, not
        /// the stored Value.
        /// </summary>
        public static readonly DependencyProperty DisplayPrecisionProperty =
        DependencyProperty.Register("DisplayPrecision", typeof(int), typeof(CompactTextControl),
                     new PropertyMetadata(3));

        public int DisplayPrecision
        {
            get { return (int)GetValue(DisplayPrecisionProperty); }
            set { SetValue(DisplayPrecisionProperty, value); }
        }

        /// <summary>
        /// Exponent of the smallest accepted step. MinPrecision is 10 to the power of minus its
        /// absolute value, so the default 21 gives 1e-21 and 3 gives 0.001. Changing it rebuilds
        /// the unit list, and CommitChange raises nonzero inputs smaller than that step up to the
        /// step.
        /// </summary>
        public static readonly DependencyProperty ValuePrecisionProperty =
        DependencyProperty.Register("ValuePrecision", typeof(int), typeof(CompactTextControl),
                     new UIPropertyMetadata(21, HandleValuePrecisionChanged));
        //Pow(-21)

        public int ValuePrecision
        {
            get { return (int)GetValue(ValuePrecisionProperty); }
            set { SetValue(ValuePrecisionProperty, value); }
        }

        public static void HandleValuePrecisionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CompactTextControl ctrl = obj as CompactTextControl;
            ctrl.CalculateSupportedUnits();
        }
        public static readonly DependencyProperty ShowDecimalTrailingZerosProperty =
        DependencyProperty.Register("ShowDecimalTrailingZeros", typeof(bool), typeof(CompactTextControl),
                     new FrameworkPropertyMetadata(false));

        public bool ShowDecimalTrailingZeros
        {
            get { return (bool)GetValue(ShowDecimalTrailingZerosProperty); }
            set { SetValue(ShowDecimalTrailingZerosProperty, value); }
        }
        #endregion Display Properties
        #region Value Display Support
        /// <summary>
        /// Shares HandleValueChanged, so toggling it reformats the text unless the box is focused.
        /// </summary>
        public static readonly DependencyProperty ShowPrefixProperty =
        DependencyProperty.Register("ShowPrefix", typeof(bool), typeof(CompactTextControl),
                     new FrameworkPropertyMetadata(true, HandleValueChanged));

        public bool ShowPrefix
        {
            get { return (bool)GetValue(ShowPrefixProperty); }
            set { SetValue(ShowPrefixProperty, value); }
        }
        #endregion
        #region Value Range
        /// <summary>
        /// Lower bound, default double.MinValue. Besides bounding Value, it decides together with
        /// Max which prefixes CalculateSupportedUnits offers.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
        DependencyProperty.Register("Min", typeof(double), typeof(CompactTextControl),
                     new UIPropertyMetadata(double.MinValue, MinChangeCallback));

        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        /// <summary>
        /// Clamps the current Value only when MultipleUnitsSupport is off, then rebuilds the unit
        /// list.
        /// </summary>
        private static void MinChangeCallback(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CompactTextControl textControl = source as CompactTextControl;
            if (!textControl.MultipleUnitsSupport)
            {
                textControl.InternalBoundsTest();
            }
            textControl.CalculateSupportedUnits();
        }

        public static readonly DependencyProperty SpaceBetweenValueAndUnitProperty =
            DependencyProperty.Register("SpaceBetweenValueAndUnitProperty", typeof(bool), typeof(CompactTextControl),
                new FrameworkPropertyMetadata(true));

        public bool SpaceBetweenValueAndUnit
        {
            get { return (bool)GetValue(SpaceBetweenValueAndUnitProperty); }
            set
            {
                SetValue(SpaceBetweenValueAndUnitProperty, value);
            }
        }

        /// <summary>
        /// Upper bound, default double.MaxValue. CommitChange swaps Min and Max when it finds them
        /// reversed.
        /// </summary>
        public static readonly DependencyProperty MaxProperty =
        DependencyProperty.Register("Max", typeof(double), typeof(CompactTextControl),
                     new UIPropertyMetadata(double.MaxValue, MaxChangeCallback));

        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// Only rebuilds the unit list. Unlike MinChangeCallback, it never clamps Value.
        /// </summary>
        private static void MaxChangeCallback(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CompactTextControl textControl = source as CompactTextControl;
            textControl.CalculateSupportedUnits();
        }
        #endregion
        #region Units Support
        /// <summary>
        /// Base unit without a prefix, appended to each prefix in CalculateSupportedUnits.
        /// SelectUnit rewrites it when MultipleUnitsSupport is on.
        /// </summary>
        public static readonly DependencyProperty UnitsProperty =
        DependencyProperty.Register("Units", typeof(string), typeof(CompactTextControl),
                     new FrameworkPropertyMetadata(
                         null,
                         HandleUnitsChanged));

        public string Units
        {
            get { return (string)GetValue(UnitsProperty); }
            set { SetValue(UnitsProperty, value); }
        }

        /// <summary>
        /// Rebuilds the prefixed list and reformats the text even while the box is focused, unlike
        /// HandleValueChanged.
        /// </summary>
        public static void HandleUnitsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CompactTextControl ctrl = obj as CompactTextControl;
            ctrl.CalculateSupportedUnits();
            ctrl.InputBox.Text = ctrl.FormatNumber(ctrl.Value);
        }

        /// <summary>
        /// Single-character prefixes that SelectUnit strips from a chosen unit to recover the base
        /// Units. The set is broader than the nine prefixes in _ValueToPrefix.
        /// </summary>
        private static string[] prefixes = new string[] { "", "m", "µ", "n", "p", "f", "a", "z", "y", "k", "M", "G", "T", "P", "E", "Z", "Y" };

        /// <summary>
        /// Reconciles the text with the unit list. It finds the list item equal to the text after
        /// UnitsStartPosition, keeps the numeric part matched by GetRegEx, and rewrites the text as
        /// that number, one space and the item. Nothing changes when no item matches or when the
        /// number part contains no match. CommitChange calls it first, so a prefix picked from the
        /// list is part of what gets parsed.
        /// </summary>
        private void SelectUnit()
        {
            ListBoxItem lbi = null;
            foreach (ListBoxItem item in UnitsListBox.Items)
            {
                if (item.Content.ToString() == InputBox.Text.Substring(UnitsStartPosition))
                {
                    lbi = item;
                }
            }


            if (lbi != null)
            {

                // Everything before the separator, with spaces removed. For "1.5 mV"
                // (UnitsStartPosition 4) this is "1.5".
                string valueString = InputBox.Text.Substring(0, UnitsStartPosition - 1).Replace(" ", "");
                Match match = Regex.Match(valueString, GetRegEx());
                if (Regex.IsMatch(valueString, GetRegEx()))
                {
                    string value = match.Groups[1].Value;
                    // With MultipleUnitsSupport on, the prefix is peeled off and the rest becomes
                    // Units, so choosing "kV" sets Units to "V". Setting Units rebuilds the list
                    // through HandleUnitsChanged before the text is rewritten below.
                    if (MultipleUnitsSupport)
                    {
                        string newUnits = lbi.Content.ToString();
                        string prefix = newUnits.Substring(0, 1);
                        string subbedUnits = String.Empty;
                        if (prefixes.Contains(prefix))
                        {
                            subbedUnits = newUnits.Substring(1, newUnits.Length - 1);
                        }
                        else
                        {
                            subbedUnits = newUnits;
                        }

                        if (!this.Units.Equals(subbedUnits))
                        {
                            this.Units = subbedUnits;
                        }
                    }
                    // Pattern used wherever the code writes InputBox.Text itself. It detaches
                    // TextBox_SelectionChanged, raises the block flag, writes, and lowers the flag
                    // only if it was down on entry, so a nested write never clears an outer block.
                    // Without it the write could fire TextBox_SelectionChanged, which opens or
                    // closes the popup and ends any suggestion.
                    InputBox.SelectionChanged -= TextBox_SelectionChanged;
                    bool oldBlocking = _BlockSelectionChangedEvent;
                    _BlockSelectionChangedEvent = true;
                    InputBox.Text = value + " " + lbi.Content.ToString();
                    if (!oldBlocking)
                    {
                        _BlockSelectionChangedEvent = false;
                    }
                    InputBox.SelectionChanged += TextBox_SelectionChanged;
                }

            }
        }

        /// <summary>
        /// Group 1 takes an optional minus, digits and the current culture's decimal separator,
        /// plus an optional exponent. Group 2 takes a word, optionally followed by one slash and a
        /// second word. For "12.5e3 mV", group 1 is "12.5e3" and group 2 is "mV". The separator is
        /// inserted with a backslash in front of it inside the character class.
        /// </summary>
        private string GetRegEx()
        {
            return @"(-?[\d\" + CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + @"]+(?:[eE][+\-]?\d+)?) *(\w*/?\w*)";
        }

        /// <summary>
        /// The unit strings shown in the popup. CalculateSupportedUnits fills it, except when it is
        /// data-bound and non-empty, in which case the bound list is kept.
        /// </summary>
        public static readonly DependencyProperty SupportedUnitsProperty =
        DependencyProperty.Register("SupportedUnits", typeof(List<string>), typeof(CompactTextControl),
                     new UIPropertyMetadata(
                         null,
                         OnSupportedUnitsPropertyChanged));

        public List<string> SupportedUnits
        {
            get { return (List<string>)GetValue(SupportedUnitsProperty); }
            set { SetValue(SupportedUnitsProperty, value); }
        }

        /// <summary>
        /// Turns each string into a ListBoxItem and adds it to UnitsListBox.Items directly, which
        /// works because ItemsSource stays null. Each item gets newItem_MouseUp, removed before
        /// being added so it is attached once. A null list leaves the current items in place.
        /// </summary>
        public static void OnSupportedUnitsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            CompactTextControl ctrl = sender as CompactTextControl;
            List<string> units = e.NewValue as List<string>;

            if (ctrl != null && units != null)
            {
                if (ctrl != null)
                {
                    ctrl.UnitsListBox.Items.Clear();
                    foreach (string str in units)
                    {
                        ListBoxItem tempItem = new ListBoxItem();
                        tempItem.Content = str;
                        ctrl.UnitsListBox.Items.Add(tempItem);
                    }
                    foreach (var item in ctrl.UnitsListBox.Items)
                    {
                        var listBoxItem = item as ListBoxItem;
                        listBoxItem.PreviewMouseUp -= ctrl.newItem_MouseUp;
                        listBoxItem.PreviewMouseUp += ctrl.newItem_MouseUp;
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes by power of ten, kept in ascending order by the SortedList: index 0 is 1e-12
        /// ("p"), index 4 is 1 (no prefix) and index 8 is 1e12 ("T"). CalculateSupportedUnits works
        /// purely on these indices.
        /// </summary>
        private SortedList<double, string> _ValueToPrefix = new SortedList<double, string>()
        {
            {Math.Pow(10, -12), "p"},
            {Math.Pow(10, -9), "n"},
            {Math.Pow(10, -6), "µ"},
            {Math.Pow(10, -3), "m"},
            {Math.Pow(10, 0), ""},
            {Math.Pow(10, 3), "k"},
            {Math.Pow(10, 6), "M"},
            {Math.Pow(10, 9), "G"},
            {Math.Pow(10, 12), "T"}
        };

        /// <summary>
        /// Derives the prefixed units offered in the popup from Min, Max and MinPrecision, as a
        /// contiguous index range of _ValueToPrefix. Example with Units "V", Min 0.005, Max 20 and
        /// the default precision: the Min scan stops at index 4 and steps back to 3 ("m"), and the
        /// Max scan stops at 5 and steps back to 4 (""). Both bounds are positive, so the list is
        /// "mV", "V". With the default bounds, all nine units from "pV" to "TV" are offered.
        /// </summary>
        private void CalculateSupportedUnits()
        {
            // Returns early until Loaded. Markup can set Min, Max or Units during
            // InitializeComponent while _Lock is still null, and CompactTextControl_Loaded
            // recalculates once loaded.
            if (!_Loaded)
                return;
            lock (_Lock)
            {
                if (BindingOperations.IsDataBound(this, SupportedUnitsProperty)
                && SupportedUnits != null
                && SupportedUnits.Count > 0)
                    return;

                List<string> localSupportedUnits = new List<string>();
                int maxIndex = 0;
                int minIndex = 0;
                double index = 0;

                // Powers of ten below this step are skipped in every scan and trimmed from the
                // final range.
                double minStepSize = MinPrecision;
                // Caclulate min index
                if (Min <= 0)
                {
                    //because Max < Min for in controls and Max == 0 is edge case, test for Max first
                    for (minIndex = 0; minIndex < _ValueToPrefix.Keys.Count - 1; minIndex++)
                    {
                        // For a non-positive Min the keys are scanned as negatives, from -1e-12
                        // down to -1e9, stopping at the first one Min exceeds. For example, Min -5
                        // stops at -1000 (index 5) and Min 0 stops at once. Because the bound is
                        // Count - 1, a scan that never stops ends at 8.
                        index = -1 * _ValueToPrefix.Keys.ElementAt(minIndex);

                        if (Math.Abs(index) < minStepSize)
                        {
                            continue;
                        }
                        else if (Min > index)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    for (minIndex = 0; minIndex < _ValueToPrefix.Keys.Count - 1; minIndex++)
                    {
                        // For a positive Min the scan stops at the first key above Min, so 0.005
                        // stops at 1 (index 4).
                        index = _ValueToPrefix.Keys.ElementAt(minIndex);
                        if (Math.Abs(index) < minStepSize)
                        {
                            continue;
                        }
                        else if (Min < index)
                        {
                            break;
                        }
                    }
                }
                // Steps back to the last key the scan passed: -5 gives 4 (no prefix), 0.005 gives
                // 3 ("m"), an unstopped scan gives 7, and Min 0 gives -1, which is clamped later.
                minIndex--;
                // Caclulate max index
                if (Max <= 0)
                {
                    //because Max < Min for in controls and Max == 0 is edge case, test for Max first
                    for (maxIndex = 0; maxIndex < _ValueToPrefix.Keys.Count; maxIndex++)
                    {
                        index = -1 * _ValueToPrefix.Keys.ElementAt(maxIndex);

                        if (Math.Abs(index) < minStepSize)
                        {
                            continue;
                        }
                        else if (Max > index)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Same scan for Max, but bounded by Count, so an unstopped scan ends at 9 and
                    // steps back to 8 ("T"). Max 20 stops at 1000 (index 5) and steps back to 4.
                    for (maxIndex = 0; maxIndex < _ValueToPrefix.Keys.Count; maxIndex++)
                    {
                        index = _ValueToPrefix.Keys.ElementAt(maxIndex);

                        if (Math.Abs(index) < minStepSize)
                        {
                            continue;
                        }
                        else if (Max < index)
                        {
                            break;
                        }
                    }
                }
                maxIndex--;

                // Decide which one is greater, max or min
                // This logic depends on the comparison logic above. If a comparison is done to change minIndex, then maxIndex must be tested and vice versa
                int max;
                int min;

                // When Min and Max share a sign, the two indices only need ordering. For two
                // negatives, Min has the larger magnitude and so the larger index, e.g. Min -5000
                // gives 5 and Max -5 gives 4.
                if ((Max <= 0 && Min <= 0) || (Max >= 0 && Min >= 0))
                {
                    max = Math.Max(minIndex, maxIndex);
                    min = Math.Min(minIndex, maxIndex);
                }
                else
                {
                    if (Min <= 0 && Max >= 0)
                    {
                        // A range that crosses zero reaches down toward zero, so min becomes the
                        // first key not below the smallest step (index 0 at the default
                        // precision), and max is the larger of the two indices.
                        max = Math.Max(minIndex, maxIndex);
                        for (min = 0; min < max; min++)
                        {
                            if (_ValueToPrefix.Keys.ElementAt(min) >= minStepSize)
                                break;
                        }
                    }
                    else
                    {
                        // Reached only when Min is positive and Max is negative. Bounds of equal
                        // sign with Min above Max take the first branch instead.
                        throw new Exception("Minimum value of CompactTextControl cannot be greater than Maximum value");
                    }
                }

                // Protect against out of range indices
                if (max < 0) max = 0;
                // Keeps both indices inside the nine entries before they are used for lookups.
                if (max >= _ValueToPrefix.Count) max = _ValueToPrefix.Count - 1;
                if (min < 0) min = 0;
                if (min >= _ValueToPrefix.Count) min = _ValueToPrefix.Count - 1;

                // Drops prefixes finer than the smallest step. MinPrecision never exceeds 1, so
                // this stops at index 4 at the latest. If min then passes max, the loop below adds
                // nothing and the list is empty.
                while (_ValueToPrefix.Keys.ElementAt(min) < minStepSize)
                {
                    min++;
                }
                // Set the supported units
                for (int i = min; i <= max; i++)
                {
                    index = _ValueToPrefix.Keys.ElementAt(i);
                    localSupportedUnits.Add(_ValueToPrefix[index] + this.Units);
                }

                // A new list object is assigned each time, so OnSupportedUnitsPropertyChanged runs
                // and rebuilds the popup items.
                SupportedUnits = localSupportedUnits;
            }

        }

        /// <summary>
        /// 10 to the power of minus |ValuePrecision|. The absolute value makes 3 and -3 both give
        /// 0.001.
        /// </summary>
        private double MinPrecision
        {
            get
            {
                return Math.Pow(10, Math.Abs(ValuePrecision) * -1);
            }
        }
        private void HandleMinPrecisionChanged()
        {
            CalculateSupportedUnits();
        }

        /// <summary>
        /// When on, choosing a prefixed unit rewrites Units in SelectUnit, and a new Min does not
        /// clamp Value.
        /// </summary>
        public static readonly DependencyProperty MultipleUnitsSupportProperty =
            DependencyProperty.Register("MultipleUnitsSupport", typeof(bool), typeof(CompactTextControl),
                (new FrameworkPropertyMetadata(false)));

        public bool MultipleUnitsSupport
        {
            get { return (bool)GetValue(MultipleUnitsSupportProperty); }
            set { SetValue(MultipleUnitsSupportProperty, value); }
        }
        /// <summary>
        /// Tests Min first, so when Min exceeds Max a low Value ends at Min. Example: Min 10, Max 5
        /// and Value 3 gives 10.
        /// </summary>
        private void InternalBoundsTest()
        {
            if (Value < Min)
            {
                Value = Min;
            }
            else if (Value > Max)
            {
                Value = Max;
            }
        }
        #endregion
        /// <summary>
        /// Largest number of characters allowed left of the unit separator. The typing and paste
        /// handlers enforce it through UnitsStartPosition.
        /// </summary>
        public static readonly DependencyProperty MaxDigitsProperty =
            DependencyProperty.Register("MaxDigits", typeof(int), typeof(CompactTextControl), new PropertyMetadata(12));

        public int MaxDigits
        {
            get { return (int)GetValue(MaxDigitsProperty); }
            set { SetValue(MaxDigitsProperty, value); }
        }
        #endregion
        #region Strings
        /// <summary>
        /// Format strings for notifications. CommitChange passes the rejected value as {0} and the
        /// limit as {1}, and BadParseString gets the raw text as {0}.
        /// </summary>
        public string MinLimitString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFormattedTextInputMinLimit"); }
        }
        public string MaxLimitString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFormattedTextInputMaxLimit"); }
        }
        public string BadParseString
        {
            get { return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIFormattedTextInputBadParse"); }
        }
        #endregion
        #region Local Variables
        /// <summary>
        /// Prefix of the per-instance error anchor tag; GenerateErrorTag appends a new GUID to it.
        /// </summary>
        private const string CONSTANT_CONTROL_TAG = "CompactTextInput";

        /// <summary>
        /// Guards CalculateSupportedUnits. It is created only after InitializeComponent.
        /// </summary>
        private object _Lock;

        /// <summary>
        /// The popup and its list are created in code by InitUnitsPopup.
        /// </summary>
        public ListBox UnitsListBox;
        public Popup UnitsPopup;

        private int _UnitsStartPosition;
        /// <summary>
        /// Index of the first unit character, one past the separator that ends the number, so the
        /// number occupies indices 0 to UnitsStartPosition - 2. For "1.5 mV" it is 4.
        /// </summary>
        private int UnitsStartPosition
        {
            get
            {
                return _UnitsStartPosition;
            }
            set
            {
                _UnitsStartPosition = value;
                // Setting it also slides the popup under the unit text, to the character's left
                // edge minus 6. The popup is pulled left when it would stick out past the box's
                // right edge.
                double offset = InputBox.GetRectFromCharacterIndex(UnitsStartPosition).X - 6;
                if ((offset + UnitsPopup.ActualWidth) > InputBox.ActualWidth)
                {
                    offset = InputBox.ActualWidth - UnitsPopup.ActualWidth - 6;
                }
                UnitsPopup.HorizontalOffset = offset;
            }
        }
        private object _VisibilityLock;
        private object _TimerLock;
        #endregion
        #region Constructor
        /// <summary>
        /// The popup exists before InitializeComponent, so a SupportedUnits value set in markup can
        /// fill UnitsListBox. InputBox is available only after InitializeComponent.
        /// </summary>
        public CompactTextControl()
        {
            InitUnitsPopup();
            _VisibilityLock = new object();
            _TimerLock = new object();
            GenerateErrorTag();
            InitializeComponent();
            _Lock = new object();

            Loaded += CompactTextControl_Loaded;
            Unloaded += CompactTextControl_Unloaded;
            // Offers only Copy and Paste. Cutting is also blocked by the Ctrl+X check in
            // InputBox_PreviewKeyDown.
            InputBox.ContextMenu = new ContextMenu();
            MenuItem copy = new MenuItem();
            copy.Command = ApplicationCommands.Copy;
            InputBox.ContextMenu.Items.Add(copy);
            copy = new MenuItem();
            copy.Command = ApplicationCommands.Paste;
            InputBox.ContextMenu.Items.Add(copy);
            // Pastes go through OnPaste, which either inserts digits itself or cancels.
            DataObject.AddPastingHandler(InputBox, OnPaste);
            InputBox.ContextMenuClosing += InputBox_ContextMenuClosing;
            InputBox.ContextMenuOpening += InputBox_ContextMenuOpening;
        }
        /// <summary>
        /// Closes the units popup whenever the context menu opens.
        /// </summary>
        private void InputBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (UnitsPopup.IsOpen)
            {
                HideUnits();
            }
        }
        private void InputBox_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            //since we select the entire text when we gain focus we need to now record what works
            InputBox.Select(CaretPosition + SelectionLength, 0);

            if (UnitsPopup.IsOpen)
            {
                HideUnits();
            }
        }
        /// <summary>
        /// Only accept strings as a means to fail out paste operations with non numeral input.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {

            //can only paste text
            if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true))
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }
            string pasteText = e.SourceDataObject.GetData(DataFormats.Text) as string;
            // Rejects any paste that could make the whole text longer than 20 characters, counted
            // before any selection is replaced.
            if (InputBox.Text.Length + pasteText.Length > 20)
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }
            double pasteVal = 0;
            // Only pastes whose target lies entirely left of the separator are handled here.
            // Pastes from the separator on are cancelled below. A selection that starts in the
            // number but runs past the separator falls through both tests to the default paste.
            if (CaretPosition + SelectionLength <= UnitsStartPosition - 1)//adding to the input (before units start position)
            {
                // Keeps only the first run of digits, so "abc42.7" pastes as "42". Text with no
                // digit inserts nothing but is still cancelled.
                if (Double.TryParse(Regex.Match(pasteText, @"\d+").Value, out pasteVal))
                {
                    int pos = CaretPosition;
                    string strVal = pasteVal.ToString();
                    // Truncates so the number part stays within MaxDigits. With MaxDigits 12, text
                    // "123456789 V" (UnitsStartPosition 10) and no selection, pasting "12345"
                    // gives 10 + 5 >= 13, so only 12 - 10 + 1 = 3 characters, "123", are kept.
                    if ((UnitsStartPosition - SelectionLength + strVal.Length >= MaxDigits + 1))//size limit
                    {
                        strVal = strVal.Substring(0, (MaxDigits - UnitsStartPosition + SelectionLength + 1));
                    }

                    // Splices the text by hand and moves the caret past the insertion. The default
                    // paste is cancelled afterwards so it cannot insert the raw clipboard text as
                    // well.
                    InputBox.Text = InputBox.Text.Substring(0, InputBox.SelectionStart) + strVal + InputBox.Text.Substring(InputBox.SelectionStart + SelectionLength);
                    CaretPosition = pos + strVal.Length;
                }
                //but cancel the command regardless
                e.CancelCommand();
                e.Handled = true;
                return;
            }
            //don't allow the user to paste while inside of the units area
            if (CaretPosition >= UnitsStartPosition - 1)
            {
                e.CancelCommand();
                e.Handled = true;
                return;
            }

        }
        #endregion
        #region Control Contruction and Destruction
        /// <summary>
        /// Registers the error anchor and, now that _Loaded is set, clamps Value and builds the
        /// unit list that earlier property changes skipped.
        /// </summary>
        private void CompactTextControl_Loaded(object sender, RoutedEventArgs e)
        {
            _Loaded = true;
            InternalBoundsTest();
            CalculateSupportedUnits();
            CommonUIErrorManager.Instance.AddErrorAnchor(ErrorAnchorTag, this);
        }
        /// <summary>
        /// Looks the anchor up by the current ErrorAnchorTag.
        /// </summary>
        private void CompactTextControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CommonUIErrorManager.Instance.RemoveAnchor(ErrorAnchorTag);
        }
        private void GenerateErrorTag()
        {
            ErrorAnchorTag = CONSTANT_CONTROL_TAG + System.Guid.NewGuid().ToString();
        }

        #endregion
        #region Units UI & Logic
        /// <summary>
        /// Runs before InitializeComponent, so InputBox is not yet available as the placement
        /// target. ShowUnits sets the placement again each time it opens.
        /// </summary>
        private void InitUnitsPopup()
        {
            UnitsPopup = new Popup();
            UnitsPopup.Child = new ListBox();
            UnitsListBox = UnitsPopup.Child as ListBox;
            UnitsPopup.Focusable = true;
            // SupportedUnits is still null here, so ItemsSource stays null and
            // OnSupportedUnitsPropertyChanged can add items directly.
            UnitsListBox.ItemsSource = SupportedUnits;
            UnitsListBox.SelectionChanged += UnitsListBox_SelectionChanged;

            UnitsPopup.PlacementTarget = InputBox;
            UnitsPopup.Placement = PlacementMode.Bottom;
        }

        private void UnitsPopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UnitsPopup.ReleaseMouseCapture();
        }

        private void UnitsPopup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UnitsPopup.CaptureMouse();
        }

        /// <summary>
        /// Filters typed characters by caret position. Left of the unit text, only digits, '.',
        /// ',', '-' and control characters get through. Each of '.', ',' and '-' is allowed at most
        /// once unless the selection already holds one, and '+' is never allowed. Right of the unit
        /// text only letters count, and they feed SuggestUnit instead of being inserted.
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //Allow get numeric input, prevent other charachters
            if ((CaretPosition == 0 || CaretPosition < UnitsStartPosition))
            {
                if (e.Text != null && e.Text.Length > 0)
                {
                    if (!Char.IsNumber(e.Text[0]) && e.Text != "." && e.Text != "-" && e.Text != "," && !Char.IsControl(e.Text[0])
                        && e.Text != "+")
                    {
                        // Any other character moves the caret to the unit text and is handled
                        // again there, so typing "k" after the digits starts a unit suggestion
                        // instead of being rejected.
                        InputBox.Select(UnitsStartPosition, 0);
                        TextBox_PreviewTextInput(sender, e);
                        e.Handled = true;
                    }
                    else
                    {
                        //replace decimal if decimal already in box excluding units section
                        if (e.Text == "." && InputBox.Text.Substring(0, UnitsStartPosition).Contains('.') && !InputBox.SelectedText.Contains("."))
                        {
                            e.Handled = true;
                        }
                        if (e.Text == "," && InputBox.Text.Substring(0, UnitsStartPosition).Contains(',') && !InputBox.SelectedText.Contains(","))
                        {
                            e.Handled = true;
                        }
                        if (e.Text == "-" && InputBox.Text.Substring(0, UnitsStartPosition).Contains('-') && !InputBox.SelectedText.Contains("-"))
                        {
                            e.Handled = true;
                        }
                        if (e.Text == "+")
                        {
                            e.Handled = true;
                        }
                        // A selection reaching the separator is cut back to end just before it, so
                        // typing over it cannot remove the space or the unit.
                        if ((SelectionLength + CaretPosition >= UnitsStartPosition - 1))
                        {
                            InputBox.Select(CaretPosition, UnitsStartPosition - CaretPosition - 1);
                        }
                        //This test is a size test, ensures that the unit suffix is always included
                        if ((UnitsStartPosition >= MaxDigits + 1)
                            && (InputBox.SelectionStart >= UnitsStartPosition - 1
                            || SelectionLength <= 0))  //if indexof units.... = MaxDigits.... nothing will show up.
                        {
                            // Example with MaxDigits 12: "123456789012 V" has UnitsStartPosition
                            // 13, so with nothing selected another digit is refused.
                            e.Handled = true;
                        }
                    }
                }
            }
            else if (CaretPosition >= UnitsStartPosition)
            {
                if (e.Text != null && e.Text.Length > 0)
                {
                    if (!Char.IsLetter(e.Text[0]))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        if (ShowPopup)
                        {
                            // 'u' is looked up as "µ", so a micro unit can be reached by typing u.
                            if (e.Text == "u")
                            {
                                SuggestUnit("µ");
                            }
                            else
                            {
                                SuggestUnit(e.Text);
                            }
                        }
                        // The letter itself is never inserted; any text change comes from
                        // SuggestUnit.
                        e.Handled = true;
                    }
                }
            }
            // Runs before this input is applied, so it reflects the text as it currently stands.
            UpdateUnitsStartPosition();
        }

        /// <summary>
        /// Caret moves drive the popup. Entering the unit text opens it. Moving back into the
        /// number closes it and ends any running suggestion at once through timer_Elapsed.
        /// </summary>
        private void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!_BlockSelectionChangedEvent)
            {
                if (CaretPosition >= UnitsStartPosition)
                {
                    ShowUnits();
                }
                else
                {
                    lock (_TimerLock)
                    {
                        if (_IsSuggesting)
                        {
                            _SuggestionTimer.Stop();
                            timer_Elapsed(null, null);
                        }
                    }
                    HideUnits();
                }
            }
        }
        private void AddSelectionChangedHandler()
        {
        }

        /// <summary>
        /// Letters matched so far in the current type-ahead.
        /// </summary>
        private string _SuggestionBuffer = "";
        /// <summary>
        /// Unit text captured when a suggestion starts, cleared with the rest of the suggestion
        /// state.
        /// </summary>
        private string _OldUnits = "";
        private bool _Loaded;
        /// <summary>
        /// Raised while the code rewrites the text itself, so TextBox_SelectionChanged ignores the
        /// resulting selection changes. See the save-and-restore pattern in SelectUnit.
        /// </summary>
        private bool _BlockSelectionChangedEvent;

        /// <summary>
        /// True from the first matched letter until a timeout, commit, click or cancel ends the
        /// suggestion. Guarded by _TimerLock.
        /// </summary>
        private bool _IsSuggesting;
        /// <summary>
        /// One-shot six-second timer that reverts an unconfirmed suggestion. A new one is created
        /// for each suggestion, and timer_Elapsed and newItem_MouseUp set it to null.
        /// </summary>
        private System.Timers.Timer _SuggestionTimer;
        /// <summary>
        /// Item that was selected before the suggestion began; timer_Elapsed restores it.
        /// </summary>
        private ListBoxItem _OldSelectedUnit;
        /// <summary>
        /// Handle key input in the units popup
        /// </summary>
        /// <param name="nextCharacter"></param>
        /// <returns>True if a matching unit is found</returns>
        private bool SuggestUnit(string nextCharacter)
        {
            lock (_TimerLock)
            {
                if (!_IsSuggesting)
                {
                    // Makes two passes: the letter as typed, then with its case flipped. Typing
                    // "K" selects "kV" when no entry starts with "K", while "m" still prefers "mV"
                    // over "MV".
                    for (int caseIteration = 0; caseIteration < 2; caseIteration++)
                    {
                        if (caseIteration == 1)
                        {
                            if (Char.IsUpper(nextCharacter[0]))
                            {
                                nextCharacter = nextCharacter.ToLower().ToString();
                            }
                            else
                            {
                                nextCharacter = nextCharacter.ToUpper().ToString();
                            }
                        }
                        foreach (ListBoxItem item in UnitsListBox.Items)
                        {
                            string unitText = item.Content as string;
                            if (unitText.Length > 0 && unitText.Substring(0, 1) == nextCharacter)
                            {
                                _OldUnits = InputBox.Text.Substring(UnitsStartPosition);
                                _SuggestionBuffer = nextCharacter;
                                // _IsSuggesting is set before the item is selected, so
                                // UnitsListBox_SelectionChanged ignores this selection and leaves
                                // the text to the code below.
                                _IsSuggesting = true;
                                _OldSelectedUnit = UnitsListBox.SelectedItem as ListBoxItem;
                                item.IsSelected = true;
                                // A new six-second timer for each suggestion. System.Timers.Timer
                                // raises Elapsed on a worker thread, so the handler is marshalled
                                // to the Dispatcher before timer_Elapsed touches the controls.
                                _SuggestionTimer = new Timer(6000);
                                _SuggestionTimer.Enabled = true;
                                _SuggestionTimer.Elapsed += (s, a) => Dispatcher.BeginInvoke(new Action(() => timer_Elapsed(s, a)));
                                _SuggestionTimer.AutoReset = false;
                                bool oldBlocking = false;
                                if (_BlockSelectionChangedEvent == true)
                                {
                                    oldBlocking = true;
                                }
                                _BlockSelectionChangedEvent = true;
                                InputBox.SelectionChanged -= TextBox_SelectionChanged;
                                // The unit text becomes the whole suggested item, with everything
                                // after its first letter selected. For example, "1.5 V" plus a
                                // typed "k" becomes "1.5 kV" with "V" selected, which shows the
                                // completion as a selection.
                                InputBox.Text = InputBox.Text.Substring(0, UnitsStartPosition - 1) + " " + item.Content.ToString();
                                InputBox.Select(UnitsStartPosition + 1, item.Content.ToString().Length - 1);
                                if (oldBlocking == false)
                                {
                                    _BlockSelectionChangedEvent = false;
                                }
                                InputBox.SelectionChanged += TextBox_SelectionChanged;
                                _SuggestionTimer.Start();


                                return true;
                            }

                        }
                    }

                }
                //otherwise...
                else
                {
                    // Each further letter restarts the six-second window before the buffer is
                    // extended.
                    _SuggestionTimer.Stop();
                    _SuggestionTimer.Start();
                    for (int caseIteration = 0; caseIteration < 2; caseIteration++)
                    {
                        if (caseIteration == 1)
                        {
                            if (Char.IsUpper(nextCharacter[0]))
                            {
                                nextCharacter = nextCharacter.ToLower().ToString();
                            }
                            else
                            {
                                nextCharacter = nextCharacter.ToUpper().ToString();
                            }
                        }
                        foreach (ListBoxItem item in UnitsListBox.Items)
                        {
                            string unitText = item.Content as string;

                            // Needs an item whose first buffer-length-plus-one characters equal
                            // the buffer plus this letter, so buffer "k" and letter "V" match
                            // "kV".
                            if (unitText.Length >= _SuggestionBuffer.Length + 1 && unitText.Substring(0, _SuggestionBuffer.Length + 1) == _SuggestionBuffer + nextCharacter)
                            {
                                _SuggestionBuffer = _SuggestionBuffer + nextCharacter;
                                item.IsSelected = true;
                                InputBox.SelectionChanged -= TextBox_SelectionChanged;
                                bool oldBlocking = false;
                                if (_BlockSelectionChangedEvent == true)
                                {
                                    oldBlocking = true;
                                }
                                _BlockSelectionChangedEvent = true;
                                InputBox.Text = InputBox.Text.Substring(0, UnitsStartPosition - 1) + " " + item.Content.ToString();
                                // Selects the part of the item not yet typed. For a fully typed
                                // "kV" the selection is empty and the caret sits at its end.
                                InputBox.Select(UnitsStartPosition + _SuggestionBuffer.Length, item.Content.ToString().Length - _SuggestionBuffer.Length);
                                CaretPosition = UnitsStartPosition + _SuggestionBuffer.Length;
                                if (oldBlocking == false)
                                {
                                    _BlockSelectionChangedEvent = false;
                                }
                                InputBox.SelectionChanged += TextBox_SelectionChanged;
                                return true;
                            }
                        }
                    }
                }
            }
            // No match leaves the text and any running suggestion unchanged; the caller ignores
            // the result.
            return false;
        }

        /// <summary>
        /// Ends a suggestion by putting _OldSelectedUnit back as both the list selection and the
        /// unit text, with the caret at the unit start. Besides the timeout, it is called directly.
        /// TextBox_LostFocus and the Escape key first set _OldSelectedUnit to the current
        /// selection, so in those cases it keeps the suggested unit instead of reverting.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_TimerLock)
            {
                if (_IsSuggesting)
                {
                    _IsSuggesting = false;
                    InputBox.SelectionChanged -= TextBox_SelectionChanged;
                    bool oldBlocking = false;
                    if (_BlockSelectionChangedEvent == true)
                    {
                        oldBlocking = true;
                    }
                    _BlockSelectionChangedEvent = true;
                    UnitsListBox.SelectedItem = _OldSelectedUnit;
                    InputBox.Text = InputBox.Text.Substring(0, UnitsStartPosition - 1) + " " + _OldSelectedUnit.Content.ToString();
                    CaretPosition = UnitsStartPosition;
                    _SuggestionBuffer = "";
                    _OldUnits = "";
                    _OldSelectedUnit = null;
                    if (oldBlocking == false)
                    {
                        _BlockSelectionChangedEvent = false;
                    }
                    InputBox.SelectionChanged += TextBox_SelectionChanged;
                    _SuggestionTimer = null;
                }
            }
        }
        /// <summary>
        /// Before opening, selects the list item equal to the current unit text, then anchors the
        /// popup below InputBox at the unit start minus 6.
        /// </summary>
        private void ShowUnits()
        {
            lock (_VisibilityLock)
            {
                if (ShowPopup && !UnitsPopup.IsOpen)
                {
                    foreach (object item in UnitsListBox.Items)
                    {
                        if ((item as ListBoxItem).Content.ToString() == InputBox.Text.Substring(UnitsStartPosition))
                        {
                            (item as ListBoxItem).IsSelected = true;
                        }
                    }
                    UnitsPopup.PlacementTarget = InputBox;
                    UnitsPopup.Placement = PlacementMode.Bottom;
                    UnitsPopup.HorizontalOffset = InputBox.GetRectFromCharacterIndex(UnitsStartPosition).X - 6;
                    UnitsPopup.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Writes a unit picked with the mouse or the arrow keys into the text and puts the caret
        /// at the unit start. It is ignored during a suggestion, whose code writes the text itself.
        /// The comparison skips the write when the text already shows that unit.
        /// </summary>
        private void UnitsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_IsSuggesting && UnitsListBox.SelectedItem != null)
            {
                InputBox.SelectionChanged -= TextBox_SelectionChanged;
                bool oldBlocking = false;
                if (_BlockSelectionChangedEvent == true)
                {
                    oldBlocking = true;
                    //This block prevents the dependency property from resetting to its previous value, prevent its from possible firing methods
                }
                _BlockSelectionChangedEvent = true;
                if (InputBox.Text != InputBox.Text.Substring(0, UnitsStartPosition - 1) + " " + ((ListBoxItem)UnitsListBox.SelectedItem).Content)
                {
                    InputBox.Text = InputBox.Text.Substring(0, UnitsStartPosition - 1) + " " + ((ListBoxItem)UnitsListBox.SelectedItem).Content;
                    InputBox.Select(UnitsStartPosition, 0);
                }
                if (oldBlocking == false)
                {
                    _BlockSelectionChangedEvent = false;
                }
                InputBox.SelectionChanged += TextBox_SelectionChanged;
            }
        }

        /// <summary>
        /// A click on an item ends any suggestion without reverting it. Clearing _IsSuggesting
        /// first lets the item's selection write it into the text through
        /// UnitsListBox_SelectionChanged.
        /// </summary>
        private void newItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_IsSuggesting)
            {
                _SuggestionTimer.Stop();
                _SuggestionTimer = null;
                _IsSuggesting = false;
                _OldSelectedUnit = null;
                _OldUnits = "";
                _SuggestionBuffer = "";
            }
            (sender as ListBoxItem).IsSelected = true;
            // Selects the number and returns keyboard focus to InputBox, so editing can continue
            // after the click.
            InputBox.Select(0, UnitsStartPosition - 1);
            Keyboard.Focus(InputBox);
        }
        private void HideUnits()
        {
            lock (_VisibilityLock)
            {
                if (ShowPopup && UnitsPopup.IsOpen)
                {
                    UnitsPopup.IsOpen = false;
                }
            }
        }
        #endregion
        #region Event Handling
        #region Focus Handling
        private bool _hasFocus;
        /// <summary>
        /// Becoming true focuses InputBox and selects all its text. GotFocus sets it once per
        /// visit, and TextBox_LostFocus clears it.
        /// </summary>
        private bool hasFocus
        {
            get
            {
                return _hasFocus;
            }
            set
            {
                _hasFocus = value;
                if (value)
                {
                    InputBox.Focus();
                    InputBox.SelectAll();
                }
            }
        }
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (hasFocus == false)
            {
                hasFocus = true;
            }
        }
        /// <summary>
        /// Leaving the box accepts any pending suggestion, collapses the selection unless focus
        /// goes to a context menu, and commits the edit. The exception is focus moving to one of
        /// the unit items, so a click in the popup keeps the edit open.
        /// </summary>
        private void TextBox_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (_SuggestionTimer != null)
            {
                _SuggestionTimer.Stop();
                _OldSelectedUnit = UnitsListBox.SelectedItem as ListBoxItem;
                timer_Elapsed(null, null);
            }
            //since we select the entire text when we gain focus we need to now record what works
            if (e.NewFocus != InputBox.ContextMenu && e.NewFocus != this.ContextMenu)
            {
                InputBox.Select(CaretPosition + SelectionLength, 0);
            }

            foreach (ListBoxItem item in UnitsListBox.Items)
            {
                //We do not want to loose focus and commit the change if
                //the new focus is the units listbox. We actually want to 
                //stay focused in this control so that people can select 
                //units
                if (e.NewFocus == item)
                {
                    e.Handled = true;
                    return;
                }
            }
            hasFocus = false;
            HideUnits();
            CommitChange();
        }
        #endregion
        private void CheckInput(TextCompositionEventArgs e)
        {

        }
        /// <summary>
        /// Sets UnitsStartPosition to one past the first character that is not a digit, '.', '-' or
        /// ','. For "1.5 mV" the space at index 3 gives 4. When no such character exists, the old
        /// position is kept.
        /// </summary>
        private void UpdateUnitsStartPosition()
        {
            char[] inputChars = Chars;
            for (int i = 0; i < inputChars.Length; i++)
            {
                if (!Char.IsNumber(inputChars[i]) && (inputChars[i] != '.') && (inputChars[i] != '-') && (inputChars[i] != ','))
                {
                    UnitsStartPosition = i + 1;
                    break;
                }
            }
        }
        #region Keypress Handling
        /// <summary>
        /// Runs before the TextBox handles the key and keeps the separator and unit text from being
        /// deleted or cut.
        /// </summary>
        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string oldString = Text;
            Key pressedKey = e.Key;
            switch (pressedKey)
            {
                case Key.X:
                    // Ctrl+X is swallowed, so cutting is disabled.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        e.Handled = true;
                        return;
                    }
                    break;
                case Key.Back:
                    // Shift+Backspace is swallowed. With the caret already in the unit text,
                    // Backspace only moves the caret left or clears the selection instead of
                    // deleting. A selection from the number that reaches past the separator is
                    // trimmed to end there, and the normal Backspace then deletes it.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        e.Handled = true;
                        return;
                    }
                    else if (CaretPosition + SelectionLength >= UnitsStartPosition - 1)
                    {
                        if (CaretPosition >= UnitsStartPosition)
                        {
                            if (SelectionLength < 1)
                                CaretPosition--;
                            SelectionLength = 0;
                            e.Handled = true;
                        }
                        else
                        {
                            // Example: in "1.5 mV" (UnitsStartPosition 4) with ".5 m" selected
                            // from index 1, diff is 1 and the length drops from 4 to 2, leaving
                            // ".5".
                            int diff = CaretPosition + SelectionLength - UnitsStartPosition;
                            SelectionLength -= diff + 1;
                        }
                    }
                    break;
                case Key.Escape:
                    // Keeps the suggested unit in the timer state. CancelChange then discards the
                    // edit by rewriting the text from Value.
                    if (_SuggestionTimer != null)
                    {
                        _SuggestionTimer.Stop();
                        _OldSelectedUnit = UnitsListBox.SelectedItem as ListBoxItem;
                        timer_Elapsed(null, null);
                    }
                    CancelChange();
                    break;
                case Key.Space:
                    // Space is never typed; it moves the caret one place right, for example across
                    // the separator.
                    e.Handled = true;
                    CaretPosition++;
                    break;
                case Key.Delete:
                    // Delete does not remove the separator or unit text. From the separator on, it
                    // moves the caret back one place or clears the selection. A selection running
                    // into them is trimmed as for Backspace.
                    if ((CaretPosition + SelectionLength >= UnitsStartPosition - 1))
                    {
                        if (CaretPosition >= UnitsStartPosition - 1)
                        {
                            if (SelectionLength < 1)
                                CaretPosition--;
                            SelectionLength = 0;
                            e.Handled = true;
                        }
                        else
                        {
                            int diff = CaretPosition + SelectionLength - UnitsStartPosition;
                            SelectionLength -= diff + 1;
                        }
                    }
                    break;
                case Key.Up:
                    // With the popup open, the arrows step through the units, and
                    // UnitsListBox_SelectionChanged writes each one into the text. With the popup
                    // closed, they jump to the unit start, and the resulting SelectionChanged
                    // opens the popup.
                    if (UnitsPopup.IsOpen)
                    {
                        if (UnitsListBox.SelectedIndex > 0)
                        {
                            UnitsListBox.SelectedIndex--;
                        }
                    }
                    else
                    {
                        InputBox.Select(UnitsStartPosition, 0);
                    }
                    break;
                case Key.Down:
                    if (UnitsPopup.IsOpen)
                    {
                        if (UnitsListBox.SelectedIndex < UnitsListBox.Items.Count - 1)
                        {
                            UnitsListBox.SelectedIndex++;
                        }
                    }
                    else
                    {
                        InputBox.Select(UnitsStartPosition, 0);
                    }
                    break;
                case Key.Return:
                case Key.F5:
                    // Return or F5 confirms a running suggestion by writing the selected unit into
                    // the text with the caret before the separator. It then commits and closes the
                    // popup.
                    lock (_TimerLock)
                    {
                        if (_IsSuggesting)
                        {
                            if (_SuggestionTimer != null)
                            {
                                _SuggestionTimer.Stop();
                                _SuggestionBuffer = "";
                                _OldUnits = "";
                                _IsSuggesting = false;
                                _OldSelectedUnit = UnitsListBox.SelectedItem as ListBoxItem;
                            }
                            bool oldBlocking = false;
                            if (_BlockSelectionChangedEvent == true)
                            {
                                oldBlocking = true;
                            }
                            InputBox.SelectionChanged -= TextBox_SelectionChanged;
                            _BlockSelectionChangedEvent = true;
                            InputBox.Text = InputBox.Text.Substring(0, UnitsStartPosition - 1) + " " + ((ListBoxItem)UnitsListBox.SelectedItem).Content;
                            InputBox.Select(UnitsStartPosition - 1, 0);
                            if (oldBlocking == false)
                            {
                                _BlockSelectionChangedEvent = false;
                            }
                            InputBox.SelectionChanged += TextBox_SelectionChanged;
                        }
                    }
                    CommitChange();
                    HideUnits();
                    break;
                default:
                    break;
            }
            // Refreshed from the text before this key takes effect.
            UpdateUnitsStartPosition();
        }

        #region Caret Handling
        /// <summary>
        /// Caret read as InputBox.SelectionStart. It reads 0 before InputBox exists, and
        /// out-of-range writes are ignored.
        /// </summary>
        private int CaretPosition
        {
            get
            {
                if (InputBox != null)
                {
                    return InputBox.SelectionStart;
                }
                return 0;
            }
            set
            {
                if (value <= InputBox.Text.Length && value >= 0)
                    InputBox.SelectionStart = value;
            }
        }

        /// <summary>
        /// Negative lengths become 0, and a length is applied only when the selection would end at
        /// or before the last index. For example, in "1.5 mV" (length 6), a length of 5 from caret
        /// 1 is ignored.
        /// </summary>
        private int SelectionLength
        {
            get
            {
                if (InputBox != null)
                    return InputBox.SelectionLength;
                return 0;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if ((CaretPosition + value <= InputBox.Text.Length - 1) && (CaretPosition + value >= 0))
                    InputBox.SelectionLength = value;
            }
        }
        #endregion
        #region Text Accessors
        private String Text { get { return InputBox.Text; } set { InputBox.Text = value; } }
        private Char[] Chars { get { return Text.ToCharArray(); } }
        #endregion
        #endregion
        /// <summary>
        /// Discards the edit by reformatting Value and putting the caret just before the separator.
        /// </summary>
        private void CancelChange()
        {
            InputBox.Text = FormatNumber(Value);
            InputBox.Select(UnitsStartPosition - 1, 0);
        }

        private void InputBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateUnitsStartPosition();
        }
        #region Utilitiy functions
        /// <summary>
        /// All display options are read at call time, so any change to them shows on the next
        /// reformat.
        /// </summary>
        private string FormatNumber(double val)
        {
            return FormatUtilities.FormatNumber(val, DisplayPrecision, ShowDecimalTrailingZeros, Units, ShowPrefix, SpaceBetweenValueAndUnit);
        }
        /// <summary>
        /// Parsing is left to FormatUtilities; CommitChange treats any exception from it as
        /// unparsable input.
        /// </summary>
        private double DeformatNumber(string val)
        {
            return FormatUtilities.DeformatNumber(val);
        }
        #endregion
        /// <summary>
        /// Commits the typed text. SelectUnit first reconciles the unit, then the text is parsed
        /// and checked against Min, the smallest step and Max, in that order, with notifications
        /// for limit hits and parse failures. The text is reformatted from Value at the end in
        /// every case, because Value changes made while InputBox is focused do not redraw it.
        /// </summary>
        private void CommitChange()
        {
            SelectUnit();
            string inputString = InputBox.Text;
            try
            {
                double newVal = DeformatNumber(inputString);
                if (newVal != Value)
                {
                    // Reversed bounds are swapped in place, which also fires the Min and Max
                    // callbacks.
                    if (Min > Max)
                    {
                        double oldMin = Min;
                        Min = Max;
                        Max = oldMin;
                    }
                    if (newVal < Min)
                    {
                        Value = Min;
                        CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(ErrorAnchorTag, CommonErrorSeverity.Message, String.Format(MinLimitString, FormatNumber(newVal), FormatNumber(Min))));
                    }
                    else if (Math.Abs(newVal) < Math.Pow(10, -1 * Math.Abs(ValuePrecision)) && newVal > Min && newVal != 0)
                    {
                        // Nonzero inputs finer than the smallest step become that step, which is
                        // always positive. With ValuePrecision 3 and Min -1, an entry of -0.0004
                        // is stored as 0.001.
                        Value = Math.Pow(10, -1 * Math.Abs(ValuePrecision));
                    }
                    else if (newVal > Max)
                    {
                        Value = Max;
                        CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(ErrorAnchorTag, CommonErrorSeverity.Message, String.Format(MaxLimitString, FormatNumber(newVal), FormatNumber(Max))));
                    }
                    else
                    {
                        if (Value != newVal)
                            Value = newVal;
                    }
                }
            }
            catch (Exception)
            {
                CommonUIErrorManager.Instance.AddNotification
                (
                    new NotificationMessageModel
                    (
                        ErrorAnchorTag,
                        CommonErrorSeverity.Message,
                        String.Format(BadParseString, inputString)
                    )
                );
            }
            InputBox.Text = FormatNumber(Value);

        }

        /// <summary>
        /// After tabbing in, narrows the select-all from the focus handling to the number alone.
        /// </summary>
        private void InputBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Tab)
            {
                InputBox.Select(0, UnitsStartPosition-1);
            }
        }
        #endregion

        private void InputBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        #region Mouse Input Tooling Methods
        /// <summary>
        /// Needed to prevent double press lose focus
        /// </summary>
        private void InputBox_PreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to the TextBox. If the TextBox is
            // not yet focused, the click only focuses it and is swallowed, so the select-all from
            // the focus handling survives instead of being replaced by a caret at the click point.
            DependencyObject dependencyObject = e.OriginalSource as UIElement;                      // As UIElement  
            while (dependencyObject != null && dependencyObject is TextBox == false)    // Find the TextBox  
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            if (dependencyObject != null)                               // Not found  
            {
                TextBox tb = (TextBox)dependencyObject;             // We found it  
                if (!tb.IsKeyboardFocusWithin)                          // If not already focused  
                {
                    tb.Focus();
                    e.Handled = true;                               // Stop propagation of this event  
                }
            }
        }
        /// <summary>
        /// This will select all when the user begins a double click
        /// </summary>
        private void InputBox_PreviewMouseDown(Object sender, MouseButtonEventArgs e)
        {
            // A third click in a rapid series, as counted by ClickCount, selects all the text.
            if (e.ClickCount == 3)
            {
                InputBox.SelectAll();
            }
        }
        #endregion
    }
}
