namespace Keysight.BenchVue.Common.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>Where the MIDAS release information (verinfo.json) is fetched: a server on this machine.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8642/verinfo.json")]
        public string MidasVerinfoUrl
        {
            get { return ((string)(this["MidasVerinfoUrl"])); }
        }

        /// <summary>The address the internet connection check opens: a server on this machine.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8642/")]
        public string InternetCheckUrl
        {
            get { return ((string)(this["InternetCheckUrl"])); }
        }
    }
}
