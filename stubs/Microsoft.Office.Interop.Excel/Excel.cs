// Stands in for Microsoft.Office.Interop.Excel (the Excel host program reached by COM): a plain stand-in whose
// objects keep what the code puts in them; Workbook.SaveAs writes the sheets' cells to the named file as plain text
// (one line per row, cells separated by tabs), followed by the charts' titles and series names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat { xlWorkbookNormal = -4143, xlOpenXMLWorkbook = 51 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131 }
    public enum XlAxisGroup { xlPrimary = 1, xlSecondary = 2 }
    public enum XlAxisType { xlCategory = 1, xlValue = 2 }
    public enum XlChartType { xlLine = 4 }
    public enum XlTickLabelPosition { xlTickLabelPositionNone = -4142 }
    public enum XlPlatform { xlWindows = 2 }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool DisplayAlerts { get; set; } = true;
        public bool Visible { get; set; }
        public Range Columns { get; } = new Range(new Worksheet(), 1, 1, 1, 1);
        /// <summary>
        /// Quit does nothing in this stub, whereas Excel closes the application.
        /// </summary>
        public void Quit() { }
    }

    public class Workbooks
    {
        public Workbook Add(object Template) { return new Workbook(); }
        /// <summary>
        /// The file name and every option are ignored, and an empty workbook comes back; Excel
        /// opens the named file.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null, object Editable = null,
            object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        { return new Workbook(); }
    }

    public class Sheets : IEnumerable
    {
        internal readonly List<Worksheet> Items = new List<Worksheet> { new Worksheet() };
        /// <summary>
        /// Only a number is accepted as the index here, so a sheet name throws on conversion; Excel
        /// also looks sheets up by name.
        /// </summary>
        public Worksheet this[object index] { get { return Items[Convert.ToInt32(index) - 1]; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Workbook
    {
        public Workbook() { Sheets = Worksheets = new Sheets(); }
        public Sheets Worksheets { get; }
        public Sheets Sheets { get; }
        public void Activate() { }
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null) { }
        /// <summary>
        /// FileFormat and the other options are ignored, and the output is always the tab-separated
        /// text; Excel writes the workbook in the format asked for.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
            XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            var sb = new StringBuilder();
            foreach (var ws in Worksheets.Items)
                ws.WriteTo(sb);
            File.WriteAllText((string)Filename, sb.ToString());
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<long, long>, object> CellValues = new Dictionary<Tuple<long, long>, object>();
        readonly List<ChartObject> _charts = new List<ChartObject>();
        public Worksheet() { Cells = new Range(this, 1, 1, Rows.CountLarge, Columns.CountLarge); Hyperlinks = new Hyperlinks(this); }
        public Range Cells { get; }
        public Range Range { get { return Cells; } }
        public Range Rows { get; } = new Range(null, 1, 1, 1048576, 1);
        public Range Columns { get; } = new Range(null, 1, 1, 1, 16384);
        public Hyperlinks Hyperlinks { get; }
        public void Activate() { }
        public Range get_Range(object Cell1, object Cell2) { return Cells[Cell1, Cell2]; }
        public ChartObjects ChartObjects(object Index = null) { return new ChartObjects(_charts); }

        internal void WriteTo(StringBuilder sb)
        {
            if (CellValues.Count > 0)
            {
                long rows = CellValues.Keys.Max(k => k.Item1), cols = CellValues.Keys.Max(k => k.Item2);
                for (long r = 1; r <= rows; r++)
                {
                    var line = new string[cols];
                    for (long c = 1; c <= cols; c++)
                    {
                        object v;
                        CellValues.TryGetValue(Tuple.Create(r, c), out v);
                        line[c - 1] = v is IFormattable ? ((IFormattable)v).ToString(null, CultureInfo.InvariantCulture) : v is System.Reflection.Missing ? "" : Convert.ToString(v);
                    }
                    sb.Append(string.Join("\t", line)).Append("\r\n");
                }
            }
            foreach (var co in _charts)
                sb.Append("Chart\t").Append(co.Chart.ChartTitle.Text).Append("\t")
                  .Append(string.Join("\t", co.Chart.SeriesCollection().Items.Select(s => s.Name))).Append("\r\n");
        }
    }

    public class Font
    {
        public object Bold { get; set; }
        public object Name { get; set; }
        public object Size { get; set; }
        public object Italic { get; set; }
        public object Underline { get; set; }
    }

    public class Range
    {
        internal readonly Worksheet Sheet;
        internal readonly long Row1, Col1, Row2, Col2;
        internal Range(Worksheet sheet, long row1, long col1, long row2, long col2) { Sheet = sheet; Row1 = row1; Col1 = col1; Row2 = row2; Col2 = col2; }

        /// <summary>Cells[row, column] relative to this range, or Range[cell1, cell2] spanning two ranges.</summary>
        public Range this[object Cell1, object Cell2]
        {
            get
            {
                var a = Cell1 as Range;
                if (a != null)
                {
                    var b = (Cell2 as Range) ?? a;
                    return new Range(Sheet, Math.Min(a.Row1, b.Row1), Math.Min(a.Col1, b.Col1), Math.Max(a.Row2, b.Row2), Math.Max(a.Col2, b.Col2));
                }
                // A cell address given as text, such as "A1", throws here on conversion to a
                // number, while Excel accepts it.
                long r = Row1 + Convert.ToInt64(Cell1) - 1, c = Col1 + Convert.ToInt64(Cell2) - 1;
                return new Range(Sheet, r, c, r, c);
            }
        }
        public Range Cells { get { return this; } }
        public Font Font { get; } = new Font();
        public object HorizontalAlignment { get; set; }
        public object NumberFormat { get; set; }
        public long CountLarge { get { return (Row2 - Row1 + 1) * (Col2 - Col1 + 1); } }

        /// <summary>A two-dimensional array fills the cells from the top left; any other value goes into every cell.</summary>
        public object Value
        {
            // Only the top left cell is read; Excel gives a two-dimensional array for a range of
            // more than one cell.
            get { object v; Sheet.CellValues.TryGetValue(Tuple.Create(Row1, Col1), out v); return v; }
            set
            {
                var arr = value as Array;
                if (arr != null && arr.Rank == 2)
                {
                    for (int i = 0; i < arr.GetLength(0) && Row1 + i <= Row2; i++)
                        for (int j = 0; j < arr.GetLength(1) && Col1 + j <= Col2; j++)
                            Sheet.CellValues[Tuple.Create(Row1 + i, Col1 + j)] = arr.GetValue(arr.GetLowerBound(0) + i, arr.GetLowerBound(1) + j);
                    return;
                }
                for (long r = Row1; r <= Row2; r++)
                    for (long c = Col1; c <= Col2; c++)
                        Sheet.CellValues[Tuple.Create(r, c)] = value;
            }
        }
        public void set_Value(object RangeValueDataType, object value) { Value = value; }
        public object Merge(object Across = null) { return null; }
        public object AutoFit() { return null; }
    }

    public class Hyperlinks
    {
        readonly Worksheet _sheet;
        internal Hyperlinks(Worksheet sheet) { _sheet = sheet; }
        /// <summary>The anchor shows TextToDisplay, or the address when there is no text.</summary>
        public object Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            ((Range)Anchor).Value = TextToDisplay is string ? TextToDisplay : Address;
            return null;
        }
    }

    public class ChartObjects
    {
        readonly List<ChartObject> _list;
        internal ChartObjects(List<ChartObject> list) { _list = list; }
        public ChartObject Add(double Left, double Top, double Width, double Height)
        {
            var co = new ChartObject();
            _list.Add(co);
            return co;
        }
    }

    public class ChartObject { public Chart Chart { get; } = new Chart(); }
    public class ChartTitle { public string Text { get; set; } }
    public class AxisTitle { public string Text { get; set; } }
    public class Series { public string Name { get; set; } }

    public class SeriesCollection : IEnumerable
    {
        internal readonly List<Series> Items = new List<Series>();
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Axis
    {
        public bool HasTitle { get; set; }
        public AxisTitle AxisTitle { get; } = new AxisTitle();
        public bool HasMajorGridlines { get; set; }
        public bool HasMinorGridlines { get; set; }
        public XlTickLabelPosition TickLabelPosition { get; set; }
    }

    public class Chart
    {
        readonly Dictionary<XlAxisType, Axis> _axes = new Dictionary<XlAxisType, Axis>();
        readonly SeriesCollection _series = new SeriesCollection();
        public bool HasTitle { get; set; }
        public ChartTitle ChartTitle { get; } = new ChartTitle();
        public XlChartType ChartType { get; set; }
        /// <summary>
        /// AxisGroup is ignored, so the primary and secondary axes of a type are one object here;
        /// in Excel they are separate.
        /// </summary>
        public Axis Axes(XlAxisType Type, XlAxisGroup AxisGroup = XlAxisGroup.xlPrimary)
        {
            if (!_axes.ContainsKey(Type)) _axes[Type] = new Axis();
            return _axes[Type];
        }
        /// <summary>One series per column of the source range.</summary>
        public void SetSourceData(Range Source, object PlotBy = null)
        {
            _series.Items.Clear();
            for (long c = Source.Col1; c <= Source.Col2; c++)
                _series.Items.Add(new Series());
        }
        /// <summary>
        /// Index is ignored and the whole collection comes back; Excel gives a single series when
        /// an index is passed.
        /// </summary>
        public SeriesCollection SeriesCollection(object Index = null) { return _series; }
    }
}
