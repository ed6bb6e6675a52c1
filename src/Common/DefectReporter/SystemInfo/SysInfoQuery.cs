namespace Keysight.BenchVue.Common.DefectReporter.SystemInfo
{
    using System;

    using Core;

    /// <summary>
    /// Defines a system query to use when gathering system information.
    /// </summary>
    internal class SysInfoQuery : Disposable
    {
        /// <summary>
        /// All fields are readonly, so a query is fixed once constructed.
        /// </summary>
        private readonly string _name;
        private readonly string _queryText;
        private readonly bool _useNameAsDisplayField;

        /// <summary>
        /// Initializes a new instance of the <see cref="SysInfoQuery"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="query">The query.</param>
        /// <param name="useNameAsDisplayField">if set to <c>true</c> [use name as display field].</param>
        public SysInfoQuery(String name, String query, Boolean useNameAsDisplayField)
        {
            _name = name;
            _useNameAsDisplayField = useNameAsDisplayField;
            // Holds a WMI class name such as Win32_ComputerSystem, as SysInfoQueries passes it.
            _queryText = query;
        }

        /// <summary>
        /// Gets the display field.
        /// </summary>
        /// <value>The display field.</value>
        public String DisplayField
        {
            get
            {
                // Name and Caption are WMI property names. The flag picks which one labels each
                // result.
                return _useNameAsDisplayField ? "Name" : "Caption";
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public String Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the query text.
        /// </summary>
        /// <value>The query text.</value>
        public String QueryText
        {
            get
            {
                return _queryText;
            }
        }
    }
}
