using System;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.FileExport
{
    /// <summary>
    ///		Tracks expanded (complete, runtime, preparation for exporting) 
    ///		details for a TableLayout description item.
    /// </summary>
    public class TableLayoutData : LayoutData
    {
		TableLayoutEntity[] _Entity;

        /// <summary>
        ///		Create a new TableLayoutData object.
        /// </summary>
        /// <param name="oDataManager">DataManager that owns this item.</param>
        /// <param name="oElement">Layout element that this object represents.</param>
        /// <param name="exportTargetType">Type of file being exported to</param>
        /// <param name="owner">Layout data that owns this item, if any.</param>
        internal TableLayoutData(Keysight.BenchVue.DataManager.DataManager oDataManager,
			TableLayout oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
			: base(oDataManager, oElement, exportTargetType, owner)
        {
			_Entity = oElement.Entries;
        }

		/// <summary>
		///		Calculate the number of rows (cells) in a vertically oriented table.
		/// </summary>
		public override long RowSpan
		{
			get
			{
				long nCalculatedLength = 0;

				// Horizontal gives one row per entry. Vertical gives as many rows as the longest
				// entry value.
				if (layoutElement.Orientation == LayoutOrientationEnum.horizontal)
				{
					nCalculatedLength = _Entity.Length;
				}
				else
				{
					//	Vertical ordering means label paired with cell horizontally, so for
					//	rowspan we have to find the max cell length and use that instead of
					//	the number of entries stored
					nCalculatedLength = GetMaxEntityCells();
				}

				//	The Label property determines if the caption is displayed
				if (!String.IsNullOrEmpty(layoutElement.Label))
				{
					nCalculatedLength = nCalculatedLength + 1;
				}

				return nCalculatedLength;
			}
		}

		/// <summary>
		/// This returns the length of the longest Value array. Null entries and null values are
		/// skipped, and an empty table gives 0.
		/// </summary>
		private int GetMaxEntityCells()
		{
			int maxEntitySize = 0;

			for (int index = 0; index < _Entity.Length; index++)
			{
				if (_Entity[index] != null && _Entity[index].Value != null)
				{
					if (_Entity[index].Value.Length > maxEntitySize)
						maxEntitySize = _Entity[index].Value.Length;
				}
			}

			return maxEntitySize;
		}

		/// <summary>
		///		Calculate the number of columns (cells) in a horizontally oriented table.
		/// </summary>
		public override long ColumnSpan
		{
			get
			{
				long nCalculatedLength = 0;

				if (layoutElement.Orientation == LayoutOrientationEnum.horizontal)
				{
					//	For horizontally oriented groupings the caption and data are
					//	oriented vertically, so take the longest entity in value[]
					nCalculatedLength = GetMaxEntityCells();
				}
				else
				{
					nCalculatedLength = _Entity.Length;
				}

				return nCalculatedLength;
			}
		}

		/// <summary>
		///		Calculate the number of data points within the data managed by this layout item
		///		that need to be exported. 
		/// </summary>
		public override long ExportDataCount
		{
			get
			{
				return 0;
			}
		}


        /// <summary>
        ///		Lay this item out for a given export file target.
        /// </summary>
        /// <param name="nRow">Row to use for top left data corner</param>
        /// <param name="nCol">Column to use for top left data corner</param>
        /// <param name="oTarget">Type of file this is being exported to</param>
        public override void CompileLayoutPosition(long nRow, long nCol, FileExportTypeEnum oTarget)
        {
            if (layoutElement.IsTargetMasked(oTarget))
            {
                return;
            }

            DataStartRow = nRow;
            DataStartCol = nCol;

            DataEndRow = DataStartRow;
            DataEndCol = DataStartCol;

            // A span of 0 leaves the end equal to the start, so the item still occupies one cell.
            if (RowSpan > 0)
            {
                DataEndRow = DataStartRow + this.RowSpan - 1;
            }

            if (ColumnSpan > 0)
            {
                DataEndCol = DataStartCol + this.ColumnSpan - 1;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
