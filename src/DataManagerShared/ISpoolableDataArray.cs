/*
 * Defines the contract for a growable array of T that is indexed with long positions and can be
 * appended to, sliced, cloned and read from or written to HDF5 datasets. The same interface also
 * requires the memory-event responses, disposal and enumeration.
 */
using System.Collections.Generic;
using HDF5DotNet;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// This interface wraps the SpoolableArrayBase abstract class.  I had to create this wrapper
    /// because the return type of Factory::CreateWithCapacity() depends on the parameter.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ISpoolableDataArray<T> : ISpoolableDataArrayMemoryEventResponse, System.IDisposable, IEnumerable<T>
    {
        
        T this[long n] { get; set; }

        long LongLength { get; }

        long NumElements { get; }

        void Append(ISpoolableDataArray<T> other);

        void Append(T[] data);
        /// <summary>
        /// Asks whether numElementsToAccept more items fit without forcing memory-pressure
        /// handling.
        /// </summary>
        bool CanAcceptDataWithoutMemoryThrashing(long numElementsToAccept);

        T[] GetDataAt(long nStartIndex, long nEndIndex);

        ISpoolableDataArray<T> GetRange(long start, long stop);

        // HDF5
        void SaveToHDF5Dataset(H5DataSetId target, H5DataTypeId type, long num_points_to_write = -1);

        void ReadFromHDF5Dataset(H5DataSetId dataset);

        void AppendToHDF5Dataset(H5DataSetId dataset, bool resave_completely, long num_points_to_save = -1);

        void CopyDataFrom(ISpoolableDataArray<T> other);

        bool AllDataHasBeenSpooledToDisk { get; }
        ISpoolableDataArray<T> Clone { get; }

        T[] ToCustomArray { get; }

    }

    /// <summary>
    /// Callbacks an array answers when memory pressure, defragmentation, memory release or shutdown
    /// is signalled.
    /// </summary>
    public interface ISpoolableDataArrayMemoryEventResponse
    {
        bool RespondToMemoryEvent();
        void RespondToDefragEvent();
        void RespondToMemoryReleaseEvent();
        void RespondToShutdownEvent();
        long GetMemoryBufferSize();
        void DumpStatistics();
        
    }
}
