namespace Keysight.BenchVue.Common.UI.Controls
{
    #region Import Directives

    using System.Windows;
    using Keysight.BenchVue.Common.UI.ErrorManager;
    using Keysight.BenchVue.Common.TypeSystem;

    #endregion   

    /// <summary>
    /// Flag properties the user hides or shows which are expressed in the NotificationCenter.
    /// </summary>
    public class NotificationsFilterFlags : ViewModelBase
    {
        #region Private Data

        private bool _ShowMessages;
        private bool _ShowWarnings;
        private bool _ShowErrors;

        #endregion

        #region  Properties

        /// <summary>
        /// Gets or sets the flag for wether to show standard notification Messsages.
        /// </summary>
        public bool ShowMessages
        {
            get { return _ShowMessages; }

            set
            {
                // Every set raises a change notification, even when the value is unchanged. The
                // other two flags behave the same way.
                _ShowMessages = value;
                RaiseChanged(() => ShowMessages);
            }
        }

        /// <summary>
        /// Gets or sets the flag for wether to show standard notification Warnings.
        /// </summary>
        public bool ShowWarnings
        {
            get { return _ShowWarnings; }

            set
            {
                _ShowWarnings = value;
                RaiseChanged(() => ShowWarnings);
            }
        }

        /// <summary>
        /// Gets or sets the flag for wether to show standard notification Errors.
        /// </summary>
        public bool ShowErrors
        {
            get { return _ShowErrors; }

            set
            {
                _ShowErrors = value;
                RaiseChanged(() => ShowErrors);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Construct and initialize a NotificationFilterFlags instance.
        /// </summary>
        public NotificationsFilterFlags()
        {
            // All three severities are shown by default. The chained assignment sets ShowMessages
            // first, then ShowWarnings, then ShowErrors, and each raises its own notification.
            ShowErrors = ShowWarnings = ShowMessages = true;
        }

        #endregion
    }
}
