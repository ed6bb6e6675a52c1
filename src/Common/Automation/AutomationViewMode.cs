/*
 * Declares the automation model through which a sequence drives an application: enums for view
 * modes, drag behavior, property types and operations; a description of the application; a base
 * property contract with typed variants; and feature interfaces an application can implement. A
 * property carries its type tag, its Supports flags and a back reference to its application, and
 * it serializes through ToArgMap and PropFromArgMap. Feature methods such as GetProperty,
 * SetProperty, GetAppTrace or StartDatalogging take such a property and answer with an ArgMap or
 * CallResult. User-visible titles are held per enumLanguages so they can follow the active
 * language.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Keysight.BenchVue.Common.Automation;
using Newtonsoft.Json;
using Keysight.BenchVue.Common;

using Keysight.CommunicationsFabric.Protocol;
using Keysight.CommunicationsFabric;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerShared;
using Keysight.BenchVue.Common.Resources;



namespace Keysight.BenchVue.Common.Automation
{
public enum AutomationViewMode
    {
        None,                   // No view specified.
        Large,                  // Large UI experience only.
        Small,                  // Small UI experience only.
        Full,                   // Runs within the avatar window
        PoppedOut,              // Runs outside the avatar window
        Closed                  // Can't enter a closed state
    }

    public enum BenchVueAutomationDragBehavior
    {
        StartImmediately,       // Initiates the drag etc. immediately when mouse down on the list item occurs
        StartOutside            // Dragging will commence only when mouse moves outside the scrollviewer boundary
    }

    /// <summary>
    /// Each of the sixteen values is a distinct single bit from 0x0001 to 0x8000, so types can be
    /// combined and tested with bitwise masks even though the enum has no Flags attribute.
    /// </summary>
    public enum BenchVueAutomationPropertyTypes
    {
        Bool = 0x0001,          // bool
        Command = 0x0002,       // null string
        Double = 0x0004,        // double
        Enum = 0x0008,          // enum
        Image = 0x0010,         // imagesource
        State = 0x0020,         // byte array
        String = 0x0040,        // string
        AppTrace = 0x0080,      // bv internal - get data handle
        AppDatalog = 0x0100,    // bv internal - get a datahandle directly
        DataArray = 0x0200,     // datahandle
        AppEvent = 0x0400,      // event
        ByteArray = 0x0800,     // byte array
        Object = 0x1000,        // object          
        /// <summary>
        /// The uppercase 0X prefix is the same hex literal form, so the value is 0x2000.
        /// </summary>
        Variant = 0X2000,       // Enum that can be used for Get/Set purpose
        MultipleProperties = 0x4000,    // Multiple BV properties will be packed into this single Type Property
        Export = 0x8000         // Get all the values from the dictionary of properties and write it into a hdf5 file
    }

    /// <summary>
    /// Explicit values 0 to 4 keep stored or transmitted integers stable; a property's DefaultView
    /// holds one of these.
    /// </summary>
    public enum BenchVueAutomationPropertyOperations
    {
        Get = 0,
        Set = 1,
        Sweep = 2,
        AppEvent = 3,
        AppDatalogStop = 4
    }

    /// <summary>
    /// ToArgMap lets the whole application description travel as a single message, for example
    /// through the communication channel.
    /// </summary>
    public interface IBenchVueAutomationApplication :  INotifyPropertyChanged
    {
        // Display name used for UI display
        string DisplayName { get; set; }


        // Flag indicating whether we should be exposing input commands support. e.g. does this instrument
        //  support SCPI?
        bool SupportsSCPI { get; set; }

        /// <summary>
        /// Provides a unique identifier for this application instance.
        /// </summary>
        string UniqueId { get; }

        Version ApplicationVersion { get; set; }

        string ApplicationID { get; set; }

        string AppPluginID { get; set; }

        Instrument Instrument { get; set; }

        string GrpcServerPort { get; set; }

        bool IsPW { get; set; }
        
        ArgMap ToArgMap();
    }

    /// <summary>
    /// UniqueID is read-only while PropertyID is settable, so identity and the instrument-side id
    /// are kept apart.
    /// </summary>
    public interface IBenchVueAutomationProperty : INotifyPropertyChanged
    {
        string UniqueID { get; }
        string PropertyID { get; set; }
        ArgMap PropertyMetaData { get; set; }
        BenchVueAutomationPropertyTypes PropertyType { get; set; }
        IBenchVueAutomationApplication BenchApplication { get; set; }
        string Title { get; set; }
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> DefaultTitle { get; set; }
        string UserComment { get; set; }

        /// <summary>
        /// Selects which operation a property presents first; it is independent of the Supports
        /// flags below.
        /// </summary>
        BenchVueAutomationPropertyOperations DefaultView { get; set; }

        /// <summary>
        /// These flags state which of Get, Set and Sweep apply to this property.
        /// </summary>
        bool SupportsGet { get; set; }
        bool SupportsSet { get; set; }
        bool SupportsSweep { get; set; }

        /// <summary>
        /// Value is untyped; each typed sub-interface adds a CurrentValue with its concrete type.
        /// </summary>
        object Value { get; set; }

        string Units { get; set; }
        List<string> SupportedUnits { get; set; }
        bool ShowPopup { get; set;  }
        bool ShowPrefix { get; set; }

        /// <summary>
        /// ToArgMap and PropFromArgMap form a pair: a map written by one is meant to be read back
        /// by the other to rebuild the property.
        /// </summary>
        Keysight.CommunicationsFabric.Protocol.ArgMap ToArgMap();

        void PropFromArgMap(Keysight.CommunicationsFabric.Protocol.ArgMap map);

        void ForceNotify();
        void ForceUpdate();

        bool DesignInitialized { get; set; }
    }

    /// <summary>
    /// Image properties add per-language titles for save dialogs, a default target file name for
    /// design time, and the extension used for the save dialog's filter.
    /// </summary>
    public interface IImageBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> DefaultSaveDialogTitle { get; set; }
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> DefaultSaveTitle { get; set; }
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> DefaultSaveTemporalTitle { get; set; } 
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> DefaultSaveAllTitle { get; set; }    
        string DefaultFullyQualifiedSaveFileName { get; set; } // For design time mode 
        string ImageDataFileExtension { get; set; }  //For Save dialog box file filter
        bool showOptionToAutoOpen { get; set; } //Hide or show the Auto open combo box on Save As dialog box
    }

    public interface IStringBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        string CurrentValue { get; set; }
    }

    /// <summary>
    /// TrueMask and FalseMask are read-only texts for the two states, while the title dictionaries
    /// hold their localized forms.
    /// </summary>
    public interface IBoolBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        bool CurrentValue { get; set; }

        string FalseMask { get; }
        string TrueMask { get; }

        // Support localization of true/false text in single and multi sequence steps:
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> TrueMaskTitles { get; set; }
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> FalseMaskTitles { get; set; }
    }

    public interface ICommandBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        object CurrentValue { get; set; }
    }

    /// <summary>
    /// CurrentValue is an integer key that is looked up per language in enumDescriptions to get
    /// display text; IndexToValue is marked obsolete in favor of enumDescriptions.
    /// </summary>
    public interface IEnumBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        int CurrentValue { get; set; }
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, Dictionary<int, string>> enumDescriptions { get; set; }

        [Obsolete("Please use enumDescriptions { get; set; }")]
        Dictionary<int, string> IndexToValue { get;  }
        string CurrentValueDesc { get; set; }
    }

    /// <summary>
    /// Array data is passed by a DatasetHandle rather than as values.
    /// </summary>
    public interface IDataArrayBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        DatasetHandle DataArrayDatasetHandle { get; set; }
    }

    /// <summary>
    /// Raw bytes together with the last state file path and the filter and extension used by file
    /// open dialogs.
    /// </summary>
    public interface IBinaryBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        byte[] BinaryData { get; set; }
        string LastStatePath { get; set; }
        string BinaryDataFileNameFilter { get; set; }
        string BinaryDataFileExtension { get; set; }
        Dictionary<Keysight.BenchVue.Common.Resources.enumLanguages, string> DefaultFileOpenToolTip { get; set; }
    }

    /// <summary>
    /// SendSCPI takes one of these to decide what shape of value a step returns.
    /// </summary>
    public enum SCPISequenceStepReturnType
    {
        Boolean,
        Double,
        String,
        Image,
        DoubleArray,
        byteArray
    }

    public interface IAppDatalogBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        string DatalogPath { get; set; }
        string DatalogName { get; set; }

        string AppDatasetNameWithPath { get; set; }

        Dictionary<enumLanguages, string> DefaultDataloggingStopTitle { get; set; }
    }

    public interface IExportBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        string ExportFileName { get; set; }
        bool IncludeDate { get; set; }
        bool IncludeTime { get; set; }
        bool IncludeTestNumber { get; set; }
        string ExportDirectoryPath { get; set; }         
        IEnumBenchVueAutomationProperty ExportTargetType { get; set; }
        Dictionary<string,IBenchVueAutomationProperty> PropertiesList { get; set; }
    }

    /// <summary>
    /// All four dictionaries are keyed by string; PropertiesList maps each key to an integer, and
    /// the others hold values, per-language enum descriptions and per-language titles.
    /// </summary>
    public interface IMultipleBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        Dictionary<string, int> PropertiesList { get; set; }
        Dictionary<string, object> CurrentValues { get; set; }
        Dictionary<string, Dictionary<enumLanguages, Dictionary<int, string>>> PropertiesDescriptions { get; set; }
        Dictionary<string, Dictionary <enumLanguages, string>> PropertiesTitleDictionary { get; set; }
    }

    /// <summary>
    /// A numeric property bounded by MinValue and MaxValue with a display Precision.
    /// </summary>
    public interface INumberBenchVueAutomationProperty : IBenchVueAutomationProperty, INotifyPropertyChanged
    {
        double CurrentValue { get; set; }
        double MinValue { get; set; }
        double MaxValue { get; set; }
        int Precision { get; set; }
    }

    /// <summary>
    /// Core contract every test-flow-capable application provides; IsFeatureSupported lets a caller
    /// check a feature by name before using one of the optional feature interfaces below.
    /// </summary>
    public interface IBasicTFFeature : IDisposable
    {
        string AppPluginId { get; }

        bool IsAppAvailableForTestFlow { get; }

        bool IsFeatureSupported(string feature);

        IBenchVueAutomationApplication GetApplicationMetaData();

        /// <summary>
        /// designTime tells the application whether the call comes from design mode rather than a
        /// run.
        /// </summary>
        ArgMap GetProperty(IBenchVueAutomationProperty property, bool designTime);

        ArgMap SetProperty(IBenchVueAutomationProperty property, bool designTime);

        BenchVueAutomationPropertyGroup GetProperties();

        void ToggleAutomationDesignMode(bool designMode);
        /// <summary>
        /// These calls come in pairs: in use versus not in use by a sequence, and started versus
        /// stopped.
        /// </summary>
        void AutomationInUseBySequence();
        void AutomationNotInUseBySequence();
        void AutomationStarted();
        void AutomationStopped();
    }
    /// <summary>
    /// isQuery marks a command that returns a reply, clearErrors asks for errors to be cleared, and
    /// returnType picks the reply's shape.
    /// </summary>
    public interface IAppSCPITFFeature
    {
        ArgMap SendSCPI(string cmd, bool isQuery, bool clearErrors, SCPISequenceStepReturnType returnType);
    }

    /// <summary>
    /// CloseAppTraceSession ends the session opened by GetAppTrace; CancelGetAppTrace takes no
    /// property.
    /// </summary>
    public interface IGetAppTraceTFFeature
    {
        CallResult GetAppTrace(IDataArrayBenchVueAutomationProperty property);
        CallResult CancelGetAppTrace();
        CallResult CloseAppTraceSession(IDataArrayBenchVueAutomationProperty property);
    }

    public interface IGetAppScreenImageTFFeature
    {
        CallResult GetAppScreenImage(IImageBenchVueAutomationProperty property);
        CallResult CancelGetAppScreenImage();
    }


    /// <summary>
    /// StartDatalogging takes the target property; StopDatalogging and CancelDatalogging take no
    /// arguments.
    /// </summary>
    public interface IAppDataloggingTFFeature
    {
        CallResult StartDatalogging(IAppDatalogBenchVueAutomationProperty property);
        CallResult StopDatalogging();

        CallResult CancelDatalogging();
    }
    /// <summary>
    /// WaitAll and WaitAny take an array of events and a waitTime; CancelWait and CancelAll end
    /// waits on one or several events.
    /// </summary>
    public interface IAppEventTFFeature
    {
        AppEventBenchVueAutomationProperty[] GetAppEventList();
        CallResult Wait(AppEventBenchVueAutomationProperty property);
        CallResult WaitAll(AppEventBenchVueAutomationProperty[] properties, double waitTime);
        CallResult WaitAny(AppEventBenchVueAutomationProperty[] properties, double waitTime);
        CallResult CancelWait(AppEventBenchVueAutomationProperty property);
        CallResult CancelAll(AppEventBenchVueAutomationProperty[] properties);
    }
}
