/*
 * Raises the first argument to the power of the second, element by element, after deciding whether
 * each argument is a constant or a variable. A constant first argument is stored in y and sets
 * secondConstant. A constant second argument is stored in x and sets firstConstant. Two constants
 * give a single number. Otherwise the lengths and types are checked, Math.Pow is applied to each
 * element, and the result is a variable whose independent data comes from a variable argument.
 */
using Keysight.BenchVue.DataManager.Expressions;
using Keysight.BenchVue.DataManagerShared;
using System;
using System.Reflection;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    /// <summary>
    /// returns the first value raised to the power of the second value
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class xPowerY : Function
    {
        /// <summary>
        /// Minimum parameters required for Function Class.
        /// </summary>
        protected override int LeastNumParameters
        {
            // Together with MostNumParameters, this requires exactly two arguments: the base, then
            // the exponent.
            get { return 2; }
        }
        /// <summary>
        /// Maximum parameters required for Function Class.
        /// </summary>
        protected override int MostNumParameters
        {
            get { return 2; }
        }

        /// <summary>
        /// Evaluate for xPowerY.
        /// It takes dependent data, independent data.
        /// Then evaluate value of (first dependent value) ^ (second dependent value).
        /// </summary>
        /// <param name="p">dependent parameter of BVDataItemReadOnly type.</param>
        /// <param name="indep">independent parameter of BVDataItemReadOnly type.</param>
        /// <returns>
        /// Atomic type of result of Evaluation.
        /// </returns>
        protected  override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly firstDependent = p[0];
            IBVDataItemReadOnly secondDependent = p[1];
            // indep is null when neither operand is a variable, as in xPowerY(2,3).
            IBVDataItemReadOnly firstIndependent = indep?[0];
            IBVDataItemReadOnly secondIndependent = indep?[1];
            double x = 0;
            double y = 0;
            bool firstConstant = false;
            bool secondConstant = false;

            // A one-element argument counts as a constant only when it has no independent data, so
            // a single-sample variable still takes the variable path.
            if (firstDependent.NumElements == 1 && firstIndependent == null)
            {
                // The value is read as a double, so a fractional constant keeps its fraction.
                y = firstDependent.GetItemAsDouble(0);
                secondConstant = true;
            }

            if (secondDependent.NumElements == 1 && secondIndependent == null)
            {
                x = secondDependent.GetItemAsDouble(0);
                firstConstant = true;
            }

            // Two constants give the single value y^x, with no independent data.
            if (firstConstant && secondConstant)
            {
                // With two constants, xPowerY(2,3) stores y = 2 and x = 3 and returns Math.Pow(2,
                // 3) = 8.
                return Atomic.CreateFromData(Math.Pow(y, x));
            }

            if (!firstConstant && !secondConstant)
            {
                // With two variables, an empty first dependent, second dependent or second
                // independent array gives no result rather than an error.
                if (firstDependent.NumElements == 0
                    || secondDependent.NumElements == 0
                    || secondIndependent.NumElements == 0)
                {
                    return null;
                }

                // All four arrays must share one length because the loop pairs elements by index,
                // so lengths 5 and 4 throw.
                if((firstDependent.NumElements != secondDependent.NumElements)
                    || (firstIndependent.NumElements!=secondIndependent.NumElements)
                    || (firstDependent.NumElements != firstIndependent.NumElements)
                    || (secondDependent.NumElements != secondIndependent.NumElements))
                {
                    throw new InvalidExpressionException(DataManagerShared.DataManagerException.ErrorNumberEnum.degreeOrRadian_IS_NOT_VALID, "Dependent Data and Independent Data should have same number of elements for all variables");
                }

                // The element types must match across the two variables, for both the dependent
                // and the independent data.
                if(firstDependent.TypeOfOneElement != secondDependent.TypeOfOneElement)
                {
                    throw new InvalidExpressionException(DataManagerShared.DataManagerException.ErrorNumberEnum.degreeOrRadian_IS_NOT_VALID, "Type for all channels should be same");
                }

                if(firstIndependent.TypeOfOneElement != secondIndependent.TypeOfOneElement)
                {
                    throw new InvalidExpressionException(DataManagerShared.DataManagerException.ErrorNumberEnum.degreeOrRadian_IS_NOT_VALID, "Type for all channels should be same");
                }
            }
            else if (firstConstant)
            {
                // Here only the second argument is constant, so only the first argument's
                // dependent and independent lengths must agree.
                if(firstDependent.NumElements != firstIndependent.NumElements)
                {
                    throw new InvalidExpressionException(DataManagerShared.DataManagerException.ErrorNumberEnum.degreeOrRadian_IS_NOT_VALID, "Dependent Data and Independent Data should have same number of elements for all variables");
                }
            }
            else
            {
                // Here only the first argument is constant, so the second argument supplies the
                // values and times, and its two lengths must agree.
                if(secondDependent.NumElements != secondIndependent.NumElements)
                {
                    throw new InvalidExpressionException(DataManagerShared.DataManagerException.ErrorNumberEnum.degreeOrRadian_IS_NOT_VALID, "Dependent Data and Independent Data should have same number of elements for all variables");
                }
            }

            // The independent output is held as long values, read with GetItemAsLong from
            // whichever argument is a variable.
            ISpoolableDataArray<double> finalData = SpoolableArrayFactory<double>.CreateWithCapacity(firstDependent.NumElements);
            ISpoolableDataArray<long> indep_time = SpoolableArrayFactory<long>.CreateWithCapacity(firstDependent.NumElements);
            // Only the first argument's element type decides support, so a complex or string first
            // argument throws below.
            if (firstDependent.TypeOfOneElement == typeof(float) 
                || firstDependent.TypeOfOneElement == typeof(long)
                || firstDependent.TypeOfOneElement == typeof(double) 
                || firstDependent.TypeOfOneElement == typeof(int)
                || firstDependent.TypeOfOneElement == typeof(MinMaxAvgDataPoint))
            {
                if (secondConstant)
                {
                    for (long i = 0; i < secondDependent.NumElements; i++)
                    {
                        // The constant base y is raised to each exponent, so y = 2 with exponents
                        // [1, 2, 3] gives [2, 4, 8], with times taken from the second argument.
                        finalData[i] = Math.Pow((double)y, secondDependent.GetItemAsDouble(i));
                        indep_time[i] = secondIndependent.GetItemAsLong(i);
                    }
                }

               else
                {
                    for (long i = 0; i < firstDependent.NumElements; i++)
                    {
                        if (firstConstant)
                        {
                            // Each base is raised to the constant exponent x, so bases [1, 2, 3]
                            // with x = 2 give [1, 4, 9].
                            finalData[i] = Math.Pow(firstDependent.GetItemAsDouble(i), (double)x);
                            indep_time[i] = firstIndependent.GetItemAsLong(i);
                        }

                        else
                        {
                            // Two variables pair by index, so bases [2, 3] with exponents [3, 2]
                            // give [8, 9], with times from the first argument.
                            finalData[i] = Math.Pow(firstDependent.GetItemAsDouble(i), secondDependent.GetItemAsDouble(i));
                            indep_time[i] = firstIndependent.GetItemAsLong(i);
                        }
                    }

                }
            }
            else
            {
                throw new InvalidExpressionException(Keysight.BenchVue.DataManagerShared.DataManagerException.ErrorNumberEnum.TYPE_OF_PARAMETER_IS_NOT_SUPPORTED, "Got an unrecognized data type in the xPowerY() function.");
            }
            // The powers and times are wrapped together as a variable, so the result keeps the
            // variable argument's timing.
            return new VariableReference(new Variable(BVDataItem.CreateDataItem(finalData), BVDataItem.CreateDataItem(indep_time)));

        }
    }
}
