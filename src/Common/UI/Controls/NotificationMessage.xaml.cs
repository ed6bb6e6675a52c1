namespace Keysight.BenchVue.Common.UI.Controls
{
    #region Import Directives

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using KCommon = Keysight.BenchVue.Common.TypeSystem;
    using KErrMgr = Keysight.BenchVue.Common.UI.ErrorManager;

    #endregion       

    /// <summary>
    /// Interaction logic for NotificationMessage.xaml
    /// </summary>
    public partial class NotificationMessage : UserControl
    {
        #region Private Data

        /// <summary>
        /// Created on first use by ClickCommand and HelpCommand, then kept for the life of the
        /// control.
        /// </summary>
        private ICommand _ClickCommand;
        private ICommand _HelpCommand;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Severity dependency property
        /// </summary>
        public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register("Severity", typeof(KErrMgr.CommonErrorSeverity), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata(KErrMgr.CommonErrorSeverity.Message, HandleSeverityChanged));
        /// <summary>
        /// The Severity of the alert - Message, Warning, Error
        /// </summary>
        public KErrMgr.CommonErrorSeverity Severity
        {
            get
            {
                return (KErrMgr.CommonErrorSeverity)GetValue(SeverityProperty);
            }
            set
            {
                SetValue(SeverityProperty, value);
            }
        }
        
        /// <summary>
        /// Static Event handler for Severity's Dependency object
        /// </summary>
        /// <param name="obj">the Dependency object</param>
        /// <param name="args">arguments changed</param>
        public static void HandleSeverityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NotificationMessage notification = obj as NotificationMessage;
            // Runs on every later severity change. The initial Message state is set by the
            // constructor.
            notification.SetSeverity((KErrMgr.CommonErrorSeverity)args.NewValue);
        }

        /// <summary>
        /// Message dependency property
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata("", HandleMessageChanged));
        /// <summary>
        /// Associated message text
        /// </summary>
        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        /// <summary>
        /// Static Event handler for Message's Dependency object
        /// </summary>
        /// <param name="obj">the Dependency object</param>
        /// <param name="args">arguments changed</param>
        public static void HandleMessageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NotificationMessage notification = obj as NotificationMessage;
            // Runs only when the text changes. A null value shows as empty text.
            notification.SetMessage(args.NewValue as string);
        }

        /// <summary>
        /// DateTime dependency property - associted date time of the notification
        /// </summary>
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime", typeof(DateTime), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata(new DateTime(), HandleDateTimeChanged));
        /// <summary>
        /// The Local date and time when the Notification was invoked
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return (DateTime)GetValue(DateTimeProperty);
            }
            set
            {
                SetValue(DateTimeProperty, value);
            }
        }

        /// <summary>
        /// IsDateTimeVisible dependency property
        /// </summary>
        public static readonly DependencyProperty IsDateTimeVisibleProperty = DependencyProperty.Register("IsDateTimeVisible", typeof(bool), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata(true));

        /// <summary>
        /// Is the LocaleDateTime of the Notification visible
        /// </summary>
        public bool IsDateTimeVisible
        {
            get
            {
                return (bool)GetValue(IsDateTimeVisibleProperty);
            }
            set
            {
                SetValue(IsDateTimeVisibleProperty, value);
            }
        }

        /// <summary>
        /// Handle DateTimeChanged for Dependency object DateTime.
        /// </summary>
        /// <param name="obj">the dependency object</param>
        /// <param name="args">changed arguments</param>
        public static void HandleDateTimeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NotificationMessage notification = obj as NotificationMessage;
            notification.SetDateTime((DateTime)args.NewValue);
        }

        /// <summary>
        /// The ClickDelegate for the notificaion message
        /// </summary>
        public static readonly DependencyProperty ClickDelegateProperty = DependencyProperty.Register("ClickDelegate", typeof(Action), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata(null));
        /// <summary>
        /// The Click Action for the message
        /// </summary>
        public Action ClickDelegate
        {
            get
            {
                return (Action)GetValue(ClickDelegateProperty);
            }
            set
            {
                SetValue(ClickDelegateProperty, value);
            }
        }

        /// <summary>
        /// IsClickAvailable dependency property
        /// </summary>
        public static readonly DependencyProperty IsClickAvailableProperty = DependencyProperty.Register("IsClickAvailable", typeof(bool), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata(false));

        /// <summary>
        /// Is Click Action and its Command available for the message
        /// </summary>
        public bool IsClickAvailable
        {
            get
            {
                return (bool)GetValue(IsClickAvailableProperty);
            }
            set
            {
                SetValue(IsClickAvailableProperty, value);
            }
        }

        /// <summary>
        /// The HelpDelegate for the notificaion message
        /// </summary>
        public static readonly DependencyProperty HelpDelegateProperty = DependencyProperty.Register("HelpDelegate", typeof(Action), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata(null));

        /// <summary>
        /// The Help Action for the message
        /// </summary>
        public Action HelpDelegate
        {
            get
            {
                return (Action)GetValue(HelpDelegateProperty);
            }
            set
            {
                SetValue(HelpDelegateProperty, value);
            }
        }

        /// <summary>
        /// IsHelpAvailable dependency property
        /// </summary>
        public static readonly DependencyProperty IsHelpAvailableProperty = DependencyProperty.Register("IsHelpAvailable", typeof(bool), typeof(NotificationMessage),
                                                                   new UIPropertyMetadata(false));

        /// <summary>
        /// Is Help Action and command available for the message
        /// </summary>
        public bool IsHelpAvailable
        {
            get
            {
                return (bool)GetValue(IsHelpAvailableProperty);
            }
            set
            {
                SetValue(IsHelpAvailableProperty, value);
            }
        }

        #endregion
        #region Commands

        /// <summary>
        /// Get the Command property to set for the Click
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                if(_ClickCommand == null)
                {
                    // Created once and cached, so every read, including the MouseBinding on the
                    // root Grid, gets the same instance.
                    _ClickCommand = new KCommon.RelayCommand((param) => HandleClickCommand());
                }
                return _ClickCommand;
            }
        }

        /// <summary>
        /// Get the Command property to set for the Help
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (_HelpCommand == null)
                {
                    // Cached the same way. The Help button is bound to it and shows only while
                    // IsHelpAvailable is true.
                    _HelpCommand = new KCommon.RelayCommand((param) => HandleHelpCommand());
                }
                return _HelpCommand;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public NotificationMessage()
        {
            InitializeComponent();
            // The Severity callback runs only when the value changes, and the default is already
            // Message. Without this call, no icon would show until a different severity is set.
            SetSeverity(KErrMgr.CommonErrorSeverity.Message);
        }

        #endregion

        #region Private Methods

        private void SetMessage(string txt)
        {
            ErrorMessageBlock.Text = txt;
        }

        /// <summary>
        /// Shows the short date, a space, then the short time, both in the current culture. The
        /// value is shown as given, with no time-zone conversion. Until a DateTime other than the
        /// default is set, the callback never runs and this text stays empty.
        /// </summary>
        private void SetDateTime(DateTime dateTime)
        {
            // Create the DateTime string to be displayed
            string date = string.Format("{0} {1}", dateTime.ToShortDateString(), dateTime.ToShortTimeString());
            DateTimeTextBlock.Text = date;
        }

        /// <summary>
        /// Each name must match a VisualState in the Severities group of the XAML. GoToState
        /// returns false and changes nothing when no state matches. All indicator icons start
        /// Collapsed and each state makes only its own icon Visible, so exactly one icon shows
        /// after a switch. A value outside these three cases leaves the current state in place.
        /// </summary>
        private void SetSeverity(KErrMgr.CommonErrorSeverity severity)
        {
            switch (severity)
            {
                case KErrMgr.CommonErrorSeverity.Error:
                    VisualStateManager.GoToState(this, "ErrorState", true);
                    break;
                case KErrMgr.CommonErrorSeverity.Warning:
                    VisualStateManager.GoToState(this, "WarningState", true);
                    break;

                case KErrMgr.CommonErrorSeverity.Message:
                    VisualStateManager.GoToState(this, "MessageState", true);
                    break;
            }
        }

        private void HandleClickCommand()
        {
            // With no ClickDelegate set, a click does nothing. The MouseBinding on the root Grid
            // still routes every left click here.
            if (ClickDelegate != null)
            {
                ClickDelegate();
            }
        }

        private void HandleHelpCommand()
        {
            // Same rule for help: with no HelpDelegate, pressing the Help button does nothing.
            if (HelpDelegate != null)
            {
                HelpDelegate();
            }
        }

        #endregion

    }
}
