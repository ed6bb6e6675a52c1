using Keysight.BenchVue.DataManagerShared;
using System;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Constants
{
    /// <summary>
    /// Facilitates use of the word, PI in a math expression.  It acts as a constant, allowing
    /// the constant statement, PI to be used.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class PI : Constant
    {

        /// <summary>
        /// <value> A double value of PI.</value>
        /// </summary>
        public static double IntrinsicValue
        {
            get
            {
                // Keep this equal to the value returned by Value below.
                return Math.PI;
            }
        }

        /// <summary>
        /// using the DoubleValue class as an Atomic constant, it returns the value of PI.
        /// </summary>
        public override Atomic Value
        {
            // A new DoubleValue is created on every access.
            get { return new DoubleValue(Math.PI); }
        }
    }
}
