/*
 * Page-break layout element that occupies no rows or columns and exports no datasets. When it is
 * positioned through the base CompileLayoutPosition, its end position equals its start.
 */
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.FileExport
{
    public class PageBreakLayoutData : LayoutData
    {
        internal PageBreakLayoutData(DataManager oDataManager, PageBreakLayout oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
             : base(oDataManager, oElement, exportTargetType, owner)
        {
        }

        public override long RowSpan
        {
            get
            {
                return (0);
            }
        }

        public override long ColumnSpan
        {
            get
            {
                return (0);
            }
        }

        public override long ExportDataCount
        {
            get
            {
                return (0);
            }
        }
    }
}
