/*
 * Contract for the view model of a graph range settings dialog. It exposes editable min and max
 * ranges and decimal places for both axes, read-only outer limits, units and label texts, and a
 * trace picker. Each input field has paired visibility and enabled flags. Most disabled inputs
 * also have a tooltip text property. A view binds a field's value, shows it per its visible flag,
 * and greys it per its enabled flag while showing the matching DisabledToolTipText.
 */
using Keysight.BenchVue.Common.ChartControl.Model;
using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
using System.Collections.Generic;
using System.Configuration;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel
{
    public interface IGraphRangeSettings
    {
        string SharedChannelSettings { get; }
        #region Shared channel settings
        bool IsSharedChannelSettingsVisible { get; set; }

        bool IsSharedChannelSettingsChecked { get; set; }

        #endregion

        /// <summary>
        /// Settable range values; the get-only limits further down are separate bounds beside them.
        /// </summary>
        double XAxisRangeMin { get; set; }
        double XAxisRangeMax { get; set; }
        double YAxisRangeMin { get; set; }
        double YAxisRangeMax { get; set; }

        bool IsYaxisGranulationEnabled { get; }
        int DecimalPlacesX { get; set; }
        int DecimalPlacesY { get; set; }

        /// <summary>
        /// When true the horizontal range is shown as a time control, and the custom messages below
        /// apply to its min and max values.
        /// </summary>
        bool ShowHorizontalRangeAsTimeControl { get; }

        string HorizontalUnit { get; }
        string VerticalUnit { get; }

        string LabelSelectTraceText { get;  }
        string GraphSettingTitle { get; }
        string YAxisSettingsLabel { get; }
        string XAxisSettingsLabel { get; }

        string MinLabel { get; }
        string MaxLabel { get; }

        string DecimalPlacesLabel { get; }

        int MaxPrecisionForHorizontalAxis { get; }
        
        /// <summary>
        /// The list of traces shown in the dialog and the one picked from it.
        /// </summary>
        List<ChartObject> TracesCollectionForGraphSettingDlg { get; set;}
        ChartObject SelectedTraceInGraphSettingDlg { get; set; }

        /// <summary>
        /// Read-only outer bounds for the axis ranges.
        /// </summary>
        bool IsYAxisSameForAllTraces { get; }
        double YAxisMaxLimit { get; }
        double YAxisMinLimit { get; }

        double XAxisMaxLimit { get; }
        double XAxisMinLimit { get; }
        #region Field visibility
        bool IsHorizontalMinValueFieldVisible { get; set; }
        bool IsHorizontalMaxValueFieldVisible { get; set; }
        bool IsVerticalMinValueFieldVisible { get; set; }
        bool IsVerticalMaxValueFieldVisible { get; set; }
        bool IsHorizontalDecimalPlacesFieldVisible { get; set; }
        bool IsVerticalDecimalPlacesFieldVisible { get; set; }
        bool IsHorizontalMinValueFieldEnabled { get; set; }
        bool IsHorizontalMaxValueFieldEnabled { get; set; }
        bool IsHorizontalOffsetWeeksDaysEnabled { get; }

        string CustomMessageForTimeControlMinValue { get; set; }

        string CustomMessageForTimeControlMaxValue { get; set; }

        bool IsTracesSelectionCtrlVisible { get; set; }
        bool IsXAxisSettingsVisible { get; set; }
        #endregion

        #region Grey fields in Graph Setting Dlg based on chart object visibility
        /// <summary>
        /// Each enabled flag here has a matching DisabledToolTipText property below, shown when the
        /// field is greyed.
        /// </summary>
        bool IsXAxisSettingsEnabled { get; set; }
        bool IsYAxisSettingsEnabled { get; set; }
        bool IsVerticalMinValueFieldEnabled { get; set; }
        bool IsVerticalMaxValueFieldEnabled { get; set; }
        bool IsHorizontalDecimalPlacesFieldEnabled { get; set; }
        bool IsVerticalDecimalPlacesFieldEnabled { get; set; }

        string XAxisSettingsDisabledToolTipText { get; set; }
        string YAxisSettingsDisabledToolTipText { get; set; }

        string HorizontalMaxValueDisabledToolTipText { get; set; }
        string HorizontalMinValueDisabledToolTipText { get; set; }

        string VerticalMaxValueDisabledToolTipText { get; set; }
        string VerticalMinValueDisabledToolTipText { get; set; }

        string HorizontalDecimalPlacesDisabledToolTipText { get; set; }
        string VerticalDecimalPlacesDisabledToolTipText { get; set; }

        bool IsTracesSelectionCtrlEnabled { get; set; }
        bool IsSharedChannelSettingsEnabled { get; set; }

        string SharedChannelSettingsDisabledToolTipText { get; set; }

        string TracesSelectionDisabledToolTipText { get; set; }
        #endregion
    }
}
