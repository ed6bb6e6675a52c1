/*
 * Defines two keyed metadata items: BinaryBlog, which holds raw bytes through the generic byte
 * metadata base and can write them to a file, and ConfigurationMetadata, a string item. BinaryBlog
 * accepts a single byte, a byte array, or a byte-array wrapper that an explicit cast turns into
 * byte[]. ConfigurationMetadata accepts a string and clones through its copy constructor. Both can
 * also be rebuilt from an argument map or an HDF5 dataset.
 */
using System.Linq;
using HDF5DotNet;
using Keysight.CommunicationsFabric.Protocol;
using System.IO;

namespace Keysight.BenchVue.DataManagerShared
{
    [Keys("BVBinaryBlog")]
    public class BinaryBlog : GenericMetaData<byte>
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        public static BinaryBlog CreateInstance(byte u)
        {
            return new BinaryBlog(u);
        }

        public static BinaryBlog CreateInstance(byte[] u)
        {
            return new BinaryBlog(u);
        }

        /// <summary>
        /// create a BinaryBlog from a Options.Flatten'ed array of bytes
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static BinaryBlog CreateInstance(BVByteArray o)
        {
            // The explicit cast yields a plain byte[], after which this behaves like the byte[]
            // overload.
            return new BinaryBlog( (byte[]) o );
        }

        public void SaveBytesToFile(string byteDocumentPath)
        {
            // FileMode.Create makes a new file or truncates an existing one, so earlier content at
            // the path is lost; disposing the writer also closes the file stream.
            using (BinaryWriter fsw = new BinaryWriter(File.Open(byteDocumentPath, FileMode.Create)))
            {
                // Writes the current bytes as they are, with no length prefix or header, so the
                // file is exactly as long as the element count.
                fsw.Write(ArrayValue.ToArray() );
            }
        }

        private BinaryBlog(byte u):base(u)
        {
        }

        private BinaryBlog(byte[] u) : base(u)
        {
        }

        protected BinaryBlog(ArgMap p) : base(p)
        {
        }

        private BinaryBlog(BinaryBlog other, AllocLengthDataType n = default(AllocLengthDataType)) : base(other, n)
        {
        }

        internal BinaryBlog(H5DataSetId attr) : base(attr)
        {
        }

    }

    [Keys("BVConfigurationMetadata")]
    public class ConfigurationMetadata : StringMetaDataBase
    {
        // external creator
        [System.Reflection.Obfuscation(Exclude = true)]
        public static ConfigurationMetadata CreateInstance(/*BV Data Item*/ string u)
        {
            return new ConfigurationMetadata(u);
        }

        private ConfigurationMetadata(string u) : base(u)
        { }
        protected ConfigurationMetadata(ArgMap p) : base(p)
        { }
        private ConfigurationMetadata(ConfigurationMetadata other, AllocLengthDataType num = default(AllocLengthDataType)) : base(other, num)
        { }

        /// <summary>
        /// Create a new ConfigurationMetadata from an HDF5 Dataset who's label includes the corresponding ConfigurationMetadata.
        /// </summary>
        /// <param name="attr"></param>
        internal ConfigurationMetadata(H5DataSetId attr) : base(attr)
        { }

        /// <summary>
        /// Clone uses the copy constructor, passing num on, so the copy stays a
        /// ConfigurationMetadata.
        /// </summary>
        public override BVBundleItem Clone(AllocLengthDataType num = default(AllocLengthDataType))
        {
            return new ConfigurationMetadata(this, num);
        }
    }

}
