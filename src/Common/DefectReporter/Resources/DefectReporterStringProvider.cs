namespace Keysight.BenchVue.Common.DefectReporter.Resources
{
    using System;
    using System.Reflection;
    using System.Resources;
    using Keysight.BenchVue.Common.Resources;

    /// <summary>
    /// Loads the Defect Reporter string resources as a singleton. The loaded StringProvider is cached and shared among the defect reporter objects. 
    /// </summary>
    internal class DefectReporterStringProvider
    {
        /// <summary>
        /// volatile makes the unlocked first check see a fully constructed instance.
        /// </summary>
        static volatile DefectReporterStringProvider instance;
        static object syncRoot = new Object();
        IStringProvider _StringProvider;

        /// <summary>
        /// Prevents a default instance of the <see cref="DefectReporterStringProvider"/> class from being created.
        /// </summary>
        private DefectReporterStringProvider()
        {
        }

        /// <summary>
        /// Gets the single instance of the Defect Reporter.
        /// </summary>
        /// <value>The instance.</value>
        public static DefectReporterStringProvider Instance
        {
            get
            {
                // DCLP - Double Check Locking Principal for thread safety
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock, because another thread may have created
                        // the instance while this one waited.
                        if (instance == null)
                            instance = new DefectReporterStringProvider();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the string provider for the Defect Reporter string resources.
        /// </summary>
        /// <value>The string provider.</value>
        public IStringProvider AppStringProvider
        {
            get
            {
                if (_StringProvider == null)
                {
                    // A name that is not assembly-qualified is searched only in the calling
                    // assembly and mscorlib. If the type is not found, it is null and GetAssembly
                    // throws.
                    Type stringsType = Type.GetType("Keysight.BenchVue.Common.DefectReporter.Resources.Strings");
                    // The base name must match the embedded resource name, which is the namespace
                    // plus Strings.
                    ResourceManager resourceManager = new ResourceManager("Keysight.BenchVue.Common.DefectReporter.Resources.Strings", Assembly.GetAssembly(stringsType));
                    _StringProvider = new StringProvider(resourceManager);
                }

                return _StringProvider;
            }
        }

    }
}
