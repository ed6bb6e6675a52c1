using System;
using Keysight.BenchVue.DataManagerShared;
using static Keysight.BenchVue.DataManagerShared.Metadata;
using System.Linq;

namespace Keysight.BenchVue.DataManager.FileExport
{
	/// <summary>
	///		Expanded layout details for a metadata display area within
	///		a data file.
	/// </summary>
	public class MetadataLayoutData : LayoutData
	{

		//	Data bundle built from all the metadata elements requested
		//	in the layout/enhanced headers data member
		private BVDataBundle _data;

        /// <summary>
        ///		Create a new MetadataLayoutData structure.
        /// </summary>
        /// <param name="oDataManager">DataManager this item is for</param>
        /// <param name="oElement">Layout element this data is based on</param>
        /// <param name="exportTargetType">Type of file this is being exported to</param>
        /// <param name="owner">Layout data that owns this data, if any</param>
        internal MetadataLayoutData(Keysight.BenchVue.DataManager.DataManager oDataManager,
									MetadataLayout oElement, FileExportTypeEnum exportTargetType,
									LayoutData owner) : base(oDataManager, oElement, exportTargetType, owner)
        {
			// _data merges the results of every entry. A key produced by a later entry overwrites
			// the same key from an earlier one.
			_data = new BVDataBundle();

			//	We need to build a new data bundle out of all the metadata we're being told 
			//	to extract
			MetadataLayoutEntity[] myMetadataItems = oElement.MetadataEntries;
			ExportDocumentData oExportDocumentData = LayoutDocument;

			foreach (MetadataLayoutEntity myItem in myMetadataItems )
			{
				BVDataBundle metadataBundle = null;

				// Only the first non-null handle is used, checked in the order dataset, data,
				// variable. The restored handle is written back onto the entry, even when no
				// metadata is found.
				if (myItem.datasetHandle != null)
				{
					myItem.datasetHandle = oExportDocumentData.RestoreDatasetHandle(myItem.datasetHandle, oDataManager);
					if (myItem.datasetHandle != null)
					{
						Dataset myDataset = oDataManager.GetDatasetFromHandle(myItem.datasetHandle);
						metadataBundle = myDataset.GetMetadata();
					}
				}
				else if (myItem.dataHandle != null)
				{
					myItem.dataHandle = oExportDocumentData.RestoreDataHandle(myItem.dataHandle, oDataManager);
					if (myItem.dataHandle != null)
					{
						Dataset myDataset = oDataManager.GetDatasetFromHandle(myItem.dataHandle.Dataset);
						Data myData = myDataset.GetDataFromHandle(myItem.dataHandle);
						metadataBundle = myData.GetMetadata();
					}
				}
				else if (myItem.varHandle != null)
				{
					myItem.varHandle = oExportDocumentData.RestoreVarHandle(myItem.varHandle, oDataManager);

					if (myItem.varHandle != null)
					{
						Dataset myDataset = oDataManager.GetDatasetFromHandle(myItem.varHandle.Dataset);
						Variable myVariable = myDataset.GetVarFromHandle(myItem.varHandle);
						metadataBundle = myVariable.GetMetadata();
					}
				}

				if (null == metadataBundle)
				{
					//Even if there's no valid metadata bundle, the dependent data handle has been assigned a new handle,
					//which is necessary for correctly naming the worksheets uniquely. This also avoids breaking the
					//iteration on the layoutelements.
					continue;
				}
				else
				{
					BVDataBundle filteredBundle = new BVDataBundle();

					//	We have to do some in-place editing of some types of custom metadata. This foreach
					//	loop will be over the entire set of metadata present in the metadataBundle, but it
					//	is independent of the filtering that happens below
					foreach (string bundleKey in metadataBundle.Keys)
					{
						bool isCustom = false;

						// Only the first list entry whose ArgMapKey is a prefix of the key is
						// applied. A stripped key can collide with a plain key, and whichever is
						// visited later wins.
						foreach (CustomMetadataTypesAndKeys entry in Metadata.CustomMetadataTypesAndKeysList)
						{
							if ( bundleKey.StartsWith(entry.ArgMapKey) )
							{
								//	This will be X... from "customSomething_X"
								string metadataKey = bundleKey.Substring(entry.ArgMapKey.Length);

								filteredBundle[metadataKey] = metadataBundle[bundleKey];
								isCustom = true;
								break;
							}
						}

						//	If we didn't find it in our list of known custom metadata types, this is really 
						//	common so we'll just use the key in the dataset bundle, as it's mapped currently
						if ( ! isCustom )
						{
							filteredBundle[bundleKey] = metadataBundle[bundleKey];
						}
					}


					//	Most metadata types are stored using the class name as the key
					//	for whatever reason, so we need to convert what's in the myItem entry
					string myBundleKey = BVBundleItem.BundleKeyForClass(myItem.MetadataType);

					//	But if it's custom and the bundleKey doesn't match, we might
					//	be using the customKey instead
					string myCustomKey = myItem.CustomKey;

					// After this the bundle holds at most the class key and the custom key.
					// Everything else from this source is dropped before merging.
					filteredBundle.RemoveEverythingExcept(myBundleKey, myCustomKey);

					//	Looking at the bundle keys is iffy since these may not be the same
					//	or may have been remapped. But really, there should only be 
					//	one entry if filterBundle has any entries at all. If nothing
					//	matched, nothing is copied.
					//
					//	FileWriter is smart enough to look at whatever is in the bundle
					//	and write it, so we can just force the bundle down
					if (filteredBundle.Count > 0)
					{
						for (int i = 0; i < filteredBundle.Count; i++)
						{
							_data[filteredBundle.Keys.ElementAt(i)] = filteredBundle.Values.ElementAt(i);
						}
					}
				}
			}
		}
		/// <summary>
		///		Calculate the number of rows (cells) in a vertically oriented
		///		metadata display.
		/// </summary>
		public override long RowSpan
		{
			get
			{
				// Across the orientation the display always takes two cells. Along it, it takes
				// one cell per metadata record.
				long returnValue = 2L;

				if ((null != _data) && (layoutElement.Orientation == LayoutOrientationEnum.vertical))
				{
					returnValue = MetadataRecordsCount;
				}
				return returnValue;
			}
		}

