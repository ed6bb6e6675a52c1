using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
	/// <summary>
	/// To add / remove custom verbs from the BenchVue Studio
	/// </summary>
	public static class SequenceDesignerConstantsLite
	{
		/// <summary>
		/// Publish this to notify the client that the AutomationProperty list has been changed
		/// </summary>
		public static string BenchVueAutomationPropertyListChanged = "BenchVueAutomationPropertyListChanged";

		/// <summary>
		/// Ask for the current running mode
		/// </summary>
		public static string BenchVueAutomationGetDesignModeState = "BenchVueAutomationGetDesignModeState";

		/// <summary>
		/// Add a property as a sequence step
		/// </summary>
		public static string BenchVueAutomationAddPropertyAsSequenceStep = "BenchVueAutomationAddBVAutomationPropertyAsSequenceStep";

		/// <summary>
		/// Stop a sequence execution
		/// </summary>
		public static string BenchVueAutomationStopSequenceExecution = "BenchVueAutomationStopSequenceExecution";

		/// <summary>
		/// Publish this to notify the client that an application's datalog collection has ended (does not guarantee results after this *have* ended)
		/// </summary>
		public static string BenchVueAutomationApplicationDatalogEnded = "BenchVueAutomationApplicationDatalogEnded";

		/// <summary>
		/// Publish this to notify the client of an application event being raised
		/// </summary>
		public static string BenchVueAutomationApplicationEventRaised = "BenchVueAutomationApplicationEventRaised";
	}

	/// <summary>
	/// This class implements the methods required to add custom BenchVue automation methods to the Studio
	/// A call to another application can be made using the Call method (verb, argmap)
	/// </summary>
	public class SequenceDesignerProxyLite : ServiceProxyBase
	{
		/// <summary>
		/// Ctor
		/// </summary>
		public SequenceDesignerProxyLite()
		{
			// The interop proxy is needed only to learn the shell plugin name. It is disposed once
			// the name is read, and the name is set before Connect.
			ApplicationInteropServiceProxy proxy = new ApplicationInteropServiceProxy();
			InteropApplication shellInterop = proxy.GetInteropService(InteropsServiceType.ShellInterop, false);
			serviceCommUniqueId = shellInterop.PluginName;
			proxy.Dispose();
			Connect();
		}

		/// <summary>
		/// Gets the current mode the BenchVue Studio is running in
		/// </summary>
		/// <returns>True if the studio is in design mode, false otherwise</returns>
		public bool GetDesignMode()
		{
			ArgMap result = CallWait(SequenceDesignerConstantsLite.BenchVueAutomationGetDesignModeState);
			// A null reply, or a reply without a "DesignMode" key, counts as not in design mode.
			return result != null && result.ContainsKey("DesignMode") && result.GetBool("DesignMode");
		}

		/// <summary>
		/// Adds an automation property as a sequence step
		/// </summary>
		/// <param name="prop">The BV automation property to add as sequence step</param>
		public void AddSequenceStep(BenchVueAutomationProperty prop)
		{
			ArgMap args = new ArgMap();
			args["Property"] = prop.ToArgMap();

			// A reply without "ErrorCode" is treated as success. The value is unboxed with a cast,
			// so it must arrive as an int, and a null reply throws.
			ArgMap reply = CallWait(SequenceDesignerConstantsLite.BenchVueAutomationAddPropertyAsSequenceStep, args);
			int errCode = 0;
			if (reply.ContainsKey("ErrorCode")) errCode = (int)reply["ErrorCode"];

			if (errCode != 0)
				throw BenchVueException.GetExceptionObject(reply);
		}

		/// <summary>
		/// Requests the BenchVue Studio to stop its running automation script / editor sequence
		/// </summary>
		public void StopAutomationSequence()
		{
			// The reply is ignored, so a failed stop is not reported to the caller.
			CallWait(SequenceDesignerConstantsLite.BenchVueAutomationStopSequenceExecution);
		}

		/// <summary>
		/// Notifies the Studio client that the available automation verbs have been changed
		/// </summary>
		public void PublishAutomationPropertiesChanged(string appId)
		{
			ArgMap args = new ArgMap();
			args["AppID"] = appId;
			// 30 sec timeout - avoid blocking service thread
			Call(SequenceDesignerConstantsLite.BenchVueAutomationPropertyListChanged, args, null, null, 30000);
		}

		/// <summary>
		/// Cleanup
		/// </summary>
		override public void Dispose()
		{
		}

		/// <summary>
		/// Publish to notify applications that a userapp is stopped
		/// </summary>
		/// <param name="id">ID of userapp that has ended</param>
		public void PublishApplicationDatalogEnded(string id)
		{
			ArgMap args = new ArgMap();
			// This message uses the key "Id", while PublishAutomationPropertiesChanged uses
			// "AppID"; a receiver must read the key of each message.
			args["Id"] = id;

			// 30 sec timeout - avoid blocking service thread
			Call(SequenceDesignerConstantsLite.BenchVueAutomationApplicationDatalogEnded, args, null, null, 30000);
		}
	}
}
