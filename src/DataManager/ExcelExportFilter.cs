/*
 * Writes an export document's layout tree into a new Excel workbook through COM interop and saves
 * it as .xls or .xlsx. Export starts Excel and sets the sheet limits for the Excel version. It
 * then walks the top-level layout data with a running 1-based row and column, and SerializeLayout
 * hands each item to a type-specific writer. Each writer fills cells and records the item's
 * DataStart/DataEnd, so a later chart can find its source range. Bulk values go out in blocks of
 * 1000 through 2-D arrays, and linked content becomes side files or nested workbooks reached by
 * hyperlinks. The writers share the worksheet, the limits, the progress counters and a
 * cancellation flag that Export reads before saving.
 */
using Keysight.BenchVue.Common;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManager.FileExport;
using Keysight.BenchVue.DataManagerShared;
using TraceType = Keysight.BenchVue.DataManagerShared.TraceType;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// Excel export filter. The Excel objects, sheet limits and progress counters are instance
    /// fields that all the writers share. Close disposes the document data, while Export releases
    /// the Excel objects itself.
    /// </summary>
    public class ExcelExportFilter : ExportFilter
    {
        /// <summary>
        /// The document data given to the constructor. Export reads its layout, its data count and
        /// its element data, and chart writing looks up source items through it. Close disposes it
        /// and sets it to null.
        /// </summary>
        ExportDocumentData _Data;
        /// <summary>
        /// Starting value only. Export replaces it once the workbook exists, and every writer
        /// compares its row cursor against it before touching a cell.
        /// </summary>
        long _nExcelRowsLimit = 65536; //Excel 03 has 65536 rows while recent version has 1048576
        /// <summary>
        /// Column limit. It stays at zero until Export sets it to 256 for version 11 or to the
        /// worksheet's column count otherwise. Writers skip any cell whose column exceeds it.
        /// </summary>
        long _nExcelColLimit = 0;
        /// <summary>
        /// The Excel application, workbook and first worksheet created by Initialize. Every writer
        /// places cells only on the worksheet, and the finally block in Export releases whichever
        /// of the three is still set.
        /// </summary>
        Microsoft.Office.Interop.Excel.Application _xlsApplication;
        Microsoft.Office.Interop.Excel.Workbook _xlsWorkBook;
        Microsoft.Office.Interop.Excel.Worksheet _xlsWorkSheet;
        Mutex _mutExcel = new Mutex(false, "ExcelMutex");
        /// <summary>
        /// Resolves dataset handles to datasets, so that namespace, datalog, image and byte-array
        /// references can be looked up and exported.
        /// </summary>
        private DataManager _dataManager;
        /// <summary>
        /// Final output path, including the extension chosen in Export. Its directory is where side
        /// files and nested workbooks are written.
        /// </summary>
        string _filePathWithExt = "";
        /// <summary>
        /// ".xls" until Export sees version 12 or above and switches to ".xlsx". It is also used to
        /// name nested workbooks and is appended to the hyperlinks that point at them.
        /// </summary>
        string pathExtension = ".xls";
        /// <summary>
        /// SaveAs format that matches pathExtension. Export switches it to the Open XML workbook
        /// format for version 12 and above.
        /// </summary>
        XlFileFormat _savingFormat = XlFileFormat.xlWorkbookNormal;

        /// <summary>
        /// Denominator of the progress percentage. Export takes it from the document's data count
        /// and may cap it when the data would run past the row limit.
        /// </summary>
        long _totalNoOfDataPointstoExport = 0;
        /// <summary>
        /// Numerator of the progress percentage. Export resets it to zero, and each writer adds the
        /// points it has placed.
        /// </summary>
        long _dataPointsExported = 0;
        /// <summary>
        /// Set by any writer loop that sees a cancellation request. The container loops then stop,
        /// and Export skips SaveAs and closes the workbook without saving.
        /// </summary>
        bool _exportCancelled = false;
        /// <summary>
        /// The token passed to Export. Every writer loop reads it, and it is handed on to nested
        /// exports.
        /// </summary>
        CancellationToken _cancellationToken;
        /// <summary>
        /// Next progress percentage that triggers a notification. After each notification it rises
        /// by only one step. With a step of 2, if progress jumps from 0 to 30 percent, one
        /// notification for 30 is raised and the threshold becomes 2, so the next check at 31
        /// percent notifies again.
        /// </summary>
        int _notificationlevel = 0;
        /// <summary>
        /// Passed for every optional COM argument that is left at Excel's default.
        /// </summary>
        object missingValue = System.Reflection.Missing.Value;
        int _notificationStepSize = 2;

        /// <summary>
        /// Only stores the data manager and the document data. No Excel instance exists until
        /// Export runs.
        /// </summary>
        public ExcelExportFilter(DataManager odataMnaager, ExportDocumentData oData)
        {
            _Data = oData;
            _dataManager = odataMnaager; 
        }

        /// <summary>
        /// Runs the whole export synchronously. It resolves the path, starts Excel, writes every
        /// layout item, saves unless cancelled and shuts Excel down, then optionally reopens the
        /// file visibly. An error whose base message is a license-expired message becomes a status
        /// notification; any other error is rethrown after the finally block has released Excel.
        /// </summary>
        public override void Export(CancellationToken oCancellationToken)
        {
            // Kept in a field so that every writer, and every nested export started from this one,
            // sees the same cancellation.
            _cancellationToken = oCancellationToken;
            try
            {
                // The layout element is treated as the document. Its export path, overwrite and
                // open-after-export flags, and top-level orientation drive the steps below.
                BVDocument oLayout = _Data.layoutElement as BVDocument;
                _filePathWithExt = oLayout.ExportFilePath;

                // If Microsoft office version<12 then export as "*.xls" else as "*.xlsx".
                if (Utility.GetExcelVersion() >= 12)
                {
                    pathExtension = ".xlsx";
                }
                // When the path has no extension, or a different one, pathExtension is appended to
                // the whole path rather than replacing the old extension; the comparison ignores
                // case. With Excel 12 or above, "report" becomes "report.xlsx", "report.csv"
                // becomes "report.csv.xlsx", and "report.XLSX" is kept as it is.
                string extension = Path.GetExtension(_filePathWithExt);
                if (string.IsNullOrEmpty(extension))
                {
                    _filePathWithExt = oLayout.ExportFilePath + pathExtension;
                }
                else if (string.Compare(extension, pathExtension, true) != 0)
                {
                    _filePathWithExt = oLayout.ExportFilePath + pathExtension;
                }

                // An existing file without permission to overwrite stops the export before Excel
                // is started. The exception goes to the outer catch, which rethrows it unless its
                // message is a license-expired message.
                if (File.Exists(_filePathWithExt) && !oLayout.OverWriteExisting)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.FilePathAlreadyExists, "Can not export data as file already exist");
                }
                else if (File.Exists(_filePathWithExt) && oLayout.OverWriteExisting)
                {
                    // The old file is removed before Excel starts, so the later SaveAs writes to a
                    // free path.
                    File.Delete(_filePathWithExt);
                }

                // Must come before the limits are read, because for newer versions they are taken
                // from the new worksheet.
                Initialize();

                // Version 11 gets fixed limits of 65,536 rows by 256 columns. Any other version
                // takes the worksheet's own row and column counts, read as 64-bit values through
                // CountLarge.
                if (Utility.GetExcelVersion() == 11)
                {
                    _nExcelRowsLimit = 65536;
                    _nExcelColLimit = 256;
                }
                else
                {
                    _nExcelRowsLimit = _xlsWorkSheet.Rows.CountLarge;
                    _nExcelColLimit = _xlsWorkSheet.Columns.CountLarge;
                }

                if (Utility.GetExcelVersion() >= 12)
                {
                    _savingFormat = XlFileFormat.xlOpenXMLWorkbook;
                }
                // The counter starts fresh for this export, and the total comes from the
                // document's data count.
                _dataPointsExported = 0;
                _totalNoOfDataPointstoExport = _Data.ExportDataCount;
                // When the total exceeds the row limit, the trace count is the sum of ColumnSpan
                // over the top-level variable items. If the average per trace still exceeds the
                // limit, the total is capped at traces times limit, so progress can reach 100
                // percent. Example: 300,000 points over 3 traces with a limit of 65,536 gives
                // 100,000 per trace, which is over the limit, so the total becomes 196,608.
                // Variable items inside groups are not counted.
                if (_totalNoOfDataPointstoExport > _nExcelRowsLimit)
                {
                    long numberOfTracesInDataset = 0;
                    foreach (LayoutData ldData in _Data.LayoutElementData)
                    {
                        if (ldData is VariableLayoutData)
                        {
                            numberOfTracesInDataset += ldData.ColumnSpan;
                        }
                    }
                    if (numberOfTracesInDataset > 0 && (_totalNoOfDataPointstoExport / numberOfTracesInDataset) > _nExcelRowsLimit)
                    {
                        //Each trace will hold maximum rows allowed.
                        _totalNoOfDataPointstoExport = (numberOfTracesInDataset * _nExcelRowsLimit);
                    }
                }

                // Excel cells are numbered from 1, so the first item starts at the top-left cell.
                long row = 1;
                long col = 1;
                // Masked items are skipped without moving the cursor. Each written item moves the
                // cursor by its ColumnSpan in a horizontal document or its RowSpan in a vertical
                // one. These spans come from the layout data, not from what the writer actually
                // placed. Cancellation is checked only after an unmasked item.
                foreach (LayoutData ldData in _Data.LayoutElementData)
                {
                    if (!ldData.layoutElement.IsTargetMasked(FileExportTypeEnum.Excel))
                    {
                        SerializeLayout(ldData, row, col, oLayout.Orientation);
                        if (oLayout.Orientation == LayoutOrientationEnum.horizontal)
                        {
                            col = col + ldData.ColumnSpan;
                        }
                        else
                        {
                            row = row + ldData.RowSpan;
                        }
                        if (_cancellationToken.IsCancellationRequested)
                        {
                            _exportCancelled = true;
                            break;
                        }
                    }
                }

                // Column widths are fitted to their contents even when the export was cancelled.
                _xlsApplication.Columns.AutoFit();
                // Suppresses Excel's prompts so that SaveAs does not wait on a dialog. Alerts are
                // switched back on before the workbook is closed.
                _xlsApplication.DisplayAlerts = false;

                if (!_exportCancelled)
                {
                    // The saving status message is sent only when the workbook is actually going
                    // to be saved.
                    string saveMessage = CommonStringProvider.Instance.AppStringProvider.GetString("SavingExportDocument");
                    RaiseExportStatusNotification(oLayout, saveMessage);
                    // Saves with exclusive access in the format chosen for the Excel version. A
                    // cancelled export skips this, so no file is produced.
                    _xlsWorkBook.SaveAs(_filePathWithExt, _savingFormat, missingValue, missingValue, missingValue, missingValue, XlSaveAsAccessMode.xlExclusive, missingValue, missingValue, missingValue, missingValue, missingValue);
                }

                _xlsApplication.DisplayAlerts = true;

                // SaveChanges is true only when the export was not cancelled, which matches the
                // save just made; a cancelled workbook is discarded. Nulling both fields
                // afterwards keeps the finally block from closing or quitting them a second time.
                // The worksheet is still released there.
                _xlsWorkBook.Close(!_exportCancelled, missingValue, missingValue);
                _xlsApplication.Quit();
                _xlsWorkBook = null;
                _xlsApplication = null;

                // The file is reopened in a second, visible Excel instance, which is left running
                // for the user. Only the local workbook reference is cleared.
                if (oLayout.OpenDocAfterExporting && !_exportCancelled)
                {
                    Microsoft.Office.Interop.Excel.Application oExcelApp = null;
                    Microsoft.Office.Interop.Excel.Workbook oExcelWorkBook = null;
                    try
                    {
                        // Same class as Initialize (the Excel Application coclass).
                        oExcelApp = new Microsoft.Office.Interop.Excel.Application();
                        //Made excel file visible to help security issue
                        oExcelApp.Visible = true;
                        // Opens the saved file read-write without updating links. It then
                        // activates the first sheet and the workbook, so the exported data is what
                        // the user sees.
                        oExcelWorkBook = (Microsoft.Office.Interop.Excel.Workbook)oExcelApp.Workbooks.Open(_filePathWithExt, 0, false, missingValue, missingValue, missingValue,
                            false, XlPlatform.xlWindows, true, false, 0, true, false, false, Type.Missing);

                        ((Microsoft.Office.Interop.Excel.Worksheet)oExcelWorkBook.Sheets[1]).Activate();
                        oExcelWorkBook.Activate();
                    }
                    catch(Exception ex)
                    {
                        //If License Expired, update the differnt message to UI.
                        if (Utility.IsLicenseExpiredMessage(ex.GetBaseException().Message))
                        {
                            // A failure to reopen does not undo the saved export. Only a
                            // license-expired message is reported, as a LicenseExpired error
                            // notification whose text is looked up by the string form of -10003.
                            // Any other reopen error is dropped.
                            BVDocument oLayoutExpired = _Data.layoutElement as BVDocument;
                            int nLicenseExpiredCode = -10003;
                            string strLicenseExpired = CommonStringProvider.Instance.AppErrorMsgProvider.GetString(nLicenseExpiredCode.ToString());
                            RaiseExportStatusNotification(oLayoutExpired, new DataManagerException(DataManagerException.ErrorNumberEnum.LicenseExpired, strLicenseExpired));
                        }
                    }
                    finally
                    {
                        oExcelWorkBook = null;
                    }
                }
            }
            catch (Exception ex)
            {
                //If License Expired, update the differnt message to UI.
                if (Utility.IsLicenseExpiredMessage(ex.GetBaseException().Message))
                {
                    // Same license-expired conversion as for the reopen, so this error reaches the
                    // caller as a notification instead of an exception.
                    BVDocument oLayoutExpired = _Data.layoutElement as BVDocument;
                    int nLicenseExpiredCode = -10003;
                    string strLicenseExpired = CommonStringProvider.Instance.AppErrorMsgProvider.GetString(nLicenseExpiredCode.ToString());
                    RaiseExportStatusNotification(oLayoutExpired, new DataManagerException(DataManagerException.ErrorNumberEnum.LicenseExpired, strLicenseExpired));
                }
                else
                {
                    // Any other error goes back to the caller, after the finally block below has
                    // run.
                    throw ex;
                }
            }
            finally
            {
                // Releases whatever is still held. On the normal path that is only the worksheet,
                // because the workbook and application fields were already nulled. After an error,
                // the workbook is closed without saving and Excel is quit before each reference is
                // released.
                if (_xlsWorkSheet != null)
                {
                    ReleaseComObjects(_xlsWorkSheet);
                    _xlsWorkSheet = null;
                }
                if (_xlsWorkBook != null)
                {
                    _xlsWorkBook.Close(false, missingValue, missingValue);
                    ReleaseComObjects(_xlsWorkBook);
                    _xlsWorkBook = null;
                }
                if (_xlsApplication != null)
                {
                    _xlsApplication.Quit();
                    ReleaseComObjects(_xlsApplication);
                    _xlsApplication = null;
                }
            }
        }

        /// <summary>
        /// Dispatches on the exact runtime type, so a subclass of one of these types matches no
        /// branch and writes nothing. A chart item first raises a plotting status message. Every
        /// writer receives the start cell and the orientation of its container. The caller then
        /// advances its cursor by the item's spans, whatever the writer actually placed.
        /// </summary>
        private void SerializeLayout(LayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            Type oLayoutType = oLayoutData.GetType();
            if (oLayoutType == typeof(VariableLayoutData))
            {
                VariableLayoutData oVarLayoutData = oLayoutData as VariableLayoutData;
                SerializeVariableLayoutData(oVarLayoutData, nRow, nCol, ContainerOrientation);
            }
            else if (oLayoutType == typeof(SingleDimensionLayoutData))
            {
                SingleDimensionLayoutData oSDimLayoutData = oLayoutData as SingleDimensionLayoutData;
                SerializeSingleDimensionLayoutData(oSDimLayoutData, nRow, nCol, ContainerOrientation);
            }
            else if (oLayoutType == typeof(MetadataLayoutData))
            {
                MetadataLayoutData oMdLayoutData = oLayoutData as MetadataLayoutData;
                SerializeMetadataLayoutData(oMdLayoutData, nRow, nCol, ContainerOrientation);
            }
            else if (oLayoutType == typeof(GroupLayoutData))
            {
                GroupLayoutData oGLayoutData = oLayoutData as GroupLayoutData;
                SerializeGroupLayoutData(oGLayoutData, nRow, nCol, ContainerOrientation);
            }
            else if (oLayoutType == typeof(TextLayoutData))
            {
                TextLayoutData oTextLayoutData = oLayoutData as TextLayoutData;
                SerializeTextLayoutData(oTextLayoutData, nRow, nCol, ContainerOrientation);
            }
            else if (oLayoutType == typeof(ChartLayoutData))
            {
                string appStringProvider = CommonStringProvider.Instance.AppStringProvider.GetString("PlottingExcelChart");
                RaiseExportStatusNotification(_Data.layoutElement as BVDocument, appStringProvider);
                ChartLayoutData oChartLayoutData = oLayoutData as ChartLayoutData;
                SerializeChartLayoutData(oChartLayoutData, nRow, nCol, ContainerOrientation);
            }
            else if (oLayoutType == typeof(KeyValueTableLayoutData))
            {
                KeyValueTableLayoutData oKeyValLayoutData = oLayoutData as KeyValueTableLayoutData;
                SerializeKeyValuePairLayoutData(oKeyValLayoutData, nRow, nCol, ContainerOrientation);
            }
            else if (oLayoutType == typeof(TableLayoutData))
            {
                TableLayoutData oTableLayoutData = oLayoutData as TableLayoutData;
                SerializeTableLayoutData(oTableLayoutData, nRow, nCol, ContainerOrientation);
            }

        }

        /// <summary>
        /// Disposes the document data and drops the reference. A second call finds the field null
        /// and only assigns null again. Excel objects are not touched here, because Export releases
        /// them itself.
        /// </summary>
        public override void Close()
        {
            if (_Data != null)
            {
                _Data.Dispose();
            }
            _Data = null;
        }

        /// <summary>
        /// Writes the label into the start cell, in bold with the formatter's font when one is set.
        /// The recorded range starts at that cell and ends one cell further in the container's
        /// direction. At (3,2) the end is (3,3) in a horizontal container and (4,2) in a vertical
        /// one.
        /// </summary>
        private void SerializeTextLayoutData(TextLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            TextLayout oTextLayout = oLayoutData.layoutElement as TextLayout;
            LayoutElementFormator oFormat = oTextLayout.Formator;

            Microsoft.Office.Interop.Excel.Range oLabelRange = _xlsWorkSheet.Cells[nRow, nCol];
            oLabelRange.Value = oTextLayout.Label;
            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    FormatTheCellRange(oLabelRange, oFormat.ItemFont);
                    oLabelRange.Cells.Font.Bold = true;
                }
            }
            ReleaseComObjects(oLabelRange);
            oLabelRange = null;
            oLayoutData.DataStartRow = nRow;
            oLayoutData.DataStartCol = nCol;
            if (ContainerOrientation == LayoutOrientationEnum.horizontal)
            {
                oLayoutData.DataEndRow = nRow;
                oLayoutData.DataEndCol = nCol + 1;
            }
            else
            {
                oLayoutData.DataEndRow = nRow + 1;
                oLayoutData.DataEndCol = nCol;
            }
        }

        /// <summary>
        /// Draws a chart only when its source spans at most 32,000 rows, at most 32,000 columns and
        /// at most 256,000 cells. The source range is the DataStart/DataEnd recorded when the
        /// source item was written, so the chart relies on that item appearing earlier in the walk.
        /// </summary>
        private void SerializeChartLayoutData(ChartLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            Int32 nChartRowLimit = 32000;
            Int32 nChartColLimit = 32000;
            Int32 nChartCellLimit = 256000;

            ChartLayout oChartLayout = oLayoutData.layoutElement as ChartLayout;

            //Get the locations in data source for charts
            LayoutData oDataLayoutData = _Data.GetElementLayoutData(oChartLayout.DataSourceName);
            // A data source name that matches no layout data produces no chart and no message.
            if (oDataLayoutData == null)
            {
                return;
            }

            long nChartFromRow = oDataLayoutData.DataStartRow;
            long nChartFromCol = oDataLayoutData.DataStartCol;
            long nChartToRow = oDataLayoutData.DataEndRow;
            long nChartToCol = oDataLayoutData.DataEndCol;

            // Checks run on the inclusive source range, and any failing check returns without a
            // chart. A source of 1,000 rows by 300 columns passes both dimension limits but covers
            // 300,000 cells, so it is skipped.
            if (((nChartToRow - nChartFromRow) + 1) > nChartRowLimit || ((nChartToCol - nChartFromCol) + 1) > nChartColLimit)
            {
                return;
            }
            Int64 nDataArea = ((nChartToRow - nChartFromRow) + 1) * ((nChartToCol - nChartFromCol) + 1);

            if (nDataArea > nChartCellLimit)
            {
                return;
            }

            // The chart object is placed at the layout's location with the layout's width and
            // height, in points, as ChartObjects.Add expects.
            Point oLocation = oChartLayout.Location;
            Microsoft.Office.Interop.Excel.Range oChartStartRange = _xlsWorkSheet.Cells[nChartFromRow, nChartFromCol];
            Microsoft.Office.Interop.Excel.Range oChartEndRange = _xlsWorkSheet.Cells[nChartToRow, nChartToCol];
            Microsoft.Office.Interop.Excel.Chart oChart = _xlsWorkSheet.ChartObjects
                                                    (Type.Missing).Add(oLocation.X, oLocation.Y, oChartLayout.Width, oChartLayout.Height).Chart;
            Microsoft.Office.Interop.Excel.Range oRange = _xlsWorkSheet.get_Range(oChartStartRange, oChartEndRange);

			//support ExcelChart only after Excel 2007 version
			if (Utility.GetExcelVersion() >= 12)
			{
				// Titles and axis settings are applied only from version 12 on. The category axis
				// loses its gridlines and tick labels, and the value axis loses its gridlines.
				oChart.HasTitle = true;
				oChart.ChartTitle.Text = oChartLayout.Label;

				Microsoft.Office.Interop.Excel.Axis oXAxis = oChart.Axes(XlAxisType.xlCategory, XlAxisGroup.xlPrimary);
				oXAxis.HasTitle = true;
				oXAxis.AxisTitle.Text = oChartLayout.XAxisTitle;
				oXAxis.HasMajorGridlines = false;
				oXAxis.HasMinorGridlines = false;
				oXAxis.TickLabelPosition = XlTickLabelPosition.xlTickLabelPositionNone;

				Microsoft.Office.Interop.Excel.Axis oYAxis = oChart.Axes(XlAxisType.xlValue, XlAxisGroup.xlPrimary);
				oYAxis.HasTitle = true;
				oYAxis.AxisTitle.Text = oChartLayout.YAxisTitle;
				oYAxis.HasMajorGridlines = false;
				oYAxis.HasMinorGridlines = false;
			}

            // The source is set first, and the line chart type is applied to it. Series are then
            // named in the order Excel created them. For a variable source, each dependent label
            // goes to the next series until either the labels or the series run out. A
            // single-dimension source names only its first series, after the item's label. Both
            // recorded ranges begin after the header cells.
            oChart.SetSourceData(oRange, missingValue);
            oChart.ChartType = XlChartType.xlLine;
            System.Collections.IEnumerator enumrator = oChart.SeriesCollection(missingValue).GetEnumerator();
            if (oDataLayoutData is VariableLayoutData)
            {
                foreach (VariableLayoutEntity entity in ((oDataLayoutData.layoutElement) as VariableLayout).VariableEntries)
                {
                    foreach (String label in entity.DepenLabels)
                    {
                        if (enumrator.MoveNext())
                        {
                            (enumrator.Current as Microsoft.Office.Interop.Excel.Series).Name = label;
                        }
                    }

                }
            }
            else if (oDataLayoutData is SingleDimensionLayoutData)
            {
                SingleDimensionLayout oSDLayout = (oDataLayoutData.layoutElement) as SingleDimensionLayout;
                if (enumrator.MoveNext())
                {
                    (enumrator.Current as Microsoft.Office.Interop.Excel.Series).Name = oSDLayout.Label;
                }
            }

            // The three ranges are released once the chart has taken its source; the chart itself
            // stays on the sheet.
            ReleaseComObjects(oRange);
            oRange = null;
            ReleaseComObjects(oChartEndRange);
            oChartEndRange = null;
            ReleaseComObjects(oChartStartRange);
            oChartStartRange = null;
        }

        /// <summary>
        /// A non-empty label whose start lies within the limits is merged across the group's span,
        /// in the group's own orientation, and centred. The children then start one row lower for a
        /// horizontal group or one column right for a vertical group. For a horizontal group at
        /// (1,1) with ColumnSpan 4, the label covers (1,1)-(1,4) and the first child starts at
        /// (2,1).
        /// </summary>
        private void SerializeGroupLayoutData(GroupLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            GroupLayout oGroupLayout = oLayoutData.layoutElement as GroupLayout;
            LayoutElementFormator oFormat = oGroupLayout.Formator;

            if ((oGroupLayout.Label != null) && (oGroupLayout.Label != "") && (nRow <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
            {
                Microsoft.Office.Interop.Excel.Range cellStart = _xlsWorkSheet.Cells[nRow, nCol];
                Microsoft.Office.Interop.Excel.Range cellEnd = null;
                if (oGroupLayout.Orientation == LayoutOrientationEnum.horizontal)
                {
                    cellEnd = _xlsWorkSheet.Cells[nRow, (nCol + oLayoutData.ColumnSpan - 1)];
                }
                else
                {
                    cellEnd = _xlsWorkSheet.Cells[(nRow + oLayoutData.RowSpan - 1), nCol];
                }

                Microsoft.Office.Interop.Excel.Range oGroupLabelRange = _xlsWorkSheet.get_Range(cellStart, cellEnd);
                oGroupLabelRange.Merge(Type.Missing);
                oGroupLabelRange.Value = oGroupLayout.Label;

                oGroupLabelRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                if (oFormat != null)
                {
                    if (oFormat.ItemFont != null)
                    {
                        FormatTheCellRange(oGroupLabelRange, oFormat.ItemFont);
                        oGroupLabelRange.Cells.Font.Bold = true;
                    }
                }
                ReleaseComObjects(oGroupLabelRange);
                ReleaseComObjects(cellStart);
                ReleaseComObjects(cellEnd);
                oGroupLabelRange = null;
                cellStart = null;
                cellEnd = null;

                if (oGroupLayout.Orientation == LayoutOrientationEnum.horizontal)
                {
                    ++nRow;
                }
                else
                {
                    ++nCol;
                }
            }
            // The recorded start is the first child cell, below or beside the label.
            oLayoutData.DataStartRow = nRow;
            oLayoutData.DataStartCol = nCol;

            // Children are laid out along the group's orientation, which they also receive as
            // their container orientation. A child whose start lies past the limits is not written
            // and does not move the cursor, but the loop continues. Cancellation is checked only
            // after unmasked children.
            foreach (LayoutData ldData in oLayoutData.LayoutElementData)
            {
                if (!ldData.layoutElement.IsTargetMasked(FileExportTypeEnum.Excel))
                {
                    if ((nRow <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
                    {
                        SerializeLayout(ldData, nRow, nCol, oGroupLayout.Orientation);
                        if (oGroupLayout.Orientation == LayoutOrientationEnum.horizontal)
                        {
                            nCol = nCol + ldData.ColumnSpan;
                        }
                        else
                        {
                            nRow = nRow + ldData.RowSpan;
                        }
                    }
                    if (_cancellationToken.IsCancellationRequested)
                    {
                        _exportCancelled = true;
                        break;
                    }
                }
            }

            // The recorded end is the cursor after the last child, clamped to the limits. In a
            // horizontal group its row stays on the first child row, however tall the children
            // are.
            oLayoutData.DataEndRow = nRow;
            oLayoutData.DataEndCol = nCol;
            if (oLayoutData.DataEndRow > _nExcelRowsLimit)
            {
                oLayoutData.DataEndRow = _nExcelRowsLimit;
            }
            if (oLayoutData.DataEndCol > _nExcelColLimit)
            {
                oLayoutData.DataEndCol = _nExcelColLimit;
            }
        }

        /// <summary>
        /// Writes a header cell, then the item's values in a single line. When the start lies
        /// beyond the limits the header is skipped, and the values would begin at the start cell
        /// itself.
        /// </summary>
        private void SerializeSingleDimensionLayoutData(SingleDimensionLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            SingleDimensionLayout oSDimLayout = oLayoutData.layoutElement as SingleDimensionLayout;
            LayoutElementFormator oFormat = oSDimLayout.Formator;

            if ((nRow <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
            {
                Microsoft.Office.Interop.Excel.Range oHeadlabel = _xlsWorkSheet.Cells[nRow, nCol];
                oHeadlabel.Value = oSDimLayout.Label;
                if (oFormat != null)
                {
                    if (oFormat.ItemFont != null)
                    {
                        FormatTheCellRange(oHeadlabel, oFormat.ItemFont);
                        oHeadlabel.Cells.Font.Bold = true;
                    }
                }
                oHeadlabel.Cells.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                ReleaseComObjects(oHeadlabel);
                oHeadlabel = null;

                // A vertical item puts its values under the header; a horizontal item puts them to
                // its right.
                if (oSDimLayout.Orientation == LayoutOrientationEnum.vertical)
                {
                    ++nRow;
                }
                else
                {
                    ++nCol;
                }
            }
            oLayoutData.DataStartRow = nRow;
            oLayoutData.DataStartCol = nCol;

            // The empty null-index set means no value is blanked. A maximum count of 0 means no
            // cap, because the block writers cap only when the maximum is positive.
            BVDataItem oDataItem = oLayoutData.GetSingleDimensionData();
            HashSet<int> nullValues = new HashSet<int>(new int[0]);
            WriteBVDataItem(oDataItem, nullValues, nRow, nCol, 0, oSDimLayout.Orientation, oFormat);

            // The recorded end is the data start plus the item's RowSpan and ColumnSpan, clamped
            // to the limits. Data starting at (2,1) with RowSpan 10 and ColumnSpan 1 gives an end
            // of (12,2).
            oLayoutData.DataEndRow = nRow + oLayoutData.RowSpan;
            oLayoutData.DataEndCol = nCol + oLayoutData.ColumnSpan;
            if (oLayoutData.DataEndRow > _nExcelRowsLimit)
            {
                oLayoutData.DataEndRow = _nExcelRowsLimit;
            }
            if (oLayoutData.DataEndCol > _nExcelColLimit)
            {
                oLayoutData.DataEndCol = _nExcelColLimit;
            }
        }

        /// <summary>
        /// Lays out a trace table: the independent values at the start cell, then each entity's
        /// dependent headers and values further along. In a vertical item the headers sit on the
        /// first row and values run down columns. In a horizontal item the headers sit in the first
        /// column and values run along rows.
        /// </summary>
        private void SerializeVariableLayoutData(VariableLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            VariableLayout oVarLayout = oLayoutData.layoutElement as VariableLayout;
            // The independent line is written only when the start lies within the limits, but the
            // dependent entities are placed after it either way.
            if ((nRow <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
            {
                SerializeVariableIndependentData(oLayoutData, nRow, nCol);
            }

            // Dependents begin one column right of the start (vertical) or one row down
            // (horizontal), leaving that first line for the independent values.
            long frow = nRow;
            long fcol = nCol;
            if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
            {
                fcol++;
            }
            else
            {
                frow++;
            }

            // Both branches give the same cell: one row down and one column right of the start.
            // That is the first dependent value, past every header and the independent line; at
            // (1,1) it is (2,2).
            if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
            {
                oLayoutData.DataStartRow = frow + 1;
                oLayoutData.DataStartCol = fcol;
            }
            else
            {
                oLayoutData.DataStartRow = frow;
                oLayoutData.DataStartCol = fcol + 1;
            }

            LayoutElementFormator oFormat = oVarLayout.Formator;

            VariableLayoutEntity[] oEntities = oVarLayout.VariableEntries;
            // Each entity moves the cursor by its own span from the layout data, so entities sit
            // side by side (vertical) or stacked (horizontal). An entity starting past the limits
            // is skipped without moving the cursor, but cancellation is still checked.
            foreach (VariableLayoutEntity entity in oEntities)
            {
                if ((frow <= _nExcelRowsLimit) && (fcol <= _nExcelColLimit))
                {
                    SerializeVariableDependentData(oLayoutData, entity, frow, fcol);
                    if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
                    {
                        fcol = fcol + oLayoutData.GetEntityColumnSpan(entity);
                    }
                    else
                    {
                        frow = frow + oLayoutData.GetEntityRowSpan(entity);
                    }
                }
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
            }

            // Both orientations compute start plus span minus 2 in each direction. A vertical item
            // at (1,1) with RowSpan 101 and ColumnSpan 3 starts at (2,2) and ends at (101,3). That
            // is 100 rows by 2 columns, and it is the range a chart over this item uses.
            if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
            {
                oLayoutData.DataEndRow = (oLayoutData.DataStartRow + oLayoutData.RowSpan) - 2;
                oLayoutData.DataEndCol = (oLayoutData.DataStartCol + oLayoutData.ColumnSpan) - 2;
            }
            else
            {
                oLayoutData.DataEndRow = (oLayoutData.DataStartRow + oLayoutData.RowSpan) - 2;
                oLayoutData.DataEndCol = (oLayoutData.DataStartCol + oLayoutData.ColumnSpan) - 2;
            }
            if (oLayoutData.DataEndRow > _nExcelRowsLimit)
            {
                oLayoutData.DataEndRow = _nExcelRowsLimit;
            }
            if (oLayoutData.DataEndCol > _nExcelColLimit)
            {
                oLayoutData.DataEndCol = _nExcelColLimit;
            }
        }

        /// <summary>
        /// Writes the shared independent line. Its header and values come only from the first
        /// entity, which supplies the independent data, time flag, time format and relative-time
        /// flag. Nothing is written when there are no entities or the first entity has no
        /// independent data.
        /// </summary>
        private void SerializeVariableIndependentData(VariableLayoutData oLayoutData, long nRow, long nCol)
        {
            VariableLayout oVarLayout = oLayoutData.layoutElement as VariableLayout;
            LayoutElementFormator oFormat = oVarLayout.Formator;

            VariableLayoutEntity[] oEntities = oVarLayout.VariableEntries;
            if ((oEntities == null) || (oEntities.Length == 0))
            {
                return;
            }

            BVDataItem oDataItem = oLayoutData.GetIndependentData(oEntities[0]);
            if (oDataItem == null)
            {
                return;
            }

            Microsoft.Office.Interop.Excel.Range oHeadlabel = _xlsWorkSheet.Cells[nRow, nCol];
            oHeadlabel.Value = oEntities[0].IndepLabel;
            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    FormatTheCellRange(oHeadlabel, oFormat.ItemFont);
                    oHeadlabel.Cells.Font.Bold = true;
                }
            }
            // The header is centred. The values then start in the next row for a vertical item or
            // the next column for a horizontal one.
            oHeadlabel.Cells.HorizontalAlignment = XlHAlign.xlHAlignCenter;
            ReleaseComObjects(oHeadlabel);
            oHeadlabel = null;

            if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
            {
                ++nRow;
            }
            else
            {
                ++nCol;
            }
            // Values are capped at the item's independent data count, and time values are
            // converted as the first entity specifies.
            WriteBVTimeDataItem(oDataItem, nRow, nCol, oLayoutData.IndependentDataCount, oEntities[0].IsIndepdataATime, oEntities[0].timeFormat, oVarLayout.Orientation, oFormat, oEntities[0].UseRelativeTime);
        }

        /// <summary>
        /// Writes one entity: a header cell for each dependent label, then one data line per
        /// segment. Each segment sits in the column under its header (vertical) or in the row
        /// beside it (horizontal).
        /// </summary>
        private void SerializeVariableDependentData(VariableLayoutData oLayoutData, VariableLayoutEntity varEntity, long nRow, long nCol)
        {
            VariableLayout oVarLayout = oLayoutData.layoutElement as VariableLayout;
            LayoutElementFormator oFormat = oVarLayout.Formator;

            long frow = nRow;
            long fcol = nCol;
            // Headers run across the first row of a vertical item and down the first column of a
            // horizontal one. A header past the limits is skipped and does not move the cursor.
            foreach (String label in varEntity.DepenLabels)
            {
                if ((frow <= _nExcelRowsLimit) && (fcol <= _nExcelColLimit))
                {
                    Microsoft.Office.Interop.Excel.Range oHeadlabel = _xlsWorkSheet.Cells[frow, fcol];
                    oHeadlabel.Value = label;
                    if (oFormat != null)
                    {
                        if (oFormat.ItemFont != null)
                        {
                            FormatTheCellRange(oHeadlabel, oFormat.ItemFont);
                            oHeadlabel.Cells.Font.Bold = true;
                        }
                    }
                    oHeadlabel.Cells.HorizontalAlignment = XlHAlign.xlHAlignCenter;
                    ReleaseComObjects(oHeadlabel);
                    oHeadlabel = null;

                    if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
                    {
                        ++fcol;
                    }
                    else
                    {
                        ++frow;
                    }
                }
            }

            // Values start one cell past the header line, in the item's direction.
            long dataRow = nRow;
            long dataCol = nCol;
            if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
            {
                dataRow++;
            }
            else
            {
                dataCol++;
            }

            // Without dependent data, only the headers remain.
            BVDataItem[] oSegDataItems = oLayoutData.GetDependentData(varEntity);
            if (oSegDataItems == null)
            {
                return;
            }

            // The null-value indices belong to the entity and apply to every segment, so the same
            // positions are blanked in each line.
            var nullValues = oLayoutData.GetNullValues(varEntity);
            // The writer is chosen by element type and content type. String segments holding
            // namespace references, datalog references, image names or byte-array names become
            // hyperlinks to exported files. Variant segments go to the variant writer. Anything
            // else is written as plain values capped at the independent data count. Each segment
            // moves the cursor one line on; a segment past the limits is skipped, and cancellation
            // returns at once.
            foreach (BVDataItem oSegDataItem in oSegDataItems)
            {
                if ((dataRow <= _nExcelRowsLimit) && (dataCol <= _nExcelColLimit))
                {
                    if ((oSegDataItem.TypeOfOneElement == typeof(string)) &&
                        (oLayoutData.GetContentType(varEntity) == ContentType.ContentTypeEnum.NamespaceReference))
                    {
                        SerializeNamespaceData(oLayoutData, varEntity, oSegDataItem, dataRow, dataCol);
                    }
                    else if ((oSegDataItem.TypeOfOneElement == typeof(string)) &&
                        (oLayoutData.GetContentType(varEntity) == ContentType.ContentTypeEnum.DatalogReference))
                    {
                        SerializeAppDatalog(oLayoutData, varEntity, oSegDataItem, dataRow, dataCol);
                    }
                    else if ((oSegDataItem.TypeOfOneElement == typeof(string)) &&
                        (oLayoutData.GetContentType(varEntity) == ContentType.ContentTypeEnum.Image))
                    {
                        SerializeImageData(oLayoutData, varEntity, oSegDataItem, dataRow, dataCol);
                    }
                    else if ((oSegDataItem.TypeOfOneElement == typeof(string)) &&
                        (oLayoutData.GetContentType(varEntity) == ContentType.ContentTypeEnum.ByteArray))
                    {
                        SerializeByteArrayData(oLayoutData, varEntity, oSegDataItem, dataRow, dataCol);
                    }
                    else if ((oSegDataItem.TypeOfOneElement == typeof(BVVariant)) &&
                        (oLayoutData.GetContentType(varEntity) == ContentType.ContentTypeEnum.Variant))
                    {
                        SerializeVariantData(oLayoutData, varEntity, oSegDataItem, dataRow, dataCol);
                    }
                    else
                    {
                        WriteBVDataItem(oSegDataItem, nullValues, dataRow, dataCol, oLayoutData.IndependentDataCount, oVarLayout.Orientation, oFormat);
                    }

                    if (oVarLayout.Orientation == LayoutOrientationEnum.vertical)
                    {
                        ++dataCol;
                    }
                    else
                    {
                        ++dataRow;
                    }
                }
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    return;
                }
            }
            return;
        }
         
        /// <summary>
        /// Writes one label/value pair per metadata record. A vertical item puts label and value
        /// side by side and moves down; otherwise, or when the value column would pass the limit,
        /// the value goes under the label and the cursor moves right. At (5,1) with three records,
        /// a vertical item fills (5..7,1) and (5..7,2) and ends at (8,1). A horizontal item fills
        /// rows 5 and 6 of columns 1 to 3 and ends at (5,4).
        /// </summary>
        private void SerializeMetadataLayoutData(MetadataLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            MetadataLayout oMDLayout = oLayoutData.layoutElement as MetadataLayout;
            LayoutElementFormator oFormat = oMDLayout.Formator;

            oLayoutData.DataStartRow = nRow;
            oLayoutData.DataStartCol = nCol;

            MetadataLayoutEntity[] mdEntities = oMDLayout.MetadataEntries;
            for (int i = 0; i < oLayoutData.MetadataRecordsCount; ++i)
            {
                int meteEntryIndex = 0;
                int recordIndex = 0;
                // Each record index maps to a metadata entry and to a position within it, so an
                // array entry contributes one record per element.
                oLayoutData.GetMetadataEntryAt(i, out meteEntryIndex, out recordIndex);
                MetadataLayoutEntity metaItem = mdEntities[meteEntryIndex];
                Microsoft.Office.Interop.Excel.Range oLabelRange = null;
                Microsoft.Office.Interop.Excel.Range oValueRange = null;
                if ((oLayoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical) && (nRow <= _nExcelRowsLimit) && ((nCol + 1) <= _nExcelColLimit))
                {
                    oLabelRange = _xlsWorkSheet.Cells[nRow, nCol];
                    oValueRange = _xlsWorkSheet.Cells[nRow, (nCol + 1)];
                    ++nRow;
                }
                else if (((nRow + 1) <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
                {
                    oLabelRange = _xlsWorkSheet.Cells[nRow, nCol];
                    oValueRange = _xlsWorkSheet.Cells[(nRow + 1), nCol];
                    ++nCol;
                }

                // A pair that fits neither layout leaves both ranges null and writes nothing.
                // ReleaseComObjects ignores null arguments.
                if ((oLabelRange != null) && (oValueRange != null))
                {
                    Metadata oMetaItem = oLayoutData.GetMetaData(metaItem) as Metadata;
                    string metaItemValue = GetMetadataStringValue(oMetaItem, recordIndex);
                    oLabelRange.Value = metaItem.ExportLabel;
                    oValueRange.Value = metaItemValue;
                    // Labels are bold when a font is set, and both cells are left-aligned.
                    if (oFormat != null)
                    {
                        if (oFormat.ItemFont != null)
                        {
                            FormatTheCellRange(oLabelRange, oFormat.ItemFont);
                            FormatTheCellRange(oValueRange, oFormat.ItemFont);
                            oLabelRange.Cells.Font.Bold = true;
                        }
                    }
                    oLabelRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                    oValueRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                }

                ReleaseComObjects(oLabelRange);
                ReleaseComObjects(oValueRange);

                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
            }

            // The recorded end is the cursor after the last pair, clamped to the limits.
            if (nRow > _nExcelRowsLimit)
            {
                nRow = _nExcelRowsLimit;
            }
            if (nCol > _nExcelColLimit)
            {
                nCol = _nExcelColLimit;
            }

            oLayoutData.DataEndRow = nRow;
            oLayoutData.DataEndCol = nCol;
        }

        /// <summary>
        /// Writes a metadata label and its text into the given ranges, then rewrites the value
        /// according to the metadata type. Numbers are written as numbers, a timestamp as a
        /// date-time string with a date format, and units and trace type as text. The ref
        /// parameters carry the final cell pair and the moved cursor back to the caller after array
        /// values have advanced them.
        /// </summary>
        private void SerializeMetadataLayoutDataValue(MetadataLayoutData oLayoutData,
            MetadataLayoutEntity metadataItem,
            string metadataStringValue,
            ref Microsoft.Office.Interop.Excel.Range oLabelRange,
            ref Microsoft.Office.Interop.Excel.Range valueRange,
            ref long nCol,
            ref long nRow)
        {
            Metadata oMetaItem = oLayoutData.GetMetaData(metadataItem) as Metadata;
            oLabelRange.Value = metadataItem.ExportLabel;
            valueRange.Value = metadataStringValue;

            if (oMetaItem is StringMetaDataBase)
            {
                if ((oMetaItem as StringMetaDataBase).IsArray)
                {
                    // Every element of a string array is written into the current pair. While more
                    // elements remain, that pair is formatted, released and replaced by the next
                    // one, chosen as in SerializeMetadataLayoutData. With three elements the
                    // cursor moves twice, and the third pair is left unformatted and unreleased in
                    // the ref parameters.
                    long arrayindex = 1;
                    string[] stringArrayElements = (oMetaItem as StringMetaDataBase).ArrayValue;
                    long numberOfArrayElements = (oMetaItem as StringMetaDataBase).NumElements;
                    foreach (string arrIndex in stringArrayElements)
                    {
                        oLabelRange.Value = metadataItem.ExportLabel;
                        valueRange.Value = arrIndex;
                        if (arrayindex < numberOfArrayElements)
                        {
                            MetadataLayout oMDLayout = oLayoutData.layoutElement as MetadataLayout;
                            LayoutElementFormator oFormat = oMDLayout.Formator;
                            if (oFormat != null)
                            {
                                if (oFormat.ItemFont != null)
                                {
                                    FormatTheCellRange(oLabelRange, oFormat.ItemFont);
                                    FormatTheCellRange(valueRange, oFormat.ItemFont);
                                    oLabelRange.Cells.Font.Bold = true;
                                }
                            }
                            oLabelRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                            valueRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;

                            ReleaseComObjects(oLabelRange);
                            ReleaseComObjects(valueRange);

                            if ((oLayoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical) && (nRow <= _nExcelRowsLimit) && ((nCol + 1) <= _nExcelColLimit))
                            {
                                oLabelRange = _xlsWorkSheet.Cells[nRow, nCol];
                                valueRange = _xlsWorkSheet.Cells[nRow, (nCol + 1)];
                                ++nRow;
                            }
                            else if (((nRow + 1) <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
                            {
                                oLabelRange = _xlsWorkSheet.Cells[nRow, nCol];
                                valueRange = _xlsWorkSheet.Cells[(nRow + 1), nCol];
                                ++nCol;
                            }
                        }
                        arrayindex++;
                    }
                }
                else
                {
                    // A scalar string replaces the earlier text with the metadata's Value.
                    valueRange.Value = (oMetaItem as StringMetaDataBase).Value;
                }
            }
            else if (oMetaItem is CustomMetaDataBase<long>)
            {
                // The numeric types write the raw value, so Excel stores a number rather than the
                // text written above.
                valueRange.Value = (oMetaItem as CustomMetaDataBase<long>).Value;
            }
            else if (oMetaItem is CustomMetaDataBase<double>)
            {
                valueRange.Value = (oMetaItem as CustomMetaDataBase<double>).Value;
            }
            else if (oMetaItem is CustomMetaDataBase<int>)
            {
                valueRange.Value = (oMetaItem as CustomMetaDataBase<int>).Value;
            }
            else if (oMetaItem is Timestamp.TimestampSingle)
            {
                // The timestamp is written as text from DateTime.ToString, and the cell is also
                // given a date-time number format.
                valueRange.Value = (oMetaItem as Timestamp.TimestampSingle).GetDateTimeValue().ToString();
                valueRange.NumberFormat = "yyyy-MM-dd HH:mm:ss";
            }
            else if (oMetaItem is Units.UnitsSingle)
            {
                valueRange.Value = (oMetaItem as Units.UnitsSingle).Unit.unit.ToString();
            }
            else if (oMetaItem is TraceType)
            {
                valueRange.Value = (oMetaItem as TraceType).Value.ToString();
            }
        }

        /// <summary>
        /// Turns one metadata item into display text for one record. Arrays give the element at
        /// recordIndex and scalars give their Value, with numbers formatted by ToString in the
        /// current culture. A timestamp gives yyyy-MM-dd HH:mm:ss.fff, and units and trace type
        /// give their ToString. A null argument, or a type outside this list, fails every test and
        /// returns the initial empty text.
        /// </summary>
        private String GetMetadataStringValue(Metadata oMetadataValue, Int32 recordIndex)
        {
            String stringValue = "";
            if (oMetadataValue is StringMetaDataBase)
            {
                if (oMetadataValue.IsArray)
                {
                    stringValue = (oMetadataValue as StringMetaDataBase).ArrayValue[recordIndex];
                }
                else
                {
                    stringValue = (oMetadataValue as StringMetaDataBase).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<long>)
            {
                if (oMetadataValue.IsArray)
                {
                    stringValue = (oMetadataValue as CustomMetaDataBase<long>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    stringValue = (oMetadataValue as CustomMetaDataBase<long>).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<double>)
            {
                if (oMetadataValue.IsArray)
                {
                    stringValue = (oMetadataValue as CustomMetaDataBase<double>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    stringValue = (oMetadataValue as CustomMetaDataBase<double>).Value.ToString();
                }
            }
            else if (oMetadataValue is CustomMetaDataBase<int>)
            {
                if (oMetadataValue.IsArray)
                {
                    stringValue = (oMetadataValue as CustomMetaDataBase<int>).ArrayValue[recordIndex].ToString();
                }
                else
                {
                    stringValue = (oMetadataValue as CustomMetaDataBase<int>).Value.ToString();
                }
            }
            else if (oMetadataValue is Timestamp.TimestampSingle)
            {
                // This branch reads neither recordIndex nor IsArray, so it always formats the
                // single timestamp value.
                stringValue = (oMetadataValue as Timestamp.TimestampSingle).GetDateTimeValue().ToString("yyyy-MM-dd HH:mm:ss.fff");
            }
            else if (oMetadataValue is Units.UnitsSingle)
            {
                stringValue = (oMetadataValue as Units.UnitsSingle).Unit.unit.ToString();
            }
            else if (oMetadataValue is TraceType)
            {
                stringValue = (oMetadataValue as TraceType).Value.ToString();
            }
            return stringValue;
        }

        /// <summary>
        /// Writes an optional title, then one key/value pair per entry, laid out like metadata. A
        /// vertical item puts key and value side by side and moves down; otherwise the key goes
        /// above the value and the cursor moves right. Keys are bold only when the entry asks for
        /// it and a font is set. With a title, a vertical item at (1,1) with two entries fills keys
        /// (2..3,1) and values (2..3,2) and ends at (4,1).
        /// </summary>
        private void SerializeKeyValuePairLayoutData(KeyValueTableLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            KeyValueTableLayout oKeyValLayout = oLayoutData.layoutElement as KeyValueTableLayout;
            LayoutElementFormator oFormat = oKeyValLayout.Formator;

            KeyValueTableLayoutEntity[] keyValEntities = oKeyValLayout.KeyValuesEntries;

            oLayoutData.DataStartRow = nRow;
            oLayoutData.DataStartCol = nCol;


            Microsoft.Office.Interop.Excel.Range oKeyRange = null;
            Microsoft.Office.Interop.Excel.Range oValueRange = null;
            // A non-empty title takes the start cell and pushes the entries one row down in either
            // orientation.
            if (!string.IsNullOrEmpty(oKeyValLayout.Label))
            {
                oKeyRange = _xlsWorkSheet.Cells[nRow, nCol];
                oKeyRange.Value = oKeyValLayout.Label;
                if (oFormat != null)
                {
                    if (oFormat.ItemFont != null)
                    {
                        FormatTheCellRange(oKeyRange, oFormat.ItemFont);
                        oKeyRange.Cells.Font.Bold = true;
                    }
                }
                ReleaseComObjects(oKeyRange);
                ++nRow;
            }

            for (int i = 0; i < keyValEntities.Length; ++i)
            {
                if ((oLayoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical) && (nRow <= _nExcelRowsLimit) && ((nCol + 1) <= _nExcelColLimit))
                {
                    oKeyRange = _xlsWorkSheet.Cells[nRow, nCol];
                    oValueRange = _xlsWorkSheet.Cells[nRow, (nCol + 1)];
                    ++nRow;
                }
                else if (((nRow + 1) <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
                {
                    oKeyRange = _xlsWorkSheet.Cells[nRow, nCol];
                    oValueRange = _xlsWorkSheet.Cells[(nRow + 1), nCol];
                    ++nCol;
                }

                if ((oKeyRange != null) && (oValueRange != null))
                {
                    // Keys and values are written as given, with the font applied to both and left
                    // alignment.
                    oKeyRange.Value = keyValEntities[i].Key;
                    oValueRange.Value = keyValEntities[i].Value;
                    if (oFormat != null)
                    {
                        if (oFormat.ItemFont != null)
                        {
                            FormatTheCellRange(oKeyRange, oFormat.ItemFont);
                            FormatTheCellRange(oValueRange, oFormat.ItemFont);
                            if (keyValEntities[i].IsBoldKey)
                            {
                                oKeyRange.Cells.Font.Bold = true;
                            }
                        }
                    }
                    oKeyRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                    oValueRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                }

                ReleaseComObjects(oKeyRange);
                ReleaseComObjects(oValueRange);

                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
            }

            // The recorded end is the cursor after the last pair, clamped to the limits.
            if (nRow > _nExcelRowsLimit)
            {
                nRow = _nExcelRowsLimit;
            }
            if (nCol > _nExcelColLimit)
            {
                nCol = _nExcelColLimit;
            }

            oLayoutData.DataEndRow = nRow;
            oLayoutData.DataEndCol = nCol;
        }

        /// <summary>
        /// Writes an optional title, then each entry's value array as one line. A vertical item
        /// writes each entry down a column and moves one column right per entry; a horizontal item
        /// writes along a row and moves one row down. Two entries of three values at (1,1),
        /// vertical and without a title, fill (1..3,1) and (1..3,2), and the recorded end is (1,3).
        /// </summary>
        private void SerializeTableLayoutData(TableLayoutData oLayoutData, long nRow, long nCol, LayoutOrientationEnum ContainerOrientation)
        {
            TableLayout oTableLayout = oLayoutData.layoutElement as TableLayout;
            LayoutElementFormator oFormat = oTableLayout.Formator;

            TableLayoutEntity[] tableEntities = oTableLayout.Entries;

            oLayoutData.DataStartRow = nRow;
            oLayoutData.DataStartCol = nCol;


            Microsoft.Office.Interop.Excel.Range oHeaderRange = null;
            Microsoft.Office.Interop.Excel.Range valueRange = null;
            // The title takes the start cell and moves the entries one row down in both
            // orientations.
            if (!string.IsNullOrEmpty(oTableLayout.Label))
            {
                oHeaderRange = _xlsWorkSheet.Cells[nRow, nCol];
                oHeaderRange.Value = oTableLayout.Label;
                if (oFormat != null)
                {
                    if (oFormat.ItemFont != null)
                    {
                        FormatTheCellRange(oHeaderRange, oFormat.ItemFont);
                        oHeaderRange.Cells.Font.Bold = true;
                    }
                }
                ReleaseComObjects(oHeaderRange);
                ++nRow;
            }

            for (int i = 0; i < tableEntities.Length; ++i)
            {
                object[] dataArray = tableEntities[i].Value;
                // Value j of an entry lands at offset j from the cursor, along the item's
                // direction.
                for (int j = 0; j < dataArray.Length; j++)
                {
                    if ((oLayoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical) && ((nRow + j) <= _nExcelRowsLimit) && (nCol <= _nExcelColLimit))
                    {
                        valueRange = _xlsWorkSheet.Cells[(nRow + j), nCol];
                    }
                    else if (((nRow) <= _nExcelRowsLimit) && ((nCol + j) <= _nExcelColLimit))
                    {
                        valueRange = _xlsWorkSheet.Cells[nRow, (nCol + j)];
                    }

                    if (valueRange != null)
                    {
                        // Values are written as given, left-aligned, in the item's font when one
                        // is set and without bold.
                        valueRange.Value = dataArray[j];
                        if (oFormat != null)
                        {
                            if (oFormat.ItemFont != null)
                            {
                                FormatTheCellRange(valueRange, oFormat.ItemFont);
                            }
                        }
                        valueRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                    }

                    ReleaseComObjects(valueRange);
                }

                // Cancellation is checked after each complete entry, before the cursor moves on.
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }

                //increment column index for every row
                if (oLayoutData.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                {
                    ++nCol;
                }
                else
                {
                    ++nRow;
                }
            }

            if (nRow > _nExcelRowsLimit)
            {
                nRow = _nExcelRowsLimit;
            }
            if (nCol > _nExcelColLimit)
            {
                nCol = _nExcelColLimit;
            }

            oLayoutData.DataEndRow = nRow;
            oLayoutData.DataEndCol = nCol;
        }


        /// <summary>
        /// Writes independent values. Long or double values flagged as time go to the time writer,
        /// and unflagged long or double values go straight to the block writer. Every other element
        /// type goes through WriteBVDataItem. The empty null-index set means no independent value
        /// is blanked.
        /// </summary>
        private void WriteBVTimeDataItem(BVDataItem oDataItem, long nRow, long nCol, long nMaxDataCount, bool IsIndepdataATime, TimeFormat timeFormat, LayoutOrientationEnum Orientation, LayoutElementFormator oFormat, bool UseRelativeTime = false)
        {
            HashSet<int> nullValues = new HashSet<int>(new int[0]);
            if (oDataItem.TypeOfOneElement == typeof(long))
            {
                ISpoolableDataArray<long> spoolableData = oDataItem.GetDataAsSpoolableDataArray<long>();
                if (IsIndepdataATime)
                {
                    SerializeSpoolTimeData<long>(spoolableData, nRow, nCol, nMaxDataCount, Orientation, timeFormat, oFormat, UseRelativeTime);
                }
                else
                {
                    SerializeSpoolData<long>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
                }
            }
            else if (oDataItem.TypeOfOneElement == typeof(double))
            {
                ISpoolableDataArray<double> spoolableData = oDataItem.GetDataAsSpoolableDataArray<double>();
                if (IsIndepdataATime)
                {
                    SerializeSpoolTimeData<double>(spoolableData, nRow, nCol, nMaxDataCount, Orientation, timeFormat, oFormat, UseRelativeTime);
                }
                else
                {
                    SerializeSpoolData<double>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
                }
            }
            else
            {
                WriteBVDataItem(oDataItem, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
        }

        /// <summary>
        /// Writes time values one cell each from (nRow, nCol), down for vertical and across for
        /// horizontal: seconds from the first point when UseRelativeTime is set, otherwise the date
        /// and time. The cap and the sheet's edge apply as in SerializeSpoolData.
        /// </summary>
        private void SerializeSpoolTimeData<X>(ISpoolableDataArray<X> oRawData, long nRow, long nCol, long nMaxDataCount,
                LayoutOrientationEnum Orientation, TimeFormat timeFormat, LayoutElementFormator oFormat = null, bool UseRelativeTime = false)
            where X : struct
        {
            // The count is capped at nMaxDataCount only when that is positive. When there are no
            // points, nothing is written.
            long count = oRawData.LongLength;
            if ((count > nMaxDataCount) && (nMaxDataCount > 0))
            {
                count = nMaxDataCount;
            }
            if (count <= 0)
            {
                return;
            }
            // The time format picks the conversion. Windows file time uses DateTime.FromFileTime,
            // which yields local time, and binary DateTime values use FromBinary. Anything else is
            // read as an OLE Automation date through FromOADate on the value as a double.
            Func<X, DateTime> toTime = v => (timeFormat == TimeFormat.eWindowFileTime) ? DateTime.FromFileTime(Convert.ToInt64(v))
                : (timeFormat == TimeFormat.eOleBinaryTime) ? DateTime.FromBinary(Convert.ToInt64(v)) : DateTime.FromOADate(Convert.ToDouble(v));
            // All capped points are read at once, from index 0 to count-1 inclusive, and then
            // written one cell per COM call rather than in blocks.
            X[] rawData = oRawData.GetDataAt(0, count - 1);
            for (long i = 0; i < rawData.LongLength; i++)
            {
                long row = (Orientation == LayoutOrientationEnum.vertical) ? nRow + i : nRow;
                long col = (Orientation == LayoutOrientationEnum.vertical) ? nCol : nCol + i;
                // The first point that would fall past the sheet edge ends the loop.
                if (row > _nExcelRowsLimit || col > _nExcelColLimit)
                {
                    break;
                }
                Microsoft.Office.Interop.Excel.Range oCell = _xlsWorkSheet.Cells[row, col];
                // Relative time is the difference from the first point, in seconds: OLE dates
                // 45000.0 and 45000.25 give 21600. Absolute times get a date-time number format
                // with milliseconds before the value is set.
                if (UseRelativeTime)
                {
                    oCell.Value = (toTime(rawData[i]) - toTime(rawData[0])).TotalSeconds;
                }
                else
                {
                    oCell.NumberFormat = "yyyy-MM-dd HH:mm:ss.000";
                    oCell.Value = toTime(rawData[i]);
                }
                ReleaseComObjects(oCell);
                // Each written point is counted, but this loop raises no progress notification of
                // its own.
                _dataPointsExported++;
            }
        }

        /// <summary>
        /// Routes a data item to the block writer for long, double, float, int, Int16 or Complex
        /// elements, and to the string writer for strings. An item of any other element type writes
        /// nothing.
        /// </summary>
        private void WriteBVDataItem(BVDataItem oDataItem, HashSet<int> nullValues, long nRow, long nCol, long nMaxDataCount, LayoutOrientationEnum Orientation, LayoutElementFormator oFormat)
        {
            if (oDataItem.TypeOfOneElement == typeof(long))
            {
                ISpoolableDataArray<long> spoolableData = oDataItem.GetDataAsSpoolableDataArray<long>();
                SerializeSpoolData<long>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
            else if (oDataItem.TypeOfOneElement == typeof(double))
            {
                ISpoolableDataArray<double> spoolableData = oDataItem.GetDataAsSpoolableDataArray<double>();
                SerializeSpoolData<double>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
            else if (oDataItem.TypeOfOneElement == typeof(float))
            {
                ISpoolableDataArray<float> spoolableData = oDataItem.GetDataAsSpoolableDataArray<float>();
                SerializeSpoolData<float>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
            else if (oDataItem.TypeOfOneElement == typeof(int))
            {
                ISpoolableDataArray<int> spoolableData = oDataItem.GetDataAsSpoolableDataArray<int>();
                SerializeSpoolData<int>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
            else if (oDataItem.TypeOfOneElement == typeof(System.Int16))
            {
                ISpoolableDataArray<System.Int16> spoolableData = oDataItem.GetDataAsSpoolableDataArray<System.Int16>();
                SerializeSpoolData<System.Int16>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
            else if (oDataItem.TypeOfOneElement == typeof(System.Numerics.Complex))
            {
                ISpoolableDataArray<System.Numerics.Complex> spoolableData = oDataItem.GetDataAsSpoolableDataArray<System.Numerics.Complex>();
                SerializeSpoolData<System.Numerics.Complex>(spoolableData, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
            else if (oDataItem.TypeOfOneElement == typeof(string))
            {
                SerializeStringData(oDataItem, nullValues, nRow, nCol, nMaxDataCount, Orientation, oFormat);
            }
        }

        /// <summary>
        /// Writes up to nMaxDataCount values, with no cap when that is 0 or less. Values go out in
        /// blocks of SPOOL_BLOCK_SIZE, one array assignment per block, down from the start cell
        /// when vertical and across when horizontal. Block indices are 1-based and inclusive, while
        /// the data source is read with 0-based positions.
        /// </summary>
        private void SerializeSpoolData<X>(ISpoolableDataArray<X> oRawData, HashSet<int> nullValues, long nRow, long nCol, long nMaxDataCount,
                LayoutOrientationEnum Orientation, LayoutElementFormator oFormat = null)
            where X : struct
        {
            long startRow = nRow;
            long startCol = nCol;
            const int SPOOL_BLOCK_SIZE = 1000;
            bool hasReachedSupportedLimit = false;
            long maxAvailable = oRawData.LongLength;
            if ((maxAvailable > nMaxDataCount) && (nMaxDataCount > 0))
            {
                maxAvailable = nMaxDataCount;
            }
            // The loop ends after the last block, after a block that reached the sheet edge, or on
            // cancellation.
            for (long index1 = 1; (index1 <= maxAvailable) && (!hasReachedSupportedLimit); index1 += SPOOL_BLOCK_SIZE)
            {
                long startIndex = index1;
                // For example, 2,500 values give the blocks 1-1000, 1001-2000 and 2001-2500.
                long endIndex = startIndex + SPOOL_BLOCK_SIZE - 1;
                if (endIndex >= maxAvailable)
                {
                    endIndex = maxAvailable;
                }
                // nRow and nCol hold the first cell of the current block; endRow and endCol become
                // its last cell.
                long endRow = nRow;
                long endCol = nCol;
                if (Orientation == LayoutOrientationEnum.vertical)
                {
                    endRow = endRow + (endIndex - startIndex);
                }
                else
                {
                    endCol = endCol + (endIndex - startIndex);
                }

                // A block that would pass the edge is cut to end on it and becomes the last block.
                // Writing vertically from row 65,000 with a limit of 65,536, the first block's end
                // row of 65,999 is cut to 65,536. endIndex becomes 537, so 537 values fill rows
                // 65,000 to 65,536.
                if (endRow > _nExcelRowsLimit)
                {
                    hasReachedSupportedLimit = true;
                    endRow = _nExcelRowsLimit;
                    endIndex = startIndex + (endRow - nRow);
                }
                else if (endCol > _nExcelColLimit)
                {
                    hasReachedSupportedLimit = true;
                    endCol = _nExcelColLimit;
                    endIndex = startIndex + (endCol - nCol);
                }

                // Non-complex values take one cell each, in a 2-D array shaped as a single column
                // or a single row.
                if (typeof(X) != typeof(Complex))
                {
                    Object[,] oArrayData = null;
                    if (Orientation == LayoutOrientationEnum.vertical)
                    {
                        oArrayData = new Object[((endIndex - startIndex) + 1), 1];
                    }
                    else
                    {
                        oArrayData = new Object[1, ((endIndex - startIndex) + 1)];
                    }
                    // GetDataAt takes 0-based inclusive bounds, so block 1-1000 reads source
                    // positions 0 to 999.
                    X[] rawData = oRawData.GetDataAt((startIndex - 1), (endIndex - 1));
                    for (int j = 0; (j < rawData.Length) && (j < oArrayData.Length); ++j)
                    {
                        long index = ((startIndex - 1) + j);
                        // The null-index set holds 0-based positions in the whole item. Those
                        // entries get Type.Missing instead of their value.
                        if (!IsNullValueIndex(nullValues, (int)index))
                        {
                            X o1Value = rawData[j];
                            // Only double and float values are remapped: positive infinity and NaN
                            // become 9.9E+37, and negative infinity becomes -9.9E+37. Values of
                            // the other types pass through as they are.
                            switch (Type.GetTypeCode(typeof(X)))
                            {
                                case TypeCode.Double:
                                    {
                                        var o1DoubleValue = (Double)(object)o1Value;
                                        if (double.IsPositiveInfinity(o1DoubleValue) || double.IsNaN(o1DoubleValue))
                                        {
                                            o1DoubleValue = 9.9E+37;
                                            o1Value = (X)(object)o1DoubleValue;
                                        }
                                        else if (double.IsNegativeInfinity(o1DoubleValue))
                                        {
                                            o1DoubleValue = -9.9E+37;
                                            o1Value = (X)(object)o1DoubleValue;
                                        }
                                    }
                                    break;
                                case TypeCode.Single:
                                    {
                                        Single o1FloatValue = (Single)(object)o1Value;
                                        if (float.IsPositiveInfinity(o1FloatValue) || float.IsNaN(o1FloatValue))
                                        {
                                            o1FloatValue = 9.9E+37f;
                                            o1Value = (X)(object)o1FloatValue;
                                        }
                                        else if (float.IsNegativeInfinity(o1FloatValue))
                                        {
                                            o1FloatValue = -9.9E+37f;
                                            o1Value = (X)(object)o1FloatValue;
                                        }
                                    }
                                    break;
                            }

                            if (Orientation == LayoutOrientationEnum.vertical)
                            {
                                oArrayData[j, 0] = o1Value;
                            }
                            else
                            {
                                oArrayData[0, j] = o1Value;
                            }
                        }
                        else
                        {
                            if (Orientation == LayoutOrientationEnum.vertical)
                            {
                                oArrayData[j, 0] = Type.Missing;
                            }
                            else
                            {
                                oArrayData[0, j] = Type.Missing;
                            }
                        }
                    }
                    // The counter grows by the number of values read for this block, nulls
                    // included.
                    _dataPointsExported = _dataPointsExported + rawData.Length;
                    rawData = null;
                    // The whole block goes to its range in one assignment. The cursor then moves
                    // to the cell just after the block's last cell.
                    Microsoft.Office.Interop.Excel.Range oStart = _xlsWorkSheet.Cells[nRow, nCol];
                    Microsoft.Office.Interop.Excel.Range oEnd = _xlsWorkSheet.Cells[endRow, endCol];
                    Microsoft.Office.Interop.Excel.Range oValRange = _xlsWorkSheet.get_Range(oStart, oEnd);
                    oValRange.Value = oArrayData;
                    oArrayData = null;

                    if (Orientation == LayoutOrientationEnum.vertical)
                    {
                        nRow = endRow + 1;
                    }
                    else
                    {
                        nCol = endCol + 1;
                    }

                    ReleaseComObjects(oValRange);
                    ReleaseComObjects(oStart);
                    ReleaseComObjects(oEnd);
                    oValRange = null;
                }
                else
                {
                    // A complex value takes two cells. Vertically, the real and imaginary parts
                    // sit side by side in two columns; horizontally, the real part is on one row
                    // and the imaginary part on the row below.
                    Object[,] oArrayData = null;
                    if (Orientation == LayoutOrientationEnum.vertical)
                    {
                        oArrayData = new Object[((endIndex - startIndex) + 1), 2];
                    }
                    else
                    {
                        oArrayData = new Object[2, ((endIndex - startIndex) + 1)];
                    }
                    X[] rawData = oRawData.GetDataAt((startIndex - 1), (endIndex - 1));
                    for (int j = 0; (j < rawData.Length) && (j < oArrayData.Length); ++j)
                    {
                        long index = ((startIndex - 1) + j);
                        if (!IsNullValueIndex(nullValues, (int)index))
                        {
                            Complex oValue = (Complex)(object)rawData[j];
                            if (Orientation == LayoutOrientationEnum.vertical)
                            {
                                oArrayData[j, 0] = oValue.Real;
                                oArrayData[j, 1] = oValue.Imaginary;
                            }
                            else
                            {
                                oArrayData[0, j] = oValue.Real;
                                oArrayData[1, j] = oValue.Imaginary;
                            }
                        }
                        else
                        {
                            if (Orientation == LayoutOrientationEnum.vertical)
                            {
                                oArrayData[j, 0] = Type.Missing;
                                oArrayData[j, 1] = Type.Missing;
                            }
                            else
                            {
                                oArrayData[0, j] = Type.Missing;
                                oArrayData[1, j] = Type.Missing;
                            }
                        }
                    }
                    _dataPointsExported = _dataPointsExported + rawData.Length;
                    rawData = null;
                    // The end cell is widened by one column (vertical) or one row (horizontal) to
                    // hold the imaginary parts.
                    Microsoft.Office.Interop.Excel.Range oStart = _xlsWorkSheet.Cells[nRow, nCol];
                    Microsoft.Office.Interop.Excel.Range oEnd = null;
                    if (Orientation == LayoutOrientationEnum.vertical)
                    {
                        oEnd = _xlsWorkSheet.Cells[endRow, (endCol + 1)];
                    }
                    else
                    {
                        oEnd = _xlsWorkSheet.Cells[(endRow + 1), endCol];
                    }
                    Microsoft.Office.Interop.Excel.Range oValRange = _xlsWorkSheet.get_Range(oStart, oEnd);
                    oValRange.Value = oArrayData;
                    oArrayData = null;
                    if (Orientation == LayoutOrientationEnum.vertical)
                    {
                        nRow = endRow + 1;
                    }
                    else
                    {
                        nCol = endCol + 1;
                    }
                    ReleaseComObjects(oValRange);
                    ReleaseComObjects(oStart);
                    ReleaseComObjects(oEnd);
                    oValRange = null;
                }

                // Progress is the exported share of the total as a rounded percentage, capped at
                // 100 when reported. With 10,000 total points, the first block gives 10 percent,
                // which is notified because the threshold is 0; the threshold then becomes 2. The
                // second block gives 20 percent, which is notified as well.
                int iProgressPercentage = Convert.ToInt32((Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport)) * 100);
                if (iProgressPercentage >= _notificationlevel)
                {
                    if (iProgressPercentage > 100)
                    {
                        iProgressPercentage = 100;
                    }
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, iProgressPercentage);
                    _notificationlevel += _notificationStepSize;
                }
                // Cancellation is checked after every block, so at most one block is written after
                // a request arrives.
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
            }

            // When a font is set, it is applied over the range from the first cell to the cursor
            // left by the loop, clamped to the limits.
            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    if (nRow > _nExcelRowsLimit)
                    {
                        nRow = _nExcelRowsLimit;
                    }
                    if (nCol > _nExcelColLimit)
                    {
                        nCol = _nExcelColLimit;
                    }
                    Microsoft.Office.Interop.Excel.Range oHeaderStart = _xlsWorkSheet.Cells[startRow, startCol];
                    Microsoft.Office.Interop.Excel.Range oHeaderEnd = _xlsWorkSheet.Cells[nRow, nCol];
                    Microsoft.Office.Interop.Excel.Range oHeadrange = _xlsWorkSheet.get_Range(oHeaderStart, oHeaderEnd);
                    FormatTheCellRange(oHeadrange, oFormat.ItemFont);
                    ReleaseComObjects(oHeadrange);
                    ReleaseComObjects(oHeaderEnd);
                    ReleaseComObjects(oHeaderStart);
                }
            }
        }

        /// <summary>
        /// Block writer for string items. It uses the same 1-based blocks, edge cutting, progress
        /// reporting and closing font step as SerializeSpoolData, but fills a string array value by
        /// value. Entries in the null-index set are left null in that array.
        /// </summary>
        private void SerializeStringData(BVDataItem oStringData, HashSet<int> nullValues, long nRow, long nCol, long nMaxDataCount, LayoutOrientationEnum Orientation,
            LayoutElementFormator oFormat = null)
        {

            long startRow = nRow;
            long startCol = nCol;
            const int SPOOL_BLOCK_SIZE = 1000;
            bool hasReachedSupportedLimit = false;
            long maxAvailable = oStringData.NumElements;
            if ((maxAvailable > nMaxDataCount) && (nMaxDataCount > 0))
            {
                maxAvailable = nMaxDataCount;
            }
            for (long index1 = 1; (index1 <= maxAvailable) && (!hasReachedSupportedLimit); index1 += SPOOL_BLOCK_SIZE)
            {
                long startIndex = index1;
                long endIndex = startIndex + SPOOL_BLOCK_SIZE - 1;
                if (endIndex >= maxAvailable)
                {
                    endIndex = maxAvailable;
                }
                long endRow = nRow;
                long endCol = nCol;
                if (Orientation == LayoutOrientationEnum.vertical)
                {
                    endRow = (endRow + (endIndex - startIndex));
                }
                else
                {
                    endCol = (endCol + (endIndex - startIndex));
                }
                if (endRow > _nExcelRowsLimit)
                {
                    hasReachedSupportedLimit = true;
                    endRow = _nExcelRowsLimit;
                    endIndex = startIndex + (endRow - nRow);
                }
                else if (endCol > _nExcelColLimit)
                {
                    hasReachedSupportedLimit = true;
                    endCol = _nExcelColLimit;
                    endIndex = startIndex + (endCol - nCol);
                }

                string[,] oArrayData = null;
                if (Orientation == LayoutOrientationEnum.vertical)
                {
                    oArrayData = new string[((endIndex - startIndex) + 1), 1];
                }
                else
                {
                    oArrayData = new string[1, ((endIndex - startIndex) + 1)];
                }
                for (int j = 0; (j < oStringData.NumElements) && (j < oArrayData.Length); ++j)
                {
                    long index = ((startIndex - 1) + j);
                    if (!IsNullValueIndex(nullValues, (int)index))
                    {
                        String value = oStringData.GetItemAsString(index);
                        //8000 chars is the Upper limit set in Excel Data Serialization, can be changed anytime.
                        const int exceltextlimit = 8000;
                        // A string of 9,000 characters is cut to its first 8,000 by Remove.
                        // Shorter strings are written unchanged.
                        String valueToExport;
                        if (value.Length > exceltextlimit)
                        {
                            valueToExport = value.Remove(exceltextlimit);
                        }
                        else
                        {
                            valueToExport = value;
                        }
                        if (Orientation == LayoutOrientationEnum.vertical)
                        {
                            oArrayData[j, 0] = valueToExport;
                        }
                        else
                        {
                            oArrayData[0, j] = valueToExport;
                        }
                    }
                }
                _dataPointsExported = _dataPointsExported + oStringData.NumElements;
                Microsoft.Office.Interop.Excel.Range oStart = _xlsWorkSheet.Cells[nRow, nCol];
                Microsoft.Office.Interop.Excel.Range oEnd = _xlsWorkSheet.Cells[endRow, endCol];
                Microsoft.Office.Interop.Excel.Range oValRange = _xlsWorkSheet.get_Range(oStart, oEnd);
                oValRange.Value = oArrayData;
                oArrayData = null;

                if (Orientation == LayoutOrientationEnum.vertical)
                {
                    nRow = endRow + 1;
                }
                else
                {
                    nCol = endCol + 1;
                }

                ReleaseComObjects(oValRange);
                ReleaseComObjects(oStart);
                ReleaseComObjects(oEnd);
                oValRange = null;


                int iProgressPercentage = Convert.ToInt32((Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport)) * 100);
                if (iProgressPercentage >= _notificationlevel)
                {
                    if (iProgressPercentage > 100)
                    {
                        iProgressPercentage = 100;
                    }
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, iProgressPercentage);
                    _notificationlevel += _notificationStepSize;
                }
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
            }


            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    if (nRow > _nExcelRowsLimit)
                    {
                        nRow = _nExcelRowsLimit;
                    }
                    if (nCol > _nExcelColLimit)
                    {
                        nCol = _nExcelColLimit;
                    }
                    Microsoft.Office.Interop.Excel.Range oHeaderStart = _xlsWorkSheet.Cells[startRow, startCol];
                    Microsoft.Office.Interop.Excel.Range oHeaderEnd = _xlsWorkSheet.Cells[nRow, nCol];
                    Microsoft.Office.Interop.Excel.Range oHeadrange = _xlsWorkSheet.get_Range(oHeaderStart, oHeaderEnd);
                    FormatTheCellRange(oHeadrange, oFormat.ItemFont);
                    ReleaseComObjects(oHeadrange);
                    ReleaseComObjects(oHeaderEnd);
                    ReleaseComObjects(oHeaderStart);
                }
            }
        }

        /// <summary>
        /// Writes one cell per namespace reference, stopping at the independent data count when
        /// that is positive. Null entries, empty names and names with no namespace in the
        /// variable's dataset leave an empty cell but still move the cursor, so the cells stay in
        /// line with the independent values. Each namespace that is found is exported to its own
        /// workbook, and its cell gets a hyperlink to that workbook.
        /// </summary>
        private void SerializeNamespaceData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem stringData, long row, long col)
        {
            long startRow = row;
            long startCol = col;
            bool hasReachedSupportedLimit = false;
            long totalIndependentData = layoutData.IndependentDataCount;

            LayoutOrientationEnum oOrientation = layoutData.layoutElement.Orientation;
            LayoutElementFormator oFormat = layoutData.layoutElement.Formator;

            HashSet<int> nullValues = layoutData.GetNullValues(varEntity);
            long maxStringValues = stringData.NumElements;
            if ((maxStringValues > totalIndependentData) && (totalIndependentData > 0))
            {
                maxStringValues = totalIndependentData;
            }
            // index is the 0-based position in the item, and the same value is used for the
            // null-index test.
            for (int index = 0; (index < maxStringValues) && (!hasReachedSupportedLimit); ++index)
            {
                //if someone tries to cancel in middle of export then cancel it.
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
                ++_dataPointsExported;
                // Reaching the sheet edge clamps the cursor and ends the loop; that point is still
                // counted.
                if (row > _nExcelRowsLimit)
                {
                    hasReachedSupportedLimit = true;
                    row = _nExcelRowsLimit;
                }
                else if (col > _nExcelColLimit)
                {
                    hasReachedSupportedLimit = true;
                    col = _nExcelColLimit;
                }
                else if (IsNullValueIndex(nullValues, index))
                {
                    if (oOrientation == LayoutOrientationEnum.vertical)
                    {
                        row++;
                    }
                    else
                    {
                        col++;
                    }
                }
                else
                {
                    string value = stringData.GetItemAsString(index);
                    string hyperLink = value;

                    if (string.IsNullOrEmpty(value))
                    {
                        if (oOrientation == LayoutOrientationEnum.vertical)
                        {
                            row++;
                        }
                        else
                        {
                            col++;
                        }
                    }
                    else
                    {
                        VarHandle eVar = varEntity.ExportVariable;
                        // The name is looked up in the dataset that owns the exported variable.
                        DatasetNamespace ns = (_dataManager.GetDatasetFromHandle(eVar.Dataset)).GetNamespace(value);
                        if (ns == null)
                        {
                            if (oOrientation == LayoutOrientationEnum.vertical)
                            {
                                row++;
                            }
                            else
                            {
                                col++;
                            }
                        }
                        else
                        {
                            // ExportNamespaceData returns its path plus pathExtension, so the
                            // result is never empty and every namespace found gets a link. The
                            // link's display text is the file name without extension.
                            hyperLink = ExportNamespaceData(layoutData, ns);
                            if (!string.IsNullOrEmpty(hyperLink))
                            {
                                string hyperTextToDisplay = Path.GetFileNameWithoutExtension(hyperLink);
                                Microsoft.Office.Interop.Excel.Range cellStart = _xlsWorkSheet.Cells[row, col];
                                Microsoft.Office.Interop.Excel.Range cellEnd = _xlsWorkSheet.Cells[row, col];
                                Microsoft.Office.Interop.Excel.Range cellLink = _xlsWorkSheet.get_Range(cellStart, cellEnd);
                                _xlsWorkSheet.Hyperlinks.Add(cellLink, hyperLink, Type.Missing, Type.Missing, hyperTextToDisplay);
                                ReleaseComObjects(cellLink);
                                ReleaseComObjects(cellStart);
                                ReleaseComObjects(cellEnd);
                                cellLink = null;
                            }

                            if (oOrientation == LayoutOrientationEnum.vertical)
                            {
                                row++;
                            }
                            else
                            {
                                col++;
                            }

                            // Progress is reported only after a namespace has been found and
                            // linked.
                            if (_cancellationToken.IsCancellationRequested)
                            {
                                _exportCancelled = true;
                                break;
                            }
                            int iProgressPercentage = Convert.ToInt32((Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport)) * 100);
                            if (iProgressPercentage >= _notificationlevel)
                            {
                                if (iProgressPercentage > 100)
                                {
                                    iProgressPercentage = 100;
                                }
                                RaiseExportStatusNotification(_Data.layoutElement as BVDocument, iProgressPercentage);
                                _notificationlevel += _notificationStepSize;
                            }
                        }
                    }
                }
            }


            // The item's font is applied from the first cell to the cursor, clamped to the limits.
            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    if (row > _nExcelRowsLimit)
                    {
                        row = _nExcelRowsLimit;
                    }
                    if (col > _nExcelColLimit)
                    {
                        col = _nExcelColLimit;
                    }
                    Microsoft.Office.Interop.Excel.Range oHeaderStart = _xlsWorkSheet.Cells[startRow, startCol];
                    Microsoft.Office.Interop.Excel.Range oHeaderEnd = _xlsWorkSheet.Cells[row, col];
                    Microsoft.Office.Interop.Excel.Range oHeadrange = _xlsWorkSheet.get_Range(oHeaderStart, oHeaderEnd);
                    FormatTheCellRange(oHeadrange, oFormat.ItemFont);
                    ReleaseComObjects(oHeadrange);
                    ReleaseComObjects(oHeaderEnd);
                    ReleaseComObjects(oHeaderStart);
                }
            }
        }

        /// <summary>
        /// Exports a namespace to a separate workbook when its metadata carries an export layout
        /// with an Excel document, and returns the path for the hyperlink. Without such a layout,
        /// or after a logged error, the path is the namespace name plus pathExtension. The nested
        /// export runs synchronously with the same cancellation token and keeps the layout's own
        /// overwrite and open-after-export flags.
        /// </summary>
        private string ExportNamespaceData(VariableLayoutData layoutData, DatasetNamespace namespaceDataset)
        {
            string hyperLink = "";
            try
            {
                string nsName = namespaceDataset.Name;
                hyperLink = nsName;
                BVDataBundle appMetaData = namespaceDataset.GetMetadata();
                if (appMetaData.ContainsMetadata<ExportLayout>())
                {
                    ExportLayout nsLayout = appMetaData.Get<ExportLayout>();
                    BVDocument exlayout = nsLayout.GetDocumentLayout(FileExportTypeEnum.Excel);
                    if (exlayout != null)
                    {
                        // The nested workbook goes beside the main export. It is named after the
                        // display name when there is one, made into a valid file name with
                        // "Traces" as the fallback.
                        string saveFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);
                        string docName = nsName;
                        if (appMetaData.ContainsMetadata<DisplayName>())
                        {
                            docName = appMetaData.Get<DisplayName>().Value;
                        }
                        docName = Utility.EnsureValidFilename(docName, "Traces");
                        hyperLink = System.IO.Path.Combine(saveFilePath, docName + pathExtension);
                        // A name already in use gets a counter: if "Run.xlsx" and "Run(1).xlsx"
                        // both exist, the new name is "Run(2)".
                        if (File.Exists(hyperLink))
                        {
                            int count = 1;
                            string newDocName = docName + "(" + count + ")";
                            hyperLink = System.IO.Path.Combine(saveFilePath, newDocName + pathExtension);
                            while (File.Exists(hyperLink))
                            {
                                ++count;
                                newDocName = docName + "(" + count + ")";
                                hyperLink = System.IO.Path.Combine(saveFilePath, newDocName + pathExtension);
                            }
                            docName = newDocName;
                        }
                        // The export path is set without an extension; the returned link adds
                        // pathExtension at the end.
                        hyperLink = System.IO.Path.Combine(saveFilePath, docName);

                        // The nested document is pointed at the namespace's dataset, and its
                        // plugin name is cleared.
                        exlayout.ExportFilePath = hyperLink;
                        exlayout.PluginName = "";
                        exlayout.ReferenceDataset = namespaceDataset.GetHandle();
                        // The factory picks the filter for the nested layout, and it finishes
                        // before the hyperlink is written.
                        ExportFilter oExportFilter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, exlayout);
                        //Subscribe to 'ExportStatusEvent' event and only raise this notification when the parent action finished.
                        oExportFilter.ExportStatusEvent += new EventHandler<ExportNotificationArg>(this.exportFilter_ExportStatusEventHandle);
                        oExportFilter.Export(_cancellationToken);
                    }
                }
            }
            catch (BenchVueException ee)
            {
                // Errors from the nested export are logged and not rethrown, so the caller still
                // receives a link path.
                BenchVueLogger.Instance.Log(ee.Message);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }
            return hyperLink + pathExtension;
        }

        /// <summary>
        /// Uses the same per-cell scheme as SerializeNamespaceData, but each string names a datalog
        /// file that ExportAppDatalog exports to its own workbook. An empty returned path, as after
        /// any failure, leaves the cell empty. The cursor moves on in every case.
        /// </summary>
        private void SerializeAppDatalog(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem stringData, long row, long col)
        {
            long startRow = row;
            long startCol = col;
            bool hasReachedSupportedLimit = false;
            long totalIndependentData = layoutData.IndependentDataCount;

            LayoutOrientationEnum oOrientation = layoutData.layoutElement.Orientation;
            LayoutElementFormator oFormat = layoutData.layoutElement.Formator;

            HashSet<int> nullValues = layoutData.GetNullValues(varEntity);
            long maxStringValues = stringData.NumElements;
            if ((maxStringValues > totalIndependentData) && (totalIndependentData > 0))
            {
                maxStringValues = totalIndependentData;
            }
            for (int index = 0; (index < maxStringValues) && (!hasReachedSupportedLimit); ++index)
            {
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }

                ++_dataPointsExported;
                if (row > _nExcelRowsLimit)
                {
                    hasReachedSupportedLimit = true;
                    row = _nExcelRowsLimit;
                }
                else if (col > _nExcelColLimit)
                {
                    hasReachedSupportedLimit = true;
                    col = _nExcelColLimit;
                }
                else if (IsNullValueIndex(nullValues, index))
                {
                    if (oOrientation == LayoutOrientationEnum.vertical)
                    {
                        row++;
                    }
                    else
                    {
                        col++;
                    }
                }
                else
                {
                    string value = stringData.GetItemAsString(index);

                    // A non-empty path becomes a hyperlink whose display text is the nested
                    // workbook's file name without extension.
                    string hyperLink = ExportAppDatalog(layoutData, value);
                    if (!string.IsNullOrEmpty(hyperLink))
                    {
                        string hyperTextToDisplay = Path.GetFileNameWithoutExtension(hyperLink);
                        Microsoft.Office.Interop.Excel.Range cellStart = _xlsWorkSheet.Cells[row, col];
                        Microsoft.Office.Interop.Excel.Range cellEnd = _xlsWorkSheet.Cells[row, col];
                        Microsoft.Office.Interop.Excel.Range cellLink = _xlsWorkSheet.get_Range(cellStart, cellEnd);
                        _xlsWorkSheet.Hyperlinks.Add(cellLink, hyperLink, Type.Missing, Type.Missing, hyperTextToDisplay);
                        ReleaseComObjects(cellLink);
                        ReleaseComObjects(cellStart);
                        ReleaseComObjects(cellEnd);
                        cellLink = null;
                    }

                    if (oOrientation == LayoutOrientationEnum.vertical)
                    {
                        row++;
                    }
                    else
                    {
                        col++;
                    }

                    if (_cancellationToken.IsCancellationRequested)
                    {
                        _exportCancelled = true;
                        break;
                    }
                    // Progress is reported after every entry that was not null, whether or not it
                    // was linked.
                    int iProgressPercentage = Convert.ToInt32((Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport)) * 100);
                    if (iProgressPercentage >= _notificationlevel)
                    {
                        if (iProgressPercentage > 100)
                        {
                            iProgressPercentage = 100;
                        }
                        RaiseExportStatusNotification(_Data.layoutElement as BVDocument, iProgressPercentage);
                        _notificationlevel += _notificationStepSize;
                    }
                }
            }

            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    if (row > _nExcelRowsLimit)
                    {
                        row = _nExcelRowsLimit;
                    }
                    if (col > _nExcelColLimit)
                    {
                        col = _nExcelColLimit;
                    }
                    Microsoft.Office.Interop.Excel.Range oHeaderStart = _xlsWorkSheet.Cells[startRow, startCol];
                    Microsoft.Office.Interop.Excel.Range oHeaderEnd = _xlsWorkSheet.Cells[row, col];
                    Microsoft.Office.Interop.Excel.Range oHeadrange = _xlsWorkSheet.get_Range(oHeaderStart, oHeaderEnd);
                    FormatTheCellRange(oHeadrange, oFormat.ItemFont);
                    ReleaseComObjects(oHeadrange);
                    ReleaseComObjects(oHeaderEnd);
                    ReleaseComObjects(oHeaderStart);
                }
            }
        }

        /// <summary>
        /// Finds a datalog file, loads it if needed, exports it through its stored Excel layout and
        /// returns the new workbook's path. Every early exit, and any logged error, returns the
        /// empty link.
        /// </summary>
        private string ExportAppDatalog(VariableLayoutData layoutData, string appDatalogName)
        {
            string hyperLink = "";
            if (string.IsNullOrEmpty(appDatalogName))
            {
                return hyperLink;
            }
            // The name is resolved to a full path, with relative names taken against the process's
            // current directory, and ".Hdf5" is appended. So "logs\run7" becomes the full path of
            // "logs\run7.Hdf5". Path.Combine with a single element returns that path unchanged.
            string fultPath = Path.GetFullPath(appDatalogName);
            string appDatalogFullname = Path.Combine(new string[] { fultPath + ".Hdf5" });
            if (!File.Exists(appDatalogFullname))
            {
                return hyperLink;
            }

            // The dataset is found or loaded by its folder and its file name without extension.
            string appDatalogNameWithoutExt = Path.GetFileNameWithoutExtension(appDatalogFullname);
            string datasetPath = Path.GetDirectoryName(appDatalogFullname);
            // A null handle means the dataset is neither open nor loadable from that folder.
            DatasetHandle dSetHandle = GetAppDatalogDataHandle(datasetPath, appDatalogNameWithoutExt);
            if (dSetHandle == null)
            {
                return hyperLink;
            }

            Dataset datalogDataset = _dataManager.GetDatasetFromHandle(dSetHandle);
            if (datalogDataset == null)
            {
                return hyperLink;
            }

            try
            {
                BVDataBundle appMetaData = datalogDataset.GetMetadata();
                if (!appMetaData.ContainsMetadata<ExportLayout>())
                {
                    return hyperLink;
                }

                ExportLayout appLayout = appMetaData.Get<ExportLayout>();
                BVDocument exlayout = appLayout.GetDocumentLayout(FileExportTypeEnum.Excel);
                if (exlayout == null)
                {
                    return hyperLink;
                }

                // As with namespaces, the workbook goes beside the main export. It is named after
                // the display name or the file name, with "Datalog" as the fallback and a counter
                // when the name is taken.
                string saveFilePath = System.IO.Path.GetDirectoryName(_filePathWithExt);
                string docName = appDatalogNameWithoutExt;
                if (appMetaData.ContainsMetadata<DisplayName>())
                {
                    docName = appMetaData.Get<DisplayName>().Value;
                }
                docName = Utility.EnsureValidFilename(docName, "Datalog");
                string exportPath = System.IO.Path.Combine(saveFilePath, docName + pathExtension);
                if (File.Exists(exportPath))
                {
                    int count = 1;
                    string newDocName = docName + "(" + count + ")";
                    exportPath = System.IO.Path.Combine(saveFilePath, newDocName + pathExtension);
                    while (File.Exists(exportPath))
                    {
                        ++count;
                        newDocName = docName + "(" + count + ")";
                        exportPath = System.IO.Path.Combine(saveFilePath, newDocName + pathExtension);
                    }
                    docName = newDocName;
                }
                exportPath = System.IO.Path.Combine(saveFilePath, docName);
                // Unlike namespace exports, this nested export always overwrites and never opens
                // the file afterwards.
                exlayout.ExportFilePath = exportPath;
                exlayout.PluginName = "";
                exlayout.OpenDocAfterExporting = false;
                exlayout.OverWriteExisting = true;
                exlayout.ReferenceDataset = datalogDataset.GetHandle();
                ExportFilter oExportFilter = ExportFilter.CreateExportFilter(layoutData.DataManagerInstance, exlayout);
                //Subscribe to 'ExportStatusEvent' event and only raise this notification when the parent action finished.
                oExportFilter.ExportStatusEvent += new EventHandler<ExportNotificationArg>(this.exportFilter_ExportStatusEventHandle);
                oExportFilter.Export(_cancellationToken);
                // The link is set only after the nested Export returns without throwing. When
                // IsOwnedByMe is true, the dataset is then deleted from the data manager.
                hyperLink = exportPath + pathExtension;
                if (dSetHandle.IsOwnedByMe())
                {
                    _dataManager.DeleteDataset(dSetHandle);
                }
            }
            catch (BenchVueException ee)
            {
                BenchVueLogger.Instance.Log(ee.Message);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }
            return hyperLink;
        }

        /// <summary>
        /// Returns the open dataset whose handle name matches folder plus name, compared without
        /// case. Failing that, it adds the dataset from its .Hdf5 file under the current process id
        /// and restores its data. Returns null when neither exists.
        /// </summary>
        private DatasetHandle GetAppDatalogDataHandle(string datasetPath, string datasetName)
        {
            DatasetHandle dSetHandle = null;
            DatasetInfoStruct[] dataSetInfo = _dataManager.GetDatasetInfoArray();
            string appDatalogName = System.IO.Path.Combine(datasetPath, datasetName);
            foreach (DatasetInfoStruct info in dataSetInfo)
            {
                if (string.Compare(info.handle.Name, appDatalogName, true) == 0)
                {
                    dSetHandle = info.handle;
                    break;
                }
            }

            if (dSetHandle == null)
            {
                string strFilePath = System.IO.Path.Combine(datasetPath, datasetName + ".Hdf5");
                if (System.IO.File.Exists(strFilePath))
                {
                    dSetHandle = _dataManager.AddDataset(datasetName, datasetPath, System.Diagnostics.Process.GetCurrentProcess().Id);
                    if (dSetHandle != null)
                    {
                        _dataManager.RestoreData(dSetHandle);
                    }
                }
            }
            return dSetHandle;
        }

        /// <summary>
        /// Uses the per-cell scheme of SerializeNamespaceData for image names. Each name resolves
        /// to data in the variable's dataset, and data carrying screen-dump metadata is saved as an
        /// image file beside the export and linked from its cell. Data without that metadata leaves
        /// an empty cell and skips the progress step.
        /// </summary>
        private void SerializeImageData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem stringData, long row, long col)
        {
            long startRow = row;
            long startCol = col;
            bool hasReachedSupportedLimit = false;
            long totalIndependentData = layoutData.IndependentDataCount;

            LayoutOrientationEnum oOrientation = layoutData.layoutElement.Orientation;
            LayoutElementFormator oFormat = layoutData.layoutElement.Formator;

            HashSet<int> nullValues = layoutData.GetNullValues(varEntity);
            long maxStringValues = stringData.NumElements;
            if ((maxStringValues > totalIndependentData) && (totalIndependentData > 0))
            {
                maxStringValues = totalIndependentData;
            }
            for (int index = 0; (index < maxStringValues) && (!hasReachedSupportedLimit); ++index)
            {
                //if someone tries to cancel in middle of export then cancel it.
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
                ++_dataPointsExported;
                if (row > _nExcelRowsLimit)
                {
                    hasReachedSupportedLimit = true;
                    row = _nExcelRowsLimit;
                }
                else if (col > _nExcelColLimit)
                {
                    hasReachedSupportedLimit = true;
                    col = _nExcelColLimit;
                }
                else if (IsNullValueIndex(nullValues, index))
                {
                    if (oOrientation == LayoutOrientationEnum.vertical)
                    {
                        row++;
                    }
                    else
                    {
                        col++;
                    }
                }
                else
                {
                    string value = stringData.GetItemAsString(index);
                    string hyperLink = value;
                    if (string.IsNullOrEmpty(value))
                    {
                        if (oOrientation == LayoutOrientationEnum.vertical)
                        {
                            row++;
                        }
                        else
                        {
                            col++;
                        }
                    }
                    else
                    {
                        VarHandle eVar = varEntity.ExportVariable;
                        Data imgData = (_dataManager.GetDatasetFromHandle(eVar.Dataset)).GetDataFromName(value);
                        if (imgData == null)
                        {
                            if (oOrientation == LayoutOrientationEnum.vertical)
                            {
                                row++;
                            }
                            else
                            {
                                col++;
                            }
                        }
                        else
                        {
                            try
                            {
                                BVDataBundle appMetaData = imgData.GetMetadata();
                                if (appMetaData.ContainsMetadata<ScreenDump>())
                                {
                                    ScreenDump img = appMetaData.Get<ScreenDump>();
                                    // The file name is the display name when present, otherwise
                                    // the data name, made valid with "Image" as the fallback. The
                                    // extension comes from the screen-dump type, and a counter is
                                    // added when the file already exists.
                                    string pathName = System.IO.Path.GetDirectoryName(_filePathWithExt);
                                    string imageName = value;
                                    if (appMetaData.ContainsMetadata<DisplayName>())
                                    {
                                        imageName = appMetaData.Get<DisplayName>().Value;
                                    }

                                    imageName = Utility.EnsureValidFilename(imageName, "Image");
                                    string imgExt = img.ScreenDumpType.GetFileExtension();
                                    hyperLink = System.IO.Path.Combine(pathName, imageName + imgExt);

                                    if (File.Exists(hyperLink))
                                    {
                                        int count = 1;
                                        string newDocName = imageName + "(" + count + ")";
                                        hyperLink = System.IO.Path.Combine(pathName, newDocName + imgExt);
                                        while (File.Exists(hyperLink))
                                        {
                                            ++count;
                                            newDocName = imageName + "(" + count + ")";
                                            hyperLink = System.IO.Path.Combine(pathName, newDocName + imgExt);
                                        }
                                        imageName = newDocName;
                                    }

                                    hyperLink = System.IO.Path.Combine(pathName, imageName + imgExt);
                                    // The image file is written before the hyperlink is added, so
                                    // the link always targets a file that was just saved.
                                    img.SaveImageToFile(hyperLink);

                                    Microsoft.Office.Interop.Excel.Range oRangeStart = _xlsWorkSheet.Cells[row, col];
                                    Microsoft.Office.Interop.Excel.Range oRangeEnd = _xlsWorkSheet.Cells[row, col];
                                    Microsoft.Office.Interop.Excel.Range oLink = _xlsWorkSheet.get_Range(oRangeStart, oRangeEnd);
                                    // The link's display text is the image name, including any
                                    // counter.
                                    _xlsWorkSheet.Hyperlinks.Add(oLink, hyperLink, Type.Missing, Type.Missing, imageName);
                                    ReleaseComObjects(oLink);
                                    ReleaseComObjects(oRangeStart);
                                    ReleaseComObjects(oRangeEnd);
                                    oLink = null;

                                    if (oOrientation == LayoutOrientationEnum.vertical)
                                    {
                                        row++;
                                    }
                                    else
                                    {
                                        col++;
                                    }
                                }
                                else
                                {
                                    if (oOrientation == LayoutOrientationEnum.vertical)
                                    {
                                        row++;
                                    }
                                    else
                                    {
                                        col++;
                                    }
                                    // This continue skips the cancellation check and the progress
                                    // step for data without a screen dump.
                                    continue;
                                }
                            }
                            catch (BenchVueException ee)
                            {
                                // Errors while saving or linking are logged, and the loop goes on
                                // with the next entry.
                                BenchVueLogger.Instance.Log(ee.Message);
                            }
                            catch (Exception ex)
                            {
                                BenchVueLogger.Instance.Log(ex.Message);
                            }

                            if (_cancellationToken.IsCancellationRequested)
                            {
                                _exportCancelled = true;
                                break;
                            }
                            int iProgressPercentage = Convert.ToInt32((Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport)) * 100);
                            if (iProgressPercentage >= _notificationlevel)
                            {
                                if (iProgressPercentage > 100)
                                {
                                    iProgressPercentage = 100;
                                }
                                RaiseExportStatusNotification(_Data.layoutElement as BVDocument, iProgressPercentage);
                                _notificationlevel += _notificationStepSize;
                            }
                        }
                    }
                }
            }

            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    if (row > _nExcelRowsLimit)
                    {
                        row = _nExcelRowsLimit;
                    }
                    if (col > _nExcelColLimit)
                    {
                        col = _nExcelColLimit;
                    }
                    Microsoft.Office.Interop.Excel.Range oHeaderStart = _xlsWorkSheet.Cells[startRow, startCol];
                    Microsoft.Office.Interop.Excel.Range oHeaderEnd = _xlsWorkSheet.Cells[row, col];
                    Microsoft.Office.Interop.Excel.Range oHeadrange = _xlsWorkSheet.get_Range(oHeaderStart, oHeaderEnd);
                    FormatTheCellRange(oHeadrange, oFormat.ItemFont);
                    ReleaseComObjects(oHeadrange);
                    ReleaseComObjects(oHeaderEnd);
                    ReleaseComObjects(oHeaderStart);
                }
            }
        }

        /// <summary>
        /// Uses the per-cell scheme of SerializeAppDatalog for byte-array names.
        /// ExportByteArrayData writes each one to a file, and a non-empty path becomes a hyperlink
        /// showing the file name without extension.
        /// </summary>
        private void SerializeByteArrayData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem stringData, long row, long col)
        {
            long startRow = row;
            long startCol = col;
            bool hasReachedSupportedLimit = false;
            long totalIndependentData = layoutData.IndependentDataCount;

            LayoutOrientationEnum oOrientation = layoutData.layoutElement.Orientation;
            LayoutElementFormator oFormat = layoutData.layoutElement.Formator;

            HashSet<int> nullValues = layoutData.GetNullValues(varEntity);
            long maxStringValues = stringData.NumElements;
            if ((maxStringValues > totalIndependentData) && (totalIndependentData > 0))
            {
                maxStringValues = totalIndependentData;
            }
            for (int index = 0; (index < maxStringValues) && (!hasReachedSupportedLimit); ++index)
            {
                //if someone tries to cancel in middle of export then cancel it.
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }

                ++_dataPointsExported;
                if (row > _nExcelRowsLimit)
                {
                    hasReachedSupportedLimit = true;
                    row = _nExcelRowsLimit;
                }
                else if (col > _nExcelColLimit)
                {
                    hasReachedSupportedLimit = true;
                    col = _nExcelColLimit;
                }
                else if (IsNullValueIndex(nullValues, index))
                {
                    if (oOrientation == LayoutOrientationEnum.vertical)
                    {
                        row++;
                    }
                    else
                    {
                        col++;
                    }
                }
                else
                {
                    string value = stringData.GetItemAsString(index);
                    string hyperLink = ExportByteArrayData(layoutData, varEntity, value);

                    if (!string.IsNullOrEmpty(hyperLink))
                    {
                        string hyperTextToDisplay = Path.GetFileNameWithoutExtension(hyperLink);
                        Microsoft.Office.Interop.Excel.Range cellStart = _xlsWorkSheet.Cells[row, col];
                        Microsoft.Office.Interop.Excel.Range cellEnd = _xlsWorkSheet.Cells[row, col];
                        Microsoft.Office.Interop.Excel.Range cellLink = _xlsWorkSheet.get_Range(cellStart, cellEnd);
                        _xlsWorkSheet.Hyperlinks.Add(cellLink, hyperLink, Type.Missing, Type.Missing, hyperTextToDisplay);
                        ReleaseComObjects(cellLink);
                        ReleaseComObjects(cellStart);
                        ReleaseComObjects(cellEnd);
                        cellLink = null;
                    }

                    if (oOrientation == LayoutOrientationEnum.vertical)
                    {
                        row++;
                    }
                    else
                    {
                        col++;
                    }

                    if (_cancellationToken.IsCancellationRequested)
                    {
                        _exportCancelled = true;
                        break;
                    }
                    int iProgressPercentage = Convert.ToInt32((Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport)) * 100);
                    if (iProgressPercentage >= _notificationlevel)
                    {
                        if (iProgressPercentage > 100)
                        {
                            iProgressPercentage = 100;
                        }
                        RaiseExportStatusNotification(_Data.layoutElement as BVDocument, iProgressPercentage);
                        _notificationlevel += _notificationStepSize;
                    }
                }
            }


            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    if (row > _nExcelRowsLimit)
                    {
                        row = _nExcelRowsLimit;
                    }
                    if (col > _nExcelColLimit)
                    {
                        col = _nExcelColLimit;
                    }
                    Microsoft.Office.Interop.Excel.Range oHeaderStart = _xlsWorkSheet.Cells[startRow, startCol];
                    Microsoft.Office.Interop.Excel.Range oHeaderEnd = _xlsWorkSheet.Cells[row, col];
                    Microsoft.Office.Interop.Excel.Range oHeadrange = _xlsWorkSheet.get_Range(oHeaderStart, oHeaderEnd);
                    FormatTheCellRange(oHeadrange, oFormat.ItemFont);
                    ReleaseComObjects(oHeadrange);
                    ReleaseComObjects(oHeaderEnd);
                    ReleaseComObjects(oHeaderStart);
                }
            }
        }

        /// <summary>
        /// Resolves the name to data in the variable's dataset. When that data carries binary-blob
        /// metadata, its bytes are saved beside the export under the display name or the data name.
        /// The name is made valid with "ByteData" as the fallback, gets no extension, and gets a
        /// counter if the file exists. Returns the saved path, or the empty link when a piece is
        /// absent or an error was logged.
        /// </summary>
        private string ExportByteArrayData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, string byteDataName)
        {
            string hyperLink = "";
            if (string.IsNullOrEmpty(byteDataName))
            {
                return hyperLink;
            }
            string docName = byteDataName;

            VarHandle byteVar = varEntity.ExportVariable;
            Data byteData = (_dataManager.GetDatasetFromHandle(byteVar.Dataset)).GetDataFromName(byteDataName);
            if (byteData == null)
            {
                return hyperLink;
            }
            try
            {
                BVDataBundle appMetaData = byteData.GetMetadata();
                if (!appMetaData.ContainsMetadata<BinaryBlog>())
                {
                    return hyperLink;
                }
                BinaryBlog byteStream = appMetaData.Get<BinaryBlog>();
                string pathName = System.IO.Path.GetDirectoryName(_filePathWithExt);
                string byteDataFileName = byteDataName;
                if (appMetaData.ContainsMetadata<DisplayName>())
                {
                    byteDataFileName = appMetaData.Get<DisplayName>().Value;
                }
                byteDataFileName = Utility.EnsureValidFilename(byteDataFileName, "ByteData");
                docName = System.IO.Path.Combine(pathName, byteDataFileName);

                if (File.Exists(docName))
                {
                    int count = 1;
                    string newDocName = byteDataFileName + "(" + count + ")";
                    docName = System.IO.Path.Combine(pathName, newDocName);
                    while (File.Exists(docName))
                    {
                        ++count;
                        newDocName = byteDataFileName + "(" + count + ")";
                        docName = System.IO.Path.Combine(pathName, newDocName);
                    }
                    byteDataFileName = newDocName;
                }

                docName = System.IO.Path.Combine(pathName, byteDataFileName);
                byteStream.SaveBytesToFile(docName);
                hyperLink = docName;
            }
            catch (BenchVueException ee)
            {
                BenchVueLogger.Instance.Log(ee.Message);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(ex.Message);
            }
            return hyperLink;
        }

        /// <summary>
        /// Block writer for variant items, with the same blocks and edge cutting as
        /// SerializeSpoolData. Scalar contents are written as values. Images and byte arrays are
        /// saved as files, and namespace and dataset references are exported to workbooks, each
        /// such cell then getting a hyperlink. Entries in the null set, and content types not
        /// listed below, are written as Type.Missing.
        /// </summary>
        private void SerializeVariantData(VariableLayoutData layoutData, VariableLayoutEntity varEntity, BVDataItem oDataItem, long nRow, long nCol)
        {
            long startRow = nRow;
            long startCol = nCol;
            const int SPOOL_BLOCK_SIZE = 1000;
            bool hasReachedSupportedLimit = false;
            long totalIndependentData = layoutData.IndependentDataCount;

            LayoutOrientationEnum oOrientation = layoutData.layoutElement.Orientation;
            LayoutElementFormator oFormat = layoutData.layoutElement.Formator;

            HashSet<int> nullValues = layoutData.GetNullValues(varEntity);
            long maxStringValues = oDataItem.NumElements;
            if ((maxStringValues > totalIndependentData) && (totalIndependentData > 0))
            {
                maxStringValues = totalIndependentData;
            }

            for (long index1 = 1; (index1 <= maxStringValues) && (!hasReachedSupportedLimit); index1 += SPOOL_BLOCK_SIZE)
            {
                long startIndex = index1;
                long endIndex = startIndex + SPOOL_BLOCK_SIZE - 1;
                if (endIndex >= maxStringValues)
                {
                    endIndex = maxStringValues;
                }
                long endRow = nRow;
                long endCol = nCol;
                if (oOrientation == LayoutOrientationEnum.vertical)
                {
                    endRow = (endRow + (endIndex - startIndex));
                }
                else
                {
                    endCol = (endCol + (endIndex - startIndex));
                }

                // Edge cutting works as in SerializeSpoolData: the block ends on the edge and
                // becomes the last block.
                if (endRow > _nExcelRowsLimit)
                {
                    hasReachedSupportedLimit = true;
                    endRow = _nExcelRowsLimit;
                    endIndex = startIndex + (endRow - nRow);
                }
                else if (endCol > _nExcelColLimit)
                {
                    hasReachedSupportedLimit = true;
                    endCol = _nExcelColLimit;
                    endIndex = startIndex + (endCol - nCol);
                }

                Object[,] oArrayData = null;
                if (oOrientation == LayoutOrientationEnum.vertical)
                {
                    oArrayData = new Object[((endIndex - startIndex) + 1), 1];
                }
                else
                {
                    oArrayData = new Object[1, ((endIndex - startIndex) + 1)];
                }
                int arrayIndex = 0;
                // Hyperlinks for this block, keyed by offset within the block and holding the
                // display text and the target path.
                Dictionary<int, Tuple<string, string>> HyperlinkList = new Dictionary<int, Tuple<string, string>>();
                // index is the 0-based position in the item, while arrayIndex is the position
                // within the block.
                for (long index = startIndex - 1; index <= endIndex - 1; ++index, ++arrayIndex)
                {
                    if (!IsNullValueIndex(nullValues, (int)index))
                    {
                        BVVariant bvVariant = oDataItem.GetItemAsVariant(index);
                        // A null item leaves its slot unset. The loop's ++arrayIndex still runs,
                        // so later values keep their cells.
                        if (bvVariant == null)
                        {
                            continue;
                        }
                        // Nested variants are unwrapped until the content is something other than
                        // a variant.
                        while (bvVariant?.ContentType == BVVariantType.BVVariant)
                        {
                            bvVariant = (BVVariant)bvVariant.ContentValue;
                        }
                        object o1Value = Type.Missing;
                        switch (bvVariant.ContentType)
                        {
                            case BVVariantType.Integer:
                            case BVVariantType.Boolean:
                            case BVVariantType.String:
                            case BVVariantType.Long:
                            case BVVariantType.Complex:
                            case BVVariantType.Byte:
                                o1Value = bvVariant.ContentValue;
                                break;
                            // Doubles get the same infinity and NaN replacement as in the block
                            // writer.
                            case BVVariantType.Double:
                                {
                                    o1Value = bvVariant.ContentValue;
                                    double obj = (double)o1Value;
                                    if (double.IsPositiveInfinity(obj) || double.IsNaN(obj))
                                    {
                                        obj = 9.9E+37;
                                        o1Value = obj;
                                    }
                                    else if (double.IsNegativeInfinity(obj))
                                    {
                                        obj = -9.9E+37;
                                        o1Value = obj;
                                    }
                                    break;
                                }
                            // Every image is named "Image" plus the image type's extension, with a
                            // counter when that file exists. The cell holds the saved path and
                            // gets a link showing the name.
                            case BVVariantType.Image:
                                {
                                    BVImage bvImage = bvVariant.ContentValue as BVImage;
                                    string pathName = System.IO.Path.GetDirectoryName(_filePathWithExt);
                                    string imageName = "Image";
                                    string imgExt = bvImage.ImageType.GetFileExtension();
                                    string hyperLink = System.IO.Path.Combine(pathName, imageName + imgExt);

                                    if (File.Exists(hyperLink))
                                    {
                                        int count = 1;
                                        string newDocName = imageName + "(" + count + ")";
                                        hyperLink = System.IO.Path.Combine(pathName, newDocName + imgExt);
                                        while (File.Exists(hyperLink))
                                        {
                                            ++count;
                                            newDocName = imageName + "(" + count + ")";
                                            hyperLink = System.IO.Path.Combine(pathName, newDocName + imgExt);
                                        }
                                        imageName = newDocName;
                                    }

                                    hyperLink = System.IO.Path.Combine(pathName, imageName + imgExt);
                                    bvImage.SaveImageToFile(hyperLink);
                                    o1Value = hyperLink;
                                    HyperlinkList[arrayIndex] = Tuple.Create(imageName, hyperLink);
                                    break;
                                }
                            // A namespace reference is exported through ExportNamespaceData, and
                            // the cell shows the file name without extension and links to it. An
                            // empty reference, or a namespace that is not found, leaves
                            // Type.Missing.
                            case BVVariantType.NamespaceReference:
                                {
                                    o1Value = Type.Missing;
                                    string hyperLink = bvVariant.ContentValue as string;
                                    string link = hyperLink;
                                    if (!string.IsNullOrEmpty(hyperLink))
                                    {
                                        VarHandle eVar = varEntity.ExportVariable;
                                        DatasetNamespace ns = (_dataManager.GetDatasetFromHandle(eVar.Dataset)).GetNamespace(hyperLink);
                                        if (ns != null)
                                        {
                                            link = ExportNamespaceData(layoutData, ns);
                                            if (!string.IsNullOrEmpty(link))
                                            {
                                                string hyperTextToDisplay = Path.GetFileNameWithoutExtension(link);
                                                o1Value = hyperTextToDisplay;
                                                HyperlinkList[arrayIndex] = Tuple.Create(hyperTextToDisplay, link);
                                            }
                                        }
                                    }
                                    break;
                                }
                            // A dataset reference is exported through ExportAppDatalog. An empty
                            // returned path leaves Type.Missing and no link.
                            case BVVariantType.DatasetReference:
                                {
                                    o1Value = Type.Missing;
                                    string hyperLink = bvVariant.ContentValue as string;
                                    string link = ExportAppDatalog(layoutData, hyperLink);
                                    if (!string.IsNullOrEmpty(link))
                                    {
                                        string hyperTextToDisplay = Path.GetFileNameWithoutExtension(link);
                                        o1Value = hyperTextToDisplay;
                                        HyperlinkList[arrayIndex] = Tuple.Create(hyperTextToDisplay, link);
                                    }
                                    break;
                                }
                            // Byte arrays are saved as "Bytes" without an extension, with a
                            // counter when that name is taken. The cell holds the path and links
                            // to it.
                            case BVVariantType.ByteArray:
                                {
                                    o1Value = Type.Missing;
                                    BVByteArray VBArray = bvVariant.ContentValue as BVByteArray;
                                    string pathName = System.IO.Path.GetDirectoryName(_filePathWithExt);
                                    string byteDataFileName = "Bytes";
                                    string hyperLink = System.IO.Path.Combine(pathName, byteDataFileName);

                                    if (File.Exists(hyperLink))
                                    {
                                        int count = 1;
                                        string newDocName = byteDataFileName + "(" + count + ")";
                                        hyperLink = System.IO.Path.Combine(pathName, newDocName);
                                        while (File.Exists(hyperLink))
                                        {
                                            ++count;
                                            newDocName = byteDataFileName + "(" + count + ")";
                                            hyperLink = System.IO.Path.Combine(pathName, newDocName);
                                        }
                                        byteDataFileName = newDocName;
                                    }

                                    hyperLink = System.IO.Path.Combine(pathName, byteDataFileName);
                                    VBArray.SaveBytesToFile(hyperLink, true);
                                    o1Value = hyperLink;
                                    HyperlinkList[arrayIndex] = Tuple.Create(byteDataFileName, hyperLink);
                                    break;
                                }
                        }

                        if (oOrientation == LayoutOrientationEnum.vertical)
                        {
                            oArrayData[arrayIndex, 0] = o1Value;
                        }
                        else
                        {
                            oArrayData[0, arrayIndex] = o1Value;
                        }
                    }
                    else
                    {
                        if (oOrientation == LayoutOrientationEnum.vertical)
                        {
                            oArrayData[arrayIndex, 0] = Type.Missing;
                        }
                        else
                        {
                            oArrayData[0, arrayIndex] = Type.Missing;
                        }
                    }
                }
                // The counter grows by the full block size, whatever each entry held.
                _dataPointsExported = _dataPointsExported + (endIndex - startIndex) + 1;
                Microsoft.Office.Interop.Excel.Range oStart = _xlsWorkSheet.Cells[nRow, nCol];
                Microsoft.Office.Interop.Excel.Range oEnd = _xlsWorkSheet.Cells[endRow, endCol];
                Microsoft.Office.Interop.Excel.Range oValRange = _xlsWorkSheet.get_Range(oStart, oEnd);
                oValRange.Value = oArrayData;
                oArrayData = null;
                ReleaseComObjects(oValRange);
                ReleaseComObjects(oStart);
                ReleaseComObjects(oEnd);
                oValRange = null;

                // Links are added only after the block has been assigned. Each cell is at (nRow +
                // key, nCol) vertically or (nRow, nCol + key) horizontally, because nRow and nCol
                // still hold the block's first cell.
                foreach (KeyValuePair<int, Tuple<string, string>> item in HyperlinkList)
                {
                    Microsoft.Office.Interop.Excel.Range cellStart = null;
                    Microsoft.Office.Interop.Excel.Range cellEnd = null;

                    if (oOrientation == LayoutOrientationEnum.vertical)
                    {
                        cellStart = _xlsWorkSheet.Cells[(nRow + item.Key), nCol];
                        cellEnd = _xlsWorkSheet.Cells[(nRow + item.Key), nCol];
                    }
                    else
                    {
                        cellStart = _xlsWorkSheet.Cells[nRow, (nCol + item.Key)];
                        cellEnd = _xlsWorkSheet.Cells[nRow, (nCol + item.Key)];
                    }
                    Microsoft.Office.Interop.Excel.Range cellLink = _xlsWorkSheet.get_Range(cellStart, cellEnd);
                    _xlsWorkSheet.Hyperlinks.Add(cellLink, item.Value.Item2, Type.Missing, Type.Missing, item.Value.Item1);
                    ReleaseComObjects(cellLink);
                    ReleaseComObjects(cellStart);
                    ReleaseComObjects(cellEnd);
                }

                if (oOrientation == LayoutOrientationEnum.vertical)
                {
                    nRow = endRow + 1;
                }
                else
                {
                    nCol = endCol + 1;
                }

                // Progress and cancellation are handled once per block, as in SerializeSpoolData.
                int iProgressPercentage = Convert.ToInt32((Convert.ToDouble(_dataPointsExported) / Convert.ToDouble(_totalNoOfDataPointstoExport)) * 100);
                if (iProgressPercentage >= _notificationlevel)
                {
                    if (iProgressPercentage > 100)
                    {
                        iProgressPercentage = 100;
                    }
                    RaiseExportStatusNotification(_Data.layoutElement as BVDocument, iProgressPercentage);
                    _notificationlevel += _notificationStepSize;
                }
                if (_cancellationToken.IsCancellationRequested)
                {
                    _exportCancelled = true;
                    break;
                }
            }

            if (oFormat != null)
            {
                if (oFormat.ItemFont != null)
                {
                    if (nRow > _nExcelRowsLimit)
                    {
                        nRow = _nExcelRowsLimit;
                    }
                    if (nCol > _nExcelColLimit)
                    {
                        nCol = _nExcelColLimit;
                    }
                    Microsoft.Office.Interop.Excel.Range oHeaderStart = _xlsWorkSheet.Cells[startRow, startCol];
                    Microsoft.Office.Interop.Excel.Range oHeaderEnd = _xlsWorkSheet.Cells[nRow, nCol];
                    Microsoft.Office.Interop.Excel.Range oHeadrange = _xlsWorkSheet.get_Range(oHeaderStart, oHeaderEnd);
                    FormatTheCellRange(oHeadrange, oFormat.ItemFont);
                    ReleaseComObjects(oHeadrange);
                    ReleaseComObjects(oHeaderEnd);
                    ReleaseComObjects(oHeaderStart);
                }
            }
        }

        /// <summary>
        /// Forwards status events from nested exports as notifications on this document, passing
        /// true and the nested file name. Statuses not listed here are ignored.
        /// </summary>
        private void exportFilter_ExportStatusEventHandle(object sender, ExportNotificationArg e)
        {
            switch (e.Status)
            {
                case ExportActionEnum.exportStart:
                    {
                        RaiseExportStatusNotification(_Data.layoutElement as BVDocument, ExportActionEnum.exportStart, true, e.FileName);
                        break;
                    }
                case ExportActionEnum.exporting:
                    {
                        RaiseExportStatusNotification(_Data.layoutElement as BVDocument, e.PercentageComplete, true, e.FileName);
                        break;
                    }
                case ExportActionEnum.exportCompleted:
                    {
                        RaiseExportStatusNotification(_Data.layoutElement as BVDocument, ExportActionEnum.exportCompleted, true, e.FileName);
                        break;
                    }
                case ExportActionEnum.exportCancelled:
                    {
                        RaiseExportStatusNotification(_Data.layoutElement as BVDocument, ExportActionEnum.exportCancelled, true, e.FileName);
                        break;
                    }
                case ExportActionEnum.errorOccurred:
                    {
                        RaiseExportStatusNotification(_Data.layoutElement as BVDocument, e.ExceptionInfo, true, e.FileName);
                        break;
                    }
            }
        }

        /// <summary>
        /// Starts a new Excel instance, adds a workbook from the default template and keeps its
        /// first worksheet; sheets are numbered from 1. It has to run before any writer touches the
        /// worksheet.
        /// </summary>
        private void Initialize()
        {
            _xlsApplication = new Microsoft.Office.Interop.Excel.Application();
            _xlsWorkBook = _xlsApplication.Workbooks.Add(missingValue);
            _xlsWorkSheet = _xlsWorkBook.Worksheets[1];
        }

        /// <summary>
        /// Copies the name, size, bold, italic and underline settings from a drawing font onto the
        /// range. Callers that then set Bold to true override the font's own bold setting.
        /// </summary>
        private void FormatTheCellRange(Microsoft.Office.Interop.Excel.Range oRange, System.Drawing.Font oFont)
        {
            oRange.Cells.Font.Name = oFont.Name;
            oRange.Cells.Font.Size = oFont.Size;
            oRange.Cells.Font.Bold = oFont.Bold;
            oRange.Cells.Font.Italic = oFont.Italic;
            oRange.Cells.Font.Underline = oFont.Underline;
        }

        /// <summary>
        /// Drops one runtime-callable-wrapper reference when the object is a COM object; null and
        /// non-COM arguments are ignored. Assigning null to the parameter changes only this
        /// method's copy, so the caller's variable keeps its reference.
        /// </summary>
        private void ReleaseComObjects(Object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
                comObject = null;
            }
        }

        /// <summary>
        /// Membership test on 0-based item positions. Callers narrow their long indices to int
        /// before asking.
        /// </summary>
        private bool IsNullValueIndex(HashSet<int> nullValues, int index)
        {
            return nullValues.Contains(index);
        }
    }
}
