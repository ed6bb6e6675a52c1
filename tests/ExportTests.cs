/*
 * Checks exports of a small dataset, mostly through the client proxy and sometimes through
 * IviFileExport directly, by reading the written files back. The constructor builds the dataset in
 * a fresh temporary folder, with variables a and b sharing one x. Document puts both into one
 * VariableLayout, and Export starts an in-built-layout export and waits up to 60 s for it. Holds
 * and Doubles look for ASCII text or raw double bytes inside the file. Dispose deletes the dataset
 * and the folder after each test.
 */
using System;
using System.IO;
using System.Linq;
using Keysight.BenchVue.DataManager;
using Keysight.BenchVue.DataManagerClientInterface;
using Keysight.BenchVue.DataManagerShared;
using Xunit;
using Proxy = Keysight.BenchVue.DataManagerClientInterface.DataManagerClientProxy;

/// <summary>
/// A dataset of two variables, a = [1.5,2.5,3.5] and b = [10,20,30] over x = [0,1,2], exported
/// through the client proxy to each file type.
/// </summary>
public class ExportTests : IClassFixture<LocalBesideGlobalDataManager>, IDisposable
{
    /// <summary>
    /// The folder is per instance, so tests in this class never share files.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "exptest" + Guid.NewGuid().ToString("N"));
    readonly DatasetHandle _ds;
    readonly VarHandle _a, _b;

    public ExportTests()
    {
        Directory.CreateDirectory(_dir);
        _ds = Proxy.CreateDataset(_dir, "run");
        // x is one data object shared by both variables, so every layout names the same
        // independent column "x".
        DataHandle x = Proxy.CreateData(_ds, "x", TestData.Bundle(0, 1, 2));
        _a = Proxy.CreateVariable(_ds, "a", x, Proxy.CreateData(_ds, "ya", TestData.Bundle(1.5, 2.5, 3.5)));
        _b = Proxy.CreateVariable(_ds, "b", x, Proxy.CreateData(_ds, "yb", TestData.Bundle(10, 20, 30)));
    }

