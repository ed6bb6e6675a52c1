using System.IO;
using DefectReportingPresentation.DataStructures;

namespace Keysight.BenchVue.Common.DefectReporter.Config
{
    /// <summary>
    /// Reads the configuration file of the app set on the report (its assembly's .config) into the
    /// report, for the configuration tab. An app without one leaves it empty.
    /// </summary>
    public class ConfigReader
    {
        private readonly DefectReportInfo _reportInfo;
        private readonly IFileReader _fileReader = new FileReader();

        public ConfigReader(DefectReportInfo reportInfo)
        {
            _reportInfo = reportInfo;
        }

        public void ReadConfig()
        {
            string configFile = _reportInfo.AppAssembly.Location + ".config";
            if (File.Exists(configFile))
                _reportInfo.ConfigFileAsXml = _fileReader.ReadAll(configFile);
        }
    }
}
