// Stands in for csmatio's array types (csmatio.types): named MATLAB arrays held column-major, as a MAT-file stores them.
using System;
using System.Text;

namespace csmatio.types
{
    /// <summary>A named m-by-n MATLAB array: its class (mxClassID) and its real (and imaginary) bytes, column-major.</summary>
    public abstract class MLArray
    {
        internal readonly string Name;
        internal readonly int M, N, ClassId;
        internal readonly byte[] Real, Imag;
        internal int Count => M * N;
        protected MLArray(string name, int classId, int m, int n, byte[] real, byte[] imag = null)
        {
            Name = name; ClassId = classId; M = m; N = n; Real = real; Imag = imag;
        }
        /// <summary>Rows of a jagged array, laid out column by column.</summary>
        protected static T[] ColumnMajor<T>(T[][] rows)
        {
            int n = rows.Length == 0 ? 0 : rows[0].Length;
            var a = new T[rows.Length * n];
            for (int j = 0; j < n; j++)
                for (int i = 0; i < rows.Length; i++)
                    a[j * rows.Length + i] = rows[i][j];
            return a;
        }
        protected static int Cols<T>(T[][] rows) => rows.Length == 0 ? 0 : rows[0].Length;
        protected static byte[] Bytes(Array a)
        {
            var b = new byte[Buffer.ByteLength(a)];
            Buffer.BlockCopy(a, 0, b, 0, b.Length);
            return b;
        }
    }

    public class MLDouble : MLArray
    {
        public MLDouble(string name, double[][] vals) : base(name, 6, vals.Length, Cols(vals), Bytes(ColumnMajor(vals))) { }
        /// <summary>vals column-major with m rows.</summary>
        public MLDouble(string name, double[] vals, int m) : base(name, 6, m, m == 0 ? 0 : vals.Length / m, Bytes(vals)) { }
        /// <summary>A complex array: real and imaginary parts column-major with m rows.</summary>
        public MLDouble(string name, double[] real, double[] imag, int m) : base(name, 6, m, m == 0 ? 0 : real.Length / m, Bytes(real), Bytes(imag)) { }
    }

    public class MLSingle : MLArray
    {
        public MLSingle(string name, float[][] vals) : base(name, 7, vals.Length, Cols(vals), Bytes(ColumnMajor(vals))) { }
    }

    public class MLInt64 : MLArray
    {
        public MLInt64(string name, long[][] vals) : base(name, 14, vals.Length, Cols(vals), Bytes(ColumnMajor(vals))) { }
    }

    public class MLInt16 : MLArray
    {
        public MLInt16(string name, short[][] vals) : base(name, 10, vals.Length, Cols(vals), Bytes(ColumnMajor(vals))) { }
    }

    /// <summary>A 1-by-n char array, its text stored as UTF-8 (miUTF8).</summary>
    public class MLChar : MLArray
    {
        public MLChar(string name, string value) : base(name, 4, 1, (value ?? "").Length, Encoding.UTF8.GetBytes(value ?? "")) { }
    }
}
