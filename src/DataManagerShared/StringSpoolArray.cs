/*
 * Keeps a string array in a disk-backed store placed in a fresh mmf-<guid>.bin file, so the data
 * counts as already spooled to disk and memory-pressure events need no action. Length is whatever
 * the store reports as its actual entry length, and appends write just past it. Bulk copies,
 * appends and HDF5 transfers take a per-instance lock, while the indexer and length reads do not.
 * Saving to HDF5 marshals each string into unmanaged ANSI memory, writes the pointer array, then
 * frees it; reading does the reverse and rebuilds the store at the stored size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using HDF5DotNet;
using Keysight.BenchVue.Common.MMF;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Note that most methods are not thread-safe.
    /// </summary>
    internal class StringSpoolArray : SpoolableArrayBase<string>
    {
        private const long _defaultStringArrayEntries = 10L;
        /// <summary>
        /// Lock for bulk operations; when copying between two arrays this instance's lock is taken
        /// first, then the other's.
        /// </summary>
        private volatile object _disk_read_lock_object = new object();

        private IDiskBasedReadonlyStringArray _stringArray; // the MMF implementation has address contiguous strings


        /// <summary>
        /// Each instance gets its own backing file in the directory CreateDirectory supplies; size
        /// is the entry count handed to the store.
        /// </summary>
        public StringSpoolArray(long size = _defaultStringArrayEntries)
        {
            string dirName;
            CreateDirectory(out dirName);

            dirName = Path.Combine(dirName, @"mmf-" + Guid.NewGuid() + @".bin");

            _stringArray = new DiskBasedReadonlyStringArray(size, dirName);
        }

        /// <summary>
        /// Disposes the current store before creating a new file-backed one of the given size;
        /// earlier contents are not carried over.
        /// </summary>
        private void ReInit(long numElements)
        {
            _stringArray.Dispose();

            string dirName;
            CreateDirectory(out dirName);

            dirName = Path.Combine(dirName, @"mmf-" + Guid.NewGuid() + @".bin");

            _stringArray = new DiskBasedReadonlyStringArray(numElements, dirName);
        }

        /// <summary>
        /// Starts from the default 10-entry store and writes each input string at its own index
        /// under the lock.
        /// </summary>
        public StringSpoolArray(string[] data, long minItems) : this(_defaultStringArrayEntries)
        {
            lock (_disk_read_lock_object)
            {
                long i, max = (long)data.Length;
                for (i = 0; i < max; ++i)
                {
                    _stringArray[i] = data[i]; 
                }
            }
        }

        public override long NumElements
        {
            get
            {
                // NumElements and LongLength both report the store's actual entry length.
                return _stringArray.ActualEntryLength;
            }
        }

        public override long LongLength
        {
            get
            {
                return _stringArray.ActualEntryLength;
            }
        }

        public override void DumpStatistics()
        {
            //no-op
        }

        /// <summary>
        /// Releases any resources used by this object.
        /// </summary>
        public override void Dispose()
        {
            _stringArray.Dispose();
        }

        /// <summary>
        /// Supports iteration over the array.
        /// </summary>
        /// <returns></returns>
        public override IEnumerator<string> GetEnumerator()
        {
            // Each enumerator reads through this array's indexer rather than a copy.
            return new StringArrayEnumerator(this);
        }


        /// <summary>
        /// Snapshots NumElements at creation; MoveNext, Reset and Current throw
        /// InvalidOperationException once the array's length differs, so appending during a foreach
        /// fails on the next step.
        /// </summary>
        public sealed class StringArrayEnumerator : IEnumerator<string>
        {
            private long _index;
            private long _numElements;
            private StringSpoolArray _theOriginalObject;
            public StringArrayEnumerator(StringSpoolArray target)
            {
                _index = -1;
                _theOriginalObject = target;
                _numElements = target.NumElements;
            }

            public void Dispose()
            {
                //nothing
            }
            public void Dispose(bool disposing)
            {
                //nothing
            }

            public bool MoveNext()
            {
                if (_numElements != _theOriginalObject.NumElements)
                    throw new InvalidOperationException();

                ++_index;
                // Index starts at -1, so the first call moves to 0; with 3 elements the calls
                // return true, true, true, then false.
                return _index < _numElements;
            }

            public void Reset()
            {
                if (_numElements != _theOriginalObject.NumElements)
                    throw new InvalidOperationException();
                _index = -1;
            }

            public string Current
            {
                get
                {
                    if (_numElements != _theOriginalObject.NumElements)
                        throw new InvalidOperationException();

                    return _theOriginalObject[_index];
                }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }
        }


        /// <summary>
        /// Access to data. 
        /// </summary>
        public override string this[long n]
        {
            get
            {
                return _stringArray[n];
            }

            set
            {
                _stringArray[n] = value;
            }
        }


        public override void Append(ISpoolableDataArray<string> other1)
        {
            // An empty source returns before the cast; otherwise other must be a StringSpoolArray
            // or the cast throws InvalidCastException.
            if (other1.NumElements == 0)
                return;
            StringSpoolArray other = (StringSpoolArray)other1;
            lock (_disk_read_lock_object)
            {
                lock (other._disk_read_lock_object)
                {
                    // The base offset is read once: with 4 entries here and 3 in other, the
                    // strings go to indices 4, 5 and 6.
                    long selfLength = _stringArray.ActualEntryLength;
                    long otherLength = other.NumElements;

                    for (int i = 0; i < otherLength; ++i)
                    {
                        _stringArray[selfLength + i] = other[i];
                    }
                }
            }
        }

        public override void Append(string[] data)
        {
            lock (_disk_read_lock_object)
            {
                int i=0;
                // Each string goes to the next index after the current length, in array order.
                long selfLength = _stringArray.ActualEntryLength;
                foreach (string d1 in data)
                {
                    _stringArray[selfLength + i] = d1;
                    ++i;
                }
            }
        }

        /// <summary>
        /// Reports true for any count, since the data lives in the disk-backed store.
        /// </summary>
        public override bool CanAcceptDataWithoutMemoryThrashing(long numElementsToAccept)
        {
            return true;
        }


        /// <summary>
        /// Returns a copy of the data between the two indices, inclusive.
        /// </summary>
        /// <param name="nStartIndex"></param>
        /// <param name="nEndIndex"></param>
        /// <returns></returns>
        public override string[] GetDataAt(long nStartIndex, long nEndIndex)
        {
            // Bounds are inclusive: start 2 and end 4 give a 3-element array holding entries 2, 3
            // and 4.
            string[] result = new string[nEndIndex - nStartIndex + 1];
            lock (_disk_read_lock_object)
            {
                int outputIndex = 0;
                for (long i = nStartIndex; i <= nEndIndex; ++i)
                {
                    result[outputIndex] = _stringArray[i];
                    ++outputIndex;
                }
            }
            return result;
        }


        /// <summary>
        /// The only case for this is if we are asked to move to disk, otherwise there is nothing to do, 
        /// since we will need all the data.
        /// Return true if this type has implemented spooling. 
        /// </summary>
        /// <returns></returns>
        public override bool RespondToMemoryEvent()
        {
            // Returns true because the contents already sit in the backing file, leaving nothing
            // to move.
            return true;
        }

        /// <summary>
        /// The defrag, memory-release and statistics hooks do nothing for this type.
        /// </summary>
        public override void RespondToDefragEvent()
        {
            //no-op
        }
        public override void RespondToMemoryReleaseEvent()
        {
            //no-op
        }
        public override void RespondToShutdownEvent()
        {
            // Shutdown releases the backing store through Dispose.
            Dispose();
        }
        public override long GetMemoryBufferSize()
        {
            // A fixed value, independent of how many strings are held.
            return 1000;
        }

        /// <summary>
        /// We are accessing this sequentially, so in this case it is ok for us to get everything back on the array.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        public override ISpoolableDataArray<string> GetRange(long start, long stop)
        {
            // Creates a separate file-backed array sized to the inclusive range and copies entries
            // start..stop into it from index 0.
            StringSpoolArray result = new StringSpoolArray(stop-start+1);
            lock (_disk_read_lock_object)
            {
                long outputIndex = 0;
                for (long i = start; i <= stop; ++i)
                {
                    result[outputIndex] = _stringArray[i];
                    ++outputIndex;
                }
            }
            return result;
        }

        public override void SaveToHDF5Dataset(H5DataSetId target, H5DataTypeId type, long num_points_to_write = -1)
        {
            lock (_disk_read_lock_object)
            {


                // One unmanaged ANSI copy per string; HDF5 reads the pointer array as
                // variable-length strings, so each pointer must stay valid until write returns.
                IntPtr[] toSaveBytes = new IntPtr[NumElements];
                for (long i = 0; i < NumElements; ++i)
                {
                    string theString = _stringArray[i];
                    toSaveBytes[i] = Marshal.StringToHGlobalAnsi(theString);
                }

                H5Array<IntPtr> wd = new H5Array<IntPtr>(toSaveBytes);
                H5D.write<IntPtr>(target, type, wd);

                // Frees every buffer after the write; zeroing each slot keeps a second pass from
                // freeing it again.
                for (long i = 0; i < NumElements; ++i)
                {
                    if (toSaveBytes[i] != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(toSaveBytes[i]);
                        toSaveBytes[i] = IntPtr.Zero;
                    }
                }
                toSaveBytes = null;
            }
        }

        public override void ReadFromHDF5Dataset(H5DataSetId dataset)
        {
            H5DataSpaceId dataset_space = null;
            H5DataTypeId dataset_type = null;
            try
            {
                dataset_space = H5D.getSpace(dataset);
                dataset_type = H5D.getType(dataset);
                // The number of points in the dataset's dataspace decides the new store size.
                long actualStorageSize = H5S.getSimpleExtentNPoints(dataset_space);

                IntPtr[] result = new IntPtr[actualStorageSize];
                H5Array<IntPtr> wd = new H5Array<IntPtr>(result);
                // The read happens before ReInit, so if it throws the current contents are kept.
                H5D.read(dataset, dataset_type, wd);

                // based on the actual length, we need to update the MMF file:
                ReInit(actualStorageSize);
                for (long i = 0; i < actualStorageSize; ++i)
                {
                    // Converts each returned pointer back into a managed string; they fill the new
                    // store from index 0.
                    string theString = Marshal.PtrToStringAnsi(result[i]);
                    _stringArray[i] = theString;
                }
            }
            finally
            {
                // Dataspace and type handles are closed whether or not the read succeeds.
                if (dataset_space != null)
                {
                    H5S.close(dataset_space);
                }
                if (dataset_type != null)
                {
                    H5T.close(dataset_type);
                }
            }
        }

        internal H5DataTypeId GetHDF5DataType()
        {
            // Size -1 asks HDF5 for a variable-length string type, matching the pointer arrays
            // used above; the caller closes the returned id.
            H5DataTypeId ret = H5T.create(H5T.CreateClass.STRING, -1);
            return ret;
        }

        public override void AppendToHDF5Dataset(H5DataSetId dataset, bool resave_completely, long num_points_to_save = -1)
        {
            lock (_disk_read_lock_object)
            {

                H5DataSpaceId actualDataSpace = null;
                H5DataSpaceId memoryDataSpace = null;
                H5PropertyListId write_plist = null;
                H5DataTypeId dataset_type = null;

                try
                {
                    // If the dataspace cannot be obtained, for example because the dataset is
                    // already closed, the method returns without writing.
                    actualDataSpace = H5D.getSpace(dataset);
                }
                catch
                {
                    // it is possible that the dataset is "closed", i.e. does not point to a valid dataset:
                    if (actualDataSpace != null)
                    {
                        H5S.close(actualDataSpace);
                        actualDataSpace = null;
                    }
                    return;
                }

                // where does the stored data stop?
                long numToWrite = 0;
                long actualStorageSize = 0;

                try
                {
                    // A full resave leaves actualStorageSize at 0, so every element is written
                    // from offset 0.
                    if (resave_completely)
                    {
                        // write all:
                        numToWrite = NumElements;
                    }
                    else
                    {
                        // just write the incremental pieces needed:
                        actualStorageSize = H5S.getSimpleExtentNPoints(actualDataSpace);
                        // Only the tail not yet stored is written: 5 stored and 8 held gives 3 to
                        // write; 0 or fewer returns, and the finally block still closes the
                        // dataspace.
                        numToWrite = NumElements - actualStorageSize;
                        if (numToWrite <= 0)
                            return;
                    }

                    write_plist = new H5PropertyListId(H5P.Template.DEFAULT);
                    memoryDataSpace = H5S.create_simple(1, new[] { numToWrite });
                    dataset_type = GetHDF5DataType();

                    // Grows the dataset to the full element count before selecting, so the
                    // hyperslab fits inside it.
                    H5D.setExtent(dataset, new[] { NumElements });

                    // select file dataspace
                    H5S.close(actualDataSpace);
                    // The dataspace is reopened because the one obtained earlier describes the old
                    // extent; in the example it then selects 3 points starting at 5.
                    actualDataSpace = H5D.getSpace(dataset);
                    H5S.selectHyperslab(actualDataSpace, H5S.SelectOperator.SET, new[] { actualStorageSize }, new[] { numToWrite });

                    // create write buffer
                    IntPtr[] toSaveBytes = new IntPtr[numToWrite];
                    for (long i = 0; i < numToWrite; ++i)
                    {
                        // Buffer entry i holds store entry actualStorageSize + i, that is 5, 6 and
                        // 7 in the example.
                        string theString = _stringArray[i + actualStorageSize];
                        toSaveBytes[i] = Marshal.StringToHGlobalAnsi(theString);
                    }

                    H5Array<IntPtr> wd = new H5Array<IntPtr>(toSaveBytes);
                    H5D.write<IntPtr>(dataset, dataset_type, memoryDataSpace, actualDataSpace, write_plist, wd);

                    for (long i = 0; i < numToWrite; ++i)
                    {
                        if (toSaveBytes[i] != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(toSaveBytes[i]);
                            toSaveBytes[i] = IntPtr.Zero;
                        }
                    }
                    toSaveBytes = null;
                    return;
                }
                finally
                {
                    // Also runs on the early returns, closing only the handles that were opened.
                    if (actualDataSpace != null)
                    {
                        H5S.close(actualDataSpace);
                    }
                    if (memoryDataSpace != null)
                    {
                        H5S.close(memoryDataSpace);
                    }
                    if (write_plist != null)
                    {
                        H5P.close(write_plist);
                    }
                    if (dataset_type != null)
                    {
                        H5T.close(dataset_type);
                    }
                }
            }
        }

        public override void CopyDataFrom(ISpoolableDataArray<string> other1)
        {
            // Copies onto indices 0..n-1 of this store; entries at n and above are not written by
            // this loop.
            StringSpoolArray other = (StringSpoolArray)other1;
            lock (_disk_read_lock_object)
            {
                lock (other._disk_read_lock_object)
                {
                    long length = other.NumElements;

                    for (int i = 0; i < length; ++i)
                    {
                        _stringArray[i] = other[i];
                    }
                }
            }
        }


        public override bool AllDataHasBeenSpooledToDisk
        {
            get
            {
                // Always true, since the data lives only in the backing file.
                return true;
            }
        }

        public override ISpoolableDataArray<string> Clone
        {
            get
            {
                // The clone gets its own file, and entries are copied one by one under this
                // instance's lock.
                StringSpoolArray result = new StringSpoolArray(_stringArray.ActualEntryLength);
                lock (_disk_read_lock_object)
                {
                    long numToAdd = _stringArray.ActualEntryLength;
                    for (long i = 0; i < numToAdd; ++i)
                    {
                        result[i] = _stringArray[i];
                    }
                }
                return result;
            }
        }

        public override string[] ToCustomArray
        {
            get
            {
                // Copies every entry from the store into a new managed array.
                long numElems = _stringArray.ActualEntryLength;
                string[] result = new string[numElems];
                lock (_disk_read_lock_object)
                {
                    for (long i = 0; i < numElems; ++i)
                    {
                        result[i] = _stringArray[i];
                    }
                }
                return result;
            }
        }
    }
}
