namespace Keysight.BenchVue.Common.TypeSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Xml.Serialization;
    using Keysight.BenchVue.Common.Resources;
    using Keysight.CommunicationsFabric.Protocol;

    /// <summary>
    /// Instrument Resources type.
    /// </summary>
    public class InstrumentResource : ModelBase
    {
        /// <summary>
        /// The _ resource descriptor
        /// </summary>
        private string _ResourceDescriptor;

        /// <summary>
        /// The _ instrument
        /// </summary>
        private Instrument _Instrument;

        /// <summary>
        /// The _ related application
        /// </summary>
        private string _RelatedApplication;

        /// <summary>
        /// The _ supported applications
        /// </summary>
        private List<string> _SupportedApplications;

        /// <summary>
        /// The _ icon
        /// </summary>
        private InstrumentIcon _Icon;

        /// <summary>
        /// The _ icon crc
        /// </summary>
        private long _IconCRC;

        /// <summary>
        /// The _ instrument class
        /// </summary>
        private string _InstrumentClass;

        /// <summary>
        /// The _ version supported
        /// </summary>
        private string _VersionSupported;

        /// <summary>
        /// The _ connection state
        /// </summary>
        private ConnectionStates _ConnectionState;

        /// <summary>
        /// The _ alias
        /// </summary>
        private string _Alias;

        /// <summary>
        /// The _ is lan instrument
        /// </summary>
        private bool _IsLANInstrument;

        /// <summary>
        /// The _ is modified
        /// </summary>
        private bool _IsModified;

        /// <summary>
        /// The _ is identified
        /// </summary>
        private bool _IsIdentified;

        /// <summary>
        /// The _ is responsive
        /// </summary>
        private bool _IsResponsive;

        /// <summary>
        /// The _ is able to connect
        /// </summary>
        private bool _IsAbleToConnect;

        /// <summary>
        /// The _ is connecting
        /// </summary>
        private bool _IsConnecting;

        /// <summary>
        /// The _ was connection attempted
        /// </summary>
        private bool _WasConnectionAttempted;

        /// <summary>
        /// The _ is instrument in use
        /// </summary>
        private bool _IsInstrumentInUse;

        private int _BenchIndex;

        /// <summary>
        /// The _ is simulated
        /// </summary>
        private bool _IsSimulated;

        /// <summary>
        /// The _ auto start related application
        /// </summary>
        private bool _AutoStartRelatedApp;

        /// <summary>
        /// The _ is instrument is set to be ignored by the worker
        /// </summary>
        private bool _IsIgnored;

        private bool _IsSupported;

        private bool _IsDeviceClearInProgress;

        private bool _IsRefreshInProgress;

        /// <summary>
        /// For display in ComboBoxes and such, internal representation
        /// </summary>
        public override string ToString()
        {
            string ret;

            // The format is "descriptor   -   model (InstrumentResource)", and the model part
            // appears only when it is known.
            if (this.Instrument != null && this.Instrument.ModelNumber != null)
            {
                ret = this.ResourceDescriptor + "   -   " + this.Instrument.ModelNumber;

            }
            else
            {
                ret = this.ResourceDescriptor;
            }

            return ret + " (InstrumentResource)";
        }

        /// <summary>
        /// Gets the user friendly descriptor.
        /// </summary>
        /// <value>The user friendly descriptor.</value>
        public string UserFriendlyDescriptor
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Alias))
                {
                    return this.Alias;
                }

                if (this.ResourceDescriptor.Contains("GPIB"))
                {
                    string ret = this.ResourceDescriptor.Replace("::", ",");
                    ret = ret.Split(',')[1];

                    return "GPIB " + ret;
                }
                if (this.ResourceDescriptor.Contains("TCPIP"))
                {
                    return this.ResourceDescriptor.Replace("::", ",").Split(',')[1];
                }
                return this.ResourceDescriptor;
            }
        }

        /// <summary>
        /// Gets all descriptors.
        /// </summary>
        /// <value>All descriptors.</value>
        public string AllDescriptors
        {
            get
            {
                string retVal = null;

                // Joins every connection's VISA address with newlines and then strips the trailing
                // newline. Two connections "A" and "B" give "A", a newline, then "B". Without
                // connections the descriptor alone is returned.
                if (this.Instrument != null && this.Instrument.Connections != null && this.Instrument.Connections.Count > 0)
                {
                    foreach (Connection c in this.Instrument.Connections)
                    {
                        retVal += c.VISAAddress + Environment.NewLine;
                    }

                    retVal = retVal.Remove(retVal.Length - Environment.NewLine.Length, Environment.NewLine.Length);
                }
                else
                {
                    retVal = this.ResourceDescriptor;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Gets the hostname of an IP-connected instrument
        /// </summary>
        public string IPHostname
        {
            get
            {
                // This TCPIP test is case-insensitive. Reading the property also sets
                // IsLANInstrument, which raises its change event.
                if (this.ResourceDescriptor != null && this.ResourceDescriptor.ToLower().Contains("tcpip"))
                {
                    //// this is an instrument with IP address

                    IsLANInstrument = true;

                    // Parse the IP address from the VISA connection string.

                    Int32 IndexOfFirstColonColonPair = ResourceDescriptor.IndexOf("::");
                    Int32 IndexOfSecondColonColonPair = ResourceDescriptor.IndexOf("::", IndexOfFirstColonColonPair + 1);

                    if (IndexOfFirstColonColonPair > 0 && IndexOfSecondColonColonPair > 0)
                    {
                        return ResourceDescriptor.Substring(IndexOfFirstColonColonPair + 2, (IndexOfSecondColonColonPair - (IndexOfFirstColonColonPair + 2)));
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the instrument.
        /// </summary>
        /// <value>The instrument.</value>
        public Instrument Instrument
        {
            get
            {
                return this._Instrument;
            }

            set
            {
                this._Instrument = value;
                this.RaiseChanged(() => this.Instrument);
            }
        }

        /// <summary>
        /// Gets or sets the related application.
        /// </summary>
        /// <value>The related application.</value>
        public string RelatedApplication
        {
            get
            {
                return this._RelatedApplication;
            }

            set
            {
                this._RelatedApplication = value;
                this.RaiseChanged(() => this.RelatedApplication);
            }
        }

        /// <summary>
        /// Gets or sets the supported applications.
        /// </summary>
        /// <value>The supported applications.</value>
        public List<string> SupportedApplications
        {
            get
            {
                return this._SupportedApplications;
            }

            set
            {
                this._SupportedApplications = value;
                this.RaiseChanged(() => this.SupportedApplications);
            }
        }

        /// <summary>
        /// Gets or sets the resource descriptor.
        /// </summary>
        /// <value>The resource descriptor.</value>
        public string ResourceDescriptor
        {
            get
            {
                return this._ResourceDescriptor;
            }

            set
            {
                this._ResourceDescriptor = value;

                this.RaiseChanged(() => this.ResourceDescriptor);
                // UserFriendlyDescriptor is computed from the descriptor, so its change is raised
                // here as well.
                this.RaiseChanged(() => this.UserFriendlyDescriptor);
            }
        }

        /// <summary>
        /// Gets or sets the version supported.
        /// </summary>
        /// <value>The version supported.</value>
        public string VersionSupported
        {
            get
            {
                return this._VersionSupported;
            }

            set
            {
                this._VersionSupported = value;
                this.RaiseChanged(() => this.VersionSupported);
            }
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public InstrumentIcon Icon
        {
            get
            {
                return this._Icon;
            }

            set
            {
                this._Icon = value;

                this.RaiseChanged(() => this.Icon);
            }
        }

        /// <summary>
        /// Gets or sets the icon CRC.
        /// </summary>
        /// <value>The icon CRC.</value>
        public long IconCRC
        {
            get
            {
                return this._IconCRC;
            }

            set
            {
                this._IconCRC = value;

                this.RaiseChanged(() => this.IconCRC);
            }
        }

        /// <summary>
        /// Gets or sets the instrument class.
        /// </summary>
        /// <value>The instrument class.</value>
        public string InstrumentClass
        {
            get
            {
                return this._InstrumentClass;
            }

            set
            {
                this._InstrumentClass = value;
                this.RaiseChanged(() => this.InstrumentClass);
            }
        }

        /// <summary>
        /// Gets or sets the state of the connection.
        /// </summary>
        /// <value>The state of the connection.</value>
        public ConnectionStates ConnectionState
        {
            get
            {
                return this._ConnectionState;
            }

            set
            {
                this._ConnectionState = value;
                this.RaiseChanged(() => this.ConnectionState);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the connection to an identified instrument was lost.
        /// </summary>
        /// <value><c>true</c> if this instance is connection lost; otherwise, <c>false</c>.</value>
        public bool IsConnectionLost
        {
            get
            {
                // True only for an identified instrument that cannot connect. A failed connection
                // before identification is not reported as lost.
                return !this.IsAbleToConnect && this.IsIdentified;
            }
        }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>The alias.</value>
        public string Alias
        {
            get
            {
                return this._Alias;
            }

            set
            {
                this._Alias = value;
                this.RaiseChanged(() => this.Alias);

                // user friendlyname is dependant on the alias as well
                this.RaiseChanged(() => this.UserFriendlyDescriptor);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is lan instrument.
        /// </summary>
        /// <value><c>true</c> if this instance is lan instrument; otherwise, <c>false</c>.</value>
        public bool IsLANInstrument
        {
            get
            {
                return this._IsLANInstrument;
            }

            set
            {
                this._IsLANInstrument = value;
                this.RaiseChanged(() => this.IsLANInstrument);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is modified.
        /// </summary>
        /// <value><c>true</c> if this instance is modified; otherwise, <c>false</c>.</value>
        public bool IsModified
        {
            get
            {
                return this._IsModified;
            }

            set
            {
                this._IsModified = value;
                this.RaiseChanged(() => this.IsModified);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is identified.
        /// </summary>
        /// <value><c>true</c> if this instance is identified; otherwise, <c>false</c>.</value>
        public bool IsIdentified
        {
            get
            {
                return this._IsIdentified;
            }

            set
            {
                this._IsIdentified = value;
                this.RaiseChanged(() => this.IsIdentified);

                // dependant setting
                this.RaiseChanged(() => this.IsConnectionLost);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is responsive.
        /// </summary>
        /// <value><c>true</c> if this instance is responsive; otherwise, <c>false</c>.</value>
        public bool IsResponsive
        {
            get
            {
                return this._IsResponsive;
            }

            set
            {
                this._IsResponsive = value;
                this.RaiseChanged(() => this.IsResponsive);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is able to connect.
        /// </summary>
        /// <value><c>true</c> if this instance is able to connect; otherwise, <c>false</c>.</value>
        public bool IsAbleToConnect
        {
            get
            {
                return this._IsAbleToConnect;
            }

            set
            {
                this._IsAbleToConnect = value;
                // CheckConnectionState runs before the change events, so listeners of
                // IsAbleToConnect already see the updated ConnectionState.
                this.CheckConnectionState();

                this.RaiseChanged(() => this.IsAbleToConnect);

                // dependant setting
                this.RaiseChanged(() => this.IsConnectionLost);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connecting.
        /// </summary>
        /// <value><c>true</c> if this instance is connecting; otherwise, <c>false</c>.</value>
        public bool IsConnecting
        {
            get
            {
                return this._IsConnecting;
            }

            set
            {
                this._IsConnecting = value;
                // As with IsAbleToConnect, ConnectionState is recomputed before this change event
                // is raised.
                this.CheckConnectionState();

                this.RaiseChanged(() => this.IsConnecting);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance was connection attempted.
        /// </summary>
        /// <value><c>true</c> if this instance was connection attempted; otherwise, <c>false</c>.</value>
        public bool WasConnectionAttempted
        {
            get
            {
                return this._WasConnectionAttempted;
            }

            set
            {
                this._WasConnectionAttempted = value;
                this.CheckConnectionState();

                this.RaiseChanged(() => this.WasConnectionAttempted);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is instrument in use.
        /// </summary>
        /// <value><c>true</c> if this instance is instrument in use; otherwise, <c>false</c>.</value>
        public bool IsInstrumentInUse
        {
            get
            {
                return this._IsInstrumentInUse;
            }

            set
            {
                this._IsInstrumentInUse = value;
                this.RaiseChanged(() => this.IsInstrumentInUse);
            }
        }

        public int BenchIndex
        {
            get
            {
                return this._BenchIndex;
            }

            set
            {
                this._BenchIndex = value;
                this.RaiseChanged(() => this.BenchIndex);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is simulated.
        /// </summary>
        /// <value><c>true</c> if this instance is simulated; otherwise, <c>false</c>.</value>
        public bool IsSimulated
        {
            get
            {
                return this._IsSimulated;
            }

            set
            {
                this._IsSimulated = value;
                this.RaiseChanged(() => this.IsSimulated);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [auto start related application].
        /// </summary>
        /// <value><c>true</c> if [auto start related application]; otherwise, <c>false</c>.</value>
        public bool AutoStartRelatedApp
        {
            get
            {
                return this._AutoStartRelatedApp;
            }

            set
            {
                this._AutoStartRelatedApp = value;
                this.RaiseChanged(() => this.AutoStartRelatedApp);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ignored.
        /// </summary>
        /// <value><c>true</c> if this instance is ignored; otherwise, <c>false</c>.</value>
        public bool IsIgnored
        {
            get
            {
                return this._IsIgnored;
            }

            set
            {
                this._IsIgnored = value;
                this.RaiseChanged(() => this.IsIgnored);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is supported.
        /// </summary>
        /// <value><c>true</c> if this instance is supported; otherwise, <c>false</c>.</value>
        public bool IsSupported
        {
            get
            {
                return this._IsSupported;
            }

            set
            {
                this._IsSupported = value;
                this.RaiseChanged(() => this.IsSupported);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has a device clear in progress.
        /// </summary>
        /// <value><c>true</c> if this instance has a device clear in progress; otherwise, <c>false</c>.</value>
        public bool IsDeviceClearInProgress
        {
            get
            {
                return this._IsDeviceClearInProgress;
            }

            set
            {
                this._IsDeviceClearInProgress = value;
                this.RaiseChanged(() => this.IsDeviceClearInProgress);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has a refresh in progress.
        /// </summary>
        /// <value><c>true</c> if this instance has a refresh in progress; otherwise, <c>false</c>.</value>
        public bool IsRefreshInProgress
        {
            get
            {
                return this._IsRefreshInProgress;
            }

            set
            {
                this._IsRefreshInProgress = value;
                this.RaiseChanged(() => this.IsRefreshInProgress);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResource"/> class.
        /// </summary>
        public InstrumentResource()
        {
            this.ConstructCommon();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResource"/> class.
        /// </summary>
        /// <param name="rd">The resource descriptor.</param>
        public InstrumentResource(string rd)
        {
            this.ResourceDescriptor = rd;

            this.ConstructCommon();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResource"/> class.
        /// </summary>
        /// <param name="rd">The resource descriptor.</param>
        /// <param name="alias">The alias.</param>
        public InstrumentResource(string rd, string alias)
        {
            this.ResourceDescriptor = rd;
            this.Alias = alias;

            this.ConstructCommon();
        }

        /// <summary>
        /// Updates the connection state based on:
        /// <list type="number">
        /// <item><see cref="IsConnecting"/></item>
        /// <item><see cref="WasConnectionAttempted"/></item>
        /// <item><see cref="IsAbleToConnect"/></item>
        /// </list>
        /// </summary>
        public void CheckConnectionState()
        {
            // IsConnecting takes precedence over the other flags. Connected needs both a recorded
            // attempt and IsAbleToConnect. Every other combination is Disconnected, including
            // IsAbleToConnect with no attempt recorded.
            if (this.IsConnecting)
            {
                this.ConnectionState = ConnectionStates.Connecting;
            }
            else if (this.WasConnectionAttempted)
            {
                if (this.IsAbleToConnect)
                {
                    this.ConnectionState = ConnectionStates.Connected;
                }
                else
                {
                    this.ConnectionState = ConnectionStates.Disconnected;
                }
            }
            else
            {
                this.ConnectionState = ConnectionStates.Disconnected;
            }
        }

        /// <summary>
        /// Returns true unless an attempt was made and the instrument is either unidentified or
        /// identified but unable to connect. Before any attempt it returns true, while
        /// ConnectionState is then Disconnected.
        /// </summary>
        public bool IsConnected()
        {
            if (WasConnectionAttempted && IsIdentified && !IsAbleToConnect)
            {
                return false;
            }

            if (WasConnectionAttempted && !IsIdentified)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentResource"/> class.
        /// </summary>
        /// <param name="inst">The instrument.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        public InstrumentResource(Instrument inst)
        {
            // inst must be non-null and have a non-null Connections collection. The descriptor is
            // taken from its Address.
            this.Instrument = inst;

            this.ResourceDescriptor = inst.Address;

            // check the connections for aliases
            foreach (Connection c in inst.Connections)
            {
                if (c.Aliases != null && c.Aliases.Count > 0)
                {
                    foreach (string s in c.Aliases)
                    {
                        if (!string.IsNullOrEmpty(s))
                        {
                            this.Alias = c.Aliases.ElementAt(0);
                            break;
                        }
                    }
                }
            }

            this.ConstructCommon();
        }

        /// <summary>
        /// Sets the initial state shared by all constructors.
        /// </summary>
        private void ConstructCommon()
        {
            // These flags go through their setters, so change events fire and CheckConnectionState
            // leaves ConnectionState at Disconnected. IsResponsive starts true and BenchIndex
            // starts at -1.
            this.IsResponsive = true;
            this.IsIdentified = false;
            this.IsConnecting = false;
            this.IsAbleToConnect = false;
            this.WasConnectionAttempted = false;
            this.BenchIndex = -1;

            // Constructors assign ResourceDescriptor before calling this method so the
            // case-sensitive "SIM::" check can see it. This sets IsSimulated but never clears it.
            if (!string.IsNullOrEmpty(this.ResourceDescriptor) && this.ResourceDescriptor.Contains("SIM::"))
            {
                this.IsSimulated = true;
            }
        }

        /// <summary>
        /// Associates the instrument, set when the Worker has revalidated the resource during scan
        /// </summary>
        /// <param name="inst">The inst.</param>
        /// <param name="appModelNumber">The application model number.</param>
        /// <param name="instClass">The instance class.</param>
        /// <param name="supportedVersion">The supported version.</param>
        /// <param name="supportedapps">The supportedapps.</param>
        public void AssociateInstrument(Instrument inst, string appModelNumber, string instClass, string supportedVersion, List<string> supportedapps)
        {
            // The caller's list is stored by reference, so later changes to it show here.
            this.SupportedApplications = supportedapps;
            this.Instrument = inst;
            this.RelatedApplication = appModelNumber;
            this.InstrumentClass = instClass;
            this.VersionSupported = supportedVersion;
            // Only a null class or exactly "Unsupported" (case-sensitive) marks the resource
            // unsupported. Any other string, including an empty one, counts as supported.
            if (instClass == null || instClass.Equals("Unsupported"))
            {
                this.IsSupported = false;
            }
            else
            {
                this.IsSupported = true;
            }
        }

        /// <summary>
        /// Resources the Resource.IO type.
        /// </summary>
        /// <returns>IOType enum</returns>
        public IOType ResourceIOType()
        {
            // An empty or null descriptor is reported as GPIB, the same as any unrecognised one.
            if (string.IsNullOrEmpty(ResourceDescriptor))
            {
                return IOType.GPIB;
            }

            IOType ret;
            string lcase = ResourceDescriptor.Trim().ToLower();

            if (lcase.StartsWith("gpib"))
            {
                ret = IOType.GPIB;
            }
            else if (lcase.StartsWith("usb"))
            {
                ret = IOType.USB;
            }
            else if (lcase.StartsWith("pxi"))
            {
                ret = IOType.PXI;
            }
            else if (lcase.StartsWith("vxi"))
            {
                ret = IOType.VXI;
            }
            else if (lcase.StartsWith("usb"))
            {
                ret = IOType.USB;
            }
            else if (lcase.StartsWith("asrl"))
            {
                ret = IOType.ASRL;
            }
            else if (lcase.Contains("::socket"))
            {
                ret = IOType.TCPIP_Socket;
            }
            else if (lcase.Contains("::hislip"))
            {
                ret = IOType.TCPIP_HiSlip;
            }
            else if (lcase.StartsWith("tcpip"))
            {
                ret = IOType.TCPIP_VXI_11;
            }
            else
            {
                ret = IOType.GPIB;
            }

            return ret;
        }

        /// <summary>
        /// Sees if the obj is equal to this object
        /// </summary>
        /// <param name="obj">the ojb to compare with.</param>
        /// <returns>true if equal.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is InstrumentResource))
            {
                return false;
            }

            // Equality depends on the descriptor alone, trimmed and compared case-insensitively;
            // the Instrument is ignored. Two resources without a descriptor are never equal.
            if (AreResourceDescriptorsEqual((obj as InstrumentResource).ResourceDescriptor, this.ResourceDescriptor))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            if (ResourceDescriptor != null)
            {
                return ResourceDescriptor.Trim().ToLowerInvariant().GetHashCode();
            }
            else
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Fulls compare the objs
        /// </summary>
        /// <param name="obj">with this.</param>
        /// <returns>true if equal.</returns>
        public bool FullCompare(object obj)
        {
            if (!(obj is InstrumentResource))
            {
                return false;
            }

            // Besides matching descriptors, the two instruments must both be null or be equal
            // under Instrument.Equals, which compares company, model, serial and firmware.
            InstrumentResource objres = obj as InstrumentResource;

            // RD match from base
            if (AreResourceDescriptorsEqual(objres.ResourceDescriptor, this.ResourceDescriptor))
            {
                // base not null
                if (objres.Instrument != null && objres.Instrument.Equals(this.Instrument))
                {
                    return true;
                }
                else
                {
                    // is the base null?
                    if (objres.Instrument == null && this.Instrument == null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Experimental: RD so you can compare Inst Resource to "TCPIP::192.168.1.1::INSTR">
        /// </summary>
        /// <param name="resourceDescriptor0">the value.</param>
        /// <returns>true if they match.</returns>
        public bool DoesResourceDescriptorMatch(string resourceDescriptor0)
        {
            // A null own descriptor gives false even when a connection address would match.
            if (ResourceDescriptor == null)
            {
                return false;
            }

            if (AreResourceDescriptorsEqual(this.ResourceDescriptor, resourceDescriptor0))
            {
                return true;
            }

            // Any VISA address on the instrument's connections also matches, so a device reachable
            // on several interfaces answers to each of them.
            if (Instrument != null && Instrument.Connections != null)
            {
                // may be an atypical, check its connections
                foreach (Connection c in Instrument.Connections)
                {
                    if (AreResourceDescriptorsEqual(c.VISAAddress, resourceDescriptor0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Pairwise comparison of similarity on the base resource descriptor, and any alternate resource descriptors on its Instrument propertys
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>a bool</returns>
        public bool DoesInstrumentResourceHaveSimilarity(InstrumentResource resource)
        {
            // Three kinds of pair are tried: the two descriptors, each of resource's connection
            // addresses against this descriptor, and each of resource's connection addresses
            // against each of this instance's connection addresses. resource must be non-null.
            if (AreResourceDescriptorsEqual(this.ResourceDescriptor, resource.ResourceDescriptor))
            {
                return true;
            }

            if (resource.Instrument != null && resource.Instrument.Connections != null)
            {
                foreach (Connection c in resource.Instrument.Connections)
                {
                    if (AreResourceDescriptorsEqual(c.VISAAddress, this.ResourceDescriptor))
                    {
                        return true;
                    }

                    if (this.Instrument != null && this.Instrument.Connections != null)
                    {
                        foreach (Connection c2 in this.Instrument.Connections)
                        {
                            if (AreResourceDescriptorsEqual(c2.VISAAddress, c.VISAAddress))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Helper function to test if resource descriptors are equal
        /// </summary>
        /// <param name="rd1">The rd1.</param>
        /// <param name="rd2">The rd2.</param>
        /// <returns> a bool</returns>
        public static bool AreResourceDescriptorsEqual(string rd1, string rd2)
        {
            try
            {
                // A null or empty value on either side always gives false, so two missing
                // descriptors do not match. For example, " TCPIP0::A::INSTR" and
                // "tcpip0::a::instr" do match.
                if (!string.IsNullOrEmpty(rd1) && !string.IsNullOrEmpty(rd2))
                {
                    return rd1.Trim().ToLowerInvariant() == rd2.Trim().ToLowerInvariant();
                }

                return false;
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("rd1 {0} rd2 {1} -> Exception {2}", rd1, rd2, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Converts the this InstrumentResource to an ArgArray.
        /// </summary>
        /// <returns>ArgMap of this InstrumentResource.</returns>
        public ArgMap ToArgArraySimple()
        {
            // Only the descriptor is sent. FromArgArraySimple gives every other property its
            // constructor default.
            ArgMap args = new ArgMap();
            args["ResourceDescriptor"] = this.ResourceDescriptor;
            return args;
        }

        public ArgMap ToArgArrayNoIcon()
        {
            // The Icon entry is left out entirely; IconCRC is still sent.
            return this.ToArgArray(false);
        }

        /// <summary>
        /// Froms the argument array simple.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns>InstrumentResource.</returns>
        public static InstrumentResource FromArgArraySimple(ArgMap args)
        {
            InstrumentResource res = new InstrumentResource();

            res.ResourceDescriptor = (string)args["ResourceDescriptor"];
            return res;
        }

        public static InstrumentResource FromWorkerResource(ArgMap args)
        {
            InstrumentResource res = new InstrumentResource();

            res.ResourceDescriptor = (string)args["ResourceDescriptor"];
            // Alias is cast directly, so the stored value must be a string or null.
            res.Alias = (string)args["Alias"];

            return res;
        }

        /// <summary>
        /// Froms the argument array.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns>InstrumentResource.</returns>
        public static InstrumentResource FromArgArray(ArgMap args)
        {
            InstrumentResource res = new InstrumentResource();

            res.ResourceDescriptor = (string)args["ResourceDescriptor"];

            res.Alias = args["Alias"] as string;
            res.Instrument = Instrument.FromArgArray(args["Instrument"] as ArgMap);
            res.Icon = InstrumentIcon.FromArgArray(args["Icon"] as ArgMap);
            res.RelatedApplication = args["RelatedApplication"] as string;

            // Without the key, or when the conversion yields null, SupportedApplications stays
            // null.
            if (args.ContainsKey("SupportedApplications"))
            {
                // if supported applications is here, use it
                List<string> sa = DataUtilities.Instance.ConvertArgListToGenericList<string>(args["SupportedApplications"] as ArgList);
                if (sa != null)
                {
                    res.SupportedApplications = sa;
                }
            }

            res.VersionSupported = args["VersionSupported"] as string;
            // This unboxing cast requires IconCRC to be stored as a long; any other numeric type
            // throws InvalidCastException.
            res.IconCRC = (long)args["IconCRC"];
            res.InstrumentClass = args["InstrumentClass"] as string;
            // ConnectionState is parsed here but is not the final value. The IsAbleToConnect,
            // IsConnecting and WasConnectionAttempted setters below each call
            // CheckConnectionState, so the result's ConnectionState is derived from those three
            // flags. The stored text must name a ConnectionStates member, which is what ToArgArray
            // writes through ToString.
            res.ConnectionState = (ConnectionStates)Enum.Parse(typeof(ConnectionStates), (string)args["ConnectionState"]);

            res.IsResponsive = args.GetBool("IsResponsive");
            res.IsIdentified = args.GetBool("IsIdentified");
            res.IsAbleToConnect = args.GetBool("IsAbleToConnect");
            res.IsConnecting = args.GetBool("IsConnecting");
            res.WasConnectionAttempted = args.GetBool("WasConnectionAttempted");
            res.BenchIndex = args.GetInt("BenchIndex");
            res.IsSimulated = args.GetBool("IsSimulated");

            res.AutoStartRelatedApp = args.GetBool("AutoStartRelatedApp");
            res.IsIgnored = args.GetBool("IsIgnored");
            res.IsInstrumentInUse = args.GetBool("IsInstrumentInUse");
            res.IsSupported = args.GetBool("IsSupported");
            return res;
        }

        /// <summary>
        /// Converts the this InstrumentResource to an ArgArray.
        /// </summary>
        /// <param name="includeIcon">if set to <c>true</c> [include icon].</param>
        /// <returns>ArgMap of this InstrumentResource.</returns>
        public ArgMap ToArgArray(bool includeIcon = true)
        {
            // The keys written here must match those read by FromArgArray. ConnectionState is sent
            // as its enum name.
            ArgMap args = new ArgMap();

            // strings
            args["ResourceDescriptor"] = this.ResourceDescriptor;
            args["Alias"] = this.Alias;
            args["RelatedApplication"] = this.RelatedApplication;
            args["SupportedApplications"] = DataUtilities.Instance.ConvertToArgList(this.SupportedApplications);

            // args
            args["Instrument"] = this.Instrument == null ? null : this.Instrument.ToArgArray();

            // ull
            args["IconCRC"] = this.IconCRC;

            // wcf optimization
            if (includeIcon)
            {
                // When includeIcon is false there is no Icon key at all, not even a null one.
                args["Icon"] = this.Icon == null ? null : this.Icon.ToArgArray();
            }

            args["InstrumentClass"] = this.InstrumentClass;
            args["ConnectionState"] = this.ConnectionState.ToString();
            args["VersionSupported"] = this.VersionSupported;

            // bool
            args["IsResponsive"] = this.IsResponsive;
            args["IsIdentified"] = this.IsIdentified;
            args["IsAbleToConnect"] = this.IsAbleToConnect;

            args["IsConnecting"] = this.IsConnecting;
            args["IsInstrumentInUse"] = this.IsInstrumentInUse;
            args["WasConnectionAttempted"] = this.WasConnectionAttempted;
            args["BenchIndex"] = this.BenchIndex;
            args["IsSimulated"] = this.IsSimulated;
            args["AutoStartRelatedApp"] = this.AutoStartRelatedApp;
            args["IsIgnored"] = this.IsIgnored;
            args["IsSupported"] = this.IsSupported;

            return args;
        }
    }
}
