/*
 * Pairs the X and Y spoolable arrays of a trace, both replaceable after construction, and reports
 * the trace length from the Y array alone.
 */
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    public class TraceSpoolableData<X, Y> where X : struct where Y : struct
    {
        /// <summary>
        /// Neither the constructor nor the setters check their values, so either array may be null.
        /// </summary>
        private ISpoolableDataArray<Y> _YData = null;
        private ISpoolableDataArray<X> _XData = null;

        public TraceSpoolableData(ISpoolableDataArray<X> XData, ISpoolableDataArray<Y> YData)
        {
            _YData = YData;
            _XData = XData;
        }

        public ISpoolableDataArray<X> XData
        {
            get
            {
                return _XData;
            }
            set
            {
                _XData = value;
            }
        }

        public ISpoolableDataArray<Y> YData
        {
            get
            {
                return _YData;
            }
            set
            {
                _YData = value;
            }
        }

        /// <summary>
        /// Gets the length (total number of X axis values) of the data object.
        /// </summary>
        /// <returns>Length of the trace.</returns>
        public long Length
        {
            get
            {
                long length = 0;

                // The length comes from the Y array only. A null Y array gives 0 even when X data
                // is present, and the X array's length is never compared.
                if (_YData != null)
                {
                    length = _YData.LongLength;
                }

                return length;
            }
        }
     }
}
