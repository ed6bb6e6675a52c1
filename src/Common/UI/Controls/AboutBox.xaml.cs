/*
 * Code-behind for an about dialog that exposes its text, links, icon and separator brush as
 * dependency properties for the XAML to bind to. The constructor sets the title, machine name,
 * local IPv4 address and icon, and hides the license-upgrade area until a caller sets
 * LicenseUpgradeVisibility. Mouse clicks, a plain Space press on a hyperlink and the
 * HyperlinkClicked command all open SupportLink through Utility.TryStartBrowser. A separate button
 * opens LicenseUpgradeLink. Escape and the close buttons dismiss the window.
 */
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.Ccl.Wsl.UI.Controls.DynamicVectorImages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net;
using System.Net.Sockets;


namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : BenchVueDialogWindow
    {
        #region Properties

        /// <summary>
        /// The text properties below are registered with a null default, so their bound text stays
        /// empty until a caller assigns them.
        /// </summary>
        public static readonly DependencyProperty ApplicationNameProperty =
            DependencyProperty.Register("ApplicationName", typeof(string), typeof(AboutBox), new UIPropertyMetadata(null));

        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }

        public static readonly DependencyProperty ApplicationNameSubtitleProperty =
            DependencyProperty.Register("ApplicationNameSubtitle", typeof(string), typeof(AboutBox), new UIPropertyMetadata(null));

        public string ApplicationNameSubtitle
        {
            get { return (string)GetValue(ApplicationNameSubtitleProperty); }
            set { SetValue(ApplicationNameSubtitleProperty, value); }
        }

        public static readonly DependencyProperty ApplicationVersionInformationProperty =
            DependencyProperty.Register("ApplicationVersionInformation", typeof(string), typeof(AboutBox), new UIPropertyMetadata(null));

        public string ApplicationVersionInformation
        {
            get { return (string)GetValue(ApplicationVersionInformationProperty); }
            set { SetValue(ApplicationVersionInformationProperty, value); }
        }

        public static readonly DependencyProperty ApplicationLicenseInformationProperty =
            DependencyProperty.Register("ApplicationLicenseInformation", typeof(string), typeof(AboutBox), new UIPropertyMetadata(null));

        public string ApplicationLicenseInformation
        {
            get { return (string)GetValue(ApplicationLicenseInformationProperty); }
            set { SetValue(ApplicationLicenseInformationProperty, value); }
        }

        public static readonly DependencyProperty CopyrightProperty =
            DependencyProperty.Register("Copyright", typeof(string), typeof(AboutBox), new UIPropertyMetadata(null));

        public string Copyright
        {
            get { return (string)GetValue(CopyrightProperty); }
            set { SetValue(CopyrightProperty, value); }
        }

        public static readonly DependencyProperty MatlabCopyrightProperty =
            DependencyProperty.Register("MatlabCopyright", typeof(string), typeof(AboutBox), new UIPropertyMetadata(null));

        public string MatlabCopyright
        {
            get { return (string)GetValue(MatlabCopyrightProperty); }
            set { SetValue(MatlabCopyrightProperty, value); }
        }

        /// <summary>
        /// Null turns off every support-link action, because each handler checks SupportLink before
        /// it launches a browser.
        /// </summary>
        public static readonly DependencyProperty SupportLinkProperty =
            DependencyProperty.Register("SupportLink", typeof(Uri), typeof(AboutBox), new UIPropertyMetadata(null));

        public Uri SupportLink
        {
            get { return (Uri)GetValue(SupportLinkProperty); }
            set { SetValue(SupportLinkProperty, value); }
        }

        /// <summary>
        /// The constructor starts this at Collapsed, so a caller must set it to Visible and also
        /// supply LicenseUpgradeLink.
        /// </summary>
        public static readonly DependencyProperty LicenseUpgradeVisibilityProperty =
            DependencyProperty.Register("LicenseUpgradeVisibility", typeof(Visibility), typeof(AboutBox), new UIPropertyMetadata(null));

        public Visibility LicenseUpgradeVisibility
        {
            get { return (Visibility)GetValue(LicenseUpgradeVisibilityProperty); }
            set { SetValue(LicenseUpgradeVisibilityProperty, value); }
        }

        public static readonly DependencyProperty LicenseUpgradeLinkProperty =
            DependencyProperty.Register("LicenseUpgradeLink", typeof(Uri), typeof(AboutBox), new UIPropertyMetadata(null));

        public Uri LicenseUpgradeLink
        {
            get { return (Uri)GetValue(LicenseUpgradeLinkProperty); }
            set { SetValue(LicenseUpgradeLinkProperty, value); }
        }

        /// <summary>
        /// Created on the first read and then cached, so every read returns the same command
        /// instance.
        /// </summary>
        private ICommand _HyperlinkClicked;
        public ICommand HyperlinkClicked
        {
            get
            {
                if (_HyperlinkClicked == null)
                {
                    // The command parameter is ignored, so execution always targets SupportLink.
                    _HyperlinkClicked = new RelayCommand((param) =>
                    {
                        HandleHyperlinkClickedCommand();
                    });
                }

                return _HyperlinkClicked;
            }
        }

        /// <summary>
        /// Opens the absolute URI of SupportLink, and does nothing when SupportLink is null.
        /// </summary>
        public void HandleHyperlinkClickedCommand()
        {
            if (SupportLink != null)
            {
                Utility.TryStartBrowser(SupportLink.AbsoluteUri);
            }
        }
        public BitmapImage ApplicationIcon
        {
            get { return (BitmapImage)GetValue(ApplicationIconProperty); }
            set { SetValue(ApplicationIconProperty, value); }
        }

        /// <summary>
        /// Registered with no default value, so the icon stays null until the constructor assigns
        /// the packaged image.
        /// </summary>
        public static readonly DependencyProperty ApplicationIconProperty =
            DependencyProperty.Register("ApplicationIcon", typeof(BitmapImage), typeof(AboutBox), new PropertyMetadata());

        /// <summary>
        /// Read from the string provider on every get. No change notification is raised, so a
        /// binding shows the value it read when it bound.
        /// </summary>
        public string SupportString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAboutBoxSupport");
            }
        }

        public string LicenseUpgradeString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIAboutBoxLicenseUpgrade");
            }
        }

        #region New Feature for About Box

        /// <summary>
        /// Provide the access of IP Address to all the layers within as dependency property for veiwing for Application in ABout box
        /// </summary>
        public static readonly DependencyProperty IPAddressStringProperty =
        DependencyProperty.Register(
            "IPAddressString",
            typeof(string),
            typeof(AboutBox),
             new UIPropertyMetadata("", new PropertyChangedCallback(HandleIPAddressStringChanged)));

        /// <summary>
        /// Defaults to an empty string, and stays empty if the address lookup in the constructor
        /// throws.
        /// </summary>
        public string IPAddressString
        {
            get { return (string)GetValue(IPAddressStringProperty); }
            set { SetValue(IPAddressStringProperty, value); }
        }

        public static void HandleIPAddressStringChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
        }


        /// <summary>
        /// Provide the access of hostname to all the layers within as dependency property for veiwing for Application in ABout box
        /// </summary>
        public static readonly DependencyProperty HostnameStringProperty =
        DependencyProperty.Register(
            "HostnameString",
            typeof(string),
            typeof(AboutBox),
             new UIPropertyMetadata("", new PropertyChangedCallback(HandleHostnameStringChanged)));

        /// <summary>
        /// The constructor sets this from Environment.MachineName before the IP lookup, so it is
        /// filled even when that lookup fails.
        /// </summary>
        public string HostnameString
        {
            get { return (string)GetValue(HostnameStringProperty); }
            set { SetValue(HostnameStringProperty, value); }
        }

        public static void HandleHostnameStringChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// The field name differs from the registered name. Bindings go through the registered
        /// name, which matches the WslAboutBoxTopBottomEdges wrapper further down. The default is
        /// an opaque dark grey brush, and AffectsRender makes a new brush trigger a redraw.
        /// </summary>
        public static readonly DependencyProperty WslAboutBoxSeparatorsProperty =
            DependencyProperty.Register(
                "WslAboutBoxTopBottomEdges",
                typeof(Brush),
                typeof(AboutBox),
                new FrameworkPropertyMetadata(
                    new SolidColorBrush(Color.FromArgb(0xFF, 0x55, 0x55, 0x55)),
                    FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );


        #endregion

        #endregion

        #region Constructor

        public AboutBox()
        {
            InitializeComponent();
            DialogTitle = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIGearIconAbout");
            // Hidden by default, so the upgrade area appears only when a caller sets this back to
            // Visible.
            LicenseUpgradeVisibility = Visibility.Collapsed;

            // Any exception from the machine-name or DNS lookup is swallowed so the dialog still
            // opens. A value assigned before the failure is kept, and the one after it keeps its
            // default.
            try
            {
                HostnameString = System.Environment.MachineName;
                IPAddressString = GetLocalIP();
            }
            catch (Exception)
            {

            }


            // Assigned outside the try block, so the icon is set even when the network lookup
            // fails.
            ApplicationIcon = new BitmapImage(new Uri("pack://application:,,,/Keysight.BenchVue.Common;component/UI/Assets/Images/BenchVue.ico"));
        }

        public Brush WslAboutBoxTopBottomEdges
        {
            get { return (Brush)GetValue(WslAboutBoxSeparatorsProperty); }
            set { SetValue(WslAboutBoxSeparatorsProperty, value); }
        }

        #endregion

        #region

        //method to get local IP
        private string GetLocalIP()
        {
            // Resolves this host's own name through DNS and keeps the last IPv4 (InterNetwork)
            // entry, skipping IPv6 entries. For a list of IPv6, IPv4 A, IPv4 B, the result is B's
            // text. With no IPv4 entry the result stays "?". DNS failures propagate to the
            // constructor's catch.
            string localIP = "?";
            foreach (IPAddress ip in System.Net.Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                }

            }
            return localIP;
        }
        #endregion

        /// <summary>
        /// Closes the dialog, as Button_Click does.
        /// </summary>
        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_KeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Space press activates the link. Other keys, and Space held with Shift,
            // Ctrl or Alt, return early.
            if (e.Key != Key.Space)
                return;

            if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                return;

            // A source that is not a Hyperlink is written to the console and left unhandled, so
            // other handlers still see the key.
            var source = e.Source as Hyperlink;
            if (source == null)
            {
                var msg = "Expected type HyperLink, got " + e.Source.GetType().FullName;
                Console.WriteLine(msg);
                return;
            }

            // Marked handled before the browser launch, so the Space press stops routing further.
            e.Handled = true;

            if (SupportLink != null && SupportLink.AbsoluteUri != null)
            {
                Utility.TryStartBrowser(SupportLink.AbsoluteUri);
            }
        }

        /// <summary>
        /// A mouse release on the support text opens the same link as the hyperlink key handler and
        /// the command.
        /// </summary>
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SupportLink != null && SupportLink.AbsoluteUri != null)
            {
                Utility.TryStartBrowser(SupportLink.AbsoluteUri);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Preview routing lets Escape close the dialog even when a focused child control would
        /// otherwise take the key.
        /// </summary>
        private void About_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Opens the support link, while Button_Click_2 below opens the license upgrade link
        /// instead.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (SupportLink != null && SupportLink.AbsoluteUri != null)
            {
                Utility.TryStartBrowser(SupportLink.AbsoluteUri);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Does nothing until a caller supplies LicenseUpgradeLink.
            if (LicenseUpgradeLink != null && LicenseUpgradeLink.AbsoluteUri != null)
            {
                Utility.TryStartBrowser(LicenseUpgradeLink.AbsoluteUri);
            }
        }
    }
}