    public void Dispose()
    {
        Proxy.DeleteDataset(_ds);
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Builds a document for the given type and path, with a and b laid out against x and each
    /// given its own column name.
    /// </summary>
    BVDocument Document(FileExportTypeEnum type, string file)
    {
        var doc = new BVDocument("", Path.Combine(_dir, file), type, true);
        var layout = new VariableLayout();
        layout.AddVariable(_a, "x", new[] { "a" });
        layout.AddVariable(_b, "x", new[] { "b" });
        doc.Add(layout);
        return doc;
    }

    DataExportOperation Export(BVDocument doc)
    {
        DataExportOperation op = Proxy.ExportUsingInBuiltLayout(_ds, false, doc);
        // A false result from WaitUntilFinished fails the test instead of letting it hang.
        Assert.True(op.WaitUntilFinished(TimeSpan.FromSeconds(60)));
        return op;
    }

    /// <summary>
    /// Naive substring search: it tries every start i at which part still fits. For example, a
    /// 3-byte part in a 5-byte file tries i = 0, 1 and 2. An empty part matches at i = 0. Skip and
    /// Take make this O(n·m), which these small files allow.
    /// </summary>
    static bool Holds(byte[] file, byte[] part)
    {
        for (int i = 0; i + part.Length <= file.Length; i++)
            if (part.SequenceEqual(file.Skip(i).Take(part.Length)))
                return true;
        return false;
    }

    /// <summary>
    /// Concatenates the BitConverter bytes of each value, 8 per double in the machine's byte order.
    /// So 1.5, 2.5, 3.5 gives 24 bytes to look for in binary formats.
    /// </summary>
    static byte[] Doubles(params double[] values)
    {
        return values.SelectMany(BitConverter.GetBytes).ToArray();
    }

    [Theory]
    [InlineData(FileExportTypeEnum.CSV, "out.CSV", "a,1.5,2.5,3.5\r\nb,10,20,30")]
    [InlineData(FileExportTypeEnum.Excel, "out.xls", "a\t1.5\t2.5\t3.5\r\nb\t10\t20\t30")]
    [InlineData(FileExportTypeEnum.Matlab, "out.MAT", "MATLAB 5.0 MAT-file")]
    [InlineData(FileExportTypeEnum.IVI, "out.ivif", "HDF")]
    public void EachFileTypeHoldsTheValues(FileExportTypeEnum type, string file, string text)
    {
        // The dataset holds the layout (its ExportLayout metadata); the export names only type and file.
        Proxy.AddMetadata(_ds, ExportLayout.CreateInstance(type, Document(type, "ignored")));
        // Only a base path is passed; the expected file name carries the extension each type adds,
        // for example out.CSV or out.MAT.
        DataExportOperation op = Proxy.ExportUsingInBuiltLayout(_ds, type, Path.Combine(_dir, "out"), false);
        Assert.True(op.WaitUntilFinished(TimeSpan.FromSeconds(60)));
        Assert.Null(op.ErrorMessage);
        byte[] bytes = File.ReadAllBytes(Path.Combine(_dir, file));
        // For CSV and Excel the text is the whole value rows. For MAT and IVI it is a header
        // signature, so the values are checked as raw doubles below.
        Assert.True(Holds(bytes, System.Text.Encoding.ASCII.GetBytes(text)));
        if (type == FileExportTypeEnum.Matlab || type == FileExportTypeEnum.IVI)
            Assert.True(Holds(bytes, Doubles(1.5, 2.5, 3.5)) && Holds(bytes, Doubles(10, 20, 30)));
    }

    [Fact]
    public void WordHoldsTheMetadataAndText()
    {
        Proxy.AddMetadata(_ds, Description.CreateInstance("first run"));
        var doc = new BVDocument("", Path.Combine(_dir, "out"), FileExportTypeEnum.Word, true);
        var md = new MetadataLayout("Run");
        md.AddMetadata<Description>(_ds, "Description");
        doc.Add(md);
        doc.Add(new TextLayout("Note", "two variables"));
        DataExportOperation op = Export(doc);
        Assert.Null(op.ErrorMessage);
        // Exact file text: the group label, the metadata key and its value, then the text
        // element's label and text separated by a tab.
        Assert.Equal("\t\r\nRun\r\nDescription\r\nfirst run\r\nNote\ttwo variables\r\n", File.ReadAllText(Path.Combine(_dir, "out.docx")));
    }

    [Fact]
    public void WordSkipsAnElementMaskedForItInsideAGroup()
    {
        var doc = new BVDocument("", Path.Combine(_dir, "grpw"), FileExportTypeEnum.Word, true);
        var group = new GroupLayout("");
        var hidden = new TextLayout("", "hidden");
        // Masking for Word removes this element from Word output only.
        hidden.MaskTheExportTarget(FileExportTypeEnum.Word);
        group.Add(hidden);
        group.Add(new TextLayout("", "shown"));
        // A subgroup with nothing unmasked below it takes no cell either.
        var allHidden = new GroupLayout("");
        var hiddenToo = new TextLayout("", "hidden");
        hiddenToo.MaskTheExportTarget(FileExportTypeEnum.Word);
        allHidden.Add(hiddenToo);
        group.Add(allHidden);
        doc.Add(group);
        Assert.Null(Export(doc).ErrorMessage);
        string text = File.ReadAllText(Path.Combine(_dir, "grpw.docx"));
        Assert.Contains("shown", text);
        Assert.DoesNotContain("hidden", text);
    }

    [Fact]
    public void VariablesExportedToAnIviFileHoldTheirValues()
    {
        // Variables are passed directly, with no layout; the IVI filter writes vars.ivif from the
        // base path.
        Proxy.ExportVariablesToFile(new[] { _a, _b }, FileExportTypeEnum.IVI, Path.Combine(_dir, "vars"));
        byte[] bytes = File.ReadAllBytes(Path.Combine(_dir, "vars.ivif"));
        Assert.True(Holds(bytes, Doubles(1.5, 2.5, 3.5)) && Holds(bytes, Doubles(10, 20, 30)));
    }

    [Fact]
    public void NestedMultidimensionalDataIsExportedToAnIviFile()
    {
        // leaf wraps a plain array as multidimensional data with no axis; inner nests two such
        // leaves without an axis.
        Func<double[], BVMultidimensionalDataReadOnly> leaf = v => new BVMultidimensionalDataReadOnly(TestData.Bundle(v), null, null, "y", null);
        var inner = new BVMultidimensionalDataReadOnly(new[] { leaf(new[] { 2.5, 3.5 }), leaf(new[] { 4.5, 5.5 }) }, null, null, "y", null);
        // With a sweep axis, the elements' own axes go to a cell group: the leaf's is 0..2 (start 0, step 1, 3 points).
        var outer = new BVMultidimensionalDataReadOnly(new[] { leaf(new[] { 1.5, 7.5, 9.5 }), inner }, TestData.Bundle(0, 1), null, "y", "s");
        // The filter is used directly, without the proxy, and Close is called before the file is
        // read back.
        var filter = new Keysight.BenchVue.DataManager.FileExport.IviFileExport(Path.Combine(_dir, "nested"), true);
        filter.Export("t", outer);
        filter.Close();
        byte[] bytes = File.ReadAllBytes(Path.Combine(_dir, "nested.ivif"));
        Assert.True(Holds(bytes, Doubles(2.5, 3.5)) && Holds(bytes, Doubles(4.5, 5.5)));
        // The axis triple is searched for as three 8-byte longs.
        Assert.True(Holds(bytes, new long[] { 0, 1, 3 }.SelectMany(BitConverter.GetBytes).ToArray()));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TwoSweptVariablesAreExportedToOneIviFile(bool secondOverItsOwnX)
    {
        // With its own x, the second sweep's elements differ in independent data, so each sweep gets a cell group.
        VarHandle second = secondOverItsOwnX ? Proxy.CreateVariable(_ds, "c", Proxy.CreateData(_ds, "xc", TestData.Bundle(5, 6, 7)), Proxy.CreateData(_ds, "yc", TestData.Bundle(4, 5, 6))) : _b;
        var doc = new BVDocument("", Path.Combine(_dir, "sweeps"), FileExportTypeEnum.IVI, true);
        foreach (string name in new[] { "ab", "ba" })
        {
            var layout = new VariableLayout();
            // Each pass creates a swept variable over s = [0,1] whose dependent data is the array
            // [a, second]. Both "ab" and "ba" go into one IVI document.
            layout.AddVariable(Proxy.CreateVariable(_ds, name, Proxy.CreateData(_ds, "s" + name, TestData.Bundle(0, 1)), new BVVarArray(new[] { _a, second })), "x", new[] { "a", "b" });
            doc.Add(layout);
        }
        Assert.Null(Export(doc).ErrorMessage);
    }

    [Fact]
    public void NestedSweepsWithTheirXAreExportedToAnIviFile()
    {
        // Each leaf is [v,v] over x = [0,1]. inner sweeps two leaves over s, and the outer data
        // sweeps two inners over t, so all three levels carry an axis.
        Func<double, BVMultidimensionalDataReadOnly> leaf = v => new BVMultidimensionalDataReadOnly(TestData.Bundle(v, v), TestData.Bundle(0, 1), null, "y", "x");
        Func<BVMultidimensionalDataReadOnly> inner = () => new BVMultidimensionalDataReadOnly(new[] { leaf(1.5), leaf(2.5) }, TestData.Bundle(0, 1), null, "y", "s");
        var filter = new Keysight.BenchVue.DataManager.FileExport.IviFileExport(Path.Combine(_dir, "nestedx"), true);
        filter.Export("t", new BVMultidimensionalDataReadOnly(new[] { inner(), inner() }, TestData.Bundle(0, 1), null, "y", "t"));
        filter.Close();
        // [2.5, 2.5] is the second leaf's data.
        Assert.True(Holds(File.ReadAllBytes(Path.Combine(_dir, "nestedx.ivif")), Doubles(2.5, 2.5)));
    }

    [Fact]
    public void SweptDataWithUnitsAndTimesIsExportedToAnIviFile()
    {
        // Each leaf carries a unit and a timestamp besides its value, and swept data with these
        // extras must still export.
        Func<double, BVMultidimensionalDataReadOnly> leaf = v =>
        {
            BVDataBundle b = TestData.Bundle(v);
            b.Add(Units.CreateInstance(UnitEnum.DCVolt, 1));
            b.Add(Timestamp.CreateInstance(new DateTime(2021, 3, 4)));
            return new BVMultidimensionalDataReadOnly(b, null, null, "y", null);
        };
        var filter = new Keysight.BenchVue.DataManager.FileExport.IviFileExport(Path.Combine(_dir, "units"), true);
        filter.Export("t", new BVMultidimensionalDataReadOnly(new[] { leaf(1.5), leaf(2.5) }, null, null, "y", null));
        filter.Close();
        Assert.True(Holds(File.ReadAllBytes(Path.Combine(_dir, "units.ivif")), Doubles(2.5)));
    }

    [Fact]
    public void ExportRequestWritesTheFile()
    {
        // Proxy.Export hands back no operation here. SpinUntil polls for up to 20 s until the file
        // exists and holds b's row.
        Proxy.Export(Document(FileExportTypeEnum.CSV, "req"));
        string f = Path.Combine(_dir, "req.CSV");
        Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(f) && File.ReadAllText(f).Contains("b,10,20,30"), 20000));
    }

