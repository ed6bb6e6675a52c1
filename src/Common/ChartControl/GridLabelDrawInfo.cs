namespace Keysight.BenchVue.Common.ChartControl
{
    #region Grid Drawing class
    #region GridLabelDrawInfo class

    /// <summary>
    /// Class to store the coordinates at which the Grid labels are drawn
    /// </summary>
    public class GridLabelDrawInfo
    {
        /// <summary>
        /// Where a grid label is drawn. Right is Left + Width.
        /// </summary>
        public bool IsVisible;
        public double Left;

        public double Right
        {
            get
            {
                return this.Left + this.Width;
            }
        }

        public double Width;
        public double WidthText;

        public double Top;

        /// <summary>
        /// Bottom is Top minus Height, so Y grows upward here, unlike WPF screen coordinates. For
        /// example, Top 10 and Height 4 give Bottom 6.
        /// </summary>
        public double Bottom
        {
            get
            {
                return this.Top - this.Height;
            }
        }

        public double Height;
        public double HeightText;

        /// <summary>
        /// Gets or sets flag indictaing if lable has been processed
        /// </summary>
        public bool Processed;

    }
    #endregion GridLabelDrawInfo class

    #endregion Grid Drawing class
}
