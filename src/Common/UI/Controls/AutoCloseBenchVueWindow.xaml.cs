/*
 * Shows a titled message dialog that closes itself a set time after it loads. The title goes to
 * both DialogTitle and the window Title, and the interval in milliseconds drives a one-shot
 * System.Timers.Timer.
 */
using System;
using System.Timers;
using System.Windows;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Interaction logic for AutoCloseBenchVueWindow.xaml
    /// </summary>
    public partial class AutoCloseBenchVueWindow : BenchVueDialogWindow
    {
        private string _title;
        private string _message;
        private double _interval;

        public AutoCloseBenchVueWindow(string title, string message, double interval)
        {
            InitializeComponent();
            _title = title;
            _message = message;
            _interval = interval;
            DialogTitle = base.Title = _title;
            messageTextBlock.Text = message;
        }

        private void BenchVueDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // AutoReset false makes the timer fire once.
            Timer timeoutTimer = new Timer { Interval = _interval, AutoReset = false };
            timeoutTimer.Elapsed += new ElapsedEventHandler(timeoutTimer_Elapsed);
            timeoutTimer.Start();
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so Close is marshalled onto the window's
        /// dispatcher.
        /// </summary>
        private void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                Close();
            }));
        }
    }
}
