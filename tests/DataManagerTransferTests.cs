/*
 * Exercises long data transfers and concurrent access to the data manager, which the class fixture
 * hosts in-process for the whole class. The constructor gives each test its own temporary folder
 * and a fresh dataset "run1", and Dispose removes both. Most tests go through the client proxy.
 * The lock tests instead build a Data object directly and drive StartLongDataTransfer,
 * ContinueLongDataTransfer, FinishLongDataTransfer or AbortLongDataTransfer from separate tasks.
 * Timed waits make a deadlock fail an assertion instead of hanging the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Keysight.BenchVue.DataManager;
using Keysight.BenchVue.DataManagerClientInterface;
using Keysight.BenchVue.DataManagerShared;
using Xunit;
using DM = Keysight.BenchVue.DataManager.DataManager;
using Proxy = Keysight.BenchVue.DataManagerClientInterface.DataManagerClientProxy;

/// <summary>
/// Long transfers, their use by RectifyData, and appends and evaluations that run at once, through
/// the client proxy with the data manager hosted in-process.
/// </summary>
public class DataManagerTransferTests : IClassFixture<LocalDataManager>, IDisposable
{
    /// <summary>
    /// The GUID in "N" form is 32 hex digits with no dashes, so each test instance gets its own
    /// folder; xUnit constructs the class anew for every test.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "dmxfer" + Guid.NewGuid().ToString("N"));
    readonly DatasetHandle _ds;
    /// <summary>
    /// A shared ramp 0..199999, long enough that evaluating an expression over it is still under
    /// way while other calls run.
    /// </summary>
    static readonly double[] Big = Enumerable.Range(0, 200000).Select(i => (double)i).ToArray();

    public DataManagerTransferTests()
    {
        Directory.CreateDirectory(_dir);
        _ds = Proxy.CreateDataset(_dir, "run1");
    }

    public void Dispose()
    {
        Proxy.DeleteDataset(_ds);
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void RectifyDataCutsTheLongerArrayOfASavedVariable()
    {
        // x has 3 points and y has 5, so the saved variable's two arrays differ in length;
        // RectifyData is expected to repair that mismatch.
        Proxy.CreateVariable(_ds, "v", Proxy.CreateData(_ds, "x", TestData.Bundle(0, 1, 2)), Proxy.CreateData(_ds, "y", TestData.Bundle(5, 6, 7, 8, 9)));
        Proxy.SaveDataset(_ds);
        // After the save, the handle is deleted so that the later steps see only what was written
        // to the folder.
        Proxy.DeleteDataset(_ds);

        Assert.Equal(RectifyStatus.RectifiedSuccessfully, Proxy.RectifyData(_dir, "run1"));
        DatasetHandle again = Proxy.CreateDataset(_dir, "run1");
        Proxy.RestoreDataset(again);
        // y is cut to x's 3 points: [5,6,7,8,9] becomes [5,6,7], dropping the tail.
        Assert.Equal(new double[] { 5, 6, 7 }, TestData.Values(Proxy.GetData(Proxy.GetDataByName(again, "y"))));
    }

    [Fact]
    public void RepeatedLongGetsKeepTheirFinishedResults()
    {
        DataHandle d = Proxy.CreateData(_ds, "y", TestData.Bundle(7, 8));
        var gets = new List<LargeDataBufferGet>();
        // 3000 long gets on the same data over at most 8 threads keep many transfers overlapping;
        // each get waits up to 30 s for itself.
        Parallel.For(0, 3000, new ParallelOptions { MaxDegreeOfParallelism = 8 }, i =>
        {
            LargeDataBufferGet get = Proxy.GetLargeDataArray(d, true);
            Assert.True(get.WaitUntilFinished(TimeSpan.FromSeconds(30)));
            // List<T> is not thread-safe, so adds from the parallel body take a lock.
            lock (gets) gets.Add(get);
        });
        // An abort that wiped a finished get arrives after it finished, so all are checked at the end.
        Assert.All(gets, g => Assert.Equal(new double[] { 7, 8 }, TestData.Values(g.Data)));
        // Besides the data, each finished get must still report 100 percent.
        Assert.All(gets, g => Assert.Equal(100, g.PercentFinished));
        gets.ForEach(g => g.Dispose());
    }

    [Fact]
    public void AppendsToDataAnExpressionReadsDoNotDeadlockWithItsEvaluation()
    {
        // x and y both hold the 200000-point ramp, so "v*2" is evaluated over a long array.
        DataHandle y = Proxy.CreateData(_ds, "y", TestData.Bundle(Big));
        Proxy.CreateVariable(_ds, "v", Proxy.CreateData(_ds, "x", TestData.Bundle(Big)), y);
        VarHandle e = Proxy.CreateExpression(_ds, "e", "v*2");

        // 40 single-point appends to y run on a pool thread; the 20 s bound turns a deadlock into
        // a failure.
        Task appends = Task.Run(() => { for (int i = 0; i < 40; i++) Proxy.AppendData(y, TestData.Bundle(1)); });
        Assert.True(appends.Wait(TimeSpan.FromSeconds(20)), "appends deadlocked");
        // 200000 points plus 40 appended points gives 200040.
        Assert.Equal(200040, Proxy.GetVariableData(e, true).DependentData.GetData().NumElements);
    }

    [Fact]
    public void LongTransferFinishDoesNotDeadlockWithASnapshotTakenUnderTheSnapshotLock()
    {
        var d = new Data(0, null, "y");
        d.StartLongDataTransfer(0, true);
        d.ContinueLongDataTransfer(TestData.Bundle(1, 2));
        Task finish, snapshot;
        // This thread holds the snapshot lock while the finish runs, so the snapshot must complete
        // within 5 s while the lock is still held.
        lock (DM.SnapshotLock)
        {
            finish = Task.Run(() => d.FinishLongDataTransfer());
            // The 200 ms pause lets the finish get under way before the snapshot starts.
            Thread.Sleep(200);
            snapshot = Task.Run(() => d.GetSnapshot());
            Assert.True(snapshot.Wait(5000), "snapshot deadlocked with the finish");
        }
        Assert.True(finish.Wait(5000));
        // Both items sent by ContinueLongDataTransfer are kept after the finish.
        Assert.Equal(2, d.NumDataItems);
        d.Dispose();
    }

    [Fact]
    public void DisposeDuringALongTransferLetsTheTransferBeAborted()
    {
        var d = new Data(0, null, "y");
        d.StartLongDataTransfer(0, true);
        Task dispose = Task.Run(() => d.Dispose());
        // The pause lets the dispose start while the transfer is still open, before the abort is
        // tried.
        Thread.Sleep(200);
        Assert.True(Task.Run(() => d.AbortLongDataTransfer()).Wait(5000), "abort waited for the dispose");
        Assert.True(dispose.Wait(5000));
    }

    [Fact]
    public void ExpressionOverAnExpressionStillBeingEvaluatedIsEvaluated()
    {
        Proxy.CreateVariable(_ds, "v", Proxy.CreateData(_ds, "x", TestData.Bundle(0, 1)), Proxy.CreateData(_ds, "y", TestData.Bundle(1, 2)));
        // A long equation keeps the inner expression's own evaluation going while the outer one starts.
        Proxy.CreateExpression(_ds, "a", string.Join("+", Enumerable.Repeat("v", 300)));
        VarHandle b = Proxy.CreateExpression(_ds, "b", "a+1");
        // y is [1,2]; a sums v 300 times to give [300,600], and b adds 1 to give [301,601].
        Assert.Equal(new double[] { 301, 601 }, TestData.Values(Proxy.GetVariableData(b, true).DependentData));
    }
}
