/*
 * Shows a transfer window created by a client, found by the handle in BenchPopInClientArgs, inside
 * a WPF tree by reparenting it as this HwndHost's child. In parallel, a background worker connects
 * a BenchPopInClientProxy to the client's service name. The host uses that proxy to forward
 * pop-in, pop-out, visibility and window-moved notices, and each notice is skipped while the proxy
 * is still null.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    public class BenchPopInHost : HwndHost
    {
        /// <summary>
        /// These are the standard SetWindowPos flags: keep the z-order, do not activate, and post
        /// the move instead of blocking on the window's thread.
        /// </summary>
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_ASYNCWINDOWPOS = 0x4000;

        public IntPtr TransferWindowHandle;
        public BenchPopInClientProxy PopInClientProxy;

        public BenchPopInHost(BenchPopInClientArgs args)
        {
            this.TransferWindowHandle = args.WindowHandle;
            Win32Helpers.ShowWindow(Handle, (int)Win32Helpers.WindowShowStyle.Hide);

            // The proxy is created on a background worker, so the constructor does not wait for
            // the connection. Until the worker finishes, PopInClientProxy is null, and HostPopIn,
            // HostPopOut and SetBenchVisible do nothing until it is set.
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                Volatile.Write(ref this.PopInClientProxy, new BenchPopInClientProxy(args.InteropName));
            };
            backgroundWorker.RunWorkerAsync();
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // The client's window becomes a child of the parent that WPF supplies, and its own
            // handle is returned, so this host wraps an existing window instead of creating one.
            Win32Helpers.SetParent(TransferWindowHandle, hwndParent.Handle);
            return new HandleRef(this, this.TransferWindowHandle);
        }

        /// <summary>
        /// Does nothing, so tearing down the host leaves the client's transfer window undestroyed.
        /// </summary>
        protected override void DestroyWindowCore(HandleRef hwndParent)
        {
        }

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            // The bounds are truncated to ints before the window is moved.
            Win32Helpers.SetWindowPos(Handle, IntPtr.Zero, (int)rcBoundingBox.X, (int)rcBoundingBox.Y, (int)rcBoundingBox.Width, (int)rcBoundingBox.Height,
                SWP_NOZORDER |
                SWP_NOACTIVATE |
                SWP_ASYNCWINDOWPOS
                );

            try
            {
                // The moved notice goes out on a background worker so a slow fabric call does not
                // hold up layout; errors there are only logged.
                var backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    try
                    {
                        if (PopInClientProxy != null)
                        {
                            PopInClientProxy.WindowMoved();
                        }
                    }
                    catch (Exception ex)
                    {
                        BenchVueLogger.Instance.Log("[BenchPopInHost.OnWindowPositionChanged] Exception sending the window moved message: {0} {1}", ex.Message, ex.StackTrace);
                    }
                };
                backgroundWorker.RunWorkerAsync();
                Win32Helpers.RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, Win32Helpers.RedrawWindowFlags.Invalidate);
            }
            catch (Exception)
            {
            }
        }

        public void HostPopIn()
        {
            // Volatile.Read pairs with the Volatile.Write in the constructor's worker, so this
            // thread sees the proxy once it has been published.
            var proxy = Volatile.Read(ref this.PopInClientProxy);
            if (proxy != null)
            {
                proxy.HostPopIn();
            }
        }

        public void HostPopOut()
        {
            var proxy = Volatile.Read(ref this.PopInClientProxy);
            if (proxy != null)
            {
                proxy.HostPopOut();
            }
        }

        public void SetBenchVisible(bool vis)
        {
            var proxy = Volatile.Read(ref this.PopInClientProxy);
            if (proxy != null)
            {
                proxy.AppVisible(vis);
            }
        }
    }

}
