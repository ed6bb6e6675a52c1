using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;

namespace Keysight.BenchVue.DataManagerShared
{
    /// <summary>
    /// Class to hold a Variant object that will be appended to a BVVariantArray
    /// It is serializable to allow for write out to IVIDS and BinaryFile
    /// Default constructor allows for serialization.
    /// </summary>
    [Serializable]
    public class BVVariant : IConvertible
    {
        #region Constants
        /// <summary>
        /// The Key used to put this objet within an ArgMap that will be serialized
        /// using Newtonsoft.JSON serialization.  This information is used for
        /// writing out BVVariant objects in a project.
        /// </summary>
        private const string BVVariantArgKey = "BVVariantArgKey";
        #endregion

        #region Member Variables
        /// <summary>
        /// The variant type of this object - used to know how to deserialize the correct datatype
        /// inside this object
        /// </summary>
        private BVVariantType _type;

        /// <summary>
        /// The value or object stored in this one member variant
        /// </summary>
        private object _value;

        #endregion

        #region Public Constructors
        /// <summary>
        /// Construct a variant that contains a boolean.
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(bool value)
        {
            _type = BVVariantType.Boolean;
            _value = value;
        }

        /// <summary>
        /// Construct a variant that contains a double
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(double value)
        {
            _type = BVVariantType.Double;
            _value = value;
        }

        /// <summary>
        /// Construct a variant that contains an integer
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(int value)
        {
            _type = BVVariantType.Integer;
            _value = value;
        }

        /// <summary>
        /// Construct a variant that contains a long
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(long value)
        {
            _type = BVVariantType.Long;
            _value = value;
        }

        /// <summary>
        /// constructor to be used when we have a complex number to save
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(Complex value)
        {
            _type = BVVariantType.Complex;
            _value = value;
        }

        /// <summary>
        /// constructor to be used when we have a string to save
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(string value)
        {
            _type = BVVariantType.String;
            _value = value;
        }

        /// <summary>
        /// Construct a variant containing an image class
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(BVImage value)
        {
            _type = BVVariantType.Image;
            _value = value;
        }

        /// <summary>
        /// Construct a variant containing a byte array
        /// </summary>
        /// <param name="value"></param>
        public BVVariant(BVByteArray value)
        {
            _type = BVVariantType.ByteArray;
            _value = value;
        }

        /// <summary>
        /// Construct a BVVariant from an ArgMap (used when reading from disk map files
        /// </summary>
        /// <param name="argmap"></param>
        public BVVariant(ArgMap argmap)
        {
            // The content type is read from the map first and picks which value field is read. A
            // type the switch does not list leaves _value null.
            LoadFromArgMap(argmap);
        }
        
        /// <summary>
        /// Construct a BVVariant from a variant type and a generic object type.
        /// </summary>
        public BVVariant(BVVariantType type, object value)
        {
            // Nothing checks that value matches type. A mismatch only shows up later, when
            // ToArgMap, ToBinaryFormat or a To* method casts _value and throws.
            this._type = type;
            this._value = value;
        }
        #endregion

        #region Public static method

        /// <summary>
        /// Static method to make copy in case if it is image object with image data.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public static BVVariant Copy(BVVariant other)
        {
            // Only the wrapper is new: the same type tag and the same _value reference are passed
            // on, so an image, byte array or nested variant ends up shared between the original
            // and the copy.
            return new BVVariant(other.ContentType, other.ContentValue);
        }
        #endregion

        #region Compare
        /// <summary>
        /// Override the  Equals method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            BVVariant compValue = obj as BVVariant;
            if (compValue == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            return (this._type == compValue._type && object.Equals(this._value, compValue._value));
        }

