/*
 * Holds one header row as a list of HeaderElement cells, plus row flags for empty, bold and
 * setup-text start. Every constructor except the parameterless one creates an empty list and wraps
 * each value that is not already a HeaderElement in new HeaderElement(value), which turns null
 * into an empty cell. A HeaderElement passed in is added as the same instance.
 */
using System.Collections;
using System.Collections.Generic;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public class HeaderRow
    {
        public List<HeaderElement> HeaderDataList
        {
            get;
            private set;
        }

        public bool IsEmptyRow
        {
            get;
            set;
        }

        public bool IsBoldRow
        {
            get;
            set;
        }

        public bool IsSetUpTextStartRow
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves HeaderDataList null and marks the row empty, so a reader must check for this
        /// before enumerating the cells.
        /// </summary>
        public HeaderRow()
        {
            IsEmptyRow = true;
        }


        /// <summary>
        /// A call with no values passes an empty array, not null, so the row gets an empty list and
        /// IsEmptyRow stays false. Only an explicit null array marks the row empty.
        /// </summary>
        public HeaderRow(params object[] objs)
        {
            if (HeaderDataList == null)
            {
                HeaderDataList = new List<HeaderElement>();
            }

            if (objs != null)
            {
                foreach (object obj in objs)
                {
                    if (obj is HeaderElement)
                        HeaderDataList.Add((HeaderElement)obj);
                    else
                        HeaderDataList.Add(new HeaderElement(obj));
                }
            }
            else
                IsEmptyRow = true;
        }

        /// <summary>
        /// Example: new HeaderRow(true, "Name", 5, null) yields three cells, the last with Data ""
        /// and IsEmpty true. IsBoldRow is true, but each wrapped cell's BoldStyle stays false. The
        /// bold flag is set only when the array is not null.
        /// </summary>
        public HeaderRow(bool bIsBoldRow, params object[] objs)
        {
            if (HeaderDataList == null)
            {
                HeaderDataList = new List<HeaderElement>();
            }

            if (objs != null)
            {
                IsBoldRow = bIsBoldRow;
                foreach (object obj in objs)
                {
                    if (obj is HeaderElement)
                        HeaderDataList.Add((HeaderElement)obj);
                    else
                        HeaderDataList.Add(new HeaderElement(obj));
                }
            }
            else
                IsEmptyRow = true;
        }

        public HeaderRow(IList<object> objs)
        {
            if (HeaderDataList == null)
            {
                HeaderDataList = new List<HeaderElement>();
            }

            if (objs != null)
            {
                IsEmptyRow = false;
                foreach (object obj in objs)
                {
                    if (obj is HeaderElement)
                        HeaderDataList.Add((HeaderElement)obj);
                    else
                        HeaderDataList.Add(new HeaderElement(obj));
                }
            }
            else
                IsEmptyRow = true;
        }

        /// <summary>
        /// Works like the list constructor above, and applies IsBoldRow only when the list is not
        /// null.
        /// </summary>
        public HeaderRow(bool bIsBoldRow, IList<object> objs)
        {
            if (HeaderDataList == null)
            {
                HeaderDataList = new List<HeaderElement>();
            }

            if (objs != null)
            {
                IsEmptyRow = false;
                IsBoldRow = bIsBoldRow;
                foreach (object obj in objs)
                {
                    if (obj is HeaderElement)
                        HeaderDataList.Add((HeaderElement)obj);
                    else
                        HeaderDataList.Add(new HeaderElement(obj));
                }
            }
            else
                IsEmptyRow = true;
        }

    }
}
