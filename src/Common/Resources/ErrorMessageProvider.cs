using System.Reflection;
using System.Resources;

namespace Keysight.BenchVue.Common.Resources
{
  /// <summary>
  /// This provider attempts to retrieve a string from the error message DLL.
  /// </summary>
  public class ErrorMessageProvider : IStringProvider
  {
    private IStringProvider _AppStringProvider;
    private ResourceManager _ResourceManager;

    /*********************************/
    public ErrorMessageProvider()
    {
      ConstructCommon();
    }
    /*********************************/
    public ErrorMessageProvider(IStringProvider appStringProvider)
    {
      _AppStringProvider = appStringProvider;

      ConstructCommon();
    }

    /// <summary>
    /// ConstructCommon  
    /// </summary>
    private void ConstructCommon()
    {
      Assembly ThisAssembly = Assembly.GetAssembly(this.GetType());
      // GetType() is the runtime type, so a subclass in another assembly looks for this table
      // there. GetErrorString always uses this class's assembly.
      _ResourceManager = new ResourceManager("Keysight.BenchVue.Common.Resources.Resources.CommonErrorCodeStrings", ThisAssembly);
    }

    public static string GetErrorString( int nErrorCode )
    {
      Assembly assembly = Assembly.GetAssembly(typeof(ErrorMessageProvider));
      ResourceManager resourceManager = new ResourceManager("Keysight.BenchVue.Common.Resources.Resources.CommonErrorCodeStrings", assembly);
      // A new ResourceManager is built on every call. The key is the code's decimal text, e.g.
      // 1001 looks up "1001". A missing key returns null, and no app provider is consulted.
      return resourceManager.GetString( nErrorCode.ToString() );
    }
    /*********************************/
    /// This is the core method used to retrieve a string within the system.

    public string GetString(string strErrorCode)
    {
      string str = _ResourceManager.GetString(strErrorCode);
      // The common error table wins. The app provider is asked only when the key is missing there.
      if (str == null && _AppStringProvider != null)
        str = _AppStringProvider.GetString(strErrorCode);

      return str;
    }

    /*********************************/
    /// <summary>
    /// This notification can be set to have this provider notified whenever the display language changes.
    /// At that point in time, a new list of strings should be obtained and loaded.
    /// </summary>
    public event LanguageChange LanguageChangeEvent;

    /// <summary>
    /// Changes the language of this provider.
    /// </summary>
    /// <param name="eLang">The new language to switch to.</param>
    public void ChangeLanguage(enumLanguages eLang)
    {
      // Only notifies subscribers. This provider's ResourceManager is not rebuilt.
      if (LanguageChangeEvent != null)
        LanguageChangeEvent(eLang);
    }
  }
}
