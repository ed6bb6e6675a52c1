using Keysight.BenchVue.Common.Services.MidasServices;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.ErrorManager;
using Keysight.BenchVue.Common.Resources;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class WindowControlButtons : UserControl
    {
        #region New Jive Feedback 
        private ObservableCollection<FeedbackOption> _feedbackOptionsDefault;

        public ObservableCollection<FeedbackOption> FeedbackOptionsDefault
        {
            get
            {
                // Built on first read and kept until DisposeFeedbackOptions sets the field back to
                // null. Support comes first and the community forum second, which is the order the
                // popup lists them in.
                if (_feedbackOptionsDefault == null)
                {
                    _feedbackOptionsDefault = new ObservableCollection<FeedbackOption>();
                    var feedback1 = new FeedbackOption()
                    {
                        Header = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGetSupportMenuTitle"),
                        Description = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGetSupportMenuText"),
                        FeedbackOptionType = FeedbackOptionType.eContactUs,
                        ImagePath = "..\\Assets\\Images\\contactus.png",
                    };
                    // Without this subscription a click on the option never reaches
                    // FeedbackButtonCommand.
                    feedback1.FilterSelectionEvent += opt_FilterSelectionEvent;
                    _feedbackOptionsDefault.Add(feedback1);

                    var feedback2 = new FeedbackOption()
                    {
                        Header = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIContactAtJiveMenuTitle"),
                        Description = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIContactAtJiveMenuText"),
                        FeedbackOptionType = FeedbackOptionType.eContactAtJive,
                        ImagePath = "..\\Assets\\Images\\jiveIcon.png",
                    };
                    // Same subscription as the first option; every option added here needs it.
                    feedback2.FilterSelectionEvent += opt_FilterSelectionEvent;

                    _feedbackOptionsDefault.Add(feedback2);
                }

                return _feedbackOptionsDefault;
            }
        }

        /// <summary>
        /// Registered under the name FeedbackOptions with no default value. It is null until
        /// UpdateString assigns the default list, and the feedback popup's ItemsControl binds to
        /// it.
        /// </summary>
        public IEnumerable FeedbackOptions
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FeedbackOptions.
        // This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty ItemsProperty =
            DependencyProperty.Register("FeedbackOptions", typeof(IEnumerable), typeof(WindowControlButtons));

        /// <summary>
        /// Handles clicks from every option. The sender is the FeedbackOption itself and is passed
        /// as the command parameter, so the command can tell options apart by FeedbackOptionType.
        /// With no FeedbackButtonCommand set, the click does nothing.
        /// </summary>
        private void opt_FilterSelectionEvent(object sender, EventArgs e)
        {
            if (this.FeedbackButtonCommand != null)
                this.FeedbackButtonCommand.Execute(sender);
        }

        #endregion

        public ICommand PopOutCommand
        {
            get { return (ICommand)GetValue(PopOutCommandProperty); }
            set { SetValue(PopOutCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PopOutCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopOutCommandProperty =
            DependencyProperty.Register("PopOutCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        /// <summary>
        /// When true, PopInButton runs PopOutCommand and shows the pop-out icon, instead of
        /// PopInButtonCommand and the pop-in icon. PopInVisible alone decides whether that button
        /// shows at all.
        /// </summary>
        public bool PopOutVisible
        {
            get { return (bool)GetValue(PopOutVisibleProperty); }
            set { SetValue(PopOutVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PopOutVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopOutVisibleProperty =
            DependencyProperty.Register("PopOutVisible", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(false));

        public ICommand PopInButtonCommand
        {
            get { return (ICommand)GetValue(PopInButtonCommandProperty); }
            set { SetValue(PopInButtonCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PopInButtonCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopInButtonCommandProperty =
            DependencyProperty.Register("PopInButtonCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        public bool PopInVisible
        {
            get { return (bool)GetValue(PopInVisibleProperty); }
            set { SetValue(PopInVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PopInVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopInVisibleProperty =
            DependencyProperty.Register("PopInVisible", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(true));

        public bool FeedbackButtonVisible
        {
            get { return (bool)GetValue(FeedbackButtonVisibleProperty); }
            set { SetValue(FeedbackButtonVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FeedbackButtonVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FeedbackButtonVisibleProperty =
            DependencyProperty.Register("FeedbackButtonVisible", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(true));

        public bool SettingsVisible
        {
            get { return (bool)GetValue(SettingsVisibleProperty); }
            set { SetValue(SettingsVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SettingsVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SettingsVisibleProperty =
            DependencyProperty.Register("SettingsVisible", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(true));

        public bool MinimizeVisible
        {
            get { return (bool)GetValue(MinimizeVisibleProperty); }
            set { SetValue(MinimizeVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MinimizeVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimizeVisibleProperty =
            DependencyProperty.Register("MinimizeVisible", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(true));

        public bool MaximizeVisible
        {
            get { return (bool)GetValue(MaximizeVisibleProperty); }
            set { SetValue(MaximizeVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MaximizeVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximizeVisibleProperty =
            DependencyProperty.Register("MaximizeVisible", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(true));

        public ICommand HelpButtonCommand
        {
            get { return (ICommand)GetValue(HelpButtonCommandProperty); }
            set { SetValue(HelpButtonCommandProperty, value); }
        }

        public ICommand FeedbackSupportButtonCommand
        {
            get { return (ICommand)GetValue(FeedbackSupportButtonCommandProperty); }
            set { SetValue(FeedbackSupportButtonCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FeedbackSupportButtonCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FeedbackSupportButtonCommandProperty =
            DependencyProperty.Register("FeedbackSupportButtonCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        // Using a DependencyProperty as the backing store for HelpButtonCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HelpButtonCommandProperty =
            DependencyProperty.Register("HelpButtonCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        /// <summary>
        /// Hidden by default, unlike the minimize, maximize, settings, feedback and pop-in buttons,
        /// which default to visible.
        /// </summary>
        public bool NotificationButtonVisible
        {
            get { return (bool)GetValue(NotificationButtonVisibleProperty); }
            set { SetValue(NotificationButtonVisibleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NotificationButtonVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NotificationButtonVisibleProperty =
            DependencyProperty.Register("NotificationButtonVisible", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(false));

        public ICommand NotificationCommand
        {
            get { return (ICommand)GetValue(NotificationCommandProperty); }
            set { SetValue(NotificationCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NotificationCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NotificationCommandProperty =
            DependencyProperty.Register("NotificationCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));


        /// <summary>
        /// Bound two-way to the notification toggle's IsChecked, so it follows the toggle and can
        /// also open or close it from code.
        /// </summary>
        public Boolean NotificationPopupOpen
        {
            get { return (bool)GetValue(NotificationPopupOpenProperty); }
            set { SetValue(NotificationPopupOpenProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NotificationPopupOpen.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NotificationPopupOpenProperty =
                DependencyProperty.Register("NotificationPopupOpen", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(false));

        public ObservableCollection<NotificationMessageModel> NotificationsList
        {
            get { return (ObservableCollection<NotificationMessageModel>)GetValue(NotificationsListProperty); }
            set { SetValue(NotificationsListProperty, value); }
        }

        //Using a DependencyProperty as the backing store for NotificationsList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NotificationsListProperty =
            DependencyProperty.Register("NotificationsList", typeof(ObservableCollection<NotificationMessageModel>), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        public ICommand SettingsButtonCommand
        {
            get { return (ICommand)GetValue(SettingsButtonCommandProperty); }
            set { SetValue(SettingsButtonCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SettingsButtonCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SettingsButtonCommandProperty =
            DependencyProperty.Register("SettingsButtonCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        public ICommand MidasLoginButtonCommand
        {
            get { return (ICommand)GetValue(MidasLoginButtonCommandProperty); }
            set { SetValue(MidasLoginButtonCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MidasLoginButtonCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MidasLoginButtonCommandProperty =
            DependencyProperty.Register("MidasLoginButtonCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        /// <summary>
        /// A flag, not a command. The login button shows only while IsMIDASServiceAvailableCommand
        /// is true and this is false. The user-name button shows only while this is true.
        /// </summary>
        public bool IsMidasLoggedInCommand
        {
            get { return (bool)GetValue(IsMidasLoggedInCommandProperty); }
            set { SetValue(IsMidasLoggedInCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsMidasLoggedInCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsMidasLoggedInCommandProperty =
            DependencyProperty.Register("IsMidasLoggedInCommand", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(false));

        /// <summary>
        /// Also a flag; see IsMidasLoggedInCommand for how the two combine.
        /// </summary>
        public bool IsMIDASServiceAvailableCommand
        {
            get { return (bool)GetValue(IsMIDASServiceAvailableCommandProperty); }
            set { SetValue(IsMIDASServiceAvailableCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsMIDASServiceAvailableCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsMIDASServiceAvailableCommandProperty =
            DependencyProperty.Register("IsMIDASServiceAvailableCommand", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(false));


        /// <summary>
        /// Shown both as the user button's text and as its tooltip; empty by default.
        /// </summary>
        public string userName
        {
            get { return (string)GetValue(userNameProperty); }
            set { SetValue(userNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UserName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty userNameProperty =
            DependencyProperty.Register("userName", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        /// <summary>
        /// Receives the clicked FeedbackOption as its parameter.
        /// </summary>
        public ICommand FeedbackButtonCommand
        {
            get { return (ICommand)GetValue(FeedbackButtonCommandProperty); }
            set { SetValue(FeedbackButtonCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FeedbackButtonCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FeedbackButtonCommandProperty =
            DependencyProperty.Register("FeedbackButtonCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        /// <summary>
        /// Every non-null assignment re-measures the content to size the settings popup.
        /// </summary>
        public UIElement SettingsMenuContent
        {
            get { return (UIElement)GetValue(SettingsMenuContentProperty); }
            set { SetValue(SettingsMenuContentProperty, value); }
        }

        public static readonly DependencyProperty SettingsMenuContentProperty =
            DependencyProperty.Register("SettingsMenuContent", typeof(UIElement), typeof(WindowControlButtons), new UIPropertyMetadata(null, HandleSettingsMenuContentChanged));

        /// <summary>
        /// Only a non-null new value is measured. Setting the content to null leaves the heights
        /// from the last measure in place.
        /// </summary>
        public static void HandleSettingsMenuContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            WindowControlButtons control = obj as WindowControlButtons;
            if (args.NewValue != null)
                control.MeasureMenuContent(args.NewValue as UIElement);

        }

        /// <summary>
        /// Bound two-way to SettingsPopup.IsOpen. StaysOpen is off, so a click outside the popup
        /// closes it and writes false back here.
        /// </summary>
        public bool SettingsMenuOpen
        {
            get { return (bool)GetValue(SettingsMenuOpenProperty); }
            set { SetValue(SettingsMenuOpenProperty, value); }
        }

        public static readonly DependencyProperty SettingsMenuOpenProperty =
            DependencyProperty.Register("SettingsMenuOpen", typeof(bool), typeof(WindowControlButtons), new UIPropertyMetadata(false, HandleSettingsMenuOpenChanged));

        public static void HandleSettingsMenuOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CloseCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        public ICommand MinimizeCommand
        {
            get { return (ICommand)GetValue(MinimizeCommandProperty); }
            set { SetValue(MinimizeCommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MinimizeCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimizeCommandProperty =
            DependencyProperty.Register("MinimizeCommand", typeof(ICommand), typeof(WindowControlButtons), new UIPropertyMetadata(null));

        public string NotificationToolTip
        {
            get { return (string)GetValue(NotificationToolTipProperty); }
            set { SetValue(NotificationToolTipProperty, value); }
        }

        // Using a DependencyProperty as the backing store for NotificationToolTip.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NotificationToolTipProperty =
            DependencyProperty.Register("NotificationToolTip", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string FeedbackButtonText
        {
            get { return (string)GetValue(FeedbackButtonTextProperty); }
            set { SetValue(FeedbackButtonTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for FeedbackButtonText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FeedbackButtonTextProperty =
            DependencyProperty.Register("FeedbackButtonText", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string FeedbackString
        {
            get { return (string)GetValue(FeedbackStringProperty); }
            set { SetValue(FeedbackStringProperty, value); }
        }
        // Using a DependencyProperty as the backing store for FeedbackString.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FeedbackStringProperty =
                DependencyProperty.Register("FeedbackString", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string HelpString
        {
            get { return (string)GetValue(HelpStringProperty); }
            set { SetValue(HelpStringProperty, value); }
        }

        // Using a DependencyProperty as the backing store for HelpString.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HelpStringProperty =
            DependencyProperty.Register("HelpString", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string SettingsString
        {
            get { return (string)GetValue(SettingsStringProperty); }
            set { SetValue(SettingsStringProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SettingsString.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SettingsStringProperty =
            DependencyProperty.Register("SettingsString", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string PopInString
        {
            get { return (string)GetValue(PopInStringProperty); }
            set { SetValue(PopInStringProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PopInString.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PopInStringProperty =
            DependencyProperty.Register("PopInString", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string MinimizeString
        {
            get { return (string)GetValue(MinimizeStringProperty); }
            set { SetValue(MinimizeStringProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MinimizeString.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimizeStringProperty =
            DependencyProperty.Register("MinimizeString", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string CloseString
        {
            get { return (string)GetValue(CloseStringProperty); }
            set { SetValue(CloseStringProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CloseString.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CloseStringProperty =
            DependencyProperty.Register("CloseString", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));

        public string MaximizeString
        {
            get { return (string)GetValue(MaximizeStringProperty); }
            set { SetValue(MaximizeStringProperty, value); }
        }

        // Using a DependencyProperty as the backing store for MaximizeString.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximizeStringProperty =
            DependencyProperty.Register("MaximizeString", typeof(string), typeof(WindowControlButtons), new UIPropertyMetadata(""));


        #region constructor 
        /// <summary>
        /// Labels and feedback options are filled in right away, so the string properties do not
        /// stay at their empty defaults.
        /// </summary>
        public WindowControlButtons()
        {
            this.InitializeComponent();
            UpdateString();
        }
        #endregion

        private void HandleSettingsClicked()
        {
            this.SettingsMenuOpen = !SettingsMenuOpen;
        }
        /// <summary>
        /// Detaches this control's handler from each option before dropping the collection, so an
        /// old option raised later no longer runs FeedbackButtonCommand. Clear also empties the old
        /// collection, which the feedback popup stays bound to until FeedbackOptions is reassigned.
        /// </summary>
        private void DisposeFeedbackOptions()
        {
            if (this._feedbackOptionsDefault != null)
            {
                foreach (var opt in _feedbackOptionsDefault)
                {
                    opt.FilterSelectionEvent -= opt_FilterSelectionEvent;
                }

                this._feedbackOptionsDefault.Clear();
                this._feedbackOptionsDefault = null;
            }
        }
        /// <summary>
        /// Rebuilds the feedback options and reloads every label from the string provider. The
        /// constructor calls it once. Calling it again picks up whatever strings the provider
        /// returns at that time.
        /// </summary>
        public void UpdateString()
        {
            if (this._feedbackOptionsDefault != null)
            {
                // The old options are unsubscribed and emptied before the getter below builds new
                // ones, so no old option stays wired to this control.
                DisposeFeedbackOptions();
            }

            // Reading FeedbackOptionsDefault here builds a fresh collection with freshly fetched
            // headers. Assigning it replaces any list a caller had set on FeedbackOptions.
            this.FeedbackOptions = this.FeedbackOptionsDefault;

            HelpString = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlHelp");
            FeedbackString = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlFeedbacktooltip");
            FeedbackButtonText = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlFeedback");
            NotificationToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlNotificationToolTip");

            SettingsString = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlSettings");
            PopInString = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlPopIn");
            MinimizeString = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlMinimize");
            CloseString = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlClose");
            MaximizeString = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIWindowControlMaximize");
        }

        /// <summary>
        /// The command gets no parameter. With none bound, the button does nothing.
        /// </summary>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (MinimizeCommand != null)
            {
                MinimizeCommand.Execute(null);
            }
        }

        /// <summary>
        /// Same rule as minimize: no parameter, and nothing happens without a bound command.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (CloseCommand != null)
            {
                CloseCommand.Execute(null);
            }
        }

        /// <summary>
        /// Sizes the settings popup from the content's natural height. An unconstrained measure
        /// runs first, and a positive height from it goes on SettingsPopup. A zero height leads to
        /// a second measure within SettingsContentGrid.MaxWidth by 1000, and that result goes on
        /// SettingsMenuGrid instead, so the two branches size different elements. A null element
        /// changes nothing.
        /// </summary>
        public void MeasureMenuContent(UIElement element)
        {
            if (null != element)
            {

                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (element.DesiredSize.Height > 0)
                {
                    this.SettingsPopup.Height = element.DesiredSize.Height;
                }
                else
                {
                    // With the XAML MaxWidth of 400, this measures within 400 by 1000, so wrapping
                    // content reports its height at a width of at most 400.
                    Size s = new Size(this.SettingsContentGrid.MaxWidth, 1000);
                    element.Measure(s);
                    this.SettingsMenuGrid.Height = element.DesiredSize.Height;
                }
            }
        }

        /// <summary>
        /// Measures the whole SettingsMenuGrid, not just the presented content, once the presenter
        /// has loaded.
        /// </summary>
        private void ContentPresenterElement_Loaded(object sender, RoutedEventArgs e)
        {
            this.MeasureMenuContent(this.SettingsMenuGrid);
        }

        /// <summary>
        /// The menu state flips before the command runs, so a command that reads SettingsMenuOpen
        /// sees the new value.
        /// </summary>
        private void SettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            this.HandleSettingsClicked();
            if (SettingsButtonCommand != null)
                SettingsButtonCommand.Execute(null);
        }

        private void UserLogin_Click(object sender, RoutedEventArgs e)
        {
            if (MidasLoginButtonCommand != null)
                MidasLoginButtonCommand.Execute(null);
        }

        /// <summary>
        /// The Uri constructor throws on a null or malformed LoginUrl, and nothing here catches it.
        /// The browser receives the absolute form of the address.
        /// </summary>
        private void LoginMidas_Click(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri(MIDASServices.LoginUrl);
            if (uri != null && uri.AbsoluteUri != null)
                Utility.TryStartBrowser(uri.AbsoluteUri);
        }

        /// <summary>
        /// Toggles the option list. StaysOpen is off, so a click elsewhere also closes it.
        /// </summary>
        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            this.FeedbackPopUp.IsOpen = !this.FeedbackPopUp.IsOpen;
        }



    }
}
