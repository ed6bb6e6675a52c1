/*
 * Wraps the data manager's asynchronous GetDatasetContentsAsync operation and keeps the dataset
 * contents from its finalize message, so GetData returns null until that message arrives.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerClientInterface
{
    public class DatasetContentsGet : AsyncOperationBase
    {
        private DatasetContents _theData;

        public DatasetContents GetData()
        {
            return (_theData);
        }

        public DatasetContentsGet(ArgMap payload) : base("GetDatasetContentsAsync", payload, "BenchVueDataManager") { }

        protected override ArgMap ServiceHandler(string svcPath, string opId, ArgMap payload)
        {
            // Only the finalize message carries the contents, but every message still goes on to
            // the base handler.
            if (opId == "BVAsyncCommandFinalize")
            {
                _theData = payload.GetDatasetContents();
            }
            return base.ServiceHandler(svcPath, opId, payload);
        }
    }
}
