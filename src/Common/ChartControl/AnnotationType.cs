namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Annotation category IDs the chart inserts with.
    /// </summary>
    public static class AnnotationType
    {
        /// <summary>
        /// The first category of a collection (AnnotationCollection.AddNoneCategory).
        /// </summary>
        public const int Callout = 0;
    }
}
