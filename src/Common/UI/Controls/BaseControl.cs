using System.ComponentModel;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// BaseControl inherits from usercontrol and implements the interface IControl, ILoader and INotifyPropertyChanged.
    /// Anything that is added to the BenchVue framework must implement this class.  Noted it doesn't have to derive from
    /// this class but it must implement IControl and ILoader.  If it wants asynchronous updates in the property region of
    /// the framework it must implement INotifyPropertyChanged.
    /// </summary>
    public class BaseControl : UserControl, IControl, ILoader, INotifyPropertyChanged
    {
        #region members

        /// <summary>
        /// The e control type
        /// </summary>
        private enumControlType _eControlType;
        /// <summary>
        /// The n key, used when adding a controls, views for reference
        /// </summary>
        private int _nKey = -1;
        /// <summary>
        /// For the property region when adding a control or data view this is the title you will see
        /// </summary>
        private string topBanner = "";

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseControl"/> class.
        /// </summary>
        public BaseControl()
        {
        }

        /// <summary>
        /// Parameters the changed handler.
        /// </summary>
        /// <param name="loader">The loader.</param>
        public virtual void ParamChangedHandler(Loader loader)
        {
            // The only effect is the read of the virtual Loader property, so a derived class that
            // overrides its getter has that getter run on every parameter change. Loader stays
            // null until set, and ControlHolder treats null as the back-compat case, reading
            // LaunchWidth, LaunchHeight, the minimum sizes and IsResizable straight from this
            // control.
            Loader l = Loader; // This will need to call set in the magic base which calls load.
        }

        /// <summary>
        /// Disposes me.
        /// </summary>
        public virtual void DisposeMe()
        {
        }
        #endregion
        #region IControl extension Implementation

        /// <summary>
        /// Gets or sets the type of the control.  This is used by the framework to know the control type for a particular instance.
        /// </summary>
        /// <value>
        /// The type of the control.
        /// </value>
        public enumControlType ControlType { get { return _eControlType; } set { _eControlType = value; } }
        /// <summary>
        /// Gets or sets the unique key.  This is used by the system to keep track of a particular control via the results attribute.
        /// </summary>
        /// <value>
        /// The unique key.
        /// </value>
        public int UniqueKey { get { return _nKey; } set { _nKey = value; } }

        #endregion

        #region ILoader Implementation

        /// <summary>
        /// Gets or sets the loader.  The loader defaults to the system reseting it to the default view so this method when getting
        /// the loader must call set.  This in turn sets up the loader to call load so these properties can be overrided and set the default
        /// values.
        /// </summary>
        /// <value>
        /// The loader.
        /// </value>
        public virtual Loader Loader { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// This is a pass through of Loader.Title.
        /// </summary>
        public string TopBanner { get { return topBanner; } set { topBanner = value; OnPropertyChanged("TopBanner"); } }

        /// <summary>
        /// Gets or sets the height when this is initially launched on in a views frame for example.
        /// </summary>
        /// <value>
        /// The height to launch in.
        /// </value>
        public double LaunchHeight { get; set; }
        /// <summary>
        /// Gets or sets the width when this is initially launched on in a views frame for example.
        /// </summary>
        /// <value>
        /// The width to launch in.
        /// </value>
        public double LaunchWidth { get; set; }
        /// <summary>
        /// Gets or sets the height of the min control.
        /// </summary>
        /// <value>
        /// The height of the min control.
        /// </value>
        public double MinControlHeight { get; set; }
        /// <summary>
        /// Gets or sets the width of the min control.
        /// </summary>
        /// <value>
        /// The width of the min control.
        /// </value>
        public double MinControlWidth { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this control is resizable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this control is resizable; otherwise, <c>false</c>.
        /// </value>
        public bool IsResizable { get; set; }
        #endregion

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a subscriber removed on another thread
            // between the check and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscribers, nothing is raised.
            if (handler != null)
            {
                // The name must match the property exactly for bindings to refresh. TopBanner
                // passes a literal, so renaming that property means changing the string as well.
                // LaunchHeight, LaunchWidth, the minimum sizes and IsResizable raise nothing, so
                // bindings never see later changes to them.
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion
    }
}
