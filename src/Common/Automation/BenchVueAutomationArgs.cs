/*
 * Carries an automation property together with a design-time flag; the constructor stores both in
 * public fields.
 */
namespace Keysight.BenchVue.Common.Automation
{
    public class BenchVueAutomationArgs
    {
        public IBenchVueAutomationProperty Property;
        public bool DesignTime;

        public BenchVueAutomationArgs(IBenchVueAutomationProperty prop, bool designTime)
        {
            this.Property = prop;
            this.DesignTime = designTime;
        }
    }
}
