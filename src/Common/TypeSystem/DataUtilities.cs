using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Converts between lists and the fabric's ArgList, and finds chart sample indices
    /// (DataUtilities.Chart.cs beside the chart model). A null list converts to null.
    /// </summary>
    public partial class DataUtilities
    {
        private static readonly DataUtilities _instance = new DataUtilities();

        public static DataUtilities Instance { get { return _instance; } }

        public ArgList ConvertToArgList<T>(IEnumerable<T> items)
        {
            if (items == null)
                return null;
            var list = new ArgList();
            foreach (T item in items)
                list.Add(item);
            return list;
        }

        public List<T> ConvertArgListToGenericList<T>(ArgList list)
        {
            return list == null ? null : list.Cast<object>().Select(o => (T)o).ToList();
        }

        public ObservableCollection<T> ConvertArgListToObservableCollection<T>(ArgList list)
        {
            return list == null ? null : new ObservableCollection<T>(ConvertArgListToGenericList<T>(list));
        }
    }
}
