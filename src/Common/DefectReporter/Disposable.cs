using System;

namespace Keysight.BenchVue.Common.DefectReporter
{
    /// <summary>
    /// Base of the report's parts: Dispose frees managed resources once, through
    /// DisposeManagedResources.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        protected bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            DisposeManagedResources();
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeManagedResources()
        {
        }
    }
}
