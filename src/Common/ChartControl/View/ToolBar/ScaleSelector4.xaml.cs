/*
 * A WPF control for choosing a scale, either from a popup list or by typing a number on an
 * on-screen keypad, with the text being edited held as a string in EditValue. The keypad, sign,
 * backspace, exponent, clear and min/default/max commands edit EditValue at the text box caret, or
 * replace it entirely when the whole text is selected, and then put the caret back in the box. The
 * Enter command, the Return key and the unit-prefix buttons all parse EditValue. On success they
 * build a new ScaleViewModel from the value, Unit and the formatter of the first ScaleItems entry,
 * assign it to SelectedScale and close the edit popup. Opening that popup loads the current scale
 * value into the text. Whenever Unit changes, the prefixed unit labels are rebuilt.
 */
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
using Keysight.BenchVue.Common.TypeSystem;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{

public partial class ScaleSelector4 : UserControl
{
    /// <summary>
    /// SelectedScale is replaced with a new ScaleViewModel by SetSelectedScale rather than being
    /// changed in place, so bindings see a new object each time a typed value is applied.
    /// </summary>
    public static readonly DependencyProperty SelectedScaleProperty =
                DependencyProperty.Register("SelectedScale",
                typeof(ScaleViewModel),
                typeof(ScaleSelector4),
                new PropertyMetadata());
    public ScaleViewModel SelectedScale
    {
        get
        {
            return (ScaleViewModel)GetValue(SelectedScaleProperty);
        }
        set { SetValue(SelectedScaleProperty, value); }
    }
    /// <summary>
    /// SetSelectedScale reads element 0 of this collection for its format function, so it must hold
    /// at least one item before any typed value is applied.
    /// </summary>
    public static readonly DependencyProperty ScaleItemsProperty =
                DependencyProperty.Register("ScaleItems",
                typeof(ObservableCollection<ScaleViewModel>),
                typeof(ScaleSelector4),
                new PropertyMetadata());
    public ObservableCollection<ScaleViewModel> ScaleItems
    {
        get { return (ObservableCollection<ScaleViewModel>)GetValue(ScaleItemsProperty); }
        set { SetValue(ScaleItemsProperty, value); }
    }
    /// <summary>
    /// EditValue is the raw text being edited and is parsed only when a value is applied, so it can
    /// hold partial input such as "1e" or "-" while the user is typing.
    /// </summary>
    public static readonly DependencyProperty EditValueProperty =
                DependencyProperty.Register("EditValue",
                typeof(string),
                typeof(ScaleSelector4),
                new PropertyMetadata());
    public string EditValue
    {
        get { return (string)GetValue(EditValueProperty); }
        set { SetValue(EditValueProperty, value); }
    }
    /// <summary>
    /// The MinValue, DefaultValue and MaxValue buttons copy these values into EditValue as text
    /// only; nothing reaches SelectedScale until Enter or a unit button is used.
    /// </summary>
    public static readonly DependencyProperty MinValueProperty =
                DependencyProperty.Register("MinValue",
                typeof(double),
                typeof(ScaleSelector4),
                new PropertyMetadata(0.0));
    public double MinValue
    {
        get { return (double)GetValue(MinValueProperty); }
        set { SetValue(MinValueProperty, value); }
    }
    public static readonly DependencyProperty DefaultValueProperty =
                DependencyProperty.Register("DefaultValue",
                typeof(double),
                typeof(ScaleSelector4),
                new PropertyMetadata(0.0));
    public double DefaultValue
    {
        get { return (double)GetValue(DefaultValueProperty); }
        set { SetValue(DefaultValueProperty, value); }
    }
    public static readonly DependencyProperty MaxValueProperty =
                DependencyProperty.Register("MaxValue",
                typeof(double),
                typeof(ScaleSelector4),
                new PropertyMetadata(0.0));
    public double MaxValue
    {
        get { return (double)GetValue(MaxValueProperty); }
        set { SetValue(MaxValueProperty, value); }
    }
    public static readonly DependencyProperty IsTimeModeProperty =
                DependencyProperty.Register("IsTimeMode",
                typeof(bool),
                typeof(ScaleSelector4),
                new PropertyMetadata(false));
    public bool IsTimeMode
    {
        get { return (bool)GetValue(IsTimeModeProperty); }
        set { SetValue(IsTimeModeProperty, value); }
    }
    /// <summary>
    /// Each command is created on the first get and stored, so every later get returns the same
    /// instance.
    /// </summary>
    private ICommand _NumPadButtonCommand;
    public ICommand NumPadButtonCommand
    {
        get
        {
            if (_NumPadButtonCommand == null)
            {
                _NumPadButtonCommand = new RelayCommand((param) => { this.HandleNumPadButtonCommand(param); });
            }
            return _NumPadButtonCommand;
        }
    }
    /// <summary>
    /// A string parameter is inserted as it is, and an int is inserted as its decimal text; for
    /// example, 7 becomes "7". Null and any other type are ignored.
    /// </summary>
    public void HandleNumPadButtonCommand(object param)
    {
        if (param != null)
        {
            if (param is string)
            {
                string s = (string)param;
                this.InsertAtCursorOrReplaceAll(s);
            }
            else if (param is int)
            {
                int i = (int)param;
                this.InsertAtCursorOrReplaceAll(i.ToString());
            }
        }
    }
    private ICommand _UnitButtonCommand;
    public ICommand UnitButtonCommand
    {
        get
        {
            if (_UnitButtonCommand == null)
            {
                _UnitButtonCommand = new RelayCommand((param) => { this.HandleUnitButtonCommand(param); });
            }
            return _UnitButtonCommand;
        }
    }
    /// <summary>
    /// The text is parsed first and then scaled by the SI prefix. For example, "2.5" with "k" gives
    /// 2500, and with "u" gives 2.5e-6. An empty prefix string does nothing, and a null parameter
    /// applies the value unscaled. Any letter other than the six listed throws, even when the text
    /// does not parse.
    /// </summary>
    public void HandleUnitButtonCommand(object param)
    {
        if (param != null)
        {
            string s = (string)param;
            if (!String.IsNullOrEmpty(s))
            {
                bool pass;
                double dValue = this.ParseEditTextValue(out pass);
                switch (s)
                {
                    case "n":
                        dValue = dValue / 1e9;
                        break;
                    case "u":
                        dValue = dValue / 1e6;
                        break;
                    case "m":
                        dValue = dValue / 1000.0;
                        break;
                    case "k":
                        dValue = dValue * 1000.0;
                        break;
                    case "M":
                        dValue = dValue * 1e6;
                        break;
                    case "G":
                        dValue = dValue * 1e9;
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // When parsing fails, the scaled zero is discarded, SelectedScale is left
                // unchanged and the popup stays open.
                if (pass)
                {
                    this.SetSelectedScale(dValue);
                }
            }
        }
        else
        {
            bool pass;
            double dValue = this.ParseEditTextValue(out pass);
            if (pass)
            {
                this.SetSelectedScale(dValue);
            }
        }
    }
    private ICommand _EnterButtonCommand;
    public ICommand EnterButtonCommand
    {
        get
        {
            if (_EnterButtonCommand == null)
            {
                _EnterButtonCommand = new RelayCommand((param) => { this.HandleEnterButtonCommand(); });
            }
            return _EnterButtonCommand;
        }
    }
    /// <summary>
    /// On a parse failure the text is selected and focused, so the next keypad press or keystroke
    /// replaces the bad input.
    /// </summary>
    public void HandleEnterButtonCommand()
    {
        bool pass;
        double dValue = this.ParseEditTextValue(out pass);
        if (pass)
        {
            this.SetSelectedScale(dValue);
        }
        else
        {
            this.EditTextBox.SelectAll();
            this.EditTextBox.Focus();
        }
    }
    /// <summary>
    /// Double.TryParse uses the current culture and sets its output to 0 on failure, so a null or
    /// unparsable EditValue returns 0 with pass false; callers must check pass before using the
    /// value.
    /// </summary>
    private double ParseEditTextValue(out bool pass)
    {
        double dValue;
        if (Double.TryParse(this.EditValue, out dValue))
        {
            pass = true;
        }
        else
        {
            pass = false;
        }
        return dValue;
    }
    /// <summary>
    /// The popup is closed only after SelectedScale has been assigned, so a successful apply always
    /// ends the edit.
    /// </summary>
    private void SetSelectedScale(double value)
    {
        this.SelectedScale = new ScaleViewModel(value, this.Unit, this.ScaleItems[0].FormatScaleCustom);
        this.ToggledPopup.IsOpen = false;
    }
    /// <summary>
    /// Unit is registered with a change callback that rebuilds the prefixed labels. The constructor
    /// sets it to "" so that the callback runs once even when no unit is bound.
    /// </summary>
    public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit",
                typeof(string),
                typeof(ScaleSelector4),
                new UIPropertyMetadata(null, new PropertyChangedCallback(HandleUnitChanged)));
    public string Unit
    {
        get { return (string)GetValue(UnitProperty); }
        set { SetValue(UnitProperty, value); }
    }
    public static void HandleUnitChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        ScaleSelector4 ss = obj as ScaleSelector4;
        if (args.NewValue != null)
        {
            string unitStr = (string)args.NewValue;
            // For example, Unit "V" gives "nV", "uV", "mV", "V", "kV", "MV" and "GV". A null new
            // value leaves the previous labels in place.
            ss.nUnit = string.Format("{0}{1}", "n", unitStr);
            ss.uUnit = string.Format("{0}{1}", "u", unitStr);
            ss.mUnit = string.Format("{0}{1}", "m", unitStr);
            ss.plainUnit = string.Format("{0}", unitStr);
            ss.kUnit = string.Format("{0}{1}", "k", unitStr);
            ss.MUnit = string.Format("{0}{1}", "M", unitStr);
            ss.GUnit = string.Format("{0}{1}", "G", unitStr);
        }
    }
    /// <summary>
    /// These setters only store the value and raise no change notification.
    /// </summary>
    private string _nUnit;
    public string nUnit
    {
        get { return this._nUnit; }
        set
        {
            this._nUnit = value;
        }
    }
    private string _uUnit;
    public string uUnit
    {
        get { return this._uUnit; }
        set
        {
            this._uUnit = value;
        }
    }
    private string _mUnit;
    public string mUnit
    {
        get { return this._mUnit; }
        set
        {
            this._mUnit = value;
        }
    }
    private string _plainUnit;
    public string plainUnit
    {
        get { return this._plainUnit; }
        set
        {
            this._plainUnit = value;
        }
    }
    private string _kUnit;
    public string kUnit
    {
        get { return this._kUnit; }
        set
        {
            this._kUnit = value;
        }
    }
    private string _MUnit;
    public string MUnit
    {
        get { return this._MUnit; }
        set
        {
            this._MUnit = value;
        }
    }
    private string _GUnit;
    public string GUnit
    {
        get { return this._GUnit; }
        set
        {
            this._GUnit = value;
        }
    }
    private ICommand _ClearButtonCommand;
    public ICommand ClearButtonCommand
    {
        get
        {
            if (_ClearButtonCommand == null)
            {
                _ClearButtonCommand = new RelayCommand((param) => { this.HandleClearButtonCommand(); });
            }
            return _ClearButtonCommand;
        }
    }
    /// <summary>
    /// After EditValue is cleared to null, the next insert or replace takes the replace-all path.
    /// </summary>
    public void HandleClearButtonCommand()
    {
        this.ClearText();
    }
    private ICommand _ExpButtonCommand;
    public ICommand ExpButtonCommand
    {
        get
        {
            if (_ExpButtonCommand == null)
            {
                _ExpButtonCommand = new RelayCommand((param) => { this.HandleExpButtonCommand(); });
            }
            return _ExpButtonCommand;
        }
    }
    /// <summary>
    /// Inserting "e" lets Double.TryParse read exponent forms; for example, "1e3" parses as 1000.
    /// </summary>
    public void HandleExpButtonCommand()
    {
        this.InsertAtCursorOrReplaceAll("e");
    }
    private ICommand _PlusMinusButtonCommand;
    public ICommand PlusMinusButtonCommand
    {
        get
        {
            if (_PlusMinusButtonCommand == null)
            {
                _PlusMinusButtonCommand = new RelayCommand((param) => { this.HandlePlusMinusButtonCommand(); });
            }
            return _PlusMinusButtonCommand;
        }
    }
    /// <summary>
    /// PlusMinus first checks the character at the caret, then the one just before it. If either is
    /// a sign, it is flipped in place; otherwise "+" is inserted. For example, with "5e-3" and the
    /// caret at 3, the character at 3 is '3' but the one at 2 is '-'. The caret moves back to 2,
    /// the '-' is overwritten with '+', and the caret is stepped forward to 3, giving "5e+3".
    /// </summary>
    public void HandlePlusMinusButtonCommand()
    {
        // Workaround for no native ability to track the TextBox's TaskMode paradigm.
        // Somewhere along the path of handling this command, the TextBox temporarily
        // loses focus.  Causes the element to enter edit mode, which by default would
        // erase the text to be replaced, which is not what's needed at this point...
        // because the user is toggling the + or -.

        string oldValue = this.EditValue;
        string symbol = "+";
        bool replaceAtCursor = false;
        int cursorIndex = this.EditTextBox.SelectionStart;

        if ((this.EditValue != null) &&
            (cursorIndex >= 0) &&
            (cursorIndex <= this.EditValue.Length))
        {
            if (cursorIndex < this.EditValue.Length)
            {
                if (oldValue[cursorIndex] == '+')
                {
                    symbol = "-";
                    replaceAtCursor = true;
                }
                else if (oldValue[cursorIndex] == '-')
                {
                    symbol = "+";
                    replaceAtCursor = true;
                }
            }

            if (!replaceAtCursor &&
                cursorIndex > 0)
            {
                if (oldValue[cursorIndex - 1] == '+')
                {
                    symbol = "-";
                    replaceAtCursor = true;
                }
                else if (oldValue[cursorIndex - 1] == '-')
                {
                    symbol = "+";
                    replaceAtCursor = true;
                }

                if (replaceAtCursor)
                {
                    // Moving the caret back one position makes the later overwrite land on the
                    // sign before the caret rather than on the character after it.
                    this.EditTextBox.SelectionStart--;
                    this.EditTextBox.SelectionLength = 0;
                }
            }
        }

        if (replaceAtCursor)
        {
            this.ReplaceAtCursorOrReplaceAll(symbol);

            // ReplaceAtCursorOrReplaceAll leaves the caret before the new sign, and this step
            // moves it back after the sign.
            if (this.EditTextBox.SelectionStart <= this.EditValue.Length)
            {
                this.EditTextBox.SelectionStart++;
            }
        }
        else
        {
            this.InsertAtCursorOrReplaceAll(symbol);
        }
    }
    private ICommand _BackspaceButtonCommand;
    public ICommand BackspaceButtonCommand
    {
        get
        {
            if (_BackspaceButtonCommand == null)
            {
                _BackspaceButtonCommand = new RelayCommand((param) => { this.HandleBackspaceButtonCommand(); });
            }
            return _BackspaceButtonCommand;
        }
    }
    /// <summary>
    /// Backspace deletes the single character before the caret, ignoring any partial selection. For
    /// example, "123" with the caret at 2 becomes "13" with the caret at 1. A null or fully
    /// selected text is cleared to null, and with the caret at 0 the text is left unchanged.
    /// </summary>
    public void HandleBackspaceButtonCommand()
    {
        string oldValue = this.EditValue;
        int cursorIndex;

        if ((this.EditValue == null) ||
            ((this.EditTextBox.SelectionStart == 0) && (this.EditTextBox.SelectionLength == this.EditValue.Length)))
        {
            // fully selected, erase it?
            this.EditValue = null;
            cursorIndex = 0;
        }
        else
        {
            cursorIndex = this.EditTextBox.SelectionStart;
            cursorIndex--;

            if (cursorIndex >= 0)
            {
                oldValue = oldValue.Remove(cursorIndex, 1);

                this.EditValue = oldValue;
            }
            else
            {
                cursorIndex = 0;
            }
        }

        // The caret is set explicitly to the index computed above, with no selection, after focus
        // returns to the box.
        this.EditTextBox.Focus();
        this.EditTextBox.SelectionLength = 0;
        this.EditTextBox.SelectionStart = cursorIndex;
    }
    private ICommand _MinButtonCommand;
    public ICommand MinButtonCommand
    {
        get
        {
            if (_MinButtonCommand == null)
            {
                _MinButtonCommand = new RelayCommand((param) => { this.HandleMinButtonCommand(); });
            }
            return _MinButtonCommand;
        }
    }
    /// <summary>
    /// The number is formatted with the current culture's default format; for example, a MaxValue
    /// of 1e6 becomes "1000000".
    /// </summary>
    public void HandleMinButtonCommand()
    {
        this.SetEditValue(this.MinValue);
    }
    private ICommand _DefaultButtonCommand;
    public ICommand DefaultButtonCommand
    {
        get
        {
            if (_DefaultButtonCommand == null)
            {
                _DefaultButtonCommand = new RelayCommand((param) => { this.HandleDefaultButtonCommand(); });
            }
            return _DefaultButtonCommand;
        }
    }
    public void HandleDefaultButtonCommand()
    {
        this.SetEditValue(this.DefaultValue);
    }
    private ICommand _MaxButtonCommand;
    public ICommand MaxButtonCommand
    {
        get
        {
            if (_MaxButtonCommand == null)
            {
                _MaxButtonCommand = new RelayCommand((param) => { this.HandleMaxButtonCommand(); });
            }
            return _MaxButtonCommand;
        }
    }
    public void HandleMaxButtonCommand()
    {
        this.SetEditValue(this.MaxValue);
    }
    private void SetEditValue(double d)
    {
        this.EditValue = d.ToString();
    }
    /// <summary>
    /// A null text or a fully selected text is replaced entirely, with the caret placed at the end;
    /// otherwise the character at the caret is overwritten. An empty string counts as fully
    /// selected, because a selection of length 0 starting at 0 then matches the text length.
    /// </summary>
    private void ReplaceAtCursorOrReplaceAll(string s)
    {
        int cursorIndex;

        if ((this.EditValue == null) ||
            ((this.EditTextBox.SelectionStart == 0) && (this.EditTextBox.SelectionLength == this.EditValue.Length)))
        {
            this.EditValue = s;
            cursorIndex = this.EditValue.Length;
        }
        else
        {
            cursorIndex = this.ReplaceAtCursorEditValue(s);
        }

        this.EditTextBox.Focus();
        this.EditTextBox.SelectionLength = 0;
        this.EditTextBox.SelectionStart = cursorIndex;
    }
    /// <summary>
    /// With the caret at the end of the text, nothing is removed and s is appended. The returned
    /// index is the caret position before s, not after it. For example, "5e-3" with the caret at 2
    /// and "+" gives "5e+3" and returns 2. A caret outside the text leaves it unchanged and returns
    /// its length.
    /// </summary>
    private int ReplaceAtCursorEditValue(string s)
    {
        string result = this.EditValue;
        int cursorIndex = this.EditTextBox.SelectionStart;

        if ((cursorIndex >= 0) &&
            (cursorIndex <= this.EditValue.Length))
        {
            if (cursorIndex < this.EditValue.Length)
            {
                result = result.Remove(cursorIndex, 1);
            }
            result = result.Insert(cursorIndex, s);

            this.EditValue = result;

            return cursorIndex;
        }
        return this.EditValue.Length;
    }
    /// <summary>
    /// This follows the same replace-all rule as ReplaceAtCursorOrReplaceAll, but inserts new text
    /// instead of overwriting.
    /// </summary>
    private void InsertAtCursorOrReplaceAll(string s)
    {
        int cursorIndex;

        if ((this.EditValue == null) ||
            ((this.EditTextBox.SelectionStart == 0) && (this.EditTextBox.SelectionLength == this.EditValue.Length)))
        {
            this.EditValue = s;
            cursorIndex = this.EditValue.Length;
        }
        else
        {
            cursorIndex = this.InsertAtCursorEditValue(s);
        }

        this.EditTextBox.Focus();
        this.EditTextBox.SelectionLength = 0;
        this.EditTextBox.SelectionStart = cursorIndex;
    }
    /// <summary>
    /// The insertion point is the end of the current selection, so any selected text is kept and
    /// the new text goes after it. The caret then advances by one whatever the length of s. For
    /// example, "12" with the caret at 1 and "5" gives "152" with the caret at 2.
    /// </summary>
    private int InsertAtCursorEditValue(string s)
    {

        var builder = this.EditValue;
        int cursorIndex = this.EditTextBox.SelectionStart + this.EditTextBox.SelectionLength;

        if ((cursorIndex >= 0) &&
            (cursorIndex <= this.EditValue.Length))
        {
            this.EditValue = builder.Insert(cursorIndex, s);

            cursorIndex++;

            return cursorIndex;
        }
        return this.EditValue.Length;
    }

    private void ClearText()
    {
        this.EditValue = null;
    }
    /// <summary>
    /// Setting Unit to "" changes it from its null default, which fires HandleUnitChanged and makes
    /// the labels bare prefixes such as "n" and "k".
    /// </summary>
    public ScaleSelector4()
    {
        InitializeComponent();
        this.Unit = "";
    }

    private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {

    }

    /// <summary>
    /// Choosing an item in the list closes only the list popup; the edit popup is a separate
    /// ToggledPopup.
    /// </summary>
    private void ScalesListListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ScalesListToggledPopup.IsOpen = false;
    }

    /// <summary>
    /// The current scale value is loaded and fully selected, so the first keypad press takes the
    /// replace-all path instead of adding to the old number.
    /// </summary>
    private void ToggledPopup_Opened(object sender, EventArgs e)
    {
        EditValue = SelectedScale.Value.ToString();
        EditTextBox.Focus();
        EditTextBox.SelectAll();
    }

    private void ToggledPopup_Closed(object sender, EventArgs e)
    {

    }

    private void EditTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        PeviewKeyDown(e);
    }

    private void ToggledPopup_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        PeviewKeyDown(e);
    }

    /// <summary>
    /// The text box and the popup share this handler, and it acts only while the edit popup is
    /// open. Return applies the value or reselects bad text, and Escape closes the popup without
    /// touching SelectedScale. The event is never marked handled, so both keys keep routing.
    /// </summary>
    private void PeviewKeyDown(KeyEventArgs e)
    {
        if (ToggledPopup.IsOpen)
        {
            if (e.Key == Key.Return)
            {
                HandleEnterButtonCommand();
            }
            else if (e.Key == Key.Escape)
            {
                CancelEdit();
            }
        }
    }

    private void CancelEdit()
    {
        ToggledPopup.IsOpen = false;
    }

    private void ScalesListButton_MouseWheel(object sender, MouseWheelEventArgs e)
    {
    }
}
}
