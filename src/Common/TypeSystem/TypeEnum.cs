using System;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// A singleton to hold types that are not part of the .NET type enumerations.
    /// </summary>
    class TypeEnum
    {
        public TypeEnum()
        {
            // Custom codes start just past the largest TypeCode. String is 18, so DoubleList is
            // 19, ULongList 20 and ByteArray 21. Reordering these assignments changes the encoded
            // stream.
            var maxTypeCodeEnum = FindMax();

            DoubleList = maxTypeCodeEnum + 1;
            ULongList = DoubleList + 1;
            ByteArray = ULongList + 1;
        }

        /// <summary>
        /// This method returns a Singleton instance of this class.
        /// </summary>
        public static TypeEnum Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (m_syncRoot)
                    {
                        m_instance = new TypeEnum();
                    }
                }

                return m_instance;
            }
        }

        /// <summary>
        /// This method returns enumeration value given an object.
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns></returns>
        public int LookUp(object obj)
        {
            if (obj is List<double>)
            {
                return DoubleList;
            }

            if (obj is List<UInt64>)
            {
                return ULongList;
            }

            if (obj is byte[])
            {
                return ByteArray;
            }

            // 0 (TypeCode.Empty) means the object is none of the custom types, and WriteCode
            // treats that as an unknown type.
            return 0;
        }

        /// <summary>
        /// This method returns the maximum enumeration value of TypeCode enumreation.
        /// </summary>
        /// <returns>Maximum value.</returns>
        public int FindMax()
        {
            // Starting at int.MinValue guarantees that the first enum value replaces it.
            var val = int.MinValue;

            foreach (int current in Enum.GetValues(typeof(TypeCode)))
            {
                if (current > val)
                {
                    val = current;
                }
            }
            
            return val;
        }

        private static volatile TypeEnum m_instance;
        private static object m_syncRoot = new Object();

        public int DoubleList;
        public int ULongList;
        public int ByteArray;
    }
}
