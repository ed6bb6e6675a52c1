/*
 * Describes a table section for export as a list of rows, each row an object array of cell values.
 * TableLayout guards its row list with _SyncObject and serializes rows into an ArgList under one
 * key. Each TableLayoutEntity writes a count and a type code and value per cell. The protected
 * ArgMap constructors read that layout back, rebuilding cells of the supported primitive types and
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class TableLayout : LayoutElement
    {
        /// <summary>
        /// Rows in the order added; all access is under a lock on _SyncObject.
        /// </summary>
        private List<TableLayoutEntity> _Entity;
        private  const string TableEntityCollectionArgKey = "TableEntityCollectionArgKey";

        public TableLayout(string label, LayoutElementFormator formator= null) : base(label, formator)
        {
            _Entity = new List<TableLayoutEntity>();
        }

        /// <summary>
        /// Restores rows from the ArgList written by ToArgMap, creating each TableLayoutEntity
        /// through its protected ArgMap constructor by reflection; a missing key gives an empty
        /// table.
        /// </summary>
        protected TableLayout(ArgMap oKfmap) : base (oKfmap)
        {
            _Entity = new List<TableLayoutEntity>();

            if (oKfmap.ContainsKey(TableEntityCollectionArgKey))
            {
                foreach (ArgMap oArgMap in oKfmap[TableEntityCollectionArgKey] as ArgList)
                {
                    TableLayoutEntity oEntity = (TableLayoutEntity)Activator.CreateInstance(typeof(TableLayoutEntity),
                                                                                                  System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                                                                                                  null,
                                                                                                  new object[] { oArgMap }, null);
                    _Entity.Add(oEntity);
                }
            }
        }

        /// <summary>
        /// The getter returns a copy taken under the lock; the setter copies the given array into a
        /// new list, so later changes to the caller's array do not reach the layout.
        /// </summary>
        public TableLayoutEntity[] Entries
        {
            get
            {
                TableLayoutEntity[] oEntry = null;
                lock (_SyncObject)
                {
                    oEntry = _Entity.ToArray();
                }
                return oEntry;
            }
            set
            {
                lock (_SyncObject)
                {
                    _Entity = new List<TableLayoutEntity>(value);
                }
            }
        }

        /// <summary>
        /// Appends a row as given; the row's array is kept by reference, not copied.
        /// </summary>
        public void AddTableEntry(TableLayoutEntity oEntity)
        {
            lock (_SyncObject)
            {
                _Entity.Add(oEntity);
            }
        }

        internal override ArgMap ToArgMap()
        {
            ArgMap oMap = null;
            
            lock(_SyncObject)
            {
                oMap = base.ToArgMap();

                // An empty table writes no collection key, and reading such a map also yields an
                // empty list.
                if (_Entity.Count() > 0)
                {
                    var oEntries = new ArgList();

                    foreach (TableLayoutEntity oobj in _Entity)
                    {
                        oEntries.Add(oobj.ToArgMap());
                    }
                    oMap[TableEntityCollectionArgKey] = oEntries;
                }
            }  

            return oMap;
        }

    }

    /// <summary>
    /// One table row. Cells are serialized per index as a TypeCode and a value, so each cell keeps
    /// its primitive type through an ArgMap round trip, within the limits ToArgMap imposes.
    /// </summary>
    public class TableLayoutEntity
    {
        private object[] _Values;
        private const string TableEntityArgCountKey = "TableEntityArgCountKey";
        private const string TableEntityArgTypeKey = "TableEntityArgTypeKey";
        private const string TableEntityArgValueKey = "TableEntityArgValueKey";


        public TableLayoutEntity(object[] entityValue)
        {
            _Values = entityValue;
        }

        /// <summary>
        /// Rebuilds a row from ToArgMap output: reads the count, then for each index i reads
        /// "TableEntityArgTypeKey"+i and "TableEntityArgValueKey"+i.
        /// </summary>
        protected TableLayoutEntity(ArgMap oKfmap)
        {
            // A missing count key gives an empty row rather than an error.
            int number = 0;
            if (oKfmap.ContainsKey(TableEntityArgCountKey))
            {
                number = oKfmap.GetInt(TableEntityArgCountKey);
            }

            _Values = new object[number];

            for (int i=0; i< _Values.Length; i++)
            {
                _Values[i] = null;

                // Both the type key and the value key must be present, otherwise the cell stays
                // null.
                if (oKfmap.ContainsKey(TableEntityArgTypeKey + i.ToString()) && oKfmap.ContainsKey(TableEntityArgValueKey + i.ToString()))
                {
                    TypeCode oTypecode = (TypeCode)oKfmap.GetInt(TableEntityArgTypeKey + i.ToString());
                    // Type codes outside the seven cases here leave the cell null; ToArgMap never
                    // writes such codes, since it falls back to String.
                    switch (oTypecode)
                    {
                        case TypeCode.Double:
                            _Values[i] = oKfmap.GetFloat64(TableEntityArgValueKey + i.ToString());
                            break;
                        case TypeCode.Int32:
                            _Values[i] = oKfmap.GetInt(TableEntityArgValueKey + i.ToString());
                            break;
                        case TypeCode.Int64:
                            _Values[i] = oKfmap.GetLong(TableEntityArgValueKey + i.ToString());
                            break;
                        case TypeCode.Boolean:
                            _Values[i] = oKfmap.GetBool(TableEntityArgValueKey + i.ToString());
                            break;
                        case TypeCode.Single:
                            _Values[i] = oKfmap.GetFloat32(TableEntityArgValueKey + i.ToString());
                            break;
                        case TypeCode.Int16:
                            _Values[i] = oKfmap.GetShort(TableEntityArgValueKey + i.ToString());
                            break;
                        case TypeCode.String:
                            _Values[i] = oKfmap.GetString(TableEntityArgValueKey + i.ToString());
                            break;
                    }
                    
                }
            }


           
        }

        public object[] Value
        {
            get { return _Values; }
            set { _Values = value; }
        }

        /// <summary>
        /// Writes the count, then one type and value pair per cell. Example: {1.5, null,
        /// DateTime.Now} writes count 3, then Double and 1.5 at index 0, String and "" at index 1,
        /// String and "" at index 2.
        /// </summary>
        internal ArgMap ToArgMap()
        {
            ArgMap oMap = new ArgMap();

            oMap[TableEntityArgCountKey] = _Values.Length;
            
            for(int i=0;i<_Values.Length;i++)
            {
                var Usevalue = _Values[i];
                // Null cells become empty strings, so after a round trip a null cell reads back as
                // "" rather than null.
                if (Usevalue == null)
                {
                    Usevalue = "";
                }

                Type o = Usevalue.GetType();
                TypeCode ocode = Type.GetTypeCode(o);

                // Only these seven TypeCodes are kept with their value; the cast to int stores the
                // enum's number, which the ArgMap constructor casts back to TypeCode.
                switch (ocode)
                {
                    case TypeCode.Boolean:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.String:
                        oMap[TableEntityArgTypeKey + i.ToString()] = (int)ocode;
                        oMap[TableEntityArgValueKey + i.ToString()] = Usevalue;
                        break;
                    // Any other type, such as decimal or DateTime, is written as an empty string,
                    // so its value is lost on the round trip.
                    default:
                        oMap[TableEntityArgTypeKey + i.ToString()] = (int)TypeCode.String;
                        oMap[TableEntityArgValueKey + i.ToString()] = "";
                        break;
                }
                

                
            }
            
     

            return oMap;
        }
    }
}
