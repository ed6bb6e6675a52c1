/*
 * Creates service proxies by requested interface, with a switch for substituting fakes, and
 * defines two concrete proxies. When TestMode is on, CreateInstance first consults registered fake
 * delegates. Otherwise it builds the concrete proxy matching the requested interface, or returns
 * default(T) when none matches. The language proxy asks the service for the current language and
 * falls back to English. Every mobile proxy method verifies the service, makes a blocking call
 * with the default timeout and checks that the reply's error code is zero before reading any
 * value.
 */
using Keysight.BenchVue.Common.ISServiceProxies.Interfaces;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public static class BenchVueServiceProxyClassFactory
    {
        static BenchVueServiceProxyClassFactory()
        {
        }

        /// <summary>
        /// Fakes are only consulted while this is true; registrations stay in place when it is
        /// switched off.
        /// </summary>
        public static bool TestMode;

        // Controlling for unit testing purpose. If TestMode is true, then unit test project
        // use RegisterFakeFactory() to preempt and replace original proxy class
        private static System.Collections.Generic.Dictionary<System.Type, GetFakeServiceProxyDelegate> _TypeToDelegate;


        public static T CreateInstance<T>()
        where T : IBenchVueServiceProxyBase
        {
            Type _type = typeof(T);
            // Both conditions are needed: with TestMode on but nothing registered, the normal
            // concrete proxy is still built.
            if (TestMode && _TypeToDelegate != null)
            {
                // Keys are compared with T by type equivalence. If several match, only the first
                // delegate is used, and it receives T's Type, so one delegate can serve several
                // types.
                List<GetFakeServiceProxyDelegate> DelegateList =
                    _TypeToDelegate.Keys.Where(fakeType => fakeType.IsEquivalentTo(typeof(T)))
                    .Select(fakeType => _TypeToDelegate[fakeType])
                    .ToList();
                if (DelegateList.Count > 0)
                {
                    return (T)DelegateList[0](_type);
                }
            }
            // Matching is on the exact interface, so asking for a concrete proxy class or for some
            // other interface skips every branch. The cast through object is needed because a
            // concrete class cannot be converted directly to a generic T.
            if (typeof(IApplicationServiceProxy).IsEquivalentTo(typeof(T)))
            {
                return (T)(object) new ApplicationServiceProxy();
            }
            if (typeof(IMobileServiceProxy).IsEquivalentTo(typeof(T)))
            {
                return (T)(object) new MobileServiceProxy();
            }
            if (typeof(IInstrumentServiceProxy).IsEquivalentTo(typeof(T)))
            {
                return (T)(object)new InstrumentServiceProxy();
            }
            if (typeof(INotificationServiceProxy).IsEquivalentTo(typeof(T)))
            {
                return (T)(object)new NotificationServiceProxy();
            }
            if (typeof(ISServiceProxies.Interfaces.ITileServiceProxy).IsEquivalentTo(typeof(T)))
            {
                return (T)(object)new Keysight.BenchVue.Common.TypeSystem.TileServiceProxy();
            }
            if (typeof(ILanguageServiceProxy).IsEquivalentTo(typeof(T)))
            {
                return (T)(object)new Keysight.BenchVue.Common.TypeSystem.LanguageServiceProxy();
            }

            // An unmatched type gives default(T), which is null for interface and class types,
            // rather than an exception.
            return default(T);
        }

        // Clear all registrations in the factory
        public static void ClearFakeFactories()
        {
            // Null-conditional because the dictionary is only created on the first registration.
            _TypeToDelegate?.Clear();
        }
        // Register delegate associated with proxy class type to the factory
        public static void RegisterFakeFactory(GetFakeServiceProxyDelegate del, Type fakeType)
        {
            if (_TypeToDelegate == null)
            {
                _TypeToDelegate = new Dictionary<Type, GetFakeServiceProxyDelegate>();
            }
            // If already registered, re register it
            if (_TypeToDelegate.ContainsKey(fakeType))
            {
                _TypeToDelegate.Remove(fakeType);
            }
            _TypeToDelegate.Add(fakeType, del);
        }

    }
}

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class LanguageServiceProxy : BenchVueServiceProxyBase, ILanguageServiceProxy, IBenchVueServiceProxyBase, IDisposable
    {
        public LanguageServiceProxy()
        {
        }

        public Keysight.BenchVue.Common.Resources.enumLanguages GetLanguage()
        {
            ArgMap results = null;

            // Passes an explicit null timeout, where the mobile calls pass the default call
            // timeout.
            results = base.CallWait<LanguageServiceOperation>(() => LanguageServiceOperation.GetLanguage, new ArgMap(), (TimeSpan?)null);

            if (results != null)
            {
                // A non-zero ErrorCode throws with the whole reply. A null reply, or one without
                // Language, falls through to English.
                if (results.ContainsKey("ErrorCode") && results.GetInt("ErrorCode") != 0)
                {
                    throw new BenchVueException(results);
                }
                if (results.ContainsKey("Language"))
                {
                    return (Keysight.BenchVue.Common.Resources.enumLanguages)results.GetInt("Language");
                }
            }
            return Keysight.BenchVue.Common.Resources.enumLanguages.eEnglish;
        }
    }

    public class MobileServiceProxy : BenchVueServiceProxyBase, IMobileServiceProxy, IBenchVueServiceProxyBase, IDisposable
    {
        public MobileServiceProxy()
        {
        }

        public bool IsMobileShellRunning()
        {
            // The bool cast assumes a successful reply carries IsRunning.
            VerifyService();
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.IsShellRunning, null, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
            return (bool)retVal["IsRunning"];
        }

        public bool IsMobileShellPasswordSet()
        {
            VerifyService();
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.IsPasswordSet, null, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
            return (bool)retVal["IsPasswordSet"];
        }

        public void SetAppIsRunning(string pcPluginName, string mobilePluginName, string mobileSvcPath)
        {
            VerifyService();
            // Start sends both plugin names plus the service path; stop, below, sends only the two
            // names.
            ArgMap paramsIn = new ArgMap
            {
                {"PCPluginName", pcPluginName},
                {"MobilePluginName", mobilePluginName},
                {"MobileSvcPath", mobileSvcPath}
            };
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.ClientAppStart, paramsIn, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
        }

        public void SetAppIsStopped(string pcPluginName, string mobilePluginName)
        {
            VerifyService();
            ArgMap paramsIn = new ArgMap
            {
                {"PCPluginName", pcPluginName},
                {"MobilePluginName", mobilePluginName}
            };
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.ClientAppStop, paramsIn, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
        }

        public bool IsMobileRunningOnAppStartup()
        {
            VerifyService();
            // Reads the same IsRunning key as IsMobileShellRunning, but from the startup query.
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.IsMobileRunningOnAppStartup, null, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
            return (bool)retVal["IsRunning"];
        }

        public void RequestMobileShellStart()
        {
            VerifyService();
            // The query methods send null arguments, while this request sends an empty map.
            ArgMap paramsIn = new ArgMap();
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.ClientAppRequestShellStart, paramsIn, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
        }

        public void SetAppTitle(string pcPluginName, string mobilePluginName, string title)
        {
            VerifyService();
            ArgMap paramsIn = new ArgMap
            {
                {"PCPluginName", pcPluginName},
                {"MobilePluginName", mobilePluginName},
                {"Title", title}
            };
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.ClientAppSetTitle, paramsIn, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
        }

        public void SetAppDescription(string pcPluginName, string mobilePluginName, string description)
        {
            VerifyService();
            ArgMap paramsIn = new ArgMap
            {
                {"PCPluginName", pcPluginName},
                {"MobilePluginName", mobilePluginName},
                {"Description", description}
            };
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.ClientAppSetDescription, paramsIn, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
        }

        public void SetMobileAccessSupported(string pcPluginName, bool isMobileAccessSupported)
        {
            VerifyService();
            // This setting and visibility take only the PC plugin name, unlike title and
            // description, which also send the mobile plugin name.
            ArgMap paramsIn = new ArgMap
            {
                {"PCPluginName", pcPluginName },
                {"IsMobileAccessSupported", isMobileAccessSupported}
            };
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.ClientAppSetMobileAccessSupported, paramsIn, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
        }

        public void SetMobileIsVisible(string pcPluginName, bool isVisible)
        {
            VerifyService();
            ArgMap paramsIn = new ArgMap
            {
                {"PCPluginName", pcPluginName },
                {"IsVisible", isVisible}
            };
            ArgMap retVal = base.CallWait<MobileServiceOperation>(() => MobileServiceOperation.ClientAppSetIsVisible, paramsIn, Constant.DefaultKFCallTimeout);
            VerifyErrorCodeIsZero(retVal);
        }
    }

}
