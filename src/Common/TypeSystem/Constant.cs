using System;
using System.IO;
using System.Text;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Values shared by the apps and the service proxies.
    /// </summary>
    public static class Constant
    {
        /// <summary>Fabric name of the backend service that the BenchVueServiceProxyBase proxies call.</summary>
        public const string InstStudio_BackEndServiceName = "InstStudioBackEndService";

        /// <summary>Timeout of a fabric CallWait when the caller names none.</summary>
        public static readonly TimeSpan DefaultKFCallTimeout = TimeSpan.FromSeconds(30);

        /// <summary>Guards a chart's data buffer against its auto-scroll.</summary>
        public static readonly object Lock4ChartBuffNAutoScroll = new object();

        private static readonly Random _random = new Random();

        /// <summary>Folder the running program is installed in.</summary>
        public static string BenchVueInstallRootDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>True while a XAML designer hosts the control.</summary>
        public static bool IsInDesignMode
        {
            get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()); }
        }

        /// <summary>The app's own folder under the user's local application data.</summary>
        public static string LocalApplicationDataForApp(string appFolderName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Keysight\BenchVue", appFolderName);
        }

        /// <summary>A random string of letters and digits of the given length.</summary>
        public static string GetUniqueString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var sb = new StringBuilder(length);
            lock (_random)
            {
                for (int i = 0; i < length; i++)
                    sb.Append(chars[_random.Next(chars.Length)]);
            }
            return sb.ToString();
        }
    }
}
