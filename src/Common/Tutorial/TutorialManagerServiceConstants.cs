namespace Keysight.BenchVue.Common.Tutorial
{
  //*******************************************************************************
  //  Public Types
  //*******************************************************************************
  /// <summary>
  /// Constants that are used for Communication Fabric.
  /// </summary>
  public class TutorialManagerServiceConstants
  {
    /// <summary>
    /// Service name corresponding to the TutorialManager Drag Listener.
    /// </summary>
    public const string TutorialManagerDragStartedEvent = "TutorialManagerDragStartedEvent";

    /// <summary>
    /// Service name corresponding to the TutorialManager Drag Listener.
    /// </summary>
    public const string TutorialManagerDragStoppedEvent = "TutorialManagerDragStoppedEvent";
  }
}
