using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;
using Point = System.Windows.Point;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Instance data export dialog on UI Thread
    /// </summary>
    public partial class GenericDataExportDlgView : BenchVueDialogWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GenericDataExportDlgView(AppExportContext oCxt, GenericExportDialogSettings oSettings = null, Dictionary<SequenceColumns, bool> columnsToExport = null)
        {
            InitializeComponent();
            PoppableContainer.SetErrorManagerAnchorTag(cmbColSeparater, "CmbColSeparatorErrorAnchorTag");

            this.ViewModel = new GenericExportDlgViewModel(oCxt, oSettings, columnsToExport);

            // The export runs from Closing rather than from a button handler, so any close with
            // DialogResult true starts it.
            this.Closing += DataExportScreenView_Closing;
        }

        public GenericExportDlgViewModel ViewModel
        {
            get { return (this.DataContext != null) ? this.DataContext as GenericExportDlgViewModel : null; }
            set { this.DataContext = value; }
        }

        private void DataExportScreenView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closes with DialogResult false or null, such as Escape, skip both the overwrite
            // check and the export.
            if (this.DialogResult == true)
            {
                //If the overwrite checkbox is shown, but it isn't checked, then Cancel closing the file
                if (this.ViewModel.OverWriteCheckBoxVisibility && !this.ViewModel.IsOverWriteCheckBoxChecked)
                {
                    // Keeps the dialog open, without exporting, while the overwrite checkbox is
                    // shown but not checked.
                    e.Cancel = true;
                    this.DialogResult = false;
                }
                else
                {
                    this.ViewModel.OKCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Walks the logical tree recursively, so one validation error in a nested control makes
        /// the whole object invalid.
        /// </summary>
        private bool IsValid(DependencyObject obj)
        {
            // The dependency object is valid if it has no errors and all
            // of its children (that are dependency objects) are error-free.
            return !Validation.GetHasError(obj) &&
            LogicalTreeHelper.GetChildren(obj).OfType<DependencyObject>().All(child => IsValid(child));
        }

        /// <summary>
        /// To display the file save dialog box.
        /// </summary>
        private void Path_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.PathClickCommand.Execute(null);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The tunnelling preview event catches F1 and Escape before the focused child control
            // can consume them, and setting Handled stops any further handling of the key.
            if (e.Key == Key.F1)
            {
                ViewModel.HandleHelpClickedCommand();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Setting DialogResult false means the Closing handler skips the export.
                this.DialogResult = false;
                this.Close();
                e.Handled = true;
            }
            else
            {
                base.OnPreviewKeyUp(e);
            }
        }
    }
}
