using Keysight.CommunicationsFabric.Protocol;
using System.Collections.ObjectModel;
using System.Linq;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// The full set of connection parameters for an instrument.
    /// </summary>
    /// <remarks>
    /// This class is intended to be exchanged as a key/value dictionary by way of the ToArgMap and FromArgMap methods.
    /// The IOType property identifies the IO type of the instrument.
    /// </remarks>
    public class Connection : ModelBase
    {
        #region --- Constructors ---
        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        public Connection()
        {
        }
        #endregion

        #region --- Properties ---
        /// <summary>
        /// The IO Library, available if IOType is Governed GPIB. May also be NI-VISA, etc.
        /// </summary>
        public string IOLibraryId
        {
            get { return ioLibraryId; }
            set
            {
                ioLibraryId = value;
                RaiseChanged(() => IOLibraryId);
            }
        }

        /// <summary>
        /// Equals and the copy methods treat this field differently: Equals ignores it, but CopyTo
        /// and CopyFrom copy it.
        /// </summary>
        private string ioLibraryId;

        /// <summary>
        /// The primary address of the instrument. Must be VISA syntax GPIB0::ADDR::INSTR.
        /// </summary>
        public string VISAAddress
        {
            get { return visaAddress; }
            set
            {
                visaAddress = value;
                RaiseChanged(() => VISAAddress);
            }
        }

        private string visaAddress;

        /// <summary>
        /// The SICL primary address. WARNING: 7-bit GPIB Only
        /// Must be syntax GPIB::ADDR
        /// </summary>
        public string SICLAddress
        {
            get { return siclAddress; }
            set
            {
                siclAddress = value;
                RaiseChanged(() => SICLAddress);
            }
        }

        private string siclAddress;

        /// <summary>
        /// The IO type of the instrument
        /// </summary>
        /// <seealso cref="IOType"/>
        public IOType IOType
        {
            get { return ioType; }
            set
            {
                ioType = value;
                RaiseChanged(() => this.IOType);
            }
        }

        private IOType ioType;

        /// <summary>
        /// The "Offline/Online" state of the instrument.
        /// </summary>
        public InstrumentState State
        {
            get { return state; }
            set
            {
                state = value;
                RaiseChanged(() => State);
            }
        }

        private InstrumentState state;

        /// <summary>
        /// Alias strings for the instrument.
        /// </summary>
        public ObservableCollection<string> Aliases
        {
            get { return aliases; }
            set
            {
                aliases = value;
                RaiseChanged(() => Aliases);
            }
        }

        /// <summary>
        /// Null until a setter, CopyFrom or FromArgMap assigns a list. Equals ignores Aliases.
        /// </summary>
        private ObservableCollection<string> aliases;

        /// <summary>
        /// Identifies whether or not the instrument is statically defined in the Instrument Manager, most likely in an XML file
        /// defined in a .model file.
        /// </summary>
        public bool IsStaticallyDefined
        {
            get { return isStaticallyDefined; }
            set
            {
                isStaticallyDefined = value;
                RaiseChanged(() => IsStaticallyDefined);
            }
        }

        private bool isStaticallyDefined;

        /// <summary>
        /// Indicates if its a pxi instrument
        /// </summary>
        public bool IsPxi
        {
            get { return isPxi; }
            set
            {
                isPxi = value;
                RaiseChanged(() => IsPxi);
            }
        }

        private bool isPxi;


        /// <summary>
        /// The chassis number, intended for a PXI chassis
        /// </summary>
        public int ChassisNumber
        {
            get { return chassisNumber; }
            set
            {
                chassisNumber = value;
                RaiseChanged(() => ChassisNumber);
            }
        }

        private int chassisNumber;

        /// <summary>
        /// The PXI slot number
        /// </summary>
        public int SlotNumber
        {
            get { return slotNumber; }
            set
            {
                slotNumber = value;
                RaiseChanged(() => SlotNumber);
            }
        }

        private int slotNumber;
        #endregion

        #region --- Methods ---
        /// <summary>
        /// Simple VISA string representation for log purposes.
        /// </summary>
        /// <returns>The VISA address.</returns>
        public override string ToString()
        {
            // Returns null when no VISA address has been set.
            return VISAAddress;
        }

        /// <summary>
        /// Used for application termination.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
            base.Dispose();
        }

        /// <summary>
        /// No members to dispose of.
        /// </summary>
        protected override void OnDispose()
        {
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/>, is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
        /// <returns>
        ///   <see langword="true"/> if the specified <see cref="object"/> is equal to the current
        ///   <see cref="object"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality covers the addresses, IO type, state and PXI fields only. Two connections
            // that differ only in IOLibraryId or Aliases compare equal.
            if (obj is Connection && obj != null)
            {
                var b = obj as Connection;
                return (b.VISAAddress == VISAAddress) &&
                       (b.SICLAddress == SICLAddress) &&
                       (b.IOType == IOType) &&
                       (b.State == State) &&
                       (b.IsStaticallyDefined == IsStaticallyDefined) &&
                       (b.IsPxi == IsPxi) &&
                       (b.ChassisNumber == ChassisNumber) &&
                       (b.SlotNumber == SlotNumber);
            }

            return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable
        /// for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies all of the connection parameters to the designated destination.
        /// </summary>
        /// <param name="dest"><see cref="Connection"/> class to copy to.</param>
        public void CopyTo(Connection dest)
        {
            // Each assignment goes through the public setter, so the destination calls
            // RaiseChanged once per property, whether or not the value changed.
            dest.IOLibraryId = IOLibraryId;
            dest.VISAAddress = VISAAddress;
            dest.SICLAddress = SICLAddress;
            dest.IOType = IOType;
            dest.State = State;
            dest.IsStaticallyDefined = IsStaticallyDefined;
            dest.IsPxi = IsPxi;
            dest.ChassisNumber = ChassisNumber;
            dest.SlotNumber = SlotNumber;
            // The destination gets its own alias collection, so later edits to either connection
            // never show up in the other. A null Aliases is copied as null.
            dest.Aliases = this.Aliases == null ? null : new ObservableCollection<string>(this.Aliases);
        }


        /// <summary>
        /// Copies all of the connection parameters from the designated source.
        /// </summary>
        /// <param name="source"><see cref="Connection"/> class to copy from.</param>
        public void CopyFrom(Connection source)
        {
            IOLibraryId = source.IOLibraryId;
            VISAAddress = source.VISAAddress;
            SICLAddress = source.SICLAddress;
            IOType = source.IOType;
            State = source.State;
            IsStaticallyDefined = source.IsStaticallyDefined;
            IsPxi = source.IsPxi;
            ChassisNumber = source.ChassisNumber;
            SlotNumber = source.SlotNumber;
            // The copy is a new collection, not the source's own; a null source.Aliases is copied
            // as null.
            Aliases = source.Aliases == null ? null : new ObservableCollection<string>(source.Aliases);

        }

        /// <summary>
        /// Generates an ArgMap containing name/value pairs for the connection parameters.
        /// </summary>
        /// <returns>Instance of <see cref="ArgMap" />; never null.</returns>
        public virtual ArgMap ToArgMap()
        {
            var map = new ArgMap
                      {
                          { "IOLibraryId", IOLibraryId },
                          { "VISAAddress", VISAAddress },
                          { "SICLAddress", SICLAddress }
                      };
            // Enums travel as their member names, and FromArgMap parses them back. Renaming a
            // member of IOType or InstrumentState stops maps written with the old name from being
            // read.
            map.Add("IOType", IOType.ToString());
            map.Add("State", State.ToString());
            map.Add("IsStaticallyDefined", IsStaticallyDefined);
            map.Add("IsPxi", IsPxi);
            map.Add("ChassisNumber", ChassisNumber);
            map.Add("SlotNumber", SlotNumber);
            // Aliases travel as an ArgList, which FromArgMap turns back into an
            // ObservableCollection.
            var alsList = DataUtilities.Instance.ConvertToArgList(Aliases);
            map.Add("Aliases", alsList);

            return map;
        }

        /// <summary>
        /// Generates an filled Connection from the ArgMap.
        /// </summary>
        /// <param name="arg">The name/value pairs for the connection parameters.</param>
        /// <returns>Instance of <see cref="Connection" />; never null.</returns>
        public static Connection FromArgMap(ArgMap arg)
        {
            // A null map yields a connection with default values and Aliases left null.
            var ret = new Connection();
            if (arg != null)
            {
                ret.IOLibraryId = arg.GetString("IOLibraryId");
                ret.VISAAddress = arg.GetString("VISAAddress");
                ret.SICLAddress = arg.GetString("SICLAddress");
                // IOType and State keep their default values when the key is absent. Enum.Parse is
                // case-sensitive here and throws on a name that is not a member.
                if (arg.ContainsKey("IOType"))
                {
                    ret.IOType = (IOType)System.Enum.Parse(typeof(IOType), (string)arg["IOType"]);
                }
                if (arg.ContainsKey("State")) ret.State = (InstrumentState)System.Enum.Parse(typeof(InstrumentState), (
                                               string)arg["State"]);
                ret.IsStaticallyDefined = arg.GetBool("IsStaticallyDefined");
                ret.IsPxi = arg.GetBool("IsPxi");
                ret.ChassisNumber = arg.GetInt("ChassisNumber");
                ret.SlotNumber = arg.GetInt("SlotNumber");
                // Aliases is assigned only when the map holds a value under this key; otherwise it
                // stays null.
                if (arg["Aliases"] != null)
                {
                    var als = DataUtilities.Instance.ConvertArgListToObservableCollection<string>((ArgList)arg["Aliases"]);
                    ret.Aliases = als;
                }
            }
            return ret;

        }
        #endregion
    }
}
