// Stands in for the VISA COM library (Ivi.Visa.Interop): a resource manager and formatted I/O for
// the members the program calls. There is no VISA runtime here: only raw socket resources
// ("TCPIP[n]::host::port::SOCKET") open, as plain TCP text/binary I/O; other resources are not found.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Ivi.Visa.Interop
{
    public enum AccessMode { NO_LOCK = 0, EXCLUSIVE_LOCK = 1, SHARED_LOCK = 2 }

    public enum BufferMask { IO_IN_BUF = 16, IO_OUT_BUF = 32 }

    public enum IEEEASCIIType { ASCIIType_R4 = 5, ASCIIType_BSTR = 8 }

    public enum IEEEBinaryType { BinaryType_UI1 = 1 }

    public interface IVisaSession
    {
        int Timeout { get; set; }
        string HardwareInterfaceName { get; }
        void LockRsrc(AccessMode type = AccessMode.EXCLUSIVE_LOCK, int lockTimeout = 2000, string requestedKey = "");
        void UnlockRsrc();
        void Close();
    }

    public interface IMessage : IVisaSession
    {
        /// <summary>Kept as set; a socket has one protocol.</summary>
        object IOProtocol { get; set; }
        bool TerminationCharacterEnabled { get; set; }
        byte[] Read(int count);
        void Write(ref byte[] buffer, int count);
        short ReadSTB();
    }

    public interface IResourceManager
    {
        IVisaSession Open(string ResourceName, AccessMode mode = AccessMode.NO_LOCK, int openTimeout = 2000, string OptionString = "");
    }

    public class ResourceManager : IResourceManager
    {
        /// <summary>VISA's "resource not found" as the COM error code the program checks for.</summary>
        public const int VI_ERROR_RSRC_NFOUND = unchecked((int)0x80040011);

        public IVisaSession Open(string ResourceName, AccessMode mode = AccessMode.NO_LOCK, int openTimeout = 2000, string OptionString = "")
        {
            string[] parts = ResourceName.Split(new[] { "::" }, StringSplitOptions.None);
            int port;
            if (parts.Length == 4 && parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase)
                && parts[3].Equals("SOCKET", StringComparison.OrdinalIgnoreCase) && int.TryParse(parts[2], out port))
            {
                return new SocketSession(parts[1], port);
            }
            throw new COMException("Resource not found: " + ResourceName, VI_ERROR_RSRC_NFOUND);
        }
    }

    internal class SocketSession : IMessage
    {
        /// <summary>VISA's "timeout expired" as the COM error code the program checks for.</summary>
        public const int VI_ERROR_TMO = unchecked((int)0x80040015);
        private TcpClient _client;
        private NetworkStream _stream;

        /// <summary>Connects on the calling thread; openTimeout is VISA's wait for a lock, and none is taken.</summary>
        public SocketSession(string host, int port)
        {
            _client = new TcpClient(host, port);
            _stream = _client.GetStream();
            Timeout = 2000;
        }

        public int Timeout { get { return _stream.ReadTimeout; } set { _stream.ReadTimeout = value; } }
        public string HardwareInterfaceName { get { return "TCPIP"; } }
        public object IOProtocol { get; set; }
        public bool TerminationCharacterEnabled { get; set; }

        /// <summary>Reads up to count bytes; with the termination character enabled, stops after '\n'.</summary>
        public byte[] Read(int count)
        {
            var bytes = new List<byte>();
            try
            {
                while (bytes.Count < count)
                {
                    int b = _stream.ReadByte();
                    if (b < 0)
                        break;
                    bytes.Add((byte)b);
                    if (TerminationCharacterEnabled && b == '\n')
                        break;
                }
            }
            catch (IOException e)
            {
                throw new COMException("Read timed out: " + e.Message, VI_ERROR_TMO);
            }
            return bytes.ToArray();
        }

        public void Write(ref byte[] buffer, int count)
        {
            _stream.Write(buffer, 0, count);
        }

        /// <summary>A socket has no service request line: the status byte is asked for with *STB?.</summary>
        public short ReadSTB()
        {
            byte[] query = Encoding.ASCII.GetBytes("*STB?\n");
            Write(ref query, query.Length);
            bool term = TerminationCharacterEnabled;
            TerminationCharacterEnabled = true;
            string reply = Encoding.ASCII.GetString(Read(int.MaxValue));
            TerminationCharacterEnabled = term;
            return short.Parse(reply.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>Locks are not kept: the program opens without one and never takes one, so it is granted at once.</summary>
        public void LockRsrc(AccessMode type = AccessMode.EXCLUSIVE_LOCK, int lockTimeout = 2000, string requestedKey = "") { }

        public void UnlockRsrc() { }

        public void Close()
        {
            _client.Close();
        }
    }

    /// <summary>Formatted I/O on a message session: strings, lists and IEEE 488.2 definite-length blocks.</summary>
    public class FormattedIO488
    {
        private readonly Dictionary<BufferMask, int> _bufferSizes = new Dictionary<BufferMask, int>();

        public IMessage IO { get; set; }

        public void SetBufferSize(BufferMask mask, int size)
        {
            _bufferSizes[mask] = size;
        }

        /// <summary>Sends the text; flushAndEND ends the message with the newline a socket uses as END.</summary>
        public void WriteString(string data, bool flushAndEND = true)
        {
            Send(Encoding.ASCII.GetBytes(flushAndEND && !data.EndsWith("\n") ? data + "\n" : data));
        }

        public string ReadString()
        {
            var text = new StringBuilder();
            byte[] chunk;
            do
            {
                chunk = IO.Read(ChunkSize);
                text.Append(Encoding.ASCII.GetString(chunk));
            } while (chunk.Length == ChunkSize && chunk[chunk.Length - 1] != '\n');
            return text.ToString();
        }

        public object ReadList(IEEEASCIIType type, string listSeparator = ",;")
        {
            string[] items = ReadString().TrimEnd('\r', '\n').Split(listSeparator.ToCharArray());
            if (type == IEEEASCIIType.ASCIIType_R4)
                return items.Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return items;
        }

        /// <summary>Reads "#&lt;n&gt;&lt;n digits of length&gt;&lt;bytes&gt;"; flush drops the rest of the message.</summary>
        public object ReadIEEEBlock(IEEEBinaryType type, bool seekToBlock = false, bool flushToEND = true)
        {
            byte[] b = ReadExactly(1);
            while (seekToBlock && b[0] != '#')
                b = ReadExactly(1);
            if (b[0] != '#')
                throw new COMException("No IEEE block in the reply", ResourceManager.VI_ERROR_RSRC_NFOUND);
            int digits = ReadExactly(1)[0] - '0';
            int length = digits == 0 ? 0 : int.Parse(Encoding.ASCII.GetString(ReadExactly(digits)), CultureInfo.InvariantCulture);
            byte[] data = ReadExactly(length);
            if (flushToEND)
                ReadString();
            return data;
        }

        public void WriteIEEEBlock(string command, object data, bool flushAndEND = true)
        {
            byte[] bytes = (byte[])data;
            string len = bytes.Length.ToString(CultureInfo.InvariantCulture);
            var message = new List<byte>(Encoding.ASCII.GetBytes(command + "#" + len.Length + len));
            message.AddRange(bytes);
            if (flushAndEND)
                message.Add((byte)'\n');
            Send(message.ToArray());
        }

        private int ChunkSize
        {
            get { int size; return _bufferSizes.TryGetValue(BufferMask.IO_IN_BUF, out size) && size > 0 ? size : 4096; }
        }

        private void Send(byte[] bytes)
        {
            IO.Write(ref bytes, bytes.Length);
        }

        private byte[] ReadExactly(int count)
        {
            bool term = IO.TerminationCharacterEnabled;
            IO.TerminationCharacterEnabled = false;
            try
            {
                var bytes = new List<byte>();
                while (bytes.Count < count)
                {
                    byte[] chunk = IO.Read(count - bytes.Count);
                    if (chunk.Length == 0)
                        throw new COMException("Connection closed inside an IEEE block", SocketSession.VI_ERROR_TMO);
                    bytes.AddRange(chunk);
                }
                return bytes.ToArray();
            }
            finally
            {
                IO.TerminationCharacterEnabled = term;
            }
        }
    }
}
