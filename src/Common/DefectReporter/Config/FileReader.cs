using System.IO;

namespace Keysight.BenchVue.Common.DefectReporter.Config
{
    /// <summary>
    /// Use to read file
    /// </summary>
    class FileReader : IFileReader
    {
        public string ReadAll(string fileName)
        {
            // Reads the whole file at once; File.ReadAllText detects the encoding from a byte
            // order mark, else UTF-8.
            return File.ReadAllText(fileName);
        }
    }
}
