using System;
using System.Threading;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager
{
    public partial class DataManager
    {
        /// <summary>
        /// Runs an "ExportData" request on its own task. The document's filter writes the file and
        /// reports progress on the export status channel under the document's plugin name; start,
        /// the outcome and any failure go out there too. "CancelExportDataCommand" cancels the token.
        /// </summary>
        internal void ExportData(BVDocument document, CancellationToken cancellationToken)
        {
            ExportFilter filter = null;
            try
            {
                BVExportStatusNotification.RaiseExportStatusNotification(document.PluginName, ExportActionEnum.exportStart);
                filter = ExportFilter.CreateExportFilter(this, document);
                filter.Export(cancellationToken);
                BVExportStatusNotification.RaiseExportStatusNotification(document.PluginName,
                    (cancellationToken.IsCancellationRequested || filter.ErrorOccurred) ? ExportActionEnum.exportCancelled : ExportActionEnum.exportCompleted);
            }
            catch (Exception ex)
            {
                BVExportStatusNotification.RaiseExportStatusNotification(document.PluginName, new BenchVueException(ex.Message, ex, -1));
            }
            finally
            {
                if (filter != null)
                    filter.Close();
            }
        }

        /// <summary>
        /// Writes the variables to a file of the given type: one document holding one variable
        /// layout with a column per variable, exported by that type's filter. Errors go back to
        /// the caller.
        /// </summary>
        internal void ExportVariables(FileExportTypeEnum exportType, string fullPath, BVVarArray varArray)
        {
            BVDocument document = new BVDocument("", fullPath, exportType, true);
            VariableLayout layout = new VariableLayout();
            foreach (VarHandle vh in varArray)
            {
                Data indep = GetDatasetFromHandle(vh.Dataset).GetVarFromHandle(vh).IndependentData;
                layout.AddVariable(vh, (indep != null) ? indep.Name : vh.Name, new string[] { vh.Name });
            }
            document.Add(layout);

            ExportFilter filter = ExportFilter.CreateExportFilter(this, document);
            if (filter == null)
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.INSUFFICIENT_EXPORT_INFO, "Tried to export data but don't have enough information.");
            try
            {
                filter.Export(CancellationToken.None);
            }
            finally
            {
                filter.Close();
            }
        }
    }
}
