/*
 * Writes values as a sequence of tagged fields over a pair of streams and reads them back one at a
 * time. Each field starts with an Int32 type tag, then the value: the tag is a System.TypeCode
 * number for primitives and strings, or a TypeEnum number for double lists, ulong lists and byte
 * arrays, which also write an Int32 element count before their elements. Initialize must run after
 * construction and before any WriteField or ReadNextField. Fields must be read back in the order
 * they were written, and Close releases both wrappers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// A class to read/write IStreamable's to/from binary streams.
    /// </summary>
    public class BinaryStreamer
    {
        /// <summary>
        /// Both stay null until Initialize runs, and each is created only if its stream was
        /// supplied, so a write-only streamer has no Reader.
        /// </summary>
        private BinaryReader Reader;
        private BinaryWriter Writer;
        private Stream inputStream;
        private Stream outputStream;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="readStream">the stream to read</param>
        /// <param name="writeStream">the stream to write</param>
        public BinaryStreamer(Stream readStream, Stream writeStream)
        {
            inputStream = readStream;
            outputStream = writeStream;
            Reader = null;
            Writer = null;
        }

        /// <summary>
        /// Creates the BinaryReader and/or BinaryWriter member variables.
        /// </summary>
        public void Initialize()
        {
            // At least one stream is needed; a single null stream is allowed and leaves that
            // direction unavailable.
            if (inputStream == null && outputStream == null)
            {
                throw new Exception("Both streams are null; Streamer cannot function");
            }

            try
            {
                if (inputStream != null)
                {
                    Reader = new BinaryReader(inputStream);
                }

                if (outputStream != null)
                {
                    Writer = new BinaryWriter(outputStream);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to initialize BinaryStreamer: " + ex.Message);
            }
        }

        /// <summary>
        /// Closes input and output streams
        /// </summary>
        public void Close()
        {
            // By default BinaryReader.Close and BinaryWriter.Close also close the stream they
            // wrap, and the writer is flushed first.
            if (Reader != null)
            {
                Reader.Close();
            }

            if (Writer != null)
            {
                Writer.Close();
            }
        }

        /// <summary>
        /// Write methods for use by WritableObject
        /// </summary>
        #region WritableObject Field Writes

        public void WriteField(string value)
        {
            // A null string is stored as empty, so it reads back as "" rather than null.
            if (value == null)
            {
                value = "";
            }

            // A string field is tag 18 (TypeCode.String) followed by BinaryWriter's
            // length-prefixed UTF-8 text.
            WriteCode(value);
            Writer.Write(value);
        }

        /// <summary>
        /// A double is tag 14 then 8 bytes, so WriteField(2.5) adds 12 bytes to the stream.
        /// </summary>
        public void WriteField(double value)
        {
            WriteCode(value);
            Writer.Write(value);
        }

        public void WriteField(Int64 value)
        {
            WriteCode(value);
            Writer.Write(value);
        }

        public void WriteField(bool value)
        {
            WriteCode(value);
            Writer.Write(value);
        }

        /// <summary>
        /// An int is tag 9 then 4 bytes.
        /// </summary>
        public void WriteField(int value)
        {
            WriteCode(value);
            Writer.Write(value);
        }

        public void WriteField(UInt32 value)
        {
            WriteCode(value);
            Writer.Write(value);
        }

        public void WriteField(UInt64 value)
        {
            WriteCode(value);
            Writer.Write(value);
        }

        public void WriteField(List<double> value)
        {
            // The list tags come from TypeEnum, which starts them one past the highest TypeCode
            // (String, 18), so this tag is 19 and cannot collide with a primitive tag.
            int inttype = TypeEnum.Instance.DoubleList;
            // An empty list writes only the tag and a zero count; for {1.0, 2.0} the field is 19,
            // 2, then two 8-byte doubles, 24 bytes in all.
            int count = value.Count;

            Writer.Write(inttype);
            Writer.Write(count);

            foreach (double d in value)
            {
                Writer.Write(d);
            }
        }

        public void WriteField(List<UInt64> value)
        {
            // This tag is 20, one past DoubleList.
            int inttype = TypeEnum.Instance.ULongList;
            int count = value.Count;

            Writer.Write(inttype);
            Writer.Write(count);

            foreach (UInt64 d in value)
            {
                Writer.Write(d);
            }
        }

        public void WriteField(byte[] bytes)
        {
            int inttype = TypeEnum.Instance.ByteArray;
            int length = bytes.Length;

            Writer.Write(inttype);
            Writer.Write(length);
            // Write(byte[]) emits the raw bytes with no prefix of its own, which is why the length
            // is written first for ReadNextField to use.
            Writer.Write(bytes);
        }

        private void WriteCode(object value)
        {
            // GetTypeCode gives a specific code for primitives and string and TypeCode.Object for
            // any other class.
            TypeCode code = Type.GetTypeCode(value.GetType());
            int codeEnum = 0;

            if (code == TypeCode.Object)
            {
                // If the TypeCode is Object, it should have a code representation
                codeEnum = EnumLookup(value);
            }
            // Write the type enumeration to the stream

            if (code == TypeCode.Object)
            {
                // LookUp returns 0 when no custom tag matches, so the value has no encoding.
                if (codeEnum == 0)
                {
                    throw new Exception("Unknown object type.");
                }

                Writer.Write(codeEnum);
            }
            else
            {
                // The enum's numeric value is the tag, for example 3 for Boolean.
                Writer.Write(Convert.ToInt32(code));
            }
        }
        #endregion

        /// <summary>
        /// Other members
        /// </summary>
        #region Other Members
        private int EnumLookup(object obj)
        {
            int num = TypeEnum.Instance.LookUp(obj);
            return num;
        }
        #endregion

        /// <summary>
        /// Read methods for use by WritableObject
        /// </summary>
        #region WritableObject Field Reads

        public object ReadNextField()
        {

            // Every field begins with this tag, so a read that starts anywhere but a field
            // boundary misreads everything after it.
            int type = Reader.ReadInt32();
            object o = null;

            switch (type)
            {
                case (int)TypeCode.Boolean:					// bool
                    o = Reader.ReadBoolean();
                    break;
                // Byte and Char tags are decoded as well, though no WriteField overload writes
                // them.
                case (int)TypeCode.Byte:					// byte
                    o = Reader.ReadByte();
                    break;
                case (int)TypeCode.Char:					// char
                    o = Reader.ReadChar();
                    break;
                case (int)TypeCode.Double:
                    // double
                    o = Reader.ReadDouble();
                    break;
                case (int)TypeCode.Int32:					// int
                    o = Reader.ReadInt32();
                    break;
                case (int)TypeCode.Int64:					// long
                    o = Reader.ReadInt64();
                    break;
                case (int)TypeCode.String:					// string
                    o = Reader.ReadString();
                    break;
                case (int)TypeCode.UInt32:					// uint
                    o = Reader.ReadUInt32();
                    break;
                case (int)TypeCode.UInt64:					// ulong
                    o = Reader.ReadUInt64();
                    break;
                // For a tag matching no case, o stays null and only the tag has been consumed; the
                // field's data is left unread.
                default:
                    {
                        // A list of possible object types - match the ints with the object types
                        if (type == TypeEnum.Instance.DoubleList)
                        {
                            // Read length
                            int length = Reader.ReadInt32();

                            List<double> doubleList = new List<double>();
                            // The count comes from the stream, so a count of zero yields an empty
                            // list.
                            for (int idx = 0; idx < length; idx++)
                            {
                                doubleList.Add(Reader.ReadDouble());
                            }
                            o = doubleList;
                        }
                        else if (type == TypeEnum.Instance.ULongList)
                        {
                            // Read object size
                            int length = Reader.ReadInt32();

                            List<UInt64> ulList = new List<UInt64>();
                            for (int idx = 0; idx < length; idx++)
                            {
                                ulList.Add(Reader.ReadUInt64());
                            }
                            o = ulList;
                        }
                        else if (type == TypeEnum.Instance.ByteArray)
                        {
                            // Read object size
                            int length = Reader.ReadInt32();

                            // ReadBytes returns a shorter array instead of throwing when the
                            // stream ends before length bytes.
                            var bytes = Reader.ReadBytes(length);
                            o = bytes;
                        }
                        break;
                    }
            }

            // The value is boxed, so callers cast to the written type, for example (long) for a
            // field written by the Int64 overload.
            return o;
        }
        #endregion
    }


}
