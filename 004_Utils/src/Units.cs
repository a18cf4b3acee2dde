using System;

namespace Utils
{
  /// <summary>
  ///  For handling physical units.
  /// </summary>
  /// Support for different physical unit systems (ie. metric, US, imp) can easily added to this 
  /// infracture without the need to modifiy any existing code! Units of different MUnitGroup
  /// derive from different metric (ie. temperature has offset while degress of longitude haf not,
  /// this has to be taken into account when deriving a new unit).
  public static class Units
  {
    /// <summary>
    ///  Provides functions for classes and enums used in unit conversion.
    /// </summary>
    public static class Conversion
    {
      /// <summary>
      ///  Returns the MUnitGroup of the given unit.
      /// </summary>
      /// <param name="unit"> Unit to get MUnitGroup for.</param>
      /// <returns> The group of this unit. </returns>
      /// <exception cref="System.ArgumentException"> This exception is thrown when the 
      /// passed Unit is unknown. </exception>
      public static MUnitGroups GetUnitGroup(MUnits unit)
      {
        // Every unit must be listed here: GetConversionClass, GetBaseUnit, ValueToBase,
        // BaseToValue and UnitToUnit all start from this group, and an unlisted unit throws
        // ArgumentException. A new unit also needs cases in its group's converter and in
        // UnitString.ToString.
        switch (unit)
        {
          case MUnits.RelHumPercent:
            return MUnitGroups.Humidity;

          case MUnits.TemperatureCels:
          case MUnits.TemperatureFahrenheit:
          case MUnits.TemperatureFahrenheitDiff:
          case MUnits.TemperatureKelvin:
            return MUnitGroups.Temperature;
            
          default:
            throw new ArgumentException();
        }
      }

      /// <summary>
      ///  Creates an instance of IUnitConversion class being specialised to unit conversion
      ///  of units of the same MUnitGroup for the MUnitGroup of the specified unit.
      /// </summary>
      /// <param name="unit"> Unit used to get MUnitGroup for which a class is want.</param>
      /// <returns> The instance of IUnitConversion being specialised to handle unit conversion
      /// of units of the same MUnitGroup as the specified unit. </returns>
      private static IUnitConversion GetConversionClass(MUnits unit)
      {
        // A new converter is created on each call; the converters hold no state, so nothing is
        // shared between calls.
        switch (GetUnitGroup(unit))
        {
          case MUnitGroups.Temperature:
            return new TemperatureConv();
          case MUnitGroups.Humidity:
            return new HumidityConf();
          default:
            // Reached only for a group that GetUnitGroup can return but that has no converter
            // here.
            throw new ArgumentException("Unknown MUnitGroup! ", "unit");
        }
      }

      /// <summary>
      ///  Retrieves the base unit for the given source unit.
      /// </summary>
      /// <param name="unit"> Sourxce unit to get the base unit for.</param>
      /// <returns> The base unit of the given source unit. </returns>
      /// <exception cref="System.ArgumentException"> This exception is thrown when the 
      /// passed Unit is unknown. </exception>
      public static MUnits GetBaseUnit(MUnits unit)
      {
        return GetConversionClass(unit).GetBaseUnit(unit);
      }

      /// <summary>
      ///  Converts the given temperature value from the specified temperature unit
      /// into the base unit of units of the same MUnitGroup as the source unit.
      /// </summary>
      /// <param name="sourceUnit"> Unit of source. </param>
      /// <param name="value"> The value in sourceUnit. </param>
      /// <returns> The given value in the units base unit. </returns>
      /// <exception cref="System.ArgumentException"> This exception is thrown when the 
      /// passed Unit is unknown. </exception>
      public static double ValueToBase(MUnits sourceUnit, double value)
      {
        return GetConversionClass(sourceUnit).ValueToBase(sourceUnit, value);
      }

      /// <summary>
      ///  Converts the given temperature value from the base unit of units of the same 
      /// MUnitGroup as the target unit into the target unit.
      /// </summary>
      /// <param name="targetUnit"> The target unit. </param>
      /// <param name="valueInBaseUnit"> Value in base units. </param>
      /// <returns> The temperature in the target unit. </returns>
      /// <exception cref="System.ArgumentException"> This exception is thrown when the 
      /// passed Unit is unknown. </exception>
      public static double BaseToValue(MUnits targetUnit, double valueInBaseUnit)
      {
        return GetConversionClass(targetUnit).BaseToValue(targetUnit, valueInBaseUnit);
      }

      // helper function
      public static double FromToBase(MUnits unit, double value, bool toBase)
      {
        if (toBase)
          return ValueToBase(unit, value);
        else
          return BaseToValue(unit, value);
      }

