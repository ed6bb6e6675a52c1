// Stands in for csmatio's MatFileWriter (csmatio.io): writes a MAT-file v5 (level 5, little-endian, uncompressed),
// one variable at a time; a variable's data may arrive in chunks, and its sizes are filled in when it is finished.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using csmatio.types;

namespace csmatio.io
{
    public class MatFileWriter
    {
        const int miINT8 = 1, miINT32 = 5, miUINT32 = 6, miMATRIX = 14, ComplexFlag = 0x800;
        readonly BinaryWriter _w;
        // The variable being written: name, declared dims, flags word (class | flags), positions to fill in later.
        string _name;
        int[] _dims;
        int _flags, _cols;
        long _start, _dataTag, _count, _imagCount;
        bool _open, _imag;

        /// <summary>Creates the file and writes the 128-byte header. Compression is not written (the file is read the same).</summary>
        public MatFileWriter(string fileName, bool compress)
        {
            _w = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite));
            string text = "MATLAB 5.0 MAT-file, Platform: " + Environment.OSVersion.Platform + ", Created on: "
                + DateTime.Now.ToString("ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture);
            _w.Write(Encoding.ASCII.GetBytes(text.PadRight(116).Substring(0, 116)));
            _w.Write(0L);                // no subsystem data
            _w.Write((short)0x0100);     // version
            _w.Write(Encoding.ASCII.GetBytes("IM")); // endian indicator "MI" as written by a little-endian writer
        }

        /// <summary>Starts a variable of the given dims; its class comes from the first array appended.</summary>
        public void CreateMetaData(string name, int[] dims) => Begin(name, dims, 0);

        /// <summary>Starts a complex variable; flags is the array-flags word (class | complex flag, 2054 = complex double).</summary>
        public void CreateMetaDataComplexDouble(string name, int[] dims, int flags) => Begin(name, dims, flags);

        /// <summary>Appends the array's values to the variable of its name (a new variable when another one is open).</summary>
        public void AppendData1D(MLArray array)
        {
            if (!_open || _name != array.Name) Begin(array.Name, null, 0);
            Append(array, array.Real);
        }

        /// <summary>Writes a whole variable at once.</summary>
        public void WriteData(MLArray array)
        {
            Begin(array.Name, new[] { array.M, array.N }, array.Imag == null ? 0 : array.ClassId | ComplexFlag);
            Append(array, array.Real);
            if (array.Imag != null) AppendImaginary(array);
            Finish();
        }

        public void AppendDataComplexDoubleReal(MLDouble array, int[] dims)
        {
            if (!_open || _name != array.Name) Begin(array.Name, dims, array.ClassId | ComplexFlag);
            Append(array, array.Real);
        }

        /// <summary>Imaginary parts follow all real parts: the first call closes the real part.</summary>
        public void AppendDataComplexDoubleImaginary(MLDouble array, int[] dims)
        {
            if (!_open || _name != array.Name) Begin(array.Name, dims, array.ClassId | ComplexFlag);
            AppendImaginary(array);
        }

        public void Close()
        {
            Finish();
            _w.Close();
        }

        void Begin(string name, int[] dims, int flags)
        {
            Finish();
            _name = name; _dims = dims; _flags = flags; _cols = 0; _count = _imagCount = 0; _imag = false; _open = true;
            _start = _w.BaseStream.Position;
            _w.Write(miMATRIX); _w.Write(0);                           // size filled in by Finish
            _w.Write(miUINT32); _w.Write(8); _w.Write(0); _w.Write(0); // array flags, filled in by Finish
            _w.Write(miINT32); _w.Write(8); _w.Write(0); _w.Write(0);  // dims, filled in by Finish
            byte[] n = Encoding.ASCII.GetBytes(name);
            _w.Write(miINT8); _w.Write(n.Length); _w.Write(n); Pad();
            OpenData();
        }

        void Append(MLArray a, byte[] bytes)
        {
            if ((_flags & 0xFF) == 0) _flags |= a.ClassId;
            if (_cols == 0) _cols = a.N;
            _w.Write(bytes);
            _count += a.Count;
        }

        void AppendImaginary(MLArray a)
        {
            if (!_imag) { CloseData(); OpenData(); _imag = true; }
            _w.Write(a.Imag);
            _imagCount += a.Count;
        }

        void OpenData() { _dataTag = _w.BaseStream.Position; _w.Write(0L); }

        /// <summary>Fills in the open data element's tag and pads it to 8 bytes.</summary>
        void CloseData()
        {
            long end = _w.BaseStream.Position;
            At(_dataTag).Write(MiType(_flags & 0xFF)); _w.Write((int)(end - _dataTag - 8));
            At(end);
            Pad();
        }

        /// <summary>Ends the open variable: an unfinished imaginary part is filled with zeros, then flags, dims and size are written.</summary>
        void Finish()
        {
            if (!_open) return;
            _open = false;
            if ((_flags & 0xFF) == 0) _flags |= 6; // nothing appended: an empty double
            if ((_flags & ComplexFlag) != 0)
            {
                if (!_imag) { CloseData(); OpenData(); }
                _w.Write(new byte[(_count - _imagCount) * ElementSize(_flags & 0xFF)]);
            }
            CloseData();
            long end = _w.BaseStream.Position;
            int[] dims = _dims != null && _dims.Length == 2 && (long)_dims[0] * _dims[1] == _count ? _dims
                : _cols == 0 ? new[] { 0, 0 } : new[] { (int)(_count / _cols), _cols };
            At(_start + 4).Write((int)(end - _start - 8));
            At(_start + 16).Write(_flags);
            At(_start + 32).Write(dims[0]); _w.Write(dims[1]);
            At(end);
        }

        BinaryWriter At(long position) { _w.BaseStream.Position = position; return _w; }

        void Pad()
        {
            int rest = (int)(_w.BaseStream.Position % 8);
            if (rest != 0) _w.Write(new byte[8 - rest]);
        }

        /// <summary>The element type (miXXX) a class's values are stored as.</summary>
        static int MiType(int classId)
        {
            switch (classId)
            {
                case 4: return 16;  // char: miUTF8
                case 7: return 7;   // single: miSINGLE
                case 10: return 3;  // int16: miINT16
                case 14: return 12; // int64: miINT64
                default: return 9;  // double: miDOUBLE
            }
        }

        static int ElementSize(int classId) => classId == 4 || classId == 10 ? 2 : classId == 7 ? 4 : 8;
    }
}
