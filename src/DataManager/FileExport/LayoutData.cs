using Keysight.BenchVue.DataManagerShared;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Keysight.BenchVue.DataManager.FileExport
{
    // This class is used as a base element for all layout data base classes. 
    // This class contains all the shared properties and methods for 
    // all variable layout data base classes.


    public abstract class LayoutData
	{
		protected LayoutElement _LayoutElement = null;
		protected DataManager _DataManager = null;
		protected LayoutData _Owner = null;

		private long _DataStartRow = 0;
		private long _DataEndRow = 0;
		private long _DataStartCol = 0;
		private long _DataEndCol = 0;
		private FileExportTypeEnum _ExportTargetType;


		/// <summary>
		/// All four positions start at 0 until CompileLayoutPosition runs.
		/// </summary>
		internal LayoutData(DataManager oManager, LayoutElement oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
		{
			_Owner = owner;
			_ExportTargetType = exportTargetType;
			_DataEndCol = _DataStartCol = _DataEndRow = _DataStartRow = 0;
			_LayoutElement = oElement;
			_DataManager = oManager;
		}

		public LayoutElement layoutElement
		{
			get { return (_LayoutElement); }
		}

		public DataManager DataManagerInstance
		{
			get { return (_DataManager); }
		}

		/// <summary>The index for the row in the output file to start putting data.</summary>
		/// <remarks>
		/// This property is only useful after element has been put in layout.  So all data must be 
		/// in the data document.
		/// </remarks>
		public long DataStartRow
		{
			get { return (_DataStartRow); }
			set { _DataStartRow = value; }
		}

		/// <summary>The index for the row in the output file to finish putting data.</summary>
		/// <remarks>
		/// This property is only useful after element has been put in layout.  So all data must be 
		/// in the layout document.
		/// </remarks>
		public long DataEndRow
		{
			get { return (_DataEndRow); }
			set { _DataEndRow = value; }
		}

		/// <summary>The index for the column in the output file to start putting data.</summary>
		/// <remarks>
		/// This property is only useful after element has been put in layout.  So all data must be 
		/// in the layout document.
		/// </remarks>
		public long DataStartCol
		{
			get { return (_DataStartCol); }
			set { _DataStartCol = value; }
		}

		/// <summary>The index for the column in the output file to finish putting data.</summary>
		/// <remarks>
		/// This property is only useful after element has been put in layout.  So all data must be 
		/// in the layout document.
		/// </remarks>
		public long DataEndCol
		{
			get { return (_DataEndCol); }
			set { _DataEndCol = value; }
		}

		/// <summary>
		/// This method is called after layout has been called on a layout element.
		/// All layout elements must implement their own default code, but the base class
		/// will also report their new location.
		/// </summary>
		/// <param name="nRow"></param>
		/// <param name="nCol"></param>
		public virtual void CompileLayoutPosition(long nRow, long nCol, FileExportTypeEnum oTarget)
		{
			// A masked target returns without touching positions, so they keep their earlier
			// values.
			if (layoutElement.IsTargetMasked(oTarget))
				return;
			DataStartRow = nRow;
			DataStartCol = nCol;
			DataEndRow = DataStartRow;
			DataEndCol = DataStartCol;
			// The end is inclusive, start + span - 1. A span of 0 leaves end equal to start, the
			// same as a span of 1.
			if (RowSpan > 0)
				DataEndRow += RowSpan - 1;
			if (ColumnSpan > 0)
				DataEndCol += ColumnSpan - 1;
		}

		///<summary>
		/// Returns the number of rows that this Variable occupies in a layout.
		/// This value is only valid after the data has been passed through the network 
		/// and this instance has been populated with variables and assigned a layout by the client.
		/// Note that layout orientation is relevant when determining this value
		/// </summary>
		public abstract long RowSpan
		{ get; }

		///<summary>
		/// Returns the number of columns that this layout uses on a layout.
		/// This value is only valid after the data has been passed through the network 
		/// and this instance has been populated with variables and assigned a layout by the client.
		/// </summary>
		public abstract long ColumnSpan
		{ get; }

		///<summary>
		/// Returns the number of data sets that was retrieved from the source.
		/// </summary>
		public abstract long ExportDataCount
		{ get; }

		public LayoutData Owner
		{
			get { return _Owner; }
			set { _Owner = value; }
		}

		public FileExportTypeEnum ExportTarget
		{
			get { return _ExportTargetType; }
			set { _ExportTargetType = value; }
		}

		/// <summary>
		/// Follows Owner links up to the element with no owner. The result is null when that root
		/// is not an ExportDocumentData. A cycle in the Owner links would never end.
		/// </summary>
		public ExportDocumentData LayoutDocument
		{
			get
			{
				LayoutData oDataElement = this;
				LayoutData oHead = null;

				while (oDataElement != null)
				{
					oHead = oDataElement;
					oDataElement = oDataElement.Owner;
				}
				return (oHead as ExportDocumentData);
			}
		}

		/// <summary>
		/// Matches only this element's own name, using string.CompareTo, which is
		/// culture-sensitive. Returns null otherwise.
		/// </summary>
		public virtual LayoutData GetElementLayoutData(String Name)
		{
			LayoutData retValue = null;
			if (layoutElement.Name.CompareTo(Name) == 0)
				retValue = this;

			return (retValue);
		}

		/// <summary>
		/// After this, layoutElement returns null, so the span and position members that read it
		/// can no longer be used.
		/// </summary>
		public virtual void Dispose()
		{
			_LayoutElement = null;
			_DataManager = null;
			_Owner = null;
		}
		/// <summary>
		/// Append "," to the end of lineValue until it has ColSpan comma-separated fields
		/// </summary>
		/// <param name="lineValue"></param>
		/// <param name="ColSpan"></param>
		/// <returns></returns>
		internal string AppendRequireCSVSeperator(string lineValue, long ColSpan)
		{
			// Fields are counted by splitting on every comma, including commas inside quotes, so
			// fields = commas + 1. Example: "a,b" with ColSpan 4 becomes "a,b,,". An empty string
			// counts as one field. Lines that already have ColSpan or more fields are returned
			// unchanged.
			string retValue = lineValue;
			Regex oRegex = new Regex(",");
			string[] splittedLine = oRegex.Split(lineValue);
			if (splittedLine.Length < ColSpan)
			{
				for (long i = ColSpan - splittedLine.Length; i > 0; i--)
				{
					retValue += ",";
				}
			}

			return retValue;
		}

		public static LayoutData CreateLayoutData( DataManager oDataManager, LayoutElement oExportItem, FileExportTypeEnum exportTargetType, LayoutData owner)
		{
			LayoutData oLayoutData = null;
			// Matching is on the exact runtime type, so a subclass of any listed type, or any
			// unlisted type, returns null.
			Type oElementType = oExportItem.GetType();

            if (oElementType == typeof(VariableLayout))
            {
                VariableLayout oLayout = oExportItem as VariableLayout;

                oLayoutData = new VariableLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(SingleDimensionLayout))
            {
                SingleDimensionLayout oLayout = oExportItem as SingleDimensionLayout;

                oLayoutData = new SingleDimensionLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(MetadataLayout))
            {
                MetadataLayout oLayout = oExportItem as MetadataLayout;

                oLayoutData = new MetadataLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(GroupLayout))
            {
                GroupLayout oLayout = oExportItem as GroupLayout;

                oLayoutData = new GroupLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(TextLayout))
            {
                TextLayout oLayout = oExportItem as TextLayout;

                oLayoutData = new TextLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(ChartLayout))
            {
                ChartLayout oLayout = oExportItem as ChartLayout;

                oLayoutData = new ChartLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(KeyValueTableLayout))
            {
                KeyValueTableLayout oLayout = oExportItem as KeyValueTableLayout;

                oLayoutData = new KeyValueTableLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(ImageLayout))
            {
                ImageLayout oLayout = oExportItem as ImageLayout;

                oLayoutData = new ImageLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(PageBreakLayout))
            {
                PageBreakLayout oLayout = oExportItem as PageBreakLayout;

                oLayoutData = new PageBreakLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }
            else if (oElementType == typeof(TableLayout))
            {
                TableLayout oLayout = oExportItem as TableLayout;

                oLayoutData = new TableLayoutData(oDataManager, oLayout, exportTargetType, owner);
            }

            return (oLayoutData);
		}

	}
}
