using System;
using System.Linq;
using Keysight.BenchVue.DataManagerShared;
using DM = Keysight.BenchVue.DataManager.DataManager;
using Proxy = Keysight.BenchVue.DataManagerClientInterface.DataManagerClientProxy;

/// <summary>Data as the tests hand it to the data manager, and as they read it back.</summary>
static class TestData
{
    public static BVDataBundle Bundle(params double[] values)
    {
        var b = new BVDataBundle();
        b.Add((BVDoubleArray)values);
        return b;
    }

    public static double[] Values(BVDataBundle b)
    {
        BVDataItem d = b.GetData();
        return Enumerable.Range(0, (int)d.NumElements).Select(i => d.GetItemAsDouble(i)).ToArray();
    }
}

/// <summary>
/// One data manager hosted in-process with its client for each test class, as a program has one per process: Mono holds
/// a pool thread for each data manager's watch on this process's exit.
/// </summary>
public class LocalDataManager : IDisposable
{
    public readonly DM Local;

    public LocalDataManager() : this(new DM(true))
    {
    }

    protected LocalDataManager(DM local)
    {
        Local = local;
        Proxy.Init(local);
    }

    public void Dispose()
    {
        Proxy.Close();
    }
}

/// <summary>The global data manager, and a local one beside it.</summary>
public sealed class LocalBesideGlobalDataManager : LocalDataManager
{
    // Field initializers run before the base constructor, so the global data manager starts first.
    readonly DM _master = new DM(true);

    public LocalBesideGlobalDataManager() : base(new DM(false))
    {
    }
}
