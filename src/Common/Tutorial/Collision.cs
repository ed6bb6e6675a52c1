using System.Windows;

namespace Keysight.BenchVue.Common.Tutorial
{
  /// Class to hold information about two bubbles that overlap each other.
  public class Collision
  {
    /// <summary>
    /// Intersection of the two bubbles' rectangles. It is empty or zero-sized when they do not
    /// overlap.
    /// </summary>
    public Rect Overlap;
  }
}
