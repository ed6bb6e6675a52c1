using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.FileExport
{
    /// <summary>
    /// A text item fills a single cell. Which span is 1 depends on orientation, and it exports no
    /// data sets.
    /// </summary>
    public class TextLayoutData : LayoutData
    {
        internal TextLayoutData(DataManager oDataManager, TextLayout oElement, FileExportTypeEnum exportTargetType, LayoutData owner)
             : base(oDataManager, oElement, exportTargetType, owner)
        {
        }

        /// <summary>
        /// Returns the number of rows that the data in this instance will occupy in a Asterisk exports
        /// This value is only valid after the data has been passed through the network 
        /// and this instance has been populated with variables and assigned a layout by the client.
        /// </summary>
        public override long RowSpan
        {
            get
            {
                long nRow = 0;

                // Takes one row only when Orientation has the enum value 0, and 0 rows otherwise.
                if (layoutElement.Orientation == 0)
                    nRow = 1;

                return (nRow);
            }
        }

        /// <summary>
        /// Returns the number of columns that the data in this instance will occupy in a Asterisk exports
        /// This value is only valid after the data has been passed through the network 
        /// and this instance has been populated with variables and assigned a layout by the client.
        /// </summary>
        public override long ColumnSpan
        {
            get
            {
                long nColumn = 0;

                // Takes one column only when vertical, and 0 columns otherwise.
                if (layoutElement.Orientation == LayoutOrientationEnum.vertical)
                    nColumn = 1;

                return (nColumn);
            }
        }

        ///<summary>
        /// Returns the number of data sets that this element contains
        /// This value is only valid after the data has been passed through the network 
        /// and this instance has been populated with variables and assigned a layout by the client.
        /// </summary>
        public override long ExportDataCount
        {
            get
            {
                return (0);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
