/*
 * Keeps an offset in two synchronized dependency properties, Offset and OffsetValue, alongside the
 * step, unit, direction and command properties the XAML template binds to. A change to Offset is
 * copied into OffsetValue. A change to OffsetValue is pushed back into Offset unless
 * IsClockTimeMode is true, in which case Offset follows only when TimeValueChangedCommand runs.
 * InOffsetValueChangedCode is raised around that push-back so the Offset callback does not write
 * into OffsetValue while its callback is still running.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for OffsetSelector.xaml
    /// </summary>
    public partial class OffsetSelector : UserControl
    {
        #region Private variable

        /// <summary>
        /// True only while HandleOffsetValueChanged is writing Offset. HandleOffsetChanged reads it
        /// to skip copying the value back into OffsetValue.
        /// </summary>
        protected bool InOffsetValueChangedCode = false;
        private ICommand _TimeValueChangedCommand;

        #endregion

        #region "Public Properties"

        /// <summary>
        /// Offset is the committed value, and its callback mirrors each new value into OffsetValue.
        /// For example, setting Offset to 2.5 also leaves OffsetValue at 2.5.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(OffsetSelector), new UIPropertyMetadata(0.0, HandleOffsetChanged));
        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
       
        /// <summary>
        /// OffsetValue is the value being edited. Outside clock time mode, setting it to 1.2 makes
        /// Offset 1.2 straight away.
        /// </summary>
        public static readonly DependencyProperty OffsetValueProperty = DependencyProperty.Register("OffsetValue", typeof(double), typeof(OffsetSelector), new UIPropertyMetadata(0.0, HandleOffsetValueChanged));
        public double OffsetValue
        {
            get { return (double)GetValue(OffsetValueProperty); }
            set { SetValue(OffsetValueProperty, value); }
        }

        public static readonly DependencyProperty OffsetIncrementProperty = DependencyProperty.Register("OffsetIncrement", typeof(double), typeof(OffsetSelector), new PropertyMetadata(0.1));
        public double OffsetIncrement
        {
            get { return (double)GetValue(OffsetIncrementProperty); }
            set { SetValue(OffsetIncrementProperty, value); }
        }

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(OffsetSelector), new PropertyMetadata(null));
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(OffsetSelectorDirection), typeof(OffsetSelector), new PropertyMetadata(OffsetSelectorDirection.Horizontal));
        public OffsetSelectorDirection Direction
        {
            get { return (OffsetSelectorDirection)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }
        /// <summary>
        /// When true, edits to OffsetValue stay pending and reach Offset only through
        /// TimeValueChangedCommand.
        /// </summary>
        public static readonly DependencyProperty IsClockTimeModeProperty = DependencyProperty.Register("IsClockTimeMode", typeof(bool), typeof(OffsetSelector), new PropertyMetadata(false));

        public bool IsClockTimeMode
        {
            get { return (bool)GetValue(IsClockTimeModeProperty); }
            set { SetValue(IsClockTimeModeProperty, value); }
        }

        /// <summary>
        /// Created on first read and then reused by the same control. The command parameter is
        /// ignored.
        /// </summary>
        public ICommand TimeValueChangedCommand
        {
            get
            {
                if (_TimeValueChangedCommand == null)
                {
                    _TimeValueChangedCommand = new RelayCommand(param => this.HandleTimeValueChangedCommand());
                }
                return _TimeValueChangedCommand;
            }
        }

        /// <summary>
        /// Property - IsTextControlVisible.
        /// </summary>
        public static readonly DependencyProperty IsTextControlVisibleProperty = DependencyProperty.Register("IsTextControlVisible", typeof(bool), typeof(OffsetSelector), new PropertyMetadata(true));
        /// <summary>
        /// Gets or sets the IsTextControlVisible checked property.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [text control visible]; otherwise, <c>false</c>.
        /// </value>
        public bool IsTextControlVisible
        {
            get { return (bool)GetValue(IsTextControlVisibleProperty); }
            set { SetValue(IsTextControlVisibleProperty, value); }
        }

        public static readonly DependencyProperty DownButtonCommandProperty = DependencyProperty.Register("DownButtonCommand", typeof(ICommand), typeof(OffsetSelector), new PropertyMetadata(null));
        public ICommand DownButtonCommand
        {
            get { return (ICommand)GetValue(DownButtonCommandProperty); }
            set { SetValue(DownButtonCommandProperty, value); }
        }

        /// <summary>
        /// Passes a null parameter to the bound command, and does nothing when no command is bound.
        /// </summary>
        private void ExecuteDownButtonCommand()
        {
            if (DownButtonCommand != null)
            {
                DownButtonCommand.Execute(null);
            }
        }

        public static readonly DependencyProperty UpButtonCommandProperty = DependencyProperty.Register("UpButtonCommand", typeof(ICommand), typeof(OffsetSelector), new PropertyMetadata(null));
        public ICommand UpButtonCommand
        {
            get { return (ICommand)GetValue(UpButtonCommandProperty); }
            set { SetValue(UpButtonCommandProperty, value); }
        }

        private void ExecuteUpButtonCommand()
        {
            if (UpButtonCommand != null)
            {
                UpButtonCommand.Execute(null);
            }
        }
        #endregion

        #region "Public Methods"

        public OffsetSelector()
        {
            InitializeComponent();
        }

        public static void HandleOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            OffsetSelector t = obj as OffsetSelector;
            double Value = (double)args.NewValue;

            // Skipped while HandleOffsetValueChanged is the writer, because OffsetValue already
            // holds this value then.
            if (!t.InOffsetValueChangedCode)
                t.OffsetValue = Value;
        }

        public static void HandleOffsetValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            OffsetSelector t = obj as OffsetSelector;
            double Value = (double)args.NewValue;
            // In clock time mode Offset is left unchanged here, and HandleTimeValueChangedCommand
            // commits it later.
            if (!t.IsClockTimeMode)
            {
                // The flag must be raised before SetOffset so that HandleOffsetChanged, which runs
                // synchronously inside that write, sees it. It is cleared afterwards so that later
                // direct changes to Offset reach OffsetValue again.
                t.InOffsetValueChangedCode = true;
                t.SetOffset(t.OffsetValue);
                t.InOffsetValueChangedCode = false;
            }
        }

        public void SetOffset(double value)
        {
            Offset = value;
        }

        /// <summary>
        /// Commits OffsetValue without raising the flag, so HandleOffsetChanged writes the same
        /// value back into OffsetValue. This does not loop, because WPF raises no change callback
        /// when a dependency property is set to the value it already holds.
        /// </summary>
        public void HandleTimeValueChangedCommand()
        {
            this.SetOffset(this.OffsetValue);
        }

        #endregion
    }
}
