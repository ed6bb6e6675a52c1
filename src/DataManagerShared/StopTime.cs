/*
 * Single-timestamp metadata under "BVStopTime", built like StartTime: Clone copies the seconds and
 * nanoseconds and ignores the length argument.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Xml.Serialization;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVStopTime")]
    public class StopTime : Timestamp.TimestampSingle
    {
        #region Constructors

        public static StopTime CreateInstance(DateTime d)
        { return new StopTime(d); }

        private StopTime(DateTime u) : base(u) { }
        protected StopTime(ArgMap p) : base(p) { }

        private StopTime(long sec, int nsec) : base(sec, nsec) { }

        #endregion

        internal StopTime(H5DataSetId target) : base(target) { }

        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        { return new StopTime(this._timestamp.sec, this._timestamp.nsec); }

        /// <summary>
        /// Reports the inherited _must_save_data_completely flag, which starts true and stays true
        /// until code that finishes a full save clears it.
        /// </summary>
        internal bool HasBeenUpdatedByApp { get { return this._must_save_data_completely; } }
    }
}
