using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Keysight.BenchVue.DataManagerShared;
using System.Diagnostics;
namespace Keysight.BenchVue.DataManager.FileExport
{
    /// <summary>
    /// This class holds all document information used when exporting data/chart
    /// </summary>
    public class ExportDocumentData : GroupLayoutData
    {
        /// <summary>
        /// Datasets this document loaded from disk while restoring handles. Dispose deletes the
        /// ones it owns.
        /// </summary>
        private List<DatasetHandle> _datasetHandles = new List<DatasetHandle>();
        internal ExportDocumentData(DataManager oDataManager, BVDocument oDocument, FileExportTypeEnum exportTarget) : 
            base(oDataManager, oDocument, exportTarget, null)
        {
        }
        /// <summary>
        /// Returns a restored dataset handle from a given dataset handle.  This is used to 
        /// restore dataset handles associated with a document after the application has been
        /// restarted
        /// </summary>
        public DatasetHandle RestoreDatasetHandle(DatasetHandle datasetHandle, DataManager dataManager)
        {
            DatasetHandle ret = null;
            // First search the datasets that are already loaded. Full paths are compared
            // case-insensitively, so relative and absolute forms of the same name match.
            DatasetInfoStruct[] datasetInfoArray = dataManager.GetDatasetInfoArray();
            
            foreach (DatasetInfoStruct info in datasetInfoArray)
            {
                string infoFullName = Path.GetFullPath(info.handle.Name);
                string handleFullName = Path.GetFullPath(datasetHandle.Name);


                if (string.Compare(infoFullName, handleFullName, true) == 0)
                {
                    // Found the handle, since name are equal
                    if (datasetHandle.IsNamespace)
                    {
                        
                        // For a namespace handle, return the namespace inside the matched dataset,
                        // not the dataset itself.
                        ret = dataManager.GetDatasetFromHandle(info.handle).GetNamespaceHandle(datasetHandle.Namespace);
                        
                        break;
                    }
                    else
                    {
                        ret = info.handle;
                        break;
                    }
                }
            }

            // If the dataset is not loaded, look for the file on disk. For example, the name
            // "C:\data\run1" gives name "run1", folderName "C:\data\" and save_location "C:\data",
            // and the file checked is "C:\data\run1.Hdf5".
            if (ret == null)
            {
                // Cannot find, try if dataset dataset is available
                string name = Path.GetFileName(datasetHandle.Name);
                string folderName = datasetHandle.Name.Substring(0, datasetHandle.Name.LastIndexOf(name));
                string save_location = Path.GetDirectoryName(folderName);
                if (File.Exists(Path.Combine(folderName, name + ".Hdf5")))
                {
                    ret = dataManager.AddDataset(name, save_location, Process.GetCurrentProcess().Id);

                    if (ret != null)
                    {
                        // The handle is recorded before RestoreData, so it is already in the list
                        // for Dispose if restoring throws.
                        _datasetHandles.Add(ret);

                        dataManager.RestoreData(ret);

                        if (datasetHandle.IsNamespace)
                        {
                            ret = dataManager.GetDatasetFromHandle(ret).GetNamespaceHandle(datasetHandle.Namespace);
                        }
                    }
                }
            }

            // Null when the dataset is neither loaded nor found on disk.
            return ret;
        }
        /// <summary>
        /// Returns a restored var handle from a given var handle.  This is used to 
        /// restore var handles associated with a document after the application has been
        /// restarted
        /// </summary>
        public VarHandle RestoreVarHandle(VarHandle varHandle, DataManager dataManager)
        {
            // The document's reference dataset takes precedence over the dataset stored in
            // varHandle. The stored dataset is restored only when there is no reference dataset.
            // Returns null when no dataset is found.
            VarHandle ret = null;
            DatasetHandle datasetHandle = null;
            BVDocument doc = _LayoutElement.Document;

            if (doc != null)
            {
                datasetHandle = doc.ReferenceDataset;
            }

            if (datasetHandle == null)
            {
                datasetHandle = RestoreDatasetHandle(varHandle.Dataset, dataManager);
            }
            
            if (datasetHandle != null)
            {
                ret = dataManager.GetVariable(datasetHandle, varHandle.Name);
            }

            return ret;
        }
        /// <summary>
        /// Returns a restored data handle from a given data handle.  This is used to 
        /// restore data handles associated with a document after the application has been
        /// restarted
        /// </summary>
        public DataHandle RestoreDataHandle(DataHandle dataHandle, DataManager dataManager)
        {
            // Uses the same dataset lookup order as RestoreVarHandle.
            DataHandle ret = null;
            DatasetHandle datasetHandle = null;
            BVDocument doc = _LayoutElement.Document;

            if (doc != null)
            {
                datasetHandle = doc.ReferenceDataset;
            }

            if (datasetHandle == null)
            {
                datasetHandle = RestoreDatasetHandle(dataHandle.Dataset, dataManager);
            }

            if (datasetHandle != null)
            {
                ret = dataManager.GetDataHandle(datasetHandle, dataHandle.Name);
            }

            return ret;
        }
        /// <summary>
        /// Releases resources associated with this instance
        /// </summary>
        public override void Dispose()
        {
            foreach (DatasetHandle handle in _datasetHandles)
            {
                // Deletes only whole datasets this process owns. Namespace handles point into a
                // dataset and are skipped. Errors are ignored so the remaining handles are still
                // processed.
                if (handle.IsOwnedByMe() && !handle.IsNamespace)
                {
                    try
                    {
                        _DataManager.DeleteDataset(handle);
                    }
                    catch
                    {
                        // We are just deleting the dataset, whatever happens we will ignore and continue.
                    }
                }
            }

            _datasetHandles.Clear();
            base.Dispose();
        }
    }

}
