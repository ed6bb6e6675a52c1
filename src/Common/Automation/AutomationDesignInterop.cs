using System;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Event arg for automation design mode changed
    /// </summary>
    public class AutomationDesignModeChangedArgs : EventArgs
    {
        /// <summary>
        /// Automation design page eneable or disable
        /// </summary>
        public bool AutomationDesignEnabled;

        /// <summary>
        /// AutomationDesignModeChangedArgs
        /// </summary>
        /// <param name="on"></param>
        public AutomationDesignModeChangedArgs(bool on)
        {
            // True means the automation design page was turned on, false that it was turned off.
            // The value is stored exactly as given.
            AutomationDesignEnabled = on;
        }
    }

    /// <summary>
    /// Automation Interop constants
    /// </summary>
    public static class AutomationInteropConstants
    {
        #region Automation Constants

        /// <summary>
        /// Get MetaData of property
        /// </summary>
        public static string BenchVueAutomationGetMetaDataProperty = "BenchVueAutomationGetMetaDataProperty";

        /// <summary>
        /// Set the property
        /// </summary>
        public static string BenchVueAutomationSetProperty = "BenchVueAutomationSetProperty";

        /// <summary>
        /// Set property for given value and timestamp
        /// </summary>
        public static string BenchVueAutomationSetAtTimeProperty = "BenchVueAutomationSetAtTimeProperty";

        /// <summary>
        /// Get the property
        /// </summary>
        public static string BenchVueAutomationGetProperty = "BenchVueAutomationGetProperty";

        /// <summary>
        /// Get property for given timestamp
        /// </summary>
        public static string BenchVueAutomationGetAtTimeProperty = "BenchVueAutomationGetAtTimeProperty";
        
        /// <summary>
        /// Get then property list
        /// </summary>
        public static string BenchVueAutomationGetPropertyList = "BenchVueAutomationGetPropertyList";

        /// <summary>
        /// Start or stop the session
        /// </summary>
        public static string BenchVueAutomationToggleAutomation = "BenchVueAutomationToggleAutomation";

        /// <summary>
        /// Instrument Started in BenchVue but not actually running
        /// </summary>
        public static string BenchVueAutomationStarted = "BenchVueAutomationStarted";

        /// <summary>
        /// Stopped and re-useable by another session
        /// </summary>
        public static string BenchVueAutomationStopped = "BenchVueAutomationStopped";

        /// <summary>
        /// Signal instrument to send SCPI commands
        /// </summary>
        public static string BenchVueAutomationSCPI = "BenchVueAutomationSCPI";

        /// <summary>
        /// Signal instrument that it is used any of sequence commands
        /// </summary>
        public static string BenchVueAutomationUsedInSequence = "BenchVueAutomationUsedInSequence";

        /// <summary>
        /// Signal instrument that it is not used by any of the sequence commands
        /// </summary>
        public static string BenchVueAutomationNotUsedInSequence = "BenchVueAutomationNotUsedInSequence";
        
        /// <summary>
        /// Get current Automation Server instance present in BV
        /// </summary>
        public static string BenchVueAutomationGetInternalServer = "BenchVueAutomationGetInternalServer";

        /// <summary>
        /// Current x Axis Key(Time or Sweep) to be used in script
        /// </summary>
        public static string BenchVueAutomationXAxisKey = "BenchVueAutomationXAxisKey";

        #endregion Automation Constants

        #region BenchVue Test Flow Constants

        /// <summary>
        /// Stop app data logging
        /// </summary>
        public static string BenchVueTestFlowStopAppDataLogging = "BenchVueTestFlowStopAppDataLogging";

        /// <summary>
        /// Stop app trace logging and retrieve the app trace.
        /// </summary>
        public static string BenchVueTestFlowCloseGetAppTraceSession = "BenchVueTestFlowCloseGetAppTraceSession";

        /// <summary>
        /// App triggered event
        /// </summary>
        public static string BenchVueAutomationAppEvent = "BenchVueAutomationAppEvent";

        /// <summary>
        /// Check feature is supported
        /// </summary>
        public static string BenchVueTestFlowIsFeatureSupported = "BenchVueTestFlowIsFeatureSupported";

        /// <summary>
        /// Check application is Available
        /// </summary>
        public static string BenchVueTestFlowIsAppAvailable = "BenchVueTestFlowIsAppAvailable";

        /// <summary>
        /// Waiting for raise an App event
        /// </summary>
        public static string BenchVueTestFlowWaitAppEventRaise = "BenchVueTestFlowWaitAppEventRaise";

        /// <summary>
        /// Get all event name of a feature
        /// </summary>
        public static string BenchVueTestFlowGetAppEventList = "BenchVueTestFlowGetAppEventList";

        /// <summary>
        /// Cancel waiting for an event raise
        /// </summary>
        public static string BenchVueTestFlowCancelWaitAppEventRaise = "BenchVueTestFlowCancelWaitAppEventRaise";

        #endregion
    }
}
