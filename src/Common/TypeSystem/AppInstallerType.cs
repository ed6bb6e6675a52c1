using Keysight.BenchVue.Common.Licensing;
using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Different types of applications avatar supports.
    /// This is mainly used for multiple Install types that BenchVue may require to unify under single
    /// Application Type 
    /// </summary>
    public enum AppInstallerType
    {
        /// <summary>
        /// BasicMSI is 0 and the default; Other covers installers not listed here.
        /// </summary>
        BasicMSI,
        InstallScriptMSI,
        Other
    }
}
