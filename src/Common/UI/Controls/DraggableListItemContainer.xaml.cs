/*
 * Implements a list item that wraps arbitrary content and lets it be dragged with the left mouse
 * button onto another item of the same list. A left press snapshots the item and arms a drag; a
 * later move fades the item, opens a floating adorner window showing the snapshot and queues the
 * platform drag with the container itself as the data. Items under the cursor compare list names,
 * track which side of their centre the cursor is on, and raise Dropped. When the drag ends, the
 * source either sends the window back and raises DragMissed, or closes it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    
    /// <summary>
    /// Carries the event data for Dropped: the container that was dragged, and whether it goes
    /// before (true) or after (false) the item raising the event.
    /// </summary>
    public class DragCompleteArgs : EventArgs
    {
        public DraggableListItemContainer DraggedInstrument;
        public bool InsertBefore;
        public DragCompleteArgs(DraggableListItemContainer inst, bool insertBefore)
        {
            DraggedInstrument = inst;
            InsertBefore = insertBefore;
        }
    }

    /// <summary>
    /// Raises TemplateApplied right after its template is applied, which lets RefreshTemplate learn
    /// when a new ContentTemplate has taken effect.
    /// </summary>
    public class ContentPresenterRenderEvent : ContentPresenter
    {
        public event EventHandler TemplateApplied;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (this.TemplateApplied != null)
            {
                this.TemplateApplied(this, null);
            }
        }
    }

    public partial class DraggableListItemContainer : UserControl
    {
        public bool InstDead;

        public event EventHandler DragStarted;
        public event EventHandler Dropped;
        public event EventHandler DragOverBefore;
        public event EventHandler DragOverAfter;
        public event EventHandler DragMissed;
        public event EventHandler Dead;
        public event EventHandler Selected;
        /// <summary>
        /// Holds the snapshot of RootGrid taken by MakeImage; it stays null, or keeps the previous
        /// snapshot, while the control has no size.
        /// </summary>
        public RenderTargetBitmap BitmapPreview;


        /// <summary>
        /// The setter moves the mouse handlers from the old element to the new one, so only the
        /// current payload can arm a drag. It then measures the new element with unlimited space
        /// and copies its natural size onto SizeGrid. Assigning null clears RootGrid and leaves
        /// SizeGrid at its last size.
        /// </summary>
        public UIElement Payload
        {
            get
            {
                if (this.RootGrid.Children.Count > 0)
                    return this.RootGrid.Children[0];
                return null;
            }
            set
            {
                // remove the current items from the content presenter
                if (this.RootGrid.Children.Count > 0)
                {
                    UIElement oldPayload = this.RootGrid.Children[0];

                    oldPayload.MouseDown -= DraggableInstrument_MouseDown;
                    oldPayload.MouseMove -= DraggableInstrument_MouseMove;
                }

                this.RootGrid.Children.Clear();

                // add the new item
                if (value != null)
                {
                    this.RootGrid.Children.Add(value);

                    value.MouseMove += DraggableInstrument_MouseMove;
                    value.MouseDown += DraggableInstrument_MouseDown;


                    value.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    this.SizeGrid.Width = value.DesiredSize.Width;
                    this.SizeGrid.Height = value.DesiredSize.Height;

                }
            }
        }

        /// <summary>
        /// Built by InitializeItem; RefreshTemplate dereferences it, so InitializeItem must run
        /// first.
        /// </summary>
        ContentPresenterRenderEvent _Payload;

        bool _IsSelected;
        /// <summary>
        /// A plain flag that changes no visuals itself; SelectContainer and DeselectContainer pair
        /// it with the payload's visual state, and Loaded reapplies a selection that was set before
        /// load.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
            }
        }

        #region enums

        /// <summary>
        /// Records which half of this item a drag hovers over; it is None before the first DragOver
        /// and again after DragLeave.
        /// </summary>
        enum DragOverStatus
        {
            None,
            Before,
            After
        }

        #endregion

        DragOverStatus _DragOverStatus;

        /// <summary>
        /// Drag-over and drop are accepted only when the dragged container carries an equal string.
        /// </summary>
        public string MyListBox;

        #region constructors

        bool loadBounceFlag = false;

        /// <summary>
        /// Holds the time of the last left press; MouseMove starts a drag only once more than 50 ms
        /// have passed since it.
        /// </summary>
        DateTime clickBuffer = DateTime.Now;

        public DraggableListItemContainer()
        {
            InitializeComponent();

            // events for drag and drop
            MouseMove += new MouseEventHandler(DraggableInstrument_MouseMove);

            DragLeave += new DragEventHandler(DraggableInstrument_DragLeave);
            DragOver += new DragEventHandler(DraggableInstrument_DragOver);
            Drop += new DragEventHandler(DraggableInstrument_Drop);

            Loaded += new RoutedEventHandler(DraggableListItemContainer_Loaded);

            AllowDrop = true;
        }

        /// <summary>
        /// Requests made before load, a selection or a pending bounce from PreBounce, are applied
        /// here.
        /// </summary>
        void DraggableListItemContainer_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsSelected)
            {
                SelectContainer();
            }
            if (this.loadBounceFlag)
            {
                this.Bounce();
            }
        }

        void DraggableListItemContainer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                e.Handled = true;
                Selected(this, null);
            }
        }

        /// <summary>
        /// Disarms a pressed item so that the next mouse move does not start a drag.
        /// </summary>
        public void ClearDragging()
        {
            _DragFlag = false;
            _DragStarted = false;
        }

        /// <summary>
        /// Builds a new container for the same list whose payload is an Image of the current
        /// snapshot, with no data context or template; if no snapshot exists, the Image is empty.
        /// </summary>
        public DraggableListItemContainer DeadClone()
        {
            DraggableListItemContainer clone = new DraggableListItemContainer()
            {
                MyListBox = this.MyListBox
            };
            clone.Payload = new System.Windows.Controls.Image()
            {
                Source = this.BitmapPreview
            };

            return clone;
        }

        /// <summary>
        /// Turns this item into a static picture of itself and returns its data context. MakeImage
        /// must run before the payload swap because it renders RootGrid, which still holds the live
        /// content at that point. Stretch.None keeps the snapshot at its pixel size, and the swap
        /// through Payload unhooks the old content's mouse handlers.
        /// </summary>
        public Object FatalClone()
        {
            this.MakeImage();

            Object oldPayload = this.Payload;
            this.Payload = new System.Windows.Controls.Image()
            {
                Source = this.BitmapPreview,
                Stretch = System.Windows.Media.Stretch.None
            };

            Object oldDataContext = this.DataContext;
            this.DataContext = null;

            this.InstDead = true;

            return oldDataContext;
        }

        /// <summary>
        /// Places a new adorner window over this item rather than at the cursor and sends it toward
        /// element at 85% opacity; the reference is then dropped, so CleanUpDrag no longer reaches
        /// that window.
        /// </summary>
        public void MoveAndFadeToElement(UIElement element)
        {
            MakeDragWindowAdorner(false);
            dragWindow.Opacity = 0.85;
            dragWindow.LeapToElement(element);
            dragWindow = null;
        }

        /// <summary>
        /// When animated, a background worker waits 225 ms and then marshals Dead to the
        /// dispatcher, because DoWork runs off the UI thread. When not animated, the states switch
        /// instantly and Dead is raised before the method returns.
        /// </summary>
        public void ShrinkAndDie(bool animated = false)
        {
            if (animated)
            {
                VisualStateManager.GoToState(this, "Dragging", true);
                VisualStateManager.GoToState(this, "DragCollapsed", true);

                BackgroundWorker animationWatchTimer = new BackgroundWorker();
                animationWatchTimer.DoWork += (a, b) =>
                {
                    Thread.Sleep(225);

                    this.Dispatcher.BeginInvoke(new System.Action(() => { if (Dead != null) { Dead(this, null); } }));
                };

                animationWatchTimer.RunWorkerAsync();
            }
            else
            {
                VisualStateManager.GoToState(this, "Dragging", false);
                VisualStateManager.GoToState(this, "DragCollapsed", false);

                if (Dead != null)
                {
                    Dead(this, null);
                }
            }
        }

        /// <summary>
        /// Collapses the item instantly and sets the flag, so the next Loaded plays Bounce.
        /// </summary>
        public void PreBounce()
        {
            VisualStateManager.GoToState(this, "Dragging", false);
            VisualStateManager.GoToState(this, "DragCollapsed", false);
            this.loadBounceFlag = true;
        }

        /// <summary>
        /// Queued through Utility.BeginInvokeSafe; it jumps to DragVisible without a transition and
        /// then animates to Normal.
        /// </summary>
        public void Bounce()
        {
            Utility.BeginInvokeSafe(new System.Action(() =>
            {
                VisualStateManager.GoToState(this, "DragVisible", false);
                VisualStateManager.GoToState(this, "Normal", true);
            }));
        }

        public event EventHandler TemplateRefreshComplete;

        /// <summary>
        /// Subscribes before assigning the template so that the TemplateApplied raised by the
        /// change is not missed.
        /// </summary>
        public void RefreshTemplate(DataTemplate newTemplate)
        {
            _Payload.TemplateApplied += _Payload_TemplateApplied;
            this._Payload.ContentTemplate = newTemplate;
        }

        /// <summary>
        /// Acts once: the handler removes itself, then queues a remeasure so that SizeGrid follows
        /// the new template's size, and only after that raises TemplateRefreshComplete.
        /// </summary>
        private void _Payload_TemplateApplied(object sender, EventArgs e)
        {
            if (this._Payload != null)
                this._Payload.TemplateApplied -= _Payload_TemplateApplied;

            this.InvalidateVisual();
            Utility.BeginInvokeSafe(new System.Action(() => 
            {
                if (this.Payload != null)
                {
                    Payload.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    this.SizeGrid.Width = Payload.DesiredSize.Width;
                    this.SizeGrid.Height = Payload.DesiredSize.Height;
                    this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                }
                if (TemplateRefreshComplete != null)
                {
                    TemplateRefreshComplete(this, null);
                }
            }));
        }

        /// <summary>
        /// Assigning the presenter through Payload hooks the mouse handlers and sizes SizeGrid.
        /// </summary>
        public void InitializeItem(Object dataContext, DataTemplate template)
        {
            this._Payload = new ContentPresenterRenderEvent()
            {
                ContentTemplate = template,
                Content = dataContext
            };
            this.Payload = this._Payload;
        }

        #endregion

        #region images

        private void MakeImage()
        {
            // RenderTargetBitmap needs a positive pixel size, so an item with no layout size keeps
            // its previous snapshot. The int cast truncates: an ActualWidth of 120.7 gives a
            // bitmap 120 pixels wide, and at 96 DPI one pixel equals one device-independent unit.
            if (!(this.ActualWidth <= 0) && !(this.ActualHeight <= 0))
            {
                this.BitmapPreview = new RenderTargetBitmap(
                    (int)this.ActualWidth, (int)this.ActualHeight,
                    96d, 96d, PixelFormats.Default);

                this.BitmapPreview.Render(this.RootGrid);
            }
        }

        private void MakeImage(int width, int height)
        {
            this.BitmapPreview = new RenderTargetBitmap(
                    width, height,
                    96d, 96d, PixelFormats.Default);

            this.BitmapPreview.Render(this.RootGrid);
        }

        /// <summary>
        /// Refreshes the snapshot and wraps it in an Image of the bitmap's size; if no snapshot
        /// exists, the Image is empty and unsized.
        /// </summary>
        private Image CreateImageObject()
        {
            this.MakeImage();

            Image image = new System.Windows.Controls.Image();
            if (BitmapPreview != null)
            {
                image.Source = this.BitmapPreview;
                image.Height = this.BitmapPreview.Height;
                image.Width = this.BitmapPreview.Width;
            }

            return image;
        }

        #endregion
        #region drag and drop

        /// <summary>
        /// Ignores drops on the item that armed the drag and drops another handler already took. A
        /// status of None, where the cursor never crossed either threshold, leaves insertBefore
        /// false, which means insert after. Dropped is raised, with this item as sender, only when
        /// both containers share a list name.
        /// </summary>
        private void DraggableInstrument_Drop(object sender, DragEventArgs e)
        {
            if (_DragFlag == false && e.Handled==false)
            {
                // get the drop specs
                bool insertBefore = false;
                if (_DragOverStatus == DragOverStatus.Before)
                {
                    insertBefore = true;
                }
                else if (_DragOverStatus == DragOverStatus.After)
                {
                    insertBefore = false;
                }

                DraggableListItemContainer draggedInstrument = (DraggableListItemContainer)e.Data.GetData(new DraggableListItemContainer().GetType());
                if(draggedInstrument.MyListBox.Equals(MyListBox))
                {
                    e.Handled = true;
                     DragCompleteArgs args = new DragCompleteArgs(draggedInstrument, insertBefore);
                     this.Dropped(this, args);
                }
            }
        }

        private void DraggableInstrument_DragLeave(object sender, DragEventArgs e)
        {
            _DragOverStatus = DragOverStatus.None;
        }

        /// <summary>
        /// GetData is wrapped so that foreign data counts as null. Such drags, and drags from
        /// another list, get no drop effect, while same-list drags get Move and update the
        /// before/after state.
        /// </summary>
        private void DraggableInstrument_DragOver(object sender, DragEventArgs e)
        {
            if (!_DragFlag)
            {
                DraggableListItemContainer draggedInstrument = null;
                try
                {
                    draggedInstrument = (DraggableListItemContainer)e.Data.GetData(new DraggableListItemContainer().GetType());
                }
                catch (Exception)
                {
                }

                if (draggedInstrument == null || !draggedInstrument.MyListBox.Equals(MyListBox))
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
                else
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;
                    Point dropPosition = e.GetPosition(this);
                    this.HandleVisualTransitions(dropPosition.X, e);
                }
            }
        }

        private void ClearDragCursor()
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Splits the item at its centre with a dead band of 10% of the width. For an ActualWidth
        /// of 200, an X below 90 means Before, 110 or more means After, and anything between keeps
        /// the current status. DragOverBefore and DragOverAfter fire only when the status changes.
        /// </summary>
        private void HandleVisualTransitions(double positionX, DragEventArgs e)
        {

            DraggableListItemContainer draggedInstrument = (DraggableListItemContainer)e.Data.GetData(new DraggableListItemContainer().GetType());

            if (positionX < 0.9 * this.ActualWidth / 2)
            {
                if (_DragOverStatus != DragOverStatus.Before)
                {
                    this._DragOverStatus = DragOverStatus.Before;
                    DragOverBefore(this, e);
                }
            }
            else if (positionX >= 1.1 * this.ActualWidth / 2)
            {
                if (_DragOverStatus != DragOverStatus.After)
                {
                    _DragOverStatus = DragOverStatus.After;
                    DragOverAfter(this, e);
                }
            }

        }

        /// <summary>
        /// Requires an armed press, the left button still down, no running drag, and more than 50
        /// ms since the press. _DragStarted is set first so that later moves during the drag do
        /// nothing.
        /// </summary>
        private void DraggableInstrument_MouseMove(object sender, MouseEventArgs e)
        {
            if (_DragFlag && e.LeftButton == MouseButtonState.Pressed && !_DragStarted)
            {
                double msDeltaTimeClickMove = (DateTime.Now - this.clickBuffer).TotalMilliseconds;
                if (msDeltaTimeClickMove > 50)
                {

                    try
                    {
                        _DragStarted = true;
                        // The original stays as a faint 25% copy while the adorner window, at 45%,
                        // follows the cursor.
                        this.Opacity = 0.25;
                        MakeDragWindowAdorner(true);
                        dragWindow.Opacity = 0.45;
                        VisualStateManager.GoToState(this, "Dragging", false);
                        VisualStateManager.GoToState(this, "DragCollapsed", false);

                        DragStarted(this, null);

                        this.QueryContinueDrag += DraggableListItemContainer_QueryContinueDrag;
                        // The drag call is queued at Normal priority rather than made inside this
                        // mouse handler.
                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                            new ThreadStart(this.DoDragDrop));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception dragging things: " + ex.Message);
                    }
                }

            }
        }
        public bool DragInProgress
        {
            get { return _DragStarted; }
        }

        public void CleanUpDrag()
        {
            this.ClearDragCursor();

            if (this.dragWindow != null)
            {
                this.dragWindow.Close();
                this.dragWindow = null;
            }
        }

        private static int DragCounter = 0;

        /// <summary>
        /// Uses this container as both source and data and allows only Move; a failed call is
        /// logged and treated like a drop on nothing. With no effect, the window zips back to the
        /// payload, the item animates to Normal and DragMissed is raised; otherwise the item snaps
        /// to Normal and the window closes. The flags are cleared last so that the next press can
        /// arm a new drag.
        /// </summary>
        private void DoDragDrop()
        {
            DragCounter++;

            DragDropEffects effects = DragDropEffects.None;

            try
            {
                effects = Utility.DoDragDrop(this, this, DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[DraggableListItemContainer] Failed during a drag/drop {0}", ex.Message);
                effects = DragDropEffects.None;
            }
                
            DragCounter--;

            this.QueryContinueDrag -= DraggableListItemContainer_QueryContinueDrag;
            ClearDragCursor();
            this.Opacity = 1.0;

            if (effects == DragDropEffects.None)
            {
                if (this.dragWindow != null)
                {
                    this.dragWindow.ZipToElement(this.Payload);
                }
                VisualStateManager.GoToState(this, "DragVisible", false);
                VisualStateManager.GoToState(this, "Normal", true);

                DragMissed(this, null);

            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", false);
                dragWindow.Close();
            }

            dragWindow = null;
            _DragFlag = false;
            _DragStarted = false;
        }

        private void DraggableListItemContainer_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            double msPosUpdate = (DateTime.Now - _LastWindowPositionUpdate).TotalMilliseconds;

            // Only update the position of the drag window 67 times a second
            if (msPosUpdate > 15)
            {
                try
                {
                    this.dragWindow.UpdatePosition(null);

                }
                catch (Exception ex)
                {
                    BenchVueLogger.Instance.Log("[DraggableListItemContainer] Got an exception updating the drag window position. drag window null {0}, exception: {1}\n{2}", (this.dragWindow == null), ex.Message, ex.StackTrace);
                }
                // The timestamp advances even after a failure, so a failing update is retried at
                // most once per interval.
                _LastWindowPositionUpdate = DateTime.Now;
            }


        }

        private DraggableListAdornerWindow dragWindow;
        private DateTime _LastWindowPositionUpdate = DateTime.Now;

        /// <summary>
        /// With updateOnCreate, the window is positioned through UpdatePosition, as during a drag;
        /// otherwise PositionOver puts it on top of this item. Show must come before
        /// BringWindowToTop because WindowInteropHelper yields a real handle only after the window
        /// has been shown.
        /// </summary>
        private void MakeDragWindowAdorner(bool updateOnCreate = true)
        {
            dragWindow = new DraggableListAdornerWindow();
            var instPreview = CreateImageObject();
            dragWindow.SetContent(instPreview);
            if (updateOnCreate)
            {
               dragWindow.UpdatePosition(this);
            }
            else
            {
                dragWindow.PositionOver(this);
            }
            
            
            dragWindow.Show();
            Utility.BringWindowToTop(new WindowInteropHelper(dragWindow).Handle);

        }

        #endregion

        #region mouse movement handling

        /// <summary>
        /// A left press on this item sets _DragFlag, and _DragStarted marks that the drag itself
        /// began; Drop and DragOver ignore drags while _DragFlag is set.
        /// </summary>
        bool _DragFlag;
        bool _DragStarted;

        /// <summary>
        /// Takes the snapshot at press time, before drag states alter the item's look; the press
        /// time starts the 50 ms delay.
        /// </summary>
        private void DraggableInstrument_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
            {
                this.MakeImage();

                this.clickBuffer = DateTime.Now;
                this._DragStarted = false;
                _DragFlag = true;
                if (this.Selected != null)
                {
                    this.Selected(this, null);
                }
            }
        }

        /// <summary>
        /// Sets the visual state on the payload element, not on this control; the cast requires the
        /// payload to be a FrameworkElement.
        /// </summary>
        public void SelectContainer()
        {
            this.IsSelected = true;
            VisualStateManager.GoToState((FrameworkElement)Payload, "Selected", true);
        }

        public void DeselectContainer()
        {
            IsSelected = false;
            VisualStateManager.GoToState((FrameworkElement)Payload, "Unselected", true);
        }
        #endregion
    }
}
