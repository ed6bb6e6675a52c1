/*
 * Finds a compiled HTML help file under the running executable's folder, opens a topic in it on a
 * background thread, then raises HelpFileClicked. Only the lookup is inside the try, and any
 * exception there is swallowed. When popped in, the help window is parented to the shell window,
 * and a second worker looks for its process to bring it to the front.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Threading;

namespace Keysight.BenchVue.Common.UI
{
    public static class HelpFileExtractor
    {
        public static event EventHandler HelpFileClicked;
        private static void RaiseHelpClicked()
        {
            if (HelpFileClicked != null)
            {
                HelpFileClicked(null, EventArgs.Empty);
            }
        }
        /// <param name="applicationFilter"> Use this to specify filters which may be applicable for files named with special chars like * and ?</param>
        public static void ShowHelpFile(string FileID, bool isPoppedIn, string applicationFilter = "")
        {
            try
            {
                // The culture is read from the WPF Application dispatcher's thread, so this needs
                // a running Application.
                CultureInfo CI = System.Windows.Application.Current.Dispatcher.Thread.CurrentUICulture;
                string execPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                // For example, filter "Scope" gives "*Scope*.chm", and the default empty filter
                // gives "**.chm", which matches every .chm file in all subdirectories.
                string isoExtn = "*" + applicationFilter + "*" + ".chm";
                string[] files = Directory.GetFiles(execPath, isoExtn, System.IO.SearchOption.AllDirectories);
                string fileToBeShown = string.Empty;

                if (files.Length == 1)
                {
                    // A lone file whose name does not end in "eng" leaves fileToBeShown empty, so
                    // no help opens but the event still fires.
                    if (Path.GetFileNameWithoutExtension(files[0]).EndsWith("eng"))
                    {
                        fileToBeShown = files[0];
                    }
                }
                else
                {
                    foreach (string file in files)
                    {
                        // With several files, the first whose name ends in the three-letter
                        // language name is used, for example "fra" under a French UI culture. With
                        // zero files, nothing is chosen.
                        if (Path.GetFileNameWithoutExtension(file).EndsWith(CI.ThreeLetterISOLanguageName))
                        {
                            fileToBeShown = file;
                            break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(fileToBeShown))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += worker_DoWork;
                    FileProperties fp = new FileProperties(fileToBeShown, FileID, isPoppedIn);
                    // Exceptions in DoWork are captured by BackgroundWorker and, with no
                    // RunWorkerCompleted handler, go unobserved.
                    worker.RunWorkerAsync(fp);
                }

                // Raised whether or not a file was chosen, but skipped if an exception occurred
                // above.
                RaiseHelpClicked();
            }
            catch (Exception)
            {

            }
        }
        private static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            FileProperties param = (FileProperties)e.Argument;
            if (param.IsPoppedIn == true)
            {
                System.Windows.Forms.Help.ShowHelp(System.Windows.Forms.Control.FromHandle(Utility.GetShellWindowHandle()), param.Name, HelpNavigator.Topic, param.FileID);

                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, ev) =>
                    {
                      // Up to three scans of all processes, 100 ms apart, for a window titled
                      // "Keysight BenchVue…" that contains "Help". Setting i to 0 ends the loop
                      // after the current sleep.
                      int i = 3;
                      while (i-- > 0)
                      {

                            foreach (Process item in System.Diagnostics.Process.GetProcesses())
                            {
                                if (item.MainWindowTitle.StartsWith("Keysight BenchVue") && item.MainWindowTitle.Contains("Help"))
                                {
                                    Utility.BringWindowToTop(item.MainWindowHandle);
                                    i = 0;
                                    break;
                                }
                            }
                            Thread.Sleep(100);
                      }
                    };

                worker.RunWorkerAsync();
            }
            else
                System.Windows.Forms.Help.ShowHelp(null, param.Name, HelpNavigator.Topic, param.FileID);
        }
    }
    /// <summary>
    /// Bundles the chosen file path, topic id and popped-in flag into the single argument passed to
    /// RunWorkerAsync.
    /// </summary>
    public class FileProperties
    {
        public string Name;
        public string FileID;
        public bool IsPoppedIn;


        public FileProperties(string name, string fileID, bool isPoppedIn)
        {
            Name = name;
            FileID = fileID;
            IsPoppedIn = isPoppedIn;
        }
    
   }
}
