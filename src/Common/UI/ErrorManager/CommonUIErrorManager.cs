/*
 * Routes notifications to popups beside registered controls. Controls are found by anchor tag, and
 * each control gets one popup, created on its first notification and reused after that. Each new
 * message replaces the popup's content. Placement can be set before a popup exists; it is applied
 * when the popup is created, and the default is the right side of the control. Every method works
 * under one lock that covers the three maps.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using Keysight.BenchVue.Common.UI.Controls;

namespace Keysight.BenchVue.Common.UI.ErrorManager
{
    /// <summary>
    /// Shows a notification in a popup next to the control registered under the notification's
    /// anchor tag. Controls register themselves by tag (AddErrorAnchor) and leave (RemoveAnchor).
    /// </summary>
    public class CommonUIErrorManager
    {
        /// <summary>
        /// Created once when the class initialises; all callers share it.
        /// </summary>
        private static readonly CommonUIErrorManager _instance = new CommonUIErrorManager();
        private readonly object _lock = new object();
        /// <summary>
        /// One control per tag; registering a tag again replaces its control.
        /// </summary>
        private readonly Dictionary<string, UIElement> _anchors = new Dictionary<string, UIElement>();
        private readonly Dictionary<UIElement, Popup> _popups = new Dictionary<UIElement, Popup>();
        private readonly Dictionary<UIElement, PlacementMode> _placements = new Dictionary<UIElement, PlacementMode>();

        public static CommonUIErrorManager Instance
        {
            get { return _instance; }
        }

        public void AddErrorAnchor(string tag, UIElement element)
        {
            // Empty tags and null controls are ignored rather than stored.
            if (string.IsNullOrEmpty(tag) || element == null)
                return;
            lock (_lock)
            {
                _anchors[tag] = element;
            }
        }

        public void RemoveAnchor(string tag)
        {
            if (string.IsNullOrEmpty(tag))
                return;
            lock (_lock)
            {
                UIElement element;
                if (_anchors.TryGetValue(tag, out element))
                {
                    _anchors.Remove(tag);
                    Popup popup;
                    if (_popups.TryGetValue(element, out popup))
                    {
                        // Closed before it is dropped, so no popup stays on screen without an
                        // entry that could close it later.
                        popup.IsOpen = false;
                        _popups.Remove(element);
                    }
                    _placements.Remove(element);
                }
            }
        }

        public void ChangeErrorAnchorPopupPlacement(UIElement element, PlacementMode placement)
        {
            if (element == null)
                return;
            lock (_lock)
            {
                // Kept even when no popup exists yet, so AddNotification uses it when it creates
                // the popup.
                _placements[element] = placement;
                Popup popup;
                if (_popups.TryGetValue(element, out popup))
                    popup.Placement = placement;
            }
        }

        /// <summary>
        /// Opens the popup of the anchor named by the notification with its message; a notification
        /// whose anchor is not registered is not shown.
        /// </summary>
        public void AddNotification(NotificationMessageModel model)
        {
            // A null model or tag returns at once; an unregistered tag returns inside the lock.
            if (model == null || model.AnchorTag == null)
                return;
            lock (_lock)
            {
                UIElement element;
                if (!_anchors.TryGetValue(model.AnchorTag, out element))
                    return;
                Popup popup;
                if (!_popups.TryGetValue(element, out popup))
                {
                    PlacementMode placement;
                    // StaysOpen false closes the popup on a click outside it; AllowsTransparency
                    // lets transparent parts of the content show what lies beneath.
                    popup = new Popup
                    {
                        PlacementTarget = element,
                        Placement = _placements.TryGetValue(element, out placement) ? placement : PlacementMode.Right,
                        StaysOpen = false,
                        AllowsTransparency = true
                    };
                    _popups[element] = popup;
                }
                // A new container replaces the child each time, so only the latest message shows.
                popup.Child = new PoppableContainer
                {
                    Content = new NotificationMessage { Severity = model.Severity, Message = model.Message, DateTime = model.DateTime }
                };
                popup.IsOpen = true;
            }
        }

        /// <summary>
        /// Nudges every open popup so it re-aligns to its anchor after the layout moved.
        /// </summary>
        public void RealignPopups()
        {
            lock (_lock)
            {
                foreach (var popup in _popups.Values)
                {
                    // Changing the offset and restoring it leaves the position unchanged, but it
                    // makes the popup compute its placement again against the anchor's current
                    // location.
                    popup.HorizontalOffset += 1;
                    popup.HorizontalOffset -= 1;
                }
            }
        }
    }
}
