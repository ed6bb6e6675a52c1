using Keysight.BenchVue.DataManagerShared;
using static Keysight.BenchVue.DataManagerShared.Metadata;
using static Keysight.BenchVue.DataManagerShared.ContentType;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.FileExport
{
    /// <summary>
    ///		Tracks expanded (complete, runtime, preparation for exporting) 
    ///		details for a VariableLayout description item.
    /// </summary>
    public class VariableLayoutData : LayoutData
	{
		///	Expanded independent data for the list of variables
		Dictionary<string, List<BVDataItem>> _dependentData;

		///	List of expanded dependent data for the list of variable
		Dictionary<string, BVDataItem> _indepenDependentData;

		///	List of null value for variable
		Dictionary<string, HashSet<int>> _nullValues;

		/// List of variable content type
		Dictionary<string, ContentTypeEnum> _contentType;

		/// Independent data values count
		long _independentDataCount;

        /// <summary>
        ///		Create a new VariableLayoutData object.
        /// </summary>
        /// <param name="dataManager">DataManager that owns this item.</param>
        /// <param name="element">Layout element that this object represents.</param>
        /// <param name="exportTargetType">Type of file being exported to</param>
        /// <param name="owner">Layout data that owns this item, if any.</param>
        internal VariableLayoutData(Keysight.BenchVue.DataManager.DataManager dataManager,
                                    VariableLayout element, FileExportTypeEnum exportTargetType, LayoutData owner)
            : base(dataManager, element, exportTargetType, owner)
        {
			// All four dictionaries are keyed by variable Name. Two entries whose variables share
			// a name overwrite each other's data.
			_indepenDependentData = new Dictionary<string, BVDataItem>();
			_dependentData = new Dictionary<string, List<BVDataItem>>();
			_nullValues = new Dictionary<string, HashSet<int>>();
			_contentType = new Dictionary<string, ContentTypeEnum>();

			VariableLayoutEntity[] oEntity = element.VariableEntries;
			ExportDocumentData oDocument = LayoutDocument;

			foreach (VariableLayoutEntity item in oEntity)
			{
				VarHandle baseVarHandle = item.ExportVariable;
				VarHandle oVar = oDocument.RestoreVarHandle(baseVarHandle, dataManager);
				// An unrestorable handle fails the whole construction, whereas metadata layouts
				// skip such entries.
				if (oVar == null)
					throw new Keysight.BenchVue.DataManagerShared.DataManagerException(DataManagerShared.DataManagerException.ErrorNumberEnum.VariableNameNull, "Tried to access variable with invalid var handle");

				//
				//  This could be a handle that did not yet have a realized dataset/data/var handle, so we have proper binding of handle and handle.varHandle.Dataset             
				//
				baseVarHandle = oVar;
				// The handle is written back because GetIndependentData, GetDependentData and the
				// null-value and content type lookups all key on entity.ExportVariable.Name.
				item.ExportVariable = oVar;

				Variable oVariable = dataManager.GetDatasetFromHandle(baseVarHandle.Dataset).GetVarFromHandle(baseVarHandle);
				
				//	We need to know whether or not the importer indicated any data in the 
				//	variable was invalid
				BVDataBundle varMetadata = oVariable.GetMetadata();
				// Null-value sets and content types are recorded only when metadata exists.
				// Otherwise the getters fall back to an empty set and NotSpecified.
				if (varMetadata != null)
				{
					BVDataBundle filteredBundle = new BVDataBundle();

					//	We have to do some in-place editing of some types of custom metadata, if exists, add to list. This foreach
					//	loop will be over the entire set of metadata present in the metadataBundle, but it
					//	is independent of the filtering that happens below
					foreach (string bundleKey in varMetadata.Keys)
					{
						bool isCustom = false;

						foreach (CustomMetadataTypesAndKeys entry in Metadata.CustomMetadataTypesAndKeysList)
						{
							if (bundleKey.StartsWith(entry.ArgMapKey))
							{
								//	This will be X... from "customSomething_X"
								string metadataKey = bundleKey.Substring(entry.ArgMapKey.Length);

								filteredBundle[metadataKey] = varMetadata[bundleKey];
								isCustom = true;
								break;
							}
						}

						//	If we didn't find it in our list of known custom metadata types, this is really 
						//	common so we'll just use the key in the dataset bundle, as it's mapped currently
						if (!isCustom)
						{
							filteredBundle[bundleKey] = varMetadata[bundleKey];
						}
					}

					if (filteredBundle.ContainsMetadata<BVInvalidDataIndexes>())
					{
						int[] invalidDataIndexes = filteredBundle.Get<BVInvalidDataIndexes>().ArrayValue.ToCustomArray;
						// The indexes go into a HashSet, so duplicates collapse and IsNullValue
						// lookups run in constant time.
						_nullValues[baseVarHandle.Name] = new HashSet<int>(invalidDataIndexes);
					}
					else
					{
						// if there are no invalid data indexes, add empty list
						_nullValues[baseVarHandle.Name] = new HashSet<int>(new int[] { });
					}

					if (filteredBundle.ContainsMetadata<ContentType>())
					{
						ContentTypeEnum content = filteredBundle.Get<ContentType>().Value;
						_contentType[baseVarHandle.Name] = content;
					}
					else
					{
						// Default Unspecified if no content type
						_contentType[baseVarHandle.Name] = ContentTypeEnum.NotSpecified;
					}
				}
				BVMultidimensionalDataReadOnly dest = oVariable.GetData(false, false);

				// Variables without independent data get no entry here, so GetIndependentData
				// returns null for them.
				if (dest.IndependentData != null)
				{
					_indepenDependentData[baseVarHandle.Name] = dest.IndependentData.GetData();
				}
				List<BVDataItem> dependentDataList = new List<BVDataItem>();

				if (dest.IsMultiDimensional)
				{
					foreach(var dependentData in dest.MultidimensionalData)
					{
						BVDataItem oData = dependentData.DependentData.GetData();
						// Null slices are dropped, so the lists built here never contain null.
						if (oData != null)
						{
							dependentDataList.Add(oData);
						}
					}
				}
				else
				{
					BVDataItem oData = dest.DependentData.GetData();
					if (oData != null)
					{
						dependentDataList.Add(oData);
					}
				}

				_dependentData[baseVarHandle.Name] = dependentDataList;
			}

			// This keeps the smallest independent element count, with 0 meaning not yet set.
			// Counts 100, 80 and 120 give 80. A zero count is replaced by the next item's count.
			foreach (var item in _indepenDependentData.Values)
			{
				if (item.NumElements < _independentDataCount && _independentDataCount != 0)
				{
					_independentDataCount = item.NumElements;
				}
				else if (_independentDataCount == 0)
				{
					_independentDataCount = item.NumElements;
				}
			}
		}

        /// <summary>
        ///		Calculate the number of rows (cells) spanned by this variable layout item.
        /// </summary>
        /// <returns>Number of rows</returns>
        public override long RowSpan
        {
            get
            {
                long nCalculatedLength = 0;

				// Vertical takes the longest dependent item plus one row. For example, dependents
				// of 50 and 80 elements give 81.
				if (layoutElement.Orientation == LayoutOrientationEnum.vertical)
                {
                    nCalculatedLength = 0;

					foreach (List<BVDataItem> dependentList in _dependentData.Values)
                    {
						if (dependentList == null) continue;
						foreach (BVDataItem myDependentData in dependentList)
						{
							if (null != myDependentData)
							{
								if (nCalculatedLength < myDependentData.NumElements)
								{
									nCalculatedLength = myDependentData.NumElements;
								}
							}
						}	
                    }
                    nCalculatedLength = nCalculatedLength + 1;
                }
                else
                {
                    // Horizontal takes one row, plus one per dependent item, with a complex item
                    // counting twice. For example, two real items and one complex item give 5.
                    nCalculatedLength = 1;
					foreach (List<BVDataItem> dependentList in _dependentData.Values)
					{
						foreach (BVDataItem myDependentData in dependentList)
						{
							nCalculatedLength = nCalculatedLength + 1;
							if (myDependentData.TypeOfOneElement == typeof(System.Numerics.Complex))
							{
								nCalculatedLength = nCalculatedLength + 1;
							}
						}
					}
                }
                return nCalculatedLength;
            }
        }

        /// <summary>
        ///		Calculate the number of columns (cells) spanned by this variable layout item.
        /// </summary>
        /// <returns>Number of columns</returns>
        public override long ColumnSpan
        {
            get
            {
                long nCalculatedLength = 1;

				// This is the transposed counterpart of RowSpan. It is the item count, with
				// complex counted twice, when vertical, and the longest length plus one when
				// horizontal.
				if (layoutElement.Orientation == LayoutOrientationEnum.vertical)
                {
					foreach (List<BVDataItem> dependentList in _dependentData.Values)
					{
						foreach (BVDataItem myDependentData in dependentList)
						{
							nCalculatedLength = nCalculatedLength + 1;
							if (myDependentData.TypeOfOneElement == typeof(System.Numerics.Complex))
							{
								nCalculatedLength = nCalculatedLength + 1;
							}
						}
					}
                }
                else
                {
                    nCalculatedLength = 0;

					foreach (List<BVDataItem> dependentList in _dependentData.Values)
					{
						if (dependentList == null) continue;
						foreach (BVDataItem myDependentData in dependentList)
						{
							if (null != myDependentData)
							{
								if (nCalculatedLength < myDependentData.NumElements)
								{
									nCalculatedLength = myDependentData.NumElements;
								}
							}
						}
					}
                    nCalculatedLength = nCalculatedLength + 1;
                }
                return nCalculatedLength;
            }
        }

		/// <summary>
		///		Retrive the number of data points in am independent data
		/// </summary>
		/// <returns>Number of elements</returns>
		public long IndependentDataCount
		{
			get
			{
				return _independentDataCount;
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
				long nCalculatedLength = 0;

				foreach(var iData in _indepenDependentData.Values)
				{
					// Only the first non-null independent item is counted, while every dependent
					// element is added. For example, a 100-point independent item and two
					// 100-point dependents give 300.
					if (iData != null)
					{
						nCalculatedLength += iData.NumElements;
						//	DO NOT add up all the independent data
						break;
					}
				}

				foreach(var dList in _dependentData.Values)
				{
                    if (dList != null)
                    {
                        foreach (var dData in dList)
                        {
                            if (dData != null)
                            {
                                nCalculatedLength += dData.NumElements;
                            }
                        }
                    }
                }
                return nCalculatedLength;
			}
		}

        /// <summary>
        ///		Lay this layout item out for a given export target type.
        /// </summary>
        /// <param name="nRow">Row to use for top left corner</param>
        /// <param name="nCol">Column to use for top left corner</param>
        /// <param name="oTarget">Target type for this exported file</param>
        public override void CompileLayoutPosition(long nRow, long nCol, FileExportTypeEnum oTarget)
        {
            if (layoutElement.IsTargetMasked(oTarget))
            {
                return;
            }

			//	Variable layout items are rendered as a single block that can be
			//	either lengthwise or widthwise, each dependent variable position.
            DataStartRow = nRow;
            DataStartCol = nCol;

            DataEndRow = DataStartRow;
            DataEndCol = DataStartCol;

            if (RowSpan > 0)
            {
                DataEndRow = DataEndRow + RowSpan - 1;
            }

            if (ColumnSpan > 0)
            {
                DataEndCol = DataEndCol + ColumnSpan - 1;
            }
        }

        /// <summary>
        ///		Get the expanded independent data for a given layout element
        /// </summary>
        /// <remarks>
        ///		Only intended for use by native code callin in, more or less.
        /// </remarks>
        /// <param name="oEntity">Layout element to get expanded data for</param>
        /// <returns>Independent data items</returns>
        public BVDataItem GetIndependentData(VariableLayoutEntity oEntity)
		{
			if (_indepenDependentData.ContainsKey(oEntity.ExportVariable.Name))
			{
				return _indepenDependentData[oEntity.ExportVariable.Name];
			}
			return null;
		}

        /// <summary>
        ///		Get the expanded dependent data for a given layout element
        /// </summary>
        /// <remarks>
        ///		Only intended for use by native code callin in, more or less.
        /// </remarks>
        /// <param name="oEntity">Layout element to get expanded data for</param>
        /// <returns>Dependent data items</returns>
        public BVDataItem[] GetDependentData(VariableLayoutEntity oEntity)
		{
			if (_dependentData.ContainsKey(oEntity.ExportVariable.Name))
			{
				return _dependentData[oEntity.ExportVariable.Name].ToArray();
			}
			return null;
		}

        /// <summary>
        ///		Get the number of rows required to layout a single layout element.
        /// </summary>
        /// <param name="oEntity">Layout element to get size for</param>
        /// <returns>Number of rows consumed by the given element</returns>
        public long GetEntityRowSpan(VariableLayoutEntity oEntity)
		{
			// The same rules as RowSpan apply, limited to one entity. A variable name with no
			// entry gives 0.
			long nCalculatedLength = 0;
			if (null != _dependentData && _dependentData.ContainsKey(oEntity.ExportVariable.Name))
			{
				List<BVDataItem> myDependentData = _dependentData[oEntity.ExportVariable.Name];
				if (layoutElement.Orientation == LayoutOrientationEnum.vertical)
				{
					foreach (BVDataItem oData in myDependentData)
					{ 
						if (nCalculatedLength < oData.NumElements)
						{
							nCalculatedLength = oData.NumElements;
						}
					}
					nCalculatedLength = nCalculatedLength + 1;
				}
				else
				{
					nCalculatedLength = 0;
					foreach (BVDataItem oData in myDependentData)
					{
						nCalculatedLength = nCalculatedLength + 1;
						if (oData.TypeOfOneElement == typeof(System.Numerics.Complex))
						{
							nCalculatedLength = nCalculatedLength + 1;
						}
					}
				}
			}
			return nCalculatedLength;
		}

        /// <summary>
        ///		Get the number of columns required to layout a single layout element.
        /// </summary>
        /// <param name="oEntity">Layout element to get size for</param>
        /// <returns>Number of columns consumed by the given element</returns>
        public long GetEntityColumnSpan(VariableLayoutEntity oEntity)
		{
			long nCalculatedLength = 0;
			// The same rules as ColumnSpan apply, limited to one entity. A variable name with no
			// entry gives 0.
			if (null != _dependentData && _dependentData.ContainsKey(oEntity.ExportVariable.Name))
			{
				List<BVDataItem> myDependentData = _dependentData[oEntity.ExportVariable.Name];
				if (layoutElement.Orientation == LayoutOrientationEnum.vertical)
				{
					foreach (BVDataItem oData in myDependentData)
					{
						nCalculatedLength = nCalculatedLength + 1;
						if (oData.TypeOfOneElement == typeof(System.Numerics.Complex))
						{
							nCalculatedLength = nCalculatedLength + 1;
						}
					}
				}
				else
				{
					foreach (BVDataItem oData in myDependentData)
					{
						if (nCalculatedLength < oData.NumElements)
						{
							nCalculatedLength = oData.NumElements;
						}
					}
					nCalculatedLength = nCalculatedLength + 1;
				}
			}
			return nCalculatedLength;
		}

        /// <summary>
        ///		Returns if variable data index is null value
        /// </summary>
        /// <returns>True if NaN null value</returns>
        public bool IsNullValue(VariableLayoutEntity entity, long index)
		{
			bool nullValue = false;

			VarHandle varHandle = entity.ExportVariable;
			if(!_nullValues.ContainsKey(varHandle.Name))
			{
				// missing key, default to return false
				return nullValue;
			}

			// get the nulldata hashset for current variable
			HashSet<int> nulldata = _nullValues[varHandle.Name];

			if (IsNullValueIndex(nulldata, (int)index))
			{
				return true;
			}

			return nullValue;
		}

		public HashSet<int> GetNullValues(VariableLayoutEntity entity)
		{
			VarHandle varHandle = entity.ExportVariable;
			if (!_nullValues.ContainsKey(varHandle.Name))
			{
				// missing key, default to empty
				return new HashSet<int>(new int[] { });
			}

			// get the nulldata hashset for current variable
			return _nullValues[varHandle.Name];
		}

		public ContentTypeEnum GetContentType(VariableLayoutEntity entity)
		{
			VarHandle varHandle = entity.ExportVariable;
			if (!_contentType.ContainsKey(varHandle.Name))
			{
				// missing key, default to unspecified
				return ContentTypeEnum.NotSpecified;
			}

			// get the content type for current variable
			return _contentType[varHandle.Name];
		}

        public override void Dispose()
        {
			//
			//  remove cyclic references that may occur if  handles are referencing each other
			//

			if (_indepenDependentData != null)
			{
				// Span and data getters must not be called after this. The null-value and content
				// type maps are kept.
				_indepenDependentData.Clear();
                _indepenDependentData = null;
			}
			if (_dependentData != null)
			{
				_dependentData.Clear();
                _dependentData = null;
			}
			base.Dispose();
        }

		private bool IsNullValueIndex(HashSet<int> nullValues, int index)
		{
			return nullValues.Contains(index);
		}
	}
}
