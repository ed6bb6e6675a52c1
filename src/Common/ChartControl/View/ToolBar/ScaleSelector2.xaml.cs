using Keysight.BenchVue.Common.ChartControl.ViewModel.Composite;
using Keysight.BenchVue.Common.TypeSystem;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for ScaleSelector2.xaml
    /// </summary>
    public partial class ScaleSelector2 : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleSelector2" /> class.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public ScaleSelector2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the scale that is handled by this control.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public ScaleViewModel Scale
        {
            // Must be set before the up or down command runs, because both read it and then
            // replace it.
            get { return (ScaleViewModel)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        // Scale    dependency property
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(
                "Scale",
                typeof(ScaleViewModel),
                typeof(ScaleSelector2),
                new PropertyMetadata(null));


        /// <summary>
        /// Gets or sets the value that is used to increment and decrement
        /// the scale via the text box and buttons.
        /// </summary>
        /// <value>
        /// The scale increment.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public double ScaleIncrement
        {
            get { return (double)GetValue(ScaleIncrementProperty); }
            set { SetValue(ScaleIncrementProperty, value); }
        }

        /// <summary>
        /// ScaleIncrement dependency property
        /// </summary>
        public static readonly DependencyProperty ScaleIncrementProperty =
            DependencyProperty.Register(
                "ScaleIncrement",
                typeof(double),
                typeof(ScaleSelector2),
                new PropertyMetadata(0.1));

        /// <summary>
        /// Gets or sets a value indicating how the units for the offset selector
        /// should appear in the textbox.
        /// </summary>
        /// <value>
        /// None.
        /// </value>
        /// <remarks>
        /// None.
        /// </remarks>
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Unit dependency property
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register(
                "Unit",
                typeof(string),
                typeof(ScaleSelector2),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets the DownButtonCommand command that halves the scale.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public ICommand DownButtonCommand
        {
            get
            {
                if (_DownButtonCommand == null)
                {
                    // Created once on first read and then reused. The command parameter is
                    // ignored.
                    _DownButtonCommand = new RelayCommand(param => this.HandleDownButtonCommand());
                }
                return _DownButtonCommand;
            }
        }
        private ICommand _DownButtonCommand;

        /// <summary>
        /// Gets the UpButtonCommand command that doubles the scale.
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public ICommand UpButtonCommand
        {
            get
            {
                if (_UpButtonCommand == null)
                {
                    _UpButtonCommand = new RelayCommand(param => this.HandleUpButtonCommand());
                }
                return _UpButtonCommand;
            }
        }
        private ICommand _UpButtonCommand;

        /// <summary>
        /// HandleButtonCommand .
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public void HandleUpButtonCommand()
        {
            // Doubles the value, so 0.5 becomes 1.0. A scale of 0 stays 0, and repeated doubling
            // of a large value ends at positive infinity.
            double incr = this.Scale.Value;
            incr = this.Scale.Value * 2;
            // A new ScaleViewModel replaces Scale rather than changing it, so bindings on Scale
            // see a new object. The unit comes from this control and the format function comes
            // from the old scale.
            Scale = new ScaleViewModel(incr, this.Unit, this.Scale.FormatScaleCustom);
        }

        /// <summary>
        /// HandleButtonCommand .
        /// </summary>
        /// <remarks>
        /// None.
        /// </remarks>
        public void HandleDownButtonCommand()
        {
            // Halves the value, so 0.5 becomes 0.25. Repeated halving eventually underflows to 0,
            // and doubling cannot bring a scale back from 0.
            double incr = this.Scale.Value;
            incr = this.Scale.Value / 2;
            // Same replacement rule as the up command: this control's Unit with the old scale's
            // formatter.
            Scale = new ScaleViewModel(incr, this.Unit, this.Scale.FormatScaleCustom);
        }

        /// <summary>
        /// Updates the bound value when the ENTER key is pressed in the text box.
        /// </summary>
        /// <param name="sender">
        /// Generic parameter.
        /// </param>
        /// <param name="e">
        /// Event args.
        /// </param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return and Key.Enter share one value, so this test covers Enter as well.
            if (e.Key == Key.Return)
            {
                // TextBox.Text updates its source on lost focus by default. Without this push, a
                // typed value would not reach its source until focus leaves the box. This requires
                // a binding on Text.
                ValueTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Marking the key handled in the preview stage keeps it from reaching the box and
                // its parents, such as a default button.
                e.Handled = true;
            }
        }

        /// <summary>
        /// When we got focus, select all the data already in the value.
        /// </summary>
        /// <param name="sender">
        /// Not used.
        /// </param>
        /// <param name="e">
        /// Not used.
        /// </param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all the text lets a typed value replace the old one instead of being
            // inserted into it.
            ValueTextBox.SelectAll();
        }
    }
}
