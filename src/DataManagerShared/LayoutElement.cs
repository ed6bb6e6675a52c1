/*
 * Defines a tree of layout elements that describes an exported report and converts to and from
 * ArgMap. Each LayoutElement has a label, a name, an orientation, an optional formatter that
 * children inherit from their owner, and a bit mask of export types it is left out of. GroupLayout
 * holds ordered children and becomes their Owner; BVDocument is the group at the root and adds the
 * file path, export type, language and other export settings. ToArgMap records each element's
 * runtime type name, which CreateInstance and the group's serialization constructor use to rebuild
 * the matching subclass through its (ArgMap) constructor, recursing into children.
 * FileExportGUIData separately pairs each export type with its display string for a UI.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using Keysight.BenchVue.Common.Resources;
using Keysight.CommunicationsFabric.Protocol;
using System.Linq;
using System;
using Keysight.BenchVue.Common;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// LayoutElement
    /// </summary>
    public class LayoutElement : ILayoutElement
    {
        /// <summary>
        /// The element's own formatter. When it is null, Formator falls back to the owner's.
        /// </summary>
        private LayoutElementFormator _Formator;
        private string _Label;
        private string _Name;
        /// <summary>
        /// Bitwise OR of the FileExportTypeEnum values this element is excluded from; 0 means it is
        /// excluded from none.
        /// </summary>
        private int _ExportTargetMask;
        private LayoutOrientationEnum _Orientation;
        /// <summary>
        /// Set by GroupLayout when the element is added or rebuilt. Document and formatter
        /// inheritance both follow this link.
        /// </summary>
        private LayoutElement _ParentElement;
        private const string NameKey = "ElementNameKey";
        private const string LabelKey = "ElementLabelKey";
        private const string ExportTargetMaskKey = "BVExportTargetMaskKey";
        /// <summary>
        /// Key for the runtime type name that GetBVItemTypeFromArgMap resolves when reading.
        /// </summary>
        private const string LayoutElementType = "LayoutElementType";
        private const string LayoutElementFormatorKey = "LayoutElementFormatorKey";
        private const string LayoutElementOrientationKey = "LayoutElementOrientationKey";

        /// <summary>
        /// Lock used by the subclasses' collection operations and ToArgMap overrides; the base
        /// fields' own accessors do not take it.
        /// </summary>
        internal volatile object _SyncObject = new object();

        /// <summary>
        /// GroupLayout() uses this constructor, and BVDocument reaches it through GroupLayout().
        /// </summary>
        public LayoutElement()
        {
            _Label = "";
            _Name = "";
            _Formator = null;
            _ExportTargetMask = 0;
            _ParentElement = null;
        }

        public LayoutElement(string label, LayoutElementFormator formator = null)
        {
            _Name = "";
            _Label = label;
            _Formator = formator;
            _ExportTargetMask = 0;
        }

        /// <summary>
        /// the serialization Ctr
        /// </summary>
        /// <param name="oKfmap"></param>
        protected LayoutElement(ArgMap oKfmap)
        {
            // Every key is optional. A missing name or label stays null here, not empty as in the
            // public constructors, and Owner is assigned afterwards by the containing group.
            if (oKfmap.ContainsKey(NameKey))
            {
                _Name = oKfmap.GetString(NameKey);
            }
            if (oKfmap.ContainsKey(LabelKey))
            {
                _Label = oKfmap.GetString(LabelKey);
            }
            if (oKfmap.ContainsKey(ExportTargetMaskKey))
            {
                _ExportTargetMask = oKfmap.GetInt(ExportTargetMaskKey);
            }
            if (oKfmap.ContainsKey(LayoutElementOrientationKey))
            {
                _Orientation = (LayoutOrientationEnum)oKfmap.GetInt(LayoutElementOrientationKey);
            }
            if (oKfmap.ContainsKey(LayoutElementFormatorKey))
            {
                // The formatter is rebuilt from its own nested map, written by the formatter's
                // ToArgMap.
                ArgMap map = oKfmap[LayoutElementFormatorKey] as ArgMap;
                _Formator = LayoutElementFormator.CreateInstance(map);
            }
        }

        /// <summary>
        /// create a LayoutElement from an argmap
        /// </summary>
        /// <param name="oKfmap"></param>
        /// <returns></returns>
        public static LayoutElement CreateInstance(ArgMap oKfmap)
        {
            // Returns null when the map has no type name or the name cannot be resolved. Otherwise
            // it calls the type's (ArgMap) constructor, public or not, so every subclass used in a
            // layout needs one.
            LayoutElement oLayoutEntity = null;

            Type objType = GetBVItemTypeFromArgMap(oKfmap);

            if (objType == null)
                return oLayoutEntity;

            oLayoutEntity = (LayoutElement)Activator.CreateInstance(objType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { oKfmap }, null);

            return oLayoutEntity;
        }

        public override bool Equals(Object other)
        {
            // Equality is reference identity: two separately built elements with identical
            // contents are not equal. This also governs List.Remove and Tuple comparisons that
            // involve elements.
            return other is LayoutElement && Equals((LayoutElement)other);
        }

        public bool Equals(LayoutElement obj)
        {
            if ((object)this == (object)obj)
                return true;
            return false;
        }

        /// <summary>
        /// Checks for null before calling Equals: one null side gives false, two null sides give
        /// true.
        /// </summary>
        public static bool operator ==(LayoutElement obj1, LayoutElement obj2)
        {
            if (((object)obj1 == null) ^ ((object)obj2 == null))
                return false;

            if ((object)obj1 == null && (object)obj2 == null)
                return true;

            return obj1.Equals(obj2);

        }

        public static bool operator !=(LayoutElement obj1, LayoutElement obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Object's hash, which agrees with the reference-based Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #region ILayoutElement Members

        public string Label
        {
            get
            {
                return _Label;
            }
            set
            {
                _Label = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// element orientation
        /// </summary>
        public LayoutOrientationEnum Orientation
        {
            get
            {
                return _Orientation;
            }
            set
            {
                _Orientation = value;
            }
        }

        /// <summary>
        /// Setting this directly changes formatter inheritance and Document without adding the
        /// element to any group's list.
        /// </summary>
        public LayoutElement Owner
        {
            get
            {
                return _ParentElement;
            }
            set
            {
                _ParentElement = value;
            }
        }

        /// <summary>
        /// Follows Owner links to the root and returns it if it is a BVDocument. A detached
        /// element, or a tree whose root is another type, yields null. Owner links must not form a
        /// cycle, because the walk stops only at a null owner.
        /// </summary>
        public BVDocument Document
        {
            get
            {
                BVDocument oParentElement = null;

                if (this is BVDocument)
                {
                    oParentElement = this as BVDocument;
                }
                else
                {
                    LayoutElement oTempParent = this;

                    while (oTempParent.Owner != null)
                    {
                        oTempParent = oTempParent.Owner;
                    }

                    if (oTempParent != null)
                    {
                        if (oTempParent is BVDocument)
                        {
                            oParentElement = oTempParent as BVDocument;
                        }
                    }
                }

                return oParentElement;
            }
        }

        public LayoutElementFormator Formator
        {
            get
            {
                // Resolves up the chain: the element's own formatter first, then each ancestor's
                // in turn, and null if no element in the chain has one.
                if (_Formator != null)
                    return _Formator;

                // This is necessary because object inheritance with respect to the 
                // groups sholud also have the individual fomators from the parents
                if (_ParentElement != null)
                    return _ParentElement.Formator;

                return null;
            }
            set
            {
                // Assigning null makes the element inherit from its owner again.
                _Formator = value;
            }
        }

        /// <summary>
        /// ORs the value into the mask, so repeating a call changes nothing. With a mask of 1,
        /// masking a value of 4 gives 5.
        /// </summary>
        public void MaskTheExportTarget(FileExportTypeEnum oMaskedTarget)
        {
            int en = (int)oMaskedTarget;
            this._ExportTargetMask |= en;
        }

        /// <summary>
        /// True when any bit of the given value is set in the mask. With mask 5, a value of 4 is
        /// masked and a value of 2 is not.
        /// </summary>
        public bool IsTargetMasked(FileExportTypeEnum oMaskedTarget)
        {
            bool oReturntType = false;
            int en = (int)oMaskedTarget;

            if ((_ExportTargetMask & en) > 0)
                oReturntType = true;


            return oReturntType;
        }

        /// <summary>
        /// Get Type of LayoutElement from an ArgMap
        /// </summary>
        /// <param name="oArgMap"></param>
        /// <returns></returns>
        public static Type GetBVItemTypeFromArgMap(ArgMap oArgMap)
        {
            // ToArgMap stores the full type name without an assembly name, and Type.GetType then
            // searches only the calling assembly and mscorlib. An unresolved name or a missing key
            // gives null.
            Type objType = null;
            if (oArgMap.ContainsKey(LayoutElementType))
            {
                objType = Type.GetType(oArgMap[LayoutElementType] as string);
            }

            return objType;
        }

        /// <summary>
        /// // serialization function
        /// </summary>
        /// <returns></returns>

        internal virtual ArgMap ToArgMap()
        {
            // Writes the fields shared by every element, and each subclass override starts from
            // this map. The formatter is written only when the element has its own, so an
            // inherited formatter is not copied into every child.
            ArgMap targ = new ArgMap();

            targ[LabelKey] = Label;
            targ[NameKey] = Name;
            targ[ExportTargetMaskKey] = _ExportTargetMask;

            if (_Formator != null)
                targ[LayoutElementFormatorKey] = _Formator.ToArgMap();

            // Stores the runtime type rather than LayoutElement, so a subclass instance is read
            // back as that subclass.
            targ[LayoutElementType] = this.GetType().ToString();
            // Stored as an int to match the cast in the ArgMap constructor.
            targ[LayoutElementOrientationKey] = (int)Orientation;

            return targ;
        }

        #endregion
    }

    /// <summary>
    /// Ordered container of child elements. Add makes the group each child's Owner, and that link
    /// is how children inherit its formatter and find their BVDocument. Remove, RemoveAt and Clear
    /// leave the removed children's Owner pointing at this group.
    /// </summary>
    public class GroupLayout : LayoutElement, IDisposable, IEnumerable<LayoutElement>
    {
        /// <summary>Enumerator for GroupLayout</summary>
        public sealed class GroupLayoutEnumerator : IEnumerator<LayoutElement>
        {
            private long _index;
            private long _numElements;
            private GroupLayout _theOriginalObject;

            /// <summary>
            /// Records the group's Length when the enumerator is created. MoveNext, Reset and
            /// Current throw InvalidOperationException once the count differs, so adding or
            /// removing children during a foreach stops the loop.
            /// </summary>
            public GroupLayoutEnumerator(GroupLayout target)
            {
                _index = -1;
                _theOriginalObject = target;
                _numElements = target.Length;
            }

            public void Dispose()
            {
            }

            public void Dispose(bool disposing)
            {
            }

            /// <summary>
            /// Increments first, then compares; for 3 children it returns true at indices 0, 1 and
            /// 2 and false at 3.
            /// </summary>
            public bool MoveNext()
            {
                if (_numElements != _theOriginalObject.Length)
                {
                    throw new InvalidOperationException();
                }

                _index++;
                return (_index < _numElements);
            }

            public void Reset()
            {
                if (_numElements != _theOriginalObject.Length)
                {
                    throw new InvalidOperationException();
                }
                _index = -1;
            }

            public LayoutElement Current
            {
                get
                {
                    if (_numElements != _theOriginalObject.Length)
                        throw new InvalidOperationException();

                    // Goes through the group's indexer, so reading Current before the first
                    // MoveNext (index -1) or past the end throws IndexOutOfRangeException.
                    return _theOriginalObject[_index];
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return this.Current; }
            }

        }


        private List<LayoutElement> _Data;
        private const string GroupLayoutKey = "BVExportgroupKey";
        private const string GroupLayoutCollectionKey = "GroupLayoutCollectionKey";

        public GroupLayout()
        {
            Init();
        }

        public GroupLayout(string label, LayoutElementFormator formator = null)
            : base(label, formator)
        {
            Init();
        }

        /// <summary>
        /// Serialization CTR
        /// </summary>
        /// <param name="oKfmap"></param>
        protected GroupLayout(ArgMap oKfmap)
            : base(oKfmap)
        {
            // _Data must exist before the loop, and base(oKfmap) does not create it. Children
            // whose map names no resolvable type are skipped. The rest are built through their
            // (ArgMap) constructors, so nested groups rebuild recursively.
            Init();
            if (oKfmap.ContainsKey(GroupLayoutCollectionKey))
            {
                // Each list item must be an ArgMap written by a child's ToArgMap.
                ArgList entityList = oKfmap[GroupLayoutCollectionKey] as ArgList;

                for (int i = 0; i < entityList.Count; i++)
                {
                    ArgMap elemArgMap = entityList[i] as ArgMap;

                    Type elementType = GetBVItemTypeFromArgMap(elemArgMap);

                    if (elementType == null)
                        continue;


                    LayoutElement childItem = (LayoutElement)Activator.CreateInstance(elementType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                null, new object[] { elemArgMap }, null);

                    childItem.Owner = this; // We need to set the parent
                    _Data.Add(childItem);
                }
            }
        }

        private void Init()
        {
            _Data = new List<LayoutElement>();
        }

        /// <summary>Number of LayoutElements in this group</summary>
        public long Length
        {
            get
            {
                long n = 0;
                // Enumerators compare against this count to detect added or removed children.
                lock (_SyncObject)
                {
                    n = _Data.Count;
                }
                return n;
            }
        }

        /// <summary>Get the enumerator</summary>
        public IEnumerator<LayoutElement> GetEnumerator()
        {
            return new GroupLayoutEnumerator(this);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        ~GroupLayout()
        {
            Dispose(true);
        }

        /// <summary>
        /// After disposal _Data is null, so Length, the indexer, Add and the other list operations
        /// throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        private void Dispose(bool disposing)
        {
            // Runs its body once, guarded by _disposed under the lock. Children are only dropped
            // from the list; they are not disposed themselves.
            lock (_SyncObject)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        try
                        {
                            _Data.Clear();
                            _Data = null;


                        }
                        catch
                        {
                        }
                    }
                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// Indexed class accessor
        /// </summary>
        public LayoutElement this[long n]
        {
            get
            {
                LayoutElement t = null;
                lock (_SyncObject)
                {
                    // Length takes the same lock again, which works because C# locks are
                    // re-entrant on one thread. Negative and too-large indexes both throw
                    // IndexOutOfRangeException.
                    if (n >= Length || n < 0)
                        throw new IndexOutOfRangeException();

                    t = _Data.ElementAt((int)n);
                }
                return t;
            }
        }

        /// <summary>The implicit operator allows arrays of LayoutElementss to be passed wherever a GroupLayout is accepted</summary>
        public static implicit operator LayoutElement[](GroupLayout d)
        {
            // Converts a group to an array copied under the lock; changing the array does not
            // change the group.
            lock (d._SyncObject)
            {
                return d._Data.ToArray();
            }
        }

        /// <summary>Add LayoutElement</summary>
        public void Add(LayoutElement oItem)
        {
            // Appends even when the element already belongs to another group. That group still
            // lists it, so one element can appear in two groups while its Owner is the last one.
            lock (_SyncObject)
            {
                _Data.Add(oItem);

                oItem.Owner = this;
            }
        }

        /// <summary>Remove LayoutElement</summary>
        public void Remove(LayoutElement oItem)
        {
            lock (_SyncObject)
            {
                // Matches by reference, as element equality is identity, and removes only the
                // first occurrence. An element not in the list is ignored.
                _Data.Remove(oItem);
            }
        }

        /// <summary>Remove LayoutElement</summary>
        public void RemoveAt(int n)
        {
            lock (_SyncObject)
            {
                // Out-of-range indexes throw ArgumentOutOfRangeException from List.RemoveAt.
                _Data.RemoveAt(n);
            }
        }

        /// <summary>Remove all LayoutElements</summary>
        public void Clear()
        {
            lock (_SyncObject)
            {
                _Data.Clear();
            }
        }

        /// <summary>
        /// Writes the base fields, then each child in order through its own ToArgMap override; an
        /// empty group still writes an empty list. This group's lock is held while each child takes
        /// its own lock.
        /// </summary>
        internal override ArgMap ToArgMap()
        {
            ArgMap vAgMap = null;
            lock (_SyncObject)
            {
                vAgMap = base.ToArgMap();

                ArgList vGrouplist = new ArgList();
                for (int i = 0; i < _Data.Count; i++)
                {
                    LayoutElement oBVItm = _Data[i];
                    vGrouplist.Add(oBVItm.ToArgMap());
                }

                vAgMap[GroupLayoutCollectionKey] = vGrouplist;

            }
            return vAgMap;

        }

    }

    /// <summary>
    /// One key/value row of a KeyValueTableLayout, with a flag for drawing the key in bold. It is
    /// not a LayoutElement and writes no type name, so it is always rebuilt as this exact class.
    /// </summary>
    public class KeyValueTableLayoutEntity
    {
        private string _Key;
        private string _Value;
        private bool _IsKeyBold;

        private const string KeyValueTableKeyArgKey = "KeyValueTableKeyArgKey";
        private const string KeyValueTableValueArgKey = "KeyValueTableValueArgKey";
        private const string KeyValueTableIsBoldKeyArgKey = "KeyValueTableIsBoldKeyArgKey";

        public KeyValueTableLayoutEntity(string Key, string Value)
        {
            _Key = Key;
            _Value = Value;
            _IsKeyBold = false;
        }

        /// <summary>
        /// serialization CTr
        /// </summary>
        /// <param name="oKfmap"></param>
        protected KeyValueTableLayoutEntity(ArgMap oKfmap)
        {
            // Missing or non-string entries leave Key and Value null; a missing bold flag leaves
            // it false.
            if (oKfmap.ContainsKey(KeyValueTableKeyArgKey))
            {
                _Key = oKfmap[KeyValueTableKeyArgKey] as string;
            }
            if (oKfmap.ContainsKey(KeyValueTableValueArgKey))
            {
                _Value = oKfmap[KeyValueTableValueArgKey] as string;
            }
            if (oKfmap.ContainsKey(KeyValueTableIsBoldKeyArgKey))
            {
                _IsKeyBold = oKfmap.GetBool(KeyValueTableIsBoldKeyArgKey);
            }
        }

        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                _Key = value;
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        public bool IsBoldKey
        {
            get
            {
                return _IsKeyBold;
            }
            set
            {
                _IsKeyBold = value;
            }
        }
        internal ArgMap ToArgMap()
        {
            ArgMap KeyValueTableEntry = new ArgMap();

            // Null or empty keys and values are left out, so an empty string comes back as null
            // after a round trip. The bold flag is always written.
            if (!string.IsNullOrEmpty(_Key))
                KeyValueTableEntry[KeyValueTableKeyArgKey] = _Key;

            if (!string.IsNullOrEmpty(_Value))
                KeyValueTableEntry[KeyValueTableValueArgKey] = _Value;

            KeyValueTableEntry[KeyValueTableIsBoldKeyArgKey] = _IsKeyBold;

            return KeyValueTableEntry;
        }
    }

    /// <summary>
    /// Layout element that holds an ordered list of key/value rows.
    /// </summary>
    public class KeyValueTableLayout : LayoutElement
    {
        private List<KeyValueTableLayoutEntity> _Entity;
        private const string KeyValueTableEntityCollectionArgKey = "KeyValueTableEntityCollectionArgKey";

        public KeyValueTableLayout(string label, LayoutElementFormator formator = null)
            : base(label, formator)
        {
            _Entity = new List<KeyValueTableLayoutEntity>();
        }

        /// <summary>
        /// Seri
        /// </summary>
        /// <param name="oKfmap"></param>
        protected KeyValueTableLayout(ArgMap oKfmap)
            : base(oKfmap)
        {
            // Each row is built through the entity's non-public ArgMap constructor. Every list
            // item must be an ArgMap, or the cast throws InvalidCastException.
            _Entity = new List<KeyValueTableLayoutEntity>();

            if (oKfmap.ContainsKey(KeyValueTableEntityCollectionArgKey))
            {
                ArgList entityList = oKfmap[KeyValueTableEntityCollectionArgKey] as ArgList;

                foreach (var KeyValueArgMap in entityList)
                {
                    KeyValueTableLayoutEntity KVentity = (KeyValueTableLayoutEntity)Activator.CreateInstance(typeof(KeyValueTableLayoutEntity),
                                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                                null, new object[] { (ArgMap)KeyValueArgMap }, null);
                    _Entity.Add(KVentity);
                }
            }
        }

        /// <summary>
        /// The getter returns a copy. The setter copies the given array into a new list, so later
        /// edits to either array do not reach the table; a null array throws ArgumentNullException
        /// from the List constructor.
        /// </summary>
        public KeyValueTableLayoutEntity[] KeyValuesEntries
        {
            get
            {
                KeyValueTableLayoutEntity[] t = null;
                lock (_SyncObject)
                {
                    t = _Entity.ToArray();
                }
                return t;
            }
            set
            {
                lock (_SyncObject)
                {
                    _Entity = new List<KeyValueTableLayoutEntity>(value);
                }
            }
        }

        public void AddTableEntry(KeyValueTableLayoutEntity oEntity)
        {
            lock (_SyncObject)
            {
                _Entity.Add(oEntity);
            }
        }

        internal override ArgMap ToArgMap()
        {
            ArgMap vAgMap = null;
            lock (_SyncObject)
            {
                vAgMap = base.ToArgMap();
                // The row list is written only when it is non-empty. On read, a missing key also
                // gives an empty list, so both cases load the same way.
                if (_Entity.Count() > 0)
                {
                    ArgList KeyValuelist = new ArgList();
                    foreach (KeyValueTableLayoutEntity oEntity in _Entity)
                    {
                        KeyValuelist.Add(oEntity.ToArgMap());
                    }

                    vAgMap[KeyValueTableEntityCollectionArgKey] = KeyValuelist;
                }
            }
            return vAgMap;
        }
    }

    /// <summary>
    /// Chart placeholder holding a location, a size, axis titles and the name of its data source.
    /// </summary>
    public class ChartLayout : LayoutElement
    {
        private string _XAxisTitle;
        private string _YAxisTitle;
        private string _DataSourceName;
        private Point _Location;
        private int _Height, _Width;

        private const string ChartXAxisTitleKey = "ChartXAxisTitleKey";
        private const string ChartYAxisTitleKey = "ChartYAxisTitleKey";
        private const string ChartDataSourceKey = "ChartDataSourceKey";
        private const string ChartLeftLocationKey = "ChartLeftLocationKey";
        private const string ChartTopLocationKey = "ChartTopLocationKey";
        private const string ChartWidthKey = "ChartWidthKey";
        private const string ChartHeightKey = "ChartHeightKey";

        public ChartLayout(string Title, LayoutElementFormator oFormator = null)
            : base(Title, oFormator)
        {
            _Location = new Point(0, 0);
            _Height = 200;
            _Width = 200;

            // Only charts built here get these masks. A chart read from an ArgMap takes its mask
            // from the stored ExportTargetMaskKey instead.
            MaskTheExportTarget(FileExportTypeEnum.Word);
            MaskTheExportTarget(FileExportTypeEnum.CSV);
            MaskTheExportTarget(FileExportTypeEnum.Matlab);
            MaskTheExportTarget(FileExportTypeEnum.IVI);
        }

        /// <summary>
        /// the serialization CTr
        /// </summary>
        /// <param name="oKfmap"></param>
        protected ChartLayout(ArgMap oKfmap)
            : base(oKfmap)
        {
            _Height = 200;
            _Width = 200;

            // Every chart key is read without a presence check, so the map is expected to hold all
            // of them, as ToArgMap writes them. The 200 defaults above are overwritten by these
            // reads.
            _Location = new Point(oKfmap.GetInt(ChartLeftLocationKey), oKfmap.GetInt(ChartTopLocationKey));
            _Width = oKfmap.GetInt(ChartWidthKey);
            _Height = oKfmap.GetInt(ChartHeightKey);
            _XAxisTitle = oKfmap.GetString(ChartXAxisTitleKey);
            _YAxisTitle = oKfmap.GetString(ChartYAxisTitleKey);
            _DataSourceName = oKfmap.GetString(ChartDataSourceKey);
        }

        /// <summary>
        /// Point is a struct, so the getter returns a copy; changing X on that copy does not move
        /// the chart.
        /// </summary>
        public Point Location
        {
            get
            {
                return _Location;
            }
            set
            {
                _Location = value;
            }
        }

        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                _Height = value;
            }
        }

        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                _Width = value;
            }
        }

        public string YAxisTitle
        {
            get
            {
                return _YAxisTitle;
            }
            set
            {
                _YAxisTitle = value;
            }
        }

        public string XAxisTitle
        {
            get
            {
                return _XAxisTitle;
            }
            set
            {
                _XAxisTitle = value;
            }
        }

        public string DataSourceName
        {
            get
            {
                return _DataSourceName;
            }
            set
            {
                _DataSourceName = value;
            }
        }

        internal override ArgMap ToArgMap()
        {
            ArgMap vAgMap = null;
            lock (_SyncObject)
            {
                vAgMap = base.ToArgMap();

                // All chart fields are written, including null titles and a null data source name.
                vAgMap[ChartLeftLocationKey] = _Location.X;
                vAgMap[ChartTopLocationKey] = _Location.Y;
                vAgMap[ChartWidthKey] = Width;
                vAgMap[ChartHeightKey] = Height;
                vAgMap[ChartXAxisTitleKey] = XAxisTitle;
                vAgMap[ChartYAxisTitleKey] = YAxisTitle;
                vAgMap[ChartDataSourceKey] = DataSourceName;
            }
            return vAgMap;
        }
    }

    /// <summary>
    /// Pairs an export type with its UI label, and writes the full set of types into an ArgMap for
    /// a UI to read back.
    /// </summary>
    public class FileExportGUIData
    {
        private const string ArgmapExportListKey = "BVExportTypeList";
        private const string ExportTypeKey = "BVExportTypeKey";
        private const string DisplayStringKey = "BVExportDisplayStringKey";
        /// <summary>
        /// Entries must stay in step with the enum's members; an enum member without a string here
        /// makes the constructor throw for it.
        /// </summary>
        internal static string[] DisplayStrings = new string[] {"Microsoft Word®",
                                                                "Microsoft Excel®",
                                                                "Matlab®",
                                                                "CSV",// Don't change
                                                                "IVI"
                                               };

        FileExportTypeEnum _type;
        string _displayString;

        #region Public Interface
        /// <summary>Type of export as FileExportTypeEnum</summary>
        public FileExportTypeEnum ExportType
        {
            get { return _type; }
        }

        /// <summary>String used in UI as a label so the user can select the type of file you want to export</summary>
        public string DisplayString
        {
            get { return _displayString; }
        }
        #endregion

        /// <summary>
        /// Writes one map per enum value, in the ascending-value order Enum.GetValues returns, into
        /// a list under ArgmapExportListKey.
        /// </summary>
        internal static void AddAllExportTypesToArgMap(ArgMap p)
        {
            var names = Enum.GetValues(typeof(FileExportTypeEnum));
            var objs = new FileExportGUIData[names.Length];

            #region Populate objs
            for (int i = 0; i < objs.Length; i++)
            {
                objs[i] = new FileExportGUIData((FileExportTypeEnum)names.GetValue(i));
            }
            #endregion

            #region Add to list
            var q = new ArgList(names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                var t = new ArgMap();
                objs[i].AddToArgMap(t);
                q.Add(t);
            }
            #endregion

            #region add list to passed argmap
            p.Add(ArgmapExportListKey, q);
            #endregion
        }
        /// <summary>
        /// Returns an empty list when the key is absent. Every item must be an ArgMap, as
        /// AddAllExportTypesToArgMap writes them, or the foreach cast throws.
        /// </summary>
        internal static List<FileExportGUIData> GetAllExportTypesFromArgMap(ArgMap p)
        {
            var q = new List<FileExportGUIData>();
            var t = p.GetArgList(ArgmapExportListKey, null);
            if (t == null) return q;

            foreach (ArgMap u in t)
            {
                q.Add(new FileExportGUIData(u));
            }

            return q;
        }

        internal FileExportGUIData(FileExportTypeEnum type)
        {
            _type = type;

            // DisplayStrings follows the enum's order. The enum values are flags (1, 2, 4, 8, 16),
            // so the index is the value's position in that order; any other value throws
            // IndexOutOfRangeException.
            int index = Array.IndexOf(Enum.GetValues(typeof(FileExportTypeEnum)), type);
            _displayString = DisplayStrings[index];
        }

        internal void AddToArgMap(ArgMap p)
        {
            // The export type is stored as a short and cast back to the enum when read.
            p.Add(ExportTypeKey, (short)_type);
            p.Add(DisplayStringKey, _displayString);
        }

        internal FileExportGUIData(ArgMap p)
        {
            _type = (FileExportTypeEnum)p.Get(ExportTypeKey);
            _displayString = p.GetString(DisplayStringKey);
        }

    }

    /// <summary>
    /// Image element that refers to a file by path and has a display size and a flag to delete the
    /// file after the report is generated.
    /// </summary>
    public class ImageLayout : LayoutElement
    {
        private string _ImagePath;
        private int _Height, _Width;
        private bool _bDeleteImageFile;

        private const string ImageLayoutImagePathArgKey = "ImageLayoutImagePathArgKey";
        private const string ImageLayoutImageWidthArgKey = "ImageLayoutImageWidthArgKey";
        private const string ImageLayoutImageHeightArgKey = "ImageLayoutImageHeightArgKey";
        private const string ImageLayoutImageDeleteImageFileArgKey = "ImageLayoutImageDeleteImageFileArgKey"; // Feed the delete option

        public ImageLayout(string PictureTitle, LayoutElementFormator oFormator = null)
            : base(PictureTitle, oFormator)
        {
            _Height = 200;
            _Width = 200;
            _bDeleteImageFile = false;

            // Only images built here get these masks; a deserialized image takes its mask from the
            // stored map.
            MaskTheExportTarget(FileExportTypeEnum.CSV);
            MaskTheExportTarget(FileExportTypeEnum.Excel);
            MaskTheExportTarget(FileExportTypeEnum.IVI);
            MaskTheExportTarget(FileExportTypeEnum.Matlab);
        }

        /// <summary>
        /// the serialization CTr
        /// </summary>
        /// <param name="oKfmap"></param>
        protected ImageLayout(ArgMap oKfmap)
            : base(oKfmap)
        {
            // Every key is optional. The size entries are unboxed straight to int, so they must
            // hold ints as ToArgMap writes them. A missing size stays 0, not the 200 set by the
            // public constructor.
            if (oKfmap.ContainsKey(ImageLayoutImagePathArgKey))
            {
                _ImagePath = oKfmap[ImageLayoutImagePathArgKey] as string;
            }

            if (oKfmap.ContainsKey(ImageLayoutImageWidthArgKey))
            {
                _Width = (int)oKfmap[ImageLayoutImageWidthArgKey];
            }

            if (oKfmap.ContainsKey(ImageLayoutImageHeightArgKey))
            {
                _Height = (int)oKfmap[ImageLayoutImageHeightArgKey];
            }

            if (oKfmap.ContainsKey(ImageLayoutImageDeleteImageFileArgKey))
            {
                _bDeleteImageFile = oKfmap.GetBool(ImageLayoutImageDeleteImageFileArgKey);
            }

        }

        public string ImagePath
        {
            get
            {
                return _ImagePath;
            }
            set
            {
                _ImagePath = value;
            }
        }

        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                _Height = value;
            }
        }

        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                _Width = value;
            }
        }

        public bool DeleteImageFileAfterGeneratingReport
        {
            get
            {
                return _bDeleteImageFile;
            }
            set
            {
                _bDeleteImageFile = value;
            }
        }

        internal override ArgMap ToArgMap()
        {
            ArgMap vAgMap = null;
            lock (_SyncObject)
            {
                vAgMap = base.ToArgMap();

                // The path is written even when null; the reader's "as string" turns a non-string
                // back into null.
                vAgMap[ImageLayoutImagePathArgKey] = _ImagePath;

                vAgMap[ImageLayoutImageHeightArgKey] = _Height;
                vAgMap[ImageLayoutImageWidthArgKey] = _Width;
                vAgMap[ImageLayoutImageDeleteImageFileArgKey] = _bDeleteImageFile;
            }
            return vAgMap;
        }
    }

    /// <summary>
    /// Root of a layout tree, carrying the settings for one export: target path, export type,
    /// overwrite and open-after-export flags, CSV column separator, footer, language, calling
    /// plugin and an optional reference dataset. Document on any descendant resolves to this
    /// object.
    /// </summary>
    public class BVDocument : GroupLayout
    {
        private string _DocumentName;
        private string _ColumnSeperator = ",";

        private FileExportTypeEnum _ExportTargetType;
        private bool _bOverWriteExisting;
        private bool _bOpenDocAfterExport;

        private string _CallingPluginName;
        private string _ReportFooterMessage;

        private DatasetHandle _referenceDataset;
        private enumLanguages _Lang;

        private const string ReferenceDatasetKey = "ReferenceDatasetKey";
        private const string ExportFilePathKey = "ExportFilePathKey";
        private const string FileExportTypeEnumKey = "FileExportTypeEnumKey";
        private const string OverWriteFileFlagKey = "OverWriteFileFlagKey";

        private const string ExportDocumentFormatKey = "ExportDocumentFormatKey";
        private const string ApplicationPluginNameKey = "ApplicationPluginNameKey";
        private const string ReportFooterMessageKey = "ReportFooterMessage";
        private const string ColumnSepKey = "LayoutElementColumnSepKey";
        private const string LanguageArgKey = "LanguageArgKey";
        private const string OpenDocAfterExportArgKey = "OpenDocAfterExportArgKey";

        /// <summary>
        /// Makes the private key constant's value readable outside the class.
        /// </summary>
        public static string BVExportDocumentFormatArgkey
        {
            get
            {
                return ExportDocumentFormatKey;
            }
        }

        public BVDocument(string applicationPluginName, string DocPathName, FileExportTypeEnum oTarget, bool OverWriteExistingFile)
        {
            // The implicit GroupLayout() base constructor has already created the empty child
            // list; Init then sets the document defaults.
            Init();
            _CallingPluginName = applicationPluginName;
            _DocumentName = DocPathName;
            _ExportTargetType = oTarget;
            _bOverWriteExisting = OverWriteExistingFile;
        }

        /// <summary>
        /// the Serialization ctr
        /// </summary>
        /// <param name="oKfmap"></param>
        protected BVDocument(ArgMap oKfmap)
            : base(oKfmap)
        {
            // Runs after base(oKfmap) has loaded the common fields and the children, and touches
            // only document fields, so nothing loaded is lost. The fields below replace Init's
            // defaults; the separator and the reference dataset keep them when their keys are
            // absent.
            Init();
            _CallingPluginName = oKfmap.GetString(ApplicationPluginNameKey);
            _DocumentName = oKfmap.GetString(ExportFilePathKey);
            _ExportTargetType = (FileExportTypeEnum)oKfmap.GetInt(FileExportTypeEnumKey);
            _bOverWriteExisting = oKfmap.GetBool(OverWriteFileFlagKey);
            _bOpenDocAfterExport = oKfmap.GetBool(OpenDocAfterExportArgKey);
            _ReportFooterMessage = oKfmap.GetString(ReportFooterMessageKey);

            if (oKfmap.ContainsKey(ColumnSepKey))
            {
                ColumnSeperator = oKfmap.GetString(ColumnSepKey, ",");
            }

            // Stored as an int by ToArgMap and cast back to the language enum here.
            this._Lang = (enumLanguages)oKfmap.GetInt(LanguageArgKey);

            if (oKfmap.ContainsKey(ReferenceDatasetKey))
            {
                // The handle is stored in a nested map, matching ToArgMap, and stays null when the
                // key is absent.
                var dd = oKfmap[ReferenceDatasetKey] as ArgMap;
                _referenceDataset = dd.GetDatasetHandle();
            }
        }

        /// <summary>
        /// Shared defaults for both constructors: overwrite and open-after-export on, comma
        /// separator, CSV target and the current thread's language.
        /// </summary>
        private void Init()
        {
            _ReportFooterMessage = "";
            _CallingPluginName = "";
            _DocumentName = "";
            _ExportTargetType = FileExportTypeEnum.CSV;
            _bOverWriteExisting = true;
            _ColumnSeperator = ",";
            _bOpenDocAfterExport = true;
            _Lang = StringProvider.GetCurrentThreadLanguage();
        }

        public string FooterMessage
        {
            get
            {
                return _ReportFooterMessage;
            }

            set
            {
                _ReportFooterMessage = value;
            }
        }

        public string ColumnSeperator
        {
            get
            {
                return _ColumnSeperator;
            }
            set
            {
                _ColumnSeperator = value;
            }
        }

        public string ExportFilePath
        {
            get
            {
                return _DocumentName;
            }
            set
            {
                _DocumentName = value;
            }
        }

        public string PluginName
        {
            get
            {
                return _CallingPluginName;
            }
            set
            {
                _CallingPluginName = value;
            }
        }

        public FileExportTypeEnum ExportFileType
        {
            get
            {
                return _ExportTargetType;
            }
            set
            {
                _ExportTargetType = value;
            }
        }

        //! Maintain a language across document export
        public enumLanguages Language
        {
            get
            {
                return _Lang;
            }
            set
            {
                _Lang = value;
            }
        }

        public bool OverWriteExisting
        {
            get { return _bOverWriteExisting; }
            set { _bOverWriteExisting = value; }
        }

        public bool OpenDocAfterExporting
        {
            get { return _bOpenDocAfterExport; }
            set { _bOpenDocAfterExport = value; }
        }

        public DatasetHandle ReferenceDataset
        {
            get { return _referenceDataset; }
            set { _referenceDataset = value; }
        }

        /// <summary>
        /// Adds the document settings on top of the group's map. The reference dataset gets its own
        /// nested map and is written only when set.
        /// </summary>
        internal override ArgMap ToArgMap()
        {
            ArgMap vAgMap = null;
            lock (_SyncObject)
            {
                vAgMap = base.ToArgMap();
                vAgMap[ColumnSepKey] = this.ColumnSeperator;
                vAgMap[ApplicationPluginNameKey] = this._CallingPluginName;
                vAgMap[ExportFilePathKey] = _DocumentName;
                vAgMap[FileExportTypeEnumKey] = (int)_ExportTargetType;
                vAgMap[OverWriteFileFlagKey] = _bOverWriteExisting;
                vAgMap[ReportFooterMessageKey] = _ReportFooterMessage;
                vAgMap[LanguageArgKey] = (int)_Lang;
                vAgMap[OpenDocAfterExportArgKey] = _bOpenDocAfterExport;

                if (this.ReferenceDataset != null)
                {
                    ArgMap m = new ArgMap();
                    m.AddDatasetHandle(_referenceDataset);
                    vAgMap[ReferenceDatasetKey] = m;
                }
            }
            return vAgMap;
        }
    }
}
