using System;
using System.IO;
using System.Text;

namespace Keysight.BenchVue.Common.MMF
{
    /// <summary>
    /// Strings kept on disk: their bytes lie one after another in the data file and are never
    /// changed there; an index (an ArrayMMF of IndexerMMFEntry, in the file path + ".idx") holds
    /// each entry's offset and length. Setting an entry again writes its new bytes at the end.
    /// Both files are deleted on Dispose.
    /// </summary>
    internal sealed class DiskBasedReadonlyStringArray : IDiskBasedReadonlyStringArray
    {
        private readonly ArrayMMF<IndexerMMFEntry> _index;
        private readonly FileStream _data;
        private readonly string _path;

        public DiskBasedReadonlyStringArray(long size, string path)
        {
            _path = path;
            _data = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            _index = new ArrayMMF<IndexerMMFEntry>(path + ".idx", size);
        }

        /// <summary>One past the highest entry written; an entry never written reads as null.</summary>
        public long ActualEntryLength { get { return _index.NumEntries; } }

        public string this[long index]
        {
            get
            {
                lock (this)
                {
                    IndexerMMFEntry e = _index[index];
                    if (e.Initialised == 0 || e.Length < 0)
                        return null;
                    byte[] bytes = new byte[e.Length];
                    _data.Seek(e.Offset, SeekOrigin.Begin);
                    for (int read = 0; read < bytes.Length; )
                        read += _data.Read(bytes, read, bytes.Length - read);
                    return Encoding.UTF8.GetString(bytes);
                }
            }
            set
            {
                lock (this)
                {
                    IndexerMMFEntry e = new IndexerMMFEntry { Initialised = 1, Offset = _data.Length, Length = -1 };
                    if (value != null)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(value);
                        _data.Seek(0, SeekOrigin.End);
                        _data.Write(bytes, 0, bytes.Length);
                        e.Length = bytes.Length;
                    }
                    _index[index] = e;
                }
            }
        }

        public void Dispose()
        {
            _index.Dispose();
            _data.Dispose();
            try
            {
                File.Delete(_path);
                File.Delete(_path + ".idx");
            }
            catch (IOException) { }
        }
    }
}
