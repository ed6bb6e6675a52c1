/*
 * Holds one feedback menu entry whose click raises FilterSelectionEvent instead of keeping a
 * lasting selection. ClickCommand sets IsSelected to true, and the setter notifies subscribers
 * with this option as sender, then resets the flag to false so the same entry can fire again.
 */
using System;
using System.Windows.Automation;
using System.Windows.Input;

namespace Keysight.BenchVue.Common.UI.Controls
{
    using System.ComponentModel;
    using TypeSystem;

    /// <summary>
    /// Feedback Option class
    /// </summary>
    public class FeedbackOption : ViewModelBase
    {
        /// <summary>
        /// Raised on every IsSelected assignment, true or false, with null event arguments.
        /// </summary>
        public event EventHandler FilterSelectionEvent;
        public FeedbackOptionType FeedbackOptionType;
        public string Header { get; set; }
        public string Description { get; set; }
        public string ImagePath { get; set; }

        private ICommand clickCommand;
        public ICommand ClickCommand
        {
            get
            {
                if (this.clickCommand == null)
                {
                    // Created on first read and reused afterwards; the command parameter is
                    // ignored.
                    this.clickCommand = new RelayCommand(param => this.HandleClickCommand());
                }
                return this.clickCommand;
            }
        }

        private void HandleClickCommand()
        {
            this.IsSelected = true;
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Handlers reading IsSelected during the event see the assigned value; afterwards
                // it always reads false.
                _isSelected = value;
                if (FilterSelectionEvent != null)
                {
                    FilterSelectionEvent(this, null);
                }

                // Reset IsSelected state
                _isSelected = false;
            }
        }
    }
}
