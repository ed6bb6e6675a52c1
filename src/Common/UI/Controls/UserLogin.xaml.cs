/*
 * Sign-in dialog that prefills the email and password from MIDASServices. The sign-in button is
 * enabled only while the email contains "@" and the password is non-empty. A click awaits
 * MIDASServices.Login with the remember-me choice. Success closes the dialog with DialogResult
 * true; failure posts an error notification and leaves it open. Sign-up opens the registration
 * page in a browser.
 */
using Keysight.BenchVue.Common.Services.MidasServices;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.ErrorManager;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for UserLogin.xaml
    /// </summary>
    public partial class UserLogin : BenchVueDialogWindow
    {
        public UserLogin()
        {
            InitializeComponent();
            user_email.Text = MIDASServices.UserName;
            user_password.Password = MIDASServices.PassWord;
        }
        /// <summary>
        /// The handler is async void because it is an event handler; while Login is pending,
        /// control returns to the dispatcher, so the dialog stays responsive.
        /// </summary>
        private async void SignIn_Click(object sender, RoutedEventArgs e)
        {
            var _eMailAddress = user_email.Text;
            var _password = user_password.Password.ToString();
            // IsChecked is a nullable bool, so an indeterminate checkbox counts as not saving
            // credentials.
            var saveCredentials = remember.IsChecked == true;

            if (await MIDASServices.Login(_eMailAddress, _password, saveCredentials))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                NotificationMessageModel notification = new NotificationMessageModel();
                notification.Severity = CommonErrorSeverity.Error;
                notification.Message = "Invalid Credentials";
                CommonUIErrorManager.Instance.AddNotification(notification);
            }
        }

        private void User_email_TextChanged(object sender, TextChangedEventArgs e)
        {
            EnableDisableSignIn();
        }

        private void EnableDisableSignIn()
        {
            // The same check runs on every email or password change, so the button follows both
            // fields.
            if (!string.IsNullOrEmpty(user_email.Text) && user_email.Text.Contains("@") && !string.IsNullOrEmpty(user_password.Password.ToString()))
                SignIn.IsEnabled = true;
            else
                SignIn.IsEnabled = false;
        }

        private void SignUp_Click(object sender, RoutedEventArgs e)
        {
            Uri uri = new Uri("https://bench.example/registration");
            if (uri != null && uri.AbsoluteUri != null)
            {
                Utility.TryStartBrowser(uri.AbsoluteUri);
            }
        }

        private void User_password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            EnableDisableSignIn();
        }
    }
}
