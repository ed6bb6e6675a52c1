/*
 * Holds chart settings for binding: horizontal gain and offset as text plus an auto-scroll flag.
 * Each setter stores the value and then raises a change notification with the property's name,
 * even when the new value equals the old one.
 */
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel

{
    public class ChartSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Gain and offset are kept as strings, so no numeric parsing or range check happens here.
        /// </summary>
        private string horizontalGain;
        private string horizontalOffset;
        private bool isAutoScrollEnabled;

        public string HorizontalGain
        {
            get => this.horizontalGain;
            set
            {
                this.horizontalGain = value;
                this.OnPropertyChanged("HorizontalGain");
            }
        }

        public string HorizontalOffset
        {
            get => this.horizontalOffset;
            set
            {
                this.horizontalOffset = value;
                this.OnPropertyChanged("HorizontalOffset");
            }
        }

        public bool IsAutoScrollEnabled
        {
            get => this.isAutoScrollEnabled;
            set
            {
                this.isAutoScrollEnabled = value;
                this.OnPropertyChanged("IsAutoScrollEnabled");
            }
        }
    }
}
