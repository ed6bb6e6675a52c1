namespace Keysight.BenchVue.Common.UI.Controls.GenericExport.MidasExport
{
    using System.Windows.Controls;
    using System.Windows;

    /// <summary>
    /// Interaction logic for MidasExportView.xaml
    /// </summary>
    public partial class MidasExportView : BenchVueDialogWindow
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MidasExportView"/> class.
        /// </summary>
        public MidasExportView()
        {
            this.InitializeComponent();

            // Assigning the view model sets DataContext, so every XAML binding resolves against
            // it. The ViewModel getter returns null once DataContext holds any other type.
            this.ViewModel = new MidasExportViewModel();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The view model.</value>
        public MidasExportViewModel ViewModel { get => this.DataContext as MidasExportViewModel; set => this.DataContext = value; }
        #endregion
    }
}
