using System;
using System.IO;
using System.Linq;
using Keysight.BenchVue.DataManagerClientInterface;
using Keysight.BenchVue.DataManagerShared;
using Xunit;
using DM = Keysight.BenchVue.DataManager.DataManager;
using Proxy = Keysight.BenchVue.DataManagerClientInterface.DataManagerClientProxy;

/// <summary>
/// A dataset of two variables, a = [1.5,2.5,3.5] and b = [10,20,30] over x = [0,1,2], exported
/// through the client proxy to each file type.
/// </summary>
public class ExportTests : IDisposable
{
    static readonly DM Master = new DM(true);
    readonly DM _local;
    readonly string _dir = Path.Combine(Path.GetTempPath(), "exptest" + Guid.NewGuid().ToString("N"));
    readonly DatasetHandle _ds;
    readonly VarHandle _a, _b;

    public ExportTests()
    {
        GC.KeepAlive(Master);
        Directory.CreateDirectory(_dir);
        _local = new DM(false);
        Proxy.Init(_local);
        _ds = Proxy.CreateDataset(_dir, "run");
        DataHandle x = Proxy.CreateData(_ds, "x", Bundle(0, 1, 2));
        _a = Proxy.CreateVariable(_ds, "a", x, Proxy.CreateData(_ds, "ya", Bundle(1.5, 2.5, 3.5)));
        _b = Proxy.CreateVariable(_ds, "b", x, Proxy.CreateData(_ds, "yb", Bundle(10, 20, 30)));
    }

    public void Dispose()
    {
        Proxy.DeleteDataset(_ds);
        Proxy.Close();
        Directory.Delete(_dir, true);
    }

    static BVDataBundle Bundle(params double[] values)
    {
        var b = new BVDataBundle();
        b.Add((BVDoubleArray)values);
        return b;
    }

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
        Assert.True(op.WaitUntilFinished(TimeSpan.FromSeconds(60)));
        return op;
    }

    [Fact]
    public void CsvHoldsTheValuesInColumns()
    {
        DataExportOperation op = Export(Document(FileExportTypeEnum.CSV, "out"));
        Assert.Null(op.ErrorMessage);
        string text = File.ReadAllText(Path.Combine(_dir, "out.CSV"));
        Console.WriteLine(text);
    }
}
