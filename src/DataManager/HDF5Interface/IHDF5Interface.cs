using HDF5DotNet;

namespace Keysight.BenchVue.DataManager.HDF5Interface
{
    /// <summary>
    /// an item that can be saved to an HDF5 location
    /// </summary>
    public interface IHDF5Interface
    {
        /// <summary>
        /// appending defaults to false, so a plain call writes without appending.
        /// </summary>
        void SaveToHDF5(H5LocId target, bool appending = false);
    }
}
