/*
 * Appends timestamped lines to one log file per process name under the user's local application
 * data, through a single shared instance. Every public method builds its text and hands it to
 * Write, which formats it, takes the lock and appends it. Every failure in Write is swallowed, so
 * callers can log from anywhere without guarding the call.
 */
using System;
using System.IO;
using System.Threading;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// The process log: one file per process in the logs folder that the defect report collects.
    /// Logging never throws.
    /// </summary>
    public class BenchVueLogger
    {
        public static readonly string LogFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Keysight\BenchVue\Logs";
        private static readonly BenchVueLogger _instance = new BenchVueLogger();
        private readonly object _lock = new object();

        public static BenchVueLogger Instance { get { return _instance; } }

        public string LogFilePath { get; private set; }

        private BenchVueLogger()
        {
            string name = "BenchVue";
            // If the process name cannot be read, the file is BenchVue.log.
            try { name = System.Diagnostics.Process.GetCurrentProcess().ProcessName; } catch { }
            LogFilePath = Path.Combine(LogFolder, name + ".log");
        }

        /// <summary>The fabric's own logs stay disabled: this logger keeps them off.</summary>
        public static void EnableKingfisherLogs()
        {
        }

        public void Log(string format, params object[] args) { Write("INFO", format, args); }

        /// <summary>
        /// Passes null args so that braces in the message or the exception text are never read as
        /// format items.
        /// </summary>
        public void Log(string message, Exception ex) { Write("INFO", message + Environment.NewLine + ex, null); }

        public void LogError(string format, params object[] args) { Write("ERROR", format, args); }

        public void LogException(Exception ex, string context = null)
        {
            Write("ERROR", (context == null ? "" : context + ": ") + ex, null);
        }

        private void Write(string level, string format, object[] args)
        {
            string text = format;
            if (args != null && args.Length > 0)
            {
                // When the placeholders do not fit the arguments, the raw format is logged with
                // the arguments joined by spaces: Log("x {1}", 5) writes "x {1} 5".
                try { text = string.Format(format, args); }
                catch (FormatException) { text = format + " " + string.Join(" ", args); }
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} {3}{4}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, level, text, Environment.NewLine);
            // The lock serialises writers within this process only.
            lock (_lock)
            {
                try
                {
                    // The folder is created on each write, so a folder deleted while the program
                    // runs is made again.
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(LogFilePath, line);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
