using Keysight.CommunicationsFabric.Protocol;
using HDF5DotNet;


namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// This class is responsible for managing the SpoolableDataArray classes.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    #region SpoolableArrayFactory

    public static class SpoolableArrayFactory<T>
    {
        /// <summary>
        /// Strings are stored by StringSpoolArray, and every other T by
        /// SpoolableDataArray&lt;T&gt;.
        /// </summary>
        private static bool IsStringType  // SPECIALIZATION
        { get { return (typeof(T) == typeof(string)); } }

        /// <summary>
        /// This function returns a fresh instance of SpoolableArray[T] reserving n elements of space.
        /// </summary>
        /// <param name="n">Number of T elements that we must create space for.</param>
        /// <returns></returns>
        public static ISpoolableDataArray<T> CreateWithCapacity(long n)
        {
            // The cast goes through the interface because StringSpoolArray's element type is
            // fixed, and it succeeds only when T is string.
            if (IsStringType)
                return ((ISpoolableDataArray<T>)new StringSpoolArray(n));

            return (new SpoolableDataArray<T>((AllocLengthDataType)n));
        }

        public static ISpoolableDataArray<T> CreateWithData(T[] data, long minItems=-1)       // specialization
        {

            if (IsStringType)
                return ((ISpoolableDataArray<T>)new StringSpoolArray(data as string[], minItems));

            return (new SpoolableDataArray<T>(data, minItems));
        }
        public static ISpoolableDataArray<T> CreateWithData(string[] data, long minItems=0)
        {
            // Always builds a StringSpoolArray, so for any T other than string this cast throws
            // InvalidCastException.
            return ((ISpoolableDataArray<T>)new StringSpoolArray(data, minItems));
        }


        public static ISpoolableDataArray<T> CreateWithAllocLengthDataType(AllocLengthDataType allocLengthData)       // specialization
        {
            if (IsStringType)
                return ((ISpoolableDataArray<T>)new StringSpoolArray(10));

            return (new SpoolableDataArray<T>(allocLengthData));
        }
    }

    #endregion SpoolableArrayFactory
}
