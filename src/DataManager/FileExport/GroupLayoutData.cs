/*
 * Builds and sizes a node of the export layout tree that holds other layout nodes. The constructor
 * creates one child per group element through LayoutData.CreateLayoutData, with itself as owner.
 * The span properties fold the children's spans recursively: orientation decides which dimension
 * is summed and which takes the maximum, and a label adds one row or column. CompileLayoutPosition
 * walks the same children with a cursor to assign cells, GetElementLayoutData searches them by
 * name, and Dispose releases them; children masked for the export target are skipped.
 */
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.FileExport
{
    /// <summary>
    /// This class holds grouped layout data
    /// </summary>
    public class GroupLayoutData : LayoutData
    {
        /// <summary>
        /// Children in the group's element order; Dispose sets it to null, after which Length
        /// reports 0 and the span and count properties see no children.
        /// </summary>
        protected LayoutData[] _LayoutData;
        internal GroupLayoutData(DataManager oDataManager, GroupLayout oGroup, FileExportTypeEnum exportTargetType, LayoutData owner)
            : base(oDataManager, oGroup, exportTargetType, owner)
        {
            _LayoutData = new LayoutData[oGroup.Length];
            // Starts at -1 because the store below pre-increments, so the first child lands at
            // index 0 and the array, sized by oGroup.Length, fills in enumeration order.
            int i = -1;
            foreach (LayoutElement element in oGroup)
            {
                LayoutData oLayoutElementData = LayoutData.CreateLayoutData(oDataManager, element, exportTargetType, this);

                _LayoutData[++i] = oLayoutElementData;

            }

        }

        public int Length
        {
            get
            {
                int ret = 0;

                if (_LayoutData != null)
                {
                    ret = _LayoutData.Length;
                }

                return ret;
            }
        }

        public LayoutData[] LayoutElementData
        {
            get
            {
                return _LayoutData;
            }
        }

        /// <summary>
        /// Vertical groups stack children, so their rows are summed; horizontal groups place them
        /// side by side, so the tallest unmasked child wins.
        /// </summary>
        public override long RowSpan
        {
            get {
                long res = 0;

                if (_LayoutData != null)
                {

                    if (this.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                    {
                        foreach (LayoutData layoutData in _LayoutData)
                        {
                            // Masked target doesn't contribute to the row span
                            if (!layoutData.layoutElement.IsTargetMasked(ExportTarget))
                            {
                                // A child with no row span of its own, such as a chart or image,
                                // still takes one row. Example: unmasked children with spans 3, 0
                                // and 2 give 3 + 1 + 2 = 6.
                                if (layoutData.RowSpan > 0)
                                {
                                    res += layoutData.RowSpan;
                                }
                                else
                                {
                                    res++;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (LayoutData layoutData in _LayoutData)
                        {
                            // Masked target doesn't contribute to the row span
                            if (!layoutData.layoutElement.IsTargetMasked(ExportTarget) && (res < layoutData.RowSpan))
                            {                                
                                res = layoutData.RowSpan;
                            }
                        }
                    }
                }
                // A horizontal group's label takes its own row ahead of the children, matching the
                // row shift in CompileLayoutPosition.
                if ((this.layoutElement.Orientation == LayoutOrientationEnum.horizontal) && !string.IsNullOrEmpty(this.layoutElement.Label))
                {
                    res++;
                }
                return res;
            }
        }

        /// <summary>
        /// RowSpan with the roles swapped: horizontal groups sum child column spans, vertical
        /// groups take the widest child. Here a zero-span child adds nothing, so charts and images
        /// take no column.
        /// </summary>
        public override long ColumnSpan
        {
            get {
                long res = 0;

                if (_LayoutData != null)
                {
                
                    if (this.layoutElement.Orientation == LayoutOrientationEnum.horizontal)
                    {
                        foreach (LayoutData layoutData in _LayoutData)
                        {
                            // Masked target doesn't contribute to the column span
                            if (!layoutData.layoutElement.IsTargetMasked(ExportTarget))
                            {
                                res += layoutData.ColumnSpan;
                            }
                        }
                    }
                    else
                    {
                        foreach (LayoutData layoutData in _LayoutData)
                        {
                            // Masked target doesn't contribute to the column span
                            if (!layoutData.layoutElement.IsTargetMasked(ExportTarget) && (res < layoutData.ColumnSpan))
                            {
                                res = layoutData.ColumnSpan;
                            }
                        }
                    }
                }

                // A vertical group's label takes its own column ahead of the children; with
                // children spanning 2 and 4 columns the result is 4 + 1 = 5.
                if ((this.layoutElement.Orientation == LayoutOrientationEnum.vertical) && !string.IsNullOrEmpty(this.layoutElement.Label))
                {
                    res++;
                }

                return res;
            }
        }

        /// <summary>
        /// Sum over unmasked children, recursing through nested groups; 0 for an empty or disposed
        /// group.
        /// </summary>
        public override long ExportDataCount
        {
            get
            {
                long res = 0;

                if (_LayoutData != null)
                {
                    foreach (LayoutData layoutData in _LayoutData)
                    {
                        if (!layoutData.layoutElement.IsTargetMasked(ExportTarget))
                        {
                            res += layoutData.ExportDataCount;
                        }
                    }
                }

                return res;
            }
        }


        /// <summary>
        /// Assigns start and end cells to this group and its children from (nRow, nCol). A masked
        /// group returns early and keeps whatever positions it had.
        /// </summary>
        public override void CompileLayoutPosition(long nRow, long nCol, FileExportTypeEnum oTarget)
        {

            if (this.layoutElement.IsTargetMasked(oTarget))
            {
                return;
            }

            this.DataStartRow = nRow;
            this.DataStartCol = nCol;

            // Moves the cursor past the label cell so the first child starts after it.
            if (!string.IsNullOrEmpty(this.layoutElement.Label))
            {
                if (this.layoutElement.Orientation == LayoutOrientationEnum.horizontal)
                {
                    nRow++;
                }
                else
                {
                    nCol++;
                }
            }
            
            
            // nRow or nCol serves as the running cursor, advanced after each child along the
            // group's orientation.
            foreach (LayoutData layoutData in this.LayoutElementData)
            {
                if (!layoutData.layoutElement.IsTargetMasked(oTarget))
                {
                    layoutData.CompileLayoutPosition(nRow, nCol, oTarget);

                    // Exact type comparison: only an instance of GroupLayoutData itself takes the
                    // else branch; derived types and leaf layouts take this one.
                    if (layoutData.GetType() != typeof(GroupLayoutData))
                    {
                        if (this.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                        {
                            // Example: from row 0, a child ending at row 2 and column 4 moves the
                            // cursor to row 3 and sets this group's end to row 3 and, if wider
                            // than before, column 5.
                            nRow = layoutData.DataEndRow + 1;
                            this.DataEndRow = nRow;
                            if (this.DataEndCol < layoutData.DataEndCol + 1)
                            {
                                this.DataEndCol = layoutData.DataEndCol + 1;
                            }
                        }
                        else
                        {
                            nCol = layoutData.DataEndCol + 1;
                            this.DataEndCol = nCol;
                            if (this.DataEndRow < layoutData.DataEndRow + 1)
                            {
                                this.DataEndRow = layoutData.DataEndRow + 1;
                            }
                        }
                    }
                    else
                    {
                        // For a nested group the cursor moves to its end cell without adding one,
                        // and this group's own end cell is left unchanged.
                        if (this.layoutElement.Orientation == LayoutOrientationEnum.vertical)
                        {
                            nRow = layoutData.DataEndRow;
                        }
                        else
                        {
                            nCol = layoutData.DataEndCol;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search over unmasked children in order; returns the first non-null match, or
        /// null when no child knows the name.
        /// </summary>
        public override LayoutData GetElementLayoutData(string Name)
        {
            LayoutData ret = null;

            foreach (LayoutData layoutData in _LayoutData)
            {
                if (!layoutData.layoutElement.IsTargetMasked(ExportTarget))
                {
                    ret = layoutData.GetElementLayoutData(Name);
                    if (ret != null)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Disposes every child before dropping the array.
        /// </summary>
        public override void Dispose()
        {
            if (_LayoutData != null)
            {
                foreach (LayoutData layoutData in _LayoutData)
                {
                    layoutData.Dispose();
                }
            }

            _LayoutData = null;
            base.Dispose();
        }
    }
}
