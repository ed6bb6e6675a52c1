using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;
using System.Windows;
using System.ComponentModel;


namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for GenericScreenExportDlgView.xaml
    /// </summary>
    public partial class GenericScreenExportDlgView : BenchVueDialogWindow
    {
        /// <summary>
        /// Gets or sets the max test name length
        /// </summary>
        public int MaxTestNameLength
        {
            // Both the key check and the paste check use this as the ceiling on FullFileName
            // length; it defaults to 259.
            get { return (int)GetValue(MaxTestNameLengthProperty); }
            set { SetValue(MaxTestNameLengthProperty, value); }
        }

        /// <summary>
        /// Identifies the MaxTestNameLength dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxTestNameLengthProperty = DependencyProperty.Register("MaxTestNameLength", typeof(int),
                                                            typeof(GenericScreenExportDlgView), new UIPropertyMetadata(259));

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericScreenExportDlgView"/> class.
        /// </summary>
        /// <param name="oCxt">Data export context.</param>
        /// <param name="oSettings">The settings to use in the loading dialog box</param>
        public GenericScreenExportDlgView(AppExportContext oCxt, GenericExportDialogSettings oSettings = null)
        {
            // Must run before the pasting handler is attached, since TestNameInput is created
            // here.
            InitializeComponent();

            // Bind the view model
            ViewModel = new GenericExportDlgViewModel(oCxt, oSettings, null);
            Closing += DataExportScreenView_Closing;
            // Pasting does not raise PreviewTextInput, so without this separate handler pasted
            // text would skip the character filter.
            DataObject.AddPastingHandler(TestNameInput, PasteHandler);
        }
        /// <summary>
        /// Comma and period are refused in both typed and pasted text, on top of the general
        /// file-name checks.
        /// </summary>
        private char[] _AdditionalBadChars = new[] { ',', '.' };

        #region Properties
        /// <summary>
        /// Gets or sets the data context 
        /// </summary>
        public GenericExportDlgViewModel ViewModel
        {
            get
            {
                // Returns null when DataContext is unset or holds another type.
                if (DataContext != null)
                    return DataContext as GenericExportDlgViewModel;
                return null;
            }
            set { DataContext = value; }
        }
        #endregion

        #region Private Methods

        #region Event Handlers

        /// <summary>
        /// Handles data export screen closing
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Cancel event</param>
        private void DataExportScreenView_Closing(object sender, CancelEventArgs e)
        {
            // Only a close with DialogResult true is checked here; any other close never runs
            // OKCommand.
            if (this.DialogResult == true)
            {
                // While the overwrite box is shown but unticked, the close is refused and the
                // result is reset to false, so OKCommand does not run.
                if (this.ViewModel.OverWriteCheckBoxVisibility && !this.ViewModel.IsOverWriteCheckBoxChecked)
                {
                    e.Cancel = true;
                    this.DialogResult = false;
                }
                else
                    this.ViewModel.OKCommand.Execute(null);

            }

        }

        /// <summary>
        /// Method to be called to check if the save button should be enabled or not
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool IsValid(DependencyObject obj)
        {
            // The dependency object is valid if it has no errors and all of
            // its children (that are dependency objects) are error-free.
            return !Validation.GetHasError(obj) &&
            LogicalTreeHelper.GetChildren(obj)
            .OfType<DependencyObject>()
            .All(child => IsValid(child));
        }

        /// <summary>
        /// This casts DataContext directly, so unlike the ViewModel property it throws if
        /// DataContext is not a GenericExportDlgViewModel.
        /// </summary>
        private void Path_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((GenericExportDlgViewModel)this.DataContext).PathClickCommand.Execute(null);
        }

        /// <summary>
        /// Handles the Preview KeyDown event of the Dialog Box.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void BenchVueDialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                ViewModel.HandleHelpClickedCommand();
            }
        }
        /// <summary>
        /// Handles the preview keydown 
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">The Key event</param>
        private void TestNameInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Allow the text length to go over the visible screen as long as it stays within the allowable
            // properly size.
            if (ViewModel.FullFileName.Length + 1 > MaxTestNameLength && e.Key != Key.Back && e.Key != Key.Delete)
            {
                // Once one more character would pass the limit, every key except Backspace and
                // Delete is swallowed. Example: with a limit of 259 and a 259-character
                // FullFileName, 260 > 259 and the key is dropped; at 258 characters it passes.
                e.Handled = true;
                return;
            }
        }

        private void DisplayBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Null text passes through unchecked.
            if (e.Text != null)
            {
                if (!Utility.IsValidFilename(e.Text) || !Utility.IsValidFilename4Excel(e.Text) || e.Text.IndexOfAny(_AdditionalBadChars) >= 0)
                {
                    // Marking the event handled drops the typed text before it reaches the box.
                    e.Handled = true;
                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// Method to handles the Mouse Left Button Down event of the AppendToDocPath control.
        /// This allows someone to click on the string and it will open the path in a file explorer.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Open the folder
            ((GenericExportDlgViewModel)this.DataContext).AppendToDocPathClickCommand.Execute(null);
        }

        /// <summary>
        /// Code to limit the charters the user can paste in.
        /// Pasting in a long string can locked the program up in an infinite loop.
        /// </summary>
        /// <param name="sender">The pasted </param>
        /// <param name="e">The <see cref="DataObjectPastingEventArgs"/> instance containing the event data.</param>
        public void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Date is passed using the OLE protocol.  Ole stores unicode strings.
            string stringData = e.DataObject.GetData(typeof(string)) as string;

            // Clipboard content with no text format, such as an image, gives null here, and the
            // paste is refused.
            if (stringData == null)
            {
                e.CancelCommand();
                return;
            }

            // Is the pasted string valid with the addition of Excel chart names. (i.e ! is not allowed).
            // We need both checks because Excel 365 preserves the original name while earlier revisions
            // substitute the ! out.
            char[] badchars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '%', '~' };
            // Unlike typed input, this uses an explicit character list in place of the general
            // file-name check, along with the Excel and comma/period checks. A paste containing
            // any bad character is refused whole; nothing is stripped out.
            if (stringData.IndexOfAny(badchars) >= 0 || !Utility.IsValidFilename4Excel(stringData) || stringData.IndexOfAny(_AdditionalBadChars) >= 0)
            {
                e.CancelCommand();
                return;
            }

            // Allow the text length to go over the visible screen as long as it stays within the allowable
            // properly size.
            if (ViewModel.FullFileName.Length + stringData.Length > MaxTestNameLength)
            {
                // The whole paste is refused rather than shortened. Example: with a limit of 259,
                // a 250-character FullFileName plus a 10-character paste gives 260, so nothing is
                // inserted.
                e.CancelCommand();
                return;
            }
        }
        #endregion
    }
}
