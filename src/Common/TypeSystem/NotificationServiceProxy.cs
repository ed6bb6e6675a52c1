/*
 * Client for the notification service. It stores and retrieves EmailSettings through blocking
 * CallWait requests. It sends email through Call with SendEmailResultFunc as the result handler,
 * which turns the reply into a SendEmailCompleted event. Every public operation calls
 * VerifyService first. A failed store or retrieve puts the service's ErrorCode into LastErrorCode,
 * which callers read once after a false or null result.
 */
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.Resources;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
namespace Keysight.BenchVue.Common.TypeSystem
{
    //************** Notification service proxy ***********************
    public class NotificationServiceProxy : BenchVueServiceProxyBase, INotificationServiceProxy
    {

        int _LastErrorCode = 0;
        public int LastErrorCode
        {
            // Reading clears the stored code; for example, after SaveEmailSettings fails with code
            // 5, the first read returns 5 and the next returns 0.
            get
            {
                int ret = _LastErrorCode;
                _LastErrorCode = 0;
                return ret;
            }

            private set
            {
                _LastErrorCode = value;
            }
        }

        public bool SaveEmailSettings(EmailSettings settings)
        {
            VerifyService();
            // ErrorCode is unboxed directly, so a reply whose ErrorCode is not an int throws
            // instead of returning false.
            ArgMap resultMap = CallWait(() => NotificationServiceOperation.StoreCustomEmail, settings.ToArgMap());
            int ret = (int)resultMap["ErrorCode"];
            if (ret != 0)
            {
                LastErrorCode = ret;
                return false;
            }
            return true;
        }

        public EmailSettings RecallEmailSettings()
        {
            VerifyService();
            ArgMap resultMap = CallWait(() => NotificationServiceOperation.RetrieveEmailSettings);
            int ret = (int)resultMap["ErrorCode"];
            if (ret == 0)
            {
                // The same reply map holds both ErrorCode and the settings keys that FromArgMap
                // reads.
                return EmailSettings.FromArgMap(resultMap);
            }
            LastErrorCode = ret;
            return null;
        }

        public event EventHandler<SendEmailCompleteArgs> SendEmailCompleted;

        public void SendEmail(string subject, string body, Encoding encoding, string attachment = null, bool displayToUser = false)
        {
            VerifyService();
            ArgMap parms = new ArgMap();
            parms.Add("Subject", subject);
            parms.Add("Body", body);
            // Encoding travels as its code page number, so a null encoding throws here before any
            // request is sent. Attachment is added only when given, so the service sees no key
            // rather than a null.
            parms.Add("Encoding", encoding.CodePage);
            if (attachment != null)
            {
                parms.Add("Attachment", attachment);
            }
            parms.Add("DisplayToUser", displayToUser);

            // The outcome reaches callers only through SendEmailResultFunc and the
            // SendEmailCompleted event, not as a return value.
            this.Call(() => NotificationServiceOperation.SendEmail, parms, SendEmailResultFunc, null);
        }
        
        public void SendEmailWithRecipients(string subject, string body, Encoding encoding, List<string> recipients, string attachment = null, bool displayToUser = false)
        {
            VerifyService();
            ArgMap parms = new ArgMap();
            parms.Add("Subject", subject);
            parms.Add("Body", body);
            parms.Add("Encoding", encoding.CodePage);
            if (attachment != null)
            {
                parms.Add("Attachment", attachment);
            }
            parms.Add("DisplayToUser", displayToUser);
            parms.Add("Recipients", recipients);

            this.Call(() => NotificationServiceOperation.SendEmailWithRecipients, parms, SendEmailResultFunc, null);
        }

        private void SendEmailResultFunc(ArgMap result)
        {
            VerifyService();
            // Each reply field is optional; a missing ErrorCode, ErrorDescription or UseOutlook
            // keeps the default set here when the event is raised.
            int errorCode = 0;
            string errorDescription = "";
            bool useOutlook = false;
            if (result.Contains("ErrorCode"))
            {
                errorCode = (int)result["ErrorCode"];
            }
            if (result.Contains("ErrorDescription"))
            {
                errorDescription = (string)result["ErrorDescription"];
            }
            if (result.Contains("UseOutlook"))
            {
                useOutlook = (bool)result["UseOutlook"];
            }
            // Without subscribers the result is dropped.
            if (SendEmailCompleted != null)
                SendEmailCompleted(this, new SendEmailCompleteArgs(errorCode, errorDescription, useOutlook));
        }
    }
    
    /// <summary>
    /// Event data for SendEmailCompleted: the service's error code and description, and whether the
    /// reply's UseOutlook flag was set.
    /// </summary>
    public class SendEmailCompleteArgs : EventArgs
    {
        public int ResultCode;
        public string ErrorString;
        public bool UseOutlook;
        public SendEmailCompleteArgs(int result, string msg, bool bUseOutlook)
        {
            this.ResultCode = result;
            this.ErrorString = msg;
            this.UseOutlook = bUseOutlook;
        }
    }
}
