using System;

namespace Utils
{
  /// <summary>
  ///  Physical units known to the unit conversion in <see cref="Units"/>.
  /// </summary>
  public enum MUnits
  {
    /// <summary>
    ///  Relative humidity in percent.
    /// </summary>
    RelHumPercent,
    /// <summary>
    ///  Temperature in degree celsius.
    /// </summary>
    TemperatureCels,
    /// <summary>
    ///  Temperature in degree fahrenheit.
    /// </summary>
    TemperatureFahrenheit,
    /// <summary>
    ///  Temperature difference in degree fahrenheit.
    /// </summary>
    TemperatureFahrenheitDiff,
    /// <summary>
    ///  Temperature in Kelvin.
    /// </summary>
    TemperatureKelvin
  }
}
