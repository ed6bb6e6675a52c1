/*
 * Keeps one shared set of two lazily built string providers: one for general strings and one for
 * error-code strings. On first read, each provider wraps the ResourceManager that the app put in
 * RmManager or RmErrorManager. If none was set, it wraps a new ResourceManager over this
 * assembly's resources with the matching base name. An app that wants its own managers must
 * therefore set them before the first read of the matching property.
 */
using System.Reflection;
using System.Resources;

namespace Keysight.BenchVue.Common.Resources
{
  public class CommonStringProvider
  {
    /// <summary>
    /// Base names that ResourceManager resolves against this assembly's embedded resources when no
    /// manager has been injected.
    /// </summary>
    public const string CommonResourceFileName = "Keysight.BenchVue.Common.Resources.Resources.CommonStrings";
    public const string CommonErrorResourceFileName = "Keysight.BenchVue.Common.Resources.Resources.CommonErrorCodeStrings";

    private static object syncRoot = new object();
    private static volatile CommonStringProvider instance;

    // Used to let apps inject their resource managers when they want to.
    public static ResourceManager RmManager = null;
    /// <summary>
    /// Read only while the matching provider is still null, so assigning after the first lookup
    /// leaves the cached provider unchanged.
    /// </summary>
    public static ResourceManager RmErrorManager = null;

    private IStringProvider _StringProvider;
    private IStringProvider _ErrorMsgProvider;

    /*********************************/
    // Private default constructor.
    private CommonStringProvider()
    {
    }

    /// <summary>
    /// Singleton instance
    /// </summary>
    public static CommonStringProvider Instance 
    { 
      get 
      {
        // The outer check skips the lock once the instance exists. The inner check under syncRoot
        // stops two threads that both saw null from each building an instance.
        if (instance == null) 
        {
          lock (syncRoot) 
          {
            if (instance == null)
              instance = new CommonStringProvider();
          }
        }

        return instance; 
      }
    }

    /// <summary>
    ///  Used to retrieve the currently set string provider for an application.
    /// </summary>
    public IStringProvider AppStringProvider 
    {
      get 
      { 
        // Built once and cached; later reads return the same provider whatever RmManager holds by
        // then.
        if (_StringProvider == null)
        {
          if (RmManager == null)
          {
            ResourceManager rm = new ResourceManager(CommonResourceFileName, Assembly.GetAssembly(GetType()));
            _StringProvider = new StringProvider(rm);
          }
          else
          {
            _StringProvider = new StringProvider(RmManager);
          }
        }
        return _StringProvider; 
      }
    }

    public IStringProvider AppErrorMsgProvider
    {
      get
      {
        if (_ErrorMsgProvider == null)
        {
          if (RmErrorManager == null)
          {
            ResourceManager rm = new ResourceManager(CommonErrorResourceFileName, Assembly.GetAssembly(GetType()));
            _ErrorMsgProvider = new StringProvider(rm);
          }
          else
          {
            _ErrorMsgProvider = new StringProvider(RmErrorManager);
          }
        }
          return _ErrorMsgProvider;
      }
    }

    /// <summary>
    /// Returns the resource assembly for all string resources.
    /// </summary>
    public static Assembly CommonResourceAssembly
    {
      get
      {
        // The type name has no assembly part, so the lookup searches the calling assembly, which
        // here is the one defining this class.
        Assembly stringAssembly = Assembly.GetAssembly(System.Type.GetType("Keysight.BenchVue.Common.Resources.CommonStringProvider"));
        return stringAssembly;
      }
    }

  }
}
