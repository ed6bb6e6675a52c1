/*
 * Client-side proxy for the tile service, which turns two published topics into .NET events and
 * wraps three tile requests. The constructor subscribes to the TileListUpdated and TileAppLaunched
 * topics. Each topic handler raises its events on a BackgroundWorker thread, so the caller never
 * waits for subscribers. The list handler also checks whether the tile recorded by
 * SubscribeToTileEvents appears in the payload, and raises TileUpdated for it. GetTileForApp and
 * GetTiles wait for a reply and report every failure as a BenchVueException.
 */
using Keysight.BenchVue.Common.ISServiceProxies.Interfaces;
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class TileServiceProxy : BenchVueServiceProxyBase, ITileServiceProxy
    {
        #region Data Members

        /// <summary>
        /// Written by SubscribeToTileEvents and read on worker threads in TileListUpdatedHandler.
        /// While it is null, TileUpdated is never raised.
        /// </summary>
        protected TileModel _SubscribedTile = null;

        #endregion

        #region Events

        /// <summary>
        /// Raised on a background worker after any TileUpdated for the same payload, carrying the
        /// full parsed application and instrument lists.
        /// </summary>
        public event EventHandler<TileListUpdatedEventArgs> TileListUpdated;
        public event EventHandler<TileUpdatedEventArgs> TileUpdated;
        public event EventHandler<TileAppLaunchdEventArgs> TileAppLaunched;

        #endregion

        #region Constructors

        /// <summary>
        /// Only these two topics are subscribed here; the TileUpdated event comes from the list
        /// topic, not from a topic of its own.
        /// </summary>
        public TileServiceProxy()
        {
            Subscribe<TileServiceTopic>(() => TileServiceTopic.TileListUpdated);
            Subscribe<TileServiceTopic>(() => TileServiceTopic.TileAppLaunched);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only one tile is tracked, so each call replaces the previous one, and passing null turns
        /// TileUpdated off. Only TileID is compared later, so a stale model with the right ID still
        /// matches.
        /// </summary>
        public void SubscribeToTileEvents(TileModel tile)
        {
            _SubscribedTile = tile;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The payload map is wrapped as it is, with no copy or parsing. Raising the event on a
        /// BackgroundWorker lets this method return before any subscriber runs.
        /// </summary>
        protected void TileAppLaunchedHandler(string  topic, ArgMap payload)
        {
            var eventArgs = new TileAppLaunchdEventArgs(payload);
            var worker = new BackgroundWorker();

            worker.DoWork += (a, b) =>
            {
                // The check runs on the worker when it starts, so it sees the subscribers present
                // at that moment, not those present when the topic arrived.
                if(TileAppLaunched != null)
                {
                    TileAppLaunched(this, eventArgs);
                }
            };

            worker.RunWorkerAsync();
        }

        protected void TileListUpdatedHandler(string topic, ArgMap payload)
        {
            BenchVueLogger.Instance.Log("[TileServiceProxy] Need to update tile list. Spawning new thread");

            var worker = new BackgroundWorker();

            worker.DoWork += (a, b) =>
            {
                BenchVueLogger.Instance.Log("[TileServiceProxy] In new thread, now updating tile list.");

                try
                {
                    // Parsing needs both "Applications" and "Instruments" lists. If it throws, the
                    // outer catch logs the failure and no event of any kind is raised for this
                    // payload.
                    var eventArgs = TileListUpdatedEventArgs.FromArgMap(payload);

                    try
                    {
                        // The break stops the scan after the first match, so each list yields at
                        // most one TileUpdated. A tile ID found in both lists produces two events.
                        foreach(var tile in eventArgs.Applications)
                        {
                            if(_SubscribedTile != null && tile.TileID == _SubscribedTile.TileID)
                            {
                                TileUpdated?.Invoke(this, new TileUpdatedEventArgs(tile));
                                break;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        BenchVueLogger.Instance.Log("[TileManagerServiceProxy.TileListUpdatedHandler] Failed to update application tiles: {0} {1}", e.Message, e.StackTrace);
                    }

                    // A separate try means a failure in the application scan does not skip the
                    // instrument scan or the final TileListUpdated.
                    try
                    {
                        foreach(var tile in eventArgs.Instruments)
                        {
                            if(_SubscribedTile != null && tile.TileID == _SubscribedTile.TileID)
                            {
                                TileUpdated?.Invoke(this, new TileUpdatedEventArgs(tile));
                                break;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        BenchVueLogger.Instance.Log("[TileManagerServiceProxy.TileListUpdatedHandler] Failed to update instrument tiles: {0} {1}", e.Message, e.StackTrace);
                    }

                    try
                    {
                        if(TileListUpdated != null)
                        {
                            TileListUpdated(this, eventArgs);
                        }
                    }
                    catch(Exception e)
                    {
                        BenchVueLogger.Instance.Log("[TileManagerServiceProxy.TileListUpdatedHandler] Failed to do generic tile update: {0} {1}", e.Message, e.StackTrace);
                    }

                }
                catch(Exception e)
                {
                    BenchVueLogger.Instance.Log("[TileManagerServiceProxy.TileListUpdatedHandler] Failed to process tile updated event: {0} {1}", e.Message, e.StackTrace);
                }

                BenchVueLogger.Instance.Log("[TileServiceProxy] Updating tile list complete.");
            };

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Sends TileID and NewIndex through Call, not CallWait, and returns nothing, so no reply
        /// is examined. The tile must not be null.
        /// </summary>
        public void MoveTile(TileModel tile, int newIndex)
        {
            var parameters = new ArgMap();
            parameters["TileID"] = tile.TileID;
            parameters["NewIndex"] = newIndex;
            Call<TileServiceOperation>(()=>TileServiceOperation.MoveTile, parameters);
        }
        /// <summary>
        /// A timeout of 0 or less means 25000 ms. For example, timeout=5000 gives a 5-second
        /// TimeSpan, which is both the wait limit and the "Timeout" value in the request. Transport
        /// failures are wrapped with code -1, and a reply holding "Error" is converted whole. A
        /// reply without "Tile" ends in "No tile found".
        /// </summary>
        public TileModel GetTileForApp(string appID, int timeout=0)
        {
            var reqArgMap = new ArgMap();
            reqArgMap["AppID"] = appID;
            var reqTimeout = (timeout > 0) ? TimeSpan.FromMilliseconds(timeout) : TimeSpan.FromMilliseconds(25000);
            // TotalMilliseconds is a double, so the request carries, for example, 25000.0 rather
            // than an integer.
            reqArgMap["Timeout"] = reqTimeout.TotalMilliseconds;

            ArgMap responseArgs = null;
            try
            {
                responseArgs = CallWait<TileServiceOperation>(() => TileServiceOperation.GetTileForApp, reqArgMap, reqTimeout);
            }
            catch(Exception e)
            {
                throw new BenchVueException(e, -1);
            }

            if(responseArgs.ContainsKey("Error"))
            {
                throw new BenchVueException(responseArgs);
            }

            if(responseArgs.ContainsKey("Tile"))
            {
                // The "as" cast passes null to TileModel.FromArgMap if "Tile" is not an ArgMap.
                return TileModel.FromArgMap(responseArgs["Tile"] as ArgMap);
            }else
            {
                throw new BenchVueException("No tile found", (string)null);
            }
        }

        /// <summary>
        /// No timeout is passed to CallWait here. The reply has the same Applications/Instruments
        /// shape as the TileListUpdated payload, and it is parsed by the same FromArgMap.
        /// </summary>
        public TileListUpdatedEventArgs GetTiles()
        {
            ArgMap responseArgs = null;

            try
            {
                responseArgs = CallWait<TileServiceOperation>(() => TileServiceOperation.GetTiles, new ArgMap());
            }
            catch(Exception e)
            {
                throw new BenchVueException(e, -1);
            }

            if(responseArgs.ContainsKey("Error"))
            {
                throw new BenchVueException(responseArgs);
            }
            
            return TileListUpdatedEventArgs.FromArgMap(responseArgs);
        }

        #endregion

    }
}
