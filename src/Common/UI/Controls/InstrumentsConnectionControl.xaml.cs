/*
 * Hosts XAML-defined content and moves keyboard focus to a ScrollViewer when a mouse press is
 * attributed to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


using Keysight.BenchVue.Common.UI;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for InstrumentsConnectionControl.xaml
    /// </summary>
    public partial class InstrumentsConnectionControl : UserControl
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public InstrumentsConnectionControl()
        {
            this.InitializeComponent();
        }

        #region Private Methods
        private void ScrollViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses whose Source is a child element are left alone; only presses attributed to
            // the ScrollViewer itself move focus to it.
            if (e.Source is ScrollViewer)
            {
                (e.Source as ScrollViewer).Focus();
            }
        }
        #endregion // Private Methods
    }
}
