/*
 * Evaluates expressions against a dataset that the constructor rebuilds in its own temporary
 * folder for each test. It also checks that the parser refuses bad input and that a failed HDF5
 * save keeps its flags. Values rounds each element to 6 decimals so results such as PI/PI compare
 * exactly, and Calc runs a one-off CalculateExpression and returns its dependent values. Other
 * tests create named expressions that depend on one another and read them back with
 * GetVariableData.
 */
using System;
using System.IO;
using System.Linq;
using HDF5DotNet;
using Keysight.BenchVue.DataManager;
using Keysight.BenchVue.DataManagerShared;
using Xunit;
using Proxy = Keysight.BenchVue.DataManagerClientInterface.DataManagerClientProxy;

/// <summary>
/// Expressions over a dataset's variables, evaluated by the data manager through the client proxy:
/// a = [1,2,3,4], b = [2,4,6,8], both over x = [0,1,2,3].
/// </summary>
public class ExpressionTests : IClassFixture<LocalBesideGlobalDataManager>, IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "extest" + Guid.NewGuid().ToString("N"));
    readonly DatasetHandle _ds;

    public ExpressionTests()
    {
        Directory.CreateDirectory(_dir);
        _ds = Proxy.CreateDataset(_dir, "run");
        DataHandle x = Proxy.CreateData(_ds, "x", TestData.Bundle(0, 1, 2, 3));
        Proxy.CreateVariable(_ds, "a", x, Proxy.CreateData(_ds, "ya", TestData.Bundle(1, 2, 3, 4)));
        Proxy.CreateVariable(_ds, "b", x, Proxy.CreateData(_ds, "yb", TestData.Bundle(2, 4, 6, 8)));
    }

    public void Dispose()
    {
        Proxy.DeleteDataset(_ds);
        Directory.Delete(_dir, true);
    }

    static double[] Values(BVDataBundle b)
    {
        BVDataItem d = b.GetData();
        // Rounding to 6 places absorbs floating-point noise, such as from PI/PI or 15e-1.
        return Enumerable.Range(0, (int)d.NumElements).Select(i => Math.Round(d.GetItemAsDouble(i), 6)).ToArray();
    }

    double[] Calc(string expression)
    {
        return Values(Proxy.CalculateExpression(_ds, expression).DependentData);
    }

    /// <summary>
    /// In slices, a[1:2] yields indexes 1 and 2, that is [2,3], so both ends are included; in
    /// a[1:-1+3] the upper bound is computed as 2.
    /// </summary>
    [Theory]
    [InlineData("a+b", new double[] { 3, 6, 9, 12 })]
    [InlineData("b-a", new double[] { 1, 2, 3, 4 })]
    [InlineData("a*b", new double[] { 2, 8, 18, 32 })]
    [InlineData("b/a", new double[] { 2, 2, 2, 2 })]
    [InlineData("b-a+a", new double[] { 2, 4, 6, 8 })]
    [InlineData("b/a*a", new double[] { 2, 4, 6, 8 })]
    [InlineData("-a*2+(a+b)*15e-1", new double[] { 2.5, 5, 7.5, 10 })]
    [InlineData("a*2+PI/PI", new double[] { 3, 5, 7, 9 })]
    [InlineData("a[1:2]", new double[] { 2, 3 })]
    [InlineData("a[1:-1+3]", new double[] { 2, 3 })]
    public void OperatorsFollowArithmeticRules(string expression, double[] expected)
    {
        Assert.Equal(expected, Calc(expression));
    }

    /// <summary>
    /// averageOfNSweeps(a,2) on [1,2,3,4] gives [1,1.5,2.5,3.5]: the first value alone, then each
    /// value averaged with the one before it.
    /// </summary>
    [Theory]
    [InlineData("abs(a-b)", new double[] { 1, 2, 3, 4 })]
    [InlineData("sqrt(a*a*4)", new double[] { 2, 4, 6, 8 })]
    [InlineData("average(a)", new double[] { 2.5 })]
    [InlineData("max(b)", new double[] { 8 })]
    [InlineData("averageOfNSweeps(a,2)", new double[] { 1, 1.5, 2.5, 3.5 })]
    [InlineData("dataInIndexRange(b,1,2)", new double[] { 4, 6 })]
    [InlineData("histogram(a,3,0,6)", new double[] { 0, 1, 2, 1, 0 })]
    [InlineData("xPowerY(a*a,0.5)", new double[] { 1, 2, 3, 4 })]
    [InlineData("xPowerY(2,3)", new double[] { 8 })]
    [InlineData("getDataBeforeAndAfterAlarm(a-1,b,1,2)", new double[] { 4, 6, 8 })]
    public void FunctionsOfEachFamilyGiveTheirValues(string expression, double[] expected)
    {
        Assert.Equal(expected, Calc(expression));
    }

    [Fact]
    public void DataInRangeKeepsBothEndsOfDescendingSortedData()
    {
        DataHandle xd = Proxy.CreateData(_ds, "xd", TestData.Bundle(30, 25, 20, 15, 10, 5));
        Proxy.CreateVariable(_ds, "d", xd, Proxy.CreateData(_ds, "yd", TestData.Bundle(1, 2, 3, 4, 5, 6)));
        // xd descends from 30 to 5. The x values from 10 to 20 sit at indexes 2..4 (20, 15, 10),
        // so y gives [3,4,5], with both ends kept.
        Assert.Equal(new double[] { 3, 4, 5 }, Calc("dataInRange(d,10,20,1)"));
    }

    [Fact]
    public void ExpressionVariableFollowsItsEquation()
    {
        // The chain gives g = (a*2+1)*2 = [6,10,14,18].
        VarHandle e = Proxy.CreateExpression(_ds, "e", "a*2"), f = Proxy.CreateExpression(_ds, "f", "e+1"), g = Proxy.CreateExpression(_ds, "g", "f*2");
        Assert.Equal(new double[] { 6, 10, 14, 18 }, Values(Proxy.GetVariableData(g, false).DependentData));
        Proxy.ChangeExpression(e, "b-a+PI-PI");
        Assert.Equal(new double[] { 1, 2, 3, 4 }, Values(Proxy.GetVariableData(e, false).DependentData));
        // Once e is b-a = [1,2,3,4], g follows through f: (1+1)*2 = 4, up to (4+1)*2 = 10.
        Assert.Equal(new double[] { 4, 6, 8, 10 }, Values(Proxy.GetVariableData(g, false).DependentData));
    }

    [Fact]
    public void EvaluatedExpressionIsListedAndCopiedIntoANamespace()
    {
        // Reading e once evaluates it before it is listed and copied.
        Proxy.GetVariableData(Proxy.CreateExpression(_ds, "e", "a*2"), false);
        Assert.Equal("a*2", Proxy.GetAllExpressionInfo(_ds).Single(i => i.Name == "e").Equation);
        // The namespace "copy" is created in dst before CopyDatasetToNamespace targets it by name.
        DatasetHandle dst = Proxy.CreateDataset(_dir, "dst"), ns = Proxy.CreateDatasetNamespace(dst, "copy");
        var op = Proxy.CopyDatasetToNamespace(_ds, dst, "copy");
        Assert.True(op.WaitUntilFinished(TimeSpan.FromSeconds(30)));
        // If the copy aborted, its ErrorMessage becomes the assertion text.
        Assert.False(op.Aborted, op.ErrorMessage);
        Assert.Equal(new double[] { 2, 4, 6, 8 }, Values(Proxy.GetVariableData(Proxy.GetVariableByName(ns, "e"), false).DependentData));
        // Dispose removes only _ds, so dst is deleted here.
        Proxy.DeleteDataset(dst);
    }

    [Fact]
    public void ExpressionThatDoesNotParseLeavesAppendsWorking()
    {
        VarHandle e = Proxy.CreateExpression(_ds, "e", "a*2");
        Proxy.GetVariableData(e, false);
        // "(a+b" lacks its closing parenthesis; creating it must not stop later appends from
        // reaching e.
        Proxy.CreateExpression(_ds, "bad", "(a+b");
        Proxy.AppendData(Proxy.GetDataByName(_ds, "ya"), TestData.Bundle(5));
        // ya grows to [1,2,3,4,5], so e becomes [2,4,6,8,10].
        Assert.Equal(new double[] { 2, 4, 6, 8, 10 }, Values(Proxy.GetVariableData(e, false).DependentData));
    }

    [Fact]
    public void OneOfTwoExpressionsThatDoNotParseIsDeleted()
    {
        VarHandle bad = Proxy.CreateExpression(_ds, "bad", "(a+b");
        Proxy.CreateExpression(_ds, "bad2", "a*+b");
        Proxy.DeleteVariable(bad);
        // Deleting one unparsable expression leaves the other one listed.
        Assert.Equal(new[] { "bad2" }, Proxy.GetExpressionList(_ds));
    }

    [Fact]
    public void ExpressionWhoseSaveFailsStillHasUnsavedData()
    {
        string path = Path.Combine(_dir, "readonly.h5");
        // Creates an empty HDF5 file and reopens it read-only, so the save into it must throw.
        H5F.close(H5F.create(path, H5F.CreateMode.ACC_TRUNC));
        H5FileId file = H5F.open(path, H5F.OpenMode.ACC_RDONLY);
        var e = new Expression("e", "a*2", 0, null, false) { HasNewUnsavedData = true };
        try
        {
            Assert.ThrowsAny<Exception>(() => e.SaveToHDF5(file));
        }
        finally
        {
            H5F.close(file);
        }
        // After the failed save, the data is still marked unsaved and never saved once.
        Assert.True(e.HasNewUnsavedData);
        Assert.False(e.HasBeenSavedOnce);
    }

    [Theory]
    [InlineData("nosuch(a)")]
    [InlineData("a+c")]
    [InlineData("(a+b")]
    [InlineData("a[1")]
    [InlineData("a*+b")]
    [InlineData("'a")]
    [InlineData("sin(a,b)")]
    public void ParserRefusesBadExpressions(string expression)
    {
        Assert.ThrowsAny<DataManagerException>(() => Proxy.CalculateExpression(_ds, expression));
    }
}
