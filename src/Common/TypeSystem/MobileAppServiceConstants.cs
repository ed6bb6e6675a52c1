/*
 * Names of the three mobile interop requests, each value equal to its field name, used by
 * MobileAppServiceBase as dispatch keys.
 */
namespace Keysight.BenchVue.Common.TypeSystem
{
    public class MobileAppServiceConstants
    {
        public static string MobileInteropStartRequest = "MobileInteropStartRequest";
        public static string MobileInteropStopRequest = "MobileInteropStopRequest";
        public static string MobileInteropIsRunningRequest = "MobileInteropIsRunningRequest";
        public MobileAppServiceConstants()
        {
        }

    }
}
