/*
 * Styles one tab of a strip from four boolean dependency properties, all false by default. Each
 * property registers a static callback that forwards the old and new values to an instance
 * handler. Every change recomputes TabBacking's border thickness from the current values of all
 * the flags, and a change to IsSelected also alters the backgrounds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for DraggableListSelectableWindow.xaml
    /// </summary>
    public partial class DraggableListSelectableWindow : UserControl
    {

        public static readonly DependencyProperty IsSelectedProperty =
          DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(DraggableListSelectableWindow),
          new UIPropertyMetadata(false, new PropertyChangedCallback(IsSelectedChanged)));

        public Boolean IsSelected
        {
            get { return (Boolean)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Selecting makes both backgrounds transparent and removes TabBacking's margin.
        /// Deselecting sets only TabBacking's background, to black at alpha 64 of 255 (about 25%
        /// opaque), and leaves BackgroundColor and the margin as they were.
        /// </summary>
        private void HandleIsSelectedChanged(Object oldValue, Object newValue)
        {
            Boolean oldBool = (Boolean)oldValue;
            Boolean newBool = (Boolean)newValue;
            if ((Boolean)newValue)
            {
                BackgroundColor.Background = System.Windows.Media.Brushes.Transparent;
                TabBacking.Background = System.Windows.Media.Brushes.Transparent;
                TabBacking.Margin = new Thickness(0);
            }
            else
            {
                TabBacking.Background = new SolidColorBrush(Color.FromArgb(64, 0, 0, 0));
            }
            HandleBorderThickness();
        }

        public static void IsSelectedChanged(

           DependencyObject obj,
           DependencyPropertyChangedEventArgs args
         )
        {
            // Call into our method
            ((obj as DraggableListSelectableWindow))
                .HandleIsSelectedChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Like AfterSelectedTab, IsFirst affects only the left border.
        /// </summary>
        public static readonly DependencyProperty IsFirstProperty =
          DependencyProperty.Register("IsFirst", typeof(Boolean), typeof(DraggableListSelectableWindow),
          new UIPropertyMetadata(false, new PropertyChangedCallback(IsFirstChanged)));

        public Boolean IsFirst
        {
            get { return (Boolean)GetValue(IsFirstProperty); }
            set { SetValue(IsFirstProperty, value); }
        }

        private void HandleIsFirstChanged(Object oldValue, Object newValue)
        {
            Boolean oldBool = (Boolean)oldValue;
            Boolean newBool = (Boolean)newValue;
            HandleBorderThickness();
        }

        public static void IsFirstChanged(

           DependencyObject obj,
           DependencyPropertyChangedEventArgs args
         )
        {
            // Call into our method
            ((obj as DraggableListSelectableWindow))
                .HandleIsFirstChanged(args.OldValue, args.NewValue);
        }

        public static readonly DependencyProperty IsLastProperty =
          DependencyProperty.Register("IsLast", typeof(Boolean), typeof(DraggableListSelectableWindow),
          new UIPropertyMetadata(false, new PropertyChangedCallback(IsLastChanged)));

        public Boolean IsLast
        {
            get { return (Boolean)GetValue(IsLastProperty); }
            set { SetValue(IsLastProperty, value); }
        }

        /// <summary>
        /// IsLast does not appear in the thickness formula, so this recomputation yields the same
        /// values as before.
        /// </summary>
        private void HandleIsLastChanged(Object oldValue, Object newValue)
        {
            HandleBorderThickness();
        }

        public static void IsLastChanged(

           DependencyObject obj,
           DependencyPropertyChangedEventArgs args
         )
        {
            // Call into our method
            ((obj as DraggableListSelectableWindow))
                .HandleIsLastChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// When true, the left border is dropped, as it is for the first tab.
        /// </summary>
        public static readonly DependencyProperty AfterSelectedTabProperty =
          DependencyProperty.Register("AfterSelectedTab", typeof(Boolean), typeof(DraggableListSelectableWindow),
          new UIPropertyMetadata(false, new PropertyChangedCallback(AfterSelectedTabChanged)));

        public Boolean AfterSelectedTab
        {
            get { return (Boolean)GetValue(AfterSelectedTabProperty); }
            set { SetValue(AfterSelectedTabProperty, value); }
        }

        private void HandleAfterSelectedTabChanged(Object oldValue, Object newValue)
        {
            Boolean oldBool = (Boolean)oldValue;
            Boolean newBool = (Boolean)newValue;
            HandleBorderThickness();
        }

        public static void AfterSelectedTabChanged(

           DependencyObject obj,
           DependencyPropertyChangedEventArgs args
         )
        {
            // Call into our method
            ((obj as DraggableListSelectableWindow))
                .HandleAfterSelectedTabChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Thickness takes left, top, right and bottom. Left is 0 for the first tab or the tab
        /// after the selected one and 1 otherwise; a selected tab loses its top line and gains a
        /// right line; the bottom is always 1. An unselected middle tab gets (1,1,0,1) and a
        /// selected first tab gets (0,0,1,1).
        /// </summary>
        private void HandleBorderThickness()
        {
            this.TabBacking.BorderThickness = new Thickness(IsFirst ? 0 : AfterSelectedTab?0:1, IsSelected ? 0 : 1, IsSelected ? 1 : 0, 1);
        }

        

        public DraggableListSelectableWindow()
        {
            InitializeComponent();
        }
    }
}
