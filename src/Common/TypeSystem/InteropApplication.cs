using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Object to hold Application interops Information
    /// </summary>
    public class InteropApplication : System.IComparable<InteropApplication>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InteropApplication()
        {
            // The map always exists after construction, empty at first, so lookups need no null
            // check.
            this._InteropServiceVsAvailability = new Dictionary<InteropsServiceType, bool>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pluginName">Plugin Name</param>
        public InteropApplication(string pluginName)
        {
            this.PluginName = pluginName;
            this._InteropServiceVsAvailability = new Dictionary<InteropsServiceType, bool>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="applicationId">App Id</param>
        /// <param name="pluginName">Plugin Name</param>
        /// <param name="displayName">Display Name</param>
        /// <param name="oInteropsServices">List of interops it supported</param>
        /// <param name="visibility">Interop visibility</param>
        public InteropApplication(string applicationId, string pluginName, string displayName, IList<InteropsServiceType> oInteropsServices, Dictionary<InteropsServiceType, bool> visibility)
        {
            this.AppId = applicationId;
            this.PluginName = pluginName;
            this.DisplayName = displayName;
            this._InteropServiceVsAvailability = new Dictionary<InteropsServiceType, bool>();
            // A service missing from visibility defaults to available. Visibility entries for
            // services not in the list are ignored, and a repeated service keeps its last value.
            for (int intInteropsServicesIndex = 0; intInteropsServicesIndex < oInteropsServices.Count; intInteropsServicesIndex++)
            {
                if (visibility.ContainsKey(oInteropsServices[intInteropsServicesIndex]))
                {
                    this._InteropServiceVsAvailability[oInteropsServices[intInteropsServicesIndex]] = visibility[oInteropsServices[intInteropsServicesIndex]];
                }
                else
                {
                    this._InteropServiceVsAvailability[oInteropsServices[intInteropsServicesIndex]] = true;
                }
            }
        }

        /// <summary>
        /// Constructor InteropApplication
        /// </summary>
        /// <param name="args">Parameters of interops application</param>
        public InteropApplication(ArgMap args)
        {
            // A missing-typed value comes back as null here because of "as", whereas BenchIndex
            // below is unboxed and throws unless it holds an int.
            this.AppId = args["AppId"] as string;
            this.PluginName = args["PluginName"] as string;
            this.DisplayName = args["DisplayName"] as string;
            this.Title = args["Title"] as string;
            this.TitleWithoutBenchIndex = args["TitleWithoutBenchIndex"] as string;
            this.RibbonTitle = args.GetString("RibbonTitle");
            this.BenchIndex = (int)args["BenchIndex"];
            ArgList oServices = ((ArgList)args["Services"]);
            ArgList oAvailability = ((ArgList)args["Availability"]);
            lock (this._InteropsLock)
            {
                this._InteropServiceVsAvailability = new Dictionary<InteropsServiceType, bool>();
                // Services and Availability are parallel lists matched by index, so Availability
                // must have at least as many entries as Services. A repeated service code keeps
                // the last value.
                for (int intServicesIndex = 0; intServicesIndex < oServices.Count; intServicesIndex++)
                {
                    InteropsServiceType oInteropsServiceType = (InteropsServiceType)(int)oServices[intServicesIndex];
                    bool oInteropsAvailability = (bool)oAvailability[intServicesIndex];

                    this._InteropServiceVsAvailability[oInteropsServiceType] = oInteropsAvailability;
                }
            }
        }

        /// <summary>
        /// This will get the interops and their availability
        /// </summary>
        /// <returns>InteropServices and their availability</returns>
        public Dictionary<InteropsServiceType, bool> GetAllInterops()
        {
            // Returns the internal dictionary itself, not a copy: the caller sees later updates,
            // and edits by the caller change this object without taking the lock.
            return this._InteropServiceVsAvailability;
        }

        /// <summary>
        /// This will get the availability of a specific interops service
        /// </summary>
        /// <param name="oServiceType">Service Type</param>
        /// <returns>availability</returns>
        public bool GetInteropsAvailablity(InteropsServiceType oServiceType)
        {
            bool bRetVal = false;
            lock (this._InteropsLock)
            {
                // A service that was never registered reads as unavailable, the same as one
                // registered with false.
                if (this._InteropServiceVsAvailability.ContainsKey(oServiceType))
                {
                    bRetVal = this._InteropServiceVsAvailability[oServiceType];
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// This will set the availability of the interop service specified
        /// </summary>
        /// <param name="oServiceType">Service Type</param>
        /// <param name="bAvailablity">Availablity</param>
        public void SetInteropsAvailablity(InteropsServiceType oServiceType, bool bAvailablity)
        {
            lock (this._InteropsLock)
            {
                // Only services already known are changed; unknown ones are ignored.
                // UpdateInterops is the call that adds new ones.
                if (this._InteropServiceVsAvailability.ContainsKey(oServiceType))
                {
                    this._InteropServiceVsAvailability[oServiceType] = bAvailablity;
                }
            }
        }

        /// <summary>
        /// This will check whether the Interops service type is supported or not
        /// </summary>
        /// <param name="oServiceType">Service Type</param>
        /// <returns>supported</returns>
        public bool DoesItSupportInteropsServiceType(InteropsServiceType oServiceType)
        {
            bool bRetVal = false;
            lock (this._InteropsLock)
            {
                if (this._InteropServiceVsAvailability.ContainsKey(oServiceType))
                {
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// This will update the interops service visibility to true for the given app id
        /// </summary>
        /// <param name="oInteropsServices">List of InteropServices</param>
        public void UpdateInterops(IList<InteropsServiceType> oInteropsServices)
        {
            lock (this._InteropsLock)
            {
                // Adds any listed service that is missing and marks every listed service
                // available, whatever its previous state.
                for (int intInteropsServicesIndex = 0; intInteropsServicesIndex < oInteropsServices.Count; intInteropsServicesIndex++)
                {
                    this._InteropServiceVsAvailability[oInteropsServices[intInteropsServicesIndex]] = true;
                }
            }
        }

        /// <summary>
        /// Packs InteropApplication into an ArgMap.
        /// </summary>
        /// <returns>Argmap</returns>
        public ArgMap ToArgArray()
        {
            ArgMap args = new ArgMap();
            args.Add("AppId", AppId);
            args.Add("PluginName", PluginName);
            args.Add("DisplayName", DisplayName);
            args.Add("Title", Title);
            args.Add("TitleWithoutBenchIndex", TitleWithoutBenchIndex);
            args.Add("BenchIndex", BenchIndex);
            args.Add("RibbonTitle", RibbonTitle);

            ArgList Services = new ArgList();
            ArgList Availability = new ArgList();
            lock (this._InteropsLock)
            {
                if (this._InteropServiceVsAvailability != null)
                {
                    // Both lists are filled from one enumeration under the lock, so index i in
                    // Services pairs with index i in Availability, as the ArgMap constructor
                    // expects.
                    foreach (InteropsServiceType oInteropsService in this._InteropServiceVsAvailability.Keys)
                    {
                        bool bAvailability = this._InteropServiceVsAvailability[oInteropsService];
                        Services.Add((int)oInteropsService);
                        Availability.Add(bAvailability);
                    }
                }
            }

            args.Add("Services", Services);
            args.Add("Availability", Availability);

            return args;
        }

        /// <summary>
        /// This will ensure to get the comparison based on the plugin name for interops application
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>equality</returns>
        public override bool Equals(object obj)
        {
            // Identity is the plugin name alone: records with the same PluginName but a different
            // AppId or title are equal and share a hash. PluginName must be non-null.
            return obj is InteropApplication && ((InteropApplication)obj).PluginName.Equals(this.PluginName);
        }

        /// <summary>
        /// Generated code
        /// </summary>
        /// <returns>Hashcode</returns>
        public override int GetHashCode()
        {
            return this.PluginName.GetHashCode();
        }

        /// <summary>
        /// Compare the Application.
        /// </summary>
        /// <param name="other">App to compared with</param>
        /// <returns>Comparision</returns>
        public int CompareTo(InteropApplication other)
        {
            // Ordering uses Title, not PluginName, so two records that Equals treats as different
            // can still compare as 0. Title must be non-null.
            return Title.CompareTo(other.Title);
        }

        public string AppId;
        public string DisplayName;
        public string PluginName;
        public string Title;
        public string TitleWithoutBenchIndex;
        /// <summary>
        /// Title that is used in the heading of the specified App.
        /// </summary>
        public string RibbonTitle;
        public int BenchIndex;

        Dictionary<InteropsServiceType, bool> _InteropServiceVsAvailability;
        private object _InteropsLock = new object();
    }

}
