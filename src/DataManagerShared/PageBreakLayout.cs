/*
 * Layout element with an empty label; the public constructor passes CSV, Excel, Matlab and IVI to
 * MaskTheExportTarget.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class PageBreakLayout : LayoutElement
    {
        public PageBreakLayout() : base("")
        {
            MaskTheExportTarget(FileExportTypeEnum.CSV);
            MaskTheExportTarget(FileExportTypeEnum.Excel);
            MaskTheExportTarget(FileExportTypeEnum.Matlab);
            MaskTheExportTarget(FileExportTypeEnum.IVI);
        }

        protected PageBreakLayout(ArgMap oKfmap) : base(oKfmap)
        {
        }

    }
}
