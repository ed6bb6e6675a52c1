/*
 * Declares the user32 calls and extended-style constants that DragDropHelper uses to read the
 * cursor position and make its drag window layered and click-through.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.Common.ChartControl
{
    public static class Win32
    {
        public static int GWL_EXSTYLE = -20;
        public static int WS_EX_LAYERED = 0x80000;
        public static int WS_EX_TRANSPARENT = 0x20;

        // Win32 POINT
        public struct POINT
        {
            /// <summary>
            /// X then Y as two 32-bit ints, the layout that GetCursorPos writes into.
            /// </summary>
            public Int32 X;
            public Int32 Y;

            public POINT(Int32 x, Int32 y)
            {
                this.X = x;
                this.Y = y;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetCursorPos(out POINT pt);

        /// <summary>
        /// Returns the current extended style, which is OR'ed with the new flags before
        /// SetWindowLong so existing bits are kept.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int newVal);
    }
}
