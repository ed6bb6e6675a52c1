using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager
{
    /// <summary>
    /// A Dataset namespace is a container in a Dataset for variables which are kept in individual Datasets.  This
    /// enables the copying of individual Datasets which may contain multiple traces with the same names as other Datasets.  To copy
    /// a variable into another Dataset as its own Dataset, a destination Dataset namespace is made and the variables which
    /// will work together are copied into the destination Dataset namespace as a unit.
    /// </summary>
    public class DatasetNamespace : Dataset
    {
        /// <summary>
        /// The dataset that holds this namespace. Its name forms part of this namespace's combined
        /// path.
        /// </summary>
        Dataset _containing_dataset;

        public DatasetNamespace(string name, string path, int owning_process, Dataset containing_dataset)
            : base(name, path, owning_process)
        {
            _containing_dataset = containing_dataset;
            //Namespace contains the path/outer dataset.  We need to adjust the path to be ds/subds
            _combined_path = Dataset.GetFullDatasetPath(path, containing_dataset.Name);
        }

        internal Dataset ContainingDataset
        {
            get { return _containing_dataset; }
        }

        /// <summary>
        /// The handle carries the combined path, not Path, so it addresses the namespace inside its
        /// containing dataset.
        /// </summary>
        public override DatasetHandle GetHandle()
        {
            return new DatasetHandle(_combined_path, _owning_process, DataManager.GetDMServiceName, Name);
        }

        /// <summary>
        /// Builds a copy of this namespace placed inside the given container, which is usually a
        /// snapshot of the outer dataset.
        /// </summary>
        internal Dataset GetSnapshot(Dataset container)
        {
            // DataManager.SnapshotLock is taken before this dataset's contents lock. Keeping that
            // order everywhere avoids two threads each holding one lock while waiting for the
            // other.
            lock (DataManager.SnapshotLock)
            {
                Dataset dataset = null;

                lock (_dataset_contents_lock_obj)
                {
                    dataset = new DatasetNamespace(Name, Path, Owner, container);
                    fill_in_snapshot_values(dataset);
                }

                return dataset;
            }
        }

        /// <summary>
        /// A namespace is stored only as part of its top-level dataset, so saving or reading one on
        /// its own always throws.
        /// </summary>
        public override void AppendToHDF5()
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.CONTAINING_DATASET_CANNOT_BE_SCOPED, "Dataset namespaces cannot be saved. Save the top level dataset instead.");

        }
        public override void SaveAsHDF5()
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.CONTAINING_DATASET_CANNOT_BE_SCOPED, "Dataset namespaces cannot be saved. Save the top level dataset instead.");
        }

        public override void ReadFromHDF5(DataManager theDataManager)
        {
            throw new DataManagerException(DataManagerException.ErrorNumberEnum.CONTAINING_DATASET_CANNOT_BE_READ_BY_ITSELF, "Dataset namespaces cannot be read from disk by themselved. Read the top level dataset instead.");
        }

    }
}
