/*
 * Models a command-style automation property that can be set but not read or swept, with its view
 * defaulting to the Set operation. Whatever object is assigned through Value is kept in
 * CurrentValue. It adds nothing to the base ArgMap and restores nothing from one.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
    /// <summary>
    /// CommandBenchVueAutomationProperty
    /// </summary>
    public class CommandBenchVueAutomationProperty : BenchVueAutomationProperty, ICommandBenchVueAutomationProperty
    {
        #region Fields
        private object _currentValue;
        #endregion Fields

        /// <summary>
        /// Holds any object without type checks; since it is not serialized, it lives only in
        /// memory.
        /// </summary>
        public object CurrentValue
        {
            get { return _currentValue; }

            set { _currentValue = value; }
        }

        #region Constructor
        /// <summary>
        /// CommandBenchVueAutomationProperty
        /// </summary>
        public CommandBenchVueAutomationProperty()
            : base()
        {
            SupportsSweep = false;
            SupportsGet = false;
            SupportsSet = true;
            this.DefaultView = BenchVueAutomationPropertyOperations.Set;
            this.PropertyType = BenchVueAutomationPropertyTypes.Command;
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// ToArgMap
        /// </summary>
        /// <returns></returns>
        public override ArgMap ToArgMap()
        {
            return base.ToArgMap();
        }

        /// <summary>
        ///  Builds the present argmap from an input ArgMap
        /// </summary>
        /// <param name="map">source argmap</param>
        public override void PropFromArgMap(ArgMap map)
        {
        }

        /// <summary>
        /// Value passes straight through to CurrentValue with no cast, so any object, including
        /// null, is accepted.
        /// </summary>
        public override object Value
        {
            get
            {
                return this.CurrentValue;
            }
            set
            {
                CurrentValue = value;
            }
        }
        #endregion Methods
    }
}
