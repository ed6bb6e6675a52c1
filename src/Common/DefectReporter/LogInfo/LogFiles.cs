/*
 * Gathers the paths of diagnostic files for a defect report. It first copies the Windows
 * Application event log into the BenchVue log folder and zips two licensing folders there. It then
 * lists every top-level file of that folder, selected license-manager logs from TEMP,
 * communication-fabric logs, a bundled license database and a trial-license log. The copy and zip
 * steps run before the folder listing so that their outputs are included in it. Failures in the
 * preparatory steps are logged or swallowed, but the folder listings themselves are not guarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Packaging;
using Keysight.BenchVue.Common.TypeSystem;
using System.IO.Compression;

namespace Keysight.BenchVue.Common.DefectReporter.LogInfo
{
    /// <summary>
    /// Holds a single path; Path returns the constructor's argument unchanged.
    /// </summary>
    public class LogFilePath
    {
        string _path;
        public LogFilePath(string path)
        {
            this._path = path;
        }

        public string Path
        {
            get { return _path; }
        }
    }

    public static class LogFiles
    {
        // event logs + bundled license db + licensing logs + comm fabric logs

        private static IList<string> _fileList = null;
        /// <summary>
        /// Per-user BenchVue log folder: the event-log copy and both license zips are written here,
        /// and its whole top level is collected.
        /// </summary>
        static readonly string benchVueLogs = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Keysight\BenchVue\Logs";
        static readonly string commFabricLogs = @"C:\ProgramData\Keysight\Communications\Fabric";

        // Application.evtx
        static readonly string eventsLogs = Environment.GetEnvironmentVariable("windir") + @"\Sysnative\winevt\Logs";

        // Added for supporting 32 bit event Logs
        static readonly string eventsLogs32 = Environment.GetEnvironmentVariable("windir") + @"\System32\Winevt\Logs";


        // licensing logs
        static readonly string licenseManagerLogs = Environment.GetEnvironmentVariable("TEMP");
        /// <summary>
        /// Names are stored upper-case because matching compares them with fileInfo.Name.ToUpper(),
        /// which makes the filter case-insensitive; for example, klm.log in TEMP matches KLM.LOG.
        /// </summary>
        static readonly string[] licenseManagerLogFileNames = { "KLM.log".ToUpper(), "GenericPCHpp.log".ToUpper(), "CCL_setup.log".ToUpper(), "CCL_HPP.log".ToUpper(), "CCL_License.log".ToUpper() };

        // Application.evtx
        static readonly string[] eventsLogsFileNames = { "APPLICATION.EVTX" };

        /// <summary>
        /// Static initialisers run in declaration order, so benchVueLogs is already set when this
        /// path is built from it.
        /// </summary>
        static readonly string triallLicenseLogs = benchVueLogs + @"\TrialLicense.log";

        /// <summary>
        /// Each read redoes the copy and zip work on disk and reassigns _fileList to a new list; a
        /// list returned by an earlier read is not changed by later reads.
        /// </summary>
        public static IList<string> GetAllFiles
        {
            get
            {
                _fileList = new List<string>();

                // event logs
                try
                {
                    // Any exception from the event-log copy is discarded so the remaining files
                    // are still collected.
                    MakeCopyOfEventLogs();
                }
                catch { }

                // 3.0 installed license logs
                try
                {
                    string LicensingFolderPath = @"C:\Program Files\Agilent\licensing";
                    string LocalhostlicenseDbFolderPath = @"C:\ProgramData\Keysight\Licensing\Licenses";
                    var licenseZipPath = benchVueLogs + "\\" + "Licenses.zip";
                    var networklicenseZipPath = benchVueLogs + "\\" + "networkLicenses.zip";
                    // Old archives are removed first because ZipFile.CreateFromDirectory throws
                    // when the destination already exists.
                    DeleteExistingFile(licenseZipPath);
                    DeleteExistingFile(networklicenseZipPath);
                    // CompressFiles logs and swallows its own failures, such as a missing source
                    // folder, so one failing archive does not stop the other.
                    CompressFiles(LicensingFolderPath, licenseZipPath);
                    CompressFiles(LocalhostlicenseDbFolderPath, networklicenseZipPath);
                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.Log($"Exception -> {ex.Message}");
                }

                // benchvue logs
                DirectoryInfo dirInfo = new DirectoryInfo(benchVueLogs);
                // Unlike the fabric folder below, this folder is listed without an Exists check,
                // so a missing folder makes GetFiles throw out of the getter.
                FileInfo[] files = dirInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                if (files != null)
                    foreach (FileInfo fileInfo in files)
                        _fileList.Add(fileInfo.FullName);

                // licensing logs
                dirInfo = new DirectoryInfo(licenseManagerLogs);
                // Only *.log files in TEMP whose upper-cased name appears in
                // licenseManagerLogFileNames are kept.
                files = dirInfo.GetFiles("*.log", SearchOption.TopDirectoryOnly);
                if (files != null)
                    foreach (FileInfo fileInfo in files)
                        if (licenseManagerLogFileNames.Contains(fileInfo.Name.ToUpper()))
                            _fileList.Add(fileInfo.FullName);

                // comm fabric logs
                dirInfo = new DirectoryInfo(commFabricLogs);
                // The fabric folder is optional and is skipped when absent.
                if (dirInfo.Exists)
                {
                    files = dirInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                    if (files != null)
                        foreach (FileInfo fileInfo in files)
                            _fileList.Add(fileInfo.FullName);
                }

                // bundled license db
                FileInfo bundleDbFileInfo = new FileInfo(GetBundledLicenseDBPath());
                // Added only if the file exists at the path derived from the assembly location or
                // at the fallback path.
                if (bundleDbFileInfo.Exists)
                    _fileList.Add(bundleDbFileInfo.FullName);

                // Trial/Miro License logs
                FileInfo trialLicenseLogs = new FileInfo(triallLicenseLogs);
                if (trialLicenseLogs.Exists)
                {
                    _fileList.Add(trialLicenseLogs.FullName);
                }

                return _fileList;
            }
        }

        private static string GetBundledLicenseDBPath()
        {
            string sBundledDBPath;

            try
            {
                var currentDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // Climbs three directory levels from the assembly folder. For example, an assembly
                // in X\A\B\C gives X\A\B\C\..\..\..\Platform\BundledLicense\BundledLicenseDB.db,
                // which FileInfo.FullName resolves to
                // X\Platform\BundledLicense\BundledLicenseDB.db.
                sBundledDBPath = Path.Combine(currentDir + "\\..\\..\\..\\", "Platform\\BundledLicense\\BundledLicenseDB.db");
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log($"LogFiles-> Exception {ex.Message}");
                // Fixed path used when resolving the assembly location throws; the exception is
                // logged first.
                sBundledDBPath = @"C:\Program Files (x86)\Keysight\BenchVue\Platform\BundledLicense\BundledLicenseDB.db";
            }

            return sBundledDBPath;
        }
        /// <summary>
        /// Deletes the file if it is present. A failure such as a locked file is logged and
        /// ignored, which leaves the old file in place.
        /// </summary>
        public static void DeleteExistingFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log($"LogFiles -> DeleteExistingFile Exception {ex.Message}");
            }
        }

        /// <summary>
        /// Zips the whole source folder into destination. Any failure, including a missing source
        /// or an existing destination, is logged and swallowed, so the caller gets no signal.
        /// </summary>
        public static void CompressFiles(string source, string destination)
        {
            try
            {
                ZipFile.CreateFromDirectory(source, destination);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log($"LogFiles -> CompressFiles Exception {ex.Message}");
            }            
        }
        /// <summary>
        /// Copies APPLICATION.EVTX into the BenchVue log folder, where GetAllFiles later picks it
        /// up in its listing. The Sysnative path is tried first, because it lets a 32-bit process
        /// on 64-bit Windows reach the real System32 folder. The System32 path is used only when
        /// that folder is missing or holds no .evtx files.
        /// </summary>
        public static void MakeCopyOfEventLogs()
        {
            string dest = benchVueLogs;

            DirectoryInfo dirInfo = new DirectoryInfo(eventsLogs);
            FileInfo[] files = dirInfo.Exists ? dirInfo.GetFiles("*.evtx", SearchOption.TopDirectoryOnly) : null;
            if ((files != null) && (files.Count() > 0))
            {
                string source = dirInfo.FullName;
                foreach (FileInfo fileInfo in files)
                {
                    // Only names listed in eventsLogsFileNames are copied, compared in upper case.
                    if (eventsLogsFileNames.Contains(fileInfo.Name.ToUpper()))
                    {
                        var sourceFile = fileInfo.FullName;
                        var destFile = dest + "\\" + fileInfo.Name;
                        try
                        {
                            // Overwrite is true so that a copy left by an earlier run is replaced.
                            System.IO.File.Copy(sourceFile, destFile, true);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error occured :" + ex.Message);
                            Console.WriteLine(ex);
                        }
                        finally
                        {
                            if (File.Exists(destFile))
                            {
                                Console.WriteLine("Backup Successful for " + fileInfo.Name);
                            }
                            else
                            {
                                Console.WriteLine("Backup Failed for " + fileInfo.Name);
                            }
                        }

                    }
                }
            }
            else
            {
                // Adding support for adding 32 bit Event Logs
                dirInfo = new DirectoryInfo(eventsLogs32);
                // There is no Exists check here, so a missing System32 log folder throws to the
                // caller; GetAllFiles discards that exception.
                files = dirInfo.GetFiles("*.evtx", SearchOption.TopDirectoryOnly);
                if ((files != null) && (files.Count() > 0))
                {
                    string source = dirInfo.FullName;
                    foreach (FileInfo fileInfo in files)
                    {
                        if (eventsLogsFileNames.Contains(fileInfo.Name.ToUpper()))
                        {
                            var sourceFile = fileInfo.FullName;
                            var destFile = dest + "\\" + fileInfo.Name;
                            try
                            {
                                System.IO.File.Copy(sourceFile, destFile, true);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error occured :" + ex.Message);
                                Console.WriteLine(ex);
                            }
                            finally
                            {
                                if (File.Exists(destFile))
                                {
                                    Console.WriteLine("Backup Successful for " + fileInfo.Name);
                                }
                                else
                                {
                                    Console.WriteLine("Backup Failed for " + fileInfo.Name);
                                }
                            }

                        }
                    }
                }
            }

        }
        /// <summary>
        /// Concatenates dir.GetFiles for each pattern in order, so a file matching two patterns
        /// appears twice. For example, passing "*.log" and "*.*" lists each .log file twice.
        /// GetFiles runs inside the loop, so the folder is read when this method is called, not
        /// when the result is enumerated.
        /// </summary>
        public static IEnumerable<FileInfo> GetFilesByExtensions(this DirectoryInfo dir,
                                              params string[] extensions)
        {
            if (extensions == null)
                throw new ArgumentNullException("extensions");
            IEnumerable<FileInfo> files = Enumerable.Empty<FileInfo>();
            foreach (string ext in extensions)
                files = files.Concat(dir.GetFiles(ext));
            return files;
        }
    }
}
