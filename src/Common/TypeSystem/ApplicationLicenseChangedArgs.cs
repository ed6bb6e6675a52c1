using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Linq;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Information object indicating which feature's license has changed.
    /// </summary>
    public partial class ApplicationLicenseChangedArgs : EventArgs
    {
        /// <summary>
        /// Application ID
        /// </summary>
        public string ApplicationId;

        /// <summary>
        /// Feature name 
        /// </summary>
        public string FeatureName;

        /// <summary>
        /// Feature version
        /// </summary>
        public string FeatureVersion;

        /// <summary>
        /// Whether the license is a trial license
        /// </summary>
        public bool IsTrial;

        /// <summary>
        /// Whether the feature is enabled
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// Whether the license has received its activation
        /// </summary>
        public bool HasReceivedActivation;

        /// <summary>
        /// Secondary constructor.
        /// </summary>
        public ApplicationLicenseChangedArgs(string applicationId, string featureName, string featureVersion, bool isTrial, bool isEnabled)
        {
            // Fields are public, so any of them may change after construction.
            ApplicationId = applicationId;
            FeatureName = featureName;
            FeatureVersion = featureVersion;
            IsTrial = isTrial;
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Factory to create this object from an ArgMap.
        /// </summary>
        public static ApplicationLicenseChangedArgs FromArgMap(ArgMap am)
        {
            // Direct casts: a value of the wrong type throws InvalidCastException. A null IsTrial
            // or IsEnabled throws NullReferenceException when unboxed.
            return new ApplicationLicenseChangedArgs()
            {
                ApplicationId = (string)am["ApplicationId"],
                FeatureName = (string)am["FeatureName"],
                FeatureVersion = (string)am["FeatureVersion"],
                IsTrial = (bool)am["IsTrial"],
                IsEnabled = (bool)am["IsEnabled"],
                HasReceivedActivation = am.GetBool("HasReceivedActivation", false)
            };
        }

        /// <summary>
        /// Method to create an ArgMap from the object properties.
        /// </summary>
        /// <returns></returns>
        public ArgMap ToArgMap()
        {
            // Writes the same keys that FromArgMap reads, so a round trip reproduces every
            // field.
            return new ArgMap()
            {
                ["ApplicationId"] = ApplicationId,
                ["FeatureName"] = FeatureName,
                ["FeatureVersion"] = FeatureVersion,
                ["IsTrial"] = IsTrial,
                ["IsEnabled"] = IsEnabled,
                ["HasReceivedActivation"] = HasReceivedActivation
            };
        }
    }
}
