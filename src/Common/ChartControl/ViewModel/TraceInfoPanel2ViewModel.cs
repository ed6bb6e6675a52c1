/*
 * Supplies formatted scale and offset text and a visibility for a trace info panel. SetScale and
 * SetOffset turn raw numbers and units into text through FormatUtilities, and the setters raise
 * change notifications so bound views update.
 */
using System.Windows;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel
{
    public class TraceInfoPanel2ViewModel : ViewModelBase
    {
        private string scaleText;
        private string offsetText;
        private Visibility panelVisibility;

        public string ScaleText
        {
            get { return scaleText; }
            set { scaleText = value; RaiseChanged(() => ScaleText); }
        }

        public string OffsetText
        {
            get { return offsetText; }
            set { offsetText = value; RaiseChanged(() => OffsetText); }
        }

        public Visibility PanelVisibility
        {
            get { return panelVisibility; }
            set { panelVisibility = value; RaiseChanged(() => PanelVisibility); }
        }

        public TraceInfoPanel2ViewModel()
        {
            // Set through the property rather than the field, so a change notification is raised
            // at construction.
            PanelVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Scale and offset pass the same formatting arguments, so both texts come out in a
        /// matching style.
        /// </summary>
        public void SetScale(double scale, string unit)
        {            
            ScaleText = FormatUtilities.FormatNumber(scale, 3, false, unit, true,true);
        }

        public void SetOffset(double offset, string unit)
        {
            OffsetText = FormatUtilities.FormatNumber(offset, 3, false, unit, true,true);
        }
    }
}
