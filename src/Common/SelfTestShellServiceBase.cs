using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common
{
    /// <summary>
    /// This is the serving side of the self-test messages sent by BenchVueSelfTestProxy. Subclasses
    /// register their tests in _SupportedUnitTest by test ID.
    /// </summary>
    public abstract class SelfTestShellServiceBase : InteropsService, IDisposable
    {
        #region Member Data

        public delegate ArgMap KfSelfTestDelegate(ArgMap args);

        /// <summary>
        /// KF delegates for KcfService class.
        /// </summary>
        protected Dictionary<string, KfSelfTestDelegate> _SupportedUnitTest;

        #endregion

        #region Methods

        /// <summary>
        /// Initialization method.
        /// </summary>
        public SelfTestShellServiceBase(string kfName) : base(kfName, InteropsServiceType.BenchVueSelfTest)
        {
            //Populate supported unit test delegates
            _SupportedUnitTest = new Dictionary<string, KfSelfTestDelegate>();
            // _SupportedUnitTest already exists at this point, so subclass constructors can add
            // tests to it.
            PopulateOperations();
           
        }

        /// <summary>
        /// Implement this method to clean up any resources specific to this Self Test Module
        /// </summary>
        public abstract void Destroy();

        private void KFDestroy()
        {
        }

        private void PopulateOperations()
        {
            // These keys must match the constants the proxy sends.
            _SupportedOperations = new Dictionary<string, KCFServiceDelegate>
            {
                { BenchVueConstants.BenchVueConstantsGetSelfTestModuleName, HandleGetSelfTestModuleName },
                {BenchVueConstants.BenchVueConstantsExecuteSelfTest, HandleExecuteSelfTest }
            };
        }

        /// <summary>
        /// Returns the name of the instrument whose unigue test module this object represents. The test module name should be unique for a given plug-in across all instruments.
        /// </summary>
        private ArgMap HandleGetSelfTestModuleName(ServiceParameters parms)
        {
             ArgMap am = new ArgMap(){{"ModuleName",GetModuleName()}};
            return am;
        }
       

        /// <summary>
        /// Executes a single unit test. Calls appropriate KF delegate based on test id.
        /// </summary>
        /// <param name="parms">Parameter contains two members Test Id (string) and Payload(Sub Argmap) specific to test.</param>
        private ArgMap HandleExecuteSelfTest(ServiceParameters parms)
        {
            ArgMap am = new ArgMap();
            try
            {
                // The payload must carry TestId and a nested ArgMap under "payload". A payload
                // entry of the wrong type throws and is answered by the catch below.
                string testID = parms.Payload.GetString("TestId");
                ArgMap payloadArgMap = (ArgMap)parms.Payload["payload"];

                if (_SupportedUnitTest.ContainsKey(testID))
                {
                    //Call KF delegate.
                    am = _SupportedUnitTest[testID](payloadArgMap);
                }
                else
                {
                    // An unknown test ID is answered with an error map rather than an exception.
                    am["ErrorCode"] = CommonErrorCode.UNIT_TESTCASE_NOT_SUPPORTED;
                    am.Add("ErrorDescription", "Unit test case not supported.");
                }
            }
            catch (Exception exc)
            {
                // Any exception, including one thrown by a test delegate, becomes an error reply
                // with code -1.
                return new BenchVueException(exc, -1).KingfisherObject;
            }
            return am;

        }
        /// <summary>
        /// destructor. Default megthod format it may be modified as per need. 
        /// </summary>
        public override void Dispose()
        {
            //Call KF Dispose
            KFDestroy();

            //Custom Destroy
            this.Destroy();
        }

        /// <summary>
        /// Should return name of the module. Example, for E5080B Self Test Module should return E5080B.
        /// </summary>
        public abstract new string GetModuleName();
        #endregion
    }
}
