/*
 * Single-timestamp metadata under "BVStartTime" built on Timestamp.TimestampSingle. Clone builds a
 * new instance from the stored seconds and nanoseconds and ignores the length argument, and the
 * array factory is private and returns null, so only scalar start times are created.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Xml.Serialization;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVStartTime")]
    public class StartTime : Timestamp.TimestampSingle
    {
        #region Constructors

        public static StartTime CreateInstance(DateTime d)
        { return new StartTime(d); }

        private static StartTime CreateInstance(DateTime[] d)
        {
            return null; // why would you want an array-valued timestamp?
        }

        private StartTime(DateTime u) : base(u) { }
        protected StartTime(ArgMap p) : base(p) { }

        private StartTime(long sec, int nsec) : base(sec, nsec) { }

        #endregion

        internal StartTime(H5DataSetId target) : base(target) { }

        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        { return new StartTime(this._timestamp.sec, this._timestamp.nsec); }
    }
}
