using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Keysight.BenchVue.Common.DefectReporter.LogInfo;
using Keysight.BenchVue.Common.DefectReporter.Resources;
using Keysight.BenchVue.Common.GenericProxy;
using Keysight.BenchVue.Common.GenericProxy.XMLProxy;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using Xunit;

namespace Keysight.BenchVue.Tests
{
    public class CommonUtilitiesTests
    {
        [Fact]
        public void LicenceManagerRefusesSoTheReportHasNoSupportId()
        {
            Assert.Equal(string.Empty, new Keysight.BenchVue.Common.DefectReporter.DefectReporter().Setup.SupportID);
        }

        [Fact]
        public void InstrumentSettingsAreFilteredByFirmwareAndLicence()
        {
            StaticDataManager.SettingsFileName = Path.Combine(Path.GetDirectoryName(typeof(CommonUtilitiesTests).Assembly.Location), "InstrumentSettings.xml");
            StaticDataManager.InstrVersion = "2.5";
            StaticDataManager.LicenseOptions = "ABC|DEF";
            StaticDataManager.Instance.Refresh();
            InstStaticData m101 = StaticDataManager.Instance.GetInstStaticData("M101");

            Assert.Equal(new[] { "1", "2" }, m101.Channels);
            Assert.Equal(4, m101.GetProperty("Range").SupportedValues.Length);
            Assert.Null(m101.GetProperty("Rate"));
            Assert.Null(m101.GetProperty("Trigger"));
            Assert.NotNull(m101.GetSettingBlock("Voltage").GetProperty("Resolution"));

            StaticDataManager.LicenseOptions = "abc,trg";
            StaticDataManager.Instance.Refresh();
            Assert.NotNull(StaticDataManager.Instance.GetInstStaticData("M101").GetProperty("Trigger"));
        }

        [Fact]
        public void FirmwareComparesSegmentsAsNumbers()
        {
            Assert.True(Instrument.IsFWGreaterThanOrEqualTo("1.10", "1.9"));
            Assert.False(Instrument.IsFWGreaterThanOrEqualTo("1.2.3", "1.3"));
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
        public void ErrorStringsComeFromTheCommonTableThenTheApp()
        {
            Assert.StartsWith("Can not save to file", CommonStringProvider.Instance.AppErrorMsgProvider.GetString("-10003"));
            Assert.StartsWith("Can not save to file", ErrorMessageProvider.GetErrorString(-10003));
            var withApp = new ErrorMessageProvider(DefectReporterStringProvider.Instance.AppStringProvider);
            Assert.Equal("Email Failed", withApp.GetString("STR_EmailFailDialogTitle"));
            Assert.Null(new ErrorMessageProvider().GetString("STR_EmailFailDialogTitle"));
        }

        [Fact]
        public void DefectReportZipsTheCollectedLogsAndHasAnEmailText()
        {
            if (Environment.GetEnvironmentVariable("TEMP") == null)
                Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            BenchVueLogger.Instance.Log("defect report test");
            List<string> files = new List<string>(LogFiles.GetAllFiles);
            Assert.Contains(files, f => Path.GetFileName(f) == Path.GetFileName(BenchVueLogger.Instance.LogFilePath));

            string zipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            using (var zipper = new Zipper())
                zipper.ZipFiles(files, zipPath);
            using (Package zip = Package.Open(zipPath, FileMode.Open, FileAccess.Read))
                Assert.Contains(zip.GetParts(), p => p.Uri.ToString() == "/" + Path.GetFileName(BenchVueLogger.Instance.LogFilePath).Replace(" ", "_"));
            File.Delete(zipPath);

            string intro = DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_EmailMessageWithoutScreenshot");
            Assert.Contains("{0} has encountered a problem", intro);
        }
    }
}
