/*
 * Keeps a registry of named app events for a plugin and publishes them through the inherited
 * _CommManager. Names live in _appEventsName, while _appEventsUniqueID holds the same names
 * prefixed with _CommUniqueId, plus the UpdateAppEventsList ID registered at construction.
 * AddAppEvents and RemoveAppEvents edit both lists and then call PublishChangeList.
 * PublishChangeList publishes a null payload on the list-change topic and raises
 * UpdateAppEventsListRaised through Utility.BeginInvokeSafe. PublishAppEvent sends a payload only
 * for IDs currently in the registry.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.AppEvents
{
    public class AppEventsListChangedArgs : EventArgs
    {
        public List<string> AppEventsList;
        public AppEventsListChangedArgs(List<string> appEventsList)
        {
            this.AppEventsList = appEventsList;
        }
    }


    public class AppEventsServer : TypeSystem.InteropsService
    {
        /// <summary>
        /// Holds prefixed IDs; unlike _appEventsName it also contains the list-change ID, so the
        /// two lists differ in length by one while that ID is present.
        /// </summary>
        private List<string> _appEventsUniqueID;
        private List<string> _appEventsName;

        private static object syncRoot = new object();

        public AppEventsServer(string pluginName) : base(pluginName, TypeSystem.InteropsServiceType.AppEventsInterop)
        {
            _appEventsUniqueID = new List<string>();
            _appEventsName = new List<string>();
            _appEventsUniqueID.Add(GetEventUniqueID(AppEventsConstants.UpdateAppEventsList));
        }

        public List<string> GetAppEventsName()
        {
            // Returns the field itself rather than a copy, so a caller's edits change the
            // registry.
            return _appEventsName;
        }

        public List<string> GetAppEventsUniqueID()
        {
            return _appEventsUniqueID;
        }

        /// <summary>
        /// Add the AppEvents to the list
        /// </summary>
        /// <param name="appEventsName"></param>
        public virtual void AddAppEvents(IList<string> appEventsName)
        {
            // Names are not checked for duplicates; adding "A" twice stores it twice, and a
            // RemoveAppEvents call naming "A" once removes only one copy.
            foreach (string name in appEventsName)
            {
                _appEventsName.Add(name);
                string uniqueID = GetEventUniqueID(name);
                _appEventsUniqueID.Add(uniqueID);
            }
            PublishChangeList();
        }

        /// <summary>
        /// Remove the AppEvents from the list
        /// </summary>
        /// <param name="appEventsName"></param>
        public virtual void RemoveAppEvents(IList<string> appEventsName = null)
        {
            // A null argument means remove every registered name; the copy keeps the loop from
            // enumerating _appEventsName while it is being modified.
            IList<string> targetList = new List<string>(_appEventsName);
            if (appEventsName != null)
            {
                targetList = appEventsName;
            }
            foreach (var name in targetList)
            {
                if (_appEventsName.Contains(name))
                {
                    _appEventsName.Remove(name);
                }
                // The ID is removed even when the name was not in _appEventsName, so passing
                // UpdateAppEventsList drops the list-change ID and later PublishChangeList calls
                // stop publishing on it.
                var uniqueId = GetEventUniqueID(name);
                if (_appEventsUniqueID.Contains(uniqueId))
                {
                    _appEventsUniqueID.Remove(uniqueId);
                }
            }
            PublishChangeList();
        }

        /// <summary>
        /// Send payload to the AppManager
        /// </summary>
        /// <param name="appEventName"></param>
        /// <param name="payload"></param>
        public virtual void PublishAppEvent(string appEventName, ArgMap payload)
        {
            string uniqueId = GetEventUniqueID(appEventName);
            // Names that were never added, or were removed, are skipped without error.
            if (_appEventsUniqueID.Contains(uniqueId))
            {
                _CommManager.Publish(uniqueId, payload);
            }
        }
        private string GetEventUniqueID(string appEventName)
        {
            string uniqueId = $"{_CommUniqueId}.{appEventName}";
            return uniqueId;
        }

        /// <summary>
        /// Notify the events list change
        /// </summary>
        private void PublishChangeList()
        {
            var uniqueId = GetEventUniqueID(AppEventsConstants.UpdateAppEventsList);
            if (_appEventsUniqueID.Contains(uniqueId))
            {
                _CommManager.Publish(uniqueId, null);
            }
            // Handlers receive the _appEventsName list itself, not a snapshot.
            Keysight.BenchVue.Common.TypeSystem.Utility.BeginInvokeSafe(()=>
            {
                if (this.UpdateAppEventsListRaised != null)
                {
                    UpdateAppEventsListRaised(this, new AppEventsListChangedArgs(_appEventsName));
                }
            });
        }

        public event EventHandler<AppEventsListChangedArgs> UpdateAppEventsListRaised;

        public override void Dispose()
        {
            
        }
    }

    public class AppEventsRaisedArgs : EventArgs
    {
        public string AppEventID;
        public AppEventsRaisedArgs(string appEventID)
        {
            AppEventID = appEventID;
        }
    }
}
