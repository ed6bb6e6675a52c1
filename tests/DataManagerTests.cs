/*
 * Tests of a data manager hosted in the test process and called as a client calls it, through the
 * static DataManagerClientProxy. The data manager instance comes from a LocalDataManager class
 * fixture, which xUnit shares across all tests of this class. xUnit builds a new test class object
 * for each test, so each test gets its own temporary directory, and datasets named "run1" in
 * different tests do not meet. MakeVariable builds the usual x, y and v contents, and Restore
 * reloads a saved "run1" from disk. A few tests skip the proxy: they use Data and HDF5 files
 * directly, or call ServiceHandler with a hand-built ArgMap to see error replies. Bundle and
 * Values come from TestData.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HDF5DotNet;
using Keysight.BenchVue.DataManager;
using Keysight.BenchVue.DataManagerClientInterface;
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using Xunit;
using static TestData;
using DM = Keysight.BenchVue.DataManager.DataManager;
using Proxy = Keysight.BenchVue.DataManagerClientInterface.DataManagerClientProxy;

/// <summary>
/// The data manager hosted in-process through Init(IDataManager) and called as a client calls it,
/// through DataManagerClientProxy.
/// </summary>
public class DataManagerTests : IClassFixture<LocalDataManager>, IDisposable
{
    readonly DM _local;
    /// <summary>
    /// A new GUID per test object keeps the directory unique, and Dispose removes it with
    /// everything saved in it.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "dmtest" + Guid.NewGuid().ToString("N"));

    public DataManagerTests(LocalDataManager dataManager)
    {
        Directory.CreateDirectory(_dir);
        _local = dataManager.Local;
    }

    public void Dispose()
    {
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Builds data "x" holding the indices 0 to n-1 and data "y" holding the given values, then
    /// variable "v" over them; for example, (5, 6, 7) gives x = (0, 1, 2). The names are fixed, so
    /// a dataset can take this helper only once, and later steps find "x" and "y" by these names.
    /// </summary>
    VarHandle MakeVariable(DatasetHandle ds, params double[] y)
    {
        DataHandle x = Proxy.CreateData(ds, "x", TestData.Bundle(Enumerable.Range(0, y.Length).Select(i => (double)i).ToArray()));
        return Proxy.CreateVariable(ds, "v", x, Proxy.CreateData(ds, "y", TestData.Bundle(y)));
    }

    [Fact]
    public void SecondInitWithoutCloseIsRefused()
    {
        // The proxy is already set up on the fixture's instance; the test expects a further Init
        // with no Close in between to throw.
        Assert.Throws<DataManagerException>(() => Proxy.Init(_local));
    }

    [Fact]
    public void DatasetIsCreatedFoundDescribedAndDeleted()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        Proxy.AddMetadata(ds, Description.CreateInstance("first run"));

        Assert.True(Proxy.DatasetAlreadyExists(_dir, "run1"));
        Assert.Contains(Proxy.GetDatasetInfo(), i => i.handle == ds);
        Assert.Equal("first run", Proxy.GetMetadata<Description>(ds).Value);
        Proxy.DeleteDataset(ds);
        Assert.False(Proxy.DatasetAlreadyExists(_dir, "run1"));
    }

    [Fact]
    public void DuplicateNameBadCharactersAndUnknownHandleAreRefused()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        // A second dataset with the same name in the same directory is refused, as is a name
        // containing "/", and so is any call that uses a deleted dataset's handle.
        Assert.Throws<DataManagerException>(() => Proxy.CreateDataset(_dir, "run1"));
        Assert.Throws<DataManagerException>(() => Proxy.CreateDataset(_dir, "/run2"));
        Proxy.DeleteDataset(ds);
        Assert.Throws<DataManagerException>(() => Proxy.GetDataList(ds));
    }

    [Fact]
    public void DataIsCreatedAppendedReplacedAndMovedInLongTransfers()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        DataHandle d = Proxy.CreateData(ds, "y", TestData.Bundle(1, 2));
        Proxy.AppendData(d, TestData.Bundle(3));
        // Appending 3 to (1, 2) gives (1, 2, 3); ReplaceData then swaps all values for (7).
        Assert.Equal(new double[] { 1, 2, 3 }, Values(Proxy.GetData(d)));
        Proxy.ReplaceData(d, TestData.Bundle(7));
        Assert.Equal(new double[] { 7 }, Values(Proxy.GetData(d)));

        // With the flag true, the test expects the sent values to be appended, giving (7, 8, 9).
        // Each transfer is waited on before its data is read.
        Proxy.SendLargeDataArray(d, true, TestData.Bundle(8, 9)).WaitUntilFinished();
        LargeDataBufferGet get = Proxy.GetLargeDataArray(d, true);
        get.WaitUntilFinished();
        Assert.Equal(new double[] { 7, 8, 9 }, Values(get.Data));
    }

    [Fact]
    public void DataOfADifferentLengthIsNotTheSame()
    {
        var one = new Data(0, null, "a", TestData.Bundle(1));
        var two = new Data(0, null, "b", TestData.Bundle(1, 2));
        // Both values start with 1, so only the lengths differ; the check runs in both directions.
        Assert.False(one.ContainsTheSameDataAs(two));
        Assert.False(two.ContainsTheSameDataAs(one));
        one.Dispose();
        two.Dispose();
    }

    [Fact]
    public void VariableGivesItsDataPreviewAndVisibility()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        VarHandle v = MakeVariable(ds, 5, 6, 7);

        Assert.Equal(new double[] { 5, 6, 7 }, Values(Proxy.GetVariableData(v, true).DependentData));
        // The preview reports all three points of v.
        Assert.Equal(3, Proxy.GetVariablePreview(v).data.NoOfDataPoints);
        Assert.Equal(new[] { "v" }, Proxy.GetDatasetContents(ds).VariableNames);
        Proxy.SetUserVisibility(v, false);
        // Once v is hidden, the test expects a call with the flag true to leave it out.
        Assert.Empty(Proxy.GetAllVariableHandles(ds, true));
    }

    [Fact]
    public void DeletedVariableIsGoneAndNotified()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        VarHandle v = MakeVariable(ds, 1);
        var notified = new ManualResetEvent(false);
        // The callback gets an array of handles and signals only when v is among them; the wait
        // below has a five-second limit because the notification need not arrive on the test's
        // thread.
        Proxy.VarUpdateDelegate cb = a => { if (a.Cast<VarHandle>().Contains(v)) notified.Set(); };
        Proxy.AddDataUpdateCallback(cb);
        try
        {
            // Publishing is enabled for v before the delete, so the deletion produces a
            // notification.
            Proxy.PublishVariableUpdates(v, true);
            Proxy.DeleteVariable(v);
            Assert.Empty(Proxy.GetAllVariableHandles(ds, false));
            Assert.True(notified.WaitOne(5000));
        }
        finally
        {
            // The proxy is static, so the callback is removed even on failure; otherwise it would
            // stay registered into later tests.
            Proxy.RemoveDataUpdateCallback(cb);
        }
    }

    [Fact]
    public void SupportedFileExportTypesAreListed()
    {
        // Both the five display strings and their order must match.
        Assert.Equal(new[] { "Microsoft Word®", "Microsoft Excel®", "Matlab®", "CSV", "IVI" },
            Proxy.GetSupportedFileExportTypes().Select(t => t.DisplayString));
    }

    [Fact]
    public void EndUpdateCommitsTheDataAndNotifiesTheClient()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        VarHandle v = MakeVariable(ds, 1);
        DataHandle x = Proxy.GetDataByName(ds, "x"), y = Proxy.GetDataByName(ds, "y");
        var notified = new ManualResetEvent(false);
        Proxy.VarUpdateDelegate cb = a => { if (a.Cast<VarHandle>().Contains(v)) notified.Set(); };
        Proxy.AddDataUpdateCallback(cb);
        try
        {
            Proxy.PublishVariableUpdates(v, true);
            // Between BeginUpdate and EndUpdate, appends are held back: y still reads (1) after 2
            // is appended, and EndUpdate makes it (1, 2) and notifies the client.
            Proxy.BeginUpdate(new[] { x, y });
            Proxy.AppendData(x, TestData.Bundle(1));
            Proxy.AppendData(y, TestData.Bundle(2));
            Assert.Equal(new double[] { 1 }, Values(Proxy.GetData(y)));
            Proxy.EndUpdate(new[] { x, y });
            Assert.Equal(new double[] { 1, 2 }, Values(Proxy.GetData(y)));
            Assert.True(notified.WaitOne(5000));
        }
        finally
        {
            Proxy.RemoveDataUpdateCallback(cb);
        }
    }

    [Fact]
    public void DatasetIsCopiedIntoANamespace()
    {
        DatasetHandle src = Proxy.CreateDataset(_dir, "src");
        MakeVariable(src, 3, 4);
        DatasetHandle dst = Proxy.CreateDataset(_dir, "dst");
        // The namespace "copy" is created in the target before the copy, and its handle is used
        // afterwards to find the copied variable.
        DatasetHandle ns = Proxy.CreateDatasetNamespace(dst, "copy");

        DatasetCopyToNamespaceOperation op = Proxy.CopyDatasetToNamespace(src, dst, "copy");
        // The copy runs as an operation that is waited on for up to 30 seconds; its error message
        // is shown if it reports an abort.
        Assert.True(op.WaitUntilFinished(TimeSpan.FromSeconds(30)));

        Assert.False(op.Aborted, op.ErrorMessage);
        Assert.Equal(new[] { "copy" }, Proxy.GetDatasetNamespaceList(dst));
        Assert.Equal(new double[] { 3, 4 }, Values(Proxy.GetVariableData(Proxy.GetVariableByName(ns, "v"), true).DependentData));
    }

    /// <summary>
    /// Deletes the open dataset and opens a new one named "run1" in the same directory, so
    /// RestoreDataset loads what was saved under that name. Only datasets named "run1" can be
    /// restored this way.
    /// </summary>
    DatasetHandle Restore(DatasetHandle ds)
    {
        Proxy.DeleteDataset(ds);
        DatasetHandle again = Proxy.CreateDataset(_dir, "run1");
        Proxy.RestoreDataset(again);
        return again;
    }

    [Fact]
    public void SavedDatasetIsRestoredWithItsValuesAndMetadata()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        MakeVariable(ds, 1.5, 2.5);
        // The expression is evaluated once before saving; after the restore, twice = v*2 turns
        // (1.5, 2.5) into (3, 5).
        Proxy.GetVariableData(Proxy.CreateExpression(ds, "twice", "v*2"), true);
        Proxy.AddMetadata(ds, Description.CreateInstance("saved"));
        Proxy.SaveDataset(ds);

        DatasetHandle again = Restore(ds);
        Assert.Equal(new double[] { 1.5, 2.5 }, Values(Proxy.GetVariableData(Proxy.GetVariableByName(again, "v"), true).DependentData));
        Assert.Equal(new double[] { 3, 5 }, Values(Proxy.GetVariableData(Proxy.GetVariableByName(again, "twice"), true).DependentData));
        Assert.Equal("saved", Proxy.GetMetadata<Description>(again).Value);
    }

    [Fact]
    public void AppendAddsNewDataToTheSavedFile()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        MakeVariable(ds, 1);
        Proxy.SaveDataset(ds);
        Proxy.AppendData(Proxy.GetDataByName(ds, "x"), TestData.Bundle(1));
        Proxy.AppendData(Proxy.GetDataByName(ds, "y"), TestData.Bundle(2));
        // After saving with y = (1), the appended 2 is written by AppendToSavedDataset, so the
        // restored y is (1, 2).
        Proxy.AppendToSavedDataset(ds);

        DatasetHandle again = Restore(ds);
        Assert.Equal(new double[] { 1, 2 }, Values(Proxy.GetData(Proxy.GetDataByName(again, "y"))));
    }

    [Fact]
    public void DataWhoseAppendFailsStillHasUnsavedData()
    {
        string path = Path.Combine(_dir, "readonly.h5");
        var d = new Data(0, null, "y", TestData.Bundle(1));
        // The file is created, written and closed, then reopened read-only, so the later append to
        // it cannot be written.
        H5FileId file = H5F.create(path, H5F.CreateMode.ACC_TRUNC);
        d.SaveToHDF5(file);
        H5F.close(file);
        // This append stays in memory and is what AppendToHDF5 then tries to write to the
        // read-only file.
        d.AppendData(TestData.Bundle(2));
        file = H5F.open(path, H5F.OpenMode.ACC_RDONLY);
        H5GroupId root = H5G.open(file, "/");
        try
        {
            Assert.Throws<DataManagerException>(() => d.AppendToHDF5(root));
        }
        finally
        {
            // The group handle is closed before the file that contains it.
            H5G.close(root);
            H5F.close(file);
        }
        // The failed append must leave the new value marked as unsaved.
        Assert.True(d.HasNewUnsavedData);
        d.Dispose();
    }

    [Fact]
    public void AppendSavesNewMetadataOfDataWithoutValues()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        DataHandle d = Proxy.CreateData(ds, "m");
        Proxy.AddMetadata(d, Description.CreateInstance("first"));
        Proxy.SaveDataset(ds);
        // The data has no values; only its metadata changes after the save, and the append must
        // write that change.
        Proxy.AddMetadata(d, Description.CreateInstance("second"));
        Proxy.AppendToSavedDataset(ds);
        Assert.Equal("second", Proxy.GetMetadata<Description>(Proxy.GetDataByName(Restore(ds), "m")).Value);
    }

    [Fact]
    public void DataWithoutValuesAllowedToSpoolIsSaved()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        // The data has no values but may be spooled to disk after the save; the save must report
        // no error, and the restored dataset must still list it.
        Proxy.AllowDataToBeSpooledToDiskAfterDatasetSave(Proxy.CreateData(ds, "m"), true);
        Proxy.SaveDataset(ds);
        Assert.Null(Proxy.GetLastDatasetFileOperationErrorMessage(ds));
        Assert.Contains("m", Proxy.GetDataList(Restore(ds)));
    }

    [Fact]
    public void AsyncSaveReportsProgressToTheEnd()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        MakeVariable(ds, 4);
        Proxy.SaveDatasetAsync(ds);
        // Waits at most 30 seconds for 100 percent; if it never gets there, the checks below fail
        // instead.
        SpinWait.SpinUntil(() => Proxy.GetDatasetFileOperationPercentComplete(ds) == 100, 30000);

        Assert.Null(Proxy.GetLastDatasetFileOperationErrorMessage(ds));
        // The test expects the file to be the dataset name with the ".hdf5" extension in the
        // dataset's directory.
        Assert.True(File.Exists(Path.Combine(_dir, "run1.hdf5")));
    }

    [Fact]
    public void AsyncSaveWithAPathButNoNameRepliesWithAnError()
    {
        var args = new ArgMap();
        args.AddDatasetHandle(Proxy.CreateDataset(_dir, "run1"));
        args.AddPath(_dir);
        // The request carries a handle and a path but no file name; the test expects an error in
        // the reply rather than an exception.
        Assert.True(_local.ServiceHandler("SaveDatasetAsync", args).ContainsError());
    }

    [Fact]
    public void AbortOfAVariableRetrievalThatIsNotRunningRepliesWithAnError()
    {
        var args = new ArgMap();
        // No retrieval runs under thread ID -1, so the abort must reply with an error.
        args.AddThreadID(-1);
        Assert.True(_local.ServiceHandler("AbortLongVariableRetrieval", args).ContainsError());
    }

    [Fact]
    public void RestoringAFileThatIsNotHDF5IsRefused()
    {
        // A text file already sits where the dataset's saved file would be, so the restore finds
        // something that is not HDF5.
        File.WriteAllText(Path.Combine(_dir, "run1.hdf5"), "not hdf5");
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        Assert.Throws<DataManagerException>(() => Proxy.RestoreDataset(ds));
    }

    [Fact]
    public void DatasetIsSavedRightAfterAnExpressionIsCreated()
    {
        DatasetHandle ds = Proxy.CreateDataset(_dir, "run1");
        MakeVariable(ds, 1.5, 2.5);
        // Unlike the restore test above, the expression is saved without first being evaluated,
        // and its values must still come back as (3, 5).
        Proxy.CreateExpression(ds, "twice", "v*2");
        Proxy.SaveDataset(ds);
        Assert.Equal(new double[] { 3, 5 }, Values(Proxy.GetVariableData(Proxy.GetVariableByName(Restore(ds), "twice"), true).DependentData));
    }

    [Theory]
    [InlineData(2, false)]
    [InlineData(10, true)]
    public void ExpressionsOverExpressionsEndOnAppendedData(double k, bool change_first)
    {
        // Ten runs, each on its own dataset "chain0" to "chain9", repeat the same chain to catch
        // results that differ from run to run.
        for (int run = 0; run < 10; run++)
        {
            DatasetHandle ds = Proxy.CreateDataset(_dir, "chain" + run);
            MakeVariable(ds, 1, 2, 3);
            VarHandle[] a = { Proxy.CreateExpression(ds, "a1", "v*2"), Proxy.CreateExpression(ds, "a2", "a1+1"), Proxy.CreateExpression(ds, "a3", "a1*a1"), Proxy.CreateExpression(ds, "a4", "a2-v") };
            // Every expression is evaluated before the append, so each has results from the first
            // three points.
            foreach (VarHandle h in a) Proxy.GetVariableData(h, true);
            if (change_first) Proxy.ChangeExpression(a[0], "v*10");
            // y grows to four points before x does, so between these two calls their lengths
            // differ (4 against 3); the appended x value 3 continues the indices 0, 1, 2.
            Proxy.AppendData(Proxy.GetDataByName(ds, "y"), Bundle(4));
            Proxy.AppendData(Proxy.GetDataByName(ds, "x"), Bundle(3));
            double[] y = { 1, 2, 3, 4 };
            // For example, with k = 10 and the new point 4: a1 = 40, a2 = 41, a3 = 1600, a4 = 41 -
            // 4 = 37.
            Assert.Equal(y.Select(v => k * v), Values(Proxy.GetVariableData(a[0], true).DependentData));
            Assert.Equal(y.Select(v => k * v + 1), Values(Proxy.GetVariableData(a[1], true).DependentData));
            Assert.Equal(y.Select(v => k * v * k * v), Values(Proxy.GetVariableData(a[2], true).DependentData));
            Assert.Equal(y.Select(v => k * v + 1 - v), Values(Proxy.GetVariableData(a[3], true).DependentData));
            // Each run's dataset is deleted before the next one is made.
            Proxy.DeleteDataset(ds);
        }
    }
}
