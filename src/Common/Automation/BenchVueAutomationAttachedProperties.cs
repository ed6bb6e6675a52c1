using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

using Keysight.BenchVue.Common.UI.Controls;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.TypeSystem.Utilities;

using windowInterop = System.Windows.Interop.WindowInteropHelper;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Attached properties that mark a control for automation. AutomationPayload adds an "Add to
    /// sequence" menu entry, and AutomationDesignMode shows an overlay that can be double-clicked
    /// or dragged to add the payload as a sequence step.
    /// </summary>
    public class BenchVueAutomationAttachedProperties
    {
        #region Dependency Properties

        /// <summary>
        /// Changing the payload shows or removes the design-mode overlay and reconfigures the
        /// context menu.
        /// </summary>
        public static readonly DependencyProperty AutomationPayloadProperty
            = DependencyProperty.RegisterAttached("AutomationPayload",
            typeof(BenchVueAutomationProperty), typeof(BenchVueAutomationAttachedProperties),
                new FrameworkPropertyMetadata(null, BenchVueAutomationAttachedProperties.AutomationPayloadChanged));

        public static readonly DependencyProperty HideAdornerProperty
            = DependencyProperty.RegisterAttached("HideAdorner",
            typeof(bool), typeof(BenchVueAutomationAttachedProperties),
                new FrameworkPropertyMetadata(false, BenchVueAutomationAttachedProperties.HideAdornerChanged));

        public static readonly DependencyProperty HideDragGripperProperty
            = DependencyProperty.RegisterAttached("HideDragGripper",
            typeof(bool), typeof(BenchVueAutomationAttachedProperties),
                new FrameworkPropertyMetadata(false, BenchVueAutomationAttachedProperties.HideDragGripperChanged));

        /// <summary>
        /// With the default Right placement, the overlay is 15 units wider than the element
        /// whenever the gripper is shown.
        /// </summary>
        public static readonly DependencyProperty GripperPlacementProperty
            = DependencyProperty.RegisterAttached("GripperPlacement",
            typeof(PlacementMode), typeof(BenchVueAutomationAttachedProperties),
                new FrameworkPropertyMetadata(PlacementMode.Right, BenchVueAutomationAttachedProperties.GripperPlacementChanged));

        /// <summary>
        /// The default StartImmediately value is passed to the drag gesture test in
        /// PreviewMouseMove.
        /// </summary>
        public static readonly DependencyProperty DragBehaviorProperty
            = DependencyProperty.RegisterAttached("DragBehavior",
            typeof(BenchVueAutomationDragBehavior), typeof(BenchVueAutomationAttachedProperties),
                new FrameworkPropertyMetadata(BenchVueAutomationDragBehavior.StartImmediately, BenchVueAutomationAttachedProperties.DragBehaviorChanged));

        public static readonly DependencyProperty RightClickAlwaysEnabledProperty
            = DependencyProperty.RegisterAttached("RightClickAlwaysEnabled",
            typeof(bool), typeof(BenchVueAutomationAttachedProperties),
                new FrameworkPropertyMetadata(false, BenchVueAutomationAttachedProperties.RightClickAlwaysEnabledChanged));

        /// <summary>
        /// Toggling this has no effect on an element that has no payload yet.
        /// </summary>
        public static readonly DependencyProperty AutomationDesignModeProperty
            = DependencyProperty.RegisterAttached("AutomationDesignMode",
            typeof(bool), typeof(BenchVueAutomationAttachedProperties),
                new FrameworkPropertyMetadata(false, BenchVueAutomationAttachedProperties.AutomationDesignModeChanged));

        #endregion Dependency Properties

        #region }}} Methods {{{

        #region Property Container Test For Changed

        public static BenchVueAutomationProperty GetAutomationPayload(UIElement element)
        {
            return (BenchVueAutomationProperty)element.GetValue(AutomationPayloadProperty);
        }

        public static void SetAutomationPayload(UIElement element, BenchVueAutomationProperty value)
        {
            element.SetValue(AutomationPayloadProperty, value);
        }

        public static void AutomationPayloadChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Expects a FrameworkElement. For any other object the cast gives null, and the calls
            // below throw NullReferenceException.
            FrameworkElement element = obj as FrameworkElement;

            if (args.NewValue != null)
            {
                if (GetAutomationDesignMode(element))
                {
                    ShowDesignModeAdorner(element);
                }
            }
            else 
            {
                if (args.NewValue == null)
                {
                    CleanRemove(element);
                }
            }

            // This runs on every payload change, so the menu entry's parameter always follows the
            // current payload.
            ConfigureContextMenu(element);
        }

        public static void SetHideAdorner(UIElement element, bool value)
        {
            element.SetValue(HideAdornerProperty, value);
        }

        public static bool GetHideAdorner(UIElement element)
        {
            return (bool)element.GetValue(HideAdornerProperty);
        }

        public static void HideAdornerChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static void SetHideDragGripper(UIElement element, bool value)
        {
            element.SetValue(HideDragGripperProperty, value);
        }

        public static bool GetHideDragGripper(UIElement element)
        {
            return true;
        }

        public static void HideDragGripperChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static void SetGripperPlacement(UIElement element, PlacementMode value)
        {
            element.SetValue(GripperPlacementProperty, value);
        }

        public static PlacementMode GetGripperPlacement(UIElement element)
        {
            return (PlacementMode)element.GetValue(GripperPlacementProperty);
        }

        public static void GripperPlacementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static void SetDragBehavior(UIElement element, BenchVueAutomationDragBehavior value)
        {
            element.SetValue(DragBehaviorProperty, value);
        }

        public static BenchVueAutomationDragBehavior GetDragBehavior(UIElement element)
        {
            return (BenchVueAutomationDragBehavior)element.GetValue(DragBehaviorProperty);
        }

        public static void DragBehaviorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static void SetRightClickAlwaysEnabled(UIElement element, bool value)
        {
            element.SetValue(RightClickAlwaysEnabledProperty, value);
        }

        public static bool GetRightClickAlwaysEnabled(UIElement element)
        {
            return (bool)element.GetValue(RightClickAlwaysEnabledProperty);
        }

        public static void RightClickAlwaysEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static void SetAutomationDesignMode(UIElement element, bool value)
        {
            element.SetValue(AutomationDesignModeProperty, value);
        }

        public static bool GetAutomationDesignMode(UIElement element)
        {
            return (bool)element.GetValue(AutomationDesignModeProperty);
        }

        public static void AutomationDesignModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            UIElement e = obj as UIElement;

            FrameworkElement element = obj as FrameworkElement;

            // Design mode alone adds nothing. An overlay needs a payload as well.
            if (GetAutomationPayload(e) == null)
            {
                return;
            }

            if ((bool)args.NewValue)
            {
                ShowDesignModeAdorner(element);
            }
            else
            {
                CleanRemove(element);
            }

            // This relies on the context menu that ConfigureContextMenu created when the payload
            // was set.
            UpdateContextMenu(element, (bool)args.NewValue);
        }

        private static void UpdateContextMenu(FrameworkElement element, bool isInDesignMode)
        {
            foreach (object item in element.ContextMenu.Items)
            {
                Separator sep = item as Separator;
                if (sep != null)
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Configure the context menu for the automated object.  Adds the automation
        /// particulars to the "Add To Sequence" context menu item so it can be automatically
        /// added when selected.
        /// </summary>
        /// <param name="element"></param>
        public static void ConfigureContextMenu(FrameworkElement element)
        {

            MenuItem addMenuItem = new MenuItem();

            // The header path resolves against the menu item's DataContext. That is set to the
            // payload below, so the header text comes from the payload.
            System.Windows.Data.Binding nameBind = new System.Windows.Data.Binding("AddToSequenceHeaderString");
            addMenuItem.SetBinding(MenuItem.HeaderProperty, nameBind);

            // Setup the command to handle the Add to Sequence click.
            addMenuItem.Command = new RelayCommand(param => { HandleAddItemClicked(param); });

            // Set the payload as the command parameter for the RelayCommand
            addMenuItem.CommandParameter = GetAutomationPayload(element);
            addMenuItem.DataContext = GetAutomationPayload(element);

            // Check to see if this element already has a context menu & is already
            // setup for automation.
            if (element.ContextMenu != null)
            {
                ContextMenu cMenu = element.ContextMenu;

                // Keep track of the menu items that we will need to remove because
                // they are no longer needed.
                List<MenuItem> removeItems = new List<MenuItem>();

                // Loop through the menu items to check if this particular
                // automation property is already present, and if it is, set the
                // command to the current command.
                foreach (object item in element.ContextMenu.Items)
                {
                    // Ignore any Separators in the context menu
                    if (item is Separator)
                    {
                        continue;
                    }

                    BenchVueAutomationProperty propertyOnDisplay = GetAutomationPayload(element);
                    // Items other than Separator are expected to be MenuItems. Any other item type
                    // makes this cast null and the property read throw.
                    BenchVueAutomationProperty menuProperty = (item as MenuItem).CommandParameter as BenchVueAutomationProperty;

                    if (menuProperty != null)
                    {
                        // If we're here then we already have an "Add to sequence" context
                        // menu item.  Refresh it if it is for the same property, otherwise mark it for removal.
                        if (menuProperty.Equals(propertyOnDisplay))
                        {
                            (item as MenuItem).Command = new RelayCommand(param => { HandleAddItemClicked(param); });
                            (item as MenuItem).CommandParameter = GetAutomationPayload(element);
                            // An entry for the same payload already exists, so only its command
                            // and parameter are refreshed. The new item is discarded, and no
                            // separator or second entry is added.
                            return;
                        }
                        else
                        {
                            removeItems.Add(item as MenuItem);
                        }
                    }
                }

                // To avoid "item not found" exceptions, do the removal after we've done
                // the scan and remove all of the items that we actually found
                foreach (MenuItem removeMe in removeItems)
                {
                    cMenu.Items.Remove(removeMe);
                }

                // Since there is a context menu already present we need to format this to be
                // a little more obvious that there is a new item - adding a separator line
                cMenu.Items.Add(new Separator());
            }
            else
            {
                // If no context menu exists, create one and attach it
                ContextMenu cMenu = new ContextMenu();
                // A new menu gets no separator, so the entry becomes its only item.
                element.ContextMenu = cMenu;
            }

            // Add the new menu item into the current (or new) context menu.
            element.ContextMenu.Items.Add(addMenuItem);
        }

        private static void HandleAddItemClicked(object parameter)
        {
            AddToSequence(parameter as BenchVueAutomationProperty);
        }

        /// <summary>
        /// The step is added on a BackgroundWorker so the proxy call stays off the UI thread. An
        /// exception from the proxy is caught inside DoWork and gives no feedback.
        /// </summary>
        private static void AddToSequence(BenchVueAutomationProperty property)
        {
            System.ComponentModel.BackgroundWorker worker =
                new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (sender, args) =>
            {
                try
                {
                    // A new proxy is created for each step and disposed even when AddSequenceStep
                    // throws.
                    using (SequenceDesignerProxyLite proxy = new SequenceDesignerProxyLite())
                    {
                        proxy.AddSequenceStep(property);
                    }
                }
                catch (Exception)
                {
                }
            };
            worker.RunWorkerAsync();
        }

        #endregion Property Container Test For Changed

        /// <summary>
        /// Show the "Design Mode" adorner on a given UIElement.
        /// </summary>
        /// <param name="dimensions"></param>
        public static void ShowDesignModeAdorner(FrameworkElement dimensions)
        {
            // General approach:
            //
            // Add the design-mode adorner if the UI element that we're
            // referencing has non-zero dimensions.  If they are not non-zero, we add
            // some event listeners so we can detect when the lay out process is complete
            // and do a proper redraw of the adorner.  WPF will set the dimensions as
            // part of the layout pass.

            CleanRemove(dimensions);

            // CleanRemove above has already unsubscribed all of the handlers added below, so
            // repeated calls never stack subscriptions.
            UIElement automatedElement = (UIElement)dimensions;

            // If there is no size yet, we need to watch for events.
            if ((dimensions.ActualHeight <= 0) || (dimensions.ActualWidth <= 0) || !(dimensions.IsVisible))
            {
                // Size, visibility, load, enablement and initialization can arrive in any order.
                // Whichever handler first sees a non-zero size rebuilds from scratch, and its
                // CleanRemove drops the rest of these subscriptions.
                dimensions.SizeChanged += dimensions_SizeChanged;
                automatedElement.IsVisibleChanged += automatedElement_IsVisibleChanged;
                dimensions.Loaded += dimensions_Loaded;
                dimensions.IsEnabledChanged += element_IsEnabledChanged;
                dimensions.Initialized += dimensions_Initialized;
            }
            else
            {
                // A sized but disabled element gets no overlay. Only IsEnabledChanged is watched,
                // and it adds the overlay once the element is enabled while design mode is still
                // on.
                if (dimensions.IsEnabled)
                {
                    AddAdorner(automatedElement);
                }
                else
                {
                    dimensions.IsEnabledChanged += element_IsEnabledChanged;
                }
            }
        }

        #region Event Handlers

        private static void dimensions_Initialized(object sender, EventArgs e)
        {
            DelayLoad(sender);
        }

        private static void dimensions_Loaded(object sender, RoutedEventArgs e)
        {
            DelayLoad(sender);
        }

        /// <summary>
        /// Initialized fires before layout, so the size is usually zero here and this returns with
        /// the listeners left in place. Unlike the size handler, this does not test IsVisible;
        /// AddAdorner skips the overlay for an invisible element but still attaches the listeners.
        /// </summary>
        private static void DelayLoad(object sender)
        {
            FrameworkElement fe = sender as FrameworkElement;

            // If there is no width/height, then the visual tree item is not
            // rendered yet.
            if ((fe.ActualHeight <= 0) || (fe.ActualWidth <= 0))
            {
                return;
            }

            // This also removes the Loaded and Initialized subscriptions, so neither handler runs
            // the rebuild again.
            CleanRemove(fe);

            if (fe.IsEnabled)
            {
                AddAdorner(sender as UIElement);
            }
            else
            {
                // Only IsEnabledChanged is resubscribed, because CleanRemove just dropped every
                // other listener.
                fe.IsEnabledChanged += element_IsEnabledChanged;
            }
        }

        private static void dimensions_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            if ((fe.ActualHeight <= 0) || (fe.ActualWidth <= 0))
            {
                return;
            }

            CleanRemove(fe);

            if (fe.IsEnabled)
            {
                AddAdorner(sender as UIElement);
            }
            else
            {
                // Reattaching the size, visibility and enable listeners lets a later enable
                // rebuild the overlay.
                AddListeners(fe);
            }
        }

        private static void element_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            // Enabling adds the overlay only while design mode is on. Disabling always removes it
            // but keeps the listeners, so re-enabling can restore it.
            if ((bool)e.NewValue)
            {
                // Add the drag adorner
                if (GetAutomationDesignMode(fe))
                {
                    CleanRemove(fe);
                    AddAdorner(sender as UIElement);
                }
            }
            else
            {
                CleanRemove(fe);
                AddListeners(fe);
            }
        }

        private static void HandleAdornerDoubleClick(BenchVueAutomationProperty context)
        {
            AddToSequence(context);
        }

        /// <summary>
        /// An invisible element gets no overlay, but the listeners are still attached at the end,
        /// so becoming visible later triggers a rebuild. Every caller runs CleanRemove first.
        /// </summary>
        private static void AddAdorner(UIElement automatedElement)
        {
            FrameworkElement originalElement = automatedElement as FrameworkElement;

            if (originalElement.IsVisible)
            {
                AdornerContentPresenter adorner = new AdornerContentPresenter(automatedElement);

                BenchVueAutomationWrapperThumbAdorner so = new BenchVueAutomationWrapperThumbAdorner();

                // The overlay takes the element's current actual size. A later SizeChanged
                // rebuilds it at the new size.
                so.Height = originalElement.ActualHeight;
                so.Width = originalElement.ActualWidth;
                so.HideGripper = GetHideDragGripper(automatedElement);
                so.DoubleClickCommand = new RelayCommand(param => { HandleAdornerDoubleClick(GetAutomationPayload(automatedElement)); });

                if (!so.HideGripper)
                {
                    PlacementMode gripperPlacement = GetGripperPlacement(automatedElement);

                    Thickness margin = BenchVueAutomationWrapperThumbAdorner.GetAutomationMargin(automatedElement);
                    
                    so.Placement = gripperPlacement;
                    // The gripper takes 15 units. Right and Bottom only enlarge the overlay. Left
                    // enlarges it and shifts it left by writing a negative margin, so a 100 x 40
                    // element gets a 115 x 40 overlay with margin.Left -15. Top shifts it up 15
                    // without changing Height. The margin is assigned, not subtracted, so
                    // rebuilding the overlay keeps it at -15.
                    switch (gripperPlacement)
                    {
                        case PlacementMode.Top:
                            margin.Top = 0 - 15;
                            BenchVueAutomationWrapperThumbAdorner.SetAutomationMargin(automatedElement, margin);
                            break;
                        case PlacementMode.Bottom:
                            so.Height += 15;
                            break;
                        case PlacementMode.Left:
                            so.Width += 15;
                            margin.Left = 0 - 15;
                            BenchVueAutomationWrapperThumbAdorner.SetAutomationMargin(automatedElement, margin);
                            break;
                        case PlacementMode.Right:
                            so.Width += 15;
                            break;
                        default:
                            break;
                    }
                }

                so.HideAdornerVisuals = GetHideAdorner(automatedElement);
                so.DragStarted += thumb_DragStarted;

                // The margin is read back from the element after the switch, so the overlay
                // receives the -15 values just written above.
                Thickness temp = (Thickness)automatedElement.GetValue(BenchVueAutomationWrapperThumbAdorner.AutomationMarginProperty);

                // Cause the adorner/wrapper properties to sync up...
                so.SetValue(BenchVueAutomationWrapperThumbAdorner.AutomationMarginProperty, temp);

                adorner.Content = so;
                // The back-reference lets thumb_DragStarted find the owning element by matching
                // ParentPresenter against the manager's entries.
                so.ParentPresenter = adorner;

                // Overlays are keyed by the automated element, and CleanRemove removes them by the
                // same key.
                BenchVueAutomationAdornerManager.Instance.AddAdorner(automatedElement, adorner);
            }

            AddListeners(originalElement);
        }

        private static void thumb_DragStarted(object sender, EventArgs e)
        {
            BenchVueAutomationWrapperThumbAdorner thumb = sender as BenchVueAutomationWrapperThumbAdorner;

            // This is a reverse lookup by linear scan over the open overlays. If no entry holds
            // this thumb's presenter, no drag starts.
            List<UIElement> uiElements =
                BenchVueAutomationAdornerManager.Instance.OpenAdorners.Keys.Where(key =>
                    {
                        return BenchVueAutomationAdornerManager.Instance.OpenAdorners[key] == thumb.ParentPresenter;
                    }).ToList();

            if(uiElements.Count > 0)
            {
                StartDrag(uiElements[0]);
            }
        }

        private static void automatedElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement automatedElement = (FrameworkElement)sender;

            CleanRemove(automatedElement);

            // The overlay is shown only when the element is both visible and enabled. Otherwise
            // the listeners wait for the next change.
            if (automatedElement.IsVisible && automatedElement.IsEnabled)
            {
                AddAdorner(automatedElement);
            }
            else
            {
                AddListeners(automatedElement);
            }
        }
        #endregion Event Handlers

        /// <summary>
        /// Add back or add all of the listeners
        /// </summary>
        /// <param name="element"></param>
        private static void AddListeners(FrameworkElement element)
        {
            // The preview mouse handlers are attached only under this condition. CleanRemove
            // detaches them under the same condition, so every attach has a matching detach.
            if (GetHideDragGripper(element))
            {
                element.PreviewMouseDown += UserControl_MouseDown;
                element.PreviewMouseMove += UserControl_PreviewMouseMove;
            }

            element.MouseEnter += element_MouseEnter;
            element.MouseLeave += element_MouseLeave;

            element.IsVisibleChanged += automatedElement_IsVisibleChanged;
            element.SizeChanged += dimensions_SizeChanged;

            element.IsEnabledChanged += element_IsEnabledChanged;
        }

        static void element_MouseLeave(object sender, MouseEventArgs e)
        {
            FrameworkElement originalElement = sender as FrameworkElement;
            // A null Cursor falls back to the inherited cursor.
            originalElement.Cursor = null;


            // The ContainsKey guard covers hover events on elements that have listeners but no
            // overlay, such as invisible ones. Every registered presenter holds a thumb adorner,
            // because AddAdorner sets Content before registering.
            if (BenchVueAutomationAdornerManager.Instance.OpenAdorners.ContainsKey(sender as UIElement))
            {
                AdornerContentPresenter adorner = BenchVueAutomationAdornerManager.Instance.OpenAdorners[sender as UIElement];
                BenchVueAutomationWrapperThumbAdorner so = adorner.Content as BenchVueAutomationWrapperThumbAdorner;
                so.SetMouseOverState(false);
            }
        }

        static void element_MouseEnter(object sender, MouseEventArgs e)
        {
            FrameworkElement originalElement = sender as FrameworkElement;
            originalElement.Cursor = Cursors.Hand;

            if (BenchVueAutomationAdornerManager.Instance.OpenAdorners.ContainsKey(sender as UIElement))
            {
                AdornerContentPresenter adorner = BenchVueAutomationAdornerManager.Instance.OpenAdorners[sender as UIElement];
                BenchVueAutomationWrapperThumbAdorner so = adorner.Content as BenchVueAutomationWrapperThumbAdorner;
                so.SetMouseOverState(true);
            }
        }

        /// <summary>
        /// Clean and remove event listeners, this is typically done prior to
        /// adding back in the proper ones if we're redoing adorners and events.
        /// </summary>
        /// <param name="element"></param>
        private static void CleanRemove(FrameworkElement element)
        {
            // Removing a handler that was never attached does nothing, so this can run before any
            // AddListeners call. Every rebuild path calls it first so that the += below never
            // subscribes a handler twice.
            if (GetHideDragGripper(element))
            {
                element.PreviewMouseDown -= UserControl_MouseDown;
                element.PreviewMouseMove -= UserControl_PreviewMouseMove;
            }

            element.MouseEnter -= element_MouseEnter;
            element.MouseLeave -= element_MouseLeave;

            element.IsVisibleChanged -= automatedElement_IsVisibleChanged;
            element.SizeChanged -= dimensions_SizeChanged;
            element.IsEnabledChanged -= element_IsEnabledChanged;

            element.Loaded -= dimensions_Loaded;
            element.Initialized -= dimensions_Initialized;

            // Dropping the overlay here means every rebuild starts with no overlay for this
            // element.
            BenchVueAutomationAdornerManager.Instance.RemoveAdorner(element);
        }

        // Keep track of the current adorner window during a drag
        private static BenchVueAutomationAdornerWindow _DragWindow = null;

        // Track whether or not we're doing an "in progress" drag
        private static bool _IsDragInProgress = false;

        // Track the start position of a mouse drag action
        private static Point _DragStartPoint = DragDropUtilities.DragNullPoint;

        // Object to control access if multiple threads attempt to lock the drag.
        private static object _DragLock = new object();

        // Last time the window position was updated.  We don't want to
        // update for every mouse event because that's too much of a drain
        // on resources, but we do need to update often enough to keep the
        // window in step with the element being dragged.  This should be just
        // under 60hz for a silky smooth drag adorner experience.
        private static DateTime _LastWindowPositionUpdate = DateTime.Now;

        /// <summary>
        /// Both this handler and PreviewMouseMove take the position relative to the parent when
        /// there is one. That way the start and end points share a coordinate space.
        /// </summary>
        private static void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            // Keep track of the point of the start to calculate distance of the drag
            // by way of avoiding "accidental" drags.
            if (element.Parent != null)
            {
                _DragStartPoint = e.GetPosition(element.Parent as FrameworkElement);
            }
            else
            {
                _DragStartPoint = e.GetPosition(element);
            }
        }

        private static void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only look at left button drag events when no drag is already in progress
            if (e.LeftButton == MouseButtonState.Pressed && _DragStartPoint != DragDropUtilities.DragNullPoint && !_IsDragInProgress)
            {
                // This branch is reached only after a press has recorded a start point. Any move
                // without the left button resets the point to the sentinel, so every drag needs a
                // fresh press.
                FrameworkElement element = sender as FrameworkElement;

                // Capture the start and end points.
                Point endPoint;
                
                if (element.Parent != null)
                {
                    endPoint = e.GetPosition(element.Parent as FrameworkElement);
                }
                else
                {
                    endPoint = e.GetPosition(element);
                }

                // Convert to screen coordinates
                Point elementTL = element.PointToScreen(new Point(0, 0));
                Size elementSize = element.RenderSize;
                // This rect sits at the origin with the element's render size in local units. The
                // gesture test compares it with the two points and the element's DragBehavior.
                Rect elementRect = new Rect(elementSize);

                // If the drag is a valid drag, start the drag with an adorner, etc...
                if (DragDropUtilities.IsAutomationDragGesture(endPoint, _DragStartPoint, elementRect, GetDragBehavior(element)))
                {
                    // Lock to sync
                    lock (_DragLock)
                    {
                        // This is set to true when we drag because WPF doesn't
                        // support an "end drag" event, so we have to keep track
                        // to manage the UI visuals during the drag-drop action.
                        if(_IsDragInProgress)
                            return;
                        
                        // The flag is set under the lock before StartDrag, so later mouse moves in
                        // the same gesture cannot start a second drag. It is cleared only after
                        // DoDragDrop returns inside the dispatched delegate.
                        _IsDragInProgress = true;

                        StartDrag(sender);
                    }
                }
            }
            else
            {
                // the state should not move, but always set it back to the NULL point so
                // no "funny business".  :]
                _DragStartPoint = DragDropUtilities.DragNullPoint;
            }
        }

        /// <summary>
        /// Requires sender to have an open overlay registered with the adorner manager, because the
        /// dictionary indexer below throws KeyNotFoundException otherwise. Hit testing is switched
        /// off first and turned back on only by the queued callback after the drop finishes.
        /// </summary>
        private static void StartDrag(object sender)
        {
            // Turn off hit testing so mouse events don't cause a problem
            ((UIElement)sender).IsHitTestVisible = false;

            if (sender is FrameworkElement)
            {
                // The preview is rendered here, while the element still has its original opacity.
                MakeDragWindowAdorner((FrameworkElement)sender);
            }

            // The opacity is captured before it is zeroed below, so the queued callback can
            // restore it after the drop.
            double previousOpacity = ((UIElement)sender).Opacity;

            AdornerContentPresenter adorner = BenchVueAutomationAdornerManager.Instance.OpenAdorners[sender as UIElement];
            // Hide the adorner and the element for the duration of the drag.
            adorner.Opacity = 0;
            ((UIElement)sender).Opacity = 0;

            // Setup the event callback so we can recapture the adorner after the drag.
            ((FrameworkElement)sender).QueryContinueDrag += BenchVueAutomationWrapper_QueryContinueDrag;

            // DoDragDrop runs in a later dispatcher callback, so the mouse-move handler and its
            // lock return before the blocking drag loop starts. Everything after DoDragDrop in
            // this delegate runs only once the drop or cancel has finished.
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new System.Threading.ThreadStart(
                    delegate ()
                    {
                        try
                        {
                            BenchVueAutomationProperty contents = GetAutomationPayload(sender as UIElement);

                            if (contents == null)
                            {
                                throw new Exception("Property does not have an automation payload configured.");
                            }

                            // New in WSL 5.30.26, we pass maps of arguments so we need a different format
                            // for the data we have.  So we will pass the data as an argument map.
                            string actionParameterString = CommunicationsFabric.Protocol.Json.Encode(contents.ToArgMap());

                            // The data format is the string type, so drop targets read a string
                            // holding the JSON-encoded argument map.
                            DataObject dataObj = new DataObject(actionParameterString.GetType(), actionParameterString);

                            BenchVueLogger.Instance.Log("[BenchVueAutomationAttachedProperties.StartDrag] Starting to drag a property: {0}", contents.Title);

                            // Track a drag operation in progress
                            _IsDragInProgress = true;
                            // When the drag starts and the mouse moves, a final mouse move is sent to the adorner,
                            // making it think it still has the mouse, so release the capture here.
                            (sender as UIElement).ReleaseMouseCapture();

                            // The return value is the effect chosen by the drop target. None means
                            // no target accepted the drop.
                            var ret =
                            Utility.DoDragDrop(sender as DependencyObject, dataObj,
                                DragDropEffects.Copy | DragDropEffects.Move
                                | DragDropEffects.Link | DragDropEffects.Scroll);

                            // Clearing the flag here lets the next gesture start a new drag.
                            _IsDragInProgress = false;

                            BenchVueLogger.Instance.Log("[BenchVueAutomationAttachedProperties.StartDrag] Done with property drag: {0}", contents.Title);

                            // Remove event handler
                            ((FrameworkElement)sender).QueryContinueDrag -= BenchVueAutomationWrapper_QueryContinueDrag;

                            // On "none" / drag not allowed, we need to move the window back to where it started
                            // from, otherwise we need to close it down.
                            if (ret == DragDropEffects.None)
                            {
                                if (_DragWindow != null)
                                {
                                    _DragWindow.ZipToElement((UIElement)sender);
                                }
                            }
                            else
                            {
                                if (_DragWindow != null)
                                {
                                    _DragWindow.Close();
                                }

                                Utility.SetForegroundWindow(Utility.GetShellWindowHandle());
                            }

                            // The reference is cleared on both paths, so QueryContinueDrag no
                            // longer moves a window after the drag.
                            _DragWindow = null;

                            ((UIElement)sender).Opacity = previousOpacity;
                            adorner.Opacity = 1;


                            // Resetting the start point means the next drag needs a new press.
                            _DragStartPoint = DragDropUtilities.DragNullPoint;

                            Utility.BeginInvokeSafe(() =>
                            {
                                ((UIElement)sender).IsHitTestVisible = true;
                            });
                        }
                        catch (Exception ex)
                        {
                            BenchVueLogger.Instance.Log("[BenchVueAutomationAttachedProperties.PreviewMouseMove] Exception doing the drag {0} {1}", ex.Message, ex.StackTrace);

                            _IsDragInProgress = false;
                            ((FrameworkElement)sender).QueryContinueDrag -= BenchVueAutomationWrapper_QueryContinueDrag;
                            if (_DragWindow != null)
                            {
                                _DragWindow.Close();
                                _DragWindow = null;
                            }
                            ((UIElement)sender).Opacity = previousOpacity;
                            adorner.Opacity = 1;
                            _DragStartPoint = DragDropUtilities.DragNullPoint;
                            ((UIElement)sender).IsHitTestVisible = true;
                        }
                    }));
        }


        private static void BenchVueAutomationWrapper_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // NOTE: We are throttling this to about 60hz to reduce CPU overhead and get the best
            // bang for our buck.  The window never really updates any faster than that given its
            // current state, so there is no real value in updating faster.
            if ((DateTime.Now - _LastWindowPositionUpdate).TotalMilliseconds > 15)
            {
                // The 15 ms gate caps position updates near 1000 / 15 ≈ 66 per second. The
                // timestamp is refreshed even when the update throws, so failures are logged no
                // more often than that.
                try
                {
                    if (_DragWindow != null)
                    {
                        _DragWindow.UpdatePosition(null);
                    }
                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.Log("[BenchVueAutomationAdornerWindow] Got an exception updating the drag window position. drag window null {0}, exception: {1}\n{2}",
                        _DragWindow == null, ex.Message, ex.StackTrace);
                }
                _LastWindowPositionUpdate = DateTime.Now;
            }
        }


        /// <summary>
        /// This holds the last snapshot. MakeDragWindowAdorner reads its Width and Height right
        /// after CreateImageObject assigns it.
        /// </summary>
        private static RenderTargetBitmap BitmapPreview;

        private static RenderTargetBitmap MakeImage(AdornerContentPresenter adorner)
        {
            return MakeImage(adorner as FrameworkElement);
        }

        private static RenderTargetBitmap MakeImage(FrameworkElement sender)
        {
            if (sender.ActualWidth > 0 && sender.ActualHeight > 0)
            {
                Rect bounds = VisualTreeHelper.GetDescendantBounds(sender);
                // The size comes from the descendant bounds truncated to int, at 96 dpi, so there
                // is one pixel per device-independent unit. Bounds of 120.6 x 40.2 give a 120 x 40
                // bitmap.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
                DrawingVisual dv = new DrawingVisual();

                using (DrawingContext ctx = dv.RenderOpen())
                {
                    VisualBrush brush = new VisualBrush(sender);
                    // Drawing through a VisualBrush into a rectangle at (0,0) puts the content at
                    // the bitmap origin, whatever the element's offset inside its parent.
                    ctx.DrawRectangle(brush, null, new Rect(new Point(), bounds.Size));
                }
                rtb.Render(dv);

                BitmapPreview = rtb;
                return BitmapPreview;
            }
            else
            {
                return null;
            }
        }


        private static BitmapImage CopyScreen(FrameworkElement sender)
        {
            AdornerContentPresenter adorner = BenchVueAutomationAdornerManager.Instance.OpenAdorners[(UIElement)sender];

            Rect bounds = VisualTreeHelper.GetDescendantBounds(adorner);

            // Find the screen coordinates of the item.
            Point screenTL = adorner.PointToScreen(new Point(0, 0));
            Thickness automationMargin = BenchVueAutomationWrapperThumbAdorner.GetAutomationMargin(sender);

            screenTL.X += automationMargin.Left;
            screenTL.Y += automationMargin.Top;
            bounds.Width -= automationMargin.Right;
            bounds.Height -= automationMargin.Bottom;

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap((int)bounds.Width, (int)bounds.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
            g.CopyFromScreen(new System.Drawing.Point((int)screenTL.X, (int)screenTL.Y), new System.Drawing.Point(), bmp.Size);

            using (MemoryStream memory = new MemoryStream())
            {
                bmp.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                memory.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        private static Image CreateImageObject(FrameworkElement sender)
        {
            // A zero-sized element yields a null snapshot, and the Image is returned with no
            // source and default size.
            BitmapPreview = MakeImage(sender);
            Image img = new Image();

            if (BitmapPreview != null)
            {
                img.Source = BitmapPreview;
                img.Height = BitmapPreview.Height;
                img.Width = BitmapPreview.Width;
            }

            return img;
        }

        private static void MakeDragWindowAdorner(FrameworkElement sender)
        {
            // Expects sender to have non-zero ActualWidth and ActualHeight, because the size
            // differences below read BitmapPreview.
            _DragWindow = new BenchVueAutomationAdornerWindow();

            double originalWidth = sender.ActualWidth;
            double originalHeight = sender.ActualHeight;

            _DragWindow.SetContent(CreateImageObject(sender));

            // Since the content can be resized after its rendered, we need
            // to check the size of the content we decided to actually draw
            // and add half of the left blocking area of the adorner window
            // to the X coordinate, and half of the top blocking area to the
            // Y coordinate (since we're showing it in the middle of the window...)
            double hResizeDiff = originalWidth - BitmapPreview.Width;
            double vResizeDiff = originalHeight - BitmapPreview.Height;

            // Figure out proper offsets - these have now changed when using the adorner content
            // presenter to figure out the top left corner as opposed to the control itself,
            // but since the resize has changed it out of the new control, we need to do some fancy
            // alignment calculations to make the adorner display over the control properly.
            System.Windows.Point currentMousePosition = Mouse.GetPosition(sender);
            // The mouse offset is shifted by half the size difference between the element and its
            // snapshot. For an element 100 wide with a 110-wide snapshot, hResizeDiff is -10, and
            // a mouse at X 30 gives OffsetX 35.
            _DragWindow.OffsetX = (int)(currentMousePosition.X - (hResizeDiff / 2));
            _DragWindow.OffsetY = (int)(currentMousePosition.Y - (vResizeDiff / 2));

            if (BenchVueAutomationWrapperThumbAdorner.GetAutomationMargin(sender).Top < 0)
            {
                // With a Top gripper the margin is -15, so the vertical offset ignores the resize
                // difference and adds 15. A mouse at Y 10 gives OffsetY 25.
                _DragWindow.OffsetY = (int)currentMousePosition.Y - (int)BenchVueAutomationWrapperThumbAdorner.GetAutomationMargin(sender).Top;
            }

            _DragWindow.UpdatePosition(sender);

            _DragWindow.Show();
            // The window handle is non-zero only once Show has created the window, so this must
            // follow Show.
            Utility.BringWindowToTop(new windowInterop(_DragWindow).Handle);
        }

        #endregion }}} Methods {{{
    }
}
