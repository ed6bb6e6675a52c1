/*
 * Wraps a StringBuilder supplied by the caller and exposes its text as a report. Two reports are
 * equal when their current texts match, and disposal drops the builder reference.
 */
using System.Text;

namespace Keysight.BenchVue.Common.DefectReporter.Core
{
    /// <summary>
    /// This abstracts an actual Defect Report.  The majority of the work
    /// is done through a DefectReportCreator object.
    /// </summary>
    internal class DefectReport : Disposable
    {
        private StringBuilder _reportString;
        public DefectReport(StringBuilder stringBuilder)
        {
            // The builder is stored by reference, so text the caller appends later still shows up
            // in ToString and in Equals.
            this._reportString = stringBuilder;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DefectReport;
            // A null argument or one that is not a DefectReport gives false; otherwise the two
            // texts are compared.
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            return this._reportString.GetHashCode();
        }

        public override string ToString()
        {
            return this._reportString.ToString();
        }

        protected override void DisposeManagedResources()
        {
            this._reportString = null;
            base.DisposeManagedResources();
        }

        private bool Equals(DefectReport obj)
        {
            return object.Equals(obj._reportString.ToString(), this._reportString.ToString());
        }
    }


}
