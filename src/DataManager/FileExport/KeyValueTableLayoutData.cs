/*
 * Sizes a key-value table for layout. A vertical table takes one row per entry in two columns. A
 * horizontal table takes two rows and two columns per entry. Either orientation adds one title row
 * when the element has a label. The spans feed CompileLayoutPosition, and the table contributes no
 * export datasets.
 */
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Linq;

namespace Keysight.BenchVue.DataManager.FileExport
{
    public class KeyValueTableLayoutData : LayoutData
    {
        private KeyValueTableLayoutEntity[] _Entity = null;

        internal KeyValueTableLayoutData(DataManager oDataManager, KeyValueTableLayout oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
             : base(oDataManager, oElement, exportTargetType, owner)
        {
            _Entity = oElement.KeyValuesEntries;
        }

        /// <summary>
        /// Example: three entries with a label give 4 rows when vertical and 3 when horizontal.
        /// With null or no entries the span is 0, and the title row is dropped too.
        /// </summary>
        public override long RowSpan
        {
            get
            {
                bool hastitle = !String.IsNullOrEmpty(layoutElement.Label);
                long nRow = 0;
                // Label plus one row for each variable
                if (_Entity != null)
                {
                    if (layoutElement.Orientation == LayoutOrientationEnum.vertical)
                    {
                        nRow = _Entity.Count<KeyValueTableLayoutEntity>();
                        if (hastitle && nRow > 0)
                            nRow += 1;
                    }
                    else
                    {

                        if (_Entity.Count() > 0)
                            nRow = 2;

                        if (hastitle && nRow > 0)
                            nRow += 1;
                    }
                }

                return nRow;
            }
        }

        /// <summary>
        /// Example: three entries give 2 columns when vertical and 6 when horizontal. No entries
        /// give 0.
        /// </summary>
        public override long ColumnSpan
        {
            get
            {
                long nColumn = 0;
                // Label plus one row for each variable

                if (_Entity != null)
                {
                    if (layoutElement.Orientation == LayoutOrientationEnum.vertical)
                    {
                        if (_Entity.Count() > 0)
                            nColumn = 2;
                    }
                    else
                        nColumn = _Entity.Count() * 2; // One column for key, one column for value
                }

                return nColumn;
            }
        }

        public override long ExportDataCount
        {
            get
            {
                return (0);
            }
        }




        /// <summary>
        /// Calculates position in layout.
        /// </summary>
        /// <param name="nRow"></param>
        /// <param name="nCol"></param>
        public override void CompileLayoutPosition(long nRow, long nCol, FileExportTypeEnum oTarget)
        {
            // A masked element keeps the positions it already had.
            if (layoutElement.IsTargetMasked(oTarget))
                return;

            DataStartRow = nRow;
            DataStartCol = nCol;
            DataEndRow = DataStartRow;
            DataEndCol = DataStartCol;
            // Example: a start of (5, 2) with a labelled vertical table of three entries gives
            // rows 5 to 8 and columns 2 to 3. Zero spans leave the end equal to the start.
            long nRows = RowSpan;
            long nCols = ColumnSpan;

            if (nRows > 0)
                DataEndRow += nRows - 1;
            if (nCols > 0)
                DataEndCol += nCols - 1;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
