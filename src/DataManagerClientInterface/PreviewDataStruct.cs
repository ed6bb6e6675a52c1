using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    /// <summary>
    /// preview of a data set: image, data and trace info
    /// </summary>
    public struct PreviewDataStruct
    {
        /// <summary>
        /// Assigning the struct copies all three fields together.
        /// </summary>
        public ImagePreview image;
        public DataPreview data;
        public TracePreviewInfo previewInfo;
    }

    /// <summary>
    /// result of rectifying data sets
    /// </summary>
    public enum RectifyStatus
    {
        /// <summary>
        /// RectifiedSuccessfully is zero, so a default-initialised result reads as success.
        /// </summary>
        RectifiedSuccessfully,
        NoFaultyDataSetFound,
        Failed,
        NoDataSetExist
    }
}
