/*
 * Holds an assembly name and version as a pair of strings. The constructor sets both, and either
 * can be changed later through its property without any check.
 */
namespace Keysight.BenchVue.Common.DefectReporter
{
    public class AssemblyInfoModel
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        } 
        private string _version;

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public AssemblyInfoModel(string name, string version)
        {
            _name = name;
            _version = version;
        }
    }
}
