/*
 * Complex-valued metadata under "BVPortImpedance". It overrides the ArgMap form so each complex
 * value travels as two doubles, real then imaginary, and rebuilds the values on read; storage and
 * HDF5 handling come from GenericMetaData<Complex>.
 */
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System.Numerics;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVPortImpedance")]
    public class PortImpedance : GenericMetaData<Complex>
    {
        #region Constructors
        [System.Reflection.Obfuscation(Exclude = true)]
        public static PortImpedance CreateInstance(Complex u)
        { return new PortImpedance(u); }

        public static PortImpedance CreateInstance(Complex[] u)
        { return new PortImpedance(u); }

        private PortImpedance(Complex u) : base(u) { }
        private PortImpedance(Complex[] u) : base(u) { }
        private PortImpedance(PortImpedance other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n) { }

        #endregion
        internal PortImpedance(H5DataSetId attr) : base(attr) { }

        /// <summary>
        /// Rebuilds from interleaved pairs: a payload of four doubles {1, 2, 3, 4} gives two
        /// values, 1+2i and 3+4i.
        /// </summary>
        protected PortImpedance(ArgMap p)
        {
            double[] temp = (double[])p.Get(ArgMapKey);
            _value = SpoolableArrayFactory<Complex>.CreateWithCapacity(temp.Length / 2);
            for (long i = 0; i < temp.Length; i += 2)
                _value[i / 2] = new Complex(temp[i], temp[i + 1]);
        }

        internal override object GetSerializableData() { return GetSerializableData(0, NumElements); }

        /// <summary>
        /// Returns elements in [start_index, stop_index) as interleaved doubles; e.g. start 3, stop
        /// 5 gives four doubles: the real and imaginary parts of element 3, then those of element
        /// 4.
        /// </summary>
        internal override object GetSerializableData(long start_index, long stop_index)
        {
            double[] temp = new double[2 * (stop_index - start_index)];
            for (long i = start_index; i < start_index + 2 * (stop_index - start_index); i += 2)
            {
                temp[i - start_index] = _value[start_index + (i - start_index) / 2].Real;
                temp[i - start_index + 1] = _value[start_index + (i - start_index) / 2].Imaginary;
            }
            return temp;
        }

    }
}
