using Keysight.BenchVue.DataManagerShared;

/// <summary>Data as the tests hand it to the data manager.</summary>
static class TestData
{
    public static BVDataBundle Bundle(params double[] values)
    {
        var b = new BVDataBundle();
        b.Add((BVDoubleArray)values);
        return b;
    }
}