        /// <summary>
        /// override the GetHashCode method.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// the comparison operator ==
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns>boolean</returns>
        public static bool operator ==(BVVariant obj1, BVVariant obj2)
        {
            //check if is null.
            if (((object)obj1 == null && (object)obj2 != null) || ((object)obj1 != null && (object)obj2 == null))
            {
                // Exactly one side is null. The casts to object make these null tests compare
                // references, so they never call this operator again.
                return false;
            }

            if (((object)obj1 == null && (object)obj2 == null))
            {
                return true;
            }

            // Both operands are non-null here, so calling Equals on obj1 is always possible.
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// The not equal to operator overriden
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        public static bool operator !=(BVVariant obj1, BVVariant obj2)
        {
            return !(obj1 == obj2);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Can query the contents of the class to determine what is inside the class
        /// via the ContentType and ContentValue Property
        /// </summary>
        public BVVariantType ContentType
        {
            get { return _type; }
        }

        /// <summary>
        /// Returns the content of the value object
        /// </summary>
        public object ContentValue
        {
            get { return _value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <returns></returns>
        public TypeCode GetTypeCode()
        {
            // Reporting Object means Convert does not treat a variant as a primitive. Each To*
            // method below decides for itself.
            return TypeCode.Object;
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public bool ToBoolean(IFormatProvider provider)
        {
            if (_type == BVVariantType.Boolean)
            {
                // Each To* method accepts only the stored kind it checks for. Any other content
                // throws NotImplementedException instead of being converted.
                return (bool)_value;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public byte ToByte(IFormatProvider provider)
        {
            if (_type == BVVariantType.Byte)
            {
                return (byte)_value;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public char ToChar(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public decimal ToDecimal(IFormatProvider provider)
        {
            // Only support the double type
            if (_type == BVVariantType.Double)
            {
                // Convert.ToDecimal throws OverflowException for NaN, infinities and doubles
                // outside the decimal range.
                return Convert.ToDecimal((double)_value);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public double ToDouble(IFormatProvider provider)
        {
            if (_type == BVVariantType.Double)
            {
                return Convert.ToDouble(_value);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public Int16 ToInt16(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public int ToInt32(IFormatProvider provider)
        {
            if (_type == 0)
            {
                return Convert.ToInt32(_value);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public Int64 ToInt64(IFormatProvider provider)
        {
            if (_type == BVVariantType.Long)
            {
                return Convert.ToInt64(_value);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public sbyte ToSByte(IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public float ToSingle(IFormatProvider provider)
        {
            if (_type == BVVariantType.Double)
            {
                // Narrowing to float rounds to the nearest float. Doubles beyond the float range
                // become infinity.
                return Convert.ToSingle(_value);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public string ToString(IFormatProvider provider)
        {
            // The provider is ignored. The result is the hex dump of ToBinaryFormat. For example,
            // a Double is 2 type bytes plus 8 value bytes, which gives 10 hex pairs joined by 9
            // hyphens, 29 characters in all.
            return ConvertToStringRepresentation(this);
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public UInt16 ToUInt16(IFormatProvider provider)
        {
            if (_type == 0)
            {
                return Convert.ToUInt16(_value);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public UInt32 ToUInt32(IFormatProvider provider)
        {
            if (_type == 0)
            {
                return Convert.ToUInt32(_value);
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Implement IConvertible interface
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public UInt64 ToUInt64(IFormatProvider provider)
        {
            if (_type == BVVariantType.Long)
            {
                return Convert.ToUInt64(_value);
            }

            throw new NotImplementedException();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Converts the variant to string using the binary format representation.
        /// </summary>
        /// <param name="obj"></param>
        public static string ConvertToStringRepresentation(BVVariant obj)
        {
            if (obj == null)
            {
                return null;
            }
            
            // ToBinaryFormat always writes the two type bytes, so the empty-string branch below is
            // not reached for a non-null variant.
            byte[] strtoByteFormat = obj.ToBinaryFormat();
            string stringRepresentation = "";
            if (strtoByteFormat != null && strtoByteFormat.Length > 0)
            {
                // BitConverter.ToString writes uppercase hex pairs separated by hyphens. For
                // example, bytes 0x0A and 0xFF become "0A-FF".
                stringRepresentation = BitConverter.ToString(strtoByteFormat);
            }

            return stringRepresentation;
        }

        /// <summary>
        /// Converts the string represented string to object.
        /// </summary>
        /// <param name="strVale"></param>
        public static BVVariant ReteriveObjectFromStringRepresentation(string strVale)
        {
            //convert hyphen delimited string to byte.

            var values = strVale.Split(new char[] { '-' });
            // This is the inverse of ConvertToStringRepresentation: "0A-FF" gives two bytes, 0x0A
            // and 0xFF. A null string throws in Split. An empty piece, such as one produced by an
            // empty string, cannot be parsed as hex and throws.
            byte[] byteRepresentation = new byte[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                byteRepresentation[i] = Convert.ToByte(values[i], 16);
            }

            // The result is null when fewer than two bytes were decoded or when the type code is
            // not one FromBinaryFormat handles.
            BVVariant strToObj = BVVariant.FromBinaryFormat(byteRepresentation);
            return strToObj;
        }

        /// <summary>
        /// converts the bvvariant an argmap representation.
        /// </summary>
        /// <returns></returns>
        public ArgMap ToArgMap()
        {
            ArgMap result = new ArgMap();
            // The enum is stored as an int, and LoadFromArgMap casts it back through int. Both
            // sides must keep using the same underlying number.
            result["ContentType"] = (int)_type;
            switch (_type)
            {
                case BVVariantType.Boolean:
                    result["ContentValue"] = (bool)_value;
                    break;
                case BVVariantType.Integer:
                    result["ContentValue"] = (int)_value;
                    break;
                case BVVariantType.Long:
                    result["ContentValue"] = (long)_value;
                    break;
                case BVVariantType.Double:
                    result["ContentValue"] = (double)_value;
                    break;
                case BVVariantType.String:
                case BVVariantType.NamespaceReference:
                case BVVariantType.DatasetReference:
                    result["ContentValue"] = (string)_value;
                    break;
                case BVVariantType.Complex:
                    // A Complex is split across two keys: the real part goes under ContentValue
                    // and the imaginary part under ContentValueImg. LoadFromArgMap reads both
                    // keys.
                    result["ContentValue"] = ((Complex)_value).Real;
                    result["ContentValueImg"] = ((Complex)_value).Imaginary;
                    break;
                case BVVariantType.Image:
                    // Images, byte arrays and nested variants are stored as nested maps, so each
                    // one round-trips through its own ArgMap form.
                    result["ContentValue"] = ((BVImage)_value).ToArgMap();
                    break;
                case BVVariantType.Byte:
                    result["ContentValue"] = (byte)_value;
                    break;
                case BVVariantType.ByteArray:
                    result["ContentValue"] = ((BVByteArray)_value).ToArgMap();
                    break;
                case BVVariantType.BVVariant:
                    result["ContentValue"] = ((BVVariant)_value).ToArgMap();
                    break;
            }

            return result;
        }

        /// <summary>
        /// converts the argmap back to BVVariant.
        /// </summary>
        /// <param name="param"></param>
        private void LoadFromArgMap(ArgMap param)
        {
            _type = (BVVariantType)(int)param["ContentType"];
            // Types missing from this switch keep _value at null. That null reaches later casts in
            // ToArgMap and ToBinaryFormat.
            switch (_type)
            {
                case BVVariantType.Boolean:
                    _value = param.GetBool("ContentValue");
                    break;
                case BVVariantType.Integer:
                    _value = param.GetInt("ContentValue");
                    break;
                case BVVariantType.Long:
                    _value = param.GetLong("ContentValue");
                    break;
                case BVVariantType.Double:
                    _value = (double)param["ContentValue"];
                    break;
                case BVVariantType.String:
                case BVVariantType.NamespaceReference:
                case BVVariantType.DatasetReference:
                    _value = param.GetString("ContentValue");
                    break;
                case BVVariantType.Complex:
                    double real = (double)param["ContentValue"];
                    double imaginary = (double)param["ContentValueImg"];
                    _value = new Complex(real, imaginary);
                    break;
                case BVVariantType.Image:
                    ArgMap imageMap = (ArgMap)param["ContentValue"];
                    _value = new BVImage(imageMap);
                    break;
                case BVVariantType.Byte:
                    _value = (byte)param["ContentValue"];
                    break;
                case BVVariantType.ByteArray:
                    ArgMap byteArrayMap = (ArgMap)param["ContentValue"];
                    _value = new BVByteArray(byteArrayMap);
                    break;
                case BVVariantType.BVVariant:
                    ArgMap bvVariantMap = (ArgMap)param["ContentValue"];
                    // A nested variant is rebuilt recursively through the ArgMap constructor.
                    _value = new BVVariant(bvVariantMap);
                    break;
            }
        }

        /// <summary>
        /// converts the given DataManagerBundle into an byte representation.
        /// </summary>
        /// <returns></returns>
        public byte[] ToBinaryFormat()
        {
            List<byte> byteList = new List<byte>();
            // The layout is a two-byte type code followed by the content bytes. BitConverter uses
            // machine byte order, so little-endian on x86, and FromBinaryFormat reads the code
            // back the same way. Enum values that do not fit in an Int16 are truncated here.
            byte[] typeBytes = BitConverter.GetBytes((Int16)_type);
            byteList.AddRange(typeBytes);
            byte[] contentBytes = new byte[] { };

            switch (_type)
            {
                case BVVariantType.Boolean:
                    // Content sizes are fixed: a bool is 1 byte, an int 4, a long 8 and a double
                    // 8. FromBinaryFormat reads exactly these widths from offset 2.
                    contentBytes = BitConverter.GetBytes(Convert.ToBoolean(_value));
                    break;
                case BVVariantType.Integer:
                    contentBytes = BitConverter.GetBytes(Convert.ToInt32(_value));
                    break;

                case BVVariantType.Long:
                    contentBytes = BitConverter.GetBytes(Convert.ToInt64(_value));
                    break;

                case BVVariantType.Double:
                    contentBytes = BitConverter.GetBytes((double)Convert.ToDouble(_value));
                    break;
                case BVVariantType.Byte:
                    contentBytes = new byte[1];
                    contentBytes[0] = (byte)_value;
                    break;
                case BVVariantType.Complex:
                    {
                        Complex c = (Complex)_value;
                        List<byte> bytes = new List<byte>();
                        // Real part first, then imaginary part, 16 bytes in all. FromBinaryFormat
                        // reads the imaginary part at offset 2 + 8 = 10.
                        bytes.AddRange(BitConverter.GetBytes(c.Real)); // 8 bytes
                        bytes.AddRange(BitConverter.GetBytes(c.Imaginary)); // 8 bytes

                        contentBytes = bytes.ToArray();
                        break;

                    }
                case BVVariantType.ByteArray:
                    // No length is written. The reader treats every byte after the type code as
                    // the array, so this content must stay the last thing in the buffer.
                    contentBytes = (byte[])(BVByteArray)_value;
                    break;

                case BVVariantType.String:
                case BVVariantType.NamespaceReference: // exactly the same for namespace and dataset reference, but we need the different enum types for compatibility with the Dll
                case BVVariantType.DatasetReference:
                    {
                        String v = (String)_value;
                        // Strings are written as UTF-8 with no length or terminator, for the same
                        // reason the reader takes all remaining bytes. An empty string contributes
                        // no content bytes.
                        contentBytes = Encoding.UTF8.GetBytes(v);
                        break;
                    }
                case BVVariantType.Image:
                    {
                        contentBytes = ((BVImage)_value).ToBinaryFormat();
                        break;
                    }
                case BVVariantType.BVVariant:
                    {
                        contentBytes = ((BVVariant)_value).ToBinaryFormat();
                        break;
                    }
            }

            // Empty content leaves only the two type bytes. This happens for an empty string, an
            // empty array, or a type the switch does not list.
            if (contentBytes.Length > 0)
            {
                byteList.AddRange(contentBytes);
            }

            return byteList.ToArray();
        }

        /// <summary>
        /// converts the given array into a data manager bundle.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static BVVariant FromBinaryFormat(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            if (bytes.Length < 2)
            {
                return null;
            }

            // This is the same two-byte, machine-order code that ToBinaryFormat writes. Content
            // always starts at offset 2.
            BVVariantType type = (BVVariantType)BitConverter.ToInt16(bytes, 0);
            int start = 2;

            BVVariant obj = null;
            switch (type)
            {
                case BVVariantType.Boolean:
                    // Fixed-width reads throw if fewer bytes follow the type code than the value
                    // needs. For example, an Integer needs at least 2 + 4 = 6 bytes.
                    obj = new BVVariant(BitConverter.ToBoolean(bytes, start));
                    break;

                case BVVariantType.Integer:
                    obj = new BVVariant(BitConverter.ToInt32(bytes, start));
                    break;

                case BVVariantType.Long:
                    obj = new BVVariant(BitConverter.ToInt64(bytes, start));
                    break;

                case BVVariantType.Double:
                    obj = new BVVariant(BitConverter.ToDouble(bytes, start));
                    break;

                case BVVariantType.Byte:
                    obj = new BVVariant(BVVariantType.Byte, bytes[start]);
                    break;

                case BVVariantType.Complex:
                    double real = BitConverter.ToDouble(bytes, start);
                    double imaginary = BitConverter.ToDouble(bytes, start + sizeof(double));
                    obj = new BVVariant(new Complex(real, imaginary));
                    break;

                case BVVariantType.ByteArray:
                    List<byte> byteReps = new List<byte>();
                    // Everything after the type code is taken. A buffer of exactly two bytes gives
                    // an empty array.
                    for (int i = start; i < bytes.Length; i++)
                    {
                        byteReps.Add(bytes[i]);
                    }

                    obj = new BVVariant(new BVByteArray(byteReps.ToArray()));
                    break;

                case BVVariantType.String:
                case BVVariantType.NamespaceReference: // The namespace reference and dataset reference are handled exactly like the string
                case BVVariantType.DatasetReference:   // but we need the special value for down stream processing
                    {
                        List<byte> bytearray = new List<byte>();
                        for (int i = start; i < bytes.Length; i++)
                        {
                            bytearray.Add(bytes[i]);
                        }

                        // The two reference kinds are rebuilt through the type-and-value
                        // constructor. The string constructor would tag them as String.
                        if (type == BVVariantType.DatasetReference)
                        {
                            obj = new BVVariant(BVVariantType.DatasetReference, Encoding.UTF8.GetString(bytearray.ToArray()));

                        }
                        else if (type == BVVariantType.NamespaceReference)
                        {

                            obj = new BVVariant(BVVariantType.NamespaceReference, Encoding.UTF8.GetString(bytearray.ToArray()));
                        }
                        else
                        {
                            obj = new BVVariant(Encoding.UTF8.GetString(bytearray.ToArray()));
                        }
                    }
                    break;
                case BVVariantType.Image:
                    {
                        List<byte> readBytes = new List<byte>();
                        for (int i = start; i < bytes.Length; i++)
                        {
                            readBytes.Add(bytes[i]);
                        }
                        // If the image bytes cannot be parsed, obj stays null, and the whole call
                        // returns null.
                        BVImage bvImage = BVImage.FromBinaryFormat(readBytes.ToArray());
                        if (bvImage != null)
                        {
                            obj = new BVVariant(bvImage);
                        }
                    }
                    break;
                case BVVariantType.BVVariant:
                    {
                        List<byte> readBytes = new List<byte>();
                        for (int i = start; i < bytes.Length; i++)
                        {
                            readBytes.Add(bytes[i]);
                        }
                        // The nested variant carries its own two-byte type code, which starts
                        // right after the outer one. Each level of nesting adds 2 bytes.
                        BVVariant bvVariant = FromBinaryFormat(readBytes.ToArray());
                        if (bvVariant != null)
                        {
                            obj = new BVVariant(BVVariantType.BVVariant, bvVariant);
                        }
                    }

                    break;

            }

            // The result is null for an unknown type code, or when a nested image or variant fails
            // to parse.
            return obj;
        }
        #endregion
    }
}
