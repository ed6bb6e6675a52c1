/*
 * Keeps every w-th element of a data item, counting from the w-th, along with the matching
 * elements of its independent data, as a new variable. It takes exactly two arguments: the data
 * and a single positive step. Empty data gives null.
 */
namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    using Keysight.BenchVue.DataManagerShared;

    using System;
    using System.Linq;
    using System.Reflection;

    [Obfuscation(ApplyToMembers=false, Exclude = true)]
    internal class getEveryNthElement : Function
    {
        protected override int LeastNumParameters { get => 2; }

        protected override int MostNumParameters { get => 2; }

        public override bool CanCalculateIncrementally { get => false; }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            IBVDataItemReadOnly data = p[0];
            IBVDataItemReadOnly indexHowOften = p[1];

            if (data.NumElements == 0)
                return null;

            if (indexHowOften.NumElements > 1)
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.INVALID_ARRAY_SLICE,
                    "In getDataAtEvery function, the index value must not be an array.");

            long w = indexHowOften.GetItemAsLong(0);

            if (w <= 0)
                throw new InvalidExpressionException(DataManagerException.ErrorNumberEnum.INVALID_ARRAY_SLICE,
                    "In getDataAtEvery function, the index value must be greater than 0");

            // The mask is true at indices w-1, 2w-1 and so on. For example, w = 3 over 7 elements
            // marks indices 2 and 5. The same mask trims both the data and the independent data,
            // so their elements stay paired.
            using (ISpoolableDataArray<bool> mask = SpoolableArrayFactory<bool>.CreateWithCapacity(data.NumElements / w))
            {
                for (long i = w - 1; i < data.NumElements; i = i + w)
                {
                    mask[i] = true;
                }

                Variable v;

                // Without independent data, the variable gets none.
                if (indep[0] != null)
                    v = new Variable(data.Trim(mask), indep[0].Trim(mask));
                else
                    v = new Variable(data.Trim(mask), null);

                return new VariableReference(v);
            }
        }
    }
}
