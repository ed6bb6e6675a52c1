/*
 * Collects the Windows management (WMI) Win32_Process properties of each running process whose
 * name contains "BenchVue" but not "vshost", and writes them as a comma-separated file under the
 * local application data folder. BuildProcessInfoLog empties the file and calls
 * GetProcessInfoByPID for each matching process, which appends one row of name/value pairs to the
 * shared static list. It then writes a header from the first row's property names and one value
 * line per row. Dispose clears and nulls that static list, so a later build depends on the build
 * resetting it first.
 */
namespace Keysight.BenchVue.Common.DefectReporter.SystemInfo
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Core;


    /// <summary>
    /// Writes the details of the running BenchVue processes to a log file
    /// in AppData\Local.
    /// </summary>
    public class ProcessInfo : Disposable
    {
        /// <summary>
        /// Built once from the user's local application data folder; the Logs folder below it is
        /// not created here, so the StreamWriter needs that folder to exist already.
        /// </summary>
        private static string logPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Keysight\BenchVue\Logs\RunningProcesses.csv";

        /// <summary>
        /// Static and shared by every caller. Each inner list is one process row of WMI property
        /// name/value pairs, and each build starts from a new, empty list.
        /// </summary>
        private static List<List<KeyValuePair<string, string>>> myList = new List<List<KeyValuePair<string, string>>>();

        /// <summary>
        /// This method builds a log file with all the details about the process.
        /// </summary>
        public static void BuildProcessInfoLog()
        {
            // A new list drops rows from any earlier build and also replaces the null that
            // DisposeManagedResources leaves behind.
            myList = new List<List<KeyValuePair<string, string>>>();

            // Opening and at once closing a StreamWriter truncates any earlier log, so the appends
            // below start from an empty file.
            var sWriter = new StreamWriter(logPath);
            sWriter.Close();

            var p = Process.GetProcesses();
            foreach (Process ap in p)
            {
                if (ap.ProcessName.Contains("BenchVue") && !ap.ProcessName.Contains("vshost"))
                {
                    GetProcessInfoByPID(ap.Id);
                }
            }

            sWriter = File.AppendText(logPath);
            var firstRun = true;
            foreach (List<KeyValuePair<string, string>> lw in myList)
            {
                if (firstRun)
                {
                    // The header comes only from the first row's property names; properties with
                    // null values are skipped, so a later row can have fewer values than the
                    // header has columns.
                    string firstLine = null;
                    foreach (KeyValuePair<string, string> tw in lw)
                    {
                        if (firstLine == null)
                        {
                            firstLine = tw.Key;
                        }
                        else
                        {
                            firstLine = firstLine + "," + tw.Key;
                        }
                    }

                    sWriter.WriteLine(firstLine);
                    firstRun = false;
                }

                // Values are joined with plain commas and no quoting, in the same property order
                // WMI returned for that row.
                string secondLine = null;
                foreach (KeyValuePair<string, string> tw in lw)
                {
                    if (secondLine == null)
                    {
                        secondLine = tw.Value;
                    }
                    else
                    {
                        secondLine = secondLine + "," + tw.Value;

                    }
                }

                sWriter.WriteLine(secondLine);
            }

            sWriter.Close();
        }

        /// <summary>
        /// Runs a WMI query for the given process ID and appends one list of its non-null
        /// properties to myList. The returned string is empty on every path, so the data reaches
        /// BuildProcessInfoLog only through myList. Any exception is swallowed, and no row is added
        /// for that process.
        /// </summary>
        private static string GetProcessInfoByPID(int PID)
        {
            string RetVal = string.Empty;
            string Query = string.Empty;

            try
            {
                Query = "Select * from Win32_Process Where ProcessID = '" + PID + "'";
                var searcher = new System.Management.ManagementObjectSearcher(Query);
                // A process that ended between enumeration and this query gives no match, so no
                // row is added.
                if (searcher.Get().Count == 0)
                {
                    return RetVal;
                }

                var list = new List<KeyValuePair<string, string>>();

                foreach (var item in searcher.Get())
                {
                    var value = (System.Management.ManagementObject)item;

                    foreach (var property in value.Properties)
                    {
                        if (property.Name != null && property.Value != null)
                        {
                            var Kvp = new KeyValuePair<string, string>(property.Name, property.Value.ToString());

                            list.Add(Kvp);
                        }
                    }
                }

                myList.Add(list);
            }
            catch
            {
                return RetVal;
            }

            return RetVal;
        }

        /// <summary>
        /// Releases the collected process information when Dispose() is called.
        ///  </summary>
        protected override void DisposeManagedResources()
        {
            myList.Clear();
            myList = null;
            base.DisposeManagedResources();
        }
    }
}
