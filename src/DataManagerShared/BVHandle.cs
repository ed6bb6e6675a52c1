/*
 * Defines a serializable base for handles identified by a string key, which also record the id of
 * the process that created them and the name of the Data Manager service hosting them. Equality,
 * the == and != operators and hashing all depend only on the key, so two handles with the same key
 * but different owners compare equal. The hash is computed from the key on first use and cached in
 * a field that is serialized along with the object. A nested comparer lets dictionaries and sets
 * match handles by key string, and a second compares plain strings ordinally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Runtime.Remoting.Contexts;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// A handle is valid in the context of the process that created it, and the Data Manager, though never directly in any other process.
    /// Do not share these between processes.
    /// </summary>
    [Serializable]
    public abstract class BVHandle
    {
        /// <summary>
        /// Process id captured at construction; IsOwnedBy and IsOwnedByMe compare against it.
        /// </summary>
        protected int _owning_process;
        protected string _owning_DataManager_Service;
        /// <summary>
        /// Zero means not yet computed; if the key's own hash happens to be zero, it is recomputed
        /// on every call.
        /// </summary>
        protected int _hash_code;
        
        public override int GetHashCode() 
        {
            if (_hash_code == 0)
            {
                _hash_code = _key.GetHashCode();
            }
            return _hash_code;
        }

        public override bool Equals(object obj)
        {
            if ((object)this == obj)
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            if (!(obj is BVHandle))
            {
                return false;
            }

            // all calls to getHasCode will deposit a precomputed
            // value into the hash_code field

            int h1 = ((BVHandle)obj).GetHashCode();
            int h2 = GetHashCode();

            // Both GetHashCode calls above have filled the caches; whichever branch runs, the
            // result comes from comparing the keys, so matching hashes alone never make two
            // handles equal.
            if (h2 != 0 && h1 != 0)
            {
                // cached hashes may collide or come from another process, so compare keys
                return _key.Equals(((BVHandle)obj)._key);
            }

            // something stumbled over our hash algorithm,
            // we will actually have to compare contents
            if (!_key.Equals(((BVHandle) obj)._key))
            {
                return false;
            }
            return true;
        }

        public static bool operator ==(BVHandle h1, BVHandle h2)
        {
            // Casting to object avoids re-entering this operator: null == null is true, null ==
            // handle is false, and a null right side is handled by Equals.
            if ((object)h1 == null && (object)h2 == null)
            {
                return true;
            }

            if ((object)h1 == null)
            {
                return false;
            }

            return h1.Equals((object)h2);
        }

        public static bool operator !=(BVHandle h1, BVHandle h2)
        {
            return !(h1 == h2);
        }

        internal string _key { get; set; }

        internal BVHandle(string key, int owning_process, string dmOwning_Service)
        {
            this._key = key;
            this._owning_process = owning_process;
            this._owning_DataManager_Service = dmOwning_Service; 
        }

        internal bool IsOwnedBy(int process_id)
        {
            return process_id == _owning_process;
        }

        internal string GetHostingDataManagerService
        {
            get
            {
                return _owning_DataManager_Service;
            }
        }

        public bool IsOwnedByMe()
        {
            // Compares against the id of the process running this code, so a handle deserialized
            // in another process reports false.
            return Process.GetCurrentProcess().Id == _owning_process;
        }

        public int OwningProcess
        {
            get
            {
                return _owning_process;
            }
        }

        public string OwningService
        {
            get
            {
                return _owning_DataManager_Service;
            }
        }

        public static IEqualityComparer<BVHandle> GetEqualityComparer()
        {
            return new BVHandleEqualityComparer();
        }

        private class BVHandleEqualityComparer : IEqualityComparer<BVHandle>
        {
            public bool Equals(BVHandle h1, BVHandle h2)
            {
                // Compares key strings with string ==, matching the hash below, which is also
                // derived from the key, so equal keys land in the same bucket.
                return h1._key == h2._key;
            }

            public int GetHashCode(BVHandle h)
            {
                return h.GetHashCode();
            }
        }

        internal class BVStringEqualityComparer : IEqualityComparer<string>
        {
            public bool Equals(string h1, string h2)
            {
                return String.Equals(h1, h2);
            }

            public int GetHashCode(string h)
            {
                return h.GetHashCode();
            }
        }
    }
}
