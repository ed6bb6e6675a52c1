/*
 * Defines the common base for export filters and a factory that picks the concrete filter from a
 * document's export file type. CreateExportFilter builds an ExportDocumentData for the document
 * and passes it with the DataManager to the chosen subclass. For Excel it also reads an optional
 * row limit from a text file in the install root. Subclasses override Export to write data and
 * Close to finish. Progress, completion, errors and messages go through the
 * RaiseExportStatusNotification overloads, which use the local ExportStatusEvent when it has
 * subscribers and otherwise forward to BVExportStatusNotification keyed by the document's plugin
 * name.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManager.FileExport;
using Keysight.BenchVue.DataManagerShared;
using System;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// 
    /// Common class for all the filters that BenchVue uses.
    /// 
    /// The filters should accept a datamanager class and an export document as parameters for construction
    /// 
    /// </summary>
    public abstract class ExportFilter
    {
        #region Private Data
        /// <summary>
        /// Only the string constructor sets this; the parameterless one leaves it null.
        /// </summary>
        private string path;
        #endregion

        public abstract void Close();
        
        /// <summary>
        /// Starts false; this class only stores it through ErrorOccurred and never sets it itself.
        /// </summary>
        bool _ErrorOccurred = false;

        #region Constructors
        public ExportFilter(string p)
        {
            path = p;
        }

        public ExportFilter()
        {

        }
        #endregion

        /// <summary>
        /// When this has at least one subscriber, every RaiseExportStatusNotification overload
        /// raises it instead of calling BVExportStatusNotification.
        /// </summary>
        public event EventHandler<ExportNotificationArg> ExportStatusEvent;
		/// <summary>
		///  Use this method to export specific data in the dataset.
		/// </summary>
		/// <param name="name"> Name of the export result. Not to be confused with the user-facing property. </param>
		/// <param name="data"> Source of data. </param>
        public virtual void Export(string name, BVMultidimensionalDataReadOnly data)
        {
        }
		/// <summary>
		///  Use this method to export document-wide parameter and resources.
		/// </summary>
		/// <param name="dataset"> Source dataset to be exported from. </param>
        public void ExportDatasetMetadata(Dataset dataset)
        {
        }
        /// <summary>
        /// The base version does nothing, so a subclass that does not override it exports nothing
        /// through this entry point.
        /// </summary>
        public virtual void Export(System.Threading.CancellationToken oCancellationToken)
        {
		}
        public bool ErrorOccurred
        {
            get { return _ErrorOccurred; }
            set { _ErrorOccurred = value; }
        }
        /// <summary>
        /// Builds the filter for the document's export type, each with its own ExportDocumentData.
        /// Any other type returns null.
        /// </summary>
        static public ExportFilter CreateExportFilter(DataManager oDataManager, BVDocument oDocFormat)
        {
            ExportFilter filter = null;
            switch (oDocFormat.ExportFileType)
            {
                case FileExportTypeEnum.Excel:
                    {
                        ExportDocumentData dEmptySheet = new ExportDocumentData(oDataManager, oDocFormat, oDocFormat.ExportFileType);
                        // Stays 0 when the settings file is missing, empty or unreadable; an empty
                        // file makes ReadLine return null, which Convert.ToInt64 turns into 0.
                        long nMaxRowsPerFile = 0;
                        string sPath = System.IO.Path.Combine(Constant.BenchVueInstallRootDirectory, "SplitExcelFile.txt");
                        if (System.IO.File.Exists(sPath))
                        {
                            try
                            {
                                // Only the first line is read and parsed as a whole number, so a
                                // first line of "50000" gives 50000; any exception, such as a
                                // non-numeric line or an IO failure, is swallowed and leaves the
                                // value at 0.
                                using (System.IO.StreamReader sr = new System.IO.StreamReader(sPath))
                                    nMaxRowsPerFile = Convert.ToInt64(sr.ReadLine());
                            }
                            catch
                            { }
                            // Both branches build the same filter type; only the row limit
                            // differs, depending on whether the file existed and parsed.
                            filter = new SplitExcelExportFilter(oDataManager, dEmptySheet, nMaxRowsPerFile);
                        }
                        else
                            filter = new SplitExcelExportFilter(oDataManager, dEmptySheet, nMaxRowsPerFile);
                    } break;
                case FileExportTypeEnum.CSV:
                    {
                        ExportDocumentData dEmptySheet = new ExportDocumentData(oDataManager, oDocFormat, oDocFormat.ExportFileType);
                        filter = new CSVExportFilter(oDataManager, dEmptySheet);
                    } break;
                case FileExportTypeEnum.Word:
                    {
                        ExportDocumentData dEmptySheet = new ExportDocumentData(oDataManager, oDocFormat, oDocFormat.ExportFileType);
                        filter = new WordExportFilter(oDataManager, dEmptySheet);
                    } break;
                case FileExportTypeEnum.Matlab:
                    {
                        ExportDocumentData dEmptySheet = new ExportDocumentData(oDataManager, oDocFormat, oDocFormat.ExportFileType);
                        filter = new MatlabExportFilter(oDataManager, dEmptySheet);
                    } break;
                case FileExportTypeEnum.IVI:
                    {
                        ExportDocumentData dEmptySheet = new ExportDocumentData(oDataManager, oDocFormat, oDocFormat.ExportFileType);
                        filter = new IviFileExport(oDataManager, dEmptySheet);
                    } break;
                // Types without a case leave filter null, so callers must check the result before
                // use.
                default:
                    break;
            }
            return filter;
        }
        /// <summary>
        /// Each overload follows the same rule: subscribers to ExportStatusEvent get only the file
        /// name part of ExportFilePath, while the fallback call gets the plugin name and the
        /// subExport values, which the event path ignores.
        /// </summary>
        public void RaiseExportStatusNotification(BVDocument document, ExportActionEnum action, bool subExport = false, string subExportFileName = "")
        {
            if (ExportStatusEvent != null)
                ExportStatusEvent(this, new ExportNotificationArg(System.IO.Path.GetFileName(document.ExportFilePath), action));
            else
                BVExportStatusNotification.RaiseExportStatusNotification(document.PluginName, action, subExport, subExportFileName);
            
        }

        public void RaiseExportStatusNotification(BVDocument document, int percentageComplete, bool subExport = false, string subExportFileName = "")
        {
            if (ExportStatusEvent != null)
                ExportStatusEvent(this, new ExportNotificationArg(System.IO.Path.GetFileName(document.ExportFilePath), percentageComplete));
            else
                BVExportStatusNotification.RaiseExportStatusNotification(document.PluginName, percentageComplete, subExport, subExportFileName);
        }

        public void RaiseExportStatusNotification(BVDocument document, DataManagerException exp, bool subExport = false, string subExportFileName = "")
        {
            if (ExportStatusEvent != null)
                ExportStatusEvent(this, new ExportNotificationArg(System.IO.Path.GetFileName(document.ExportFilePath), exp));
            else
            {
                BenchVueException bvException = null;
                // Two known error numbers map to fixed BenchVue codes, -10003 for
                // msOfficeLicenseExpired and -7002 for diskFullError, and carry only the message
                // and stack trace; any other error is wrapped whole with code -1.
                if (exp.ErrorNumber == DataManagerException.ErrorNumberEnum.msOfficeLicenseExpired)
                    bvException = new BenchVueException(-10003, exp.Message, exp.StackTrace);
                else if (exp.ErrorNumber == DataManagerException.ErrorNumberEnum.diskFullError)
                    bvException = new BenchVueException(-7002, exp.Message, exp.StackTrace);
                else
                    bvException = new BenchVueException(exp.Message, exp, -1);
                BVExportStatusNotification.RaiseExportStatusNotification(document.PluginName, bvException, subExport, subExportFileName);
            }
        }

        /// <summary>
        /// Used for free-text status; on the event path it arrives as an exporting status with 0
        /// percent.
        /// </summary>
        public void RaiseExportStatusNotification(BVDocument document, string message  , bool subExport = false, string subExportFileName = "")
        {
            if (ExportStatusEvent != null)
                ExportStatusEvent(this, new ExportNotificationArg(System.IO.Path.GetFileName(document.ExportFilePath), message));
            else
                BVExportStatusNotification.RaiseExportStatusNotification(document.PluginName, message, subExport, subExportFileName);
        }


    }
}