    [Fact]
    public void ExportAbortedThroughTheClientSavesNothing()
    {
        // Abort works between the started callback and completion; a long variable keeps the export that long.
        BVDocument doc = Document(FileExportTypeEnum.Excel, "out");
        // c plots xc against itself over 100000 points.
        DataHandle x = Proxy.CreateData(_ds, "xc", TestData.Bundle(Enumerable.Range(0, 100000).Select(i => (double)i).ToArray()));
        var layout = new VariableLayout();
        layout.AddVariable(Proxy.CreateVariable(_ds, "c", x, x), "xc", new[] { "c" });
        doc.Add(layout);
        DataExportOperation op = Proxy.ExportUsingInBuiltLayout(_ds, false, doc);
        // The abort is sent only once IsExportStarted turns true, within 20 s.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => op.IsExportStarted, 20000));
        // Abort runs on its own thread, so an abort that blocks shows up as a failed 30 s Join.
        var abort = new System.Threading.Thread(op.Abort);
        abort.Start();
        Assert.True(abort.Join(30000));
        Assert.True(op.Aborted && !op.IsComplete);
        // The operation is aborted, not complete, and leaves no out.xls behind.
        Assert.False(File.Exists(Path.Combine(_dir, "out.xls")));
    }

    [Fact]
    public void ExportToAMissingFolderOrOfAnUnknownTypeGivesTheError()
    {
        // A missing subfolder makes the export finish with an error message instead of throwing.
        Assert.NotNull(Export(Document(FileExportTypeEnum.CSV, Path.Combine("nofolder", "out"))).ErrorMessage);
        // Unlike the folder case, this call throws synchronously, carrying an error number.
        var e = Assert.Throws<DataManagerException>(() => Proxy.ExportVariablesToFile(new[] { _a }, (FileExportTypeEnum)3, Path.Combine(_dir, "vars")));
        Assert.Equal(DataManagerException.ErrorNumberEnum.INSUFFICIENT_EXPORT_INFO, e.ErrorNumber);
    }

