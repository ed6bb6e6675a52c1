/*
 * Keeps the point markers of one view in a list and gives each new marker an integer ID from a
 * running counter that starts at 1. Four AddPointMarker overloads build a PointMarker, append it
 * and advance the counter; two return the marker and two return its ID. Lookup and removal go by
 * ID. After markers are loaded, ResetPointMarkerIDCounter must run so that new IDs start above the
 * loaded ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Used to collect the point markers within one view.
    /// </summary>
    [Serializable()]
    public class PointMarkerCollection
    {
        #region properties

        public List<PointMarker> PointMarkers { get; private set; }
        /// <summary>
        /// ID the next added marker receives; each add increments it, and RemovePointMarker leaves
        /// it unchanged.
        /// </summary>
        private int PointMarkerIDCounter = 1;
        public int MaxPointMarkerCount { get; set; }

        #endregion

        public PointMarkerCollection()
        {
            PointMarkers = new List<PointMarker>();
            PointMarkerIDCounter = 1;
            MaxPointMarkerCount = 200;
        }

        /// <summary>
        /// Adds a point maker into the list in this collection.
        /// </summary>
        /// <param name="time"></param>
        /// <returns>newly created point marker</returns>
        public PointMarker AddPointMarker(double time, double YValue, string label, enumPointMarkerMode Mode)
        {
            PointMarker pm = new PointMarker(PointMarkerIDCounter, time, YValue, label, Mode);
            PointMarkers.Add(pm);
            PointMarkerIDCounter++;
            return pm;
        }

        /// <summary>
        /// Returns the ID given to the new marker instead of the marker itself.
        /// </summary>
        public int AddPointMarker(double time, double YValue, enumPointMarkerMode Mode)
        {
            PointMarkers.Add(new PointMarker(PointMarkerIDCounter, time, YValue, Mode));
            // Post-increment returns the ID just used, then advances the counter: with the counter
            // at 3, the marker gets ID 3, the method returns 3, and the counter becomes 4.
            return PointMarkerIDCounter++;
        }

        public PointMarker AddPointMarker(double time, double YValue, string label, ChartObject chartObject, enumPointMarkerMode Mode)
        {
            PointMarker pm = new PointMarker(PointMarkerIDCounter, time, YValue, label, chartObject, Mode);
            PointMarkers.Add(pm);
            PointMarkerIDCounter++;
            return pm;
        }

        public int AddPointMarker(double time, double YValue, ChartObject chartObject, enumPointMarkerMode Mode)
        {
            PointMarkers.Add(new PointMarker(PointMarkerIDCounter, time, YValue, chartObject, Mode));
            return PointMarkerIDCounter++;
        }

        /// <summary>
        /// Used after point markers are loaded from file
        /// </summary>
        public void ResetPointMarkerIDCounter()
        {
            // Sets the counter one past the highest ID present: loaded IDs 2, 7 and 4 give 8, so
            // new markers cannot repeat a loaded ID; an empty list restarts at 1.
            PointMarkerIDCounter = PointMarkers.Count > 0 ? PointMarkers.Max(p => p.ID) + 1 : 1;
        }

        /// <summary>
        /// Removes the point marker with the given ID.
        /// </summary>
        /// <param name="pointMarkerId"></param>
        internal void RemovePointMarker(int pointMarkerId)
        {
            // Only the first marker with the ID is removed, and an unknown ID changes nothing.
            foreach (var pointMarker in PointMarkers)
            {
                if (pointMarker.ID == pointMarkerId)
                {
                    PointMarkers.Remove(pointMarker);
                    // The break must come right after Remove, because continuing a foreach over a
                    // list that has just been modified throws InvalidOperationException.
                    break;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first marker with the ID, or null if there is none.
        /// </summary>
        public PointMarker GetPointMarker(int id)
        {
            foreach (var pointMarker in PointMarkers)
            {
                if (pointMarker.ID == id)
                {
                    return pointMarker;
                }
            }

            return null;
        }
    }
    /// <summary>
    /// Data of a point marker: its ID, position, label, mode, visibility and
    /// the trace it is placed on.
    /// </summary>
    [Serializable()]
    public class PointMarker 
    {
        public int ID { get; set; }
        public double XValue { get; set; }
        public double YValue { get; set; }

        public ChartObject Trace { get; set; }

        public string Label { get; set; }

        public enumPointMarkerMode PMMode { get; set; }

        public Visibility PMVisibility { get; set; }
        public Visibility LabelVisibility { get; set; }

        public PointMarker() { }
        public PointMarker(int id, double xValue, double yValue, string label, enumPointMarkerMode Mode)
        {
            ID = id;
            // An empty label leaves Label null; Count() here counts the string's characters.
            if (label.Count() > 0) 
                Label = label;
            XValue = xValue;
            YValue = yValue;
            PMMode = Mode;
            Trace = null;
            PMVisibility = Visibility.Visible;
        }
        public PointMarker(int id, double xValue, double yValue, enumPointMarkerMode Mode)
        {
            ID = id;
            XValue = xValue;
            YValue = yValue;
            PMMode = Mode;
            Trace = null;
            PMVisibility = Visibility.Visible;
        }
        /// <summary>
        /// Unlike the overload without a trace, this one stores the label even when it is empty.
        /// </summary>
        public PointMarker(int id, double xValue, double yValue, string label, ChartObject related, enumPointMarkerMode Mode)
        {
            ID = id;
            Label = label;
            XValue = xValue;
            YValue = yValue;
            PMMode = Mode;
            Trace = related;
            PMVisibility = Visibility.Visible;
            LabelVisibility = Visibility.Visible;
        }
        public PointMarker(int id, double xValue, double yValue, ChartObject related, enumPointMarkerMode Mode)
        {
            ID = id;
            XValue = xValue;
            YValue = yValue;
            PMMode = Mode;
            Trace = related;
            PMVisibility = Visibility.Visible;
            LabelVisibility = Visibility.Visible;
        }
    }
}
