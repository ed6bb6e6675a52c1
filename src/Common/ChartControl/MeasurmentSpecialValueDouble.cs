namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// A measurement value with a special meaning (overload, clip, NaN...) and the text shown for it.
    /// </summary>
    public class MeasurmentSpecialValueDouble
    {
        public MeasurmentSpecialValueDouble(double value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public double Value { get; private set; }

        public string DisplayText { get; private set; }

        /// <summary>
        /// True when the value is this special value (NaN matches NaN).
        /// </summary>
        public bool EvaluateCondition(double value)
        {
            return value.Equals(Value);
        }
    }
}