		/// <summary>
		///		Calculate the number of colmns (cells) in a horizontally oriented
		///		metadata display.
		/// </summary>
		public override long ColumnSpan
		{
			get
			{
				// This mirrors RowSpan: the record count only applies when the orientation is
				// horizontal.
				long returnValue = 2L;

				if ((null != _data) && (layoutElement.Orientation == LayoutOrientationEnum.horizontal))
				{
					returnValue = MetadataRecordsCount;
				}
				return returnValue;
			}
		}

		/// <summary>
		///		Calculate the number of data points within the data managed by this layout item
		///		that need to be exported. 
		/// </summary>
		/// <remarks>
		///		Metadata items are all exported using a single call and a loop on the file writer
		///		object's side, so ExportDataCount is always 0.
		///		
		///		Use MetadataRecordsCount for this don't-care setting.
		/// </remarks>
		public override long ExportDataCount
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		///		Number of consecutive rows/columns used by the metadata being displayed.
		/// </summary>
		/// <remarks>
		///		Used by LayoutDocumentData tables.
		/// </remarks>
		public long MetadataRecordsCount
		{
			get
			{
				// An array item takes one cell per element and a scalar takes one. For example, a
				// 3-element array plus two scalars gives 5.
				long nTotal = 0;

				foreach (BVBundleItem oBVBundleItem in _data.Values)
				{
					if (oBVBundleItem.IsArray)
					{
						nTotal += oBVBundleItem.NumElements;
					}
					else
					{
						nTotal++;
					}
				}

				return nTotal;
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
			// A masked target leaves the start and end positions as they were.
			if (layoutElement.IsTargetMasked(oTarget))
			{
				return;
			}

			//	By default METADATA is placed in one location only, starting at nRow / nCol
			this.DataStartRow = nRow;
            this.DataStartCol = nCol;

            this.DataEndRow = this.DataStartRow;
            this.DataEndCol = this.DataStartCol;

            if (RowSpan > 0)
            {
                // For example, starting at row 10 with a RowSpan of 5 gives DataEndRow 14.
                this.DataEndRow = this.DataEndRow + RowSpan - 1;
            }

            if (ColumnSpan > 0)
            {
                this.DataEndCol = this.DataEndCol + this.ColumnSpan - 1;
            }
        }

        /// <summary>
        ///		Get the metadata item for the given layout element.
        /// </summary>
        /// <param name="oEntity">Metadata description to get metadata for</param>
        /// <returns>Metadata for the element, if found</returns>
        public BVBundleItem GetMetaData(MetadataLayoutEntity oEntity)
		{
			BVBundleItem oResult = null;
			string myBundleKey = BVBundleItem.BundleKeyForClass(oEntity.MetadataType);
			string myCustomKey = oEntity.CustomKey;

			oResult = _data.GetValue(myBundleKey);

			//	If we couldn't find the BVBundleCustomMetadata object for this entry,
			//	look under the custom key for it
			if (null == oResult && !string.IsNullOrEmpty(myCustomKey))
			{
				oResult = _data.GetValue(myCustomKey);
			}

			return oResult;
		}

		/// <summary>
		/// 	Given a total record index, translate to a valid entryIndex into _data
		///	and a valid record index within said entry
		/// </summary>
		public void GetMetadataEntryAt(long nTotalRecordIndex, out int entryIndex, out int recordIndex)
		{
			//	Preload these for the early exit if the index isn't found for some reason
			entryIndex = recordIndex = 0;

			// This uses the same counting as MetadataRecordsCount. Entries [scalar, 3-element
			// array, scalar] with index 2 give entryIndex 1 and recordIndex 1. An index at or past
			// the total leaves entryIndex equal to the number of entries.
			long nTotal = 0;

			foreach (BVBundleItem oBVBundleItem in _data.Values)
			{
				if (oBVBundleItem.IsArray)
				{
					if (nTotal + oBVBundleItem.NumElements > nTotalRecordIndex)
					{
						recordIndex = (int)(nTotalRecordIndex - nTotal);
					}
					nTotal += oBVBundleItem.NumElements;
				}
				else
				{
					// A scalar has only record 0.
					recordIndex = 0;
					nTotal++;
				}

				if (nTotal > nTotalRecordIndex)
				{
					return;
				}
				entryIndex = entryIndex+1;
			}
		}

        public override void Dispose()
        {
            //
            //  remove cyclic references that may occur if  handles are referencing each other
            //
            if (_data != null)
            {
                // Once _data is null, RowSpan and ColumnSpan fall back to 2.
                _data = null;
            }

            base.Dispose();
        }
    }
}
