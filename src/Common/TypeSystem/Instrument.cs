namespace Keysight.BenchVue.Common.TypeSystem
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using Keysight.BenchVue.Common.Resources;
    using Keysight.CommunicationsFabric.Protocol;

    /// <summary>
    /// Instrument type.
    /// </summary>
    public class Instrument : ModelBase, IDisposable
    {
        /// <summary>
        /// Private member for instrument Company name
        /// </summary>
        private string companyName;

        /// <summary>
        /// Private member for instrument Label
        /// </summary>
        private string instrumentLabel;

        private string modelNumber;      // In future, may need to include instrument type (e.g., if two automated test types had the same model number.)

        /// <summary>
        /// Private member for instrument serial number
        /// </summary>
        private string serialNumber;       // "" is an invalid serial number and will be recognized as such

        /// <summary>
        /// Private member for instrument firmware (revision) number
        /// </summary>
        private string firmwareVersion;

        /// <summary>
        /// Private member for Address(by VISA or something else)
        /// </summary>
        private string address;    // Address by VISA or something else

        /// <summary>
        /// Private member for Connections
        /// </summary>
        private ObservableCollection<Connection> connections;

        /// <summary>
        /// private member for the selectedconnection
        /// </summary>
        private Connection selectedConnection;

        /// <summary>
        /// The _ description
        /// </summary>
        private string description;

        /// <summary>
        /// The ioLibraryId
        /// </summary>
        private string ioLibraryId;

        /// <summary>
        /// The Attributes, left as a dictionary rather than a collection because of the GetHashCode
        /// </summary>
        public Dictionary<string, string> Attributes;

        /// <summary>
        /// Gets or sets Company name
        /// </summary>
        public string CompanyName
        {
            get
            {
                return companyName;
            }

            set
            {
                companyName = value;
                RaiseChanged(() => CompanyName);
            }
        }

        /// <summary>
        /// Gets or sets instrument label
        /// </summary>
        public string InstrumentLabel
        {
            get
            {
                return instrumentLabel;
            }

            set
            {
                instrumentLabel = value;
                RaiseChanged(() => InstrumentLabel);
            }
        }

        /// <summary>
        /// Gets or sets model number
        /// </summary>
        public string ModelNumber
        {
            get
            {
                return modelNumber;
            }

            set
            {
                modelNumber = value;
                RaiseChanged(() => ModelNumber);
            }
        }

        /// <summary>
        /// Gets or sets serial number
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }

            set
            {
                serialNumber = value;
                RaiseChanged(() => SerialNumber);
            }
        }

        /// <summary>
        /// Gets or sets firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return firmwareVersion;
            }

            set
            {
                firmwareVersion = value;
                RaiseChanged(() => FirmwareVersion);
            }
        }

        /// <summary>
        /// Gets or sets Address
        /// </summary>
        public string Address
        {
            get
            {
                return address;
            }

            set
            {
                address = value;
                RaiseChanged(() => Address);
            }
        }

        /// <summary>
        /// Gets or sets the Description
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
                RaiseChanged(() => Description);
            }
        }

        /// <summary>
        /// Gets or sets the IO LibraryID
        /// </summary>
        public string IOLibraryId
        {
            get
            {
                return this.ioLibraryId;
            }

            set
            {
                this.ioLibraryId = value;
                this.RaiseChanged(() => IOLibraryId);
            }
        }

        /// <summary>
        /// Gets or sets Connections
        /// </summary>
        public ObservableCollection<Connection> Connections
        {
            get
            {
                return connections;
            }

            set
            {
                connections = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is favorite.
        /// </summary>
        /// <value><c>true</c> if this instance is favorite; otherwise, <c>false</c>.</value>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Instrument"/> class.
        /// </summary>
        public Instrument()
        {
            this.connections = new ObservableCollection<Connection>();

            this.Attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the selected connection.
        /// </summary>
        /// <value>The selected connection.</value>
        public Connection SelectedConnection
        {
            get
            {
                // The first connection is selected the first time this is read. The result stays
                // null while the collection is empty.
                if (this.connections.Count > 0)
                {
                    if (this.selectedConnection == null)
                    {
                        this.selectedConnection = this.connections[0];
                    }
                }

                return this.selectedConnection;
            }

            set
            {
                // value must be non-null because its VISAAddress is read next. The address field
                // is written directly, so only SelectedConnection raises a change event, not
                // Address.
                this.selectedConnection = value;

                // also set the address, the selected one is what the user is choosing on the Connection
                this.address = this.selectedConnection.VISAAddress;

                this.RaiseChanged(() => this.SelectedConnection);
            }
        }

        /// <summary>
        /// For display in ComboBoxes and such, internal representation
        /// </summary>
        /// <returns>string.</returns>
        public override string ToString()
        {
            return this.Address + "   -   " + this.ModelNumber + " (Instrument)";
        }

        public void Dispose()
        {
            this.OnDispose();
            base.Dispose();
        }

        protected override void OnDispose()
        {
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="obj">The object to check.</param>
        /// <returns>true if this object is equal to Instrument.</returns>
        public override bool Equals(object obj)
        {
            if (obj is Instrument && obj != null)
            {
                Instrument inst = obj as Instrument;
                // Identity here is company, model, serial and firmware, compared ordinal and
                // case-sensitive; address, label and connections are ignored. Two nulls in the
                // same field count as equal.
                return inst.CompanyName == this.CompanyName
                    && inst.ModelNumber == this.ModelNumber
                    && inst.SerialNumber == this.SerialNumber
                    && inst.FirmwareVersion == this.FirmwareVersion;
            }

            return false;
        }

        /// <summary>
        /// Gets hash code.
        /// </summary>
        /// <returns> hash code.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Dos the benchvue considerthis same instrument.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>true if BenchVue considers this inst the same as the other</returns>
        public bool DoesBenchVueConsiderThisSameInstrument(Instrument obj)
        {
            if (obj != null)
            {
                Instrument inst = obj;
                bool ret = false;

                // Company and model must match exactly, case-sensitive. Firmware is not compared
                // here, unlike in Equals, so a firmware change keeps the same identity.
                if (this.ModelNumber == inst.ModelNumber && this.CompanyName == inst.CompanyName)
                {
                    // A blank serial, or one of "0", "0123456789" and "1234567890", gives false
                    // even when both instruments carry the same serial. Such instruments are never
                    // treated as the same device.
                    if (!string.IsNullOrWhiteSpace(this.SerialNumber) &&
                        (this.SerialNumber != "0") &&
                        (this.SerialNumber != "0123456789") &&
                        (this.SerialNumber != "1234567890"))
                    {
                        ret = inst.SerialNumber == this.SerialNumber;
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }

                return ret;
            }

            return false;
        }

        /// <summary>
        /// Deep Copy
        /// </summary>
        /// <param name="dest">Copy to</param>
        public void CopyTo(Instrument dest)
        {
            dest.IOLibraryId = this.IOLibraryId;
            dest.CompanyName = this.CompanyName;
            dest.ModelNumber = this.ModelNumber;
            dest.SerialNumber = this.SerialNumber;
            dest.FirmwareVersion = this.FirmwareVersion;
            dest.Address = this.Address;
            // Each connection is copied into a new Connection, so edits to dest's connections do
            // not reach this instance.
            dest.Connections = new ObservableCollection<Connection>();

            foreach (Connection conn in this.connections)
            {
                Connection c = new Connection();
                conn.CopyTo(c);
                dest.Connections.Add(c);
            }

            dest.Attributes = this.Attributes;
            dest.Description = this.Description;

            dest.IsFavorite = this.IsFavorite;
        }

        /// <summary>
        /// Deep Copy from another instrument.
        /// </summary>
        /// <param name="source">Copy from</param>
        public void CopyFrom(Instrument source)
        {
            this.IOLibraryId = source.IOLibraryId;
            this.CompanyName = source.CompanyName;
            this.ModelNumber = source.ModelNumber;
            this.SerialNumber = source.SerialNumber;
            this.FirmwareVersion = source.FirmwareVersion;
            this.Address = source.Address;
            this.Connections = source.Connections;
            this.Attributes = source.Attributes;
            this.Description = source.Description;
            this.IsFavorite = source.IsFavorite;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is simulated instrument.
        /// </summary>
        /// <value><c>true</c> if this instance is simulated instrument; otherwise, <c>false</c>.</value>
        public bool IsSimulatedInstrument
        {
            get
            {
                bool ret = false;

                if (!string.IsNullOrEmpty(this.Address))
                {
                    // The "SIM::" marker is matched case-sensitively anywhere in the address.
                    if (this.Address.Contains("SIM::"))
                    {
                        ret = true;
                    }
                }

                return ret;
            }
        }

        // Interprocess communications -------------------------------------------

        /// <summary>
        /// Convert objects to an argument array.
        /// </summary>
        /// <returns>ArgMap.</returns>
        public virtual ArgMap ToArgArray()
        {
            // Attributes and SelectedConnection are not part of the message. On the receiving side
            // FromArgArray leaves Attributes empty, and the selection falls back to the first
            // connection.
            ArgMap args = new ArgMap();
            args.Add("IOLibraryId", this.IOLibraryId);
            args.Add("CompanyName", this.CompanyName);
            args.Add("ModelNumber", this.ModelNumber);
            args.Add("InstrumentLabel", this.InstrumentLabel);
            args.Add("SerialNumber", this.SerialNumber);
            args.Add("FirmwareVersion", this.FirmwareVersion);
            args.Add("Address", this.Address);
            args.Add("Description", this.Description);
            args.Add("IsFavorite", this.IsFavorite);
            ArgList argConnections = new ArgList();
            // A null collection is sent as an empty list, so the receiver always gets a
            // Connections entry.
            if (this.connections != null)
            {
                foreach (Connection conn in this.connections)
                {
                    ArgMap connmap = (ArgMap)conn.ToArgMap();
                    argConnections.Add(connmap);
                }
            }

            args["Connections"] = argConnections;

            return args;
        }

        /// <summary>
        /// Convert ArgMap to an Instrument object
        /// </summary>
        /// <param name="arg">ArgMap object.</param>
        /// <returns>Instrument.</returns>
        public static Instrument FromArgArray(ArgMap arg)
        {
            Instrument instrument = new Instrument();

            // A null map yields a blank Instrument with an empty connection list and empty
            // Attributes, not null.
            if (arg != null)
            {
                instrument.IOLibraryId = arg["IOLibraryId"] as string;
                instrument.CompanyName = arg["CompanyName"] as string;
                instrument.ModelNumber = arg["ModelNumber"] as string;
                instrument.InstrumentLabel = arg["InstrumentLabel"] as string;
                instrument.SerialNumber = arg["SerialNumber"] as string;
                instrument.FirmwareVersion = arg["FirmwareVersion"] as string;
                instrument.Address = arg["Address"] as string;
                instrument.Description = arg["Description"] as string;
                // These direct casts require IsFavorite to hold a bool and Connections to hold an
                // ArgList, as ToArgArray writes them. A value of another type throws here.
                instrument.IsFavorite = (bool)arg["IsFavorite"];

                ArgList argConnections = (ArgList)arg["Connections"];

                ObservableCollection<Connection> connections = new ObservableCollection<Connection>();

                foreach (ArgMap argConnMap in argConnections)
                {
                    Connection conn = Connection.FromArgMap(argConnMap);
                    connections.Add(conn);
                }

                instrument.Connections = connections;
            }

            return instrument;
        }

        /// <summary>
        /// Froms the identifier string.
        /// </summary>
        /// <param name="idn">The identifier.</param>
        /// <returns>Instrument.</returns>
        public static Instrument FromIDNString(string idn)
        {
            Instrument inst = new Instrument();
            // Expects a comma-separated identification reply with at least four fields: company,
            // model, serial and firmware. Fewer fields throw IndexOutOfRangeException, extra
            // fields are dropped, and fields are not trimmed. For example, "Maker,M100,SN42,1.2.3"
            // gives firmware "1.2.3".
            string[] parts = idn.Split(',');
            inst.CompanyName = parts[0];
            inst.ModelNumber = parts[1];
            inst.SerialNumber = parts[2];
            inst.FirmwareVersion = parts[3];

            return inst;
        }

        /// <summary>
        /// Compares dot-separated firmware strings segment by segment and returns true when
        /// instrumentFW is at least minimumFW. Only as many segments as the shorter string has are
        /// compared, so "1.2.3" against "1.2" is true and "1.2" against "1.2.3" is also true. Both
        /// arguments must be non-null.
        /// </summary>
        public static bool IsFWGreaterThanOrEqualTo(string instrumentFW, string minimumFW)
        {
            string[] fullInstrumentFwString = instrumentFW.Split('.');
            string[] fullMinFwString = minimumFW.Split('.');
            int numDigitCheckCount = Math.Min(fullInstrumentFwString.Length, fullMinFwString.Length);

            // analyze each digit
            for (int i = 0; i < numDigitCheckCount; i++)
            {
                // Numeric segments are compared as integers. "1.10" against "1.9" stops at 10 > 9
                // and returns true, where a character comparison would return false.
                int currentInstrumentFwDigit = 0, currentMinFwDigit = 0;
                bool isFwDigitParseable = true;

                // verify if value can be converted to an int
                if (!int.TryParse(fullInstrumentFwString[i], out currentInstrumentFwDigit))
                {
                    isFwDigitParseable = false;
                }

                if (isFwDigitParseable && !int.TryParse(fullMinFwString[i], out currentMinFwDigit))
                {
                    isFwDigitParseable = false;
                }

                if (isFwDigitParseable)
                {
                    // comparing as int
                    if (currentInstrumentFwDigit > currentMinFwDigit)
                    {
                        // if digit is greater, don't waste time checking further digits
                        return true;
                    }
                    else if (currentInstrumentFwDigit < currentMinFwDigit)
                    {
                        // if digit is less, don't waste time checking further digits
                        return false;
                    }
                }
                else
                {
                    // comparing as a string char by char
                    int stringComparisonCharCount = Math.Min(fullInstrumentFwString[i].Length, fullMinFwString[i].Length);

                    // If either segment is not an integer, the pair is compared character by
                    // character by UTF-16 code value over the shorter length. For example, "2b"
                    // against "2a" is true.
                    for (int j = 0; j < stringComparisonCharCount; j++)
                    {
                        if (fullInstrumentFwString[i][j] > fullMinFwString[i][j])
                        {
                            // if char is greater, don't waste time checking further digits
                            return true;
                        }
                        else if (fullInstrumentFwString[i][j] < fullMinFwString[i][j])
                        {
                            // if digit is less, don't waste time checking further digits
                            return false;
                        }
                    }

                    // An instrument segment that is a prefix of a longer minimum segment still
                    // passes if the extra characters are all '0'. "A" against "A0" is true, while
                    // "A" against "A1" is false. A longer instrument segment with an equal prefix
                    // passes.
                    if (fullInstrumentFwString[i].Length < fullMinFwString[i].Length)
                    {
                        // check the extra char in one of the strings to ensure it is ok
                        for (int j = stringComparisonCharCount; j < fullMinFwString[i].Length; j++)
                        {
                            if (fullMinFwString[i][j] != '0')
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // Reached only when every compared segment is equal, so equal strings return true.
            return true;
        }
    }
}
