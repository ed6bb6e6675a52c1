/*
 * Wraps a single VISA instrument session and keeps a cache of Device objects keyed by address.
 * createDevice hands out the cached object. Open creates the FormattedIO488 session, sets
 * termination, timeout and buffers, clears status and reads *IDN?; Close tears the session down.
 * Command, Query and the block and list readers all go through Write, ReadString or raw IO reads,
 * which retry resource-locked and system errors with 200 ms pauses. One static lock serializes I/O
 * across every Device. A last-access timestamp spaces serial traffic, and simulated devices skip
 * the hardware and only raise the SCPI log event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Ivi.Visa.Interop;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.GenericProxy
{
    /// <summary>
    /// Both constructors are private, so instances come only from createDevice. Callers that pass
    /// the same key share one object and must bracket I/O with Open and Close.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Static, so every method that locks it is serialized across all instruments in the
        /// process, not just per device.
        /// </summary>
        private static object _syncRoot = new object();
        /// <summary>
        /// Cache of Device objects keyed by address. createDevice fills it and removeDevice drops
        /// entries.
        /// </summary>
        private static Dictionary<string, Device> m_Devices = new Dictionary<string, Device>();
        private string _VersionNo;
        private InstrumentResource _InstrumentResource;
        private Ivi.Visa.Interop.ResourceManager m_ResourceManager;
        private Ivi.Visa.Interop.FormattedIO488 m_IoObject;
        private bool _bIsSimulated;
        /// <summary>
        /// Log-once table. The key is an exact command string, and its value turns true after the
        /// first logging; resetLogOnce rebuilds it on each Open.
        /// </summary>
        private Dictionary<String, Boolean> _logOnce = new Dictionary<string, bool>();
        /// <summary>
        /// When true, Open takes an exclusive VISA lock with a 5 s wait and Close releases it
        /// before closing the session.
        /// </summary>
        private bool _VisaLockingEnabled;
        private int _TimeoutMilliseconds;
        /// <summary>
        /// Set in Open for ASRL descriptors; it enables the spacing wait in
        /// MaintainTimeGapInHWInteraction.
        /// </summary>
        private bool _IsSerialInterfece;
        /// <summary>
        /// Together with _IsLastInteractionACommand, records when the last write or read finished
        /// and whether it was a command, so serial traffic that follows a command can be delayed.
        /// </summary>
        private DateTime _LastHWInteractionTime;
        private bool _IsLastInteractionACommand;
        /// <summary>
        /// Shared by every instance. ReadFloatList blocks on it while WorkMethod signals it from a
        /// pool thread after 200 ms.
        /// </summary>
        private static AutoResetEvent autoEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set by Command writes, and read or reset through IsAppChangeTheConfig under _syncRoot.
        /// </summary>
        private bool _ConfigChanged;
        /// <summary>
        /// Open and Close only move this between 0 and 1, so it marks an open session rather than
        /// counting callers.
        /// </summary>
        protected int m_InstanceCount;
        /// <summary>
        /// Open timeout in milliseconds, passed to ResourceManager.Open.
        /// </summary>
        protected int connectTimeout;
        /// <summary>
        /// Buffer size applied by Open to both VISA buffers; 0 leaves the VISA defaults in place.
        /// </summary>
        private int _buffSize;
        /// <summary>
        /// True only for objects built from an address string. It turns on the one-time reopen
        /// before READ? and the batched sending of GPIB queries.
        /// </summary>
        private bool _isScope;
        /// <summary>
        /// Records that the one-time close and reopen before the first scope READ? has happened. It
        /// is never reset, so later READ? queries go straight through.
        /// </summary>
        private bool bFlag = false;
        /// <summary>
        /// Compared with InstrumentResource.InstrumentClass by IsScopeDevice.
        /// </summary>
        public const String Oscilloscope = "Oscilloscope";

        /// <summary>
        /// Raised for each outgoing command or query and for "Response :" lines; shouldLog
        /// suppresses repeats of the log-once commands.
        /// </summary>
        public event Keysight.BenchVue.Common.TypeSystem.delegateLogSCPI LogSCPIEvent;
        /// <summary>
        /// Raised by ErrorQuery with the command, the parsed error number and the joined message
        /// whenever the device reports a nonzero error.
        /// </summary>
        public event Keysight.BenchVue.Common.TypeSystem.delegateLogErrors LogErrors;

        /// <summary>
        /// Used for resources the caller already resolved. It sets a 15 s open timeout, default
        /// buffers and no scope mode, and leaves _TimeoutMilliseconds at 0 until Open sets it.
        /// </summary>
        private Device(InstrumentResource oInstrumentResource, bool bIsSimulated)
        {
            this._InstrumentResource = oInstrumentResource;
            this.connectTimeout = 15000;
            this._buffSize = 0;
            this._bIsSimulated = bIsSimulated;
        }

        /// <summary>
        /// Resolves the address through the instrument service and marks the object as a scope with
        /// 4 KB buffers. The timeout stored here is replaced once Open sets 10 s, or 20 s on
        /// serial.
        /// </summary>
        private Device(String Address, bool bIsSimulated, int connectTimeout, int timeout)
        {
            TypeSystem.InstrumentServiceProxy oService = new Keysight.BenchVue.Common.TypeSystem.InstrumentServiceProxy();
            this._InstrumentResource = oService.GetResource(Address);
            this.connectTimeout = connectTimeout;
            this._TimeoutMilliseconds = timeout;
            this._buffSize = 4096;
            this._isScope = true;
            this._bIsSimulated = bIsSimulated;
        }

        /// <summary>
        /// Returns the cached Device for the resource's Instrument.Address and creates it on first
        /// use. A later call with a different bIsSimulated gets the existing object unchanged.
        /// </summary>
        public static Device createDevice(InstrumentResource oInstrumentResource, bool bIsSimulated)
        {
            if (!m_Devices.ContainsKey(oInstrumentResource.Instrument.Address))
                m_Devices[oInstrumentResource.Instrument.Address] = new Device(oInstrumentResource, bIsSimulated);
            return m_Devices[oInstrumentResource.Instrument.Address];
        }

        /// <summary>
        /// Same caching by the given address string. connectTimeout, timeout and bIsSimulated only
        /// take effect when the entry is first created.
        /// </summary>
        public static Device createDevice(String Address, bool bIsSimulated, int connectTimeout, int timeout)
        {
            if (!m_Devices.ContainsKey(Address))
                m_Devices[Address] = new Device(Address, bIsSimulated, connectTimeout, timeout);
            return m_Devices[Address];
        }

        /// <summary>
        /// Only forgets the cache entry and does not Close the session, so an open device should be
        /// closed first.
        /// </summary>
        protected static void removeDevice(String Address)
        {
            if (m_Devices.ContainsKey(Address))
            {
                m_Devices.Remove(Address);
            }
        }

        /// <summary>
        /// Opens the VISA session once; while m_InstanceCount is 1, further calls return without
        /// effect. Passing isScpi488 false skips the *CLS, error-queue drain and *IDN? exchange for
        /// instruments that do not use SCPI.
        /// </summary>
        public void Open(bool isScpi488 = true)
        {
            // A simulated device never gets an IO object, so every I/O method falls into its
            // logging-only branch.
            if (_bIsSimulated)
            {
                return;
            }

            if (m_InstanceCount == 0)
            {
                lock (_syncRoot)
                {
                    // The IO object must exist before timeout, locking or buffer settings, because
                    // the TimeoutMilliseconds setter writes straight to IO.Timeout.
                    m_ResourceManager = new ResourceManager();
                    m_IoObject = new FormattedIO488();
                    // Opened with NO_LOCK so other VISA clients can share the instrument unless
                    // _VisaLockingEnabled adds an exclusive lock below.
                    m_IoObject.IO = (IMessage)m_ResourceManager.Open(this._InstrumentResource.ResourceDescriptor,
                        AccessMode.NO_LOCK,
                        this.connectTimeout, "");
                    // Serial and raw socket links have no message framing, so reads end on the
                    // termination character and the IEEE 488.2 string protocol is selected.
                    if (IsConnectionRS232(_InstrumentResource.ResourceDescriptor) || IsConnectionVISASockets(_InstrumentResource.ResourceDescriptor))
                    {
                        m_IoObject.IO.TerminationCharacterEnabled = true;
                        m_IoObject.IO.IOProtocol = IOProtocol.PROT_4882_STRS;
                    }
                    if (_VisaLockingEnabled)
                    {
                        m_IoObject.IO.LockRsrc(AccessMode.EXCLUSIVE_LOCK, 5000, "");
                    }
                    // Applies to every interface and replaces any timeout passed to the address
                    // constructor.
                    this.TimeoutMilliseconds = 10000;

                    // Re-arms the log-once commands so each is logged once again in the new
                    // session.
                    this.resetLogOnce();

                    // Serial links get 20 s and switch on the command-to-next-access spacing.
                    if (IsConnectionRS232(_InstrumentResource.ResourceDescriptor))
                    {
                        this.TimeoutMilliseconds = 20000;
                        _IsSerialInterfece = true;
                    }

                    // HiSLIP joins the serial and socket cases for termination-character reads.
                    if (IsConnectionRS232(_InstrumentResource.ResourceDescriptor) ||
           IsConnectionVISASockets(_InstrumentResource.ResourceDescriptor) || IsConnectionVISAHiSlip(_InstrumentResource.ResourceDescriptor) )
                    {
                        this.m_IoObject.IO.TerminationCharacterEnabled = true;
                    }

                    if (this._buffSize > 0)
                    {
                        // Input and output get the same size, 4096 bytes for address-constructed
                        // devices.
                        this.m_IoObject.SetBufferSize(BufferMask.IO_IN_BUF, this._buffSize);
                        this.m_IoObject.SetBufferSize(BufferMask.IO_OUT_BUF, this._buffSize);
                    }
                    // Seeds the spacing timer so the first serial access after opening has a
                    // reference time.
                    _LastHWInteractionTime = DateTime.Now;
                    if (isScpi488)
                    {
                        // With checkScpiErrors true, Command already reads SYST:ERR? until it
                        // returns no error. ClearErrorQueue then sends one more final drain.
                        this.Command("*CLS", true, true);
                        this.ClearErrorQueue();

                        // The firmware is the fourth comma field. Example:
                        // "Maker,Model,SN1,A.02.14-01.00" has four fields; "A.02.14-01.00" is cut
                        // at '-' to "A.02.14", and TrimStart drops the leading 'A' and '.'
                        // characters, leaving "02.14". With three or fewer fields VersionNo stays
                        // null.
                        string strResp = Query("*IDN?");
                        BenchVueLogger.Instance.Log("*IDN? => " + strResp);
                        string[] arrayIDN = strResp.Split(new char[] { ',' });

                        if (arrayIDN.Length > 3)
                        {
                            string[] firmware = arrayIDN[3].Split(new char[] { '-' });
                            this._VersionNo = firmware[0].TrimStart(new char[] { 'A', '.' });
                        }

                       

                    }
                }
                // Incremented only after setup succeeds. An exception above leaves it at 0, so the
                // next Open runs the whole sequence again.
                ++m_InstanceCount;
            }
        }

        /// <summary>
        /// Closes only when the count is 1 or already 0. At 0, a second call just repeats the null
        /// assignments.
        /// </summary>
        public void Close()
        {
            if (this.m_InstanceCount == 1)
            {
                --m_InstanceCount;
            }
            if (this.m_InstanceCount == 0)
            {
                lock (_syncRoot)
                {
                    // The IO null check lets Close run after a failed Open or on a simulated
                    // device.
                    if (!_bIsSimulated && this.m_IoObject != null && this.m_IoObject.IO != null)
                    {
                        if (this._VisaLockingEnabled)
                        {
                            m_IoObject.IO.UnlockRsrc();
                        }
                        this.m_IoObject.IO.Close();
                        // Clearing IO and the objects makes IsDeviceOpened return false and routes
                        // later I/O into the not-open branches.
                        this.m_IoObject.IO = null;
                    }
                    this.m_ResourceManager = null;
                    this.m_IoObject = null;
                    
                }
            }
        }

        public bool IsDeviceOpened
        {
            get
            {
                // Both references are read under _syncRoot, the same lock Close holds while
                // clearing them.
                bool bResult = false;
                lock (_syncRoot)
                {
                    if (this.m_IoObject != null && this.m_IoObject.IO != null)
                        bResult = true;
                }
                return bResult;
            }
        }

        /// <summary>
        /// Based on the resource's instrument class, independent of the _isScope flag set by the
        /// address constructor.
        /// </summary>
        public bool IsScopeDevice
        {
            get
            {
                if (_InstrumentResource.InstrumentClass == Oscilloscope)
                    return true;
                else
                    return false;
            }
        }

        public String CompanyName
        {
            get { return this._InstrumentResource.Instrument.CompanyName; }
        }

        public String Address
        {
            get { return this._InstrumentResource.ResourceDescriptor; }
        }

        public String ModelNo
        {
            get { return this._InstrumentResource.Instrument.ModelNumber; }
        }

        public String SerialNo
        {
            get { return this._InstrumentResource.Instrument.SerialNumber; }
        }

        public String FirmwareVersion
        {
            get { return this._InstrumentResource.Instrument.FirmwareVersion; }
        }

        /// <summary>
        /// Parsed from *IDN? during Open. It is null before that, or when the reply has fewer than
        /// four fields; FirmwareVersion instead comes from the resource record.
        /// </summary>
        public String VersionNo
        {
            get { return this._VersionNo; }
        }

        public bool IsSimulated
        {
            get { return this._bIsSimulated; }
        }

        public bool IsAppChangeTheConfig
        {
            // Lets the application poll whether any configuring Command ran since it last set the
            // flag back to false.
            get
            {
                bool bReturn = false;
                lock (_syncRoot)
                {
                    bReturn = this._ConfigChanged;
                }
                return bReturn;
            }
            set
            {
                lock (_syncRoot)
                {
                    this._ConfigChanged = value;
                }
            }
        }

        /// <summary>
        /// Detects raw socket sessions from the last ':'-separated piece, upper-cased. Example:
        /// "TCPIP0::host::5025::SOCKET" ends in "SOCKET" and gives true. A descriptor ending in ':'
        /// leaves an empty last piece and gives false.
        /// </summary>
        public bool IsConnectionVISASockets(string resourceDescriptor)
        {
             try
            {
                if (!String.IsNullOrEmpty(resourceDescriptor))
                {
                    string[] arrResourceDesc= resourceDescriptor.ToUpperInvariant().Split(':');
                    string tokenToCheck = null;
                    if(arrResourceDesc.Length>0)
                       tokenToCheck = arrResourceDesc.Last();

                    if (!String.IsNullOrEmpty(tokenToCheck))
                        return tokenToCheck.Contains("SOCKET");
                    else
                        return false;
                } 
            else
                    return false;

                }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the first ':'-separated piece for "ASRL", the VISA serial prefix. Example:
        /// "ASRL3::INSTR" yields "ASRL3" and true, while "GPIB0::7::INSTR" yields "GPIB0" and
        /// false. Null or empty input gives false.
        /// </summary>
        public bool IsConnectionRS232(string resourceDescriptor)
        {
            try
            {
                if (!String.IsNullOrEmpty(resourceDescriptor))
                {
                    string[] arrResourceDesc = resourceDescriptor.ToUpperInvariant().Split(':');
                    string tokenToCheck = null;
                    if (arrResourceDesc.Length > 0)
                        tokenToCheck = arrResourceDesc.First();

                    if (!String.IsNullOrEmpty(tokenToCheck))
                        return tokenToCheck.Contains("ASRL");
                    else
                        return false;
                }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends SYST:ERR? until ErrorQuery returns 0. ErrorQuery appends to the ref string, so the
        /// result holds every drained message run together, or "" if the queue was empty. The loop
        /// ends only when a reply contains "+0" or its first field does not parse as a number. A
        /// simulated or unopened device returns "" at once.
        /// </summary>
        public string ClearErrorQueue()
        {
            lock (_syncRoot)
            {
                string errorResult = "";
                if (!_bIsSimulated && this.m_IoObject != null)
                {
                    do
                    {
                    } while (this.ErrorQuery("SYST:ERR?", ref errorResult) != 0);
                }
                return errorResult;
            }
        }

        /// <summary>
        /// Sends a query and returns the reply with leading and trailing CR and LF trimmed. Null or
        /// empty input returns "" without touching the device. Holding _syncRoot across the write
        /// and the read keeps another thread's command from landing between them.
        /// </summary>
        public String Query(String strQuery)
        {
            if (strQuery == null || strQuery.Length == 0)
                return "";

            string strResp = "";
            lock (_syncRoot)
            {
                if (!_bIsSimulated && this.m_IoObject != null)
                {
                    // shouldLog is called again after the read. For a log-once query such as
                    // READ?, the first call logs the query and the second suppresses its response.
                    if (this.LogSCPIEvent != null && shouldLog(strQuery))
                    {
                        this.LogSCPIEvent(strQuery);
                    }
                    // On the first READ? sent to a scope-mode device, the session is closed and
                    // reopened once, running the full Open sequence, before the query goes out.
                    // The nested Close and Open re-enter _syncRoot, which Monitor allows on the
                    // same thread.
                    if(_isScope && strQuery == "READ?"&&!bFlag)
                    {
                        Close();
                        Open();
                        bFlag = true;
                    }
                    // GPIB scope queries go through splitQuery, which sends the ';'-joined parts
                    // in batches of ten.
                    if (_isScope && Address.ToUpper().Contains("GPIB"))
                        strResp = splitQuery(strQuery);
                    else
                    {
                        this.Write(strQuery);
                        strResp = (this.ReadString());

                    }
                    // A query ends with a read, so the next serial access does not wait for
                    // command spacing.
                    this._IsLastInteractionACommand = false;
                    if (this.LogSCPIEvent != null && shouldLog(strQuery))
                    {
                        this.LogSCPIEvent("Response :" + strResp);
                    }
                }//if (!_bIsSimulated)
                else
                {
                    // Not open, or simulated. A simulated device only logs. A real device without
                    // a session throws connection-lost when a log listener is attached; without a
                    // listener the method returns "".
                    if (this.LogSCPIEvent != null)
                    {
                        this.LogSCPIEvent(strQuery);
                        if (!_bIsSimulated)
                            throw new COMException("VI_ERROR_CONN_LOST", CommonErrorCode.VI_ERROR_CONN_LOST);
                    }
                }
            }//lock

            return (strResp.Trim(new char[] { '\n', '\r' }));
        }

        /// <summary>
        /// Writes the query and reads one definite-length byte block through ReadIEEEBlock, which
        /// re-enters _syncRoot and raises the timeout fivefold for the read. Returns null when
        /// simulated or not open.
        /// </summary>
        public byte[] QueryBinaryData(String strQuery)
        {
            byte[] Binaryarray = null;

            lock (_syncRoot)
            {
                if (!_bIsSimulated && this.m_IoObject != null)
                {

                    if (this.LogSCPIEvent != null && shouldLog(strQuery))
                    {
                        this.LogSCPIEvent(strQuery);
                    }
                    this.Write(strQuery);
                    Binaryarray = (this.ReadIEEEBlock());
                    
                    if (this.LogSCPIEvent != null && shouldLog(strQuery))
                    {
                        this.LogSCPIEvent("Response :" + Binaryarray);
                    }
                }//if (!_bIsSimulated)
                else
                {
                    if (this.LogSCPIEvent != null)
                    {
                        this.LogSCPIEvent(strQuery);
                    }
                }
            }//lock

            return (Binaryarray);
        }

        /// <summary>
        /// Writes the query and parses a comma- or semicolon-separated ASCII float list through
        /// ReadFloatList. Returns null when simulated or not open.
        /// </summary>
        public float[] ReadFloatData(String strQuery)
        {
            float[] arrayFloats = null;

            lock (_syncRoot)
            {
                if (!_bIsSimulated && this.m_IoObject != null)
                {

                    if (this.LogSCPIEvent != null && shouldLog(strQuery))
                    {
                        this.LogSCPIEvent(strQuery);
                    }
                    this.Write(strQuery);
                    arrayFloats = this.ReadFloatList();
                    if (this.LogSCPIEvent != null && shouldLog(strQuery))
                    {
                        this.LogSCPIEvent("Response :" + arrayFloats);
                    }
                }//if (!_bIsSimulated)
                else
                {
                    if (this.LogSCPIEvent != null)
                    {
                        this.LogSCPIEvent(strQuery);
                    }
                }
            }//lock

            return (arrayFloats);
        }

        /// <summary>
        /// Pool-thread helper that sleeps 200 ms and then signals the shared event, so the waiting
        /// caller resumes after about that long.
        /// </summary>
        private static void WorkMethod(object stateInfo)
        {
            Thread.Sleep(200);

            ((AutoResetEvent)stateInfo).Set();
        }

        /// <summary>
        /// Reads an ASCII float list without writing first and without taking _syncRoot, so the
        /// caller holds the lock and has already sent the query. Each pass spends the single retry.
        /// Returns null on a simulated device.
        /// </summary>
        public float[] ReadFloatList()
        {
            float[] arrayFloats = null;

            int errorCode = 0;
            int retries = 1; // no call will be repeated more than once
            int timeoutRetries = 10;
            int memoryErrors = 5;

            if (this.IsSimulated) return null;

            do
            {
                retries--;
                try
                {
                    arrayFloats = (float[])this.m_IoObject.ReadList(IEEEASCIIType.ASCIIType_R4, ",;");
                    this._LastHWInteractionTime = DateTime.Now;
                }

                catch (AccessViolationException e)
                {
                    // An access violation from the COM layer is reported as a lost connection.
                    BenchVueLogger.Instance.LogError("[Keysight.BenchVue.Common.SAProxy.IO.ReadFloatList] " + e.Message);
                    throw (new Keysight.BenchVue.Common.TypeSystem.BenchVueException(CommonErrorCode.VI_ERROR_CONN_LOST, e.Message));
                }

                catch (COMException e)
                {
                    BenchVueLogger.Instance.LogError("[Keysight.BenchVue.Common.SAProxy.IO.ReadFloatList] " + e.Message);
                    errorCode = e.ErrorCode;

                    // Each resource-locked error restores the spent retry, up to 5 times, with a
                    // wait of about 200 ms through WorkMethod.
                    if ((errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED) && (memoryErrors > 0))
                    {
                        memoryErrors--;
                        retries++;

                        if(retries > 0)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkMethod), autoEvent);
                            autoEvent.WaitOne();
                        }
                    }
                    else
                    if (errorCode == CommonErrorCode.VI_ERROR_TMO && retries > 0)
                    {
                        if (retries > 0)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkMethod), autoEvent);
                            autoEvent.WaitOne();
                        }
                    }
                    else
                    if(errorCode == CommonErrorCode.VI_ERROR_SYSTEM_ERROR && timeoutRetries > 0)
                    {
                        timeoutRetries--;
                        retries++;

                        if (retries > 0)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkMethod), autoEvent);
                            autoEvent.WaitOne();
                        }
                    }
                    else
                    if (errorCode == CommonErrorCode.VI_ERROR_CONN_LOST ||
                        errorCode == CommonErrorCode.E_VISA_IO ||
                        errorCode == CommonErrorCode.VI_ERROR_TMO ||
                        errorCode == CommonErrorCode.E_VISA_NCIC ||
                        errorCode == CommonErrorCode.E_UNEXPECTED)
                    {
                        // Connection-type errors: with no retry left, the COMException is wrapped
                        // in a BenchVueException; otherwise it is rethrown as is.
                        if (retries == 0)
                        {
                            BenchVueLogger.Instance.LogError("[Keysight.BenchVue.Common.SAProxy.IO.ReadFloatList] " + e.Message + e.StackTrace);
                            throw (new Keysight.BenchVue.Common.TypeSystem.BenchVueException(e));
                        }
                        throw;
                    }
                    else
                    {
                        throw;
                    }                    
                }               
            }
            while (retries > 0);

            return (arrayFloats);
        }

        /// <summary>
        /// Sends the parts of a ';'-joined query in batches of at most ten and joins the replies
        /// with ';'. Example: 23 parts give 23/10+1 = 3 batches of 10, 10 and 3. 20 parts also give
        /// 3 batches, but the third is empty and nothing is sent for it. Trailing LF is stripped
        /// from each batch reply before joining.
        /// </summary>
        private String splitQuery(String strQuery)
        {
            string[] commands = strQuery.Split(new char[] { ';' });
            string strResp = "";
            int split_size = 10;

            int temp = (commands.Length / split_size) + 1;

            for (int i = 0; i < temp; i++)
            {
                string qu = "";
                for (int j = 0; j < split_size; j++)
                {
                    int temp1 = i * split_size + j;

                    if (temp1 >= commands.Length)
                        break;
                    else
                        qu = qu + commands[temp1] + ";";
                }
                // Drops the ';' added after the last part of the batch.
                if (qu.Length > 0)
                    qu = qu.Remove(qu.Length - 1);
                if (qu.Length > 0)
                {
                    this.Write(qu);
                    strResp = strResp + ReadString().TrimEnd(new char[] { '\n' }) + ";";
                }
            }
            // Removes the final separator. Query only calls this with non-empty text, so the first
            // batch is always sent and strResp is not empty here.
            strResp = strResp.Remove(strResp.Length - 1);

            return strResp;
        }

        /// <summary>
        /// Writes a SCPI command and, when checkScpiErrors is set, reads SYST:ERR? until the queue
        /// is empty. Null or empty input does nothing. Passing IsCommandTriggerConfigChangeEvent
        /// false sends the command without setting the config-changed flag.
        /// </summary>
        public void Command(String strCommand, bool IsCommandTriggerConfigChangeEvent = true, Boolean checkScpiErrors = true)
        {
            if (strCommand == null || strCommand.Length == 0)
                return;

            lock (_syncRoot)
            {
                if (!_bIsSimulated && this.m_IoObject != null)
                {
                    if (this.LogSCPIEvent != null && shouldLog(strCommand))
                    {
                        this.LogSCPIEvent(strCommand);
                    }

                    // Up to five writes in all; only a reply containing "System error" leads to
                    // another write.
                    int nRetries = 5;

                    do
                    {
                        nRetries--;

                        this.Write(strCommand);

                        if (IsCommandTriggerConfigChangeEvent)
                        {
                            this._ConfigChanged = true;
                        }

                        // Marks the last access as a command, so the next serial access waits for
                        // the spacing in MaintainTimeGapInHWInteraction.
                        this._IsLastInteractionACommand = true;

                        if (checkScpiErrors)
                        {
                            string errorResult = "";
                            Int32 errorCode = 0;
                            Int32 result;

                            // Drains the whole queue. Messages are concatenated and errorCode
                            // keeps the last nonzero number. Example: replies -113, then -222,
                            // then +0 leave errorCode -222 and both message texts in errorResult.
                            do
                            {
                                string strErrorMessageBack = "";
                                result = this.ErrorQuery(strCommand, ref strErrorMessageBack);

                                if (result != (Int32)0)
                                {
                                    errorResult = errorResult + strErrorMessageBack;
                                    errorCode = result;
                                }
                            } while (result != (Int32)0);

                            if (errorCode != (Int32)0)
                            {
                                // A system-level error resends the same command instead of
                                // throwing; any other error is thrown as a BenchVueException with
                                // the last code and all messages. If the fifth write still yields
                                // a system error, the loop ends without throwing.
                                if (!string.IsNullOrEmpty(errorResult) && errorResult.Contains("System error"))
                                    continue;

                                throw new Keysight.BenchVue.Common.TypeSystem.BenchVueException(errorCode, errorResult);
                            }
                            else
                            {
                                break;
                            }

                        }
                        else
                        {
                            break;
                        }

                    } while (nRetries > 0);
                }
                else
                {
                    if (this.LogSCPIEvent != null)
                    {
                        this.LogSCPIEvent(strCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a command followed by an IEEE 488.2 binary block and always marks the
        /// configuration changed. Unlike the text overload, only one SYST:ERR? is read per write,
        /// so any further queued errors stay in the queue.
        /// </summary>
        public void Command(String strCommand, byte[] BinaryData, Boolean checkScpiErrors = true)
        {
            if (strCommand == null || strCommand.Length == 0)
                return;

            lock (_syncRoot)
            {
                if (!_bIsSimulated && this.m_IoObject != null)
                {
                    if (this.LogSCPIEvent != null && shouldLog(strCommand))
                    {
                        this.LogSCPIEvent(strCommand);
                    }
                    int nRetries = 5;

                    do
                    {
                        nRetries--;

                        this.WriteIEEEBlock(strCommand, BinaryData);
                        this._ConfigChanged = true;
                        this._IsLastInteractionACommand = true;

                        if (checkScpiErrors)
                        {
                            int result;
                            string strErrorMessageBack = "";
                            result = this.ErrorQuery(strCommand, ref strErrorMessageBack);

                            if (result != (Int32)0)
                            {
                                if (!string.IsNullOrEmpty(strErrorMessageBack) && strErrorMessageBack.Contains("System error"))
                                    continue;
                                throw new Keysight.BenchVue.Common.TypeSystem.BenchVueException(result, strErrorMessageBack);
                            }
                            else
                            {
                                break;
                            }

                        }                          
                        else
                        {
                            break;
                        }
                    } while (nRetries > 0);
                }
                else
                {
                    if (this.LogSCPIEvent != null)
                    {
                        this.LogSCPIEvent(strCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from an empty message because ErrorQuery appends to it. Returns the first queued
        /// error number, or 0 when there is none or the reply does not parse.
        /// </summary>
        public Int32 GetDeviceError(ref String strErrorMessage)
        {
            Int32 ret = 0;
            lock (_syncRoot)
            {
                strErrorMessage = "";
                ret = this.ErrorQuery("SYST:ERR?", ref strErrorMessage);
            }
            return ret;
        }

        /// <summary>
        /// When not simulated, the setter writes through to the VISA session, so it must only be
        /// used while a session is open. The getter returns the stored value even when the device
        /// is closed.
        /// </summary>
        public int TimeoutMilliseconds
        {
            get { return this._TimeoutMilliseconds; }
            set
            {
                lock (_syncRoot)
                {
                    this._TimeoutMilliseconds = value;
                    if (!_bIsSimulated)
                    {
                        this.m_IoObject.IO.Timeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the status byte by serial poll. Returns 0 when simulated or not open, and -1 only
        /// if the session was closed between the unlocked check and acquiring the lock.
        /// </summary>
        public short ReadSTB()
        {
            Int16 ui32Stat=0;
            if (!_bIsSimulated && this.m_IoObject != null)
            {
                lock (_syncRoot)
                {
                    if (!_bIsSimulated && this.m_IoObject != null)
                    {
                        ui32Stat = this.m_IoObject.IO.ReadSTB();
                        

                    }
                    else
                        if (this.m_IoObject == null)
                        {
                            ui32Stat = -1;

                        }
                }
            }
            return ui32Stat;
        }

        /// <summary>
        /// Maps the session's HardwareInterfaceName to IOInterfaceType by enum description. For
        /// GPIB, LAN and USB it sends go-to-local with REN deasserted so the instrument's front
        /// panel works again. Other interface types are left alone, and any failure, a cast that
        /// does not fit included, is only logged.
        /// </summary>
        public void ReleaseKeyboardLock()
        {
            if (this.IsSimulated)
                return;

            try
            {
                IOInterfaceType ioType = (IOInterfaceType)(EnumHelper.GetValueFromEnumDescription(typeof(IOInterfaceType), m_IoObject.IO.HardwareInterfaceName));

                switch (ioType)
                {
                    case IOInterfaceType.eGPIB:

                        Ivi.Visa.Interop.IGpib iGpib = (Ivi.Visa.Interop.IGpib)m_IoObject.IO;

                        if (iGpib != null)
                            iGpib.ControlREN(Ivi.Visa.Interop.RENControlConst.GPIB_REN_GTL_AND_DEASSERT);

                        break;

                    case IOInterfaceType.eLAN:

                        // LAN sessions are handled as HiSLIP; a LAN session of another kind fails
                        // the cast and ends in the catch below.
                        Ivi.Visa.Interop.IHislipInstr iVXI11 = (Ivi.Visa.Interop.IHislipInstr)m_IoObject.IO;

                        if (iVXI11 != null)
                            iVXI11.ControlREN(Ivi.Visa.Interop.RENControlConst.GPIB_REN_GTL_AND_DEASSERT);

                        break;

                    case IOInterfaceType.eUSB:

                        Ivi.Visa.Interop.IUsb iUSB = (Ivi.Visa.Interop.IUsb)m_IoObject.IO;

                        if (iUSB != null)
                            iUSB.ControlREN(Ivi.Visa.Interop.RENControlConst.GPIB_REN_GTL_AND_DEASSERT);

                        break;
                }

            }
            catch (Exception exc)
            {
                BenchVueLogger.Instance.Log(exc.Message + exc.StackTrace);
            }
        }

        /// <summary>
        /// Asks the instrument service to send a device clear for this resource. It runs under
        /// _syncRoot so it does not interleave with this process's I/O, and the return value is 0
        /// in every case.
        /// </summary>
        public int DeviceClear()
        {
            int result = 0;
            lock (_syncRoot)
            {
                TypeSystem.InstrumentServiceProxy oService = new Keysight.BenchVue.Common.TypeSystem.InstrumentServiceProxy();
                List<InstrumentResource> instrumentResourceList = new List<InstrumentResource>();
                instrumentResourceList.Add(this._InstrumentResource);
                oService.DeviceClear(instrumentResourceList);
            }
            return (result);
        }

        /// <summary>
        /// Commands outside the log-once table always log. A table command logs on its first call
        /// after resetLogOnce and never again in that session. Matching is exact: "READ?" is in the
        /// table, but "READ? " and "MEAS:VOLT?" are not.
        /// </summary>
        private Boolean shouldLog(String strCmd)
        {
            if (_logOnce.ContainsKey(strCmd))
            {
                if (!_logOnce[strCmd])
                {
                    _logOnce[strCmd] = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called from Open, so each session starts with every entry unlogged.
        /// </summary>
        private void resetLogOnce()
        {
            _logOnce.Clear();

            _logOnce.Add("*TRG", false);
            _logOnce.Add("SYST:ERR?", false);
            _logOnce.Add("INIT", false);
            _logOnce.Add("*STB?", false);
            _logOnce.Add("Response", false);

            _logOnce.Add("STAT:OPER:COND?", false);
            _logOnce.Add("R?", false);
            _logOnce.Add("FETC?", false);
            _logOnce.Add("READ?", false);
        }

        /// <summary>
        /// Writes SYST:ERR? and parses a "code,message" reply. A reply containing "+0" counts as no
        /// error; otherwise the text before the first comma becomes the code, which stays 0 if it
        /// does not parse. Example: -113,Undefined header gives -113 and appends "-113, Undefined
        /// header". Logging depends on strCommand, so from Command this log line follows the
        /// command's own log-once state.
        /// </summary>
        private Int32 ErrorQuery(String strCommand, ref String strErrorMessage)
        {
            if (this.LogSCPIEvent != null && shouldLog(strCommand))
            {
                this.LogSCPIEvent("SYST:ERR?");
            }
            Int32 errorCode = 0;
            string[] strArray;

            if (!_bIsSimulated && this.m_IoObject != null)
            {
                this.Write("SYST:ERR?");
                // Cleared right after the SYST:ERR? write, so the following ReadString does not
                // wait for command spacing.
                this._IsLastInteractionACommand = false;

                string tempStr = this.ReadString();

                if (!tempStr.Contains("+0"))
                {
                    strArray = tempStr.Split(new char[] { ',' });
                    try
                    {
                        if (strArray.Length > 0)
                        {
                            errorCode = Convert.ToInt32(strArray[0]);
                        }
                    }
                    catch (Exception) { }

                    // Rejoins every comma field with ", ", so a message with commas in its text
                    // comes back with those commas followed by a space.
                    for (int index = 0; index < strArray.Length; ++index)
                    {
                        strErrorMessage = strErrorMessage + strArray[index];
                        if (index != strArray.Length - 1) strErrorMessage = strErrorMessage + ", ";
                    }
                }

                if (errorCode != (Int32)0 && this.LogErrors != null)
                {
                    this.LogErrors(strCommand, errorCode, strErrorMessage);
                }
            }

            return (errorCode);
        }

        /// <summary>
        /// Writes a line with END asserted. retries starts at 1 and each pass spends it; a
        /// resource-locked error restores it up to 5 times and a system error up to 10 times, each
        /// after a 200 ms sleep. The worst case is 1 + 5 + 10 = 16 attempts, and any other
        /// COMException is rethrown. Serial spacing is applied before each attempt.
        /// </summary>
        public void Write(string strCommand)
        {
            Int32 errorCode = 0;
            int retries = 1;    // no call will be repeated more than once
            int deviceRetries = 10; // repeated when device doesn't respond
            int memoryErrors = 5;
            do
            {
                retries--;

                try
                {
                    this.MaintainTimeGapInHWInteraction();
                    this.m_IoObject.WriteString(strCommand, true);
                    // Timestamp for the serial spacing rule, taken only after the device accepted
                    // the data.
                    this._LastHWInteractionTime = DateTime.Now;
                }

                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if ((errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED) && 
                        memoryErrors > 0)
                    {
                        memoryErrors--;
                        retries++;

                        if (retries > 0)
                        {
                            Thread.Sleep(200);
                        }
                    }
                    else
                        if (errorCode == CommonErrorCode.VI_ERROR_TMO && retries > 0)
                        {
                            if (retries > 0)
                            {
                                Thread.Sleep(200);
                            }
                        }
                        else
                            if (errorCode == CommonErrorCode.VI_ERROR_SYSTEM_ERROR && deviceRetries > 0)
                            {
                                deviceRetries--;
                                retries++;

                                if (retries > 0)
                                {
                                    Thread.Sleep(200);
                                }
                            }
                            else
                            {
                                throw e;
                            }
                }
            }
            while (retries > 0);
        }

        /// <summary>
        /// Same retry budget as Write, for a command carrying a binary block. The BenchVueException
        /// and general catches only rethrow.
        /// </summary>
        public void WriteIEEEBlock(string strCommand, Byte[] BinaryData)
        {
            Int32 errorCode = 0;
            int retries = 1;    // no call will be repeated more than once
            int deviceRetries = 10; // repeated when device doesn't respond
            int memoryErrors = 5;
            do
            {
                retries--;

                try
                {
                    this.MaintainTimeGapInHWInteraction();
                    this.m_IoObject.WriteIEEEBlock(strCommand, BinaryData, true);
                    this._LastHWInteractionTime = DateTime.Now;
                }

                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if ((errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED) && 
                        memoryErrors > 0)
                    {
                        memoryErrors--;
                        retries++;

                        if (retries > 0)
                        {
                            Thread.Sleep(200);
                        }
                    }
                    else
                        if (errorCode == CommonErrorCode.VI_ERROR_TMO && retries > 0)
                        {
                            if (retries > 0)
                            {
                                Thread.Sleep(200);
                            }
                        }
                        else
                            if (errorCode == CommonErrorCode.VI_ERROR_SYSTEM_ERROR && deviceRetries > 0)
                            {
                                deviceRetries--;
                                retries++;

                                if (retries > 0)
                                {
                                    Thread.Sleep(200);
                                }
                            }
                            else
                            {
                                throw e;
                            }
                }
                catch (TypeSystem.BenchVueException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
            while (retries > 0);
        }

        /// <summary>
        /// Reads one response string with the same retry budget as Write. On serial, a read right
        /// after a command first waits out the spacing.
        /// </summary>
        private string ReadString()
        {
            string tempStr = "";
            Int32 errorCode = 0;
            int retries = 1;    // no call will be repeated more than once
            int deviceRetries = 10; // repeated when device doesn't respond
            int memoryErrors = 5;

            do
            {
                retries--;

                try
                {
                    this.MaintainTimeGapInHWInteraction();
                    tempStr = this.m_IoObject.ReadString();
                    this._LastHWInteractionTime = DateTime.Now;
                }

                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if ((errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED) && (memoryErrors > 0))
                    {
                        memoryErrors--;
                        retries++;

                        if (retries > 0)
                        {
                            Thread.Sleep(200);
                        }
                    }
                    else
                        if (errorCode == CommonErrorCode.VI_ERROR_TMO && retries > 0)
                        {
                            if (retries > 0)
                            {
                                Thread.Sleep(200);
                            }
                        }
                        else
                            if (errorCode == CommonErrorCode.VI_ERROR_SYSTEM_ERROR && deviceRetries > 0)
                            {
                                deviceRetries--;
                                retries++;

                                if (retries > 0)
                                {
                                    Thread.Sleep(200);
                                }
                            }
                            else
                            {
                                throw e;
                            }
                }
            }
            while (retries > 0);

            return (tempStr);
        }

        /// <summary>
        /// Reads a definite-length byte block under _syncRoot with the timeout raised fivefold for
        /// the read and restored afterward; for example, 10000 ms becomes 50000 ms. The break
        /// leaves the retry loop on success.
        /// </summary>
        public byte[] ReadIEEEBlock()
        {
            byte[] binaryArray = null;
            Int32 errorCode = 0;
            int retries = 1;    // no call will be repeated more than once
            int deviceRetries = 10; // repeated when device doesn't respond
            int memoryErrors = 5;

            // Captured once before the loop, so each retry scales the original timeout and not an
            // already raised one.
            int timeoutMilliseconds = this.TimeoutMilliseconds;
            lock (_syncRoot)
            {
                do
                {    
                    retries--;

                    try
                    {
                        this.MaintainTimeGapInHWInteraction();
                        this.TimeoutMilliseconds = timeoutMilliseconds * 5;   // a hack to avoid timeout errors
                        binaryArray = this.m_IoObject.ReadIEEEBlock(IEEEBinaryType.BinaryType_UI1, false, true) as byte[];
                        this._LastHWInteractionTime = DateTime.Now;
                        this.TimeoutMilliseconds = timeoutMilliseconds;     // reset value
                        break;  // skip while loop                        
                    }

                    catch (COMException e)
                    {
                        // Restoring the timeout is attempted before the error is classified; if
                        // that fails, the original error is still handled.
                        try
                        {
                            this.TimeoutMilliseconds = timeoutMilliseconds; // reset value
                        }
                        catch { }

                        errorCode = e.ErrorCode;
                    
                        if ((errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED) && 
                            memoryErrors > 0)
                        {
                            memoryErrors--;
                            retries++;

                            if (retries > 0)
                            {
                                Thread.Sleep(200);
                            }
                        }
                        else
                            if (errorCode == CommonErrorCode.VI_ERROR_TMO && retries > 0)
                            {
                                if (retries > 0)
                                {
                                    Thread.Sleep(200);
                                }
                            }
                            else
                                if (errorCode == CommonErrorCode.VI_ERROR_SYSTEM_ERROR && deviceRetries > 0)
                                {
                                    deviceRetries--;
                                    retries++;

                                    if (retries > 0)
                                    {
                                        Thread.Sleep(200);
                                    }
                                }
                                else
                                {
                                    throw e;
                                }
                    }
                }
                while (retries > 0);
            }

            return (binaryArray);
        }

        /// <summary>
        /// Write followed by ReadIEEEBlockCustom; it takes no lock of its own.
        /// </summary>
        public byte[] QueryIEEEBlockCustom(String query)
        {
            this.Write(query);
            return (this.ReadIEEEBlockCustom());
        }

        /// <summary>
        /// Parses an IEEE 488.2 definite-length block by hand with raw IO reads: '#', one digit n,
        /// n ASCII digits giving the byte count, the data, then a line feed. Example: "#3512"
        /// followed by 512 bytes and LF is read as 2, then 3, then 512, then 1 byte. A
        /// resource-locked error restarts from the header, up to three attempts in all.
        /// </summary>
        public byte[] ReadIEEEBlockCustom()
        {
            byte[] binaryArray = null;
            byte[] buffer;
            byte[] lenStrBuff = new byte[1];
            Int32 numLenBytesToRead;
            Int32 lengthToRead;
            Int32 errorCode = 0;
            int memoryErrors = 3;

            do
            {
                memoryErrors--;
                try
                {
                    // Extracting a hash char and a potential blank signifying the length of length-string
                    buffer = this.m_IoObject.IO.Read(2);
                    // 35 is '#'. A short read or any other first byte aborts the parse.
                    if (buffer[0] != 35 || buffer.Length != 2)
                        throw new Exception("Unexpected block header.");

                    lenStrBuff[0] = buffer[1];
                    numLenBytesToRead = Int32.Parse(Encoding.ASCII.GetString(lenStrBuff));

                    // At most nine length digits, so the count stays within Int32.
                    if (numLenBytesToRead < 0 || numLenBytesToRead > 9)
                        throw new Exception("Unexpected size of length string.");

                    // Extracting length
                    buffer = this.m_IoObject.IO.Read(numLenBytesToRead);
                    lengthToRead = Int32.Parse(Encoding.ASCII.GetString(buffer));

                    // Extract the content
                    if (lengthToRead > 0)
                        binaryArray = m_IoObject.IO.Read(lengthToRead);
                    else
                        binaryArray = new byte[0];

                    // Allows up to three timeouts while waiting for the LF, each followed by 200
                    // ms. Any byte other than LF (10) is an error.
                    int newLineRetries = 0;
                    int maxNewLineRetries = 3;

                    do // Reads the trailing endline 
                    {
                        try
                        {
                            buffer = this.m_IoObject.IO.Read(1);
                            if (buffer[0] != 10)
                                throw new Exception("Trailing endline not found in binary block");
                            break;
                        }
                        catch (COMException cex)
                        {
                            // Only timeouts are retried here; other COM errors go to the outer
                            // handler.
                            if (cex.ErrorCode == CommonErrorCode.VI_ERROR_TMO)
                            {
                                newLineRetries++;
                                Thread.Sleep(200);

                                if (newLineRetries == maxNewLineRetries)
                                    throw new Exception(String.Format("Unable to read new line in binary block after {0} retries", maxNewLineRetries));
                            }
                            else
                            {
                                throw cex;
                            }
                        }
                    } while (newLineRetries < maxNewLineRetries);
                }
                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    // Only resource-locked errors are retried, restarting the parse at the '#'
                    // header; continue jumps to the while condition, which checks the remaining
                    // budget.
                    if (errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED &&
                        memoryErrors > 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    else
                    {
                        throw e;
                    }
                }
                // Reached after a complete block, leaving the retry loop.
                break;
            }
            while (memoryErrors > 0);

            return (binaryArray);
        }

        /// <summary>
        /// Applies only to serial links, and only when the last access was a command. It waits
        /// until more than 100 ms have passed since the last completed access, sleeping 100 ms
        /// between checks. Example: if the command finished 30 ms ago, one sleep brings the gap to
        /// about 130 ms and the loop exits.
        /// </summary>
        private void MaintainTimeGapInHWInteraction()
        {
            TimeSpan timeSinceLastInteraction = new TimeSpan(0, 0, 0, 0, 100);

            if (!this._IsSerialInterfece)
            {
                return;
            }
            else if (this._IsLastInteractionACommand)
            {
                while ((DateTime.Now - this._LastHWInteractionTime).TotalMilliseconds <= timeSinceLastInteraction.TotalMilliseconds)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }      

        /// <summary>
        /// Checks the next-to-last '::'-separated piece for "HISLIP", as in
        /// "TCPIP0::host::hislip0::INSTR". Input with fewer than two pieces gives false.
        /// </summary>
        public bool IsConnectionVISAHiSlip(string resourceDescriptor)
        {
            try
            {
                if (!String.IsNullOrEmpty(resourceDescriptor))
                {
                    string[] arrResourceDesc = resourceDescriptor.ToUpperInvariant().Split(new[] { "::" }, StringSplitOptions.None);
                    string tokenToCheck = null;
                    if (arrResourceDesc.Length > 1)
                        tokenToCheck = arrResourceDesc[arrResourceDesc.Length-2];

                    if (!String.IsNullOrEmpty(tokenToCheck))
                        return tokenToCheck.Contains("HISLIP");
                    else
                        return false;
                }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the query and parses an ASCII float list in one attempt. The read has no lock, no
        /// spacing and no retry, and errors are logged and rethrown.
        /// </summary>
        public float[] ReadFloatList(String strQuery)
        {
            float[] arrayFloats = new float[0];
            try
            {


                this.Write(strQuery);
                arrayFloats = (float[])this.m_IoObject.ReadList(IEEEASCIIType.ASCIIType_R4, ",;");

            }
            catch (Exception exc)
            {
                BenchVueLogger.Instance.Log(exc.Message + exc.StackTrace);
                throw exc;
            }

            return (arrayFloats);
        }

        /// <summary>
        /// String counterpart of ReadFloatList(String): fields split on ',' or ';' are returned as
        /// strings.
        /// </summary>
        public string[] ReadStringList(String strQuery)
        {
            string[] strArray = new string[0];
            try
            {


                this.Write(strQuery);
                strArray = (string[])this.m_IoObject.ReadList(IEEEASCIIType.ASCIIType_BSTR, ",;");

            }
            catch (Exception exc)
            {
                BenchVueLogger.Instance.Log(exc.Message + exc.StackTrace);
                throw exc;
            }

            return (strArray);
        }

        /// <summary>
        /// Raw write of the first length bytes of buffer, bypassing formatting and serial spacing.
        /// It allows up to ten attempts on resource-locked errors, 200 ms apart, and rethrows any
        /// other COMException.
        /// </summary>
        public void Write(byte[] buffer, Int32 length)
        {
            Int32 errorCode = 0;

            int memoryErrors = 10;
            do
            {
                memoryErrors--;

                try
                {
                    this.m_IoObject.IO.Write(ref buffer, length);
                }

                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if (errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED && memoryErrors > 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    else
                    {
                        throw e;
                    }
                }
                break;
            }
            while (memoryErrors > 0);
        }

        /// <summary>
        /// Reads raw 10 KB chunks until the collected data ends in LF (10), then returns all of it
        /// with the terminator included. readBuffer stays null and readLength stays 0 when nothing
        /// was collected.
        /// </summary>
        public void Read(out byte[] readBuffer, out int readLength)
        {
            Int32 errorCode = 0;
            int memoryErrors = 3;

            readBuffer = null;
            readLength = 0;
            List<byte> byteList = new List<byte>();

            do
            {
                memoryErrors--;

                try
                {
                    int chunkSize = 10 * 1024;

                    do
                    {
                        byte[] buffer = m_IoObject.IO.Read(chunkSize);
                        byteList.AddRange(buffer);
                    }
                    while (byteList.Last<byte>() != 10);

                    if (byteList.Count > 0)
                    {
                        readBuffer = byteList.ToArray();
                        readLength = readBuffer.Length;
                    }
                }
                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if (errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED && memoryErrors > 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    else
                    {
                        throw e;
                    }
                }
                break;
            }
            while (memoryErrors > 0);
        }

        /// <summary>
        /// Like Read, but it also recognizes a leading IEEE 488.2 block header, so an LF inside
        /// binary data does not end the read. Reading continues while the data does not end in LF,
        /// while the '#' header is incomplete, or while fewer than header + data + 1 terminator
        /// bytes have arrived.
        /// </summary>
        public void ReadStringOrBlock(out byte[] readBuffer, out int readLength)
        {
            Int32 errorCode = 0;
            int memoryErrors = 3;

            readBuffer = null;
            readLength = 0;
            List<byte> byteList = new List<byte>();

            do
            {
                memoryErrors--;

                try
                {
                    bool waitingForMoreData = false;
                    bool waitingForNoNewLine = false;
                    int chunkSize = 10 * 1024;

                    do
                    {
                        byte[] buffer = m_IoObject.IO.Read(chunkSize);

                        if (buffer.Length > 0)
                            byteList.AddRange(buffer);

                        waitingForMoreData = false;
                        waitingForNoNewLine = false;
                        if (byteList.Count > 0 && byteList[0] == 35) //1st byte is '#'
                        {
                            if (byteList.Count > 1)
                            {
                                // Example: "#15ab\ncd\n" has n=1, a header of 2+1 bytes and length
                                // 5, so it is complete at 2+1+5+1 = 9 bytes; a first chunk ending
                                // after "#15ab\n" (6 bytes) ends in LF but keeps reading. A digit
                                // of 0 ends at the next trailing LF, and a non-digit after '#' is
                                // treated as plain text.
                                int numOfLengthDigitsChars = byteList[1] - '0';

                                if (numOfLengthDigitsChars == 0)
                                {
                                    waitingForMoreData = false;
                                }
                                else if (numOfLengthDigitsChars > 0 && numOfLengthDigitsChars <= 9)
                                {
                                    if (byteList.Count >= (2 + numOfLengthDigitsChars))
                                    {
                                        int dataLength = 0;
                                        for (int i = 0; i < numOfLengthDigitsChars; i++)
                                            dataLength = dataLength * 10 + (byteList[2 + i] - '0');

                                        if (byteList.Count < (2 + numOfLengthDigitsChars + dataLength + 1)) //1 for final EOL
                                        {
                                            waitingForNoNewLine = true;
                                        }
                                    }
                                    else
                                    {
                                        waitingForMoreData = true;
                                    }
                                }
                            }
                            else
                            {
                                waitingForMoreData = true;
                            }
                        }
                    }
                    while ((byteList.Count <= 0 || byteList.Last<byte>() != 10) || waitingForMoreData || waitingForNoNewLine);

                    if (byteList.Count > 0)
                    {
                        readBuffer = byteList.ToArray();
                        readLength = readBuffer.Length;
                    }
                }
                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if (errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED && memoryErrors > 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    else
                    {
                        throw e;
                    }
                }
                break;
            }
            while (memoryErrors > 0);
        }

        /// <summary>
        /// Collects toReadLength bytes in raw reads of at most 1 MB, shrinking the last request to
        /// what remains. Example: 2,621,440 bytes are read as 1,048,576 + 1,048,576 + 524,288.
        /// Returns null when no bytes were collected.
        /// </summary>
        public byte[] ReadToLength(int toReadLength)
        {
            Int32 errorCode = 0;
            int memoryErrors = 3;

            byte[] arrayReturned = null;
            List<byte> byteList = new List<byte>(toReadLength);
            int tempLengthLimit = toReadLength;

            do
            {
                memoryErrors--;

                try
                {
                    int chunkSize = 1024 * 1024;

                    do
                    {
                        if (chunkSize > tempLengthLimit)
                            chunkSize = tempLengthLimit;

                        byte[] buffer = m_IoObject.IO.Read(chunkSize);
                        byteList.AddRange(buffer);
                        tempLengthLimit -= buffer.Length;
                    }
                    while (tempLengthLimit > 0);

                    if (byteList.Count > 0)
                    {
                        arrayReturned = byteList.ToArray();
                    }
                }
                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if (errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED && memoryErrors > 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    else
                    {
                        throw e;
                    }
                }
                break;
            }
            while (memoryErrors > 0);

            return arrayReturned;
        }

        /// <summary>
        /// A single raw read of up to toReadLength bytes with the three-attempt resource-locked
        /// retry; the device may return fewer bytes.
        /// </summary>
        public byte[] Read2(int toReadLength)
        {
            Int32 errorCode = 0;
            int memoryErrors = 3;

            byte[] arrayReturned = null;

            do
            {
                memoryErrors--;

                try
                {
                    arrayReturned = m_IoObject.IO.Read(toReadLength);
                }
                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if (errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED && memoryErrors > 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    else
                    {
                        throw e;
                    }
                }
                break;
            }
            while (memoryErrors > 0);

            return arrayReturned;
        }

        /// <summary>
        /// Keeps reading 10 KB chunks until one comes back shorter than requested and treats that
        /// as the end of the data. A reply whose length is an exact multiple of 10,240 leads to one
        /// more read, which waits for data or the timeout. Returns null if nothing arrived.
        /// </summary>
        public byte[] ReadUntilNoMoreData()
        {
            Int32 errorCode = 0;
            int memoryErrors = 3;

            byte[] arrayReturned = null;
            List<byte> byteList = new List<byte>();

            do
            {
                memoryErrors--;

                try
                {
                    int chunkSize = 10 * 1024;
                    byte[] buffer;

                    do
                    {
                        buffer = m_IoObject.IO.Read(chunkSize);
                        byteList.AddRange(buffer);
                    }
                    while (buffer.Length == chunkSize);

                    if (byteList.Count > 0)
                    {
                        arrayReturned = byteList.ToArray();
                    }
                }
                catch (COMException e)
                {
                    errorCode = e.ErrorCode;

                    if (errorCode == CommonErrorCode.VI_ERROR_RSRC_LOCKED && memoryErrors > 0)
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                    else
                    {
                        throw e;
                    }
                }
                break;
            }
            while (memoryErrors > 0);

            return arrayReturned;
        }

        /// <summary>
        /// The attribute lets the AccessViolationException below be caught on .NET Framework, where
        /// corrupted-state exceptions otherwise skip catch blocks. On such an exception the session
        /// is closed and reopened, running the full Open sequence, and a general Exception is
        /// thrown, so the caller must resend. This path has no retries and no serial spacing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public byte[] ReadIEEEBlock(string strQuery)
        {
            try
            {
                byte[] byteArray = null;
                lock (_syncRoot)
                {
                    m_IoObject.WriteString(strQuery, true);
                    byteArray = (byte[])m_IoObject.ReadIEEEBlock(IEEEBinaryType.BinaryType_UI1, false, true);                 
                }
                return byteArray;
            }
            catch (AccessViolationException access_e)
            {
                this.Close();
                this.Open();
                throw new Exception("Communication error between VISA driver and instrument. " + access_e.Message);
            }
        }
    }
}
