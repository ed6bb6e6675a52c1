/*
 * Keeps one process-wide Settings instance for the annotation tool and reads and writes it as XML
 * in a per-application data folder. The static constructor starts with default settings and tries
 * to create that folder. LoadSettings replaces the settings only after a successful read, and
 * SaveSettings overwrites the file. Errors in either are logged and not rethrown.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System.Reflection;
    using Keysight.BenchVue.Common;
    using Keysight.BenchVue.Common.TypeSystem;

    public static class SettingsManager
    {
        private static Settings settings;
        private const string applicationDataDirectory = "Keysight";
        private const string settingsFileName = "AnnotationTool.settings";

        static SettingsManager()
        {
            settings = new Settings();
            EnsureDirectoryExists();
        }

        public static Settings ApplicationSettings
        {
            get { return settings; }
        }

        private static string SettingsFileName
        {
            get { return Path.Combine(AppDataFolderName(), settingsFileName); }
        }

        public static bool IsSettingFileExist
        {
            get
            {
                return File.Exists(SettingsFileName);
            }
        }

        /// <summary>
        /// Loads the user settings
        /// </summary>
        public static void LoadSettings()
        {
            // The current settings are replaced only after deserialization succeeds; a missing or
            // malformed file is logged and leaves the settings unchanged.
            var settingsNew = new Settings();
            try
            {
                var serializer = new XmlSerializer(typeof(Settings));
                using (var stream = new FileStream(SettingsFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    settingsNew = (Settings)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(
                    "[AnnotationToolSettings] error loading settings " + ex.Message);
                return;
            }
  
            settings = settingsNew;
        }

        /// <summary>
        /// Saves the current settings to disk
        /// </summary>
        public static void SaveSettings()
        {           
            try
            {
                var serializer = new XmlSerializer(typeof(Settings));
                // FileMode.Create truncates an existing file, and FileShare.None blocks other
                // readers while writing.
                using (var stream = new FileStream(SettingsFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    serializer.Serialize(stream, settings);
                }
            }
            catch (Exception ex)
            {
                BenchVueLogger.Instance.Log(
                    "[AnnotationToolSettings] error saving settings " + ex.Message);
            }
        }

        /// <summary>
        /// A failure here is only traced, so later loads and saves fail on their own and get logged
        /// there.
        /// </summary>
        private static void EnsureDirectoryExists()
        {
            try
            {
                var directory = new DirectoryInfo(AppDataFolderName());
                if (!directory.Exists)
                {
                    directory.Create();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Takes the name of the folder that holds the entry executable and passes it to
        /// LocalApplicationDataForApp. For a path such as C:\Apps\Tool\app.exe, the last separator
        /// comes before "app.exe", the next one found from there comes before "Tool", and the text
        /// between them, "Tool", is used.
        /// </summary>
        private static string AppDataFolderName()
        {
            var ret = "";
            var s = Assembly.GetEntryAssembly().Location;
            if (s != null)
            {
                var appDataBenchVueFolderNameEnd = s.LastIndexOf(@"\", s.Length);
                // Starting the search before the last separator skips that separator, so the
                // separator one folder level up is found.
                var appDataBenchVueFolderNameStart = s.LastIndexOf(@"\", appDataBenchVueFolderNameEnd - 2);
                ret = s.Substring(appDataBenchVueFolderNameStart + 1, appDataBenchVueFolderNameEnd - appDataBenchVueFolderNameStart - 1);
                ret = Keysight.BenchVue.Common.TypeSystem.Constant.LocalApplicationDataForApp(ret);
            }

            return ret;
        }
    }
}
