/*
 * Models one tile as a bindable object whose property setters each call RaiseChanged from
 * ModelBase. It carries a list of related instrument resources, and only the first of these is
 * used for display, connection and in-use queries. Identity comes from TileID, a GUID made in the
 * constructor, and Equals and GetHashCode use it alone. ToArgMap and FromArgMap turn a tile into
 * an ArgMap and back under fixed keys. UpdateFromArgMap, UpdateFromTile and PartialUpdateFromTile
 * copy a subset of another tile's values into this one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public class TileModel : ModelBase
    {
        /// <summary>
        /// Public field, not a property, so changing it raises no notification; FromArgMap
        /// overwrites the constructor's GUID with the transmitted one.
        /// </summary>
        public string TileID;
        /// <summary>
        /// Starts at -1, the same default FromArgMap passes when reading AppPID.
        /// </summary>
        private int _AppPID=-1;
        private TileStates _TileState;
        private string _AppID;
        private string _ApplicationKey;
        private int _TileIndex;
        private string _TileTitle;
        private bool _IsBenchTile;
        private string _RibbonTileTitle;
        private ObservableCollection<InstrumentResource> _RelatedResources;
        private bool _IsIgnored;

        public TileModel()
        {
            // Each tile gets a new GUID and an empty resource list, so RelatedResources is
            // non-null until something assigns null.
            TileID = Guid.NewGuid().ToString();
            RelatedResources = new ObservableCollection<InstrumentResource>();
        }

        public TileStates TileState
        {
            get { return _TileState; }
            set { _TileState = value; RaiseChanged(() => TileState); }
        }

        public string AppID
        {
            get { return _AppID; }
            set { _AppID = value; RaiseChanged(() => AppID); }
        }

        public string ApplicationKey
        {
            get { return _ApplicationKey; }
            set { _ApplicationKey = value; RaiseChanged(() => ApplicationKey); }
        }

        public int AppPID
        {
            get { return _AppPID; }
            set { _AppPID = value; RaiseChanged(() => AppPID); }
        }
        public int TileIndex
        {
            get { return _TileIndex; }
            set { _TileIndex = value; RaiseChanged(() => TileIndex); }
        }

        public string TileTitle
        {
            get { return _TileTitle; }
            set { _TileTitle = value; RaiseChanged(() => TileTitle); }
        }

        public bool IsBenchTile
        {
            get { return _IsBenchTile; }
            set { _IsBenchTile = value; RaiseChanged(() => IsBenchTile); }
        }
        public string RibbonTileTitle
        {
            get { return _RibbonTileTitle; }
            set { _RibbonTileTitle = value; RaiseChanged(() => RibbonTileTitle); }
        }

        /// <summary>
        /// List of InstrumentResource's related to this tile.
        ///
        /// note -- ONLY the first resource here will be shown in the Tile. 
        /// </summary>
        public ObservableCollection<InstrumentResource> RelatedResources
        {
            get { return _RelatedResources; }
            set { _RelatedResources = value; RaiseChanged(() => RelatedResources); }
        }

        public bool HasMultipleConnections
        {
            // An empty list gives false; otherwise the result is true when the first resource's
            // instrument has more than one connection, e.g. two connections give true.
            get { return RelatedResources.Count == 0 ? false : RelatedResources[0].Instrument.Connections.Count > 1; }
        }

        public bool IsInstrumentInUse
        {
            // Reads only the first resource, as the other first-resource members do.
            get { return RelatedResources[0].IsInstrumentInUse; }
        }

        /// <summary>
        /// Returns the InstrumentResource representing the specific address given
        /// </summary>
        public InstrumentResource GetResource(string address)
        {
            // Compares descriptors ignoring case, so "usb0::1" matches "USB0::1"; the first match
            // wins, and null is returned when none matches.
            InstrumentResource curResource = null;
            foreach (InstrumentResource iRM in RelatedResources)
            {
                if (String.Compare(iRM.ResourceDescriptor, address, true) == 0)
                {
                    curResource = iRM;
                    break;
                }
            }

            return curResource;
        }

        public bool IsIgnored
        {
            get { return _IsIgnored; }
            set { _IsIgnored = value; RaiseChanged(() => IsIgnored); }
        }

        /// <summary>
        /// Adds an InstrumentResource to the list we have relating to this Tile.
        /// </summary>
        public void AddResource(InstrumentResource resource)
        {
            this.RelatedResources.Add(resource);
        }

        public void RemoveResource(InstrumentResource resource)
        {
            if ((RelatedResources != null) && RelatedResources.Contains(resource))
            {
                RelatedResources.Remove(resource);
            }
        }

        public void ClearAllResourcesExcept(InstrumentResource resource)
        {
            // Walks from the end so that removing an element never shifts one not yet checked.
            for (int i = RelatedResources.Count-1; i >=0; i--)
            {
                if(RelatedResources[i]!= resource)
                {
                    RelatedResources.Remove(RelatedResources[i]);
                }
            }
        }

        public void ClearAllResources()
        {
            // Removes items one by one from the end, so the collection reports each removal as its
            // own change while the same collection instance is kept.
            for (int i = RelatedResources.Count - 1; i >= 0; i--)
            {
                    RelatedResources.Remove(RelatedResources[i]);
              
            }
        }


        /// <summary>
        /// Finds a resource in the list and replaces it with the one given with the same ID.
        /// </summary>
        public bool UpdateResources(InstrumentResource resource)
        {
            // Replaces the matching entry in place: the given object is removed by equality and
            // inserted at the index the old match held, so order is kept; a match at index 2, for
            // example, ends up at index 2. Returns false and changes nothing when no entry
            // matches.
            bool anyChanged = false;
            if ((this.RelatedResources != null) && this.RelatedResources.Contains(resource))
            {
                int insertIndex = this.RelatedResources.IndexOf(resource);
                this.RelatedResources.Remove(resource);
                this.RelatedResources.Insert(insertIndex, resource);
                anyChanged = true;
            }
            return anyChanged;
        }

        public bool HasInstruments()
        {
            if (null != this.RelatedResources)
            {
                // Returns on the first element, so the result is true exactly when the list is
                // non-null and non-empty.
                foreach (var resource in this.RelatedResources)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if this tile has this instrument in its list
        /// </summary>
        public bool HasInstrument(InstrumentResource resource)
        {
            return ((this.RelatedResources != null) && this.RelatedResources.Contains(resource));
        }

        /// <summary>
        /// This causes the tile to find instruments in its list that aren't in the given list of instruments
        /// and remove those instruments.  The purpose of this method is to keep this tile, when it holds more than
        /// one instrument's available state.
        /// </summary>
        public bool CheckInstruments(List<InstrumentResource> instruments)
        {
            bool anyChanged = false;
            if (null != this.RelatedResources)
            {
                // Runs backwards for the same index-shift reason as ClearAllResourcesExcept;
                // returns true if at least one resource was dropped, and false for a null list.
                for (int i = this.RelatedResources.Count - 1; i >= 0; i--)
                {
                    if (!instruments.Contains(this.RelatedResources[i]))
                    {
                        this.RelatedResources.Remove(this.RelatedResources[i]);
                        anyChanged = true;
                    }
                }
            }
            return anyChanged;
        }

        public void UpdateFromArgMap(ArgMap map)
        {
            var newModel = TileModel.FromArgMap(map);
            UpdateFromTile(newModel);
        }


        public bool UpdateFromTile(TileModel model)
        {
            AppID = model.AppID;
            TileIndex = model.TileIndex;
            TileTitle = model.TileTitle;
            RibbonTileTitle = model.RibbonTileTitle;
            // The return value reflects only a TileState change; the other copied values may
            // differ without it being true.
            var somethingChanged = TileState != model.TileState;
            TileState = model.TileState;
            // Takes the other tile's collection instance itself, so both tiles share one list
            // afterwards; TileID, AppPID, ApplicationKey, IsBenchTile and IsIgnored are not
            // copied.
            RelatedResources = model.RelatedResources;

            return somethingChanged;
        }

        public bool PartialUpdateFromTile(TileModel model)
        {
            // Needs a first resource both before and after the update; the old first resource's
            // selected connection is written onto the new first resource's instrument, so it
            // survives the list being replaced.
            var preexistingConnection = this.RelatedResources[0].Instrument.SelectedConnection;
            var result = UpdateFromTile(model);
            this.RelatedResources[0].Instrument.SelectedConnection = preexistingConnection;
            return result;
        }

        public ArgMap ToArgMap()
        {
            ArgMap map = new ArgMap();
            map["AppID"] = AppID;
            map["TileIndex"] = TileIndex;
            map["TileTitle"] = TileTitle;
            map["RibbonTileTitle"] = RibbonTileTitle;
            map["TileID"] = TileID;
            // IsIgnored travels under the "IsVisible" key, and FromArgMap reads that key back into
            // IsIgnored, so the round trip keeps the value.
            map["IsVisible"] = IsIgnored;
            // The enum is sent as its int value and cast back in FromArgMap.
            map["TileState"] = (int)TileState;
            map["ApplicationKey"] = ApplicationKey;
            map["IsBenchTile"] = IsBenchTile;
            var relatedResourcesList = new ArgList();
            // A null resource list is sent as an empty ArgList.
            if (RelatedResources != null)
            {
                foreach (InstrumentResource resource in RelatedResources)
                {
                    relatedResourcesList.Add(resource.ToArgArray(true));
                }
            }
            map["RelatedInstruments"] = relatedResourcesList;
            map["AppPID"] = AppPID;
            return map;
        }

        /// <summary>
        /// Converts an ArgMap object into a TileModel.  The ArgMap should be constructed
        /// as in TileModel.ToArgMap.
        /// </summary>
        public static TileModel FromArgMap(ArgMap map)
        {
            TileModel newModel = new TileModel();
            newModel.TileIndex = map.GetInt("TileIndex");
            newModel.AppID = (string)map["AppID"];
            newModel.TileTitle = (string)map["TileTitle"];
            newModel.RibbonTileTitle = (string)map["RibbonTileTitle"];
            newModel.TileID = (string)map["TileID"];
            newModel.IsIgnored = map.GetBool("IsVisible");
            newModel.TileState = (TileStates)map.GetInt("TileState");
            newModel.AppPID = map.GetInt("AppPID", -1);
            newModel.ApplicationKey = map.GetString("ApplicationKey");
            newModel.IsBenchTile = map.GetBool("IsBenchTile");
            // Each RelatedInstruments entry is cast to ArgMap and rebuilt through
            // InstrumentResource.FromArgArray, in the order sent.
            foreach (object argD in map["RelatedInstruments"] as ArgList)
            {
                newModel.AddResource(InstrumentResource.FromArgArray(argD as ArgMap));
            }

            return newModel;
        }

        public override string ToString()
        {
            // The resource text is empty for a null list and "N/A" for an empty one; e.g. index 2,
            // title "Meter", AppID "A1" and no resources give "2/Meter: A1 -> N/A".
            string rel = "";
            if (_RelatedResources!= null)
            {
                if(_RelatedResources.Count>0)
                {
                    rel = _RelatedResources[0].ResourceDescriptor;
                }
                else
                {
                    rel = "N/A";
                }
            }
            return string.Format("{0}/{3}: {1} -> {2}", this.TileIndex, this.AppID, rel, this.TileTitle);
        }

        public override bool Equals(object obj)
        {
            return (obj is TileModel) && (obj as TileModel).TileID.Equals(this.TileID);
        }

        public override int GetHashCode()
        {
            return this.TileID.GetHashCode();
        }

        public string SelectedConnectionString
        {
            // Reads the VISA address of the first resource's selected connection.
            get { return RelatedResources[0].Instrument.SelectedConnection.VISAAddress; }
        }
    }
}
