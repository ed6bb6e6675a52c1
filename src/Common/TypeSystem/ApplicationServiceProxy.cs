using Keysight.BenchVue.Common;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// ApplicationServiceProxy provides the proxy implementation for accessing the IApplicationService
    /// that is published on the Shell application.
    /// It is meant to perform the connect and disconnect call logic in such a way that the caller
    /// doesn't have to worry about the connect/disconnect state.  When the caller wants to use the
    /// provided service, it need merely call the appropriate method if service().<method>().  For example:
    /// if (appServiceProxy.service().CloseApplication() == true)  It is optional for the client to call
    /// Connect or Disconnect.  However, this sort of proxy object doesn't distinguish between shared
    /// and unique connections and therefore can't support the multiply connected assumptions of shared
    /// services.  Thus, the proxy wants to be a unique object in such a scenario.
    /// </summary>
	public class ApplicationServiceProxy : BenchVueServiceProxyBase, IApplicationServiceProxy
    {
        public event EventHandler<ApplicationLicenseChangedArgs> ApplicationLicenseChanged;

		public ApplicationServiceProxy()
        {
            // The license-change subscription is made once in the constructor, so each proxy
            // instance handles the topic independently.
            Subscribe<ApplicationServiceTopic>(() => ApplicationServiceTopic.AppLicenseChangedEvent, LicenseChangedHandler);
        }
      
        /// <summary>
        /// Delegate to handle topic ApplicationServiceTopic.AppLicenseChangedEvent
        /// </summary>
        /// <param name="topic">the subscribed topic</param>
        /// <param name="payload">Map of arguments for the topic: HardKey</param>
        private void LicenseChangedHandler(string topic, ArgMap payload)
        {
            // DoWork runs on a thread-pool thread, so ApplicationLicenseChanged subscribers are
            // raised off the caller's thread and must marshal to a UI thread themselves. The topic
            // handler returns at once instead of waiting for subscribers.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (a, b) =>
            {

                // construct the event args with the payload.
                ApplicationLicenseChangedArgs licenseChangedArgs = ApplicationLicenseChangedArgs.FromArgMap(payload);

                Debug.WriteLine("LicenseChangedHandler called with Activation Status: " + licenseChangedArgs.HasReceivedActivation);

                // if we at least have one subscriber, notify of the license change.
                if (ApplicationLicenseChanged != null)
                {
                    ApplicationLicenseChanged(this, licenseChangedArgs);
                }
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Implements the interface method LicenseChange() by calling the remote ApplicationService method.
        /// Because this interface has no return value, it is not expecting a response dictionary.
        /// </summary>
        /// <param name="args">arguements for notifying the LicenseChange()</param>
        public void LicenseChange(ApplicationLicenseChangedArgs args)
        {
            // Verify that a service is registered to process the call.
            VerifyService();

            // args must be non-null; ToArgMap is called on it directly.
            ArgMap argMap = args.ToArgMap();
            Call<ApplicationServiceOperation>(() => ApplicationServiceOperation.LicenseChange, argMap, null, null);
            // No response expected.
        }

        /// <summary>
        /// Implements the interface method GetApplicationMetaData()
        /// </summary>
        /// <returns>the AppMetaData that the service returns, or null if it returns none.</returns>
        public AppMetaData GetApplicationMetaData(string ApplicationId)
        {
            // Verify that a service is registered to process the call.
            VerifyService();

            ArgMap argMapParams = new ArgMap();
            argMapParams["ApplicationId"] = ApplicationId;
            ArgMap resp = CallWait<ApplicationServiceOperation>(() => ApplicationServiceOperation.GetAppMetaData, argMapParams, Constant.DefaultKFCallTimeout);
            AppMetaData appmd = null;

            // A missing ErrorCode counts as success (0); only a nonzero code throws.
            int errCode = 0;
            if (resp.ContainsKey("ErrorCode"))
            {
                // Unboxing with (int) throws InvalidCastException if the service stored the code
                // as any other numeric type.
                errCode = (int)resp["ErrorCode"];
            }

            if ( errCode != 0 )
            {
                throw BenchVueException.GetExceptionObject(resp);
            }

            // With no ReturnValue and no error, the method returns null rather than throwing, so
            // callers must check for null.
            if (resp.ContainsKey(ServiceConstant.ReturnValue))
            {
                ArgMap am = (ArgMap)resp[ServiceConstant.ReturnValue];
                appmd = AppMetaData.FromArgMap(am);
            }

            return appmd;
        }

        /// <summary>
        /// Implements the interface for LaunchApp operation for this application service
        /// </summary>
        /// <param name="appId">Get from GetApplicationList()</param>
        /// <param name="resourceDescriptor">the instrument address</param>
        /// <param name="bDemo"> launch as simulated mode</param>
        /// <param name="commandLineArguments">the command line arguments</param>
        /// <param name="pid">output the process Id</param>
        /// <returns>The operation's return value</returns>
        public int LaunchApp(string appId, string resourceDescriptor, bool bDemo, 
            string commandLineArguments, out int pid)
        {
            // verify that a service is registered to process the call
            VerifyService();

            // Unlike the other calls, LaunchApp does not throw on a service error; it returns the
            // code. A response with no ErrorCode yields -1, and pid stays -1 when no ReturnValue
            // comes back.
            int errCode = -1;
            pid = -1;

            Debug.WriteLine("LaunchApp called by application with ID: " + appId);

            ArgMap requestMap = new ArgMap
            {
                { "Id", appId },
                { "ResourceDescriptor", resourceDescriptor },
                { "Arguments", commandLineArguments },
                { "IsSimulated", bDemo }
            };

            ArgMap dctResponse = CallWait<ApplicationServiceOperation>(() => ApplicationServiceOperation.LaunchApp, requestMap, Constant.DefaultKFCallTimeout);

            if (dctResponse.ContainsKey("ErrorCode"))
            {
                errCode = (int)dctResponse["ErrorCode"];
            }

            if (dctResponse.ContainsKey(ServiceConstant.ReturnValue))
            {
                // The process id is read only when ReturnValue is present; otherwise pid keeps its
                // initial value.
                pid = dctResponse.GetInt(ServiceConstant.ReturnValue);
            }

            Debug.WriteLine("LaunchApp called returned with code: " + errCode);

            return errCode;
        }

        /// <summary>
        /// Returns icons keyed by the keys of the service's return map. A nonzero ErrorCode throws,
        /// and a response without ReturnValue yields an empty dictionary, never null.
        /// </summary>
        public Dictionary<string, AppIcon> GetAppIcons(List<string> appIds, int width, int height)
        {
            // verify that a service is registered to process the call
            VerifyService();

            ArgMap requestMap = new ArgMap
            {
                { "Ids", appIds },
                { "Width", width },
                { "Height", height }
            };

            ArgMap dctResponse = CallWait<ApplicationServiceOperation>(() => ApplicationServiceOperation.GetAppIcons, requestMap, Constant.DefaultKFCallTimeout);
            Dictionary<string, AppIcon> dictionary = new Dictionary<string, AppIcon>();

            int errCode = 0;
            if (dctResponse.ContainsKey("ErrorCode"))
            {
                errCode = (int)dctResponse["ErrorCode"];
            }

            if ( errCode != 0 )
            {
                throw BenchVueException.GetExceptionObject(dctResponse);
            }

            if (dctResponse.ContainsKey(ServiceConstant.ReturnValue))
            {
                ArgMap returnMap = (ArgMap)dctResponse[ServiceConstant.ReturnValue];
                foreach (string key in returnMap.Keys)
                {
                    // Every entry must carry Image, CRC and Type; a missing key or a value of
                    // another type throws and aborts the whole call.
                    ArgMap keyMap = (ArgMap)returnMap[key];
                    byte[] imgBytes = (byte[])keyMap["Image"];
                    int crc = (int)keyMap["CRC"];
                    string type = (string)keyMap["Type"];

                    AppIcon icon = new AppIcon();
                    // A null image still adds an entry, so every returned key appears in the
                    // result, with or without a picture.
                    if (imgBytes != null)
                    {
                        icon.MakeImage(imgBytes);
                    }

                    string dictKey = string.Format("{0}" , key);
                    // Add throws ArgumentException if the same key appears twice.
                    dictionary.Add(dictKey, icon);
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Launches Shell.exe.
        /// </summary>
        public void LaunchShell()
        {
            // Verify that a service is registered to process the call.
            VerifyService();

            // The response is ignored, so errors the service reports here are not surfaced; the
            // call still blocks up to DefaultKFCallTimeout.
            ArgMap resp = CallWait<ApplicationServiceOperation>(() => ApplicationServiceOperation.LaunchShellRequest, new ArgMap(), Constant.DefaultKFCallTimeout);

            return;
        }
    }
}
