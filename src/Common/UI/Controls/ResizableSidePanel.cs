/*
 * A WPF headered control that shows its content beside a header, lets the user collapse it toward
 * one side, and lets the user resize it by dragging a splitter. Dependency properties hold the
 * expand state, the direction and the sizes. Their change callbacks call private handlers that
 * look up named template parts and then rearrange the grid, place the header and set the collapse
 * button. Setup waits for the template: OnApplyTemplate hands InitializePanel off, and until
 * initialization finishes, changes to IsExpanded, ExpandedHeight and ExpandedWidth only set flags
 * that InitializePanel applies later. Expanding or collapsing moves to named visual states, blocks
 * input while they play, and raises ExpandCompleted when the storyboards finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Header and Content come from HeaderedContentControl. The static constructor redirects values
    /// set on the inherited MinWidth, MaxWidth, MinHeight and MaxHeight into the Expanded size
    /// limits.
    /// </summary>
    public class ResizableSidePanel : HeaderedContentControl
    {
        /// <summary>
        /// Defaults to true, so a panel starts expanded. The callback forwards every change to
        /// HandleIsExpandedChanged.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(Boolean), typeof(ResizableSidePanel), new UIPropertyMetadata(true, IsExpandedChanged));

        /// <summary>
        /// NaN is the default and means no fixed size. SetHeightInternal turns NaN into an Auto row
        /// and any other value into a pixel row.
        /// </summary>
        public static readonly DependencyProperty ExpandedHeightProperty =
            DependencyProperty.Register("ExpandedHeight", typeof(Double), typeof(ResizableSidePanel), new UIPropertyMetadata(Double.NaN, ExpandedHeightChanged));

        /// <summary>
        /// Width counterpart of ExpandedHeight, used for the Left and Right columns. Callers can
        /// set it, and ContentTargetSizeChanged also writes it whenever the content area changes
        /// size.
        /// </summary>
        public static readonly DependencyProperty ExpandedWidthProperty =
            DependencyProperty.Register("ExpandedWidth", typeof(Double), typeof(ResizableSidePanel), new UIPropertyMetadata(Double.NaN, ExpandedWidthChanged));

        /// <summary>
        /// Receives values assigned to the inherited MinWidth (see HandleMinWidthChanged).
        /// CheckHeader raises it to at least the measured header width.
        /// </summary>
        public static readonly DependencyProperty MinimumExpandedWidthProperty =
            DependencyProperty.Register("MinimumExpandedWidth", typeof(Double), typeof(ResizableSidePanel), new PropertyMetadata(0.0));

        /// <summary>
        /// Receives values assigned to the inherited MaxWidth. The default of Double.MaxValue means
        /// no limit.
        /// </summary>
        public static readonly DependencyProperty MaximumExpandedWidthProperty =
            DependencyProperty.Register("MaximumExpandedWidth", typeof(Double), typeof(ResizableSidePanel), new PropertyMetadata(Double.MaxValue));

        public static readonly DependencyProperty MinimumExpandedHeightProperty =
            DependencyProperty.Register("MinimumExpandedHeight", typeof(Double), typeof(ResizableSidePanel), new PropertyMetadata(0.0));

        public static readonly DependencyProperty MaximumExpandedHeightProperty =
            DependencyProperty.Register("MaximumExpandedHeight", typeof(Double), typeof(ResizableSidePanel), new PropertyMetadata(Double.MaxValue));

        /// <summary>
        /// Defaults to Right. ConfigureContent, ConfigureHeader, ConfigureCollapseButton and the
        /// size methods read it to choose among the four layouts.
        /// </summary>
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register("ExpandDirection", typeof(ExpandDirection), typeof(ResizableSidePanel), new UIPropertyMetadata(ExpandDirection.Right, ExpandDirectionChanged));

        /// <summary>
        /// Shows or hides all four splitters together through ConfigureGridSplitters.
        /// </summary>
        public static readonly DependencyProperty AllowResizeProperty =
            DependencyProperty.Register("AllowResize", typeof(Boolean), typeof(ResizableSidePanel), new UIPropertyMetadata(true, HandleAllowResizeChanged));

        /// <summary>
        /// When false, IsExpanded changes are not acted on and the collapse button is hidden.
        /// </summary>
        public static readonly DependencyProperty AllowCollapseProperty =
            DependencyProperty.Register("AllowCollapse", typeof(Boolean), typeof(ResizableSidePanel), new UIPropertyMetadata(true, HandleAllowCollapseChanged));

        /// <summary>
        /// Has no default brush here; the constructor attaches a theme resource reference instead.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(ResizableSidePanel), new PropertyMetadata(null));

        
        /// <summary>
        /// Each Ignore flag swallows the one change callback caused when its handler resets the
        /// inherited property, so that reset value is not copied back into the Expanded limits.
        /// </summary>
        private bool _IgnoreMaxHeightChange;
        private bool _IgnoreMinHeightChange;
        private bool _IgnoreMaxWidthChange;
        private bool _IgnoreMinWidthChange;
        /// <summary>
        /// _Initialized becomes true once InitializePanel has wired up the template.
        /// _InitializeInProgress stops a second queued call from running setup again.
        /// </summary>
        private bool _Initialized;
        private bool _InitializeInProgress;
        /// <summary>
        /// The Check flags record changes made before initialization so that InitializePanel can
        /// apply them afterwards.
        /// </summary>
        private bool _CheckWidthFlag;
        private bool _CheckHeightFlag;
        private bool _CheckExpandedFlag;

        /// <summary>
        /// Raised with this panel as sender and null arguments when an expand or collapse
        /// storyboard completes and IsExpanded still matches that storyboard.
        /// </summary>
        public event EventHandler ExpandCompleted;

        #region Public Properties
        
        public bool IsExpanded
        {
            get
            {
                return (Boolean)GetValue(IsExpandedProperty);
            }
            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }

        public static void IsExpandedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleIsExpandedChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Changes made while AllowCollapse is false are kept in the property but leave the layout
        /// unchanged.
        /// </summary>
        private void HandleIsExpandedChanged(Object oldValue, Object newValue)
        {
            if (AllowCollapse)
            {
                HandleIsExpandedSet();
            }
        }

        public Double ExpandedHeight
        {
            get
            {
                return (Double)GetValue(ExpandedHeightProperty);
            }
            set
            {
                SetValue(ExpandedHeightProperty, value);
            }
        }

        public static void ExpandedHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleExpandedHeightChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// SetHeightInternal reads ExpandedHeight directly. Before initialization it only sets
        /// _CheckHeightFlag.
        /// </summary>
        private void HandleExpandedHeightChanged(Object oldValue, Object newValue)
        {
            var oldHeight = (Double)oldValue;
            var newHeight = (Double)newValue;

            SetHeightInternal();
        }

        public Double ExpandedWidth
        {
            get
            {
                return (Double)GetValue(ExpandedWidthProperty);
            }
            set
            {
                SetValue(ExpandedWidthProperty, value);
            }
        }

        public static void ExpandedWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleExpandedWidthChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// SetWidthInternal reads ExpandedWidth directly. Before initialization it only sets
        /// _CheckWidthFlag.
        /// </summary>
        private void HandleExpandedWidthChanged(Object oldValue, Object newValue)
        {
            var oldWidth = (Double)oldValue;
            var newWidth = (Double)newValue;

            SetWidthInternal();
        }

        public ExpandDirection ExpandDirection
        {
            get
            {
                return (ExpandDirection)GetValue(ExpandDirectionProperty);
            }
            set
            {
                SetValue(ExpandDirectionProperty, value);
            }
        }

        public Double MinimumExpandedWidth
        {
            get => (Double)GetValue(MinimumExpandedWidthProperty);
            set => SetValue(MinimumExpandedWidthProperty, value);
        }

        public Double MaximumExpandedWidth
        {
            get => (Double)GetValue(MaximumExpandedWidthProperty);
            set => SetValue(MaximumExpandedWidthProperty, value);
        }
        public Double MinimumExpandedHeight
        {
            get => (Double)GetValue(MinimumExpandedHeightProperty);
            set => SetValue(MinimumExpandedHeightProperty, value);
        }

        public Double MaximumExpandedHeight
        {
            get => (Double)GetValue(MaximumExpandedHeightProperty);
            set => SetValue(MaximumExpandedHeightProperty, value);
        }

        public static void ExpandDirectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleExpandDirectionChanged(args.OldValue, args.NewValue);
        }

        private void HandleExpandDirectionChanged(Object oldValue, Object newValue)
        {
            var oldDir = (ExpandDirection)oldValue;
            var newDir = (ExpandDirection)newValue;
        }

        public Boolean AllowResize
        {
            get
            {
                return (Boolean)GetValue(AllowResizeProperty);
            }
            set
            {
                SetValue(AllowResizeProperty, value);
            }
        }

        /// <summary>
        /// Before the template is applied, ConfigureGridSplitters returns early. InitializePanel
        /// calls it again later, so the value still takes effect.
        /// </summary>
        public static void HandleAllowResizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).ConfigureGridSplitters();
        }

        public Boolean AllowCollapse
        {
            get
            {
                return (Boolean)GetValue(AllowCollapseProperty);
            }
            set
            {
                SetValue(AllowCollapseProperty, value);
            }
        }

        /// <summary>
        /// ConfigureCollapseButton hides or shows the button; it does not re-run the expand or
        /// collapse visual state.
        /// </summary>
        public static void HandleAllowCollapseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).ConfigureCollapseButton();
        }

        public Brush HeaderBackground
        {
            get
            {
                return (Brush)GetValue(HeaderBackgroundProperty);
            }
            set
            {
                SetValue(HeaderBackgroundProperty, value);
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// A lookup before the template is applied, or one that throws, gives null.
        /// CheckTemplateExists relies on that null.
        /// </summary>
        private Object GetElementByName(String name)
        {
            try
            {
                return GetTemplateChild(name);
            }
            catch(Exception)
            {
                return null;
            }
            
        }

        /// <summary>
        /// Each of these properties looks up its named template part on every access and casts it.
        /// Nothing is cached, so each access reflects the template currently applied.
        /// </summary>
        private Grid HeaderPanel
        {
            get
            {
                return (Grid)GetElementByName("HeaderPanel");
            }
        }

        private Grid HeaderContainer
        {
            get
            {
                return (Grid)GetElementByName("HeaderContainer");
            }
        }

        private GridSplitter GridSplitter
        {
            get
            {
                return (GridSplitter)GetElementByName("ContentGridSplitter");
            }
        }

        private Grid ContentGrid
        {
            get
            {
                return (Grid)GetElementByName("ContentGrid");
            }
        }

        private Grid ExpandLeftGrid
        {
            get
            {
                return (Grid)GetElementByName("ExpandLeftGrid");
            }
        }

        private Grid ExpandUpGrid
        {
            get
            {
                return (Grid)GetElementByName("ExpandUpGrid");
            }
        }

        private Grid ExpandDownGrid
        {
            get
            {
                return (Grid)GetElementByName("ExpandDownGrid");
            }
        }

        private Grid ExpandRightGrid
        {
            get
            {
                return (Grid)GetElementByName("ExpandRightGrid");
            }
        }

        /// <summary>
        /// The four content targets are the possible parents of ContentPresenter; ConfigureContent
        /// moves it into one of them.
        /// </summary>
        private Grid RightContentTarget
        {
            get
            {
                return (Grid)GetElementByName("RightContentTarget");
            }
        }

        private Grid DownContentTarget
        {
            get
            {
                return (Grid)GetElementByName("DownContentTarget");
            }
        }

        private Grid UpContentTarget
        {
            get
            {
                return (Grid)GetElementByName("UpContentTarget");
            }
        }

        private Grid LeftContentTarget
        {
            get
            {
                return (Grid)GetElementByName("LeftContentTarget");
            }
        }

        private ContentPresenter ContentPresenter
        {
            get
            {
                return (ContentPresenter)GetElementByName("ContentPresenter");
            }
        }

        private ToggleButton CollapseButton
        {
            get
            {
                return (ToggleButton)GetElementByName("CollapseButton");
            }
        }

        /// <summary>
        /// These columns and rows hold the content for each direction. SetWidthInternal and
        /// SetHeightInternal size them, and ContentTargetSizeChanged reads their actual sizes.
        /// </summary>
        private ColumnDefinition RightExpandContentColumn
        {
            get
            {
                return (ColumnDefinition)GetElementByName("RightExpandContentColumn");
            }
        }

        private ColumnDefinition LeftExpandContentColumn
        {
            get
            {
                return (ColumnDefinition)GetElementByName("LeftExpandContentColumn");
            }
        }

        private RowDefinition UpExpandContentRow
        {
            get
            {
                return (RowDefinition)GetElementByName("UpExpandContentRow");
            }
        }

        private RowDefinition DownExpandContentRow
        {
            get
            {
                return (RowDefinition)GetElementByName("DownExpandContentRow");
            }
        }

        private ToggleButton LooklessCollapseButton
        {
            get
            {
                return (ToggleButton)GetElementByName("LooklessCollapseButton");
            }
        }

        /// <summary>
        /// ContainerGrid carries the visual state groups searched for animation handlers, and it is
        /// the element locked while animations play.
        /// </summary>
        private Grid ContainerGrid
        {
            get
            {
                return (Grid)GetElementByName("ContainerGrid");
            }
        }

        /// <summary>
        /// One splitter per direction; ConfigureGridSplitters shows or hides all four together.
        /// </summary>
        private GridSplitter UpGridSplitter
        {
            get
            {
                return (GridSplitter)GetElementByName("UpGridSplitter");
            }
        }

        private GridSplitter DownGridSplitter
        {
            get
            {
                return (GridSplitter)GetElementByName("DownGridSplitter");
            }
        }

        private GridSplitter LeftGridSplitter
        {
            get
            {
                return (GridSplitter)GetElementByName("LeftGridSplitter");
            }
        }

        private GridSplitter RightGridSplitter
        {
            get
            {
                return (GridSplitter)GetElementByName("RightGridSplitter");
            }
        }
        #endregion

        /// <summary>
        /// Overriding metadata for the inherited size limits and for Header routes their changes
        /// into this class's handlers. Any exception during registration is shown in a message box
        /// rather than thrown from the type initializer.
        /// </summary>
        static ResizableSidePanel()
        {
            try
            {
                MaxHeightProperty.OverrideMetadata(typeof(ResizableSidePanel), new FrameworkPropertyMetadata(MaxHeightChanged));
                MaxWidthProperty.OverrideMetadata(typeof(ResizableSidePanel), new FrameworkPropertyMetadata(MaxWidthChanged));
                MinHeightProperty.OverrideMetadata(typeof(ResizableSidePanel), new FrameworkPropertyMetadata(MinHeightChanged));
                MinWidthProperty.OverrideMetadata(typeof(ResizableSidePanel), new FrameworkPropertyMetadata(MinWidthChanged));
                HeaderProperty.OverrideMetadata(typeof(ResizableSidePanel), new FrameworkPropertyMetadata(HeaderChanged));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        #region Handle Property Changed Methods

        /// <summary>
        /// Re-measures the header whenever Header changes.
        /// </summary>
        public static void HeaderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).CheckHeader();
        }

        public static void MaxHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleMaxHeightChanged((Double)args.NewValue);
        }

        /// <summary>
        /// Moves a value set on MaxHeight into MaximumExpandedHeight, then resets MaxHeight to
        /// Double.MaxValue so the control itself is not clamped. The flag makes the callback raised
        /// by that reset return at once. Example: setting MaxHeight to 300 leaves
        /// MaximumExpandedHeight at 300 and MaxHeight back at Double.MaxValue.
        /// </summary>
        private void HandleMaxHeightChanged(Double newValue)
        {
            if (_IgnoreMaxHeightChange)
            {
                _IgnoreMaxHeightChange = false;
                return;
            }

            SetValue(MaximumExpandedHeightProperty, newValue);
            _IgnoreMaxHeightChange = true;
            SetValue(MaxHeightProperty, double.MaxValue);
        }

        public static void MinHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleMinHeightChanged((Double)args.NewValue);
        }

        /// <summary>
        /// Works like HandleMaxHeightChanged but resets MinHeight to 0.0. For example, setting
        /// MinHeight to 40 ends with MinimumExpandedHeight at 40 and MinHeight at 0.
        /// </summary>
        private void HandleMinHeightChanged(Double newValue)
        {
            if (_IgnoreMinHeightChange)
            {
                _IgnoreMinHeightChange = false;
                return;
            }

            SetValue(MinimumExpandedHeightProperty, newValue);
            _IgnoreMinHeightChange = true;
            SetValue(MinHeightProperty, 0.0);
        }

        public static void MaxWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleMaxWidthChanged((Double)args.NewValue);
        }

        /// <summary>
        /// Width counterpart of HandleMaxHeightChanged, resetting MaxWidth to Double.MaxValue.
        /// </summary>
        private void HandleMaxWidthChanged(Double newValue)
        {
            if (_IgnoreMaxWidthChange)
            {
                _IgnoreMaxWidthChange = false;
                return;
            }

            SetValue(MaximumExpandedWidthProperty, newValue);
            _IgnoreMaxWidthChange = true;
            SetValue(MaxWidthProperty, double.MaxValue);
        }

        public static void MinWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as ResizableSidePanel).HandleMinWidthChanged((Double)args.NewValue);
        }

        /// <summary>
        /// Width counterpart of HandleMinHeightChanged, resetting MinWidth to 0.0.
        /// </summary>
        private void HandleMinWidthChanged(Double newValue)
        {
            if (_IgnoreMinWidthChange)
            {
                _IgnoreMinWidthChange = false;
                return;
            }

            SetValue(MinimumExpandedWidthProperty, newValue);
            _IgnoreMinWidthChange = true;
            SetValue(MinWidthProperty, 0.0);
        }
        #endregion

        public ResizableSidePanel()
        {
            
            // A resource reference lets the brush follow changes to that resource until
            // HeaderBackground is given another local value.
            if (this.GetBindingExpression(ResizableSidePanel.HeaderBackgroundProperty) == null)
            {
                this.SetResourceReference(ResizableSidePanel.HeaderBackgroundProperty, "Layout.ForegroundPanel.Group.Background.Dark.Brush");
            }
        }

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Initialization is handed to TypeSystem.Utility.BeginInvokeSafe rather than run
            // inline. InitializePanel returns early if it has already run or started.
            TypeSystem.Utility.BeginInvokeSafe(new Action(()=>InitializePanel()));
        }
        #endregion

        #region Initialization Methods

        /// <summary>
        /// This gets called from the OnApplyTemplate method and configures the control to be usable.
        /// </summary>
        private void InitializePanel()
        {
            // Without the template parts, every Configure call below would dereference null, so
            // setup waits until CollapseButton can be found.
            if(!CheckTemplateExists())
            {
                return;
            }
            if(_Initialized)
            {
                return;
            }
            if(_InitializeInProgress)
            {
                return;
            }
            // ConfigureContent measures the header to place the Up and Down splitters, and
            // ConfigureHeader then positions that header. The animation handlers are hooked first
            // so that later state changes report completion.
            _InitializeInProgress = true;
            ConfigureAnimationCompleteHandlers();
            ConfigureContent();
            ConfigureHeader();
            ConfigureCollapseButton();
            ConfigureSizeEventHandlers();
            ConfigureMouseEnterHandlers();
            ConfigureGridSplitters();
            // Set before the replays because HandleIsExpandedSet, SetHeightInternal and
            // SetWidthInternal would otherwise just set their flags again.
            _Initialized = true;
            if (_CheckExpandedFlag)
            {
                // Replays an IsExpanded change made before initialization, without animation, so
                // the panel appears directly in that state.
                HandleIsExpandedSet(false);
            }
            if(_CheckHeightFlag)
            {
                SetHeightInternal();
            }
            if(_CheckWidthFlag)
            {
                SetWidthInternal();
            }
        }

        /// <summary>
        /// Does nothing until both a header and the template exist. ConfigureHeader also calls it,
        /// so a header set before the template is measured later.
        /// </summary>
        private void CheckHeader()
        {
            if (Header == null)
            {
                return;
            }

            if (!CheckTemplateExists())
            {
                return;
            }
            
            if(Header is String)
            {
                //Guard against header dragging the whole popup around, only if its a string tho
                HeaderContainer.IsHitTestVisible = false;
            }

            // Measured with unlimited space, so this is the header's full desired size regardless
            // of the panel's current width.
            var headerSize = MeasureElement(HeaderPanel);

            //Make sure the expanded width is set to a value greater than the header
            if(Double.IsNaN(MinimumExpandedWidth))
            {
                // Example: a header measuring 120 wide lifts a MinimumExpandedWidth of 80 to 120,
                // while a MinimumExpandedWidth of 150 is left unchanged.
                MinimumExpandedWidth = headerSize.Width;
            }
            else
            {
                if (MinimumExpandedWidth < headerSize.Width)
                {
                    MinimumExpandedWidth = headerSize.Width;
                }
            }
            
        }

        /// <summary>
        /// Moves the single ContentPresenter into the target grid that matches ExpandDirection and
        /// shows only that direction's layout.
        /// </summary>
        private void ConfigureContent()
        {
            //remove content presenter from parent
            ExpandLeftGrid.Visibility = ExpandRightGrid.Visibility = ExpandUpGrid.Visibility = ExpandDownGrid.Visibility = Visibility.Collapsed;
            (ContentPresenter.Parent as Grid).Children.Remove(ContentPresenter);

            //add content presenter to one of four scenarios
            switch (ExpandDirection)
            {
                case ExpandDirection.Up:
                    UpContentTarget.Children.Add(ContentPresenter);
                    ExpandUpGrid.Visibility = Visibility.Visible;

                    // The negative top margin stretches the splitter up over the header by the
                    // header's height plus 2. For example, a header 24 high gives a margin of -26.
                    this.UpGridSplitter.Margin = new Thickness(0, -1 * (MeasureElement(HeaderContainer).Height + 2), 0, 0);

                    break;
                case ExpandDirection.Down:
                    DownContentTarget.Children.Add(ContentPresenter);
                    ExpandDownGrid.Visibility = Visibility.Visible;

                    // Mirror of the Up case: the negative bottom margin extends the splitter down
                    // over the header by its height plus 2.
                    this.DownGridSplitter.Margin = new Thickness(0, 0, 0, -1 * (MeasureElement(HeaderContainer).Height + 2));

                    break;
                case ExpandDirection.Left:
                    LeftContentTarget.Children.Add(ContentPresenter);
                    ExpandLeftGrid.Visibility = Visibility.Visible;
                    break;
                case ExpandDirection.Right:
                    RightContentTarget.Children.Add(ContentPresenter);
                    ExpandRightGrid.Visibility = Visibility.Visible;
                    break;
            }
            return;
        }

        /// <summary>
        /// AllowResize applies to all four splitters at once, including those in the hidden
        /// direction layouts.
        /// </summary>
        private void ConfigureGridSplitters()
        {
            if(!CheckTemplateExists())
            {
                return;
            }

            if(AllowResize)
            {
                UpGridSplitter.Visibility = DownGridSplitter.Visibility = LeftGridSplitter.Visibility = RightGridSplitter.Visibility = Visibility.Visible;
            }
            else
            {
                UpGridSplitter.Visibility = DownGridSplitter.Visibility = LeftGridSplitter.Visibility = RightGridSplitter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Without the template there is no button, so its visibility is only set once the
        /// template exists.
        /// </summary>
        private void ConfigureCollapseButton()
        {
            // When collapsing is not allowed, the button is hidden and no visual state is chosen
            // for it.
            if(!AllowCollapse)
            {
                if(!CheckTemplateExists())
                {
                    return;
                }
                CollapseButton.Visibility = Visibility.Collapsed;
                return;
            }

            if(CheckTemplateExists())
            {
                CollapseButton.Visibility = Visibility.Visible;
            }

            // Expanded states name the direction opposite to ExpandDirection. Collapsed states use
            // Up for Right and Up, and Down for Left and Down.
            if(IsExpanded)
            {
                switch(ExpandDirection)
                {
                    case ExpandDirection.Right:
                        VisualStateManager.GoToState(CollapseButton, "Left", true);
                        break;
                    case ExpandDirection.Left:
                        VisualStateManager.GoToState(CollapseButton, "Right", true);
                        break;
                    case ExpandDirection.Down:
                        VisualStateManager.GoToState(CollapseButton, "Up", true);
                        break;
                    case ExpandDirection.Up:
                        VisualStateManager.GoToState(CollapseButton, "Down", true);
                        break;
                }
            }
            else
            {
                switch (ExpandDirection)
                {
                    case ExpandDirection.Right:
                        VisualStateManager.GoToState(CollapseButton, "Up", true);
                        break;
                    case ExpandDirection.Left:
                        VisualStateManager.GoToState(CollapseButton, "Down", true);
                        break;
                    case ExpandDirection.Down:
                        VisualStateManager.GoToState(CollapseButton, "Down", true);
                        break;
                    case ExpandDirection.Up:
                        VisualStateManager.GoToState(CollapseButton, "Up", true);
                        break;
                }
            }
            
        }

        /// <summary>
        /// All four targets share one handler, which reads ExpandDirection rather than the sender,
        /// so only the current direction's row or column is recorded.
        /// </summary>
        private void ConfigureSizeEventHandlers()
        {
            RightContentTarget.SizeChanged += ContentTargetSizeChanged;
            LeftContentTarget.SizeChanged += ContentTargetSizeChanged;
            UpContentTarget.SizeChanged += ContentTargetSizeChanged;
            DownContentTarget.SizeChanged += ContentTargetSizeChanged;
        }

        private void ConfigureAnimationCompleteHandlers()
        {
            // Finds states named Expanded, CollapsedWidth and CollapsedHeight in ContainerGrid's
            // visual state groups and hooks their storyboards' completion; states with other names
            // are ignored. HandleIsExpandedSet moves between these states.
            var groups = VisualStateManager.GetVisualStateGroups(ContainerGrid);
            
            foreach(VisualStateGroup group in groups)
            {
                foreach(VisualState state in group.States)
                {
                    switch(state.Name)
                    {
                        case "Expanded":
                            state.Storyboard.Completed += Expanded_Completed;
                            break;
                        case "CollapsedWidth":
                            state.Storyboard.Completed += Collapsed_Completed;
                            break;
                        case "CollapsedHeight":
                            state.Storyboard.Completed += Collapsed_Completed;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Both the lookless and the visible collapse button switch the control between its
        /// MouseOver and Normal states.
        /// </summary>
        private void ConfigureMouseEnterHandlers()
        {
            LooklessCollapseButton.MouseEnter += HeaderMouseEnter;
            CollapseButton.MouseEnter += HeaderMouseEnter;

            LooklessCollapseButton.MouseLeave += HeaderMouseLeave;
            CollapseButton.MouseLeave += HeaderMouseLeave;
        }

        /// <summary>
        /// Header layout is rebuilt on every call: the transform and margin are cleared, then the
        /// panel is placed in the outer grid cell that fits the current direction and expand state.
        /// </summary>
        private void ConfigureHeader()
        {
            CheckHeader();

            //Reset
            HeaderPanel.LayoutTransform = null;
            HeaderPanel.Margin = new Thickness(0);

            // When expanded, the header is a horizontal bar across all three columns, in row 2 for
            // Down and row 0 otherwise. The one-pixel margin is left off the side that faces the
            // content.
            if (IsExpanded)
            {
                //Vertical orientation when expanded
                if(ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
                {
                    if(ExpandDirection == ExpandDirection.Down)
                    {
                        Grid.SetColumn(HeaderPanel, 0);
                        Grid.SetRow(HeaderPanel, 2);
                        Grid.SetRowSpan(HeaderPanel, 1);
                        Grid.SetColumnSpan(HeaderPanel, 3);
                        HeaderPanel.Margin = new Thickness(1,0,1,1);
                    }
                    else
                    {
                        Grid.SetColumn(HeaderPanel, 0);
                        Grid.SetRow(HeaderPanel, 0);
                        Grid.SetRowSpan(HeaderPanel, 1);
                        Grid.SetColumnSpan(HeaderPanel, 3);
                        HeaderPanel.Margin = new Thickness(1, 1, 1, 0);
                    }
                }
                //Horizontal orientation when expanded
                else
                {
                    Grid.SetColumn(HeaderPanel, 0);
                    Grid.SetRow(HeaderPanel, 0);
                    Grid.SetRowSpan(HeaderPanel, 1);
                    Grid.SetColumnSpan(HeaderPanel, 3);
                    HeaderPanel.Margin = new Thickness(1,1,1,0);
                }
            }
            
            else
            {
                // When collapsed toward Left or Right, the header becomes a vertical strip down
                // rows 1 to 3 of the outer column on that side, rotated 90 degrees so it lies
                // along the strip.
                switch (ExpandDirection)
                {
                    
                    case ExpandDirection.Up:
                        Grid.SetColumn(HeaderPanel, 0);
                        Grid.SetRow(HeaderPanel, 0);
                        Grid.SetRowSpan(HeaderPanel, 1);
                        Grid.SetColumnSpan(HeaderPanel, 3);
                        HeaderPanel.Margin = new Thickness(1,1,1,0);
                        break;
                    case ExpandDirection.Down:
                        Grid.SetColumn(HeaderPanel, 0);
                        Grid.SetRow(HeaderPanel, 2);
                        Grid.SetRowSpan(HeaderPanel, 1);
                        Grid.SetColumnSpan(HeaderPanel, 3);
                        HeaderPanel.Margin = new Thickness(1,0,1,1);
                        break;
                    case ExpandDirection.Left:
                        Grid.SetColumn(HeaderPanel, 0);
                        Grid.SetRow(HeaderPanel, 1);
                        Grid.SetRowSpan(HeaderPanel, 3);
                        Grid.SetColumnSpan(HeaderPanel, 1);
                        HeaderPanel.Margin = new Thickness(1, 0, 0, 0);
                        HeaderPanel.LayoutTransform = new RotateTransform(90);
                        break;
                    case ExpandDirection.Right:
                        Grid.SetColumn(HeaderPanel, 2);
                        Grid.SetRow(HeaderPanel, 1);
                        Grid.SetRowSpan(HeaderPanel, 3);
                        Grid.SetColumnSpan(HeaderPanel, 1);
                        HeaderPanel.Margin = new Thickness(0, 0, 1, 0);
                        HeaderPanel.LayoutTransform = new RotateTransform(90);
                        break;
                }
            }
            
        }
        #endregion

        #region Event Handlers

        private void HeaderMouseLeave(Object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "Normal", true);
        }

        private void HeaderMouseEnter(Object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        /// <summary>
        /// Example: dragging the Right splitter until the column is 260 wide sets ExpandedWidth to
        /// 260. Its callback then fixes RightExpandContentColumn at 260 pixels instead of Auto, and
        /// that stored size is restored on the next expand.
        /// </summary>
        private void ContentTargetSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            //stash the expanded content sizes upon size change.  makes collapsing and expanding reliable
            switch (ExpandDirection)
            {
                case ExpandDirection.Up:
                    ExpandedHeight = UpExpandContentRow.ActualHeight;
                    break;
                case ExpandDirection.Down:
                    ExpandedHeight = DownExpandContentRow.ActualHeight;
                    break;
                case ExpandDirection.Right:
                    ExpandedWidth = RightExpandContentColumn.ActualWidth;
                    break;
                case ExpandDirection.Left:
                    ExpandedWidth = LeftExpandContentColumn.ActualWidth;
                    break;
            }
        }

        /// <summary>
        /// Raises ExpandCompleted only if the panel is still expanded, so an expand overtaken by a
        /// collapse reports nothing. The control is unlocked either way.
        /// </summary>
        private void Expanded_Completed(object sender, EventArgs e)
        {
            if(IsExpanded && ExpandCompleted != null)
            {
                ExpandCompleted(this, null);
            }
            UnlockControl();
        }

        /// <summary>
        /// ContentGrid is hidden only after the collapse animation ends, and only if no expand has
        /// been requested since. HandleIsExpandedSet makes ContentGrid visible again before
        /// expanding.
        /// </summary>
        private void Collapsed_Completed(object sender, EventArgs e)
        {
            if(!IsExpanded)
            {
                ContentGrid.Visibility = Visibility.Collapsed;
                if(ExpandCompleted != null)
                {
                    ExpandCompleted(this, null);
                }
            }
            UnlockControl();
        }

        #endregion

        /// <summary>
        /// Turning off hit testing on ContainerGrid blocks clicks and splitter drags while an
        /// animation runs.
        /// </summary>
        private void LockControl()
        {
            ContainerGrid.IsHitTestVisible = false;
        }

        private void UnlockControl()
        {
            ContainerGrid.IsHitTestVisible = true;
        }

        /// <summary>
        /// A BackgroundWorker waits 1000 ms on another thread, then hands UnlockControl to
        /// BeginInvokeSafe. This makes the panel usable again after about a second even if no
        /// storyboard Completed event arrives.
        /// </summary>
        private void ForceUnlock()
        {
            var bw = new BackgroundWorker();
            bw.DoWork += (a, b) =>
            {
                Thread.Sleep(1000);
                Keysight.BenchVue.Common.TypeSystem.Utility.BeginInvokeSafe(new Action(() => 
                UnlockControl()));
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// This gets called from the IsExpandedChanged handler and after initialization completes.
        /// </summary>
        private void HandleIsExpandedSet(bool useAnimations = true)
        {
            // Before initialization only the flag is set; InitializePanel later replays the call
            // without animations.
            if(!_Initialized)
            {
                _CheckExpandedFlag = true;
                return;
            }
            //This will configure the header and the collapsebutton based on which direction it opens
            LockControl();
            // The button and header are reconfigured before the state change so that they already
            // match the new IsExpanded value.
            ConfigureCollapseButton();
            ConfigureHeader();

            if (IsExpanded)
            {
                // Content is made visible before the expand state plays so it shows during the
                // animation. Collapsing hides it only in Collapsed_Completed.
                ContentGrid.Visibility = Visibility.Visible;
                VisualStateManager.GoToState(this, "Expanded", useAnimations);
            }
            else
            {
                // Horizontal directions collapse the width and vertical ones the height, matching
                // the state names hooked in ConfigureAnimationCompleteHandlers.
                switch (ExpandDirection)
                {
                    case ExpandDirection.Right:
                    case ExpandDirection.Left:
                        VisualStateManager.GoToState(this, "CollapsedWidth", useAnimations);
                        break;
                    case ExpandDirection.Up:
                    case ExpandDirection.Down:
                        VisualStateManager.GoToState(this, "CollapsedHeight", useAnimations);
                        break;
                }
            }
            // Started on every call alongside the Completed handlers. Whichever runs first lifts
            // the lock, and the later one sets the same value again.
            ForceUnlock();
        }

        /// <summary>
        /// A NaN ExpandedHeight gives an Auto row and any other value a fixed pixel row, so 200
        /// gives a 200-pixel row. Only the Up and Down rows are touched; for Left and Right the
        /// value is kept but not applied.
        /// </summary>
        private void SetHeightInternal()
        {
            if(!_Initialized)
            {
                _CheckHeightFlag = true;
                return;
            }
            GridLength height;

            if (Double.IsNaN(ExpandedHeight))
            {
                height = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                height = new GridLength(ExpandedHeight, GridUnitType.Pixel);
            }

            switch (ExpandDirection)
            {
                case ExpandDirection.Up:
                    UpExpandContentRow.Height = height;
                    break;
                case ExpandDirection.Down:
                    DownExpandContentRow.Height = height;
                    break;
            }
        }

        /// <summary>
        /// Width counterpart of SetHeightInternal. Only the Left and Right columns are sized; for
        /// Up and Down the value is kept but not applied.
        /// </summary>
        private void SetWidthInternal()
        {
            if(!_Initialized)
            {
                _CheckWidthFlag = true;
                return;
            }
            GridLength width;

            if (Double.IsNaN(ExpandedWidth))
            {
                width = new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                width = new GridLength(ExpandedWidth, GridUnitType.Pixel);
            }

            switch (ExpandDirection)
            {
                case ExpandDirection.Left:
                    LeftExpandContentColumn.Width = width;
                    break;
                case ExpandDirection.Right:
                    RightExpandContentColumn.Width = width;
                    break;
            }
        }

        /// <summary>
        /// Measuring against an unlimited size makes DesiredSize the element's natural size. The
        /// call also updates the element's own measure state.
        /// </summary>
        private Size MeasureElement(UIElement element)
        {
            element.Measure(new Size(Double.MaxValue, Double.MaxValue));
            return element.DesiredSize;
        }

        /// <summary>
        /// CollapseButton stands in for the whole template: once it is found, the other named parts
        /// are taken to be present as well.
        /// </summary>
        private Boolean CheckTemplateExists()
        {
            return CollapseButton != null;
        }
    }
}
