/*
 * Event-argument types for tiles, most of which convert to and from ArgMap. A tile list is stored
 * as an ArgList of maps, each built by TileModel.ToArgMap and read back by TileModel.FromArgMap.
 * TileListUpdateEventArgs uses a single "Tiles" key. TileListUpdatedEventArgs uses separate
 * "Applications" and "Instruments" keys, which TileServiceProxy parses from both its topic payload
 * and its GetTiles reply. TileAppLaunchdEventArgs keeps no fields of its own, and its properties
 * read and write an ArgMap directly.
 */
using Keysight.BenchVue.Common.TypeSystem.Interop.BenchInterop2;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class TileListUpdateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Must be set before ToArgMap, whose foreach throws on a null list. List order is kept in
        /// the "Tiles" ArgList.
        /// </summary>
        public List<TileModel> TileList;
        public ArgMap ToArgMap()
        {
            var args = new ArgMap();

            var taskArgs = new ArgList();

            foreach (var tile in TileList)
            {
                taskArgs.Add(tile.ToArgMap());
            }

            args["Tiles"] = taskArgs;

            return args;
        }
        public static TileListUpdateEventArgs FromArgMap(ArgMap args)
        {
            // If "Tiles" is not an ArgList, the "as" cast gives null and the foreach throws. Any
            // entry that is not an ArgMap reaches TileModel.FromArgMap as null.
            var tasksArgs = args["Tiles"] as ArgList;

            var taskUpdatedEvent = new TileListUpdateEventArgs();
            taskUpdatedEvent.TileList = new List<TileModel>();

            foreach (var taskArgMap in tasksArgs)
            {
                taskUpdatedEvent.TileList.Add(TileModel.FromArgMap(taskArgMap as ArgMap));
            }

            return taskUpdatedEvent;
        }
    }
    public class TileUpdatedEventArgs : System.EventArgs
    {
        public TileModel Tile;

        public TileUpdatedEventArgs(TileModel tile)
        {
            Tile = tile;
        }
    }
    public class TileListUpdatedEventArgs : System.EventArgs
    {
        public List<TileModel> Applications;
        public List<TileModel> Instruments;

        /// <summary>
        /// Both lists must be non-null. Each list becomes its own ArgList in original order, so
        /// FromArgMap rebuilds the same two lists.
        /// </summary>
        public ArgMap ToArgMap()
        {
            var args = new ArgMap();

            var appsArgList = new ArgList();

            foreach (var tile in Applications)
            {
                appsArgList.Add(tile.ToArgMap());
            }

            args["Applications"] = appsArgList;

            var insArgList = new ArgList();

            foreach (var tile in Instruments)
            {
                insArgList.Add(tile.ToArgMap());
            }

            args["Instruments"] = insArgList;

            return args;
        }

        /// <summary>
        /// This is the inverse of ToArgMap. A missing or non-list "Applications" or "Instruments"
        /// value makes the matching foreach throw, and TileServiceProxy catches and logs that.
        /// </summary>
        public static TileListUpdatedEventArgs FromArgMap(ArgMap args)
        {
            var appsArgs = args["Applications"] as ArgList;

            var eventArgs = new TileListUpdatedEventArgs();
            eventArgs.Applications = new List<TileModel>();

            foreach (var appArgMap in appsArgs)
            {
                eventArgs.Applications.Add(TileModel.FromArgMap(appArgMap as ArgMap));
            }

            var insArgs = args["Instruments"] as ArgList;

            eventArgs.Instruments = new List<TileModel>();

            foreach (var insArgMap in insArgs)
            {
                eventArgs.Instruments.Add(TileModel.FromArgMap(insArgMap as ArgMap));
            }

            return eventArgs;
        }
    }
    public class TileAppLaunchdEventArgs : System.EventArgs
    {
        #region HelperProperties
        /// <summary>
        /// Each helper property reads and writes KingfisherObject directly, so changing the map
        /// changes these values too.
        /// </summary>
        public string LastAppLaunched
        {
            get
            {
                return KingfisherObject.GetString("LastAppLaunched");
            }
            set
            {
                KingfisherObject["LastAppLaunched"] = value;
            }
        }

        public bool AppsLaunching
        {
            get
            {
                return KingfisherObject.GetBool("AppsLaunching");
            }
            set
            {
                KingfisherObject["AppsLaunching"] = value;
            }
        }

        /// <summary>
        /// Unlike the two properties above, this getter casts the stored value directly, so a null
        /// stored value throws when it is unboxed to bool.
        /// </summary>
        public bool WaitForAppToPopIn
        {
            get
            {
                return (bool)KingfisherObject["WaitForAppToPopIn"];
            }
            set
            {
                KingfisherObject["WaitForAppToPopIn"] = value;
            }
        }

        #endregion HelperProperties
        
        /// <summary>
        /// The initializer runs before either constructor body and sets the defaults AppsLaunching
        /// true, LastAppLaunched null and WaitForAppToPopIn true.
        /// </summary>
        public ArgMap KingfisherObject = new ArgMap()
        {
            {"AppsLaunching", true },
            {"LastAppLaunched", null },
            {"WaitForAppToPopIn", true }
        };

        /// <summary>
        /// The caller's map replaces the default map by reference, so the defaults are dropped and
        /// later setter writes land in the caller's map.
        /// </summary>
        public TileAppLaunchdEventArgs(ArgMap map)
        {
            KingfisherObject = map;
        }

        /// <summary>
        /// The setters write into the default map, and the parameter default overrides its
        /// AppsLaunching. For example, a call with no arguments gives AppsLaunching false,
        /// LastAppLaunched null and WaitForAppToPopIn true.
        /// </summary>
        public TileAppLaunchdEventArgs(bool appsLaunching = false, string lastApp = null, bool waitForApp = true)
        {
            AppsLaunching = appsLaunching;
            LastAppLaunched = lastApp;
            WaitForAppToPopIn = waitForApp;
        }
    }
}