    [Fact]
    public void AFinishedOrFailedExportReleasesItsService()
    {
        DataExportOperation done = Export(Document(FileExportTypeEnum.CSV, "out"));
        DataExportOperation failed = Export(Document(FileExportTypeEnum.CSV, Path.Combine("nofolder", "out")));
        Assert.True(done.IsComplete && failed.ErrorMessage != null);
        foreach (DataExportOperation op in new[] { done, failed })
            Assert.Null(Keysight.CommunicationsFabric.Protocol.CommunicationDirectory.GetInstance().FindServiceByName(op.ServiceName, "service"));
    }

    [Fact]
    public void AbortBeforeTheStartedCallbackReturns()
    {
        // The operation is built directly instead of through the proxy; Abort from a pool task
        // must return within 10 s.
        var op = new DataExportOperation(_ds, FileExportTypeEnum.CSV, Path.Combine(_dir, "out"), false);
        Assert.True(System.Threading.Tasks.Task.Run(() => op.Abort()).Wait(10000));
    }

    [Fact]
    public void EveryFilterRefusesAKeptFileWithTheCause()
    {
        // All five run at once, so the aborted status following each refusal has time to arrive.
        string[] ext = { ".CSV", ".MAT", ".xls", ".docx", ".ivif" };
        FileExportTypeEnum[] types = { FileExportTypeEnum.CSV, FileExportTypeEnum.Matlab, FileExportTypeEnum.Excel, FileExportTypeEnum.Word, FileExportTypeEnum.IVI };
        // Each kept.* file is written with "old" before its export starts, and all five exports
        // are started before any is awaited.
        DataExportOperation[] ops = types.Select((t, i) =>
        {
            File.WriteAllText(Path.Combine(_dir, "kept" + ext[i]), "old");
            // Unlike the other documents, this one passes false as its last argument, and each
            // export is expected to leave the existing file untouched.
            var doc = new BVDocument("", Path.Combine(_dir, "kept"), t, false);
            doc.Add(new TextLayout("Note", "text"));
            return Proxy.ExportUsingInBuiltLayout(_ds, false, doc);
        }).ToArray();
        for (int i = 0; i < ops.Length; i++)
        {
            Assert.True(ops[i].WaitUntilFinished(TimeSpan.FromSeconds(60)));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_dir, "kept" + ext[i])));
            // The message names the cause of the refusal.
            Assert.Contains("already exist", ops[i].ErrorMessage);
        }
    }

    [Theory]
    [InlineData(FileExportTypeEnum.CSV, LayoutOrientationEnum.horizontal, "Info,,x,a|k,,0,1.5|v,,1,2.5|,,2,3.5|")]
    [InlineData(FileExportTypeEnum.Excel, LayoutOrientationEnum.horizontal, "Info\t\tx\ta|k\t\t0\t1.5|v\t\t1\t2.5|\t\t2\t3.5|")]
    [InlineData(FileExportTypeEnum.CSV, LayoutOrientationEnum.vertical, "Info,|k,|v,|x,a|0,1.5|1,2.5|2,3.5|")]
    [InlineData(FileExportTypeEnum.Excel, LayoutOrientationEnum.vertical, "Info\t|k\t|v\t|x\ta|0\t1.5|1\t2.5|2\t3.5|")]
    public void GroupedElementsKeepTheirColumns(FileExportTypeEnum type, LayoutOrientationEnum orientation, string rows)
    {
        // The document orientation places the table and the variable block relative to each other,
        // while the variable layout stays vertical. Horizontally, the first row is "Info,,x,a":
        // the table's two columns, then x and a. Vertically, the table's three rows come first and
        // the x,a columns start below them.
        var doc = new BVDocument("", Path.Combine(_dir, "grp"), type, true) { Orientation = orientation };
        var table = new KeyValueTableLayout("Info");
        table.AddTableEntry(new KeyValueTableLayoutEntity("k", "v"));
        doc.Add(table);
        var layout = new VariableLayout { Orientation = LayoutOrientationEnum.vertical };
        layout.AddVariable(_a, "x", new[] { "a" });
        doc.Add(layout);
        Assert.Null(Export(doc).ErrorMessage);
        // "|" in the expected rows stands for CRLF. The single grp.* file is read, whatever
        // extension the type gives it.
        Assert.Equal(rows.Replace("|", "\r\n"), File.ReadAllText(Directory.GetFiles(_dir, "grp.*").Single()));
    }

    [Theory]
    [InlineData(FileExportTypeEnum.CSV, "x,0,1,2,Info,|a,1.5,2.5,3.5,k,|b,10,20,30,v,|")]
    [InlineData(FileExportTypeEnum.Excel, "x\t0\t1\t2\tInfo\t|a\t1.5\t2.5\t3.5\tk\t|b\t10\t20\t30\tv\t|")]
    public void EachSweepOfAHorizontalVariableKeepsItsRow(FileExportTypeEnum type, string rows)
    {
        var doc = new BVDocument("", Path.Combine(_dir, "sw"), type, true) { Orientation = LayoutOrientationEnum.horizontal };
        var layout = new VariableLayout { Orientation = LayoutOrientationEnum.horizontal };
        // ab sweeps a and b over xs = [0,1,2]. Horizontally each sweep keeps its own row after x's
        // row, and the Info table follows to the right, one cell per row, for example
        // "a,1.5,2.5,3.5,k,".
        layout.AddVariable(Proxy.CreateVariable(_ds, "ab", Proxy.CreateData(_ds, "xs", TestData.Bundle(0, 1, 2)), new BVVarArray(new[] { _a, _b })), "x", new[] { "a", "b" });
        doc.Add(layout);
        var table = new KeyValueTableLayout("Info");
        table.AddTableEntry(new KeyValueTableLayoutEntity("k", "v"));
        doc.Add(table);
        Assert.Null(Export(doc).ErrorMessage);
        Assert.Equal(rows.Replace("|", "\r\n"), File.ReadAllText(Directory.GetFiles(_dir, "sw.*").Single()));
    }

    [Fact]
    public void ATableWithoutALabelIsExportedToCsv()
    {
        var doc = new BVDocument("", Path.Combine(_dir, "tab"), FileExportTypeEnum.CSV, true);
        var table = new TableLayout("");
        // An unlabeled table with one row [1,2]; the file must start with the first value, not a
        // label cell.
        table.AddTableEntry(new TableLayoutEntity(new object[] { 1, 2 }));
        doc.Add(table);
        Assert.Null(Export(doc).ErrorMessage);
        Assert.StartsWith("1,", File.ReadAllText(Path.Combine(_dir, "tab.CSV")));
    }
}
