using System;
namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// common error code for other applications, for example BV applications.
    /// This will be published through local wcf over named pipe
    /// Please indicate in the comment if this error is only for BV applications.
    /// </summary>
    public class CommonErrorCode
    {
        /// <summary>
        /// Codes are negative and grouped by thousands per area. Check the whole class for a number
        /// before reusing it, because some blocks interleave.
        /// </summary>
        public const int UNSPECIFIED_ERROR = -1;
        #region BVServices Errors

        /// <summary>
        /// Some exception occurred at WCF service side.
        /// Please check the Beanch Vue Services logs for the details.
        /// </summary>
        public const int SERVICE_NOT_AVAILABLE = -1000;
        public const int SERVICE_RAISE_EXCEPTION = -1001;
        public const int SERVICE_INVALID_METHOD_CALL = -1002;

        public const int SERVICE_APPMANAGER_APPNOTFOUND = -2000;
        public const int SERVICE_APPMANAGER_ERRORLAUNCHINGAPP = -2001;
        public const int SERVICE_APPMANAGER_CANTLAUNCHINSTINUSE = -2002;

        public const int INST_NOT_LISTED_IN_SERVICE = -3000;
        public const int INST_ALREADY_REGISTERED = -3001;
        public const int NOT_ABLE_TO_CONNECT_WITH_INST = -3002;
        public const int NOT_ABLE_TO_RETERIVE_INST_INFO = -3003;

        public const int MOBILE_INTERFACE_DISABLED = -4000;
        #endregion

        #region BVDeviceService Errors
        public const int INST_OPEN_SESSION_FAILED = -5000;
        public const int INST_CLOSE_SESSION_FAILED = -5001;
        public const int INST_MEMORY_DATA_CORRUPTED = -5002;

        /// <summary>
        /// This is an internal guard rail check.
        /// This means software resets couter on Inst,
        /// App is erroroneously reading the status register incorrectly,
        /// which indicates serious issue in App.
        /// If this error is encountered please discuss and involve the protocol owner immediately.
        /// </summary>
        public const int FAILED_TO_CHECK_INST_STATUS_REG = -5003;
        #endregion

        #region BVDataManager Errors
        /// <summary>
        /// This error is published when the version is not supported and layout different from the SW.
        /// App knows how to parse that configure file.
        /// </summary>
        public const int APP_DOES_NOT_SUPPORT_THIS_INST = -6000;

        /// <summary>
        /// This error is publish if configure file is not the same version as SW.
        /// App know how to parse that file.
        /// </summary>
        public const int CONFIG_FILE_VERSION_NOT_SUPPORTED = -6001;

        /// <summary>
        /// This error is publish if configure file from other model is loaded.
        /// App does not know how to parse that file.
        /// </summary>
        public const int CONFIG_FILE_OTHER_MODEL_NOT_SUPPORTED = -6002;
        public const int APPLICATION_IS_HAVING_ACQUIRED_DATA = -6003;
        public const int DEVICE_INTERACTION_NOT_ALLOWED_WHILE_ACQUIRING_DATA = -6004;
        public const int APPLICATION_CUSTOM_CLOSE_MESSAGE = -6005;

        /// <summary>
        /// The file block starts at -7001, and -7000 is not assigned.
        /// </summary>
        public const int FILE_CAN_NOT_BE_CREATED = -7001;
        public const int DISK_IS_FULL = -7002;
        public const int FILE_IO_ERROR = -7003;
        public const int FILE_ACCESS_VIOLATION = -7004;
        public const int FILE_NOT_FOUND = -7005;
        public const int FILE_NOT_ABLE_LOAED = -7006;
        public const int DISK_IS_FULL_DATALOGGING_STOPED = -7007;
        public const int DISK_IS_FULL_CANNOT_OPEN_DATALOG = -7008;
        public const int DISK_IS_FULL_CANNOT_SAVE_DATALOG = -7009;
        public const int FILE_DIR_ALREADY_EXIST = -7010;


        /// <summary>
        /// This error is published if .state, .bnch or bvconfig file is not valid XML format or
        /// if the input instrument has nothing to do with the loaded state
        /// </summary>
        public const int INVALID_STATE_FILE = -8001;
        public const int FEWER_INST_THAN_STATE = -8002;
        public const int MORE_INST_THAN_STATE = -8003;
        public const int BENCH_FILE_STATE_INSTRUMENT_NOT_FOUND = -8004;

        /// <summary>
        /// This -9xxx code sits among the -8xxx codes, and the LTT block below skips -9007 for it.
        /// New notification codes must not take -9007.
        /// </summary>
        public const int EXCEL_NOT_INSTALLED = -9007;

        /// <summary>
        /// The -8xxx numbers run across several groups: datalog -8005..-8009 and -8016, state and
        /// load -8010..-8015, license -8017. The next free number is -8018.
        /// </summary>
        public const int DATA_LOG_FILE_CORRUPTED = -8005;
        public const int DATA_LOG_ALREADY_OPEN = -8006;
        public const int DATALOG_VERSION_MISMATCH = -8007;
        public const int DATALOG_ALREADY_EXIST = -8008;
        public const int DATALOG_OUT_OF_MEMORY = -8009;
        public const int DATALOG_CONTENT_RETERIVE_ERROR = -8016;


        public const int CANNOT_LOAD_STATE_FILE_APP_NOTCONECTED_WITH_INSTRUMENT = -8010;
        public const int STATE_LOAD_NOT_ALLOWED_IN_ACQUISTION = -8011;
        public const int INVALID_DATALOG_FILENAME = -8012;
        public const int CANNOT_DELETE_RENAME_AS_DATALOG_IS_IN_USE = -8013;
        public const int CANNOT_OPEN_AS_DATALOG_IS_ALREADY_OPENED = -8014;
        public const int STAT_FILE_NOT_VALID_FOR_INST = -8015;

        #region license related
        /// <summary>
        /// This error code is for the state files that's been used to load into another application which is not licensable.
        /// </summary>
        public const int CEBLOCK_LICENSE_ERROR_STATFILE = -8017;
        #endregion

        #region VisaError
        /// <summary>
        /// These HRESULT-style literals are above int.MaxValue, so unchecked is needed to
        /// reinterpret the bits as a negative int. For example, 0x80040060 becomes -2147221408.
        /// They cannot collide with the small negative codes above.
        /// </summary>
        public const int E_VISA_NCIC = unchecked((int)0x80040060);
        public const int VI_ERROR_CONN_LOST = unchecked((int)0x800400a6);
        public const int E_VISA_RSRC_BUSY = unchecked((int)0x80040072);
        public const int E_VISA_IO = unchecked((int)0x8004003e);
        public const int E_VISA_IN_PROGRESS = unchecked((int)0x80040039);
        public const int E_VISA_ABORT = unchecked((int)0x80040030);
        public const int VI_ERROR_TMO = unchecked((int)0x80040015);
        public const int E_VISA_RSRC_NFOUND = unchecked((int)0x80040011);
        public const int VI_ERROR_RSRC_LOCKED = unchecked((int)0x8004000f);
        public const int E_VISA_INV_OBJECT = unchecked((int)0x8004000e);
        public const int VI_ERROR_SYSTEM_ERROR = unchecked((int)0x80040000);
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);

        /// <summary>
        /// This has the same low bits as E_VISA_IO but a different high word, so the two values
        /// compare unequal.
        /// </summary>
        public const int E_VI_ERROR_IO = unchecked((int)0xbfff003e);
        //VISA error strings
        public const string E_VISA_NCIC_MSG = "E_VISA_NCIC";
        /// <summary>
        /// Each string is the name of its constant. VI_ERROR_IO_MSG pairs with E_VI_ERROR_IO, and
        /// E_UNEXPECTED has no string.
        /// </summary>
        public const string VI_ERROR_CONN_LOST_MSG = "VI_ERROR_CONN_LOST";
        public const string E_VISA_RSRC_BUSY_MSG = "E_VISA_RSRC_BUSY";
        public const string E_VISA_IO_MSG = "E_VISA_IO";
        public const string E_VISA_IN_PROGRESS_MSG = "E_VISA_IN_PROGRESS";
        public const string E_VISA_ABORT_MSG = "E_VISA_ABORT";
        public const string VI_ERROR_TMO_MSG = "VI_ERROR_TMO";
        public const string E_VISA_RSRC_NFOUND_MSG = "E_VISA_RSRC_NFOUND";
        public const string VI_ERROR_RSRC_LOCKED_MSG = "VI_ERROR_RSRC_LOCKED";
        public const string E_VISA_INV_OBJECT_MSG = "E_VISA_INV_OBJECT";
        public const string VI_ERROR_SYSTEM_ERROR_MSG = "VI_ERROR_SYSTEM_ERROR";
        public const string VI_ERROR_IO_MSG = "VI_ERROR_IO";

        /// <summary>
        /// The text matches the English message of a FormatException from number parsing, so any
        /// comparison against it depends on the message language.
        /// </summary>
        public const string INST_MEMORY_DATA_CORRUPTED_MSG = "Input string was not in a correct format.";
        #endregion

        #endregion

        #region LTT Errors
        //Notification Service

        public const int NOTIFICATIONS_NO_SETTINGS_FOR_USER = -9001;
        public const int NOTIFICATIONS_SAVE_SETTINGS_FAILED = -9002;
        public const int NOTIFICATIONS_EMAIL_SEND_FAILED = -9003;
        public const int NOTIFICATIONS_OUTLOOK_EMAIL_FAILED = -9004;
        public const int NOTIFICATIONS_EMAIL_DISPLAYED_NOT_SENT = -9005;
       
        public const int LANGUAGE_CHANGE_NOT_ALLOWED_WHILE_ACQUIRING_DATA = -9006;
        public const int RECIPIENTS_LIST_EMPTY = -9008;
        #endregion

        #region Common

        #region Export Errors
        public const int EXPORT_TARGET_NOT_SUPPORTED = -10001;
        public const int EXPORT_NO_DATA_EXIST = -10002;
        #endregion

        #region MS Office Errors
        public const int MSOFFICE_LICENSE_EXPIRED = -10003;
        public const int MSOFFICE_EXCEL_NOT_INSTALLED = -10004;
        public const int MSOFFICE_WORD_NOT_INSTALLED = -10005;
        #endregion

        #region UnitTest Case
        /// <summary>
        /// This is publised during the test settings.
        /// </summary>
        public const int UNIT_TESTCASE_NOT_SUPPORTED = -11001;
        /// <summary>
        /// Description text paired with UNIT_TESTCASE_NOT_SUPPORTED.
        /// </summary>
        public const string UNIT_TESTCASE_NOT_SUPPORTED_DESC = "Unit test case not supported.";
        #endregion

        #endregion

        #region Automation Errors
        //interop
        public const int AUTOMATION_INTEROP_NOT_SUPPORTED = -12001;
        /// <summary>
        /// Names switch to PascalCase from here, but the values stay in the -12xxx automation
        /// range.
        /// </summary>
        public const int AppNotAvailableForSequenceExecution = -12002;
        public const int FlowIsNotInAValidState = -12003;
        public const int CanNotStartAppAsItsUnderUpdate = -12004;
        public const int FlowDoesNotContainASequence = -12005;
        public const int CantPerformOperationApplicationUpdateInProgress = -12006;
        public const int CantPerformOperationTestFlowExecutionInProgress = -12007;
        public const int AutomationSequenceExecutionIsEmpty = -12008;

        #endregion
    }

    /// <summary>
    /// Process-wide singleton with no state, reached only through Instance.
    /// </summary>
    public class FileUtilities
    {
        #region Static Properties / Members
        /// <summary>
        /// volatile lets the unlocked first check see a fully constructed instance once another
        /// thread has published it.
        /// </summary>
        private static volatile FileUtilities _Instance;

        public static FileUtilities Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (SyncRoot)
                    {
                        // The second check inside the lock ensures that two threads passing the
                        // first check together still create only one instance.
                        if (_Instance == null)
                        {
                            _Instance = new FileUtilities();
                        }
                    }
                }
                return _Instance;
            }
        } // Instance

        /// <summary>
        /// Static field initializers run before the first access to Instance, so SyncRoot is set
        /// even though it is declared after Instance.
        /// </summary>
        private static object SyncRoot = new object();
        #endregion

        #region Constructor
        private FileUtilities()
        {

        }
        #endregion

        /// <summary>
        /// Remove illegal file name characters
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string CleanUpIllegalFilenameCharacters(string filename)
        {
            // Invalid file-name characters include '\\', '/' and ':', so a full path loses its
            // separators. Pass only a name. The two sets overlap, and duplicates are harmless
            // inside a character class.
            string allInvalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
            // Escape keeps characters such as '\\', '*' and '?' literal inside the [...] class.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(string.Format("[{0}]", System.Text.RegularExpressions.Regex.Escape(allInvalidChars)));
            // A null filename throws here. If every character is invalid, the result is an empty
            // string.
            filename = r.Replace(filename, "");

            return filename;
        }

        /// <summary>
        /// This will check if the directory is CD drive
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public bool IsCDDrive(string directory)
        {
            // DriveInfo takes a drive letter, root or lettered path, and throws ArgumentException
            // for a UNC path.
            System.IO.DriveInfo drive = new System.IO.DriveInfo(directory);
            if (drive.DriveType == System.IO.DriveType.CDRom)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This will try to create a temp file in the directory.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public bool CheckDirectoryAccess(string directory)
        {
            System.IO.DriveInfo drive = null;
            try
            {
                drive = new System.IO.DriveInfo(directory);
            }
            catch (ArgumentException)
            {
                // DriveInfo does not accept UNC paths. The drive object is not needed for the check.
            }

            bool isPassed = false;
            // The probe is a file named "temp" inside the directory. The Replace collapses the
            // doubled separator when the directory already ends in one, so "C:\\data\\" becomes
            // "C:\\data\\temp".
            string testDirectory = directory + "\\temp";
            testDirectory = testDirectory.Replace("\\\\", "\\");
            if (System.IO.Directory.Exists(directory))
            {
                //test read and write
                try
                {
                    // FileMode.Create truncates an existing "temp" file in the directory, and that
                    // file is then deleted below.
                    using (System.IO.FileStream stream = new System.IO.FileStream(testDirectory, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        // Writing a byte checks that data can be written, not only that a handle
                        // can be opened.
                        stream.WriteByte((byte)255);
                    }
                    // The check passes only if the file can also be deleted. A failed delete falls
                    // into the catch.
                    if (System.IO.File.Exists(testDirectory))
                    {
                        System.IO.File.Delete(testDirectory);
                        isPassed = true;
                    }
                }
                catch (Exception)
                {
                    // Any I/O or permission exception counts as not writable. A missing directory
                    // also returns false without an attempt.
                    isPassed = false;
                }
            }
            return isPassed;
        }

       
    }
}
