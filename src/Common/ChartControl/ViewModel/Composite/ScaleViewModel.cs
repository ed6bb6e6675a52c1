/*
 * Holds one scale step as a number, a unit and a display label, rebuilding the label whenever
 * Value is set. CreateLabel uses the FormatScaleCustom delegate when one is assigned; otherwise
 * FormatUtilities.FormatNumber formats the number with the unit followed by " /". ValueToUI writes
 * the same backing number but only raises a notice for Value and leaves the label as it was.
 * Equality and hash code use Value alone, so scales that differ only in unit or label count as
 * equal.
 */
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl.ViewModel.Composite
{
    public class ScaleViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Takes numerical value and unit as inputs and returns a customized label
        /// </summary>
        public delegate string FormatScaleCustomDelegate(double value, string unit);
        /// <summary>
        /// Read on every label rebuild, so assigning it later affects only labels built after that.
        /// </summary>
        public FormatScaleCustomDelegate FormatScaleCustom;

        double _Value;
        string _Label;
        string _Unit;

        #endregion

        #region Properties

        /// <summary>
        /// Setting this rebuilds Label from the current Unit and delegate; the only change notice
        /// raised is Label's, not Value's.
        /// </summary>
        public double Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                Label = CreateLabel(Value, Unit);
            }
        }

        /// <summary>
        /// Writes the number without rebuilding Label, so the label stays stale until Value is set
        /// or Construct rebuilds it.
        /// </summary>
        public double ValueToUI
        {
            get { return _Value; }
            set
            {
                _Value = value;
                RaiseChanged(() => Value);
            }
        }

        public string Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                RaiseChanged(() => Label);
            }
        }

        public string Unit
        {
            get { return _Unit; }
            set
            {
                _Unit = value;
                RaiseChanged(() => Unit);
            }
        }

        #endregion

        #region System.Object Overrides

        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// Exact double comparison on Value only, matching GetHashCode, so values that differ by
        /// rounding are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ScaleViewModel && ((ScaleViewModel)obj).Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Value at 0 and Label null, so ToString returns null until Value is set.
        /// </summary>
        public ScaleViewModel()
        {

        }

        public ScaleViewModel(double value, FormatScaleCustomDelegate formatDelegate = null)
        {
            Construct(value, null, formatDelegate);
        }

        public ScaleViewModel(double value, string unit, FormatScaleCustomDelegate formatDelegate = null)
        {
            Construct(value, unit, formatDelegate);
        }

        /// <summary>
        /// ValueToUI is used so no label is built before Unit and the delegate are in place; the
        /// single CreateLabel at the end then sees both.
        /// </summary>
        private void Construct(double value, string unit, FormatScaleCustomDelegate formatDelegate = null)
        {

            ValueToUI = value;
            Unit = unit;
            FormatScaleCustom = formatDelegate;

            Label = CreateLabel(Value, Unit);
        }

        protected virtual string CreateLabel(double value, string unit)
        {
            if (FormatScaleCustom != null)
                return FormatScaleCustom(value, unit);

            return FormatUtilities.FormatNumber(value, 3, false, unit + " /", true, true);
        }

        #endregion
    }
}
