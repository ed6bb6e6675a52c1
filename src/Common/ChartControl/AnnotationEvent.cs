using System;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// When ClickToAddAnnotation is enabled in ChartView.
    /// Will fire this event once user clicks on a valid area.
    /// </summary>
    public class AnnotationInsertEventArgs : EventArgs
    {
        public ChartObject ChartObject { get; set; }
        /// <summary>
        /// Fixed at construction, while ChartObject can still be replaced by handlers.
        /// </summary>
        public double Time { get; private set; }

        public AnnotationInsertEventArgs(ChartObject chartObject, double time)
        {
            ChartObject = chartObject;
            Time = time;
        }

    }

    /// <summary>
    /// Used when Source is Chartview to Annotation(s) and (while in ClickToAdd mode)
    /// and user has clicked on an empty region and presents edit form and attempts to save annotation.
    /// Event should be used to Add Annotation to AnnotationCollection.
    /// </summary>
    public class AnnotationEventArgs : EventArgs
    {
        
        /// <summary>
        /// Public field set after construction. It stays false unless the sender sets it.
        /// </summary>
        public bool IsRemoveRequest = false;

        public Annotation Annotation { get; private set; }

        public AnnotationEventArgs(Annotation annotation)
        {         
            // The annotation reference is stored as given, so handlers see the same object.
            Annotation = annotation;
        }
    }
}
