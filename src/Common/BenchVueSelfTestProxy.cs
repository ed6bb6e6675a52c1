using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.TypeSystem;
using System.Threading;

namespace Keysight.BenchVue.Common
{
    /// <summary>
    /// BenchVue class that hosts methods for interacting with BenchVue code modules.
    /// </summary>
    public class BenchVueSelfTestProxy : ServiceProxyBase
    {
        /// <summary>
        /// The event starts signalled. Each blocking call resets it, and either callback sets it.
        /// </summary>
        private ManualResetEvent cbCallEvent;
        private ArgMap cbResult;
        public bool cbErrorOccurred;
        private string cbLastErrorMsg;

        public BenchVueSelfTestProxy(string sourcePluginName)
            : base(sourcePluginName, false)
        {
            cbErrorOccurred = false;
            cbCallEvent = new ManualResetEvent(true);
        }

        #region Self Test

        /// <summary>
        /// Returns the name of the instrument whose unigue test module this object represents. The test module name should be unique for a given plug-in across all instruments.
        /// </summary>
        public string GetSelfTestModuleName()
        {
            string ModuleName = "";
            // An empty string is returned when the reply lacks ModuleName.
            var results = this.CallWait(BenchVueConstants.BenchVueConstantsGetSelfTestModuleName, new ArgMap());
            if (results.ContainsKey("ModuleName"))
            {
                ModuleName = results.GetString("ModuleName");
            }

            return ModuleName;
        }
        /// <summary>
        /// Executes a single unit test.
        /// </summary>
        /// <param name="testId">Identifier of unit test case.</param>
        /// <param name="payload">Test specific ArgMap.</param>
        public ArgMap CallUnitTestWait(string testId, ArgMap payload)
        {
            // The lock lets only one blocking call per instance use the shared callback fields at
            // a time. Asynchronous calls take the same lock.
            lock (this)
            {
                ArgMap am = new ArgMap();
                am.Add("TestId", testId);
                am.Add("payload", payload);  
                cbErrorOccurred = false;
                cbLastErrorMsg = "";
                this.cbCallEvent.Reset();

                // The message sent holds TestId and a nested payload map, which is the layout
                // SelfTestShellServiceBase reads. Because WaitOne below has no timeout, this
                // thread blocks until one of the callbacks fires.
                this.Call(BenchVueConstants.BenchVueConstantsExecuteSelfTest, am, CallSuccessCallback, CallErrorCallback, 30000);
               
                // Wait for the callback to occur
                this.cbCallEvent.WaitOne();

                // If the callback reported an error, then rethrow an exception here
                if (cbErrorOccurred)
                {
                    // Only the error text reaches the caller.
                    throw new BenchVueException(cbLastErrorMsg);
                }
            }
            return cbResult;
        }
        /// <summary>
        /// Asynchronous version of CallUnitTestWait
        /// </summary>
        /// <param name="testId">Identifier of unit test case.</param>
        /// <param name="payload">Test specific ArgMap.</param>
        public void CallUnitTestAsync(string testId, ArgMap payload, CallSuccessCallback callback, CallErrorCallback errorCallback)
        {
            lock (this)
            {
                ArgMap am = new ArgMap();
                am.Add("TestId", testId);
                am.Add("payload", payload);
                // The caller's callbacks get the reply directly. The shared fields and the event
                // are left untouched.
                this.Call(BenchVueConstants.BenchVueConstantsExecuteSelfTest, am, callback, errorCallback, 30000);
            }
        }
        #endregion

        #region Async Callbacks

        /// <summary>
        /// The result fields are written before Set, so the waiting thread reads them only after
        /// they are filled.
        /// </summary>
        private void CallSuccessCallback(ArgMap result)
        {
            cbErrorOccurred = false;
            cbLastErrorMsg = "";
            this.cbResult = result;
            this.cbCallEvent.Set();
        }

        private void CallErrorCallback(string errorMsg)
        {
            cbErrorOccurred = true;
            cbLastErrorMsg = errorMsg;
            this.cbCallEvent.Set();
        }

        #endregion

        /// <summary>
        /// Destructor
        /// </summary>
        public override void Dispose()
        {
           
        }
    }
}
