/*
 * A paging bar view whose read-only properties return localized tooltip strings from CommonStrings
 * for first, last, next and previous capture, disabled paging and the selected step. None of the
 * properties raises change notification.
 */
using Keysight.BenchVue.Common.Resources;
using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for NonSeqPagingBarSubView.xaml
    /// </summary>
    public partial class NonSeqPagingBarSubView : UserControl
    {
        #region Properties
        /// <summary>
        /// Each getter reads the resource on every call instead of caching it.
        /// </summary>
        public string ToolTip_FirstCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.TT_FirstCapture; }
        }
        public string ToolTip_LastCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.TT_LastCapture; }
        }
        public string ToolTip_NextCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.ToolTip_NextCapture; }
        }
        public string ToolTip_PreviousCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.ToolTip_PreviousCapture; }
        }

        public string ToolTip_PagingDisabled
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.ToolTip_PagingDisabled; }
        }

        /// <summary>
        /// This property breaks the ToolTip_ naming pattern of the others, so bindings must use
        /// SelectedStepToolTip as written.
        /// </summary>
        public string SelectedStepToolTip
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.ToolTip_SelectedStep; }
        }
        #endregion

        public NonSeqPagingBarSubView()
        {
            // Only the XAML layout is loaded; no data context is set here, so any binding to these
            // properties needs a source that points at this control.
            this.InitializeComponent();
            
        }
    }
}
