/*
 * Three plain holders: event data for the mouse cursor over a trace, with the point, its label and
 * its formatted X and Y strings; event data for a marker type's visibility change; and the WPF
 * elements making up a point tooltip, namely a grid, three text blocks and a circle.
 */
using System;
namespace Keysight.BenchVue.Common.ChartControl
{
    public class MouseCursorTraceValueChangedEventArgs : EventArgs
    {
        public bool IsMouseOverTrace;
        public ChartObject ChartObject;
        public System.Windows.Point DataPoint;
        public string Label;
        public string YValueString;
        public string XValueString;
    }
    public class MarkerVisibilityChangedEventArgs : EventArgs
    {
        public MarkerType eMarkerType;
        public bool bShowMarker;

        public MarkerVisibilityChangedEventArgs(MarkerType EMarkerType, bool BShowMarker)
        {
            eMarkerType = EMarkerType;
            bShowMarker = BShowMarker;
        }
    }
    public class PointToolTip
    {
        public System.Windows.Controls.Grid ContainerGrid;
        public System.Windows.Controls.TextBlock LabelTextBlock;
        public System.Windows.Controls.TextBlock YTextBlock;
        public System.Windows.Controls.TextBlock XTextBlock;
        public System.Windows.Shapes.Ellipse Circle;
    }
}
