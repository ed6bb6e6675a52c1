/*
 * Keeps one automation proxy per app plugin id in a static cache guarded by a single lock,
 * creating it on first request and returning the same instance afterwards. The feature getters ask
 * that cached proxy whether the app supports a feature and return it cast to the feature
 * interface, or null. Destroy and remove calls dispose the proxy and drop it from the cache, and
 * by default also mark the id as dead, after which GetProxyForApp throws for that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.Common.Automation {
	/// <summary>
	/// Provides a Factory interface for creating/destroying Proxies to support automation communications.
	/// </summary>
	public static class AppAutomationProxyFactory {

		public static IBasicTFFeature GetProxyForApp(IBenchVueAutomationApplication app) {
			lock (_Lock) {
                // The dead list is checked before the cache, and no member here clears it, so a
                // destroyed id stays unusable for the life of the process.
                if (_deadAppProxies.Contains(app.AppPluginID)) {
                    throw new Exception("Proxy " + app.AppPluginID + " was destroyed.  Unable to Get");
                }
                // The cache is keyed by plugin id only, so a second application object with the
                // same id gets the proxy built for the first.
                if (!_appToProxy.ContainsKey( app.AppPluginID)) {
					_appToProxy[app.AppPluginID] = new AppAutomationProxy( app );
				}
                return _appToProxy[app.AppPluginID];
			}
		}

		public static IAppDataloggingTFFeature GetAppDataloggingProxy( IBenchVueAutomationApplication app ) {
			// IsFeatureSupported caches each answer on the proxy, so only the first query for a
			// feature reaches the app.
			if (AppAutomationProxyFactory.GetProxyForApp( app ).IsFeatureSupported( "AppDataloggingFeature" )) {
				return (IAppDataloggingTFFeature)AppAutomationProxyFactory.GetProxyForApp( app );
			}
			return null;
		}

		public static IGetAppTraceTFFeature GetAppTraceProxy( IBenchVueAutomationApplication app ) {
			if (AppAutomationProxyFactory.GetProxyForApp( app ).IsFeatureSupported( "GetAppTraceFeature" )) {
				return (IGetAppTraceTFFeature)AppAutomationProxyFactory.GetProxyForApp( app );
			}
			return null;
		}

        public static IGetAppScreenImageTFFeature GetAppScreenImageProxy( IBenchVueAutomationApplication app ) {
            if( AppAutomationProxyFactory.GetProxyForApp( app ).IsFeatureSupported( "GetAppScreenImageTFFeature" ) ) {
                return (IGetAppScreenImageTFFeature)AppAutomationProxyFactory.GetProxyForApp( app );
            }
            return null;
        }

		public static IAppEventTFFeature GetAppEventProxy( IBenchVueAutomationApplication app ) {
			if (AppAutomationProxyFactory.GetProxyForApp( app ).IsFeatureSupported( "AppEventTFFeature" )) {
				return (IAppEventTFFeature)AppAutomationProxyFactory.GetProxyForApp( app );
			}
			return null;
		}

		public static IAppSCPITFFeature GetAppSCPIExecuterProxy( IBenchVueAutomationApplication app ) {
            if( AppAutomationProxyFactory.GetProxyForApp( app ).IsFeatureSupported( "AppSCPITFFeature" ) ) {
                return (IAppSCPITFFeature)AppAutomationProxyFactory.GetProxyForApp( app );
            }
            else 
			{
				// If the feature query answers false, the app's metadata can still report SCPI
				// support, and then the same proxy is returned.
				var _proxy = AppAutomationProxyFactory.GetProxyForApp( app );
				IBenchVueAutomationApplication _app = _proxy.GetApplicationMetaData();
				if (_app != null && _app.SupportsSCPI)
				{
					return (IAppSCPITFFeature)_proxy;
				}
			}
			return null;
		}

		public static void DestroyAll() {
			lock (_Lock) {
				// Keys are copied with ToList because DestroyIfExists removes entries during the
				// loop; its nested lock is on the same thread, so it does not block.
				foreach (string key in _appToProxy.Keys.ToList()) {
					DestroyIfExists( key );
				}
			}
		}

		public static void DestroyIfExists(string app) {
			lock (_Lock) {
				if (_appToProxy.ContainsKey( app )) {
					CancellableOperationTracker.CancelOperation( app );
					_appToProxy[app].Dispose();
					_appToProxy.Remove( app );
                    _deadAppProxies.Add(app);
				}
			}
		}

        public static void DestroyProxy(string appId)
        {
            RemoveProxyForApp(appId);
        }

		/// <summary>
		/// Passing deadApp as false disposes and drops the proxy but still lets a later
		/// GetProxyForApp create a new one.
		/// </summary>
		public static void RemoveProxyForApp(string app, bool deadApp = true) {
			lock (_Lock) {
				if (_appToProxy.ContainsKey( app )) {
					_appToProxy[app].Dispose();
					_appToProxy.Remove( app );
					if (deadApp) {
						_deadAppProxies.Add( app );
					}
				}
			}
		}

        public static void RemoveProxyForApp(IBasicTFFeature proxy, bool deadApp = true)
        {
            RemoveProxyForApp(proxy.AppPluginId, deadApp);
        }

        public static void RemoveAll() {
            lock (_Lock) {
                foreach (string key in _appToProxy.Keys.ToList()) {
                    RemoveProxyForApp(key);
                }
            }
        }

        /// <summary>
        /// Call this to check if the Automation version of application is available for test flow.
        /// If not returns null
        /// </summary>
        public static IBenchVueAutomationApplication GetApplicationMetaData(string app) {
            // An application object carrying only the id is enough to find or create the proxy;
            // the returned metadata comes from the app itself.
            BenchVueAutomationApplication bvapp = new BenchVueAutomationApplication();
            bvapp.AppPluginID = app;
            return GetProxyForApp(bvapp).GetApplicationMetaData();
        }

        private static Dictionary<string, IBasicTFFeature> _appToProxy = new Dictionary<string, IBasicTFFeature>();
        private static object _Lock = new object();
        private static List<string> _deadAppProxies = new System.Collections.Generic.List<string>();
    }
}
