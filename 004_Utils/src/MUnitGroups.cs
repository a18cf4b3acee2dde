using System;

namespace Utils
{
  /// <summary>
  ///  Groups of units that convert into each other through one base unit.
  /// </summary>
  public enum MUnitGroups
  {
    /// <summary>
    ///  Temperature units, base unit degree celsius.
    /// </summary>
    Temperature,
    /// <summary>
    ///  Humidity units, base unit percent relative humidity.
    /// </summary>
    Humidity
  }
}
