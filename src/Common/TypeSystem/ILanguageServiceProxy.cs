using System;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Base Class for Accessing the LanguageService Operations from an Application
    /// </summary>
    public interface ILanguageServiceProxy : IBenchVueServiceProxyBase, IDisposable
    {
        #region Methods
        /// <summary>
        /// Returns the Current Language Being Used by the Bench
        /// if no language has been set by the user. Default
        /// language of "en" is returned
        /// </summary>
        /// <returns></returns>
        enumLanguages GetLanguage();
        #endregion
    }
    #region Enums
    /// <summary>
    /// List of Operations
    /// </summary>
    public enum LanguageServiceOperation
    {
        /// <summary>
        /// Get Language
        /// </summary>
        GetLanguage,
    }
    #endregion
}
