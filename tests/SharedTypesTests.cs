/*
 * Unit tests with xUnit for the shared data types. Several tests encode an ArgMap to bytes and
 * decode it again, the way a call carries it, and check that a data bundle, a trace annotation and
 * the list of export types come back intact. Others check that large double arrays spooled to disk
 * read back unchanged, that custom string metadata saved twice to an HDF5 group keeps the appended
 * values, and how timestamps, unit text and refused appends behave. The HDF5 test is the only one
 * that works in a temporary file, which it deletes in finally.
 */
using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using Xunit;

namespace Keysight.BenchVue.Tests
{
    public class SharedTypesTests
    {
        [Fact]
        public void BundleSurvivesTheArgMapRoundTripOfACall()
        {
            // The 890 ms part makes the round trip prove that sub-second precision survives.
            var time = new DateTime(2021, 3, 4, 5, 6, 7, 890);
            var bundle = new BVDataBundle();
            bundle.Add(BVDataItem.CreateDataItem(new[] { 1.5, -2.0, 3.25 }));
            // Volts with a scale of 1e-3 must come back displayed as "mV" (checked below).
            bundle.Add(Units.CreateInstance(UnitEnum.DCVolt, 1e-3));
            bundle.Add(Timestamp.CreateInstance(time));
            var request = new ArgMap();
            request.AddDataBundle(bundle);

            // The request is encoded to bytes and decoded again, so every item must survive
            // serialization and not just sit in memory.
            BVDataBundle back = LxiBinaryObjectCoder.ArgMapFromBytes(LxiBinaryObjectCoder.EncodeToBytes(request)).GetDataBundle();

            // IsType needs the exact BVDoubleArray type, not a subclass or another array type.
            var data = Assert.IsType<BVDoubleArray>(back.GetData());
            Assert.Equal(new[] { 1.5, -2.0, 3.25 }, (double[])data);
            Assert.Equal("mV", back.Get<Units>().GetAbbreviatedDisplayString());
            Assert.Equal(time, ((Timestamp.TimestampSingle)back.Get<Timestamp>()).GetDateTimeValue());
        }

        [Fact]
        public void ArraySpooledToDiskReadsBackTheSameValues()
        {
            // Values are i * 0.5, so values[1234] is 617.0.
            double[] values = Enumerable.Range(0, 50000).Select(i => i * 0.5).ToArray();
            var item = (BVDoubleArray)BVDataItem.CreateDataItem(values);

            // After spooling, a read by index and a copy of the whole array must both give the
            // original values.
            item.SpoolAllDataToDiskImmediately();

            Assert.True(item.AllDataHasBeenSpooledToDisk);
            Assert.Equal(values[1234], item.GetItemAsDouble(1234));
            Assert.Equal(values, (double[])item);
        }

        [Fact]
        public void SpooledArrayReadsTheRightValueAfterCopyingItAllOut()
        {
            // 1,100,000 values; index 1,050,000 holds 525000.0 and index 1,050,005 holds 525002.5.
            double[] values = Enumerable.Range(0, 1100000).Select(i => i * 0.5).ToArray();
            var item = (BVDoubleArray)BVDataItem.CreateDataItem(values);
            item.SpoolAllDataToDiskImmediately();
            Assert.Equal(values[1050000], item.GetItemAsDouble(1050000));

            // Copying the whole array out comes between two reads by index, so any position the
            // copy leaves behind must not spoil the later read.
            Assert.Equal(values, (double[])item);
            Assert.Equal(values[1050005], item.GetItemAsDouble(1050005));
        }

        [Fact]
        public void TraceAnnotationSurvivesTheArgMapRoundTrip()
        {
            var bundle = new BVDataBundle();
            bundle.Add(TraceAnnotation.CreateInstance(1, 2, "peak", 5, new DateTime(2021, 3, 4)));
            var request = new ArgMap();
            request.AddDataBundle(bundle);

            BVDataBundle back = LxiBinaryObjectCoder.ArgMapFromBytes(LxiBinaryObjectCoder.EncodeToBytes(request)).GetDataBundle();

            // Only the note text is checked after the round trip.
            Assert.Equal("peak", back.Get<TraceAnnotation>().ArrayValue[0].Note);
        }

