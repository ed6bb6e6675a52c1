using System;

namespace Keysight.BenchVue.DataManager.HDF5Interface
{
    /// <summary>
    /// Names the identifier written to, and looked for in, the HDF5 group of a data manager item type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class HDF5IdentifierAttribute : Attribute
    {
        public HDF5IdentifierAttribute(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; private set; }
    }
}
