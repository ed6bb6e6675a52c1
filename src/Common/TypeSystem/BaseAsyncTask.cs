using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Runs PerformTask once on a Task and reports completion and errors through events rather than
    /// through the Task itself. Start may be called only once; Task.Start throws on a second call.
    /// </summary>
    public abstract class BaseParallelTask
    {
        #region Data Members

        private ManualResetEvent _TaskCompletionEvent;
        protected Task _ParralelTask;
        protected CancellationTokenSource _CancellationTokenSource;
        protected CancellationToken _Token;
        protected AutoResetEvent _SyncEvent;

        #endregion

        #region Event Notifiacation

        /// <summary>
        /// An Event sent to the consumer of this task when the task raises an exception
        /// </summary>
        public event EventHandler<ParallelTaskExceptionEventArgs> ExceptionNotifier;

        /// <summary>
        /// An Event sent to the consumer of this task to notify a status of the task
        /// </summary>
        public event EventHandler<ParallelTaskStatusEventArgs> TaskStatusNotifier;

        #endregion

        #region Constructors

        public BaseParallelTask()
        {
            _TaskCompletionEvent = new ManualResetEvent(false);
            _CancellationTokenSource = new CancellationTokenSource();
            _Token = _CancellationTokenSource.Token;
            // The task is created but not started. Passing the token means a cancel that arrives
            // before the task begins running keeps Run from executing at all.
            _ParralelTask = new Task(Run, _Token);
            // PerformTask can block on _SyncEvent. Stop sets it once so a blocked wait wakes up
            // and sees the cancellation.
            _SyncEvent = new AutoResetEvent(false);
        }

        #endregion

        #region Abstract Methods

        protected abstract void PerformTask();

        #endregion

        #region Public Methods

        public void Start()
        {
            _ParralelTask.Start();
            // Sleep(0) gives up the rest of the time slice, giving the scheduler a chance to pick
            // up the new task.
            Thread.Sleep(0);
        }

        public virtual void Stop()
        {
            // Stop only requests cancellation and does not wait for PerformTask to return. Use
            // Wait4TaskCompletion for that.
            if (_ParralelTask != null && _ParralelTask.Status != TaskStatus.Canceled)
            {
                // Cancel comes before the event is set, so a PerformTask woken by the event
                // already sees the token as cancelled.
                _CancellationTokenSource.Cancel();

                //release the wait so that this task can be completed
                _SyncEvent.Set();

                if (_ParralelTask.Status == TaskStatus.WaitingToRun)
                {
                    //if the task is still launching keep polling and wait to be in a runnable state 
                    //do not use any synchronization from windows. this will slow it down
                    //rather do a manual blocking so that we do not get into a condition where
                    //we refer a variable after the task has been disposed.
                    while (_ParralelTask.Status == TaskStatus.WaitingToRun)
                        Thread.Sleep(1);
                }
            }
        }

        public virtual void Wait4TaskCompletion()
        {
            try
            {
                // Run catches every exception from PerformTask, so Wait normally throws only when
                // the task was cancelled before it ran. That exception goes to ExceptionNotifier
                // instead of the caller.
                if (_ParralelTask != null)
                {
                    //make the calling thread wait till the task completes execution
                    _ParralelTask.Wait();
                }
            }
            catch (Exception exp)
            {
                if (ExceptionNotifier != null)
                {
                    ParallelTaskExceptionEventArgs args = new ParallelTaskExceptionEventArgs(exp);
                    ExceptionNotifier(this, args);
                }
            }
        }

        /// <summary>
        /// Only clears references. Afterwards Stop and Wait4TaskCompletion return without acting
        /// because of their null checks.
        /// </summary>
        public void Dispose()
        {
            _CancellationTokenSource = null;
            _ParralelTask = null;
            _TaskCompletionEvent = null;
        }

        #endregion
       

        #region Protected Methods

        protected void Run()
        {
            // Exceptions never leave Run, and with no ExceptionNotifier subscriber they are
            // dropped. Completed is sent only when PerformTask returns normally.
            try
            {
                //perform the actual task that this class is responsible for
                PerformTask();

                //send the task complete notification
                if(TaskStatusNotifier!=null)
                {
                    TaskStatusNotifier(this, new ParallelTaskStatusEventArgs(ParallelTaskStatus.Completed));
                }
            }
            catch (Exception exp)
            {
                //how ever if the exception is because of the memory limitation 
                //properly send the notification saying not enough memory
                if (exp.GetBaseException().GetType().Equals(typeof(IOException)) &&
                    exp.GetBaseException().Message.IndexOf("enough space") >= 0)
                {
                    // GetBaseException unwraps to the innermost exception, so an out-of-space
                    // IOException wrapped by other layers still maps to code -8009.
                    BenchVueException bvExp = new BenchVueException("Not enough memory to accommodate more samples", null, CommonErrorCode.DATALOG_OUT_OF_MEMORY);

                    if (ExceptionNotifier != null)
                    {
                        ParallelTaskExceptionEventArgs args = new ParallelTaskExceptionEventArgs(bvExp);
                        ExceptionNotifier(this, args);
                    }
                }
                else
                {
                    if (ExceptionNotifier != null)
                    {
                        ParallelTaskExceptionEventArgs args = new ParallelTaskExceptionEventArgs(exp);
                        ExceptionNotifier(this, args);
                    }
                }
            }
            finally
            {
                // Set in finally, so the completion event is signalled after success and failure
                // alike.
                _TaskCompletionEvent.Set();
            }

        }
        #endregion
    }


    /// <summary>
    /// The class for the exception event arguments.
    /// </summary>
    public class ParallelTaskExceptionEventArgs : EventArgs
    {
        // private member variables
        private System.Exception _Exception = null;

        // public constructor with paramater
        public ParallelTaskExceptionEventArgs(System.Exception oExp)
        {
            _Exception = oExp;
        }

        // The accessor property to expose the exception
        public System.Exception Exception
        {
            get
            {
                return _Exception;
            }
        }
    }

    /// <summary>
    /// The class for the event arguments sent when a parallel task is notifying a status.
    /// </summary>
    public class ParallelTaskStatusEventArgs : EventArgs
    {
        // private member variables for the status
        private ParallelTaskStatus _Status = ParallelTaskStatus.None;

        // public constructor with paramater
        public ParallelTaskStatusEventArgs(ParallelTaskStatus ostatus)
        {
            _Status = ostatus;
        }

        // The accessor property to expose the status
        public ParallelTaskStatus Status
        {
            get
            {
                return _Status;
            }
        }
    }
}
