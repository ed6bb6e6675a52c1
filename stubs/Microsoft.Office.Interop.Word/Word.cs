// Stands in for Microsoft.Office.Interop.Word (the Word host program reached by COM): a plain stand-in whose objects
// keep what the code puts in them; Document.SaveAs writes the document to the named file as plain text: each text on
// its own line, each table row as one line of cell texts separated by tabs, nested tables after their row.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1 }
    public enum WdBorderType { wdBorderTop = -1, wdBorderLeft = -2, wdBorderBottom = -3, wdBorderRight = -4 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdBreakType { wdPageBreak = 7 }
    public enum WdBuiltinStyle { wdStyleTableLightList = -161 }
    public enum WdColor { wdColorBlack = 0 }

    public class Application
    {
        /// <summary>
        /// This stub always reports "16.0", while Word's Application.Version gives the version of
        /// the installed Word.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public bool Visible { get; set; }
        public Documents Documents { get; } = new Documents();
        /// <summary>
        /// Here this does nothing, while Word's Quit closes the Word application.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Documents
    {
        public Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible) { return new Document(); }
    }

    /// <summary>The content of the document body or of one table cell: its text, then tables and breaks in order.</summary>
    internal class Content
    {
        internal string Text;
        internal readonly List<object> Blocks = new List<object>();
        internal readonly Font Font = new Font();
        internal readonly Borders Borders = new Borders();

        internal void WriteTo(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(Text)) sb.Append(Text).Append("\r\n");
            foreach (var b in Blocks)
            {
                var t = b as Table;
                if (t == null) { sb.Append((string)b).Append("\r\n"); continue; }
                foreach (var row in t.Rows)
                {
                    sb.Append(string.Join("\t", row.Select(c => c.Content.Text ?? ""))).Append("\r\n");
                    foreach (var c in row)
                        foreach (var nested in c.Content.Blocks)
                        {
                            var inner = new Content();
                            inner.Blocks.Add(nested);
                            inner.WriteTo(sb);
                        }
                }
            }
        }
    }

    public class Document
    {
        internal readonly Content Body = new Content();
        public Document() { Tables = new Tables(this); Bookmarks = new Bookmarks(this); }
        public Tables Tables { get; }
        public Bookmarks Bookmarks { get; }
        /// <summary>
        /// FileFormat is ignored here and the output is always plain text, while Word's SaveAs
        /// writes the format it is given.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat)
        {
            var sb = new StringBuilder();
            Body.WriteTo(sb);
            File.WriteAllText((string)FileName, sb.ToString());
        }
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Bookmarks
    {
        readonly Document _doc;
        internal Bookmarks(Document doc) { _doc = doc; }
        /// <summary>
        /// Index is ignored here and the range covers the whole body, while Word looks up the
        /// bookmark by name and throws when it does not exist.
        /// </summary>
        public Bookmark get_Item(ref object Index) { return new Bookmark { Range = new Range(_doc.Body) }; }
    }

    public class Bookmark { public Range Range { get; internal set; } }

    public class Tables
    {
        readonly Document _doc;
        internal Tables(Document doc) { _doc = doc; }
        public Table Add(Range Range, int NumRows, int NumColumns, ref object DefaultTableBehavior, ref object AutoFitBehavior)
        {
            var t = new Table(NumRows, NumColumns);
            Range.Content.Blocks.Add(t);
            return t;
        }
    }

    public class Font
    {
        public string Name { get; set; }
        public float Size { get; set; } = 10;
        public int Bold { get; set; }
        public int Italic { get; set; }
        public WdUnderline Underline { get; set; }
    }

    public class Border { public WdLineStyle LineStyle { get; set; } }

    public class Borders
    {
        readonly Dictionary<WdBorderType, Border> _borders = new Dictionary<WdBorderType, Border>();
        public Border this[WdBorderType Index] { get { if (!_borders.ContainsKey(Index)) _borders[Index] = new Border(); return _borders[Index]; } }
    }

    public class InlineShapes
    {
        /// <summary>The picture is kept as a line naming its file, in the content of the given range.</summary>
        public object AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            ((Range)Range).Content.Blocks.Add("[picture: " + FileName + "]");
            // This stub returns null, while Word returns the new InlineShape.
            return null;
        }
    }

    public class Range
    {
        internal readonly Content Content;
        internal Range(Content content) { Content = content; }
        public string Text { get { return Content.Text; } set { Content.Text = value; } }
        public Font Font { get { return Content.Font; } }
        public Borders Borders { get { return Content.Borders; } }
        public InlineShapes InlineShapes { get; } = new InlineShapes();
        /// <summary>
        /// Here the range is left as it was, while Word's Collapse shrinks the range to its start
        /// or end.
        /// </summary>
        public void Collapse(ref object Direction) { }
        public void InsertBreak(ref object Type) { Content.Blocks.Add("\f"); }
    }

    public class Shading { public WdColor BackgroundPatternColor { get; set; } }

    public class Cell
    {
        internal readonly Content Content = new Content();
        internal List<Cell> Row;
        public Range Range { get { return new Range(Content); } }
        public Shading Shading { get; } = new Shading();
        /// <summary>The merged cell leaves its row; its text joins this cell's.</summary>
        public void Merge(Cell MergeTo)
        {
            if (MergeTo.Content.Text != null) Content.Text += MergeTo.Content.Text;
            Content.Blocks.AddRange(MergeTo.Content.Blocks);
            MergeTo.Row.Remove(MergeTo);
        }
    }

    public class Columns { public int Count { get; internal set; } }

    public class Table
    {
        internal readonly List<List<Cell>> Rows = new List<List<Cell>>();
        internal Table(int rows, int cols)
        {
            Columns = new Columns { Count = cols };
            for (int r = 0; r < rows; r++)
            {
                var row = new List<Cell>();
                for (int c = 0; c < cols; c++) row.Add(new Cell { Row = row });
                Rows.Add(row);
            }
        }
        public Cell Cell(int Row, int Column) { return Rows[Row - 1][Column - 1]; }
        public Columns Columns { get; }
        public bool AllowAutoFit { get; set; }
        public float LeftPadding { get; set; }
        public float RightPadding { get; set; }
        public float TopPadding { get; set; }
        public float BottomPadding { get; set; }
        public object Style { get; private set; }
        public void set_Style(ref object prop) { Style = prop; }
    }
}
