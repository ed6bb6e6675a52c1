/*
 * Turns a TextBox into an inline editor with a normal look and an edit look. It enters edit mode
 * on focus, on a mouse press or on typing, and leaves it on Return, Escape, Undo or focus loss.
 * SetEditMode owns each transition: it snapshots OriginalText, swaps the Text binding through
 * UpdateTextBinding, selects the text, raises TextEditingStart and finally calls UpdateColors.
 * Commits go through RaiseTextModifiedEvent, which raises TextEditingDone if a key was pressed
 * since the last reset and TextEditingCancel otherwise, while Escape and Undo restore OriginalText
 * and raise TextEditingCancel. With IsValueModeEnabled, Text is bound TwoWay to TextLabel while
 * idle and to Value while editing, so the shown label and the edited value can differ.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    public partial class EditModeTextInput : TextBox
    {
        /// <summary>
        /// Raised after a commit when IsTextModified was set; in value mode Value has already been
        /// written from Text by then.
        /// </summary>
        public event RoutedEventHandler TextEditingDone
        {
            add { AddHandler(TextEditingDoneEvent, value); }
            remove { RemoveHandler(TextEditingDoneEvent, value); }
        }

        /// <summary>
        /// Raised once per entry into edit mode, after the binding is switched and the text
        /// selected.
        /// </summary>
        public event RoutedEventHandler TextEditingStart
        {
            add { AddHandler(TextEditingStartEvent, value); }
            remove { RemoveHandler(TextEditingStartEvent, value); }
        }

        /// <summary>
        /// Raised by Escape and Undo, and by Return or focus loss when no key was pressed since the
        /// last reset.
        /// </summary>
        public event RoutedEventHandler TextEditingCancel
        {
            add { AddHandler(TextEditingCancelEvent, value); }
            remove { RemoveHandler(TextEditingCancelEvent, value); }
        }

        /// <summary>
        /// All three events bubble, so any ancestor can handle them; each is raised with this
        /// control as the source.
        /// </summary>
        public static readonly RoutedEvent TextEditingDoneEvent = EventManager.RegisterRoutedEvent(
            "TextEditingDone", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditModeTextInput));
        public static readonly RoutedEvent TextEditingStartEvent = EventManager.RegisterRoutedEvent(
            "TextEditingStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditModeTextInput));
        public static readonly RoutedEvent TextEditingCancelEvent = EventManager.RegisterRoutedEvent(
            "TextEditingCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditModeTextInput));

        /// <summary>
        /// When true, the idle box shows TextLabel and the edit box shows and writes Value, by
        /// rebinding Text in UpdateTextBinding; when false, Text is left as it is.
        /// </summary>
        public bool IsValueModeEnabled
        {
            get { return (bool)GetValue(IsValueModeEnabledProperty); }
            set { SetValue(IsValueModeEnabledProperty, value); }
        }
        /// <summary>
        /// Read only on entering edit mode, where it selects all text and scrolls back to the
        /// start.
        /// </summary>
        public bool IsSelectAllOnEditEnabled
        {
            get { return (bool)GetValue(IsSelectAllOnEditEnabledProperty); }
            set { SetValue(IsSelectAllOnEditEnabledProperty, value); }
        }

        public string TextLabel
        {
            get { return (string)GetValue(TextLabelProperty); }
            set { SetValue(TextLabelProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush ForegroundNormal
        {
            get { return (Brush)GetValue(ForegroundNormalProperty); }
            set { SetValue(ForegroundNormalProperty, value); }
        }
        public Brush ForegroundEdit
        {
            get { return (Brush)GetValue(ForegroundEditProperty); }
            set { SetValue(ForegroundEditProperty, value); }
        }
        public Brush BackgroundNormal
        {
            get { return (Brush)GetValue(BackgroundNormalProperty); }
            set { SetValue(BackgroundNormalProperty, value); }
        }
        public Brush BackgroundEdit
        {
            get { return (Brush)GetValue(BackgroundEditProperty); }
            set { SetValue(BackgroundEditProperty, value); }
        }
        /// <summary>
        /// When false, the control still tracks edit mode, raises the same events and rebinds Text,
        /// but UpdateColors keeps the normal brushes.
        /// </summary>
        public bool IsEditModeEnabled
        {
            get { return (bool)GetValue(IsEditModeEnabledProperty); }
            set { SetValue(IsEditModeEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsValueModeEnabledProperty =
            DependencyProperty.Register("IsValueModeEnabled", typeof(bool), typeof(EditModeTextInput));
        public static readonly DependencyProperty IsSelectAllOnEditEnabledProperty =
            DependencyProperty.Register("IsSelectAllOnEditEnabled", typeof(bool), typeof(EditModeTextInput));
        public static readonly DependencyProperty TextLabelProperty =
            DependencyProperty.Register("TextLabel", typeof(string), typeof(EditModeTextInput));
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(EditModeTextInput));

        /// <summary>
        /// The four brush properties share ColorChangedCallback, so a brush changed while idle or
        /// editing shows at once.
        /// </summary>
        public static readonly DependencyProperty ForegroundNormalProperty =
            DependencyProperty.Register("ForegroundNormal", typeof(Brush), typeof(EditModeTextInput),
            new UIPropertyMetadata(ColorChangedCallback));
        public static readonly DependencyProperty ForegroundEditProperty =
            DependencyProperty.Register("ForegroundEdit", typeof(Brush), typeof(EditModeTextInput),
            new UIPropertyMetadata(ColorChangedCallback));
        public static readonly DependencyProperty BackgroundNormalProperty =
            DependencyProperty.Register("BackgroundNormal", typeof(Brush), typeof(EditModeTextInput),
            new UIPropertyMetadata(ColorChangedCallback));
        public static readonly DependencyProperty BackgroundEditProperty =
            DependencyProperty.Register("BackgroundEdit", typeof(Brush), typeof(EditModeTextInput),
            new UIPropertyMetadata(ColorChangedCallback));
        public static readonly DependencyProperty IsEditModeEnabledProperty =
            DependencyProperty.Register("IsEditModeEnabled", typeof(bool), typeof(EditModeTextInput));

        private static void ColorChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EditModeTextInput)d).UpdateColors();
        }

        /// <summary>
        /// Contol for managing text input with an inline editing field
        /// </summary>
        public EditModeTextInput()
        {
            InitializeComponent();

            IsTextModified = false;

            // Binds the Undo command on this instance to InputBox_Undo, so an Undo restores the
            // snapshot taken on entering edit mode instead of stepping back one edit.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, InputBox_Undo));

            // Our default settings for how input is handled
            IsSelectAllOnEditEnabled = true;
            ForegroundNormal = Brushes.White;
            ForegroundEdit = Brushes.Black;
            BackgroundNormal = Brushes.Transparent;
            BackgroundEdit = Brushes.White;
            IsEditModeEnabled = true;
            // Starts in the normal look, since IsInEditMode is false until edit mode is first
            // entered.
            Background = BackgroundNormal;
            Foreground = ForegroundNormal;
        }

        private void InputBox_Undo(object sender, RoutedEventArgs e)
        {
            UndoText();
            // Marking it handled stops the Undo command from routing further.
            e.Handled = true;
        }

        private void UndoText()
        {
            // In value mode OriginalText holds the TextLabel captured before rebinding, so the
            // label text is what comes back.
            Text = OriginalText;
            IsTextModified = false;
            // Leaving edit mode rebinds Text to TextLabel in value mode and restores the normal
            // colors before Cancel is raised, so listeners see the idle state.
            SetEditMode(false);
            RaiseEvent(new RoutedEventArgs(TextEditingCancelEvent, this));
        }

        /// <summary>
        /// Set by any key other than Return or Escape, so it means a key was pressed, not that Text
        /// differs from OriginalText; an arrow key alone makes the next commit raise Done.
        /// </summary>
        private bool IsTextModified;
        /// <summary>
        /// Snapshot taken on entering edit mode and restored by UndoText.
        /// </summary>
        private string OriginalText;
        /// <summary>
        /// True between a successful SetEditMode(true) and SetEditMode(false); it guards both
        /// transitions against repeats.
        /// </summary>
        private bool IsInEditMode;
        private void InputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // A repeat call while already editing only refreshes the colors, so the focus and
            // mouse handlers can both call it.
            SetEditMode(true);
        }

        private void InputBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Must run before SetEditMode(false): in value mode Text is still bound to Value here,
            // so UpdateSource writes Value, not TextLabel. It runs on every focus loss, so after a
            // Return commit IsTextModified is false and Cancel is raised.
            RaiseTextModifiedEvent();
            SetEditMode(false);
            IsTextModified = false;

        }

        private void RaiseTextModifiedEvent()
        {
            if (IsTextModified)
            {
                if (IsValueModeEnabled)
                {
                    // A TextBox.Text binding by default updates its source only on focus loss, so
                    // the Return path needs this explicit push into Value.
                    GetBindingExpression(TextProperty).UpdateSource();
                }

                RaiseEvent(new RoutedEventArgs(TextEditingDoneEvent, this));
            }
            else
            {
                RaiseEvent(new RoutedEventArgs(TextEditingCancelEvent, this));
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits in place: focus stays, edit mode ends, and Handled keeps the key from
            // reaching the TextBox.
            if (e.Key == Key.Return)
            {
                RaiseTextModifiedEvent();
                IsTextModified = false;
                SetEditMode(false);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape outside edit mode does nothing and is left unhandled, so it keeps
                // routing.
                if (IsInEditMode)
                {
                    UndoText();
                }
            }
            else
            {
                // Any other key, including modifier and navigation keys, marks the text modified
                // and enters edit mode if not already in it.
                IsTextModified = true;
                SetEditMode(true);
            }
        }

        private void TextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            bool currentIsInEditState = IsInEditMode;

            //Do not handle mouse event if edit directly is allowed
            if (IsFocused && currentIsInEditState)
            {
                // Clicks on a box that is already focused and editing pass through, so the TextBox
                // can place the caret or drag-select.
                return;
            }

            //Do not handle mouse event if text field is read only
            if (IsReadOnly)
            {
                return;
            }

            // If Focus fails the click is left to the TextBox; on success Handled keeps the click
            // from replacing the select-all with a caret.
            if (Focus())
            {
                SetEditMode(true);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Set the input to be put in edit mode or shown in its non-edit mode.
        /// </summary>
        /// <param name="setToEditMode">Flag to determine if we should show the edit text box</param>
        public void SetEditMode(bool setToEditMode)
        {
            if (IsEditModeEnabled)
            {
                //Goes into the edit mode
                if (setToEditMode == true && IsReadOnly == false && IsInEditMode == false)
                {
                    // Set before rebinding because UpdateTextBinding reads IsInEditMode to pick
                    // Value.
                    IsInEditMode = true;

                    if (IsValueModeEnabled)
                    {
                        // Text is still bound to TextLabel here, so TextLabel is the idle text
                        // being shown.
                        OriginalText = TextLabel;
                    }
                    else
                    {
                        OriginalText = Text;
                    }

                    UpdateTextBinding();

                    // Forces layout so the selection and scrolling act on the freshly bound text.
                    UpdateLayout();

                    //Select all the text (i.e. highlight it all)
                    if (IsSelectAllOnEditEnabled)
                    {
                        Select(0, Text.Length);

                        //Scroll to the left
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            // Deferred to Background priority so it runs after selecting has
                            // scrolled toward the end; for text wider than the box the start is
                            // shown again.
                            ScrollToHorizontalOffset(0);
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }

                    RaiseEvent(new RoutedEventArgs(TextEditingStartEvent, this));
                }
                else if (setToEditMode == false && IsInEditMode == true)
                {
                    // Cleared before UpdateTextBinding so Text rebinds to TextLabel.
                    IsInEditMode = false;

                    UpdateTextBinding();

                    // Drops the select-all highlight in the idle look.
                    Select(0, 0);
                }
            }
            else
            {
                // Same transitions as above, and UpdateColors keeps the normal look.
                if (setToEditMode == true && IsReadOnly == false && IsInEditMode == false)
                {
                    IsInEditMode = true;

                    if (IsValueModeEnabled)
                    {
                        OriginalText = TextLabel;
                    }
                    else
                    {
                        OriginalText = Text;
                    }

                    UpdateTextBinding();

                    UpdateLayout();

                    //Select all the text (i.e. highlight it all)
                    if (IsSelectAllOnEditEnabled)
                    {
                        Select(0, Text.Length);

                        //Scroll to the left
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            ScrollToHorizontalOffset(0);
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }

                    RaiseEvent(new RoutedEventArgs(TextEditingStartEvent, this));
                }
                else if (setToEditMode == false && IsInEditMode == true)
                {
                    IsInEditMode = false;

                    UpdateTextBinding();

                    Select(0, 0);
                }
            }

            // Runs on every call, even when no transition happened, so the brushes and
            // IsEditModeEnabled are always re-applied.
            UpdateColors();
        }

        /// <summary>
        /// Update text box colors based on if we are in edit mode or not
        /// </summary>
        public void UpdateColors()
        {
            // The edit brushes need both flags; for example IsInEditMode true with
            // IsEditModeEnabled false still shows the normal brushes.
            if (IsInEditMode && IsEditModeEnabled)
            {
                Background = BackgroundEdit;
                Foreground = ForegroundEdit;
            }
            else
            {
                Background = BackgroundNormal;
                Foreground = ForegroundNormal;
            }
        }
        /// <summary>
        /// Generate a binding between the supplied property and the Text property of this EditModeTextInput.
        /// </summary>
        /// <param name="property">The property to bind this EditModeTextInput's text to.</param>
        private void BindText(string property)
        {
            // clear existing binding if present
            BindingOperations.ClearBinding(this, TextProperty);

            // create new binding
            Binding binding = new Binding();
            // The source is this control, so the path names one of its own properties, Value or
            // TextLabel, and TwoWay writes edits back to it.
            binding.Source = this;
            binding.Path = new System.Windows.PropertyPath(property);
            binding.Mode = BindingMode.TwoWay;

            // set new binding
            SetBinding(TextProperty, binding);
        }

        /// <summary>
        /// When the value property has changed, this will update the binding accordingly.
        /// </summary>
        public void UpdateTextBinding()
        {
            // Outside value mode neither branch binds, so Text keeps its own value or any binding
            // set elsewhere.
            if (IsInEditMode)
            {
                if (IsValueModeEnabled)
                {
                    // bind to value property
                    BindText("Value");
                }

            }
            else
            {
                if (IsValueModeEnabled)
                {
                    // bind to labelTextProperty
                    BindText("TextLabel");

                }
            }
        }
    }
}
