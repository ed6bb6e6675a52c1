/*
 * Produces a text table of the current process's threads: a count line, a header row, then one
 * tab-and-bar separated line per thread with its ID, start time, state, priority, wait reason and
 * processor times, ending with a blank line. Each thread property is read in its own try block, so
 * a property that cannot be read keeps its default while the others are still reported.
 */
namespace Keysight.BenchVue.Common.DefectReporter.SystemInfo
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Diagnostics;
    using Core;


    /// <summary>
    /// Gathers information about the threads of the current process.
    /// </summary>
    internal class ThreadInfo : Disposable
    {
        /// <summary>
        /// Builds the thread info.
        /// </summary>
        /// <returns></returns>
        public static string BuildThreadInfo()
        {
            var strBuilder = new StringBuilder();

            var currentProc = Process.GetCurrentProcess();

            ProcessThreadCollection threadsCollection = currentProc.Threads;

            // N0 adds group separators, so 1234 threads would show as "1,234" under an English
            // culture.
            strBuilder.AppendLine(string.Format("Active threads      {0:N0}", threadsCollection.Count));
            strBuilder.AppendLine(
              "Id\t|" + "\t" + "Start Time\t" + "|" + "\t" + "State" + "\t|" + "\t" + "Priority" + "\t" + "|" + "\t" + "Wait Reason" + "\t|" + "\t" + "Total Processor Time\t|" + "\t" + "User Processor Time");
            foreach (ProcessThread th in threadsCollection)
            {
                // These defaults appear in the output for any property whose read throws: 0,
                // DateTime.MinValue, ThreadState.Unknown, 0, ThreadWaitReason.Unknown and
                // TimeSpan.MinValue.
                var id = 0;
                var startTime = DateTime.MinValue;
                var state = ThreadState.Unknown; // threads often gets into 'un-definedable' states
                var priority = 0;
                var waitReason = ThreadWaitReason.Unknown;

                // Reading TotalProcessorTime and UserProcessorTime can throw
                var processorTime = TimeSpan.MinValue;
                var userTime = TimeSpan.MinValue;
                // Separate try blocks keep a single failing read from skipping the thread's other
                // fields or ending the whole report.
                try
                {
                    id = th.Id;
                }
                catch
                {
                    // ignored
                }

                try
                {
                    startTime = th.StartTime;
                }
                catch
                {
                    // ignored
                }

                try
                {
                    state = th.ThreadState;
                }
                catch
                {
                    // ignored
                }

                try
                {
                    priority = th.CurrentPriority;
                }
                catch
                {
                    // ignored
                }

                try
                {
                    // WaitReason can only be read for a thread in the wait state; for other
                    // threads the read throws and Unknown remains.
                    waitReason = th.WaitReason;
                }
                catch
                {
                    // ignored
                }

                try
                {
                    processorTime = th.TotalProcessorTime;
                }
                catch
                {
                    // ignored
                }

                try
                {
                    userTime = th.UserProcessorTime;
                }
                catch
                {
                    // ignored
                }

                // The argument order matches the header columns written above.
                strBuilder.AppendLine(
                    string.Format(
                        "{0}\t|\t{1}\t|\t{2}\t|\t{3}\t|\t{4}\t|\t{5}\t|\t{6}",
                        id,
                        startTime,
                        state,
                        priority,
                        waitReason,
                        processorTime,
                        userTime));
            }

            strBuilder.AppendLine();
            
            return strBuilder.ToString();
        }
    }
}
