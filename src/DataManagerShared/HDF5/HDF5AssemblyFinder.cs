/*
 * Resolves load requests for the HDF5DotNet assembly, picking the 64-bit or 32-bit copy from an
 * HDF5 folder next to this assembly. It has the shape of a ResolveEventHandler. A null return for
 * other names or missing files lets resolution carry on elsewhere.
 */
using System.IO;
using System.Reflection;

namespace Keysight.BenchVue.DataManagerShared.HDF5
{
    public static class HDF5AssemblyFinder
    {
        /// <summary>
        /// IntPtr is 8 bytes only in a 64-bit process, so this picks the HDF5-64 folder over
        /// HDF5-32.
        /// </summary>
        private static bool is64BitProcess = (System.IntPtr.Size == 8);
        public static Assembly FindHDF5Assemblies(object sender, System.ResolveEventArgs args)
        {
            if (!args.Name.Contains("HDF5DotNet"))
            {
                return null;
            }

            //the assemblies are taken from the HDF5 folder beside this assembly
            string path = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(HDF5AssemblyFinder)).Location);

            if (is64BitProcess)
            {
                path += "\\HDF5\\HDF5-64";
            }
            else
            {
                path += "\\HDF5\\HDF5-32";
            }

            // AssemblyName drops the version and culture, so "HDF5DotNet, Version=..." in a 64-bit
            // process looks for HDF5\HDF5-64\HDF5DotNet.dll.
            var mydll = Path.Combine(path, new AssemblyName(args.Name).Name + ".dll");
            if (!File.Exists(mydll))
            {
                return null;
            }
            return Assembly.LoadFrom(mydll);
        }
    }
}
