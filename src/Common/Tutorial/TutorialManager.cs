using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Instrumentation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Keysight.BenchVue.Common.ThreadingLib;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Tutorial
{
  /// <summary>
  /// This class is used to create a tooltip-like popup anywhere on the UI.
  /// </summary>
  /// <remarks>Sample usage:
  /// <code>
  /// TutorialManager.Instance.RegisterElement(someGridReference, "TAG");
  /// TutorialManager.Instance.RegisterTutorialContentKey(someGridReference, "TutorialContentKeys.HINT_STR_ONE");
  /// </code>
  /// </remarks>
  public class TutorialManager : IDisposable
  {

    #region Singleton Setup

    private static object syncRoot = new object();
    /// <summary>
    /// volatile so a thread that sees a non-null instance outside the lock also sees its
    /// constructed fields.
    /// </summary>
    private static volatile TutorialManager instance;

    /// <summary>
    /// Singleton instance of this class.
    /// </summary>
    public static TutorialManager Instance
    {
      get
      {
        // Checked again inside the lock because two threads can both pass this outer test. Only
        // the first to take the lock constructs the manager.
        if (instance == null)
        {
          lock (syncRoot)
          {
            if (instance == null)
              instance = new TutorialManager();
          }
        }

        return instance;
      }
    }

    private TutorialManager()
    {
      _ElementToInfo = new Dictionary<UIElement, TutorialInfo>();
      _TagToInfo = new Dictionary<string, TutorialInfo>();
      _OpenBubbles = new Dictionary<string, TutorialBubble>();
      _Lock = new object();

      // Creating the manager also creates the drag listener singleton. Its constructor connects to
      // the communications fabric and subscribes to the drag topics. These handlers stay attached
      // until Dispose.
      TutorialManagerDragListener.Instance.OutsideDragStarted += Instance_OutsideDragStarted;
      TutorialManagerDragListener.Instance.OutsideDragStopped += Instance_OutsideDragStopped;
    }

    #endregion Singleton Setup

        /// <summary>
        /// Tags that currently have an open checker running. Guarded by _CheckTagLock, not _Lock.
        /// </summary>
        private readonly List<string> _CheckTags = new List<string>();
        private readonly object _CheckTagLock = new object();

    /// <summary>
    /// An info can be reached both from its element and from its tag, because RegisterElement makes
    /// the tag point at the element's info. Infos created by RegisterContent alone exist only under
    /// their tag.
    /// </summary>
    private Dictionary<UIElement, TutorialInfo> _ElementToInfo;
    private Dictionary<string, TutorialInfo> _TagToInfo;
    /// <summary>
    /// At most one open bubble per tag, since every Add here is preceded by a ContainsKey check.
    /// </summary>
    public Dictionary<string, TutorialBubble> _OpenBubbles;
    public PopupCanvasWindow PopupCanvasWindowReference = null;
    public Canvas PopupCanvas;

    private object _Lock;
    private bool _Disposed = false;
    /// <summary>
    /// While true, ShowPopupWindow does nothing unless it is called with dialogClose = true.
    /// </summary>
    private bool _LockPopupWindowClosed = false;

    /// <summary>
    /// Set between an outside drag start and stop. While set, SetBubblesHitTestable ignores calls
    /// that do not pass comingFromApp.
    /// </summary>
    private bool _DragOccuringFromApp = false;

    /// <summary>
    /// Makes a second AutoArrange call return at once while a worker is still arranging. The worker
    /// clears it on each return path.
    /// </summary>
    private bool _AutoArrangeInProgress = false;

    /// <summary>
    /// Indicates whether or not the current app instance contains the owning BenchVue App, and therefore should be popping up tutorial bubbles.
    /// Should be set to false in Bench Companion instances to keep the bubble popup transparency logic from spuriously hiding tutorial bubbles.
    /// </summary>
    public bool ViewerMode = false;

    /// <summary>
    /// Called to register an element with the given tag. The element will be tracked
    /// for size/position changes and marked for mouse-overs once it is mapped to the content at hand.
    /// </summary>
    /// <param name="element">Screen element to register.</param>
    /// <param name="tag">Tag to map element to.</param>
    public void RegisterElement(UIElement element, string tag)
    {
      lock (_Lock)
      {
        TutorialInfo info = CheckElement(element);
        info.Tag = tag;

        // Binds the tag to this element's info. Content already registered under the tag is
        // carried over onto this info (see CheckTag).
        CheckTag(tag, info);
      }
    }

    /// <summary>
    /// Get-or-create for a tag. Without info, an unknown tag gets a placeholder TutorialInfo. With
    /// info, the passed info replaces whatever was stored, and the stored one is returned.
    /// </summary>
    private TutorialInfo CheckTag(string tag, TutorialInfo info = null)
    {
      if (!_TagToInfo.ContainsKey(tag))
      {
        if (info != null)
          _TagToInfo.Add(tag, info);
        else
          _TagToInfo.Add(tag, new TutorialInfo(tag));
      }
      if (info != null)
      {
        // The content stored under the tag overwrites the passed info's content. For a tag that
        // was just added, this copies the info's content onto itself.
        info.Content = _TagToInfo[tag].Content;
        _TagToInfo[tag] = info;
      }
      return _TagToInfo[tag];
    }

    /// <summary>
    /// Called to register the default (preferred) placement of a tutorial bubble relative to its target element.
    /// This method only needs to be called if you want to override the default of Top, and can be skipped otherwise.
    /// </summary>
    /// <param name="element">Element to set placement of.</param>
    /// <param name="placement">Placement to set.</param>
    public void RegisterPlacement(UIElement element, PlacementMode placement)
    {
      lock (_Lock)
      {
        // CheckElement creates the info on first use, so the Register* calls can come in any
        // order.
        TutorialInfo info = CheckElement(element);
        info.Placement = placement;
      }
    }

    /// <summary>
    /// Called to register the content key to use when retrieving content for the given element's tag.
    /// </summary>
    /// <param name="element">Element to associate with the content key.</param>
    /// <param name="contentKey">Resx key corresponding to the info text to retrieve from BenchVue.Common/Resources/TutorialStrings.resx.</param>
    public void RegisterTutorialContentKey(UIElement element, string contentKey)
    {
      lock (_Lock)
      {
        TutorialInfo info = CheckElement(element);
        info.ContentKey = contentKey;
        info.GetContent();
      }
    }

    /// <summary>
    /// Specifies the preferred offset of the associated tutorial bubble, relative to its parent along the X-axis.
    /// </summary>
    /// <remarks>E.g., specifying an X offset of +50, for a PlacementMode of Top, would cause the tutorial bubble to
    /// be horizontally + 50 pixels off its parent element.
    /// </remarks>
    /// <param name="element">Element to set X Offset of.</param>
    /// <param name="offset">Offset to set.</param>
    public void RegisterXOffset(UIElement element, double offset)
    {
      lock (_Lock)
      {
        TutorialInfo info = CheckElement(element);
        // Both values start at the registered offset. AutoArrange changes XOffset while pushing
        // bubbles apart, and with resetLocations it overwrites both.
        info.XOffset = info.OldXOffset = offset;
      }
    }

    /// <summary>
    /// Specifies the preferred offset of the associated tutorial bubble, relative to its parent along the Y-axis.
    /// </summary>
    /// <remarks>E.g., specifying an Y offset of +50, for a PlacementMode of Top, would cause the tutorial bubble to
    /// be vertically + 50 pixels off its parent element.
    /// </remarks>
    /// <param name="element">Element to set Y Offset of.</param>
    /// <param name="offset">Offset to set.</param>
    public void RegisterYOffset(UIElement element, double offset)
    {
      lock (_Lock)
      {
        TutorialInfo info = CheckElement(element);
        info.YOffset = info.OldYOffset = offset;
      }
    }

    /// <summary>
    /// Called to associate a specific piece of content with a given tag. When the tag is opened, the associated bubble will reference the
    ///  specified content.
    /// </summary>
    /// <param name="tag">Tag to associate the content with.</param>
    /// <param name="content">Content reference to associate with the given tag.</param>
    public void RegisterContent(string tag, TutorialContent content)
    {
      lock (_Lock)
      {
        // Content may be registered before any element carries the tag. A placeholder info holds
        // it until RegisterElement takes it over.
        CheckTag(tag, null).Content = content;
      }
    }

    /// <summary>
    /// Releases all tutorial-related resources associated with a given dataContext object.
    /// </summary>
    /// <remarks>"dataContext" refers to the DataContext object associated with a given UI context. Tutorial constructs related
    /// to the given dataContext object will be released. This likely corresponds to the view-models associated with the given
    /// screenshot or collection of UI constructs. The calling code is responsible for calling this method to release unused
    /// resources. It is the responsibility of the caller to thoroughly unregister all related objects from tutorial manager.
    /// </remarks>
    /// <param name="dataContext">Context object to delete UI-related tutorial constructs for.</param>
    public void DeleteTutorialsByDataContext(object dataContext)
    {
      lock (_Lock)
      {
        // Matches are collected first because _ElementToInfo cannot change while its keys are
        // enumerated. The removal runs in the callback below.
        List<UIElement> toRemove = new List<UIElement>();
        foreach (UIElement element in _ElementToInfo.Keys)
        {
          // Every registered element must be a FrameworkElement here, or the cast throws
          // InvalidCastException.
          if (((FrameworkElement)element).DataContext == dataContext)
          {
            toRemove.Add(element);
          }
        }

        Utility.BeginInvokeSafe((Action)(() =>
        {
          lock (_Lock)
          {
            foreach (UIElement element in toRemove)
            {
              // If another call already removed the element, CheckElement re-adds an untagged info
              // for it. The Remove at the end of the loop drops that info again.
              TutorialInfo info = CheckElement(element);
              if (info.Tag != null)
              {
                if (_OpenBubbles.ContainsKey(info.Tag))
                {
                  _OpenBubbles[info.Tag].RemoveFromCanvas();
                  _OpenBubbles.Remove(info.Tag);
                }
                // Once the tag mapping is gone, a later ShowTutorialTag for this tag finds no info
                // and starts the open checker.
                _TagToInfo.Remove(info.Tag);
                if (info.Content != null) info.Content.Dispose();
              }
              _ElementToInfo.Remove(element);
            }
          }
        }));
      }
    }

    /// <summary>
    /// Closes all open tutorial bubbles whose original elements are a child of the given dataContext object.
    /// Note that this only cleans up the bubbles, and leaves the registered tutorial in place.
    /// This method will be removed when tutorial association logic is adjusted to use UID number.
    /// </summary>
    public void CloseTutorialsByDataContext(object dataContext)
    {
      // Unlike DeleteTutorialsByDataContext, this leaves registrations and WasClosed as they are,
      // so ShowTutorialTag can reopen these tags.
      lock (_Lock)
      {
        List<UIElement> toRemove = new List<UIElement>();
        foreach (UIElement element in _ElementToInfo.Keys)
        {
          if (((FrameworkElement)element).DataContext == dataContext)
          {
            toRemove.Add(element);
          }
        }

        Utility.BeginInvokeSafe((Action)(() =>
        {
          lock (_Lock)
          {
            foreach (UIElement element in toRemove)
            {
              TutorialInfo info = CheckElement(element);
              if (info.Tag != null && _OpenBubbles.ContainsKey(info.Tag))
              {
                _OpenBubbles[info.Tag].RemoveFromCanvas();
                _OpenBubbles.Remove(info.Tag);
              }
            }
          }
        }));
      }
    }

    /// <summary>
    /// Deletes the specified tutorial (and its associated instance bubble if currently open) from the TutorialManager.
    /// Generally, this method should be called prior to manually moving a control out of the way of a tutorial tag.
    /// We were previously having issues where moving a control aside from a RefreshBubbles call would leave the
    /// original bubble floating in space with no controls.
    /// </summary>
    /// <param name="tag">Tag to delete.</param>
    public void DeleteTutorialByTag(string tag)
    {
      Utility.BeginInvokeSafe((Action)(() =>
      {
        lock (_Lock)
        {
          // Both the lookup and the removal happen in the callback. An unknown tag does nothing.
          TutorialInfo info = GetInfoByTag(tag);
          if (info != null)
          {
            if (info.Tag != null)
            {
              if (_OpenBubbles.ContainsKey(info.Tag))
              {
                _OpenBubbles[info.Tag].RemoveFromCanvas();
                _OpenBubbles.Remove(info.Tag);
              }
              _TagToInfo.Remove(info.Tag);
              // Infos created through RegisterContent alone may have no TargetElement. Only an
              // element still present in _ElementToInfo is removed.
              if (info.TargetElement != null && _ElementToInfo.ContainsKey(info.TargetElement))
              {
                  _ElementToInfo.Remove(info.TargetElement);
              }
              if (info.Content != null) info.Content.Dispose();
            }
          }
        }
      }));
    }

    /// <summary>
    /// Hides the popup window.  Necessary for the UI to be functional when a wizard or property dialog is
    /// blocking user access (?)
    /// </summary>
    /// <param name="dialogOpen">Indicates whether or not to lock the window from opening again until the manager's ShowPopupWindow
    /// method is called with dialogClose = true. Somewhat of a "lock transparent mode until dialog closes" sentiment.</param>
    public void HidePopupWindow(bool dialogOpen = false)
    {
      Utility.BeginInvokeSafe((Action)(() =>
      {
        // The lock flag is set even when the window does not exist yet. Later ShowPopupWindow
        // calls without dialogClose then do nothing until ShowPopupWindow(true).
        if (dialogOpen)
          _LockPopupWindowClosed = true;

        if (PopupCanvasWindowReference != null)
        {
          PopupCanvasWindowReference.HideWindow();
        }
      }));
    }

    /// <summary>
    /// Shows the popup window, removing the hidden popup state applied by the manager's HidePopupWindow method.
    /// </summary>
    /// <param name="dialogClose">Indicates whether or not to remove the lock created when calling the manager's
    ///  HidePopupWindow method with dialogOpen = true.
    /// </param>
    public void ShowPopupWindow(bool dialogClose = false)
    {
      Utility.BeginInvokeSafe((Action)(() =>
      {
        // Clearing the lock first lets a single ShowPopupWindow(true) both unlock and show.
        if (dialogClose)
          _LockPopupWindowClosed = false;
        if (PopupCanvasWindowReference != null && _LockPopupWindowClosed == false)
        {
          PopupCanvasWindowReference.ShowWindow();
        }
      }));
    }

    /// <summary>
    /// Removes all open bubbles from the tutorial manager.
    /// </summary>
    public void ClearTutorials()
    {
      Utility.BeginInvokeSafe((Action)(() =>
      {
        lock (_Lock)
        {
          // Walks backwards by index because a foreach over _OpenBubbles would throw once an entry
          // is removed. Tags closed this way keep WasClosed false and stay registered.
          for (int i = (_OpenBubbles.Keys.Count - 1); i >= 0; i--)
          {
            _OpenBubbles[_OpenBubbles.Keys.ElementAt(i)].RemoveFromCanvas();
            _OpenBubbles.Remove(_OpenBubbles.Keys.ElementAt(i));
          }
        }
      }));
    }

    /// <summary>
    /// "Resets" the "closed" indicators for all tags known to Tutorial Manager. Deleting tags will also reset their closed
    /// indicators.
    /// </summary>
    /// <remarks>Tutorial manager keeps tags alive after closing. This allows the bubbles to be preserved and continued to
    /// be tracked without needing to be redefined. Closed tags do not "attempt open" again unless the tag is closed and
    /// reopened. Because this method resets all closed states for tags, it is not intended for use after app load.
    /// </remarks>
    public void ResetClosedFlags()
    {
      lock (_Lock)
      {
        // Only infos reachable by tag are reset. An info registered to an element but never to a
        // tag is skipped.
        foreach (TutorialInfo info in _TagToInfo.Values)
        {
          info.WasClosed = false;
        }
      }
    }

    /// <summary>
    /// Pops open the tutorial bubble associated with the tag.  If no target element has been registered to the
    /// tag, this method will look for an instance later on.   If the intended target element
    /// has already been marked as "wasClosed", this call has no effect.
    /// </summary>
    /// <param name="tag"></param>
    public void ShowTutorialTag(string tag)
    {
      Utility.BeginInvokeSafe((Action)(() =>
      {
        lock (_Lock)
        {
          // The overlay window is created on first use. SetBubblesHitTestable and
          // RefreshOwnerWindow create it the same way.
          if (PopupCanvasWindowReference == null)
          {
            PopupCanvasWindowReference = new PopupCanvasWindow();
            PopupCanvas = PopupCanvasWindowReference.PopupCanvas;
          }
        }

        /* When the tutorial manager window is initialized in the BubblerPanel, the Owner property is null until set below.
           This makes it initially a top-level window, but once set, that is reverted, and results in several weird behaviors
           that become very specific to app architecture/Owner-setting timing... */

        if (PopupCanvasWindowReference.Owner == null)
        {
          // If the main window has not loaded yet, assigning the owner and showing the overlay
          // wait for its Loaded event.
          if(!System.Windows.Application.Current.MainWindow.IsLoaded)
          {
            System.Windows.Application.Current.MainWindow.Loaded += new System.Windows.RoutedEventHandler((a,b)=>
                                                                                                              {
                                                                                                                PopupCanvasWindowReference.Owner = System.Windows.Application.Current.MainWindow;
                                                                                                                ShowPopupWindow(false);
                                                                                                              });
          }
          else
          {

            PopupCanvasWindowReference.Owner = System.Windows.Application.Current.MainWindow;
            ShowPopupWindow();
          }
        }

        TutorialInfo info = GetInfoByTag(tag);
        // For an unknown tag, the open checker retries until something registers it.
        if (info == null)
        {
          StartOpenChecker(tag);
          return;
        }

        // A tag closed by the user stays closed until ResetClosedFlags. CloseTutorialTag with
        // refreshingTags = true does not set this.
        if (info.WasClosed)
        {
          return;
        }

        // Update the tutorial canvas if needed (for example, after editing a layout)
        info.Canvas = PopupCanvas;
        // For a tag that is already open, this call does nothing beyond updating the canvas
        // reference.
        if (!_OpenBubbles.ContainsKey(tag))
        {
          TutorialBubble bubble = new TutorialBubble();
          bubble.DataContext = info.Content;

          // All four must be present to place the bubble. Otherwise the bubble built above is
          // dropped and the open checker retries.
          if (info.Canvas != null && info.TargetElement != null && info.Content != null && info.Content.Content != null)
          {
            lock (_Lock)
            {
              bubble.AddToCanvas(info);
              _OpenBubbles.Add(tag, bubble);
            }
          }
          else
          {
            StartOpenChecker(tag);
          }
        }
      }));
    }
        /// <summary>
        /// At most one checker runs per tag. It calls ShowTutorialTag up to 8 times, 250 ms apart,
        /// so a tag that never becomes showable is given up after about 2 s.
        /// </summary>
        private void StartOpenChecker(string tag)
    {
      lock(_CheckTagLock)
      {
        // ShowTutorialTag calls back here while the tag is still missing. This check returns those
        // calls without starting another worker.
        if (_CheckTags.Contains(tag))
          return;
        _CheckTags.Add(tag);
      }
      
      BackgroundWorker cycle = new BackgroundWorker();
      cycle.DoWork += (a, b) =>
                      {
                        int tries = 8;
                        // tries-- > 0 runs the body for tries = 8 down to 1, i.e. 8 attempts. In
                        // ViewerMode the loop only waits, since no attempt to show is made.
                        while (!_OpenBubbles.ContainsKey(tag) && tries-- > 0)
                        {
                          if (!ViewerMode)
                            ShowTutorialTag(tag);
                          System.Threading.Thread.Sleep(250);
                        }
                        lock(_CheckTagLock)
                        {
                          _CheckTags.Remove(tag);
                        }
                      };
      cycle.RunWorkerAsync();
    }

    /// <summary>
    /// Closes a tag that was opened previously.
    /// </summary>
    /// <param name="tag">Tag to close.</param>
    /// <param name="refreshingTags">Indicates whether or not the "user-specific" close state ("wasClosed")
    /// should be set to true. Used internally to work with RefreshBubbles.
    /// </param>
    public void CloseTutorialTag(string tag, bool refreshingTags = false)
    {
      TutorialInfo info = GetInfoByTag(tag);

      // Only a user close marks WasClosed. With refreshingTags = true it stays false, so the tag
      // can be reopened.
      if (!refreshingTags)
      {
        if (info != null)
          info.WasClosed = true;
      }

      Utility.BeginInvokeSafe((Action)(() =>
      {
        lock (_Lock)
        {
          if (_OpenBubbles.Keys.Contains(tag))
          {
            _OpenBubbles[tag].RemoveFromCanvas();
            _OpenBubbles.Remove(tag);
          }
        }
      }));
    }

    /// <summary>
    /// Called internally when we need to force an update my manually calling an internal DependencyProperty
    /// that forces the tutorial bubble tracking logic to trigger a recalculation/reposition.
    /// </summary>
    public void UpdatePositions()
    {
      lock (_Lock)
      {
        foreach (TutorialBubble bubble in _OpenBubbles.Values)
        {
          bubble.UpdatePosition();
        }
      }
    }

    /// <summary>
    /// Destroys and recreates all open bubbles. This is needed after an app becomes graphics accelerated, otherwise
    /// the bubbles are created with low performance rendering mode and never have a chance to upgrade.
    /// </summary>
    public void RecreateBubbles()
    {
      lock (_Lock)
      {
        List<string> tags = new List<string>();
        foreach (TutorialBubble bubble in _OpenBubbles.Values)
        {
          tags.Add(bubble.Info.Tag);
          // refreshingTags = true keeps WasClosed false. Otherwise the ShowTutorialTag calls below
          // would return without reopening.
          CloseTutorialTag(bubble.Info.Tag, true);
        }

        Utility.BeginInvokeSafe((Action)(() =>
        {
          foreach (string tag in tags)
          {
            ShowTutorialTag(tag);
          }
        }));
      }
    }

    /// <summary>
    /// Toggles the visibility of all open tags. Supports the hide-tutorials-while-typing-workspace-name
    /// feature.
    /// </summary>
    /// <param name="hide">Indicates whether or not to hide open tutorials from view.</param>
    public void ToggleOpenTagsHidden(bool hide)
    {
      lock (_Lock)
      {
        foreach (TutorialBubble bubble in _OpenBubbles.Values)
        {
          if (hide)
            bubble.Hide();
          else
            bubble.Unhide();
        }
      }
    }

    private void Instance_OutsideDragStopped(object sender, EventArgs e)
    {
      // Hit testing is restored before the flag is cleared. comingFromApp = true lets this call
      // through while the flag is still set.
      SetBubblesHitTestable(true, true);
      _DragOccuringFromApp = false;
    }

    private void Instance_OutsideDragStarted(object sender, EventArgs e)
    {
      // The flag is set before hit testing is disabled. From here on, callers without
      // comingFromApp cannot re-enable it until the drag stops.
      _DragOccuringFromApp = true;
      SetBubblesHitTestable(false, true);
    }

    /// <summary>
    /// Called when a new Window is creating containing tutorial bubbles (e.g, new flat or popped-out tab).
    /// Refreshes the transparent host window, re-calculates all z-index values since Windows are now "re-owned", and
    /// recreates all open tutorial bubbles.
    /// </summary>
    public void RefreshOwnerWindow(Window newOwner)
    {
      lock (_Lock)
      {
        if (PopupCanvasWindowReference == null)
        {
          PopupCanvasWindowReference = new PopupCanvasWindow();
          PopupCanvas = PopupCanvasWindowReference.PopupCanvas;
        }

        HidePopupWindow();
        PopupCanvasWindowReference.Owner = newOwner;
        RefreshBubbleHostWindows();
        ShowPopupWindow();
        RecreateBubbles();
      }
    }

    /// <summary>
    /// Public method to set hit testing explicitly. This is called by the BubblerPanel when it becomes visible and
    /// needs hit testing enabled without mouse over. TutorialManager otherwise calls this method internally on mouse over.
    /// </summary>
    /// <param name="isHitTestVisible">Whether or not to make the tutorial bubbles hit testable.</param>
    /// <param name="comingFromApp">Indicates whether or not the call is coming from the associated application.
    /// This is used to ignore DragStarted calls that are spuriously generated if the BubblerPanel is opened
    /// after a drop operation begins.
    /// </param>
    public void SetBubblesHitTestable(bool isHitTestVisible, bool comingFromApp = false)
    {
      lock (_Lock)
      {
        if (PopupCanvasWindowReference == null)
        {
          PopupCanvasWindowReference = new PopupCanvasWindow();
          PopupCanvas = PopupCanvasWindowReference.PopupCanvas;
        }
      }
      // During an outside drag, only the drag handlers, which pass comingFromApp, may change hit
      // testing.
      if (_DragOccuringFromApp && !comingFromApp)
        return;

      if (!isHitTestVisible)
      {
        if (PopupCanvasWindowReference != null)
        {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(PopupCanvasWindowReference).Handle;

            // WS_EX_TRANSPARENT lets mouse input pass through the overlay to the windows
            // underneath. Only that bit changes, and the other extended styles are written back as
            // read.
            uint intExTransparent = (uint)Keysight.BenchVue.Common.TypeSystem.Win32Helpers.GetWindowLong(handle, Keysight.BenchVue.Common.TypeSystem.Win32Helpers.GWL_EXSTYLE);
            Keysight.BenchVue.Common.TypeSystem.Win32Helpers.SetWindowLong(handle, Keysight.BenchVue.Common.TypeSystem.Win32Helpers.GWL_EXSTYLE, intExTransparent | (uint)Keysight.BenchVue.Common.TypeSystem.Win32Helpers.WS_EX_TRANSPARENT);

            // Dimmed while click-through. Opacity returns to 1.0 when hit testing is restored.
            PopupCanvasWindowReference.Opacity = 0.7;
        }
      }
      else
      {
        if (PopupCanvasWindowReference != null)
        {
          IntPtr handle = new System.Windows.Interop.WindowInteropHelper(PopupCanvasWindowReference).Handle;

          uint intExTransparent = (uint)Keysight.BenchVue.Common.TypeSystem.Win32Helpers.GetWindowLong(handle, Keysight.BenchVue.Common.TypeSystem.Win32Helpers.GWL_EXSTYLE);
          intExTransparent &= ~((uint)Keysight.BenchVue.Common.TypeSystem.Win32Helpers.WS_EX_TRANSPARENT);
          Keysight.BenchVue.Common.TypeSystem.Win32Helpers.SetWindowLong(handle, Keysight.BenchVue.Common.TypeSystem.Win32Helpers.GWL_EXSTYLE, intExTransparent);

          PopupCanvasWindowReference.Opacity = 1.0;
        }
      }
    }

    #region AutoArrange

    /// <summary>
    /// This method will loop through all open bubbles, and attempt to make sure they don't overlap each other or
    /// other bubble clusters.
    /// </summary>
    public void AutoArrange(bool resetLocations)
    {
      if (_AutoArrangeInProgress)
        return;

      _AutoArrangeInProgress = true;
      // The worker can wait for layout between steps. Each change to bubbles is made in a callback
      // passed to Utility.BeginInvokeSafe, and the worker blocks on waitEvent until that callback
      // has set it.
      ManualResetEvent waitEvent = new ManualResetEvent(false);
      BackgroundWorker work = new BackgroundWorker();
      work.DoWork += delegate
        {
          if (_OpenBubbles.Count <= 0)
          {
            _AutoArrangeInProgress = false;
            return;
          }

          // this will take care of refresh timing issue when we open the BH panel, and no bubbles have
          // been rendered yet. Otherwise, after resetting all bubbles to original locations, any that were not collided before
          // the closed/reopen will stay in their old move/position.
          if (_OpenBubbles.Count > 0)
          {
            Rect tagRect = new Rect(0, 0, 0, 0);
            // ActualWidth and ActualHeight are 0 until layout, so this polls every 100 ms until
            // the first bubble has a size. Only that bubble is checked, and the loop also ends if
            // all bubbles close.
            while ((tagRect.Height <= 0 || tagRect.Width <= 0) && _OpenBubbles.Count > 0)
            {
              System.Threading.Thread.Sleep(100);
              waitEvent.Reset();
              Utility.BeginInvokeSafe((Action)(() =>
              {
                if (_OpenBubbles.Count > 0)
                  tagRect = GetBubbleRect(_OpenBubbles.Values.ElementAt(0));
                waitEvent.Set();
              }));
              waitEvent.WaitOne();
            }
          }

          if (_OpenBubbles.Count <= 0)
          {
            _AutoArrangeInProgress = false;
            return;
          }

          if (resetLocations)
          {
            waitEvent.Reset();
            Utility.BeginInvokeSafe((Action)(() =>
            {
              lock (_Lock)
              {
                // First, reset control to its original location (best effort, any additional offset will be based on what other Bubbles are doing)
                Point farthestLeft = new Point(0, 0);
                foreach (TutorialBubble bubble in _OpenBubbles.Values)
                {
                  bubble.DoPositionUpdate();
                  // farthestLeft ends up holding the target position with the largest X, which is
                  // at least 0.
                  if (bubble.TargetPosition.X > farthestLeft.X)
                    farthestLeft = bubble.TargetPosition;
                }
                foreach (TutorialBubble bubble in _OpenBubbles.Values)
                {
                  double xDiff = (farthestLeft.X - bubble.TargetPosition.X);
                  if (xDiff < 0)
                    xDiff = 0;
                  // XOffset becomes the distance to that largest target X plus 50. For example,
                  // targets at X = 100 and 300 get 250 and 50. YOffset returns to 0.
                  bubble.Info.OldXOffset = bubble.Info.XOffset = xDiff + 50;
                  bubble.Info.OldYOffset = bubble.Info.YOffset = 0;
                  bubble.DoPositionUpdate();
                }
              }
              waitEvent.Set();
            }));
            waitEvent.WaitOne();
          }

          // Starts at 1 so the first pass runs. Passes repeat 25 ms apart until one finds no
          // overlap.
          int collisionCount = 1;

          
          while (collisionCount > 0)
          {
            collisionCount = 0;

            waitEvent.Reset();
            Utility.BeginInvokeSafe((Action)(() =>
            {
              lock (_Lock)
              {
                foreach (TutorialBubble bubble in _OpenBubbles.Values)
                {
                  // Every ordered pair is visited, so a pair still overlapping after the first
                  // push is pushed again with the roles swapped.
                  foreach (TutorialBubble bubble2 in _OpenBubbles.Values)
                  {
                    if (bubble2 != bubble)
                    {
                      Rect rect = Overlaps(bubble, bubble2);
                      // Rect.Empty has negative-infinite width and height, and touching edges give
                      // zero, so only a real overlap counts.
                      if (rect.Height > 0 && rect.Width > 0)
                      {
                        // Each bubble moves by half the overlap, rounded up, along the axis where
                        // the overlap is smaller. For example, a 30 × 80 overlap gives x = 15 and
                        // y = 40, so the two move 15 px apart horizontally each. Rounding up moves
                        // at least 1 px, even for a 0.4 px overlap.
                        double x = Math.Ceiling(rect.Width / 2);
                        double y = Math.Ceiling(rect.Height / 2);

                        if (x < y)
                        {
                          // The bubble with the smaller X moves left. On equal X, bubble moves
                          // right and bubble2 left.
                          if (bubble.Position.X < bubble2.Position.X)
                          {
                            bubble.Info.XOffset -= x;
                            bubble2.Info.XOffset += x;
                          }
                          else
                          {
                            bubble.Info.XOffset += x;
                            bubble2.Info.XOffset -= x;
                          }
                        }
                        else
                        {
                          if (bubble.Position.Y < bubble2.Position.Y)
                          {
                            bubble.Info.YOffset -= y;
                            bubble2.Info.YOffset += y;
                          }
                          else
                          {
                            bubble.Info.YOffset += y;
                            bubble2.Info.YOffset -= y;
                          }
                        }

                        collisionCount++;

                        bubble.DoPositionUpdate();
                        bubble2.DoPositionUpdate();
                      }
                    }
                  }
                }
              }
              waitEvent.Set();
            }));
            waitEvent.WaitOne();
            System.Threading.Thread.Sleep(25);
          }
          _AutoArrangeInProgress = false;
        };
      work.RunWorkerAsync();
    }

    public void AutoArrangeBubbles(bool resetLocations)
    {
      AutoArrange(resetLocations);
    }

    private Rect GetBubbleRect(TutorialBubble a)
    {
      // Uses the Canvas.Left and Canvas.Top set on the bubble plus its laid-out size, which is 0
      // before layout.
      Point upperLeft = new Point(Canvas.GetLeft(a), Canvas.GetTop(a));
      Point lowerRight = new Point(upperLeft.X + a.ActualWidth, upperLeft.Y + a.ActualHeight);

      return new Rect(upperLeft, lowerRight);
    }

    private Rect Overlaps(TutorialBubble a, TutorialBubble b)
    {
      Rect aRect = GetBubbleRect(a);
      Rect bRect = GetBubbleRect(b);
      // Rect is a struct, and Intersect changes this copy. With no overlap it becomes Rect.Empty.
      aRect.Intersect(bRect);

      return aRect;
    }

    #endregion Auto Arrange

    /// <summary>
    /// This method is called when new host windows are added/removed from the system, it re-calculates
    /// the z-index values of all host windows.
    /// </summary>
    public void RefreshBubbleHostWindows()
    {
      foreach (TutorialBubble bubble in this._OpenBubbles.Values)
      {
        bubble.RefreshHostWindow();
      }
    }

    private TutorialInfo CheckElement(UIElement element)
    {
      // Monitor locks are reentrant, so callers already holding _Lock can call this.
      lock (_Lock)
      {
        if (!_ElementToInfo.ContainsKey(element))
          _ElementToInfo.Add(element, new TutorialInfo(element));
        return _ElementToInfo[element];
      }
    }

    private TutorialInfo GetInfoByTag(string tag)
    {
      lock (_Lock)
      {
        if (_TagToInfo.ContainsKey(tag))
          return _TagToInfo[tag];
        return null;
      }
    }

    /// <summary>
    /// Remove all UIElement references, clean all instance variables of this class.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // Suppress finalization.
      GC.SuppressFinalize(this);
    }
    
    /// <summary>
    /// Remove all UIElement references, clean all instance variables of this class.
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {

      // Repeat calls do nothing.
      if (_Disposed)
        return;

      _OpenBubbles.Clear();

      if (PopupCanvasWindowReference != null)
      {
        PopupCanvasWindowReference.Close();
        PopupCanvasWindowReference = null;
      }

      // The shared drag listener is disposed here too, so its fabric subscriptions end with this
      // manager.
      TutorialManagerDragListener.Instance.OutsideDragStarted -= Instance_OutsideDragStarted;
      TutorialManagerDragListener.Instance.OutsideDragStopped -= Instance_OutsideDragStopped;
      TutorialManagerDragListener.Instance.Dispose();

      _Disposed = true;
    }
  }
}
