// Stands in for the outside messaging library's value maps and encoders (Keysight.CommunicationsFabric):
// ArgMap (string-keyed map with typed getters), ArgList, the binary coder and Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Keysight.CommunicationsFabric.Protocol
{
    /// <summary>String-keyed map of wire values. Add and the indexer both add or overwrite. It is also a
    /// non-generic IDictionary, as callers hand it on as one.</summary>
    public class ArgMap : IDictionary<string, object>, IDictionary
    {
        readonly Dictionary<string, object> _map = new Dictionary<string, object>();

        public ArgMap() { }
        public ArgMap(IEnumerable<KeyValuePair<string, string>> items) { foreach (var kv in items) _map[kv.Key] = kv.Value; }
        public ArgMap(IEnumerable<KeyValuePair<string, double>> items) { foreach (var kv in items) _map[kv.Key] = kv.Value; }

        public object this[string key]
        {
            get { object v; return _map.TryGetValue(key, out v) ? v : null; }
            set { _map[key] = value; }
        }
        public ICollection<string> Keys => _map.Keys;
        public ICollection<object> Values => _map.Values;
        public int Count => _map.Count;
        public bool IsReadOnly => false;

        public void Add(string key, object value) { _map[key] = value; }
        public void Put(string key, object value) { _map[key] = value; }
        /// <summary>Merges every entry of other into this map (also as IDictionary).</summary>
        public void Add(ArgMap other) { if (other != null) foreach (var kv in other._map) _map[kv.Key] = kv.Value; }
        public void Add(IDictionary other) { if (other != null) foreach (DictionaryEntry kv in other) _map[Convert.ToString(kv.Key, CultureInfo.InvariantCulture)] = kv.Value; }
        public bool ContainsKey(string key) => key != null && _map.ContainsKey(key);
        public bool Contains(string key) => ContainsKey(key);
        public bool Remove(string key) => _map.Remove(key);
        public void Clear() => _map.Clear();
        public bool TryGetValue(string key, out object value) => _map.TryGetValue(key, out value);

        object IDictionary.this[object key] { get => this[(string)key]; set => _map[(string)key] = value; }
        ICollection IDictionary.Keys => _map.Keys;
        ICollection IDictionary.Values => _map.Values;
        bool IDictionary.IsFixedSize => false;
        void IDictionary.Add(object key, object value) => _map[(string)key] = value;
        bool IDictionary.Contains(object key) => key is string s && ContainsKey(s);
        IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)_map).GetEnumerator();
        void IDictionary.Remove(object key) => ((IDictionary)_map).Remove(key);
        void ICollection.CopyTo(Array array, int index) => ((IDictionary)_map).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => ((IDictionary)_map).SyncRoot;

        public object Get(string key, object defaultValue = null)
        {
            object v;
            return key != null && _map.TryGetValue(key, out v) && v != null ? v : defaultValue;
        }
        T Get<T>(string key, T defaultValue)
        {
            object v = Get(key);
            if (v == null) return defaultValue;
            if (v is T) return (T)v;
            return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }
        public string GetString(string key, string defaultValue = null) => Get(key, defaultValue);
        public bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
        public short GetShort(string key, short defaultValue = 0) => Get(key, defaultValue);
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public float GetFloat32(string key, float defaultValue = 0) => Get(key, defaultValue);
        public double GetFloat64(string key, double defaultValue = 0) => Get(key, defaultValue);
        public ArgMap GetArgMap(string key, ArgMap defaultValue = null) => Get(key) as ArgMap ?? defaultValue;
        public ArgList GetArgList(string key, ArgList defaultValue = null) => Get(key) as ArgList ?? defaultValue;
        /// <summary>The entry as a List of T (a stored list, array or ArgList is converted item by item).</summary>
        public List<T> GetList<T>(string key)
        {
            object v = Get(key);
            if (v == null || v is List<T>) return (List<T>)v;
            return ((IEnumerable)v).Cast<object>().Select(o => o is T || o == null ? (T)o : (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture)).ToList();
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => _map[item.Key] = item.Value;
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_map).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)_map).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_map).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _map.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _map.GetEnumerator();
    }

    /// <summary>Ordered list of wire values.</summary>
    public class ArgList : List<object>
    {
        public ArgList() { }
        public ArgList(int capacity) : base(capacity) { }
        public ArgList(IEnumerable<object> items) : base(items) { }
        public object Get(int index, object defaultValue = null) => index >= 0 && index < Count && this[index] != null ? this[index] : defaultValue;
    }

    /// <summary>
    /// Binary form of an ArgMap. Each value is a tag byte and its data: 0 null, 1..18 a scalar by TypeCode
    /// (enums go as their underlying number), 64 ArgMap (or any string-keyed dictionary), 65 ArgList (or any
    /// other list), 0x80|element tag a typed one-dimensional array. Values come back with their own types.
    /// </summary>
    public static class LxiBinaryObjectCoder
    {
        const byte MapTag = 64, ListTag = 65, ArrayFlag = 0x80;

        public static byte[] EncodeToBytes(ArgMap map)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                Write(w, map);
                w.Flush();
                return ms.ToArray();
            }
        }

        public static ArgMap ArgMapFromBytes(byte[] bytes)
        {
            using (var r = new BinaryReader(new MemoryStream(bytes)))
            {
                object v = Read(r);
                if (v != null && !(v is ArgMap)) throw new InvalidDataException("The bytes do not hold an ArgMap.");
                return (ArgMap)v;
            }
        }

        /// <summary>A deep copy made through the binary form, as a value travels between endpoints.</summary>
        internal static ArgMap Copy(ArgMap map) => map == null ? null : ArgMapFromBytes(EncodeToBytes(map));

        static byte TagOf(Type t)
        {
            if (typeof(ArgMap).IsAssignableFrom(t)) return MapTag;
            if (typeof(ArgList).IsAssignableFrom(t)) return ListTag;
            var tc = Type.GetTypeCode(t);
            return t.IsEnum || tc == TypeCode.Object || tc == TypeCode.DBNull ? (byte)0 : (byte)tc;
        }

        static Type TypeOf(byte tag) => tag == MapTag ? typeof(ArgMap) : tag == ListTag ? typeof(ArgList) : Type.GetType("System." + (TypeCode)tag);

        static void Write(BinaryWriter w, object v)
        {
            if (v == null) { w.Write((byte)0); return; }
            if (v is Enum) v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()), CultureInfo.InvariantCulture);
            var type = v.GetType();
            byte tag = TagOf(type);
            var array = v as Array;
            byte elementTag = array != null && array.Rank == 1 ? TagOf(type.GetElementType()) : (byte)0;
            if (elementTag != 0)
            {
                w.Write((byte)(ArrayFlag | elementTag));
                w.Write(array.Length);
                if (type.GetElementType().IsPrimitive)
                {
                    var bytes = new byte[Buffer.ByteLength(array)];
                    Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
                    w.Write(bytes);
                }
                else foreach (var item in array) Write(w, item);
                return;
            }
            if (tag == 0 && v is IDictionary) tag = MapTag;
            else if (tag == 0 && v is IEnumerable) tag = ListTag;
            w.Write(tag);
            switch (tag)
            {
                case MapTag:
                    var dict = (v as ArgMap)?.ToDictionary(kv => kv.Key, kv => kv.Value) ?? (IDictionary)v;
                    w.Write(dict.Count);
                    foreach (DictionaryEntry kv in dict) { w.Write(Convert.ToString(kv.Key, CultureInfo.InvariantCulture)); Write(w, kv.Value); }
                    break;
                case ListTag:
                    var items = ((IEnumerable)v).Cast<object>().ToList();
                    w.Write(items.Count);
                    foreach (var item in items) Write(w, item);
                    break;
                case 0: throw new NotSupportedException("A value of type " + type + " cannot be encoded.");
                default: WriteScalar(w, (TypeCode)tag, v); break;
            }
        }

        static void WriteScalar(BinaryWriter w, TypeCode tc, object v)
        {
            switch (tc)
            {
                case TypeCode.Boolean: w.Write((bool)v); break;
                case TypeCode.Char: w.Write((char)v); break;
                case TypeCode.SByte: w.Write((sbyte)v); break;
                case TypeCode.Byte: w.Write((byte)v); break;
                case TypeCode.Int16: w.Write((short)v); break;
                case TypeCode.UInt16: w.Write((ushort)v); break;
                case TypeCode.Int32: w.Write((int)v); break;
                case TypeCode.UInt32: w.Write((uint)v); break;
                case TypeCode.Int64: w.Write((long)v); break;
                case TypeCode.UInt64: w.Write((ulong)v); break;
                case TypeCode.Single: w.Write((float)v); break;
                case TypeCode.Double: w.Write((double)v); break;
                case TypeCode.Decimal: w.Write((decimal)v); break;
                case TypeCode.DateTime: w.Write(((DateTime)v).ToBinary()); break;
                case TypeCode.String: w.Write((string)v); break;
            }
        }

        static object Read(BinaryReader r)
        {
            byte tag = r.ReadByte();
            if ((tag & ArrayFlag) != 0)
            {
                var elementType = TypeOf((byte)(tag & ~ArrayFlag));
                int n = r.ReadInt32();
                var array = Array.CreateInstance(elementType, n);
                if (elementType.IsPrimitive) Buffer.BlockCopy(r.ReadBytes(Buffer.ByteLength(array)), 0, array, 0, Buffer.ByteLength(array));
                else for (int i = 0; i < n; i++) array.SetValue(Read(r), i);
                return array;
            }
            switch (tag)
            {
                case 0: return null;
                case MapTag:
                    var map = new ArgMap();
                    for (int i = r.ReadInt32(); i > 0; i--) { string key = r.ReadString(); map[key] = Read(r); }
                    return map;
                case ListTag:
                    int count = r.ReadInt32();
                    var list = new ArgList(count);
                    for (int i = 0; i < count; i++) list.Add(Read(r));
                    return list;
            }
            switch ((TypeCode)tag)
            {
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Char: return r.ReadChar();
                case TypeCode.SByte: return r.ReadSByte();
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.UInt16: return r.ReadUInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.UInt32: return r.ReadUInt32();
                case TypeCode.Int64: return r.ReadInt64();
                case TypeCode.UInt64: return r.ReadUInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.Decimal: return r.ReadDecimal();
                case TypeCode.DateTime: return DateTime.FromBinary(r.ReadInt64());
                case TypeCode.String: return r.ReadString();
            }
            throw new InvalidDataException("Unknown value tag " + tag + ".");
        }
    }

    /// <summary>JSON text of an ArgMap: objects are ArgMaps, arrays ArgLists, whole numbers int (long when larger).</summary>
    public static class Json
    {
        public static string Encode(ArgMap map) => JsonConvert.SerializeObject(map);

        public static object DecodeToMap(string json) => FromToken(JToken.Parse(json));

        static object FromToken(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var map = new ArgMap();
                    foreach (var p in (JObject)t) map[p.Key] = FromToken(p.Value);
                    return map;
                case JTokenType.Array: return new ArgList(t.Select(FromToken));
                case JTokenType.Integer:
                    long l = (long)t;
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return ((JValue)t).Value;
            }
        }
    }
}
