/*
 * Writes a layout tree of tables, metadata, images, text and page breaks into a Word document
 * through Office interop. Export starts a hidden Word instance and makes two passes over the same
 * tree. CompileLayoutPosition first builds nested Word tables and records a Range for each element
 * in _Layout2Range, keyed by the element's hash code. SerializeLayout then fills each recorded
 * range and raises progress. The first pass must finish before the second, because serialization
 * only looks ranges up and never creates them. The Word document, the end-of-document range, the
 * cancellation flag and the progress counters are shared by all methods of one export.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Keysight.BenchVue.DataManagerShared;
using TraceType = Keysight.BenchVue.DataManagerShared.TraceType;
using WordApp = Microsoft.Office.Interop.Word;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// One instance serves one ExportDocumentData. Export must run before Close, because Close
    /// disposes that data.
    /// </summary>
    public class WordExportFilter : ExportFilter
    {
        #region Private members
        /// <summary>
        /// The root of the layout tree. It is passed wherever a GroupLayoutData is expected, and
        /// its layoutElement is read as the BVDocument that carries the export settings.
        /// </summary>
        private FileExport.ExportDocumentData _Data;
        private DataManager _dataManager;
        /// <summary>
        /// Set and cleared only inside Export. The finally block there quits the instance even
        /// after a failure.
        /// </summary>
        private WordApp.Application _WordApplication;
        private WordApp.Document _WordDocument;
        private string _FilePathWithExt = "";
        /// <summary>
        /// Starts at the predefined end-of-document bookmark. SerializeImageLayout also uses it for
        /// InlineShapes.AddPicture.
        /// </summary>
        private WordApp.Range _docRange;

        /// <summary>
        /// Set by any serializer that sees the token cancelled. Export reads it to stop the loop
        /// and to skip SaveAs.
        /// </summary>
        private bool _ExportCancelled = false;
        private System.Threading.CancellationToken _Token;
        /// <summary>
        /// The name of Word's built-in bookmark that always marks the end of a document.
        /// </summary>
        private object oEndOfDoc = "\\endofdoc";
        /// <summary>
        /// Passed by ref for every optional COM argument, so Word uses its defaults.
        /// </summary>
        private object misValue = System.Reflection.Missing.Value;

        /// <summary>
        /// Maps GetHashCode of a layout element to its target range. The lookup only succeeds when
        /// serialization receives the same objects that CompileLayoutPosition recorded.
        /// </summary>
        Dictionary<int, WordApp.Range> _Layout2Range;
        /// <summary>
        /// Counts leaf elements, masked ones included, so the progress percentage can stay below
        /// 100.
        /// </summary>
        int _TotalElements;
        /// <summary>
        /// Each serialized leaf adds one, including page breaks. Groups add nothing.
        /// </summary>
        int _ElementSerialized;
        /// <summary>
        /// The numeric major version parsed from Application.Version. For example, "16.0" parses to
        /// 16, which selects .docx and the table style in SetTableTitle.
        /// </summary>
        double _WordVersion;
        #endregion

        public WordExportFilter(DataManager odataMnaager, FileExport.ExportDocumentData oData)
        {
            this._Data = oData;
            _dataManager = odataMnaager;
            _Layout2Range = new Dictionary<int, WordApp.Range>();
        }

        /// <summary>
        /// Runs one export end to end: starts a hidden Word instance, places the document's
        /// unmasked elements with CompileLayoutPosition, writes them, and saves unless cancelled.
        /// Failures are reported through HandleWordException; Word is closed in any case.
        /// </summary>
        public override void Export(System.Threading.CancellationToken oCancellationToken)
        {
            this._Token = oCancellationToken;
            var oLayout = this._Data.layoutElement as BVDocument;
            object saveChanges = false;
            try
            {
                _WordApplication = new WordApp.Application();
                _WordApplication.Visible = false;
                // Parsed with the invariant culture so the decimal point reads the same under any
                // regional setting.
                _WordVersion = System.Convert.ToDouble(_WordApplication.Version, System.Globalization.CultureInfo.InvariantCulture);
                // Word 2007 (12) and later save .docx; the extension is appended when it differs.
                var pathExtension = _WordVersion >= 12 ? ".docx" : ".doc";
                _FilePathWithExt = oLayout.ExportFilePath;
                // The comparison ignores case, so "Report.DOCX" is kept as it is, while
                // "Report.txt" becomes "Report.txt.docx".
                if (string.Compare(Path.GetExtension(_FilePathWithExt), pathExtension, true) != 0)
                {
                    _FilePathWithExt = oLayout.ExportFilePath + pathExtension;
                }
                // This throw lands in the catch below, which reports it as a normal export error.
                // Word is then still closed in finally.
                if (File.Exists(_FilePathWithExt) && !oLayout.OverWriteExisting)
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.EFileAlreadyExists, "Can not export data as file already exist");
                }
                // Adds a blank document with default template and visibility.
                _WordDocument = _WordApplication.Documents.Add(ref misValue, ref misValue, ref misValue, ref misValue);
                _docRange = _WordDocument.Bookmarks.get_Item(ref oEndOfDoc).Range;
                // The denominator for the progress percentage in SerializeLayout. It is set before
                // any element is written.
                _TotalElements = TotalLayoutElements(_Data);
                _ElementSerialized = 0;
                // Builds every table and records every range before any content is written. The
                // lookup in the loop below depends on this.
                CompileLayoutPosition(_Data, _docRange);
                foreach (var onelayoutdata in _Data.LayoutElementData)
                {
                    if (GetsNoCell(onelayoutdata))
                    {
                        continue;
                    }
                    // Top-level elements are written in document order. A nested group's children
                    // are reached through the recursion in SerializeLayout.
                    SerializeLayout(onelayoutdata, _Layout2Range[onelayoutdata.GetHashCode()]);
                    // Cancellation is checked only between top-level elements, after the current
                    // one is complete. Deeper serializers check the token too and set the same
                    // flag.
                    if (this._Token.IsCancellationRequested == true)
                    {
                        this._ExportCancelled = true;
                    }
                    if (this._ExportCancelled)
                    {
                        break;
                    }
                }
                // A cancelled export is never saved. The document is then closed unsaved in
                // finally, so no file is written.
                if (!this._ExportCancelled)
                {
                    RaiseExportStatusNotification(oLayout, CommonStringProvider.Instance.AppStringProvider.GetString("SavingExportDocument"));
                    object fileName = _FilePathWithExt;
                    // Only the file name is passed, so Word picks the format from its defaults for
                    // this version.
                    _WordDocument.SaveAs(ref fileName, ref misValue);
                }
            }
            catch (System.Exception ex)
            {
                // A null previous exception makes HandleWordException always raise a notification
                // for this failure.
                HandleWordException(oLayout, null, ex);
            }
            finally
            {
                if (_WordDocument != null)
                {
                    // The document is closed with saveChanges false. Any save has already happened
                    // through SaveAs, and Word shows no prompt.
                    _WordDocument.Close(ref saveChanges, ref misValue, ref misValue);
                    ReleaseComObjects(_WordDocument);
                    _WordDocument = null;
                }
                if (_WordApplication != null)
                {
                    _WordApplication.Quit(ref saveChanges, ref misValue, ref misValue);
                    ReleaseComObjects(_WordApplication);
                    _WordApplication = null;
                }
            }
        }

        /// <summary>
        /// Marks the export as failed and reports the exception unless its message equals
        /// LastException's. Repeated identical failures then produce one notification. The
        /// exception is returned so a caller can pass it back in as LastException next time.
        /// </summary>
        private System.Exception HandleWordException(BVDocument document, System.Exception LastException, System.Exception CurrentExcep)
        {
            ErrorOccurred = true;
            var raiseError = false;
            // With no earlier exception, the current one is always reported.
            if (LastException != null)
            {
                if (LastException.Message.CompareTo(CurrentExcep.Message) != 0)
                {
                    raiseError = true;
                }
            }
            else
            {
                raiseError = true;
            }
            if(raiseError)
            {
                // The innermost exception's message is tested, because the interop layer can wrap
                // the underlying disk or license error.
                if (Utility.IsDiskFullMessage(CurrentExcep.GetBaseException().Message))
                {
                    RaiseExportStatusNotification(document, new DataManagerException(DataManagerException.ErrorNumberEnum.ExportExcepDiskFull, CommonStringProvider.Instance.AppErrorMsgProvider.GetString((-7002).ToString())));
                }
                else if (Utility.IsLicenseExpiredMessage(CurrentExcep.GetBaseException().Message))
                {
                    RaiseExportStatusNotification(document, new DataManagerException(DataManagerException.ErrorNumberEnum.DataSetIsLicenseExpired, CommonStringProvider.Instance.AppErrorMsgProvider.GetString((-10003).ToString())));
                }
                else
                {
                    RaiseExportStatusNotification(document, new DataManagerException(CurrentExcep));
                }
            }
            // The exception is returned even when no notification was raised.
            return CurrentExcep;
        }

        /// <summary>
        /// Splits a group's direct children into pages at each page-break element and leaves out
        /// elements masked for Word. The break itself is not kept. The result always has at least
        /// one page: [A, break, B] gives [[A],[B]], and a trailing break gives an empty last page.
        /// </summary>
        private FileExport.LayoutData[][] CompilePageLayout(FileExport.GroupLayoutData oGroupLayout)
        {
            var allpages = new List<List<FileExport.LayoutData>>();
            var page = new List<FileExport.LayoutData>();
            allpages.Add(page);
            foreach (var layoutdata in oGroupLayout.LayoutElementData)
            {
                if(layoutdata.layoutElement.IsTargetMasked(FileExportTypeEnum.Word) == true)
                {
                    continue;
                }
                if (layoutdata is FileExport.PageBreakLayoutData)
                {
                    page = new List<FileExport.LayoutData>();
                    allpages.Add(page);
                }
                else
                {
                    page.Add(layoutdata);
                }
            }
            // Copies the list of lists into a jagged array in page order.
            var layoutpagedata = new FileExport.LayoutData[allpages.Count()][];
            var pageCount = 0;
            foreach (var onepage in allpages)
            {
                layoutpagedata[pageCount] = onepage.ToArray();
                pageCount++;
            }
            return layoutpagedata;
        }

        /// <summary>
        /// Creates one table for the group and lays its children out across one row or down one
        /// column. The first row is kept for the title when the label is non-empty. Child groups
        /// recurse into their own cell, so nesting in the layout becomes nested Word tables.
        /// </summary>
        private void CompileLayoutPosition(FileExport.GroupLayoutData oGroupLayout, WordApp.Range oRange)
        {
            WordApp.Table oLayoutTable = null;
            //count the number of valid LayoutData
            var validDataCount = GetValidLayoutDataCount(oGroupLayout);
            // 1 when a title row is needed, else 0. It shifts every child's row index.
            var bTable = 0;
            if (string.IsNullOrEmpty(oGroupLayout.layoutElement.Label) == false)
            {
                bTable = 1;
            }
            if (oGroupLayout.layoutElement.Orientation == LayoutOrientationEnum.horizontal)
            {
                // Horizontal: one content row, plus a title row when labelled, and one column per
                // child that gets a cell.
                oLayoutTable = CreateTable(oRange, 1 + bTable, validDataCount);
            }
            else
            {
                // Vertical: one column and validDataCount + 1 rows. With a label and 3 children
                // this gives 4 rows: title in row 1 and children in rows 2, 3 and 4.
                oLayoutTable = CreateTable(oRange, validDataCount + 1, 1);
            }
            oLayoutTable.AllowAutoFit = true;

            if (bTable > 0)
            {
                SetTableTitle(oGroupLayout.layoutElement, oLayoutTable, true);
            }

            // The group's own range is recorded under its hash code. SerializeLayout does not read
            // a group's range, because it walks the group's children directly.
            _Layout2Range[oGroupLayout.GetHashCode()] = oRange;
            // Only unmasked elements advance nCount, so masked ones leave no empty cell. A group
            // with nothing unmasked below it is skipped too, as GetValidLayoutDataCount gave it no
            // cell.
            var nCount = 1;
            foreach (var onelayoutdata in oGroupLayout.LayoutElementData)
            {
                if (GetsNoCell(onelayoutdata))
                {
                    continue;
                }
                WordApp.Range oLayoutRange = null;
                if (oGroupLayout.layoutElement.Orientation == LayoutOrientationEnum.horizontal)
                {
                    // Horizontal children sit in the content row below any title, in columns 1, 2,
                    // 3 and so on.
                    oLayoutRange = oLayoutTable.Cell(1 + bTable, nCount).Range;
                }
                else
                {
                    oLayoutRange = oLayoutTable.Cell(nCount + bTable, 1).Range;
                }

                // A nested group gets no entry of its own for its cell. Its recursive call records
                // the cell range as the group's entry instead.
                if (onelayoutdata is FileExport.GroupLayoutData)
                {
                    CompileLayoutPosition(onelayoutdata as FileExport.GroupLayoutData, oLayoutRange);
                }
                else
                {
                    _Layout2Range[onelayoutdata.GetHashCode()] = oLayoutRange;
                }
                nCount++;
            }
        }

        /// <summary>
        /// Get the number of LayoutData that are not masked out
        /// </summary>
        private int GetValidLayoutDataCount(FileExport.GroupLayoutData oGroupLayout)
        {
            // Counts the direct children that will get a cell. A leaf counts when it is not masked
            // for Word. A nested group counts as one when at least one element below it counts.
            // For example, a group holding only masked leaves adds 0.
            var validLayoutData = 0;
            foreach (var onelayoutData in oGroupLayout.LayoutElementData)
            {
                // Groups are tested by recursion before the mask check, so a group is counted by
                // its contents rather than by its own mask.
                if (onelayoutData is FileExport.GroupLayoutData)
                {
                    if (GetValidLayoutDataCount(onelayoutData as FileExport.GroupLayoutData) > 0)
                    {
                        validLayoutData++;
                    }
                    continue;
                }
                else if (onelayoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.Word) == true)
                {
                    continue;
                }
                else
                {
                    validLayoutData++;
                }
            }
            return validLayoutData;
        }

        /// <summary>
        /// An element masked for Word, or a group with nothing unmasked below it, gets no cell.
        /// </summary>
        private bool GetsNoCell(FileExport.LayoutData oLayoutData)
        {
            return oLayoutData.layoutElement.IsTargetMasked(FileExportTypeEnum.Word) == true
                || (oLayoutData is FileExport.GroupLayoutData && GetValidLayoutDataCount(oLayoutData as FileExport.GroupLayoutData) == 0);
        }

        private void SerializeLayout(FileExport.LayoutData oLayoutData, WordApp.Range oRange)
        {
            // Dispatch compares exact runtime types, so an instance of a subclass matches no
            // branch. It is then not written and not counted, though progress is still computed.
            var typeInfo = oLayoutData.GetType();
            if (typeInfo == typeof(FileExport.KeyValueTableLayoutData))
            {
                var keyvalue = oLayoutData as FileExport.KeyValueTableLayoutData;
                SerializeWordTableLayout(keyvalue, oRange);
                this._ElementSerialized++;
            }
            else if (typeInfo == typeof(FileExport.MetadataLayoutData))
            {
                var metadatalayout = oLayoutData as FileExport.MetadataLayoutData;
                SerializeMetadataLayout(metadatalayout, oRange);
                this._ElementSerialized++;
            }
            else if (typeInfo == typeof(FileExport.ImageLayoutData))
            {
                var imagelayout = oLayoutData as FileExport.ImageLayoutData;
                SerializeImageLayout(imagelayout, oRange);
                this._ElementSerialized++;
            }
            else if (typeInfo == typeof(FileExport.TextLayoutData))
            {
                var textLayout = oLayoutData as FileExport.TextLayoutData;
                SerializeTextLayout(textLayout, oRange);
                this._ElementSerialized++;
            }
            else if (typeInfo == typeof(FileExport.PageBreakLayoutData))
            {
                // Collapsing to the end before inserting keeps the break from replacing the
                // range's contents. The second collapse leaves the range after the break.
                object collapseEnd = WordApp.WdCollapseDirection.wdCollapseEnd;
                object objPageBreak = WordApp.WdBreakType.wdPageBreak;
                oRange.Collapse(ref collapseEnd);
                oRange.InsertBreak(ref objPageBreak);
                oRange.Collapse(ref collapseEnd);
                this._ElementSerialized++;
            }
            else if (typeInfo == typeof(FileExport.GroupLayoutData))
            {
                var groupLayout = oLayoutData as FileExport.GroupLayoutData;
                // Children are written with the ranges recorded in CompileLayoutPosition. The
                // token is checked after each child, so cancellation stops inside a group.
                foreach (var onlayoutdata in groupLayout.LayoutElementData)
                {
                    // Masked elements and groups with nothing unmasked below them are skipped, as
                    // CompileLayoutPosition did not record them.
                    if (GetsNoCell(onlayoutdata))
                    {
                        continue;
                    }
                    var newrange = _Layout2Range[onlayoutdata.GetHashCode()];
                    SerializeLayout(onlayoutdata, newrange);
                    if (this._Token.IsCancellationRequested == true)
                    {
                        this._ExportCancelled = true;
                        break;
                    }
                }
            }
            // Integer percent of leaves written. For example, 4 of 7 gives 57.14, which rounds to
            // 57; 1 of 8 gives 12.5, which Convert.ToInt32 rounds to the even 12.
            var currentpercent = System.Convert.ToInt32(System.Convert.ToDouble(this._ElementSerialized) / System.Convert.ToDouble(this._TotalElements) * 100);
            // Only even percentages raise a notification, so 57 is skipped and 12 is reported. A
            // group also reports again after its children, using the unchanged counter.
            if (currentpercent % 2 == 0)
            {
                BVDocument bvdoc = (this._Data.layoutElement as BVDocument);
                this.RaiseExportStatusNotification(bvdoc, currentpercent, false, "");
            }
        }

        /// <summary>
        /// Writes a key/value table with one pair per column (horizontal) or per row (vertical),
        /// after an optional merged title row. The COM cell and table objects are released as soon
        /// as they are filled.
        /// </summary>
        private void SerializeWordTableLayout(FileExport.KeyValueTableLayoutData oLayoutData, WordApp.Range oRange)
        {
            var kvLayout = oLayoutData.layoutElement as KeyValueTableLayout;
            var keyValueCollection = kvLayout.KeyValuesEntries;
            var formator = kvLayout.Formator;

            WordApp.Table oNewTable = null;
            var bLabel = 0;
            if (string.IsNullOrEmpty(kvLayout.Label) == false)
            {
                bLabel = 1;
            }
            // The Word table is sized from this count. For example, a vertical layout with a label
            // and 3 entries gives 4 rows and 2 columns.
            var keyValueCount = keyValueCollection.Count();
            if (kvLayout.Orientation == LayoutOrientationEnum.horizontal)
            {
                oNewTable = CreateTable(oRange, 2 + bLabel, keyValueCount);
            }
            else
            {
                oNewTable = CreateTable(oRange, keyValueCount + bLabel, 2);
            }

            if (bLabel > 0)
            {
                SetTableTitle(kvLayout, oNewTable, true);
            }
            var nCount = 1;
            foreach (var onekeyValue in keyValueCollection)
            {
                WordApp.Range oKeyRange = null;
                WordApp.Range oValueRange = null;
                // Borders box each pair and leave no line between key and value. Horizontally the
                // key cell lacks a bottom edge and the value cell lacks a top edge. Vertically the
                // key cell lacks a right edge and the value cell lacks a left edge.
                if (kvLayout.Orientation == LayoutOrientationEnum.horizontal)
                {
                    oKeyRange = oNewTable.Cell(1 + bLabel, nCount).Range;
                    oValueRange = oNewTable.Cell(2 + bLabel, nCount).Range;
                    SetBorder(oKeyRange, true, false, true, true);
                    SetBorder(oValueRange, false, true, true, true);
                }
                else
                {
                    oKeyRange = oNewTable.Cell(nCount + bLabel, 1).Range;
                    oValueRange = oNewTable.Cell(nCount + bLabel, 2).Range;
                    SetBorder(oKeyRange, true, true, true, false);
                    SetBorder(oValueRange, true, true, false, true);
                }
                oKeyRange.Text = onekeyValue.Key;
                oValueRange.Text = onekeyValue.Value;
                if (formator != null && formator.ItemFont != null)
                {
                    FormatTheCellRange(oKeyRange, formator.ItemFont);
                    FormatTheCellRange(oValueRange, formator.ItemFont);
                    // This runs after FormatTheCellRange, which sets bold from the item font.
                    // Setting bold earlier would be overwritten. A bold key is only applied when a
                    // font is set.
                    if (onekeyValue.IsBoldKey == true)
                    {
                        oKeyRange.Font.Bold = 1;
                    }
                }
                nCount++;
                ReleaseComObjects(oKeyRange);
                ReleaseComObjects(oValueRange);
            }
            ReleaseComObjects(oNewTable);
        }

        private void SerializeMetadataLayout(FileExport.MetadataLayoutData oLayoutData, WordApp.Range oRange)
        {
            var metaDataLayout = oLayoutData.layoutElement as MetadataLayout;
            var formator = metaDataLayout.Formator;
            var metaDataCollecton = metaDataLayout.MetadataEntries;
            var bLabel = 0;
            if (string.IsNullOrEmpty(metaDataLayout.Label) == false)
            {
                bLabel = 1;
            }
            var metadataCount = metaDataCollecton.Count();
            WordApp.Table oNewTable = null;
            if (metaDataLayout.Orientation == LayoutOrientationEnum.horizontal)
            {
                oNewTable = CreateTable(oRange, 2 + bLabel, metadataCount);
            }
            else
            {
                oNewTable = CreateTable(oRange, metadataCount + bLabel, 2);
            }
            if (bLabel > 0)
            {
                SetTableTitle(metaDataLayout, oNewTable, true);
            }
            // Word cells are 1-based, so i runs from 1 to Length and indexes the array at i - 1.
            for (var i = 1; i <= metaDataCollecton.Length; i++)
            {
                var oneMetaData = metaDataCollecton[i - 1];
                WordApp.Range oKeyRange = null;
                WordApp.Range oValueRange = null;
                if (metaDataLayout.Orientation == LayoutOrientationEnum.horizontal)
                {
                    oKeyRange = oNewTable.Cell(1 + bLabel, i).Range;
                    oValueRange = oNewTable.Cell(2 + bLabel, i).Range;
                    SetBorder(oKeyRange, true, false, true, true);
                    SetBorder(oValueRange, false, true, true, true);
                }
                else
                {
                    oKeyRange = oNewTable.Cell(i + bLabel, 1).Range;
                    oValueRange = oNewTable.Cell(i + bLabel, 2).Range;
                    SetBorder(oKeyRange, true, true, true, false);
                    SetBorder(oValueRange, true, true, false, true);
                }
                oKeyRange.Text = oneMetaData.ExportLabel;
                // The text is chosen by runtime type, in the order shown. A value of none of these
                // types leaves its value cell empty.
                var  actualMD = oLayoutData.GetMetaData(oneMetaData) as Metadata;
                if (actualMD is StringMetaDataBase)
                {
                    oValueRange.Text = (actualMD as StringMetaDataBase).Value;
                }
                else if (actualMD is CustomMetaDataBase<long>)
                {
                    oValueRange.Text = (actualMD as CustomMetaDataBase<long>).Value.ToString();
                }
                else if (actualMD is CustomMetaDataBase<double>)
                {
                    oValueRange.Text = (actualMD as CustomMetaDataBase<double>).Value.ToString();
                }
                else if (actualMD is CustomMetaDataBase<int>)
                {
                    oValueRange.Text = (actualMD as CustomMetaDataBase<int>).Value.ToString();
                }
                else if (actualMD is Timestamp.TimestampSingle)
                {
                    oValueRange.Text = (actualMD as Timestamp.TimestampSingle).GetDateTimeValue().ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                else if (actualMD is Units.UnitsSingle)
                {
                    oValueRange.Text = (actualMD as Units.UnitsSingle).Unit.unit.ToString();
                }else if (actualMD is TraceType)
                {
                    oValueRange.Text = (actualMD as TraceType).Value.ToString();
                }
                // Keys are always made bold here, after the item font is applied, whenever a font
                // is configured.
                if (formator != null && formator.ItemFont != null)
                {
                    FormatTheCellRange(oKeyRange, formator.ItemFont);
                    FormatTheCellRange(oValueRange, formator.ItemFont);
                    oKeyRange.Font.Bold = 1;
                }
                // Cancellation is checked per entry, so a long metadata table can stop partway.
                if (this._Token.IsCancellationRequested == true)
                {
                    this._ExportCancelled = true;
                    break;
                }
                ReleaseComObjects(oKeyRange);
                ReleaseComObjects(oValueRange);
            }
            ReleaseComObjects(oNewTable);
        }

        /// <summary>
        /// Places the image either straight into its range or, when labelled, into row 2 of a
        /// one-column table whose plain bold title is in row 1. The image file can be deleted
        /// afterwards.
        /// </summary>
        private void SerializeImageLayout(FileExport.ImageLayoutData oLayoutData, WordApp.Range oRange)
        {
            var imageLayout = oLayoutData.layoutElement as ImageLayout;
            var formator = imageLayout.Formator;
            object oRangeImage = null;
            var bLabel = 0;
            if (string.IsNullOrEmpty(imageLayout.Label) == false)
            {
                bLabel = 1;
            }
            WordApp.Range oNewRange = oRange;
            WordApp.Table oNewTable = null;
            // BackGroundTitle false gives the title the bold, enlarged font rather than the shaded
            // style.
            if(bLabel > 0)
            {
                oNewTable = CreateTable(oRange, 1 + bLabel, 1);
                SetTableTitle(imageLayout, oNewTable, false);
                oNewRange = oNewTable.Cell(1 + bLabel, 1).Range;
            }
            //add image
            oRangeImage = oNewRange;
            object link = false;
            object saveWithDoc = true;
            // The picture is embedded, not linked, at oRangeImage. That range is the target cell
            // when labelled, or the element's own range otherwise.
            this._docRange.InlineShapes.AddPicture(imageLayout.ImagePath, ref link, ref saveWithDoc, ref oRangeImage);
            SetBorder(oNewRange, false, false, false, false);
            ReleaseComObjects(oNewRange);
            ReleaseComObjects(oNewTable);
            // Deletion errors are swallowed, so a locked or already-removed image file does not
            // fail the export after the picture is embedded.
            try
            {
                if (imageLayout.DeleteImageFileAfterGeneratingReport == true)
                {
                    if (File.Exists(imageLayout.ImagePath))
                        File.Delete(imageLayout.ImagePath);
                }
            }
            catch (System.Exception)
            { }
        }

        
        /// <summary>
        /// Writes a text element into a one-cell table, or a two-cell table when labelled, with all
        /// borders removed.
        /// </summary>
        private void SerializeTextLayout(FileExport.TextLayoutData oLayoutData, WordApp.Range oRange)
        {
            var textLayout = oLayoutData.layoutElement as TextLayout;
            var formator = textLayout.Formator;
            var bLabel = 0;
            if (string.IsNullOrEmpty(textLayout.Label) == false)
            {
                bLabel = 1;
            }
            WordApp.Table oNewTable = null;
            // Horizontal puts the title and the text side by side in one row. Vertical puts the
            // title above the text.
            if (textLayout.Orientation == LayoutOrientationEnum.horizontal)
            {
                oNewTable = CreateTable(oRange, 1, 1 + bLabel);
            }
            else
            {
                oNewTable = CreateTable(oRange, 1 + bLabel, 1);
            }

            if (bLabel > 0)
            {
                // A horizontal title shares its row with the text, so that row is not merged.
                SetTableTitle(textLayout, oNewTable, false, textLayout.Orientation != LayoutOrientationEnum.horizontal);
            }
            WordApp.Range oNewRange = null;
            if (textLayout.Orientation == LayoutOrientationEnum.horizontal)
            {
                oNewRange = oNewTable.Cell(1, 1 + bLabel).Range;
                SetBorder(oNewRange, false, false, false, false);
            }
            else
            {
                oNewRange = oNewTable.Cell(1 + bLabel, 1).Range;
                SetBorder(oNewRange, false, false, false, false);
            }

            oNewRange.Text = textLayout.Text;
            if (formator != null && formator.ItemFont != null)
            {
                FormatTheCellRange(oNewRange, formator.ItemFont);
            }
            ReleaseComObjects(oNewRange);
            ReleaseComObjects(oNewTable);
        }

        /// <summary>
        /// The range is collapsed to its start, so the new table is inserted at that point without
        /// replacing its contents. Because the caller's Range object is collapsed, the caller sees
        /// that change. All cell padding is set to zero.
        /// </summary>
        private WordApp.Table CreateTable(WordApp.Range oRange, int nRow, int nCol)
        {
            object collapseStart = WordApp.WdCollapseDirection.wdCollapseStart;
            oRange.Collapse(ref collapseStart);
            WordApp.Table returnTable = _WordDocument.Tables.Add(oRange, nRow, nCol, ref misValue, ref misValue);
            returnTable.LeftPadding = 0;
            returnTable.RightPadding = 0;
            returnTable.TopPadding = 0;
            returnTable.BottomPadding = 0;

            return returnTable;
        }

        /// <summary>
        /// Disposes the export data. A second call does nothing, because the field is nulled.
        /// </summary>
        public override void Close()
        {
            if (this._Data != null)
            {
                this._Data.Dispose();
            }
            this._Data = null;
        }

        /// <summary>
        /// The arguments are in the order top, bottom, left, right. Each edge gets either a single
        /// line or no line, so every call sets all four edges.
        /// </summary>
        private void SetBorder(WordApp.Range oRange, bool Top, bool Bottom, bool Left, bool Right)
        {
            if (Left == true)
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderLeft].LineStyle = WordApp.WdLineStyle.wdLineStyleSingle;
            }
            else
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderLeft].LineStyle = WordApp.WdLineStyle.wdLineStyleNone;
            }
            if (Right == true)
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderRight].LineStyle = WordApp.WdLineStyle.wdLineStyleSingle;
            }
            else
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderRight].LineStyle = WordApp.WdLineStyle.wdLineStyleNone;
            }
            if (Top == true)
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderTop].LineStyle = WordApp.WdLineStyle.wdLineStyleSingle;
            }
            else
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderTop].LineStyle = WordApp.WdLineStyle.wdLineStyleNone;
            }
            if (Bottom == true)
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderBottom].LineStyle = WordApp.WdLineStyle.wdLineStyleSingle;
            }
            else
            {
                oRange.Borders[WordApp.WdBorderType.wdBorderBottom].LineStyle = WordApp.WdLineStyle.wdLineStyleNone;
            }
        }

        /// <summary>
        /// Copies the System.Drawing font's name, size, bold, italic and single underline onto the
        /// range. Any bold set earlier is replaced.
        /// </summary>
        private void FormatTheCellRange(WordApp.Range oRange, System.Drawing.Font oFont)
        {
            oRange.Font.Name = oFont.Name;
            oRange.Font.Size = oFont.Size;
            // Interop takes integer flags here, so the booleans become 1 or 0.
            oRange.Font.Bold = oFont.Bold ? 1 : 0;
            oRange.Font.Italic = oFont.Italic ? 1 : 0;
            oRange.Font.Underline = oFont.Underline ? WordApp.WdUnderline.wdUnderlineSingle : WordApp.WdUnderline.wdUnderlineNone;
        }

        /// <summary>
        /// Fills row 1 with the element's label, merged across the table unless MergeTitleRow is
        /// false. Non-group elements that ask for a background get shading and a style. Group
        /// titles, and titles without a background, are bold and 3 points larger instead.
        /// </summary>
        private void SetTableTitle(LayoutElement oLayout, WordApp.Table oTable, bool BackGroundTitle = true, bool MergeTitleRow = true)
        {
            var formator = oLayout.Formator;
            var columnCount = oTable.Columns.Count;
            // Each merge joins cell (1,1) with what is now cell (1,2). A 3-column table therefore
            // needs 2 merges to leave a single title cell.
            for (var i = 1; MergeTitleRow && i < columnCount; i++)
            {
                oTable.Cell(1, 1).Merge(oTable.Cell(1, 2));
            }
            var oTltleRange = oTable.Cell(1, 1).Range;
            oTltleRange.Text = oLayout.Label;
            if (formator != null && formator.ItemFont != null)
            {
                FormatTheCellRange(oTltleRange, formator.ItemFont);
            }

            // The table style is applied only when the Word major version is above 11. The title
            // shading is set in either case.
            if ((oLayout is GroupLayout) == false && BackGroundTitle == true)
            {
                if (this._WordVersion > 11)
                {
                    object composeStyle = WordApp.WdBuiltinStyle.wdStyleTableLightList;
                    oTable.set_Style(ref composeStyle);
                }
                oTable.Cell(1, 1).Shading.BackgroundPatternColor = WordApp.WdColor.wdColorBlack;
            }
            else
            {
                oTltleRange.Font.Bold = 1;
                // The size is read after the item font was applied, so the title ends up 3 points
                // above that font.
                oTltleRange.Font.Size = oTltleRange.Font.Size + 3;
            }
        }

        /// <summary>
        /// Releases one reference to the runtime-callable wrapper when the object is a COM object.
        /// Callers must not use the object afterwards.
        /// </summary>
        private void ReleaseComObjects(object comObject)
        {
            if (comObject != null &&
                System.Runtime.InteropServices.Marshal.IsComObject(comObject))
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(comObject);
                comObject = null;
            }
        }

        /// <summary>
        /// Counts every leaf below the group by recursion, including masked elements and page
        /// breaks. Groups themselves add nothing. For example, [A, group[B, C], break] gives 4.
        /// </summary>
        private int TotalLayoutElements(FileExport.GroupLayoutData oGroupLayout)
        {
            var total = 0;
            foreach (var onelayout in oGroupLayout.LayoutElementData)
            {
                // Nested groups contribute only their leaves, which matches SerializeLayout
                // counting leaves and not groups.
                if (onelayout is FileExport.GroupLayoutData)
                {
                    var group = onelayout as FileExport.GroupLayoutData;
                    total += TotalLayoutElements(group);
                }
                else
                {
                    total++;
                }
            }
            return total;
        }

    }

}
