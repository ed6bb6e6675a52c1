/*
 * Relays drag start and stop notifications from the communication fabric into ordinary .NET
 * events. The one shared instance connects and subscribes to the two drag topics when it is built.
 * Each incoming message raises OutsideDragStarted or OutsideDragStopped through
 * Utility.BeginInvokeSafe. TutorialDragEventHelper publishes these topics. TutorialManager listens
 * to both events and calls Dispose here to remove the subscriptions.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;

namespace Keysight.BenchVue.Common.Tutorial
{
  /// <summary>
  /// Has Dispose but doesn't implement IDisposable, so cleanup happens only through explicit calls.
  /// </summary>
  public class TutorialManagerDragListener
  {
    private ICommunicationManager _CommManager;
    private static object syncRoot = new object();
    private static volatile TutorialManagerDragListener instance;

    /// <summary>
    /// Keeps repeated Init calls from connecting and subscribing a second time.
    /// </summary>
    private bool _IsInitialized = false;

    /// <summary>
    /// Singleton instance of this class.
    /// </summary>
    public static TutorialManagerDragListener Instance
    {
      get
      {
        if (instance == null)
        {
          // The second null check under the lock keeps racing first callers from building two
          // listeners.
          lock (syncRoot)
          {
            if (instance == null)
              instance = new TutorialManagerDragListener();
          }
        }

        return instance;
      }
    }

    public event EventHandler OutsideDragStopped;

    private void RaiseOutsideDragStopped()
    {
      // Handlers are checked when the posted delegate runs, and they receive null event args.
      Utility.BeginInvokeSafe((Action)(() =>
      {
        if (OutsideDragStopped != null)
          OutsideDragStopped(this, null);
      }));
    }

    public event EventHandler OutsideDragStarted;
    private void RaiseOutsideDragStarted()
    {
      Utility.BeginInvokeSafe((Action)(() =>
      {
        if (OutsideDragStarted != null)
          OutsideDragStarted(this, null);
      }));
    }

    private TutorialManagerDragListener()
    {
      // Because construction calls Init, Instance is already subscribed; later Init calls do
      // nothing.
      Init();
    }

    /// <summary>
    /// Release CF resources.
    /// </summary>
    public void Dispose()
    {
      // _IsInitialized stays true, so calling Init after this won't subscribe again.
      UnsubscribeFromEvents();
    }

    /// <summary>
    /// Initialize _CommManager.
    /// </summary>
    public void Init()
    {
      if (!_IsInitialized)
      {
        _IsInitialized = true;

        RemoteConnection.Establish();
        _CommManager = CommunicationManager.Instance;

        SubscribeToEvents();
      }
    }

    //-----------------------------------------------------------------
    // Private methods
    //-----------------------------------------------------------------

    /// <summary>
    /// Subscribe to Drag Events.
    /// </summary>
    private void SubscribeToEvents()
    {
      // Both topic names come from TutorialManagerServiceConstants and must match what the
      // publishers send.
      _CommManager.AddSubscriber(TutorialManagerServiceConstants.TutorialManagerDragStartedEvent, DragStartedHandler);
      _CommManager.AddSubscriber(TutorialManagerServiceConstants.TutorialManagerDragStoppedEvent, DragStoppedHandler);
    }

    /// <summary>
    /// Unsubscribe from Drag Events.
    /// </summary>
    private void UnsubscribeFromEvents()
    {
      // Removes the same handler methods that SubscribeToEvents added.
      _CommManager.RemoveSubscriber(TutorialManagerServiceConstants.TutorialManagerDragStartedEvent, DragStartedHandler);
      _CommManager.RemoveSubscriber(TutorialManagerServiceConstants.TutorialManagerDragStoppedEvent, DragStoppedHandler);
    }

    /// <summary>
    /// This method handles the drag started event and raises OutsideDragStarted.
    /// </summary>
    /// <param name="parms"></param>
    private void DragStartedHandler(string topic, ArgMap parms)
    {
      // Topic and payload are ignored; only the arrival of the message matters.
      RaiseOutsideDragStarted();
    }

    /// <summary>
    /// This method handles the drag stopped event and raises OutsideDragStopped.
    /// </summary>
    /// <param name="parms"></param>
    private void DragStoppedHandler(string topic, ArgMap parms)
    {
      RaiseOutsideDragStopped();
    }
  }
}
