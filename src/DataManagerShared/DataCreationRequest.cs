/*
 * Packs a request to create a named data item, with optional data and metadata bundles, into an
 * ArgMap and rebuilds it on the other side. ToArgMap and FromArgMap use the same three keys. A
 * null bundle is left out of the map rather than stored as a value, so on reading, the key check
 * finds no entry and that bundle stays null.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class DataCreationRequest
    {
        private const string data_name_string = "BVDataName";
        private const string data_data_string = "BVDatadata";
        private const string data_metadata_string = "BVDataMetadata";

        public string Name { get; set; }
        public BVDataBundle Data { get; set; }
        public BVDataBundle Metadata { get; set; }

        /// <summary>
        /// The other two constructors chain here, so Name is always set before Data or Metadata is
        /// assigned.
        /// </summary>
        public DataCreationRequest(string name)
        {
            Name = name;
	        this.Metadata = null;
	        Data = null;
	    }
        public DataCreationRequest(string name, BVDataBundle data) : this(name)
        {
            Data = data;
        }
        public DataCreationRequest(string name, BVDataBundle data, BVDataBundle metadata) : this(name)
        {
            Data = data;
            this.Metadata = metadata;
        }

        public ArgMap ToArgMap()
        {
            ArgMap payload = new ArgMap();
            payload[data_name_string] = Name;
            if (Data != null)
            {
                ArgMap data_argmap = new ArgMap();
                data_argmap.AddDataBundle(Data);
                payload[data_data_string] = data_argmap;
            }
            if (Metadata != null)
            {
                ArgMap meta_argmap = new ArgMap();
                meta_argmap.AddDataBundle(Metadata);
                payload[data_metadata_string] = meta_argmap;
            }
            return payload;
        }

        public static DataCreationRequest FromArgMap(ArgMap payload)
        {
            DataCreationRequest req = new DataCreationRequest(payload.GetString(data_name_string));
            if (payload.ContainsKey(data_data_string))
            {
                // Each bundle travels wrapped in its own nested ArgMap. A value under this key
                // that is not an ArgMap fails the cast with an InvalidCastException.
                ArgMap data_argmap = (ArgMap)payload[data_data_string];
                req.Data = data_argmap.GetDataBundle();
            }
            if (payload.ContainsKey(data_metadata_string))
            {
                ArgMap meta_data_argmap = (ArgMap)payload[data_metadata_string];
                req.Metadata = meta_data_argmap.GetDataBundle();
            }
            return req;
        }
    }
}
