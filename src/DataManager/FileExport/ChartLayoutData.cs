/*
 * Represents a chart in an export layout tree; it reserves no rows or columns and adds no export
 * data, so a vertical parent group counts it as one row.
 */
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.FileExport
{
    /// <summary>
    /// This class holds a chart's layout data
    /// </summary>
    public class ChartLayoutData : LayoutData
    {
        internal ChartLayoutData(DataManager oDataManager, ChartLayout oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
            : base(oDataManager, oElement, exportTargetType, owner)
        {

        }
        public override long RowSpan { get { return 0; } }
        public override long ColumnSpan { get { return 0; } }

        public override long ExportDataCount { get { return 0; } }
    }
}
