/*
 * Runs an action at most a fixed number of times per timer interval. Enqueue only raises a pending
 * count, capped at maxQueueLength. Each timer tick resets the per-interval count and drains
 * pending runs up to the quota, so work happens only on ticks. With quota 1 and cap 2, five
 * Enqueue calls leave 2 pending, which run on the next two ticks.
 */
using System;
using System.Threading;
using System.Timers;

namespace Keysight.BenchVue.Common.ThreadingLib
{
  public class SimpleExecutionThrottler : IDisposable
  {
    private readonly int _executionsPerInterval;
    /// <summary>
    /// Requests past this cap are dropped rather than queued.
    /// </summary>
    private readonly int _maxQueueLength;
    private readonly System.Timers.Timer _timer;

    private Action _action;
    private int _counter;
    private bool _disposed;
    private int _executionsSinceIntervalStart;
    private bool _processingQueue;
    private readonly object _processingQueueLock = new object();

    // Constructor
    public SimpleExecutionThrottler(Action action, TimeSpan interval, int executionsPerInterval, int maxQueueLength = 2)
    {
      _maxQueueLength = maxQueueLength;
      _action = action;
      _executionsPerInterval = executionsPerInterval;
      // Interval is converted to milliseconds; AutoReset makes Elapsed fire on every interval
      // until disposed.
      _timer = new System.Timers.Timer(interval.TotalMilliseconds);
      _timer.AutoReset = true;
      _timer.Start();
      _timer.Elapsed += OnIntervalEnd;
    }
    ~SimpleExecutionThrottler( )
    {
      Dispose( false );
    }
    public void Dispose( )
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    public void Enqueue()
    {
      if (_counter < _maxQueueLength)
      {
        Interlocked.Increment(ref _counter);
      }
    }

    /// <summary>
    /// Later runs use the new action.
    /// </summary>
    public void SetAction(Action action)
    {
      _action = action;
    }

    protected virtual void Dispose( bool disposing )
    {
      // Repeat calls do nothing; the finalizer path (disposing false) only sets the flag.
      if ( _disposed )
        return;
      // Free any managed resources.
      if ( disposing )
      {
        _timer.Dispose( );
      }
      // Set flag indicating resources have been released.
      _disposed = true;
	  }
    
    private void OnIntervalEnd( object sender, ElapsedEventArgs e )
    {
      _executionsSinceIntervalStart = 0;
      TryProcessQueue( );
    }

    private void ProcessQueue()
    {
      // Each pass runs the action once if anything is pending. With quota 3 and 2 pending, it runs
      // twice and leaves when the count hits 0.
      while (_executionsSinceIntervalStart < _executionsPerInterval)
      {
        if (_counter > 0)
        {
          Interlocked.Increment(ref _executionsSinceIntervalStart);
          _action();
          Interlocked.Decrement(ref _counter);
        }
        if (_executionsSinceIntervalStart >= _executionsPerInterval || _counter == 0)
        {
          break;
        }
      }
    }

    //When enqueues while dequeuing, it's possible for two ProcessQueue to be running, so we lock to prevent that and add a check to abort.
    //This avoids having a nested queue in the queue object.
    private void TryProcessQueue()
    {
      // A tick that finds a drain already running returns at once, leaving its pending work for
      // the next tick.
      if (_processingQueue)
      {
        return;
      }
      lock (_processingQueueLock)
      {
        if (_processingQueue)
        {
          return;
        }
        _processingQueue = true;
        try
        {
          ProcessQueue();
        }
        finally
        {
          // Cleared in finally so an exception from the action doesn't block every later drain.
          _processingQueue = false;
        }
      }
    }
  }
}
