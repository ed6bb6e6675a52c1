/*
 * A horizontal paging bar that shows a list of page nodes, keeps the selected node scrolled into
 * view and lets the user jump to either end of the list. Bound data flows in and out through
 * two-way dependency properties for the nodes, the selected node, the capture count and the
 * selected index. Changing SelectedPageNode calls OnSelectedValueChanged, which scrolls
 * horizontalListBox to that node. The First and Last buttons walk the list box's visual tree to
 * find its ScrollViewer, then scroll it to the left or right end. Tooltip texts are read from the
 * shared resource strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for PagingBarSubView.xaml
    /// </summary>
    public partial class PagingBarSubView : UserControl
    {
        #region PagingBar CustomControl & DependencyProperty

        public PagingBarSubView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to true when nothing sets or binds it.
        /// </summary>
        public static readonly DependencyProperty IsViewTypeLargeProperty = DependencyProperty.Register("IsViewTypeLarge", typeof(bool), typeof(PagingBarSubView), new FrameworkPropertyMetadata(true));
        public bool IsViewTypeLarge
        {
            get { return (bool)GetValue(IsViewTypeLargeProperty); }
            set
            {
                SetValue(IsViewTypeLargeProperty, value);
            }
        }

        #endregion

        #region Dependency Prpoerty ---> PageNodes & SelectedPageNode

        /// <summary>
        /// Registered under the name "PageNodesNew" to match its CLR wrapper, so bindings must use
        /// that name. The default is null, so the bar has no nodes until a collection is bound.
        /// </summary>
        public static readonly DependencyProperty PageNodesProperty = DependencyProperty.Register("PageNodesNew", typeof(IEnumerable<object>), typeof(PagingBarSubView), new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public IEnumerable<object> PageNodesNew
        {
            get { return (IEnumerable<object>)GetValue(PageNodesProperty); }
            set
            {
                SetValue(PageNodesProperty, value);
            }
        }

        /// <summary>
        /// Binds two-way by default, so a change made in the bar is written back to the bound
        /// source. Every change runs OnSelectedValueChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedPageNodeProperty = DependencyProperty.Register("SelectedPageNode", typeof(PageNode), typeof(PagingBarSubView),
                    new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedValueChanged));
        public PageNode SelectedPageNode
        {
            get { return (PageNode)GetValue(SelectedPageNodeProperty); }
           
            set
            {
                SetValue(SelectedPageNodeProperty, value);
            }
        }

        /// <summary>
        /// These getters return the resource string on each read. They are plain properties, so
        /// bindings get no change notification if the strings change.
        /// </summary>
        public string ToolTip_FirstCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.TT_FirstCapture; }
        }

        public string ToolTip_LastCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.TT_LastCapture; }
        }

        public string ToolTip_NextCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.ToolTip_NextCapture; }
        }

        public string ToolTip_PreviousCapture
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.ToolTip_PreviousCapture; }
        }

        public string ToolTip_PagingDisabled
        {
            get { return Keysight.BenchVue.Common.Resources.Resources.CommonStrings.ToolTip_PagingDisabled; }
        }

        /// <summary>
        /// Defaults to 0 and binds two-way. Its change callback, like that of SelectedIndex, is
        /// OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty TotalCapturesProperty =
                          DependencyProperty.Register("TotalCaptures", typeof(int), typeof(PagingBarSubView), new FrameworkPropertyMetadata(default(int),FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public  int TotalCaptures
        {
            get { return (int)GetValue(TotalCapturesProperty); }
            set
            {
                SetValue(TotalCapturesProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedIndexProperty =
                          DependencyProperty.Register("SelectedIndex", typeof(int), typeof(PagingBarSubView), new FrameworkPropertyMetadata(default(int), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first element whose runtime type equals type
        /// exactly, so subclasses do not match. It returns null if element is null or nothing
        /// matches. ApplyTemplate is called on each FrameworkElement before its children are
        /// counted, so template parts that have not been generated yet are still searched.
        /// </summary>
        public Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null) return null;

            if (element.GetType() == type) return element;
            Visual foundElement = null;
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = this.GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }

            return foundElement;
        }

        /// <summary>
        /// Method to call whenever the selected page node changes. Scrolls it into view
        /// </summary>
        static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the control instance comes from d.
            var content = (d as PagingBarSubView);
            PageNode selectedValue = (PageNode)(e.NewValue);

            content.horizontalListBox.ScrollIntoView(selectedValue);
        }

        /// <summary>
        /// Registered as the change callback for PageNodesNew, TotalCaptures and SelectedIndex, and
        /// it does nothing.
        /// </summary>
        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
        }

        #endregion

        #region Navigation Button Click

        private void First_Click(object sender, RoutedEventArgs e)
        {
            // Layout is refreshed before scrolling so the viewer's extent includes the current
            // items, and again afterwards so the new offset is applied at once.
            var scrollViewer = GetDescendantByType(horizontalListBox, typeof(ScrollViewer)) as ScrollViewer;
            horizontalListBox.UpdateLayout();
            scrollViewer.ScrollToLeftEnd();
            horizontalListBox.UpdateLayout();
        }

        private void Last_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as First_Click, but scrolls to the right end.
            var scrollViewer = GetDescendantByType(horizontalListBox, typeof(ScrollViewer)) as ScrollViewer;
            horizontalListBox.UpdateLayout();
            scrollViewer.ScrollToRightEnd();
            horizontalListBox.UpdateLayout();
        }

        #endregion
    }
}
