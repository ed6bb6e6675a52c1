namespace Keysight.BenchVue.Common.Automation
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Collections.Generic;

    /// <summary>
    /// Logger that queues automation messages and writes them to a log file on a background worker.
    /// </summary>
    public class AutomationLogger
    {
        /// <summary>
        /// Used for console debug to log and provide a notification that something new has occured in the logging, used for toaster notification in GIU
        /// </summary>
        public event EventHandler NewLog;

        /// <summary>
        /// Size in bytes, compared with the file length whenever the log is opened, which happens
        /// before every message. A file above 1,000,000 bytes is renamed to .old and a new one
        /// started, so the current file can exceed the limit by at most one message.
        /// </summary>
        public int MaxLogSize = 1000000;

        /// <summary>
        /// Storage TextWriter object used for saving out the log output
        /// </summary>
        private TextWriter writer;

        /// <summary>
        /// Basic filename location for the log
        /// </summary>
        private static string _ApplicationLogName = "Automation";
        /// <summary>
        /// Fixed at construction. Changing ApplicationLogName after Instance is first read does not
        /// move the log.
        /// </summary>
        private string LogFileName;
        
        /// <summary>
        /// Static reference to the current location of the Log, private directory for the manager controlled folders location, not public 
        /// </summary>
        private static string logFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Keysight\BenchVue\Logs\";

        /// <summary>
        /// Set to true while a background worker is processing the message queue, so that only one is started at a time.
        /// </summary>
        private bool LogThreadAlive;

        /// <summary>
        /// Lock object used for synchronization of the log file so no collisions occur between automation and an external program
        /// </summary>
        public static object _ThreadLock = new object();
        private int logThreads;

        /// <summary>
        /// Used to indiecate whether logging is enabled and allowed. By default this will be false, as it has enough overhead to not be needed in release mode. 
        /// </summary>
        public bool LogEnabled;
        /// <summary>
        /// The one instance of the class that will exist during the interactive session.
        /// This will be created at the first request, then stored for all proceeding requests.
        /// </summary>
        private static volatile AutomationLogger instance;
        private static object syncRoot = new object();

        private AutomationLogger()
        {
            // ApplicationLogName must be set before the first Instance access. logFolder ends with
            // a backslash, so the default name gives ...\Logs\Automation.log.
            this.LogFileName = logFolder + ApplicationLogName + ".log";
            this.EnsureLogDirectory();
        }

        /// <summary>
        /// A means of reading the instance of the class from across assemblies
        /// </summary>
        public static AutomationLogger Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new AutomationLogger();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets the name of the assembly this is being used in
        /// </summary>
        public static string ApplicationLogName
        {
            get
            {
                return _ApplicationLogName;
            }
            set
            {
                // Runs the name through PathSanitizer with '_' as the replacement character before
                // it is used as part of the file name.
                _ApplicationLogName = PathSanitizer.SanitizeFilename(value, '_');
            }
        }

        private Queue<LogMessage> MessageQueue = new Queue<LogMessage>();
        private object MessageQueueLock = new object();

        /// <summary>
        /// Starts the log thread to look for items to log
        /// </summary>
        private void StartLogCollationThread()
        {
            // Called only while MessageQueueLock is held, so two callers cannot both see
            // false and start two workers.
            if (!this.LogThreadAlive)
            {
                this.LogThreadAlive = true;
                logThreads++;

                BackgroundWorker logger = new BackgroundWorker();
                logger.DoWork += worker_DoWork;
                logger.RunWorkerAsync();
            }
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (System.Threading.Thread.CurrentThread.Name == null)
            {
                // BackgroundWorker runs on pool threads that may keep a name from an earlier run.
                // A thread name can be set only once, so the null check avoids an
                // InvalidOperationException.
                System.Threading.Thread.CurrentThread.Name = "LoggerThread" + System.Guid.NewGuid().ToString();
            }

            string formattedMessage = null;
            // Runs until the queue is empty, so messages enqueued while this worker is draining
            // are written by the same worker.
            while (MessageQueue.Count > 0)
            {
                LogMessage message;
                lock (MessageQueueLock)
                {
                    message = MessageQueue.Dequeue();
                }
                formattedMessage = "";

                if (message.Args != null && message.Args.Length > 0)
                {
                    // Arguments are applied here, after log added the prefix. For example,
                    // log("x={0}", 5) is queued as "<time> [   pid]| x={0}" and written as "<time>
                    // [   pid]| x=5". Without args the text is written as-is, braces included.
                    try
                    {
                        formattedMessage = string.Format(message.Message, message.Args);
                    }
                    catch (FormatException)
                    {
                        formattedMessage = message.Message;
                    }
                }
                else
                {
                    formattedMessage = message.Message;
                }

                // Every message also goes to the console, even when the file write below fails.
                System.Console.WriteLine(formattedMessage);

                try
                {
                    // _ThreadLock is public and static so other code touching the same file can
                    // serialize with the worker. The file is opened and closed per message, so it
                    // is not held between writes.
                    lock (_ThreadLock)
                    {
                        this.OpenLog();
                        this.writer.WriteLine(formattedMessage);
                        this.writer.Flush();
                        this.CloseLog();
                    }
                }
                catch { }

                // Fire the event
                if (formattedMessage != null && this.NewLog != null)
                {
                    // Raised on the worker thread with a null sender. UI handlers must marshal
                    // back to the dispatcher.
                    this.NewLog(null, new LogArgs(formattedMessage));
                }

                formattedMessage = null;
            }

            lock (MessageQueueLock)
            {
                this.LogThreadAlive = false;
                logThreads--;
                if (MessageQueue.Count > 0)
                {
                    this.StartLogCollationThread();
                }
            }
        }

        /// <summary>
        /// Log Message function
        /// </summary>
        /// <param name="message">string message</param>
        /// <param name="args">string format args</param>
        public void log(string message, params object[] args)
        {
            if (!this.LogEnabled)
            {
                return;
            }

            lock (MessageQueueLock)
            {
                // The timestamp and process id are captured at call time, not write time, so times
                // reflect when log was called. The id is padded to 6 characters; for example, 1234
                // becomes "[  1234]".
                string LogString = String.Format("{0} [{2}]| {1}", DateTime.Now.ToString("MMM dd yyyy HH:mm:ss.fff"),
                    message, Process.GetCurrentProcess().Id.ToString().PadLeft(6, ' '));
                MessageQueue.Enqueue(new LogMessage(LogString, args));
                this.StartLogCollationThread();
            }
        }

        /// <summary>
        /// Log colored Message funciton
        /// </summary>
        /// <param name="foreground">Color enum type</param>
        /// <param name="message">string message</param>
        /// <param name="args">string format args</param>
        public void logColor(ConsoleColor foreground, string message, params object[] args)
        {
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = foreground;

            this.log(message, args);

            Console.ForegroundColor = previous;
        }

        /// <summary>
        /// Log an Error as Red
        /// </summary>
        /// <param name="message">string message</param>
        /// <param name="args">string format args</param>
        public void logError(string message, params object[] args)
        {
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            this.log(message, args);
            Console.ForegroundColor = previous;
        }

        /// <summary>
        /// Logs a warning as Yellow
        /// </summary>
        /// <param name="message">string message</param>
        /// <param name="args">string format args</param>
        public void logWarning(string message, params object[] args)
        {
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Yellow;
            this.log(message, args);
            Console.ForegroundColor = previous;
        }

        /// <summary>
        /// Logs a Success message as Green
        /// </summary>
        /// <param name="message">string message</param>
        /// <param name="args">string format args</param>
        public void logSuccess(string message, params object[] args)
        {
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            this.log(message, args);
            Console.ForegroundColor = previous;
        }

        /// <summary>
        /// If the Log Directory doesn't exist then this will create it, this should only be done on open or close
        /// </summary>
        private void EnsureLogDirectory()
        {
            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }
        }

        /// <summary>
        /// Opens up the log to write to it and close it immediately afterwards, this is much faster than keeping it open always
        /// </summary>
        private void OpenLog()
        {
            if (writer == null)
            {
                this.EnsureLogDirectory();

                if (File.Exists(LogFileName))
                {
                    FileInfo fi = new FileInfo(LogFileName);
                    // Rotation keeps a single previous generation: any existing .old file is
                    // deleted, then the current file is renamed to take its place.
                    if (fi.Length > MaxLogSize)
                    {
                        if (File.Exists(LogFileName + ".old"))
                        {
                            File.Delete(LogFileName + ".old");
                        }

                        File.Move(LogFileName, LogFileName + ".old");

                    }
                    // After a rotation the file no longer exists, and FileMode.Append creates it,
                    // so a new log starts empty.
                    writer = new StreamWriter(new FileStream(LogFileName, FileMode.Append));
                }
                else
                {
                    writer = new StreamWriter(new FileStream(LogFileName, FileMode.Create));
                }
            }
        }

        /// <summary>
        /// Check if the thread is still alive and if it is wait for it to clear up any logging
        /// </summary>
        public void FlushLog()
        {
            // Polls every 500 ms. It returns once the queue is empty, and the last dequeued
            // message may still be in the middle of being written. With logging disabled the queue
            // stays empty, so it returns at once.
            while (MessageQueue.Count > 0)
            {
                Thread.Sleep(500);
            }
        }
       
        /// <summary>
        /// Closes the log so the log file can be accessed by external means with no conflict from code
        /// </summary>
        public void CloseLog()
        {
            try
            {
                if (this.writer != null)
                {
                    this.writer.Close();
                }

                // Nulling the writer makes the next OpenLog create a new writer and recheck the
                // file size for rotation.
                this.writer = null;
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Class to standardize passing the log message as an object for additional data
    /// </summary>
    public class LogArgs : EventArgs
    {
        /// <summary>
        /// Log Message string itself
        /// </summary>
        public string LogMessage;

        /// <summary>
        /// Standard class constructor
        /// </summary>
        /// <param name="s">The resulting log message</param>
        public LogArgs(string s)
        {
            LogMessage = s;
        }
    }

    /// <summary>
    /// Structure for different logging messages to store themselves in
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// string format for text before it's been dumped to the logs
        /// </summary>
        public string Message;

        /// <summary>
        /// Arguments that need to be inserted into the formatted log message
        /// </summary>
        public object[] Args;

        /// <summary>
        /// Basic constructor for the Log Message structure, defaults to having no Additional Args
        /// </summary>
        /// <param name="message">Formatted message string for args</param>
        /// <param name="args">array of objects to format the string with</param>
        public LogMessage(string message, object[] args = null)
        {
            Message = message;
            Args = args;
        }
    }
}
