/*
 * Modal dialog whose title and message come from the defect reporter string resources under the
 * keys STR_EmailFailDialogTitle and STR_EmailFailDialogMessage. ShowMessageBox builds one, sets
 * its owner window, shows it and returns the dialog result.
 */
namespace Keysight.BenchVue.Common.DefectReporter.Views
{
    using Keysight.BenchVue.Common.DefectReporter.Resources;
    using Keysight.BenchVue.Common.UI.Controls;

    using System.Windows;
 

    /// <summary>
    /// Interaction logic for ExploreLogsMessageBox.xaml
    /// </summary>
    public partial class ExploreLogsMessageBox : BenchVueDialogWindow
    {
        #region DependencyProperty


        /// <summary>
        /// Identifies the MessageString dependency property.
        /// </summary>
        public static readonly DependencyProperty MessageStringProperty =
            DependencyProperty.Register("MessageString", typeof(string), typeof(ExploreLogsMessageBox), new UIPropertyMetadata(""));

        /// <summary>
        ///  MessageStringProperty specifies the message string.
        /// </summary>
        public string MessageString
        {
            get
            {
                return (string)this.GetValue(MessageStringProperty);
            }

            set
            {
                // Stored through the dependency property so XAML bindings see changes; the
                // registered default is an empty string.
                this.SetValue(MessageStringProperty, value);
            }
        }
       #endregion

        public ExploreLogsMessageBox()
        {
            this.InitializeComponent();

            // Assigned after InitializeComponent, so it replaces any title set while the XAML
            // loads.
            this.DialogTitle = DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_EmailFailDialogTitle");

        }

        /// <summary>
        /// Shows the message box.
        /// </summary>
        /// <param name="owner"> The owner<see cref="Window"/>.</param>
        /// <returns> The <see cref="bool"/>.</returns>
        public static bool ShowMessageBox(Window owner)
        {
            // Setting Owner keeps the dialog tied to the calling window.
            var exploreLogsBox = new ExploreLogsMessageBox()
                                     {
                                         MessageString = DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_EmailFailDialogMessage"), 
                                         Owner = owner
                                     };
            // ShowDialog blocks until the dialog closes, and its result is returned as a bool.
            return (bool)exploreLogsBox.ShowDialog();
        }
    }
}
