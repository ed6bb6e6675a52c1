/*
 * Holds one trace's plotted data in several forms: a point list, long X and Y lists and three
 * constant-sample-period point sets, of which only the point list and X list are created by the
 * constructor. ThreadSafeDataPoints copies points in or out under a private lock, while direct use
 * of DataPoints takes no lock.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Keysight.BenchVue.Common.ChartControl.Model;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartObjectData
    {
        public List<Point> DataPoints;
        public List<long> XLongValues;
        public List<long> YLongValues;
        public DoubleDataConstantSamplePeriodPoints DoubleDataConstantSamplePeriodPoints;
        public UShortDataConstantSamplePeriodPoints UShortDataConstantSamplePeriodPoints;
        public ShortDataConstantSamplePeriodPoints ShortDataConstantSamplePeriodPoints;

        private object lockObject = new object();

        public ChartObjectData()
        {
            DataPoints = new List<Point>();
            XLongValues = new List<long>();
        }

        public List<Point> ThreadSafeDataPoints
        {
            get
            {
                // Each read builds a new list, so the caller can enumerate it while another thread
                // assigns new data.
                List<Point> safeData = new List<Point>();

                lock (this.lockObject)
                {
                    CopyTo(ref safeData);
                }

                return safeData;
            }
            set
            {
				lock (this.lockObject)
                {
					CopyFrom(ref value);
                }
			}
        }

        private void CopyTo(ref List<Point> data)
        {
            Point temp = new Point();

            for (int i = 0; i < DataPoints.Count; i++)
            {
                temp = this.DataPoints[i];
                data.Add(new Point(temp.X, temp.Y));
            }
        }

        private void CopyFrom(ref List<Point> data)
        {
            Point temp = new Point();

            // The existing points are cleared and then refilled, so assignment replaces content; a
            // null value throws after the clear.
            DataPoints.Clear();
            for (int i = 0; i < data.Count; i++)
            {
                temp = data[i];
                DataPoints.Add(new Point(temp.X, temp.Y));
            }
        }
    }
}
