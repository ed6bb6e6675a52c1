using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// This public class encapsules the data in the license section of the json file
    /// </summary>
    public class AppLicenseInfo
    {
        /// <summary>
        /// Sample usage: string s=AppLicenseInfo.Title; 
        /// License or Feature Title
        /// </summary>
        public string Title
        {
            get
            {
                // Each property reads and writes the backing map directly, so the map is the only
                // store and is what CreateLicenseArgList puts into the list.
                return KingfisherObject.GetString("Title");
            }
            set
            {
                KingfisherObject["Title"] = value;
            }
        }

		/// <summary>
		/// License or Feature NewTitle
		/// </summary>
		public string NewTitle
		{
			get
			{
				return KingfisherObject.GetString("NewTitle");
			}
			set
			{
				KingfisherObject["NewTitle"] = value;
			}
		}

		/// <summary>
		/// Sample usage: string s=AppLicenseInfo.LicenseID; 
		/// LicenseID as defined in the License service, unique ID for this license feature
		/// </summary>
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

        /// <summary>
        /// The Arg map holding this objects data
        /// </summary>
        public ArgMap KingfisherObject = new ArgMap();

        /// <summary>
        /// Default Ctor
        /// </summary>
        public AppLicenseInfo()
        {
            Title = "Test";
            NewTitle = "Moar test";
            LicenseID = "BVPSLongDlog";
        }

        /// <summary>
        /// Protocol map Ctor
        /// </summary>
        /// <param name="obj">The map from which to initialize this object</param>
        public AppLicenseInfo(ArgMap obj)
        {
            // The given map becomes the backing store as it is, and later setter calls write into
            // it.
            KingfisherObject = obj;
        }
    }
}
