using System;
using System.Collections.Generic;
using System.Globalization;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.UI.Controls
{
    /// <summary>
    /// The export file name: the test name ("Datalog" when none is given), then optionally the date
    /// (yyyyMMdd), the time (HHmmss) and the test number (three digits), joined by '_'. Changing the
    /// test name or turning numbering on asks the owner for a fresh number
    /// (LastNumberNeededNotifyChanged). Filename can also be set directly; the next compile replaces it.
    /// </summary>
    public class FilenameModel : ViewModelBase
    {
        public const string DefaultName = "Datalog";

        private bool _IncludeDate;
        private bool _IncludeTime;
        private bool _IncludeTestNumber;
        private string _TestName;
        private string _Filename = DefaultName;

        public event EventHandler LastNumberNeededNotifyChanged;

        /// <summary>Time the date and time parts are taken from (now when not set).</summary>
        public Func<DateTime> Clock = () => DateTime.Now;

        public int LastTestNumber { get; set; }

        public bool IncludeDate
        {
            get { return _IncludeDate; }
            set { _IncludeDate = value; CompileFilename(true); }
        }

        public bool IncludeTime
        {
            get { return _IncludeTime; }
            set { _IncludeTime = value; CompileFilename(true); }
        }

        public bool IncludeTestNumber
        {
            get { return _IncludeTestNumber; }
            set
            {
                _IncludeTestNumber = value;
                CompileFilename(true);
                if (value)
                    RaiseLastNumberNeeded();
            }
        }

        public string TestName
        {
            get { return _TestName; }
            set
            {
                _TestName = value;
                CompileFilename(true);
                RaiseLastNumberNeeded();
            }
        }

        public string Filename
        {
            get { return _Filename; }
            set
            {
                _Filename = value;
                RaiseChanged(() => Filename);
            }
        }

        /// <summary>Builds Filename from the parts; notify raises its change.</summary>
        public void CompileFilename(bool notify)
        {
            var now = Clock();
            var parts = new List<string> { string.IsNullOrEmpty(_TestName) ? DefaultName : _TestName };
            if (_IncludeDate)
                parts.Add(now.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            if (_IncludeTime)
                parts.Add(now.ToString("HHmmss", CultureInfo.InvariantCulture));
            if (_IncludeTestNumber)
                parts.Add(LastTestNumber.ToString("000", CultureInfo.InvariantCulture));
            _Filename = string.Join("_", parts);
            if (notify)
                RaiseChanged(() => Filename);
        }

        /// <summary>Moves to the next test number and rebuilds the name.</summary>
        public void IncrementTestNumber()
        {
            LastTestNumber++;
            CompileFilename(true);
        }

        private void RaiseLastNumberNeeded()
        {
            var handler = LastNumberNeededNotifyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The file name parts as the export dialog edits them. Each edit goes to the model and raises
    /// ExplicitNotifyChanged, so the dialog can check the new name against existing files.
    /// </summary>
    public class FilenameViewModel : ViewModelBase
    {
        private readonly FilenameModel _Model;

        public event EventHandler ExplicitNotifyChanged;

        public FilenameViewModel(FilenameModel model)
        {
            _Model = model;
        }

        public FilenameModel Model
        {
            get { return _Model; }
        }

        public string Filename
        {
            get { return _Model.Filename; }
        }

        public string TestName
        {
            get { return _Model.TestName; }
            set { _Model.TestName = value; Changed(() => TestName); }
        }

        public bool IncludeDate
        {
            get { return _Model.IncludeDate; }
            set { _Model.IncludeDate = value; Changed(() => IncludeDate); }
        }

        public bool IncludeTime
        {
            get { return _Model.IncludeTime; }
            set { _Model.IncludeTime = value; Changed(() => IncludeTime); }
        }

        public bool IncludeTestNumber
        {
            get { return _Model.IncludeTestNumber; }
            set { _Model.IncludeTestNumber = value; Changed(() => IncludeTestNumber); }
        }

        private void Changed<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            RaiseChanged(property);
            RaiseChanged(() => Filename);
            var handler = ExplicitNotifyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
