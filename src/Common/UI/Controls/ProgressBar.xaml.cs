/*
 * A modal window that shows a ProgressBarViewModel and closes itself when the model reports
 * completion or abort. The model's notifications can arrive on any thread, so they are marshalled
 * to the UI thread before the result is set.
 */
using Keysight.BenchVue.Common.TypeSystem;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Keysight.BenchVue.Common.UI.Controls
{
	/// <summary>
	/// Interaction logic for ProgressBar.xaml
	/// </summary>
	public partial class ProgressBar : BenchVueDialogWindow
	{
      public ProgressBar(ProgressBarViewModel oViewModel)
		{
			InitializeComponent();
         this.BenchVueDialogButton = BenchVueDialogButtonOptions.None;
         this.ViewModel = oViewModel;
         ViewModel.UpdateDialogResultEvent += ViewModel_UpdateDialogResultEvent;
		}
      private void ViewModel_UpdateDialogResultEvent(enumTaskProgressStatusID eID, ref TaskProgressStatus oStatus)
      {
         int currentStatus = (int)oStatus.ResultedData;
          
         // Invoke blocks the notifying thread until the UI thread has run this code. An
         // eErrorReported notification matches neither branch, so the window stays open to show
         // the error. The handler is detached before Close so a closed window gets no later calls.
         Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(delegate ()
         {
            if (eID == enumTaskProgressStatusID.eCompleted)
            {
               this.DialogResult = true;
               ViewModel.UpdateDialogResultEvent -= ViewModel_UpdateDialogResultEvent;
               this.Close();
            }
            if (eID == enumTaskProgressStatusID.eAborted)
            {
               this.DialogResult = false;
               ViewModel.UpdateDialogResultEvent -= ViewModel_UpdateDialogResultEvent;
               this.Close();
            }
         }
         ));
      }

      public ProgressBarViewModel ViewModel
      {
        get 
        {
           return (DataContext != null) ? this.DataContext as ProgressBarViewModel : null;
        }
        set
        {
           this.DataContext= value;
        }
      }

      private void BenchVueDialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
      {
         // Marks every key as handled, so no key press reaches the window's own handling.
         e.Handled = true;
      }
   }
}
