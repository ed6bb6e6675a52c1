/*
 * Hosts a toolbar button that shows on, off or grayed-out visual states and tells the user why it
 * is unavailable. IsChecked and IsGrayedOut drive the visual state through their change callbacks,
 * and clearing IsGrayedOut restores the on or off state from IsChecked. Each instance registers
 * itself with CommonUIErrorManager as an error anchor under a unique tag, removes the anchor on
 * Unloaded, and adds it back on the next Loaded. A click while grayed out posts a notification
 * against that anchor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keysight.BenchVue.Common.Resources.Resources;
using Keysight.BenchVue.Common.UI.ErrorManager;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    /// <summary>
    /// Interaction logic for VerticalMarkersTool.xaml
    /// </summary>
    public partial class VerticalMarkersTool : UserControl
    {
        /// <summary>
        /// Set once by GenerateErrorTag in the constructor, before the first AddErrorAnchor call,
        /// and reused for every later add, remove and notification.
        /// </summary>
        private string _errorAnchorTag;

        /// <summary>
        /// The change callback runs only when the value actually changes, so the default false does
        /// not invoke SetOn at construction.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked", typeof(bool),
            typeof(VerticalMarkersTool), 
            new UIPropertyMetadata(false, HandleIsCheckedChanged));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand),
            typeof(VerticalMarkersTool), new PropertyMetadata(null));

        public static readonly DependencyProperty IsGrayedOutProperty =
            DependencyProperty.Register("IsGrayedOut", typeof(bool),
            typeof(VerticalMarkersTool), new UIPropertyMetadata(false, HandleIsGrayedOutChanged));

        /// <summary>
        /// Defaults to a fixed English sentence; the resource default in MainButton_Click is used
        /// only when a binding or setter makes this null or empty.
        /// </summary>
        public static readonly DependencyProperty CustomGrayoutMessageProperty =
            DependencyProperty.Register("CustomGrayoutMessage", typeof(string),
                typeof(VerticalMarkersTool), new PropertyMetadata("Cursors are available only in Line Chart view."));

        public VerticalMarkersTool()
        {
            this.InitializeComponent();

            // The tag must exist before the anchor is registered, since AddErrorAnchor and the
            // later RemoveAnchor both key on it.
            this.GenerateErrorTag();
            CommonUIErrorManager.Instance.AddErrorAnchor(_errorAnchorTag, this);
            this.Unloaded += VerticalMarkersTool_Unloaded;
        }

        /// <summary>
        /// Removing then adding the Loaded handler leaves exactly one subscription even if Unloaded
        /// fires several times before the next load.
        /// </summary>
        private void VerticalMarkersTool_Unloaded(object sender, RoutedEventArgs e)
        {
            CommonUIErrorManager.Instance.RemoveAnchor(_errorAnchorTag);
            this.Loaded -= VerticalMarkersTool_Loaded;
            this.Loaded += VerticalMarkersTool_Loaded;
        }

        /// <summary>
        /// Detaches itself first so the anchor is re-registered once per unload and load cycle.
        /// </summary>
        private void VerticalMarkersTool_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= VerticalMarkersTool_Loaded;
            CommonUIErrorManager.Instance.AddErrorAnchor(_errorAnchorTag, this);
        }

        public bool IsChecked
        {
            get
            {
                return (bool)this.GetValue(IsCheckedProperty);
            }
            set
            {
                this.SetValue(IsCheckedProperty, value);
            }
        }

        public static void HandleIsCheckedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            VerticalMarkersTool tool = obj as VerticalMarkersTool;
            bool isChecked = (bool)args.NewValue;
            tool.SetOn(isChecked);
        }

        public ICommand Command
        {
            get
            {
                return (ICommand)this.GetValue(CommandProperty);
            }
            set
            {
                this.SetValue(CommandProperty, value);
            }
        }

        public bool IsGrayedOut
        {
            get
            {
                return (bool)this.GetValue(IsGrayedOutProperty);
            }
            set
            {
                this.SetValue(IsGrayedOutProperty, value);
            }
        }

        public string CustomGrayoutMessage
        {
            get
            {
                return (string)this.GetValue(CustomGrayoutMessageProperty);
            }
            set
            {
                this.SetValue(CustomGrayoutMessageProperty, value);
            }
        }

        /// <summary>
        /// Only the grayed-out case does anything here; otherwise the click produces no
        /// notification from this handler.
        /// </summary>
        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsGrayedOut)
            {
                string message = string.IsNullOrEmpty(this.CustomGrayoutMessage)
                    ? CommonStrings.GrayoutMarkerToolDefaultMessage
                    : this.CustomGrayoutMessage;
                
                CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(this._errorAnchorTag, CommonErrorSeverity.Message, message));
            }
        }

        private static void HandleIsGrayedOutChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            VerticalMarkersTool tool = obj as VerticalMarkersTool;
            bool isChecked = (bool)args.NewValue;
            tool.SetGrayedUOutState(isChecked);
        }

        private void GenerateErrorTag()
        {
            this._errorAnchorTag = "VerticalMarkersToolbarControl" + System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The parameter carries the new IsGrayedOut value, while this.IsChecked reads the
        /// property, so ungraying returns to OnState or OffState.
        /// </summary>
        private void SetGrayedUOutState(bool IsChecked)
        {
            if (IsChecked == true)
            {
                VisualStateManager.GoToState(this, "grayedOutState", true);
            }
            else
            {
                this.SetOn(this.IsChecked);
            }
        }

        private void SetOn(bool IsChecked)
        {
            if (IsChecked == true)
            {
                VisualStateManager.GoToState(this, "OnState", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "OffState", true);
            }
        }
    }
}
