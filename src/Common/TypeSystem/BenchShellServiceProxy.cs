/*
 * Wraps calls to the bench dashboard's shell service. The constructor looks up the service's
 * plugin name through ApplicationInteropServiceProxy and connects. Each Host method then packs its
 * arguments into an ArgMap and sends one operation with no result handler. Any failure during a
 * call is only written to the console, so callers get no error back.
 */
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.Resources;
using System;
using System.Linq.Expressions;
namespace Keysight.BenchVue.Common.TypeSystem
{
    public class BenchShellServiceProxy : ServiceProxyBase
    {
        public BenchShellServiceProxy()
        {
            var AppInteropServiceProxy = new ApplicationInteropServiceProxy();
            var benchDashboardBenchViewerServiceCommUniqueId = AppInteropServiceProxy.GetInteropService(InteropsServiceType.BenchDashboard, true);

            // Construction stops here when no interop service is returned, so a proxy object
            // exists only after a successful lookup and a Connect on the returned PluginName.
            if (benchDashboardBenchViewerServiceCommUniqueId == null)
                throw new Exception("Bench Viewer service is not available");

            this.serviceCommUniqueId = benchDashboardBenchViewerServiceCommUniqueId.PluginName;
            Connect();
        }

        public void HostBenchMoveToAppTab(string AppID, bool bNeedInstall = true)
        {
            try
            {
                ArgMap parms = new ArgMap();
                parms.Add("AppID", AppID);
                parms.Add("NeedInstall", bNeedInstall);

                // Both trailing arguments are null, so no result handler is attached and nothing
                // from the reply reaches the caller.
                this.Call(() => BenchShellServiceOperation.BenchMoveToAppTab,
                                                   parms,
                                                   null, null);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
        public void HostExportProgressUpdate(BVExportStatusNotification status, string ResDescriptor)
        {
            try
            {
                ArgMap parms = new ArgMap();
                // The status is nested as its own ArgMap under "Status" rather than flattened into
                // parms.
                parms.Add("Status", status.ToArgMap());
                parms.Add("Resource", ResDescriptor);
                this.Call(() => BenchShellServiceOperation.BenchAppExportProgressUpdate,
                                                   parms,
                                                   null, null);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
