/*
 * Keeps a static registry of cancellable communication channels keyed by string, plus a list of
 * dataset copy operations, all under one lock, so a single call can cancel one channel or abort
 * everything in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.BenchVue.Common.Automation;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.DataManagerClientInterface;

namespace Keysight.BenchVue.Common.Automation {
	/// <summary>
	/// To prevent file conflicts on extensively testing the framework I added this class to wrap all the operations 
	/// that can be canceled. To Provide consistent method of canceling on client / server sides.
	/// </summary>
	public static class CancellableOperationTracker {

		#region Static Helper Functions

		/// <summary>
		/// Cancel all in progress operations.
		/// </summary>
		public static void CancelAll()
		{
			lock (_lock)
			{
				BenchVueLogger.Instance.Log($"[AppAutomationProxyWaitManager.CancelAll] Canceling {_appToCancellableOperation.Count} in progress operations");
				// Cancelling removes nothing; channels and copy operations stay registered until
				// RemoveOperation or RemoveDatasetCopyOperation is called.
				foreach (string key in _appToCancellableOperation.Keys)
				{
					_appToCancellableOperation[key].CancelOperationInProgress();
				}

				foreach (var operation in _datasetCopyOperations)
				{
					operation.Abort();
				}
				BenchVueLogger.Instance.Log($"[AppAutomationProxyWaitManager.CancelAll] Done canceling in progress operations");
			}
		}


		public static void RegisterCancellableOperation(string key, IApplicationCommunicationChannel proxy) {
			lock (_lock) {
				// Dictionary.Add throws on a key that is already present, so each key must be
				// unique; the proxy base registers under a new GUID per instance.
				_appToCancellableOperation.Add(key, proxy);
			}
		}


		public static void RegisterDatasetCopyOperation(DatasetCopyToNamespaceOperation getter)
		{
			lock (_lock)
			{
				// Registering the same operation twice is ignored, so CancelAll aborts it only
				// once.
				if (!_datasetCopyOperations.Contains(getter))
				{
					_datasetCopyOperations.Add(getter);
				}
			}
		}
		public static void RemoveDatasetCopyOperation(DatasetCopyToNamespaceOperation getter)
		{
			lock (_lock)
			{
				if (_datasetCopyOperations.Contains(getter))
				{
					_datasetCopyOperations.Remove(getter);
				}
			}
		}


		#endregion Static Helper Functions

		/// <summary>
		/// A key that was never registered, or was already removed, is ignored here and in
		/// RemoveOperation.
		/// </summary>
		public static void CancelOperation(string key) {
			lock (_lock) {
				if( _appToCancellableOperation.ContainsKey( key ) ) {
					_appToCancellableOperation[key].CancelOperationInProgress();
				}
			}
		}

		public static void RemoveOperation(string key) {
			lock (_lock) {
				if (_appToCancellableOperation.ContainsKey(key)) {
					_appToCancellableOperation.Remove(key);
				}
			}
		}

		private static Dictionary<string, IApplicationCommunicationChannel> _appToCancellableOperation = new Dictionary<string, IApplicationCommunicationChannel>();
		private static List<DatasetCopyToNamespaceOperation> _datasetCopyOperations = new List<DatasetCopyToNamespaceOperation>();

		private static object _lock = new object();
	}
}
