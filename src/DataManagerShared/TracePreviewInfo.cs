using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using Keysight.CommunicationsFabric.Protocol;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
	/// <summary>
	/// Metadata that contains the contents of the trace preview box on the panel, a list of titles and their values.
	/// </summary>
	[Keys(" BVTracePreviewInfo")]
	public class TracePreviewInfo : Metadata
	{
		/// <summary>
		/// Second key tried by GetTitle and GetValue, after the exact language name and before "en"
		/// and "en-US". It is a public static that is not readonly, so changing it changes lookups
		/// for every instance.
		/// </summary>
		public static string DefaultLanguage = "default";

		/// <summary>
		/// Each entry is one displayed line. Item1 maps language names to titles. Item2 maps
		/// language names to values, or holds a number under IsAnInteger or IsAFloat.
		/// </summary>
		private List<TracePreviewInfoLocalizations> allTheDisplayedData;

		/// <summary>
		/// arbitrary string constant to associate with this class or the ArgMap prefix to describe tag for storage
		/// </summary>
		protected const string _tracePreviewInfoKey = " BVTracePreviewInfo";

		// Values that are stored in the ArgMap
		private static string IntegerFormat   = "IsAnInteger";
		/// <summary>
		/// These key names are written into serialized value maps and looked up again by GetValue,
		/// so renaming them leaves numbers in stored data unreadable.
		/// </summary>
		private static string FloatFormat     = "IsAFloat";
		private static string NumberFormatString = "FloatFormatString";

		/// <summary>
		/// Create an instance of the metadata item. For use when reading the TracePreviewInfo from
		/// persistent storage and when the bundle allocates space for empty TracePreviewInfo data.
		/// </summary>
		public static TracePreviewInfo CreateInstance()
		{
			return new TracePreviewInfo();
		}

		/// <summary>
		/// Create a metadata item that's ready to configure for use.
		/// </summary>
		/// <param name="title"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static TracePreviewInfo CreateInstance(ArgMap title, ArgMap value)
		{
			return new TracePreviewInfo(title, value);
		}

		internal static TracePreviewInfo CreateInstance(TracePreviewInfoLocalizations val)
		{
			return new TracePreviewInfo(val.Item1, val.Item2);
		}

		internal static TracePreviewInfo CreateInstance(List<TracePreviewInfoLocalizations> val)
		{
			return new TracePreviewInfo(val);
		}

		/// <summary>Exposes the data of this object. </summary>
		public List<TracePreviewInfoLocalizations> Value
		{
			get => allTheDisplayedData;
		}

		/// <summary>
		/// creates a blank Trace Info Object
		/// </summary>
		protected TracePreviewInfo()
		{
			allTheDisplayedData = new List<TracePreviewInfoLocalizations>();
		}

		/// <summary>
		/// create an Trace Info object with one line of info for titles and values
		/// localized strings for titles and values, can add more lines of titles and values with addItem from localized string
		/// or from string , or from dictionary
		/// </summary>
		/// <param name="title">localized string</param>
		/// <param name="value">localized string</param>
		internal TracePreviewInfo(ArgMap title, ArgMap value)
            : this()
        {
			allTheDisplayedData.Add(new TracePreviewInfoLocalizations(title, value));
        }

		/// <summary>
		/// creates an object already filled from a list of items
		/// </summary>
		/// <param name="val">all the localized items</param>
		internal TracePreviewInfo(List<TracePreviewInfoLocalizations> val)
			: this()
        {
			// The caller's list is kept by reference, not copied, so later changes to it show up
			// here. The empty list made by this() is dropped.
			allTheDisplayedData = val;
		}

		private void AllDataFromArgMap(ArgMap p)
		{
			// Reads item0, item1 and so on, stopping at the first missing index, so lines after a
			// gap are ignored. The key pattern must match GetSerializableData.
			for (int i = 0; p.ContainsKey(("item" + i.ToString())); i++)
			{
				string localString = "item" + i.ToString();
				ArgMap tempTupleMap = p.GetArgMap(localString);
				ArgMap titleArgMap = tempTupleMap.GetArgMap("Titles");
				ArgMap valueArgMap = tempTupleMap.GetArgMap("Values");
				TracePreviewInfoLocalizations triple = new TracePreviewInfoLocalizations(titleArgMap, valueArgMap);
				allTheDisplayedData.Add(triple);
			}
		}

        /// <summary>
        /// manages the serialization of the data between disk and memory
        /// </summary>
        /// <param name="p">data previously generated on</param>
        protected TracePreviewInfo(ArgMap p)
            : this()
		{
			// Extract the argmap with the triplicate data
			ArgMap tripleMap = p.GetArgMap(" BVTracePreviewInfo");
			// The key keeps its leading space and must equal the Keys attribute value used when
			// serializing.
			AllDataFromArgMap(tripleMap);
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override long NumElements
		{
            get
            {
				return allTheDisplayedData.Count();
			}
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override int SizeOfOneElement
		{
			get
			{
				return 80;
			}
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override Type TypeOfOneElement
		{
			get
			{
				return typeof(TracePreviewInfoLocalizations);
			}
		}

		/// <summary>
		/// For compatibility with bundle probing.
		/// </summary>
		public override bool IsArray
		{
			get
			{
				// An empty or single-line item reports as not an array.
				return (allTheDisplayedData.Count() > 1);
			}
		}

		/// <summary>
		/// Allows indexing into the item like a 1 dimensional array.
		/// </summary>
		/// <param name="index">item of interest</param>
		/// <returns>a new item holding the line at that index</returns>
		public override BVBundleItem ItemAtIndex(long index)
		{
			// Only the upper bound is checked, so a negative index reaches ElementAt, which throws
			// ArgumentOutOfRangeException. Passing the check also keeps the cast to int in range.
			if (index >= allTheDisplayedData.Count())
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.ITEM_ACCESSED_OUT_OF_BOUNDS, "Index is out of bounds");
			}
			TracePreviewInfoLocalizations t = allTheDisplayedData.ElementAt((int)index);
			// The result is a single-line item, so this line becomes its index 0.
			return new TracePreviewInfo(t.Item1, t.Item2);
		}

		/// <summary>
		/// Save a copy of this bundle item that's accessible via index 0.
		/// </summary>
		/// <returns>BVBundleItem</returns>
		internal override BVBundleItem GetSnapshot()
		{
			TracePreviewInfo retVal = (TracePreviewInfo)this.Clone();
			retVal.SetSnapshotDataFrom(this);
			return retVal;
		}

		/// <summary>
		/// Create a copy of this BVBundleItem for purpose such as formatting.
		/// </summary>
		/// <returns></returns>
		public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
		{
			// A new list is made, so adding or removing lines on the clone leaves this item's list
			// unchanged.
			List<TracePreviewInfoLocalizations> l = new List<TracePreviewInfoLocalizations>(this.allTheDisplayedData);
			return new TracePreviewInfo(l);
		}

		/// <summary>
		/// Appends the lines of another TracePreviewInfo; throws an exception for any other item.
		/// </summary>
		/// <param name="item"></param>
		public override void Append(BVBundleItem item)
		{
			if ((item is TracePreviewInfo) == false)
			{
				throw new DataManagerException(DataManagerException.ErrorNumberEnum.OBJECT_IS_INCOMPATIBLE, "Tried to append something that's not a TracePreviewInfo object onto a TracePreviewInfo object.");
			}
			allTheDisplayedData.AddRange(((TracePreviewInfo)item).allTheDisplayedData);
		}


		/// <summary>
		/// Add another line of titles and values
		/// only appendable to an argmap
		/// </summary>
		/// <param name="one_line">localized string each</param>
		public void Add(TracePreviewInfoLocalizations one_line)
		{
			allTheDisplayedData.Add(one_line);
		}

		/// <summary>
		/// add another line of titles and values
		/// , cannot add unless the bundleItem is already an argmap
		/// </summary>
		/// <param name="title">localized collection of titles, default always needed</param>
		/// <param name="value">localized collection of values, default always needed</param>
		public void Add(Dictionary<string,string> title, Dictionary<string,string> value)
		{
			// Create one set of titles in an argMap
			ArgMap titleArgMap = new ArgMap(title);
			// Create one set of values in an argMap
			ArgMap valueArgMap = new ArgMap(value);
			// Add a tuple of this info to the trace info
			allTheDisplayedData.Add(new TracePreviewInfoLocalizations(titleArgMap, valueArgMap));
		}

		/// <summary>
		/// add another line of titles and values
		/// , cannot add unless the bundleItem is already an argmap
		/// </summary>
		/// <param name="title">localized collection of titles, default always needed</param>
		/// <param name="value">localized collection of values, default always needed</param>
		/// <param name="format">desired format string for the number long</param>
		public void Add(Dictionary<string, string> title, long value, string format = null)
		{
			// An Entry in the Values Argmap holds:
			//    IsAnInteger = the number
			//    FloatFormatString = the format string, if one is given
			ArgMap valueArgMap = new ArgMap();
			// Stored under IsAnInteger with no language key, so GetValue reaches it only when the
			// map has no entry for the language, default, en or en-US.
			valueArgMap.Add(IntegerFormat, value);
            if (format != null)
            {
				valueArgMap.Add(NumberFormatString, format);
            }

			ArgMap titleArgMap = new ArgMap(title);
			allTheDisplayedData.Add(new TracePreviewInfoLocalizations(titleArgMap, valueArgMap));
		}

		/// <summary>
		/// add another line of titles and values
		/// , cannot add unless the bundleItem is already an argmap
		/// </summary>
		/// <param name="title">localized collection of titles, default always needed</param>
		/// <param name="value">localized collection of values, default always needed</param>
		/// <param name="format">desired format string for the number long</param>
		public void Add(Dictionary<string, string> title, double value, string format = null)
		{
			// An Entry in the Values Argmap holds:
			//    IsAFloat = the number
			//    FloatFormatString = the format string, if one is given
			ArgMap valueArgMap = new ArgMap();
			// Same scheme as the long overload, but stored under IsAFloat.
			valueArgMap.Add(FloatFormat, value);
            if (format != null)
            {
				valueArgMap.Add(NumberFormatString, format);
            }

			ArgMap titleArgMap = new ArgMap(title);
			allTheDisplayedData.Add(new TracePreviewInfoLocalizations(titleArgMap, valueArgMap));
		}

		/// <summary>
		/// Indexer into the triple of title lists and titles themselves
		/// </summary>
		/// <param name="index">index into a given title strings</param>
		/// <returns></returns>
		public TracePreviewInfoLocalizations this[int index]
		{
			get
			{
				// Only the upper bound is checked, as in ItemAtIndex; a negative index throws from
				// ElementAt.
				if(index >= this.NumElements)
				{
					throw new DataManagerException(DataManagerException.ErrorNumberEnum.ITEM_ACCESSED_OUT_OF_BOUNDS, "Index is out of bounds");
				}
				return this.allTheDisplayedData.ElementAt(index);
			}

		}

		/// <summary>
		/// Get the title at this index in a given langauge
		/// </summary>
		/// <param name="index">index into coll</param>
		/// <param name="language">language desired</param>
		/// <returns>title at that index</returns>
		public string GetTitle(int index, string language = null)
		{
            if (language == null)
            {
                language = System.Globalization.CultureInfo.CurrentCulture.Name;
            }
            if (language == null)
            {
				return null;
			}
			
			// Lookup order is the requested language, then DefaultLanguage, then "en", then
			// "en-US". Keys must match exactly, so "de-DE" never falls back to "de". Null is
			// returned when nothing matches.
			ArgMap titles = this[index].Item1;
			
			string retVal = null;
			object storageItem = null;
			if (titles.ContainsKey(language))
            {
				storageItem = titles.Get(language);
			}
			else
			{
                if (titles.ContainsKey(DefaultLanguage))
                {
					storageItem = titles.Get(DefaultLanguage);
                }
                else
                {
                    if (titles.ContainsKey("en"))
                    {
						storageItem = titles.Get("en");
                    }
                    else
                    {
                        if (titles.ContainsKey("en-US"))
                        {
							storageItem = titles.Get("en-US");
                        }
                    }
                }
			}
			if(storageItem != null)
            {
				// An entry that is not a string, such as a number, yields null.
				retVal = (storageItem as string);
			}
			return retVal;
		}

		/// <summary>
		/// Get the value at this index in a given language
		/// </summary>
		/// <param name="index">index in the coll of the return</param>
		/// <param name="language">language for the return</param>
		/// <returns>value at the index specified, or null</returns>
		/// <remarks>if the language is missing then look for default, then look for en(from tests) and finally en-US</remarks>
		public string GetValue(int index, string language = null)
		{
			ArgMap values = this[index].Item2;
			string retVal;
			object storageItem = null;
			// Numbers are formatted in the culture of the language argument, or in the current
			// culture when no language is given.
			CultureInfo ci = null;
            if (language != null)
            {
				ci = CultureInfo.GetCultureInfo(language);
            }

			if (language == null)
			{
				language = System.Globalization.CultureInfo.CurrentCulture.Name;
				ci = System.Globalization.CultureInfo.CurrentCulture;
			}

			if (language != null)
            {
				if (values.ContainsKey(language))
				{
					storageItem = values.Get(language);
				}
				else
				{
					if (values.ContainsKey(DefaultLanguage))
					{
						storageItem = values.Get(DefaultLanguage);
					}
					else
					{
						if (values.ContainsKey("en"))
						{
							storageItem = values.Get("en");
						}
						else
						{
							if (values.ContainsKey("en-US"))
							{
								storageItem = values.Get("en-US");
							}
						}
					}
				}
			}

            // Numbers are consulted only when no text entry matched, so a line holding both shows
            // the text.
            if (storageItem == null)
            {
                // When both numeric keys exist, the integer wins.
                if (values.ContainsKey(IntegerFormat))
				{
					storageItem = values.GetLong(IntegerFormat);
				}
                else
                {
					if(values.ContainsKey(FloatFormat))
                    {
						storageItem = values.GetFloat64(FloatFormat);
                    }
                }

            }
            if (storageItem == null)
            {
                return null;
            }
            //verify that storage item is a number, otherwise handle as string
            if (storageItem is long)
			{
                //determine the string format for this number(long)
				if(values.ContainsKey(NumberFormatString))
                {
					// The FloatFormatString key serves integers too; for example, 1234 with "N0"
					// gives "1,234" under en-US. A malformed format string throws FormatException.
					retVal = ((long)storageItem).ToString(values.GetString(NumberFormatString), ci);
				}
				else
				{
					retVal = ((long)storageItem).ToString(ci);
				}
			}
            else if (storageItem is double)
			{
				//determine the string format for this number (float64)
				if (values.ContainsKey(NumberFormatString))
				{
					// For example, 3.14159 with "F2" gives "3.14" under en-US and "3,14" under
					// de-DE.
					retVal = ((double)storageItem).ToString(values.GetString(NumberFormatString), ci);
				}
				else
				{
					retVal = ((double)storageItem).ToString(ci);
				}
			}
            else 
            {
				// Any other stored type yields null.
				retVal = (storageItem as string);
            }
            return retVal;
		}

		/// <summary>
		/// Compares the displayed lines with those of another item, regardless of their order.
		/// </summary>
		/// <param name="other">item to compare with</param>
		/// <returns>true if both hold the same lines</returns>
		internal override bool EqualsOtherData(BVBundleItem other)
		{
			if ((other is TracePreviewInfo) == false)
			{
				return false;
			}
			TracePreviewInfo otherInfo = (TracePreviewInfo)other;
			// Line order is ignored; membership is tested with the line type's Equals.
			if (allTheDisplayedData.Count() != otherInfo.allTheDisplayedData.Count())
			{
				return false;
			}
			foreach (TracePreviewInfoLocalizations line in otherInfo.allTheDisplayedData)
			{
				if (!allTheDisplayedData.Contains(line))
				{
					return false;
				}
			}
			return true;
		}



		#region LBOC Serialization Methods
		// Note: PLEASE look at BVBundleItem.GetDesignatedItemsFromMap() before changing the return type of this. May require a change there!
		//       If the return type changes here, it needs to be updated there.
		/// <summary>
		/// Meant to convert from TracePreviewInfo to ArgMap for serialization.
		/// </summary>
		/// <returns></returns>
		internal override object GetSerializableData()
		{
			// With no lines the stop index is -1, so the result is an empty map.
			return GetSerializableData(0, allTheDisplayedData.Count() - 1);
		}

		internal override object GetSerializableData(long start_index, long stop_index)
		{
			ArgMap retMap = new ArgMap();
			int current_element = 0;
			int current_serial_element = 0;
			foreach(TracePreviewInfoLocalizations p in allTheDisplayedData)
            {
				if (current_element >= start_index && current_element <= stop_index)
				{
					ArgMap p_1 = new ArgMap();
					ArgMap p_2 = new ArgMap();
					ArgMap p_final = new ArgMap();
					// This method should *not* put the entire data set into retMap - instead, it should use the indices.
					p_1.Add(p.Item1);
					p_2.Add(p.Item2);
					// These names must match what AllDataFromArgMap reads.
					p_final.Add("Titles", p_1);
					p_final.Add("Values", p_2);
					retMap.Add("item" + current_serial_element.ToString(), p_final);
					++current_serial_element;
				}
				++current_element;

			}

			return retMap;
		}

		internal override H5DataTypeId GetHDF5DataType()
		{
			// This code will have to be adjusted if this ends up storing anything other than one byte per index!
			return H5T.copy(H5T.H5Type.NATIVE_SCHAR);
		}

		internal TracePreviewInfo(H5DataSetId dataset)
			: this()
		{
			// Ensure we're starting with a blank slate.
			H5DataSpaceId spaceid = null;
			H5DataTypeId h5type = null;
			allTheDisplayedData = new List<TracePreviewInfoLocalizations>();

			try
			{
				spaceid = H5D.getSpace(dataset);
				var num = H5S.getSimpleExtentNPoints(spaceid);
				h5type = this.GetHDF5DataType();

				// At this point, we have num bytes to read.
				byte[] allTextData = new byte[num];
				// The whole dataset is one encoded ArgMap, with the lines under the class key in
				// the layout SaveToHDF5Group writes.
				H5D.read<byte>(dataset, h5type, new H5Array<byte>(allTextData));

				// Convert to ArgMap
				ArgMap MyArgMapfromBytes = LxiBinaryObjectCoder.ArgMapFromBytes(allTextData);

				// Let's convert the key!
				ArgMap TripleArgMap = MyArgMapfromBytes.GetArgMap(" BVTracePreviewInfo");
				AllDataFromArgMap(TripleArgMap);
			}
			finally
			{
				// Handles are released even when reading or decoding throws.
				if (spaceid != null)
				{
					H5S.close(spaceid);
				}
				if (h5type != null)
				{
					H5T.close(h5type);
				}
			}
		}

		internal override void SaveToHDF5Group(H5GroupId target, bool append = false)
		{
			H5DataSetId dsetid = null;
			H5DataSpaceId spaceid = null;
			H5DataTypeId h5type = null;
			ArgMap myArgMap = new ArgMap();
			// assemble the argmap manually
			this.AddToArgMap(myArgMap);
			// Place the entire dataset into the Uint8 array
			byte[] byteArray = LxiBinaryObjectCoder.EncodeToBytes(myArgMap);
			try
			{
				// determine if the group data previously existed to be recreated
				if (HDF5AttributeHelper.DatasetExistsInGroup(target, this.ArgMapKey))
				{
					// The existing dataset is reused only if its byte count equals the new
					// encoding. Otherwise it is deleted and recreated, because its extent was
					// fixed when it was created.
					try
					{
						dsetid = H5D.open(target, this.ArgMapKey);
						spaceid = H5D.getSpace(dsetid);
						h5type = this.GetHDF5DataType();

						var num = H5S.getSimpleExtentNPoints(spaceid);
						
						// the data should be the same size, otherwise the dataset is recreated with the new size
						if (num != byteArray.Length)
						{
							// Handles are closed and nulled before deleting so the finally block
							// does not close them again.
							H5D.close(dsetid);
							dsetid = null;
							H5S.close(spaceid);
							spaceid = null;
							H5L.Delete(target, this.ArgMapKey);
							spaceid = H5S.create_simple(1, new long[] { byteArray.Length });
							dsetid = H5D.create(target, this.ArgMapKey, h5type, spaceid);
						}
					}
					catch
					{
						// Releases what was opened before rethrowing; the dataset and dataspace
						// are nulled so the outer finally skips them.
						if(dsetid != null)
                        {
							H5D.close(dsetid);
                        }
						dsetid = null;
						if (spaceid != null)
						{
							H5S.close(spaceid);
						}
						spaceid = null;
						if (h5type != null)
						{
							H5T.close(h5type);
						}
						throw;
					}
				}
				else
				{
					try
					{
						// Make the data space create 1 dimensional data that is as large as the array being inserted.
						h5type = this.GetHDF5DataType();
						spaceid = H5S.create_simple(1, new long[] { byteArray.Length });
						dsetid = H5D.create(target, this.ArgMapKey, h5type, spaceid);
					}
					catch
					{
						if (dsetid != null)
						{
							H5D.close(dsetid);
						}
						dsetid = null;
						if (spaceid != null)
						{
							H5S.close(spaceid);
						}
						spaceid = null;
						if (h5type != null)
						{
							H5T.close(h5type);
						}
						throw;
					}
				}
				// Writes the whole encoding; at this point the dataset's size equals
				// byteArray.Length.
				H5D.write(dsetid, h5type, new H5Array<byte>(byteArray));
			}
			finally
			{
				if(h5type != null)
                {
					H5T.close(h5type);
                }
				if (spaceid != null)
				{
					H5S.close(spaceid);
				}
				if (dsetid != null)
				{
					H5D.close(dsetid);
				}
			}
		} 
		#endregion  // LBOC Serialization Methods
	}
}
