/*
 * Abstract base for spoolable arrays: every data, HDF5 and memory-event member is left abstract,
 * and the shared code here only manages the disk spool file. CreateDirectory picks a numbered
 * folder under the temp path with no more than 500 files, or falls back to the temp root.
 * OpenTempFile then takes a fresh number from a static counter and opens the first name not
 * already listed. CloseTempFile closes and deletes that file. All of this runs under
 * SpoolableDataArray._new_spool_file_lock and advances counters shared with SpoolableDataArray,
 * and SpoolFileName only yields the right path after OpenTempFile has set _directory_index,
 * _file_index or _alternate_file_name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.CommunicationsFabric.Protocol;
using HDF5DotNet;
using System.IO;

using Microsoft.Win32.SafeHandles;
using System.Collections;
using System.Threading;



namespace Keysight.BenchVue.DataManagerShared
{
    public abstract class SpoolableArrayBase<T> : ISpoolableDataArray<T> , ISpoolableDataArrayMemoryEventResponse, IDisposable
    {
        /// <summary>
        /// CreateDirectory moves on from any folder holding more than this many files. OpenTempFile
        /// allows 2 * 500 + 50 = 1050 name attempts.
        /// </summary>
        protected const int MAX_FILES_ALLOWED_IN_ONE_DIRECTORY = 500;
        /// <summary>
        /// Copied from SpoolableDataArray._directory_index_number by CreateDirectory, so
        /// SpoolFileName can rebuild this instance's folder name later.
        /// </summary>
        protected uint _directory_index;
        
        /// <summary>
        /// When non-null this full path replaces the computed name. It is set only when the
        /// fallback directory is used and cleared on close or on a failed open.
        /// </summary>
        protected string _alternate_file_name;

        /// <summary>
        /// A static in a generic class is separate for each constructed type T. Arrays of different
        /// element types can therefore propose the same number, and collisions are left to the
        /// directory-listing check and the open attempt.
        /// </summary>
        internal static volatile uint _file_index_number;
        /// <summary>
        /// The counter value this instance claimed for its name in the numbered folder.
        /// </summary>
        protected uint _file_index;

        /// <summary>
        /// Cleared when opening the spool file fails.
        /// </summary>
        protected bool _data_has_been_scrolled_to_file;

        public abstract T this[long n] { get; set; }

        public abstract long LongLength { get; }

        public abstract long NumElements { get; }

        public abstract void Append(ISpoolableDataArray<T> other);

        public abstract void Append(T[] data);

        public abstract bool CanAcceptDataWithoutMemoryThrashing(long numElementsToAccept);

        public abstract T[] GetDataAt(long nStartIndex, long nEndIndex);

        public abstract ISpoolableDataArray<T> GetRange(long start, long stop);

        // HDF5
        public abstract void SaveToHDF5Dataset(H5DataSetId target, H5DataTypeId type, long num_points_to_write = -1);

        public abstract void ReadFromHDF5Dataset(H5DataSetId dataset);

        public abstract void AppendToHDF5Dataset(H5DataSetId dataset, bool resave_completely, long num_points_to_save = -1);

        public abstract void CopyDataFrom(ISpoolableDataArray<T> other1);

        public abstract bool AllDataHasBeenSpooledToDisk { get; }

        public abstract ISpoolableDataArray<T> Clone { get; }

        public abstract T[] ToCustomArray { get; }

        public abstract bool RespondToMemoryEvent();
        public abstract void RespondToDefragEvent();
        public abstract void RespondToMemoryReleaseEvent();
        public abstract void RespondToShutdownEvent();
        public abstract long GetMemoryBufferSize();
        public abstract void DumpStatistics();

        public abstract void Dispose();

        public abstract IEnumerator<T> GetEnumerator();


        /// <summary>
        /// Example: with _directory_index 3 and _file_index 17, this returns the temp path +
        /// "Keysight Spool Files 3\Spool File 17.dat".
        /// </summary>
        protected string SpoolFileName
        {
            get
            {
                if (_alternate_file_name != null)
                    return (_alternate_file_name);
                return (Path.GetTempPath() + "Keysight Spool Files " + _directory_index.ToString() + @"\Spool File " + _file_index.ToString() + ".dat");
            }
        }


        /// <summary>
        /// Returns without doing anything if a handle already exists. The search runs under a lock
        /// so two instances never claim the same counter value at once.
        /// </summary>
        protected virtual void OpenTempFile(ref NativeMethods _winFileIO)
        {
            if (_winFileIO != null)
                return;
            try
            {
                lock (SpoolableDataArray._new_spool_file_lock)
                {

                    string dir_path;
                    // A true result means the folder is the fallback root, and the full name is
                    // then kept in _alternate_file_name.
                    bool use_alternate_directory = CreateDirectory(out dir_path);
                    // This listing is taken once and refreshed only after an open attempt fails.
                    string[] dir_listing = Directory.GetFiles(dir_path);

                    _winFileIO = new NativeMethods();


                    bool file_is_open = false;
                    int max_count = 0;
                    do
                    {
                        
                        string proposed_file_name;
                        if (use_alternate_directory)
                            proposed_file_name = _alternate_file_name = dir_path + "Spool File " + _file_index_number.ToString() + ".dat";
                        else
                        {
                            // Setting _file_index first is what makes SpoolFileName yield the
                            // proposed name.
                            _file_index = _file_index_number;
                            proposed_file_name = SpoolFileName;
                        }
                        // The counter advances on every attempt, so a failed or skipped name is
                        // never proposed again by this type.
                        _file_index_number++;
                        // Names already in the listing are skipped without trying to open them.
                        if (!dir_listing.Contains(proposed_file_name))
                        {
                            try
                            {
                                _winFileIO.OpenForReadingAndWriting(proposed_file_name);
                                file_is_open = true;
                            }
                            catch
                            {
                                // The open failed, so the listing is re-read in case another
                                // process created files, and the loop tries the next number.
                                dir_listing = Directory.GetFiles(dir_path);
                            }
                        }

                        max_count++;
                    }
                    while ((max_count < 2 * MAX_FILES_ALLOWED_IN_ONE_DIRECTORY + 50) && !file_is_open);
                    // All attempts were used up, so the fields are reset and the IOException is
                    // left to the outer catch to convert.
                    if (!file_is_open)
                    {
                        _winFileIO = null;
                        _alternate_file_name = null;
                        throw new IOException("No spool file could be opened in " + dir_path);
                    }
                }
            }
            catch (Exception ex)
            {
                // _winFileIO is already null on the exhausted-attempts path, so this only closes a
                // handle left from an exception thrown mid-open.
                CloseTempFile(ref _winFileIO);
                _data_has_been_scrolled_to_file = false;

                // While the thread is being aborted, the error is swallowed after a one-second
                // pause. Otherwise it is rethrown as a spooling DataManagerException unless the
                // message itself reports an abort.
                if ((Thread.CurrentThread.ThreadState == ThreadState.AbortRequested) || (Thread.CurrentThread.ThreadState == ThreadState.Aborted))
                {
                    Thread.Sleep(1000);
                }
                else
                {
                    if (!ex.Message.Contains("Thread was being aborted"))
                        throw new DataManagerException(DataManagerException.ErrorNumberEnum.kErrorWhileSpooling, "Cannnot open a new disk file for data storage.  Data may be corrupted!  Windows error message is: " + ex.Message, ex.StackTrace);
                }
            }

        }
        


        /// <summary>
        /// Returns true only when the fallback temp root or c:\temp is used. Starting from the
        /// shared counter, an unlistable or overfull folder makes it advance until it finds an
        /// existing folder with at most 500 files or an unused number below 64000. Example: the
        /// counter is 2, folder 2 holds 501 files and folder 3 does not exist, so the counter
        /// becomes 3, folder 3 is created and false is returned.
        /// </summary>
        protected bool CreateDirectory(out string path)
        {
            bool use_alternate_directory = false;
            string parent_path = Path.GetTempPath();
            _directory_index = SpoolableDataArray._directory_index_number;
            path = parent_path + "Keysight Spool Files " + SpoolableDataArray._directory_index_number.ToString() + @"\";
            string[] dir_listing = null;
            if (!Directory.Exists(path))
            {
                try
                {
                    // A creation failure is swallowed, which leaves dir_listing null and forces
                    // the search below.
                    Directory.CreateDirectory(path);
                    dir_listing = Directory.GetFiles(path);
                }
                catch { }
            }
            else
            {
                dir_listing = Directory.GetFiles(path);
            }
            bool found_good_directory = false;
            if ((dir_listing == null) || (dir_listing.Length > MAX_FILES_ALLOWED_IN_ONE_DIRECTORY))
            {
                bool found_new_dir = false;
                do
                {
                    // The increment is kept in the shared counter, so later calls start from the
                    // newer folder.
                    SpoolableDataArray._directory_index_number++;
                    _directory_index = SpoolableDataArray._directory_index_number;
                    path = parent_path + "Keysight Spool Files " + SpoolableDataArray._directory_index_number.ToString() + @"\";
                    if (Directory.Exists(path))
                    {
                        dir_listing = Directory.GetFiles(path);
                        if (dir_listing.Length <= MAX_FILES_ALLOWED_IN_ONE_DIRECTORY)
                        {
                            found_new_dir = true;
                            found_good_directory = true;
                        }
                    }
                    else
                    {
                        // An unused number ends the search, and that folder is created after the
                        // loop.
                        found_new_dir = true;  // preserve same logic for highest level as for one level above
                    }
                }
                while ((SpoolableDataArray._directory_index_number < 64000u) && !found_new_dir);
                // if NONE Of the values is good, set up for fallback
                if ((SpoolableDataArray._directory_index_number < 64000u) && !found_good_directory)
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                        dir_listing = Directory.GetFiles(path);
                    }
                    catch { }
                }
            }
            // No numbered folder exists at this point, so the method falls back to the temp root,
            // then c:\temp, and throws if neither exists.
            if (!Directory.Exists(path))
            {
                use_alternate_directory = true;
                path = Path.GetTempPath();
                if (!Directory.Exists(path))
                {
                    path = @"c:\temp\";         // last ditch effort
                }
                if (!Directory.Exists(path))
                {
                    throw new DataManagerException(DataManagerException.ErrorNumberEnum.kErrorWhileSpooling, "Cannot create a directory for a new spool file.");
                }
                dir_listing = Directory.GetFiles(path);
            }
            return (use_alternate_directory);
        }

        // should behave properly even if called when file isn't open
        protected virtual void CloseTempFile(ref NativeMethods _winFileIO)
        {
            // Returns at once when nothing is open, so error paths can call it unconditionally.
            if (_winFileIO == null)
                return;
            try
            {
                _winFileIO.Close();
                // The delete uses SpoolFileName, so it must run before _alternate_file_name is
                // cleared. Close and delete errors are swallowed, and the fields are reset
                // regardless.
                File.Delete(SpoolFileName);
            }
            catch { }
            _winFileIO = null;
            _alternate_file_name = null;
        }

        /// <summary>
        /// The non-generic enumerator forwards to the abstract typed one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

}
