using System;
using System.Threading;
using System.Windows;

namespace Keysight.BenchVue.Common.TypeSystem.ThreadingLib
{
    /// <summary>
    /// Runs an action on its own background thread at most once per period: TriggerAction asks for a
    /// run, and triggers arriving within one period fold into a single run. With runContinuously the
    /// action also runs every period without a trigger. ExecuteOnMainThread runs it on the
    /// application's dispatcher.
    /// </summary>
    public class PeriodicEventThread
    {
        private readonly int _periodMs;
        private readonly bool _runContinuously;
        private readonly AutoResetEvent _trigger = new AutoResetEvent(false);
        private readonly Thread _thread;
        private Action _action;

        public PeriodicEventThread(int periodMs, string name, bool runContinuously)
        {
            _periodMs = periodMs;
            _runContinuously = runContinuously;
            _thread = new Thread(Run) { Name = name, IsBackground = true };
            _thread.Start();
        }

        public bool ExecuteOnMainThread { get; set; }

        public void SetAction(Action action)
        {
            _action = action;
        }

        public void TriggerAction()
        {
            _trigger.Set();
        }

        private void Run()
        {
            while (true)
            {
                if (!_runContinuously)
                    _trigger.WaitOne();
                var action = _action;
                if (action != null)
                {
                    var app = Application.Current;
                    if (ExecuteOnMainThread && app != null)
                        app.Dispatcher.Invoke(action);
                    else
                        action();
                }
                Thread.Sleep(_periodMs);
            }
        }
    }
}
