/*
 * Provides one shared instance that lazily builds an IStringProvider for chart control text. The
 * provider combines two ResourceManagers: one for the chart control's own Strings resources, and
 * one for the common UI strings taken from CommonStringProvider's resource assembly. Both the
 * instance and the provider are created on first access and reused afterwards.
 */
using System.Reflection;
using System.Resources;
using Keysight.BenchVue.Common.Resources;
namespace Keysight.BenchVue.Common.ChartControl
{
    public class CommonUIStringProvider
    {
        #region Singleton & Constructor Block

        // Private constructor to prevent object creation
        private CommonUIStringProvider()
        {

        }

        //Property to get the Instance
        public static CommonUIStringProvider Instance
        {
            get
            {
                // Double-checked locking. The outer check skips the lock once the instance exists.
                // The inner check, under the lock, stops two threads that both saw null from each
                // creating an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CommonUIStringProvider();
                        }
                    }
                }
                return instance;
            }
        }
        #endregion
        #region public Properties
        public IStringProvider AppStringProvider
        {
            get
            {
                // Built on the first read and cached in _StringProvider for every later call.
                if (_StringProvider == null)
                {
                    // The type name is not assembly-qualified, so Type.GetType searches only the
                    // calling assembly and mscorlib. The found type's assembly then supplies the
                    // chart control resources.
                    System.Type type = System.Type.GetType("Keysight.BenchVue.Common.ChartControl.Resources.Strings.Strings");
                    Assembly appResourceAssembly = Assembly.GetAssembly(type);

                    ResourceManager appStringManager = new ResourceManager(
                        "Keysight.BenchVue.Common.ChartControl.Resources.Strings.Strings",
                        appResourceAssembly);

                    // Common UI Strings
                    Assembly commonResourceAssembly = CommonStringProvider.CommonResourceAssembly;

                    ResourceManager commonStringManager = new ResourceManager(
                        "Keysight.BenchVue.Common.Resources.Resources.CommonStrings",
                        commonResourceAssembly);

                    // Both managers go to StringProvider together; how it chooses between them for
                    // a key is decided there.
                    _StringProvider = new StringProvider(
                        appStringManager,
                        commonStringManager);
                }

                return _StringProvider;
            }
        }


        private static object syncRoot = new object();
        /// <summary>
        /// volatile makes the assignment inside the lock visible to threads that read instance
        /// without taking the lock.
        /// </summary>
        private static volatile CommonUIStringProvider instance;
        private IStringProvider _StringProvider;
        #endregion

    }
}
