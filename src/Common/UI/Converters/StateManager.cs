/*
 * Attached string property that drives visual states: setting it on a FrameworkElement moves that
 * element to the named state, with transitions.
 */
using System;
using System.Windows;

namespace Keysight.BenchVue.Common.UI.Converters
{
    public class StateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStatePropertyProperty =
            DependencyProperty.RegisterAttached(
                "VisualStateProperty",
                typeof(string),
                typeof(StateManager),
                new PropertyMetadata((DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) =>
                {
                    // Other dependency objects are ignored, because GoToState takes a
                    // FrameworkElement.
                    FrameworkElement element = dependencyObject as FrameworkElement;

                    if (element == null)
                        return;

                    // The callback runs only when the value changes, so setting the same state
                    // name twice does not repeat the transition. Errors from the state change are
                    // swallowed.
                    try
                    {
                        VisualStateManager.GoToState(element, (string)args.NewValue, true);
                    }
                    catch (Exception)
                    {
                    }
                }));

        public static string GetVisualStateProperty(DependencyObject obj)
        {
            return (string)obj.GetValue(VisualStatePropertyProperty);
        }

        public static void SetVisualStateProperty(DependencyObject obj, string value)
        {
            obj.SetValue(VisualStatePropertyProperty, value);
        }
    }
}
