using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// A general message carrying a list of payload objects.
    /// </summary>
    public class TMessage
    {
        /// <summary>
        /// The objects carried by the message.
        /// </summary>
        public List<object> Payload;
    }
}
