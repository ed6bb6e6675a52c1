/*
 * Attached ICommand properties that run a command when the mouse enters, leaves or moves over a
 * UIElement. Each property's change callback subscribes one shared static handler to the matching
 * event. That handler reads the current command from the sender when the event fires. Enter and
 * leave pass the element as the command parameter, while move passes the MouseEventArgs.
 */
using System.Windows;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public static class MouseBehaviors
    {
        #region MouseEnter

        /// <summary>
        /// Command run on MouseEnter; the null default means nothing runs.
        /// </summary>
        public static readonly DependencyProperty MouseEnterProperty = DependencyProperty.RegisterAttached(
            "MouseEnter",
            typeof(ICommand),
            typeof(MouseBehaviors),
            new PropertyMetadata(null, new PropertyChangedCallback(MouseEnterChanged)));

        public static ICommand GetMouseEnter(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MouseEnterProperty);
        }

        public static void SetMouseEnter(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MouseEnterProperty, value);
        }

        /// <summary>
        /// The handler is attached once, however often the value changes. The command itself is
        /// read when the event fires, so the latest value set is the one executed.
        /// </summary>
        private static void MouseEnterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = obj as UIElement;
            if (uiElement != null)
            {
                // Removing a handler that was never added does nothing, so the first change simply
                // adds it.
                uiElement.MouseEnter -= new MouseEventHandler(uiElement_MouseEnter);
                uiElement.MouseEnter += new MouseEventHandler(uiElement_MouseEnter);
            }
        }

        private static void uiElement_MouseEnter(object sender, MouseEventArgs e)
        {
            var uiElement = sender as UIElement;
            if (uiElement != null)
            {
                var command = GetMouseEnter(uiElement);
                // After the property is cleared to null the handler stays subscribed but does
                // nothing.
                if (command != null)
                {
                    // CanExecute is not consulted; the element itself is the parameter.
                    command.Execute(uiElement);
                }
            }
        }

        #endregion

        #region MouseLeave

        /// <summary>
        /// Command run on MouseLeave, wired the same way as MouseEnter.
        /// </summary>
        public static readonly DependencyProperty MouseLeaveProperty = DependencyProperty.RegisterAttached(
            "MouseLeave",
            typeof(ICommand),
            typeof(MouseBehaviors),
            new PropertyMetadata(null, new PropertyChangedCallback(MouseLeaveChanged)));

        public static ICommand GetMouseLeave(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MouseLeaveProperty);
        }

        public static void SetMouseLeave(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MouseLeaveProperty, value);
        }

        private static void MouseLeaveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = obj as UIElement;
            if (uiElement != null)
            {
                // Remove-then-add keeps repeated sets from stacking handlers.
                uiElement.MouseLeave -= new MouseEventHandler(uiElement_MouseLeave);
                uiElement.MouseLeave += new MouseEventHandler(uiElement_MouseLeave);
            }
        }

        private static void uiElement_MouseLeave(object sender, MouseEventArgs e)
        {
            var uiElement = sender as UIElement;
            if (uiElement != null)
            {
                var command = GetMouseLeave(uiElement);
                if (command != null)
                {
                    // Passes the element, as the enter handler does, so a command bound to both
                    // gets the same parameter type.
                    command.Execute(uiElement);
                }
            }
        }

        #endregion

        #region MouseMove

        /// <summary>
        /// Command run on each MouseMove over the element.
        /// </summary>
        public static readonly DependencyProperty MouseMoveProperty = DependencyProperty.RegisterAttached(
            "MouseMove",
            typeof(ICommand),
            typeof(MouseBehaviors),
            new PropertyMetadata(null, new PropertyChangedCallback(MouseMoveChanged)));

        public static ICommand GetMouseMove(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(MouseMoveProperty);
        }

        public static void SetMouseMove(DependencyObject obj, ICommand value)
        {
            obj.SetValue(MouseMoveProperty, value);
        }

        private static void MouseMoveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = obj as UIElement;
            if (uiElement != null)
            {
                // Same remove-then-add pattern, so the handler is subscribed once per element.
                uiElement.MouseMove -= new MouseEventHandler(uiElement_MouseMove);
                uiElement.MouseMove += new MouseEventHandler(uiElement_MouseMove);
            }
        }

        private static void uiElement_MouseMove(object sender, MouseEventArgs e)
        {
            var uiElement = sender as UIElement;
            if (uiElement != null)
            {
                var command = GetMouseMove(uiElement);
                if (command != null)
                {
                    // Unlike the other two, the parameter is the MouseEventArgs, so the command
                    // can read the pointer position itself.
                    command.Execute(e);
                }
            }
        }

        #endregion
    }
}
