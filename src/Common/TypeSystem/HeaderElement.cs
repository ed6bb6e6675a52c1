#region Includes
using System;
#endregion  //#region Includes


namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// One cell of a header row. Data is never null, because a null input is stored as an empty
    /// string with IsEmpty set.
    /// </summary>
    public  class HeaderElement
    {
        public object Data
        {
            get;
            private set;
        }

        public bool BoldStyle
        {
            get;
            private set;
        }

        public bool IsEmpty
        {
            get;
            set;
        }

        public HeaderElement(object element, bool bold = false)
        {
            if (element == null)
            {
                //null string - so that we do not add null string to checkpoint file
                this.Data = "";

                //flag to indicate that it is the empty element
                IsEmpty = true;
            }
            else
            {
                this.Data = element;
                IsEmpty = false;
            }
            BoldStyle = bold;
        }

        /// <summary>
        /// An empty, non-bold element.
        /// </summary>
        public HeaderElement()
        {
            this.Data = "";
            IsEmpty = true;
        }

    }
}
