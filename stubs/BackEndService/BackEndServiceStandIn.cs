// Stands in for the backend service program (another process in the real product) that the
// service proxies reach under one fabric name. It serves the application interop registry from what
// apps send it: registered apps, their interop services and availability, titles, the instruments
// each app registers. Other operations (launching a default provider, which starts another program)
// are answered with an error naming them.
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;

namespace BackEndService
{
    public static class BackEndServiceStandIn
    {
        /// <summary>The backend's fabric name (the program's Constant.InstStudio_BackEndServiceName).</summary>
        public const string ServiceName = "InstStudioBackEndService";
        private const string Ops = "Keysight.BenchVue.Common.TypeSystem.ApplicationInteropServiceOperation.";
        private const string RegistrationChangedTopic = "Keysight.BenchVue.Common.TypeSystem.ApplicationInteropServiceTopic.AppRegistrationChangedEvent";
        private static readonly List<ArgMap> _apps = new List<ArgMap>();

        public static void Start()
        {
            RemoteConnection.Establish();
            CommunicationManager.Instance.AddService(ServiceName, OnService);
        }

        public static void Stop()
        {
            CommunicationManager.Instance.RemoveService(ServiceName, OnService);
            lock (_apps) _apps.Clear();
        }

        private static ArgMap OnService(string servicePath, string operationId, ArgMap payload)
        {
            string op = operationId.StartsWith(Ops) ? operationId.Substring(Ops.Length) : operationId;
            var reply = new ArgMap { ["ErrorCode"] = 0 };
            bool changed = false;
            lock (_apps)
            {
                ArgMap app = payload != null && payload.ContainsKey("PluginName") ? _apps.FirstOrDefault(a => (string)a["PluginName"] == (string)payload["PluginName"]) : null;
                switch (op)
                {
                    case "RegisterApp":
                        _apps.Remove(app);
                        _apps.Add(NewApp(payload));
                        changed = true;
                        break;
                    case "DeregisterApp":
                        changed = _apps.Remove(app);
                        break;
                    case "SetAppTitle":
                        foreach (string key in new[] { "Title", "TitleWithoutBenchIndex", "RibbonTitle" })
                            app[key] = payload[key];
                        changed = true;
                        break;
                    case "AvailabilityUpdate":
                        int index = ((ArgList)app["Services"]).Cast<object>().ToList().IndexOf(payload["InteropsServiceType"]);
                        var availability = (ArgList)app["Availability"];
                        var updated = new ArgList();
                        for (int i = 0; i < availability.Count; i++)
                            updated.Add(i == index ? payload["Availablity"] : availability[i]);
                        app["Availability"] = updated;
                        changed = true;
                        break;
                    case "RequestAppList":
                        reply[ReturnValue] = ToList(_apps);
                        break;
                    case "RequestServiceList":
                        reply[ReturnValue] = ToList(_apps.Where(a => !payload.ContainsKey("InteropsServiceType") || Offers(a, (int)payload["InteropsServiceType"], false)));
                        break;
                    case "GetInteropService":
                        ArgMap provider = _apps.FirstOrDefault(a => Offers(a, (int)payload["InteropsServiceType"], true));
                        if (provider != null)
                            reply[ReturnValue] = provider;
                        break;
                    case "GetInteropServiceForResourceDes":
                        provider = _apps.FirstOrDefault(a => Offers(a, (int)payload["InteropsServiceType"], true) && ((ArgList)a["Instruments"]).Contains(payload["ResourceDescriptor"]));
                        if (provider != null)
                            reply[ReturnValue] = provider;
                        break;
                    case "IsApplicationRunning":
                        string descriptor = (string)payload["ResourceDescriptor"];
                        reply[ReturnValue] = _apps.Any(a => (string)a["AppId"] == (string)payload["ApplicationId"] && (string.IsNullOrEmpty(descriptor) || ((ArgList)a["Instruments"]).Contains(descriptor)));
                        break;
                    case "RegisterInstrument":
                        if (!((ArgList)app["Instruments"]).Contains(payload["ResourceDescriptor"]))
                            ((ArgList)app["Instruments"]).Add(payload["ResourceDescriptor"]);
                        break;
                    case "DeregisterInstrument":
                        ((ArgList)app["Instruments"]).Remove(payload["ResourceDescriptor"]);
                        break;
                    case "GetAppInstrumentMapping":
                        var mapping = new ArgMap();
                        foreach (ArgMap a in _apps)
                            mapping[(string)a["PluginName"]] = a["Instruments"];
                        reply[ReturnValue] = mapping;
                        break;
                    default:
                        reply["ErrorCode"] = -1;
                        reply["ErrorDescription"] = "The backend stand-in does not serve " + operationId;
                        break;
                }
                if (changed)
                    CommunicationManager.Instance.Publish(RegistrationChangedTopic, new ArgMap { [ReturnValue] = ToList(_apps) });
            }
            return reply;
        }

        private const string ReturnValue = "ReturnValue";

        /// <summary>The registry's entry for an app, in the form the program reads back (InteropApplication).</summary>
        private static ArgMap NewApp(ArgMap registration)
        {
            var services = (ArgList)registration["Interops"];
            var visibility = (ArgMap)registration["InteropsVisibility"];
            var availability = new ArgList();
            foreach (object service in services)
                availability.Add(!visibility.ContainsKey(service.ToString()) || (bool)visibility[service.ToString()]);
            return new ArgMap
            {
                ["AppId"] = registration["ApplicationId"],
                ["PluginName"] = registration["PluginName"],
                ["DisplayName"] = registration["DisplayName"],
                ["Title"] = registration["DisplayName"],
                ["TitleWithoutBenchIndex"] = registration["DisplayName"],
                ["RibbonTitle"] = registration["DisplayName"],
                ["BenchIndex"] = 0,
                ["Services"] = services,
                ["Availability"] = availability,
                ["Instruments"] = new ArgList(),
            };
        }

        private static bool Offers(ArgMap app, int serviceType, bool mustBeAvailable)
        {
            int index = ((ArgList)app["Services"]).Cast<object>().ToList().IndexOf(serviceType);
            return index >= 0 && (!mustBeAvailable || (bool)((ArgList)app["Availability"])[index]);
        }

        private static ArgList ToList(IEnumerable<ArgMap> apps)
        {
            var list = new ArgList();
            foreach (ArgMap app in apps)
                list.Add(app);
            return list;
        }
    }
}
