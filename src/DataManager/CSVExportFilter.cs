/*
 * Writes a document layout to a CSV file one text row at a time. Export builds each row through
 * GetDataAtRow, which sends the row number to a per-layout builder for variables, single-dimension
 * data, metadata, groups, text, key-value tables or tables. Groups call back into GetDataAtRow for
 * their children. Each builder pads its row to the layout's column span with
 * AppendRequireCSVSeperator, so blocks stay aligned when a group joins them. Namespace, datalog,
 * image and byte-array cells are written to separate files beside the CSV, and the cell holds only
 * the new file's name. Those side exports share the cancellation token and forward their progress
 * through the status handler.
 */
using Keysight.BenchVue.Common;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerShared;
using TraceType = Keysight.BenchVue.DataManagerShared.TraceType;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// Export filter for the CSV target. Only the document-level fields below are shared between
    /// methods. _document and _filePathWithExt must be set by Export before any row builder or
    /// serializer runs, because the row builders and serializers read them.
    /// </summary>
    public class CSVExportFilter : ExportFilter
    {
        /// <summary>
        /// Root layout data for the whole export. Export reads it as the document, and Close
        /// disposes it.
        /// </summary>
        FileExport.ExportDocumentData _exportDocumentData = null;
        /// <summary>
        /// Document being exported. It supplies the column separator, the target path and the
        /// export options that every row builder reads.
        /// </summary>
        BVDocument _document = null;
        DataManager _dataManager = null;
        /// <summary>
        /// Open only inside Export. It is null before Export starts and after Export ends, whether
        /// Export succeeds or fails.
        /// </summary>
        StreamWriter _streamWriter = null;
        /// <summary>
        /// The comparison in Export ignores case, so ".csv" and ".CSV" both count as already
        /// matching.
        /// </summary>
        const string pathExtension = ".CSV";
        /// <summary>
        /// Set when cancellation stops the row loop. It is used afterwards to skip opening the
        /// output folder.
        /// </summary>
        bool _exportCancelled = false;
        /// <summary>
        /// Kept in a field so that nested exports started while a cell is serialized use the same
        /// token as the main export.
        /// </summary>
        CancellationToken _cancellationToken;
        /// <summary>
        /// Final output path with the extension applied. Side files for images, bytes, datalogs and
        /// namespaces are placed in the directory of this path.
        /// </summary>
        string _filePathWithExt = "";

        /// <summary>
        /// Only stores the collaborators. No file work happens until Export is called.
        /// </summary>
        public CSVExportFilter(DataManager odataMnaager, FileExport.ExportDocumentData oData)
        {
            _exportDocumentData = oData;
            _dataManager = odataMnaager;
        }

        /// <summary>
        /// No exception is caught here. Errors from validation, writing or row building reach the
        /// caller after the finally block closes any open writer.
        /// </summary>
        public override void Export(CancellationToken cancellationToken)
        {
            try
            {
                _cancellationToken = cancellationToken;
                // The root layout element is expected to be a BVDocument. Its ExportFilePath,
                // OverWriteExisting and OpenDocAfterExporting settings drive the rest of the
                // method.
                _document = _exportDocumentData.layoutElement as BVDocument;
                _filePathWithExt = _document.ExportFilePath;
                // Path.GetExtension returns an empty string when the path has no extension. In
                // that case ".CSV" is appended, so "run1" becomes "run1.CSV".
                string extension = Path.GetExtension(_filePathWithExt);
                if (string.IsNullOrEmpty(extension))
                {
                    _filePathWithExt = _document.ExportFilePath + pathExtension;
                }
                else if (String.Compare(extension, pathExtension, true) != 0)
                {
                    // A different extension is kept and ".CSV" is appended after it, so "run1.txt"
                    // becomes "run1.txt.CSV". A path that already ends in ".csv" is left
                    // unchanged.
                    _filePathWithExt = _document.ExportFilePath + pathExtension;
                }
               
                // When the target exists and overwriting is off, the method throws before any file
                // is opened, so the existing file is left untouched.
                if (File.Exists(_filePathWithExt) && _document.OverWriteExisting == false)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.EFileAlreadyExists, "Can not export data as file already exist");
                }

                if (File.Exists(_filePathWithExt) && _document.OverWriteExisting == true)
                {
                    // The old file is deleted first, so the new writer always starts from an empty
                    // file.
                    File.Delete(_filePathWithExt);
                }

                // The writer is opened with append set to false and UTF-8 encoding. Every row
                // written below goes through it.
                _streamWriter = new StreamWriter(_filePathWithExt, false, Encoding.UTF8);

                long lineNo = 1;
                long colNo = 1;
                // Positions are compiled from row 1, column 1 before the spans are read. The whole
                // document then covers rows 1 through RowSpan, and the row builders test their own
                // DataStartRow and DataEndRow ranges against this same numbering.
                _exportDocumentData.CompileLayoutPosition(lineNo, colNo, FileExportTypeEnum.CSV);
                _exportDocumentData.DataEndRow = _exportDocumentData.RowSpan;
                _exportDocumentData.DataEndCol = _exportDocumentData.ColumnSpan;
               
                StringBuilder builder = new StringBuilder();

                // Progress step in percent. Despite its name, this is added to the next threshold
                // each time a notification is raised.
                int oldPercentage = 2;
                int percentageComplete = 0;
                // Rows are buffered and written to disk once more than this many have been
                // collected. With 1000, the first write happens after the 1001st row.
                int loopCounter = 1000;
                int accumulator = 0;

                for (lineNo = 1; lineNo <= _exportDocumentData.DataEndRow; lineNo++)
                {    
                    // Each row ends with CR LF whatever the platform's newline is.
                    string exportLine = GetDataAtRow(_exportDocumentData,lineNo) + "\r\n";
                    builder.Append(exportLine);
                    accumulator++;
                    // Cancellation is checked only after the current row has been appended. The
                    // buffered rows, including this one, are still written after the loop, so a
                    // cancelled export leaves a file holding every row up to that point.
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        _exportCancelled = true;
                        break;
                    }

                    if (accumulator > loopCounter)
                    {
                        _streamWriter.Write(builder.ToString());
                        builder.Clear();
                        accumulator = 0;
                    }

                    // Percent done, rounded by Convert.ToInt32. With DataEndRow 200, row 1 gives
                    // 0.5, which rounds to 0 and passes the first threshold of 0; the threshold
                    // then moves to 2. Row 4 gives 2, which raises the next notification.
                    int p = (Convert.ToInt32((Convert.ToDouble(lineNo) / Convert.ToDouble(_exportDocumentData.DataEndRow)) * 100));
                    // Only rows that reach the moving threshold raise an event. This gives roughly
                    // one notification per 2 percent instead of one per row.
                    if (p >= percentageComplete)
                    {
                        RaiseExportStatusNotification(_document, p, false, "");
                        percentageComplete+=oldPercentage;
                    }
                }
                // Flushes whatever the batching left over, including the partial batch after a
                // cancellation.
                if(builder.Length > 0 )
                {
                    _streamWriter.Write(builder.ToString());
                    builder.Clear();
                }
                _streamWriter.Flush();
                _streamWriter.Close();
                // Nulling the field here stops the finally block from closing the writer a second
                // time on the success path.
                _streamWriter = null;
                // The folder is opened only for an export that finished without cancellation.
                if (_document.OpenDocAfterExporting && !_exportCancelled)
                {
                    Utility.OpenFolderAndSelectFile(_filePathWithExt);
                }
            }
            finally
            {
                // Reached with a non-null writer only when an exception left the file open.
                // Closing it releases the file handle before the exception propagates.
                if (_streamWriter != null)
                {
                    _streamWriter.Close();
                }
                _streamWriter = null;
            }
        }

        /// <summary>
        /// Disposes the root layout data and clears the field. Export must not be called again
        /// after Close, because Export reads that field first.
        /// </summary>
        public override void Close()
        {
            if (null != _exportDocumentData)
            {
                _exportDocumentData.Dispose();
            }
            _exportDocumentData = null;
        }

        /// <summary>
        /// Builds one row of a variable layout. In vertical orientation, variables are columns: the
        /// first row holds labels, and each later row holds one sample index. In horizontal
        /// orientation, variables are rows: the first row is the independent axis, and each later
        /// row is one dependent series. Rows outside the layout's range still return separators, so
        /// blocks to the right stay in their columns.
        /// </summary>
        private string GetVariableLayoutDataAtRow(FileExport.VariableLayoutData layoutData, long lineNo)
        {
            string lineValue = "";
            if ((lineNo < layoutData.DataStartRow) || (lineNo > layoutData.DataEndRow))
            {
                return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
            }
            VariableLayoutEntity[] entities = (layoutData.layoutElement as VariableLayout).VariableEntries;
            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                // Header row. Only the first entity contributes its independent label, because
                // later entities reach the else branch once lineValue is non-empty. All entities
                // therefore share a single independent column, followed by every dependent label
                // in order.
                if (lineNo == layoutData.DataStartRow)
                {
                    foreach (VariableLayoutEntity entity in entities)
                    {
                        if (string.IsNullOrEmpty(lineValue))
                        {
                            lineValue = entity.IndepLabel;
                            foreach (string depDataLabel in entity.DepenLabels)
                            {
                                lineValue += _document.ColumnSeperator + depDataLabel;
                            }
                        }
                        else
                        {
                            foreach (string depDataLabel in entity.DepenLabels)
                            {
                                lineValue += _document.ColumnSeperator + depDataLabel;
                            }
                        }
                    }
                }
                else
                {
                    long currentLineIndex = lineNo - (layoutData.DataStartRow + 1);
                    foreach (VariableLayoutEntity entity in entities)
                    {
                        BVDataItem indepData = layoutData.GetIndependentData(entity);
                        if (indepData != null)
                        {
                            // The independent value is written only while the row is still empty.
                            // In practice it comes from the first entity with independent data,
                            // and the independent columns of later entities are not written.
                            if (String.IsNullOrEmpty(lineValue))
                            {
                                if ((indepData != null) && (currentLineIndex < indepData.NumElements))
                                {
                                    if (entity.IsIndepdataATime)
                                    {
                                        lineValue = GetIndependentTimeValue(indepData, currentLineIndex, entity.timeFormat, entity.TimeInMicroSecondResolution, entity.UseRelativeTime);
                                    }
                                    else
                                    {
                                        lineValue = indepData.GetItemAsString(currentLineIndex);
                                    }
                                }
                            }
                            BVDataItem[] depDatas = layoutData.GetDependentData(entity);
                            foreach (BVDataItem depData in depDatas)
                            {
                                // A sample past the end of a shorter series, or one the layout
                                // marks as null, becomes an empty cell. Only the separator is
                                // added, so later columns keep their positions.
                                if (currentLineIndex < depData.NumElements && !layoutData.IsNullValue(entity, currentLineIndex))
                                {
                                    // Add complex seperator as well
                                    if (depData.TypeOfOneElement == typeof(System.Numerics.Complex))
                                    {
                                        System.Numerics.Complex complexVal = depData.GetItemAsComplex(currentLineIndex);
                                        lineValue += _document.ColumnSeperator + complexVal.Real.ToString() + _document.ColumnSeperator + complexVal.Imaginary.ToString();
                                    }
                                    else
                                    {
                                        string strDepVal = "";

                                        // String cells whose content type marks them as
                                        // references, images or byte arrays are written out to
                                        // separate files. The cell then holds only the name of the
                                        // file produced. Variant cells are formatted by their own
                                        // content type.
                                        if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.NamespaceReference)
                                        {
                                            strDepVal = SerializeNamespaceData(layoutData, entity, depData.GetItemAsString(currentLineIndex));
                                        }
                                        else if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.DatalogReference)
                                        {
                                            strDepVal = SerializeAppDatalogData(layoutData, entity, depData.GetItemAsString(currentLineIndex));
                                        }
                                        else if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.Image)
                                        {
                                            strDepVal = SerializeImageData(layoutData, entity, depData.GetItemAsString(currentLineIndex));
                                        }
                                        else if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.ByteArray)
                                        {
                                            strDepVal = SerializeByteArrayData(layoutData, entity, depData.GetItemAsString(currentLineIndex));
                                        }
                                        else if (depData.TypeOfOneElement == typeof(BVVariant) && layoutData.GetContentType(entity) == ContentType.ContentTypeEnum.Variant)
                                        {
                                            strDepVal = SerializeVariantData(layoutData, entity, depData.GetItemAsVariant(currentLineIndex));
                                        }
                                        else
                                        {
                                            strDepVal = depData.GetItemAsString(currentLineIndex);
                                        }
                                        lineValue += _document.ColumnSeperator + strDepVal;
                                    }
                                }
                                else
                                {
                                    lineValue += _document.ColumnSeperator;
                                }
                            }
                        }
                    }
                }
            }
            else//Horizontal
            {
                if (lineNo == layoutData.DataStartRow)
                {
                    // The horizontal header row uses only the first entity's independent data, and
                    // spreads it across the row after that entity's label. This indexes
                    // entities[0] directly, so the layout is expected to have at least one entity.
                    VariableLayoutEntity entity = entities[0];
                    BVDataItem indepData = layoutData.GetIndependentData(entity);
                    if (indepData == null)
                    {
                        // With no independent data, the header row is just padding to the column
                        // span.
                        return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
                    }
                    lineValue = entity.IndepLabel;
                    for (long i = 0; i < indepData.NumElements; i++)
                    {
                        if (entity.IsIndepdataATime)
                        {
                            lineValue += _document.ColumnSeperator + GetIndependentTimeValue(indepData, i, entity.timeFormat, entity.TimeInMicroSecondResolution, entity.UseRelativeTime);
                        }
                        else
                        {
                            lineValue += _document.ColumnSeperator + indepData.GetItemAsString(i);
                        }
                    }
                }
                else
                {
                    lineValue = GetHorizontalLayoutDataItemValueAtLine(layoutData, lineNo, _document.ColumnSeperator);
                }
            }
            // Every vertical or horizontal path ends here, so the row always has at least
            // ColumnSpan cells.
            return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
        }

        /// <summary>
        /// Exports a referenced namespace as its own CSV file beside the main output, and returns
        /// the name to place in the cell. The reference name itself is returned when it is empty,
        /// when the namespace is not found, when the namespace has no CSV export layout, or when
        /// the nested export throws.
        /// </summary>
        private string SerializeNamespaceData(FileExport.VariableLayoutData layoutData, VariableLayoutEntity varEntity, string refNamespaceName)
        {
            string depValue = refNamespaceName;
            if (string.IsNullOrEmpty(refNamespaceName))
            {
                return depValue;
            }
            string refNamespaceExportFileName = refNamespaceName;
            VarHandle varHandle = varEntity.ExportVariable;
            // This lookup runs before the try block, so an exception here is not logged in this
            // method and reaches Export's caller.
            DatasetNamespace trace = _dataManager.GetDatasetFromHandle(varHandle.Dataset).GetNamespace(refNamespaceName);
            if (trace == null)
            {
                return depValue;
            }
            try
            {
                BVDataBundle bundle = trace.GetMetadata();

                // Only namespaces that carry an ExportLayout with a CSV document layout are
                // exported. For any other namespace, the cell keeps the reference name.
                if (bundle.ContainsMetadata<DataManagerShared.ExportLayout>())
                {
                    BVDocument exportLayout = bundle.Get<DataManagerShared.ExportLayout>().GetDocumentLayout(FileExportTypeEnum.CSV);
                    if (exportLayout != null)
                    {
                        string dir = Path.GetDirectoryName(_filePathWithExt);
                        string fileName = refNamespaceName;
                        if (bundle.ContainsMetadata<DisplayName>())
                        {
                            fileName = bundle.Get<DisplayName>().Value;
                        }
                        // The display name is preferred over the namespace name. It is then passed
                        // through EnsureValidFilename, with "Traces" as its second argument,
                        // before being used as a file name.
                        fileName = Utility.EnsureValidFilename(fileName, "Traces");
                        refNamespaceExportFileName = System.IO.Path.Combine(dir, fileName + pathExtension);
                        // Numbers are appended until a free name is found. If "Trace.CSV" exists,
                        // "Trace1.CSV" is tried, then "Trace2.CSV", and so on, and the chosen base
                        // name becomes fileName.
                        if (System.IO.File.Exists(refNamespaceExportFileName))
                        {
                            int fileNumber = 1;
                            string nameString = fileName + fileNumber.ToString();
                            refNamespaceExportFileName = System.IO.Path.Combine(dir, nameString + pathExtension);
                            while (System.IO.File.Exists(refNamespaceExportFileName))
                            {
                                fileNumber++;
                                nameString = fileName + fileNumber.ToString();
                                refNamespaceExportFileName = System.IO.Path.Combine(dir, nameString + pathExtension);
                            }
                            fileName = nameString;
                        }
                        // The path is given to the nested export without an extension. The
                        // extension is added by whatever filter CreateExportFilter returns.
                        refNamespaceExportFileName = Path.Combine(dir, fileName);
                        exportLayout.ExportFilePath = refNamespaceExportFileName;
                        exportLayout.PluginName = "";
                        // Overwriting is allowed because the name was already checked to be free.
                        // The nested export's own check then does not get in the way.
                        exportLayout.OverWriteExisting = true;
                        exportLayout.OpenDocAfterExporting = false;
                        // Points the nested layout at the namespace's own handle, so its rows are
                        // read from that namespace rather than from the outer dataset.
                        exportLayout.ReferenceDataset = trace.GetHandle();
                        ExportFilter filter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, exportLayout);
                        // The nested filter's status events are forwarded to this export's
                        // listeners through exportFilter_ExportStatusEventHandle.
                        filter.ExportStatusEvent += new EventHandler<ExportNotificationArg>(exportFilter_ExportStatusEventHandle);
                        filter.Export(_cancellationToken);
                        // The cell gets the base file name with no directory or extension. This is
                        // the same base the suffix loop settled on.
                        depValue = fileName;
                    }
                }
            }
            catch (Keysight.BenchVue.Common.TypeSystem.BenchVueException ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log(e.Message);
            }
            return depValue;
        }

        /// <summary>
        /// Exports a referenced datalog stored in a ".Hdf5" file as a separate CSV. A missing file,
        /// dataset or export layout gives an empty cell, while an exception gives the original
        /// reference text. A dataset this filter loaded itself is deleted once it is no longer
        /// needed.
        /// </summary>
        private string SerializeAppDatalogData(FileExport.VariableLayoutData layoutData, VariableLayoutEntity varEntity, string refAppdatalogName)
        {
            string depValue = refAppdatalogName;
            if (string.IsNullOrEmpty(refAppdatalogName))
            {
                return depValue;
            }
            try
            {
                // The reference is made absolute against the current directory, and ".Hdf5" is
                // appended. A reference of "logs\\run" resolves to "<full path>\\logs\\run.Hdf5".
                refAppdatalogName = Path.GetFullPath(refAppdatalogName);
                string hdf5File = Path.Combine(refAppdatalogName + ".Hdf5");

                if (System.IO.File.Exists(hdf5File) == false)
                {
                    return "";
                }

                string dbname = System.IO.Path.GetFileNameWithoutExtension(hdf5File);
                string dbPath = System.IO.Path.GetDirectoryName(hdf5File);
                DatasetHandle refDatahandle = GetAppDatalogDataHandle(dbPath, dbname);
                if (refDatahandle == null)
                {
                    return "";
                }

                Dataset referDataset = _dataManager.GetDatasetFromHandle(refDatahandle);
                if (referDataset == null)
                {
                    return "";
                }

                BVDataBundle bundle = referDataset.GetMetadata();
                if (bundle.ContainsMetadata<DataManagerShared.ExportLayout>() == false)
                {
                    // IsOwnedByMe decides whether to delete on every exit that follows a
                    // successful lookup. This keeps datasets that were already open elsewhere from
                    // being removed by the export.
                    if (refDatahandle.IsOwnedByMe())
                    {
                        _dataManager.DeleteDataset(refDatahandle);
                    }
                    return "";
                }
                BVDocument exportLayout = bundle.Get<DataManagerShared.ExportLayout>().GetDocumentLayout(FileExportTypeEnum.CSV);
                if (exportLayout == null)
                {
                    if (refDatahandle.IsOwnedByMe())
                    {
                        _dataManager.DeleteDataset(refDatahandle);
                    }
                    return "";
                }

                string dir = Path.GetDirectoryName(_filePathWithExt);
                string filename = dbname;
                if (bundle.ContainsMetadata<DisplayName>())
                {
                    filename = bundle.Get<DisplayName>().Value;
                }
                // Same naming rule as namespace exports: the display name if present, otherwise
                // the database name. "Datalog" is passed as the second argument to
                // EnsureValidFilename.
                filename = Utility.EnsureValidFilename(filename, "Datalog");
                string refAppdatalogExportFileName = System.IO.Path.Combine(dir, filename + pathExtension);
                // If "Log.CSV" exists, this loop tries "Log1.CSV", "Log2.CSV" and so on until a
                // name is free.
                if (System.IO.File.Exists(refAppdatalogExportFileName))
                {
                    int fileNumber = 1;
                    string nameString = filename + fileNumber.ToString();
                    refAppdatalogExportFileName = System.IO.Path.Combine(dir, nameString + pathExtension);
                    while (System.IO.File.Exists(refAppdatalogExportFileName))
                    {
                        fileNumber++;
                        nameString = filename + fileNumber.ToString();
                        refAppdatalogExportFileName = System.IO.Path.Combine(dir, nameString + pathExtension);
                    }
                    filename = nameString;
                }

                refAppdatalogExportFileName = Path.Combine(dir, filename);
                exportLayout.ExportFilePath = refAppdatalogExportFileName;
                exportLayout.PluginName = "";
                exportLayout.OpenDocAfterExporting = false;
                ExportFilter filter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, exportLayout);
                filter.ExportStatusEvent += new EventHandler<ExportNotificationArg>(exportFilter_ExportStatusEventHandle);
                // The nested export runs synchronously with the shared cancellation token, before
                // the dataset is released below.
                filter.Export(_cancellationToken);
                depValue = filename;

                if (refDatahandle.IsOwnedByMe())
                {
                    _dataManager.DeleteDataset(refDatahandle);
                }
            }
            catch (Keysight.BenchVue.Common.TypeSystem.BenchVueException ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log(e.Message);
            }
            return depValue;
        }

        /// <summary>
        /// Looks up a dataset by path and name. Open datasets are searched first with a
        /// case-insensitive name comparison. If none matches but the ".Hdf5" file exists, the
        /// dataset is added under the current process id, and its data is restored when the add
        /// succeeds. It returns null when neither works.
        /// </summary>
        private DatasetHandle GetAppDatalogDataHandle(string datasetPath, string datasetName)
        {
            DatasetHandle refDatahandle = null;
            DatasetInfoStruct[] info = _dataManager.GetDatasetInfoArray();
            string refDataAppDatalog = Path.Combine(datasetPath, datasetName);
            foreach (DatasetInfoStruct infs in info)
            {
                // Dataset handle names are compared to the directory joined with the bare name,
                // without the ".Hdf5" extension.
                if (String.Compare(infs.handle.Name, refDataAppDatalog, true) == 0)
                {
                    refDatahandle = infs.handle;
                    break;
                }
            }
            if ((refDatahandle == null) && System.IO.File.Exists(Path.Combine(datasetPath, datasetName + ".Hdf5")))
            {
                refDatahandle = _dataManager.AddDataset(datasetName, datasetPath, Process.GetCurrentProcess().Id);
                if (refDatahandle!=null)
                {
                    _dataManager.RestoreData(refDatahandle);
                }
            }
            return refDatahandle;
        }

        /// <summary>
        /// Passes status from nested exports to this filter's listeners. It always reports against
        /// this export's root document, with the flag set to true and the nested file name
        /// attached. Status values other than the five handled here are dropped.
        /// </summary>
        void exportFilter_ExportStatusEventHandle(object sender, ExportNotificationArg e)
        {
            switch (e.Status)
            {
                case ExportActionEnum.exportStart:
                    {
                        RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, ExportActionEnum.exportStart, true, e.FileName);
                    }
                    break;
                case ExportActionEnum.exporting:
                    {
                        RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, e.PercentageComplete, true, e.FileName);
                    }
                    break;
                case ExportActionEnum.exportCompleted:
                    {
                        RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, ExportActionEnum.exportCompleted, true, e.FileName);
                    }
                    break;
                case ExportActionEnum.exportCancelled:
                    {
                        RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, ExportActionEnum.exportCancelled, true, e.FileName);
                    }
                    break;
                case ExportActionEnum.errorOccurred:
                    {
                        RaiseExportStatusNotification(_exportDocumentData.layoutElement as BVDocument, e.ExceptionInfo, true, e.FileName);
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Saves an image item named in a cell to its own file, and returns the name to place in
        /// the cell. The name itself is returned when the item is missing, has no ScreenDump
        /// metadata, or fails to save.
        /// </summary>
        private string SerializeImageData(FileExport.VariableLayoutData layoutData, VariableLayoutEntity varEntity, string imageDataName)
        {
            string depValue = imageDataName;
            if (string.IsNullOrEmpty(imageDataName))
            {
                return depValue;
            }
            string imageExportFileName = imageDataName;
            VarHandle varHandle = varEntity.ExportVariable;
            Data dataVal = _dataManager.GetDatasetFromHandle(varHandle.Dataset).GetDataFromName(imageDataName);
            if (dataVal == null)
            {
                return depValue;
            }
            try
            {
                BVDataBundle bundle = dataVal.GetMetadata();

                if (bundle.ContainsMetadata<ScreenDump>() == false)
                {
                    return depValue;
                }

                ScreenDump imageMetaData = bundle.Get<ScreenDump>();

                string dir = Path.GetDirectoryName(_filePathWithExt);
                string fileName = imageDataName;
                if (bundle.ContainsMetadata<DisplayName>())
                {
                    fileName = bundle.Get<DisplayName>().Value;
                }
                fileName = Utility.EnsureValidFilename(fileName, "Image");
                // The extension comes from the screen dump type, so the uniqueness check and the
                // saved file use the image's real file type.
                string fileExtension = imageMetaData.ScreenDumpType.GetFileExtension();
                imageExportFileName = System.IO.Path.Combine(dir, fileName + fileExtension);
                // If "Scope.png" exists, "Scope1.png" is tried next, then "Scope2.png", and so on.
                if (System.IO.File.Exists(imageExportFileName))
                {
                    int fileNumber = 1;
                    string nameString = fileName + fileNumber.ToString();
                    imageExportFileName = System.IO.Path.Combine(dir, nameString + fileExtension);
                    while (System.IO.File.Exists(imageExportFileName))
                    {
                        fileNumber++;
                        nameString = fileName + fileNumber.ToString();
                        imageExportFileName = System.IO.Path.Combine(dir, nameString + fileExtension);
                    }
                    fileName = nameString;
                }

                // The path is rebuilt from the final base name and extension. The cell receives
                // only the base name.
                imageExportFileName = System.IO.Path.Combine(dir, fileName + fileExtension);
                imageMetaData.SaveImageToFile(imageExportFileName);
                depValue = fileName;
            }
            catch (Keysight.BenchVue.Common.TypeSystem.BenchVueException ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log(e.Message);
            }
            return depValue;
        }

        /// <summary>
        /// Saves a byte-array item named in a cell to a file beside the CSV, and returns the name
        /// to place in the cell. The name itself is returned when the item is missing, has no
        /// BinaryBlog metadata, or fails to save.
        /// </summary>
        private string SerializeByteArrayData(FileExport.VariableLayoutData layoutData, VariableLayoutEntity varEntity, string byteDataName)
        {
            string depValue = byteDataName;
            if (string.IsNullOrEmpty(byteDataName))
            {
                return depValue;
            }
            string exportFileName = byteDataName;
            VarHandle varHandle = varEntity.ExportVariable;
            Data dataVal = _dataManager.GetDatasetFromHandle(varHandle.Dataset).GetDataFromName(byteDataName);
            if (dataVal == null)
            {
                return depValue;
            }
            try
            {
                BVDataBundle bundle = dataVal.GetMetadata();

                if (bundle.ContainsMetadata<BinaryBlog>() == false)
                {
                    return depValue;
                }

                BinaryBlog binaryMetaData = bundle.Get<BinaryBlog>();

                string dir = Path.GetDirectoryName(_filePathWithExt);
                string fileName = byteDataName;
                if (bundle.ContainsMetadata<DisplayName>())
                {
                    fileName = bundle.Get<DisplayName>().Value;
                }
                fileName = Utility.EnsureValidFilename(fileName, "ByteData");
                // Byte files get no extension, so the uniqueness check and the saved name are both
                // the bare sanitized name. If "Raw" exists, "Raw1" is tried next.
                exportFileName = System.IO.Path.Combine(dir, fileName);
                if (System.IO.File.Exists(exportFileName))
                {
                    int fileNumber = 1;
                    string nameString = fileName + fileNumber.ToString();
                    exportFileName = System.IO.Path.Combine(dir, nameString );
                    while (System.IO.File.Exists(exportFileName))
                    {
                        fileNumber++;
                        nameString = fileName + fileNumber.ToString();
                        exportFileName = System.IO.Path.Combine(dir, nameString);
                    }
                    fileName = nameString;
                }

                exportFileName = System.IO.Path.Combine(dir, fileName );
                binaryMetaData.SaveBytesToFile(exportFileName);
                depValue = fileName;
            }
            catch (Keysight.BenchVue.Common.TypeSystem.BenchVueException ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }
            catch (Exception e)
            {
                BenchVueLogger.Instance.Log(e.Message);
            }
            return depValue;
        }

        /// <summary>
        /// Formats one variant cell by its content type. Scalars use ToString. Complex values span
        /// two cells. Images and byte arrays go to side files. References are handed to the
        /// serializers above. A nested variant is unwrapped recursively. Any other content type
        /// gives an empty string.
        /// </summary>
        private string SerializeVariantData(FileExport.VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVVariant variant)
        {
            string variantValue = "";
            BVVariantType variantType = variant.ContentType;
            switch (variantType)
            {
                case BVVariantType.Integer:
                case BVVariantType.Boolean:
                case BVVariantType.String:
                case BVVariantType.Long:
                case BVVariantType.Byte:
                    variantValue = variant.ContentValue.ToString();
                    break;
                case BVVariantType.Complex:
                    System.Numerics.Complex complexValue = (System.Numerics.Complex)variant.ContentValue;
                    // The separator is placed inside the value, so a complex variant fills two CSV
                    // columns, real then imaginary.
                    variantValue = complexValue.Real.ToString() + _document.ColumnSeperator + complexValue.Imaginary.ToString();
                    break;
                case BVVariantType.Double:
                    double dVal = (double)variant.ContentValue;
                    variantValue = dVal.ToString();
                    // NaN and positive infinity are both written as "+OVLD". Negative infinity is
                    // written as "-OVLD". Every other double uses its default ToString.
                    if (double.IsPositiveInfinity(dVal) || double.IsNaN(dVal))
                    {
                        variantValue = "+OVLD";
                    }
                    else if (double.IsNegativeInfinity(dVal))
                    {
                        variantValue = "-OVLD";
                    }
                    break;
                case BVVariantType.Image:
                    BVImage imageData = variant.ContentValue as BVImage;
                    string dir = Path.GetDirectoryName(_filePathWithExt);
                    // Variant images always use the base name "Image" and take numbered suffixes
                    // in parentheses: "Image.png", then "Image(1).png", "Image(2).png", and so on.
                    string fileName = "Image";
                    string fileExtension = imageData.ImageType.GetFileExtension();
                    string imageExportFileName = System.IO.Path.Combine(dir, fileName + fileExtension);
                    if (System.IO.File.Exists(imageExportFileName))
                    {
                        int fileNumber = 1;
                        string nameString = fileName + "(" + fileNumber.ToString() + ")";
                        imageExportFileName = System.IO.Path.Combine(dir, nameString + fileExtension);
                        while (System.IO.File.Exists(imageExportFileName))
                        {
                            fileNumber++;
                            nameString = fileName + "(" + fileNumber.ToString() + ")";
                            imageExportFileName = System.IO.Path.Combine(dir, nameString + fileExtension);
                        }
                        fileName = nameString;
                    }

                    imageExportFileName = System.IO.Path.Combine(dir, fileName + fileExtension);
                    imageData.SaveImageToFile(imageExportFileName);
                    variantValue = fileName;
                    break;

                case BVVariantType.NamespaceReference:
                    string traceName = variant.ContentValue as string;
                    variantValue = SerializeNamespaceData(layoutData, varEntity, traceName);
                    break;
                case BVVariantType.DatasetReference:
                    string refName = variant.ContentValue as string;
                    variantValue = SerializeAppDatalogData(layoutData, varEntity, refName);
                    break;
                case BVVariantType.ByteArray:
                    BVByteArray byteData = variant.ContentValue as BVByteArray;
                    string bytedir = Path.GetDirectoryName(_filePathWithExt);
                    // Variant byte arrays use the base "Bytes" with no extension. They get the
                    // same parenthesised suffixes: "Bytes", "Bytes(1)", and so on.
                    string byteName = "Bytes";
                    string byteFilename = System.IO.Path.Combine(bytedir, byteName);
                    if (System.IO.File.Exists(byteFilename))
                    {
                        int fileNumber = 1;
                        string nameString = byteName + "(" + fileNumber.ToString() + ")";
                        byteFilename = System.IO.Path.Combine(bytedir, nameString);
                        while (System.IO.File.Exists(byteFilename))
                        {
                            fileNumber++;
                            nameString = byteName + "(" + fileNumber.ToString() + ")";
                            byteFilename = System.IO.Path.Combine(bytedir, nameString);
                        }
                        byteName = nameString;
                    }

                    byteFilename = System.IO.Path.Combine(bytedir, byteName);
                    byteData.SaveBytesToFile(byteFilename, true);
                    variantValue = byteName;
                    break;
                case BVVariantType.BVVariant:
                    variantValue = SerializeVariantData(layoutData, varEntity, variant.ContentValue as BVVariant);
                    break;
                default:
                    break;
            }
            return variantValue;
        }

        /// <summary>
        /// Turns one independent time sample into text. In relative mode, it returns the seconds
        /// elapsed since element 0, in exponential notation. Otherwise, it returns an absolute
        /// timestamp with millisecond or microsecond digits. Each format requires a specific
        /// element type and throws EInvalidLayout otherwise.
        /// </summary>
        private string GetIndependentTimeValue(BVDataItem dataItem, long index, TimeFormat timeFormat, bool timeInMicroSecondResolution = false, bool useRelativeTime = false)
        {
            string indepValue = "";
            if (useRelativeTime)
            {
                DateTime timeValue = DateTime.MinValue;
                DateTime reference = DateTime.MinValue;
                if (timeFormat == TimeFormat.eWindowFileTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.EInvalidLayout, "For Window file time, Independent data types should be long.");
                    }
                    long longFloatValue = dataItem.GetItemAsLong(index);
                    long longReference = dataItem.GetItemAsLong(0);
                    // File time counts 100-nanosecond ticks, so dividing by 10,000,000 gives
                    // seconds. A difference of 15,000,000 ticks becomes 1.5, written as
                    // "1.500000E+000".
                    double referenceTime = (double)(longFloatValue - longReference) / 10000000.0;
                    indepValue = referenceTime.ToString("E");
                }
                else if (timeFormat == TimeFormat.eOleBinaryTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.EInvalidLayout, "For Binary file time, Independent data types should be long.");
                    }
                    long longFloatValue = dataItem.GetItemAsLong(index);
                    long longReference = dataItem.GetItemAsLong(0);
                    // Binary time values are also subtracted and scaled by 10,000,000 as raw long
                    // values. Element 0 is the zero point.
                    double referenceTime = (double)(longFloatValue - longReference) / 10000000.0;
                    indepValue = referenceTime.ToString("E");
                }
                else if (timeFormat == TimeFormat.eOleDateTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(double))
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.EInvalidLayout, "For Ole Date Time, Independent data types should be double.");
                    }
                    double doubleFloatValue = dataItem.GetItemAsDouble(index);
                    double doubleReference = dataItem.GetItemAsDouble(0);
                    timeValue = DateTime.FromOADate(doubleFloatValue);
                    reference = DateTime.FromOADate(doubleReference);
                    // Ticks are converted to seconds, keeping sub-second parts: samples 1.5 s apart
                    // give "1.500000E+000".
                    indepValue = ((double)(timeValue - reference).Ticks / 10000000.0).ToString("E");
                }
            }
            else
            {
                DateTime timeValue = DateTime.MinValue;
                if (timeFormat == TimeFormat.eWindowFileTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.EInvalidLayout, "For Window file time, Independent data types should be long.");
                    }
                    timeValue = DateTime.FromFileTime(dataItem.GetItemAsLong(index));
                }
                else if (timeFormat == TimeFormat.eOleBinaryTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(long))
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.EInvalidLayout, "For Binary file time, Independent data types should be long.");
                    }
                    timeValue = DateTime.FromBinary(dataItem.GetItemAsLong(index));
                }
                else if (timeFormat == TimeFormat.eOleDateTime)
                {
                    if (dataItem.TypeOfOneElement != typeof(double))
                    {
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.EInvalidLayout, "For Ole Date Time, Independent data types should be double.");
                    }
                    timeValue = DateTime.FromOADate(dataItem.GetItemAsDouble(index));
                }
                // A time format outside the three handled keeps DateTime.MinValue and leaves the
                // cell empty.
                if (timeValue != DateTime.MinValue)
                {
                    if (timeInMicroSecondResolution == true)
                        indepValue = timeValue.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                    else
                        indepValue = timeValue.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
            }
            return indepValue;
        }

        /// <summary>
        /// Builds one data row of a horizontal variable layout. Each dependent series is one row,
        /// and a complex series is two rows: real parts, then imaginary parts. depIndex counts
        /// those rows across all entities, and the first entity that produces text ends the search.
        /// </summary>
        public string GetHorizontalLayoutDataItemValueAtLine(FileExport.VariableLayoutData layoutData, long lineNo, string columnSeperator)
        {
            string lineValue="";
            int depIndex = 0;
            long currentLineIndex = lineNo - (layoutData.DataStartRow + 1);
            foreach (VariableLayoutEntity entity in (layoutData.layoutElement as VariableLayout).VariableEntries)
            {
                BVDataItem[] depDatas = layoutData.GetDependentData(entity);
                string[] depLabels = entity.DepenLabels;
                int depLabelIndex = 0;
                foreach (BVDataItem depData in depDatas)
                {
                    // This row belongs to the current series. A complex series shows its real
                    // parts here.
                    if (depIndex == currentLineIndex)
                    {
                        // The label is used only if one exists at this position. Otherwise the row
                        // starts directly with a separator.
                        if (depLabelIndex < depLabels.Length)
                        {
                            lineValue = depLabels[depLabelIndex];
                        }

                        if (depData.TypeOfOneElement == typeof(System.Numerics.Complex))
                        {
                            for (long i = 0; i < depData.NumElements; i++)
                            {
                                if (!layoutData.IsNullValue(entity, i))
                                {
                                    System.Numerics.Complex complexVal = depData.GetItemAsComplex(i);
                                    lineValue += columnSeperator + complexVal.Real.ToString();
                                }
                                else
                                {
                                    lineValue += columnSeperator;
                                }
                            }
                        }
                        else
                        {
                            for (long i = 0; i < depData.NumElements; i++)
                            {
                                if (!layoutData.IsNullValue(entity, i))
                                {
                                    string strDepVal = "";
                                    if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.NamespaceReference)
                                    {
                                        strDepVal = SerializeNamespaceData(layoutData, entity, depData.GetItemAsString(i));
                                    }
                                    else if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.DatalogReference)
                                    {
                                        strDepVal = SerializeAppDatalogData(layoutData, entity, depData.GetItemAsString(i));
                                    }
                                    else if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.Image)
                                    {
                                        strDepVal = SerializeImageData(layoutData, entity, depData.GetItemAsString(i));
                                    }
                                    else if (depData.TypeOfOneElement == typeof(String) && layoutData.GetContentType(entity) == DataManagerShared.ContentType.ContentTypeEnum.ByteArray)
                                    {
                                        strDepVal = SerializeByteArrayData(layoutData, entity, depData.GetItemAsString(i));
                                    }
                                    else if (depData.TypeOfOneElement == typeof(BVVariant) && layoutData.GetContentType(entity) == ContentType.ContentTypeEnum.Variant)
                                    {
                                        strDepVal = SerializeVariantData(layoutData, entity, depData.GetItemAsVariant(i));
                                    }
                                    else
                                    {
                                        strDepVal = depData.GetItemAsString(i);
                                    }
                                    lineValue += columnSeperator + strDepVal;
                                }
                                else
                                {
                                    lineValue += columnSeperator;
                                }
                            }
                        }
                    }
                    else if (depIndex == (currentLineIndex - 1) && depData.TypeOfOneElement == typeof(System.Numerics.Complex))
                    {
                        if (depLabelIndex + 1 < depLabels.Length)
                        {
                            lineValue = depLabels[depLabelIndex + 1];
                        }
                        for (long i = 0; i < depData.NumElements; i++)
                        {
                            if (!layoutData.IsNullValue(entity, i))
                            {
                                System.Numerics.Complex complexVal = depData.GetItemAsComplex(i);
                                lineValue += columnSeperator + complexVal.Imaginary.ToString();
                            }
                            else
                            {
                                lineValue += columnSeperator;
                            }
                        }
                    }
                    // Advancing by two for complex series keeps later series on the correct rows
                    // and labels.
                    if (depData.TypeOfOneElement == typeof(System.Numerics.Complex))
                    {
                        depIndex += 2;
                        depLabelIndex += 2;
                    }
                    else
                    {
                        depIndex++;
                        depLabelIndex++;
                    }
                }
                // depIndex is not reset between entities. The search stops at the first entity
                // whose series produced a non-empty row.
                if (!string.IsNullOrEmpty(lineValue))
                {
                    break;
                }
            }
            return lineValue;
        }

        /// <summary>
        /// Joins the rows of child layouts that cover this line, skipping children masked for CSV.
        /// The group label, if any, starts the first row. Both orientations call GetDataAtRow on
        /// each child, so nested groups are handled recursively.
        /// </summary>
        private string GetGroupLayoutDataAtRow(FileExport.GroupLayoutData layoutData, long nLine)
        {
            string lineValue = "";
            if ((nLine < layoutData.DataStartRow) && (nLine > layoutData.DataEndRow))
            {
                return lineValue;
            }
            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                if (nLine == layoutData.DataStartRow)
                {
                    if (!String.IsNullOrEmpty(layoutData.layoutElement.Label))
                        lineValue = layoutData.layoutElement.Label;
                }
                // In vertical orientation, only children whose range includes the line contribute.
                // A child with no data on this line adds nothing.
                foreach (FileExport.LayoutData childLayoutData in layoutData.LayoutElementData)
                {
                    if (childLayoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.CSV))
                        continue;
                    if ((nLine >= childLayoutData.DataStartRow) && (nLine <= childLayoutData.DataEndRow))
                    {
                        if (String.IsNullOrEmpty(lineValue))
                            lineValue = GetDataAtRow(childLayoutData, nLine);
                        else
                            lineValue += _document.ColumnSeperator + GetDataAtRow(childLayoutData, nLine);
                    }
                }
            }
            else //Horizontal
            {
                if (nLine == layoutData.DataStartRow)
                {
                    if (!String.IsNullOrEmpty(layoutData.layoutElement.Label))
                        lineValue = layoutData.layoutElement.Label;
                }
                foreach (FileExport.LayoutData childLayoutData in layoutData.LayoutElementData)
                {
                    if (childLayoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.CSV))
                        continue;
                    if ((nLine >= childLayoutData.DataStartRow) && (nLine <= childLayoutData.DataEndRow))
                    {
                        if (String.IsNullOrEmpty(lineValue))
                            lineValue = GetDataAtRow(childLayoutData, nLine);
                        else
                            lineValue += _document.ColumnSeperator + GetDataAtRow(childLayoutData, nLine);
                    }
                    else if (nLine > childLayoutData.DataEndRow)
                    {
                        string nullvalue = "";
                        if (String.IsNullOrEmpty(lineValue))
                            lineValue = AppendRequireCSVSeperator(nullvalue, childLayoutData.ColumnSpan);
                        else
                            lineValue += _document.ColumnSeperator + AppendRequireCSVSeperator(nullvalue, childLayoutData.ColumnSpan);
                    }
                }
            }
            // The group row is padded to the group's own span, over and above the padding of each
            // child.
            return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
        }
        /// <summary>
        /// Builds one row of a single data series. In vertical orientation, the label comes first
        /// and then one element per row. In horizontal orientation, the label and every element
        /// share the first row, and later rows are empty padding.
        /// </summary>
        private string GetSingleDimensionDataAtRow(FileExport.SingleDimensionLayoutData layoutData, long nLine)
        {
            string lineValue = "";
            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
            }
            if (nLine == layoutData.DataStartRow)
            {
                if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                {
                    lineValue = layoutData.layoutElement.Label;
                }
                else
                {
                    lineValue = layoutData.layoutElement.Label;
                    BVDataItem data = layoutData.GetSingleDimensionData();
                    for (long i = 0; i < data.NumElements; i++)
                    {
                        lineValue += _document.ColumnSeperator + data.GetItemAsString(i);
                    }
                }
            }
            else
            {
                if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                {
                    // The first row after the label row is element 0. Rows past the end of the
                    // data stay empty but are still padded.
                    long currentLineIndex = nLine - (layoutData.DataStartRow + 1);
                    BVDataItem data = layoutData.GetSingleDimensionData();
                    if (currentLineIndex < data.NumElements)
                    {
                        lineValue = data.GetItemAsString(currentLineIndex);
                    }
                }
            }
            return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
        }

        /// <summary>
        /// Builds one row of a metadata block. In vertical orientation, each row is one label-value
        /// pair, including one row per element of an array entry. In horizontal orientation, labels
        /// fill the first row and values the second, with an array entry repeated once per element.
        /// </summary>
        private string GetMetadataLayoutDataAtRow(FileExport.MetadataLayoutData layoutData, long nLine)
        {
            string lineValue = "";
            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
            }
            MetadataLayoutEntity[] entities = (layoutData.layoutElement as MetadataLayout).MetadataEntries;
            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                // There is no header row here, so DataStartRow itself is record 0.
                // GetMetadataEntryAt maps that flat record number to an entry and an element
                // index.
                long currentRecordIndex = nLine - layoutData.DataStartRow;
                if (currentRecordIndex < layoutData.MetadataRecordsCount)
                {
                    int metadataIndex;
                    int recordIndex;
                    layoutData.GetMetadataEntryAt(currentRecordIndex, out metadataIndex, out recordIndex);
                    MetadataLayoutEntity entity = entities[metadataIndex];
                    lineValue = entity.ExportLabel;
                    Metadata oMetadataValue = layoutData.GetMetaData(entity) as DataManagerShared.Metadata;
                    lineValue += _document.ColumnSeperator + GetMetadataStringValue(oMetadataValue, recordIndex);
                }
            }
            else
            {
                if(nLine == layoutData.DataStartRow)
                {
                    foreach (MetadataLayoutEntity entity in entities)
                    {
                        Metadata oMetadataValue = layoutData.GetMetaData(entity) as DataManagerShared.Metadata;
                        // An array entry repeats its label once per element. This lines the labels
                        // up with the value row that GetMetadataStringValue builds below.
                        if (oMetadataValue.IsArray == true)
                        {
                            for (int lenCnt = 0; lenCnt < oMetadataValue.NumElements; lenCnt++)
                            {
                                if (string.IsNullOrEmpty(lineValue))
                                    lineValue = entity.ExportLabel;
                                else
                                    lineValue += _document.ColumnSeperator + entity.ExportLabel; 
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(lineValue))
                                lineValue = entity.ExportLabel;
                            else
                                lineValue += _document.ColumnSeperator + entity.ExportLabel;
                        }
                    }
                }
                else if (nLine == (layoutData.DataStartRow + 1))
                {
                    foreach (MetadataLayoutEntity entity in entities)
                    {
                        Metadata oMetadataValue = layoutData.GetMetaData(entity) as DataManagerShared.Metadata;
                        if (oMetadataValue.IsArray == true)
                        {
                            for (int lenCnt = 0; lenCnt < oMetadataValue.NumElements; lenCnt++)
                            {
                                if (String.IsNullOrEmpty(lineValue))
                                    lineValue = GetMetadataStringValue(oMetadataValue,lenCnt);
                                else
                                    lineValue += _document.ColumnSeperator + GetMetadataStringValue(oMetadataValue, lenCnt);
                            }
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(lineValue))
                                lineValue = GetMetadataStringValue(oMetadataValue, 0);
                            else
                                lineValue += _document.ColumnSeperator + GetMetadataStringValue(oMetadataValue, 0);
                        }
                    }
                }
            }
            return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);

        }

        /// <summary>
        /// Builds one row of a key-value table. In vertical orientation, the optional label comes
        /// first and then one key,value pair per row. In horizontal orientation, the optional label
        /// comes first, then a row of all keys, then a row of all values.
        /// </summary>
        private string GetKeyValuePairLayoutDataAtRow(FileExport.KeyValueTableLayoutData layoutData, long nLine)
        {
            string lineValue = "";
            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
            }
            KeyValueTableLayout keyValueTableLayout = (layoutData.layoutElement as KeyValueTableLayout);
            KeyValueTableLayoutEntity[] entities = keyValueTableLayout.KeyValuesEntries;
            bool isLabelValid = !String.IsNullOrEmpty(keyValueTableLayout.Label);
            int currentLineIndex = (int)(nLine - layoutData.DataStartRow);
            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                if (currentLineIndex == 0)
                {
                    // Without a label, the first row is the first pair itself. Rows and entry
                    // indexes then line up directly.
                    if (isLabelValid)
                        lineValue = keyValueTableLayout.Label;
                    else if (entities.Count() > 0)
                        lineValue = entities[0].Key + _document.ColumnSeperator + entities[0].Value;
                }
                else
                {
                    if (isLabelValid)
                    {
                        // With a label, row index 1 is entry 0. So nLine = DataStartRow + 2 shows
                        // entities[1].
                        currentLineIndex = currentLineIndex - 1;
                   
                    }
                    if (currentLineIndex < entities.Count())
                    {
                        lineValue = entities[currentLineIndex].Key + _document.ColumnSeperator + entities[currentLineIndex].Value;
                    }
                }
            }
            else
            {
                long keyLineNumber = 0;
                long valueLineNumber = 0;
                // The key and value rows move down by one when a label occupies the first row.
                if (isLabelValid)
                {
                    keyLineNumber = (layoutData.DataStartRow + 1);
                    valueLineNumber = (layoutData.DataStartRow + 2);
                }
                else
                {
                    keyLineNumber = layoutData.DataStartRow;
                    valueLineNumber = (layoutData.DataStartRow + 1);
                }
              
                if ((currentLineIndex == 0) & (isLabelValid))
                {
                    lineValue = keyValueTableLayout.Label;
                }
                else if (nLine == keyLineNumber)
                {
                    foreach (KeyValueTableLayoutEntity entity in entities)
                    {
                        if (string.IsNullOrEmpty(lineValue))
                            lineValue = entity.Key;
                        else
                            lineValue += _document.ColumnSeperator + entity.Key;
                    }
                }
                else if (nLine == valueLineNumber)
                {
                    foreach (KeyValueTableLayoutEntity entity in entities)
                    {
                        if (String.IsNullOrEmpty(lineValue))
                            lineValue = entity.Value;
                        else
                            lineValue += _document.ColumnSeperator + entity.Value;
                    }
                }
            }
            return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
        }

        /// <summary>
        /// Builds one row of a table layout. The optional label takes the first row. In vertical
        /// orientation, each entry's Value array is a row. In horizontal orientation, each entry is
        /// a column, and the row index selects one element from each.
        /// </summary>
        private string GetTableLayoutDataAtRow(FileExport.TableLayoutData layoutData, long nLine)
        {
            string lineValue = "";
            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
            }

            TableLayout tableLayout = (layoutData.layoutElement as TableLayout);
            TableLayoutEntity[] entities = tableLayout.Entries;
            if (nLine - layoutData.DataStartRow == 0)
            {
                if (!string.IsNullOrEmpty(tableLayout.Label))
                {
                    lineValue = tableLayout.Label;
                    return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
                }
            }

            if (layoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
            {
                // The label row shifts entries down by one. With a label, line DataStartRow + 1
                // shows entries[0].
                int currentLineIndex = (int)(nLine - layoutData.DataStartRow) - (string.IsNullOrEmpty(tableLayout.Label) ? 0 : 1);
              
                if (currentLineIndex < entities.Count())
                {
                    object[] value = entities[currentLineIndex].Value;
                    if (value != null)
                    {
                        for (int i = 0; i < value.Length; i++)
                        {
                            if (string.IsNullOrEmpty(lineValue))
                                lineValue = value[i].ToString();
                            else
                                lineValue += _document.ColumnSeperator + value[i].ToString();
                        }
                    }
                }

            }
            else
            {
                int currentLineIndex = (int)(nLine - layoutData.DataStartRow) - (string.IsNullOrEmpty(tableLayout.Label) ? 0 : 1);
                for (int entityIndex = 0; entityIndex < entities.Length; entityIndex++)
                {
                    object[] value = entities[entityIndex].Value;
                    // An entry whose array is shorter than the row index contributes nothing to
                    // that row. No separator is added for it.
                    if (string.IsNullOrEmpty(lineValue) && currentLineIndex < value.Length)
                    {
                        lineValue = value[currentLineIndex].ToString();
                    }
                    else if (currentLineIndex < value.Length)
                    {
                        lineValue += _document.ColumnSeperator + value[currentLineIndex].ToString();
                    }
                }
            }
            return AppendRequireCSVSeperator(lineValue, layoutData.ColumnSpan);
        }

        /// <summary>
        /// Formats one metadata value as text by its runtime type. String, long, double and int
        /// values use the array element at recordIndex when the metadata is an array. Timestamps
        /// use millisecond format, units use their unit field, and trace types use Value. Any other
        /// type gives an empty string.
        /// </summary>
        private  string GetMetadataStringValue(Metadata oMetadataValue, int recordIndex)
        {
            string lineVal = "";
            if (oMetadataValue is StringMetaDataBase)
            {
                if (oMetadataValue.IsArray == true)
                {
                    lineVal = (oMetadataValue as StringMetaDataBase).ArrayValue[recordIndex];
                }
                else
                {
                    lineVal = (oMetadataValue as StringMetaDataBase).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<long>)
            {
                if (oMetadataValue.IsArray == true)
                {
                    lineVal = (oMetadataValue as CustomMetaDataBase<long>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    lineVal = (oMetadataValue as CustomMetaDataBase<long>).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<double>)
            {
                if (oMetadataValue.IsArray == true)
                {
                    lineVal = (oMetadataValue as CustomMetaDataBase<double>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    lineVal = (oMetadataValue as CustomMetaDataBase<double>).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<int>)
            {
                if (oMetadataValue.IsArray == true)
                {
                    lineVal = (oMetadataValue as CustomMetaDataBase<int>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    lineVal = (oMetadataValue as CustomMetaDataBase<int>).Value.ToString();
                }
            }
            else if (oMetadataValue is Timestamp.TimestampSingle)
            {
                lineVal = (oMetadataValue as Timestamp.TimestampSingle).GetDateTimeValue().ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
            else if (oMetadataValue is Units.UnitsSingle)
            {
                Units.units_struct unit = (oMetadataValue as Units.UnitsSingle).Unit;
                lineVal = unit.unit.ToString();
            }
            else if (oMetadataValue is TraceType)
            {
                lineVal = (oMetadataValue as TraceType).Value.ToString();
            }
            return lineVal;
        }

        /// <summary>
        /// Text layouts output their label on every line in range. Unlike the other builders, no
        /// padding to the column span is added.
        /// </summary>
        private string GetTextLayoutDataAtRow(FileExport.TextLayoutData layoutData, long nLine)
        {
            string lineValue = "";
            if ((nLine < layoutData.DataStartRow) || (nLine > layoutData.DataEndRow))
            {
                return lineValue;
            }
            lineValue = (layoutData.layoutElement as TextLayout).Label;
            return lineValue;
        }

        /// <summary>
        /// Routes a row request to the builder for the layout data's runtime type. The is checks
        /// run in order, so a type deriving from an earlier one is handled by that earlier branch.
        /// Unmatched types give an empty string.
        /// </summary>
        private string GetDataAtRow(FileExport.LayoutData layoutData, long nRow)
        {
            string lineValue = "";
            if (layoutData is FileExport.VariableLayoutData)
            {
                FileExport.VariableLayoutData varLayoutData = layoutData as FileExport.VariableLayoutData;
                lineValue = GetVariableLayoutDataAtRow(varLayoutData, nRow);
            }
            else if (layoutData is FileExport.SingleDimensionLayoutData)
            {
                FileExport.SingleDimensionLayoutData singDimLayoutData = layoutData as FileExport.SingleDimensionLayoutData;
                lineValue = GetSingleDimensionDataAtRow(singDimLayoutData, nRow);
            }
            else if (layoutData is FileExport.MetadataLayoutData)
            {
                FileExport.MetadataLayoutData metadataLayoutData = layoutData as FileExport.MetadataLayoutData;
                lineValue = GetMetadataLayoutDataAtRow(metadataLayoutData, nRow);
            }
            else if (layoutData is FileExport.GroupLayoutData)
            {
                FileExport.GroupLayoutData groupLayoutData = layoutData as FileExport.GroupLayoutData;
                lineValue = GetGroupLayoutDataAtRow(groupLayoutData, nRow);
            }
            else if (layoutData is FileExport.TextLayoutData)
            {
                FileExport.TextLayoutData textLayoutData = layoutData as FileExport.TextLayoutData;
                lineValue = GetTextLayoutDataAtRow(textLayoutData, nRow);
            }
            else if (layoutData is FileExport.KeyValueTableLayoutData)
            {
                FileExport.KeyValueTableLayoutData keyValueTableLayoutData = layoutData as FileExport.KeyValueTableLayoutData;
                lineValue = GetKeyValuePairLayoutDataAtRow(keyValueTableLayoutData, nRow);
            }
            else if (layoutData is FileExport.TableLayoutData)
            {
                FileExport.TableLayoutData tableLayoutData = layoutData as FileExport.TableLayoutData;
                lineValue = GetTableLayoutDataAtRow(tableLayoutData, nRow);
            }
            return lineValue;
        }

        /// <summary>
        /// Pads a row with trailing separators until it has at least ColSpan cells. With "," as
        /// separator, "a,b" and ColSpan 4 gives "a,b,,". An empty row splits into one token, so
        /// ColSpan 3 gives ",," and three empty cells. Rows already at or over the span are
        /// returned unchanged.
        /// </summary>
        internal string AppendRequireCSVSeperator(string lineValue, long ColSpan)
        {
            string strlineValue = lineValue;
            // The separator text is used as a regular expression pattern for splitting. Cells are
            // therefore counted by the pattern's matches, not by a literal string search.
            Regex regex = new Regex(_document.ColumnSeperator);
            string[] tokens = regex.Split(lineValue);

            if (tokens.Length < ColSpan)
            {
                for (long cnt = (ColSpan - tokens.Length); cnt > 0; cnt--)
                {
                    strlineValue = strlineValue + _document.ColumnSeperator;
                }
            }
            return strlineValue;
        }
    }
}
