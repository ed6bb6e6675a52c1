/*
 * Holds a set of export choices as bindable flags, and a small animator that moves a double toward
 * a target on a background worker. Each flag setter stores its value and then calls RaiseChanged
 * for that property. The constructor sets the defaults, and Clone gives an independent copy. For
 * the animator, the caller builds it with a target and a start value and may set Duration. The
 * caller then subscribes to its events and calls Start. DoWork steps CurrentValue every 25 ms, and
 * each step reaches AnimationProgressed through ProgressChanged; AnimationComplete fires when the
 * worker ends, and TryCancel ends the loop early.
 */
using System;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// Most data formats pair a choice flag with an Enabled flag, for example Excel and
    /// ExcelEnabled, so a format can be made available or unavailable apart from whether it is
    /// chosen.
    /// </summary>
    public class BottomRibbonExportOptions : ViewModelBase
    {
        #region *** Screen shot fields  ***
        private bool _ScreenShot;
        // New option 11/14
        private bool _ScreenShot_File;
        private bool _Data_File;
        private bool _ScreenShot_Email;
        private bool _ScreenShot_Word;
        private bool _ScreenShot_Midas;
        #endregion
        #region *** Data Measurements Matlab Excel Word  ***
        private bool _Data;
        private bool _Measurements;
        private bool _Matlab;
        private bool _MatlabEnabled;
        private bool _Excel;
        private bool _ExcelEnabled;
        private bool _Word;
        private bool _WordEnabled;
        private bool _CSV;
        private bool _CSVEnabled; //always enabled for now
        private bool _HDF5;
        private bool _Midas;
        private bool _MidasEnabled;
        #endregion
        #region *** Screenshot ***
        public bool ScreenShot
        {
          get
            {
                return _ScreenShot;
            }
            set
            {
                _ScreenShot = value;
                // Called on every set, even when the new value equals the old one.
                RaiseChanged(() => ScreenShot);
            }
        }

        // New option 11/14
        public bool ScreenShot_File
        {
          get
            {
                return _ScreenShot_File;
            }
            set
            {
                _ScreenShot_File = value;
                RaiseChanged(() => ScreenShot_File);
            }
        }
        // New option 11/14
        public bool Data_File
        {
          get
            {
                return _Data_File;
            }
            set
            {
                _Data_File = value;
                RaiseChanged(() => Data_File);
            }
        }
        public bool ScreenShot_Email
        {
          get
            {
                return _ScreenShot_Email;
            }
            set
            {
                _ScreenShot_Email = value;
                RaiseChanged(() => ScreenShot_Email);
            }
        }

        public bool ScreenShot_Word
        {
          get
            {
                return _ScreenShot_Word;
            }
            set
            {
                _ScreenShot_Word = value;
                RaiseChanged(() => ScreenShot_Word);
            }
        }
        public bool ScreenShot_Midas
        {
          get
            {
                return _ScreenShot_Midas;
            }
            set
            {
                _ScreenShot_Midas = value;
                RaiseChanged(() => ScreenShot_Midas);
            }
        }
        #endregion
        #region *** Data Measurements Matlab Excel Word  ***
        public bool Data
        {
          get
            {
                return _Data;
            }
            set
            {
                _Data = value;
                RaiseChanged(() => Data);
            }
        }
        public bool Measurements
        {
          get
            {
                return _Measurements;
            }
            set
            {
                _Measurements = value;
                RaiseChanged(() => Measurements);
            }
        }
        public bool Matlab
        {
          get
            {
                return _Matlab;
            }
            set
            {
                _Matlab = value;
                RaiseChanged(() => Matlab);
            }
        }
        public bool MatlabEnabled
        {
          get
            {
                return _MatlabEnabled;
            }
            set
            {
                _MatlabEnabled = value;
                RaiseChanged(() => MatlabEnabled);
            }
        }
        public bool Excel
        {
          get
            {
                return _Excel;
            }
            set
            {
                _Excel = value;
                RaiseChanged(() => Excel);
            }
        }
        public bool ExcelEnabled
        {
          get
            {
                return _ExcelEnabled;
            }
            set
            {
                _ExcelEnabled = value;
                RaiseChanged(() => ExcelEnabled);
            }
        }
        public bool Word
        {
          get
            {
                return _Word;
            }
            set
            {
                _Word = value;
                RaiseChanged(() => Word);
            }
        }
        public bool WordEnabled
        {
          get
            {
                return _WordEnabled;
            }
            set
            {
                _WordEnabled = value;
                RaiseChanged(() => WordEnabled);
            }
        }
        public bool CSV
        {
          get
            {
                return _CSV;
            }
            set
            {
                _CSV = value;
                RaiseChanged(() => CSV);
            }
        }
        public bool CSVEnabled //always enabled for now
        {
          get
            {
                return _CSVEnabled;
            }
            set
            {
                _CSVEnabled = value;
                RaiseChanged(() => CSVEnabled);
            }
        }
        public bool HDF5
        {
            get
            {
                return _HDF5;
            }
            set
            {
                _HDF5 = value;
                RaiseChanged(() => HDF5);
            }
        }

        
        public bool Midas
        {
            get { return _Midas; }
            set { _Midas = value; RaiseChanged(() => Midas); }
        }

        public bool MidasEnabled
        {
            get { return _MidasEnabled; }
            set { _MidasEnabled = value; RaiseChanged(() => MidasEnabled); }
        }
        #endregion
        public BottomRibbonExportOptions()
        {
            // The chained assignment sets HDF5 to true first, and that same true is then assigned
            // to CSVEnabled.
            CSVEnabled = HDF5 = true;
            CSV = true;
            WordEnabled = true;
            Word = true;
            ExcelEnabled = true;
            Excel = true;
            MatlabEnabled = true;
            Matlab = true;
            Data = true;
            Measurements = true;
            Data_File = true;
            ScreenShot_File = true;
            ScreenShot_Email = true;
            ScreenShot = true;
            // Word screenshots, and everything about Midas, start off; every other flag starts on.
            ScreenShot_Word = false;
            MidasEnabled = false;
            Midas = false;
            ScreenShot_Midas = false;
        }

        /// <summary>
        /// Every field declared here is a bool, so the copy's flags can change without touching the
        /// original's.
        /// </summary>
        public BottomRibbonExportOptions Clone()
        {
            return (BottomRibbonExportOptions)MemberwiseClone();
        }
    }



    #region **********************Animator***************



    public class CodeBehindAnimator
    {
        /// <summary>
        /// The DoWork loop runs only while this is true; Start sets it and TryCancel clears it.
        /// </summary>
        private bool MoveToTarget;
        private bool Success;
        private System.ComponentModel.BackgroundWorker AnimationWorker;
        /// <summary>
        /// TargetValue, CurrentValue and StartValue are read on the worker thread while the loop
        /// runs.
        /// </summary>
        public double TargetValue;
        public double CurrentValue;
        public object AnimatedObject;
        public double StartValue;

        /// <summary>
        /// NaN selects easing, where each tick removes a third of the remaining gap. Any other
        /// value is read as milliseconds against the 25 ms tick and gives a fixed step per tick.
        /// </summary>
        public double Duration = double.NaN;

        public event System.EventHandler<CodeBehindAnimationArgs> AnimationProgressed;
        public event System.EventHandler<CodeBehindAnimationArgs> AnimationComplete;

        public CodeBehindAnimator(double target, double start)
        {
            TargetValue = target;
            CurrentValue = StartValue = start;
            AnimationWorker = new System.ComponentModel.BackgroundWorker();
            AnimationWorker.DoWork += AnimationWorker_DoWork;
            AnimationWorker.WorkerReportsProgress = true;
            AnimationWorker.ProgressChanged += AnimationWorker_ProgressChanged;
            AnimationWorker.RunWorkerCompleted += AnimationWorker_RunWorkerCompleted;
            AnimationWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The event carries TargetValue, not CurrentValue. Success is true when the loop got
        /// within 1 of the target, and stays false for a first run that was cancelled before that.
        /// </summary>
        private void AnimationWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (AnimationComplete != null)
                AnimationComplete(this, new CodeBehindAnimationArgs(TargetValue, Success));
            
        }

        /// <summary>
        /// e.UserState is the boxed double that DoWork passed to ReportProgress, so the cast is an
        /// unboxing.
        /// </summary>
        private void AnimationWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (AnimationProgressed != null)
                AnimationProgressed(this, new CodeBehindAnimationArgs((double)e.UserState));
        }
        /// <summary>
        /// The loop tests both flags only at the top, so a tick already underway still finishes and
        /// reports before the worker stops.
        /// </summary>
        public void TryCancel()
        {
            MoveToTarget = false;
            AnimationWorker.CancelAsync();
        }
        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is still
        /// busy, so a second Start must wait for AnimationComplete.
        /// </summary>
        public void Start()
        {
            MoveToTarget = true;
            AnimationWorker.RunWorkerAsync();
        }

        private void AnimationWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (MoveToTarget && !AnimationWorker.CancellationPending)
            {
                // Easing example: with start 0 and target 100, delta is -33.3, so the value goes
                // 33.3, 55.6, 70.4 and so on. After about 12 ticks (about 300 ms) the gap is under
                // 1.
                double delta = (CurrentValue - TargetValue) / 3d;

                if (!Double.IsNaN(Duration))
                {
                    // This step is the same on every tick, except that it never passes the target.
                    // For example, start 0, target 100 and Duration 250 give 10 ticks of +10.
                    delta = (StartValue - TargetValue) / (Duration / 25d);
                    if (Math.Abs(delta) > Math.Abs(CurrentValue - TargetValue))
                        delta = CurrentValue - TargetValue;
                }

                // delta has the sign of current minus target, so subtracting it always moves the
                // value toward the target.
                CurrentValue = CurrentValue - delta;

                // -------------------- update view in realtime ------------
                AnimationWorker.ReportProgress(0, CurrentValue);
                // -------------------- update view in realtime ------------
                System.Threading.Thread.Sleep(25);
                // The test runs after the sleep, so the last in-between value is shown for one
                // full tick before the exact target is reported.
                if (IsClose(TargetValue, CurrentValue))
                {
                    Success = true;
                    // Show effect with no delay
                    AnimationWorker.ReportProgress(0, TargetValue);
                    MoveToTarget = false;
                }
            }
        }

        private bool IsClose(double a, double b)
        {
            // The cast truncates toward zero, so any gap under 1 counts as close. For example,
            // 99.2 against 100 gives 0.8, which truncates to 0, while 98.9 gives 1.1, which
            // truncates to 1 and keeps the loop going.
            if ((int)Math.Abs(a - b) == 0)
                return true;
            else
                return false;
        }
    }

    public class CodeBehindAnimationArgs : System.EventArgs
    {
        public double NewValue;
        public bool Success;

        /// <summary>
        /// Used for progress reports, where Success keeps its default of false.
        /// </summary>
        public CodeBehindAnimationArgs(double value)
        {
            NewValue = value;
        }

        public CodeBehindAnimationArgs(double value, bool suc)
        {
            NewValue = value;
            Success = suc;
        }

    }
    #endregion
}