      public static double UnitToUnit(double sourceVal, MUnits sourceUnit, MUnits targetUnit)
      {
        // Equal units return at once without lookup, so even a unit unknown to GetUnitGroup passes
        // through unchanged.
        if (sourceUnit == targetUnit)
          return sourceVal;
        else
        {
          // Both groups are resolved before any conversion: an unknown unit throws
          // ArgumentException, while units of different groups throw a plain Exception.
          MUnitGroups sgroup = GetUnitGroup(sourceUnit);
          MUnitGroups tgroup = GetUnitGroup(targetUnit);
          if (sgroup != tgroup)
            throw new Exception("sourceUnit and targetUnit are not in the same MUnitGroup!");

          // first convert to base unit
          double baseVal = ValueToBase(sourceUnit, sourceVal);

          // then convert to target unit
          double tVal = BaseToValue(targetUnit, baseVal);

          // Example: 212 °F to Kelvin goes (212 - 32) / 1.8 = 100 °C in base, then 100 + 273.15 =
          // 373.15 K.
          return tVal;
        }
      }
    }

    /// <summary>
    /// Humidity has a single unit, so both directions are the identity; any other unit throws
    /// ArgumentException.
    /// </summary>
    public class HumidityConf : IUnitConversion
    {
      public MUnits GetBaseUnit(MUnits unit)
      {
        return MUnits.RelHumPercent;
      }

      public double ValueToBase(MUnits sourceUnit, double value)
      {
        switch (sourceUnit)
        {
          case MUnits.RelHumPercent:
            return value;
          default:
            throw new ArgumentException();
        }
      }

      public double BaseToValue(MUnits targetUnit, double valueInBaseUnit)
      {
        switch (targetUnit)
        {
          case MUnits.RelHumPercent:
            return valueInBaseUnit;

          default:
            throw new ArgumentException();
        }
      }
    }

    /// <summary>
    /// All temperature units convert through Celsius. TemperatureFahrenheitDiff converts
    /// differences without the 32 offset, yet shares the group with absolute units, so UnitToUnit
    /// converts between them: 50 °F gives 10 °C and then 18.
    /// </summary>
    public class TemperatureConv : IUnitConversion
    {
      /// <summary>
      /// Celsius is the base of the temperature group; the argument is not inspected.
      /// </summary>
      public MUnits GetBaseUnit(MUnits unit)
      {
        return MUnits.TemperatureCels;
      }

      public double ValueToBase(MUnits sourceUnit, double value)
      {
        switch (sourceUnit)
        {
          case MUnits.TemperatureCels:
            return value;
          case MUnits.TemperatureFahrenheit:
            return Temperature.FahrToCels(value);
          case MUnits.TemperatureFahrenheitDiff:
            return Temperature.FahrDiffToCels(value);
          case MUnits.TemperatureKelvin:
            return Temperature.KelvinToCels(value);

          default:
            throw new ArgumentException();
        }
      }

      public double BaseToValue(MUnits targetUnit, double valueInBaseUnit)
      {
        switch (targetUnit)
        {
          case MUnits.TemperatureCels:
            return valueInBaseUnit;
          case MUnits.TemperatureFahrenheit:
            return Temperature.CelsToFahr(valueInBaseUnit);
          case MUnits.TemperatureFahrenheitDiff:
            return Temperature.CelsToFahrDiff(valueInBaseUnit);
          case MUnits.TemperatureKelvin:
            return Temperature.CelsToKelvin(valueInBaseUnit);
          
          default:
            throw new ArgumentException();
        }
      }
    }

    /// <summary>
    ///  Provides functions for units of the temperature MUnitGroup.
    /// </summary>
    public static class Temperature
    {
      /// <summary>
      ///  Temperature of absolute zero (point with no disorder).
      /// </summary>
      public const double AbsoluteZero = -273.15; // in degree celsisu

      /// <summary>
      /// 1.8 is the size of one Celsius degree in Fahrenheit degrees; differences use only this
      /// factor, absolute values also FahrOffset.
      /// </summary>
      private const double FahrFak = 1.8;
      private const double FahrOffset = 32;

      /// <summary>
      ///  Converts a degree celsius temperature into a temperature measured in Kelvin.
      /// </summary>
      /// <param name="cels"> Degree celsius temperature to convert. </param>
      /// <returns> Temperature measured in Kelvin. </returns>
      public static double CelsToKelvin(double cels)
      {
        // Equals cels - AbsoluteZero; KelvinToCels uses AbsoluteZero, so both must use the same
        // value to round-trip: 0 °C gives 273.15 K.
        return 273.15 + cels;
      }
      /// <summary>
      ///  Converts a temperature measured in Kelvin into a degree celsius temperature.
      /// </summary>
      /// <param name="kelvin"> Temperature measured in Kelvin to convert. </param>
      /// <returns> Degree celsius temperature. </returns>
      public static double KelvinToCels(double kelvin)
      {
        return kelvin + AbsoluteZero;
      }

