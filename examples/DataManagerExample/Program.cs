using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Keysight.BenchVue.DataManagerClientInterface;
using Keysight.BenchVue.DataManagerShared;
using DM = Keysight.BenchVue.DataManager.DataManager;
using Proxy = Keysight.BenchVue.DataManagerClientInterface.DataManagerClientProxy;

/// <summary>
/// Hosts the data manager in this process and uses it as a client does: a CSV of two columns (x, y;
/// an optional header names them) becomes a dataset with two data items and a variable, the expression
/// becomes a second variable, and that is exported to a file of the given type (CSV, Matlab, Excel,
/// Word, IVI).
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 4)
        {
            Console.WriteLine("usage: DataManagerExample <data.csv> <expression> <export type> <export file>");
            return 2;
        }
        Proxy.Init(new DM(true));     // the data manager service, hosted in this process
        try
        {
            string[][] rows = File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')).ToArray();
            double ignored;
            bool header = !double.TryParse(rows[0][0], NumberStyles.Float, CultureInfo.InvariantCulture, out ignored);
            string[] names = header ? rows[0].Select(n => n.Trim()).ToArray() : new[] { "x", "y" };
            double[][] columns = Enumerable.Range(0, 2).Select(c => rows.Skip(header ? 1 : 0)
                .Select(r => double.Parse(r[c], CultureInfo.InvariantCulture)).ToArray()).ToArray();

            DatasetHandle ds = Proxy.CreateDataset(Path.GetDirectoryName(Path.GetFullPath(args[0])), Path.GetFileNameWithoutExtension(args[0]));
            DataHandle[] data = Enumerable.Range(0, 2).Select(c =>
            {
                var bundle = new BVDataBundle();
                bundle.Add((BVDoubleArray)columns[c]);
                return Proxy.CreateData(ds, names[c], bundle);
            }).ToArray();
            Proxy.CreateVariable(ds, names[1], data[0], data[1]);
            Console.WriteLine("Dataset {0}: data {1} ({2} rows), variable {3}", ds.Name, string.Join(", ", Proxy.GetDataList(ds)), columns[0].Length, names[1]);

            VarHandle result = Proxy.CreateExpression(ds, "result", args[1]);
            BVDataItem values = Proxy.GetVariableData(result, true).DependentData.GetData();
            Console.WriteLine("result = {0}: {1}", args[1], string.Join(", ", Enumerable.Range(0, (int)values.NumElements).Select(i => values.GetItemAsDouble(i).ToString(CultureInfo.InvariantCulture))));

            FileExportTypeEnum type;
            if (!Enum.TryParse(args[2], true, out type))
                type = (FileExportTypeEnum)(-1);    // not a type: the service refuses it
            Proxy.ExportVariablesToFile(new[] { result }, type, Path.GetFullPath(args[3]));
            Console.WriteLine("Exported result as {0} to {1}", type, Path.GetFullPath(args[3]));
            return 0;
        }
        catch (DataManagerException ex)
        {
            Console.WriteLine("Data manager error: " + ex.Message);
            return 1;
        }
        finally
        {
            Proxy.Close();
        }
    }
}
