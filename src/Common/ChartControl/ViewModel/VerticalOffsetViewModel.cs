/*
 * Carries bindable state for a vertical offset display: two visibilities and a content value for a
 * second label. Each setter stores the value and raises a change notification.
 */
using System.Windows;
using System.Windows.Threading;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel
{
    public class VerticalOffsetViewModel : ViewModelBase
    {
        private Visibility groundVisibility;
        private Visibility label2Visibility;
        private object label2Content;

        public Visibility GroundVisibility
        {
            get { return groundVisibility; }
            set { groundVisibility = value; RaiseChanged(() => GroundVisibility); }
        }

        public Visibility Label2Visibility
        {
            get { return label2Visibility; }
            set { label2Visibility = value; RaiseChanged(() => Label2Visibility); }
        }

        /// <summary>
        /// Typed as object, so it accepts any content, such as text or an element.
        /// </summary>
        public object Label2Content
        {
            get { return label2Content; }
            set { label2Content = value;  RaiseChanged(() => Label2Content); }
        }
    }
}
