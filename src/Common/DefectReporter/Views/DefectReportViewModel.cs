/*
 * Supplies bindable text and a help command to the defect report window. The watermark text is
 * read from the shared defect reporter string resources on every get, and HelpClicked opens the
 * "Send Defect Report" help page.
 */
using System;

namespace Keysight.BenchVue.Common.DefectReporter.Views
{
  using Keysight.BenchVue.Common.DefectReporter.Resources;
    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.BenchVue.Common.UI;


    using System.Windows.Input;

    /// <summary>
    /// Container for strings that can be customized for applications 
    /// embedding the <see cref="Keysight.BenchVue.Common.DefectReporter.Views.IncidentReportWindow"/>
    /// control.
    /// </summary>
    public class DefectReportViewModel : ViewModelBase
    {
        ICommand _HelpClicked;

        public DefectReportViewModel()
        {
        }

        public String LBL_GENERALAPPWATERMARKCOMMENTS
        {
            get
            {
                return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_UserCommentsWatermark");
            }
        }

        public ICommand HelpClicked
        {
            get
            {
                // The command is created once and then reused; its parameter is ignored.
                if(_HelpClicked == null)
                {
                    _HelpClicked = new RelayCommand(param => this.HandleHelpClickedCommand());
                }

                return _HelpClicked;
            }
        }

        public void HandleHelpClickedCommand()
        {
            // The space in the page name is percent-encoded as "%20" because the path is given in
            // URL form.
            HelpFileExtractor.ShowHelpFile("/Send%20Defect%20Report.htm", false, "Shell");
        }

    }
}
