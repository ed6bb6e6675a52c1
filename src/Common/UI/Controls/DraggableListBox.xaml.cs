/*
 * Shows the bound Items collection as a reorderable, horizontally laid out strip, with one
 * container per item held in ListContent and indexed by the _ItemsToContainers map. Assigning
 * Items rebuilds the strip and subscribes to the collection, so later Add, Remove and Move
 * notifications insert, animate out or shift the matching containers. During a drag, the hover
 * handlers of each item and this control's DragOver keep one DraggableListDragTarget placeholder
 * that records the Items index a drop should produce. A drop on that placeholder, on an item or
 * past either end of the strip goes through DragDrop, which calls Items.Move and so comes back
 * through the collection handler. Near the strip's edges a BackgroundWorker scrolls the
 * ScrollViewer, and a 50 ms timer stops that scrolling once the drag leaves above or below the
 * control.
 */
using Keysight.BenchVue.Common.UI.Controls;
using Keysight.BenchVue.Common.UI.Converters;
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.Timers;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for DraggableListBox.xaml
    /// </summary>
    public partial class DraggableListBox : System.Windows.Controls.UserControl
    {
        #region Fields

        /// <summary>
        /// Per-instance identifier, written into every container's MyListBox when MakeNewItem
        /// creates it.
        /// </summary>
        private string _MyGUID;
        /// <summary>
        /// Counts TemplateRefreshComplete callbacks since the last template change; when it reaches
        /// Items.Count the selection visuals are re-applied.
        /// </summary>
        private int _TemplateChangeCount;
        /// <summary>
        /// Data item to container map, keyed by the item's own Equals and GetHashCode, so an item
        /// that appears twice in Items makes Dictionary.Add throw when its second container is
        /// made.
        /// </summary>
        private Dictionary<object, DraggableListItemContainer> _ItemsToContainers = new Dictionary<object, DraggableListItemContainer>();
        /// <summary>
        /// Monitor locks are reentrant, so methods that take this lock can call one another on the
        /// same thread, as in HandleItemsListChanged calling ClearList and CreateList.
        /// </summary>
        private object _ItemsLock = new object();

        // saving this lets us restore the prior selection in
        // response to various control operations
        private object _PreviouslySelectedItem;

        /// <summary>
        /// The current auto-scroll worker. StartScrollWorker replaces it on every call, and the
        /// worker it replaces is only asked to cancel.
        /// </summary>
        private BackgroundWorker _ScrollWorker;

        /// <summary>
        /// Started when a drag leaves above or below the control and stopped by DragOver on any
        /// item or placeholder, so scrolling stops only if the pointer stays outside for a whole
        /// interval.
        /// </summary>
        private System.Timers.Timer overallDragLeaveTimer;

        /// <summary>
        /// The single placeholder that hover handling tracks in ListContent, or null when there is
        /// none.
        /// </summary>
        private DraggableListDragTarget dragTarget;

        #endregion

        #region Public Properties

        #region ItemTemplate (DependencyProperty)

        /// <summary>
        /// Changing the template re-templates every existing container through
        /// HandleTemplateChanged.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate",
            typeof(System.Windows.DataTemplate),
            typeof(DraggableListBox),
            new UIPropertyMetadata(null, HandleItemTemplateChanged));

        public System.Windows.DataTemplate ItemTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Static callback; it forwards to the instance that owns the changed value.
        /// </summary>
        public static void HandleItemTemplateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sys = obj as DraggableListBox;
            sys.HandleTemplateChanged();
        }

        /// <summary>
        /// Drops containers whose items have left Items before the loop, so the count of
        /// completions it waits for matches the containers still alive. Each container is
        /// deselected and re-templated, and the selection comes back in
        /// DraggableListBox_TemplateRefreshComplete.
        /// </summary>
        private void HandleTemplateChanged()
        {
            lock (_ItemsLock)
            {
                HandleStaleContainers();
                _TemplateChangeCount = 0;
                for (int i = 0; i < _ItemsToContainers.Keys.Count; i++)
                {
                    var itm = _ItemsToContainers.Keys.ElementAt(i);
                    _ItemsToContainers[itm].DeselectContainer();
                    // The handler is attached before RefreshTemplate, so a completion raised
                    // during that call is still counted.
                    _ItemsToContainers[itm].TemplateRefreshComplete += DraggableListBox_TemplateRefreshComplete;
                    _ItemsToContainers[itm].RefreshTemplate(ItemTemplate);
                }
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Each container unhooks itself after it reports, so the next template change can
        /// subscribe again without counting one container twice. With 3 items, the third completion
        /// brings the count to 3 and re-runs SelectedItemChanged, which reselects the container
        /// that HandleTemplateChanged deselected.
        /// </summary>
        private void DraggableListBox_TemplateRefreshComplete(object sender, EventArgs e)
        {
            _TemplateChangeCount++;
            (sender as DraggableListItemContainer).TemplateRefreshComplete -= DraggableListBox_TemplateRefreshComplete;
            if (_TemplateChangeCount >= Items.Count)
            {
                SelectedItemChanged();
            }
        }
        #endregion

        #region SelectedItem (DependencyProperty)

        /// <summary>
        /// Setting this marks the matching container as selected and clears all the others.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem",
            typeof(Object),
            typeof(DraggableListBox),
            new UIPropertyMetadata(null, HandleSelectedItemChanged));

        //something gives us a new selecteditem
        public object SelectedItem
        {
            get { return (System.Object)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The old value is kept before the containers are re-synced.
        /// </summary>
        public static void HandleSelectedItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sys = obj as DraggableListBox;
            sys._PreviouslySelectedItem = args.OldValue;
            sys.SelectedItemChanged();
        }

        #endregion

        #region Items (DependencyProperty)

        /// <summary>
        /// Assigning a new collection rebuilds every container; edits made to the collection
        /// afterwards arrive through newList_CollectionChanged.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            "Items",
            typeof(ObservableCollection<object>),
            typeof(DraggableListBox),
            new UIPropertyMetadata(null, HandleItemsChanged));

        public System.Collections.ObjectModel.ObservableCollection<object> Items
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static void HandleItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sys = obj as DraggableListBox;
            sys.HandleItemsListChanged(args.NewValue as ObservableCollection<object>, args.OldValue as ObservableCollection<object>);
        }

        /// <summary>
        /// With a new list, the control subscribes to it and rebuilds from scratch. Setting Items
        /// to null leaves the current containers in place and only unsubscribes the old list, so
        /// that list's later edits no longer reach this control.
        /// </summary>
        private void HandleItemsListChanged(ObservableCollection<object> newList, ObservableCollection<object> oldList)
        {
            lock (_ItemsLock)
            {
                if (newList != null)
                {
                    // this is how we are notified when random list related junk changes, especially list count!
                    newList.CollectionChanged += newList_CollectionChanged;

                    // CreateList reads the Items property, which already holds the new value when
                    // this callback runs. Passing null means no container bounces on a full
                    // rebuild.
                    ClearList();
                    CreateList(null);
                    CalculateTabGrid();
                }

                if (oldList != null)
                {
                    oldList.CollectionChanged -= newList_CollectionChanged;
                }
            }

        }

        /// <summary>
        /// CleanList runs first so the indices of ListContent.Children line up with the indices of
        /// Items again. The Move branch below indexes Children directly with the collection's
        /// indices.
        /// </summary>
        private void newList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (_ItemsLock)
            {
                CleanList();

                // A Move shifts the existing container instead of rebuilding it, which keeps its
                // state and its bitmap preview.
                if (e.Action == NotifyCollectionChangedAction.Move)
                {
                    // A move to the same index changes nothing, so the handler returns before the
                    // stale-container check.
                    if (e.OldStartingIndex == e.NewStartingIndex)
                    {
                        return;
                    }

                    // After the removal Children is one shorter, so NewStartingIndex in the
                    // shorter list is the final slot. Children [A,B,C,D], move 1 to 3: removing B
                    // gives [A,C,D], 3 is not less than Count 3, so B is appended, giving
                    // [A,C,D,B]. Move 3 to 0: removing D gives [A,B,C], and inserting at 0 gives
                    // [D,A,B,C].
                    DraggableListItemContainer toMove = ListContent.Children[e.OldStartingIndex] as DraggableListItemContainer;
                    ListContent.Children.Remove(toMove);

                    // Both branches insert at NewStartingIndex when it falls inside the shortened
                    // list and append when it does not.
                    if (e.OldStartingIndex < e.NewStartingIndex)
                    {
                        if (e.NewStartingIndex < ListContent.Children.Count)
                        {
                            ListContent.Children.Insert(e.NewStartingIndex, toMove);
                        }
                        else
                        {
                            ListContent.Children.Add(toMove);
                        }
                    }
                    else
                    {
                        if (e.NewStartingIndex < ListContent.Children.Count)
                        {
                            ListContent.Children.Insert(e.NewStartingIndex, toMove);
                        }
                        else
                        {
                            ListContent.Children.Add(toMove);
                        }
                    }
                    // The moved container becomes the selection, so a drag reorder and a Move made
                    // from outside both leave the moved item selected.
                    toMove.SelectContainer();
                    SelectedItem = toMove.DataContext;
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    // The container of the first removed item is looked up and animated out. Its
                    // Dead event calls toDrop_Dead, which takes it out of Children when the
                    // animation ends.
                    DraggableListItemContainer toDrop = _ItemsToContainers[e.OldItems[0]];

                    toDrop.Dead += toDrop_Dead;

                    // A container still being dragged first ends its drag and then shrinks with
                    // the same argument as the plain case.
                    if (toDrop.DragInProgress)
                    {
                        toDrop.CleanUpDrag();
                        toDrop.ShrinkAndDie(true);
                    }
                    else
                    {
                        // With AnimateLeft and a ZipTarget set, the container moves and fades
                        // toward that element while it shrinks.
                        if (RemoveBehavior == DraggableListRemoveBehavior.AnimateLeft && ZipTarget != null)
                        {
                            toDrop.MoveAndFadeToElement(ZipTarget);

                            toDrop.ShrinkAndDie(false);
                        }
                        else
                        {
                            toDrop.ShrinkAndDie(true);
                        }
                    }
                    // Map entries go at once while the visuals stay until Dead, so GetUIElement
                    // already returns null for a container that is still shrinking.
                    foreach (var it in e.OldItems.Cast<Object>())
                    {
                        _ItemsToContainers.Remove(it);
                    }
                    CalculateTabGrid();
                }
                else if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Children can hold placeholders and separators, so Items indices are not
                    // always Children indices. The code anchors on the container of the item just
                    // after the added block. Items after adding [A,X,B] with NewStartingIndex 1
                    // and one new item: 1+1=2 < 3 and Items[2] is B, so insertAt is B's slot in
                    // Children. For [A,B,X], 2+1=3 >= 3, so insertAt is the end of Children.
                    // Otherwise the raw NewStartingIndex is used.
                    int insertAt = e.NewStartingIndex;
                    DraggableListItemContainer nextContainer;
                    if (e.NewStartingIndex >= 0 && e.NewStartingIndex + e.NewItems.Count < Items.Count
                        && _ItemsToContainers.TryGetValue(Items[e.NewStartingIndex + e.NewItems.Count], out nextContainer))
                    {
                        insertAt = ListContent.Children.IndexOf(nextContainer);
                    }
                    else if (e.NewStartingIndex >= 0 && e.NewStartingIndex + e.NewItems.Count >= Items.Count)
                    {
                        insertAt = ListContent.Children.Count;
                    }
                    foreach (var it in e.NewItems.Cast<Object>())
                    {
                        InsertNewItem(it, insertAt);
                    }
                    CalculateTabGrid();
                }

                // After any action, map entries whose items are no longer in Items are removed
                // along with their containers.
                HandleStaleContainers();
            }
        }
        #endregion

        #region ViewWindowSize (DependencyProperty)

        public static readonly DependencyProperty ViewWindowSizeProperty = DependencyProperty.Register(
            "ViewWindowSize",
            typeof(int),
            typeof(DraggableListBox),
            new UIPropertyMetadata(0, ViewWindowSizeChanged));

        public int ViewWindowSize
        {
            get { return (int)GetValue(ViewWindowSizeProperty); }
            set { SetValue(ViewWindowSizeProperty, value); }
        }

        public static void ViewWindowSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sys = obj as DraggableListBox;
            sys.HandleViewWindowSizeChanged(args.OldValue, args.NewValue);
        }

        private void HandleViewWindowSizeChanged(object oldValue, object newValue)
        {
            var oldVal = (int)oldValue;
            var newVal = (int)newValue;

            CalculateTabGrid();
        }
        #endregion

        public void CalculateTabGrid()
        {
        }

        #region RemoveBehavior (DependencyProperty)

        /// <summary>
        /// Read when an item is removed. AnimateLeft has effect only when ZipTarget is also set.
        /// </summary>
        public static readonly DependencyProperty RemoveBehaviorProperty = DependencyProperty.Register(
            "RemoveBehavior",
            typeof(DraggableListRemoveBehavior),
            typeof(DraggableListBox),
            new UIPropertyMetadata(DraggableListRemoveBehavior.Standard, RemoveBehaviorChanged));

        public DraggableListRemoveBehavior RemoveBehavior
        {
            get { return (DraggableListRemoveBehavior)GetValue(RemoveBehaviorProperty); }
            set { SetValue(RemoveBehaviorProperty, value); }
        }

        public static void RemoveBehaviorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sys = obj as DraggableListBox;
            sys.HandleRemoveBehaviorChanged(args.OldValue, args.NewValue);
        }

        private void HandleRemoveBehaviorChanged(object oldValue, object newValue)
        {
            var oldVal = (DraggableListRemoveBehavior)oldValue;
            var newVal = (DraggableListRemoveBehavior)newValue;
        }
        #endregion

        #region ZipTarget (DependencyProperty)

        /// <summary>
        /// Element that removed containers travel toward under AnimateLeft. It has no change
        /// callback and is read at the moment of removal.
        /// </summary>
        public static readonly DependencyProperty ZipTargetProperty = DependencyProperty.Register(
            "ZipTarget",
            typeof(System.Windows.UIElement),
            typeof(DraggableListBox),
            new PropertyMetadata(null, null));

        public System.Windows.UIElement ZipTarget
        {
            get { return (System.Windows.UIElement)GetValue(ZipTargetProperty); }
            set { SetValue(ZipTargetProperty, value); }
        }
        #endregion

        #region RejectedDropCommand (DependencyProperty)

        /// <summary>
        /// Executed by CareAboutDrag when raiseRejected is true. It gets null when the drag holds
        /// no container and the container's DataContext when the container belongs to another
        /// parent.
        /// </summary>
        public static readonly DependencyProperty RejectedDropCommandProperty = DependencyProperty.Register(
            "RejectedDropCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(DraggableListBox),
            new PropertyMetadata(null, null));

        public System.Windows.Input.ICommand RejectedDropCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(RejectedDropCommandProperty); }
            set { SetValue(RejectedDropCommandProperty, value); }
        }
        #endregion

        #region IsLocked (DependencyProperty)

        /// <summary>
        /// While true, the control's own DragLeave, DragOver, Drop and MouseUp handlers are
        /// detached.
        /// </summary>
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register(
            "IsLocked",
            typeof(bool),
            typeof(DraggableListBox),
            new UIPropertyMetadata(false, IsLockedChanged));

        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        public static void IsLockedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var sys = obj as DraggableListBox;
            sys.HandleIsLockedChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// A dependency property runs its callback only when the value really changes, so attaching
        /// and detaching alternate. The default false matches the handlers the constructor
        /// attaches, so these four never end up attached twice.
        /// </summary>
        private void HandleIsLockedChanged(object oldValue, object newValue)
        {
            var oldVal = (bool)oldValue;
            var newVal = (bool)newValue;
            if (!newVal)
            {
                this.DragLeave += DraggableListBox_DragLeave;
                this.DragOver += DraggableListBox_DragOver;
                this.Drop += DraggableListBox_Drop;
                this.MouseUp += DraggableListBox_MouseUp;

            }
            else
            {
                this.DragLeave -= DraggableListBox_DragLeave;
                this.DragOver -= DraggableListBox_DragOver;
                this.Drop -= DraggableListBox_Drop;
                this.MouseUp -= DraggableListBox_MouseUp;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Attaches the four drag and mouse handlers, matching IsLocked's default of false, and
        /// prepares the leave timer.
        /// </summary>
        public DraggableListBox()
        {
            InitializeComponent();
            _MyGUID = Guid.NewGuid().ToString();
            this.DragLeave += DraggableListBox_DragLeave;
            this.DragOver += DraggableListBox_DragOver;
            this.Drop += DraggableListBox_Drop;
            this.MouseUp += DraggableListBox_MouseUp;
            this.Loaded += DraggableListBox_Loaded;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler stops the
            // timer, making each Start fire at most once, and marshals StopScrollWorker onto the
            // UI thread through the Dispatcher.
            overallDragLeaveTimer = new System.Timers.Timer();
            overallDragLeaveTimer.Interval = 50;
            overallDragLeaveTimer.Elapsed += (a, b) =>
            {
                overallDragLeaveTimer.Stop();
                Dispatcher.BeginInvoke(new Action(() => { StopScrollWorker(); }));
            };
        }

        /// <summary>
        /// CalculateTabGrid is called once the control is loaded.
        /// </summary>
        private void DraggableListBox_Loaded(object sender, RoutedEventArgs e)
        {
            CalculateTabGrid();
        }

        /// <summary>
        /// Returns the container showing dataContext, or null when none is mapped. dataContext must
        /// not be null, because Dictionary.ContainsKey throws on a null key.
        /// </summary>
        public UIElement GetUIElement(object dataContext)
        {
            lock (_ItemsLock)
            {
                if (_ItemsToContainers.ContainsKey(dataContext))
                {
                    return _ItemsToContainers[dataContext];
                }
            }
            return null;
        }

        #region Event Handlers

        /// <summary>
        /// Hit-tests the click against each container's bounds in this control's coordinates. A
        /// click outside every container clears the selection.
        /// </summary>
        private void DraggableListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            StopScrollWorker();

            Point y = e.GetPosition(this);
            Point z;
            object found = null;

            lock (_ItemsLock)
            {
                foreach (var tag in _ItemsToContainers.Keys)
                {
                    try
                    {
                        // TransformToAncestor throws when the container is not a descendant of
                        // this control. Such containers are logged and skipped.
                        z = _ItemsToContainers[tag].TransformToAncestor(this).Transform(new Point(0, 0));
                    }
                    catch (Exception ex)
                    {
                        BenchVueLogger.Instance.Log("[DraggableListBox.MouseUp] {0} {1}", ex.Message, ex.StackTrace);
                        continue;
                    }
                    
                    // Edges count as hits: a container at (100,0) with width 80 and height 40
                    // contains a click at (180,20).
                    if (z.X <= y.X && z.X + _ItemsToContainers[tag].ActualWidth >= y.X && z.Y <= y.Y && z.Y + _ItemsToContainers[tag].ActualHeight >= y.Y)
                    {
                        found = tag;
                        break;
                    }
                }
            }

            if (found == null)
            {
                SelectedItem = null;
            }
        }

        /// <summary>
        /// Handles a drop on the control itself rather than on a placeholder or an item. An event
        /// already marked Handled, as newTarget_Dropped does, is ignored.
        /// </summary>
        private void DraggableListBox_Drop(object sender, DragEventArgs e)
        {
            StopScrollWorker();

            if (e.Handled)
            {
                return;
            }
            if (!CareAboutDrag(e, true))
            {
                return;
            }

            // Building an instance only to read its Type gives the same data-format key as
            // typeof(DraggableListItemContainer).
            DraggableListItemContainer toDrop = (DraggableListItemContainer)e.Data.GetData(new DraggableListItemContainer().GetType());

            if (!AmIParent(toDrop))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            lock (_ItemsLock)
            {
                Point xy = e.GetPosition(this);

                // Items must be non-empty here, since the first and last entries are read
                // directly.
                object lastTag = Items[Items.Count - 1];
                object firstTag = Items[0];

                Point lastXy = _ItemsToContainers[lastTag].TransformToAncestor(this).Transform(new Point(0, 0));
                Point firstXy = _ItemsToContainers[firstTag].TransformToAncestor(this).Transform(new Point(0, 0));

                int dropIndex = 0; //where we want to stuff the thing
                int fromIndex = 0; //where it was before

                // Past the right edge of the last container the drop goes to the end, and at or
                // left of the first container's left edge it goes to index 0. Anywhere between,
                // the placeholder's DropIndex decides, or the drag ends when there is no
                // placeholder. Last container at x=400 with width 100: a drop at x=520 gives
                // Items.Count.
                if (xy.X > lastXy.X + _ItemsToContainers[lastTag].ActualWidth)
                {
                    dropIndex = Items.Count;
                }
                else if (xy.X <= firstXy.X)
                {
                    dropIndex = 0;
                }
                else
                {
                    if (dragTarget != null)
                    {
                        newTarget_Dropped(dragTarget, e);
                        return;
                    }
                    else
                    {
                        RemoveDragTarget();
                        return;
                    }
                }

                if (toDrop == null) return;

                // A negative index means the dragged item has already left Items, so nothing
                // moves.
                fromIndex = Items.IndexOf(toDrop.DataContext);
                if (fromIndex < 0)
                {
                    return;
                }

                // A dropIndex of Items.Count makes DragDrop move the item to the last position.
                DragDrop(dropIndex, fromIndex, toDrop);
            }
        }

        /// <summary>
        /// Accepts only this control's own containers and sets the Move effect. It also picks an
        /// auto-scroll speed from the pointer's X position and shows an end-of-list placeholder
        /// once the pointer passes the last item.
        /// </summary>
        private void DraggableListBox_DragOver(object sender, DragEventArgs e)
        {
            DraggableListItemContainer dragged = null;
            if (!CareAboutDrag(e, false))
            {
                return;
            }
            try
            {
                dragged = (DraggableListItemContainer)e.Data.GetData(new DraggableListItemContainer().GetType());
            }
            catch (Exception) { }

            if (dragged == null)
            {
                // if we don't know about it, no go on the move
                e.Effects = System.Windows.DragDropEffects.None;
                return;
            }

            e.Effects = System.Windows.DragDropEffects.Move;
            e.Handled = true;
            lock (_ItemsLock)
            {
                Point y = e.GetPosition(this);

                object lastTag = Items[Items.Count - 1];

                Point lastZ = _ItemsToContainers[lastTag].TransformToAncestor(this).Transform(new Point(0, 0));

                ScrollViewer sv = ScrollViewer;
                Point p = e.GetPosition(sv);

                // DragOver fires repeatedly, so each call cancels the running worker and starts
                // another at the current speed. On the left, within 25 px scrolls 30 per tick, 25
                // to 50 px scrolls 20, and 50 to 100 px scrolls 10. Within 100 px of the right
                // edge the strip scrolls right, and elsewhere scrolling stops.
                if (y.X < 25)
                {
                    StartScrollWorker(-30);
                }
                else if (y.X < 50)
                {
                    StartScrollWorker(-20);
                }
                else if (y.X < 100)
                {
                    StartScrollWorker(-10);
                }
                else if (ActualWidth - 100 < y.X)
                {
                    StartScrollWorker(10);
                }
                else if (ActualWidth - 50 < y.X)
                {
                    StartScrollWorker(20);
                }
                else if (ActualWidth - 25 < y.X)
                {
                    StartScrollWorker(30);
                }
                else
                {
                    StopScrollWorker();
                }

                // A placeholder is added only when none exists and the last container is not the
                // one being dragged. Its DropIndex of Items.Count means "move to the end".
                if (y.X > lastZ.X + _ItemsToContainers[lastTag].ActualWidth && _ItemsToContainers[lastTag] != dragged && dragTarget == null)
                {
                    AddDragTarget(Items.Count - 1, e, Items.Count);
                }
            }
        }

        /// <summary>
        /// The previous worker only gets a cancel request and exits at its next loop check. Each
        /// worker receives itself as an argument, so it checks its own flag rather than the field
        /// that now points to its replacement.
        /// </summary>
        private void StartScrollWorker(int increment)
        {
            if (_ScrollWorker != null)
            {
                _ScrollWorker.CancelAsync();
            }

            _ScrollWorker = new BackgroundWorker();
            _ScrollWorker.DoWork += _ScrollWorker_DoWork;
            _ScrollWorker.WorkerSupportsCancellation = true;
            _ScrollWorker.RunWorkerAsync(new object[] { _ScrollWorker, increment });
        }

        private void StopScrollWorker()
        {
            if (_ScrollWorker != null)
            {
                _ScrollWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on a background thread and queues one scroll step on the UI thread every 50 ms,
        /// touching the ScrollViewer only inside the queued action. The offset is clamped at both
        /// ends, and the worker cancels itself there: with offset 15 and increment -30, the sum -15
        /// is below 0, so the offset becomes 0 and the loop ends.
        /// </summary>
        private void _ScrollWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var me = ((object[])e.Argument)[0] as BackgroundWorker;
            var increment = (int)((object[])e.Argument)[1];
            while (!me.CancellationPending)
            {
                Utility.BeginInvokeSafe(new Action(() =>
                {
                    if (ScrollViewer.HorizontalOffset + increment < 0)
                    {
                        me.CancelAsync();
                        ScrollViewer.ScrollToHorizontalOffset(0);
                    }
                    else if (ScrollViewer.HorizontalOffset + increment > ScrollViewer.ScrollableWidth)
                    {
                        me.CancelAsync();
                        ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.ScrollableWidth);
                    }
                    else
                    {
                        ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + increment);
                    }
                    // ScrollToHorizontalOffset takes effect at the next layout pass, so forcing
                    // layout lets the next tick read the updated HorizontalOffset.
                    ScrollViewer.UpdateLayout();
                }));
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// A leave whose Y stays within 0 to ActualHeight is ignored. Leaving above or below starts
        /// the timer, which any DragOver on an item or placeholder stops again, so scrolling ends
        /// only when the pointer really stays out.
        /// </summary>
        private void DraggableListBox_DragLeave(object sender, DragEventArgs e)
        {
            if (!CareAboutDrag(e, false))
            {
                return;
            }
            Point pt = e.GetPosition(this);
            if (pt.Y > ActualHeight || pt.Y < 0)
            {
                overallDragLeaveTimer.Start();
            }
        }

        #endregion

        #region List Setup Handling

        /// <summary>
        /// Empties both the visual strip, including placeholders and separators, and the map, so
        /// the two stay consistent before a rebuild.
        /// </summary>
        void ClearList()
        {
            lock (_ItemsLock)
            {
                ListContent.Children.Clear();
                _ItemsToContainers.Clear();
            }
        }

        /// <summary>
        /// Creates a container for every entry of Items, in order. Entries also found in newItems
        /// get a bounce animation, and with null none do.
        /// </summary>
        void CreateList(IList newItems)
        {
            lock (_ItemsLock)
            {
                foreach (var bec in Items)
                {
                    if (newItems != null)
                        AddNewItem(bec, newItems.Contains(bec));
                    else
                        AddNewItem(bec, false);
                }
            }
        }

        /// <summary>
        /// Appends the new container to the end of the strip.
        /// </summary>
        private void AddNewItem(object obj, bool bounce)
        {
            DraggableListItemContainer newItem = MakeNewItem(obj);
            ListContent.Children.Add(newItem);
            if (bounce)
            {
                newItem.Bounce();
            }
        }

        /// <summary>
        /// Prepares the bounce before inserting; an index past the end appends. Exceptions are
        /// swallowed, so an item whose container cannot be made, for instance a duplicate key in
        /// the map, ends up with no container.
        /// </summary>
        private void InsertNewItem(object obj, int index)
        {
            lock (_ItemsLock)
            {
                try
                {
                    DraggableListItemContainer newItem = MakeNewItem(obj);
                    newItem.PreBounce();
                    if (index < ListContent.Children.Count)
                    {
                        ListContent.Children.Insert(index, newItem);
                    }
                    else
                    {
                        ListContent.Children.Add(newItem);
                    }
                }
                catch (Exception)
                {
                }
            }
        }



        /// <summary>
        /// Walks Items and selects the container whose item Equals SelectedItem, deselecting all
        /// the others. A null SelectedItem deselects every container, and a null Items does
        /// nothing.
        /// </summary>
        private void SelectedItemChanged()
        {
            lock (_ItemsLock)
            {
                if (Items == null)
                {
                    return;
                }
                foreach (var o in Items)
                {
                    if (_ItemsToContainers.ContainsKey(o))
                    {
                        if (!o.Equals(SelectedItem))
                        {
                            _ItemsToContainers[o].DeselectContainer();
                        }
                        else
                        {
                            _ItemsToContainers[o].SelectContainer();
                        }
                    }
                }
                CalculateTabGrid();
            }
        }

        /// <summary>
        /// Wires the container's six events to this control, binds and templates it, and registers
        /// it in the map. Adding it to Children is left to the caller.
        /// </summary>
        private DraggableListItemContainer MakeNewItem(object obj)
        {
            DraggableListItemContainer newInst = new DraggableListItemContainer();
            newInst.MyListBox = _MyGUID;
            newInst.Dropped += newInst_Dropped;
            newInst.DragOverBefore += newInst_DragOverBefore;
            newInst.DragOverAfter += newInst_DragOverAfter;
            newInst.DragStarted += newInst_DragStarted;
            newInst.Selected += newInst_Selected;
            newInst.DragMissed += newInst_DragMissed;
            newInst.DataContext = obj;
            newInst.InitializeItem(obj, ItemTemplate);
            _ItemsToContainers.Add(obj, newInst);
            // == on object compares references, so a boxed value equal in content is not selected
            // here. SelectedItemChanged, which uses Equals, selects it later.
            if (SelectedItem == obj)
            {
                newInst.SelectContainer();
            }

            return newInst;
        }

        /// <summary>
        /// Stops scrolling and removes the placeholder at once, without animation.
        /// </summary>
        private void newInst_DragMissed(object sender, EventArgs e)
        {
            StopScrollWorker();
            RemoveDragTarget(false);
        }

        /// <summary>
        /// Clears the dragging state of every other container, then puts a placeholder at the
        /// dragged item's own index, shown without delay. Dropping there is a no-op, because
        /// DragDrop sees equal indices. The sender is passed as the source, so the placeholder does
        /// not depend on e, which may not be a DragEventArgs.
        /// </summary>
        private void newInst_DragStarted(object sender, EventArgs e)
        {
            var thisDataContext = ((DraggableListItemContainer)sender).DataContext;

            lock (_ItemsLock)
            {
                foreach (var key in _ItemsToContainers.Keys)
                {
                    if (key != thisDataContext)
                    {
                        _ItemsToContainers[key].ClearDragging();
                    }
                }

                AddDragTarget(Items.IndexOf(thisDataContext), e as DragEventArgs, Items.IndexOf(thisDataContext), sender as DraggableListItemContainer, true);
            }

        }

        /// <summary>
        /// Setting SelectedItem runs the dependency property callback, which updates every
        /// container's visuals.
        /// </summary>
        private void newInst_Selected(object sender, EventArgs e)
        {
            SelectedItem = ((DraggableListItemContainer)sender).DataContext;
        }

        /// <summary>
        /// dropIndex is the hovered item's position in Items and dragIndex is the Children slot
        /// just after it, clamped to the end of the strip.
        /// </summary>
        private void newInst_DragOverAfter(object sender, EventArgs e)
        {
            overallDragLeaveTimer.Stop();

            //when the drag is over the right side of an item
            DraggableListItemContainer dragged = (DraggableListItemContainer)((DragEventArgs)e).Data.GetData(new DraggableListItemContainer().GetType());

            if (!CareAboutDrag((DragEventArgs)e, false))
            {
                return;
            }

            lock (_ItemsLock)
            {
                //where we want to stuff the thing
                int dropIndex = Items.IndexOf(((DraggableListItemContainer)sender).DataContext);

                //where it was before
                int fromIndex = Items.IndexOf(dragged.DataContext);

                int dragIndex = ListContent.Children.IndexOf((DraggableListItemContainer)sender) + 1;
                if (dragIndex >= ListContent.Children.Count)
                {
                    dragIndex = ListContent.Children.Count;
                }

                // Coming from the right, the dropped item must land one past the hovered item.
                // Items [A,B,C,D], dragging D over the right half of B: dropIndex becomes 2, and
                // Move(3,2) gives [A,B,D,C]. Dragging A from the left keeps dropIndex 1, and
                // Move(0,1) gives [B,A,C,D].
                if (dropIndex < Items.Count - 1) // Not the last item
                {
                    //not the drag target, no change
                    if (dragIndex >= ListContent.Children.Count || ListContent.Children[dragIndex] == dragTarget)
                    {
                        return;
                    }

                    //if it wasn't the drop target, it's now the one being dropped, increment the index
                    if (fromIndex > dropIndex)
                    {
                        dropIndex += 1;
                        // When a separator follows the hovered item, the placeholder goes after
                        // it, limited to the last valid slot.
                        if (ListContent.Children[dragIndex] is DraggableListBoxSeparator)
                        {
                            dragIndex += 1;
                            if (dragIndex >= ListContent.Children.Count)
                            {
                                dragIndex -= 1;
                            }
                        }
                    }

                    //target now goes ahead one, remove and redraw/re-place
                    RemoveDragTarget();
                    AddDragTarget(dragIndex, e as DragEventArgs, dropIndex);
                }
                else
                {
                    // Over the last item, the placeholder goes at the end, or in front of a
                    // trailing separator, with DropIndex Items.Count.
                    if (ListContent.Children[ListContent.Children.Count - 1] == dragTarget)
                    {
                        return;
                    }
                    RemoveDragTarget();
                    if (ListContent.Children[ListContent.Children.Count - 1] is DraggableListBoxSeparator)
                    {
                        dragIndex = ListContent.Children.Count - 1;
                    }
                    else
                    {
                        dragIndex = ListContent.Children.Count;
                    }

                    AddDragTarget(dragIndex, e as DragEventArgs, Items.Count);
                }
            }
        }


        /// <summary>
        /// Mirror of newInst_DragOverAfter for the left half of an item. Here dragIndex starts at
        /// the hovered container's own Children slot.
        /// </summary>
        private void newInst_DragOverBefore(object sender, EventArgs e)
        {
            overallDragLeaveTimer.Stop();

            //when the drag is over the left side of an item
            if (!CareAboutDrag((DragEventArgs)e, false))
            {
                return;
            }

            DraggableListItemContainer dragged = (DraggableListItemContainer)((DragEventArgs)e).Data.GetData(new DraggableListItemContainer().GetType());
            lock (_ItemsLock)
            {
                //where we want to stuff the thing
                int dropIndex = Items.IndexOf(((DraggableListItemContainer)sender).DataContext);

                //where it was before
                int fromIndex = Items.IndexOf(dragged.DataContext);

                //where the drag target would be
                int dragIndex = ListContent.Children.IndexOf((DraggableListItemContainer)sender);


                // Over the first item, the placeholder goes at slot 0, or just after a leading
                // separator, with DropIndex 0.
                if (dropIndex == 0) // First item
                {
                    if (ListContent.Children[0] == dragTarget)
                    {
                        return;
                    }

                    // Find where we want to insert the target
                    if (ListContent.Children[0] is DraggableListBoxSeparator)
                    {
                        dragIndex = 1;
                    }
                    else
                    {
                        dragIndex = 0;
                    }

                    //target now goes ahead one, remove and redraw/re-place
                    RemoveDragTarget();
                    AddDragTarget(dragIndex, e as DragEventArgs, 0);

                }
                else if (dropIndex < Items.Count) // Not the last item
                {
                    // Coming from the left, the dropped item must land one before the hovered
                    // item's index. Items [A,B,C,D], dragging A over the left half of C: dropIndex
                    // becomes 1, and Move(0,1) gives [B,A,C,D], so A ends up just before C.
                    if (dragIndex >= ListContent.Children.Count || ListContent.Children[dragIndex - 1] == dragTarget)
                    {
                        return;
                    }

                    //if it wasn't the drop target, it's now the one being dropped, decrement the index
                    if (fromIndex < dropIndex)
                    {
                        dropIndex -= 1;
                        // When a separator precedes the hovered item, the placeholder goes in
                        // front of that separator, and the guard keeps the slot at 0 or above.
                        if (dragIndex > 0 && ListContent.Children[dragIndex - 1] is DraggableListBoxSeparator)
                        {
                            dragIndex -= 1;
                            if (dragIndex < 0)
                            {
                                dragIndex += 1;
                            }
                        }
                    }

                    //target now goes ahead one, remove and redraw/re-place
                    RemoveDragTarget();
                    AddDragTarget(dragIndex, e as DragEventArgs, dropIndex);
                }
            }
        }

        #endregion

        #region Drag Comparator Handling
        /// <summary>
        /// index is a Children slot, while dropIndex is the Items position a drop here produces.
        /// The preview image comes from the given source or else from the drag data. Without a
        /// container there, it returns before inserting and leaves dragTarget unchanged.
        /// </summary>
        private void AddDragTarget(int index, DragEventArgs e, int dropIndex, DraggableListItemContainer source = null, bool showFast = false)
        {
            DraggableListDragTarget newTarget = new DraggableListDragTarget();
            newTarget.Dead += newTarget_Dead;
            newTarget.Dropped += newTarget_Dropped;
            newTarget.DragOver += newTarget_DragOver;
            newTarget.DropIndex = dropIndex;
            if (source == null)
            {
                source = (DraggableListItemContainer)e.Data.GetData(new DraggableListItemContainer().GetType());
                if (source == null)
                {
                    return;
                }
            }
            newTarget.PreviewImage = source.BitmapPreview;
            if (index < ListContent.Children.Count)
            {
                ListContent.Children.Insert(index, newTarget);
            }
            else
            {
                ListContent.Children.Add(newTarget);
            }

            // The hover handlers remove the earlier placeholder before calling this, so the strip
            // holds one placeholder at a time.
            dragTarget = newTarget;

            if (showFast)
            {
                dragTarget.ShowFast();
            }
            else
            {
                dragTarget.Show();
            }
        }

        /// <summary>
        /// Hovering the placeholder keeps the leave timer from ending auto-scroll.
        /// </summary>
        void newTarget_DragOver(object sender, DragEventArgs e)
        {
            overallDragLeaveTimer.Stop();
        }

        /// <summary>
        /// Also called directly by DraggableListBox_Drop. Marking the event Handled makes the
        /// control's own Drop return early when the event bubbles up to it.
        /// </summary>
        private void newTarget_Dropped(object sender, EventArgs e)
        {
            StopScrollWorker();

            if (!CareAboutDrag((DragEventArgs)e, true))
            {
                return;
            }
            DraggableListDragTarget target = sender as DraggableListDragTarget;
            DraggableListItemContainer toDrop = (DraggableListItemContainer)((DragEventArgs)e).Data.GetData(new DraggableListItemContainer().GetType());

            lock (_ItemsLock)
            {
                //where we want to stuff the thing
                int dropIndex = target.DropIndex;

                //where it was before
                int fromIndex = Items.IndexOf(toDrop.DataContext);

                ((DragEventArgs)e).Handled = true;
                DragDrop(dropIndex, fromIndex, toDrop);
            }
        }

        /// <summary>
        /// Equal indices mean the item is already in place, so only the placeholder is removed.
        /// Otherwise Items.Move raises the Move notification on this thread, and
        /// newList_CollectionChanged clears placeholders and shifts the container under the same
        /// reentrant lock. 4 items, fromIndex 1, dropIndex 4: Move(1,3). Exceptions from a bad
        /// index are swallowed.
        /// </summary>
        private void DragDrop(int dropIndex, int fromIndex, DraggableListItemContainer toDrop)
        {
            try
            {
                lock (_ItemsLock)
                {
                    if (dropIndex == fromIndex)
                    {
                        RemoveDragTarget(animate: false);
                    }
                    else
                    {
                        var t = toDrop.DataContext;
                        if (dropIndex >= Items.Count) //last one
                        {
                            Items.Move(fromIndex, Items.Count - 1);
                        }
                        else
                        {
                            Items.Move(fromIndex, dropIndex);
                        }
                        // The Move handler may already have set this same value, and the property
                        // callback does not run for an unchanged value, so the selection visuals
                        // are refreshed explicitly.
                        SelectedItem = t;

                        SelectedItemChanged();
                    }
                }

            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Runs when a removed container's shrink animation ends and takes it out of the strip.
        /// </summary>
        private void toDrop_Dead(object sender, EventArgs e)
        {
            DraggableListItemContainer toRemove = sender as DraggableListItemContainer;

            ListContent.Children.Remove(toRemove);
        }



        /// <summary>
        /// Detaches the three handlers AddDragTarget attached and removes the placeholder.
        /// RemoveDragTarget also calls it directly with null arguments.
        /// </summary>
        void newTarget_Dead(object sender, EventArgs e)
        {
            (sender as DraggableListDragTarget).Dropped -= newTarget_Dropped;
            (sender as DraggableListDragTarget).Dead -= newTarget_Dead;
            (sender as DraggableListDragTarget).DragOver -= newTarget_DragOver;
            ListContent.Children.Remove(sender as UIElement);
        }

        /// <summary>
        /// With animation the placeholder's Kill is called; without it, newTarget_Dead detaches and
        /// removes it immediately. The field is cleared either way, so a new placeholder can be
        /// added while an old one is still animating.
        /// </summary>
        private void RemoveDragTarget(bool animate = true)
        {
            if (animate)
            {
                if (dragTarget != null)
                    dragTarget.Kill();
            }
            else
            {
                if (dragTarget != null)
                    newTarget_Dead(dragTarget, null);
            }
            dragTarget = null;
        }

        private void RemoveItem(object item)
        {
            DraggableListItemContainer toRemove = _ItemsToContainers[item];
            toRemove.Dropped -= newInst_Dropped;
            toRemove.DragOverBefore -= newInst_DragOverBefore;
            toRemove.DragOverAfter -= newInst_DragOverAfter;
            toRemove.Selected -= newInst_Selected;
            _ItemsToContainers.Remove(item);
        }

        /// <summary>
        /// Handles a drop straight onto an item, adjusting the index like the hover handlers do.
        /// Items [A,B,C,D], dropping D after A: 3 &gt; 0, so dropIndex becomes 1, and Move(3,1)
        /// gives [A,D,B,C].
        /// </summary>
        private void newInst_Dropped(object sender, EventArgs e)
        {
            DraggableListItemContainer dropOn = sender as DraggableListItemContainer;
            DragCompleteArgs args = e as DragCompleteArgs;
            DraggableListItemContainer toDrop = args.DraggedInstrument;

            // Containers from another parent are ignored here.
            if (!AmIParent(toDrop))
            {
                return;
            }

            if (toDrop == null) return;

            StopScrollWorker();

            lock (_ItemsLock)
            {
                //where it was before
                int fromIndex = Items.IndexOf(toDrop.DataContext);

                //where we want to stuff the thing
                int dropIndex = Items.IndexOf(dropOn.DataContext);

                if (args.InsertBefore)
                {
                    if (fromIndex < dropIndex)
                    {
                        dropIndex -= 1;
                    }
                    DragDrop(dropIndex, fromIndex, toDrop);
                }
                else
                {
                    if (fromIndex > dropIndex)
                    {
                        dropIndex += 1;
                    }
                    DragDrop(dropIndex, fromIndex, toDrop);
                }
            }
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// This method will make sure all visible objects have a corresponding datacontext; however,
        /// I can't find a way to actually break the program with this mismatch...
        /// </summary>
        private void HandleStaleContainers()
        {
            lock (_ItemsLock)
            {
                bool needsHandling = false;
                // Keys not found in Items lose both their container and their map entry. The i--
                // makes the loop revisit the index that the next key has shifted into.
                for (int i = 0; i < _ItemsToContainers.Keys.Count; i++)
                {
                    if (!Items.Contains(_ItemsToContainers.Keys.ElementAt(i)))
                    {
                        var to_remove = _ItemsToContainers.Keys.ElementAt(i);
                        if (_ItemsToContainers.ContainsKey(to_remove))
                        {
                            ListContent.Children.Remove(_ItemsToContainers[to_remove]);
                            _ItemsToContainers.Remove(_ItemsToContainers.Keys.ElementAt(i));
                            i--;
                        }
                        else
                        {
                            needsHandling = true;
                            break;
                        }
                    }
                }

                if (needsHandling)
                {
                    BenchVueLogger.Instance.Log("[HandleStaleContainers] Found stale containers, trueing up the list");

                    // Rebuilds the map with only the entries whose items are still in Items.
                    var dictionary = new Dictionary<object, DraggableListItemContainer>();
                    for (int i = 0; i < _ItemsToContainers.Keys.Count; i++)
                    {
                        var itm = _ItemsToContainers.Keys.ElementAt(i);
                        if (Items.Contains(itm))
                        {
                            try
                            {
                                dictionary.Add(itm, _ItemsToContainers[itm]);
                            }
                            catch (Exception) { }
                        }
                    }
                    _ItemsToContainers = dictionary;
                }
            }
        }

        /// <summary>
        /// Removes every placeholder from the strip. They are collected first because Children
        /// cannot change while it is being enumerated.
        /// </summary>
        private void CleanList()
        {
            List<UIElement> targets = new List<UIElement>();

            foreach (UIElement child in ListContent.Children)
            {
                if (child is DraggableListDragTarget)
                {
                    targets.Add(child);
                }
            }

            foreach (UIElement target in targets)
            {
                ListContent.Children.Remove(target);
            }
        }


        object GetDataContext(object obj)
        {
            return ((FrameworkElement)obj).DataContext;
        }

        object GetListDataContext(int index)
        {
            return GetDataContext(ListContent.Children[index]);
        }

        /// <summary>
        /// Returns true only when the drag data holds a container whose parent chain reaches this
        /// control. A GetData failure is treated as no container, so the effect becomes None.
        /// </summary>
        public bool CareAboutDrag(DragEventArgs e, bool raiseRejected)
        {
            DraggableListItemContainer toCut = null;
            try
            {
                toCut = (DraggableListItemContainer)e.Data.GetData(new DraggableListItemContainer().GetType());
            }
            catch (Exception) { }

            if (toCut == null)
            {
                // if we don't know about it, no go on the move
                e.Effects = System.Windows.DragDropEffects.None;
                if (raiseRejected && RejectedDropCommand != null)
                {
                    RejectedDropCommand.Execute(null);
                }
                return false;
            }

            if (!AmIParent(toCut))
            {
                // if we know this item, but don't own it, no go on the move
                e.Effects = System.Windows.DragDropEffects.None;
                if (raiseRejected && RejectedDropCommand != null)
                {
                    RejectedDropCommand.Execute(toCut.DataContext);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks FrameworkElement.Parent upward and returns true on reaching this control, false on
        /// reaching null or a parent that is not a FrameworkElement. Containers held in this
        /// control's ListContent reach it, while those of another list do not. element must not be
        /// null.
        /// </summary>
        private bool AmIParent(FrameworkElement element)
        {
            if (element.Parent != null)
            {
                if (element.Parent == this)
                {
                    return true;
                }
                else
                {
                    if (element.Parent is FrameworkElement)
                    {
                        return AmIParent((FrameworkElement)element.Parent);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }


        }

        #endregion
    }
}
