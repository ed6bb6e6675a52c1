using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using Protocol = Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManager
{
    public class ExcelDocHyperLink
    {
        string _label;
        string _filePath;
        public ExcelDocHyperLink(string label, string path)
        {
            _label = label;
            _filePath = path;
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        public string Path
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }
    }

    /// <summary>
    /// Sends one dataset's contents to a remote service. Work begins in the constructor on a
    /// background thread. Each path through Start ends with at most one BVAsyncCommandFinalize call
    /// to the receiver, and none once cancelled.
    /// </summary>
    internal class ReturnDatasetContents
    {
        private readonly string _receiving_service_name;
        private DataManager _data_manager;

        private string _dataset_path;
        private string _dataset_name;

        private System.Threading.Thread _sending_thread;
        private System.Threading.Thread _update_thread;

        private bool _cancelled = false;
        private int _receiving_process_id;
        public int ReceivingProcessId { get { return _receiving_process_id; } }
        public string ReceivingServiceName { get { return _receiving_service_name; } }

        int _max_items_to_return = Int32.MaxValue;
        //constructor
        public ReturnDatasetContents(string path, string name, string remote_service, int receiver, DataManager dm, int max_items_to_return = Int32.MaxValue)
        {
            _receiving_process_id = receiver;
            _receiving_service_name = remote_service;
            _data_manager = dm;

            _dataset_name = name;
            _dataset_path = path;

            _max_items_to_return = max_items_to_return;

            // The thread starts before the constructor returns, so sending may already be under
            // way when the caller gets the object. IsBackground keeps it from holding the process
            // open.
            _sending_thread = new System.Threading.Thread(() =>
            {
                // A DataManagerException out of Start comes before any finalize (the receiver was
                // not ready in time), so it is sent in the finalize. If that call fails as well,
                // there is nowhere left to report to.
                try
                {
                    this.Start();
                }
                catch (DataManagerShared.DataManagerException e)
                {
                    var resultParams = new Protocol.ArgMap();
                    resultParams.AddException(e);
                    try
                    {
                        Protocol.CommunicationManager.Instance.CallWait(Protocol.CommunicationManager.Instance.ServiceNode, _receiving_service_name, "BVAsyncCommandFinalize", resultParams);
                    }
                    catch { }
                }
            });
            _sending_thread.IsBackground = true;
            _sending_thread.Start();
        }

        /// <summary>
        /// Waits up to 60000 ms (60 s) for the receiver, then throws; the thread started in the
        /// constructor sends that exception to the receiver in the finalize.
        /// </summary>
        private void Start()
        {
            //Wait until the recieving service is ready for us to make the call...

            if (!Keysight.CommunicationsFabric.Protocol.CommunicationDirectory.WaitForServiceReady(_receiving_service_name, "service", 60000L))
                throw new DataManagerShared.DataManagerException(DataManagerShared.DataManagerException.ErrorNumberEnum.CustomDMServiceAsyncCmdFailed, "Timeout waiting for the custom data manager service for asynchronous command.");

            var resultParams = new Keysight.CommunicationsFabric.Protocol.ArgMap();

            //If the dataset is already in memory, the asynchronous async call might not be always needed, thus we checked
            //dataset in memory first before decide if we want to call async data call
            var datasetContents = _data_manager.GetDatasetContentsFromMemory(_dataset_path, _dataset_name, _max_items_to_return);
            
            // A dataset found in memory is finalized at once. The progress thread is never started
            // on this path, so _update_thread stays null.
            if (datasetContents != null)
            {
                //Return the dataset contents...
                resultParams.AddDatasetContents(datasetContents);

                Protocol.CommunicationManager.Instance.CallWait(Protocol.CommunicationManager.Instance.ServiceNode, _receiving_service_name, "BVAsyncCommandFinalize", resultParams);
                return;
            }

            var update_thread = _update_thread = new System.Threading.Thread(() => this.UpdatePercentComplete());
            _update_thread.IsBackground = true;
            _update_thread.Start();
            try
            {
                //Retrieve the dataset contents... note that errors thrown by the data manager are transported back to the caller.
                
                datasetContents = global::Keysight.BenchVue.DataManager.Dataset.GetDatasetContentsFromDisk(_dataset_path, _dataset_name, _max_items_to_return);
            }
            catch (Exception e)
            {
                // Cleared before Stop so Stop does not abort and join the thread running this
                // code.
                _sending_thread = null;
                Stop();
                // DataManagerException instances are passed as they are. Any other exception is
                // wrapped so the receiver always gets a DataManagerException.
                if ((e is DataManagerShared.DataManagerException) || (e.GetType().IsSubclassOf(typeof(DataManagerShared.DataManagerException))))
                    resultParams.AddException((DataManagerShared.DataManagerException)e);
                else
                    resultParams.AddException(new DataManagerShared.DataManagerException(e));

                Protocol.CommunicationManager.Instance.CallWait(Protocol.CommunicationManager.Instance.ServiceNode, _receiving_service_name, "BVAsyncCommandFinalize", resultParams);
                return;
            }

            // Returns once progress reaches 100 or a BVPercentComplete call fails. A failed call
            // sets _cancelled, and the early return skips the finalize.
            update_thread.Join(); //this early return here is important to guarantee only one send is sent back to the receiver!!!
            if (_cancelled)
                return;

            // A failure while packing the contents is reported inside the same single finalize
            // message.
            try
            {
                resultParams.AddDatasetContents(datasetContents);
            }
            catch (Exception e)
            {
                if ((e is DataManagerShared.DataManagerException) || (e.GetType().IsSubclassOf(typeof(DataManagerShared.DataManagerException))))
                    resultParams.AddException((DataManagerShared.DataManagerException)e);
                else
                    resultParams.AddException(new DataManagerShared.DataManagerException(e));
            }

            Protocol.CommunicationManager.Instance.CallWait(Protocol.CommunicationManager.Instance.ServiceNode, _receiving_service_name, "BVAsyncCommandFinalize", resultParams);
        }

        /// <summary>
        /// _cancelled is set first so a Start that is past the Join sends nothing. Abort failures
        /// are swallowed. Both threads may be aborted, including one blocked in CallWait.
        /// </summary>
        public void Stop()
        {
            _cancelled = true;
            if (_sending_thread != null)
            {
                try
                {
                    _sending_thread.Abort();
                    _sending_thread.Join();
                }
                catch { };
            }
            if (_update_thread != null)
            {
                try
                {
                    _update_thread.Abort();
                    _update_thread.Join();
                }
                catch { };
            }
            // ensure the progress resets...
            global::Keysight.BenchVue.DataManager.Dataset.ResetContentsProgress();
        }

        /// <summary>
        /// Polls the shared progress every 150 ms and sends only changes. The value sent is capped
        /// at 99, so 100 is never reported; the finalize marks completion.
        /// </summary>
        private void UpdatePercentComplete()
        {
            var resultParams = new Protocol.ArgMap();
            var lastPct = 0;
            while (lastPct < 100)
            {
                try
                {
                    System.Threading.Thread.Sleep(150);
                    var pct = global::Keysight.BenchVue.DataManager.Dataset.GetContentsProgress();
                    if (pct != lastPct)
                    {
                        // lastPct keeps the uncapped value, so a reading of 100 sends 99 and then
                        // ends the loop.
                        lastPct = pct;
                        resultParams.Clear();
                        if (pct >= 100)
                            pct = 99;
                        resultParams.AddPercentComplete(pct);
                        // The reply replaces resultParams, which is cleared before the next send.
                        resultParams = Protocol.CommunicationManager.Instance.CallWait(Protocol.CommunicationManager.Instance.ServiceNode, _receiving_service_name, "BVPercentComplete", resultParams);
                        if (resultParams.ContainsError()) // this would indicate that we 'timed out' without a proper cancel...
                        {
                            _cancelled = true;
                            // Nulled so Stop does not abort this thread. Stop then aborts the
                            // sending thread, so no finalize follows.
                            _update_thread = null;
                            Stop();
                            break;
                        }
                    }
                }
                catch { };
            }
        }
    }

}
