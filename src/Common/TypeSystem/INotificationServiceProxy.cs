using System;
using System.Collections.Generic;
using System.Text;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// service proxy for sending e-mail notifications
    /// </summary>
    public interface INotificationServiceProxy : IBenchVueServiceProxyBase, IDisposable
    {
        /// <summary>
        /// attachment and displayToUser are optional. When omitted, attachment is null and
        /// displayToUser is false.
        /// </summary>
        void SendEmail(string subject, string body, Encoding encoding, string attachment = null, bool displayToUser = false);

        /// <summary>
        /// occurs when sending an e-mail has completed
        /// </summary>
        event EventHandler<SendEmailCompleteArgs> SendEmailCompleted;

        EmailSettings RecallEmailSettings();

        /// <summary>
        /// Takes an explicit recipient list. SendEmail itself takes no recipients.
        /// </summary>
        void SendEmailWithRecipients(string subject, string body, Encoding encoding, List<string> recipients, string attachment = null, bool displayToUser = false);
    }

    /// <summary>
    /// List of notification service operations
    /// </summary>
    public enum NotificationServiceOperation
    {
        StoreCustomEmail,
        RetrieveEmailSettings,
        SendEmail,
        SendEmailWithRecipients,
    }

    public enum EmailClients
    {
        Outlook,
        Custom,
        None,
    }
}
