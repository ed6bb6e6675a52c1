/*
 * Represents an image in an export layout tree. It reserves no rows or columns and adds no export
 * data, so a vertical parent group still counts it as one row; Dispose only defers to the base
 * class.
 */
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.FileExport
{
    /// <summary>
    /// Holds an images layout information
    /// </summary>
    public class ImageLayoutData : LayoutData
    {
        internal ImageLayoutData(DataManager oDataManager, ImageLayout oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
            : base(oDataManager, oElement, exportTargetType, owner)
        {

        }

        public override long RowSpan { get { return 0; } }
        public override long ColumnSpan { get { return 0; } }

        public override long ExportDataCount { get { return 0; } }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
