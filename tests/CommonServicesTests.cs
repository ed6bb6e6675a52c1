/*
 * Tests the common app services over the communication fabric: a demo app registers an automation
 * server and an app-events server on its own service, and the tests reach them through proxies,
 * the backend's interop registry and raw fabric calls. The backend is started once, before the
 * shared demo app, by the static constructor, and every test that uses App sees the same instance,
 * so instrument registrations and event topics persist between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BackEndService;
using Keysight.BenchVue.Common;
using Keysight.BenchVue.Common.AppEvents;
using Keysight.BenchVue.Common.Automation;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using Keysight.CommunicationsFabric.Protocol;
using Xunit;

namespace Keysight.BenchVue.Tests
{
    /// <summary>An app as an app writes one: its automation server and app events on its own fabric service.</summary>
    public class DemoApp : BenchVueAppServiceBase
    {
        public readonly DemoAutomationServer Automation;
        public readonly AppEventsServer Events;

        public DemoApp() : base("DemoApp")
        {
            // Both servers are created on the app's unique fabric id, and StartInterop comes after
            // both registrations so that they are in place when the service starts.
            Automation = new DemoAutomationServer(_CommUniqueId);
            Events = new AppEventsServer(_CommUniqueId);
            RegisterInteropsService(Automation);
            RegisterInteropsService(Events);
            StartInterop();
        }

        public string PluginName { get { return _CommUniqueId; } }

        public override AppAutomationServer GetAutomationServer() { return Automation; }
    }

    public class DemoAutomationServer : AppAutomationServer
    {
        public double Level = 1.5;
        public int Triggers;
        public readonly ManualResetEvent SweepStarted = new ManualResetEvent(false), SweepCancelled = new ManualResetEvent(false);
        private readonly BenchVueAutomationApplication _app = new BenchVueAutomationApplication();

        public DemoAutomationServer(string pluginName) : base(pluginName)
        {
            ((IBenchVueAutomationApplication)_app).AppPluginID = pluginName;
            // Level is a settable, readable number kept in the public field, so a test can change
            // the instrument value directly and then read it through a proxy.
            var level = new NumberBenchVueAutomationProperty { PropertyID = "Level", Title = "Level", MaxValue = 10 };
            AddProperty(level,
                setOperation: a => { Level = ((NumberBenchVueAutomationProperty)a.Property).CurrentValue; return MakeReturnArgmap(); },
                getOperation: a => { var p = (NumberBenchVueAutomationProperty)a.Property; p.CurrentValue = Level; return MakeReturnArgmap(p); });
            // Trigger is a command: each set only increments the counter.
            AddProperty(new CommandBenchVueAutomationProperty { PropertyID = "Trigger", Title = "Trigger" },
                setOperation: a => { Triggers++; return MakeReturnArgmap(); });
            // Sweep's get blocks until a cancel sets SweepCancelled or 10 s pass, which gives a
            // request that stays in progress long enough to be cancelled; it returns code 1
            // whichever happens.
            AddProperty(new NumberBenchVueAutomationProperty { PropertyID = "Sweep", Title = "Sweep" },
                getOperation: a => { SweepStarted.Set(); SweepCancelled.WaitOne(10000); return MakeReturnArgmap(automationReturnCode: 1); },
                cancelOperation: a => { SweepCancelled.Set(); return MakeReturnArgmap(); });
        }

        public override ArgMap AppCanRespondToAutomation() { return MakeReturnArgmap(); }
        public override void RefreshSettings() { }
        public override ArgMap SendSCPI(string cmd, bool isQuery, bool clearErrors, SCPISequenceStepReturnType returnType) { return MakeReturnArgmap(); }
        public override IBenchVueAutomationApplication ApplicationMetaData { get { return _app; } }
    }

    public class CommonServicesTests
    {
        private static readonly DemoApp App;

        static CommonServicesTests()
        {
            // The backend service has to be running before DemoApp registers its interop services
            // with it.
            BackEndServiceStandIn.Start();
            App = new DemoApp();
        }

        [Fact]
        public void AutomationServerAnswersListGetSetAndCommandThroughTheProxy()
        {
            InteropApplication found;
            // Single throws unless exactly one automation client carries the demo app's plugin
            // name.
            using (var interops = new ApplicationInteropServiceProxy())
                found = interops.GetAllInteropsServicesByType(InteropsServiceType.AppAutomationClient).Single(a => a.PluginName == App.PluginName);
            var app = new BenchVueAutomationApplication();
            ((IBenchVueAutomationApplication)app).AppPluginID = found.PluginName;
            IBasicTFFeature proxy = AppAutomationProxyFactory.GetProxyForApp(app);

            var properties = proxy.GetProperties().GetFlatList();
            // The flat list keeps the order the properties were added in the constructor.
            Assert.Equal(new[] { "Level", "Trigger", "Sweep" }, properties.Select(p => p.PropertyID));

            var level = (NumberBenchVueAutomationProperty)properties[0];
            level.CurrentValue = 2.5;
            // Error code 0 means the set succeeded, and the value has reached the server's field.
            Assert.Equal(0, new CallResult(proxy.SetProperty(level, false)).ErrorCode);
            Assert.Equal(2.5, App.Automation.Level);

            App.Automation.Level = 7;
            var got = new CallResult(proxy.GetProperty(level, false));
            Assert.Equal(7.0, ((NumberBenchVueAutomationProperty)got.ResultProperty).CurrentValue);

            proxy.SetProperty(properties[1], false);
            Assert.Equal(1, App.Automation.Triggers);
        }

        [Fact]
        public void GetReachesTheSlaveThatOwnsTheProperty()
        {
            var master = new DemoAutomationServer("Master");
            // Master and Other are emptied of their properties, so only Owner, with Level 4, can
            // answer; the get through the master must come back with 4.
            master.ClearProperties();
            var owner = new DemoAutomationServer("Owner") { Level = 4 };
            var other = new DemoAutomationServer("Other");
            other.ClearProperties();
            master.RegisterSlaveAppAutomationServer("owner", owner);
            master.RegisterSlaveAppAutomationServer("other", other);
            try
            {
                var got = new CallResult(master.GetProperty(new NumberBenchVueAutomationProperty { PropertyID = "Level" }, false));
                Assert.Equal(4.0, ((NumberBenchVueAutomationProperty)got.ResultProperty).CurrentValue);
            }
            finally
            {
                master.Dispose();
            }
        }

        [Fact]
        public void AutomationLoggerKeepsWritingAfterABadFormat()
        {
            var written = new ManualResetEvent(false);
            EventHandler onLog = (s, e) => { if (((LogArgs)e).LogMessage.EndsWith("after 5")) written.Set(); };
            AutomationLogger.Instance.LogEnabled = true;
            AutomationLogger.Instance.NewLog += onLog;
            try
            {
                // Index 1 with a single argument is a format error; the next message must still be
                // logged, and the wait ends only when "after 5" appears.
                AutomationLogger.Instance.log("bad {1}", 5);
                AutomationLogger.Instance.log("after {0}", 5);
                Assert.True(written.WaitOne(5000));
            }
            finally
            {
                AutomationLogger.Instance.NewLog -= onLog;
                AutomationLogger.Instance.LogEnabled = false;
            }
        }

        [Fact]
        public void InstrumentRegistryRoundTripsThroughTheBackend()
        {
            const string visa = "TCPIP0::10.0.0.7::inst0::INSTR";
            // Registration goes through the backend, so the mapping and the lookup by VISA address
            // below read it back from there.
            App.RegisterInstrument(visa);
            Assert.Equal(new[] { visa }, App.GetRegisteredInstruments());
            using (var interops = new ApplicationInteropServiceProxy())
            {
                Assert.Equal(new[] { visa }, interops.GetAppInstrumentMapping()[App.PluginName]);
                Assert.Equal(App.PluginName, interops.GetInteropService(InteropsServiceType.AppAutomationClient, visa).PluginName);
                Assert.True(BenchVueAppServiceBase.IsApplicationRunning("DemoApp"));
                Assert.True(interops.IsApplicationRunning("DemoApp", visa));
                Assert.False(interops.IsApplicationRunning("NoSuchApp"));

                // After deregistering, the address is in no app's mapping, has no service and no
                // longer counts the app as running on it.
                App.DeregisterInstrument(visa);
                Assert.DoesNotContain(visa, interops.GetAppInstrumentMapping().SelectMany(m => m.Value));
                Assert.Null(interops.GetInteropService(InteropsServiceType.AppAutomationClient, visa));
                Assert.False(interops.IsApplicationRunning("DemoApp", visa));
            }
        }

        [Fact]
        public void CancellingAllAutomationStopsARequestInProgress()
        {
            var app = new BenchVueAutomationApplication();
            ((IBenchVueAutomationApplication)app).AppPluginID = App.PluginName;
            IBasicTFFeature proxy = AppAutomationProxyFactory.GetProxyForApp(app);
            var sweep = proxy.GetProperties().GetFlatList().Single(p => p.PropertyID == "Sweep");

            // The get runs on a pool thread because it blocks inside the sweep handler until it is
            // cancelled.
            var request = System.Threading.Tasks.Task.Run(() => proxy.GetProperty(sweep, false));
            Assert.True(App.Automation.SweepStarted.WaitOne(5000));
            // CancelAll is repeated every 100 ms until the request ends, not sent once.
            while (!request.Wait(100))
                AppAutomationProxyBase.CancelAll();

            Assert.True(App.Automation.SweepCancelled.WaitOne(0));
            // The cancelled request reports 202, not the handler's own code 1.
            Assert.Equal(202, new CallResult(request.Result).ErrorCode);
        }

        [Fact]
        public void PublishedAppEventReachesItsSubscriber()
        {
            App.Events.AddAppEvents(new[] { "Done" });
            var received = new ManualResetEvent(false);
            ArgMap payload = null;
            using (var client = new AppEventsClient(App.PluginName))
            {
                // Only the registered topic is subscribed; publishing an unregistered topic must
                // not stop the registered one from being delivered.
                client.SubscribeEventListener("Done", (topic, map) => { payload = map; received.Set(); });
                App.Events.PublishAppEvent("Done", new ArgMap { ["Count"] = 3 });
                App.Events.PublishAppEvent("NotRegistered", new ArgMap());
                Assert.True(received.WaitOne(5000));
            }
            // The payload is checked after the client is disposed, from the value the callback
            // saved.
            Assert.Equal(3, payload["Count"]);
        }

        [Fact]
        public void ProxyToAMissingShellGivesTheCodesOwnError()
        {
            // With no shell running, the proxy's constructor throws a plain Exception carrying
            // this message.
            var e = Assert.Throws<Exception>(() => new ShellServiceProxy());
            Assert.Equal("Unable to connect to shell.", e.Message);
        }

        [Fact]
        public void CallResultReadsLegacyKeysAndWrapsExceptions()
        {
            // ReturnCode and ReturnMessage are read as the error code and message, and a nonzero
            // code converts to false.
            var legacy = new CallResult(new ArgMap { ["ReturnCode"] = 5, ["ReturnMessage"] = "busy" });
            Assert.Equal(5, legacy.ErrorCode);
            Assert.Equal("busy", legacy.Message);
            Assert.False(legacy ? true : false);

            // A wrapped exception gives code 100, and a round trip through ToArgMap keeps the
            // code, message and exception.
            var wrapped = new CallResult(new InvalidOperationException("broken"));
            Assert.Equal(100, wrapped.ErrorCode);
            var back = new CallResult(wrapped.ToArgMap());
            Assert.Equal(100, back.ErrorCode);
            Assert.Equal("broken", back.Message);
            Assert.NotNull(back.Exception);
        }

        [Fact]
        public void PropertiesConvertValuesAndComeBackAsTheirKind()
        {
            // The string "2.5" is parsed, null becomes 0.0, strings are trimmed, and a string
            // given to a bool property throws InvalidCastException.
            var number = new NumberBenchVueAutomationProperty { PropertyID = "Level", Value = "2.5" };
            Assert.Equal(2.5, number.CurrentValue);
            Assert.Equal(0.0, new NumberBenchVueAutomationProperty { Value = null }.CurrentValue);
            Assert.Equal("on", new StringBenchVueAutomationProperty { Value = " on " }.CurrentValue);
            Assert.Throws<InvalidCastException>(() => new BoolBenchVueAutomationProperty { Value = "true" });

            // FromArgMap rebuilds the concrete property type, not only the base.
            var back = BenchVueAutomationProperty.FromArgMap(number.ToArgMap());
            Assert.IsType<NumberBenchVueAutomationProperty>(back);
            Assert.Equal(2.5, ((NumberBenchVueAutomationProperty)back).CurrentValue);
            Assert.Equal("Level", back.PropertyID);

            var export = BenchVueAutomationProperty.FromArgMap(new ExportBenchVueAutomationProperty { ExportFileName = "run" }.ToArgMap());
            Assert.Equal("run", ((ExportBenchVueAutomationProperty)export).ExportFileName);
            Assert.Null(((ExportBenchVueAutomationProperty)export).ExportTargetType);
        }

        [Fact]
        public void ARequestWhoseHandlerThrowsIsAnsweredWithAnError()
        {
            var cm = CommunicationManager.Instance;
            // The demo app's handler throws on this call, and the caller gets a
            // CommunicationIOException whose message names the operation.
            var e = Assert.Throws<Keysight.CommunicationsFabric.IO.CommunicationIOException>(() =>
                cm.CallWait(cm.ServiceNode, App.PluginName, AutomationInteropConstants.BenchVueAutomationToggleAutomation, null, 5000));
            Assert.Contains(AutomationInteropConstants.BenchVueAutomationToggleAutomation, e.Message);
        }

        [Fact]
        public void ACancellableRequestThatFailsIsAnsweredWithAnError()
        {
            var cm = CommunicationManager.Instance;
            using (var server = new CancellableOperationServiceBase("Failing"))
            {
                // The Sweep handler only returns an empty map; the call is expected to fail, with
                // the operation named in the error.
                server.AddSupportedOperation("Sweep", p => new ArgMap());
                server.StartInterop();
                var e = Assert.Throws<Keysight.CommunicationsFabric.IO.CommunicationIOException>(() =>
                    cm.CallWait(cm.ServiceNode, CancellableOperationServiceBase.AddressFromArgMap(server.GetAddress()), "Sweep", null, 5000));
                Assert.Contains("Sweep", e.Message);
            }
        }

        [Fact]
        public void RemovingPathwaveKeepsTilesWithoutAnApp()
        {
            using (var bench = new BenchVueProxy())
            {
                // The tile without an AppID must survive the removal; only the PathwaveApp tile
                // goes, and the order of the others is kept.
                bench.AddPWTiles(new List<TileModel> { new TileModel { AppID = "DemoApp" }, new TileModel(), new TileModel { AppID = "PathwaveApp" }, new TileModel { AppID = "OtherApp" } });
                bench.RemovePathwaveFromBenchService();
                Assert.Equal(new[] { "DemoApp", null, "OtherApp" }, bench.GetAllTiles().Select(t => t.AppID));
            }
        }

        [Fact]
        public void OldAppsGetTheBlockingChannel()
        {
            using (var channel = ApplicationCommunicationChannelFactory.GetCommunicationChannel(App.PluginName, new Version(3, 0, 0, 0)))
                Assert.IsType<NonCancellableAppCommChannel>(channel);
        }

        [Fact]
        public void ASecondCallDoneAtOnceGetsItsOwnSessionsResult()
        {
            // The app replies with a new session per call and reports Done without the result: after
            // 500 ms the first time, at once the second.
            var cm = CommunicationManager.Instance;
            // A fresh name per run keeps this service and its per-call session services apart from
            // those already registered.
            string app = "SessionApp" + Guid.NewGuid().ToString("N");
            int calls = 0;
            cm.AddService(app, (path, op, payload) =>
            {
                int n = Interlocked.Increment(ref calls);
                string channelName = payload.GetString("AppCommunicationChannelName");
                // Each call gets its own session service, app1 or app2, which answers with its
                // call number and an Ok status.
                cm.AddService(app + n, (p2, op2, pl2) => { var m = new ArgMap { { "v", n } }; AppStatusHelper.ToArgMap(ApplicationCommunicationSessionStatus.Ok, m); return m; });
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // The first call's Done comes 500 ms late and the second's at once, so a
                    // mixed-up session would show as the wrong v.
                    Thread.Sleep(n == 1 ? 500 : 0);
                    using (var channel = new AppCommunicationChannelProxy(channelName))
                        channel.ReportProgress(ApplicationCommunicationSessionStatus.Done);
                });
                return new ArgMap { { "AppSessionId", app + n } };
            });
            using (var channel = ApplicationCommunicationChannelFactory.GetCommunicationChannel(app, new Version(3, 1)))
            {
                // Each CallWait has to return the result of its own session: 1 for the first call
                // and 2 for the second.
                Assert.Equal(1L, Convert.ToInt64(channel.CallWait("Run", null)["v"]));
                Assert.Equal(2L, Convert.ToInt64(channel.CallWait("Run", null)["v"]));
            }
        }
    }
}
