/*
 * Manages a subfolder of the user's temp path. New file paths are GUID-named .bin entries in that
 * folder, which is created on demand, and the whole folder can be deleted recursively.
 */
using System;
using System.IO;

namespace Keysight.BenchVue.Common.Utilities
{
    internal class TempFileCreator
    {
        static string BVFolder = "KeysightTempBV";

        public static string GetNewTempFilePath
        {
            get
            {
                // Each read yields a fresh GUID, so repeated reads give different paths. The file
                // itself is not created.
                return Path.Combine(GetCreateBVTempFolderPath, System.Guid.NewGuid() + ".bin");
            }
        }

        internal static string GetCreateBVTempFolderPath
        {
            get
            {
                string fileDir = GetBVTempFolderPath;
                if (!Directory.Exists(fileDir))
                {
                    // A failed create is ignored, so the returned folder may not exist.
                    try
                    {
                        Directory.CreateDirectory(fileDir);
                    }
                    catch
                    {
                    }
                }
                return fileDir;
            }
        }

        private static string GetBVTempFolderPath
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), BVFolder);
            }
        }

        internal static void DeleteBVTempFolder()
        {
            if (Directory.Exists(GetBVTempFolderPath))
            {
                // Deletion failures, such as a file still in use, are ignored, and the folder may
                // partly remain.
                try
                {
                    Directory.Delete(GetBVTempFolderPath, true);
                }
                catch
                {
                }
            }
        }
    }
}
