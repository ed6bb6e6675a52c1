/*
 * Defines two keyed axis metadata items: AxisUnit, a single unit with a scale factor built on the
 * unit base, and AxisUnitLabel, a free-text string built on the string metadata base. Both are
 * created through static CreateInstance methods or internally from an argument map or an HDF5
 * dataset. Both override Clone to return a new instance of the same type.
 */
using System.Linq;
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using static Keysight.BenchVue.DataManagerShared.Units;

namespace Keysight.BenchVue.DataManagerShared
{
	[Keys("BVAxisUnit")]
	public class AxisUnit : UnitsSingle
	{
		public static AxisUnit CreateInstance(UnitEnum u)
        {
            return new AxisUnit(u);
        }

        public static AxisUnit CreateInstance(UnitEnum u, double scale)
        {
            return new AxisUnit(u, scale);
        }

		private AxisUnit(UnitEnum u, double s) : base(u, s)
        { }
        /// <summary>
        /// A unit given without a scale gets a scale of 1, so CreateInstance(u) matches
        /// CreateInstance(u, 1).
        /// </summary>
        private AxisUnit(UnitEnum u) : base(u, 1)
        { }
        protected AxisUnit(ArgMap p) : base(p)
        { }
        // ctor to reconstruct from an HDF5 DataSet
        internal AxisUnit(H5DataSetId target) : base(target)
        { }

        /// <summary>
        /// Rebuilds from the stored unit and scale rather than through a copy constructor, so num
        /// has no effect here.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return new AxisUnit(_unit.unit, _unit.scale);
        }
	}

    [Keys("BVAxisUnitLabel")]
    public class AxisUnitLabel : StringMetaDataBase
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static AxisUnitLabel CreateInstance(string u)
        {
            return new AxisUnitLabel(u);
        }

        private AxisUnitLabel(string u) : base(u)
        { }
        protected AxisUnitLabel(ArgMap p) : base(p)
        { }
        private AxisUnitLabel(AxisUnitLabel other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n)
        { }
        internal AxisUnitLabel(H5DataSetId attr) : base(attr)
        { }

        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return new AxisUnitLabel(this, num);
        }
    }


}
