using System.ComponentModel;
using System.Windows.Controls;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Base Control Properities class, implements the interfaces
    ///     IControlProperities - because this is the control interface for the PropertiesRegion Control
    ///     ILoader - for the a View Model like behavior (e.g. we want to know when the control is loaded/updated, then do something with the new loader data)
    ///     INotifyPropertyChanged - since basically a middle man control we accept the parameter we forward the parameter the underlying control (deriving), i.e. we hold the loader and provide accessors to said values
    /// </summary>
    public class BaseCtrlProperties : UserControl, IControlProperties, ILoader, INotifyPropertyChanged
    {
        #region private variables
        /// <summary>
        /// our typing so we know what we are working with
        /// </summary>
        private enumControlType _eControlType;
        /// <summary>
        /// our loader to talk to the framework
        /// </summary>
        private Loader oLoader = new Loader();
        /// <summary>
        /// our prop changed delegate (member of the framework), so we don't think we know what we're doing
        /// </summary>
        public ParamChangedDelegate paramChangedDelegate = null;
        /// <summary>
        /// title for the properties region
        /// </summary>
        private string _TopBanner = null;
        /// <summary>
        /// The key that the framework uses for managing it's internal state
        /// </summary>
        private int _nKey = -1;
        #endregion

        #region Constructor
 
        /// <summary>
        /// empty constructor
        /// </summary>
        public BaseCtrlProperties()
        {
        }

        /// <summary>
        /// this should be overriden by the deriving control, do a lazy init of our control
        /// </summary>
        public virtual void InitializePropertyControl()
        {
            
        }

        /// <summary>
        /// this is called when the framework wants means the properties region is changing and the control is removed from memory. Please do
        /// a = null to anything that needs cleaning up. Base does nothing since we don't know much of anything
        /// </summary>
        public virtual void DisposeMe()
        {

        }

        #endregion
        #region extenedIControlProperties Implementation

        /// <summary>
        /// Plain backing field; changing it raises no notification.
        /// </summary>
        public enumControlType ControlType { get { return _eControlType; } set { _eControlType = value; } }

        /// <summary>
        /// Used by the framework to register this control to assoicate values back and forth.
        /// </summary>
        public int UniqueKey 
        {
            // Holds -1 until a key is set.
            get { return _nKey; }
            set { _nKey = value; }
        }
        #endregion
        #region ILoader Implementation
        /// <summary>
        /// Gets or sets the loader, so we can act like a viewmodel
        /// </summary>
        /// <value>
        /// The loader.
        /// </value>
        public Loader Loader
        {
            // Starts as a new Loader, so it is not null unless null is assigned. BaseControl is
            // different: its Loader starts as null.
            get { return oLoader; }
            // Replacing the loader raises nothing and leaves TopBanner unchanged.
            set { oLoader = value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This is a pass through of Loader.Title
        /// </summary>
        public string TopBanner { get { return _TopBanner; } 
            set
            {
                // The notification fires on every set, even when the value is the same.
                _TopBanner = value;
                // The literal must match the property name for bindings to refresh.
                NotifyPropertyChanged("TopBanner");
            }
        }
        #endregion
        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the property changed.
        /// </summary>
        /// <param name="info">The info.</param>
        private void NotifyPropertyChanged(string info)
        {
            // This method is private, so deriving controls cannot use it to raise PropertyChanged
            // for their own properties. With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
