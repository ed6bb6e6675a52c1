using System;

namespace Keysight.BenchVue.DataManagerShared
{
	/// <summary>
	/// Allows overriding default enum display behavior to display longer strings, component names, etc.
	/// </summary>
	public sealed class UnitEnumDisplayAttribute : Attribute
	{
		/// <summary>Name of the attribute.</summary>
		public string Name { get; set; }

		/// <summary>Abbreviation of the name.</summary>
		public string Abbreviation { get; set; }

		/// <summary>
		/// Allows overriding default enum display behavior to display longer strings, component names, 
		/// etc.
		/// </summary>
		public UnitEnumDisplayAttribute(string n, string a)
		{
			// n becomes Name and a becomes Abbreviation; neither is checked, so null is stored as
			// given.
			Name = n;
			Abbreviation = a;
		}
	}
}
