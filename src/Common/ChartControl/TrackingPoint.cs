/*
 * Holds one tracked point's position, brush, visibility and Y axis type.
 */
using System.Windows.Media;
using Keysight.BenchVue.Common.ChartControl.Model;
using System.Windows;

namespace Keysight.BenchVue.Common.ChartControl
{
	public class TrackingPoint
	{
		public Point Point;
		public Brush Brush;
		public bool IsVisible;
        public YAxisType YAxisType;
	}
}
