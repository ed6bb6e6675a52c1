/*
 * Describes a layout section that lists metadata items for export. Each item ties a dataset, data
 * or variable handle to a metadata type, an export label and an optional custom key.
 * MetadataLayout keeps its entries in a list guarded by _SyncObject: AddMetadata appends,
 * MetadataEntries returns a copy, and ToArgMap nests each entry's own ArgMap in an ArgList under
 * one key. The protected ArgMap constructors rebuild the same structure, so a layout written by
 * ToArgMap can be restored entry by entry. Entries built through the public constructors must have
 * a non-empty label; restored entries are not checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class MetadataLayout : LayoutElement
    {
        /// <summary>
        /// Entries in insertion order; every read or write of this list goes through a lock on
        /// _SyncObject, so callers never see it directly.
        /// </summary>
        private  List<MetadataLayoutEntity> _Entity;
        private  const string MetadataLayoutEntityCollectionArgKey = "MetadataLayoutEntityCollection";

        public MetadataLayout(string label, LayoutElementFormator formator = null) : base(label, formator)
        {
            _Entity = new List<MetadataLayoutEntity>();
        }

        /// <summary>
        /// Restores a layout from the map ToArgMap produced; a map without the collection key
        /// yields an empty entry list.
        /// </summary>
        protected MetadataLayout(ArgMap oKfmap) : base(oKfmap)
        {
            _Entity = new List<MetadataLayoutEntity>();

            if (oKfmap.ContainsKey(MetadataLayoutEntityCollectionArgKey))
            {
                foreach (ArgMap oArgMap in oKfmap[MetadataLayoutEntityCollectionArgKey] as ArgList)
                {
                    // The entity's ArgMap constructor is protected, so it is reached by reflection
                    // with NonPublic in the binding flags; a plain new would not compile here.
                    MetadataLayoutEntity oEntity = (MetadataLayoutEntity)Activator.CreateInstance(typeof(MetadataLayoutEntity),
                                                                                                  System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                                                                                                  null,
                                                                                                  new object[] { oArgMap }, null);
                    _Entity.Add(oEntity);
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate while other threads add
        /// entries; the entity objects themselves are shared, not copied.
        /// </summary>
        public MetadataLayoutEntity[] MetadataEntries
        {
            get
            {
                MetadataLayoutEntity[] oEntry = null;
                lock (_SyncObject)
                {
                    oEntry = _Entity.ToArray();
                }
                return oEntry;
            }
        }

        /// <summary>
        /// Each overload records typeof(T) as the metadata type and binds exactly one kind of
        /// handle; the entity constructor throws DataManagerException if ExportLabel is null or
        /// empty, and nothing is added then.
        /// </summary>
        public void AddMetadata<T>(DatasetHandle handle, string ExportLabel,  string custom_key = null) where T : Metadata
        {
            lock (_SyncObject)
            {
               
                MetadataLayoutEntity oNewEntity = new MetadataLayoutEntity(typeof(T), handle,  ExportLabel , custom_key);
                _Entity.Add(oNewEntity);
            }
        }

        public void AddMetadata<T>(DataHandle handle, string ExportLabel, string custom_key = null) where T : Metadata
        {
            lock (_SyncObject)
            {

                MetadataLayoutEntity oNewEntity = new MetadataLayoutEntity(typeof(T), handle, ExportLabel, custom_key);
                
                _Entity.Add(oNewEntity);
            }
        }

        public void AddMetadata<T>(VarHandle handle, string ExportLabel,  string custom_key = null) where T : Metadata
        {
            lock (_SyncObject)
            {

                MetadataLayoutEntity oNewEntity = new MetadataLayoutEntity(typeof(T), handle,ExportLabel , custom_key);
                
                _Entity.Add(oNewEntity);
            }
        }

        /// <summary>
        /// Base state and entries are written under one lock, so the map reflects a single
        /// consistent snapshot even while AddMetadata runs on another thread.
        /// </summary>
        internal override ArgMap ToArgMap()
        {
            ArgMap oMap = null;
                
            lock (_SyncObject)
            {
                oMap = base.ToArgMap();

                // With no entries the collection key is left out, and the ArgMap constructor then
                // starts with an empty list, so both cases read back the same.
                if (_Entity.Count() > 0)
                {
                    var oEntries = new ArgList();

                    foreach (MetadataLayoutEntity oobj in _Entity)
                    {
                        oEntries.Add(oobj.ToArgMap());
                    }
                    oMap[MetadataLayoutEntityCollectionArgKey] = oEntries;
                }

            }

            return oMap;

        }
    }

    /// <summary>
    /// One metadata item to export. The public constructors set only one of the three handles,
    /// leaving the other two null; ToArgMap writes only the handles that are set.
    /// </summary>
    public class MetadataLayoutEntity
    {
        private DatasetHandle _datasetHandle;
        private DataHandle _dataHandle;
        private VarHandle _varHandle;

        /// <summary>
        /// Holds whatever Type was passed in; the generic constraint to Metadata is applied only by
        /// MetadataLayout.AddMetadata, not here.
        /// </summary>
        private Type _mataDataType;

        private string _ExportLabel;
        private string _CustomKey;

        private const string DatasetHandleArgKey = "DatasetHandle";
        private const string DataHandleArgKey = "DataHandle";
        private const string VariableHandleArgKey = "VariableHandle";
        private const string MetadataTypeArgKey = "MetadataType";
        private const string ExportLabelArgKey = "ExportLabel";
        private const string CustomArgKey = "CustomKey";


        /// <summary>
        /// The three public constructors differ only in which handle field they fill; each rejects
        /// a null or empty export label with InputLayoutEntityLabelNotProvided.
        /// </summary>
        public MetadataLayoutEntity(Type oType,DatasetHandle handle, string ExportLabel, string custom_key = null)
        {
            _datasetHandle = handle;
            _mataDataType = oType;
            _ExportLabel = ExportLabel;
            _CustomKey = custom_key;

            if (string.IsNullOrEmpty(_ExportLabel))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.InputLayoutEntityLabelNotProvided,
                                               "Label for metadata layout entry is not provided");
            }
        }

        public MetadataLayoutEntity(Type oType, DataHandle handle,  string ExportLabel, string custom_key = null)
        {
            _dataHandle = handle;
            _mataDataType = oType;

            _ExportLabel = ExportLabel;
            _CustomKey = custom_key;

            if (string.IsNullOrEmpty(_ExportLabel))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.InputLayoutEntityLabelNotProvided,
                                               "Label for metadata layout entry is not provided");
            }
        }

        public MetadataLayoutEntity(Type oType, VarHandle handle, string ExportLabel, string custom_key = null)
        {
            _varHandle = handle;
            _mataDataType = oType;

            _ExportLabel = ExportLabel;
            _CustomKey = custom_key;

            if (string.IsNullOrEmpty(_ExportLabel))
            {
                throw new DataManagerException(DataManagerException.ErrorNumberEnum.InputLayoutEntityLabelNotProvided,
                                               "Label for metadata layout entry is not provided");
            }
        }

        /// <summary>
        /// Rebuilds an entity from ToArgMap output; each key is optional, and a missing key leaves
        /// its field null, including the label, which is not validated on this path.
        /// </summary>
        protected MetadataLayoutEntity(ArgMap oKfmap)
        {
            if (oKfmap.ContainsKey(DatasetHandleArgKey))
            {
                ArgMap oMap = oKfmap[DatasetHandleArgKey] as ArgMap;
                _datasetHandle = DatasetHandle.GetDatasetHandleFromArgmap(oMap);
            }

            if (oKfmap.ContainsKey(DataHandleArgKey))
            {
                ArgMap oMap = oKfmap[DataHandleArgKey] as ArgMap;
                _dataHandle = DataHandle.GetDataHandleFromArgmap(oMap);
            }

            if (oKfmap.ContainsKey(VariableHandleArgKey))
            {
                ArgMap oMap = oKfmap[VariableHandleArgKey] as ArgMap;
                 _varHandle = VarHandle.GetVarHandleFromArgmap(oMap);
            }

            if (oKfmap.ContainsKey(ExportLabelArgKey))
            {
                _ExportLabel = oKfmap[ExportLabelArgKey] as string;
            }

            if (oKfmap.ContainsKey(CustomArgKey))
            {
                _CustomKey = oKfmap[CustomArgKey] as string;
            }

            if (oKfmap.ContainsKey(MetadataTypeArgKey))
            {
                // The type is written as Type.ToString(), the full name without an assembly part,
                // and Type.GetType returns null when that name cannot be resolved, leaving
                // MetadataType null.
                _mataDataType = Type.GetType(oKfmap[MetadataTypeArgKey] as string);
            }


        }

        public DatasetHandle datasetHandle { get { return _datasetHandle; } set { _datasetHandle = value; } }

        public DataHandle dataHandle { get { return _dataHandle; } set { _dataHandle = value; } }

        public VarHandle varHandle { get { return _varHandle; } set { _varHandle = value; } }

        public string ExportLabel { get { return _ExportLabel; } set { _ExportLabel = value; } }
        public string CustomKey { get { return _CustomKey; } set { _CustomKey = value; } }
        public Type MetadataType { get { return _mataDataType; } set { _mataDataType = value; } }


        /// <summary>
        /// Each handle is serialized into its own nested ArgMap under a separate key, so the
        /// constructor can tell which handle kind was set.
        /// </summary>
        internal ArgMap ToArgMap()
        {
            
            ArgMap oMap = new ArgMap();

            if (_datasetHandle != null)
            {
                ArgMap oTempMap = new ArgMap();
                _datasetHandle.AddToArgMap(oTempMap);

                oMap[DatasetHandleArgKey] = oTempMap;
            }

            if (_dataHandle != null)
            {
                ArgMap oTempMap = new ArgMap();
                _dataHandle.AddToArgMap(oTempMap);

                oMap[DataHandleArgKey] = oTempMap;
            }

            if (_varHandle != null)
            {
                ArgMap oTempMap = new ArgMap();
                _varHandle.AddToArgMap(oTempMap);

                oMap[VariableHandleArgKey] = oTempMap;
            }

            if (_mataDataType != null)
            {
                // Stored as the type's full name, the form the ArgMap constructor passes to
                // Type.GetType.
                oMap[MetadataTypeArgKey] = _mataDataType.ToString();
            }

            // Empty label and custom key are omitted rather than written as empty strings; on
            // reading, a missing key leaves the field null.
            if (!string.IsNullOrEmpty(_ExportLabel) )
            {
                oMap[ExportLabelArgKey] = _ExportLabel;
            }

            if (!string.IsNullOrEmpty(_CustomKey))
            {
                oMap[CustomArgKey] = _CustomKey;
            }

            return oMap;
        }
    }
}
