using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// A soft shadow cast by the area it fills: placed behind a panel's border, it shows the panel
    /// raised above what lies under it.
    /// </summary>
    public class DropShadow : Border
    {
        public DropShadow()
        {
            Background = Brushes.White;
            IsHitTestVisible = false;
            Effect = new DropShadowEffect { BlurRadius = 8, ShadowDepth = 3, Opacity = 0.4 };
        }
    }
}
