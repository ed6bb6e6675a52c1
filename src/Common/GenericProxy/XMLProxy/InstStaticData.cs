/*
 * Reads instrument settings from an XML file into a tree of named blocks and properties, cached
 * per model number. StaticDataManager is a singleton that takes its file name, model number,
 * instrument version and license options from static properties. It locates the file, finds the
 * Instrument element whose Name lists the model, and hands the reader to InstStaticData.
 * InstStaticData and SettingBlock then read forward on that same XmlTextReader. Each nested
 * SettingBlock element becomes a SettingBlock that consumes nodes up to its own end tag, and each
 * SettingProperty element's attributes become a SettingProperty. Version and license attributes
 * decide which properties and blocks are kept.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Keysight.BenchVue.Common.GenericProxy.XMLProxy
{
    /// <summary>
    /// Element names, attribute names and BlockType values of the settings XML; the readers compare
    /// element and attribute names against these exactly.
    /// </summary>
    public class InstSettingsConstant
    {
        public const string InstrumentBlock = "Instrument";
        public const string StaticDataBlock = "StaticData";
        public const string SettingBlock = "SettingBlock";
        public const string SettingProperty = "SettingProperty";

        public const string BlockType = "BlockType";
        public const string SupportedInstBlockType = "SupportedInst";
        public const string InstBlockType = "Instrument";
        public const string FunctionBlockType = "Function";
        public const string TriggerBlockType = "Trigger";
        public const string MathBlockType = "Math";
        public const string TransducerTypeBlockType = "TransducerType";
        public const string MeasurementBlockType = "Measurement";
        public const string AcquistionBlockType = "Acquistion";          
        public const string DigitizationModeBlockType = "DigitizationMode";
        public const string DataLoggingModeBlockType = "DataLoggingMode";
        
        
        public const string PropertyName = "Name";
        public const string PropertyValue = "Values";
        public const string PropertyDefaultValue = "Default";
        public const string PropertyMaxValue = "Max";
        public const string PropertyMinValue = "Min";
        public const string PropertyUnitValue = "Unit";
        public const string PropertySupportedUnits = "SupportedUnits";
        public const string PropertyQuery = "Query";
        public const string PropertyCommand = "Command";
        public const string PropertyVersion = "Version";
        public const string PropertyLicensed = "Licensed";
        public const string PropertyWithCodes = "WithCodes";
        public const string PropertyIsArb = "IsArb";
        public const string PropertyIsPeriodSCPI = "IsPeriodSCPI";
        public const string PropertyIsBlockingCommand = "IsBlockingCommand";
        public const string PropertyIsCommandTriggerConfigChangeEvent = "IsCommandTriggerConfigChangeEvent";
        public const string PropertyIsPhaseEnabled = "IsPhaseEnabled";
        public const string ByteOrderProperty = "ByteOrder";
        public const string NormalByteOrderProperty = "NORM";
        public const string SwappedOrderProperty = "SWAP";
    }

    /// <summary>
    /// Root block for one instrument model, which adds the channel list taken from the Instrument
    /// element's Channels attribute.
    /// </summary>
    public class InstStaticData : SettingBlock
    {
        #region Private Variables

        private string[] _Channels;

        #endregion

        #region Constructor

        /// <summary>
        /// Channels is null when the Instrument element has no Channels attribute; the version and
        /// license strings are handed down to every nested block created while reading.
        /// </summary>
        public InstStaticData(string blockType, string Name, string[] Channels, string InstrVersion = "", string LicenseOptions = "")
            : base(blockType, Name, InstrVersion, LicenseOptions)
        {
            _Channels = Channels;           
        }

        #endregion

        #region Public Methods

        public string[] Channels
        {
            get
            {
                return _Channels;
            }
        }


        /// <summary>
        /// Reads from just after the Instrument start tag until its matching end tag, or until a
        /// nested block load returns a nonzero status. Nested SettingBlock elements are stored
        /// under their whole Name attribute, and a later block with the same name replaces the
        /// earlier one. At this level no '|' split or license check is applied to block names.
        /// Returns 0 on success and -1 when reading raises an argument, XML or file-not-found
        /// exception; any other exception propagates to the caller.
        /// </summary>
        public override Int32 LoadBlockSettings(XmlTextReader oXMLReader)
        {
            Int32 status = 0;
            try
            {
                while (oXMLReader.Read() && status == 0)
                {
                    if (oXMLReader.NodeType == XmlNodeType.Element && oXMLReader.Name.CompareTo(InstSettingsConstant.SettingBlock) == 0)
                    {
                        String xBlockType = oXMLReader.GetAttribute(InstSettingsConstant.BlockType);
                        String xBlockName = oXMLReader.GetAttribute(InstSettingsConstant.PropertyName);

                        SettingBlock oNewSettingBlock = new SettingBlock(xBlockType, xBlockName, _InstrVersion, _LicenseOptions);
                        // The nested block consumes nodes up to and including its own SettingBlock
                        // end tag, so this loop resumes after that block.
                        status = oNewSettingBlock.LoadBlockSettings(oXMLReader);

                        _Blocks[xBlockName] = oNewSettingBlock;
                    }

                    // Copies every attribute of the SettingProperty element into a map by name;
                    // elements without attributes are skipped entirely.
                    if (oXMLReader.NodeType == XmlNodeType.Element && oXMLReader.Name.CompareTo(InstSettingsConstant.SettingProperty) == 0 && oXMLReader.HasAttributes == true)
                    {
                        Boolean bHasAttribute = oXMLReader.MoveToFirstAttribute();
                        SortedList<string, string> mapAttr2Value = new SortedList<string, string>();
                        while (bHasAttribute)
                        {
                            String strAttrName = oXMLReader.Name;
                            String strAttrValue = oXMLReader.Value;
                            mapAttr2Value[strAttrName] = strAttrValue;
                            bHasAttribute = oXMLReader.MoveToNextAttribute();
                        }
                        // Moves the reader from the last attribute back to the element node before
                        // the next Read.
                        oXMLReader.MoveToElement();
                        SettingProperty oNewProperty = new SettingProperty(mapAttr2Value);

                        // A versioned property is kept only when the instrument version is set and
                        // is numerically at least the property version, and it then replaces any
                        // entry with that name. For example, instrument "2.1" keeps a property of
                        // version "2.0" and drops one of version "3.0". With no instrument
                        // version, every versioned property is dropped.
                        if (string.IsNullOrEmpty(oNewProperty.Version) == false)
                        {
                            if (string.IsNullOrEmpty(_InstrVersion) == false)
                            {
                                // Parsed with the invariant culture, so '.' is the decimal
                                // separator and the comparison is numeric: "2.10" reads as 2.1,
                                // which is below "2.9". A non-numeric version throws
                                // FormatException, which none of the catches below handle.
                                double InstrVersion = Convert.ToDouble(_InstrVersion, CultureInfo.InvariantCulture);
                                double PropVersion = Convert.ToDouble(oNewProperty.Version, CultureInfo.InvariantCulture);

                                if (InstrVersion >= PropVersion)
                                {
                                    if (_Properties.ContainsKey(oNewProperty.Name))
                                    {
                                        _Properties.Remove(oNewProperty.Name);
                                    }
                                    _Properties[oNewProperty.Name] = oNewProperty;
                                }
                            }
                        }
                        else if (oNewProperty.Licensed != null && oNewProperty.Licensed.Length != 0 && string.IsNullOrEmpty(_LicenseOptions) == false)
                        {
                            char[] delimiterChars = { '|', ',' };

                            // Options split on '|' or ',', so "OPT1,OPT2" gives two options; a
                            // property with Licensed "opt2" matches the second one.
                            string[] strLicenseOptions = _LicenseOptions.Split(delimiterChars);
                            foreach (string strLicenseOption in strLicenseOptions)
                            {
                                Boolean isLicensed = false;
                                foreach (string licensedString in oNewProperty.Licensed)
                                {
                                    if (String.Compare(licensedString, strLicenseOption, true) == 0)
                                    {
                                        isLicensed = true;
                                        if (_Properties.ContainsKey(oNewProperty.Name))
                                        {
                                            _Properties.Remove(oNewProperty.Name);
                                        }
                                        _Properties[oNewProperty.Name] = oNewProperty;
                                        break;
                                    }
                                }

                                if (isLicensed == true)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // This branch takes plain properties, and also licensed ones when the
                            // instrument has no options; they never replace an existing name. The
                            // two branches above always replace, so a qualifying versioned or
                            // licensed entry wins wherever it appears in the file.
                            if (_Properties.ContainsKey(oNewProperty.Name) == false)
                            {
                                _Properties[oNewProperty.Name] = oNewProperty;
                            }
                        }
                    }

                    // The end of this instrument's element stops the read, leaving the reader just
                    // past it for the caller.
                    if (oXMLReader.NodeType == XmlNodeType.EndElement && oXMLReader.Name.CompareTo(InstSettingsConstant.InstrumentBlock) == 0)
                    {
                        break;
                    }
                }
            }
            catch (System.ArgumentException) //Thrown when, for example, where there are mismatches with the number of <BeginBlock> and </EndBlock>.
            {
                status = -1;
            }
            catch (System.Xml.XmlException)   //Thrown when an XML-specific error occurs (chr(24) was in the XML file for example).
            {
                status = -1;
            }
            catch (System.IO.FileNotFoundException)  //The XML file does not exist.
            {
                status = -1;
            }

            return status;
        }
        #endregion
    }

    /// <summary>
    /// Named node of the settings tree holding child blocks and properties, each in a SortedList
    /// keyed by name. It carries the instrument version and license options so that it can filter
    /// its children while reading and pass both values down to nested blocks.
    /// </summary>
    public class SettingBlock
    {
        #region Protected Variables
        protected String _Name;
        protected String _InstrVersion;
        protected String _LicenseOptions;
        protected String _BlockType;

        protected SortedList<String, SettingBlock> _Blocks;        // Sub Blocks in a Setting Block
        protected SortedList<String, SettingProperty> _Properties; // Properties in a setting Block
        #endregion

        #region Constructor

        /// <summary>
        /// Version and license default to empty. Under an empty version, versioned child properties
        /// are dropped. Under empty license options, licensed properties are treated as plain and
        /// licensed child blocks are not stored.
        /// </summary>
        public SettingBlock(String BlockType, String Name, String InstrVersion = "", String LicenseOptions = "")
        {
            _Name = Name;
            _InstrVersion = InstrVersion;
            _LicenseOptions = LicenseOptions;
            _BlockType = BlockType;

            _Blocks = new SortedList<string, SettingBlock>();
            _Properties = new SortedList<string, SettingProperty>();
        }
        #endregion

        #region Public Methods

        
        public String Name
        {
            get
            {
                return _Name;
            }
        }

        public String BlockType
        {
            get
            {
                return _BlockType;
            }
        }

        /// <summary>
        /// Copies the source block's child-block and property references into this block, so both
        /// blocks share the same child objects afterwards. SortedList.Add throws ArgumentException
        /// if this block already has one of the names; otherwise the method returns 0.
        /// </summary>
        public virtual Int32 LoadBlockSettingsFromBlock(SettingBlock oSettingBlock)
        {
            Int32 status = 0;
            foreach (String strBlockName in oSettingBlock.GetAllBlock)
            {
                SettingBlock oBlock = oSettingBlock.GetSettingBlock(strBlockName);
                _Blocks.Add(strBlockName, oBlock);

            }

            foreach (String strPropertyName in oSettingBlock.GetAllProperties)
            {
                SettingProperty oProperty = oSettingBlock.GetProperty(strPropertyName);
                _Properties.Add(strPropertyName, oProperty);
            }
            return status;
        }

        /// <summary>
        /// Reads from just after this block's start tag up to its matching SettingBlock end tag,
        /// filling child blocks and properties as it goes. Returns 0, or -1 for argument, XML or
        /// file-not-found exceptions. Any other exception, such as a non-numeric Version or a
        /// SettingBlock without a Name, is logged with its stack trace, and the status reached so
        /// far is returned.
        /// </summary>
        public virtual Int32 LoadBlockSettings(XmlTextReader oXMLReader)
        {
            Int32 status = 0;
            try
            {
                while (oXMLReader.Read() && status == 0)
                {
                    
                    if (oXMLReader.NodeType == XmlNodeType.Element && oXMLReader.Name.CompareTo(InstSettingsConstant.SettingBlock) == 0)
                    {
                        String xBlockType = oXMLReader.GetAttribute(InstSettingsConstant.BlockType);
                        String xBlockName = oXMLReader.GetAttribute(InstSettingsConstant.PropertyName);
                        // The block's own Licensed attribute and the instrument's options are both
                        // split on '|' or ','; each array stays null when its source string is
                        // empty or absent.
                        String xLicense = oXMLReader.GetAttribute(InstSettingsConstant.PropertyLicensed);
                        char[] delimiterChars = { '|', ',' };
                        string[] Property_Licensed = null;
                        string[] Instrument_Licensed =null;
                        if (string.IsNullOrEmpty(xLicense) == false)
                        {
                            Property_Licensed = xLicense.Split(delimiterChars);
                        }
                        if (string.IsNullOrEmpty(_LicenseOptions) == false)
                        {
                            Instrument_Licensed = _LicenseOptions.Split(delimiterChars);
                        }
                        // A Name such as "A|B|C" declares several blocks with identical content:
                        // "A" is parsed from the XML, and "B" and "C" are built from it after that
                        // parse.
                        string[] strBlocks = xBlockName.Split('|');
                        string strBlock = strBlocks[0];
                        SettingBlock oNewSettingBlock = new SettingBlock(xBlockType, strBlock, _InstrVersion, _LicenseOptions);
                        // The recursive call consumes this child's XML whether or not the license
                        // check below keeps the result.
                        status = oNewSettingBlock.LoadBlockSettings(oXMLReader);

                        // In SettingBlock data struct we only store one norm block and one index block.

                        if (string.IsNullOrEmpty(xLicense))
                        {
                            _Blocks[strBlock] = oNewSettingBlock;
                        }
                        else if (string.IsNullOrEmpty(_LicenseOptions) == false && Property_Licensed.Length > 0)
                        {
                            foreach (string strLicenseOption in Instrument_Licensed)
                            {
                                Boolean isLicensed = false;
                                foreach(string licensedString in Property_Licensed)
                                {
                                    if(String.Compare(licensedString,strLicenseOption,true)==0)
                                    {
                                        isLicensed = true;
                                        _Blocks[strBlock] = oNewSettingBlock;
                                        break;
                                    }
                                }

                                if(isLicensed == true)
                                {
                                    break;
                                }
                            }

                        }
                        

                        // In SettingBlock data struct we only store one norm block and one index block.
                        for (int i = 1; i < strBlocks.Count(); i++)
                        {
                            strBlock = strBlocks[i];
                            SettingBlock oIndexSettingBlock = new SettingBlock(xBlockType, strBlock, _InstrVersion, _LicenseOptions);
                            status = oIndexSettingBlock.LoadBlockSettingsFromBlock(oNewSettingBlock);

                            if (string.IsNullOrEmpty(xLicense))
                            {
                                _Blocks[strBlock] = oIndexSettingBlock;
                            }
                            else if (string.IsNullOrEmpty(_LicenseOptions) == false && string.IsNullOrEmpty(xLicense) == false &&
                                Instrument_Licensed.Contains(xLicense))
                            {
                                _Blocks[strBlock] = oIndexSettingBlock;
                            }
                        }
                    }
                    else
                    {
                        // Same property rules as InstStaticData.LoadBlockSettings: versioned
                        // entries need instrument version at least the property version, licensed
                        // entries need a case-insensitive option match, and plain entries never
                        // replace an existing name.
                        if (oXMLReader.NodeType == XmlNodeType.Element && oXMLReader.Name.CompareTo(InstSettingsConstant.SettingProperty) == 0 && oXMLReader.HasAttributes == true)
                        {
                            Boolean bHasAttribute = oXMLReader.MoveToFirstAttribute();
                            SortedList<string, string> mapAttr2Value = new SortedList<string, string>();
                            while (bHasAttribute)
                            {
                                String strAttrName = oXMLReader.Name;
                                String strAttrValue = oXMLReader.Value;
                                mapAttr2Value[strAttrName] = strAttrValue;
                                bHasAttribute = oXMLReader.MoveToNextAttribute();
                            }
                            // Returns the reader from the attributes to the element node before
                            // the next Read.
                            oXMLReader.MoveToElement();
                            SettingProperty oNewProperty = new SettingProperty(mapAttr2Value);

                            if (string.IsNullOrEmpty(oNewProperty.Version) == false)
                            {
                                if (string.IsNullOrEmpty(_InstrVersion) == false)
                                {
                                    // Invariant-culture numeric parse; a non-numeric value lands
                                    // in the general catch below, which ends this block's read
                                    // without changing status.
                                    double InstrVersion = Convert.ToDouble(_InstrVersion, CultureInfo.InvariantCulture);
                                    double PropVersion = Convert.ToDouble(oNewProperty.Version, CultureInfo.InvariantCulture);

                                    if (InstrVersion >= PropVersion)
                                    {
                                        if (_Properties.ContainsKey(oNewProperty.Name))
                                        {
                                            _Properties.Remove(oNewProperty.Name);
                                        }
                                        _Properties[oNewProperty.Name] = oNewProperty;
                                    }
                                }
                            }
                            else if (oNewProperty.Licensed!=null && oNewProperty.Licensed.Length!=0 && string.IsNullOrEmpty(_LicenseOptions)==false)
                            {
                                char[] delimiterChars = { '|', ',' };

                                // Options are split on '|' or ','; the first case-insensitive
                                // match stores the property and ends both loops.
                                string[] strLicenseOptions = _LicenseOptions.Split(delimiterChars);
                                foreach (string strLicenseOption in strLicenseOptions)
                                {
                                    Boolean isLicensed = false;
                                    foreach (string licensedString in oNewProperty.Licensed)
                                    {
                                        if (String.Compare(licensedString, strLicenseOption, true) == 0)
                                        {
                                            isLicensed = true;
                                            if (_Properties.ContainsKey(oNewProperty.Name))
                                            {
                                                _Properties.Remove(oNewProperty.Name);
                                            }
                                            _Properties[oNewProperty.Name] = oNewProperty;
                                            break;
                                        }
                                    }

                                    if (isLicensed == true)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Plain properties, and licensed ones when the instrument has no
                                // options, are added only if no entry with that name exists yet.
                                if (_Properties.ContainsKey(oNewProperty.Name) == false)
                                {
                                    _Properties[oNewProperty.Name] = oNewProperty;
                                }
                            }
                        }

                        // Nested blocks consume their own end tags, so the first SettingBlock end
                        // tag met here closes this block.
                        if (oXMLReader.NodeType == XmlNodeType.EndElement && oXMLReader.Name.CompareTo(InstSettingsConstant.SettingBlock) == 0)
                        {
                            break;
                        }
                    }
                }
            }
            catch (System.ArgumentException) //Thrown when, for example, where there are mismatches with the number of <BeginBlock> and </EndBlock>.
            {
                status = -1;
            }
            catch (System.Xml.XmlException)   //Thrown when an XML-specific error occurs (chr(24) was in the XML file for example).
            {
                status = -1;
            }
            catch (System.IO.FileNotFoundException)  //The XML file does not exist.
            {
                status = -1;
            }
            catch(Exception e)
            {
                // Only the stack trace is logged, and status keeps whatever value it had, usually
                // 0.
                BenchVueLogger.Instance.Log(e.StackTrace);
            }
            return status;
        }

        //Property related function.
        public virtual SettingProperty GetProperty(String Name)
        {
            // Returns null when no property has that name.
            SettingProperty property = null;
            if (_Properties.ContainsKey(Name))
            {
                property = _Properties[Name];
            }
            return property;

        }

        /// <summary>
        /// Read-only view of the property names in the SortedList's key order;
        /// LoadBlockSettingsFromBlock walks it to copy entries.
        /// </summary>
        public virtual IList<String> GetAllProperties
        {
            get
            {
                return _Properties.Keys;
            }
        }

        //Block related functions
        public virtual IList<String> GetAllBlock
        {
            get
            {
                return _Blocks.Keys;
            }
        }

        public virtual SettingBlock GetSettingBlock(String Name)
        {
            // Returns null when no child block has that name.
            SettingBlock block = null;
            if (_Blocks.ContainsKey(Name))
            {
                block = _Blocks[Name];
            }
            return block;
        }

        #endregion
    }

    /// <summary>
    /// Description of one setting built from a SettingProperty element's attributes, exposed
    /// through getters only, with multi-valued attributes split into arrays.
    /// </summary>
    public class SettingProperty
    {
        private string _Name;
        private string[] _Value;
        private string _DefaultValue;
        private string _Max;
        private string _Min;
        private string _Unit;
        private string[] _SupportedUnits;
        private string _QueryString;
        private string _CommandString;
        private string _Version;
        private string[] _Licensed;
        /// <summary>
        /// The flags start true, except the blocking and phase flags, which stay false unless an
        /// attribute sets them.
        /// </summary>
        private bool _WithCodes = true;
        private bool _IsArb = true;
        private bool _IsPeriodSCPI = true;
        private bool _BlockingCommand;
        private bool _CommandTriggerConfigChangeEvent = true;
        private bool _IsPhaseEnabled;


        /// <summary>
        /// Absent attributes leave string fields null and flags at their defaults. Values and
        /// SupportedUnits split on '|' only, while Licensed splits on '|' or ','. For example,
        /// Values "ON|OFF" gives ["ON","OFF"] and Licensed "A,B|C" gives ["A","B","C"]. Boolean
        /// attributes go through Convert.ToBoolean, which accepts "True" or "False" in any letter
        /// case and throws FormatException for anything else.
        /// </summary>
        public SettingProperty(SortedList<string,string> mapPropName2Value)
        {
            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyName) == true)
            {
                _Name = mapPropName2Value[InstSettingsConstant.PropertyName];
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyValue) == true)
            {
                _Value = mapPropName2Value[InstSettingsConstant.PropertyValue].Split('|');
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyDefaultValue) == true)
            {
                _DefaultValue = mapPropName2Value[InstSettingsConstant.PropertyDefaultValue];
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyMinValue) == true)
            {
                _Min = mapPropName2Value[InstSettingsConstant.PropertyMinValue];
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyMaxValue) == true)
            {
                _Max = mapPropName2Value[InstSettingsConstant.PropertyMaxValue];
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyUnitValue) == true)
            {
                _Unit = mapPropName2Value[InstSettingsConstant.PropertyUnitValue];
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertySupportedUnits) == true)
            {
                _SupportedUnits = mapPropName2Value[InstSettingsConstant.PropertySupportedUnits].Split('|');
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyQuery) == true)
            {
                _QueryString = mapPropName2Value[InstSettingsConstant.PropertyQuery];
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyCommand) == true)
            {
                _CommandString = mapPropName2Value[InstSettingsConstant.PropertyCommand];
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyVersion) == true)
            {
                _Version = mapPropName2Value[InstSettingsConstant.PropertyVersion];
            }
            char[] delimiterChars = { '|', ',' };
            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyLicensed) == true)
            {
                _Licensed = mapPropName2Value[InstSettingsConstant.PropertyLicensed].Split(delimiterChars);
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyWithCodes) == true)
            {
                _WithCodes = Convert.ToBoolean(mapPropName2Value[InstSettingsConstant.PropertyWithCodes]);
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyIsArb) == true)
            {
                _IsArb = Convert.ToBoolean(mapPropName2Value[InstSettingsConstant.PropertyIsArb]);
            }
            
            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyIsPeriodSCPI) == true)
            {
                _IsPeriodSCPI = Convert.ToBoolean(mapPropName2Value[InstSettingsConstant.PropertyIsPeriodSCPI]);
            }
            
            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyIsBlockingCommand) == true)
            {
                _BlockingCommand = Convert.ToBoolean(mapPropName2Value[InstSettingsConstant.PropertyIsBlockingCommand]);
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyIsCommandTriggerConfigChangeEvent) == true)
            {
                _CommandTriggerConfigChangeEvent = Convert.ToBoolean(mapPropName2Value[InstSettingsConstant.PropertyIsCommandTriggerConfigChangeEvent]);
            }

            if (mapPropName2Value.ContainsKey(InstSettingsConstant.PropertyIsPhaseEnabled) == true)
            {
                _IsPhaseEnabled = Convert.ToBoolean(mapPropName2Value[InstSettingsConstant.PropertyIsPhaseEnabled]);
            }
        }


        /// <summary>
        /// Value and SupportedUnits are split directly, so they must not be null. The blocking and
        /// config-change flags cannot be set here and keep their field defaults of false and true.
        /// </summary>
        public SettingProperty(String Name, String Value, String Default, String Min, String Max, String Unit, String SupportedUnits, String Query, String Command, String Version, String[] Licensed,
            Boolean WithCodes = true, Boolean IsArb = true, Boolean IsPeriodSCPI = true, Boolean IsPhaseEnabled = false)
        {
            _Name = Name;
            _Value = Value.Split('|');
            _DefaultValue = Default;
            _Min = Min;
            _Max = Max;
            _Unit = Unit;
            _SupportedUnits = SupportedUnits.Split('|');
            _QueryString = Query;
            _CommandString = Command;
            _Version = Version;
            _Licensed = Licensed;
            _WithCodes = WithCodes;
            _IsArb = IsArb;
            _IsPeriodSCPI = IsPeriodSCPI;
            _IsPhaseEnabled = IsPhaseEnabled;
        }

        public string Name
        {
            get
            {
                return _Name;
            }
        }

        /// <summary>
        /// Holds the Values attribute split on '|'.
        /// </summary>
        public string[] SupportedValues
        {
            get
            {
                return _Value;
            }
        }
        
        public string DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
        }
        
        public string MaxValue
        {
            get
            {
                return _Max;
            }
        }
        
        public string MinValue
        {
            get
            {
                return _Min;
            }
        }

        public string Unit
        {
            get
            {
                return _Unit;
            }
        }
            
        public string[] SupportedUnits
        {
            get
            {
                return _SupportedUnits;
            }
        }
        
        public string QueryString
        {
            get
            {
                return _QueryString;
            }
        }
        
        public string CommandString
        {
            get
            {
                return _CommandString;
            }
        }

        public string Version
        {
            get
            {
                return _Version;
            }
        }

        public string[] Licensed
        {
            get
            {
                return _Licensed;
            }
        }

        public Boolean WithCodes
        {
            get
            {
                return _WithCodes;
            }
        }

        public Boolean IsArb
        {
            get
            {
                return _IsArb;
            }
        }
        public Boolean IsPeriodSCPI
        {
            get
            {
                return _IsPeriodSCPI;
            }
        }
        
        public Boolean IsBlockingCommand
        {
            get
            {
                return _BlockingCommand;
            }
        }

        public Boolean IsCommandTriggerConfigChangeEvent
        {
            get
            {
                return _CommandTriggerConfigChangeEvent;
            }
        }
        public Boolean IsPhaseEnabled
        {
            get
            {
                return _IsPhaseEnabled;
            }
        }
    }

    /// <summary>
    /// Process-wide cache of InstStaticData keyed by model number. The static SettingsFileName,
    /// ModelNo, InstrVersion and LicenseOptions must be set before loading, because LoadStaticData
    /// reads them at that moment. Changing them later does not reload anything until Refresh clears
    /// the cache.
    /// </summary>
    public class StaticDataManager
    {
        #region Private Members
        /// <summary>
        /// volatile makes the double-checked null test in Instance read the latest published
        /// instance.
        /// </summary>
        private static volatile StaticDataManager _Instance;
        private SortedList<String, InstStaticData> _InstStaticData;
        /// <summary>
        /// Static flag set once a scan of the file ends without an exception; GetInstStaticData
        /// triggers a load while it is false.
        /// </summary>
        private static bool _bInit;
        private static string _SettingsFileName;
        public static string SettingsFileName { get { return _SettingsFileName; } set { _SettingsFileName = value; } }
        #endregion

        #region Constructor
        private StaticDataManager()
        {
            _InstStaticData = new SortedList<string, InstStaticData>();
            _bInit = false;
        }

        private static object syncRoot = new object();
        #endregion

        #region Public members
        public static StaticDataManager Instance
        {
            get
            {
                // Double-checked locking: the unlocked test avoids the lock once created, and the
                // locked test keeps two threads from both constructing.
                if (_Instance == null)
                {

                    lock (syncRoot)
                    {
                        if (_Instance == null)
                        {
                            // The instance is published before loading, so if the load below
                            // throws, later accesses return this same instance without trying to
                            // load again.
                            _Instance = new StaticDataManager();
                            // Without a file name the instance starts empty, and loading waits for
                            // GetInstStaticData, which throws if the name is still unset.
                            if (!String.IsNullOrEmpty(_SettingsFileName))
                            {
                                Int32 status = _Instance.LoadStaticData();
                                if (status != 0)
                                {
                                    throw new BenchVueException(status, "Not able to load static Data", "");
                                }
                            }
                        }
                    }
                }
                return _Instance;
            }
        }
        #endregion

        private static string _InstrVersion = "";
        public static string InstrVersion
        {
            get
            {
                return _InstrVersion;
            }
            set
            {
                _InstrVersion = value;
            }
        }

        private static string _ModelNo = "";
        public static string ModelNo
        {
            get
            {
                return _ModelNo;
            }
            set
            {
                _ModelNo = value;
            }
        }

        private static string _LicenseOptions = "";
        public static string LicenseOptions
        {
            get
            {
                return _LicenseOptions;
            }
            set
            {
                _LicenseOptions = value;
            }
        }

        #region Private Functions
        /// <summary>
        /// Directory of the executing assembly with a trailing backslash, for example
        /// "C:\App\bin\Lib.dll" gives "C:\App\bin\".
        /// </summary>
        private string AssemblyExecutablePath
        {
            get
            {
                string path = Assembly.GetExecutingAssembly().Location;
                path = path.Substring(0, path.LastIndexOf('\\')) + "\\";
                return path;
            }
        }
        private string AppExecutablePath
        {
            get
            {
                string path = Assembly.GetEntryAssembly().Location;
                path = path.Substring(0, path.LastIndexOf('\\')) + "\\";
                return path;
            }
        }
        /// <summary>
        /// Scans the settings file for Instrument elements listing ModelNo and stores the parsed
        /// result under that model. Returns 0 on success and -1 for argument or XML errors, or when
        /// a nested block load fails. It throws when no file name is set or the file cannot be
        /// found.
        /// </summary>
        private Int32 LoadStaticData()
        {
            if (String.IsNullOrEmpty(_SettingsFileName))
            {
                throw new BenchVueException(-1, "Please provide Instrument Setting file name", "");
            }
            
            Int32 status = 0;
            // With no model selected nothing is read and _bInit stays false, so the next
            // GetInstStaticData call tries again.
            if (ModelNo == "")
            {
                return status;
            }

            string settingfile="";
            // Tries the name as given first, then the executing assembly's directory, and finally
            // the entry assembly's directory.
            if(File.Exists(_SettingsFileName))
            {
                settingfile = _SettingsFileName;
            }
            else if(File.Exists(AssemblyExecutablePath + _SettingsFileName))
            {
                settingfile = AssemblyExecutablePath + _SettingsFileName;
            }
            else
            {
                // This last candidate is not checked; if it is missing, the read raises
                // FileNotFoundException, which is handled below.
                settingfile = AppExecutablePath + _SettingsFileName;
            }

            XmlTextReader oXMLReader = null;
            try
            {
                oXMLReader = new XmlTextReader(settingfile);
                oXMLReader.WhitespaceHandling = WhitespaceHandling.None;
                // With no resolver, external resources such as DTDs referenced by the file are not
                // fetched.
                oXMLReader.XmlResolver = null;
                
                while (oXMLReader.Read() && status == 0)
                {
                    if (oXMLReader.NodeType == XmlNodeType.Element && oXMLReader.Name.CompareTo(InstSettingsConstant.InstrumentBlock) == 0)
                    {
                        String xModel = oXMLReader.GetAttribute(InstSettingsConstant.PropertyName);
                        String xChannels = oXMLReader.GetAttribute("Channels");
                        // Name lists aliases separated by '|'; with Name "M1|M2" and ModelNo "M2"
                        // this element is used, while elements not listing the model are skipped.
                        String[] strBlocks = xModel.Split(new char[] { '|' });
                        if (strBlocks.Contains(ModelNo) == false)
                        {
                            continue;
                        }
                        InstStaticData oNewStaticData = null;
                        if (strBlocks.Count() > 0)
                        {                            
                            String[] Channels = null;
                            if (xChannels!=null)
                                Channels = xChannels.Split(new char[] { '|' });

                            // The data object is named after the first alias even when the match
                            // was a later one.
                            oNewStaticData = new InstStaticData(InstSettingsConstant.InstBlockType, strBlocks[0], Channels, InstrVersion, LicenseOptions);
                            status = oNewStaticData.LoadBlockSettings(oXMLReader);
                        }

                        // The result is stored only under ModelNo, not under the other aliases, so
                        // a later element listing the same model replaces it.
                        for (int i = 0; i < strBlocks.Count(); i++)
                        {
                            if (strBlocks[i] == ModelNo)
                            {
                                _InstStaticData[strBlocks[i]] = oNewStaticData;
                                break;
                            }
                        }
                    }

                    // The end of the StaticData element stops the scan, so content after it is
                    // never read.
                    if (oXMLReader.NodeType == XmlNodeType.EndElement && oXMLReader.Name.CompareTo(InstSettingsConstant.StaticDataBlock) == 0)
                    {
                        break;
                    }
                }
                // Set even when a nested load returned -1, as long as no exception interrupted the
                // scan.
                _bInit = true;
            }
            catch (System.ArgumentException) //Thrown when, for example, where there are mismatches with the number of <BeginBlock> and </EndBlock>.
            {
                status = -1;
            }
            catch (System.Xml.XmlException)   //Thrown when an XML-specific error occurs (chr(24) was in the XML file for example).
            {
                status = -1;
            }
            catch (System.IO.FileNotFoundException)  //The XML file does not exist.
            {
                // A missing file is not returned as a status but thrown as a BenchVueException
                // carrying FILE_NOT_FOUND.
                status = CommonErrorCode.FILE_NOT_FOUND;
                throw new BenchVueException(status, "File missing in installation directory : \"" + _SettingsFileName+"\"");
            }

            if (oXMLReader != null)
            {
                oXMLReader.Close();
            }

            return status;
        }

        #endregion
        #region Public functions
        /// <summary>
        /// A non-empty modelNo replaces the static ModelNo before the lookup. Loading happens only
        /// while _bInit is false, so after a load a different model returns null until Refresh.
        /// Also returns null when the file has no element listing the model.
        /// </summary>
        public InstStaticData GetInstStaticData(String modelNo = "")
        {
            if(!String.IsNullOrEmpty(modelNo) && ModelNo != modelNo)
            {
                ModelNo = modelNo;
            }
            if (_bInit == false)
            {
                LoadStaticData();
            }
            InstStaticData staticData = null;
            if (_InstStaticData.ContainsKey(ModelNo))
            {
                staticData = _InstStaticData[ModelNo];
            }
            return staticData;
        }
        /// <summary>
        /// Clears the cache and the loaded flag, so the next GetInstStaticData call reads the file
        /// again using the current static settings.
        /// </summary>
        public void Refresh()
        {
            _bInit = false;
            _InstStaticData = null;
            _InstStaticData = new SortedList<string, InstStaticData>();
        }
        #endregion
    }
}
