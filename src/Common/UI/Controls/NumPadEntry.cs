/*
 * A WPF keypad control for editing a number held as text in EditValue, entered by keypad buttons
 * or the keyboard. Each keypad button is bound to a RelayCommand that is created on first use and
 * calls a Handle* method. The edit helpers read the caret and selection from EditTextBox, rewrite
 * EditValue, then refocus the box and place the caret. Because indexes taken from the text box are
 * applied to EditValue, the two must hold the same text. Enter and the unit keys parse EditValue
 * as a double and pass a parsed value on to SetSelectedScale. Escape runs EditCompletedCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
   /// <summary>
   /// Control that allows to enter a number, via numpad or keyboard
   /// </summary>
   public partial class NumPadEntry : UserControl
   {

      /// <summary>
      /// The text being edited. It starts as null, and every edit helper treats null as empty text
      /// that the next input replaces whole.
      /// </summary>
      public string EditValue
      {
         get { return (string)GetValue(EditValueProperty); }
         set { SetValue(EditValueProperty, value); }
      }

      public static readonly DependencyProperty EditValueProperty =
          DependencyProperty.Register("EditValue", typeof(string), typeof(NumPadEntry), new PropertyMetadata(null, null));

      /// <summary>
      /// MinValue, DefaultValue and MaxValue are written into EditValue by the Min, Default and Max
      /// buttons. All three default to 0.0.
      /// </summary>
      public double MinValue
      {
         get { return (double)GetValue(MinValueProperty); }
         set { SetValue(MinValueProperty, value); }
      }
      public static readonly DependencyProperty MinValueProperty =
         DependencyProperty.Register("MinValue", typeof(double), typeof(NumPadEntry), new PropertyMetadata(0.0, null));

      public double DefaultValue
      {
         get { return (double)GetValue(DefaultValueProperty); }
         set { SetValue(DefaultValueProperty, value); }
      }
      public static readonly DependencyProperty DefaultValueProperty =
        DependencyProperty.Register("DefaultValue", typeof(double), typeof(NumPadEntry), new PropertyMetadata(0.0, null));

      public double MaxValue
      {
         get { return (double)GetValue(MaxValueProperty); }
         set { SetValue(MaxValueProperty, value); }
      }
      public static readonly DependencyProperty MaxValueProperty =
          DependencyProperty.Register("MaxValue", typeof(double), typeof(NumPadEntry), new PropertyMetadata(0.0, null));


      /// <summary>
      /// Escape runs this command through CancelEdit with a null parameter. If no command is bound,
      /// Escape has no effect.
      /// </summary>
      public ICommand EditCompletedCommand
      {
         get { return (ICommand)GetValue(EditCompletedCommandProperty); }
         set { SetValue(EditCompletedCommandProperty, value); }
      }
      public static readonly DependencyProperty EditCompletedCommandProperty =
        DependencyProperty.Register("EditCompletedCommand", typeof(ICommand), typeof(NumPadEntry), new PropertyMetadata(null, null));


      private void ExecuteEditCompletedCommand()
      {
         if (EditCompletedCommand != null)
         {
            EditCompletedCommand.Execute(null);
         }
      }
      #region NumPadButtonCommand
      /// <summary>
      /// Each command is built on the first read of its property and then cached, so every binding
      /// gets the same RelayCommand instance.
      /// </summary>
      private ICommand _NumPadButtonCommand;
      public ICommand NumPadButtonCommand
      {
         get
         {
            return
               _NumPadButtonCommand
               ?? (_NumPadButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleNumPadButtonCommand(param);
                          }));
         }
      }

      /// <summary>
      /// A string parameter is inserted as given and an int as its decimal text, so 7 becomes "7".
      /// Null and any other type are ignored.
      /// </summary>
      public void HandleNumPadButtonCommand(object param)
      {
         if (param != null)
         {
            if (param is string)
            {
               String number = (String)param;
               InsertAtCursorOrReplaceAll(number);
            }
            else if (param is int)
            {
               int number = (int)param;
               InsertAtCursorOrReplaceAll(number.ToString());
            }
         }
      }
      #endregion NumPadButtonCommand

      #region UnitButtonCommand
      private ICommand _UnitButtonCommand;
      public ICommand UnitButtonCommand
      {
         get
         {
            return
               _UnitButtonCommand
               ?? (_UnitButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleUnitButtonCommand(param);
                          }));
         }
      }
      /// <summary>
      /// The parameter must be a string, so any other type throws InvalidCastException. An empty
      /// string does nothing, and null parses the text without scaling it.
      /// </summary>
      public void HandleUnitButtonCommand(object param)
      {
         double selectedValue;

         if (param != null)
         {
            String unit = (String)param;

            if (!String.IsNullOrEmpty(unit))
            {
               bool pass;
               // Parsing runs before the switch, so an unknown prefix throws
               // NotImplementedException even when the text is not a number. If parsing fails the
               // value is 0 and nothing is passed on.
               selectedValue = ParseEditTextValue(out pass);

               // Scales the value by its SI prefix: "2.5" with "m" gives 0.0025 and with "k" gives
               // 2500. The "u" key is the micro key whose label uses µ.
               switch (unit)
               {
                  case "n":
                     selectedValue = selectedValue / 1000000000.0;
                     break;
                  case "u":
                     selectedValue = selectedValue / 1000000;
                     break;
                  case "m":
                     selectedValue = selectedValue / 1000;
                     break;
                  case "k":
                     selectedValue = selectedValue * 1000;
                     break;
                  case "M":
                     selectedValue = selectedValue * 1000000;
                     break;
                  case "G":
                     selectedValue = selectedValue * 1000000000;
                     break;
                  default:
                     throw new NotImplementedException();
               }
               if (pass)
               {
                  SetSelectedScale(selectedValue);
               }

            }
         }
         else
         {
            bool pass;
            selectedValue = ParseEditTextValue(out pass);
            if (pass)
            {
               SetSelectedScale(selectedValue);
            }
         }
      }
      #endregion

      #region EnterButtonCommand
      private ICommand _EnterButtonCommand;
      public ICommand EnterButtonCommand
      {
         get
         {
            return
               _EnterButtonCommand
               ?? (_EnterButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleEnterButtonCommand();
                          }));
         }
      }

      /// <summary>
      /// If the text does not parse, it is all selected and the box focused, so the next key
      /// replaces it through the replace-all branch of InsertAtCursorOrReplaceAll.
      /// </summary>
      public void HandleEnterButtonCommand()
      {
         bool pass;
         double selectedValue = ParseEditTextValue(out pass);

         if (pass)
         {
            SetSelectedScale(selectedValue);
         }
         else
         {
            EditTextBox.SelectAll();
            EditTextBox.Focus();
         }

      }

      /// <summary>
      /// Uses double.TryParse with the current culture, so "1e3" reads as 1000. Null or unparsable
      /// text returns 0 with pass set to false.
      /// </summary>
      private double ParseEditTextValue(out bool pass)
      {
         // check if the number is actually parsable

         double val;

         if (double.TryParse(this.EditValue, out val))
         {
            pass = true;
         }
         else
         {
            pass = false;
         }
         return val;
      }

      private void SetSelectedScale(double value)
      {
      }

      #endregion

      #region UnitProperty



      public string Unit
      {
         get { return (string)GetValue(UnitProperty); }
         set { SetValue(UnitProperty, value); }
      }

      public static readonly DependencyProperty UnitProperty =
           DependencyProperty.Register("Unit", typeof(string), typeof(NumPadEntry),
                  new UIPropertyMetadata(null, new PropertyChangedCallback(HandleUnitChanged)) { });


      public static void HandleUnitChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
      {
         NumPadEntry numPadEntry = obj as NumPadEntry;
         if (args.NewValue != null)
         {
            String newUnit = (String)args.NewValue;

            // Each label is the prefix followed by the base unit; for example, Unit "V" gives
            // "nV", "µV", "mV", "V", "kV", "MV" and "GV". A null new value leaves the old labels
            // in place.
            numPadEntry.nUnit = String.Format("{0}{1}", "n", newUnit);
            numPadEntry.uUnit = String.Format("{0}{1}", "µ", newUnit);
            numPadEntry.mUnit = String.Format("{0}{1}", "m", newUnit);
            numPadEntry.plainUnit = String.Format("{0}", newUnit);
            numPadEntry.kUnit = String.Format("{0}{1}", "k", newUnit);
            numPadEntry.MUnit = String.Format("{0}{1}", "M", newUnit);
            numPadEntry.GUnit = String.Format("{0}{1}", "G", newUnit);

         }
      }

      /// <summary>
      /// The seven label properties from here to GUnit are filled by HandleUnitChanged and raise no
      /// change notification of their own.
      /// </summary>
      private string _nUnit;

      public string nUnit
      {
         get { return _nUnit; }
         set { _nUnit = value; }
      }

      private string _uUnit;

      public string uUnit
      {
         get { return _uUnit; }
         set { _uUnit = value; }
      }

      private string _mUnit;

      public string mUnit
      {
         get { return _mUnit; }
         set { _mUnit = value; }
      }

      private string _plainUnit;

      public string plainUnit
      {
         get { return _plainUnit; }
         set { _plainUnit = value; }
      }

      private string _kUnit;

      public string kUnit
      {
         get { return _kUnit; }
         set { _kUnit = value; }
      }

      private string _MUnit;

      public string MUnit
      {
         get { return _MUnit; }
         set { _MUnit = value; }
      }

      private string _GUnit;

      public string GUnit
      {
         get { return _GUnit; }
         set { _GUnit = value; }
      }




      #endregion UnitProperty

      #region ClearButtonCommand

      private ICommand _ClearButtonCommand;
      public ICommand ClearButtonCommand
      {
         get
         {
            return
               _ClearButtonCommand
               ?? (_ClearButtonCommand = new RelayCommand(
                      param =>
                      {
                         HandleClearButtonCommand();
                      }));
         }
      }

      public void HandleClearButtonCommand()
      {
         // Clearing stores null rather than "", which the edit helpers treat as empty text.
         ClearText();
      }
      #endregion

      #region ExpButtonCommand
      private ICommand _ExpButtonCommand;
      public ICommand ExpButtonCommand
      {
         get
         {
            return
               _ExpButtonCommand
               ?? (_ExpButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleExpButtonCommand();
                          }));
         }
      }
      public void HandleExpButtonCommand()
      {
         // Inserts an exponent marker at the caret; typing "12", then this key, then "3" gives
         // "12e3", which parses as 12000.
         InsertAtCursorOrReplaceAll("e");
      }
      #endregion

      #region PlusMinusButtonCommand
      private ICommand _PlusMinusButtonCommand;
      public ICommand PlusMinusButtonCommand
      {
         get
         {
            return
               _PlusMinusButtonCommand
               ?? (_PlusMinusButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandlePlusMinusButtonCommand();
                          }));
         }
      }
      /// <summary>
      /// Toggles a sign found at or just before the caret. If neither position holds a sign, it
      /// inserts "+".
      /// </summary>
      public void HandlePlusMinusButtonCommand()
      {
         String editValue = EditValue;

         String plusMinus = "+";
         bool existsPlusMinus = false;

         int cursorIdx = EditTextBox.SelectionStart;
         if (editValue != null && cursorIdx >= 0 && cursorIdx <= EditValue.Length)
         {
            // check we have a prior + or - in position
            if (cursorIdx < EditValue.Length)
            {
               if (editValue[cursorIdx] == '+')
               {
                  plusMinus = "-";
                  existsPlusMinus = true;
               }
               else if (editValue[cursorIdx] == '-')
               {
                  plusMinus = "+";
                  existsPlusMinus = true;
               }
            }

            // The position before the caret is checked only when the caret does not already sit on
            // a sign. If that position holds one, the caret is moved back onto it so the overwrite
            // below hits it.
            if (!existsPlusMinus && cursorIdx > 0)
            {
               if (editValue[cursorIdx - 1] == '+')
               {
                  plusMinus = "-";
                  existsPlusMinus = true;
               }
               else if (editValue[cursorIdx - 1] == '-')
               {
                  plusMinus = "+";
                  existsPlusMinus = true;
               }

               if (existsPlusMinus)
               {
                  // advance cursor
                  EditTextBox.SelectionStart--;
                  EditTextBox.SelectionLength = 0;
               }
            }
         }

         if (existsPlusMinus)
         {
            // Worked example: with "12e+3" and the caret at 4, the '+' at index 3 is found and the
            // caret moves to 3. The overwrite then yields "12e-3" with the caret at 3, and the
            // increment below puts it back at 4.
            ReplaceAtCursorOrReplaceAll(plusMinus);

            // reset position forward 1
            if (EditTextBox.SelectionStart <= EditValue.Length)
            {
               EditTextBox.SelectionStart++;
            }
         }
         else
         {
            // if we dont have a position, or no plusminus we do an insert
            InsertAtCursorOrReplaceAll(plusMinus);
         }
      }
      #endregion

      #region BackspaceButtonCommand
      private ICommand _BackspaceButtonCommand;

      public ICommand BackspaceButtonCommand
      {
         get
         {
            return
               _BackspaceButtonCommand
               ?? (_BackspaceButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleBackspaceButtonCommand();
                          }));
         }
      }
      public void HandleBackspaceButtonCommand()
      {
         String editValue = EditValue;
         int newCursorPosition;

         // Null text, or text selected from start to end, is cleared completely.
         if ((EditValue == null) || ((EditTextBox.SelectionStart == 0) && (EditTextBox.SelectionLength == EditValue.Length)))
         {
            EditValue = null;
            newCursorPosition = 0;
         }
         else
         {
            // Otherwise only the character before SelectionStart is removed and any selection
            // length is ignored. For example, "123" with the caret at 2 becomes "13" with the
            // caret at 1. At position 0 nothing is removed.
            int cursorPos = EditTextBox.SelectionStart;
            cursorPos--;
            if (cursorPos >= 0)
            {
               editValue = editValue.Remove(cursorPos, 1);
               EditValue = editValue;
               newCursorPosition = cursorPos;
            }
            else
            {
               newCursorPosition = 0;
            }
         }

         // Refocuses the box and collapses the selection so the caret shows at its new position.
         EditTextBox.Focus();
         EditTextBox.SelectionLength = 0;
         EditTextBox.SelectionStart = newCursorPosition;
      }

      #endregion

      #region MinButtonCommand
      private ICommand _MinButtonCommand;
      public ICommand MinButtonCommand
      {
         get
         {
            return
               _MinButtonCommand
               ?? (_MinButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleMinButtonCommand();
                          }));
         }
      }
      public void HandleMinButtonCommand()
      {
         SetEditValue(MinValue);
      }
      #endregion
      #region DefaultButtonCommand
      private ICommand _DefaultButtonCommand;
      public ICommand DefaultButtonCommand
      {
         get
         {
            return
               _DefaultButtonCommand
               ?? (_DefaultButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleDefaultButtonCommand();
                          }));
         }
      }
      public void HandleDefaultButtonCommand()
      {
         SetEditValue(DefaultValue);
      }

      #endregion
      #region MaxButtonCommand
      private ICommand _MaxButtonCommand;
      public ICommand MaxButtonCommand
      {
         get
         {
            return
               _MaxButtonCommand
               ?? (_MaxButtonCommand = new RelayCommand(
                          (param) =>
                          {
                             HandleMaxButtonCommand();
                          }));
         }
      }
      public void HandleMaxButtonCommand()
      {
         SetEditValue(MaxValue);
      }

      #endregion

      private void SetEditValue(double d)
      {
         // Formats with the current culture. For example, 1e-9 gives "1E-09", which
         // ParseEditTextValue reads back as the same value.
         this.EditValue = (d).ToString();
      }

      /// <summary>
      /// Overwrite counterpart of InsertAtCursorOrReplaceAll. Null or fully selected text is
      /// replaced by s with the caret at its end; otherwise one character at the caret is
      /// overwritten.
      /// </summary>
      private void ReplaceAtCursorOrReplaceAll(string s)
      {
         int newIdx;
         if ((EditValue == null) || ((EditTextBox.SelectionStart == 0) && (EditTextBox.SelectionLength == EditValue.Length)))
         {
            EditValue = s;
            newIdx = EditValue.Length;
         }
         else
         {
            newIdx = ReplaceAtCursorEditValue(s);
         }

         EditTextBox.Focus();
         EditTextBox.SelectionLength = 0;
         EditTextBox.SelectionStart = newIdx;
      }

      /// <summary>
      /// The caller's null check guarantees EditValue is not null here. Overwrites the character at
      /// the caret, or appends at the end, and returns the caret index before the new character.
      /// For example, "12+3" with the caret at 2 and "-" gives "12-3" and returns 2. An
      /// out-of-range caret changes nothing and returns the length.
      /// </summary>
      private int ReplaceAtCursorEditValue(String s)
      {
         String editValue = EditValue;

         int cursorIdx = EditTextBox.SelectionStart;
         if (cursorIdx >= 0 && cursorIdx <= EditValue.Length)
         {
            if (cursorIdx < EditValue.Length)
            {
               editValue = editValue.Remove(cursorIdx, 1);
            }
            editValue = editValue.Insert(cursorIdx, s);
            EditValue = editValue;
            return cursorIdx;
         }
         return EditValue.Length;
      }

      private void InsertAtCursorOrReplaceAll(string s)
      {
         int newIdx;
         // When the text is null or fully selected, s replaces it. This is what makes the first
         // key after Loaded replace the text that was selected on load.
         if ((EditValue == null) || ((EditTextBox.SelectionStart == 0) && (EditTextBox.SelectionLength == EditValue.Length)))
         {
            EditValue = s;
            newIdx = EditValue.Length;
         }
         else
         {
            newIdx = InsertAtCursorEditValue(s);
         }

         EditTextBox.Focus();
         EditTextBox.SelectionLength = 0;
         EditTextBox.SelectionStart = newIdx;
      }

      /// <summary>
      /// Inserts at the end of the selection without deleting the selected text. For example, "15"
      /// with "1" selected (start 0, length 1) and input "2" becomes "125" and returns 2. The
      /// result is the insertion index plus one, placing the caret after a single inserted
      /// character.
      /// </summary>
      private int InsertAtCursorEditValue(String s)
      {
         String editValue = EditValue;

         int cursorIdx = EditTextBox.SelectionStart + EditTextBox.SelectionLength;
         if (cursorIdx >= 0 && cursorIdx <= EditValue.Length)
         {
            EditValue = editValue.Insert(cursorIdx, s);
            return cursorIdx + 1;
         }
         return EditValue.Length;
      }

      private void ClearText()
      {
         EditValue = null;
      }


      public NumPadEntry()
      {
         InitializeComponent();
         // Since the default Unit is null, assigning "" fires HandleUnitChanged. The labels then
         // hold the bare prefixes ("n", "µ", …) and an empty plain label before any unit is bound.
         Unit = "";
         this.Loaded += NumPadEntry_Loaded;
      }



      private void NumPadEntry_Loaded(object sender, RoutedEventArgs e)
      {
         // Focusing and selecting all on load means the first key typed replaces the initial
         // value.
         EditTextBox.Focus();
         EditTextBox.SelectAll();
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
      /// Shared by the text box and the popup. Return acts as the Enter button and Escape runs
      /// EditCompletedCommand. The event is not marked handled, so the keys still reach their
      /// normal handling.
      /// </summary>
      private void PeviewKeyDown(KeyEventArgs e)
      {
         if (e.Key == Key.Return) // enter key is pressed
         {
            HandleEnterButtonCommand();
         }
         else if (e.Key == Key.Escape)
         {
            CancelEdit();
         }
      }

      private void CancelEdit()
      {
         ExecuteEditCompletedCommand();
      }
   }


}
