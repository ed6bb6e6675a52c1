/*
 * Switches the separator between its "Left", "Right" and "None" visual states, each change played
 * with its animated transition, so callers choose which side glows or clear the glow.
 */
using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    
    public partial class DraggableListBoxSeparator : UserControl
    {

        public DraggableListBoxSeparator()
        {
            this.InitializeComponent();
        }

        public void SetLeftSideGlow()
        {
            VisualStateManager.GoToState(this, "Left", true);
        }
        public void SetRightSideGlow()
        {
            VisualStateManager.GoToState(this, "Right", true);
        }
        public void ClearGlow()
        {
            VisualStateManager.GoToState(this, "None", true);
        }

    }
}
