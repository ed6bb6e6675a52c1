/*
 * Wraps a marketing-material ArgMap, read from JSON or handed in, so that its values are exposed
 * as typed properties. Each getter and setter reads or writes KingfisherObject directly, so the
 * map is always the single source of truth. The raw "Options" list is also turned into
 * AppOptionMarketingMaterial wrappers in ParsedOptions. That derived list is rebuilt by the
 * constructor and by the Options setter, and a change notification is raised through ModelBase.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.IO;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class AppMarketingMaterial : ModelBase
    {
        /// <summary>
        /// Starts null, but the constructor always runs ParseOptions, so after construction it
        /// holds a list, possibly empty.
        /// </summary>
        private List<AppOptionMarketingMaterial> _ParsedOptions = null;

        public string ProductWebsite
        {
            get
            {
                return KingfisherObject.GetString("ProductWebsite");
            }
            set
            {
                KingfisherObject["ProductWebsite"] = value;
            }
        }

        /// <summary>
        /// Reads and writes the map key spelled "LicenceURL", matching the default map; changing
        /// either spelling breaks round-tripping with stored JSON.
        /// </summary>
        public string LicenseURL
        {
            get
            {
                return KingfisherObject.GetString("LicenceURL");
            }
            set
            {
                KingfisherObject["LicenceURL"] = value;
            }
        }

        public ArgList Options
        {
            get
            {
                return KingfisherObject["Options"] as ArgList;
            }
            set
            {
                // Writing "Options" straight into KingfisherObject skips this re-parse and leaves
                // ParsedOptions out of date.
                KingfisherObject["Options"] = value;
                ParseOptions();
            }
        }

        /// <summary>
        /// Parses the Options list into AppOptionMarketingMaterial objects
        /// </summary>
        private void ParseOptions()
        {
            // Assigning through the property raises one change notification; the Adds below raise
            // none. For example, Options of [map, "x", map] ends with two entries.
            ParsedOptions = new List<AppOptionMarketingMaterial>();

            if (Options != null)
            {
                foreach (var option in Options)
                {
                    if (option is ArgMap)
                    {
                        // The wrapper keeps the same ArgMap reference, so setting a property on a
                        // parsed option writes into this object's Options list.
                        ParsedOptions.Add(new AppOptionMarketingMaterial(option as ArgMap));
                    }
                }
            }
        }

        public List<AppOptionMarketingMaterial> ParsedOptions
        {
            get
            {
                return _ParsedOptions;
            }
            set
            {
                _ParsedOptions = value;
                RaiseChanged(() => ParsedOptions);
            }
        }

        public ArgMap KingfisherObject = new ArgMap
        {
            { "Description", "" },
            { "ProductWebsite", "" },
            { "LicenceURL", null },
            { "Options", null }
        };

        public AppMarketingMaterial(ArgMap mats)
        {
            // The passed map is kept by reference rather than copied, so the caller and this
            // object see each other's writes.
            KingfisherObject = mats;
            ParseOptions();
        }

        public static AppMarketingMaterial CreateFromFile(string filename)
        {
            try
            {
                AppMarketingMaterial mat = new AppMarketingMaterial(Json.DecodeToMap(File.ReadAllText(filename)) as ArgMap);
                // The constructor has already parsed the options; this second pass rebuilds an
                // equal list and raises another change notification.
                mat.ParseOptions();
                return mat;
            }
            catch(Exception ex)
            {
                // Logs the file name and rethrows, so read, JSON decode and parse failures all
                // reach the caller.
                BenchVueLogger.Instance.Log("[AppMarketingMaterial.CreateFromFile] Failed to create app marketing material from file {0}", filename);
                throw ex;
            }            
        }
    }

    /// <summary>
    /// Contains license option details
    /// </summary>
    public class AppOptionMarketingMaterial : ModelBase
    {
        #region Map Getters/Setters

        public string LicenseStatus
        {
            get
            {
                return KingfisherObject.GetString("LicenseStatus");
            }
            set
            {
                KingfisherObject["LicenseStatus"] = value;
            }
        }

        public string TrialRunningStatus
        {
            get
            {
                return KingfisherObject.GetString("TrialRunningStatus");
            }
            set
            {
                KingfisherObject["TrialRunningStatus"] = value;
            }
        }

        public string TrialExpiredStatus
        {
            get
            {
                return KingfisherObject.GetString("TrialExpiredStatus");
            }
            set
            {
                KingfisherObject["TrialExpiredStatus"] = value;
            }
        }

        public string Flag
        {
            get
            {
                return KingfisherObject.GetString("Flag");
            }
            set
            {
                KingfisherObject["Flag"] = value;
            }
        }

        public string ID
        {
            get
            {
                return KingfisherObject.GetString("ID");
            }
            set
            {
                KingfisherObject["ID"] = value;
            }
        }

        public string Title
        {
            get
            {
                return KingfisherObject.GetString("Title");
            }
            set
            {
                KingfisherObject["Title"] = value;
            }
        }

        public string LicenseID
        {
            get
            {
                return KingfisherObject.GetString("LicenseID");
            }
            set
            {
                KingfisherObject["LicenseID"] = value;
            }
        }

        #endregion Map Getters/Setters

        public ArgMap KingfisherObject = new ArgMap
        {
            { "ID", "" },
            { "Title", "" },
            { "LicenseID", "" },
            { "LicenseStatus", "" },
            { "TrialRunningStatus", "" },
            { "TrialExpiredStatus", "" },
            { "Flag", "" }
        };

        public AppOptionMarketingMaterial(ArgMap backing = null)
        {
            // With no backing map, the default map of empty strings is kept; otherwise reads and
            // writes go to the given map.
            if (backing != null)
            {
                KingfisherObject = backing;
            }
        }
    }
}
