// Stands in for HDF5DotNet, the .NET wrapper of the HDF5 C library: only the members this program calls. Each one
// P/Invokes Debian's libhdf5 1.10 (libhdf5-103-1; hid_t is 64-bit); a negative return throws an H5*Exception.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace HDF5DotNet
{
    // ---- identifiers (hid_t) ----
    public class H5Id { public long Id { get; } internal H5Id(long id) { Id = id; } public override string ToString() => Id.ToString(); }
    public class H5LocId : H5Id { internal H5LocId(long id) : base(id) { } }
    public class H5ObjectWithAttributes : H5LocId { internal H5ObjectWithAttributes(long id) : base(id) { } }
    public class H5FileOrGroupId : H5ObjectWithAttributes { internal H5FileOrGroupId(long id) : base(id) { } }
    public class H5FileId : H5FileOrGroupId { internal H5FileId(long id) : base(id) { } }
    public class H5GroupId : H5FileOrGroupId { internal H5GroupId(long id) : base(id) { } }
    public class H5DataSetId : H5ObjectWithAttributes { internal H5DataSetId(long id) : base(id) { } }
    public class H5DataTypeId : H5Id { internal H5DataTypeId(long id) : base(id) { } }
    public class H5DataSpaceId : H5Id { internal H5DataSpaceId(long id) : base(id) { } }
    public class H5AttributeId : H5Id { internal H5AttributeId(long id) : base(id) { } }
    public class H5PropertyListId : H5Id
    {
        public H5PropertyListId(H5P.Template template) : base((long)template) { }
        internal H5PropertyListId(long id) : base(id) { }
    }

    // ---- exceptions: the library reports failure by a negative return ----
    public class H5Exception : Exception { public H5Exception(string message) : base(message) { } }
    public class H5GopenException : H5Exception { public H5GopenException(string m) : base(m) { } }
    public class H5GcreateException : H5Exception { public H5GcreateException(string m) : base(m) { } }
    public class H5DopenException : H5Exception { public H5DopenException(string m) : base(m) { } }
    public class H5DcreateException : H5Exception { public H5DcreateException(string m) : base(m) { } }
    public class H5AcreateException : H5Exception { public H5AcreateException(string m) : base(m) { } }
    public class H5AopenException : H5Exception { public H5AopenException(string m) : base(m) { } }
    public class H5AopenByNameException : H5Exception { public H5AopenByNameException(string m) : base(m) { } }
    public class H5OgetInfoByNameException : H5Exception { public H5OgetInfoByNameException(string m) : base(m) { } }
    public class H5LgetNameByIndexException : H5Exception { public H5LgetNameByIndexException(string m) : base(m) { } }

    /// <summary>hobj_ref_t: an object reference as the file stores it (an address).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ObjectReference { public ulong Address; }

    /// <summary>A managed array (any rank) handed to a read or write; it is pinned for the call.</summary>
    public class H5Array<T>
    {
        internal readonly Array Data;
        public H5Array(Array data) { Data = data; }
    }

    public enum H5IndexType { UNKNOWN = -1, NAME = 0, CRT_ORDER = 1 }
    public enum H5IterationOrder { UNKNOWN = -1, INCREASING = 0, DECREASING = 1, NATIVE = 2 }
    public enum H5ObjectType { UNKNOWN = -1, GROUP = 0, DATASET = 1, NAMED_DATATYPE = 2 }
    public class H5ObjectInfo { public H5ObjectType objectType { get; internal set; } }
    public class H5GInfo { public long nLinks { get; internal set; } }

    public static class H5
    {
        public static void GarbageCollect() => Native.Check(Native.H5garbage_collect(), "H5garbage_collect");
        public static void Close() => Native.Check(Native.H5close(), "H5close");
    }

    public static class H5F
    {
        public enum CreateMode : uint { ACC_TRUNC = 2, ACC_EXCL = 4 }
        public enum OpenMode : uint { ACC_RDONLY = 0, ACC_RDWR = 1 }
        public enum Scope { LOCAL = 0, GLOBAL = 1 }
        public static H5FileId create(string path, CreateMode mode) => new H5FileId(Native.Check(Native.H5Fcreate(path, (uint)mode, 0, 0), "H5Fcreate", path));
        public static H5FileId open(string path, OpenMode mode) => new H5FileId(Native.Check(Native.H5Fopen(path, (uint)mode, 0), "H5Fopen", path));
        public static void close(H5FileId id) => Native.Check(Native.H5Fclose(id.Id), "H5Fclose");
        public static void flush(H5Id id, Scope scope) => Native.Check(Native.H5Fflush(id.Id, (int)scope), "H5Fflush");
        public static bool is_hdf5(string path) => Native.Check(Native.H5Fis_hdf5(path), "H5Fis_hdf5", path) > 0;
    }

    public static class H5G
    {
        public static H5GroupId create(H5LocId loc, string name) => new H5GroupId(Native.Check(Native.H5Gcreate2(loc.Id, name, 0, 0, 0), "H5Gcreate2", name));
        public static H5GroupId open(H5LocId loc, string name) => new H5GroupId(Native.Check(Native.H5Gopen2(loc.Id, name, 0), "H5Gopen2", name));
        public static void close(H5GroupId id) => Native.Check(Native.H5Gclose(id.Id), "H5Gclose");
        public static H5GInfo getInfo(H5GroupId id)
        {
            var info = new long[4]; // H5G_info_t: storage_type (padded), nlinks, max_corder, mounted
            Native.Check(Native.H5Gget_info(id.Id, info), "H5Gget_info");
            // Only nLinks is filled in. The storage type, maximum creation order and mounted flag
            // that H5Gget_info also returns are dropped here, whereas HDF5DotNet's H5GInfo carries
            // them as well.
            return new H5GInfo { nLinks = info[1] };
        }
        public static ulong getNumObjects(H5GroupId id) { Native.Check(Native.H5Gget_num_objs(id.Id, out ulong n), "H5Gget_num_objs"); return n; }
    }

    public static class H5D
    {
        public static H5DataSetId create(H5LocId loc, string name, H5DataTypeId type, H5DataSpaceId space) => Create(loc, name, type.Id, space, 0, 0, 0);
        public static H5DataSetId create(H5LocId loc, string name, H5T.H5Type type, H5DataSpaceId space) => Create(loc, name, H5T.Global(type), space, 0, 0, 0);
        public static H5DataSetId create(H5LocId loc, string name, H5DataTypeId type, H5DataSpaceId space,
            H5PropertyListId linkCreate, H5PropertyListId createPlist, H5PropertyListId accessPlist)
            => Create(loc, name, type.Id, space, linkCreate.Id, createPlist.Id, accessPlist.Id);
        static H5DataSetId Create(H5LocId loc, string name, long type, H5DataSpaceId space, long lcpl, long dcpl, long dapl)
            => new H5DataSetId(Native.Check(Native.H5Dcreate2(loc.Id, name, type, space.Id, lcpl, dcpl, dapl), "H5Dcreate2", name));
        public static H5DataSetId open(H5LocId loc, string name) => new H5DataSetId(Native.Check(Native.H5Dopen2(loc.Id, name, 0), "H5Dopen2", name));
        public static void close(H5DataSetId id) => Native.Check(Native.H5Dclose(id.Id), "H5Dclose");
        public static H5DataSpaceId getSpace(H5DataSetId id) => new H5DataSpaceId(Native.Check(Native.H5Dget_space(id.Id), "H5Dget_space"));
        public static H5DataTypeId getType(H5DataSetId id) => new H5DataTypeId(Native.Check(Native.H5Dget_type(id.Id), "H5Dget_type"));
        public static void setExtent(H5DataSetId id, long[] dims) => Native.Check(Native.H5Dset_extent(id.Id, Native.Dims(dims)), "H5Dset_extent");
        public static void read<T>(H5DataSetId id, H5DataTypeId memType, H5Array<T> buf)
            => Native.Pinned(buf.Data, p => Native.Check(Native.H5Dread(id.Id, memType.Id, 0, 0, 0, p), "H5Dread"));
        public static void read<T>(H5DataSetId id, H5DataTypeId memType, H5DataSpaceId memSpace, H5DataSpaceId fileSpace, H5PropertyListId xfer, H5Array<T> buf)
            => Native.Pinned(buf.Data, p => Native.Check(Native.H5Dread(id.Id, memType.Id, memSpace.Id, fileSpace.Id, xfer.Id, p), "H5Dread"));
        public static void write<T>(H5DataSetId id, H5DataTypeId memType, H5Array<T> buf)
            => Native.Pinned(buf.Data, p => Native.Check(Native.H5Dwrite(id.Id, memType.Id, 0, 0, 0, p), "H5Dwrite"));
        public static void write<T>(H5DataSetId id, H5DataTypeId memType, H5DataSpaceId memSpace, H5DataSpaceId fileSpace, H5PropertyListId xfer, H5Array<T> buf)
            => Native.Pinned(buf.Data, p => Native.Check(Native.H5Dwrite(id.Id, memType.Id, memSpace.Id, fileSpace.Id, xfer.Id, p), "H5Dwrite"));
    }

    public static class H5A
    {
        public static H5AttributeId create(H5ObjectWithAttributes obj, string name, H5DataTypeId type, H5DataSpaceId space)
            => new H5AttributeId(Native.Check(Native.H5Acreate2(obj.Id, name, type.Id, space.Id, 0, 0), "H5Acreate2", name));
        public static H5AttributeId open(H5ObjectWithAttributes obj, string name) => new H5AttributeId(Native.Check(Native.H5Aopen(obj.Id, name, 0), "H5Aopen", name));
        public static H5AttributeId openByName(H5ObjectWithAttributes obj, string objName, string name)
            => new H5AttributeId(Native.Check(Native.H5Aopen_by_name(obj.Id, objName, name, 0, 0), "H5Aopen_by_name", objName + "/" + name));
        public static void close(H5AttributeId id) => Native.Check(Native.H5Aclose(id.Id), "H5Aclose");
        public static void Delete(H5ObjectWithAttributes obj, string name) => Native.Check(Native.H5Adelete(obj.Id, name), "H5Adelete", name);
        public static H5DataTypeId getType(H5AttributeId id) => new H5DataTypeId(Native.Check(Native.H5Aget_type(id.Id), "H5Aget_type"));
        public static H5DataSpaceId getSpace(H5AttributeId id) => new H5DataSpaceId(Native.Check(Native.H5Aget_space(id.Id), "H5Aget_space"));
        public static void read<T>(H5AttributeId id, H5DataTypeId memType, H5Array<T> buf) => Native.Pinned(buf.Data, p => Native.Check(Native.H5Aread(id.Id, memType.Id, p), "H5Aread"));
        public static void write<T>(H5AttributeId id, H5DataTypeId memType, H5Array<T> buf) => Native.Pinned(buf.Data, p => Native.Check(Native.H5Awrite(id.Id, memType.Id, p), "H5Awrite"));
    }

    public static class H5S
    {
        public enum H5SClass { SCALAR = 0, SIMPLE = 1, NULL = 2 }
        public enum SelectOperator { SET = 0, OR = 1 }
        public static H5DataSpaceId create(H5SClass cls) => new H5DataSpaceId(Native.Check(Native.H5Screate((int)cls), "H5Screate"));
        public static H5DataSpaceId create_simple(int rank, long[] dims) => new H5DataSpaceId(Native.Check(Native.H5Screate_simple(rank, Native.Dims(dims), null), "H5Screate_simple"));
        /// <summary>A maximum of -1 is H5S_UNLIMITED.</summary>
        public static H5DataSpaceId create_simple(int rank, long[] dims, long[] maxDims)
            => new H5DataSpaceId(Native.Check(Native.H5Screate_simple(rank, Native.Dims(dims), Native.Dims(maxDims)), "H5Screate_simple"));
        public static void close(H5DataSpaceId id) => Native.Check(Native.H5Sclose(id.Id), "H5Sclose");
        public static int getSimpleExtentNPoints(H5DataSpaceId id) => (int)Native.Check(Native.H5Sget_simple_extent_npoints(id.Id), "H5Sget_simple_extent_npoints");
        public static long[] getSimpleExtentDims(H5DataSpaceId id)
        {
            var dims = new ulong[Native.Check(Native.H5Sget_simple_extent_ndims(id.Id), "H5Sget_simple_extent_ndims")];
            Native.Check(Native.H5Sget_simple_extent_dims(id.Id, dims, null), "H5Sget_simple_extent_dims");
            return Array.ConvertAll(dims, d => (long)d);
        }
        public static void selectHyperslab(H5DataSpaceId id, SelectOperator op, long[] start, long[] count)
            => Native.Check(Native.H5Sselect_hyperslab(id.Id, (int)op, Native.Dims(start), null, Native.Dims(count), null), "H5Sselect_hyperslab");
    }

    public static class H5T
    {
        public enum CreateClass { COMPOUND = 6, OPAQUE = 5, ENUM = 8, STRING = 3 }
        public enum H5TClass { NO_CLASS = -1, INTEGER = 0, FLOAT = 1, TIME = 2, STRING = 3, BITFIELD = 4, OPAQUE = 5, COMPOUND = 6, REFERENCE = 7, ENUM = 8, VLEN = 9, ARRAY = 10 }
        public enum Order { LE = 0, BE = 1, VAX = 2, MIXED = 3, NONE = 4 }
        /// <summary>The predefined types; each is the library's global H5T_&lt;name&gt;_g. BVComplexArray names the double element type by its number, 28.</summary>
        public enum H5Type
        {
            NATIVE_CHAR, NATIVE_SCHAR, NATIVE_UCHAR, NATIVE_SHORT, NATIVE_INT, NATIVE_LONG, NATIVE_LLONG, NATIVE_FLOAT, NATIVE_DOUBLE = 28,
            NATIVE_INT8, NATIVE_INT32, NATIVE_INT64, NATIVE_UINT64, NATIVE_B8, IEEE_F64LE, STD_I64LE, STD_REF_OBJ, C_S1
        }
        internal static long Global(H5Type t) => Native.Global("H5T_" + (t == H5Type.NATIVE_CHAR ? "NATIVE_SCHAR" : t.ToString()) + "_g"); // char is signed on this platform

        /// <summary>A size of -1 is H5T_VARIABLE (a variable-length string).</summary>
        public static H5DataTypeId create(CreateClass cls, int size) => new H5DataTypeId(Native.Check(Native.H5Tcreate((int)cls, size < 0 ? new UIntPtr(ulong.MaxValue) : (UIntPtr)(uint)size), "H5Tcreate"));
        public static H5DataTypeId copy(H5T.H5Type type) => new H5DataTypeId(Native.Check(Native.H5Tcopy(Global(type)), "H5Tcopy"));
        public static H5DataTypeId copy(H5DataTypeId type) => new H5DataTypeId(Native.Check(Native.H5Tcopy(type.Id), "H5Tcopy"));
        public static void close(H5DataTypeId id) => Native.Check(Native.H5Tclose(id.Id), "H5Tclose");
        public static void insert(H5DataTypeId compound, string name, int offset, H5DataTypeId member) => Insert(compound, name, offset, member.Id);
        public static void insert(H5DataTypeId compound, string name, int offset, H5Type member) => Insert(compound, name, offset, Global(member));
        static void Insert(H5DataTypeId compound, string name, int offset, long member) => Native.Check(Native.H5Tinsert(compound.Id, name, (UIntPtr)(uint)offset, member), "H5Tinsert", name);
        public static int getSize(H5DataTypeId id)
        {
            ulong size = (ulong)Native.H5Tget_size(id.Id);
            if (size == 0) throw new H5Exception("H5Tget_size failed");
            return (int)size;
        }
        public static void setOrder(H5DataTypeId id, Order order) => Native.Check(Native.H5Tset_order(id.Id, (int)order), "H5Tset_order");
        public static H5TClass getClass(H5DataTypeId id) => (H5TClass)Native.Check(Native.H5Tget_class(id.Id), "H5Tget_class");
        public static bool isVariableString(H5DataTypeId id) => Native.Check(Native.H5Tis_variable_str(id.Id), "H5Tis_variable_str") > 0;
        public static void commit(H5FileOrGroupId loc, string name, H5DataTypeId type, H5PropertyListId linkCreate, H5PropertyListId createPlist, H5PropertyListId accessPlist)
            => Native.Check(Native.H5Tcommit2(loc.Id, name, type.Id, linkCreate.Id, createPlist.Id, accessPlist.Id), "H5Tcommit2", name);
    }

    public static class H5P
    {
        public enum Template { DEFAULT = 0 }
        public enum PropertyListClass { DATASET_CREATE, DATASET_ACCESS, DATASET_XFER, LINK_CREATE, FILE_CREATE, FILE_ACCESS, GROUP_CREATE }
        public static H5PropertyListId create(PropertyListClass cls) => new H5PropertyListId(Native.Check(Native.H5Pcreate(Native.Global("H5P_CLS_" + cls + "_ID_g")), "H5Pcreate"));
        /// <summary>H5P_DEFAULT is no open list: closing it does nothing.</summary>
        public static void close(H5PropertyListId id) { if (id.Id != 0) Native.Check(Native.H5Pclose(id.Id), "H5Pclose"); }
        public static void setChunk(H5PropertyListId id, long[] dims) => Native.Check(Native.H5Pset_chunk(id.Id, dims.Length, Native.Dims(dims)), "H5Pset_chunk");
    }

    public static class H5L
    {
        public static bool Exists(H5LocId loc, string name) => Native.Check(Native.H5Lexists(loc.Id, name, 0), "H5Lexists", name) > 0;
        public static void Delete(H5LocId loc, string name) => Native.Check(Native.H5Ldelete(loc.Id, name, 0), "H5Ldelete", name);
        public static string getNameByIndex(H5LocId loc, string group, H5IndexType index, H5IterationOrder order, long n) => getNameByIndex(loc, group, index, order, (ulong)n);
        public static string getNameByIndex(H5LocId loc, string group, H5IndexType index, H5IterationOrder order, ulong n)
        {
            long len = Native.Check(Native.H5Lget_name_by_idx(loc.Id, group, (int)index, (int)order, n, null, UIntPtr.Zero, 0), "H5Lget_name_by_idx", group);
            var name = new byte[len + 1];
            Native.Check(Native.H5Lget_name_by_idx(loc.Id, group, (int)index, (int)order, n, name, (UIntPtr)(ulong)name.Length, 0), "H5Lget_name_by_idx", group);
            return Encoding.UTF8.GetString(name, 0, (int)len);
        }
    }

    public static class H5O
    {
        public static H5ObjectInfo getInfoByName(H5LocId loc, string name)
        {
            var info = new byte[512]; // H5O_info_t: fileno (8), addr (8), type (4), ...
            Native.Check(Native.H5Oget_info_by_name2(loc.Id, name, info, 1 /* H5O_INFO_BASIC */, 0), "H5Oget_info_by_name", name);
            // Only objectType is filled in. HDF5DotNet's H5ObjectInfo also exposes the object's
            // address, reference count, times and other header fields, none of which this stub's
            // H5ObjectInfo has.
            return new H5ObjectInfo { objectType = (H5ObjectType)BitConverter.ToInt32(info, 16) };
        }
    }

    public static class H5R
    {
        public static ObjectReference createObjectReference(H5LocId loc, string name)
        {
            Native.Check(Native.H5Rcreate(out ObjectReference r, loc.Id, name, 0 /* H5R_OBJECT */, -1), "H5Rcreate", name);
            return r;
        }
    }

    /// <summary>The C entry points, the global ids, and the error check.</summary>
    internal static class Native
    {
        const string LibraryName = "libhdf5_serial.so.103";

        static Native()
        {
            H5open();
            H5Eset_auto2(0, IntPtr.Zero, IntPtr.Zero); // errors come back as exceptions, not printed
        }

        internal static long Check(long r, string fn, string what = null)
        {
            if (r >= 0) return r;
            string m = fn + (what == null ? "" : "(" + what + ")") + " failed";
            switch (fn)
            {
                case "H5Gopen2": throw new H5GopenException(m);
                case "H5Gcreate2": throw new H5GcreateException(m);
                case "H5Dopen2": throw new H5DopenException(m);
                case "H5Dcreate2": throw new H5DcreateException(m);
                case "H5Acreate2": throw new H5AcreateException(m);
                case "H5Aopen": throw new H5AopenException(m);
                case "H5Aopen_by_name": throw new H5AopenByNameException(m);
                case "H5Oget_info_by_name": throw new H5OgetInfoByNameException(m);
                case "H5Lget_name_by_idx": throw new H5LgetNameByIndexException(m);
                default: throw new H5Exception(m);
            }
        }

        internal static ulong[] Dims(long[] d) => d == null ? null : Array.ConvertAll(d, x => unchecked((ulong)x));

        internal static void Pinned(Array a, Action<IntPtr> call)
        {
            GCHandle h = GCHandle.Alloc(a, GCHandleType.Pinned);
            try { call(h.AddrOfPinnedObject()); }
            finally { h.Free(); }
        }

        static readonly Dictionary<string, IntPtr> globals = new Dictionary<string, IntPtr>();
        static IntPtr lib;
        /// <summary>Reads a global id variable (they are set when the library opens, so it is opened first).</summary>
        internal static long Global(string symbol)
        {
            H5open();
            lock (globals)
            {
                if (!globals.TryGetValue(symbol, out IntPtr p))
                {
                    if (lib == IntPtr.Zero) lib = dlopen(LibraryName, 2 /* RTLD_NOW */);
                    p = dlsym(lib, symbol);
                    if (p == IntPtr.Zero) throw new H5Exception(symbol + " not found in " + LibraryName);
                    globals[symbol] = p;
                }
                return Marshal.ReadInt64(p);
            }
        }

        [DllImport("libdl.so.2")] static extern IntPtr dlopen(string file, int mode);
        [DllImport("libdl.so.2")] static extern IntPtr dlsym(IntPtr handle, string name);

        [DllImport(LibraryName)] internal static extern int H5open();
        [DllImport(LibraryName)] internal static extern int H5close();
        [DllImport(LibraryName)] internal static extern int H5garbage_collect();
        [DllImport(LibraryName)] internal static extern int H5Eset_auto2(long stack, IntPtr func, IntPtr data);
        [DllImport(LibraryName)] internal static extern long H5Fcreate(string name, uint flags, long fcpl, long fapl);
        [DllImport(LibraryName)] internal static extern long H5Fopen(string name, uint flags, long fapl);
        [DllImport(LibraryName)] internal static extern int H5Fclose(long id);
        [DllImport(LibraryName)] internal static extern int H5Fflush(long id, int scope);
        [DllImport(LibraryName)] internal static extern int H5Fis_hdf5(string name);
        [DllImport(LibraryName)] internal static extern long H5Gcreate2(long loc, string name, long lcpl, long gcpl, long gapl);
        [DllImport(LibraryName)] internal static extern long H5Gopen2(long loc, string name, long gapl);
        [DllImport(LibraryName)] internal static extern int H5Gclose(long id);
        [DllImport(LibraryName)] internal static extern int H5Gget_info(long id, [Out] long[] info);
        [DllImport(LibraryName)] internal static extern int H5Gget_num_objs(long id, out ulong n);
        [DllImport(LibraryName)] internal static extern long H5Dcreate2(long loc, string name, long type, long space, long lcpl, long dcpl, long dapl);
        [DllImport(LibraryName)] internal static extern long H5Dopen2(long loc, string name, long dapl);
        [DllImport(LibraryName)] internal static extern int H5Dclose(long id);
        [DllImport(LibraryName)] internal static extern long H5Dget_space(long id);
        [DllImport(LibraryName)] internal static extern long H5Dget_type(long id);
        [DllImport(LibraryName)] internal static extern int H5Dset_extent(long id, ulong[] dims);
        [DllImport(LibraryName)] internal static extern int H5Dread(long id, long memType, long memSpace, long fileSpace, long xfer, IntPtr buf);
        [DllImport(LibraryName)] internal static extern int H5Dwrite(long id, long memType, long memSpace, long fileSpace, long xfer, IntPtr buf);
        [DllImport(LibraryName)] internal static extern long H5Acreate2(long loc, string name, long type, long space, long acpl, long aapl);
        [DllImport(LibraryName)] internal static extern long H5Aopen(long obj, string name, long aapl);
        [DllImport(LibraryName)] internal static extern long H5Aopen_by_name(long loc, string objName, string name, long aapl, long lapl);
        [DllImport(LibraryName)] internal static extern int H5Aclose(long id);
        [DllImport(LibraryName)] internal static extern int H5Adelete(long loc, string name);
        [DllImport(LibraryName)] internal static extern long H5Aget_type(long id);
        [DllImport(LibraryName)] internal static extern long H5Aget_space(long id);
        [DllImport(LibraryName)] internal static extern int H5Aread(long id, long memType, IntPtr buf);
        [DllImport(LibraryName)] internal static extern int H5Awrite(long id, long memType, IntPtr buf);
        [DllImport(LibraryName)] internal static extern long H5Screate(int cls);
        [DllImport(LibraryName)] internal static extern long H5Screate_simple(int rank, ulong[] dims, ulong[] maxDims);
        [DllImport(LibraryName)] internal static extern int H5Sclose(long id);
        [DllImport(LibraryName)] internal static extern long H5Sget_simple_extent_npoints(long id);
        [DllImport(LibraryName)] internal static extern int H5Sget_simple_extent_ndims(long id);
        [DllImport(LibraryName)] internal static extern int H5Sget_simple_extent_dims(long id, [Out] ulong[] dims, [Out] ulong[] maxDims);
        [DllImport(LibraryName)] internal static extern int H5Sselect_hyperslab(long id, int op, ulong[] start, ulong[] stride, ulong[] count, ulong[] block);
        [DllImport(LibraryName)] internal static extern long H5Tcreate(int cls, UIntPtr size);
        [DllImport(LibraryName)] internal static extern long H5Tcopy(long id);
        [DllImport(LibraryName)] internal static extern int H5Tclose(long id);
        [DllImport(LibraryName)] internal static extern int H5Tinsert(long id, string name, UIntPtr offset, long member);
        [DllImport(LibraryName)] internal static extern UIntPtr H5Tget_size(long id);
        [DllImport(LibraryName)] internal static extern int H5Tset_order(long id, int order);
        [DllImport(LibraryName)] internal static extern int H5Tget_class(long id);
        [DllImport(LibraryName)] internal static extern int H5Tis_variable_str(long id);
        [DllImport(LibraryName)] internal static extern int H5Tcommit2(long loc, string name, long type, long lcpl, long tcpl, long tapl);
        [DllImport(LibraryName)] internal static extern long H5Pcreate(long cls);
        [DllImport(LibraryName)] internal static extern int H5Pclose(long id);
        [DllImport(LibraryName)] internal static extern int H5Pset_chunk(long id, int rank, ulong[] dims);
        [DllImport(LibraryName)] internal static extern int H5Lexists(long loc, string name, long lapl);
        [DllImport(LibraryName)] internal static extern int H5Ldelete(long loc, string name, long lapl);
        [DllImport(LibraryName)] internal static extern long H5Lget_name_by_idx(long loc, string group, int index, int order, ulong n, [Out] byte[] name, UIntPtr size, long lapl);
        [DllImport(LibraryName)] internal static extern int H5Oget_info_by_name2(long loc, string name, [Out] byte[] info, uint fields, long lapl);
        [DllImport(LibraryName)] internal static extern int H5Rcreate(out ObjectReference r, long loc, string name, int type, long space);
    }
}
