using Keysight.BenchVue.Common.Resources.Resources;
using Keysight.BenchVue.Common.UI.ErrorManager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.ChartControl.View.ToolBar
{
    public partial class HorizontalMarkersTool : UserControl
    {
        #region "Private data members"
        /// <summary>
        /// Unique per instance and used as the key for both the anchor registration and the
        /// notifications raised from this control.
        /// </summary>
        private string _errorAnchorTag;
        #endregion

        #region constructor
        /// <summary>
        /// constructor
        /// </summary>
        public HorizontalMarkersTool()
        {
            this.InitializeComponent();
            // Must run before AddErrorAnchor, which registers under this tag.
            GenerateErrorTag();
            CommonUIErrorManager.Instance.AddErrorAnchor(_errorAnchorTag, this);
            // Pairs with the registration above. The anchor is removed when the control unloads
            // and registered again when it loads after that.
            this.Unloaded += HorizontalMarkerToolControl_Unloaded;
        }

        private void HorizontalMarkerToolControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CommonUIErrorManager.Instance.RemoveAnchor(_errorAnchorTag);
            this.Loaded -= HorizontalMarkerToolControl_Loaded;
            this.Loaded += HorizontalMarkerToolControl_Loaded;
        }

        private void HorizontalMarkerToolControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= HorizontalMarkerToolControl_Loaded;
            CommonUIErrorManager.Instance.AddErrorAnchor(_errorAnchorTag, this);
        }
        #endregion

        #region IsChecked
        /// <summary>
        /// WPF does not call the change handler for the default value. OnState and OffState are
        /// applied only after IsChecked first changes.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(HorizontalMarkersTool), new UIPropertyMetadata(false, HandleIsCheckedChanged));

        /// <summary>
        /// Property - IsChecked
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Property handler - HandleIsCheckedChanged
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="args">DependencyPropertyChangedEventArgs</param>
        public static void HandleIsCheckedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // obj is always this type because the property is registered on HorizontalMarkersTool.
            HorizontalMarkersTool s = obj as HorizontalMarkersTool;
            bool Value = (bool)args.NewValue;
            s.SetOn(Value);
        }
        #endregion

        #region Command
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(HorizontalMarkersTool), new PropertyMetadata(null));

        /// <summary>
        /// Property - Command 
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        #endregion

        #region IsGrayedOut
        /// <summary>
        /// As with IsChecked, the default false never reaches HandleIsGrayedOutChanged.
        /// </summary>
        public static readonly DependencyProperty IsGrayedOutProperty = DependencyProperty.Register("IsGrayedOut", typeof(bool), typeof(HorizontalMarkersTool), new UIPropertyMetadata(false, HandleIsGrayedOutChanged));

        /// <summary>
        /// Property - IsGrayedOut
        /// </summary>
        public bool IsGrayedOut
        {
            get { return (bool)GetValue(IsGrayedOutProperty); }
            set { SetValue(IsGrayedOutProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so it defaults to null.
        /// </summary>
        public static readonly DependencyProperty CustomGrayoutMessageProperty = DependencyProperty.Register("CustomGrayoutMessage", typeof(string), typeof(HorizontalMarkersTool));

        /// <summary>
        /// Property - CustomGrayoutMessage
        /// </summary>
        public string CustomGrayoutMessage
        {
            get { return (string)GetValue(CustomGrayoutMessageProperty); }
            set { SetValue(CustomGrayoutMessageProperty, value); }
        }
        /// <summary>
        /// Handle the Event - Click for button Main.
        /// </summary>
        /// <param name="sender">The source of the event, this control</param>
        /// <param name="e">RoutedEventArgs object</param>
        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the grayed-out case is handled here, where the click raises a notice.
            if (IsGrayedOut)
            {
                // A null or empty custom message falls back to the shared default text.
                string message = string.IsNullOrEmpty(CustomGrayoutMessage) ? CommonStrings.GrayoutMarkerToolDefaultMessage : CustomGrayoutMessage;
                // The tag ties the notice to this control's anchor.
                CommonUIErrorManager.Instance.AddNotification(new NotificationMessageModel(_errorAnchorTag, CommonErrorSeverity.Message, message));
            }
        }

        /// <summary>
        /// Property handler - HandleIsGrayedOutChanged
        /// </summary>
        /// <param name="obj">DependencyObject</param>
        /// <param name="args">DependencyPropertyChangedEventArgs</param>
        private static void HandleIsGrayedOutChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            HorizontalMarkersTool me = obj as HorizontalMarkersTool;
            bool Value = (bool)args.NewValue;
            me.SetGrayedUOutState(Value);
        }

        private void SetGrayedUOutState(bool IsChecked)
        {
            // True switches to the grayed-out state. False restores the state for the current IsChecked.
            if (IsChecked)
            {
                VisualStateManager.GoToState(this, "grayedOutState", true);
            }
            else
            {
                SetOn(this.IsChecked);
            }
        }
        #endregion

        #region On And Off Animation
        /// <summary>
        /// Set the Vsual state to OnState or OffState
        /// </summary>
        /// <param name="IsChecked">Boolean value denoting the IsChecked. If True set the visual state to OnSate else to OffState</param>
        private void SetOn(bool IsChecked)
        {
            if (IsChecked)
            {
                VisualStateManager.GoToState(this, "OnState", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "OffState", true);
            }
        }
        #endregion

        #region Error Tag method
        /// <summary>
        /// Generates the anchor tag used by the Manager.
        /// </summary>
        private void GenerateErrorTag()
        {
            // The tag is the fixed prefix plus a Guid in its default 36-character hyphenated form,
            // so two instances never share a tag.
            _errorAnchorTag = "HorizontalMarkersToolbarControl" + Guid.NewGuid();
        }
        #endregion
    }
}
