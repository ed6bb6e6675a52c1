/*
 * Writes an export document into one or more Excel workbooks through Excel COM automation,
 * starting a new workbook whenever the rows reach a per-file limit. Export compiles the layout
 * positions and walks every absolute row. For each row it asks GetDataAtRow for the cells from the
 * matching layout-element handler, buffers them under their row number within the current file,
 * and flushes the buffer to the sheet in blocks with WriteIntoExcel. At each file boundary it
 * flushes the buffer, SaveFile formats, charts, saves and releases the workbook, and SplitFile
 * opens a fresh workbook under a numbered name. Cells that reference namespaces, data logs, images
 * or byte arrays are written out as side files or nested exports and shown as hyperlinks. The
 * Excel objects, file counter, current row range and cancellation flag are shared fields, so
 * SaveFile must run before SplitFile, and both only from within Export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Threading;
using System.Drawing;
using System.Numerics;

namespace Keysight.BenchVue.DataManager
{
    using Keysight.BenchVue.Common.TypeSystem;
    using Keysight.BenchVue.Common.Resources;
    using Keysight.BenchVue.DataManagerShared;
    using Keysight.BenchVue.DataManager.FileExport;

    using Excel = Microsoft.Office.Interop.Excel;
    using TraceType = Keysight.BenchVue.DataManagerShared.TraceType;
    
    /// <summary>
    /// It exports documents into excel file.
    /// </summary>
    public class SplitExcelExportFilter : ExportFilter
    {

        #region Fields
        private Mutex _mutExcel = new Mutex(false, "ExcelMutex");
        private const string _splitPostFix = " Split-";
        /// <summary>
        /// Next number SplitFile tries for a split file name. It starts at 0 and only grows while a
        /// file with that name already exists, so a name written by an earlier split is stepped
        /// past.
        /// </summary>
        private int _splitFileNamePostFixCounter;
        /// <summary>
        /// One-based index of the workbook being written. (_fileCounter - 1) * _nExcelRowsLimit is
        /// the number of absolute rows held by earlier files; Export, FormatData and
        /// SerializeChartLayoutData subtract it to get rows within the current sheet.
        /// </summary>
        private int _fileCounter = 1;
        /// <summary>
        /// Rows per output file. Export replaces this default with 65536 when the Excel version is
        /// 11.0, or with the worksheet's own row count otherwise. It then lowers it to the
        /// configured limit when that limit is positive and smaller.
        /// </summary>
        private long _nExcelRowsLimit = 65536;
        /// <summary>
        /// Caller-supplied per-file row cap; zero or a negative value leaves the sheet's own row
        /// count in force.
        /// </summary>
        private long _nConfiguredExcelLimit;
        /// <summary>
        /// Root layout data whose layoutElement is the BVDocument being exported; Close disposes
        /// it.
        /// </summary>
        private ExportDocumentData _Data;
        /// <summary>
        /// Base name of the first output file without its extension. Export takes it once, and
        /// SplitFile reuses it for every split name.
        /// </summary>
        private string _fileName = "";
        /// <summary>
        /// Path of the workbook currently being written. Export sets it for the first file and
        /// SplitFile replaces it for each later one; SaveAs and every side file's directory are
        /// taken from it.
        /// </summary>
        private string _filePathWithExt = "";
        /// <summary>
        /// Default extension. Export changes it to .xlsx when the installed Excel version is 12.0
        /// or later, and nested workbook links use the same extension.
        /// </summary>
        private string _fileExtension = ".xls";
        private BVDocument _document;
        /// <summary>
        /// Column count taken from the sheet, or 256 for version 11.0.
        /// </summary>
        private long _nExcelColLimit;
        /// <summary>
        /// Absolute first data row of the current file. FormatData and SerializeChartLayoutData
        /// clamp element ranges to it before converting to sheet rows.
        /// </summary>
        private long _nCurrentFileFirstRow;
        /// <summary>
        /// Updated for every row Export reads, so at save time it holds the last absolute row
        /// written to the current file.
        /// </summary>
        private long _nCurrentFileLastRow;
        /// <summary>
        /// Save format for SaveAs. It is switched to the Open XML workbook format for version 12.0
        /// or later, matching the .xlsx extension.
        /// </summary>
        private Microsoft.Office.Interop.Excel.XlFileFormat _savingFormat = Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal;
        /// <summary>
        /// Excel application, workbook and first worksheet of the current file. Initialize creates
        /// them, SaveFile closes them, and the finally blocks release whatever an exception left
        /// open.
        /// </summary>
        private Excel.Application _xlsApplication;
        private Excel.Workbook _xlsWorkBook;
        private Excel.Worksheet _xlsWorkSheet;
        private DataManager _dataManager;
        /// <summary>
        /// Passed for optional COM parameters that are left to Excel's defaults.
        /// </summary>
        private object missingValue = Type.Missing;
        /// <summary>
        /// Set when cancellation is seen during row reading or formatting; SaveFile then skips
        /// SaveAs and any opening of the result.
        /// </summary>
        private bool _exportCancelled;
        /// <summary>
        /// Kept so nested exports started from cell references, and the formatting loops, observe
        /// the same cancellation as the main row loop.
        /// </summary>
        private CancellationToken _cancellationToken;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// It initialized and construct the SplitExcelExportFilter object.
        /// </summary>
        /// <param name="odataMnaager"></param>
        /// <param name="oData"></param>
        /// <param name="configuredExcelLimit"></param>
        public SplitExcelExportFilter(DataManager odataMnaager, ExportDocumentData oData, long configuredExcelLimit)
        {
            // Only stores the inputs; no Excel or file work happens until Export.
            _Data = oData;
            _dataManager = odataMnaager;
            _nConfiguredExcelLimit = configuredExcelLimit;
        }

        #endregion Constructors

        #region SummaryView CallBacks

        /// <summary>
        /// It exports the dataset object into file using the given document layout information.
        /// </summary>
        public override void Export(CancellationToken cancellationToken)
        {
            // Reads every row of the compiled layout, writes it to the current workbook in blocks,
            // and starts a new workbook each time _nExcelRowsLimit rows have been written.
            // nFromRow first holds the compile origin and is then reused for each row's number
            // within the current file.
            long nFromRow, nFormColumn;
            // Progress is reported in steps of 5 percent; nProgressValue is the next threshold to
            // reach.
            int nCounter = 5;
            int nProgressValue = 0;

            try
            {
                // Stored for nested exports, FormatData and SaveFile, which check it without
                // receiving it as a parameter.
                _cancellationToken = cancellationToken;
                // The root layout element must be a BVDocument; its export path and its overwrite
                // and open flags drive the whole export.
                _document = _Data.layoutElement as BVDocument;
                _filePathWithExt = _document.ExportFilePath;

                if (Utility.GetExcelVersion() >= 12.0)
                {
                    _fileExtension = ".xlsx";
                }

                // validate the file extension
                string strExt = System.IO.Path.GetExtension(_filePathWithExt);
                // A wrong extension is appended to, not replaced: with Excel 12.0 or later,
                // "data.csv" becomes "data.csv.xlsx", and the base name taken from it later is
                // "data.csv".
                if (string.IsNullOrEmpty(strExt))
                {   // Extension is missing, append .xls
                    _filePathWithExt = _document.ExportFilePath + _fileExtension;
                }
                else if (string.Compare(strExt, _fileExtension, true) != 0)
                {
                    //_filePathWithExt extension is not .xls, append .xls
                    _filePathWithExt = _document.ExportFilePath + _fileExtension;
                }

                // An existing file without permission to overwrite stops the export. This
                // exception reaches the catch below and is rethrown there, because it is not a
                // license message.
                if (System.IO.File.Exists(_filePathWithExt) && !_document.OverWriteExisting)
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.InvalidFileName, "Can not export data as file already exist");

                // Deleting the old file first leaves the final path free for SaveAs.
                if (System.IO.File.Exists(_filePathWithExt) && _document.OverWriteExisting)
                        System.IO.File.Delete(_filePathWithExt);

                // Captured once, so every split file name is built from the first file's name
                // rather than from a previous split name.
                _fileName = System.IO.Path.GetFileNameWithoutExtension(_filePathWithExt);

                // Initialize must run before the limits are read, because for versions other than
                // 11.0 they come from the new worksheet's Rows and Columns counts.
                Initialize();

                // Find Max Excel rows and column count
                if (Utility.GetExcelVersion() == 11.0)
                {
                    _nExcelRowsLimit = 65536;
                    _nExcelColLimit = 256;
                }
                else
                {
                    _nExcelRowsLimit = _xlsWorkSheet.Rows.CountLarge;
                    _nExcelColLimit = _xlsWorkSheet.Columns.CountLarge;
                }

                if (Utility.GetExcelVersion() >= 12.0)
                {
                    _savingFormat = Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook;
                }

                // Example: with a configured limit of 1000 against a larger sheet, each file holds
                // 1000 rows. A limit of 0, or one above the sheet's count, leaves the sheet's
                // count.
                if ((_nConfiguredExcelLimit > 0) && (_nConfiguredExcelLimit < _nExcelRowsLimit))
                    _nExcelRowsLimit = _nConfiguredExcelLimit;

                nFromRow = 1;
                nFormColumn = 1;

                // Positions every layout element starting at row 1, column 1 for the Excel target.
                // The document's RowSpan and ColumnSpan then become the absolute last row and the
                // width of every written block.
                _Data.CompileLayoutPosition(nFromRow, nFormColumn, FileExportTypeEnum.Excel);
                _Data.DataEndRow = _Data.RowSpan;
                _Data.DataEndCol = _Data.ColumnSpan;

                // The first file starts at absolute row 1.
                _nCurrentFileFirstRow = 1;

                // Holds rows keyed by their row number within the current file. SortedDictionary
                // keeps the keys ascending, which WriteIntoExcel relies on to find a block's first
                // and last rows.
                SortedDictionary<long, List<object>> lineBuffer = new SortedDictionary<long, List<object>>();

                // Export data to excel
                for (long lLine = 1; lLine <= _Data.DataEndRow; )
                {
                    // GetDataAtRow always gets the absolute row, because layout positions were
                    // compiled against one continuous sheet.
                    List<object> lineData = GetDataAtRow(_Data, lLine);
                    // Example: with a 1000-row limit, absolute row 2500 while writing the third
                    // file gives 2500 - 2 * 1000 = 500.
                    nFromRow = lLine - (_fileCounter - 1) * _nExcelRowsLimit;

                    lineBuffer[nFromRow] = lineData;

                    _nCurrentFileLastRow = lLine;

                    // Flushes once 1001 rows are buffered; this bounds memory, and each COM write
                    // covers a block instead of a single row.
                    if (lineBuffer.Count > 1000)
                    {
                        WriteIntoExcel(lineBuffer, _Data.DataEndCol);
                        lineBuffer.Clear();
                    }

                    // Cancellation has been requested?
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        // The loop stops at once. Rows already buffered are still written and
                        // SaveFile still runs, but because of this flag SaveFile does not save.
                        _exportCancelled = true;
                        break;
                    }

                    // eg: lLine = 9 total = 13
                    int nPercentageCompleted = Convert.ToInt32(((Convert.ToDouble(lLine) / Convert.ToDouble(_Data.DataEndRow)) * 100));
                    // Example from the comment above: 9 / 13 * 100 = 69.2, converted to 69. Each
                    // notification raises the threshold by only 5, so after a jump of several
                    // steps the following rows keep notifying until the threshold catches up.
                    if (nPercentageCompleted >= nProgressValue)
                    {
                        RaiseExportStatusNotification(_document, nPercentageCompleted, false, "");
                        nProgressValue += nCounter;
                    }

                    // The split test uses the incremented row. With a 1000-row limit, after row
                    // 1000 lLine is 1001 and the file is closed. When the last row falls exactly
                    // on the limit, lLine exceeds DataEndRow and no empty file is started.
                    lLine++;
                    if (lLine > _fileCounter * _nExcelRowsLimit && lLine <= _Data.DataEndRow)
                    {
                        // Write any data left in line buffer
                        if (lineBuffer.Count > 0)
                        {
                            // Must be flushed before saving: the next file's keys restart at 1 and
                            // would collide with these rows in the same buffer.
                            WriteIntoExcel(lineBuffer, _Data.DataEndCol);
                            lineBuffer.Clear();
                        }

                        // Save excel file
                        SaveFile(false, false);
                        // Set after the save, because SaveFile's formatting still needs the range
                        // of the file just saved. From here on, the range describes the next file.
                        _nCurrentFileFirstRow = lLine;

                        // create new file
                       SplitFile();
                    }
                }

                // Write any data left in line buffer
                if (lineBuffer.Count > 0)
                {
                    // Writes the tail of the last file, which may hold fewer rows than the limit.
                    WriteIntoExcel(lineBuffer, _Data.DataEndCol);
                    lineBuffer.Clear();
                }

                // Format Data
                SaveFile(true, _document.OpenDocAfterExporting);

            }
            catch (Exception ex)
            {
                // A license-expired failure anywhere in the export becomes an error notification
                // on the document instead of an exception; every other exception goes on to the
                // caller.
                if (ex.GetBaseException().Message.IsLicenseExpiredMessage())
                {
                    BVDocument oDoc = _Data.layoutElement as BVDocument;
                    RaiseExportStatusNotification(oDoc, new DataManagerException(DataManagerException.ErrorNumberEnum.LicenseExpired, CommonStringProvider.Instance.AppErrorMsgProvider.GetString((-10003).ToString())), false, "");
                }
                else
                    throw ex;
            }
            finally
            {
                // These are normally already released and cleared by SaveFile. They are still set
                // only when an exception was thrown outside SaveFile; the workbook is then closed
                // without saving and Excel is quit.
                if (_xlsWorkSheet != null)
                {
                    ReleaseComObjects(_xlsWorkSheet);
                    _xlsWorkSheet = null;
                }

                // Cleanup
                if (_xlsWorkBook != null)
                {
                    _xlsWorkBook.Close(false, missingValue, missingValue);
                    ReleaseComObjects(_xlsWorkBook);
                    _xlsWorkBook = null;
                }

                // Cleanup
                if (_xlsApplication != null)
                {
                    _xlsApplication.Quit();
                    ReleaseComObjects(_xlsApplication);
                    _xlsApplication = null;
                }
            }
        }

        /// <summary>
        /// It releases the stream reader instance
        /// </summary>
        public override void Close()
        {
            // Disposes the layout data given to the constructor. _Data is left null, so Export
            // cannot run again afterwards.
            if (_Data != null)
                _Data.Dispose();

            _Data = null;
        }

        #endregion SummaryView CallBacks

        #region Data Mapping Modules

        /// <summary>
        /// Builds one row of cells for a variable layout. Vertical layouts use DataStartRow as the
        /// header row and show one sample per later row. Horizontal layouts lay the independent
        /// values across DataStartRow and show one dependent series per later row. Every path pads
        /// the result to at least ColumnSpan cells.
        /// </summary>
        private List<object> GetVariableLayoutDataAtRow(VariableLayoutData layoutData, long lineNo)
        {
            List<object> lineValues = new List<object>();

            // Example: an element covering rows 10 to 20, asked for row 25, returns ColumnSpan
            // empty cells.
            if (lineNo < layoutData.DataStartRow || lineNo > layoutData.DataEndRow)
            {
                AppendNullCellValues(lineValues, layoutData.ColumnSpan);
                return lineValues;
            }

            VariableLayoutEntity[] variableEntries = (layoutData.layoutElement as VariableLayout).VariableEntries;

            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                if (lineNo == layoutData.DataStartRow)
                {
                    // Header row: the independent label appears once, from the first entry,
                    // followed by every entry's dependent labels in entry order.
                    foreach (VariableLayoutEntity varEntry in variableEntries)
                    {
                        if (lineValues.Count == 0)
                            lineValues.Add(varEntry.IndepLabel);
                        
                        lineValues.AddRange(varEntry.DepenLabels);
                    }
                }
                else
                {
                    // since header line is one line add - 1 to get exact row of data start row.
                    long rowIndex = lineNo - (layoutData.DataStartRow + 1);
                    // Example: DataStartRow 5 and lineNo 6 give rowIndex 0, the first sample. An
                    // entry whose independent data is null contributes no cells at all on data
                    // rows.
                    foreach (VariableLayoutEntity varEntry in variableEntries)
                    {
                        BVDataItem oIndepData = layoutData.GetIndependentData(varEntry);
                        if (oIndepData == null)
                            continue;

                        // Only the first entry with independent data can supply the independent
                        // cell, and only while rowIndex is within its samples. Once any cell is in
                        // the list, later entries add dependent cells only.
                        if (lineValues.Count == 0 && oIndepData != null && rowIndex < oIndepData.NumElements)
                        {
                            // Time stamps are turned into text by GetIndependentTimeValue, using
                            // the entry's format, resolution and relative-time settings.
                            if (varEntry.IsIndepdataATime)
                                lineValues.Add(GetIndependentTimeValue(oIndepData, rowIndex, varEntry.timeFormat, 
                                    varEntry.TimeInMicroSecondResolution, varEntry.UseRelativeTime));
                            else
                                lineValues.Add(oIndepData.GetItemAsObject(rowIndex));
                        }

                        BVDataItem[] dependantData = layoutData.GetDependentData(varEntry);
                        foreach (BVDataItem dataItem in dependantData)
                        {
                            // A sample past this series' length, or one flagged null for the
                            // entry, becomes a single empty cell.
                            if (rowIndex < dataItem.NumElements && !layoutData.IsNullValue(varEntry, rowIndex))
                            {
                                // A complex sample takes two cells, real part then imaginary part.
                                if (dataItem.TypeOfOneElement == typeof(Complex))
                                {
                                    Complex complexValue = dataItem.GetItemAsComplex(rowIndex);
                                    lineValues.Add(complexValue.Real);
                                    lineValues.Add(complexValue.Imaginary);
                                }
                                else if (dataItem.TypeOfOneElement == typeof(string) && 
                                    layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.NamespaceReference)
                                {
                                    // String samples tagged as references become ExcelDocHyperLink
                                    // objects, which WriteIntoExcel turns into hyperlinks.
                                    // Producing them can write a file or run a nested export for
                                    // every such cell.
                                    lineValues.Add(SerializeNamespaceData(layoutData, varEntry, dataItem.GetItemAsString(rowIndex)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(string) &&
                                    layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.DatalogReference)
                                {
                                    lineValues.Add(SerializeAppDatalogData(layoutData, varEntry, dataItem.GetItemAsString(rowIndex)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(string) &&
                                    layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.Image)
                                {
                                    lineValues.Add(SerializeImageData(layoutData, varEntry, dataItem.GetItemAsString(rowIndex)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(string) &&
                                   layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.ByteArray)
                                {
                                    lineValues.Add(SerializeByteArrayData(layoutData, varEntry, dataItem.GetItemAsString(rowIndex)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(BVVariant) &&
                                    layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.Variant)
                                {
                                    // Variant samples go through SerializeVariantData, which can
                                    // return a plain value or a hyperlink.
                                    lineValues.Add(SerializeVariantData(layoutData, varEntry, dataItem.GetItemAsVariant(rowIndex)));
                                }
                                else
                                {
                                    lineValues.Add(dataItem.GetItemAsObject(rowIndex));
                                }
                            }
                            else
                            {
                                lineValues.Add(null);
                            }
                        }
                    }
                }
            }
            else
            {
                // horizontal
                if (lineNo == layoutData.DataStartRow)
                {
                    // Horizontal header row: only the first entry's independent data is laid
                    // across, with the label in the first cell and one cell per sample. With no
                    // independent data the row is all empty cells.
                    VariableLayoutEntity varEntry = variableEntries[0];
                    BVDataItem oIndepData = layoutData.GetIndependentData(varEntry);
                    if (oIndepData == null)
                    {
                        AppendNullCellValues(lineValues, layoutData.ColumnSpan);
                        return lineValues;
                    }

                    lineValues.Add(varEntry.IndepLabel);
                    for (long lLine = 0; lLine < oIndepData.NumElements; lLine++)
                    {
                        if(varEntry.IsIndepdataATime)
                            lineValues.Add(GetIndependentTimeValue(oIndepData, lLine, varEntry.timeFormat, 
                                varEntry.TimeInMicroSecondResolution, varEntry.UseRelativeTime));
                        else
                            lineValues.Add(oIndepData.GetItemAsObject(lLine));
                    }
                }
                else
                {
                    // Every other row shows one dependent series, chosen from the row offset in
                    // GetHorizontalLayoutDataItemValueAtLine.
                    lineValues.AddRange(GetHorizontalLayoutDataItemValueAtLine(layoutData, lineNo, _document.ColumnSeperator));
                }
            }

            AppendNullCellValues(lineValues, layoutData.ColumnSpan);
            return lineValues;
        }

        /// <summary>
        /// Exports a referenced namespace to its own workbook beside the current file and returns a
        /// hyperlink to it. An empty name, an unknown namespace, missing ExportLayout metadata or
        /// no Excel layout each give an empty link. Exceptions are logged rather than thrown, so
        /// one reference cannot end the main export.
        /// </summary>
        private ExcelDocHyperLink SerializeNamespaceData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, string refNamespaceName)
        {
            ExcelDocHyperLink oRetValue = new ExcelDocHyperLink("", "");
            if (string.IsNullOrEmpty(refNamespaceName)) 
                return oRetValue;

            string strFilePath = refNamespaceName;
            VarHandle exportVariable = varEntity.ExportVariable;
            // The namespace is looked up in the dataset that owns the entry's export variable.
            DatasetNamespace refNamespace = _dataManager.GetDatasetFromHandle(exportVariable.Dataset).GetNamespace(refNamespaceName);
            if (refNamespace == null) 
                return oRetValue;

            try
            {
                BVDataBundle metadataBundle = refNamespace.GetMetadata();
                if (metadataBundle.ContainsMetadata<ExportLayout>())
                {
                    BVDocument document = metadataBundle.Get<ExportLayout>().GetDocumentLayout(FileExportTypeEnum.Excel);
                    if (document != null)
                    {
                        string strBaseFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);
                        string strFileName = refNamespaceName;
                        // DisplayName metadata, when present, names the file instead of the
                        // namespace name; "Traces" is passed to EnsureValidFilename along with it.
                        if (metadataBundle.ContainsMetadata<DisplayName>())
                        {
                            strFileName = metadataBundle.Get<DisplayName>().Value;
                        }

                        strFileName = strFileName.EnsureValidFilename("Traces");
                        strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileName + _fileExtension);
                        // Example: if "Sweep.xlsx" exists, "Sweep1.xlsx", "Sweep2.xlsx" and so on
                        // are tried until one is free; only the numbered base name is kept.
                        if (System.IO.File.Exists(strFilePath))
                        {
                            // if file already exist like namespace.xls then rename file name as namespace1.xls
                            int nPostFix = 1;
                            string strFileNameWithPostFix = strFileName + nPostFix.ToString();
                            strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix + _fileExtension);

                            while (System.IO.File.Exists(strFilePath))
                            {
                                nPostFix++;
                                strFileNameWithPostFix = strFileName + nPostFix.ToString();
                                strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix + _fileExtension);
                            }

                            strFileName = strFileNameWithPostFix;
                        }

                        // The layout's export path is set without an extension, while the
                        // hyperlink path below adds _fileExtension.
                        strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileName);
                        // These assignments change the document layout object read from the
                        // namespace's metadata.
                        document.ExportFilePath = strFilePath;
                        document.PluginName = "";
                        // Overwriting is allowed because the free-name search has already chosen
                        // the name, and opening is turned off for the nested file.
                        document.OverWriteExisting = true;
                        document.OpenDocAfterExporting = false;
                        // Label and path are set before the nested export runs, so the link is
                        // returned even if that export then fails and is logged.
                        oRetValue.Label = strFileName;
                        oRetValue.Path = System.IO.Path.Combine(strBaseFilePath, strFileName + _fileExtension);

                        // Export need to be done with Reference Handle 
                        document.ReferenceDataset = refNamespace.GetHandle();

                        // CreateExportFilter picks the filter for the nested document. Its status
                        // events are relayed through this filter, and it shares the same
                        // cancellation token.
                        ExportFilter exportFilter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, document);
                        exportFilter.ExportStatusEvent += exportFilter_ExportStatusEventHandle;

                        // Call Export
                        exportFilter.Export(_cancellationToken);
                    }
                }
            }
            catch (BenchVueException bvEx)
            {
                BenchVueLogger.Instance.Log(bvEx.Message);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }

            return oRetValue;
        }

        /// <summary>
        /// Exports a referenced application data log (an .Hdf5 file) to its own workbook beside the
        /// current file and returns a hyperlink to it. Problems found along the way return a link
        /// whose label is an error text and whose path is empty; exceptions are logged and give an
        /// empty link. A handle reporting IsOwnedByMe is deleted after the export, or when its
        /// layout is missing.
        /// </summary>
        private ExcelDocHyperLink SerializeAppDatalogData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, string refAppdatalogName)
        {
            ExcelDocHyperLink oRetValue = new ExcelDocHyperLink("", "");
            if (string.IsNullOrEmpty(refAppdatalogName))
                return oRetValue;

            try
            {
                // The reference is made absolute, then ".Hdf5" is appended to get the data file;
                // Path.Combine with a single argument returns it unchanged.
                refAppdatalogName = System.IO.Path.GetFullPath(refAppdatalogName);

                DatasetHandle appDataLogHandle = null;
                string appDataLogFile = System.IO.Path.Combine(refAppdatalogName + ".Hdf5");
                if (!System.IO.File.Exists(appDataLogFile))
                {
                    return new ExcelDocHyperLink("Internal error :File missing : " + appDataLogFile, "");
                }

                // Name and directory are split so GetAppDatalogDataHandle can match or load the
                // dataset by directory plus name without extension.
                string appDataLogName = System.IO.Path.GetFileNameWithoutExtension(appDataLogFile);
                string appDataLogPath = System.IO.Path.GetDirectoryName(appDataLogFile);

                // Get the DatasetInfo for the ApplicationAsset
                appDataLogHandle = GetAppDatalogDataHandle(appDataLogPath, appDataLogName);

                if (appDataLogHandle == null)
                {
                    return new ExcelDocHyperLink("Internal error :Not able to access DatasetHandle handle for : " + appDataLogFile, "");
                }

                // Get the matching dataset handle
                Dataset refDataset = _dataManager.GetDatasetFromHandle(appDataLogHandle);
                if (refDataset == null)
                {
                    return new ExcelDocHyperLink("Internal error :Not able to access Dataset handle for : " + appDataLogFile, "");
                }

                BVDataBundle metadataBundle = refDataset.GetMetadata();

                // Without an ExportLayout there is nothing to export, so a dataset owned here is
                // deleted before the error link is returned.
                if (!metadataBundle.ContainsMetadata<ExportLayout>())
                {
                    if (appDataLogHandle.IsOwnedByMe())
                        _dataManager.DeleteDataset(appDataLogHandle);

                    return new ExcelDocHyperLink("Internal error :Export layout missing in application data log", "");
                }

                BVDocument document = metadataBundle.Get<ExportLayout>().GetDocumentLayout(FileExportTypeEnum.Excel);
                if (document == null)
                {
                    if (appDataLogHandle.IsOwnedByMe())
                        _dataManager.DeleteDataset(appDataLogHandle);

                    return new ExcelDocHyperLink("Internal error :Export layout missing for excel in application data log", "");
                }

                string strBaseFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);

                // Get document name
                string refDocumentName = appDataLogName;
                if (metadataBundle.ContainsMetadata<DisplayName>())
                {
                    refDocumentName = metadataBundle.Get<DisplayName>().Value;
                }

                // The file is named after DisplayName when present, otherwise after the data log's
                // file name; "Datalog" is passed to EnsureValidFilename.
                refDocumentName = refDocumentName.EnsureValidFilename("Datalog");

                // get the file path 
                string strFilePath = System.IO.Path.Combine(strBaseFilePath, refDocumentName + _fileExtension);
                // Same free-name search as for namespaces: if "Log.xlsx" is taken, "Log1.xlsx",
                // "Log2.xlsx" and so on are tried.
                if (System.IO.File.Exists(strFilePath))
                {
                    // if file already exist like datalog.xls then rename file name as datalog1.xls
                    int nPostFix = 1;
                    string strFileNameWithPostFix = refDocumentName + nPostFix.ToString();
                    strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix + _fileExtension);

                    while (System.IO.File.Exists(strFilePath))
                    {
                        nPostFix++;
                        strFileNameWithPostFix = refDocumentName + nPostFix.ToString();
                        strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix + _fileExtension);
                    }

                    refDocumentName = strFileNameWithPostFix;
                }

                strFilePath = System.IO.Path.Combine(strBaseFilePath, refDocumentName);

                // Unlike the namespace case, OverWriteExisting and ReferenceDataset keep the
                // values stored in the data log's layout.
                document.ExportFilePath = strFilePath;
                document.PluginName = "";
                document.OpenDocAfterExporting = false;

                ExportFilter exportFilter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, document);
                exportFilter.ExportStatusEvent += exportFilter_ExportStatusEventHandle;

                //Call Export
                exportFilter.Export(_cancellationToken);

                // The link is filled in only after Export returns, so an exception in the nested
                // export leaves the link empty.
                oRetValue.Label = refDocumentName;
                oRetValue.Path = System.IO.Path.Combine(strBaseFilePath, refDocumentName + _fileExtension);

                // IsOwnedByMe method gives us information whether the
                // dataset was loaded by DataManager or not. If the dataset
                // was loaded then we need to delete the Dataset created
                if (appDataLogHandle.IsOwnedByMe())
                    _dataManager.DeleteDataset(appDataLogHandle);
            }
            catch (BenchVueException bvEx)
            {
                BenchVueLogger.Instance.Log(bvEx.Message);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }

            return oRetValue;
        }

        /// <summary>
        /// Returns the handle of an already registered dataset whose name equals directory plus
        /// name, compared ignoring case. Otherwise, if the .Hdf5 file exists, it registers the file
        /// under the current process id and restores its data; in all other cases it returns null.
        /// </summary>
        private DatasetHandle GetAppDatalogDataHandle(string datasetPath, string datasetName)
        {
            DatasetHandle appDataLogHandle = null;
            DatasetInfoStruct[] hDatasets = _dataManager.GetDatasetInfoArray();
            string datasetLocation = System.IO.Path.Combine(datasetPath, datasetName);

            foreach (DatasetInfoStruct dataset in hDatasets)
            {
                if (string.Compare(dataset.handle.Name, datasetLocation, true) == 0)
                {
                    appDataLogHandle = dataset.handle;
                    break;
                }
            }

            if (appDataLogHandle == null &&
                System.IO.File.Exists(System.IO.Path.Combine(datasetPath, datasetName + ".Hdf5")))
            {
                // A newly added dataset is loaded with RestoreData, because the caller reads its
                // metadata and exports it right away.
                appDataLogHandle = _dataManager.AddDataset(datasetName,
                            datasetPath,
                            System.Diagnostics.Process.GetCurrentProcess().Id);

                if (appDataLogHandle != null)
                {
                    // Load dataset in memory
                    _dataManager.RestoreData(appDataLogHandle);
                }
            }

            return appDataLogHandle;
        }

        /// <summary>
        /// Relays a nested export's status to this filter's listeners, against the main document,
        /// with true as the nested flag and the nested file's name. Statuses other than the five
        /// listed are dropped.
        /// </summary>
        private void exportFilter_ExportStatusEventHandle(object sender, ExportNotificationArg e)
        {
            switch (e.Status)
            {
                case ExportActionEnum.exportStart:
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, ExportActionEnum.exportStart, true, e.FileName);
                    break;

                case ExportActionEnum.exporting:
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, e.PercentageComplete, true, e.FileName);
                    break;

                case ExportActionEnum.exportCompleted:
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, ExportActionEnum.exportCompleted, true, e.FileName);
                    break;

                case ExportActionEnum.exportCancelled:
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, ExportActionEnum.exportCancelled, true, e.FileName);
                    break;

                case ExportActionEnum.errorOccurred:
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, e.ExceptionInfo, true, e.FileName);
                    break;
            }
        }

        /// <summary>
        /// Saves an image data item, referenced by name, to a picture file beside the workbook and
        /// returns a hyperlink to it. The item must carry ScreenDump metadata, whose type gives the
        /// file extension. Otherwise, and for an empty name, an unknown item or a logged error, an
        /// empty link is returned.
        /// </summary>
        private ExcelDocHyperLink SerializeImageData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, string imageDataName)
        {
            ExcelDocHyperLink oRetValue = new ExcelDocHyperLink("", "");
            if (string.IsNullOrEmpty(imageDataName)) 
                return oRetValue;

            string strFilePath = imageDataName;
            VarHandle exportVariable = varEntity.ExportVariable;
            Data imageData = _dataManager.GetDatasetFromHandle(exportVariable.Dataset).GetDataFromName(imageDataName);
            if (imageData == null) 
                return oRetValue;

            try
            {
                BVDataBundle metadataBundle = imageData.GetMetadata();
                if (!metadataBundle.ContainsMetadata<ScreenDump>()) 
                    return oRetValue; //EARLY EXIT

                ScreenDump scrDump = metadataBundle.Get<ScreenDump>();
                string strBaseFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);
                string strFileNameWithoutExtn = imageDataName;
                if (metadataBundle.ContainsMetadata<DisplayName>())
                {
                    strFileNameWithoutExtn = metadataBundle.Get<DisplayName>().Value;
                }

                strFileNameWithoutExtn = strFileNameWithoutExtn.EnsureValidFilename("Image");
                string fileExtn = scrDump.ScreenDumpType.GetFileExtension();
                strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithoutExtn + fileExtn);

                // Example: if "Screen.png" is taken, "Screen1.png" and then "Screen2.png" are
                // tried; the numbered name also becomes the link label.
                if (System.IO.File.Exists(strFilePath))
                {
                    // if file already exist like abc.png then rename file name as abc1.png
                    int nPostFix = 1;
                    string strFileNameWithPostFix = strFileNameWithoutExtn + nPostFix.ToString();
                    strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix + fileExtn);

                    while (System.IO.File.Exists(strFilePath))
                    {
                        nPostFix++;
                        strFileNameWithPostFix = strFileNameWithoutExtn + nPostFix.ToString();
                        strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix + fileExtn);
                    }

                    strFileNameWithoutExtn = strFileNameWithPostFix;
                }

                strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithoutExtn + fileExtn);
                scrDump.SaveImageToFile(strFilePath);

                oRetValue.Label = strFileNameWithoutExtn;
                oRetValue.Path = strFilePath;
            }
            catch (BenchVueException bvEx)
            {
                BenchVueLogger.Instance.Log(bvEx.Message);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }

            return oRetValue;
        }

        /// <summary>
        /// Same pattern as SerializeImageData for binary data: it requires BinaryBlog metadata and
        /// writes the bytes to a file named from DisplayName or the item name, with no extension
        /// added.
        /// </summary>
        private ExcelDocHyperLink SerializeByteArrayData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, string byteDataName)
        {
            ExcelDocHyperLink oRetValue = new ExcelDocHyperLink("", "");
            if (string.IsNullOrEmpty(byteDataName))
                return oRetValue;

            string strFilePath = byteDataName;
            VarHandle exportVariable = varEntity.ExportVariable;
            Data byteData = _dataManager.GetDatasetFromHandle(exportVariable.Dataset).GetDataFromName(byteDataName);
            if (byteData == null) 
                return oRetValue;

            try
            {
                BVDataBundle metadataBundle = byteData.GetMetadata();
                if (!metadataBundle.ContainsMetadata<BinaryBlog>()) 
                    return oRetValue; //EARLY EXIT

                BinaryBlog byteBlob = metadataBundle.Get<BinaryBlog>();
                string strBaseFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);
                string strFileNameWithoutExtn = byteDataName;
                if (metadataBundle.ContainsMetadata<DisplayName>())
                {
                    strFileNameWithoutExtn = metadataBundle.Get<DisplayName>().Value;
                }

                strFileNameWithoutExtn = strFileNameWithoutExtn.EnsureValidFilename("ByteData");
                strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithoutExtn);

                // Collision names append a number directly: if "Raw" is taken, "Raw1" and then
                // "Raw2" are tried.
                if (System.IO.File.Exists(strFilePath))
                {
                    // if file already exist like abc then rename file name as abc1
                    int nPostFix = 1;
                    string strFileNameWithPostFix = strFileNameWithoutExtn + nPostFix.ToString();
                    strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix);

                    while (System.IO.File.Exists(strFilePath))
                    {
                        nPostFix++;
                        strFileNameWithPostFix = strFileNameWithoutExtn + nPostFix.ToString();
                        strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithPostFix);
                    }

                    strFileNameWithoutExtn = strFileNameWithPostFix;
                }

                strFilePath = System.IO.Path.Combine(strBaseFilePath, strFileNameWithoutExtn);
                byteBlob.SaveBytesToFile(strFilePath);

                oRetValue.Label = strFileNameWithoutExtn;
                oRetValue.Path = strFilePath;
            }
            catch (BenchVueException bvEx)
            {
                BenchVueLogger.Instance.Log(bvEx.Message);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }

            return oRetValue;
        }
        
        /// <summary>
        /// Turns a variant into a cell value. Simple types pass through; doubles have infinities
        /// and NaN replaced; images and byte arrays are saved to side files and returned as
        /// hyperlinks. References are exported through the namespace or data log helpers, and a
        /// nested variant is unwrapped recursively. Any other content type gives an empty string.
        /// </summary>
        private object SerializeVariantData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVVariant variant)
        {
            object oRetValue = "";

            BVVariantType variantType = variant.ContentType;

            switch (variantType)
            {
                case BVVariantType.Integer:
                case BVVariantType.Boolean:
                case BVVariantType.String:
                case BVVariantType.Long:
                case BVVariantType.Complex:
                case BVVariantType.Byte:
                    {
                        oRetValue = variant.ContentValue;
                        break;
                    }

                case BVVariantType.Double:
                    {
                        // The cast only serves the checks; finite values return the original boxed
                        // object. Positive infinity and NaN become 9.9E+37 and negative infinity
                        // becomes -9.9E+37, the same mapping WriteIntoExcel applies to double
                        // cells.
                        double d = (double)variant.ContentValue;

                        oRetValue = variant.ContentValue;
                        if (Double.IsPositiveInfinity(d) || Double.IsNaN(d))
                            oRetValue = 9.9E+37;
                        else if (Double.IsNegativeInfinity(d))
                            oRetValue = -9.9E+37;

                        break;
                    }

                case BVVariantType.Image:
                    {
                        ExcelDocHyperLink hlValue = new ExcelDocHyperLink("", "");
                        BVImage bvImage = variant.ContentValue as BVImage;
                        string strBaseFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);

                        // Get document name
                        string refDocumentName = "Image";
                        // Every variant image is named "Image" plus the extension for its
                        // ImageType. On collision "(1)", "(2)" and so on are added, unlike the
                        // plain numeric suffix used for data item images.
                        string strExtn = ImageTypeEnumExtensions.GetFileExtension(bvImage.ImageType);
                        string strImageFilePath = System.IO.Path.Combine(strBaseFilePath, refDocumentName + strExtn);
                        if (System.IO.File.Exists(strImageFilePath))
                        {
                            // if file already exist like Image.bmp then rename file name as Image(1).bmp
                            int nPostFix = 1;
                            string tempDocumentName = refDocumentName + "(" + nPostFix.ToString() + ")";
                            strImageFilePath = System.IO.Path.Combine(strBaseFilePath, tempDocumentName + strExtn);

                            while (System.IO.File.Exists(strImageFilePath))
                            {
                                nPostFix++;
                                tempDocumentName = refDocumentName + "(" + nPostFix.ToString() + ")";
                                strImageFilePath = System.IO.Path.Combine(strBaseFilePath, tempDocumentName + strExtn);
                            }

                            refDocumentName = tempDocumentName;
                        }

                        strImageFilePath = System.IO.Path.Combine(strBaseFilePath, refDocumentName + strExtn);
                        bvImage.SaveImageToFile(strImageFilePath);
                        hlValue.Label = refDocumentName;
                        hlValue.Path = strImageFilePath;

                        oRetValue = hlValue;
                        break;
                    }

                case BVVariantType.NamespaceReference:
                    {
                        string refNamespaceName = variant.ContentValue as string;
                        oRetValue = SerializeNamespaceData(layoutData, varEntity, refNamespaceName);
                        break;
                    }

                case BVVariantType.DatasetReference:
                    {
                        string refAppdatalogName = variant.ContentValue as string;
                        oRetValue = SerializeAppDatalogData(layoutData, varEntity, refAppdatalogName);
                        break;
                    }

                case BVVariantType.ByteArray:
                    {
                        ExcelDocHyperLink hlValue = new ExcelDocHyperLink("", "");
                        BVByteArray variantByteData = variant.ContentValue as BVByteArray;
                        string strBaseFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);

                        // Get document name
                        string refDocumentName = "Bytes";
                        // Variant byte arrays are always named "Bytes", becoming "Bytes(1)" and so
                        // on when taken; no extension is added.
                        string strFilePath = System.IO.Path.Combine(strBaseFilePath, refDocumentName);
                        if (System.IO.File.Exists(strFilePath))
                        {
                            // if file already exist like Bytes then rename file name as Bytes(1)
                            int nPostFix = 1;
                            string tempDocumentName = refDocumentName + "(" + nPostFix.ToString() + ")";
                            strFilePath = System.IO.Path.Combine(strBaseFilePath, tempDocumentName);

                            while (System.IO.File.Exists(strFilePath))
                            {
                                nPostFix++;
                                tempDocumentName = refDocumentName + "(" + nPostFix.ToString() + ")";
                                strFilePath = System.IO.Path.Combine(strBaseFilePath, tempDocumentName);
                            }

                            refDocumentName = tempDocumentName;
                        }

                        strFilePath = System.IO.Path.Combine(strBaseFilePath, refDocumentName);
                        variantByteData.SaveBytesToFile(strFilePath, true);
                        hlValue.Label = refDocumentName;
                        hlValue.Path = strFilePath;

                        oRetValue = hlValue;
                        break;
                    }

                case BVVariantType.BVVariant:
                    {
                        // A variant wrapping another variant is unwrapped recursively until a
                        // different content type is reached.
                        oRetValue = SerializeVariantData(layoutData, varEntity, variant.ContentValue as BVVariant);
                        break;
                    }
            }

            return oRetValue;
        }
        
        /// <summary>
        /// Formats one independent time sample as text. With relative time it gives seconds since
        /// element 0 in scientific notation; otherwise it gives an absolute date and time to
        /// milliseconds, or microseconds when requested. The element type must match the format
        /// (long for file and binary times, double for OLE dates), or a DataManagerException ends
        /// the export. An unknown format gives an empty string.
        /// </summary>
        private string GetIndependentTimeValue(BVDataItem dataItem, long index, TimeFormat timeFormat,
            bool timeInMicroSecondResolution = false, bool useRelativeTime = false)
        {
            string itemValue = "";

            if (useRelativeTime)
            {
                DateTime dtindex = DateTime.MinValue;
                DateTime dtIndPrev = DateTime.MinValue;

                if (timeFormat == TimeFormat.eWindowFileTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DataAccessError, "For Window file time, Independent data types should be long.");

                    long indTime = dataItem.GetItemAsLong(index);
                    long indTimePrev = dataItem.GetItemAsLong(0);
                    // Windows file times count 100-nanosecond intervals, so dividing the
                    // difference by 10,000,000 gives seconds. Example: element 0 = 20,000,000 and
                    // this element = 35,000,000 differ by 15,000,000, which is 1.5 and formats as
                    // "1.500000E+000".
                    double relEpochTime = (indTime - indTimePrev) / 10000000.0;
                    itemValue = relEpochTime.ToString("E");
                }
                else if (timeFormat == TimeFormat.eOleBinaryTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DataAccessError, "For Binary file time, Independent data types should be long.");

                    long indTime = dataItem.GetItemAsLong(index);
                    long indTimePrev = dataItem.GetItemAsLong(0);
                    // The raw long difference is divided the same way, treating it as
                    // 100-nanosecond units.
                    double relEpochTime = (indTime - indTimePrev) / 10000000.0;
                    itemValue = relEpochTime.ToString("E");
                }
                else if (timeFormat == TimeFormat.eOleDateTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(double))
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DataAccessError, "For Ole Date Time, Independent data types should be double.");

                    double dtTime = dataItem.GetItemAsDouble(index);
                    double dtTimePrev = dataItem.GetItemAsDouble(0);

                    // OLE dates are converted to DateTime, and their tick difference, also in
                    // 100-nanosecond units, is turned into seconds.
                    dtindex = DateTime.FromOADate(dtTime);
                    dtIndPrev = DateTime.FromOADate(dtTimePrev);
                    // Set TimeSpan's configurations
                    itemValue = (((double)(dtindex - dtIndPrev).Ticks) / (10000000.0)).ToString("E");
                }
            }
            else
            {
                DateTime dtindex = DateTime.MinValue;

                if (timeFormat == TimeFormat.eWindowFileTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DataAccessError, "For Window file time, Independent data types should be long.");

                    // FromFileTime converts the value to local time.
                    dtindex = DateTime.FromFileTime(dataItem.GetItemAsLong(index));
                }
                else if (timeFormat == TimeFormat.eOleBinaryTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DataAccessError, "For Binary file time, Independent data types should be long.");

                    dtindex = DateTime.FromBinary(dataItem.GetItemAsLong(index));
                }
                else if (timeFormat == TimeFormat.eOleDateTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(double))
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.DataAccessError, "For Ole Date Time, Independent data types should be double.");

                    dtindex = DateTime.FromOADate(dataItem.GetItemAsDouble(index));
                }

                // A result equal to DateTime.MinValue, which is also what an unknown format
                // leaves, produces an empty string.
                if (dtindex != DateTime.MinValue)
                {
                    if(timeInMicroSecondResolution)
                        itemValue = dtindex.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                    else
                        itemValue = dtindex.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
            }
            return itemValue;
        }

        /// <summary>
        /// It gets the dependant value at the given line number
        /// </summary>
        /// <param name="layoutData"></param>
        /// <param name="lineNo"></param>
        /// <param name="columnSeperator"></param>
        /// <returns></returns>
        public List<object> GetHorizontalLayoutDataItemValueAtLine(VariableLayoutData layoutData, long lineNo, string columnSeperator)
        {
            // Each row after the header row shows one dependent series: its label, then all its
            // samples. index counts series across all entries; a complex series takes two rows,
            // real parts first and imaginary parts second.
            List<object> itemValue = new List<object>();

            int index = 0;     // Reset index e.g [Data1, Data2], [1,2] so ind = 0 
            // Example: for series Data1 (double), Data2 (complex) and Data3 (double) with
            // DataStartRow 5, row 6 shows Data1, row 7 Data2's real parts, row 8 its imaginary
            // parts and row 9 Data3. A row past every series returns an empty list.
            long zeroBasedLineNo = lineNo - (layoutData.DataStartRow + 1);

            foreach (VariableLayoutEntity varEntry in (layoutData.layoutElement as VariableLayout).VariableEntries)
            {
                BVDataItem[] dataItemArray = layoutData.GetDependentData(varEntry);
                string[] depLabelArray = varEntry.DepenLabels;
                int labelIndex = 0;

                foreach (BVDataItem dataItem in dataItemArray)
                {

                    // The label is taken at labelIndex, which moves in step with index, so both
                    // rows of a complex series use the same label position and the next position
                    // is skipped.
                    if (index == zeroBasedLineNo)
                    {
                        if (labelIndex < depLabelArray.Length)
                            itemValue.Add(depLabelArray[labelIndex]);

                        if (dataItem.TypeOfOneElement == typeof(Complex))
                        {
                            for (long lIndx = 0; lIndx < dataItem.NumElements; lIndx++)
                            {
                                // Samples flagged null for this entry become empty cells instead
                                // of values.
                                if (layoutData.IsNullValue(varEntry, lIndx))
                                {
                                    itemValue.Add(null);
                                    continue;
                                }
                                Complex oValue = dataItem.GetItemAsComplex(lIndx);
                                itemValue.Add(oValue.Real);
                            }
                        }
                        else
                        {
                            for (long lIndx = 0; lIndx < dataItem.NumElements; lIndx++)
                            {
                                if (layoutData.IsNullValue(varEntry, lIndx))
                                {
                                    itemValue.Add(null);
                                    continue;
                                }
                                //Handled Namespace datatype
                                if (dataItem.TypeOfOneElement == typeof(string) && layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.NamespaceReference)
                                {
                                    // Reference and variant samples are serialized as in the
                                    // vertical layout, so each such cell can write a file or run a
                                    // nested export.
                                    itemValue.Add(SerializeNamespaceData(layoutData, varEntry, dataItem.GetItemAsString(lIndx)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(string) && layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.DatalogReference)
                                {
                                    itemValue.Add(SerializeAppDatalogData(layoutData, varEntry, dataItem.GetItemAsString(lIndx)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(string) && layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.Image)
                                {
                                    itemValue.Add(SerializeImageData(layoutData, varEntry, dataItem.GetItemAsString(lIndx)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(string) && layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.ByteArray)
                                {
                                    itemValue.Add(SerializeByteArrayData(layoutData, varEntry, dataItem.GetItemAsString(lIndx)));
                                }
                                else if (dataItem.TypeOfOneElement == typeof(BVVariant) && layoutData.GetContentType(varEntry) == ContentType.ContentTypeEnum.Variant)
                                {
                                    itemValue.Add(SerializeVariantData(layoutData, varEntry, dataItem.GetItemAsVariant(lIndx)));
                                }
                                else
                                    itemValue.Add(dataItem.GetItemAsObject(lIndx));
                            }
                        }
                    }
                    else if (index == (zeroBasedLineNo - 1) && dataItem.TypeOfOneElement == typeof(Complex))
                    {
                        // The row right after a complex series' real row shows its imaginary parts
                        // under the same label.
                        if (labelIndex < depLabelArray.Length)
                            itemValue.Add(depLabelArray[labelIndex]);

                        for (long lIndx = 0; lIndx < dataItem.NumElements; lIndx++)
                        {
                            if (layoutData.IsNullValue(varEntry, lIndx))
                            {
                                itemValue.Add(null);
                                continue;
                            }
                            Complex oValue = dataItem.GetItemAsComplex(lIndx);
                            itemValue.Add(oValue.Imaginary);
                        }
                    }
                    // Complex series move the row counter by two because they occupy two rows.
                    if (dataItem.TypeOfOneElement == typeof(Complex))
                    {
                        index += 2;
                        labelIndex += 2;
                    }
                    else
                    {
                        index++;
                        labelIndex++;
                    }
                }

                // Once a series has filled the row, later entries are not scanned.
                if (itemValue.Count > 0)
                    break;
            }
            return itemValue;
        }

        #endregion Data Mapping Modules

        #region Data Mapping Modules
        /// <summary>
        /// Builds a row for a group by joining its children's cells; masked children are skipped.
        /// Vertical groups stack their children, so only children covering the row add cells.
        /// Horizontal groups place children side by side, and a child that has already ended adds
        /// empty cells for its width so later children stay in their columns. A non-empty group
        /// label goes first on the group's start row.
        /// </summary>
        private List<object> GetGroupLayoutDataAtRow(GroupLayoutData layoutData, long nLine)
        {
            List<object> lineValues = new List<object>();

            if (nLine < layoutData.DataStartRow && nLine > layoutData.DataEndRow)
            {
                return lineValues;
            }

            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                if ((nLine == layoutData.DataStartRow) && !string.IsNullOrEmpty(layoutData.layoutElement.Label))
                {
                    lineValues.Add(layoutData.layoutElement.Label);
                }

                foreach (LayoutData gLayoutData in layoutData.LayoutElementData)
                {
                    if (gLayoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.Excel))
                        continue;

                    // Children are stacked; each contributes its own cells for the rows it
                    // spans.
                    if ((nLine >= gLayoutData.DataStartRow) && (nLine <= gLayoutData.DataEndRow))
                    {
                        lineValues.AddRange(GetDataAtRow(gLayoutData, nLine));
                    }
                }
            }
            else
            {
                if ((nLine == layoutData.DataStartRow) && !string.IsNullOrEmpty(layoutData.layoutElement.Label))
                {
                    lineValues.Add(layoutData.layoutElement.Label);
                }

                foreach (LayoutData gLayoutData in layoutData.LayoutElementData)
                {
                    if (gLayoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.Excel))
                        continue;

                    if ((nLine >= gLayoutData.DataStartRow) && (nLine <= gLayoutData.DataEndRow))
                    {
                        lineValues.AddRange(GetDataAtRow(gLayoutData, nLine));
                    }
                    else if (nLine > gLayoutData.DataEndRow)
                    {
                        List<object> oDummyLineValues = new List<object>();
                        AppendNullCellValues(oDummyLineValues, gLayoutData.ColumnSpan);
                        lineValues.AddRange(oDummyLineValues);
                    }
                }
            }

            // Padded to the group's ColumnSpan; in the horizontal case a child that has not
            // started yet on this row adds nothing.
            AppendNullCellValues(lineValues, layoutData.ColumnSpan);
            return lineValues;
        }

        /// <summary>
        /// Builds a row for a single data series. Vertical: the label on the start row, then one
        /// sample per row, with sample 0 on start row + 1. Horizontal: the label and every sample
        /// across the start row, and empty cells on later rows.
        /// </summary>
        private List<object> GetSingleDimensionDataAtRow(SingleDimensionLayoutData layoutData, long nLine)
        {
            List<object> oLineValues = new List<object>();

            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                AppendNullCellValues(oLineValues, layoutData.ColumnSpan);
                return oLineValues;
            }

            if (nLine == layoutData.DataStartRow)
            {
                if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                {
                    oLineValues.Add(layoutData.layoutElement.Label);
                }
                else
                {
                    oLineValues.Add(layoutData.layoutElement.Label);
                    BVDataItem oDepenData = layoutData.GetSingleDimensionData();
                    for (long lLine = 0; lLine < oDepenData.NumElements; lLine++)
                        oLineValues.Add(oDepenData.GetItemAsObject(lLine));
                }
            }
            else
            {
                if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                {
                    long nLineIndex = nLine - (layoutData.DataStartRow + 1);
                    BVDataItem oDepenData = layoutData.GetSingleDimensionData();

                    // Rows beyond the samples give only empty cells.
                    if (nLineIndex < oDepenData.NumElements)
                        oLineValues.Add(oDepenData.GetItemAsObject(nLineIndex));
                }
            }

            AppendNullCellValues(oLineValues, layoutData.ColumnSpan);
            return oLineValues;
        }

        /// <summary>
        /// Builds a row for a metadata table. Vertical layouts have no header row: each row,
        /// counted from DataStartRow, is one record with its label and value, and
        /// GetMetadataEntryAt maps the record number to an entry and an element within it.
        /// Horizontal layouts put all labels on the start row and all values on the next.
        /// </summary>
        private List<object> GetMetadataLayoutDataAtRow(MetadataLayoutData layoutData, long nLine)
        {
            List<object> oLineValues = new List<object>();

            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                AppendNullCellValues(oLineValues, layoutData.ColumnSpan);
                return oLineValues;
            }

            MetadataLayoutEntity[] metadataEntries = (layoutData.layoutElement as MetadataLayout).MetadataEntries;

            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                long nLineIndex = nLine - layoutData.DataStartRow;
                if (nLineIndex < layoutData.MetadataRecordsCount)
                {
                    int nIndex1;
                    int nIndex2;
                    layoutData.GetMetadataEntryAt(nLineIndex, out nIndex1, out nIndex2);

                    MetadataLayoutEntity metadataEntry = (metadataEntries[nIndex1]);
                    oLineValues.Add(metadataEntry.ExportLabel);

                    Metadata metatdataValue = layoutData.GetMetaData(metadataEntry) as Metadata;
                    // nIndex2 selects the element of array metadata; GetMetadataStringValue
                    // ignores it for scalar values.
                    oLineValues.Add(GetMetadataStringValue(metatdataValue, nIndex2));
                }
            }
            else
            {
                if (nLine == layoutData.DataStartRow)
                {
                    foreach (MetadataLayoutEntity metadataEntry in metadataEntries)
                    {
                        Metadata metatdataValue = layoutData.GetMetaData(metadataEntry) as Metadata;
                        // An array item repeats its label once per element, so the labels line up
                        // with that item's values on the row below.
                        if (metatdataValue.IsArray)
                        {
                            for (int nCount = 0; nCount < metatdataValue.NumElements; nCount++)
                            {
                                if (oLineValues.Count == 0)
                                    oLineValues.Add(metadataEntry.ExportLabel);
                                else
                                    oLineValues.Add(metadataEntry.ExportLabel);
                            }
                        }
                        else
                        {
                            if (oLineValues.Count == 0)
                                oLineValues.Add(metadataEntry.ExportLabel);
                            else
                                oLineValues.Add(metadataEntry.ExportLabel);
                        }
                    }
                }
                else if (nLine == (layoutData.DataStartRow + 1))
                {
                    foreach (MetadataLayoutEntity metadataEntry in metadataEntries)
                    {
                        Metadata metatdataValue = layoutData.GetMetaData(metadataEntry) as Metadata;
                        if (metatdataValue.IsArray)
                        {
                            for (int nCount = 0; nCount < metatdataValue.NumElements; nCount++)
                            {
                                if (oLineValues.Count == 0)
                                    oLineValues.Add(GetMetadataStringValue(metatdataValue, nCount));
                                else
                                    oLineValues.Add(GetMetadataStringValue(metatdataValue, nCount));
                            }
                        }
                        else
                        {
                            if (oLineValues.Count == 0)
                                oLineValues.Add(GetMetadataStringValue(metatdataValue, 0));
                            else
                                oLineValues.Add(GetMetadataStringValue(metatdataValue, 0));
                        }
                    }
                }
            }

            AppendNullCellValues(oLineValues, layoutData.ColumnSpan);
            return oLineValues;
        }

        /// <summary>
        /// Builds a row for a key/value table. Vertical: an optional label row, then one key and
        /// value pair per row. Horizontal: an optional label row, then a row of keys and a row of
        /// values.
        /// </summary>
        private List<object> GetKeyValuePairLayoutDataAtRow(KeyValueTableLayoutData layoutData, long nLine)
        {
            List<object> oLineValues = new List<object>();

            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                AppendNullCellValues(oLineValues, layoutData.ColumnSpan);
                return oLineValues;
            }

            KeyValueTableLayout kvLayout = layoutData.layoutElement as KeyValueTableLayout;
            KeyValueTableLayoutEntity[] kvEntries = kvLayout.KeyValuesEntries;

            bool hasLabel = !string.IsNullOrEmpty(kvLayout.Label);
            int nLineIndex = (int)(nLine - layoutData.DataStartRow);
            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                if (nLineIndex == 0)
                {
                    if (hasLabel)
                        oLineValues.Add(kvLayout.Label);
                    else if (kvEntries.Count() > 0)
                    {
                        oLineValues.Add(kvEntries[0].Key);
                        oLineValues.Add(kvEntries[0].Value);
                    }
                }
                else
                {
                    // Example: with a label and nLine = DataStartRow + 3, nLineIndex 3 drops to 2
                    // and the third entry is shown; without a label the same row shows the fourth
                    // entry.
                    if (hasLabel)
                        nLineIndex--;

                    if (nLineIndex < kvEntries.Count())
                    {
                        oLineValues.Add(kvEntries[nLineIndex].Key);
                        oLineValues.Add(kvEntries[nLineIndex].Value);
                    }
                }
            }
            else
            {
                long keyRow = 0;
                long valueRow = 0;

                // check if header line need to be added or not
                if (hasLabel)
                {
                    // A label pushes the key and value rows down by one.
                    keyRow = layoutData.DataStartRow + 1;
                    valueRow = layoutData.DataStartRow + 2;
                }
                else
                {
                    keyRow = layoutData.DataStartRow;
                    valueRow = layoutData.DataStartRow + 1;
                }

                // The label row is tested first; without a label the start row is the keys row.
                if ((nLineIndex == 0) & hasLabel)
                {
                    oLineValues.Add(kvLayout.Label);
                }
                else if (nLine == keyRow)
                {
                    foreach (KeyValueTableLayoutEntity kvEntry in kvEntries)
                    {
                        oLineValues.Add(kvEntry.Key);
                    }
                }
                else if (nLine == valueRow)
                {
                    foreach (KeyValueTableLayoutEntity kvEntry in kvEntries)
                    {
                        oLineValues.Add(kvEntry.Value);
                    }
                }
            }

            AppendNullCellValues(oLineValues, layoutData.ColumnSpan);
            return oLineValues;
        }

        /// <summary>
        /// Builds a row for a table element. The start row holds the label padded to ColumnSpan, or
        /// no cells when there is no label. Vertical: each later row n lays entry n-1's values
        /// across. Horizontal: each entry is a column, and row n takes element n-1 of every entry
        /// that has one.
        /// </summary>
        private List<object> GetTableLayoutDataAtRow(TableLayoutData layoutData, long nLine)
        {
            List<object> lineValues = new List<object>();

            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                AppendNullCellValues(lineValues, layoutData.ColumnSpan);
                return lineValues;
            }

            TableLayout tbLayout = layoutData.layoutElement as TableLayout;
            TableLayoutEntity[] entries = tbLayout.Entries;

            if ((nLine - layoutData.DataStartRow) == 0)
            {
                if (!string.IsNullOrEmpty(tbLayout.Label))
                {
                    // The label row is padded right away so it spans the table's width.
                    lineValues.Add(tbLayout.Label);
                    AppendNullCellValues(lineValues, layoutData.ColumnSpan);
                    return lineValues;
                }
                else
                {
                    // Without a label the start row adds no cells here. GetDataAtRow does not pad,
                    // so any remaining columns are left empty by WriteIntoExcel.
                    return lineValues;
                }
            }

            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                int nLineIndex = (int)(nLine - layoutData.DataStartRow);

                object[] oDepenData = null;

                // Example: nLine = DataStartRow + 2 gives nLineIndex 2 and shows entries[1]; rows
                // past the last entry give only empty cells.
                if (nLineIndex - 1 < entries.Count())
                {
                    oDepenData = entries[nLineIndex - 1].Value;
                }

                if (oDepenData != null && (oDepenData.Length > 0))
                {
                    lineValues.AddRange(oDepenData);
                }
            }
            else
            {
                // Example: nLine = DataStartRow + 1 gives index 0, the first value of each entry;
                // entries with no value at that index add no cell.
                int nLineIndex = (int)(nLine - layoutData.DataStartRow) - 1;

                for (int nIndx = 0; nIndx < entries.Length; nIndx++)
                {
                    object[] depenValues = entries[nIndx].Value;
                    if (nLineIndex < depenValues.Length)
                        lineValues.Add(depenValues[nLineIndex]);
                }
            }

            AppendNullCellValues(lineValues, layoutData.ColumnSpan);
            return lineValues;
        }

        /// <summary>
        /// Turns a metadata value, or one element of an array value, into text by testing its type
        /// in order: string, long, double and int values, a single timestamp, a single unit's field
        /// text, and a trace type. Any other type gives an empty string.
        /// </summary>
        private string GetMetadataStringValue(Metadata oMetadataValue, int recordIndex)
        {
            string sValue = "";

            if (oMetadataValue is StringMetaDataBase)
            {
                if (oMetadataValue.IsArray)
                {
                    sValue = (oMetadataValue as StringMetaDataBase).ArrayValue[recordIndex];
                }
                else
                {
                    sValue = (oMetadataValue as StringMetaDataBase).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<long>)
            {
                if (oMetadataValue.IsArray)
                {
                    sValue = (oMetadataValue as CustomMetaDataBase<long>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    sValue = (oMetadataValue as CustomMetaDataBase<long>).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<double>)
            {
                if (oMetadataValue.IsArray)
                {
                    sValue = (oMetadataValue as CustomMetaDataBase<double>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    sValue = (oMetadataValue as CustomMetaDataBase<double>).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<System.Int32>)
            {
                if (oMetadataValue.IsArray)
                {
                    sValue = (oMetadataValue as CustomMetaDataBase<System.Int32>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    sValue = (oMetadataValue as CustomMetaDataBase<System.Int32>).Value.ToString();
                }
            }
            else if (oMetadataValue is Timestamp.TimestampSingle)
            {
                // Timestamps use the same millisecond text layout as absolute times from
                // GetIndependentTimeValue.
                sValue = (oMetadataValue as Timestamp.TimestampSingle).GetDateTimeValue().ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
            else if (oMetadataValue is Units.UnitsSingle)
            {
                Keysight.BenchVue.DataManagerShared.Units.units_struct unitValue = (oMetadataValue as Units.UnitsSingle).Unit;
                sValue = unitValue.unit.ToString();
            }
            else if (oMetadataValue is TraceType)
            {
                sValue = (oMetadataValue as TraceType).Value.ToString();
            }

            return sValue;
        }

        /// <summary>
        /// A text element shows its label in the first cell of every row it covers. Unlike the
        /// other handlers it does not pad to ColumnSpan, and outside its rows it returns no cells.
        /// </summary>
        private List<object> GetTextLayoutDataAtRow(TextLayoutData layoutData, long nLine)
        {
            List<object> oLineValues = new List<object>();

            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow)) return oLineValues;

            TextLayout textLayout = layoutData.layoutElement as TextLayout;

            oLineValues.Add(textLayout.Label);
            return oLineValues;
        }
        #endregion Data Mapping Modules

        #region Private Functions

        /// <summary>
        /// Starts a new Excel instance with one new workbook and keeps its first worksheet. The
        /// fields are overwritten, so the previous file must already have been saved and released,
        /// as Export does by calling SaveFile before SplitFile.
        /// </summary>
        private void Initialize()
        {
            _xlsApplication = new Excel.Application();

            // Create new Excel Workbook
            _xlsWorkBook = _xlsApplication.Workbooks.Add(Type.Missing);

            _xlsWorkSheet = (Excel.Worksheet)_xlsWorkBook.Worksheets[1];
        }

        /// <summary>
        /// Sends a row request to the handler for the element's layout data type; the first
        /// matching type wins. Types not listed add no cells here; charts are drawn later by
        /// FormatData.
        /// </summary>
        private List<object> GetDataAtRow(LayoutData layoutData, long nLine)
        {
            List<object> lineValues = new List<object>();

            if (layoutData is VariableLayoutData)
            {
                VariableLayoutData varLayoutData = (layoutData as VariableLayoutData);
                lineValues.AddRange(GetVariableLayoutDataAtRow(varLayoutData, nLine));
            }
            else if (layoutData is SingleDimensionLayoutData)
            {
                SingleDimensionLayoutData sgLayoutData = (layoutData as SingleDimensionLayoutData);
                lineValues.AddRange(GetSingleDimensionDataAtRow(sgLayoutData, nLine));
            }
            else if (layoutData is MetadataLayoutData)
            {
                MetadataLayoutData mtdLayoutData = (layoutData as MetadataLayoutData);
                lineValues.AddRange(GetMetadataLayoutDataAtRow(mtdLayoutData, nLine));
            }
            else if (layoutData is GroupLayoutData)
            {
                GroupLayoutData gpLayoutData = (layoutData as GroupLayoutData);
                lineValues.AddRange(GetGroupLayoutDataAtRow(gpLayoutData, nLine));
            }
            else if (layoutData is TextLayoutData)
            {
                TextLayoutData gpLayoutData = (layoutData as TextLayoutData);
                lineValues.AddRange(GetTextLayoutDataAtRow(gpLayoutData, nLine));
            }
            else if (layoutData is KeyValueTableLayoutData)
            {
                KeyValueTableLayoutData kvLayoutData = (layoutData as KeyValueTableLayoutData);
                lineValues.AddRange(GetKeyValuePairLayoutDataAtRow(kvLayoutData, nLine));
            }
            else if (layoutData is TableLayoutData)
            {
                TableLayoutData kvLayoutData = (layoutData as TableLayoutData);
                lineValues.AddRange(GetTableLayoutDataAtRow(kvLayoutData, nLine));
            }

            return lineValues;
        }

        /// <summary>
        /// Writes a buffer of rows to the current sheet in one Range value assignment, then adds
        /// hyperlinks cell by cell. Keys are sheet rows within the current file, and columns run
        /// from 1 to docColCount. Cells are filled by position in the buffer, so the keys must be
        /// consecutive, as Export produces them.
        /// </summary>
        private void WriteIntoExcel(SortedDictionary<long, List<object>> lineBuffer, long docColCount)
        {
            //2D Array
            object[,] lineArray = null;

            // Excel Cell Objects
            Excel.Range lineBufferTopLeft = null, lineBufferBottomRight = null, range = null, hyperLinksRange = null;
            List<Tuple<long, long, ExcelDocHyperLink>> lineBufferLocationsOfHyperLinks = new List<Tuple<long, long, ExcelDocHyperLink>>();

            if (lineBuffer.Count == 0)
                return;

            // ElementAt on a SortedDictionary follows key order, so these are the lowest and
            // highest rows. Example: keys 1 to 1001 give a block of 1001 rows.
            long lineBufferFirstKey = lineBuffer.ElementAt(0).Key;
            long lineBufferLastKey = lineBuffer.ElementAt(lineBuffer.Count - 1).Key;
            long lineBufferCount = lineBufferLastKey - lineBufferFirstKey + 1;
            
            // Get the bounding box for lineBuffer
            lineBufferTopLeft = _xlsWorkSheet.Cells[lineBufferFirstKey, 1];
            // The block always spans docColCount columns; lines shorter than that get Type.Missing
            // for the rest.
            lineBufferBottomRight = _xlsWorkSheet.Cells[lineBufferLastKey, docColCount];
            // Get the range
            range = _xlsWorkSheet.Range[lineBufferTopLeft, lineBufferBottomRight];

            // Create 2D array for the required range
            lineArray = new object[lineBufferCount, docColCount];
            for (int row = 0; row < lineBuffer.Count; row++)
            {
                // ElementAt walks the dictionary from its start on every call.
                KeyValuePair<long, List<object>> kvpLine = lineBuffer.ElementAt(row);
                List<object> line = kvpLine.Value;

                for (int col = 0; col < docColCount; col++)
                {
                    if (col < line.Count)
                    {
                        if (line[col] == null)
                        {
                            // Don't paste anything
                            lineArray[row, col] = Type.Missing;
                        }
                        else if (line[col].GetType() == typeof(ExcelDocHyperLink))
                        {
                            // Get the cell location and store it for adding hyperlink later
                            // Col + 1 because indexing of the list is zero based, but excel is one based
                            lineArray[row, col] = Type.Missing;
                            // Hyperlinks are not part of the value array. Their sheet row (the
                            // key) and one-based column are recorded, and the links are added
                            // after the bulk write.
                            lineBufferLocationsOfHyperLinks.Add(new Tuple<long, long, ExcelDocHyperLink>(kvpLine.Key, col + 1, (line[col] as ExcelDocHyperLink)));
                        }
                        else if (line[col].GetType() == typeof(double))
                        {
                            double val = (double)line[col];
                            // Infinite and NaN doubles become plus or minus 9.9E+37 before
                            // reaching Excel.
                            if (Double.IsPositiveInfinity(val) || Double.IsNaN(val))
                                val = 9.9E+37;
                            else if (Double.IsNegativeInfinity(val))
                                val = -9.9E+37;

                            lineArray[row, col] = val;
                        }
                        else if(line[col].GetType() == typeof(string))
                        {
                            string tempStr = (string)line[col];
                            // Strings longer than 8000 characters keep only their first 8000;
                            // Remove(8000) drops everything from that index on.
                            int maxLengthPerCell = 8000;
                            if (tempStr.Length > maxLengthPerCell)
                            {
                                string requireStr = tempStr.Remove(maxLengthPerCell);
                                lineArray[row, col] = requireStr;
                            }
                            else
                            {
                                lineArray[row, col] = tempStr;
                            }
                        }
                        else
                        {
                            // All other values, including numbers of types other than double, go
                            // to Excel unchanged.
                            lineArray[row, col] = line[col];
                        }
                    }
                    else
                    {
                        // don't paste anything to this cell
                        lineArray[row, col] = Type.Missing;
                    }
                }
            }
            //set the range to equal the 2d array
            range.set_Value(Type.Missing, lineArray);
            lineArray = null;

            // Each Range obtained through COM is released explicitly, and the local reference is
            // then cleared.
            ReleaseComObjects(range);
            ReleaseComObjects(lineBufferTopLeft);
            ReleaseComObjects(lineBufferBottomRight);
            range = null;
            lineBufferTopLeft = null;
            lineBufferBottomRight = null;

            // Add all the hyperlinks
            for (int i = 0; i < lineBufferLocationsOfHyperLinks.Count; i++)
            {
                // topLeft and bottomRight are the same cell, so each hyperlink range is a single
                // cell.
                Excel.Range topLeft = _xlsWorkSheet.Cells[lineBufferLocationsOfHyperLinks[i].Item1, lineBufferLocationsOfHyperLinks[i].Item2];
                Excel.Range bottomRight = _xlsWorkSheet.Cells[lineBufferLocationsOfHyperLinks[i].Item1, lineBufferLocationsOfHyperLinks[i].Item2];
                hyperLinksRange = _xlsWorkSheet.Range[topLeft, bottomRight];

                // The link's Path is the address, and its Label is the text shown in the cell.
                _xlsWorkSheet.Hyperlinks.Add(hyperLinksRange, lineBufferLocationsOfHyperLinks[i].Item3.Path, Type.Missing, Type.Missing, lineBufferLocationsOfHyperLinks[i].Item3.Label);

                ReleaseComObjects(hyperLinksRange);
                ReleaseComObjects(topLeft);
                ReleaseComObjects(bottomRight);
                hyperLinksRange = null;
                topLeft = null;
                bottomRight = null;
            }
            lineBufferLocationsOfHyperLinks.Clear();
        }

        /// <summary>
        /// Applies time number formats, charts, left alignment and fonts to the part of an element
        /// that lies in the current file. Groups recurse into their unmasked children and stop when
        /// cancellation is requested; every other element is formatted directly.
        /// </summary>
        private void FormatData(LayoutData oLayoutData)
        {
            Type layoutDataType = oLayoutData.GetType();

            if (layoutDataType == typeof(GroupLayoutData))
            {
                foreach (LayoutData childLayoutData in (oLayoutData as GroupLayoutData).LayoutElementData)
                {
                    if (childLayoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.Excel))
                        continue;

                    FormatData(childLayoutData);

                    // Cancellation has been requested?
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        _exportCancelled = true;
                        break;
                    }
                }
            }
            else
            {
                long fromRow = oLayoutData.DataStartRow;
                long toRow = oLayoutData.DataEndRow;
                long fromColumn = oLayoutData.DataStartCol;
                long toColumn = oLayoutData.DataEndCol;

                // The element's absolute range is clamped to the current file's rows and shifted
                // by the rows of earlier files. Example: with 1000-row files, the second file
                // holds rows 1001 to 2000. An element at rows 950 to 1200 has fromRow clamped to
                // 1001, which becomes 1, and toRow 1200 becomes 200.
                if (fromRow <= _nCurrentFileFirstRow)
                    fromRow = _nCurrentFileFirstRow - (_fileCounter - 1) * _nExcelRowsLimit;
                else
                    fromRow = oLayoutData.DataStartRow - (_fileCounter - 1) * _nExcelRowsLimit;

                if (toRow >= _nCurrentFileLastRow)
                    toRow = _nCurrentFileLastRow - (_fileCounter - 1) * _nExcelRowsLimit;
                else
                    toRow = oLayoutData.DataEndRow - (_fileCounter - 1) * _nExcelRowsLimit;


                if (layoutDataType == typeof(VariableLayoutData))
                {
                    VariableLayout varLayout = (oLayoutData.layoutElement as VariableLayout);
                    VariableLayoutEntity[] variableEntries = varLayout.VariableEntries;
                    // Only the first entry's time settings decide the format of the independent
                    // cells.
                    if (variableEntries != null && variableEntries.Length > 0)
                    {
                        if (variableEntries[0].IsIndepdataATime)
                        {
                            // Vertical layouts hold the time stamps in the element's first column
                            // from fromRow to toRow; horizontal ones hold them in fromRow across
                            // the element's columns.
                            if (varLayout.Orientation == LayoutOrientationEnum.vertical)
                            {
                                Excel.Range fromCell = _xlsWorkSheet.Cells[fromRow, fromColumn];
                                Excel.Range toCell = _xlsWorkSheet.Cells[toRow, fromColumn];
                                Excel.Range columnRange = _xlsWorkSheet.Range[fromCell, toCell];
                                // Absolute times get a date-and-time format; relative seconds get
                                // a scientific format.
                                if (!variableEntries[0].UseRelativeTime)
                                {
                                    columnRange.Cells.NumberFormat = "yyyy-MM-dd HH:mm:ss.000";
                                }
                                else
                                {
                                    columnRange.Cells.NumberFormat = "0.00000E+00";
                                }
                            }
                            else
                            {
                                Excel.Range fromCell = _xlsWorkSheet.Cells[fromRow, fromColumn];
                                Excel.Range toCell = _xlsWorkSheet.Cells[fromRow, toColumn];
                                Excel.Range columnRange = _xlsWorkSheet.Range[fromCell, toCell];
                                if (!variableEntries[0].UseRelativeTime)
                                {
                                    columnRange.Cells.NumberFormat = "yyyy-MM-dd HH:mm:ss.000";
                                }
                                else
                                {
                                    columnRange.Cells.NumberFormat = "0.00000E+00";
                                }
                            }
                        }
                    }
                }
                else if (layoutDataType == typeof(ChartLayoutData))
                {
                    // A status message is raised before each chart is built.
                    string strStatusMessage = CommonStringProvider.Instance.AppStringProvider.GetString("PlottingExcelChart");
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, strStatusMessage, false, "");

                    ChartLayoutData chartLayoutData = (oLayoutData as ChartLayoutData);
                    SerializeChartLayoutData(chartLayoutData);
                }

                // Every non-group element, charts included, is left-aligned and given the
                // formatter's font over its clamped range.
                Excel.Range fromDataCell = _xlsWorkSheet.Cells[fromRow, fromColumn];
                Excel.Range toDataCell = _xlsWorkSheet.Cells[toRow, toColumn];
                Excel.Range dataRange = _xlsWorkSheet.Range[fromDataCell, toDataCell];
                dataRange.Cells.HorizontalAlignment = Excel.XlHAlign.xlHAlignLeft;

                // format the data
                LayoutElementFormator dataFormator = oLayoutData.layoutElement.Formator;
                if (dataFormator != null)
                {
                    System.Drawing.Font dataFont = dataFormator.ItemFont;
                    if (dataFont != null)
                    {
                        dataRange.Cells.Font.Name = dataFont.Name;
                        dataRange.Cells.Font.Size = dataFont.Size;
                        dataRange.Cells.Font.Bold = dataFont.Bold;
                        dataRange.Cells.Font.Italic = dataFont.Italic;
                        dataRange.Cells.Font.Underline = dataFont.Underline;
                    }
                }

                ReleaseComObjects(dataRange);
                ReleaseComObjects(toDataCell);
                ReleaseComObjects(fromDataCell);
            }
        }

        /// <summary>
        /// Adds a line chart at the chart's location and size for the element named by
        /// DataSourceName, covering that element's part in the current file. The first column
        /// (vertical) or first row (horizontal) is left out of the source range, and series are
        /// named from the element's labels.
        /// </summary>
        private void SerializeChartLayoutData(ChartLayoutData oLayoutData)
        {
            // No chart is added when the data range has more than 32000 rows or columns, or more
            // than 32000 * 8 = 256000 cells. Example: 30000 rows by 10 columns is 300000 cells and
            // gets no chart.
            const int MAX_ROW_ALLOWED = 32000;
            const long MAX_ELEMENTS_ALLOWED = 32000 * 8;
            ChartLayout chartLayout = (oLayoutData.layoutElement as ChartLayout);
            // A data source that cannot be found gives no chart.
            LayoutData oElementLayout = _Data.GetElementLayoutData(chartLayout.DataSourceName);
            if (oElementLayout == null)
                return; // EARLY EXIT 

            long fromRow = oElementLayout.DataStartRow;
            long fromCol = oElementLayout.DataStartCol;
            long toRow = oElementLayout.DataEndRow;
            long toCol = oElementLayout.DataEndCol;

            // Rows are clamped to the current file and shifted exactly as in FormatData.
            if (fromRow <= _nCurrentFileFirstRow)
                fromRow = _nCurrentFileFirstRow - (_fileCounter - 1) * _nExcelRowsLimit;
            else
                fromRow = oElementLayout.DataStartRow - (_fileCounter - 1) * _nExcelRowsLimit;

            if (toRow >= _nCurrentFileLastRow)
                toRow = _nCurrentFileLastRow - (_fileCounter - 1) * _nExcelRowsLimit;
            else
                toRow = oElementLayout.DataEndRow - (_fileCounter - 1) * _nExcelRowsLimit;

            // Vertical layouts drop their first column and horizontal layouts their first row from
            // the charted range.
            if (oElementLayout.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                fromCol = fromCol + 1;
            else
                fromRow = fromRow + 1;


            if ((toRow - fromRow + 1 > MAX_ROW_ALLOWED) || (toCol - fromCol + 1 > MAX_ROW_ALLOWED))
                return; // EARLY EXIT 

            long elementCount = (toRow - fromRow + 1) * (toCol - fromCol + 1);
            if (elementCount > MAX_ELEMENTS_ALLOWED)
                return; // EARLY EXIT 

            Point chartPos = chartLayout.Location;

            Excel.Range chartFirstCell = _xlsWorkSheet.Cells[fromRow, fromCol];
            Excel.Range chartLastCell = _xlsWorkSheet.Cells[toRow, toCol];

            // ChartObjects().Add takes left, top, width and height in points.
            Excel.Chart xlChart = _xlsWorkSheet.ChartObjects().Add(chartPos.X, chartPos.Y, chartLayout.Width, chartLayout.Height).Chart;
            Excel.Range valueRange = _xlsWorkSheet.Range[chartFirstCell, chartLastCell];

            // Chart and axis titles, hidden category tick labels and the removal of gridlines
            // apply only for version 12.0 or later.
            if (Utility.GetExcelVersion() >= 12.0)
            {
                xlChart.HasTitle = true;
                xlChart.ChartTitle.Text = chartLayout.Label;
                Excel.Axis xAxis = xlChart.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary);
                xAxis.HasTitle = true;
                xAxis.AxisTitle.Text = chartLayout.XAxisTitle;
                xAxis.HasMajorGridlines = false;
                xAxis.HasMinorGridlines = false;
                xAxis.TickLabelPosition = Excel.XlTickLabelPosition.xlTickLabelPositionNone;

                Excel.Axis yAxis = xlChart.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary);
                yAxis.HasTitle = true;
                yAxis.AxisTitle.Text = chartLayout.YAxisTitle;
                yAxis.HasMajorGridlines = false;
                yAxis.HasMinorGridlines = false;
            }
            // The whole range becomes the chart's source, and the chart type is then set to a line
            // chart.
            xlChart.SetSourceData(valueRange, missingValue);
            xlChart.ChartType = Excel.XlChartType.xlLine;
            // The enumerator walks the series created by SetSourceData in order.
            IEnumerator seriesEnumerator = ((Excel.SeriesCollection)xlChart.SeriesCollection()).GetEnumerator();
            if (oElementLayout is VariableLayoutData)
            {
                foreach (VariableLayoutEntity varEntry in (oElementLayout.layoutElement as VariableLayout).VariableEntries)
                {
                    string[] legend = varEntry.DepenLabels;

                    foreach (string s in legend)
                    {
                        // Dependent labels are given to series in order across all entries; extra
                        // labels or extra series are left as they are.
                        if (seriesEnumerator.MoveNext())
                        {
                            Excel.Series series = seriesEnumerator.Current as Excel.Series;
                            series.Name = s;
                        }
                    }
                }
            }
            else if (oElementLayout is SingleDimensionLayoutData)
            {
                SingleDimensionLayout singleDimenLayout = (oElementLayout.layoutElement as SingleDimensionLayout);
                if (seriesEnumerator.MoveNext())
                {
                    Excel.Series series = seriesEnumerator.Current as Excel.Series;
                    series.Name = singleDimenLayout.Label;
                }
            }

            //Explicitly release Excel Object to avoid RCW warning.
            ReleaseComObjects(valueRange);
            valueRange = null;

            ReleaseComObjects(chartLastCell);
            chartLastCell = null;

            ReleaseComObjects(chartFirstCell);
            chartFirstCell = null;
        }

        /// <summary>
        /// Pads a row with nulls up to ColSpan cells; longer rows are left unchanged. Example: 3
        /// cells with ColSpan 5 get two nulls. WriteIntoExcel later turns the nulls into
        /// Type.Missing.
        /// </summary>
        internal void AppendNullCellValues(List<object> lineValue, long ColSpan)
        {
            if (lineValue.Count < ColSpan)
            {
                for (long nIndex = ColSpan - lineValue.Count; nIndex > 0; nIndex--)
                {
                    lineValue.Add(null);
                }
            }
        }

        /// <summary>
        /// Releases the runtime callable wrapper's reference to a COM object; null and non-COM
        /// arguments are ignored. Assigning null here changes only the local parameter, so callers
        /// clear their own variables afterwards.
        /// </summary>
        private void ReleaseComObjects(object comObject)
        {
            if (comObject != null)
            {
                if (System.Runtime.InteropServices.Marshal.IsComObject(comObject))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
                    comObject = null;
                }
            }
        }

        /// <summary>
        /// Finishes the current workbook: it formats every unmasked top-level element, auto-fits
        /// the columns, saves unless the export was cancelled, closes the workbook and quits Excel.
        /// Export calls it with false, false at each split and with true and the document's open
        /// flag for the last file. A license-expired failure becomes a notification; any other
        /// exception is rethrown after the finally block.
        /// </summary>
        private void SaveFile(bool raiseSaveNotification, bool openDocAfterExporting)
        {
            try
            {
                BVDocument oDoc = _Data.layoutElement as BVDocument;
                // Formatting happens here, not while rows are written, because it needs the final
                // row range of the current file.
                foreach (LayoutData layoutData in _Data.LayoutElementData)
                {
                    if (layoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.Excel))
                        continue;

                    FormatData(layoutData);
                    
                    // Cancellation has been requested?
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        _exportCancelled = true;
                        break;
                    }
                }

                // AutoFit columns
                _xlsApplication.Columns.AutoFit();
                // Alerts are off during SaveAs so Excel shows no prompts, and they are turned back
                // on afterwards.
                _xlsApplication.DisplayAlerts = false;

                if (!_exportCancelled)
                {
                    if (raiseSaveNotification)
                    {
                        string strStatusMessage = CommonStringProvider.Instance.AppStringProvider.GetString("SavingExportDocument");
                        RaiseExportStatusNotification(oDoc, strStatusMessage, false, "");
                    }

                    // Saved with exclusive access, in the format matching the extension chosen in
                    // Export.
                    _xlsWorkBook.SaveAs(_filePathWithExt, _savingFormat,
                        missingValue, missingValue, missingValue, missingValue,
                        Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive,
                        missingValue, missingValue, missingValue, missingValue, missingValue);
                }
                _xlsApplication.DisplayAlerts = true;
                _xlsWorkBook.Close(!_exportCancelled, missingValue, missingValue);
                _xlsApplication.Quit();
                // Clearing the fields here leaves the finally block to release only the worksheet.
                // If an exception comes before this point they stay set, and the finally block
                // closes the workbook without saving and quits Excel.
                _xlsWorkBook = null;
                _xlsApplication = null;
                if (openDocAfterExporting && !_exportCancelled)
                {
                    // With several files, Explorer opens with the last file selected; with one
                    // file, it opens in a new visible Excel instance. An exception while opening
                    // is reported only when it is a license-expired failure.
                    if (_fileCounter > 1)
                        System.Diagnostics.Process.Start("explorer.exe", "/select," + _filePathWithExt);
                    else
                    {
                        Excel.Workbook xlWorkbook = null;
                        try
                        {
                            Excel.Application xlApplication = new Excel.Application();
                            xlApplication.Visible = true;
                            xlWorkbook = xlApplication.Workbooks.Open(_filePathWithExt, 0, false, missingValue, missingValue, missingValue,
                                                        false, Excel.XlPlatform.xlWindows, true,
                                                        false, 0, true,
                                                        false, false, System.Type.Missing);
                            ((Excel.Worksheet)xlWorkbook.Sheets[1]).Activate();
                            xlWorkbook.Activate();
                        }
                        catch (Exception ex)
                        {
                            if (ex.GetBaseException().Message.IsLicenseExpiredMessage())
                            {
                                RaiseExportStatusNotification(oDoc, new DataManagerException(DataManagerException.ErrorNumberEnum.LicenseExpired, CommonStringProvider.Instance.AppErrorMsgProvider.GetString((-10003).ToString())), false, "");
                            }
                        }
                        xlWorkbook = null;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.GetBaseException().Message.IsLicenseExpiredMessage())
                {
                    BVDocument oDoc = _Data.layoutElement as BVDocument;
                    RaiseExportStatusNotification(oDoc, new DataManagerException(DataManagerException.ErrorNumberEnum.LicenseExpired, CommonStringProvider.Instance.AppErrorMsgProvider.GetString((-10003).ToString())), false, "");
                }
                else
                    throw ex;
            }
            finally
            {
                // Runs on every path: the worksheet reference is released, and a workbook or Excel
                // instance left open by an exception is closed without saving and quit.
                if (_xlsWorkSheet != null)
                {
                    ReleaseComObjects(_xlsWorkSheet);
                    _xlsWorkSheet = null;
                }

                // Cleanup
                if (_xlsWorkBook != null)
                {
                    _xlsWorkBook.Close(false, missingValue, missingValue);
                    ReleaseComObjects(_xlsWorkBook);
                    _xlsWorkBook = null;
                }

                // Cleanup
                if (_xlsApplication != null)
                {
                    _xlsApplication.Quit();
                    ReleaseComObjects(_xlsApplication);
                    _xlsApplication = null;
                }
            }
        }

        /// <summary>
        /// Picks the next free split name and opens a new workbook for it. Starting from the
        /// current counter, numbers are tried until "&lt;name&gt; Split-&lt;n&gt;&lt;ext&gt;" does
        /// not exist in the directory: for example "run Split-0.xlsx" for the second file, then
        /// "run Split-1.xlsx" once that one is saved. The first file keeps its plain name, and
        /// SaveFile must have run first.
        /// </summary>
        private void SplitFile()
        {
            string fileDirectory = System.IO.Path.GetDirectoryName(_filePathWithExt);
            while (System.IO.File.Exists(
                    System.IO.Path.Combine(fileDirectory, (_fileName + _splitPostFix + _splitFileNamePostFixCounter.ToString() + _fileExtension))
                    ) == true)
            {
                _splitFileNamePostFixCounter++;
            }

            _filePathWithExt = System.IO.Path.Combine(fileDirectory, (_fileName + _splitPostFix + _splitFileNamePostFixCounter.ToString() + _fileExtension));
            Initialize();
            // Incremented after Initialize, so the row offset used by Export, FormatData and
            // SerializeChartLayoutData moves to the new file.
            _fileCounter++;
        }
        #endregion Private Functions
    }
}
