/*
 * Provides a tab control whose content area collapses and expands toward one edge, animating the
 * content row's height or the content column's width. Init runs from Loaded once the template is
 * applied: it places the tab strip, sets up drag strips, the collapse button and the header, then
 * sizes the content without animation. Later IsExpanded changes, whether from
 * ExpandContractCommand, IsPinned or clicking a tab while collapsed, go through HandleExpandedSet.
 * That method uses _IsExpandContractInProgress to refuse overlapping runs and replays the latest
 * request once an animation completes. ContentHeight and ContentWidth drive the grid through
 * change callbacks that clamp to the parent's size, while LastHeight and LastWidth hold the size
 * to return to on the next expand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

using Keysight.BenchVue.Common.TypeSystem;
using System.Windows.Shapes;
using System.Windows.Data;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// this class is an enchanced tab control which has the following features:
    /// 1. Self expanding and contracting (expands/collapses on selected changed)
    /// 2. Vertical or horizontal expanding (using expand direction)
    /// 3. Pinning or unpinning the tabs from showing all the time - signaled by IsPinned
    /// 4. Remembered dimensions for the width/height of the tab control - signaled by LastWidth, LastHeight
    /// 5. Resizable on drag strips - signaled by AllowResize
    /// </summary>
    public class EnhancedTabControl : TabControl
    {
        /// <summary>
        /// ExpandStarted is raised after an animator starts and ExpandCompleted after it completes,
        /// whether or not it succeeded. WidthChanged is raised on every ChangeWidth call that
        /// passes its guards, so it fires once per animation step as well as at the end.
        /// </summary>
        public event EventHandler ExpandStarted;
        public event EventHandler ExpandCompleted;
        public event EventHandler WidthChanged;

        /// <summary>
        /// Chooses the edge the content grows toward. MoveTabs, ConfigureDragStrips,
        /// ConfigureCollapseButton and ExpandContract each switch on this value.
        /// </summary>
        public EnhancedExpandDirection ExpandDirection
        {
            get { return (EnhancedExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        public static void HandleExpandDirectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// The default None is treated like Down by ExpandContract and ConfigureTabStrip, so the
        /// content is sized by height. MoveTabs gives None a placement only while expanded.
        /// </summary>
        public static readonly DependencyProperty ExpandDirectionProperty =
            DependencyProperty.Register("ExpandDirection", typeof(EnhancedExpandDirection),
            typeof(EnhancedTabControl), new UIPropertyMetadata(EnhancedExpandDirection.None, HandleExpandDirectionChanged));



        /// <summary>
        /// Read only by ConfigureDragStrips, and only while expanded, to decide whether the drag
        /// strip on the ExpandDirection edge is shown.
        /// </summary>
        public bool AllowResize
        {
            get { return (bool)GetValue(AllowResizeProperty); }
            set { SetValue(AllowResizeProperty, value); }
        }

        public static void AllowResizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as EnhancedTabControl).HandleAllowResizeChanged(args.OldValue, args.NewValue);
        }

        private void HandleAllowResizeChanged(object oldValue, object newValue)
        {
            bool oldFlag = (bool)oldValue;
            bool newFlag = (bool)newValue;
        }

        /// <summary>
        /// Defaults to true, so the control is resizable unless a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty AllowResizeProperty =
            DependencyProperty.Register("AllowResize", typeof(bool),
            typeof(EnhancedTabControl), new UIPropertyMetadata(true, AllowResizeChanged));



        /// <summary>
        /// Public expand state. Every route into expanding or collapsing, including the commands,
        /// IsPinned and tab selection, ends up setting this property.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Changes made before Init finishes are dropped here, because Init reads IsExpanded
        /// directly through ExpandContract(true) and lays out the starting state itself.
        /// </summary>
        public static void HandleIsExpandedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EnhancedTabControl etc = obj as EnhancedTabControl;
            if (!etc._Initialized)
            {
                return;
            }
            etc.HandleExpandedSet();
        }

        /// <summary>
        /// Defaults to true, so a control that sets nothing starts expanded.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool),
            typeof(EnhancedTabControl), new UIPropertyMetadata(true, HandleIsExpandedChanged));



        /// <summary>
        /// Pinning maps directly onto IsExpanded: true expands the control and false collapses it.
        /// Like IsExpanded, changes are ignored until Init has run.
        /// </summary>
        public bool IsPinned
        {
            get { return (bool)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }

        public static void HandleIsPinnedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EnhancedTabControl etc = obj as EnhancedTabControl;
            if (!etc._Initialized)
            {
                return;
            }
            etc.HandlePinned();
        }

        /// <summary>
        /// Writing IsExpanded here goes through HandleIsExpandedChanged, so pinning animates the
        /// same way as a manual toggle.
        /// </summary>
        private void HandlePinned()
        {
            if (IsPinned)
            {
                this.IsExpanded = true;
            }
            else
            {
                this.IsExpanded = false;
            }
        }

        public static readonly DependencyProperty IsPinnedProperty =
            DependencyProperty.Register("IsPinned", typeof(bool),
            typeof(EnhancedTabControl), new UIPropertyMetadata(true, HandleIsPinnedChanged));



        /// <summary>
        /// Set in the constructor to a RelayCommand that calls HandlePinCommand. A style or binding
        /// can replace it.
        /// </summary>
        public ICommand PinCommand
        {
            get { return (ICommand)GetValue(PinCommandProperty); }
            set { SetValue(PinCommandProperty, value); }
        }

        private void HandlePinCommand()
        {
        }

        public static readonly DependencyProperty PinCommandProperty =
            DependencyProperty.Register("PinCommand", typeof(ICommand),
            typeof(EnhancedTabControl), new UIPropertyMetadata(null));



        /// <summary>
        /// Set in the constructor to a RelayCommand that calls HandleExpandContractCommand, which a
        /// collapse button in the template can bind to.
        /// </summary>
        public ICommand ExpandContractCommand
        {
            get { return (ICommand)GetValue(ExpandContractCommandProperty); }
            set { SetValue(ExpandContractCommandProperty, value); }
        }

        /// <summary>
        /// Toggling IsExpanded here leads through HandleIsExpandedChanged to HandleExpandedSet,
        /// which runs the animation.
        /// </summary>
        private void HandleExpandContractCommand()
        {
            this.IsExpanded = !this.IsExpanded;
        }

        public static readonly DependencyProperty ExpandContractCommandProperty =
            DependencyProperty.Register("ExpandContractCommand", typeof(ICommand),
            typeof(EnhancedTabControl), new UIPropertyMetadata(null));



        /// <summary>
        /// Defaults to Int32.MaxValue.
        /// </summary>
        public int MaxResizeValue
        {
            get { return (int)GetValue(MaxResizeValueProperty); }
            set { SetValue(MaxResizeValueProperty, value); }
        }

        public static readonly DependencyProperty MaxResizeValueProperty =
            DependencyProperty.Register("MaxResizeValue", typeof(int),
            typeof(EnhancedTabControl), new UIPropertyMetadata(Int32.MaxValue));



        /// <summary>
        /// ConfigureTabStrip only ever raises this value, to the tab strip's measured thickness;
        /// this class never lowers it.
        /// </summary>
        public int MinResizeValue
        {
            get { return (int)GetValue(MinResizeValueProperty); }
            set { SetValue(MinResizeValueProperty, value); }
        }

        public static void HandleMinResizeValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Defaults to 0, so the first expanded ConfigureTabStrip call replaces it with the strip
        /// thickness.
        /// </summary>
        public static readonly DependencyProperty MinResizeValueProperty =
            DependencyProperty.Register("MinResizeValue", typeof(int),
            typeof(EnhancedTabControl), new UIPropertyMetadata(0, HandleMinResizeValueChanged));



        /// <summary>
        /// The height to return to on the next expand. NaN means unknown, which makes
        /// ExpandContract measure the content instead. Collapsing stores the row's actual height
        /// here before animating to zero.
        /// </summary>
        public double LastHeight
        {
            get { return (double)GetValue(LastHeightProperty); }
            set { SetValue(LastHeightProperty, value); }
        }

        /// <summary>
        /// NaN default marks "no remembered height" for ExpandContract and
        /// ConfigureStartupDimensions.
        /// </summary>
        public static readonly DependencyProperty LastHeightProperty =
            DependencyProperty.Register("LastHeight", typeof(double),
            typeof(EnhancedTabControl), new UIPropertyMetadata(Double.NaN));



        /// <summary>
        /// The width counterpart of LastHeight. Collapsing stores the column's actual width here,
        /// and values below 1 are re-measured on the next expand just like NaN.
        /// </summary>
        public double LastWidth
        {
            get { return (double)GetValue(LastWidthProperty); }
            set { SetValue(LastWidthProperty, value); }
        }

        public static void HandleLastWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static readonly DependencyProperty LastWidthProperty =
            DependencyProperty.Register("LastWidth", typeof(double),
            typeof(EnhancedTabControl), new UIPropertyMetadata(Double.NaN, HandleLastWidthChanged));



        /// <summary>
        /// The current content row height. Writing it runs HandleContentHeightChanged, which
        /// applies it to the grid through ChangeHeight while the control is expanded.
        /// </summary>
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        /// <summary>
        /// Only applied while expanded. During a collapse the animator handlers call ChangeHeight
        /// directly, and the ContentHeight write ChangeHeight makes does not re-enter here. When it
        /// is expanded, ChangeHeight writes the clamped value back. WPF raises no further change
        /// for an equal value, so at most one extra pass happens when clamping altered the number.
        /// </summary>
        public static void HandleContentHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EnhancedTabControl etc = obj as EnhancedTabControl;
            if (etc.IsExpanded)
            {
                etc.ChangeHeight((double)args.NewValue);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        private void ChangeHeight(double newHeight)
        {
            // Clamps the requested height so the content plus the four surrounding rows fit inside
            // the parent, then applies it. For example, with parent ActualHeight 500, TopTabRow 30
            // and the other three rows 0, a request of 600 becomes min(470, 600) = 470. A negative
            // result becomes 0. Before Init finishes the parent is ignored, so only the request
            // counts.
            RowDefinition rowContent = this.GetElementByName("ContentRow") as RowDefinition;
            if (rowContent == null || double.IsNaN(newHeight))
            {
                return;
            }

            double parentHeight = double.MaxValue;
            FrameworkElement feparent = this.Parent as FrameworkElement;
            if (feparent != null && this._Initialized)
            {
                parentHeight = feparent.ActualHeight;
            }

            // These four rows are dereferenced without a null check, so a template that provides
            // ContentRow must also provide all four of them.
            RowDefinition rowTopTabs = this.GetElementByName("TopTabRow") as RowDefinition;
            RowDefinition rowTopDrag = this.GetElementByName("TopDragRow") as RowDefinition;
            RowDefinition rowBottomDrag = this.GetElementByName("BottomDragRow") as RowDefinition;
            RowDefinition rowBottomTabs = this.GetElementByName("BottomTabRow") as RowDefinition;
            double outerGridHeight = rowTopTabs.ActualHeight + rowTopDrag.ActualHeight + rowBottomDrag.ActualHeight + rowBottomTabs.ActualHeight;
            double height = Math.Min(parentHeight - outerGridHeight, newHeight);
            height = height < 0 ? 0 : height;
            rowContent.Height = new GridLength(height);
            // Writing the clamped value back keeps ContentHeight in step with the grid even when
            // the request was reduced.
            this.ContentHeight = height;
        }

        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double),
            typeof(EnhancedTabControl), new UIPropertyMetadata(Double.NaN, HandleContentHeightChanged));



        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        public static void HandleContentWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            EnhancedTabControl etc = obj as EnhancedTabControl;
            if (etc.IsExpanded)
            {
                etc.ChangeWidth((double)args.NewValue);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        private void ChangeWidth(double newWidth)
        {
            // Works the same way as ChangeHeight but across the four side columns, and raises
            // WidthChanged every time it applies a width. A NaN request or a missing ContentColumn
            // leaves everything untouched and raises nothing.
            ColumnDefinition columnContent = this.GetElementByName("ContentColumn") as ColumnDefinition;
            if (columnContent == null || double.IsNaN(newWidth))
            {
                return;
            }

            double parentWidth = double.MaxValue;
            FrameworkElement feparent = this.Parent as FrameworkElement;
            if (feparent != null && this._Initialized)
            {
                parentWidth = feparent.ActualWidth;
            }

            ColumnDefinition columnLeftTabs = this.GetElementByName("LeftTabColumn") as ColumnDefinition;
            ColumnDefinition columnLeftDrag = this.GetElementByName("LeftDragColumn") as ColumnDefinition;
            ColumnDefinition columnRightDrag = this.GetElementByName("RightDragColumn") as ColumnDefinition;
            ColumnDefinition columnBottomTabs = this.GetElementByName("RightTabColumn") as ColumnDefinition;
            double outerGridWidth = columnLeftTabs.ActualWidth + columnLeftDrag.ActualWidth + columnRightDrag.ActualWidth + columnBottomTabs.ActualWidth;
            // Example: parent ActualWidth 400, LeftTabColumn 28 and no drag or right columns gives
            // min(372, requested width).
            double width = Math.Min(parentWidth - outerGridWidth, newWidth);
            width = width < 0 ? 0 : width;
            columnContent.Width = new GridLength(width);
            this.ContentWidth = width;

            if (this.WidthChanged != null)
            {
                this.WidthChanged(this, null);
            }
        }

        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double),
            typeof(EnhancedTabControl), new UIPropertyMetadata(Double.NaN, HandleContentWidthChanged));

        /// <summary>
        /// Shrinks the content when the parent shrinks, but never enlarges it when the parent
        /// grows. The comparison uses the whole parent size. The resulting property change then
        /// runs ChangeHeight or ChangeWidth while expanded, which subtracts the tab rows or columns
        /// as well. A NaN content size compares false and stays NaN.
        /// </summary>
        private void parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ContentHeight > e.NewSize.Height)
            {
                this.ContentHeight = e.NewSize.Height;
            }
            if (this.ContentWidth > e.NewSize.Width)
            {
                this.ContentWidth = e.NewSize.Width;
            }
        }

        /// <summary>
        /// Holds the border thickness to use while expanded. Init copies BorderThickness into it,
        /// and ConfigureDragStrips reapplies it to EdgeBorder and OuterBorder on each expanded
        /// pass.
        /// </summary>
        private Thickness ExpandedThickness = new Thickness(1.0);

        /// <summary>
        /// Only wires up commands and events here; all template-dependent setup waits for Loaded,
        /// because the named template parts are needed.
        /// </summary>
        public EnhancedTabControl()
        {
            ExpandContractCommand = new RelayCommand((param) => this.HandleExpandContractCommand());
            PinCommand = new RelayCommand((param) => this.HandlePinCommand());

            this.Loaded += new RoutedEventHandler(EnhancedTabControl_Loaded);
            SelectionChanged += new SelectionChangedEventHandler(EnhancedTabControl_SelectionChanged);

            this.PreviewKeyDown += EnhancedTabControl_PreviewKeyDown;
        }

        /// <summary>
        /// PreviewKeyDown tunnels before the base TabControl handles the key, so marking Ctrl+Tab
        /// handled stops it from cycling tabs. The mask test only requires the Control bit, so
        /// Ctrl+Shift+Tab is swallowed too.
        /// </summary>
        private void EnhancedTabControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // hack to stop ctrl-tab from switching tabs in our tab control, which is incorrect behavior!
            if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Both mouse handlers are attached to the two collapse buttons in ConfigureHeader and
        /// switch the control between its NoMouseOver and CollapseBarMouseOver visual states.
        /// </summary>
        private void EnhancedTabControl_MouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "NoMouseOver", true);
        }

        private void EnhancedTabControl_MouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, "CollapseBarMouseOver", true);
        }

        /// <summary>
        /// While collapsed with more than one tab, picking a tab re-expands the control. The chosen
        /// tab is stored in LastSelectedItem first, so HandleExpandedSet restores that tab and not
        /// the one selected before the collapse. With a single tab there is no auto-expand. The
        /// work runs through Utility.BeginInvokeSafe rather than inline in the selection event.
        /// </summary>
        private void EnhancedTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Initialized)
            {
                return;
            }
            if (!this.IsExpanded && this.SelectedItem != null && this.Items.Count > 1)
            {
                Utility.BeginInvokeSafe(() =>
                {
                    this.LastSelectedItem = this.SelectedItem;
                    this.IsExpanded = true;
                });
            }
        }

        /// <summary>
        /// Loaded can be raised more than once, and Init guards itself, so repeating this call is
        /// harmless. If the template is not ready yet, Init returns and a later Loaded can try
        /// again.
        /// </summary>
        private void EnhancedTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Init();

            object firstTabItem = (this.SelectedItem);//this thnig was added to make it so the first one is not null... cant remember why it was needed
        }

        /// <summary>
        /// MoveTabs attaches this handler to each TabItem in the strip, so a press selects that tab
        /// before any click processing.
        /// </summary>
        private void EnhancedTabControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedItem = (TabItem)sender;
        }

        /// <summary>
        /// The steps run in a set order: tabs are placed first, then drag strips, collapse button,
        /// header and minimum size, and only then is the content sized without animation.
        /// _Initialized is set last, so IsExpanded, IsPinned and SelectionChanged callbacks raised
        /// during setup return early. _LastExpandAttempt starts false, so when the control starts
        /// expanded, the SetExpandContractInProgress(false) at the end of a startup sizing branch
        /// sees a mismatch and runs HandleExpandedSet right away. That selects a tab and animates
        /// the expand from 0.
        /// </summary>
        private void Init()
        {
            if (this._Initialized || this._InitInProgress)
            {
                return;
            }
            if (!this.ReadyToConfigure())
            {
                return;
            }
            this._InitInProgress = true;

            this.ExpandedThickness = this.BorderThickness;

            this.MoveTabs();
            this.ConfigureDragStrips();
            this.ConfigureCollapseButton();
            this.ConfigureHeader();
            this.ConfigureTabStrip();
            this.ExpandContract(true);

            this.ListenForVisiblityChanged();
            this.ListenForParentSizedChanged();

            this._Initialized = true;
        }

        /// <summary>
        /// The presence of CollapseButton is the signal that the template has been applied and its
        /// named parts can be looked up.
        /// </summary>
        private bool ReadyToConfigure()
        {
            if (this.GetTemplateChild("CollapseButton") == null)
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Subscribes to the logical Parent's SizeChanged. Because Init runs its body only once,
        /// the subscription is made once per control and follows the parent the control had at that
        /// time.
        /// </summary>
        private void ListenForParentSizedChanged()
        {
            FrameworkElement feparent = this.Parent as FrameworkElement;
            if (feparent != null)
            {
                feparent.SizeChanged += new SizeChangedEventHandler(parent_SizeChanged);
            }
        }

        /// <summary>
        /// The foreach casts every item to TabItem, so Items must hold TabItem instances or nulls.
        /// Each TabItem then has its visibility watched, so hiding or showing tabs rebuilds the
        /// header.
        /// </summary>
        private void ListenForVisiblityChanged()
        {
            foreach (TabItem item in this.Items)
            {
                if (item != null)
                {
                    item.IsVisibleChanged += new DependencyPropertyChangedEventHandler(tab_IsVisibleChanged);
                }
            }
        }

        /// <summary>
        /// Rebuilding the header means that hiding all but one tab switches the control to the
        /// single-header layout.
        /// </summary>
        private void tab_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.ConfigureHeader();
        }

        /// <summary>
        /// Counts only items whose Visibility is Visible, so both Hidden and Collapsed tabs are
        /// excluded. ConfigureHeader compares the result to 1.
        /// </summary>
        private int GetVisibleHeaders()
        {
            int count = 0;
            foreach (UIElement element in this.Items)
            {
                if (element != null && element.Visibility == Visibility.Visible)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the first Visible TabItem in item order, or null when none is visible.
        /// </summary>
        private TabItem GetVisibleHeader()
        {
            foreach (TabItem element in this.Items)
            {
                if (element != null && element.Visibility == Visibility.Visible)
                {
                    return element;
                }
            }
            return null;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        private void ConfigureHeader(object hiddenHeader = null)
        {
            if (this.GetTemplateChild("CollapseButton") == null)
            {
                return;
            }

            ((FrameworkElement)this.GetTemplateChild("CollapseButton")).MouseEnter += new MouseEventHandler(EnhancedTabControl_MouseEnter);
            ((FrameworkElement)this.GetTemplateChild("CollapseButton")).MouseLeave += new MouseEventHandler(EnhancedTabControl_MouseLeave);
            ((FrameworkElement)this.GetTemplateChild("LooklessCollapseButton")).MouseEnter += new MouseEventHandler(EnhancedTabControl_MouseEnter);
            ((FrameworkElement)this.GetTemplateChild("LooklessCollapseButton")).MouseLeave += new MouseEventHandler(EnhancedTabControl_MouseLeave);

            if (HasItems && this.GetVisibleHeaders() == 1)
            {
                TabItem tabItem = this.GetVisibleHeader();
                object headerObject = tabItem.Header;
                bool isComplexObject = false;

                Binding binding = BindingOperations.GetBinding(tabItem, TabItem.HeaderProperty);

                // With no header and no delivered value, this copies the item's header binding
                // path onto HiddenHeaderObject and stops. When the bound value arrives,
                // HandleHiddenHeaderObjectChanged calls back in with it, and the method continues
                // in the branches below.
                if (headerObject == null && hiddenHeader == null)
                {
                    // BUG : Tab control binding is cleared out when selecting between single tab item
                    //       and multiple tab item
                    //       This has been logged with Microsoft
                    //       http://connect.microsoft.com/VisualStudio/feedback/details/725919/tabitem-header-binding-broken-on-tab-gaining-1-of-many-relationship#tabs
                    //
                    // WORKAROUND : Temporary workaround is to preserve the binding when selecting between
                    //              single tab item and multiple tab items.
                    //              Hence clearing the value set in the previous step
                    Binding preserveBinding = new Binding();
                    preserveBinding.Path = binding.Path;
                    this.SetBinding(EnhancedTabControl.HiddenHeaderObjectProperty, preserveBinding);
                    return;
                }
                if (hiddenHeader != null)
                {
                    headerObject = hiddenHeader;
                }

                // Selects index 0, which is the visible tab only when it comes first; the deferred
                // step at the end reselects the actual visible tab.
                SelectedIndex = 0;

                TextBlock hiddenHeaderTextBlock = null;
                if (headerObject is string)
                {
                    hiddenHeaderTextBlock = new TextBlock();
                    hiddenHeaderTextBlock.Text = headerObject as string;
                    if (binding != null)
                    {
                        hiddenHeaderTextBlock.SetBinding(TextBlock.TextProperty, binding);
                    }
                    hiddenHeaderTextBlock.IsHitTestVisible = false;
                    hiddenHeaderTextBlock.Margin = new Thickness(5.0);
                    hiddenHeaderTextBlock.VerticalAlignment = VerticalAlignment.Center;

                    TextOptions.SetTextFormattingMode(hiddenHeaderTextBlock, TextFormattingMode.Display);
                }
                else if (headerObject is TextBlock)
                {
                    hiddenHeaderTextBlock = headerObject as TextBlock;

                    // Remove header from tab item
                    tabItem.Header = null;

                    hiddenHeaderTextBlock.IsHitTestVisible = false;
                    hiddenHeaderTextBlock.Margin = new Thickness(5.0);
                    hiddenHeaderTextBlock.VerticalAlignment = VerticalAlignment.Center;

                    // BUG : Font nameing issues with text block
                    //       Using Light fonts throws null pointer exception in font cache manager.
                    //       Logged this issue with Microsoft: http://connect.microsoft.com/VisualStudio/feedback/details/726265/textblock-with-light-font-weights-throws-exception
                    //
                    // WORKAROUND : Use Segoe not Segoe UI fonts if possible. 
                    TextOptions.SetTextFormattingMode(hiddenHeaderTextBlock, TextFormattingMode.Display);

                    // A WPF element can have only one logical parent, so a TextBlock still held as
                    // a TabItem's Content is detached before it is added to StripHeaderContainer.
                    if ((hiddenHeaderTextBlock.Parent != null) && (hiddenHeaderTextBlock.Parent is TabItem))
                    {
                        ((TabItem)hiddenHeaderTextBlock.Parent).Content = null;
                    }
                }
                else
                {
                    // Any header that is neither a string nor a TextBlock is assumed to be a
                    // FrameworkElement; it is restyled, removed from the tab and flagged for the
                    // complex header grid.
                    FrameworkElement fe = headerObject as FrameworkElement;
                    fe.Margin = new Thickness(5.0);
                    fe.VerticalAlignment = VerticalAlignment.Center;

                    tabItem.Header = null;
                    isComplexObject = true;
                }
                // Plain strings were wrapped in a new TextBlock above, so the wrapper is what gets
                // added to the panel.
                headerObject = (hiddenHeaderTextBlock == null ? headerObject : hiddenHeaderTextBlock);

                if (!isComplexObject)
                {
                    ((WrapPanel)this.GetTemplateChild("StripHeaderContainer")).Children.Add((UIElement)headerObject);
                }
                else
                {
                    ((Grid)this.GetTemplateChild("StripHeaderComplex")).Children.Add((UIElement)headerObject);
                }

                // Hide header strip
                ((TabPanel)this.GetTemplateChild("TabStrip")).Visibility = Visibility.Collapsed;

                // Clearing the selection and then setting it again later through
                // Utility.BeginInvokeSafe makes the selection of the single visible tab register
                // as a change.
                this.SelectedItem = null;

                Utility.BeginInvokeSafe(() =>
                {
                    this.SelectedItem = this.GetVisibleHeader();
                });
            }
        }

        /// <summary>
        /// Builds a bottom-aligned TabPanel with IsItemsHost set, so the TabControl places its
        /// generated tab headers in it. It is named TabStrip, the name the other methods look up.
        /// </summary>
        private TabPanel MakeTabStrip()
        {
            var tabStrip = new TabPanel();
            tabStrip.IsItemsHost = true;
            tabStrip.SnapsToDevicePixels = true;
            tabStrip.VerticalAlignment = VerticalAlignment.Bottom;

            // POC: Name it just like the underlying template would, so the control will use it
            tabStrip.Name = "TabStrip";

            return tabStrip;
        }

        /// <summary>
        /// Sets the collapse button's visual state from the expand state and direction. While
        /// expanded the state points back the way it collapses: Up shows Down, Down shows Up, Left
        /// shows Right and Right shows Left. While collapsed, Up and Down keep their own names,
        /// Left shows Down and Right shows Up. None sets no state.
        /// </summary>
        private void ConfigureCollapseButton()
        {
            Button collapseButton = this.GetTemplateChild("CollapseButton") as Button;
            if (collapseButton == null)
            {
                return;
            }
            ((WrapPanel)this.GetTemplateChild("StripHeaderContainer")).Margin = new Thickness(0, 0, 0, 0);
            //choose the button icon. In xaml, the standard buttons are overridden to be animated to show transitions from collapsed
            if (this.IsExpanded)
            {
                switch (this.ExpandDirection)
                {
                    case EnhancedExpandDirection.Up:
                        VisualStateManager.GoToState(collapseButton, "Down", true);
                        break;
                    case EnhancedExpandDirection.Down:
                        VisualStateManager.GoToState(collapseButton, "Up", true);
                        break;
                    case EnhancedExpandDirection.Left:
                        VisualStateManager.GoToState(collapseButton, "Right", true);
                        break;
                    case EnhancedExpandDirection.Right:
                        VisualStateManager.GoToState(collapseButton, "Left", true);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (this.ExpandDirection)
                {
                    case EnhancedExpandDirection.Up:
                        VisualStateManager.GoToState(collapseButton, "Up", true);
                        break;
                    case EnhancedExpandDirection.Down:
                        VisualStateManager.GoToState(collapseButton, "Down", true);
                        break;
                    case EnhancedExpandDirection.Left:
                        VisualStateManager.GoToState(collapseButton, "Down", true);
                        break;
                    case EnhancedExpandDirection.Right:
                        VisualStateManager.GoToState(collapseButton, "Up", true);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Every pass first hides all four splitters and zeroes their rows and columns, then shows
        /// at most one. That is the splitter on the ExpandDirection edge, and only while expanded
        /// with AllowResize set. Borders get ExpandedThickness only while expanded; a collapsed
        /// pass leaves them as they were.
        /// </summary>
        private void ConfigureDragStrips()       
        {
            CustomGridSplitter leftDrag = this.GetElementByName("LeftDrag") as CustomGridSplitter;
            CustomGridSplitter rightDrag = this.GetElementByName("RightDrag") as CustomGridSplitter;
            CustomGridSplitter topDrag = this.GetElementByName("TopDrag") as CustomGridSplitter;
            CustomGridSplitter bottomDrag = this.GetElementByName("BottomDrag") as CustomGridSplitter;
            ColumnDefinition columnLeftDrag = this.GetElementByName("LeftDragColumn") as ColumnDefinition;
            ColumnDefinition columnRightDrag = this.GetElementByName("RightDragColumn") as ColumnDefinition;
            RowDefinition rowTopDrag = this.GetElementByName("TopDragRow") as RowDefinition;
            RowDefinition rowBottomDrag = this.GetElementByName("BottomDragRow") as RowDefinition;
            Border edgeBorder = this.GetElementByName("EdgeBorder") as Border;
            Border outerBorder = this.GetElementByName("OuterBorder") as Border;
            if (topDrag == null || leftDrag == null || rightDrag == null || columnLeftDrag == null || columnRightDrag == null || rowTopDrag == null || edgeBorder == null || outerBorder == null)
            {
                return;
            }
            topDrag.Visibility = System.Windows.Visibility.Collapsed;
            leftDrag.Visibility = System.Windows.Visibility.Collapsed;
            rightDrag.Visibility = System.Windows.Visibility.Collapsed;
            bottomDrag.Visibility = System.Windows.Visibility.Collapsed;
            columnLeftDrag.Width = new GridLength(0);
            columnRightDrag.Width = new GridLength(0);
            rowTopDrag.Height = new GridLength(0);
            rowBottomDrag.Height = new GridLength(0);
            if (this.IsExpanded)
            {
                edgeBorder.BorderThickness = this.ExpandedThickness;
                outerBorder.BorderThickness = this.ExpandedThickness;
                // dragSize is 0, so the drag row or column takes no layout space. The -3 margins
                // let the visible splitter extend 3 px into each neighbour, giving it a 6 px hit
                // band.
                double dragSize = 0;
                if (this.AllowResize)
                {
                    switch (this.ExpandDirection)
                    {
                        case EnhancedExpandDirection.Up:
                            topDrag.Visibility = System.Windows.Visibility.Visible;
                            topDrag.Margin = new Thickness(0, -3, 0, -3);
                            rowTopDrag.Height = new GridLength(dragSize);
                            break;
                        case EnhancedExpandDirection.Down:
                            bottomDrag.Visibility = System.Windows.Visibility.Visible;
                            bottomDrag.Margin = new Thickness(0, -3, 0, -3);
                            rowBottomDrag.Height = new GridLength(dragSize);
                            break;
                        case EnhancedExpandDirection.Left:
                            leftDrag.Visibility = System.Windows.Visibility.Visible;
                            leftDrag.Margin = new Thickness(-3, 0, -3, 0);
                            columnLeftDrag.Width = new GridLength(dragSize);
                            break;
                        case EnhancedExpandDirection.Right:
                            rightDrag.Visibility = System.Windows.Visibility.Visible;
                            rightDrag.Margin = new Thickness(-3, 0, -3, 0);
                            columnRightDrag.Width = new GridLength(dragSize);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        private void ConfigureStartupDimensions()
        {
            Grid myGrid = this.GetElementByName("LayoutRoot") as Grid;
            if (myGrid == null)
            {
                return;
            }

            RowDefinition rowContent = this.GetElementByName("ContentRow") as RowDefinition;
            ColumnDefinition columnContent = this.GetElementByName("ContentColumn") as ColumnDefinition;

            // Measuring at Double.MaxValue gives the content's natural size, with no constraint
            // from the parent.
            myGrid.Measure(new Size(Double.MaxValue, Double.MaxValue));
            ContentPresenter contentPresenter = this.GetElementByName("SelectedContentPresenter") as ContentPresenter;
            contentPresenter.Measure(new Size(Double.MaxValue, Double.MaxValue));

            if (this.ExpandDirection == EnhancedExpandDirection.Down || this.ExpandDirection == EnhancedExpandDirection.None)
            {
                if (this.IsExpanded)
                {
                    if (Double.IsNaN(this.LastHeight))
                    {
                        this.ContentHeight = contentPresenter.DesiredSize.Height;
                    }
                    else
                    {
                        this.ContentHeight = this.LastHeight;
                    }
                }
                else
                {
                    if (Double.IsNaN(this.LastHeight))
                    {
                        this.LastHeight = contentPresenter.DesiredSize.Height;
                    }
                }
                columnContent.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                if (this.IsExpanded)
                {
                    if (Double.IsNaN(this.LastWidth))
                    {
                        this.ContentWidth = contentPresenter.DesiredSize.Width;
                    }
                    else
                    {
                        this.ContentWidth = this.LastWidth;
                    }
                }
                else
                {
                    if (Double.IsNaN(this.LastWidth))
                    {
                        this.LastWidth = contentPresenter.DesiredSize.Width;
                    }
                }
                rowContent.Height = new GridLength(1, GridUnitType.Star);
            }

            //magic - i think this forces an update of the internal layout.
            myGrid.InvalidateArrange();
            // InvalidateArrange and InvalidateMeasure only mark the grid as needing layout;
            // UpdateLayout then runs the layout pass right away, so ActualHeight and ActualWidth
            // are current when this returns.
            myGrid.InvalidateMeasure();
            myGrid.UpdateLayout();
            contentPresenter.InvalidateVisual();
            contentPresenter.UpdateLayout();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        private void ConfigureTabStrip()
        {
            ColumnDefinition columnContent = this.GetElementByName("ContentColumn") as ColumnDefinition;
            RowDefinition rowContent = this.GetElementByName("ContentRow") as RowDefinition;
            if (rowContent == null || columnContent == null)
            {
                return;
            }

            if (this.IsExpanded)
            {
                if (this.ExpandDirection == EnhancedExpandDirection.None || this.ExpandDirection == EnhancedExpandDirection.Down)
                {
                    int rowHeight = (int)((FrameworkElement)this.GetElementByName("TabStrip")).ActualHeight;
                    if (this.MinResizeValue < rowHeight)
                    {
                        this.MinResizeValue = rowHeight;
                    }
                }
                else
                {
                    int columnWidth = (int)((FrameworkElement)this.GetElementByName("TabStrip")).ActualWidth;
                    if (this.MinResizeValue < columnWidth)
                    {
                        this.MinResizeValue = columnWidth;
                    }
                }
            }
        }



        /// <summary>
        /// Clears the selection when collapsed so the selected content is no longer shown. It then
        /// sizes the content with animation before placing the tabs, drag strips and button for the
        /// new state.
        /// </summary>
        private void UpdateControl()
        {
            if (!this.IsExpanded)
            {
                this.SelectedItem = null;
            }
            
            this.ExpandContract(false);

            this.MoveTabs();
            this.ConfigureDragStrips();
            this.ConfigureCollapseButton();
        }

        /// <summary>
        /// _IsExpandContractInProgress blocks overlapping expand or collapse runs.
        /// _LastExpandAttempt records the IsExpanded value that the run in progress is applying, so
        /// a different value seen at the end can be replayed.
        /// </summary>
        private bool _IsExpandContractInProgress;
        private bool _LastExpandAttempt;
        /// <summary>
        /// _Initialized gates the change callbacks and SelectionChanged. _InitInProgress stays true
        /// once Init starts, so Init's body runs at most once.
        /// </summary>
        private bool _Initialized;
        private bool _InitInProgress;

        /// <summary>
        /// Example of a fast double click: an expand starts with _LastExpandAttempt true, and a
        /// second click sets IsExpanded false mid-animation, but HandleExpandedSet returns early.
        /// When the animator completes and this is called with false, true differs from false, so
        /// the collapse runs then.
        /// </summary>
        private void SetExpandContractInProgress(bool flag)
        {
            this._IsExpandContractInProgress = flag;
            //if a second call was attempted while the code was busy, cancel out the call and change the IsExpanded to the new request
            //this is needed when spam clicking or otherwise triggering expanded changes quickly
            if (!_IsExpandContractInProgress && _LastExpandAttempt != this.IsExpanded)
            {
                this.HandleExpandedSet();
            }
        }

        /// <summary>
        /// Applies the current IsExpanded. With more than one item, collapsing stores the selected
        /// tab in LastSelectedItem, keeping the old value when nothing is selected, and expanding
        /// restores it, falling back to the first item. With one item or none, collapsing clears
        /// the selection and expanding selects Items[0], which throws when Items is empty.
        /// UpdateControl then does the sizing and layout.
        /// </summary>
        private void HandleExpandedSet()
        {
            //if Expandcontract is in progress, nullify the call since it will be handled after Expandcontract is processed
            if (_IsExpandContractInProgress)
            {
                return;
            }
            _LastExpandAttempt = this.IsExpanded;
            //turn on the flag of expandcontract
            this.SetExpandContractInProgress(true);
            if (this.Items.Count > 1)
            {
                //if not expanded, go back to the previously selected tab on hover
                if (this.IsExpanded == false)
                {
                    this.LastSelectedItem = this.SelectedItem == null ? this.LastSelectedItem : this.SelectedItem;
                }
                //if expanded
                else
                {
                    //attempt to restore selected item based on last hover selection
                    this.SelectedItem = this.LastSelectedItem;
                    if (this.SelectedItem == null)
                    {
                        //if the last selected item is null, grab the first item
                        //this is a remote edge case actually
                        this.SelectedItem = this.Items[0];
                    }
                }
            }
            else
            {
                //if not expanded, and only one header, null out the selectedItem to get the content to go away
                if (this.IsExpanded == false)
                {
                    this.SelectedItem = null;
                }
                //if expanded and only one item, select the first item
                else
                {
                    {
                        this.SelectedItem = this.Items[0];
                    }
                }
            }
            this.UpdateControl();
        }

        /// <summary>
        /// Sizes the content for the current state: startup sets the size at once, and later calls
        /// animate it. While expanded, only None and Down take the height path; every other
        /// direction, including Up, takes the width path. While collapsed, only Left and Right take
        /// the width path. Startup paths clear the in-progress flag themselves, and animated paths
        /// leave that to the animator's completion handler.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        private void ExpandContract(bool startup)
        {
            ColumnDefinition columnContent = this.GetElementByName("ContentColumn") as ColumnDefinition;
            RowDefinition rowContent = this.GetElementByName("ContentRow") as RowDefinition;
            if (columnContent == null || rowContent == null)
            {
                return;
            }

            if (this.IsExpanded)
            {
                if (this.ExpandDirection == EnhancedExpandDirection.None || this.ExpandDirection == EnhancedExpandDirection.Down)
                {
                    if (startup)
                    {
                        // With no size known at all, the content is measured unbounded and given
                        // 20 px of padding, then capped to the parent. For example, desired height
                        // 180 with parent height 150 gives LastHeight 200, and then min(200, 150)
                        // = 150 for both. Writing ContentHeight then runs ChangeHeight, which also
                        // subtracts the tab rows.
                        if (Double.IsNaN(this.ContentHeight) && Double.IsNaN(this.LastHeight))
                        {
                            double parentHeight = double.MaxValue;
                            FrameworkElement feparent = this.Parent as FrameworkElement;
                            if (feparent != null)
                            {
                                parentHeight = feparent.ActualHeight;
                            }
                            ContentPresenter contentPresenter = this.GetElementByName("SelectedContentPresenter") as ContentPresenter;
                            contentPresenter.Measure(new Size(Double.MaxValue, Double.MaxValue));
                            this.LastHeight = contentPresenter.DesiredSize.Height + 20;
                            //ensure that the content isnt made larger than the tab control container
                            this.ContentHeight = this.LastHeight = Math.Min(this.LastHeight, parentHeight);
                        }
                        else if (!Double.IsNaN(this.ContentHeight))
                        {
                            this.ChangeHeight(this.ContentHeight);
                        }
                        else
                        {
                            this.ChangeHeight(this.LastHeight);
                        }
                        this.SetExpandContractInProgress(false);
                    }
                    else
                    {
                        // Re-measures on every expand when SizeToContentOnExpand is set or no
                        // height is remembered; otherwise the height saved at the last collapse is
                        // the target.
                        if (this.SizeToContentOnExpand || Double.IsNaN(this.LastHeight))
                        {
                            //calculate the db scaled width of the content container and side required
                            double parentHeight = double.MaxValue;
                            FrameworkElement feparent = this.Parent as FrameworkElement;
                            if (feparent != null)
                            {
                                parentHeight = feparent.ActualHeight;
                            }

                            ContentPresenter contentPresenter = this.GetElementByName("SelectedContentPresenter") as ContentPresenter;
                            contentPresenter.Measure(new Size(Double.MaxValue, Double.MaxValue));
                            this.LastHeight = contentPresenter.DesiredSize.Height + 20;
                            this.LastHeight = Math.Min(this.LastHeight, parentHeight);
                        }
                        // Animates from 0 to the target height; each step goes through
                        // ChangeHeight, so parent clamping applies throughout.
                        this.AnimateContentHeight(this.LastHeight, 0);
                    }
                }
                else
                {
                    if (startup)
                    {
                        if (Double.IsNaN(this.ContentWidth) && Double.IsNaN(this.LastWidth))
                        {
                            // An Auto column lets the width be measured from content; ContentWidth
                            // written below then replaces it with a fixed width through
                            // ChangeWidth.
                            columnContent.Width = new GridLength(1, GridUnitType.Auto);

                            double parentWidth = double.MaxValue;
                            FrameworkElement feparent = this.Parent as FrameworkElement;
                            if (feparent != null)
                            {
                                parentWidth = feparent.ActualWidth;
                            }

                            ContentPresenter contentPresenter = this.GetElementByName("SelectedContentPresenter") as ContentPresenter;
                            contentPresenter.Measure(new Size(Double.MaxValue, Double.MaxValue));
                            Grid tabStrip = this.GetElementByName("StripHostPanel") as Grid;
                            tabStrip.Measure(new Size(Double.MaxValue, Double.MaxValue));
                            // Uses whichever is wider, the content or the tab strip host, so the
                            // strip always fits.
                            this.LastWidth = Math.Max(contentPresenter.DesiredSize.Width, tabStrip.DesiredSize.Width);
                            //ensure that the content isnt made larger than the tab control container
                            this.ContentWidth = this.LastWidth = Math.Min(this.LastWidth, parentWidth);
                        }
                        else if (!Double.IsNaN(this.ContentWidth))
                        {
                            this.ChangeWidth(this.ContentWidth);
                        }
                        else
                        {
                            this.ChangeWidth(this.LastWidth);
                        }
                        this.SetExpandContractInProgress(false);
                    }
                    else
                    {
                        // A LastWidth below 1 also triggers re-measuring, because a collapse from
                        // a zero-width column stores nothing useful to return to.
                        if (this.SizeToContentOnExpand || Double.IsNaN(this.LastWidth) || this.LastWidth < 1)
                        {
                            //calculate the db scaled width of the content container and side required
                            double parentWidth = double.MaxValue;
                            FrameworkElement feparent = this.Parent as FrameworkElement;
                            if (feparent != null)
                            {
                                parentWidth = feparent.ActualWidth;
                            }

                            // Every tab's content is measured, not just the selected one, so the
                            // width fits the widest tab. SelectionChanged is unhooked while
                            // SelectedItem is changed in the loop, so those changes cannot trigger
                            // the auto-expand handler. The handler and the previous selection are
                            // restored afterwards.
                            var prev = this.SelectedItem;
                            this.SelectionChanged -= new SelectionChangedEventHandler(EnhancedTabControl_SelectionChanged);
                            
                            double maxWidth = 0;
                            Grid temp = new Grid();
                            foreach (TabItem item in this.Items)
                            {
                                this.SelectedItem = item;

                                // Each item's Content is taken off the tab, placed alone in a
                                // temporary Grid and measured at infinite size, then put back. An
                                // element cannot have two parents, so it must be detached first.
                                // Content that is not a UIElement arrives here as null.
                                UIElement element = item.Content as UIElement;
                                item.Content = null;
                                
                                temp.Children.Add(element);
                                element.InvalidateVisual();
                                
                                element.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

                                if (element.DesiredSize.Width > maxWidth)
                                {
                                    maxWidth = element.DesiredSize.Width;
                                }
                                
                                temp.Children.Clear();
                                item.Content = element;
                            }
                            this.SelectedItem = prev;
                            this.SelectionChanged += new SelectionChangedEventHandler(EnhancedTabControl_SelectionChanged);
                            
                            Grid tabStrip = this.GetElementByName("StripHostPanel") as Grid;
                            tabStrip.Measure(new Size(Double.MaxValue, Double.MaxValue));
                            // Example: contents measuring 120, 300 and 90 give 300 + 25 = 325.
                            // That is raised to the strip host's measured height if larger, then
                            // capped to the parent width. MoveTabs runs after this in
                            // UpdateControl, so a strip still rotated 90 degrees from a collapsed
                            // Left or Right layout reports its length as its height.
                            this.LastWidth = (maxWidth + 25);
                            this.LastWidth = Math.Max(this.LastWidth, tabStrip.DesiredSize.Height);
                            this.LastWidth = Math.Min(this.LastWidth, parentWidth);
                        }
                        this.AnimateContentWidth(this.LastWidth, 0);
                    }
                }
            }
            else
            {
                // Collapsing follows the direction: Left and Right collapse the width, and None,
                // Up and Down collapse the height.
                if (this.ExpandDirection == EnhancedExpandDirection.Left || this.ExpandDirection == EnhancedExpandDirection.Right)
                {
                    if (startup)
                    {
                        this.ChangeWidth(0);
                        this.SetExpandContractInProgress(false);
                    }
                    else
                    {
                        // The current size is saved only when it is positive, so collapsing an
                        // already-zero column keeps the earlier remembered width. For example, a
                        // column 260 wide stores LastWidth 260 and animates from 260 to 0.
                        if (columnContent.ActualWidth > 0)
                        {
                            this.LastWidth = columnContent.ActualWidth;
                        }
                        this.AnimateContentWidth(0, this.LastWidth);
                    }
                }
                else
                {
                    if (startup)
                    {
                        this.ChangeHeight(0);
                        this.SetExpandContractInProgress(false);
                    }
                    else
                    {
                        if (rowContent.ActualHeight > 0)
                        {
                            this.LastHeight = rowContent.ActualHeight;
                        }
                        this.AnimateContentHeight(0, this.LastHeight);
                    }
                }
            }
            // Runs after every sizing pass, including both startup and animated ones, so a forced
            // tab row height follows each expand or collapse.
            this.HandleForceTabRowHeight();
        }

        /// <summary>
        /// Does nothing while ForceTabRowHeight is NaN. Otherwise TopTabRow gets that exact pixel
        /// height while expanded and an Auto height while collapsed.
        /// </summary>
        private void HandleForceTabRowHeight()
        {
            if (!Double.IsNaN(this.ForceTabRowHeight))
            {
                RowDefinition rowTopTabStrip = this.GetElementByName("TopTabRow") as RowDefinition;
                if (rowTopTabStrip != null)
                {
                    if (this.IsExpanded)
                    {
                        rowTopTabStrip.Height = new GridLength(this.ForceTabRowHeight, GridUnitType.Pixel);
                    }
                    else
                    {
                        rowTopTabStrip.Height = new GridLength(1.0, GridUnitType.Auto);
                    }
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")]
        private void MoveTabs()
        {
            Grid tabStripHost = this.GetElementByName("StripHostPanel") as Grid;
            TabPanel TabStrip = this.GetElementByName("TabStrip") as TabPanel;
            Button collapseButton = this.GetElementByName("CollapseButton") as Button;
            if (tabStripHost == null || TabStrip == null || collapseButton == null) //could all be null on startup because anything other than explicit name that has not been defined yet is null
            {
                return;
            }

            //reset anything that might have been set before due to the fact this is a layout transform object set in the UI file
            //it is persistant across the use of this control (need to manually set to identity)
            tabStripHost.LayoutTransform = null;
            collapseButton.LayoutTransform = null;

            // Only children that are TabItems are expected here, because of the cast in the loop.
            // Each one gets the PreviewMouseDown handler that selects it on press.
            foreach (TabItem item in TabStrip.Children)
            {
                item.PreviewMouseDown += new MouseButtonEventHandler(EnhancedTabControl_PreviewMouseDown);
            }

            //now set where the items are supposed to go.
            if (this.IsExpanded)
            {
                switch (this.ExpandDirection)
                {
                    case EnhancedExpandDirection.None:
                        Grid.SetRowSpan(tabStripHost, 2);
                        Grid.SetRow(tabStripHost, 0);
                        tabStripHost.Margin = new Thickness(1, 1, 1, -1);
                        break;
                    case EnhancedExpandDirection.Up:
                    case EnhancedExpandDirection.Down:
                    case EnhancedExpandDirection.Left:
                    case EnhancedExpandDirection.Right:
                        Grid.SetColumn(tabStripHost, 1);
                        Grid.SetRowSpan(tabStripHost, 1);
                        Grid.SetRow(tabStripHost, 0);
                        Grid.SetColumnSpan(tabStripHost, 3);                       
                        tabStripHost.Margin = new Thickness(1, 1, 1, -1);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (this.ExpandDirection)
                {
                    case EnhancedExpandDirection.Up:
                    case EnhancedExpandDirection.Down:
                        Grid.SetColumn(tabStripHost, 2);
                        Grid.SetRowSpan(tabStripHost, 1);
                        Grid.SetRow(tabStripHost, 0);
                        Grid.SetColumnSpan(tabStripHost, 2);
                        tabStripHost.Margin = new Thickness(1, 1, 1, -1);
                        break;
                    case EnhancedExpandDirection.Right:
                        Grid.SetColumn(tabStripHost, 4);
                        Grid.SetRowSpan(tabStripHost, 1);
                        Grid.SetRow(tabStripHost, 2);
                        Grid.SetColumnSpan(tabStripHost, 1);
                        tabStripHost.Margin = new Thickness(-1, 1, 1, 1);
                        tabStripHost.LayoutTransform = new RotateTransform(90);
                        break;
                    case EnhancedExpandDirection.Left:
                        Grid.SetColumn(tabStripHost, 0);
                        Grid.SetRowSpan(tabStripHost, 1);
                        Grid.SetRow(tabStripHost, 2);
                        Grid.SetColumnSpan(tabStripHost, 1);
                        tabStripHost.Margin = new Thickness(1, 1, -1, 1);
                        tabStripHost.LayoutTransform = new RotateTransform(90);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Height and width animators share the single AnimationInProgress flag. A new
        /// CodeBehindAnimator is created for every animation, and the one it replaces is cancelled
        /// only while the flag is set.
        /// </summary>
        private CodeBehindAnimator heightAnimator;
        private CodeBehindAnimator widthAnimator;
        private bool AnimationInProgress = false;

        /// <summary>
        /// Parameters are (target, start). The progress handler applies each intermediate value
        /// through ChangeHeight. The completion handler applies the final value only on success,
        /// then clears the flags and may replay a pending IsExpanded change. ExpandStarted is
        /// raised after Start returns.
        /// </summary>
        private void AnimateContentHeight(double target, double start)
        {
            if (this.AnimationInProgress && this.heightAnimator != null)
            {
                // if an animation is happening, cancel it and straight set the height.
                // needed for when animating small content, otherwise it looks terrible
                // can show many extra animations (since it requests so fast) if i dont shut it down
                this.heightAnimator.TryCancel();
            }
            this.AnimationInProgress = true;
            this.heightAnimator = new CodeBehindAnimator(target, start);
            this.heightAnimator.AnimationProgressed += new EventHandler<CodeBehindAnimationArgs>(heightAnimator_AnimationProgressed);
            this.heightAnimator.AnimationComplete += new EventHandler<CodeBehindAnimationArgs>(heightAnimator_AnimationComplete);
            this.heightAnimator.Start();

            if (this.ExpandStarted != null)
            {
                this.ExpandStarted(this, null);
            }
        }

        /// <summary>
        /// ExpandCompleted is raised and the in-progress flag cleared even when the animation did
        /// not succeed, so a pending request can still run.
        /// </summary>
        void heightAnimator_AnimationComplete(object sender, CodeBehindAnimationArgs e)
        {
            if (e.Success)
            {
                this.ChangeHeight(e.NewValue);
            }
            this.AnimationInProgress = false;

            if (this.ExpandCompleted != null)
            {
                this.ExpandCompleted(this, null);
            }
            this.SetExpandContractInProgress(false);
        }

        void heightAnimator_AnimationProgressed(object sender, CodeBehindAnimationArgs e)
        {
            this.ChangeHeight(e.NewValue);
        }

        /// <summary>
        /// Mirrors AnimateContentHeight for the content column, so each step goes through
        /// ChangeWidth and raises WidthChanged.
        /// </summary>
        private void AnimateContentWidth(double target, double start)
        {
            if (this.AnimationInProgress && widthAnimator != null)
            {
                // if an animation is happening, cancel it and straight set the width
                // needed for when animating small content, otherwise it looks terrible
                // can show many extra animations (since it requests so fast) if i dont shut it down
                this.widthAnimator.TryCancel();
            }
            this.AnimationInProgress = true;
            this.widthAnimator = new CodeBehindAnimator(target, start);
            this.widthAnimator.AnimationProgressed += new EventHandler<CodeBehindAnimationArgs>(widthAnimator_AnimationProgressed);
            this.widthAnimator.AnimationComplete += new EventHandler<CodeBehindAnimationArgs>(widthAnimator_AnimationComplete);
            this.widthAnimator.Start();

            if (this.ExpandStarted != null)
            {
                this.ExpandStarted(this, null);
            }
        }

        /// <summary>
        /// As with height, an unsuccessful completion skips the final ChangeWidth but still raises
        /// ExpandCompleted and lets a pending request run.
        /// </summary>
        void widthAnimator_AnimationComplete(object sender, CodeBehindAnimationArgs e)
        {
            if (e.Success)
            {
                this.ChangeWidth(e.NewValue);
            }
            this.AnimationInProgress = false;

            if (this.ExpandCompleted != null)
            {
                this.ExpandCompleted(this, null);
            }
            this.SetExpandContractInProgress(false);
        }

        void widthAnimator_AnimationProgressed(object sender, CodeBehindAnimationArgs e)
        {
            this.ChangeWidth(e.NewValue);
        }

        /// <summary>
        /// The tab to select on the next expand. HandleExpandedSet writes it on collapse, and
        /// SelectionChanged writes it when a tab is picked while collapsed.
        /// </summary>
        object LastSelectedItem;

        /// <summary>
        /// A convenience function for grabbing element by name
        /// </summary>
        /// <param name="name">the object's name</param>
        /// <returns>the element the name belongs to</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "<Pending>")]
        private object GetElementByName(string name)
        {
            try
            {
                return this.GetTemplateChild(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the base TabControl's automation peer with a GenericAutomationPeer for this
        /// control.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GenericAutomationPeer(this);
        }

        /// <summary>
        /// The target of the binding path copied in ConfigureHeader. Its change callback passes
        /// each new value back into ConfigureHeader as the header to show.
        /// </summary>
        public object HiddenHeaderObject
        {
            get { return GetValue(HiddenHeaderObjectProperty); }
            set { SetValue(HiddenHeaderObjectProperty, value); }
        }

        public static readonly DependencyProperty HiddenHeaderObjectProperty =
            DependencyProperty.Register("HiddenHeaderObject", typeof(object), typeof(EnhancedTabControl), new UIPropertyMetadata(null, HandleHiddenHeaderObjectChanged));

        /// <summary>
        /// Each new value, including null, reruns ConfigureHeader with that value as its
        /// hiddenHeader argument.
        /// </summary>
        public static void HandleHiddenHeaderObjectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as EnhancedTabControl).ConfigureHeader(args.NewValue);
        }

        /// <summary>
        /// When true, every animated expand re-measures the content instead of reusing the size
        /// saved at the last collapse. Defaults to false.
        /// </summary>
        public bool SizeToContentOnExpand
        {
            get { return (bool)GetValue(SizeToContentOnExpandProperty); }
            set { SetValue(SizeToContentOnExpandProperty, value); }
        }

        public static readonly DependencyProperty SizeToContentOnExpandProperty =
            DependencyProperty.Register("SizeToContentOnExpand", typeof(bool), typeof(EnhancedTabControl), new UIPropertyMetadata(false));

        /// <summary>
        /// NaN by default, which leaves the top tab row alone. The change callback does nothing, so
        /// a new value is read only by HandleForceTabRowHeight, which runs at the end of each
        /// ExpandContract.
        /// </summary>
        public double ForceTabRowHeight
        {
            get { return (double)GetValue(ForceTabRowHeightProperty); }
            set { SetValue(ForceTabRowHeightProperty, value); }
        }

        public static void HandleForceTabRowHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public static readonly DependencyProperty ForceTabRowHeightProperty =
            DependencyProperty.Register("ForceTabRowHeight", typeof(double), typeof(EnhancedTabControl), new UIPropertyMetadata(Double.NaN, HandleForceTabRowHeightChanged));
    }
}
