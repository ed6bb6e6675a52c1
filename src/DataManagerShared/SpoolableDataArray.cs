/*
 * Keeps a growable array of T in a managed buffer until its element count passes a per-type
 * threshold derived from SpoolableDataArray.MaxBytesToKeepInMemory, then writes the contents to a
 * temporary file and keeps only a window of that file in memory. Reads and writes go through that
 * window: MakeSureDataItemIsInMemory flushes a changed window and reloads it at the requested
 * index, and cached first and last values answer the two end indexes without file I/O. Append,
 * CopyDataFrom and GetRange combine arrays whichever side is in memory or spooled, and the HDF5
 * methods move data in window-sized chunks. The RespondTo* overrides let memory events halve,
 * release or rebuild the buffer, and a released buffer comes back on demand through the theData
 * property. Most operations hold the array's _disk_read_lock_object, and those that touch two
 * arrays lock both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Diagnostics;
using System.Threading;

// ReSharper disable InconsistentNaming

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// An array is in one of three states: in memory (not spooled, the buffer holds everything from
    /// index 0 and the window offset is 0), spooled (the temp file holds every element at index
    /// times element size and the buffer is a window starting at _data_in_memory_offset), or
    /// released (_theData is null and is rebuilt from the file on the next access through theData).
    /// </summary>
    public sealed class SpoolableDataArray<T> : SpoolableArrayBase<T>
    {
        /// <summary>
        /// The single lock for the buffer, element count, window offset, change flag and temp file
        /// handle; Dispose returns at once if it is null.
        /// </summary>
        private volatile object _disk_read_lock_object = new object();

        /// <summary>
        /// Picks the byte size of one element, which scales every file position (index times size)
        /// and every byte count given to the file calls; built-in numeric types use fixed sizes,
        /// other serializable types use their marshalled size, and anything else counts as one
        /// pointer.
        /// </summary>
        private SpoolableDataArray()
        {
            Type t = typeof (T);

            if (t == typeof(sbyte)) { _sizeOfOneElement = sizeof(sbyte); }
            else if (t == typeof(byte)) { _sizeOfOneElement = 1; }
            else if (t == typeof(Int16)) { _sizeOfOneElement = 2; }
            else if (t == typeof(ushort)) { _sizeOfOneElement = 2; }
            else if (t == typeof(Int32)) { _sizeOfOneElement = 4; }
            else if (t == typeof(uint)) { _sizeOfOneElement = 4; }
            else if (t == typeof(Int64)) { _sizeOfOneElement = 8; }
            else if (t == typeof(ulong)) { _sizeOfOneElement = 8; }
            else if (t == typeof(char)) { _sizeOfOneElement = 2; }
            else if (t == typeof(float)) { _sizeOfOneElement = 4; }
            else if (t == typeof(double)) { _sizeOfOneElement = 8; }
            else if (t == typeof(decimal)) { _sizeOfOneElement = 16; }
            else if (t == typeof(bool)) { _sizeOfOneElement = 1; }
            else if (typeof(T).IsSerializable)
            {
                _sizeOfOneElement = Marshal.SizeOf(typeof(T));
            }
            else { _sizeOfOneElement = IntPtr.Size; }

            // Threshold in elements, not bytes: with the default 8,388,608 bytes a double array
            // spools above 1,048,576 elements and a bool array above 8,388,608.
            _minDataSizeForSpooling = SpoolableDataArray.MaxBytesToKeepInMemory/_sizeOfOneElement;

            // Held through a WeakReference so the shared list can reach this array for memory
            // events without keeping it from being collected.
            SpoolableDataArray.AddObjectToActiveList(new WeakReference(this));
        }

        /// <summary>
        /// When minItems does not exceed data.Length it is zeroed, and the buffer is then the
        /// caller's array itself rather than a copy.
        /// </summary>
        public SpoolableDataArray(T[] data, long minItems = 0)
            : this()
        {
            if (minItems < data.Length)
            {
                minItems = 0;
            }

            lock(_disk_read_lock_object)
            {
                // A larger minItems reserves spare room: data of 10 elements with minItems 1000
                // gives a 1000-slot buffer holding the 10 values and a count of 10.
                if (minItems == 0)
                {
                    _theData = data;
                }
                else
                {
                    try
                    {
                        _theData = new T[minItems];

                        Array.Copy(data, _theData, data.Length);
                    }
                    catch
                    {
                        // If the larger buffer cannot be made for any reason, the caller's array
                        // is shared instead, so construction still succeeds without the spare
                        // room.
                        _theData = data;
                    }
                }
                _numElements = data.Length;
                _data_in_memory_has_been_changed = true;

                // An empty input leaves the cached end values at their defaults.
                if (data.Length > 0)
                {
                    _first_value = data[0];
                    _last_value = data[data.Length-1];
                }
                // Input longer than the threshold is written to a temp file straight away and the
                // buffer is cut back to threshold size.
                SpoolToDiskIfNecessary();
            }
        }

        /// <summary>
        /// Builds a one-element array; minItems reserves spare slots, and if that allocation throws
        /// (for example on a negative size) a one-slot buffer is used.
        /// </summary>
        public SpoolableDataArray(T data, long minItems = 0)
            : this()
        {
            lock(_disk_read_lock_object)
            {
                if (minItems == 0)
                {
                    _theData = new []{ data };
                }
                else
                {
                    try
                    {
                        _theData = new T[minItems];
                        _theData[0] = data;
                    }
                    catch
                    {
                        _theData = new [] { data };
                    }
                }
                _numElements = 1;
                _data_in_memory_has_been_changed = true;
                _last_value = _first_value = data;
            }
        }

        /// <summary>
        /// Buffer size is capped at the threshold by AllocateMemoryBuffer, and a request above it
        /// opens the temp file and starts out spooled with no elements; for doubles, a request for
        /// 3,000,000 gives a 1,048,576-slot window over an empty file.
        /// </summary>
        public SpoolableDataArray(AllocLengthDataType n)
            : this()
        {
            lock(_disk_read_lock_object)
            {
                try
                {
                    AllocateMemoryBuffer(n.Value);
                    if (n.Value > _minDataSizeForSpooling)
                    {
                        OpenTempFile(ref _winFileIO);
                        _data_has_been_scrolled_to_file = true;
                    }
                }
                catch
                {
                    throw;
                }

                _numElements = 0;
            }
        }

        /// <summary>
        /// The argument is cast to SpoolableDataArray&lt;T&gt;, so another implementation of the
        /// interface raises InvalidCastException. The new buffer takes the length of the other's
        /// buffer, capped at this threshold, and reading other.theData restores the other's buffer
        /// if it had been released.
        /// </summary>
        public SpoolableDataArray(ISpoolableDataArray<T> other1)
            :this()
        {
            lock(_disk_read_lock_object)
            {
                SpoolableDataArray<T> other = (SpoolableDataArray<T>) other1;
                AllocateMemoryBuffer(other.theData.Length);

                // The copy takes the smaller of the two thresholds, so a threshold that the source
                // lowered after a failed allocation carries over.
                if (_minDataSizeForSpooling > other._minDataSizeForSpooling)
                {
                    _minDataSizeForSpooling = other._minDataSizeForSpooling;
                }
                CopyDataFrom(other);
            }
        }

        /// <summary>
        /// Returns an independent copy with its own buffer and, when the source is spooled, its own
        /// temp file.
        /// </summary>
        public override ISpoolableDataArray<T> Clone
        {
            get { return new SpoolableDataArray<T>(this); }
        }

        /// <summary>
        /// Goes through the explicit conversion, which copies every element into a new array and so
        /// needs memory for the whole content.
        /// </summary>
        public override T[] ToCustomArray
        {
            get { return (T[])this; }
        }

        /// <summary>
        /// The runtime's memory gate; a runtime that has none (Mono throws NotImplementedException)
        /// lets the operation go ahead unchecked.
        /// </summary>
        private sealed class MemoryFailPoint : IDisposable
        {
            private readonly System.Runtime.MemoryFailPoint _gate;

            /// <summary>
            /// Only NotImplementedException is swallowed; an InsufficientMemoryException from the
            /// gate reaches the callers, which catch it with OutOfMemoryException and then shrink
            /// or spool.
            /// </summary>
            public MemoryFailPoint(int sizeInMegabytes)
            {
                try { _gate = new System.Runtime.MemoryFailPoint(sizeInMegabytes); }
                catch (NotImplementedException) { }
            }

            public void Dispose() { _gate?.Dispose(); }
        }

        /// <summary>
        /// Takes a snapshot of the element count, and every step compares it with the live count,
        /// throwing InvalidOperationException if they differ; value changes that keep the count the
        /// same are not detected. Current reads through the indexer, so a spooled array reloads its
        /// window only when the index leaves it.
        /// </summary>
        public sealed class SpoolableArrayEnumerator : IEnumerator<T>
        {
            public SpoolableArrayEnumerator(SpoolableDataArray<T> target)
            {
                _index = -1;
                _theOriginalObject = target;
                _numElements = target._numElements;
            }

            /// <summary>
            /// Holds no resources of its own, so both Dispose overloads do nothing.
            /// </summary>
            public void Dispose()
            {
            }

            public void Dispose(bool disposing)
            {
            }

            public bool MoveNext()
            {
                // check to make sure that the object has not been modified...
                if (_numElements != _theOriginalObject.NumElements)
                {
                    throw  new InvalidOperationException();
                }

                _index += 1;
                // With 3 elements MoveNext returns true for indexes 0, 1 and 2 and false once the
                // index reaches 3.
                return _index < _numElements;
            }

            public void Reset()
            {
                // check to make sure that the object has not been modified...
                if (_numElements != _theOriginalObject._numElements)
                {
                    throw new InvalidOperationException();
                }

                _index = -1;
            }

            public T Current
            {
                get
                {
                    // check to make sure that the object has not been modified...
                    if (_numElements != _theOriginalObject._numElements)
                    {
                        throw new InvalidOperationException();
                    }

                    return _theOriginalObject[_index];
                }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            private long _index;
            private long _numElements;
            private SpoolableDataArray<T> _theOriginalObject;

        }

        /// <summary>
        /// Wrapping n in AllocLengthDataType picks the capacity constructor instead of the
        /// single-value one, which would treat n as an element when T is long.
        /// </summary>
        public static SpoolableDataArray<T> CreateWithCapacity(long n)
        {
            return new SpoolableDataArray<T>(new AllocLengthDataType(n));
        }

        public override IEnumerator<T> GetEnumerator()
        {
            return new SpoolableArrayEnumerator(this);
        }

        /// <summary>
        /// The getter rebuilds a released buffer before returning it, so code that must not trigger
        /// a file read uses the _theData field directly; the setter only stores the reference.
        /// </summary>
        private T[] theData
        {
            get
            {
                if ((_theData == null) && (!_disposed))
                {
                    RestoreMemoryBuffer();
                }
                return _theData;
            }
            set { _theData = value; }
        }

        public override long NumElements
        {
            // Interlocked.Read reads the 64-bit count as one unit even in a 32-bit process, where
            // another thread's update under the lock could otherwise be seen half-written.
            get { return Interlocked.Read(ref _numElements); }
        }

        public override long LongLength
        {
            get { return Interlocked.Read(ref _numElements); }
        }

        private int SizeOfOneElement
        {
            get { return _sizeOfOneElement; }
        }

        /// <summary>
        /// Measures the allocated buffer, not the element count: a 1,048,576-slot double buffer
        /// reports 8,388,608 bytes whatever its count, and a released or disposed array reports 0.
        /// </summary>
        public long SizeOfMemoryBufferInBytes
        {
            get
            {
                lock (_disk_read_lock_object)
                {
                    if (_theData == null || _disposed)
                    {
                        return 0;
                    }
                    return _theData.Length * (long)_sizeOfOneElement;
                }
            }
        }

        /// <summary>
        /// Element count above which the array spools, and the buffer size it shrinks to after
        /// spooling; failed allocations, ResizeInternalMemoryCacheTo and CutMemoryInHalf lower or
        /// reset it.
        /// </summary>
        private int _minDataSizeForSpooling;
        /// <summary>
        /// The whole content when not spooled, a window of the file when spooled, and null when
        /// released or disposed.
        /// </summary>
        private T[] _theData;
        /// <summary>
        /// Logical length; it can be below the buffer length (spare slots) or far above it
        /// (spooled).
        /// </summary>
        private long _numElements;
        /// <summary>
        /// Handle to the temp file, opened by OpenTempFile and closed by CloseTempFile.
        /// </summary>
        private NativeMethods _winFileIO;
        /// <summary>
        /// Distinct per instance, starting at 1, and shown only in DumpStatistics output.
        /// </summary>
        private readonly long _uniqueSpoolableDataObjectIdentifier = Interlocked.Increment(ref SpoolableDataArray._last_object_identifier);
        private int _sizeOfOneElement;
        /// <summary>
        /// Index of the element held in buffer slot 0; element n sits at slot n minus this value.
        /// </summary>
        private long _data_in_memory_offset;
        /// <summary>
        /// Set when the window holds writes that the file lacks; each window reload and each
        /// release writes the window back first when it is set.
        /// </summary>
        private bool _data_in_memory_has_been_changed;
        private bool _disposed;
        /// <summary>
        /// Copies of the elements at index 0 and at count minus 1, kept up to date by every write
        /// path so the indexer can return them without restoring or reloading.
        /// </summary>
        private T _first_value;
        private T _last_value;

        ~SpoolableDataArray()
        {
            Dispose(false);
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so the finalizer and Dispose do the same work, and
        /// the _disposed check makes it run once; assigning null through the setter does not
        /// trigger a restore.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disk_read_lock_object == null) return;

            lock (_disk_read_lock_object)
            {
                if (!_disposed)
                {
                    theData = null;
                    CloseTempFile( ref _winFileIO);
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive: start 10 and stop 19 give a new array of 10 elements with its
        /// own buffer and, if large, its own temp file.
        /// </summary>
        public override ISpoolableDataArray<T> GetRange(long start, long stop)
        {
            ISpoolableDataArray<T> ret = null;
            long numElements = stop - start + 1;

            // A range above the threshold creates a spooled target with a threshold-sized window,
            // so the fast path below fails its length test and the block copy runs.
            SpoolableDataArray<T> temp = CreateWithCapacity(numElements);
            lock(_disk_read_lock_object)
            {
                lock(temp._disk_read_lock_object)
                {
                    if (_theData == null)
                    {
                        RestoreMemoryBuffer();
                    }
                    // When spooled this loads the window at start; when not spooled it grows the
                    // buffer if stop lies past its end.
                    MakeSureDataItemIsInMemory(start, stop);

                    // Both buffers can hold the whole range, so one copy from slot start minus
                    // offset fills the target.
                    if (_theData.Length >= numElements && temp._theData.Length >= numElements)
                    {
                        // everybody is in memory, so we can easily do this.
                        Array.Copy(_theData, start - _data_in_memory_offset, temp._theData, 0, numElements);
                        temp._numElements = numElements;
                        temp._first_value = temp._theData[0];
                        temp._last_value = temp._theData[numElements - 1];
                    }
                    else
                    {
                        // Only OutOfMemoryException switches to per-element copying through the
                        // indexers; an InsufficientMemoryException from the gate leaves the
                        // method.
                        MemoryFailPoint mfp = null;
                        try
                        {
                            // Blocks are at most 65,536 elements, 512 KiB for doubles, and never
                            // larger than the source window.
                            long block_size = _theData.Length;

                            if (block_size > 64 * 1024)
                            {
                                block_size = 64 * 1024;
                            }

                            // The gate asks for one megabyte plus the whole megabytes of a block:
                            // 65,536 doubles are 524,288 bytes, which shifts to 0, so the gate is
                            // 1 MB.
                            mfp = new MemoryFailPoint(1 + ((int)((block_size * (long)_sizeOfOneElement) >> 20)));
                            var data_to_move = new T[block_size];

                            long items_to_move = numElements;
                            long index = 0;
                            while (items_to_move > 0)
                            {
                                long items = block_size;
                                if (items > items_to_move)
                                {
                                    items = items_to_move;
                                    // The final block shrinks the transfer array so Append adds
                                    // exactly the remainder: 150,000 items go as 65,536, 65,536
                                    // and 18,928.
                                    Array.Resize(ref data_to_move, (int)items);
                                }
                                // Reloads the source window at the first element of the block, so
                                // the copy below reads from slot start plus index minus offset.
                                MakeSureDataItemIsInMemory(start + index, start + index + items);

                                Array.Copy(_theData, start + index - _data_in_memory_offset, data_to_move, 0, items);
                                // Append(T[]) writes the block to the target's file when it is
                                // spooled, or to its buffer when it is not.
                                temp.Append(data_to_move);

                                items_to_move -= items;
                                index += items;
                            }
                        }
                        catch (OutOfMemoryException)
                        {
                            // we can do this by doing random accesses up to numElement times, so considerably
                            // less optimal than copy, but it will allow the operation to complete
                            for (long i = 0; i < numElements; i++) { temp[i] = this[i + start]; }
                        }
                        finally
                        {
                            if (mfp != null)
                            {
                                mfp.Dispose();
                            }
                        }
                    }

                    ret = temp;
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Replaces the contents with the other array's; a spool file of this array is closed
        /// first, and in the in-memory branch the current buffer is reused when it is large enough.
        /// </summary>
        public override void CopyDataFrom(ISpoolableDataArray<T> other1)
        {
            lock(_disk_read_lock_object)
            {
                var other = (SpoolableDataArray<T>) other1;
                if (_data_has_been_scrolled_to_file)
                {
                    CloseTempFile(ref _winFileIO);
                }

                _data_has_been_scrolled_to_file = false;
                _data_in_memory_has_been_changed = false;

                lock(other._disk_read_lock_object)
                {
                    if (other._theData == null)
                    {
                        other.RestoreMemoryBuffer();
                    }

                    if (other._data_has_been_scrolled_to_file)
                    {
                        // The count is zeroed so CopyDataFromOtherSpoolFile, which writes at
                        // NumElements times element size, starts the copy at file position 0.
                        _numElements = 0;
                        _data_has_been_scrolled_to_file = true;
                        CopyDataFromOtherSpoolFile(other);
                    
                        _numElements = other.NumElements;
                        // Putting the window offset past every valid index, for example 2,000,001
                        // for 2,000,000 elements, makes the window test fail for index 0, so the
                        // next call reloads from the start of the file.
                        _data_in_memory_offset = _numElements + 1;
                        MakeSureDataItemIsInMemory(0);
                    }
                    else
                    {
                        // When this buffer is at least as long as the other's, the other's count
                        // of elements is copied across and nothing touches the disk.
                        if (theData.Length >= other.theData.Length)
                        {
                            Array.Copy(other.theData, theData, other.LongLength);
                            _numElements = other._numElements;
                        }
                        else
                        {
                            // Otherwise the other's whole content is written to a new temp file of
                            // this array, and the first buffer-length elements are kept as a
                            // window at offset 0.
                            OpenTempFile(ref _winFileIO);
                            _winFileIO.PinBuffer(other._theData);
                            try
                            {
                                _winFileIO.WriteBlocks((int) (other.NumElements*other._sizeOfOneElement), 0);
                            }
                            finally
                            {
                                _winFileIO.UnpinBuffer();
                            }
                            _data_has_been_scrolled_to_file = true;
                            _numElements = other._numElements;
                            _data_in_memory_offset = 0;
                            Array.Copy(other.theData, theData, theData.Length);
                        }
                    }
                    // Count and the cached ends come from the other array on every branch.
                    _numElements = other._numElements;
                    _first_value = other._first_value;
                    _last_value = other._last_value;
                }
            }
        }

        /// <summary>
        /// True only when the buffer is released or disposed; a spooled array that still holds a
        /// window returns false.
        /// </summary>
        public override bool AllDataHasBeenSpooledToDisk
        {
            get
            {
                return SizeOfMemoryBufferInBytes == 0;
            }
        }

        public override T this[long n]
        {
            get
            {
                lock (_disk_read_lock_object)
                {
                    // A released array answers index 0 and the last index from the cache, so
                    // reading either end costs no file I/O.
                    if (_theData == null)
                    {
                        if (n == 0) { return _first_value; }
                        if (n == _numElements - 1) { return _last_value; }
                        
                        RestoreMemoryBuffer();
                    }
                    if (!_data_has_been_scrolled_to_file)
                    {
                        return _theData[n];
                    }

                    // Spooled reads of the two ends also come from the cache before the window
                    // test.
                    if (n == 0) { return _first_value; }
                    if (n == _numElements - 1) { return _last_value; }

                    try
                    {
                        // Window slot is n minus the offset: with the offset at 2,097,152, element
                        // 2,100,000 is in slot 2,848.
                        return _theData[n - _data_in_memory_offset];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // An index at or past the count rethrows; any other index outside the
                        // window loads a window starting at n and reads slot 0 of it.
                        if (n >= _numElements)
                        {
                            throw;
                        }
                        MakeSureDataItemIsInMemory(n);
                        return theData[n - _data_in_memory_offset];
                    }
                }
            }
            set
            {
                lock (_disk_read_lock_object)
                {
                    // Not spooled: a write past the buffer end goes through
                    // MakeSureDataItemIsInMemory, which grows the buffer to n plus 1000 slots or,
                    // if growth fails, spools, which is why the retry subtracts the offset.
                    if (!_data_has_been_scrolled_to_file)
                    {
                        try
                        {
                            theData[n] = value;
                        }
                        catch(IndexOutOfRangeException)
                        {
                            MakeSureDataItemIsInMemory(n);
                            theData[n-_data_in_memory_offset] = value;
                            _data_in_memory_has_been_changed = true;
                        }
                    }
                    else
                    {
                        // Spooled: the write lands in the window, reloading it at n first if
                        // needed, and the change flag makes the next reload or flush write it to
                        // the file.
                        try
                        {
                            theData[n - _data_in_memory_offset] = value;
                        }
                        catch (IndexOutOfRangeException)
                        {
                            MakeSureDataItemIsInMemory(n);
                            theData[n - _data_in_memory_offset] = value;
                        }

                        _data_in_memory_has_been_changed = true;
                    }
                    // Writing at or past the count makes the count n plus 1: count 10 and a write
                    // at 15 give 16, and the array may then spool.
                    if (n >= _numElements)
                    {
                        _numElements = n + 1;
                        SpoolToDiskIfNecessary();
                    }
                }
                // The cached ends are updated after the lock is left.
                if (n == 0) { _first_value = value; }
                if (n == _numElements-1) { _last_value = value; }
            }
        }

        /// <summary>
        /// For a spooled array the whole file is first read into a buffer of count elements, the
        /// copy is taken, and the buffer is then cut back to the threshold with the window at 0, so
        /// memory for two full copies is needed while this runs.
        /// </summary>
        public static explicit operator T[](SpoolableDataArray<T> d)
        {
            lock(d._disk_read_lock_object)
            {
                bool temp_spooled = d._data_has_been_scrolled_to_file;
                d.GetAllDataBackInMemory();
                var ret = new T[d.NumElements];
                Array.Copy(d.theData, ret, d.NumElements);

                if (temp_spooled)
                {
                    d.ResizeInternalMemoryCacheTo(d._minDataSizeForSpooling);  
                }

                return ret;
            }
        }

        public override void Append(T [] data)
        {
            // The spooled test is read before the lock is taken.
            if (_data_has_been_scrolled_to_file)
            {
                lock (_disk_read_lock_object)
                {
                    if (_data_in_memory_has_been_changed)
                    {
                        // A changed window is written back first so the file holds every earlier
                        // write before new data goes after it.
                        WriteCurrentMemoryCacheToDisk();
                    }
                    // The file position is the end of the data: 1,000,000 doubles put the new data
                    // at byte 8,000,000.
                    _winFileIO.SetFilePointer(NumElements * SizeOfOneElement);
                    _winFileIO.PinBuffer(data);
                    try
                    {
                        _winFileIO.WriteLargeBlocks(data.Length * (long) SizeOfOneElement);
                    }
                    finally
                    {
                        _winFileIO.UnpinBuffer();
                    }

                    // change memory
                    long n = theData.Length - (_numElements - _data_in_memory_offset);
                    // n is the number of free slots after the last element in the window: buffer
                    // 1000, offset 4000 and count 4600 give n = 400, so up to 400 new values land
                    // from slot 600; if the window does not reach the end, n is not positive and
                    // only the file is updated.
                    if (n > 0)
                    {
                        long m = n;
                        if (m > data.Length) { m = data.Length; }
                        Array.Copy(data, 0, theData, theData.Length - n, m);
                        _data_in_memory_has_been_changed = true;
                    }

                    if (data.Length > 0)
                    {
                        if (_numElements == 0) { _first_value = data[0]; }
                        _last_value = data[data.Length - 1];
                    }
                    // The count grows after the cached ends are set, so the zero-count test above
                    // sees the count before the append.
                    _numElements += data.Length;
                }
            }
            else
            {
                // Not spooled: the data is wrapped in a temporary array that shares the caller's
                // array, and the array overload does the work; a data array longer than the
                // threshold is spooled by that temporary's constructor, so the spooled-source path
                // is taken. Disposing the temporary drops its reference and temp file without
                // changing the caller's array.
                SpoolableDataArray<T> temp = null;
                try
                {
                    temp = new SpoolableDataArray<T>(data);
                    Append(temp);
                }
                finally 
                {
                    if (temp != null)
                    {
                        temp.Dispose();
                    }
                }
            }
        }

        public override void Append(ISpoolableDataArray<T> other1)
        {
            // These flags record buffers that this call had to restore, so each is released again
            // before every return.
            bool release_this_sda = false; // keep track of whether we had to load this
            bool release_other_sda = false; // keep track of whether we had to load other
            var other = other1 as SpoolableDataArray<T>;
            // Appending an empty array returns before any lock is taken.
            if (other._numElements == 0)
            {
                // nothing to do
                return;
            }

            // Locks this array and then the other one.
            lock (_disk_read_lock_object)
            {
                lock(other._disk_read_lock_object)
                {
                    if (_theData == null)
                    {
                        release_this_sda = true;
                        RestoreMemoryBuffer();
                    }
                    if (other._theData == null)
                    {
                        release_other_sda = true;
                        other.RestoreMemoryBuffer();
                    }
                    if (!_data_has_been_scrolled_to_file)
                    {
                        // this array is small and hasn't been spooled

                        if (!other._data_has_been_scrolled_to_file)
                        {
                            // neither object has been spooled, one or the other lives in memory
                            //   It must fit in memory for us to do anything

                            long final_size = NumElements + other.NumElements;
                            // The buffer is grown when the combined count reaches its length, to
                            // the combined count plus 16,384 spare slots; for doubles with a
                            // combined count of 200,000 that is 216,384 slots, 1,731,072 bytes,
                            // and a 2 MB gate.
                            if (final_size >= theData.Length)
                            {
                                // we don't have enough space in memory, so re-allocate the memory buffer

                                MemoryFailPoint mfp = null;
                                
                                try
                                {
                                    mfp = new MemoryFailPoint(1 +
                                                              (int)
                                                              (((final_size + 16384)*_sizeOfOneElement) >>
                                                                20));
                                    Array.Resize(ref _theData, (int)(final_size + 16384));
                                }
                                catch (InsufficientMemoryException)
                                {
                                    // we have to spool this puppy to disk I think

                                    // this object is smaller than all the available memory
                                    _minDataSizeForSpooling = theData.Length;
                                    // use the disk from now on to store data
                                    OpenTempFile(ref _winFileIO);
                                    // When growth fails, the current contents go to a new temp
                                    // file with the window at 0 and the threshold set to the
                                    // current length, and the recursive Append then takes the
                                    // spooled-this, in-memory-other branch, which writes the
                                    // other's elements at the file's end.
                                    WriteCurrentMemoryCacheToDisk();
                                    _data_has_been_scrolled_to_file = true;
                                    _data_in_memory_offset = 0;
                                    // now try again....
                                    Append(other);

                                    // release the data if we had to load them...
                                    if (release_this_sda) { ReleaseAllMemory(); }
                                    if (release_other_sda) { other.ReleaseAllMemory(); }
                                    return;
                                }
                                catch (OutOfMemoryException)
                                {
                                    // we have to spool this puppy to disk I think

                                    // this object is smaller than all the available memory
                                    _minDataSizeForSpooling = theData.Length;
                                    // use the disk from now on to store data
                                    OpenTempFile(ref _winFileIO);
                                    WriteCurrentMemoryCacheToDisk();
                                    _data_has_been_scrolled_to_file = true;
                                    _data_in_memory_offset = 0;
                                    // now try again....
                                    Append(other);

                                    // release the data if we had to load them...
                                    if (release_this_sda) { ReleaseAllMemory(); }
                                    if (release_other_sda) { other.ReleaseAllMemory(); }
                                    return;
                                }
                                finally
                                {
                                    if (mfp != null)
                                    {
                                        mfp.Dispose();
                                    }
                                }

                                // The other's elements go directly after this array's last
                                // element.
                                Array.Copy(other.theData, 0, theData, NumElements, other.NumElements);

                                // The first value is taken from the other array only when this
                                // array was empty.
                                if (_numElements == 0) { _first_value = other._first_value; }
                                _numElements = final_size;

                                _last_value = other._last_value;

                                _data_in_memory_has_been_changed = true;

                                // The combined count may now pass the threshold, in which case
                                // everything is written to a temp file and the buffer is cut back.
                                SpoolToDiskIfNecessary();

                                // release the data if we had to load them...
                                if (release_this_sda) { ReleaseAllMemory(); }
                                if (release_other_sda) { other.ReleaseAllMemory(); }
                                return;
                            }
                            else
                            {
                                // The buffer already has room, so the other's elements are copied
                                // in place without growing it.
                                Array.Copy(other.theData, 0, theData, NumElements, other.NumElements);

                                if (_numElements == 0) { _first_value = other._first_value; }
                                _numElements = final_size;
                                _last_value = other._last_value;

                                _data_in_memory_has_been_changed = true;

                                SpoolToDiskIfNecessary();

                                // release the data if we had to load them...
                                if (release_this_sda) { ReleaseAllMemory(); }
                                if (release_other_sda) { other.ReleaseAllMemory(); }
                                return;
                            }
                        }
                        else
                        {
                            // this object is small and has no relevant data
                            // other object has lots of data and lives on disk
                            // in this case we need to allow as much memory as possible and possibly even some on disk
                            // run this recursively until we have reduced to the one array on the disk...

                            long len = Math.Min(_minDataSizeForSpooling, other.theData.Length);

                            // The buffer is grown toward the smaller of the threshold and the
                            // other's buffer length, and do_reset_memory_after_copy records
                            // whether there is room to fill from the other's data after the file
                            // copy.
                            bool do_reset_memory_after_copy = false;
                            
                            if (theData.Length < len)
                            {
                                // The old buffer is kept so that any failure, or a new buffer
                                // smaller than the old one, falls back to it, and the threshold
                                // always ends equal to the buffer length that is kept.
                                T[] temp_mem = _theData;
                                try
                                {
                                    AllocateMemoryBuffer(len);
                                    _minDataSizeForSpooling = theData.Length;
                                    do_reset_memory_after_copy = true;
                                }
                                catch
                                {
                                    // something went wrong, so use the old memory again 
                                    _theData = temp_mem;
                                    _minDataSizeForSpooling = theData.Length;
                                    do_reset_memory_after_copy = false;
                                }
                                finally
                                {
                                    if (_theData.Length < temp_mem.Length)
                                    {
                                        _theData = temp_mem;
                                        _minDataSizeForSpooling = theData.Length;
                                        do_reset_memory_after_copy = false;
                                    }
                                    else
                                    {
                                        Array.Copy(temp_mem, _theData, Math.Min(_theData.Length, temp_mem.Length));
                                    }
                                }
                            }
                            else if (_numElements < _theData.Length)
                            {
                                // it is always possible that the memory is readily available, so copy what we can...
                                do_reset_memory_after_copy = true;
                            }

                            // spool the data on disk so we can hang on to it easily
                            OpenTempFile(ref _winFileIO);
                            // This array's own elements go to a new temp file first, then
                            // CopyDataFromOtherSpoolFile appends the other's file contents after
                            // them and reloads this window from element 0.
                            WriteCurrentMemoryCacheToDisk();
                            _data_has_been_scrolled_to_file = true;
                            CopyDataFromOtherSpoolFile(other);

                            // When the buffer has free slots after this array's last element, they
                            // are filled from the other's first window, which holds the elements
                            // that follow in the file.
                            if ((_numElements < _theData.Length) && do_reset_memory_after_copy)
                            {
                                // we have some memory, so get the data from the other array
                                other.MakeSureDataItemIsInMemory(0);
                                Array.Copy(other._theData, 0, _theData, _numElements,
                                           Math.Min(other._theData.Length, _theData.Length - _numElements));
                                _data_in_memory_has_been_changed = true;
                            }

                            // we want to make sure something is there in case we need to make a quick access later...
                            if (_numElements == 0) { _first_value = other._first_value; }
                            // The count is added only after the file copy, because
                            // CopyDataFromOtherSpoolFile works out the write position and the
                            // reload size from the old count.
                            _numElements += other._numElements;
                            _last_value = other._last_value;

                            // The window was reloaded at 0 above, so this call returns at once
                            // unless the buffer is empty.
                            MakeSureDataItemIsInMemory(0);

                            // release the data if we had to load them...
                            if (release_this_sda) { ReleaseAllMemory(); }
                            if (release_other_sda) { other.ReleaseAllMemory(); }
                            return;
                        }
                    }
                    else
                    {
                        // Both arrays are spooled: the other's file contents are appended to this
                        // file and the count is extended.
                        if (other._data_has_been_scrolled_to_file)
                        {
                            // both objects live on disk
                            CopyDataFromOtherSpoolFile(other);

                            if (_numElements == 0)
                            {
                                _first_value = other._first_value;
                            }
                            _numElements += other.NumElements;
                            _last_value = other._last_value;

                            // release the data if we had to load them...
                            if (release_this_sda) { ReleaseAllMemory(); }
                            if (release_other_sda) { other.ReleaseAllMemory(); }
                            return;
                        }
                        else
                        {
                            // this object is on disk, but the other object is all in memory
                            // just write to the end of the file

                            _winFileIO.SetFilePointer(NumElements*SizeOfOneElement);
                            // The other's in-memory elements are written straight from its buffer
                            // at the end of this file.
                            _winFileIO.PinBuffer(other._theData);

                            try
                            {
                                _winFileIO.WriteLargeBlocks(other.NumElements*other.SizeOfOneElement);
                            }
                            finally
                            {
                                _winFileIO.UnpinBuffer();
                            }
                            // handle the simple case first...
                            long old_index = _numElements - _data_in_memory_offset;
                            // old_index is the slot after this array's last element: with a
                            // 1,048,576-slot window at offset 2,097,152 and a count of 2,500,000
                            // it is 402,848, leaving 645,728 slots for the other's first values.
                            if (old_index < theData.Length)
                            {
                                long len = _theData.Length - old_index;
                                if (len > other.theData.Length)
                                {
                                    len = other.theData.Length;
                                }
                                Array.Copy(other._theData, 0, _theData, old_index, len);

                                _data_in_memory_has_been_changed = true;
                            }

                            if (_numElements == 0) { _first_value = other._first_value; }
                            _numElements += other.NumElements;
                            _last_value = other._last_value;

                            // release the data if we had to load them...
                            if (release_this_sda) { ReleaseAllMemory(); }
                            if (release_other_sda) { other.ReleaseAllMemory(); }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends every element in the other array's file to this array's file after its current
        /// count and reloads this window from element 0; it leaves _numElements unchanged, so
        /// callers add the other's count afterwards. Locks the other array and then this one.
        /// </summary>
        private void CopyDataFromOtherSpoolFile(SpoolableDataArray<T> other)
        {
            lock(other._disk_read_lock_object)
            {
                if (other._theData == null)
                {
                    other.RestoreMemoryBuffer();
                }

                // If the other array is not spooled nothing is copied.
                if (!other._data_has_been_scrolled_to_file)
                {
                    return;
                }

                OpenTempFile(ref _winFileIO);
                // If no temp file could be opened nothing is copied.
                if (_winFileIO == null)
                {
                    return;
                }

                lock(_disk_read_lock_object)
                {
                    // The window is written out when it has unwritten changes, or when this array
                    // was not spooled yet and the file does not hold its elements.
                    if (_data_in_memory_has_been_changed || !_data_has_been_scrolled_to_file)
                    {
                        WriteCurrentMemoryCacheToDisk();
                    }

                    long start_index = 0;

                    // Writing starts at the end of this array's data in the file.
                    _winFileIO.SetFilePointer(NumElements * SizeOfOneElement);
                    while (start_index < other.NumElements)
                    {
                        // items is an end index, not a count: with 2,500,000 source elements and a
                        // 1,048,576-slot source window, the chunks end at 1,048,576, 2,097,152 and
                        // 2,500,000.
                        long items = start_index + other.theData.Length;
                        if (items > other.NumElements) { items = other.NumElements; }

                        // Loads the other array's window starting at start_index, so slot 0 of its
                        // buffer is the first element of the chunk.
                        other.MakeSureDataItemIsInMemory(start_index, items);

                        _winFileIO.PinBuffer(other._theData);
                        try
                        {
                            _winFileIO.WriteBlocks((int)(items - start_index) * SizeOfOneElement, 0);
                        }
                        finally
                        {
                            _winFileIO.UnpinBuffer();
                        }

                        // Moves start_index to the end index of the chunk just written.
                        start_index += items - start_index;
                    }

                    // The file now holds both arrays, so the window is reloaded from element 0
                    // with as many elements as the combined count allows.
                    long reload_items = Math.Min(theData.Length, NumElements + other.NumElements);
                    // Reading starts again at file position 0 because the window being loaded
                    // begins at element 0.
                    _winFileIO.SetFilePointer(0L);
                    _winFileIO.PinBuffer(_theData);
                    try
                    {
                        _winFileIO.ReadBlocks((int)reload_items * SizeOfOneElement, 0);
                    }
                    finally
                    {
                        _winFileIO.UnpinBuffer();
                    }
                    _data_in_memory_offset = 0;
                    _data_in_memory_has_been_changed = false;
                }
            }
        }

        /// <summary>
        /// Spools only once the count passes the threshold: with a threshold of 1,048,576, the
        /// 1,048,577th element triggers it.
        /// </summary>
        private void SpoolToDiskIfNecessary()
        {
            if (_data_has_been_scrolled_to_file) { return; }
            if (_numElements <= _minDataSizeForSpooling)
            {
                return;
            }

            OpenTempFile(ref _winFileIO);
            SpoolAllDataToDisk();
        }

        private void SpoolAllDataToDisk()
        {
            lock(_disk_read_lock_object)
            {
                if (_data_has_been_scrolled_to_file) {  return;}

                // If no temp file is open, the array stays in memory and unspooled.
                if (_winFileIO == null) return;

                _winFileIO.PinBuffer(_theData);
                _winFileIO.SetFilePointer(0);
                try
                {
                    // The full buffer length is written, spare slots included, so the file may
                    // extend beyond the count.
                    _winFileIO.WriteLargeBlocks((long)_theData.Length*SizeOfOneElement);
                }
                finally
                {
                    _winFileIO.UnpinBuffer();
                }
                _data_in_memory_offset = 0;
                _data_has_been_scrolled_to_file = true;
                _data_in_memory_has_been_changed = false;

                // The buffer is then cut to the threshold, leaving a window of the first elements
                // at offset 0; a 1,216,384-slot buffer becomes 1,048,576 slots.
                if (_theData.Length > _minDataSizeForSpooling)
                {
                    ResizeInternalMemoryCacheTo(_minDataSizeForSpooling);    
                }
            }
        }

        /// <summary>
        /// Takes no lock of its own; the callers shown hold _disk_read_lock_object while calling
        /// it.
        /// </summary>
        private void WriteCurrentMemoryCacheToDisk()
        {
            if (_theData == null) { return; }

            // A window that starts at or past the count has nothing to write.
            if (_data_in_memory_offset < NumElements)
            {
                _winFileIO.SetFilePointer(_data_in_memory_offset*_sizeOfOneElement);
                // Only elements below the count are written: offset 2,000,000, count 2,400,000 and
                // a 1,048,576-slot window write 400,000 elements starting at byte 16,000,000 for
                // doubles.
                long numToWrite = (NumElements - _data_in_memory_offset) < _theData.Length
                                      ? (NumElements - _data_in_memory_offset)
                                      : _theData.Length;

                _winFileIO.PinBuffer(_theData);
                try
                {
                    _winFileIO.WriteBlocks((int) numToWrite*SizeOfOneElement, 0);
                }
                finally
                {
                    _winFileIO.UnpinBuffer();
                }
            }
            // The change flag is cleared even when nothing was written.
            _data_in_memory_has_been_changed = false;
        }

        /// <summary>
        /// Both indexes are inclusive, and the result always has end minus start plus 1 elements.
        /// </summary>
        public override T[] GetDataAt(long nStartIndex, long nEndIndex)
        {
            var items = nEndIndex - nStartIndex + 1;
            var ret = new T[items];

            lock (_disk_read_lock_object)
            {
                if (_theData == null)
                {
                    if (!_disposed)
                    {
                        RestoreMemoryBuffer();
                    }
                }
                // When not spooled this grows the buffer to cover nEndIndex; when spooled it loads
                // a window starting at nStartIndex.
                MakeSureDataItemIsInMemory(nStartIndex, nEndIndex);

                // If the window reaches past nEndIndex, one copy fills the result.
                if (_data_in_memory_offset + theData.Length > nEndIndex)
                {
                    Array.Copy(_theData, nStartIndex - _data_in_memory_offset, ret, 0, items);
                    return ret;
                }

                // else, it has to be copied bit-by-bit from memory
                long location = 0;
                // Otherwise the copy is taken one window at a time: reading 0 to 1,999,999 through
                // a 1,048,576-slot window copies 1,048,576 elements, reloads the window at
                // 1,048,576, then copies the remaining 951,424.
                do
                {
                     // find the start address of the next array to copy
                    long this_chunk_items = theData.Length - (nStartIndex - _data_in_memory_offset);
                    
                    // we don't need as much as what is in memory
                    if (items < this_chunk_items)
                    {
                        this_chunk_items = items;
                    }
                    Array.Copy(_theData, nStartIndex - _data_in_memory_offset, ret, location, this_chunk_items);
                    location += this_chunk_items;
                    nStartIndex += this_chunk_items;
                    items -= this_chunk_items;
                    MakeSureDataItemIsInMemory(nStartIndex, nEndIndex);
                } while (items > 0);

                return ret;
            }
        }

        private void ResizeInternalMemoryCacheTo(long items)
        {
            MemoryFailPoint mfp = null;

            // Reading theData restores a released buffer before the resize.
            if (theData == null) { return; }
            if (theData.Length == items) { return; }

            try
            {
                mfp = new MemoryFailPoint(1 + ((int)((items * _sizeOfOneElement) >> 20)));
                var temp = new T[items];
                // Keeps the first min(count, items) slots of the current buffer, that is the start
                // of the window when the array is spooled.
                Array.Copy(theData, temp, Math.Min(NumElements, items));

                theData = temp;
                // The threshold follows the new size; if the gate or allocation fails, the buffer
                // stays as it was and the threshold becomes its current length.
                _minDataSizeForSpooling = (int)items;
            }
            catch (InsufficientMemoryException)
            {
                _minDataSizeForSpooling = theData.Length;
            }
            catch (OutOfMemoryException)
            {
                _minDataSizeForSpooling = theData.Length;
            }
            finally
            {
                if (mfp != null)
                {
                    mfp.Dispose();
                }
            }
        }

        private void MakeSureDataItemIsInMemory(long start_index, long stop_index = 0)
        {
            // A stop of 0 means a single element, so any call with stop_index 0 checks start_index
            // alone.
            if (stop_index == 0) { stop_index = start_index; }

            if (!_data_has_been_scrolled_to_file)
            {
                // Not spooled and the target lies past the buffer: the buffer grows to the target
                // plus 1000 slots, so a stop of 5,000 gives 6,000.
                if (stop_index >= theData.Length)
                {
                    // second, the target item is beyond the range of the memory buffer
                    // extend the memory and return

                    long save_size = (stop_index + 1000);
                    MemoryFailPoint mfp = null;
                    try
                    {
                        mfp = new MemoryFailPoint(
                                   1 + ((int)((save_size * _sizeOfOneElement) >> 20)));

                        Array.Resize(ref _theData, (int)(save_size));
                    }
                    catch (InsufficientMemoryException)
                    {
                        // When growth fails, the threshold becomes the count, the buffer is
                        // written to a new temp file, the count is set to stop_index, and the
                        // recursive call runs the spooled path to load a window at start_index.
                        _minDataSizeForSpooling = (int)NumElements;
                        OpenTempFile(ref _winFileIO);
                        WriteCurrentMemoryCacheToDisk();
                        _data_has_been_scrolled_to_file = true;
                        _data_in_memory_offset = 0;
                        _numElements = stop_index;

                        MakeSureDataItemIsInMemory(start_index, stop_index);
                    }
                    catch (OutOfMemoryException)
                    {
                        _minDataSizeForSpooling = (int)NumElements;
                        OpenTempFile(ref _winFileIO);
                        WriteCurrentMemoryCacheToDisk();
                        _data_has_been_scrolled_to_file = true;
                        _data_in_memory_offset = 0;
                        _numElements = stop_index;

                        MakeSureDataItemIsInMemory(start_index, stop_index);
                    }
                    finally
                    {
                        if (mfp != null)
                        {
                            mfp.Dispose();
                        }
                    }
                }
                // if not spooled, we don't have to do anything
                return;
            }

            // The window spans slots offset through offset plus length minus 1: offset 1,048,576
            // with 1,048,576 slots covers indexes up to 2,097,151, so only a range wholly inside
            // that returns early.
            if (start_index >= _data_in_memory_offset &&
                start_index < _data_in_memory_offset + theData.Length &&
                stop_index < _data_in_memory_offset + theData.Length)
            {
                return;
            }

            // Unwritten changes go to the file before the window is overwritten.
            if (_data_in_memory_has_been_changed)
            {
                WriteCurrentMemoryCacheToDisk();
            }

            _winFileIO.SetFilePointer(start_index * _sizeOfOneElement);
            // At most the elements left before the count are read: a 1,048,576-slot window loaded
            // at 2,500,000 of 3,000,000 reads 500,000, and the later slots keep their old
            // contents.
            long items = theData.Length;
            long remaining_items = NumElements - start_index;
            if (remaining_items < theData.Length)
            {
                items = remaining_items;
            }
            _winFileIO.PinBuffer(_theData);
            try
            {
                _winFileIO.ReadBlocks((int)items * SizeOfOneElement, 0);
            }
            finally
            {
                _winFileIO.UnpinBuffer();
            }
            // The window now starts at start_index.
            _data_in_memory_offset = start_index;
            _data_in_memory_has_been_changed = false;
        }

        private void GetAllDataBackInMemory()
        {
            // An unspooled array already holds everything, so there is nothing to read.
            if (!_data_has_been_scrolled_to_file) // data is already there
            {
                return;
            }

            if (_data_in_memory_has_been_changed)
            {
                WriteCurrentMemoryCacheToDisk();
            }

            // The buffer is sized to the full count and not capped by the threshold, and the
            // spooled flag stays set, so the file is still the backing store.
            theData = new T[NumElements];
            _winFileIO.SetFilePointer(0L);
            _winFileIO.PinBuffer(_theData);
            try
            {
                _winFileIO.ReadLargeBlocks(NumElements * SizeOfOneElement);
            }
            finally
            {
                _winFileIO.UnpinBuffer();
            }
            _data_in_memory_offset = 0;
            _data_in_memory_has_been_changed = false;
        }

        /// <summary>
        /// Grows the buffer by items slots without taking the lock and without changing the count
        /// or threshold; reading theData restores a released buffer first.
        /// </summary>
        public void ForceDataArrayToExpandBy(int items)
        {
            System.Array.Resize(ref _theData, theData.Length + items);
        }

        /// <summary>
        /// Returns true once the buffer is at or under the halved threshold or is already small,
        /// and false if halving down to 64 KiB worth of elements never succeeded.
        /// </summary>
        internal bool CutMemoryInHalf()
        {
            lock(_disk_read_lock_object)
            {
                if (_disposed || _theData == null) { return true; }

                // A buffer of 64 KiB or less is only trimmed to the count.
                if (SizeOfMemoryBufferInBytes <= 65536)
                {
                    // if we are small enough, release the rest of the memory
                    if (_theData.Length > _numElements)
                    {
                        ResizeInternalMemoryCacheTo(_numElements);
                    }
                    return true;
                }

                var target_size = _minDataSizeForSpooling;
                int original_target_size = _minDataSizeForSpooling;
                // The loop stops at 64 KiB worth of elements, which is 8,192 for doubles.
                while (target_size > (65536/SizeOfOneElement))
                {
                    if (theData == null) { return true; }
                    if ((_data_has_been_scrolled_to_file) && (_data_in_memory_has_been_changed))
                    {
                        WriteCurrentMemoryCacheToDisk();
                    }

                    // Each pass halves the target: for doubles 1,048,576 becomes 524,288, then
                    // 262,144, and so on.
                    target_size >>= 1;
                    _minDataSizeForSpooling = target_size;
                    if (_theData.Length <= _minDataSizeForSpooling){ return true; }
                    
                    bool spooled_to_begin_with = false;
                    // An unspooled array is marked changed and spooled if its count now passes the
                    // halved threshold; spooling already cuts the buffer, which may end the loop.
                    if (!_data_has_been_scrolled_to_file)
                    {
                        spooled_to_begin_with = false;
                        _data_in_memory_has_been_changed = true;
                        SpoolToDiskIfNecessary();
                        if (_theData.Length <= _minDataSizeForSpooling)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        spooled_to_begin_with = true;
                    }
                    // A successful resize leaves the threshold at the target; a failed one sets it
                    // to the buffer length, which is still larger, so the pass falls through.
                    ResizeInternalMemoryCacheTo(_minDataSizeForSpooling);
                    if (_minDataSizeForSpooling <= target_size) { return true; }

                    // The threshold is restored, and if this pass turned an in-memory array into a
                    // spooled one, the spool state is cleared and the file closed so the array
                    // goes back to in-memory mode before the next, smaller target is tried.
                    _minDataSizeForSpooling = original_target_size;
                    if (!spooled_to_begin_with && (_data_has_been_scrolled_to_file))
                    {
                        _data_has_been_scrolled_to_file = false;
                        _data_in_memory_has_been_changed = false;
                        _data_in_memory_offset = 0;
                        CloseTempFile(ref _winFileIO);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Writes the contents out, drops the buffer, forces a collection, and allocates a fresh
        /// buffer so that a large buffer is replaced by a new allocation.
        /// </summary>
        internal void DefragMemory()
        {
            lock(_disk_read_lock_object)
            {
                if (_disposed || _theData == null) { return; }

                if (SizeOfMemoryBufferInBytes <= 65536)
                {
                    // too little memory to bother
                    return;
                }

                // A spooled array only needs its changed window written back; an unspooled one
                // writes all its elements to a temp file from position 0.
                if (_data_has_been_scrolled_to_file)
                {
                    if (_data_in_memory_has_been_changed)
                    {
                        WriteCurrentMemoryCacheToDisk();
                    }
                }
                else
                {
                    _data_in_memory_offset = 0;

                    OpenTempFile(ref _winFileIO);
                    WriteCurrentMemoryCacheToDisk();
                }

                _theData = null;

                // this is risky, but it will help us get rid of the giant object's memory
                GC.Collect();

                // The new buffer is sized for the count but capped at the threshold, and may be
                // smaller still if memory is short.
                AllocateMemoryBuffer(NumElements);

                if (_data_has_been_scrolled_to_file)
                {
                    // An offset equal to the buffer length makes the window test fail for index 0,
                    // so the window is reloaded from the start of the file.
                    _data_in_memory_offset = theData.Length;
                    MakeSureDataItemIsInMemory(0);
                }
                else
                {
                    // If the new buffer holds everything, the data is read back and the temp file
                    // closed, so the array returns to in-memory mode.
                    if (theData.Length >= NumElements)
                    {
                        _winFileIO.SetFilePointer(0L);
                        _winFileIO.PinBuffer(_theData);
                        try
                        {
                            _winFileIO.ReadBlocks((int)NumElements * SizeOfOneElement, 0L);
                        }
                        finally
                        {
                            _winFileIO.UnpinBuffer();
                        }
                        _data_in_memory_offset = 0;
                        _data_in_memory_has_been_changed = false;

                        _winFileIO.Close();
                        _winFileIO = null;
                    }
                    else
                    {
                        // Otherwise the array becomes spooled, with the file written above as the
                        // backing store and a window loaded at 0.
                        _data_has_been_scrolled_to_file = true;
                        _data_in_memory_has_been_changed = false;
                        _data_in_memory_offset = theData.Length;
                        MakeSureDataItemIsInMemory(0);
                    }
                }
            }
        }

        public override bool RespondToMemoryEvent()
        {
            return CutMemoryInHalf();
        }

        public override void RespondToDefragEvent()
        {
            DefragMemory();
        }

        public override void RespondToMemoryReleaseEvent()
        {
            ReleaseAllMemory();
        }

        /// <summary>
        /// Disposes without suppressing finalization; when the finalizer runs later, the _disposed
        /// flag makes it do nothing.
        /// </summary>
        public override void RespondToShutdownEvent()
        {
            Dispose(true);
        }

        /// <summary>
        /// Output goes through Debug.WriteLine, so it appears only in builds with the DEBUG symbol
        /// defined; a released array is reported with its on-disk size only.
        /// </summary>
        public override void DumpStatistics()
        {
            if (_disposed) { return; }
            if (_theData == null)
            {
                Debug.WriteLine(
                    "dispose surrogate {0} with {1} elements ({2} size on disk){3}",
                    _uniqueSpoolableDataObjectIdentifier,
                    _numElements,
                    NumElements*SizeOfOneElement,
                    _data_has_been_scrolled_to_file ? @" has been scrolled to disk" : ""); 

            }
            else
            {
                Debug.WriteLine(
                    "dispose actual array {0} with {1} elements ({2} bytes used, {3} data size on disk){4}",
                    _uniqueSpoolableDataObjectIdentifier,
                    _numElements,
                    SizeOfMemoryBufferInBytes, 
                    NumElements*SizeOfOneElement,
                    _data_has_been_scrolled_to_file ? @" has been scrolled to disk" : ""); 
            }
        }

        public override long GetMemoryBufferSize()
        {
            return SizeOfMemoryBufferInBytes;
        }

        private void ReleaseAllMemory()
        {
            lock(_disk_read_lock_object)
            {
                if (_disposed || _theData == null) { return; }

                // Arrays of 128 bytes or less, such as 16 doubles, are trimmed to their count and
                // kept in memory instead of going to disk.
                if (_numElements * _sizeOfOneElement <= 128)
                {
                    // if we are small enough, release the rest of the memory
                    // but don't bother with encumbering disk IOPs to do it
                    if (_theData.Length > _numElements)
                    {
                        ResizeInternalMemoryCacheTo(_numElements);
                    }
                    return;
                }

                // An unspooled array writes all its elements from file position 0 but stays marked
                // unspooled, so RestoreMemoryBuffer later reads it all back or switches it to
                // spooled if it no longer fits.
                if (_data_has_been_scrolled_to_file == false)
                {
                    _data_in_memory_offset = 0;
                    OpenTempFile(ref _winFileIO);

                    WriteCurrentMemoryCacheToDisk();
                    _data_in_memory_has_been_changed = false;
                }
                else if (_data_in_memory_has_been_changed)
                {
                    WriteCurrentMemoryCacheToDisk();
                }
                // From here the theData property, or the indexer's end-value cache, handles every
                // access.
                _theData = null;
            }
        }

        private void RestoreMemoryBuffer()
        {
            if ((_disposed) || (_theData != null))
            {
                return;
            }

            // The new buffer is capped both by MaxBytesToKeepInMemory in elements and by the
            // threshold inside AllocateMemoryBuffer.
            AllocateMemoryBuffer(Math.Min(NumElements, SpoolableDataArray.MaxBytesToKeepInMemory/SizeOfOneElement));

            // If the buffer holds every element, the whole file is read back and closed, and the
            // array leaves spooled mode.
            if (theData.Length >= NumElements)
            {
                _winFileIO.SetFilePointer(0L);
                _winFileIO.PinBuffer(_theData);
                try
                {
                    _winFileIO.ReadLargeBlocks(NumElements * SizeOfOneElement);
                }
                finally
                {
                    _winFileIO.UnpinBuffer();
                }

                _data_has_been_scrolled_to_file = false;
                _data_in_memory_has_been_changed = false;
                _data_in_memory_offset = 0;
                CloseTempFile(ref _winFileIO);
            }
            else
            {
                // Otherwise the array stays or becomes spooled, with the first buffer-length
                // elements as the window at offset 0.
                _winFileIO.SetFilePointer(0L);
                _winFileIO.PinBuffer(_theData);
                try
                {
                    _winFileIO.ReadLargeBlocks((long)theData.Length*SizeOfOneElement);
                }
                finally
                {
                    _winFileIO.UnpinBuffer();
                }

                _data_has_been_scrolled_to_file = true;
                _data_in_memory_offset = 0;
                _data_in_memory_has_been_changed = false;
            }
        }

        /// <summary>
        /// Requests above the threshold are cut to it, and on memory failure the size is halved
        /// until an allocation succeeds or the buffer would drop below 64 KiB.
        /// </summary>
        private void AllocateMemoryBuffer(long requested_items)
        {
            long items = requested_items;
            if (items > _minDataSizeForSpooling)
            {
                items = _minDataSizeForSpooling;
            }

            var buffer = (T[])null;
            MemoryFailPoint mfp = null;

            while (buffer == null)
            {
                try
                {
                    long numBytesNeeded = items*_sizeOfOneElement;
                    // For 1,048,576 doubles, 8,388,608 bytes give a gate of 9 MB; a failure halves
                    // to 524,288, and so on down to 8,192 elements, whose 65,536 bytes still pass,
                    // before 4,096 elements at 32 KiB throw.
                    int numMegaBytesNeeded = 1 + (int)(numBytesNeeded >> 20);
                    // Requests of 1 MiB or less skip the gate and go straight to the allocation.
                    if (numBytesNeeded > 1024*1024)
                    {
                        mfp = new MemoryFailPoint(numMegaBytesNeeded);
                    }
                    buffer = new T[items];
                }
                catch (InsufficientMemoryException)
                {
                    items = items/2;
                    if ((items*_sizeOfOneElement) < 65536)
                    {
                        // the memory system is really losing it, so just throw the exception
                        throw;
                    }
                }
                catch (OutOfMemoryException)
                {
                    items = items/2;
                    if ((items*_sizeOfOneElement) < 65536)
                    {
                        // the memory system is really losing it, so just throw the exception
                        throw;
                    }
                }
                finally
                {
                    if (mfp != null)
                    {
                        mfp.Dispose();
                        mfp = null;
                    }
                }
            }

            // A buffer smaller than requested lowers the threshold to its size, so spooling later
            // fits the buffer actually obtained.
            if (items < requested_items)
            {
                _minDataSizeForSpooling = (int) items;
            }
            theData = buffer;
        }

        /// <summary>
        /// True when the window has room after the last element: a 1,048,576-slot buffer at offset
        /// 0 with 1,000,000 elements accepts up to 48,576 more; a released or disposed array always
        /// returns false.
        /// </summary>
        public override bool CanAcceptDataWithoutMemoryThrashing(long numElementsToAccept)
        {
            lock(_disk_read_lock_object)
            {
                if (_disposed) { return false; }

                if (_theData == null) { return false; }

                return _theData.Length >= 
                    (numElementsToAccept + _numElements - _data_in_memory_offset);
            }
        }

        public override void SaveToHDF5Dataset(HDF5DotNet.H5DataSetId target, HDF5DotNet.H5DataTypeId type, long num_points_to_write = -1)
        {
            lock(_disk_read_lock_object)
            {
                // A negative count means write every element.
                if (num_points_to_write < 0) { num_points_to_write = NumElements; }

                // Spooled data is written one window at a time so the whole content never has to
                // be in memory.
                if (_data_has_been_scrolled_to_file)
                {
                    // really big data.
                    // rather than loading everything into memory, which could crash the program
                    // do the write to the data target in memory buffer sized chunks

                    HDF5DotNet.H5DataSpaceId sid = null;
                    HDF5DotNet.H5PropertyListId pid = null;

                    try
                    {
                        long items_written = 0;
                        pid = new HDF5DotNet.H5PropertyListId(HDF5DotNet.H5P.Template.DEFAULT);
                        while (items_written < num_points_to_write)
                        {
                            // The dataset's dataspace is fetched again for each chunk and closed
                            // in the inner finally.
                            sid = HDF5DotNet.H5D.getSpace(target);

                            long num_to_write_now = theData.Length;
                            if (items_written + num_to_write_now > num_points_to_write)
                            {
                                num_to_write_now = num_points_to_write - items_written;
                            }

                            // Loads the window at items_written, so slot 0 of the buffer is the
                            // first element of this chunk.
                            MakeSureDataItemIsInMemory(items_written, items_written + num_to_write_now);

                            // Selects the chunk's positions in the file dataspace; the memory
                            // dataspace below is num_to_write_now long and reads from the start of
                            // the buffer.
                            HDF5DotNet.H5S.selectHyperslab(sid, HDF5DotNet.H5S.SelectOperator.SET, new[] { items_written }, new long[] { num_to_write_now });

                            HDF5DotNet.H5DataSpaceId my_unrebase_space = null;

                            try
                            {
                                my_unrebase_space = HDF5DotNet.H5S.create_simple(1, new long[] { num_to_write_now });

                                HDF5DotNet.H5D.write(target, type, my_unrebase_space, sid, pid, new HDF5DotNet.H5Array<T>(theData));

                            }
                            finally
                            {
                                if (my_unrebase_space != null)
                                {
                                    HDF5DotNet.H5S.close(my_unrebase_space);
                                }
                                if (sid != null)
                                {
                                    HDF5DotNet.H5S.close(sid);
                                }
                            }

                            items_written += num_to_write_now;
                        }
                    }
                    finally
                    {
                        if (pid != null)
                        {
                            HDF5DotNet.H5P.close(pid);
                        }
                    }
                }
                else
                {
                    // this just fits into the space available....
                    if (num_points_to_write == NumElements)
                    {
                        // Writing every element passes the whole buffer with no dataspaces given.
                        HDF5DotNet.H5Array<T> my_data_rebaseable = new HDF5DotNet.H5Array<T>(theData);
                        HDF5DotNet.H5D.write(target, type, my_data_rebaseable);

                    }
                    else
                    {
                        // Writing fewer elements selects the first num_points_to_write positions
                        // in both the file and the buffer.
                        HDF5DotNet.H5PropertyListId plist = new HDF5DotNet.H5PropertyListId(HDF5DotNet.H5P.Template.DEFAULT);
                        HDF5DotNet.H5DataSpaceId sid = HDF5DotNet.H5D.getSpace(target);
                        HDF5DotNet.H5S.selectHyperslab(sid, HDF5DotNet.H5S.SelectOperator.SET, new long[1], new long[] { num_points_to_write });
                        HDF5DotNet.H5DataSpaceId mysid = null;

                        try
                        {
                            mysid = HDF5DotNet.H5S.create_simple(1, new long[] { num_points_to_write });
                            HDF5DotNet.H5D.write(target, type, mysid, sid, plist, new HDF5DotNet.H5Array<T>(theData));
                        }
                        finally
                        {
                            if (mysid != null)
                            {
                                HDF5DotNet.H5S.close(mysid);
                            }
                            if (sid != null)
                            {
                                HDF5DotNet.H5S.close(sid);
                            }
                            if (plist != null)
                            {
                                HDF5DotNet.H5P.close(plist);
                            }
                        }
                    }
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        public override void AppendToHDF5Dataset(HDF5DotNet.H5DataSetId dataset, bool resave_completely, long num_points_to_save = -1)
        {
            lock(_disk_read_lock_object)
            {
                // A negative count means save every element.
                if (num_points_to_save < 0) { num_points_to_save = NumElements; }

                // handle dynamically growing datasets
                HDF5DotNet.H5DataSpaceId sid = null;
                HDF5DotNet.H5PropertyListId plist = null;
                HDF5DotNet.H5DataTypeId type = null;

                try
                {
                    sid = HDF5DotNet.H5D.getSpace(dataset);
                    int num_items_already_in_target = HDF5DotNet.H5S.getSimpleExtentNPoints(sid);

                    // If the dataset already holds at least that many points, nothing is written.
                    if (num_items_already_in_target >= num_points_to_save)
                    {
                        HDF5DotNet.H5S.close(sid);
                        sid = null;
                        return;
                    }
                    else
                    {
                        HDF5DotNet.H5S.close(sid);
                        sid = null;

                        try
                        {
                            // Any failure to extend the dataset becomes a DataManagerException
                            // with HDF5DatasetExtensionFailed.
                            HDF5DotNet.H5D.setExtent(dataset, new long[] { num_points_to_save });
                        }
                        catch
                        {
                            throw new DataManagerException(DataManagerException.ErrorNumberEnum.HDF5DatasetExtensionFailed, "");
                        }
                        sid = HDF5DotNet.H5D.getSpace(dataset);

                        // Writing resumes after the points already in the dataset, or starts from
                        // 0 when resave_completely is set.
                        long items_added = num_items_already_in_target;
                        if (resave_completely)
                        {
                            items_added = 0;
                        }

                        plist = new HDF5DotNet.H5PropertyListId(HDF5DotNet.H5P.Template.DEFAULT);
                        type = HDF5DotNet.H5D.getType(dataset);

                        while (items_added < num_points_to_save)
                        {
                            long num_to_add = theData.Length;
                            if (items_added + num_to_add > num_points_to_save)
                            {
                                num_to_add = num_points_to_save - items_added;
                            }

                            MakeSureDataItemIsInMemory(items_added, items_added + num_to_add);
                            // Each chunk is copied out of the buffer at items_added minus the
                            // offset, because the memory dataspace reads from element 0 of the
                            // array passed in, and for an unspooled array the chunk does not start
                            // at slot 0.
                            T[] data_subset = new T[num_to_add];
                            Array.Copy(_theData, items_added - _data_in_memory_offset, data_subset, 0, num_to_add);

                            HDF5DotNet.H5S.selectHyperslab(sid, HDF5DotNet.H5S.SelectOperator.SET, new[] { items_added }, new long[] { num_to_add });
                            HDF5DotNet.H5DataSpaceId tempsid = null;

                            try
                            {
                                tempsid = HDF5DotNet.H5S.create_simple(1, new long[] { num_to_add });
                                HDF5DotNet.H5D.write(dataset, type, tempsid, sid, plist, new HDF5DotNet.H5Array<T>(data_subset));
                            }
                            finally
                            {
                                if (tempsid != null)
                                {
                                    HDF5DotNet.H5S.close(tempsid);
                                }
                                tempsid = null;
                            }

                            items_added += num_to_add;
                        }
                    }
                }
                finally
                {
                    if (sid != null)
                    {
                        HDF5DotNet.H5S.close(sid);
                    }

                    if (plist != null)
                    {
                        HDF5DotNet.H5P.close(plist);
                    }

                    if (type != null)
                    {
                        HDF5DotNet.H5T.close(type);
                    }
                }
            }
        }

        public override void ReadFromHDF5Dataset(HDF5DotNet.H5DataSetId dataset)
        {
            lock(_disk_read_lock_object)
            {
                // The array is reset to an empty, unspooled state and its temp file is closed
                // before reading.
                if (_data_has_been_scrolled_to_file)
                {
                    CloseTempFile(ref _winFileIO);
                }

                _data_has_been_scrolled_to_file = false;
                _data_in_memory_offset = 0;
                _data_in_memory_has_been_changed = false;
                _numElements = 0;

                _theData = null;
                HDF5DotNet.H5DataSpaceId the_sid = null;
                HDF5DotNet.H5DataTypeId the_datatype_id = null;

                try
                {
                    the_sid = HDF5DotNet.H5D.getSpace(dataset);
                    the_datatype_id = HDF5DotNet.H5D.getType(dataset);
                    int npoints = HDF5DotNet.H5S.getSimpleExtentNPoints(the_sid);

                    // AllocateMemoryBuffer may hand back fewer slots and lower the threshold,
                    // which then decides the branch below.
                    AllocateMemoryBuffer(Math.Min(npoints, _minDataSizeForSpooling));

                    // A dataset that fits goes straight into the buffer; if allocation got 500,000
                    // of 1,000,000 requested slots, the threshold drops to 500,000 and the chunked
                    // file path runs instead.
                    if (npoints <= _minDataSizeForSpooling) // almost all cases
                    {
                        HDF5DotNet.H5Array<T> my_mem_space_to_read_into = new HDF5DotNet.H5Array<T>(theData);

                        HDF5DotNet.H5D.read(dataset, the_datatype_id, my_mem_space_to_read_into);

                        if (npoints > 0)
                        {
                            _first_value = _theData[0];
                            _last_value = _theData[npoints-1];
                        }
                    }
                    else
                    {
                        // file IO required

                        HDF5DotNet.H5DataSpaceId source_space = null;
                        try
                        {
                            source_space = HDF5DotNet.H5D.getSpace(dataset);
                            HDF5DotNet.H5PropertyListId plistid = new HDF5DotNet.H5PropertyListId(HDF5DotNet.H5P.Template.DEFAULT);

                            long items_read = 0;

                            OpenTempFile(ref _winFileIO);
                            // With no temp file, the whole dataset is read into a buffer sized to
                            // it, the count set, and the method returns without setting the cached
                            // ends.
                            if (_winFileIO == null)
                            {
                                _theData = new T[npoints];
                                HDF5DotNet.H5Array<T> my_mem_space_to_read_into = new HDF5DotNet.H5Array<T>(theData);
                                HDF5DotNet.H5D.read(dataset, the_datatype_id, my_mem_space_to_read_into);
                            
                                _numElements = npoints;
                                return;
                            }

                            // The file position is set once before the loop, and each chunk is
                            // written with no seek of its own.
                            _winFileIO.SetFilePointer(0L);
                            while (items_read < npoints)
                            {
                                long num_to_write = theData.Length;
                                if (items_read + num_to_write > npoints)
                                {
                                    num_to_write = npoints - items_read;
                                }


                                HDF5DotNet.H5S.selectHyperslab(source_space, HDF5DotNet.H5S.SelectOperator.SET, new[] { items_read }, new[] { num_to_write });
                                HDF5DotNet.H5DataSpaceId target_space = null;

                                try
                                {
                                    target_space = HDF5DotNet.H5S.create_simple(1, new[] { num_to_write });
                                    HDF5DotNet.H5D.read(dataset, 
                                                        the_datatype_id,
                                                        target_space,
                                                        source_space,
                                                        plistid,
                                                        new HDF5DotNet.H5Array<T>(_theData));
                                }
                                finally
                                {
                                    if (target_space != null)
                                    {
                                        HDF5DotNet.H5S.close(target_space);
                                    }
                                    target_space = null;
                                }

                                // The first chunk supplies the cached first value, and each chunk
                                // updates the cached last value.
                                if (items_read == 0)
                                {
                                    _first_value = _theData[0];
                                }

                                _last_value = _theData[num_to_write-1];

                                _winFileIO.PinBuffer(_theData);
                                try
                                {
                                    _winFileIO.WriteLargeBlocks(num_to_write*SizeOfOneElement);
                                }
                                finally
                                {
                                    _winFileIO.UnpinBuffer();
                                }
                                // The buffer now holds the chunk that starts at items_read, so
                                // after the loop the window is the last chunk read.
                                _data_in_memory_offset = items_read;
                                items_read += num_to_write;
                            }

                            _data_has_been_scrolled_to_file = true;

                        }
                        finally
                        {
                            if (source_space != null)
                            {
                                HDF5DotNet.H5S.close(source_space);
                            }
                        }
                    }
                    // The count is set only after the data is in place, in both branches.
                    _numElements = npoints;
                }
                finally
                {
                    if (the_sid != null)
                    {
                        HDF5DotNet.H5S.close(the_sid);
                    }

                    if (the_datatype_id != null)
                    {
                        HDF5DotNet.H5T.close(the_datatype_id);
                    }
                }
            }
        }
    }
    /// <summary>
    /// What all spoolable arrays share: the memory each may keep before it spools, the spool
    /// directory counter and its lock, and the list of live arrays (held weakly) that memory
    /// events go to.
    /// </summary>
    public static class SpoolableDataArray
    {
        /// <summary>
        /// Read by each array's constructor to set its threshold, and by RestoreMemoryBuffer to cap
        /// a rebuilt buffer; changing it does not alter thresholds already worked out.
        /// </summary>
        public static int MaxBytesToKeepInMemory = 8 * 1024 * 1024;
        internal static readonly object _new_spool_file_lock = new object();
        internal static volatile uint _directory_index_number;
        /// <summary>
        /// Incremented by each new array to produce its identifier.
        /// </summary>
        internal static long _last_object_identifier;
        private static readonly List<WeakReference> _active_list = new List<WeakReference>();

        internal static void AddObjectToActiveList(WeakReference array)
        {
            lock (_active_list)
            {
                // Entries whose arrays have been collected are dropped on each add, so the list
                // tracks only live arrays.
                _active_list.RemoveAll(w => !w.IsAlive);
                _active_list.Add(array);
            }
        }
    }
}
