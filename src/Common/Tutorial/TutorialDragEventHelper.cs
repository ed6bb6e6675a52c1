using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Tutorial
{
  /// <summary>
  /// Tutorial Drag Event Publisher.
  /// TutorialManagerDragListener will handle subscription to this event.
  /// </summary>
  public static class TutorialDragEventHelper
  {
    /// <summary>
    /// Created on the first publish and shared by both drag events.
    /// </summary>
    private static ICommunicationManager _CommManager;

    /// <summary>
    /// This method publishes DragStarted event.
    /// TutorialManagerDragListener will subscribe to this event.
    /// </summary>
    public static void PublishDragStarted()
    {
      InitComms( );
      // The event carries an empty ArgMap, and the listener acts on the topic alone.
      _CommManager.Publish(TutorialManagerServiceConstants.TutorialManagerDragStartedEvent, new ArgMap());
    }

    /// <summary>
    /// This method publishes DragStopped event.
    /// TutorialManagerDragListener will subscribe to this event.
    /// </summary>
    public static void PublishDragStopped()
    {
      InitComms( );
      _CommManager.Publish(TutorialManagerServiceConstants.TutorialManagerDragStoppedEvent, new ArgMap());
    }

    //------------------------------------------------------------------------------------------
    /// <summary>
    /// Initialize utility methods to work with PublishEventServices.
    /// </summary>
    private static void InitComms()
    {
      if (_CommManager == null)
      {
        // The connection is established only on the first publish, before the manager instance is
        // taken.
        RemoteConnection.Establish();
        _CommManager = CommunicationManager.Instance;
      }
    }
  }
}
