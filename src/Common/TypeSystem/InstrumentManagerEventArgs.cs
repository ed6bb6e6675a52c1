/*
 * Event payloads of the instrument service: the published resource list, the refresh state, the
 * favourites filter and the simulation mode, plus the description of an installed I/O library. The
 * list and library types are built from the fabric's ArgMap by their FromArgMap methods. The other
 * types take their one flag in the constructor.
 */
using System;
using System.Collections.Generic;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>The instrument list the instrument service published (payload "ReturnValue": list of resource maps).</summary>
    public class InstrumentManagerListChangedEventArgs : EventArgs
    {
        public List<InstrumentResource> Resources = new List<InstrumentResource>();

        public static InstrumentManagerListChangedEventArgs FromArgMap(ArgMap payload)
        {
            var args = new InstrumentManagerListChangedEventArgs();
            // A null payload, or a ReturnValue that is not an ArgList, leaves Resources empty,
            // never null.
            var list = payload == null ? null : payload[ServiceConstant.ReturnValue] as ArgList;
            if (list != null)
                foreach (var resource in list)
                    args.Resources.Add(InstrumentResource.FromArgArray((ArgMap)resource));
            return args;
        }
    }

    public class InstrumentManagerIsRefreshInProgressEventArgs : EventArgs
    {
        public bool isInProgress;

        public InstrumentManagerIsRefreshInProgressEventArgs(bool inProgress)
        {
            isInProgress = inProgress;
        }
    }

    public class ShowOnlyFavortiesChangedEventArgs : EventArgs
    {
        public bool ShowOnlyFavorites;

        public ShowOnlyFavortiesChangedEventArgs(bool showOnlyFavorites)
        {
            ShowOnlyFavorites = showOnlyFavorites;
        }
    }

    public class InstrumentManagerSimulationModeChangedEventArgs : EventArgs
    {
        public bool SimulationMode;

        public InstrumentManagerSimulationModeChangedEventArgs(bool simulationMode)
        {
            SimulationMode = simulationMode;
        }
    }

    /// <summary>An I/O library installed on this machine, as the instrument service reports it.</summary>
    public class IOLibraryInfo
    {
        public IOLibraryVendor Vendor;
        public string ApplicationName;
        public bool IsPrimary;

        public static IOLibraryInfo FromArgMap(ArgMap map)
        {
            // Only IsPrimary has a default (false) here; Vendor and ApplicationName use the map's
            // overloads without one. The integer is cast to IOLibraryVendor whether or not it
            // names a member.
            return new IOLibraryInfo
            {
                Vendor = (IOLibraryVendor)map.GetInt("Vendor"),
                ApplicationName = map.GetString("ApplicationName"),
                IsPrimary = map.GetBool("IsPrimary", false)
            };
        }
    }
}
