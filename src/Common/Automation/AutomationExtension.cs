/*
 * Defines the shared vocabulary for exchanging automation messages with an application over a
 * communication channel. The constants are string keys placed in ArgMap messages for channel
 * naming, progress, session status, results, cancellation and large-result handoff; the enum gives
 * the possible session states; the delegate is the shape of a handler that turns automation
 * arguments into an ArgMap reply. The channel interface sends an operation id with parameters
 * through CallWait, optionally bounded by a timeout. It also offers CancelOperationInProgress
 * alongside a CancelComplete event.
 */
using System;
using Newtonsoft.Json.Linq;
using Keysight.CommunicationsFabric.Protocol;
using Newtonsoft.Json;
using Keysight.BenchVue.Common.Automation;

namespace Keysight.BenchVue.Common.Automation
{
    public delegate ArgMap BenchVueAutomationDelegate(BenchVueAutomationArgs args);

    public static class CommunicationChannelConstants
    {
        public const string AppCommunicationChannelName = @"AppCommunicationChannelName";
        public const string AppCommunicationChannelReportProgress = @"AppCommunicationChannelReportProgress";
        
        public const string AppSessionGetStatus = @"AppSessionGetStatus";
        public const string AppSessionGetResult = @"AppSessionGetResult";
        public const string AppSessionCancel = @"AppSessionCancel";
        
        public const string AppSessionId = @"AppSessionId";

        //Constants for passing data back to BV for large files using arrayMMF
        public const string AppSessionLargeResultKey = @"AppSessionLargeResultKey";
        public const string AppSessionLargeResultDataName = @"AppSessionLargeResultDataName";
        public const string AppSessionLargeFileCleanUp = @"AppSessionLargeFileCleanUp";
        
        /// <summary>
        /// The string value lacks the App prefix the constant name carries, so senders and
        /// receivers must both go through this constant rather than rebuild the key from its name.
        /// </summary>
        public const string AppSessionStatusKey = @"SessionStatusKey";
        public const string AppSessionResultKey = @"AppSessionResultKey";
    }

    public enum ApplicationCommunicationSessionStatus
    {
        Ok,
        Done,
        Bad,
        Cancelled,
    }

    public interface IApplicationCommunicationChannel : IDisposable
    {
        event EventHandler CancelComplete;
        /// <summary>
        /// The timeout is optional; passing null leaves the bound to the implementation.
        /// </summary>
        ArgMap CallWait(string opId, ArgMap parameters, TimeSpan? timeout = null);
        void CancelOperationInProgress();
    }
}
