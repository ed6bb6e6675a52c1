using System;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Tuple with string &lt;Localization String, Tokenized Dynamic Value&gt;
    /// </summary>
    public class TracePreviewInfoLocalizations : Tuple<CommunicationsFabric.Protocol.ArgMap, CommunicationsFabric.Protocol.ArgMap>
    {
      /// <summary>
      /// Item1 holds the title map and Item2 the value map, in constructor order.
      /// </summary>
      public TracePreviewInfoLocalizations(CommunicationsFabric.Protocol.ArgMap title, CommunicationsFabric.Protocol.ArgMap value) : base(title, value)
      {

      }
    }
}
