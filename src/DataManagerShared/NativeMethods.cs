using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Block file I/O for the spool files: a buffer is pinned, then bytes move between it and the
    /// file at the file pointer. Managed file I/O, so it runs on Mono as well.
    /// </summary>
    public sealed class NativeMethods
    {
        private FileStream _file;
        private GCHandle _pinned;

        public void OpenForReadingAndWriting(string fileName)
        {
            _file = new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
        }

        public void PinBuffer(Array buffer)
        {
            _pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
        }

        public void UnpinBuffer()
        {
            if (_pinned.IsAllocated) _pinned.Free();
        }

        public void SetFilePointer(long position)
        {
            _file.Seek(position, SeekOrigin.Begin);
        }

        /// <summary>Writes numBytes from the pinned buffer, starting bufferOffset bytes into it.</summary>
        public void WriteBlocks(int numBytes, long bufferOffset)
        {
            WriteLargeBlocks(numBytes, bufferOffset);
        }

        public void WriteLargeBlocks(long numBytes, long bufferOffset = 0)
        {
            IntPtr p = _pinned.AddrOfPinnedObject();
            byte[] chunk = new byte[Math.Min(1 << 20, numBytes)];
            for (long done = 0; done < numBytes; )
            {
                int n = (int)Math.Min(chunk.Length, numBytes - done);
                Marshal.Copy(new IntPtr(p.ToInt64() + bufferOffset + done), chunk, 0, n);
                _file.Write(chunk, 0, n);
                done += n;
            }
        }

        /// <summary>Reads numBytes into the pinned buffer, starting bufferOffset bytes into it. Past
        /// the end of the file nothing more is read.</summary>
        public void ReadBlocks(int numBytes, long bufferOffset)
        {
            ReadLargeBlocks(numBytes, bufferOffset);
        }

        public void ReadLargeBlocks(long numBytes, long bufferOffset = 0)
        {
            IntPtr p = _pinned.AddrOfPinnedObject();
            byte[] chunk = new byte[Math.Min(1 << 20, numBytes)];
            for (long done = 0; done < numBytes; )
            {
                int n = _file.Read(chunk, 0, (int)Math.Min(chunk.Length, numBytes - done));
                if (n <= 0) break;
                Marshal.Copy(chunk, 0, new IntPtr(p.ToInt64() + bufferOffset + done), n);
                done += n;
            }
        }

        public void Close()
        {
            UnpinBuffer();
            if (_file != null) _file.Dispose();
            _file = null;
        }
    }
}
