/*
 * A view model for the progress dialog that turns task status notifications into bindable header,
 * progress, error and cancel-button state. Completion, abort and error are passed on to the dialog
 * through the internal UpdateDialogResultEvent. The cancel command raises CancelEvent, then
 * switches the button to a disabled "cancelling" state, which a later error report enables again.
 */
using System.Windows.Input;
using System.Windows;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public  class ProgressBarViewModel : ViewModelBase
    {
      public event delegateCancelProgressUpdate CancelEvent;
      

      /// <summary>
      /// The dialog subscribes to this to learn when to close; its signature passes the status by
      /// ref.
      /// </summary>
      internal event delegateTaskProgressStatus UpdateDialogResultEvent;

      #region Commands
        private ICommand _cancelCommand;
        int minimum;
        /// <summary>
        /// A maximum of 100 matches the percentage shown in the in-progress header.
        /// </summary>
        int maximum = 100;
        int currentValue;
        string headerString;
        string errorMessage;
        Visibility _errorMessageVisibility;
        #region LBL_Cancel
        private string _lblCancel;
        #endregion
        #region CanceButtonEnable
        private bool _bCancelButtonEnable;
        #endregion

      #endregion
      public ProgressBarViewModel()
      {
         ErrorMessageVisibility = Visibility.Collapsed;
         CanceButtonEnable = true;
         LBL_Cancel = CommonStringProvider.Instance.AppStringProvider.GetString("LBL_Cancel");
      }
      public void NotifyTaskProgressStatus(enumTaskProgressStatusID eID, ref TaskProgressStatus oStatus)
      {
         // ResultedData is unboxed to int for every status ID, so it must hold a boxed int even
         // for completion, abort and error notifications.
         int currentValue = (int)oStatus.ResultedData;
         switch (eID)
         {
            case enumTaskProgressStatusID.eInProgress:
               // A non-empty message replaces the header and leaves CurrentValue unchanged.
               if (!string.IsNullOrEmpty(oStatus.Message))
               {
                  HeaderString = oStatus.Message;
                  break;
               }
               CurrentValue = currentValue;
               // For example, a value of 42 sets the bar to 42 and the header to the localized
               // export text followed by " 42%".
               HeaderString =
                   CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIExportInProgress") + " " + currentValue + "%";
               break;
            case enumTaskProgressStatusID.eCompleted:
               if (UpdateDialogResultEvent != null)
               {
                  UpdateDialogResultEvent(enumTaskProgressStatusID.eCompleted, ref oStatus); 
               }
               break;
            case enumTaskProgressStatusID.eErrorReported:
                    CanceButtonEnable = true;
                    HeaderString = "";
                    ErrorMessage = CommonStringProvider.Instance.AppStringProvider.GetString("CommonUIErrorOccured");
                    // The error text is the localized prefix plus ": " and the message. With no
                    // message, the result code is looked up as its decimal string, so -5 looks up
                    // "-5". If nothing is found, the prefix stands alone.
                    int wslResult = (int)oStatus.ResultedData; 
                    string messageStr = oStatus.Message;
                    if (string.IsNullOrEmpty(messageStr))
                        messageStr = CommonStringProvider.Instance.AppErrorMsgProvider.GetString(wslResult.ToString());
                    if (!string.IsNullOrEmpty(messageStr))
                        ErrorMessage = ErrorMessage + ": " + messageStr;
                    ErrorMessageVisibility = Visibility.Visible;
                    if (UpdateDialogResultEvent != null)
                    {
                        UpdateDialogResultEvent(eID, ref oStatus);
                    }
                    break;
            case enumTaskProgressStatusID.eAborted:
                    if (UpdateDialogResultEvent != null)
                    {
                        UpdateDialogResultEvent(enumTaskProgressStatusID.eAborted, ref oStatus);
                    }
                    break;
         }
      }
      #region Commands

      public ICommand CancelCommand
      {
         get
         { 
            return _cancelCommand  ??
              (_cancelCommand = new RelayCommand(param => {  CancelCommandHandler(); }));
         }
      }

        /// <summary>
        /// CancelEvent is raised before the label changes to the localized "cancelling" text plus
        /// "..." and the button is disabled. Only an error report sets the button back to enabled.
        /// </summary>
        private void CancelCommandHandler()
        {
           if (CancelEvent != null)
              CancelEvent();
           LBL_Cancel = CommonStringProvider.Instance.AppStringProvider.GetString("CommonLblCancelling")+"...";
           CanceButtonEnable = false;
        }

      #endregion

      #region Props
      /// <summary>
      /// Each setter stores the value and raises a change notification for its property through
      /// RaiseChanged.
      /// </summary>
      public int Minimum
      {
         get { return this.minimum; }
         set
         {
            this.minimum = value;
            this.RaiseChanged(() => this.Minimum);
         }
      }

      public int Maximum
      {
         get { return this.maximum; }
         set
         {
            this.maximum = value;
            this.RaiseChanged(() => this.Maximum);
         }
      }

      public int CurrentValue
      {
         get { return this.currentValue; }
         set
         {
            this.currentValue = value;
            this.RaiseChanged(() => this.CurrentValue);
         }
      }

      public string HeaderString
      {
         get { return this.headerString; }
         set
         {
            this.headerString = value;
            this.RaiseChanged(() => this.HeaderString);
         }
      }

      public string ErrorMessage
      {
         get
         {
            return errorMessage;
         }
         set
         {
            errorMessage = value;
            this.RaiseChanged(() => ErrorMessage);
         }
      }

      public Visibility ErrorMessageVisibility
      {
         get { return _errorMessageVisibility; }
         set
         {
            _errorMessageVisibility = value;
            this.RaiseChanged(() => ErrorMessageVisibility);
         }
      }


      public string LBL_Cancel
      {
         get
         {
            return _lblCancel;
         }
         set
         {
            _lblCancel = value;
            this.RaiseChanged(() => LBL_Cancel);
         }
      }

      public bool CanceButtonEnable
      {
         get
         {
            return _bCancelButtonEnable;
         }
         set
         {
            _bCancelButtonEnable = value;
            this.RaiseChanged(() => CanceButtonEnable);
         }
      }

        #endregion

   }
}
