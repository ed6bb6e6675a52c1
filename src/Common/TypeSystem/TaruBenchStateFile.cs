/*
 * Plain data shapes for a saved bench state: a version number, one InstrumentStateWrapper per
 * instrument and an automation sequence definition. Each wrapper keeps its binary state file in a
 * spoolable array rather than a plain byte[] field.
 */
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Linq;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class TaruBenchStateFile
    {
        public int Version = 1;
        public InstrumentStateWrapper[] Files;
        public AutomationStateWrapper Sequence;
    }

    public class InstrumentStateWrapper
    {
        public string InstrumentSerialNumber;
        public string InstrumentModelNumber;
        public string InstrumentFWVersion;
        public string ApplicationVersion;
        public string PWStateFile;
        public bool IsSimulated;
        public string InstrumentAddress;
        private ISpoolableDataArray<byte> _binaryData;

        public byte[] StateFile
        {
            // Null when nothing has been stored.
            get => _binaryData?.ToCustomArray;
            set
            {
                // A non-null value is appended into a new array sized to its length; null disposes
                // the current array and clears the field.
                if( value != null )
                {
                    _binaryData = SpoolableArrayFactory<byte>.CreateWithCapacity( value.Length );
                    _binaryData.Append( value );
                }
                else
                {
                    _binaryData?.Dispose();
                    _binaryData = null;
                }
            }
        }
    }

    public class AutomationStateWrapper
    {
        public string SequenceDefinition;
    }
}
