/*
 * Fills a picker with selectable colors and records the user's pick in CustomColor and the
 * SelectionChanged flag. The picker takes its colors from ColorsList when that is set, and from
 * the default CustomColors palette otherwise. Picking a color also closes the nearest enclosing
 * ContextMenu.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Keysight.Ccl.Wsl.UI.Media;


namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for ColorSelector.xaml
    /// </summary>
    public partial class ColorSelector : UserControl
    {
        /// <summary>
        /// Becomes true once the user picks a color; the code here never sets it back to false
        /// after that.
        /// </summary>
        public bool SelectionChanged;
        public ColorSelector()
        {
            InitializeComponent();
            // ColorsList is still null here, so the picker first gets the default palette; setting
            // ColorsList later refills it.
            InitialWork();
            SelectionChanged = false;
        }
        private void InitialWork()
        {
            // Clearing first makes each new ColorsList replace the old items rather than add to
            // them.
            DefaultPicker.Items.Clear();
            // Only null falls back to the defaults; an empty list leaves the picker with no
            // colors.
            if (ColorsList == null)
            {
                CustomColors Colors = new CustomColors();
                foreach (Color color in Colors.SelectableColors)
                    DefaultPicker.Items.Add(color);
            }
            else
            {
                foreach (Color color in ColorsList)
                {
                    DefaultPicker.Items.Add(color);
                }
            }
            DefaultPicker.SelectionChanged += DefaultPicker_SelectionChanged;
        }
        IEnumerable<Color> _colorList;
        public IEnumerable<Color> ColorsList
        {
            get { return _colorList; }
            set
            {
                _colorList = value;
                InitialWork();
            }
        }
        
        public Color CustomColor
        {
            get { return _customColor; }
            // Setting this does not change the picker's selection; it only changes the value that
            // is read back.
            set
            {
                if (_customColor != value)
                {
                    _customColor = value;
                }
            }
        }
        /// <summary>
        /// Yellow stays the result until the user picks a color or the property is set.
        /// </summary>
        Color _customColor = Colors.Yellow;

        #region Event handler.

        private void DefaultPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null when the selection is cleared, and then the previous color is
            // kept.
            if (DefaultPicker.SelectedValue != null)
            {
                _customColor = (Color)DefaultPicker.SelectedValue;
              
                SelectionChanged = true;
            }
            //also added for close dropdown
            FrameworkElement element = this;
            // Climbs logical parents until it reaches a ContextMenu, which it closes, or runs out
            // of parents, which leaves everything open.
            while (element != null)
            {
                if (element is ContextMenu)
                {
                    
                    (element as ContextMenu).IsOpen = false;
                    return;
                }
                else if (element.Parent != null)
                    element = (FrameworkElement)element.Parent;
                else break;
            }

        }

        #endregion
    }
    internal class CustomColors
    {
        List<System.Windows.Media.Color> _SelectableColors;
        public List<System.Windows.Media.Color> SelectableColors
        {
            get { return _SelectableColors; }
            set { _SelectableColors = value; }
        }
        /// <summary>
        /// The palette order is trace colors 12 down to 1, then six named colors, for 18 entries in
        /// all.
        /// </summary>
        public CustomColors()
        {
            _SelectableColors = new List<Color>();
            _SelectableColors.Add(TraceColors.Trace12Color);
            _SelectableColors.Add(TraceColors.Trace11Color);
            _SelectableColors.Add(TraceColors.Trace10Color);
            _SelectableColors.Add(TraceColors.Trace9Color);
            _SelectableColors.Add(TraceColors.Trace8Color);
            _SelectableColors.Add(TraceColors.Trace7Color);
            _SelectableColors.Add(TraceColors.Trace6Color);
            _SelectableColors.Add(TraceColors.Trace5Color);
            _SelectableColors.Add(TraceColors.Trace4Color);
            _SelectableColors.Add(TraceColors.Trace3Color);
            _SelectableColors.Add(TraceColors.Trace2Color);
            _SelectableColors.Add(TraceColors.Trace1Color);
            _SelectableColors.Add(Colors.Aqua);
            _SelectableColors.Add(Colors.Chartreuse);
            _SelectableColors.Add(Colors.Crimson);
            _SelectableColors.Add(Colors.Red);
            _SelectableColors.Add(Colors.Peru);
            _SelectableColors.Add(Colors.Navy);
        }
    }
    
}
