using System.Linq;
using Keysight.BenchVue.DataManagerShared;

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
