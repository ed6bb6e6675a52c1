using System;
using System.Linq;
using System.Reflection;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// The data types find their subclasses by scanning this assembly. Where the WPF assemblies
    /// are missing (under Mono), GetTypes throws for the WPF classes; the loadable types are
    /// scanned all the same.
    /// </summary>
    internal static class LoadableTypes
    {
        internal static Type[] GetLoadableTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