      /// <summary>
      ///  Converts a degree fahrenheit temperature into a degree celsius temperature.
      /// </summary>
      /// <param name="fahr"> Temperature in degree fahrenheit. </param>
      /// <returns> temperature measured in degree celsius.. </returns>
      public static double FahrToCels(double fahr)
      {
        // The offset is removed before scaling: 98.6 °F gives (98.6 - 32) / 1.8 = 37 °C.
        return (fahr - FahrOffset) / FahrFak;
      }
      /// <summary>
      ///  Converts a degree celsius temperature into a degree fahrenheit temperature.
      /// </summary>
      /// <param name="cels"> Temperature in degree celsius. </param>
      /// <returns> Temperature measured in degree fahrenheit. </returns>
      public static double CelsToFahr(double cels)
      {
        return cels * FahrFak + FahrOffset;
      }

      /// <summary>
      ///  Converts a degree celsius difference into a degree fahrenheit difference.
      /// </summary>
      /// <param name="cels"> Difference in degree celsius. </param>
      /// <returns> Difference measured in degree fahrenheit. </returns>
      public static double CelsToFahrDiff(double cels)
      {
        return cels * FahrFak;
      }
      /// <summary>
      ///  Converts a degree fahrenheit difference into a degree celsius difference.
      /// </summary>
      /// <param name="fahrDiff"> Difference in degree fahrenheit to be converted. </param>
      /// <returns> Difference measured in degree celsius </returns>
      public static double FahrDiffToCels(double fahrDiff)
      {
        // No offset for differences: an 18 °F difference gives 10 °C.
        return fahrDiff / FahrFak;
      }
    }

    /// <summary>
    ///  Provides functionality to convert units to and from strings.
    /// </summary>
    public static class UnitString
    {
      public static string ToString(MUnits unit)
      {
        switch (unit)
        {
          case MUnits.RelHumPercent:
            return "%RH";

          case MUnits.TemperatureCels:
            return "°C";
          case MUnits.TemperatureFahrenheit:
          // Absolute and difference Fahrenheit share the symbol, so the string alone cannot tell
          // them apart.
          case MUnits.TemperatureFahrenheitDiff:
            return "°F";
          case MUnits.TemperatureKelvin:
            return "K";

          default:
            throw new ArgumentException("Unknown", "unit");
        }
      }
    }

    /// <summary>
    ///  Provides functionality to convert date time instances
    /// to or form string.
    /// </summary>
    public static class Time
    {
      /// <summary>
      ///  Converts a datetime serialized as string into a datetime instance.
      /// </summary>
      /// <param name="val"> DrateTime string.</param>
      /// <param name="format"> DateFromat specifying the used date format.</param>
      /// <param name="datim"> DateTime instance if function has successed.</param>
      /// <returns> True if successed otherwise false. </returns>
      public static bool DateFromString(string val, dateFormat format, out DateTime datim)
      {
        // Returns false with datim left at the default DateTime when the split does not yield
        // exactly three parts.
        bool ok = false;
        datim = new DateTime();
        string[] parts = Conv.StringSplitNotNumeric(val);
        if (parts.Length == 3)
        {
          try
          {
            // ok is set before parsing; non-numeric parts, overflow or an impossible date throw
            // inside the try and turn it back to false.
            ok = true;

            switch (format)
            {
              case dateFormat.DDMMYYYY:
                  datim = new DateTime(Convert.ToInt32(parts[2]),
                                       Convert.ToInt32(parts[1]),
                                       Convert.ToInt32(parts[0]));
                break;

              case dateFormat.MMDDYYYY:
                datim = new DateTime(Convert.ToInt32(parts[2]),
                                     Convert.ToInt32(parts[0]),
                                     Convert.ToInt32(parts[1]));
                break;

              case dateFormat.YYYYMMDD:
                datim = new DateTime(Convert.ToInt32(parts[0]),
                                     Convert.ToInt32(parts[1]),
                                     Convert.ToInt32(parts[2]));
                break;

              default:
                // An unknown format returns false, but datim still passes the year check below and
                // becomes 1 January 2001, so callers must test the result.
                ok = false;
                break;
            }

            // Years 1 to 99 are read as 2001 to 2099, e.g. "05.03.24" as DDMMYYYY gives 5 March
            // 2024. Year 0 never gets here because the DateTime constructor rejects it, so a year
            // of "00" fails.
            if (datim.Year < 100)
              datim = new DateTime(datim.Year + 2000, datim.Month, datim.Day);
          }
          catch { ok = false; }
        }
        return ok;
      }

