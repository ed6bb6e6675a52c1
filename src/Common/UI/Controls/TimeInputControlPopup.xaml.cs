/*
 * A legend shown above the time box while editing. Its label switches between two localized format
 * strings depending on whether milliseconds are shown.
 */
using Keysight.BenchVue.Common.Resources;
using System.Windows;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public partial class TimeInputControlPopup : UserControl
    {
        public TimeInputControlPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is true, so setting true on a new instance raises no change and the label
        /// keeps its markup text. Only a real change runs HandleMilliseconds.
        /// </summary>
        public static readonly DependencyProperty IsMillisecondsEnabledProperty =
                DependencyProperty.Register("IsMillisecondsEnabled",
                    typeof(bool),
                    typeof(TimeInputControlPopup),
                    new UIPropertyMetadata(true, HandleIsMillisecondsEnabledChanged));

        public bool IsMillisecondsEnabled
        {
            get { return (bool)GetValue(IsMillisecondsEnabledProperty); }
            set { SetValue(IsMillisecondsEnabledProperty, value); }
        }

        public static void HandleIsMillisecondsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as TimeInputControlPopup).HandleMilliseconds((bool)args.NewValue);
        }

        private void HandleMilliseconds(bool newValue)
        {
            // Writes the matching legend string into the Label element defined in the markup.
            if (newValue)
            {
                Label.Text = TimeWithMiliSecString;
            }
            else
            {
                Label.Text = TimeWithoutMiliSecString;
            }
        }

        #region UI Strings
        public string TimeWithMiliSecString
        {
            get
            {
                // Looked up on every read, so each change picks up the string the provider
                // currently returns.
                return CommonStringProvider.Instance.AppStringProvider.GetString("TimeWithMiliSecString");
            }
        }

        public string TimeWithoutMiliSecString
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("TimeWithoutMiliSecString");
            }
        }
        #endregion
    }
}
