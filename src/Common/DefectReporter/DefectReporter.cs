/*
 * Wraps one DefectReportInfo, which the constructor fills with the calling assembly and a serial
 * number from AgtLicenseMgr. Callers adjust it through Setup, load configuration into it with
 * ReadConfig, and then open a DefectReportView on it with Show. The same info object is handed to
 * every Show call, so settings persist between calls, and it is disposed together with this
 * reporter. Exceptions raised while reading configuration or showing the window are logged through
 * BenchVueLogger and not rethrown.
 */
using DefectReportingPresentation.DataStructures;
using Keysight.BenchVue.Common.DefectReporter.Config;
using Keysight.BenchVue.Common.DefectReporter.Core;
using Keysight.BenchVue.Common.DefectReporter.Resources;
using Keysight.BenchVue.Common.DefectReporter.Views;
using Keysight.BenchVue.Common.Licensing;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;
using System;
using System.Reflection;
using System.Windows;

namespace Keysight.BenchVue.Common.DefectReporter
{
    public class DefectReporter : Disposable
    {
        DefectReportInfo _reportInfo;
        
        /// <summary>
        /// Creates the Defect Reporter and initializes the Defect Report window.
        /// </summary>
        public DefectReporter()
        {
            // Get the Common Assembly for this version.
            Assembly asem = Assembly.GetCallingAssembly();
            // Stays an empty string when the serial-number lookup throws; that failure is only
            // logged and construction carries on.
            string SupportID = string.Empty;
            try
            {
                SupportID = AgtLicenseMgr.Instance.GetSerialNumber();
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log("DefectReporter -> {0}", ex.Message);
            }

            _reportInfo = new DefectReportInfo()
                {                    
                    AppAssembly = asem,
                    SupportID = SupportID
                };
        }

        /// <summary>
        /// Returns the very object later passed to ConfigReader and DefectReportView, so changes
        /// made through it before ReadConfig or Show are what those steps see.
        /// </summary>
        public DefectReportInfo Setup 
        { 
            get { return _reportInfo; } 
        }

        /// <summary>
        /// Allows the users to set the language to a different/custom language.
        /// Given language must exist on Resources
        /// </summary>
        public void SetLanguage(enumLanguages language)
        {
            DefectReporterStringProvider.Instance.AppStringProvider.ChangeLanguage(language);
        }

        /// <summary>
        /// Read the configurations for Defect Reporter, that was previously set on Setup object.
        /// </summary>
        public void ReadConfig()
        {
            try
            {
                // The reader works directly on the shared info object, so whatever it sets is what
                // the next Show call displays.
                ConfigReader reader = new ConfigReader(_reportInfo);
                reader.ReadConfig();
            }
            catch (Exception exc)
            {
                BenchVueLogger.Instance.Log("Defect Reporter] " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Shows the Defect Report window.
        /// </summary>
        public void Show(Window win, params Exception[] exceptions)
        {
            // Because of params, Show(win) passes an empty array, not null; only an explicit null
            // argument reaches this branch and hides the exceptions tab.
            if (exceptions == null)
                _reportInfo.ShowExceptionsTab = false;

            try
            {
                _reportInfo.SetExceptions(exceptions);
                var _view = new DefectReportView(_reportInfo);
                _view.ShowDefectReport(win);
            }
            catch(Exception exc)
            {
                BenchVueLogger.Instance.Log("Defect Reporter] " + exc.Message, exc);
            }            
        }      

        /// <summary>
        /// Show the Defect Reporter with a custom message provided by the user.
        /// </summary>
        public void Show(Window win, string customMessage, params Exception[] exceptions)
        {
            if (exceptions == null)
                _reportInfo.ShowExceptionsTab = false;

            try
            {
                // A null or empty message is replaced by the MESSAGE_DefaultCustomMsg string from
                // the string provider's current language, so SetLanguage must run first to affect
                // it.
                _reportInfo.CustomMessage =  string.IsNullOrEmpty(customMessage)? DefectReporterStringProvider.Instance.AppStringProvider.GetString("MESSAGE_DefaultCustomMsg") : customMessage;
                _reportInfo.SetExceptions(exceptions);
                var _view = new DefectReportView(_reportInfo);
                // The view is raised to Topmost before being shown, and the lambda handed to
                // Utility.BeginInvokeSafe clears the flag again afterwards.
                _view.Topmost = true;
                Utility.BeginInvokeSafe(() => { _view.Topmost = false; });
                _view.ShowDefectReport(win);
                _view = null;
            }
            catch (Exception exc)
            {
                BenchVueLogger.Instance.Log("Defect Reporter] " + exc.Message, exc);
            }
        }

        protected override void DisposeManagedResources()
        {
            // The info object belongs to this reporter, so it is disposed here before the base
            // class cleanup runs.
            _reportInfo.Dispose();
            
            base.DisposeManagedResources();
        }
    }
}
