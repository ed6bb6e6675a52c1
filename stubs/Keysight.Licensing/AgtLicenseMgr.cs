// Stands in for the licence manager (AgtLicenseMgr) of the outside licensing library. There is no
// licence server here: every request is refused, and no key or serial number is ever made.
using System;

namespace Keysight.BenchVue.Common.Licensing
{
    public class LicenseRefusedException : Exception
    {
        public LicenseRefusedException(string message) : base(message) { }
    }

    public class AgtLicenseMgr
    {
        public static AgtLicenseMgr Instance { get; } = new AgtLicenseMgr();

        /// <summary>The host's licence serial number; refused, as no licence server answers.</summary>
        public string GetSerialNumber()
        {
            throw new LicenseRefusedException("No licence server: the licence manager refuses the request.");
        }
    }
}
