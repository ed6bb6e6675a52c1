namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// We use this for appdomain coordination in our API, so we know where to send certain actions acting on lazy arrays. This may
    /// be a problem with multiple appdomains in debug builds, because it is customary to hold these value within the static context.
    /// </summary>
    static class DataManagerDetector
    {
        /// <summary>
        /// A static field holds one value per app domain and starts false until code sets it.
        /// </summary>
        private static bool _is_running_in_the_data_manager;
        internal static bool IsRunningInTheDataManager
        {
            get
            {
                return _is_running_in_the_data_manager;
            }
            set
            {
                _is_running_in_the_data_manager = value;
            }
        }
    }
}
