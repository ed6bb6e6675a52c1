using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Threading;

using LongApplication = System.Int64;


using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerClientInterface;
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.Common
{
    /// <summary>
    /// The BenchVue class is a container for some constants related to BenchVue and BenchConnectivityService.
    /// </summary>
    public class BenchVue
    {
        //
        // NOTE: These registry constants must match what's used in the BenchVueShell!
        //
        /// <summary>
        /// Location in registry where BenchVue is located.
        /// </summary>
        public const string KeysightSoftwareRegistryPath = @"SOFTWARE\Keysight";

        /// <summary>
        /// Name of the node where BenchVue is located.
        /// </summary>
        public const string BenchViewRegistryNode = "BenchVue";

        /// <summary>
        /// Name of the node where BenchVue apps are located.
        /// </summary>
        public const string BenchApplicationPluginsRegistryNode = "ApplicationPlugins";

        /// <summary>
        /// Name of the node there BenchConnectivityService information is located.  BenchConnectivityService information is under BenchVue in the registry.
        /// </summary>
        public const string BenchConnectivityServiceRegistryNode = "ConnectivityService";

        /// <summary>
        /// The value for the path where application is installed.
        /// </summary>
        public const string InstallLocationRegistryValue = "InstallLocation";

        /// <summary>
        /// The last name of the most current version of BenchConnectivity service.
        /// </summary>
        public const string CurrentVersionRegistryValue = "CurrentVersion";

        /// <summary>
        /// The name of the BenchConnectivity's assembly.  This is the value used for the process name for BenchConnectivitySevice.  It is stored under
        /// currentVersion node along with the InstallLocation value.
        /// </summary>
        public const string AssemblyNameRegistryValue = "AssemblyName";

        /// <summary>
        /// The inline name of BenchVue's executable.
        /// </summary>
        public const string BenchVueLauncherExecutableName = "Keysight BenchVue Launcher.exe";

        /// <summary>
        /// Open the BenchVue/BenchConnecitivitySevice info node in the registry and return value.
        /// The registry key will be null if BenchVue does not exist in registry.
        /// </summary>
        static RegistryKey GetBenchRegistryKey
        {
            // Opens SOFTWARE\Keysight\BenchVue under HKLM read-only, in the registry view of the
            // running process. Returns null when a key is missing or the read throws.
            get
            {
                RegistryKey regKey = null;
                try
                {
                    RegistryKey keysightKey = Registry.LocalMachine.OpenSubKey(KeysightSoftwareRegistryPath, false);
                    if (keysightKey != null)
                    {
                        regKey = keysightKey.OpenSubKey(BenchViewRegistryNode, false);
                    }
                }
                catch
                {
                }

                return regKey;
            }
        }

        /// <summary>
        /// Determine if BenchConnectivityService is installed.  It reads registry for location of BenchConnectivityService directory path.
        /// </summary>
        public static bool IsBenchVueInstalled
        {
            // Installed means InstallLocation under ConnectivityService is non-empty and names an
            // existing file, not a directory. Any exception yields false.
            get
            {
                bool installed = false;
                try
                {
                    RegistryKey key = GetBenchRegistryKey;
                    if (key == null)
                    {
                        return installed;
                    }

                    RegistryKey bcServKey = key.OpenSubKey(BenchConnectivityServiceRegistryNode);
                    if (bcServKey == null)
                    {
                        return installed;
                    }

                    // The "" default turns a missing value into an empty string, never null.
                    string serviceNamePath = bcServKey.GetValue(InstallLocationRegistryValue, "").ToString();

                    if (string.IsNullOrEmpty(serviceNamePath))
                    {
                        return installed;
                    }
                    if (!File.Exists(serviceNamePath))
                    {
                        // The path in the registry is not relevant, since installation did not deploy the 
                        // BenchConnectivity Service.
                        return installed;
                    }
                    installed = true;

                }
                catch
                {
                }

                return installed;
            }
        }

        /// <summary>
        /// Returns true if BenchConnectivityService is running.  It determines this by getting the process name and compare to assembly name stored in the registry.
        /// </summary>
        public static bool IsBenchVueServiceRunning
        {
            get
            {
                bool running = false;
                try
                {
                    RegistryKey key = GetBenchRegistryKey;
                    if (key == null)
                    {
                        return running;
                    }

                    RegistryKey bcServKey = key.OpenSubKey(BenchConnectivityServiceRegistryNode);
                    if (bcServKey == null)
                    {
                        return running;
                    }

                    string exeName = bcServKey.GetValue(AssemblyNameRegistryValue, "").ToString();
                    if (string.IsNullOrEmpty(exeName))
                    {
                        return running;
                    }

                    // ProcessName has no extension, so each name is normalized before a
                    // case-insensitive comparison with AssemblyName. Example: "Foo.vshost" becomes
                    // "Foo.exe", and "Foo Console" becomes "Foo.exe".
                    foreach (Process p in Process.GetProcesses())
                    {
                        string tmp = p.ProcessName;
                        if (tmp.Contains(".vshost"))
                        {
                            tmp = tmp.Replace(".vshost", "");
                        }
                        // Only " Console" with a leading space is removed. A name that contains
                        // "Console" without that space is left unchanged.
                        if (tmp.Contains("Console"))
                        {
                            tmp = tmp.Replace(" Console", "");
                        }
                        if (!tmp.Contains(".exe"))
                        {
                            tmp += ".exe";
                        }

                        if ((string.Compare(tmp, exeName, true) == 0))
                        {
                            BenchVueServiceProxyBase tmpBVService = new BenchVueServiceProxyBase();
                            running = true;
                            break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A failure is traced and reported as not running.
                    Trace.WriteLine(ex.Message);
                }

                return running;
            }
        }

        /// <summary>
        /// This method launches BenchVue and returns true it it succeeds.
        /// </summary>
        public static bool LaunchBenchVue()
        {
            // Blocks the calling thread for a fixed 20 seconds after starting the process, then
            // reports whether the service process is found. It returns false when no path is known
            // or the start throws.
            bool returnValue = false;
            try
            {
                string path = GetBenchVueExecutablePath;
                if (string.IsNullOrEmpty(path))
                {
                    return returnValue;
                }

                System.Diagnostics.Process.Start(path);
                System.Threading.Thread.Sleep(20000);
                returnValue = IsBenchVueServiceRunning;
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the directory path where BenchConnectivityService is installed.
        /// </summary>
        public static string GetBenchVueServiceDirectoryPath
        {
            get
            {
                string strAppPath = "";
                try
                {
                    RegistryKey key = GetBenchRegistryKey;
                    if (key == null)
                    {
                        return strAppPath;
                    }

                    RegistryKey bcServKey = key.OpenSubKey(BenchConnectivityServiceRegistryNode);
                    if (bcServKey == null)
                    {
                        return strAppPath;
                    }

                    string serviceNamePath = bcServKey.GetValue(InstallLocationRegistryValue, "").ToString();

                    if (string.IsNullOrEmpty(serviceNamePath))
                    {
                        return strAppPath;
                    }
                    if (!File.Exists(serviceNamePath))
                    {
                        // The path in the registry is not relevant, since installation did not deploy the 
                        // BenchConnectivity Service.
                        return strAppPath;
                    }

                    // InstallLocation names a file, so its parent is the service directory.
                    // Example: "C:\A\Svc\svc.exe" gives "C:\A\Svc".
                    DirectoryInfo dirInfo = Directory.GetParent(serviceNamePath);
                    if (dirInfo != null)
                    {
                        strAppPath = dirInfo.FullName;
                    }
                }
                catch
                {
                }

                return strAppPath;
            }
        }

        /// <summary>
        /// Returns the file path of the BenchVue's executable.
        /// </summary>
        public static string GetBenchVueExecutablePath
        {
            get
            {
                string strAppPath = "";
                try
                {
                    strAppPath = GetBenchVueServiceDirectoryPath;
                    if (!string.IsNullOrEmpty(strAppPath))
                    {
                        // Path.Combine does not resolve "..". Example: "C:\A\Svc" gives
                        // "C:\A\Svc\..\Platform\BenchVue\Keysight BenchVue.exe".
                        strAppPath = Path.Combine(strAppPath, @"..\Platform\BenchVue\Keysight BenchVue.exe");
                    }

                }
                catch
                {
                }

                return strAppPath;
            }
        }

        /// <summary>
        /// This is the tool directory path property.  It can be used for BenchVue's tools that have access to global level support.
        /// </summary>
        public static string GetBenchVueToolDirectoryPath
        {
            get
            {
                string strPath = "";
                try
                {
                    strPath = GetBenchVueServiceDirectoryPath;

                    if (!string.IsNullOrEmpty(strPath))
                    {
                        // Like the other directory getters, this returns an empty string when the
                        // service directory is not found, and leaves ".." unresolved.
                        strPath = Path.Combine(strPath, @"..\Tools");
                    }

                }
                catch
                {
                }

                return strPath;
            }
            
        }

        /// <summary>
        /// Applications directory, a sibling of the service directory. Example: "C:\A\Svc" gives
        /// "C:\A\Svc\..\Applications".
        /// </summary>
        public static string GetBenchVueApplicationDirectoryPath
        {
            get
            {
                string strPath = "";
                try
                {
                    strPath = GetBenchVueServiceDirectoryPath;

                    if (!string.IsNullOrEmpty(strPath))
                    {
                        strPath = Path.Combine(strPath, @"..\Applications");
                    }

                }
                catch
                {
                }

                return strPath;
            }
        }

        /// <summary>
        /// Returns the path to the BenchVue's common directory path.
        /// </summary>
        public static string GetBenchVueCommonDirectoryPath
        {
            get
            {
                string strPath = "";
                try
                {
                    strPath = GetBenchVueServiceDirectoryPath;
                    if (!string.IsNullOrEmpty(strPath))
                    {
                        strPath = Path.Combine(strPath, @"..\Common");
                    }

                }
                catch
                {
                }

                return strPath;
            }
        }
    }

    public class BenchVueConstants
    {
        public BenchVueConstants()
        {
        }
        /// <summary>
        /// The name of a GettableProperty that will respond with the module name
        /// of the BenchVue module that provides self test methods.
        /// </summary>
        public static string	BenchVueConstantsGetSelfTestModuleName = "BenchVueConstantsGetModuleName";
        /// <summary>
        /// The name of a GettableProperty that will cause the 
        /// BenchVue module to execute a self test;
        /// </summary>
        public static string	BenchVueConstantsExecuteSelfTest = "BenchVueConstantsExecuteSelfTest";
    }
}
