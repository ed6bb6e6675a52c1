using System;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2
{
    /// <summary>
    /// Stores the data for passing a Window Handle between
    /// module contexts (namely, between applications and BenchVue).
    /// </summary>
    /// <remarks>
    /// <para>The IntPtr is stored as a long: windowHandle.ToInt64()</para>
    /// </remarks>
    public class BenchPopInClientArgs
    {
        //public member variable so it's accessible by the KCF object without using get/set.
        public ArgMap InteropSafeObject;
        /// <summary>
        /// The handle is stored with ToInt64, so the value must come back as a boxed long; a boxed
        /// int would fail this cast.
        /// </summary>
        public IntPtr WindowHandle { get { return new IntPtr((long)this.InteropSafeObject["WindowHandle"]); } }
        public String InteropName { get { return (String)this.InteropSafeObject["InteropName"]; } }

        /// <summary>
        /// Wraps a received map as is. The properties throw if "WindowHandle" or "InteropName" is
        /// missing.
        /// </summary>
        public BenchPopInClientArgs(ArgMap args)
        {
            InteropSafeObject = args;
        }

        public BenchPopInClientArgs(IntPtr windowHandle, String name)
        {
            this.InteropSafeObject = new ArgMap();
            this.InteropSafeObject.Add("WindowHandle", windowHandle.ToInt64());
            this.InteropSafeObject.Add("InteropName", name);
        }
    }
}
