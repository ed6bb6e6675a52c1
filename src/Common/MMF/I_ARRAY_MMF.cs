using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.Common.MMF
{
    /// <summary>
    /// T is restricted to structs so entries can be stored directly in the mapped file. FilePath
    /// lets another process open the same data.
    /// </summary>
    public interface IArrayMMF<T> : IEnumerable<T>, System.IDisposable
        where T: struct
    {
        /// <summary>
        /// Path to the underlying file used by this MMF
        /// Can be used to access the MMF in another process by creating a new IArrayMMF and passing in the path
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// The current number of valid blocks in the MMF
        /// </summary>
        long NumEntries { get; }

        /// <summary>
        /// Read from or write to an indexed location in the mmf
        /// Writing at an index greater than NumEntries will extend the MMF
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        T this[long index] { get; set; }
    }

    internal interface IDiskBasedReadonlyStringArray : System.IDisposable
    {
        /// <summary>
        /// Read from or write to an indexed location in the file
        /// Writing at an index greater than NumEntries will extend the MMF
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string this[long index] { get; set; }
        long ActualEntryLength { get; }
    }

    /// <summary>
    /// Sequential layout with default packing puts Offset at byte 8 and Length at byte 16 after
    /// padding, 24 bytes per entry. Reordering or resizing fields changes the layout stored in
    /// existing files.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IndexerMMFEntry
    {
        public byte Initialised;
        public long Offset;
        public int Length;
    }
}
