using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.FileExport
{
	/// <summary>
	///		Holds expanded (runtime data) for a simple one-dimensional
	///		block of values with an optional description (subscript item)
	///		within the overall file being exported.
	/// </summary>
	/// <remarks>
	///		Exports will try to lay the layout element out consecutively
	///		along a given axis (based on parent's orientation). This class
	///		represents a set of data to be spat out and which (optionally)
	///		has a description as well.
	///		
	///		Most commonly one-dimensional data includes just data -
	///		configured by not passing a subscriptItem.
	/// </remarks>
	public class SingleDimensionLayoutData : LayoutData
    {
		///	Data values for this component of the exported file
		private BVDataItem _data;

        /// <summary>
        ///		Create a new SingleDimensionLayoutData object.
        /// </summary>
        /// <param name="oDataManager">DataManager that owns this item.</param>
        /// <param name="oElement">Layout element that this object represents.</param>
        /// <param name="exportTargetType">Type of file being exported to.</param>
        /// <param name="owner">Layout data that owns this item, if any.</param>
        internal SingleDimensionLayoutData(Keysight.BenchVue.DataManager.DataManager oDataManager,
				SingleDimensionLayout oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
			: base(oDataManager, oElement, exportTargetType, owner)
		{
			_data = null;

			DataHandle myDataItem = oElement.ExportData;
			Dataset oDataset = oDataManager.GetDatasetFromHandle(myDataItem.Dataset);
			Data oData = oDataset.GetDataFromHandle(myDataItem);
			// The element count read here drives all three spans and is not refreshed later.
			_data = oData.GetJustTheData(false);
		}

		/// <summary>
		///		Calculate the number of rows (cells) in a vertically oriented data range.
		/// </summary>
		public override long RowSpan
		{
			get
			{
				// Along the orientation the range takes one cell per value plus one more; across
				// it, one cell. For example, 4 values laid out vertically give 5 rows and 1
				// column.
				long nCalculatedLength = 1;

				if ((null != _data) && (layoutElement.Orientation == LayoutOrientationEnum.vertical))
				{
                    nCalculatedLength = _data.NumElements+ 1;
				}
				return nCalculatedLength;
			}
		}

		/// <summary>
		///		Calculate the number of columns (cells) in a horizontally oriented data range.
		/// </summary>
		public override long ColumnSpan
		{
			get
			{
				long nCalculatedLength = 1;

				if ((null!=_data) && (layoutElement.Orientation == LayoutOrientationEnum.horizontal))
				{
					nCalculatedLength = _data.NumElements + 1;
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
				// With no data, one point is still reported.
				long nCalculatedLength = 1;

				if (null != _data)
				{
					nCalculatedLength = _data.NumElements;
				}
				return nCalculatedLength;
			}
		}

		/// <summary>
		///		Get the data wrapped by this layout element
		/// </summary>
		/// <returns>Single dimensional data</returns>
		public BVDataItem GetSingleDimensionData()
		{
			return _data;
		}


        public override void Dispose()
        {
            //
            //  remove cyclic references that may occur if  handles are referencing each other
            //
            if (_data != null)
            {
                // After this the spans and ExportDataCount all fall back to 1.
                _data = null;
            }

            base.Dispose();
        }
    }

}
