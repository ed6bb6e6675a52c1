/*
 * Returns how many elements the single argument holds, as an atomic value built by
 * Atomic.CreateFromData; an empty argument yields 0.
 */
using Keysight.BenchVue.DataManagerShared;

namespace Keysight.BenchVue.DataManager.Expressions.Functions
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    class length : Function
    {
        protected override int LeastNumParameters
        {
            get { return 1; }
        }

        protected override int MostNumParameters
        {
            get { return 1; }
        }

        public override bool CanCalculateIncrementally
        {
            get { return false; }
        }

        protected override Atomic Evaluate(IBVDataItemReadOnly[] p, IBVDataItemReadOnly[] indep)
        {
            // Only the count is used, so the element type does not matter, no element is read and
            // the independent data is ignored.
            return Atomic.CreateFromData(p[0].NumElements);
        }
    }
}
