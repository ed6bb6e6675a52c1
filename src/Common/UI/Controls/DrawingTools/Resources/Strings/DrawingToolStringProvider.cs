/*
 * Singleton that hands out a string provider over the drawing tools' resource manager.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools.Resources.Strings
{
    using System;
    using System.Resources;
    using Keysight.BenchVue.Common.Resources;

    /// <summary>
    /// Loads the drawing tools' string resources once; the provider is shared by the tool bar and the
    /// canvas.
    /// </summary>
    internal class DrawingToolStringProvider
    {
        /// <summary>
        /// Volatile, so a thread reading it outside the lock sees a fully built instance.
        /// </summary>
        static volatile DrawingToolStringProvider instance;
        static object syncRoot = new Object();
        IStringProvider _StringProvider;

        /// <summary>
        /// Private, so Instance is the only way to obtain one.
        /// </summary>
        private DrawingToolStringProvider()
        {
        }

        public static DrawingToolStringProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance between the first check and taking the lock.
                        if (instance == null)
                            instance = new DrawingToolStringProvider();
                    }
                }

                return instance;
            }
        }

        public IStringProvider AppStringProvider
        {
            get
            {
                if (_StringProvider == null)
                {
                    // Built on first read and kept for later reads.
                    _StringProvider = new StringProvider(Keysight.BenchVue.Common.UI.Controls.DrawTools.Resources.Strings.Strings.ResourceManager);
                }

                return _StringProvider;
            }
        }
    }
}