      /// <summary>
      ///  Converts a new DateTime instance having the same Year/Month/Day
      ///  as the given DateTime instance to a string representing a date.
      /// </summary>
      /// <param name="datim"> DateTime instance to convert into a string.</param>
      /// <param name="format"> DateFromat specifying the used date format.</param>
      /// <returns> String representing a date. </returns>
      public static string DateTimeToDateString(DateTime? datim, dateFormat format)
      {
        string str = "";
        if (datim.HasValue)
        {
          switch (format)
          {
            case dateFormat.DDMMYYYY:
              // Every placeholder reads the same value; the separator is always '.' whatever the
              // format.
              str = string.Format("{0:dd}.{0:MM}.{0:yyyy}", datim);
              break;
            case dateFormat.MMDDYYYY:
              str = string.Format("{0:MM}.{0:dd}.{0:yyyy}", datim);
              break;
            case dateFormat.YYYYMMDD:
              str = string.Format("{0:yyyy}.{0:MM}.{0:dd}", datim);
              break;
            default:
              throw new ArgumentException("Fromat unknown", "format");
          }
        }
        else
        {
          // A null date yields dashes in the same layout as the chosen format.
          switch (format)
          {
            case dateFormat.DDMMYYYY:
              str = "--.--.----";
              break;
            case dateFormat.MMDDYYYY:
              str = "--.--.----";
              break;
            case dateFormat.YYYYMMDD:
              str = "----.--.--";
              break;
            default:
              throw new ArgumentException("Fromat unknown", "format");
          }
        }
        return str;
      }

      /// <summary>
      ///  Converts a DateTime instance to a string containing a date and time seperated
      ///  by a space character.
      /// </summary>
      /// <param name="datim"> DateTime instance to convert into string.</param>
      /// <param name="format"> DateFromat specifying the used date format.</param>
      /// <returns> String containing the given DateTime isntance's date and time 
      /// seperated by a space. </returns>
      public static string DateTimeToDateTimeString(DateTime? datim, dateFormat format)
      {
        return DateTimeToDateTimeString(datim, format, " ");
      }

      /// <summary>
      ///  Converts a DateTime instance to a string containing a date and time seperated
      ///  by a single character.
      /// </summary>
      /// <param name="datim"> DateTime instance to convert into string.</param>
      /// <param name="format"> DateFromat specifying the used date format.</param>
      /// <param name="sep"> Character used to seperate the date and time. If emtpy the date
      ///  will be left out.</param>
      /// <returns> String containing the given DateTime isntance's date and time seperated
      /// by the passed character. If emtpy the date will be left out. </returns>
      public static string DateTimeToDateTimeString(DateTime? datim, dateFormat format,
        string sep)
      {
        string str;
        string date = DateTimeToDateString(datim, format);

        if (datim.HasValue)
        {
          // An empty sep drops the date entirely; any other string, even several characters, sits
          // between date and time. Hours use the 24-hour clock.
          str = string.Format("{0}{2}{1:HH}:{1:mm}:{1:ss}",
                              (sep == "") ? "" : date, datim, sep);
        }
        else
        {
          // A null datim gives dash placeholders for both parts.
          str = string.Format("{0}{1}--:--:--", (sep == "") ? "" : date, sep);
        }

        return str;
      }

      public static bool TimeFromString(string val, out DateTime datim)
      {
        bool ok = false;

        datim = new DateTime();

        string[] parts = Conv.StringSplitNotNumeric(val);
        // Accepts hours and minutes with optional seconds; the date part is always 1 January of
        // year 1. An hour above 23 or a minute or second above 59 throws and gives false.
        if (parts.Length == 2 || parts.Length == 3)
        {
          ok = true;
          try
          {
            datim = new DateTime(1, 1, 1, Convert.ToInt32(parts[0]),
                                          Convert.ToInt32(parts[1]),
                                          parts.Length == 3 ? Convert.ToInt32(parts[2]) : 0);
          }
          catch { ok = false; }
        }

        return ok;
      }

      public static double MinToSec(double min)
      {
        return min * 60;
      }

      public static double SecToMin(double sec)
      {
        return sec / 60;
      }

      /// <summary>
      /// A value added here also needs a case in each switch above, or DateFromString returns false
      /// and the string methods throw ArgumentException.
      /// </summary>
      public enum dateFormat 
      {
        DDMMYYYY,
        MMDDYYYY,
        YYYYMMDD 
      }
    }
  }
}