        [Fact]
        public void CustomStringMetadataAppendedToItsFileKeepsTheNewValues()
        {
            string path = System.IO.Path.GetTempFileName();
            // ACC_TRUNC empties the file that GetTempFileName has already created.
            var file = HDF5DotNet.H5F.create(path, HDF5DotNet.H5F.CreateMode.ACC_TRUNC);
            var root = HDF5DotNet.H5G.open(file, "/");
            try
            {
                var meta = CustomStringMetadata.CreateCustomMetadata("operator", new[] { "a", "b" });
                meta.SaveToHDF5Group(root, true);
                meta.Append(CustomStringMetadata.CreateCustomMetadata("operator", new[] { "c" }));
                // After the second save with the appended value, the dataset must hold all three
                // strings, not only the new one.
                meta.SaveToHDF5Group(root, true);

                var dataset = HDF5DotNet.H5D.open(root, "___BV___CUSTOM_STRING_METADATA__operator");
                var back = new CustomStringMetadata(dataset);
                HDF5DotNet.H5D.close(dataset);
                Assert.Equal(new[] { "a", "b", "c" }, back.ArrayValue);
            }
            finally
            {
                // The group is closed before the file that contains it.
                HDF5DotNet.H5G.close(root);
                HDF5DotNet.H5F.close(file);
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void StringArrayKeepsItsValuesInItsDiskFile()
        {
            // The null entry and the longer non-ASCII string test how values of different lengths
            // and a missing value are stored; using disposes both items.
            using (var item = BVDataItem.CreateDataItem<string>(new[] { "a", null, "ü-longer text" }))
            using (var more = BVDataItem.CreateDataItem<string>(new[] { "x", "y" }))
            {
                item.Append(more);

                Assert.Equal(5, item.NumElements);
                Assert.Equal(new[] { "a", null, "ü-longer text", "x", "y" }, Enumerable.Range(0, 5).Select(i => item.GetItemAsString(i)));
            }
        }

        [Fact]
        public void TimestampConvertsToAndFromItsParts()
        {
            // AddTicks(1234) adds a part below one millisecond, so the exact match at the end
            // needs tick precision.
            var time = new DateTime(2021, 3, 4, 5, 6, 7, 890).AddTicks(1234);
            var ts = (Timestamp.TimestampSingle)Timestamp.CreateInstance(time);
            var secondLater = (Timestamp.TimestampSingle)Timestamp.CreateInstance(time.AddSeconds(1));

            // One second later gives seconds + 1 with the same nanoseconds, so the two parts are
            // independent and nanoseconds stay below one second.
            Assert.Equal(ts.seconds + 1, secondLater.seconds);
            Assert.Equal(ts.nanoseconds, secondLater.nanoseconds);
            Assert.InRange(ts.nanoseconds, 0, 999999999);
            Assert.Equal(time, ts.GetDateTimeValue());
        }

        [Fact]
        public void UnitNamedInTextConvertsToItsUnitAndScale()
        {
            // The text "msec" must turn into a unit whose short form is "ms".
            Assert.Equal("ms", Units.CreateInstance("msec").GetAbbreviatedDisplayString());
        }

        [Fact]
        public void SupportedExportTypesCarryTheirOwnNames()
        {
            var reply = new ArgMap();
            FileExportGUIData.AddAllExportTypesToArgMap(reply);

            var types = FileExportGUIData.GetAllExportTypesFromArgMap(LxiBinaryObjectCoder.ArgMapFromBytes(LxiBinaryObjectCoder.EncodeToBytes(reply)));

            Assert.Equal("Microsoft Word®", types.Single(t => t.ExportType == FileExportTypeEnum.Word).DisplayString);
            Assert.Equal("IVI", types.Single(t => t.ExportType == FileExportTypeEnum.IVI).DisplayString);
        }

        [Fact]
        public void AppendingAnotherTypeIsRefused()
        {
            var doubles = BVDataItem.CreateDataItem(new[] { 1.0, 2.0 });
            // A double array refuses an int array, with the specific error number checked below.
            var e = Assert.Throws<DataManagerException>(() => doubles.Append(BVDataItem.CreateDataItem(new[] { 1, 2 })));
            Assert.Equal(DataManagerException.ErrorNumberEnum.invalidAppendOperation, e.ErrorNumber);
        }

        [Fact]
        public void UnitIndexPastTheEndIsRefused()
        {
            var units = Units.CreateInstance(new[] { UnitEnum.DCVolt, UnitEnum.Seconds });
            UnitEnum u;
            double s;
            // With two units, index 2 lies past the end, so the valid indices are 0 and 1.
            Assert.Throws<IndexOutOfRangeException>(() => units.GetUnit(2, out u, out s));
        }
    }
}
