using System;
using System.ComponentModel;

namespace Keysight.BenchVue.Common.UI.ErrorManager
{
    /// <summary>
    /// One notification: the anchor tag of the control it belongs to, its severity, text and time.
    /// IsVisible follows the notification list's severity filter.
    /// </summary>
    public class NotificationMessageModel : INotifyPropertyChanged
    {
        private bool _isVisible = true;

        public NotificationMessageModel()
        {
            DateTime = DateTime.Now;
        }

        public NotificationMessageModel(string anchorTag, CommonErrorSeverity severity, string message) : this()
        {
            AnchorTag = anchorTag;
            Severity = severity;
            Message = message;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string AnchorTag { get; set; }
        public CommonErrorSeverity Severity { get; set; }
        public string Message { get; set; }
        public DateTime DateTime { get; set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisible"));
            }
        }
    }
}
