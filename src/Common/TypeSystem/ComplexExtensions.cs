/*
 * Converts Complex values to and from ArgMaps keyed Real and Imaginary, and to raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public static class ComplexExtensions
    {
        public static ArgMap ToArgArray(this Complex oComplex)
        {
            return new ArgMap() {
                { "Real", oComplex.Real },
                { "Imaginary", oComplex.Imaginary },
            };
        }

        /// <summary>
        /// Yields 16 bytes: the real part's 8 bytes, then the imaginary part's 8 bytes, in the
        /// machine's byte order as BitConverter produces them.
        /// </summary>
        public static byte[] ToByteArray(this Complex oComplex)
        {
            List<byte> byteList = new List<byte>();
            byte[] byteArray = BitConverter.GetBytes(oComplex.Real);
            byteList.AddRange(byteArray);
            byteArray = BitConverter.GetBytes(oComplex.Imaginary);
            byteList.AddRange(byteArray);
            return byteList.ToArray();
        }

        /// <summary>
        /// Reads the two keys ToArgArray writes; each stored value must be a boxed double or the
        /// unboxing cast throws.
        /// </summary>
        public static Complex ToComplex(this ArgMap oArgMap)
        {
            return new Complex((double)oArgMap["Real"], (double)oArgMap["Imaginary"]);
        }
    }
}
