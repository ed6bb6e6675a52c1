/*
 * Holds the bindable state of one bottom-ribbon menu entry: its text, tooltip, enabled flag,
 * command and a list of child entries of the same type. Each property setter stores the value
 * first and then raises a change notification through the base class, so bound views read the new
 * value. SubMenuItems raises no notification, so replacing that collection after binding is not
 * announced.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.ViewModels
{
    public class BottomRibbonMenuItemViewModel : ViewModelBase
    {
        private bool _MenuItemEnable;

        public bool MenuItemEnable
        {
            get => _MenuItemEnable;
            set
            {
                _MenuItemEnable = value;
                RaiseChanged(() => MenuItemEnable);
            }
        }

        private string _MenuItemText;

        public string MenuItemText
        {
            get { return _MenuItemText; }
            set
            {
                _MenuItemText = value;
                RaiseChanged(() => MenuItemText);
            }
        }

        private string _MenuItemToolTip;

        public string MenuItemToolTip
        {
            get { return _MenuItemToolTip; }
            set
            {
                _MenuItemToolTip = value;
                RaiseChanged(() => MenuItemToolTip);
            }
        }

        /// <summary>
        /// Starts out null because neither constructor creates it.
        /// </summary>
        public ObservableCollection<BottomRibbonMenuItemViewModel> SubMenuItems { get; set; }

        private ICommand _MenuItemCommand;

        public ICommand MenuItemCommand
        {
            get { return _MenuItemCommand; }
            set
            {
                _MenuItemCommand = value;
                RaiseChanged(() => MenuItemCommand);

            }

        }

        /// <summary>
        /// Leaves MenuItemToolTip and SubMenuItems null, and the item is enabled unless IsEnable is
        /// passed as false.
        /// </summary>
        public BottomRibbonMenuItemViewModel(string itemText, ICommand itemCommand, bool IsEnable = true)
        {
            this.MenuItemText = itemText;
            this.MenuItemCommand = itemCommand;
            this.MenuItemEnable = IsEnable;
        }

        /// <summary>
        /// Does the same as the shorter constructor, but also sets the tooltip.
        /// </summary>
        public BottomRibbonMenuItemViewModel(string itemText, string tooltip, ICommand itemCommand, bool IsEnable = true)
        {
            this.MenuItemText = itemText;
            this.MenuItemToolTip = tooltip;
            this.MenuItemCommand = itemCommand;
            this.MenuItemEnable = IsEnable;
        }
    }
}
