namespace Keysight.BenchVue.Common.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".ConvertBack function is not supported")]
        public string ConvertBackNotSupported
        {
            get
            {
                return ((string)(this["ConvertBackNotSupported"]));
            }
            set
            {
                this["ConvertBackNotSupported"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown exception")]
        public string UnknownException
        {
            get
            {
                return ((string)(this["UnknownException"]));
            }
            set
            {
                this["UnknownException"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("??")]
        public string UnknownText
        {
            get
            {
                return ((string)(this["UnknownText"]));
            }
            set
            {
                this["UnknownText"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Tahoma")]
        public string DefaultFontFamily
        {
            get
            {
                return ((string)(this["DefaultFontFamily"]));
            }
            set
            {
                this["DefaultFontFamily"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("XML file doesn't contain required information")]
        public string NoInfoInXMLFile
        {
            get
            {
                return ((string)(this["NoInfoInXMLFile"]));
            }
            set
            {
                this["NoInfoInXMLFile"] = value;
            }
        }
    }
}
