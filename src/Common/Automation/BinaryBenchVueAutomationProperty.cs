/*
 * Holds an opaque block of bytes for an automation property of the State type, kept in a spoolable
 * array, along with a reload path, a file dialog filter and extension, and per-language tooltips
 * for a file open button. ToArgMap and PropFromArgMap carry these through an ArgMap. On the way
 * out the bytes are compressed and Base64 encoded under a versioned key. On the way in they come
 * back either from that key or from raw bytes. The Value override routes the generic property
 * value to BinaryData, so writing Value replaces the stored block.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// BinaryBenchVueAutomationProperty
    /// </summary>
    public class BinaryBenchVueAutomationProperty : BenchVueAutomationProperty, IBinaryBenchVueAutomationProperty
    {
        #region Fields
        /// <summary>
        /// Backing store for BinaryData, where null means no data; the BinaryData setter owns it
        /// and disposes the old instance before replacing or clearing it.
        /// </summary>
        private ISpoolableDataArray<byte> _binaryData;
        private string _lastBinaryDataPath;
        /// <summary>
        /// These defaults pair a dialog filter with its extension; PropFromArgMap changes either
        /// one only when the map carries the matching key.
        /// </summary>
        private string _binaryDataFileNameFilter = ".state|*.state";
        private string _binaryDataFileExtension = ".state";
        private Dictionary<enumLanguages, string> _defaultFileOpenToolTip;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// BinaryBenchVueAutomationProperty
        /// </summary>
        public BinaryBenchVueAutomationProperty()
        {
            SupportsSweep = false;
            SupportsGet = true;
            SupportsSet = true;
            this.PropertyType = BenchVueAutomationPropertyTypes.State;
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Binary data.
        /// </summary>
        public byte[] BinaryData
        {
            get
            {
                // With no data the getter gives null, and ToArgMap relies on that to skip the data
                // entry.
                if (_binaryData == null)
                {
                    return null;
                }
                return _binaryData.ToCustomArray;
            }

            set
            {
                if (value != null)
                {
                    if (_binaryData != null)
                    {
                        // The previous spool is disposed before a new one takes its place, so the
                        // replaced array is released.
                        _binaryData.Dispose();
                    }
                    // Capacity is sized to the input: a 4096-byte value gives an array of capacity
                    // 4096, filled by the single Append that follows.
                    _binaryData = SpoolableArrayFactory<byte>.CreateWithCapacity(value.Length);
                    _binaryData.Append(value);
                }
                else
                {
                    // Assigning null releases and clears the stored data; assigning null when
                    // there is already no data does nothing.
                    if (_binaryData != null)
                    {
                        _binaryData.Dispose();
                        _binaryData = null;
                    }
                }
            }
        }

        /// <summary>
        /// FilePath for non serialized devices to reload
        /// </summary>
        public string LastStatePath
        {
            get { return _lastBinaryDataPath; }
            set { _lastBinaryDataPath = value; }
        }

        /// <summary>
        /// The FileOpen filter to use for the Import button.
        /// </summary>
        public string BinaryDataFileNameFilter
        {
            get { return _binaryDataFileNameFilter; }
            set { _binaryDataFileNameFilter = value; }
        }

        /// <summary>
        /// The fileExtension to use with the import and export buttons.
        /// </summary>
        public string BinaryDataFileExtension
        {
            get { return _binaryDataFileExtension; }
            set { _binaryDataFileExtension = value; }
        }

        /// <summary>
        /// The default ToolTip to display on a "binary file open" button.
        /// </summary>
        public Dictionary<enumLanguages, string> DefaultFileOpenToolTip
        {
            get { return _defaultFileOpenToolTip; }
            set { _defaultFileOpenToolTip = value; }
        }
        #endregion Properties
        #region Methods

        /// <summary>
        /// ToArgMap
        /// </summary>
        /// <returns></returns>
        public override Keysight.CommunicationsFabric.Protocol.ArgMap ToArgMap()
        {
            ArgMap argmap = base.ToArgMap();
            // Only the compressed form is written; the raw BinaryData key is never produced here,
            // though PropFromArgMap accepts it and prefers it.
            if (BinaryData != null)
            {
                // Convert to base 64 string for serialization, now compressed
                argmap["BinaryDataFileVer3"] = System.Convert.ToBase64String(Utility.Compress(BinaryData));
            }

            // These three entries are written even when their values are null.
            argmap["LastStatePath"] = LastStatePath;
            argmap["BinaryDataFileNameFilter"] = this.BinaryDataFileNameFilter;
            argmap["BinaryDataFileExtension"] = this.BinaryDataFileExtension;
            // Add the dictionary of default ToolTip for the "FileOpen" dialog button
            if (_defaultFileOpenToolTip != null && _defaultFileOpenToolTip.Count > 0)
            {
                ArgMap messageMap = new ArgMap();

                foreach (KeyValuePair<enumLanguages, string> item in _defaultFileOpenToolTip)
                {
                    // Tooltip languages are written as culture names through ToCultureName, and
                    // PropFromArgMap maps them back with ToEnumLanguages.
                    messageMap[item.Key.ToCultureName()] = item.Value;
                }

                argmap["DefaultFileOpenToolTip"] = messageMap;
            }

            return argmap;
        }

        /// <summary>
        ///  Builds the present argmap from an input ArgMap
        /// </summary>
        /// <param name="map">source argmap</param>
        public override void PropFromArgMap(Keysight.CommunicationsFabric.Protocol.ArgMap map)
        {
            // Data and path are cleared first, so a map lacking those keys leaves them null
            // instead of keeping earlier values; filter, extension and tooltips are not cleared
            // and keep their values when absent.
            this.BinaryData = null;
            this.LastStatePath = null;
            // Raw bytes under BinaryData take precedence, and the compressed Base64 form is read
            // only when that key is missing; a BinaryData entry that is not a byte array yields
            // null through the as cast.
            if (map.ContainsKey("BinaryData"))
            {
                this.BinaryData = map["BinaryData"] as byte[];
            }
            else if (map.ContainsKey("BinaryDataFileVer3"))
            {
                // From a base 64 string
                byte[] decompbytes = Utility.Decompress(System.Convert.FromBase64String(map["BinaryDataFileVer3"] as string));
                this.BinaryData = decompbytes;
            }
            if (map.ContainsKey("LastStatePath"))
            {
                this.LastStatePath = map["LastStatePath"] as string;
            }

            if (map.ContainsKey("BinaryDataFileNameFilter"))
            {
                this.BinaryDataFileNameFilter = map["BinaryDataFileNameFilter"] as string;
            }

            if (map.ContainsKey("BinaryDataFileExtension"))
            {
                this.BinaryDataFileExtension = map["BinaryDataFileExtension"] as string;
            }

            if (map.ContainsKey("DefaultFileOpenToolTip"))
            {
                // The tooltip dictionary is replaced rather than merged, and the entry is cast
                // straight to ArgMap, so any other type throws InvalidCastException.
                _defaultFileOpenToolTip = new Dictionary<enumLanguages, string>();
                ArgMap messageMap = (ArgMap)map["DefaultFileOpenToolTip"];
                foreach (string key in messageMap.Keys)
                {
                    _defaultFileOpenToolTip[key.ToEnumLanguages()] = (string)messageMap[key];
                }
            }
        }

        public override object Value
        {
            get
            {
                return this.BinaryData;
            }
            set
            {
                // The cast lets null through, which clears the data; a value of any type other
                // than byte[] throws InvalidCastException.
                this.BinaryData = (byte[])value;
            }
        }

        #endregion Methods
    }
}
