namespace Keysight.BenchVue.Common.AppEvents
{
    /// <summary>
    /// Event Topic Names
    /// </summary>
    internal class AppEventsConstants
    {
        /// <summary>
        /// Topic used to announce that the event list changed. It is published with a null payload.
        /// </summary>
        public const string UpdateAppEventsList = "UpdateAppEventsList";
    }
}
