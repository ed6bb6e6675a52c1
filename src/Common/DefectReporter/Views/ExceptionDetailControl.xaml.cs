/*
 * Shows an exception and its inner-exception chain in a WPF user control. PopulateExceptionTab
 * flattens the chain into one ExceptionInfoModel row per level, numbered from 0, and shows the
 * root's message and stack trace. When a row is selected, the handler walks the same chain from
 * TheException to that depth and shows that level's message and stack trace instead. The two
 * string properties raise PropertyChanged so bindings refresh, and the label properties fetch
 * localized text from the shared defect reporter strings.
 */
namespace Keysight.BenchVue.Common.DefectReporter.Views
{
    using Keysight.BenchVue.Common.DefectReporter.Resources;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;


    /// <summary>
    /// Interaction logic for ExceptionDetailControl.xaml
    /// </summary>
    public partial class ExceptionDetailControl : UserControl, INotifyPropertyChanged
    {
        #region private attributes
        string strExceptionMessage;
        string strExceptionCallStack;

        /// <summary>
        /// Rows are kept in chain order with the root first, so a row's position equals its depth;
        /// the selection handler relies on this.
        /// </summary>
        List<ExceptionInfoModel> lstExceptionItems = new List<ExceptionInfoModel>();
        #endregion

        #region internal attributes
        internal List<ExceptionInfoModel> LST_ExceptionItems
        {
            get
            {
                return this.lstExceptionItems;
            }
        }
        #endregion

        #region public accessors
        public String STR_ExceptionMessage
        {
            get
            {
                return this.strExceptionMessage;
            }
            set
            {
                this.strExceptionMessage = value;
                NotifyPropertyChanged("STR_ExceptionMessage");
            }
        }

        public String STR_ExceptionCallStack
        {
            get
            {
                return this.strExceptionCallStack;
            }
            set
            {
                this.strExceptionCallStack = value;
                NotifyPropertyChanged("STR_ExceptionCallStack");
            }
        }
        #endregion
        public ExceptionDetailControl()
        {
            InitializeComponent();
        }

        public Exception TheException { get; set; }

        /// <summary>
        /// rootException must not be null, because its members are read directly. For example, a
        /// root with one inner exception that has its own inner gives rows 0 "Top Level", 1 "Inner
        /// Exception 1" and 2 "Inner Exception 2".
        /// </summary>
        public void PopulateExceptionTab(Exception rootException)
        {
            this.TheException = rootException;
            // Clearing first keeps rows from a previously shown exception from mixing with the new
            // chain.
            lstExceptionItems.Clear();
            // top level exception
            ExceptionInfoModel topLevelException = new ExceptionInfoModel(
                0,
                "Top Level",
                rootException.GetType().ToString(),
                rootException.TargetSite != null? rootException.TargetSite.ToString(): "N/A");
            lstExceptionItems.Add(topLevelException);

            int count = 0;
            Exception ex = rootException;
            while (ex.InnerException != null)
            {
                count++;
                ex = ex.InnerException;
                string level = string.Format("Inner Exception {0}", count);
                ExceptionInfoModel exIM = new ExceptionInfoModel(
                    count,
                    level,
                    ex.GetType().ToString(),
                    ex.TargetSite != null? ex.TargetSite.ToString():"N/A"
                    );
                lstExceptionItems.Add(exIM);
            }

            // The message and stack pane start on the root exception, even though the list holds
            // every level.
            this.STR_ExceptionMessage = rootException.Message; 
            this.STR_ExceptionCallStack = rootException.StackTrace;
        }

        private void listviewExceptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Exception ex = this.TheException;
            ExceptionInfoModel selected = (ExceptionInfoModel)(sender as ListView).SelectedItem;
            if (selected == null)
            {
                return;
            }
            // Steps one InnerException for each row before the selected one, comparing IDs as
            // parsed integers. Selecting ID 2 steps twice and reaches
            // root.InnerException.InnerException.
            foreach (ExceptionInfoModel eim in lstExceptionItems)
            {
                if (int.Parse(eim.ID) == int.Parse(selected.ID))
                {
                    break;
                }
                else
                {
                    ex = ex.InnerException;
                }
            }
            // The panes are cleared first, so they stay empty if no exception can be found below.
            this.STR_ExceptionCallStack = string.Empty;
            this.STR_ExceptionMessage = string.Empty;
            // If the walk ran past the end of the chain, the root exception is shown instead.
            if (ex == null)
            {
                ex = this.TheException;
            }
            if(ex == null)
            {
                return;
            }

            this.STR_ExceptionCallStack = ex.StackTrace;
            this.STR_ExceptionMessage = ex.Message;
        }

        #region property node accessors

        public String LBL_Level
        {
            get
            {
                return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_Level");
            }
        }

        public String LBL_ExceptionType
        {
            get
            {
                return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_ExceptionType");
            }
        }

        public String LBL_TargetSite_Method
        {
            get
            {
                return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_TargetSite_Method");
            }
        }

        public String LBL_ExceptionCallStack
        {
            get
            {
                return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_ExceptionCallStack");
            }
        }

        public String LBL_ExceptionMsg
        {
            get
            {
                return DefectReporterStringProvider.Instance.AppStringProvider.GetString("LBL_ExceptionMsg");
            }
        }
        #region Notifypropertchange methods
        /// <summary>
        /// This event is subscribed to by the Binding.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for the given property.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        #endregion
        #endregion

    }
}
