using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace Keysight.BenchVue.Common.DefectReporter.LogInfo
{
    using System.IO.Packaging;

    using Core;

    /// <summary>
    /// Writes a list of files into a package zip, one part per file, named after the file alone.
    /// </summary>
    public class Zipper : Disposable
    {
        private const string kZipFile = "c:\\temp\\MyZipTestFile.zip";
        string _zippedFile;
        public string ZippedFilePath { get { return _zippedFile; } }

        // The Main Function to be called to Zip a List of Files.
        // Note: To Unzip files, Right -Click on the Zip File and 
        // Select "Extract All Files" 
        // ------------------------------------------------------- 
        public void ZipFiles(List<string> files, string destZipfullPath = null) 
        { 
            // Create and open a new ZIP file 
            // ------------------------------ 
            if (destZipfullPath == null)
            {
                // Default path when no destination is given; its folder must already exist.
                _zippedFile = kZipFile;
            }
            else
            {
                _zippedFile = destZipfullPath;
            }
            // Create replaces an existing archive, so parts from an earlier call do not stay.
            Package zip = System.IO.Packaging.Package.Open(_zippedFile, FileMode.Create, FileAccess.ReadWrite);

            try
            {
                // Add the Files to be zipped
                // -------------------------- 
                foreach (string cFile in files)
                {
                    // The first exception stops the loop; the package is closed and the exception
                    // is passed on to the caller.
                    AddFileToZip(zip, cFile);
                }
            }
            catch (Exception)
            {
                zip.Close();
                throw;
            }
            // Close Zip File 
            // -------------- 
            zip.Close();
            zip = null;
        } // ZipFiles() 

        // Add a file to the Zip Package 
        // ----------------------------- 
        private void AddFileToZip(Package pZip, string pFileToAdd)
        {
            // Missing files are skipped without any error.
            if (!File.Exists(pFileToAdd))
            {
                return;
            }

            // Replace spaces with an underscore (_) 
            // ------------------------------------- 
            Uri uri = new Uri(CreateUriFromFilename(pFileToAdd), UriKind.Relative); 
            // CreatePart throws on a duplicate part name, for example when C:\a\x.log and
            // C:\b\x.log both map to /x.log.
            PackagePart packagePartDocument = pZip.CreatePart(uri, "application/zip", CompressionOption.Normal);

            // Read all of the bytes from the file to add to the zip file 
            // ---------------------------------------------------------- 
            byte[] bites = File.ReadAllBytes(pFileToAdd);

            // Compress and write the bytes to the zip file 
            // -------------------------------------------- 
            packagePartDocument.GetStream().Write(bites, 0, bites.Length);
            
        } // AddFileToZip() 

        // Filenames in the zip should not have a space  
        // Replace spaces with underscore 
        // -------------------------------------------- 
        private string CreateUriFromFilename(string pFileName)
        {
            // For example, "C:\My Logs\App Log.txt" becomes "/App_Log.txt", and the folders are
            // dropped.
            pFileName = pFileName.Replace(" ", "_");
            pFileName = "/" + Path.GetFileName(pFileName);
            return pFileName;
        } // CreateUriFromFilename()

    } // Class 
} // Namespace
