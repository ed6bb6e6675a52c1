using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// This class is used to extend the functionality of buttons so that they can be added
    /// to our framework.  Buttons in the framework are added from the DeploymentManifest.xml file.
    /// Once a button is added to the framework on save and restore it descerializes the button and casts it
    /// to the interface IButton.  The IButton interface is an extension of IControl.  IControl is an interface
    /// that is implemented by everything that can be added to the framework. So buttons, versus tables, or views.
    /// </summary>
    public class BaseButton : Button, IButton2AddControl
    {
        /// <summary>
        /// Gets or sets the type of the control in this case Button.
        /// </summary>
        /// <value>
        /// The type of the control.
        /// </value>
        public enumControlType ControlType { get; set; }

        /// <summary>
        /// Gets or sets the unique key for the button.
        /// </summary>
        /// <value>
        /// The unique key.
        /// </value>
        public int UniqueKey { get; set; }
    }
}
