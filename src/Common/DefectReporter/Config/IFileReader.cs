/*
 * Reads the whole content of a named file and returns it as one string.
 */
using System.Xml.Serialization;

namespace Keysight.BenchVue.Common.DefectReporter.Config
{
    interface IFileReader
    {
        string ReadAll(string fileName);
    }
}
