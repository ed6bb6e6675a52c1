using Keysight.BenchVue.DataManagerShared;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Constants
{
    /// <summary>
    /// Facilitates use of the word, TRUE in a math expression.  It acts as a constant, allowing
    /// the constant statement, TRUE to be used.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class TRUE : Constant
    {

        /// <summary>
        ///  <value> An Intrinsic value of true.</value>
        /// </summary>
        public static int IntrinsicValue
        {
            get
            {
                // Keep this equal to the value returned by Value below.
                return 1;
            }
        }

        /// <summary>
        /// using the IntValue class as an Atomic constant, it returns a value of true.
        /// </summary>
        public override Atomic Value
        {
            // A new IntValue is created on every access.
            get { return new IntValue(1); }
        }
    }
}
