/*
 * Holds one row of exception details as strings: an ID, a level, an exception type and a method.
 */
namespace Keysight.BenchVue.Common.DefectReporter
{
    class ExceptionInfoModel
    {
        private string _level;
        public string Level
        {
            get { return _level; }
            set { _level = value; }
        }

        private string _type;
        public string ExceptionType
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _target;
        public string Method
        {
            get { return _target; }
            set { _target = value; }
        }

        private string _id;
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The numeric id becomes its decimal string, for example 3 gives "3", and any null level,
        /// type or target is stored as "N/A", so none of those three starts out null.
        /// </summary>
        public ExceptionInfoModel(int id,string level, string type, string target)
        {
            _id = id.ToString();
            _level = level == null ? "N/A" : level;
            _type = type == null ? "N/A" : type;
            _target = target == null ? "N/A" : target;
        }
    }
}
