/*
 * Provides localized strings: GetString resolves a key, ChangeLanguage switches the active
 * language, and LanguageChangeEvent hands the new language to subscribers through the
 * LanguageChange delegate.
 */
using System.ComponentModel;

namespace Keysight.BenchVue.Common.Resources
{
    public interface IStringProvider
    {
        string GetString(string key);
        event LanguageChange LanguageChangeEvent;

        void ChangeLanguage(enumLanguages eLang);
    }
    public delegate void LanguageChange(enumLanguages newLanguage);

    /// <summary>
    /// Each language carries a CultureName culture code and a Description; eEnglish is 0 and the
    /// rest number on in declaration order, so inserting a member shifts every later stored value.
    /// </summary>
    public enum enumLanguages
    {         
        [CultureName(@"en-US")]
        [Description("English")]
        eEnglish = 0,
        [CultureName(@"fr-FR")]
        [Description("French")]
        eFrench,
        [CultureName(@"de-DE")]
        [Description("German")]
        eGerman,

        [CultureName(@"ru-RU")]
        [Description("Russian")]
        eRussian,

        [CultureName(@"ja-JP")]
        [Description("Japanese")]
        eJapanese,      
        [CultureName(@"ko-KR")]
        [Description("Korean")]
        eKorean,
        [CultureName(@"zh-CHS")]
        [Description("ChineseSimplified")]
        eChineseSimplified

    }
}
