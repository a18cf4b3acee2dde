using System;

namespace Utils
{
  /// <summary>
  ///  Converts the units of one MUnitGroup to and from the group's base unit.
  /// </summary>
  public interface IUnitConversion
  {
    /// <summary>
    ///  Returns the base unit of the group of the given unit.
    /// </summary>
    MUnits GetBaseUnit(MUnits unit);

    /// <summary>
    ///  Converts a value in sourceUnit into the base unit.
    /// </summary>
    double ValueToBase(MUnits sourceUnit, double value);

    /// <summary>
    ///  Converts a value in the base unit into targetUnit.
    /// </summary>
    double BaseToValue(MUnits targetUnit, double valueInBaseUnit);
  }
}
