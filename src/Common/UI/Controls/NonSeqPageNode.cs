/*
 * A plain holder for a step number and an optional tooltip text; the one-argument constructor
 * leaves the tooltip null, and both values can change after construction.
 */
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public class NonSeqPageNode
    {
        private int _stepNumber = 0;
        /// <summary>
        /// Stays null unless the two-argument constructor or the setter supplies text.
        /// </summary>
        private string _toolTipText = null;

        public NonSeqPageNode(int stepNumber)
        {
            this.StepNumber = stepNumber;
        }

        public NonSeqPageNode(int stepNumber, string strTooltip)
        {
            this.StepNumber = stepNumber;
            this.StepNumberTooltip = strTooltip;
        }

        public int StepNumber
        {
            get
            {
                return _stepNumber;
            }
            set
            {
                _stepNumber = value;
            }
        }

        public string StepNumberTooltip
        {
            get
            {
                return _toolTipText;
            }
            set
            {
                _toolTipText = value;
            }
        }
    }
}
