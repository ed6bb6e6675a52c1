/*
 * Tests for the common library: a device session talking to a socket instrument simulated on a
 * local thread, instrument settings filtered by firmware and licence options, firmware version
 * comparison, instrument round trips through arg arrays, the message bus, error string lookup and
 * zipping of collected logs. The test framework class below is named in the assembly attribute, so
 * xUnit builds it, and its constructor runs, before any test. Most tests build their own objects.
 * The settings test changes static StaticDataManager properties that stay set after it ends, and
 * the zipping test writes to the shared logger instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Keysight.BenchVue.Common.DefectReporter.LogInfo;
using Keysight.BenchVue.Common.DefectReporter.Resources;
using Keysight.BenchVue.Common.GenericProxy;
using Keysight.BenchVue.Common.GenericProxy.XMLProxy;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("Keysight.BenchVue.Tests.InstrumentResourceFirst", "Keysight.BenchVue.Tests")]

namespace Keysight.BenchVue.Tests
{
    /// <summary>
    /// Under Mono, InstrumentResource can't load once InstrumentIcon (it holds a WPF image) has failed to, as it does when
    /// the data types' scans of their assembly test each type; so InstrumentResource is loaded before any test runs.
    /// </summary>
    public class InstrumentResourceFirst : XunitTestFramework
    {
        public InstrumentResourceFirst(IMessageSink sink) : base(sink)
        {
            // RunClassConstructor runs the type's static initializer at this point; the runtime
            // runs a static initializer only once, so later uses of the type do not run it again.
            RuntimeHelpers.RunClassConstructor(typeof(InstrumentResource).TypeHandle);
        }
    }

    public class CommonUtilitiesTests
    {
        /// <summary>A socket instrument: answers the queries a device session sends, line by line.</summary>
        private static Thread RunInstrument(TcpListener listener)
        {
            // The thread serves one client and ends when that client closes its side, because
            // ReadLine then returns null. IsBackground keeps a thread still blocked in
            // AcceptTcpClient or ReadLine from holding the test process open.
            var thread = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string line, error = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // "BAD" gets no reply of its own; it only queues an error, which the next
                        // SYST:ERR? reports.
                        if (line == "BAD")
                            error = "-113,\"Undefined header\"\n";
                        // Replies: *IDN? gives an identity whose fourth field is "A.02.05-1";
                        // SYST:ERR? gives the queued error or a no-error line; DATA? gives the
                        // definite-length block "#15hello" (one length digit, length 5, then five
                        // bytes) ending in a newline; BLK? gives the same block with no newline.
                        // Any other line, such as CONF or WAIT?, gets no reply.
                        string reply = line == "*IDN?" ? "Maker,M100,SN1,A.02.05-1\n" : line == "SYST:ERR?" ? error ?? "+0,\"No error\"\n"
                            : line == "MEAS?" ? "1.25\n" : line == "DATA?" ? "#15hello\n" : line == "BLK?" ? "#15hello" : null;
                        // A SYST:ERR? query clears the queued error, so a second query reports no
                        // error.
                        error = line == "SYST:ERR?" ? null : error;
                        if (reply != null)
                            stream.Write(Encoding.ASCII.GetBytes(reply), 0, reply.Length);
                    }
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        [Fact]
        public void LicenceManagerRefusesSoTheReportHasNoSupportId()
        {
            // The test expects an empty string rather than null when no support ID is obtained.
            Assert.Equal(string.Empty, new Keysight.BenchVue.Common.DefectReporter.DefectReporter().Setup.SupportID);
        }

        [Fact]
        public void DeviceAnswersQueriesBlocksCommandErrorsAndTimeouts()
        {
            // Port 0 lets the operating system pick a free port; LocalEndpoint gives the chosen
            // one only after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Thread instrument = RunInstrument(listener);
            string rd = "TCPIP0::" + IPAddress.Loopback + "::" + ((IPEndPoint)listener.LocalEndpoint).Port + "::SOCKET";
            var device = Device.createDevice(new InstrumentResource(rd) { Instrument = new Instrument { Address = rd } }, false);

            device.Open();
            // The test expects VersionNo to be "02.05" when the identity's firmware field is
            // "A.02.05-1".
            Assert.Equal("02.05", device.VersionNo);
            Assert.Equal("1.25", device.Query("MEAS?"));
            Assert.Equal("hello", Encoding.ASCII.GetString(device.ReadIEEEBlock("DATA?")));
            Assert.Equal("hello", Encoding.ASCII.GetString(device.QueryIEEEBlockCustom("DATA?")));
            Assert.True(device.IsConnectionVISASockets(rd));
            Assert.True(device.IsConnectionVISAHiSlip("TCPIP0::host::hislip0::INSTR"));
            device.Command("CONF");
            // The simulated instrument answers nothing to BAD and queues -113 for SYST:ERR?, so
            // the test expects Command to surface that code in the exception.
            Assert.Equal(-113, Assert.Throws<BenchVueException>(() => device.Command("BAD")).ErrorCode);
            device.TimeoutMilliseconds = 200;
            // WAIT? gets no reply, so the read waits out the 200 ms timeout set just above and
            // must fail with the timeout code.
            Assert.Equal(CommonErrorCode.VI_ERROR_TMO, Assert.Throws<BenchVueException>(() => device.ReadFloatData("WAIT?")).ErrorCode);
            // BLK? returns the block without a trailing newline; the test expects the custom block
            // query to give up with a message naming three retries.
            Assert.Contains("after 3 retries", Assert.Throws<Exception>(() => device.QueryIEEEBlockCustom("BLK?")).Message);
            device.Close();
            // Closing the session closes the socket, so the instrument thread's ReadLine returns
            // null and the thread must end within five seconds.
            Assert.True(instrument.Join(5000));
            listener.Stop();
        }

        [Fact]
        public void InstrumentSettingsAreFilteredByFirmwareAndLicence()
        {
            // The settings file is read from the test assembly's folder. The three static
            // properties are set before Refresh, and the results show that Refresh reads them.
            StaticDataManager.SettingsFileName = Path.Combine(Path.GetDirectoryName(typeof(CommonUtilitiesTests).Assembly.Location), "InstrumentSettings.xml");
            StaticDataManager.InstrVersion = "2.5";
            // Options are given here separated by "|"; the second refresh below uses lower case
            // and commas.
            StaticDataManager.LicenseOptions = "ABC|DEF";
            StaticDataManager.Instance.Refresh();
            InstStaticData m101 = StaticDataManager.Instance.GetInstStaticData("M101");

            Assert.Equal(new[] { "1", "2" }, m101.Channels);
            Assert.Equal(4, m101.GetProperty("Range").SupportedValues.Length);
            // With firmware 2.5 and options ABC and DEF, the test expects Rate and Trigger to be
            // filtered out while Resolution inside the Voltage block stays.
            Assert.Null(m101.GetProperty("Rate"));
            Assert.Null(m101.GetProperty("Trigger"));
            Assert.NotNull(m101.GetSettingBlock("Voltage").GetProperty("Resolution"));

            StaticDataManager.LicenseOptions = "abc,trg";
            StaticDataManager.Instance.Refresh();
            // Only the option list changed, so adding "trg" is what brings Trigger into the
            // refreshed settings.
            Assert.NotNull(StaticDataManager.Instance.GetInstStaticData("M101").GetProperty("Trigger"));
        }

        [Fact]
        public void FirmwareComparesSegmentsAsNumbers()
        {
            // Segments compare as numbers: 10 is greater than 9, so "1.10" passes, where a plain
            // string comparison would put it below "1.9".
            Assert.True(Instrument.IsFWGreaterThanOrEqualTo("1.10", "1.9"));
            // "1.2.3" against "1.3": 2 is less than 3 at the second segment, so the result is
            // false.
            Assert.False(Instrument.IsFWGreaterThanOrEqualTo("1.2.3", "1.3"));
            // "1.2" against "1.2.3": the test expects a version equal on all shared segments to
            // count as greater or equal, even though it is shorter.
            Assert.True(Instrument.IsFWGreaterThanOrEqualTo("1.2", "1.2.3"));
        }

        [Fact]
        public void InstrumentRoundTripsThroughArgMap()
        {
            var connection = new Connection { VISAAddress = "USB0::1::2::INSTR", IOType = IOType.USB, Aliases = new ObservableCollection<string> { "scope" } };
            var instrument = new Instrument { ModelNumber = "M100", FirmwareVersion = "A.02.05", IsFavorite = true, Connections = new ObservableCollection<Connection> { connection } };

            Instrument back = Instrument.FromArgArray(instrument.ToArgArray());

            Assert.Equal("M100", back.ModelNumber);
            Assert.Equal("A.02.05", back.FirmwareVersion);
            Assert.True(back.IsFavorite);
            Assert.Equal(IOType.USB, back.Connections[0].IOType);
            Assert.Equal("USB0::1::2::INSTR", back.Connections[0].VISAAddress);
            Assert.Equal(new[] { "scope" }, back.Connections[0].Aliases);
        }

        [Fact]
        public void ConnectionWithoutAliasesCopies()
        {
            var copy = new Connection();
            // The source leaves Aliases unset, and the test expects CopyTo still to copy the
            // address.
            new Connection { VISAAddress = "USB0::1::2::INSTR" }.CopyTo(copy);
            Assert.Equal("USB0::1::2::INSTR", copy.VISAAddress);
        }

        [Fact]
        public void HandlerThatUnsubscribesItselfLetsTheOthersRun()
        {
            var bus = new Keysight.BenchVue.Common.TypeSystem.MessageBus();
            var got = new List<string>();
            Action<string> once = null;
            // The handler removes itself while Publish is running; the test expects the handler
            // subscribed after it still to receive the message, and the handlers to run in
            // subscription order.
            once = m => { got.Add("once"); bus.Unsubscribe(once); };
            bus.Subscribe(once);
            bus.Subscribe<string>(m => got.Add(m));
            bus.Publish("next");
            Assert.Equal(new[] { "once", "next" }, got);
        }

        [Fact]
        public void ErrorStringsComeFromTheCommonTableThenTheApp()
        {
            // Error -10003 is looked up both as the string key "-10003" and through the static
            // integer overload, and both must give the same text.
            Assert.StartsWith("Can not save to file", CommonStringProvider.Instance.AppErrorMsgProvider.GetString("-10003"));
            Assert.StartsWith("Can not save to file", ErrorMessageProvider.GetErrorString(-10003));
            var withApp = new ErrorMessageProvider(DefectReporterStringProvider.Instance.AppStringProvider);
            // A provider built with the app's string provider finds app-only keys, while the
            // default provider returns null for the same key.
            Assert.Equal("Email Failed", withApp.GetString("STR_EmailFailDialogTitle"));
            Assert.Null(new ErrorMessageProvider().GetString("STR_EmailFailDialogTitle"));
        }

        [Fact]
        public void DefectReportZipsTheCollectedLogsAndHasAnEmailText()
        {
            // TEMP is set from the platform's temp path only where the environment does not define
            // it.
            if (Environment.GetEnvironmentVariable("TEMP") == null)
                Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            // Writing one entry makes sure the logger's file exists before the list of log files
            // is taken.
            BenchVueLogger.Instance.Log("defect report test");
            List<string> files = new List<string>(LogFiles.GetAllFiles);
            Assert.Contains(files, f => Path.GetFileName(f) == Path.GetFileName(BenchVueLogger.Instance.LogFilePath));

            string zipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            using (var zipper = new Zipper())
                zipper.ZipFiles(files, zipPath);
            using (Package zip = Package.Open(zipPath, FileMode.Open, FileAccess.Read))
                Assert.Contains(zip.GetParts(), p => p.Uri.ToString() == "/" + Path.GetFileName(BenchVueLogger.Instance.LogFilePath).Replace(" ", "_"));
            File.Delete(zipPath);
            // A file name met twice cannot go into the archive, and the caller is told so.
            using (var zipper = new Zipper())
                Assert.ThrowsAny<Exception>(() => zipper.ZipFiles(files.Concat(files).ToList(), zipPath));
            // Removes any archive left by the failed attempt.
            File.Delete(zipPath);

            string intro = DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_EmailMessageWithoutScreenshot");
            // The email text is a format string whose {0} placeholder takes a name.
            Assert.Contains("{0} has encountered a problem", intro);
        }
    }
}
