/*
 * Raises 10 to the power of every element, returning a double array for real numeric inputs and a
 * Complex array for complex inputs. Only the single data argument is read. The independent data is
 * not inspected and there is no emptiness check, so empty input just runs the loops zero times.
 */
using System;
using Keysight.BenchVue.DataManagerShared;
using System.Numerics;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class tenRaiseToPower : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get
            {
                return 1;
            }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            var dependent = p[0];
            Atomic result = null;

            if (dependent.TypeOfOneElement == typeof(float) || dependent.TypeOfOneElement == typeof(long) || dependent.TypeOfOneElement == typeof(double) || dependent.TypeOfOneElement == typeof(int) || dependent.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                var newDependent = SpoolableArrayFactory<double>.CreateWithCapacity(dependent.NumElements);

                for (long i = 0; i < dependent.NumElements; i++)
                {
                    // For example, 2 gives 100 and -1 gives 0.1; exponents above about 308
                    // overflow to positive infinity.
                    newDependent[i] = Math.Pow(10, dependent.GetItemAsDouble(i));
                }
                result = Atomic.CreateFromData(newDependent);
            }
            else if (dependent.TypeOfOneElement == typeof(Complex))
            {
                var newDependent = SpoolableArrayFactory<Complex>.CreateWithCapacity(dependent.NumElements);
                for (long i = 0; i < dependent.NumElements; i++)
                {
                    // Complex.Pow(10, a + bi) equals 10^a times (cos(b ln 10) + i sin(b ln 10)),
                    // so a purely real exponent of 2 still gives 100.
                    newDependent[i] = Complex.Pow(10, dependent.GetItemAsComplex(i));
                    var temp1 = newDependent[i].Real;
                    var temp2 = newDependent[i].Imaginary;
                    // Each NaN component is replaced separately by negative infinity. Complex is
                    // immutable, so the corrected parts are rebuilt into a new value before it is
                    // stored.
                    if (Double.IsNaN(newDependent[i].Real))
                    {
                        temp1 = Double.NegativeInfinity;
                    }
                    if (Double.IsNaN(newDependent[i].Imaginary))
                    {
                        temp2 = Double.NegativeInfinity;
                    }

                    var tmpDbl = new Complex(temp1, temp2);
                    newDependent[i] = tmpDbl;
                }

                result = Atomic.CreateFromData(newDependent);
            }
            else
            {
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.TypeUnknown, "Got an unrecognized data type in the power() function.");
            }
            return result;
        }
    }
}
