/*
 * Looks up localized strings in resource managers and switches the UI culture of the calling
 * thread. An instance holds an ordered list of ResourceManagers. The instance GetString tries each
 * manager in insertion order under the current UI culture and returns the first non-empty value,
 * or else the key itself. Static helpers map the language enum to cultures and build, for every
 * enum value, a dictionary of strings from a single manager, falling back to English and then to
 * the key. ChangeLanguage sets the thread culture and notifies subscribers only when the language
 * is one the switch recognizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace Keysight.BenchVue.Common.Resources
{
    /// <summary>
    /// Implements a string provider. This provider allows multi-supported language.
    /// It also allows String Manager with the default access interface to localize.
    /// </summary>
    public class StringProvider : IStringProvider
    {
        #region IStringProvider Members

        /// <summary>
        /// Raised by ChangeLanguage with the new language, and only after the thread's UI culture
        /// has been set; it is not raised for unrecognized values.
        /// </summary>
        public event LanguageChange LanguageChangeEvent;

        /// <summary>
        /// The instance GetString searches these in insertion order, so a manager added earlier
        /// takes precedence over a later one for the same key.
        /// </summary>
        protected List<ResourceManager> resourceManagers = new List<ResourceManager>();

        //
        // Summary:
        //   Initializes a new instance of the StringProvider class with no resources.
        public StringProvider(){

        }
        //
        // Summary:
        //   Initializes a new instance of the StringProvider class using the specified resource
        //   name.
        //
        public StringProvider(string resourceName)
        {
            // The type is resolved first through Type.GetType, then by scanning every assembly
            // loaded in the current AppDomain for the first one that defines a type with that full
            // name.
            Type Ctype = System.Type.GetType(resourceName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(resourceName)).FirstOrDefault(t => t != null);
            // The resource name also serves as the manifest base name, so the resources are looked
            // up in the same assembly as the type found above.
            ResourceManager rm = new ResourceManager(resourceName, System.Reflection.Assembly.GetAssembly(Ctype));

            resourceManagers.Add(rm);
        }
        //
        // Summary:
        //   Initializes a new instance of the StringProvider class using an already
        //   initialized ResourceManager.
        //
        public StringProvider(ResourceManager initializedManager) 
        {
            resourceManagers.Add(initializedManager);
        }
        /// <summary>
        /// Order matters: initializedRM is searched before commonRM, so it can override keys that
        /// the two share.
        /// </summary>
        public StringProvider(ResourceManager initializedRM, ResourceManager commonRM)
        {
            resourceManagers.Add(initializedRM);
            resourceManagers.Add(commonRM);
        }
        //
        // Summary:
        //   Add a ResourceManager to the provider avaiable queue.
        //
        public void AddResourceManager(ResourceManager rm)
        {
            // The manager is appended at the end, so it is consulted only after every manager
            // already present.
            resourceManagers.Add(rm);
        }
        //
        // Summary:
        //   Sets the language of the current thread and raises LanguageChangeEvent.
        //
        public void ChangeLanguage(enumLanguages eLang)
        {
            bool bFlag = false;
            // Only the calling thread's CurrentUICulture changes; other threads keep theirs.
            bFlag = ChangeCurrentThreadLanguage(eLang);
            if (bFlag)
            {
                // Subscribers run synchronously on the thread whose culture was just changed.
                if (LanguageChangeEvent != null)
                    LanguageChangeEvent(eLang);
            }
        }

        /// <summary>
        /// Any enum value not listed below returns false and leaves the culture untouched. The
        /// culture names here match those in GetCurrentThreadLanguage and GetCultureInfo.
        /// </summary>
        public static bool ChangeCurrentThreadLanguage(enumLanguages eLang)
        {
            bool bFlag = true;
            switch (eLang)
            {
                case enumLanguages.eEnglish:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    break;
                case enumLanguages.eFrench:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                    break;
                case enumLanguages.eGerman:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                    break;
                case enumLanguages.eJapanese:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
                    break;
                case enumLanguages.eKorean:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                    break;
                case enumLanguages.eChineseSimplified:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CHS");
                    break;
                case enumLanguages.eRussian:
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                    break;
                default:
                    bFlag = false;
                    break;
            }

            return bFlag;
        }

        /// <summary>
        /// Reverses ChangeCurrentThreadLanguage by exact culture name; any other name, such as
        /// "en-GB" or a neutral "fr", yields eEnglish.
        /// </summary>
        public static enumLanguages GetCurrentThreadLanguage()
        {
            enumLanguages eLang = enumLanguages.eEnglish;

            switch(Thread.CurrentThread.CurrentUICulture.Name)
            {
                case "en-US":
                    eLang = enumLanguages.eEnglish;
                    break;
                case "fr-FR":
                    eLang = enumLanguages.eFrench;
                    break;
                case "de-DE":
                    eLang = enumLanguages.eGerman;
                    break;
                case "ja-JP":
                    eLang = enumLanguages.eJapanese;
                    break;
                case "ko-KR":
                    eLang = enumLanguages.eKorean;
                    break;
                case "zh-CHS":
                    eLang = enumLanguages.eChineseSimplified;
                    break;
                case "ru-RU":
                    eLang = enumLanguages.eRussian;
                    break;
            }
            return eLang;
        }

        /// <summary>
        /// Returns null for enum values not listed; the callers below treat null as no culture and
        /// store an empty string for that language.
        /// </summary>
        public static CultureInfo GetCultureInfo(enumLanguages eLang)
        {
            CultureInfo ci = null;

            switch (eLang)
            {
                case enumLanguages.eEnglish:
                    ci = new CultureInfo("en-US");
                    break;
                case enumLanguages.eFrench:
                    ci = new CultureInfo("fr-FR");
                    break;
                case enumLanguages.eGerman:
                    ci = new CultureInfo("de-DE");
                    break;
                case enumLanguages.eJapanese:
                    ci = new CultureInfo("ja-JP");
                    break;
                case enumLanguages.eKorean:
                    ci = new CultureInfo("ko-KR");
                    break;
                case enumLanguages.eChineseSimplified:
                    ci = new CultureInfo("zh-CHS");
                    break;
                case enumLanguages.eRussian:
                    ci = new CultureInfo("ru-RU");
                    break;
            }
            return ci;
        }

        /// <summary>
        /// Produces one entry per enum value. A value missing in a culture falls back to the
        /// English text tagged with the culture name; for example, a key missing in French gives
        /// "Save[fr-FR]" when English has "Save". A value missing in English gives the key itself.
        /// </summary>
        public static Dictionary<enumLanguages, string> GetAllLanguageString(string key, ResourceManager oRm)
        {
            Dictionary<enumLanguages, string> dict = new Dictionary<enumLanguages, string>();

            foreach (enumLanguages eLang in Enum.GetValues(typeof(enumLanguages)))
            {
                // An empty key yields "" for every language, without any lookup.
                if (string.IsNullOrEmpty(key))
                {
                    dict[eLang] = "";
                    continue;
                }

                CultureInfo ci = StringProvider.GetCultureInfo(eLang);
                if (ci != null)
                {
                    // ResourceManager.GetString already walks its parent-culture chain before
                    // returning null, so the explicit English fallback applies only when nothing
                    // in that chain has the key.
                    string sDisplay = oRm.GetString(key, ci);
                    if (string.IsNullOrEmpty(sDisplay))
                    {
                        if (eLang != enumLanguages.eEnglish)
                        {
                            // The static GetString returns the key when English also lacks it, so
                            // in that case the tag is appended to the key.
                            sDisplay = StringProvider.GetString(key, oRm, enumLanguages.eEnglish);
                            sDisplay += "[" + eLang.ToCultureName() + "]";
                        }
                        else
                            sDisplay = key;
                    }

                    dict[eLang] = sDisplay;
                    ci = null;
                }
                else
                {
                    dict[eLang] = "";
                }
            }
            return dict;
        }

        /// <summary>
        /// Each entry is the localized format string filled with the localized text of each
        /// resource key for that same language. Fallbacks follow GetAllLanguageString, but no
        /// culture tag is added.
        /// </summary>
        public static Dictionary<enumLanguages, string> GetAllLanguageFormatedString(string resourceFormat, ResourceManager oRm, params string[] resourcekeys)
        {
            Dictionary<enumLanguages, string> dict = new Dictionary<enumLanguages, string>();
            foreach (enumLanguages eLang in Enum.GetValues(typeof(enumLanguages)))
            {
                if (string.IsNullOrEmpty(resourceFormat))
                {
                    dict[eLang] = "";
                    continue;
                }

                CultureInfo ci = StringProvider.GetCultureInfo(eLang);
                if (ci != null)
                {
                    List<string> formatLists= new List<string>();
                    // Arguments keep the order of resourcekeys, so {0} is the first key; an empty
                    // key contributes an empty argument so later positions stay aligned.
                    foreach (string key in resourcekeys)
                    {
                        if(string.IsNullOrEmpty(key))
                        {
                            formatLists.Add("");
                            continue;
                        }
                        //get string
                        
                            string sDisplay = oRm.GetString(key, ci);
                        if (string.IsNullOrEmpty(sDisplay))
                        {
                            if (eLang != enumLanguages.eEnglish)
                            {
                                sDisplay = StringProvider.GetString(key, oRm, enumLanguages.eEnglish);
                            }
                            else
                                sDisplay = key;
                        }

                        formatLists.Add(sDisplay);
                    }

                    //get format string
                    string format = oRm.GetString(resourceFormat, ci);
                    if (string.IsNullOrEmpty(format))
                    {
                        if (eLang != enumLanguages.eEnglish)
                        {
                            format = StringProvider.GetString(resourceFormat, oRm, enumLanguages.eEnglish);
                        }
                        else
                            format = resourceFormat;
                    }

                    // string.Format throws FormatException if the format refers to more
                    // placeholders than there are resource keys.
                    dict[eLang] = string.Format(format, formatLists.ToArray());
                    ci = null;
                }
                else
                {
                    dict[eLang] = "";
                }
            }
            return dict;
        }

        /// <summary>
        /// Uses the same format fallback, but the raw formatValues are inserted unchanged for every
        /// language. A call with only a key and a manager binds to the two-parameter overload
        /// above, because normal form is preferred over an empty params expansion.
        /// </summary>
        public static Dictionary<enumLanguages, string> GetAllLanguageString(string resourceFormat, ResourceManager oRm, params object[] formatValues)
        {
            Dictionary<enumLanguages, string> dict = new Dictionary<enumLanguages, string>();
            foreach (enumLanguages eLang in Enum.GetValues(typeof(enumLanguages)))
            {
                if (string.IsNullOrEmpty(resourceFormat))
                {
                    dict[eLang] = "";
                    continue;
                }

                CultureInfo ci = StringProvider.GetCultureInfo(eLang);
                if (ci != null)
                {
                    //get format string
                    string format = oRm.GetString(resourceFormat, ci);
                    if (string.IsNullOrEmpty(format))
                    {
                        if (eLang != enumLanguages.eEnglish)
                        {
                            format = StringProvider.GetString(resourceFormat, oRm, enumLanguages.eEnglish);
                        }
                        else
                            format = resourceFormat;
                    }

                    // No format provider is passed, so numbers and dates are formatted with the
                    // thread's current culture, not with ci.
                    format = string.Format(format, formatValues);
                    dict[eLang] = format;
                    ci = null;
                }
                else
                {
                    dict[eLang] = "";
                }
            }
            return dict;
        }

        /// <summary>
        /// Looks up one key for one language from a single manager. An empty key gives "", a
        /// missing value gives the key, and a language without a mapped culture gives "".
        /// </summary>
        public static string GetString(string key, ResourceManager oRm, enumLanguages eLang)
        {
            string sResult = "";

            if (string.IsNullOrEmpty(key))
                return sResult;

            CultureInfo ci = StringProvider.GetCultureInfo(eLang);
            if (ci != null)
            {
                sResult = oRm.GetString(key, ci);
                if (string.IsNullOrEmpty(sResult))
                {
                    sResult = key;
                }
            }
            ci = null;

            return sResult;
        }
        //
        // Summary:
        //   Gets the String for the specified key.
        //
        public string GetString(string key)
        {
            // The lookup uses the thread's CurrentUICulture; an empty or null key returns ""
            // without searching.
            string ret = "";
            if (!string.IsNullOrEmpty(key))
            {
                foreach (ResourceManager rm in resourceManagers)
                {
                    // Each manager's result overwrites ret, so the loop stops at the first
                    // non-empty value; if every manager returns null or empty, the key is returned
                    // instead.
                    ret = rm.GetString(key);
                    if (!string.IsNullOrEmpty(ret))
                        break;
                }
                if (string.IsNullOrEmpty(ret))
                {
                    ret = key;//return key if the value is empty.
                }
            }

            return ret;
        }

        #endregion
    }
}
