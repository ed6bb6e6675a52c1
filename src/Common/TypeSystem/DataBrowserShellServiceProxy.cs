/*
 * Proxy for the data browsing interop service. The constructor resolves the service's plugin name
 * via ApplicationInteropServiceProxy, throws if none is returned, and connects.
 * OpenDataBrowserWindow then asks that service to open a window for one datalog.
 */
using Keysight.CommunicationsFabric.Protocol;
using Keysight.BenchVue.Common.Resources;
using System;
using System.Linq.Expressions;
namespace Keysight.BenchVue.Common.TypeSystem
{
    public class DataBrowserShellServiceProxy : ServiceProxyBase
    {
        public DataBrowserShellServiceProxy()
        {
            var AppInteropServiceProxy = new ApplicationInteropServiceProxy();
            var databrowseServiceCommUniqueId = AppInteropServiceProxy.GetInteropService(InteropsServiceType.DataBrowsing, true);

            if (databrowseServiceCommUniqueId == null)
                throw new Exception("Data Viewer service is not available");

            this.serviceCommUniqueId = databrowseServiceCommUniqueId.PluginName;
            Connect();
        }
        public void OpenDataBrowserWindow(string DatalogName)
        {
            try
            {
                ArgMap parms = new ArgMap();
                parms.Add("DatalogName", DatalogName);

                // The map returned by CallWait is ignored, and any exception, including one from
                // the call, is caught and only printed to the console.
                this.CallWait(() => DataBrowserShellServiceOperation.OpenDataBrowserWindow,
                                                   parms);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }
    }
}
