using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Element of an exported report layout, carrying a name, label, formatter and orientation,
    /// with export types that can be masked per element.
    /// </summary>
    public interface ILayoutElement
    {
        string Name { get; set; }

        string Label { get; set; }

        LayoutElementFormator Formator { get; set; }

        void MaskTheExportTarget(FileExportTypeEnum oMaskedTarget);

        bool IsTargetMasked(FileExportTypeEnum oMaskedTarget);

        LayoutOrientationEnum Orientation {
            get;
            set;
        }
    }

    /// <summary>
    /// Hooks a spoolable array implements so it can react to memory pressure, defragmentation,
    /// memory release and shutdown.
    /// </summary>
    public interface ISpoolableDataArrayMemoryEventResponse
    {
        /// <summary>
        /// Respond to a memory event.
        /// </summary>
        /// <returns>true if you were able to free up memory, false otherwise</returns>
        bool RespondToMemoryEvent();

        void RespondToDefragEvent();
        void RespondToMemoryReleaseEvent();
        void RespondToShutdownEvent();

        long GetMemoryBufferSize();
    }

    /// <summary>
    /// A data array that is capable of spooling its data to disk.
    /// </summary>
    /// <typeparam name="T">Type of the underlying array</typeparam>
    public interface ISpoolableDataArray<T> : 
        ISpoolableDataArrayMemoryEventResponse,
        IDisposable, 
        System.Collections.Generic.IEnumerable<T>
    {
        /// <summary>
        /// Accessor for the array.
        /// </summary>
        /// <param name="n">The zero-based index of the desired value.</param>
        /// <returns>Value at the nth location.</returns>
        T this[long n]
        {
            get;
            set;
        }

        /// <summary>
        /// Get the number of elements in the array.
        /// </summary>
        long LongLength
        {
            get;
        }

        long NumElements
        {
            get;
        }

        /// <summary>
        /// Append another spoolable array to the end of the current one.
        /// </summary>
        /// <param name="other">Must be of the same underlying type as the current data array.</param>
        void Append(ISpoolableDataArray<T> other);
        void Append(T[] data);

        /// <summary>
        /// Checks to see if we are at the limit of our memory usage, and whether it is probable that adding
        /// numElementsToAccept into this data structure would require us to begin spooling.
        /// </summary>
        /// <param name="numElementsToAccept">Number of new elements to (hypothetically) take in.</param>
        /// <returns>True if no memory thrashing is expected, false otherwise.</returns>
        bool CanAcceptDataWithoutMemoryThrashing(long numElementsToAccept);

        /// <summary>
        /// Get a set of values from the array. Excludes the end index.
        /// </summary>
        /// <param name="nStartIndex">Starting index (zero-based, inclusive)</param>
        /// <param name="nEndIndex">Ending index (zero-based, exclusive)</param>
        /// <returns>Array of values</returns>
        T[] GetDataAt(long nStartIndex, long nEndIndex);

        ISpoolableDataArray<T> GetRange(long start, long stop);

        void SaveToHDF5Dataset(HDF5DotNet.H5DataSetId target, HDF5DotNet.H5DataTypeId type, long num_points_to_write = -1);
        void ReadFromHDF5Dataset(HDF5DotNet.H5DataSetId dataset);
        void AppendToHDF5Dataset(HDF5DotNet.H5DataSetId dataset, bool resave_completely, long num_points_to_save = -1);


        void CopyDataFrom(ISpoolableDataArray<T> other1);

        
        bool AllDataHasBeenSpooledToDisk
        {
            get;
        }

        ISpoolableDataArray<T> Clone
        {
            get;
        }

        T[] ToCustomArray
        {
            get;
        }
    }

    /// <summary>
    /// Same members in the same order as ScreenDumpType, but backed by int rather than Int16.
    /// </summary>
    public enum ImageTypeEnum
    {
        GIF,
        JPEG,
        PNG,
        TIFF,
        BITMAP
    }
    /// <summary>
    /// Backed by Int16, so Horizontal is 0 and vertical is 1. Reordering the members changes the
    /// stored numbers.
    /// </summary>
    public enum LayoutOrientationEnum : Int16
    {
        Horizontal,
        vertical
    }
    public enum ScreenDumpType : Int16
    {
        GIF,
        JPEG,
        PNG,
        TIFF,
        BITMAP
    }
    /// <summary>
    /// Values follow declaration order: eOleDateTime is 0, eOleBinaryTime is 1 and eWindowFileTime
    /// is 2.
    /// </summary>
    public enum TimeFormat
    {
        eOleDateTime,
        eOleBinaryTime,
        eWindowFileTime
    }

    /// <summary>
    /// The var field is left out of serialization, so a deserialized copy holds the field's default
    /// value rather than the original handle.
    /// </summary>
    [Serializable]
    public struct VarHandleStruct
    {
        [NonSerialized]
        internal VarHandle var;
    }
}
