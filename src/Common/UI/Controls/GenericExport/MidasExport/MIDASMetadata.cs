/*
 * Holds one name/value metadata row for the MIDAS export dialog. Both properties raise change
 * notifications so bound editors stay in step. Each row also exposes the export view model's
 * shared static row collection, so a row's bindings can reach the whole table.
 */
namespace Keysight.BenchVue.Common.UI.Controls.GenericExport.MidasExport
{
    using Keysight.BenchVue.Common.TypeSystem;
    using System.Collections.ObjectModel;
    public class MIDASMetadata : ViewModelBase
    {
        string _PropertyName = "";
        string _PropertyValue = "";
        /// <summary>
        /// Returns the same static collection instance for every row, not a per-row copy.
        /// </summary>
        public ObservableCollection<MIDASMetadata> MidasData1 => MidasExportViewModel.MidasData;

        public string PropertyName
        {
            get
            {
                return _PropertyName;
            }
            set
            {
                if (_PropertyName != value)
                {
                    _PropertyName = value;
                }
                // Raised on every set, even when the value is unchanged.
                this.RaiseChanged(() => this.PropertyName);
            }
        }
        public string PropertyValue
        {
            get
            {
                return _PropertyValue;
            }
            set
            {
                if (_PropertyValue != value)
                {
                    _PropertyValue = value;
                }
                // As with PropertyName, this notification fires on every assignment, including
                // ones that leave the value as it was.
                this.RaiseChanged(() => this.PropertyValue);
            }
        }
    }
}
