using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.Common.MMF
{
    /// <summary>
    /// An array of structs kept in a memory-mapped file. The file starts with the entry count
    /// (8 bytes), then the entries; it grows by doubling when a write goes past its end. Opening
    /// an existing file at FilePath sees the entries written there.
    /// </summary>
    public sealed class ArrayMMF<T> : IArrayMMF<T> where T : struct
    {
        private const long HeaderSize = sizeof(long);
        private static readonly int EntrySize = Marshal.SizeOf(typeof(T));
        private MemoryMappedFile _mmf;
        private MemoryMappedViewAccessor _view;
        private long _capacity;

        public ArrayMMF(string path, long initialCapacity = 16)
        {
            FilePath = path;
            long existing = File.Exists(path) ? (new FileInfo(path).Length - HeaderSize) / EntrySize : 0;
            Map(Math.Max(Math.Max(initialCapacity, existing), 1));
        }

        public string FilePath { get; private set; }

        public long NumEntries
        {
            get { return _view.ReadInt64(0); }
            private set { _view.Write(0, value); }
        }

        public T this[long index]
        {
            get
            {
                if (index < 0 || index >= NumEntries)
                    throw new IndexOutOfRangeException();
                T value;
                _view.Read(HeaderSize + index * EntrySize, out value);
                return value;
            }
            set
            {
                if (index < 0)
                    throw new IndexOutOfRangeException();
                if (index >= _capacity)
                    Map(Math.Max(index + 1, 2 * _capacity));
                _view.Write(HeaderSize + index * EntrySize, ref value);
                if (index >= NumEntries)
                    NumEntries = index + 1;
            }
        }

        private void Map(long capacity)
        {
            Unmap();
            // Opened through a FileStream, which takes the path the way the other file calls do.
            FileStream file = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            long size = HeaderSize + capacity * EntrySize;
            if (file.Length < size)
                file.SetLength(size);
            _mmf = MemoryMappedFile.CreateFromFile(file, null, size, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, false);
            _view = _mmf.CreateViewAccessor();
            _capacity = capacity;
        }

        private void Unmap()
        {
            if (_view != null) _view.Dispose();
            if (_mmf != null) _mmf.Dispose();
            _view = null;
            _mmf = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (long i = 0; i < NumEntries; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            Unmap();
        }
    }
}
