namespace Keysight.BenchVue.Common.DefectReporter.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for InternalExceptionView.xaml
    /// </summary>
    public partial class InternalExceptionView : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalExceptionView"/> class.
        /// Constructor for InternalExceptionView
        /// </summary>
        public InternalExceptionView()
        {

        }
    }
}
