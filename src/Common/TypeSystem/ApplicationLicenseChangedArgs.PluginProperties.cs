using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// event args about application license changed
    /// </summary>
    [Serializable]
    public partial class ApplicationLicenseChangedArgs : EventArgs
    {
        #region Construction
        /// <summary>
        /// Leaves every property at its default: PluginName and BenchVueVersion null,
        /// LicenseCheckedOKAtBoot false. Callers set them afterwards, typically by object
        /// initializer.
        /// </summary>
        public ApplicationLicenseChangedArgs()
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// Application ID
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        /// Application version
        /// </summary>
        public string BenchVueVersion { get; set; }

        /// <summary>
        /// current license status in the app
        /// </summary>
        public bool LicenseCheckedOKAtBoot { get; set; }
        #endregion
    }
}
