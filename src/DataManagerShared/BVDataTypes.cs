using System;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// This implicit type converter lets us make a variable look like it is a 
    /// long for purposes of allocation, and have other users think it's just 
    /// a long.  We can't use typedef because a user could pass a long instead
    /// of this AllocLengthDataType - That's what 'implicit' is all about.  It
    /// makes the interface more convenient to use - by not requiring any extra
    /// syntax from client code.
    /// The advantage of using a struct instead of a class is that typedef only
    /// converts it when a long is expected (e.g. Clone( 45 )); there's no memory
    /// allocation overhead from creating a class per instance.
    /// </summary>
    public struct AllocLengthDataType
    {
        /// <summary>
        /// The value. No validation.
        /// </summary>
        private long _value;
        /// <summary>The value. No validation. </summary>
        public long Value 
        { 
            get { return _value; } 
            // Any long is stored as given, including zero or negative values.
            // default(AllocLengthDataType) holds 0.
            set { _value = value; }
        }
        /// <summary>
        /// Representing the length that is used when allocating a BVDataItem or a class 
        /// that inherits from BVDataItem.
        /// To be used instead of passing a long.
        /// </summary>
        /// <param name="n">value</param>
        public AllocLengthDataType(long n) { _value = n; }
        /// <summary>
        /// Allows implicit conversion from a long.
        /// </summary>
        /// <param name="n">A long.</param>
        public static implicit operator AllocLengthDataType(long n)
        {
            // This lets a plain long be passed wherever an allocation length is expected, as in
            // Clone(45). There is no implicit conversion back, so callers read Value.
            return new AllocLengthDataType(n);
        }
    }

    /// <summary>
    /// A user defined attribute.  This tells BVDataItem that it is used
    /// in an ArgMap, which puts the variable into the ArgMap, and assigns
    /// the ArgMap_Key description attributes, and a bit of logic controlled
    /// by the AsArg attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class KeysAttribute : System.Attribute
    {
        /// <summary>
        /// The bundle key and the argmap key are stored separately so the two formats can use
        /// different names.
        /// </summary>
        string _bundle_key;
        string _argmap_key;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">Key which is used for both xml and HDF5.</param>
        public KeysAttribute(string key)
        {
            _bundle_key = key;
            // With a single key, both formats use the same name.
            _argmap_key = key;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">Key which is used for xml.</param>
        /// <param name="argmap_key">Key which is used for HDF5.</param>
        public KeysAttribute(string key, string argmap_key)
        {
            _bundle_key = key;
            // With two keys, the second one is used only for ArgMaps.
            _argmap_key = argmap_key;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keys">The bundle key, then optionally the argmap key (else the same).</param>
        public KeysAttribute(string[] keys) : this(keys[0], keys[keys.Length - 1])
        {
        }
        /// <summary>
        /// Optional Key used in Bundles.
        /// </summary>
        public string BundleKey { get { return _bundle_key; } set { _bundle_key = value; } }
        /// <summary>
        /// Optional Key used in ArgMaps.
        /// </summary>
        public string ArgmapKey { get { return _argmap_key; } set { _argmap_key = value; } }
    }
}
