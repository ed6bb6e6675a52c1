/*
 * A bindable view model for one bench instrument that copies fields from an InstrumentResource
 * into properties, each of which raises a change notification through ViewModelBase.RaiseChanged.
 * The resource is read only in the constructor, so later updates must be pushed in through the
 * setters. The parameterless constructor leaves every property at its default. The command, the
 * title, the connection state, the version, the number and the enable flags are never set here, so
 * callers must assign them.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Keysight.BenchVue.Common.UI.Controls
{
  public class GenericBenchInstrumentViewModel : ViewModelBase
  {
    #region constructors

    public GenericBenchInstrumentViewModel()
    {
    }

    /// <summary>
    /// instr and instr.Instrument must both be non-null, because both are dereferenced. Each value
    /// is assigned through its property, so every line below raises a change notification during
    /// construction.
    /// </summary>
    public GenericBenchInstrumentViewModel(InstrumentResource instr)
    {
      instrumentResource = instr;

      InstrumentCategory = instr.InstrumentClass;
      InstrumentModelNumber = instr.Instrument.ModelNumber;

      // The icon is optional; without one, ImageSource stays null.
      if (instr.Icon != null)
        ImageSource = instr.Icon.Image;


      IsAbleToConnect = instr.IsAbleToConnect;
      IsConnecting = instr.IsConnecting;
      WasConnectionAttempted = instr.WasConnectionAttempted;
      IsIdentified = instr.IsIdentified;
      // Both InstrumentAddress and ResourceDescriptors receive the same ResourceDescriptor string.
      InstrumentAddress = instr.ResourceDescriptor;
      ResourceDescriptors = instr.ResourceDescriptor;
      Alias = instr.Alias;
      Instrument = instr.Instrument;
    }

    #endregion

    #region Properties

    /// <summary>
    /// The resource the property values were copied from.
    /// </summary>
    private InstrumentResource instrumentResource;
    /// <summary>
    /// As with every setter in this class, the new value is stored and a notification is raised
    /// without comparing it to the old one, so assigning an equal value still notifies bindings.
    /// </summary>
    public ICommand ConnectDisconnectCommand
    {
      get { return _ConnectDisconnectCommand; }
      set
      {
        _ConnectDisconnectCommand = value;
        this.RaiseChanged(() => this.ConnectDisconnectCommand);
      }
    }
    private ICommand _ConnectDisconnectCommand;

    public bool IsConnectDisconnectEnabled
    {
      get { return _IsConnectDisconnectEnabled; }
      set
      {
        _IsConnectDisconnectEnabled = value;
        this.RaiseChanged(() => this.IsConnectDisconnectEnabled);
      }
    }
    private bool _IsConnectDisconnectEnabled;



    public Keysight.BenchVue.Common.TypeSystem.Instrument Instrument
    {
      get { return _Instrument; }
      set
      {
        _Instrument = value;
        this.RaiseChanged(() => this.Instrument);
      }
    }
    private Keysight.BenchVue.Common.TypeSystem.Instrument _Instrument;

    public string InstrumentTitle
    {
      get { return instrumentTitle; }
      set
      {
        instrumentTitle = value;
        this.RaiseChanged(() => this.InstrumentTitle);
      }
    }

    public string InstrumentCategory
    {
      get { return instrumentCategory; }
      set
      {
        instrumentCategory = value;
        this.RaiseChanged(() => this.InstrumentCategory);
      }
    }

    public BitmapSource ImageSource
    {
      get { return imageSource; }
      set
      {
        imageSource = value;
        this.RaiseChanged(() => this.ImageSource);
      }
    }

    public string InstrumentAddress
    {
      get { return _InstrumentAddress; }
      set
      {
        _InstrumentAddress = value;
        this.RaiseChanged(() => this.InstrumentAddress);
      }
    }


    /// <summary>
    /// The constructor leaves this at the default value of ConnectionStates until a caller sets it.
    /// </summary>
    public ConnectionStates ConnectionState
    {
      get { return _ConnectionState; }
      set
      {
        _ConnectionState = value;
        this.RaiseChanged(() => this.ConnectionState);
      }
    }

    public bool IsAbleToConnect
    {
      get { return isAbleToConnect; }
      set
      {
        isAbleToConnect = value;
        this.RaiseChanged(() => this.IsAbleToConnect);
      }
    }

    public bool IsIdentified
    {
      get { return isIdentified; }
      set
      {
        isIdentified = value;
        this.RaiseChanged(() => this.IsIdentified);
      }
    }

    public bool WasConnectionAttempted
    {
      get { return wasConnectionAttempted; }
      set
      {
        wasConnectionAttempted = value;
        this.RaiseChanged(() => this.WasConnectionAttempted);
      }
    }

    public bool IsConnecting
    {
      get { return isConnecting; }
      set
      {
        isConnecting = value;
        this.RaiseChanged(() => this.IsConnecting);
      }
    }

    public string VersionSupported
    {
      get { return _VersionSupported; }
      set
      {
        _VersionSupported = value;
        this.RaiseChanged(() => this.VersionSupported);
      }
    }

    public string ResourceDescriptors
    {
      get { return _ResourceDescriptors; }
      set
      {
        _ResourceDescriptors = value;
        this.RaiseChanged(() => this.ResourceDescriptors);
      }
    }

    public string Alias
    {
      get { return _Alias; }
      set
      {
        _Alias = value;
        this.RaiseChanged(() => this.Alias);
      }
    }

    /// <summary>
    /// Stays 0 unless a caller assigns a number.
    /// </summary>
    public int InstrumentNumber
    {
      get { return _InstrumentNumber; }
      set
      {
        _InstrumentNumber = value;
        this.RaiseChanged(() => this.InstrumentNumber);
      }
    }

    public bool IsWebGUIEnabled
    {
      get { return isWebGUIEnabled; }
      set
      {
        isWebGUIEnabled = value;
        this.RaiseChanged(() => this.IsWebGUIEnabled);
      }
    }

    public string InstrumentModelNumber
    {
      get { return instrumentModelNumber; }
      set
      {
        instrumentModelNumber = value;
        this.RaiseChanged(() => this.InstrumentModelNumber);
      }
    }

    /// <summary>
    /// Backing fields for the notifying properties above; writing to them directly skips the change
    /// notification.
    /// </summary>
    private string instrumentTitle;
    private string instrumentCategory;
    private BitmapSource imageSource;
    private string _InstrumentAddress;
    private ConnectionStates _ConnectionState;
    private bool isAbleToConnect;
    private bool isIdentified;
    private bool wasConnectionAttempted;
    private bool isConnecting;
    private string _VersionSupported;
    private string _ResourceDescriptors;
    private string _Alias;
    private int _InstrumentNumber;
    private bool isWebGUIEnabled;
    private string instrumentModelNumber;




    #endregion
  }
}
