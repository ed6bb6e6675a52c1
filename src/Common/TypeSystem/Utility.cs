/*
 * Static helpers the apps share: posting work to the WPF UI thread with a thread-pool fallback,
 * copying the UI thread's cultures onto other threads, gzip packing, file-name checks and repair,
 * registry and ProgID checks for Office, and thin wrappers over shell, clipboard, drag-and-drop
 * and window calls. Most wrappers catch every exception, log it through BenchVueLogger and return
 * a neutral value (false, zero or None) instead of throwing. The helpers that read WPF state go
 * through small NoInlining methods, so a missing WPF runtime shows up as an exception the caller
 * catches.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Helpers shared by the apps: UI-thread dispatch, cultures, file names, Office checks, windows.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Win32 imports used to bring a window to the front; the caller supplies the handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool CloseClipboard();

        /// <summary>
        /// Queues the action on the application's UI thread. Without a running application (a
        /// service or a test) it runs on a pool thread. Never throws.
        /// </summary>
        public static void BeginInvokeSafe(Action action)
        {
            try
            {
                // BeginInvokeOnApplication returns false when there is no application or its
                // dispatcher is shutting down; either case, or an exception, falls through to the
                // pool.
                if (BeginInvokeOnApplication(action))
                    return;
            }
            catch (Exception)
            {
                // No WPF here, or the dispatcher is shutting down.
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Exceptions are logged here because an unhandled exception on a pool thread ends
                // the process.
                try { action(); }
                catch (Exception ex) { BenchVueLogger.Instance.LogException(ex, "[Utility.BeginInvokeSafe]"); }
            });
        }

        /// <summary>
        /// NoInlining keeps the WPF types out of the caller's body, so a failure to load them is
        /// raised by this call, inside the caller's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool BeginInvokeOnApplication(Action action)
        {
            var app = System.Windows.Application.Current;
            if (app == null || app.Dispatcher.HasShutdownStarted)
                return false;
            // Returns at once; the action runs later on the UI thread, and its exceptions go to
            // the dispatcher, not to the pool handler.
            app.Dispatcher.BeginInvoke(action);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Thread ApplicationThread()
        {
            var app = System.Windows.Application.Current;
            return app == null ? null : app.Dispatcher.Thread;
        }

        private static Thread MainThread()
        {
            try { return ApplicationThread(); }
            catch (Exception) { return null; }
        }

        private static CultureInfo MainThreadUICulture()
        {
            var t = MainThread();
            // Without a reachable UI thread, the process default UI culture is used, and failing
            // that the installed UI culture.
            return t != null ? t.CurrentUICulture : (CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.InstalledUICulture);
        }

        private static CultureInfo MainThreadCulture()
        {
            var t = MainThread();
            // Here too, the fallback after the process default culture is the installed UI
            // culture.
            return t != null ? t.CurrentCulture : (CultureInfo.DefaultThreadCurrentCulture ?? CultureInfo.InstalledUICulture);
        }

        /// <summary>Sets this thread's UI culture and returns the one it had.</summary>
        public static CultureInfo SetThreadUICultureToCulture(CultureInfo culture)
        {
            // The previous culture is returned so that the caller can restore it; a null culture
            // leaves the thread unchanged.
            var previous = Thread.CurrentThread.CurrentUICulture;
            if (culture != null)
                Thread.CurrentThread.CurrentUICulture = culture;
            return previous;
        }

        public static CultureInfo SetThreadUICultureToMainThreadCulture()
        {
            return SetThreadUICultureToCulture(MainThreadUICulture());
        }

        /// <summary>Sets this thread's culture and returns the one it had.</summary>
        public static CultureInfo SetThreadCultureToCulture(CultureInfo culture)
        {
            var previous = Thread.CurrentThread.CurrentCulture;
            if (culture != null)
                Thread.CurrentThread.CurrentCulture = culture;
            return previous;
        }

        public static CultureInfo SetThreadCultureToMainThreadCulture()
        {
            return SetThreadCultureToCulture(MainThreadCulture());
        }

        public static byte[] Compress(byte[] data)
        {
            // The gzip stream is disposed before ToArray so that it writes its final block and
            // footer; reading the buffer inside the inner using would give a truncated stream.
            using (var output = new MemoryStream())
            {
                using (var gz = new GZipStream(output, CompressionMode.Compress))
                    gz.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // Data that is not valid gzip makes CopyTo throw.
                gz.CopyTo(output);
                return output.ToArray();
            }
        }

        public static bool IsValidFilename(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>Excel cannot open a workbook whose name holds square brackets.</summary>
        public static bool IsValidFilename4Excel(string name)
        {
            // Null fails; an empty name passes, because only the brackets are checked.
            return name != null && name.IndexOfAny(new[] { '[', ']' }) < 0;
        }

        /// <summary>Replaces characters a file name cannot hold; an empty result gives defaultName.</summary>
        public static string EnsureValidFilename(this string name, string defaultName)
        {
            if (string.IsNullOrWhiteSpace(name))
                return defaultName;
            var invalid = Path.GetInvalidFileNameChars();
            // Each invalid character becomes '_' before trimming: "a:b?.txt " gives "a_b_.txt".
            string ret = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
            return ret.Length == 0 ? defaultName : ret;
        }

        public static bool IsDiskFullMessage(this string message)
        {
            // These are case-insensitive substring tests, so the phrases may sit anywhere in the
            // message.
            return message != null && (message.IndexOf("not enough space", StringComparison.OrdinalIgnoreCase) >= 0
                || message.IndexOf("disk is full", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static bool IsLicenseExpiredMessage(this string message)
        {
            // Needs "licens" plus either "expired" or "activat": "License has expired" is true,
            // while "licensing server down" is false.
            return message != null && message.IndexOf("licens", StringComparison.OrdinalIgnoreCase) >= 0
                && (message.IndexOf("expired", StringComparison.OrdinalIgnoreCase) >= 0 || message.IndexOf("activat", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>Major version of the installed Excel (12.0 is 2007), 0 when none is registered.</summary>
        public static double GetExcelVersion()
        {
            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey(@"Excel.Application\CurVer"))
                {
                    // CurVer's default value ends with the version after its last dot:
                    // "Excel.Application.16" gives 16. A missing key, a non-string value, text
                    // that does not parse or any exception gives 0.
                    string curVer = key == null ? null : key.GetValue("") as string;
                    double version;
                    if (curVer != null && double.TryParse(curVer.Substring(curVer.LastIndexOf('.') + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                        return version;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public static bool IsMSOfficeExcelInstalled() { return IsProgIdRegistered("Excel.Application"); }

        public static bool IsMSOfficeWordInstalled() { return IsProgIdRegistered("Word.Application"); }

        private static bool IsProgIdRegistered(string progId)
        {
            // GetTypeFromProgID returns null for an unregistered ProgID; any exception also gives
            // false.
            try { return Type.GetTypeFromProgID(progId) != null; }
            catch (Exception) { return false; }
        }

        public static void OpenFolderAndSelectFile(string filePath)
        {
            // The /select switch opens the folder with the file highlighted; the quotes keep a
            // path with spaces as one argument.
            try { Process.Start("explorer.exe", "/select,\"" + filePath + "\""); }
            catch (Exception ex) { BenchVueLogger.Instance.Log("[Utility.OpenFolderAndSelectFile] {0}", ex.Message); }
        }

        /// <summary>Opens the address in the default browser; false when none starts.</summary>
        public static bool TryStartBrowser(string url)
        {
            try
            {
                Process.Start(url);
                return true;
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[Utility.TryStartBrowser] {0}: {1}", url, ex.Message);
                return false;
            }
        }

        /// <summary>Frees the clipboard if this process left it open, so the next set succeeds.</summary>
        public static void TryForceCloseClipboard()
        {
            // The return value is ignored, so the call simply fails when this thread does not hold
            // the clipboard.
            try { CloseClipboard(); }
            catch (Exception) { }
        }

        /// <summary>The shell's main window, or zero when the shell does not answer.</summary>
        public static IntPtr GetShellWindowHandle()
        {
            try
            {
                // The proxy is disposed right after the call; any failure, such as the shell not
                // answering, gives zero.
                using (var proxy = new ShellServiceProxy())
                    return proxy.GetShellWindowHandle();
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[Utility.GetShellWindowHandle] {0}", ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>Runs a drag; a failed drag gives None.</summary>
        public static System.Windows.DragDropEffects DoDragDrop(System.Windows.DependencyObject source, object data, System.Windows.DragDropEffects allowedEffects)
        {
            try
            {
                // Blocks until the drag ends, then returns the effect the drop target chose.
                return System.Windows.DragDrop.DoDragDrop(source, data, allowedEffects);
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("[Utility.DoDragDrop] {0}", ex.Message);
                return System.Windows.DragDropEffects.None;
            }
        }
    }
}
