/*
 * Checks internet reachability by opening a stream to a URL taken from application settings.
 * Success sets the shared static flag and returns true, and any failure returns false.
 */
using System.Net;

namespace Keysight.BenchVue.Common.Utilities
{
    public class FTPUtility
    {
        /// <summary>
        /// Nothing here resets it to false, so after one success it stays true.
        /// </summary>
        public static bool IsConnectedInternet = false;

        /// <summary>
        /// Method to check for internet connection
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (client.OpenRead(Properties.Settings.Default.InternetCheckUrl))
                    {
                        IsConnectedInternet = true;
                        return IsConnectedInternet;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
