using System.ComponentModel;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Kinds of interop an application can offer. An application registers with a list of these,
    /// and services are looked up by one of them. The Description text is the readable name of each
    /// kind.
    /// </summary>
    public enum InteropsServiceType
    {
        /// <summary>
        /// NotSpecified is the first member, so it is zero and is the value of any
        /// default-initialised field of this type.
        /// </summary>
        [Description("Unknown")]
        NotSpecified,//Default
        /// <summary>
        /// app tile that can be popped in/out
        /// </summary>
        [Description("App Bench Tile")]
        AppBenchView,
        /// <summary>
        /// feature to browse app data
        /// </summary>
        [Description("App Data Manager")]
        AppDataManagement,
        /// <summary>
        /// shell data browser display
        /// </summary>
        [Description("Data Browser")]
        DataBrowsing,
        /// <summary>
        /// application tab
        /// </summary>
        [Description("Bench View Provider")]
        BenchDashboard,
        /// <summary>
        /// application tab and application launch POC
        /// </summary>
        [Description("Application Launcher")]
        AppLauncher,
        /// <summary>
        /// shell's existing inteface
        /// </summary>
        [Description("PC Shell Interop")]
        ShellInterop,
        /// <summary>
        /// mobile interop
        /// </summary>
        [Description("Mobile Interop")]
        MobileInterop,
        /// <summary>
        /// waveform editing interop
        /// </summary>
        [Description("Waveform Editing Interop")]
        WaveformEditingInterop,
        /// <summary>
        /// Member values follow declaration order. Add new kinds at the end, because inserting one
        /// shifts every later number, and a stored or sent number would then name a different kind.
        /// </summary>
        [Description("Waveform Editing Interop Client")]
        WaveformEditingInteropClient,
        /// <summary>
        /// app data stream support as a
        /// source
        /// </summary>
        [Description("App Data Stream source")]
        AppDataStreamSource,
        /// <summary>
        /// app data stream support as a
        /// sink
        /// </summary>
        [Description("App Data Stream Sink")]
        AppDataStreamSink,
        /// <summary>
        /// power meter support as a publisher
        /// </summary>
        [Description("Power Meter Publisher")]
        PowerMeterPublisher,
        /// <summary>
        /// power meter support as
        /// a subscriber
        /// </summary>
        [Description("Power Meter Subscriber")]
        PowerMeterSubscriber,
        /// <summary>
        /// app connection client
        /// </summary>
        [Description("Application Connection Client")]
        AppConnectionClient,
        /// <summary>
        /// app data viewer
        /// </summary>
        [Description("App Data Viewer")]
        AppDataViewer,
        /// <summary>
        /// app automation
        /// </summary>
        [Description("App Automation Client")]
        AppAutomationClient,
        /// <summary>
        /// sequence designer interop
        /// </summary>
        [Description("Sequence Designer")]
        SequenceDesigner,
        /// <summary>
        /// benchvue self test
        /// </summary>
        [Description("BenchVue Self Test")]
        BenchVueSelfTest,
        /// <summary>
        /// export service
        /// </summary>
        [Description("Automation Export")]
        ExportService,
        /// <summary>
        /// Interop between apps for sharing events
        /// </summary>
        [Description("App Events Interop")]
        AppEventsInterop,
        /// <summary>
        /// App Events Interop
        /// </summary>
        [Description("App Events Interop Client")]
        AppEventsInteropClient,
        /// <summary>
        /// WARNING: ONLY USED BY OPERATION ROBUST/BENCH MANAGER
        /// </summary>
        [Description("Bench Api Service Interop")]
        BenchApiServiceInterop,
        /// <summary>
        /// an app's bench service (BenchAppService)
        /// </summary>
        [Description("Bench App")]
        App,
        /// <summary>
        /// a viewer's bench service (BenchAppService in viewer mode)
        /// </summary>
        [Description("Bench App Viewer")]
        Viewer,

    }
}
