/*
 * Describes a layout section listing variables to export, each entry built from a VarHandle with
 * labels for its independent data and dependent values. Entries live in a list guarded by
 * _SyncObject: AddVariable appends, VariableEntries returns a copy, and ToArgMap nests each
 * entry's ArgMap in an ArgList under one key. The protected ArgMap constructor rebuilds entries
 * from that list. The public constructor uses an empty label and passes Word to
 * MaskTheExportTarget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class VariableLayout : LayoutElement
    {
        private List<VariableLayoutEntity> _Entity;
        private const string VariableLayoutEntityCollectionArgKey = "VariableLayoutEntityCollection";

        public VariableLayout(LayoutElementFormator formator = null) : base("", formator)
        {
            MaskTheExportTarget(FileExportTypeEnum.Word);

            _Entity = new List<VariableLayoutEntity>();
        }

        /// <summary>
        /// Restores entries through VariableLayoutEntity's ArgMap constructor by reflection, with
        /// NonPublic binding flags; a missing collection key gives an empty list.
        /// </summary>
        protected VariableLayout(ArgMap oKfmap) : base(oKfmap)
        {
            _Entity = new List<VariableLayoutEntity>();

            if (oKfmap.ContainsKey(VariableLayoutEntityCollectionArgKey))
            {
                foreach (ArgMap oArgMap in oKfmap[VariableLayoutEntityCollectionArgKey] as ArgList)
                {
                    VariableLayoutEntity oEntity = (VariableLayoutEntity)Activator.CreateInstance(typeof(VariableLayoutEntity),
                                                                                                  System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
                                                                                                  null,
                                                                                                  new object[] { oArgMap }, null);
                    _Entity.Add(oEntity);
                }
            }
        }

        /// <summary>
        /// Returns a snapshot taken under the lock; entry objects are shared with the layout.
        /// </summary>
        public VariableLayoutEntity[] VariableEntries
        {
            get
            {
                VariableLayoutEntity[] oEntry = null;
                lock (_SyncObject)
                {
                    oEntry = _Entity.ToArray();
                }
                return oEntry;
            }
        }

        public void AddVariable(VarHandle handle, string IndepLabel, string[] DepenLabels)
        {
            lock(_SyncObject)
            {
                var oNewEntr = new VariableLayoutEntity(handle, IndepLabel, DepenLabels);
                _Entity.Add(oNewEntr);
            }
        }

        /// <summary>
        /// Sets TimeInMicroSecondResolution and UseRelativeTime on the new entry before it is
        /// added, so no other thread holding the lock sees it half set up.
        /// </summary>
        public void AddVariable(VarHandle handle, bool IsIndepDataATime, TimeFormat otimeFormat, string IndepLabel, string[] DepenLabels, 
                                                    bool TimeInMicroSecondResolution = false, bool UseRelativeTime = false)
        {
            lock (_SyncObject)
            {
                var oNewEntr = new VariableLayoutEntity(handle, IsIndepDataATime, otimeFormat, IndepLabel, DepenLabels);
                oNewEntr.TimeInMicroSecondResolution = TimeInMicroSecondResolution;
                oNewEntr.UseRelativeTime = UseRelativeTime;
                
                _Entity.Add(oNewEntr);
            }
        }


        internal override ArgMap ToArgMap()
        {
            ArgMap oMap = null;
            lock (_SyncObject)
            {
                oMap = base.ToArgMap();

                // No entries means no collection key; the ArgMap constructor treats that as an
                // empty list.
                if (_Entity.Count() > 0)
                {
                    var oEntries = new ArgList();

                    foreach (VariableLayoutEntity oobj in _Entity)
                    {
                        oEntries.Add(oobj.ToArgMap());
                    }
                    oMap[VariableLayoutEntityCollectionArgKey] = oEntries;
                }

            }

            return oMap;

        }
    }
}
