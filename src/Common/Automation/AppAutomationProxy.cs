using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// Client for the test-flow features of one application. Each call sends a request on the
    /// application's channel and blocks until the reply arrives.
    /// </summary>
    public class AppAutomationProxy : AppAutomationProxyBase, IAppDataloggingTFFeature, IGetAppTraceTFFeature, IGetAppScreenImageTFFeature, IAppEventTFFeature, IAppSCPITFFeature
    {
        /// <summary>
        /// Constructs the automation proxy with the exisitng communication channel
        /// </summary>
        public AppAutomationProxy(IBenchVueAutomationApplication application) : base(application)
        {

        }

        public override void Dispose()
        {
            base.Dispose();
        }

        // Starts AppDataloggingTFFeature.
        public CallResult StartDatalogging(IAppDatalogBenchVueAutomationProperty prop)
        {
            ArgMap setPropResult = SetProperty(prop, false);
            return new CallResult(setPropResult); 

        }

        // Stops Appliaction data logging.
        public CallResult StopDatalogging()
        {
            return new CallResult(_AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowStopAppDataLogging, new ArgMap()));
        }

        /// <summary>
        /// Cancels locally through CancelInternal and always returns a fresh CallResult, without
        /// sending a request. The other Cancel methods without arguments behave the same way.
        /// </summary>
        public CallResult CancelDatalogging()
        {
            CancelInternal();
            return new CallResult();
        }

        public CallResult GetAppTrace(IDataArrayBenchVueAutomationProperty property)
        {
            ArgMap getPropResult = GetProperty(property, false);
            return new CallResult(getPropResult);
        }

        public CallResult CloseAppTraceSession(IDataArrayBenchVueAutomationProperty property)
        {
            ArgMap map = new ArgMap();
            map.Add("Property", property.ToArgMap());
            return new CallResult(CheckResult(_AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowCloseGetAppTraceSession, map)));
        }

        public CallResult CancelGetAppTrace()
        {
            CancelInternal();
            return new CallResult();
        }

        public CallResult GetAppScreenImage(IImageBenchVueAutomationProperty prop)
        {
            ArgMap getPropResult = GetProperty(prop, false);
            return new CallResult(getPropResult);
        }

        public CallResult CancelGetAppScreenImage()
        {
            CancelInternal();
            return new CallResult();
        }
        /// <summary>
        /// Get the Events supported by an application.
        /// </summary>
        /// <returns>Array of Application supported Events</returns>
        public AppEventBenchVueAutomationProperty[] GetAppEventList()
        {
            // An empty array is returned when the call fails or the list is missing, never null.
            AppEventBenchVueAutomationProperty[] eventPropArray = new AppEventBenchVueAutomationProperty[0];
            ArgMap param = new ArgMap();
            ArgMap result = _AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowGetAppEventList, param);
            // The CallResult key is checked before it is read, and the list is read only when
            // ErrorCode is 0.
            if (result.ContainsKey("CallResult") &&
                new CallResult(result["CallResult"] as ArgMap).ErrorCode == 0 &&
                result.ContainsKey("GetAppEventList"))
            {
                ArgList lst = result["GetAppEventList"] as ArgList;
                eventPropArray = new AppEventBenchVueAutomationProperty[lst.Count()];
                for (int i = 0;i < lst.Count(); i++)
                {
                    // Each list element must be a map that rebuilds into an event property, or
                    // this cast throws.
                    AppEventBenchVueAutomationProperty evt = (AppEventBenchVueAutomationProperty)BenchVueAutomationProperty.FromArgMap(lst.Get(i) as ArgMap);
                    eventPropArray[i] = evt;
                }
            }
            return eventPropArray;
        }

        /// <summary>
        /// Used for blocking the autoamtion until the given event is raised or the timeout is reached
        /// </summary>
        /// <param name="property">Property to watch</param>
        /// <returns>Returns false if last interaction failed. Check LastCommandResult property for more details. If true is returned then use can query LastCommandResult for actual return value of the requested call e.g.  </returns>
        public CallResult Wait(AppEventBenchVueAutomationProperty property)
        {
            ArgMap param = new ArgMap();
            param.Add("Property", property.ToArgMap());
            param.Add("DesignTime", false);//This will ensure we are in run time and we don't short circuit as we do at design time
            double waitTime = property.WaitTime;//Wait Time can is in developer's control. conditions
            param.Add("WaitTime", waitTime);
            ArgMap result = null;

            // WaitTime is in milliseconds, so 2500 gives a 2.5 s timeout. Zero or a negative value
            // makes the call with no explicit timeout.
            if (waitTime>0) //Strongly encourage developer to set wait time. Otherwise address the situation. Do not wait indefinitely.
            {
                // A single wait goes through the generic get-property call, not through the
                // wait-event call that WaitAll and WaitAny use.
                result = CheckResult(_AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationGetProperty, param, TimeSpan.FromMilliseconds(waitTime)));
            }
            else
            {
                result = CheckResult(_AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationGetProperty, param));
            }
            return new CallResult(result); ;
        }

       
        /// <summary>
        /// Used to Wait until all given events are raised or the timeout is reached
        /// </summary>
        /// <param name="properties">List of events to Wait for</param>
        /// <param name="waitTime">Wait time in milliseconds</param>
        /// <returns>Returns false if last interaction failed. Check LastCommandResult property for more details. If true is returned then use can query LastCommandResult for actual return value of the requested call e.g.  </returns>
        public CallResult WaitAll(AppEventBenchVueAutomationProperty[] properties, double waitTime)
        {
            ArgMap param = new ArgMap();
            ArgList propList = new ArgList();
            foreach(var prop in properties)
            {
                propList.Add(prop.ToArgMap());
            }
            param["Properties"] = propList;
          
            // WaitAll and WaitAny send the same request and differ only in this flag.
            param["WaitAll"] = true;
            param["WaitTime"] = waitTime;
            ArgMap result = null;
            if (waitTime > 0) //Strongly encourage developer to set wait time. Otherwise address the situation. Do not wait indefinitely.
            {
                // The reply is not passed through CheckResult here, unlike in Wait.
                result = _AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowWaitAppEventRaise, param, TimeSpan.FromMilliseconds(waitTime));
            }
            else
            {
                result = _AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowWaitAppEventRaise, param);
            }
            return new CallResult(result); ;
        }

        /// <summary>
        /// Used to Wait until any of the given events are raised or the timeout is reached
        /// </summary>
        /// <param name="properties">List of events to Wait for</param>
        /// <param name="waitTime">Wait time in milliseconds</param>
        /// <returns>Returns false if last interaction failed. Check LastCommandResult property for more details. If true is returned then use can query LastCommandResult for actual return value of the requested call e.g.  </returns>
        public CallResult WaitAny(AppEventBenchVueAutomationProperty[] properties, double waitTime)
        {
            ArgMap param = new ArgMap();
            ArgList propList = new ArgList();
            foreach (var prop in properties)
            {
                propList.Add(prop.ToArgMap());
            }
            param["Properties"] = propList;

            param["WaitAll"] = false;
            param["WaitTime"] = waitTime;
            ArgMap result = null;
            if (waitTime > 0) //Strongly encourage developer to set wait time. Otherwise address the situation. Do not wait indefinitely.
            {
                result = _AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowWaitAppEventRaise, param, TimeSpan.FromMilliseconds(waitTime));
            }
            else
            {
                result = _AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowWaitAppEventRaise, param);
            }
            return new CallResult(result); ;
        }

        /// <summary>
        /// Used to Cancel waiting for event raised 
        /// </summary>
        /// <param name="prop">Event to stop waiting for</param>
        /// <returns>Returns false if last interaction failed. Check LastCommandResult property for more details. If true is returned then use can query LastCommandResult for actual return value of the requested call e.g.  </returns>
        public CallResult CancelWait(AppEventBenchVueAutomationProperty prop)
        {
            ArgMap param = new ArgMap();
            ArgList propList = new ArgList();
            propList.Add(prop.ToArgMap());

            param["Properties"] = propList;
            // Sends a one-item list to the same cancel call that CancelAll uses.
            return new CallResult(_AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowCancelWaitAppEventRaise, param));
        }

        public CallResult CancelAll(AppEventBenchVueAutomationProperty[] properties)
        {
            ArgMap param = new ArgMap();
            ArgList propList = new ArgList();
            foreach(var prop in properties)
                propList.Add(prop.ToArgMap());
            param["Properties"] = propList;
            // An empty array sends an empty list.
            return new CallResult(_AppCommChannel.CallWait(AutomationInteropConstants.BenchVueTestFlowCancelWaitAppEventRaise, param));
        }
        /// <summary>
        /// The return type is sent as its int value. The checked reply map is returned as is, not
        /// wrapped in a CallResult.
        /// </summary>
        public ArgMap SendSCPI(string scpi, bool isQuery, bool clearErrors, SCPISequenceStepReturnType returnType)
        {
            var argMap = new ArgMap();
            argMap["SCPIString"] = scpi;
            argMap["IsQuery"] = isQuery;
            argMap["ReturnType"] = (int)returnType;
            argMap["ClearErrors"] = clearErrors;
            return CheckResult(_AppCommChannel.CallWait(AutomationInteropConstants.BenchVueAutomationSCPI, argMap));
        }
    }
}
