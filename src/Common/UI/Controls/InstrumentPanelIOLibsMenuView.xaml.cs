using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for InstrumentPanelIOLibsMenuView.xaml
    /// </summary>
    public partial class InstrumentPanelIOLibsMenuView : UserControl
    {
        /// <summary>
        /// IsExpanded DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                "IsExpanded",
                typeof(bool),
                typeof(InstrumentPanelIOLibsMenuView),
                new UIPropertyMetadata(true, new PropertyChangedCallback(IsExpandedChanged)));


        public InstrumentPanelIOLibsMenuView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Defaults to true. The change callback receives the old and new values as boxed bools.
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)this.GetValue(IsExpandedProperty); }
            set { this.SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Callback for IsExpanded DependencyProperty change.
        /// </summary>
        /// <param name="obj">InstrumentPanelIOLibsMenuView</param>
        /// <param name="args"></param>
        public static void IsExpandedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The callback is registered on this type, so obj is this view or a subclass of it.
            InstrumentPanelIOLibsMenuView view = obj as InstrumentPanelIOLibsMenuView;
            view.HandleIsExpandedChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Method for handling IsExpanded changes.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private void HandleIsExpandedChanged(object oldValue, object newValue)
        {
            bool oldBoolValue = (bool)oldValue;
            bool newBoolValue = (bool)newValue;
        }

        /// <summary>
        /// Event handler for the Manage Bench button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnManageBench_Click(object sender, RoutedEventArgs e)
        {
            // PlacementTarget is set before IsOpen so the menu is positioned against the button
            // when it opens on a normal click.
            this.menuManageBench.PlacementTarget = this.btnManageBench;
            this.menuManageBench.IsOpen = true;
        }
    }
}
