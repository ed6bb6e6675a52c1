#region Using directives

using System;

#endregion

namespace Keysight.BenchVue.Common.Resources
{
  /// <summary>
  /// ResourceManager uses this attribute to get the proper resource based on the Culture.
  /// </summary>
  public sealed class CultureNameAttribute : Attribute
  {
    /// <summary>
    /// Getter and setter for the name.
    /// </summary>
    public string Name
    {
      get;
      set;
    }

    /// <summary>
    /// Setup the name of the attribute.
    /// </summary>
    /// <param name="n"></param>
    public CultureNameAttribute( string n )
    {
      // Stores the name as given, null included. Nothing here checks it against known culture
      // names.
      Name = n;
    }
  }
}
