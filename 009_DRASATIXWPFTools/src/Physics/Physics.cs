/*
 * Converts physical values between units by passing each value through one reference unit per
 * category, the unit that category returns from GetSI. AbstractUnitFactory builds one AbstractUnit
 * per CategoryE and maps every UnitE to the object of its category, so ToSI runs on the input
 * unit's object and FromSI on the output unit's object. UnitMan is the single shared instance: it
 * answers invalid input with -999, keeps the unit the user picked per category and scope, and
 * raises UnitChangedEvent each time one is set. A category is either a hand-written class with
 * switch-based formulas or a FactorUnit driven by a table of factors and texts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRASATIX.WPF.Tools.Command;

//---------------------------------------------------------------------
// This class contains a good number of physics constants
// and static functions for unit conversion.
//---------------------------------------------------------------------

namespace DRASATIX.WPF.Tools.Physics
{
    /// <summary>
    /// Contains Enums, and many tools for unit conversion and unit management
    /// </summary>
    public class Physics
    {
        /// <summary>
        /// Physics declares no fields, so an instance carries no state; all the work is in the
        /// nested types.
        /// </summary>
        public Physics() 
        { 
        }

        /// <summary>
        /// Represents one unit chosen by user, there will be one instance per unit category,
        /// Should be able to be selected by both global and local scopes
        /// </summary>
        public class AssignedUserUnit : ObservableClass
        {
            /// <summary>
            /// These start as Unknown, Unknown and "Global". The setters are private, and within
            /// this class only Set assigns them, so one call to Set changes all three together.
            /// </summary>
            private Physics.UnitE _unit = Physics.UnitE.Unknown;
            private Physics.CategoryE _category = Physics.CategoryE.Unknown;
            /// <summary>
            /// The default scope text equals the default scope parameter of Set and of
            /// UnitMan.SetUserUnit, so entries created with defaults match each other.
            /// </summary>
            private string _scope = Physics.AssignedUserUnit.ScopeE.Global.ToString();

            public AssignedUserUnit() { }

            /// <summary>
            /// Scope is stored and compared as a plain string, so a caller may pass scopes that are
            /// not members of this enum.
            /// </summary>
            public enum ScopeE
            {
                Global,
            }

            /// <summary>
            /// Each setter raises PropertyChanged under its own property name, so bound views of
            /// the AssignedUserUnits collection refresh per field.
            /// </summary>
            public string Scope 
            { 
                get { return _scope;}
                private set { _scope = value; RaisePropertyChanged("Scope"); }
            }
            public Physics.UnitE Unit 
            { 
                get { return _unit; }
                private set { _unit = value; RaisePropertyChanged("Unit"); }
            }
            public Physics.CategoryE Category 
            { 
                get { return _category; }
                private set { _category = value; RaisePropertyChanged("Category"); }
            }

            /// <param name="onUnitChanged">The event handler to call after populateing this unit</param>
            public void Set(Action<Physics.CategoryE, Physics.UnitE, string> onUnitChanged, Physics.CategoryE category, Physics.UnitE unit, string scope = "Global")
            {
                // The three properties are assigned before the callback runs, so a handler that
                // reads this instance already sees the new unit, scope and category. The callback
                // is invoked without a null check, so it must always be supplied.
                Unit = unit;
                Scope = scope;
                Category = category;
                onUnitChanged(category, unit, scope);
            } 

        } // AssignedUserUnit


        /// <summary>
        /// Any concrete UnitFactory must derive from this class.
        /// This unit factory should present itself the same way as a singleton
        /// and contain NO changeable states
        /// </summary>
        public abstract class AbstractUnitFactory : ObservableClass, IUnitConversion
        {
            /// <summary>
            /// _categories holds exactly one conversion object per category. _units maps each unit
            /// to that same object, so both dictionaries share instances, and a lookup by unit
            /// reaches the right category without any search.
            /// </summary>
            protected Dictionary<Physics.CategoryE, AbstractUnit> _categories = new Dictionary<CategoryE, AbstractUnit>();
            protected Dictionary<Physics.UnitE, AbstractUnit> _units = new Dictionary<UnitE, AbstractUnit>();

            protected AbstractUnitFactory() 
            {
                // Create all necessary units
                _categories.Add(Physics.CategoryE.Temperature, new TemperatureUnit());
                _categories.Add(Physics.CategoryE.Pressure, new PressureUnit());
                _categories.Add(Physics.CategoryE.Flow, new FlowUnit());
                _categories.Add(Physics.CategoryE.AbsHumidity, new AbsHumidityUnit());
                _categories.Add(Physics.CategoryE.Dimensionless, new DimensionlessUnit());

                _categories.Add(Physics.CategoryE.Current, new CurrentUnit());
                _categories.Add(Physics.CategoryE.Voltage, new VoltageUnit());

                // In each FactorUnit entry the first tuple is the reference unit, with factor 1,
                // because FactorUnit takes its first tuple as GetSI. The other factors convert
                // into that unit: 1 mW is 1e-3 W.
                _categories.Add(Physics.CategoryE.Time, new FactorUnit(Physics.CategoryE.Time, (UnitE.TimeInSeconds, 1, "s")));
                _categories.Add(Physics.CategoryE.Power, new FactorUnit(Physics.CategoryE.Power, (UnitE.PowerInWatts, 1, "W"), (UnitE.PowerInMilliWatts, 1e-3, "mW")));
                _categories.Add(Physics.CategoryE.Energy, new FactorUnit(Physics.CategoryE.Energy, (UnitE.EnergyInJoules, 1, "J")));
                _categories.Add(Physics.CategoryE.Frequency, new FactorUnit(Physics.CategoryE.Frequency, (UnitE.FrequencyInHertz, 1, "Hz")));
                _categories.Add(Physics.CategoryE.Length, new FactorUnit(Physics.CategoryE.Length, (UnitE.LengthInMilliMeters, 1, "mm")));
                _categories.Add(Physics.CategoryE.Density, new FactorUnit(Physics.CategoryE.Density, (UnitE.DensityInKilogramsPerCubicMeter, 1, "kg/m^3")));
                _categories.Add(Physics.CategoryE.Volume, new FactorUnit(Physics.CategoryE.Volume, (UnitE.VolumeInLiters, 1, "l")));

                // For Detecting the listed unit categories and assign them to the different
                // unit types
                foreach (Physics.UnitE unit in Enum.GetValues(typeof(Physics.UnitE)).Cast<UnitE>())
                {
                    // For every UnitE, this finds the first category whose unit list contains it.
                    // Unknown is in no list, so it gets no _units entry, and GetCategory,
                    // GetSI(unit) and the other lookups by unit throw KeyNotFoundException for it.
                    // Every other member of UnitE is listed by exactly one of the categories built
                    // above.
                    var cat = _categories.FirstOrDefault(u => u.Value.Units.Contains(unit));
                    // When nothing matches, FirstOrDefault returns the default pair, with key
                    // Unknown and a null value. Comparing against that default detects the
                    // no-match case, so unlisted units are skipped instead of being added with a
                    // null value.
                    if (!cat.Equals(default(KeyValuePair<Physics.CategoryE, AbstractUnit>)))
                    {
                        _units.Add(unit, cat.Value);
                    }
                }
            }

            /// <summary>
            /// These three are implemented by UnitMan, which checks the input and then delegates to
            /// the category object found in _units.
            /// </summary>
            public abstract double ToSI(double value, Physics.UnitE unitIn);

            public abstract double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1);

            public abstract string GetUnitString(Physics.UnitE unit);

            /// <summary>
            /// The value is the last parameter here, unlike in ToSI and FromSI. The conversion goes
            /// through the reference unit: 3 m^3/h to l/h becomes 50 l/min and then 3000 l/h. No
            /// rounding is applied, because FromSI is called with numOfDecimals left at -1.
            /// </summary>
            public double FromTo(Physics.UnitE unitIn, Physics.UnitE unitOut, double value)
            {
                double si = this.ToSI(value, unitIn);
                return this.FromSI(si, unitOut);
            }

            /// <summary>
            /// This overload exists to satisfy IUnitConversion and always throws; callers must use
            /// the overload that takes a unit or a category.
            /// </summary>
            public Physics.UnitE GetSI()
            {
                // Need to specify a unit or a category
                throw new Exception("Physics AbstractUnitFactory GetSI without parameter not supported!");
            }

            /// <summary>
            /// Resolves the unit's category first and then asks that category for its reference
            /// unit, for example PressureInBar to Pressure to PressureInPascal. Unknown throws at
            /// the first lookup.
            /// </summary>
            public Physics.UnitE GetSI(Physics.UnitE unit)
            {
                Physics.CategoryE cat = _units[unit].Category;
                return _categories[cat].GetSI();
            }

            public Physics.UnitE GetSI(Physics.CategoryE category)
            {
                return _categories[category].GetSI();
            }

            public Physics.CategoryE GetCategory(Physics.UnitE unit)
            {
                return _units[unit].Category;
            }

            /// <summary>
            /// The list is built from the CategoryE enum itself, not from _categories, in enum
            /// order. realValuesOnly drops only Unknown, and the nested conditional reduces to
            /// "keep unless realValuesOnly is set and the category is Unknown".
            /// </summary>
            public List<Physics.CategoryE> GetCategories(bool realValuesOnly = true)
            {
                List<Physics.CategoryE> categories = new List<Physics.CategoryE>();
                foreach (Physics.CategoryE cat in Enum.GetValues(typeof(Physics.CategoryE)))
                {
                    if (realValuesOnly ?
                        (cat == Physics.CategoryE.Unknown ? false : true)  :
                        true)
                    {
                        categories.Add(cat);
                    }
                }
                return categories;
            }

            /// <summary>
            /// Returns the category's own list instance rather than a copy, so changes made through
            /// it show up in later calls to GetUnits, Validate and GetUnitsAsCSV. Unknown has no
            /// entry and throws.
            /// </summary>
            public List<Physics.UnitE> GetUnits(Physics.CategoryE category)
            {
                return _categories[category].Units;
            }

            public string GetUnitsAsCSV(Physics.CategoryE category, string separator)
            {
                string units = "";
                List<UnitE> list = _categories[category].Units;
                foreach (UnitE unit in list)
                {
                    // For Voltage with ";" the loop builds "VoltageInMilliVolts;VoltageInVolts;"
                    // before trimming. A category with no units yields an empty string.
                    units += unit.ToString() + separator;
                }
                // Remove last separator again
                units = units.TrimEnd(separator.ToArray());
                return units;
            }

            /// <summary>
            /// Interleaves each category name with its units. With "|" and "," the text starts
            /// "Temperature|TemperatureInCelsius,TemperatureInKelvin,TemperatureInFahrenheit|Pressure|...",
            /// following the dictionary's enumeration order. categorySeparator is written after
            /// each name and also between categories.
            /// </summary>
            public string GetUnitsAsCSV(string categorySeparator, string unitSeparator)
            {
                string units = "";
                foreach (KeyValuePair<CategoryE, AbstractUnit> pair in _categories)
                {
                    if (units.Length > 0)
                    {
                        units += categorySeparator;
                    }
                    List<UnitE> list = pair.Value.Units;
                    units += pair.Key.ToString() + categorySeparator;
                    foreach (UnitE unit in list)
                    {
                        units += unit.ToString() + unitSeparator;
                    }
                    // Remove last separator again
                    units = units.TrimEnd(unitSeparator.ToArray());
                }

                return units;
            }
        } // AbstractUnitFactory


        /// <summary>
        /// One instance of this unit manager exists at a time
        /// This one handles user selection and state
        /// </summary>
        public class UnitMan : AbstractUnitFactory
        {
            // Make sure to always handle values internally in SI
            /// METHODS
            public static UnitMan Instance { get; private set; } = new UnitMan();

            /// <summary>
            /// Raised from OnUnitChanged, which AssignedUserUnit.Set calls after it has stored a
            /// new selection.
            /// </summary>
            public event UnitChangedEventHandler UnitChangedEvent;
            private void OnUnitChanged(Physics.CategoryE category, Physics.UnitE unit, string scope)
            {
                // Copies category, unit and scope into fresh event args. When no handler is
                // attached, nothing is raised.
                if (UnitChangedEvent != null)
                {
                    UnitChangedEventArgs eventArgs = new UnitChangedEventArgs();
                    eventArgs.Category = category;
                    eventArgs.Unit = unit;
                    eventArgs.Scope = scope;
                    UnitChangedEvent(this, eventArgs);
                }
            }

            /// <summary>
            /// Raised with empty EventArgs through OnUnitManLoaded.
            /// </summary>
            public event EventHandler UnitManLoadedEvent;
            private void OnUnitManLoaded()
            {
                if (UnitManLoadedEvent != null)
                {
                    UnitManLoadedEvent(this, new EventArgs());
                }
            }

            /// <summary>
            /// Holds at most one entry per pair of scope and category, because SetUserUnit
            /// overwrites a matching entry instead of adding another.
            /// </summary>
            private ObservableCollection<AssignedUserUnit> _assignedUserUnits = new ObservableCollection<AssignedUserUnit>();
            /// <summary>
            /// Stays null until the first read of UnitsPerCategory, which fills it once.
            /// </summary>
            private Dictionary<CategoryE, List<UnitE>> _unitsPerCategory;

            /// <summary>
            /// The constructor is private, so Instance is the only UnitMan. The base constructor
            /// builds all category tables before Instance is assigned.
            /// </summary>
            private UnitMan() 
            {
            }

            /// <summary>
            /// Invalid input returns -999 instead of throwing, so callers must treat -999 as a
            /// failure marker. Valid input is passed to the unit's category object, so 1.5 bar
            /// becomes 150000 Pa.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                if (!IsValid(value, unitIn))
                {
                    return -999;
                }

                return _units[unitIn].ToSI(value, unitIn);
            }

            /// <summary>
            /// Uses the same check and the same -999 marker as ToSI. numOfDecimals is forwarded, so
            /// rounding happens inside the category object after the conversion.
            /// </summary>
            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                if (!IsValid(value, unitOut))
                {
                    return -999;
                }

                return _units[unitOut].FromSI(value, unitOut, numOfDecimals);
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                // Unknown gets "?" up front because it has no _units entry, and the lookup below
                // would throw for it.
                if (unit == Physics.UnitE.Unknown)
                {
                    return "?";
                }

                return _units[unit].GetUnitString(unit);
            }

            /// <summary>
            /// Looks for an entry with the same scope whose stored unit shares the new unit's
            /// category, and overwrites it; otherwise a new entry is appended. So choosing kPa
            /// after bar in "Global" replaces the Pressure entry rather than adding a second one.
            /// String.CompareTo compares using the current culture.
            /// </summary>
            public void SetUserUnit(Physics.UnitE unit, string scope = "Global")
            {
                AssignedUserUnit found = _assignedUserUnits.FirstOrDefault(u => (u.Scope.CompareTo(scope) == 0) &&
                                                                          (this.GetCategory(u.Unit) == this.GetCategory(unit)));
                // If it exists, overwrite it
                if (found == null)
                {
                    found = new AssignedUserUnit();
                    _assignedUserUnits.Add(found);
                }

                // Set stores the category, unit and scope, then raises UnitChangedEvent through
                // OnUnitChanged, so handlers run after the collection already holds the new
                // choice.
                found.Set(OnUnitChanged, this.GetCategory(unit), unit, scope);
            }

            /// <summary>
            /// Matches on category only, across all scopes, and returns the earliest added entry of
            /// that category. The fallback is returned for any category without a selection, not
            /// only for dimensionless ones.
            /// </summary>
            public Physics.UnitE GetAssignedUserUnit(Physics.CategoryE category, Physics.UnitE fallbackForDimensionslessUnits)
            {
                AssignedUserUnit found = _assignedUserUnits.FirstOrDefault(u => u.Category == category);
                return (found != null) ? found.Unit : fallbackForDimensionslessUnits;
            }

            /// <summary>
            /// Keeps the unit when the category lists it, and otherwise substitutes the category's
            /// reference unit: Validate(VoltageInVolts, Pressure) gives PressureInPascal, and
            /// Unknown with any category gives that category's reference unit.
            /// </summary>
            public Physics.UnitE Validate(Physics.UnitE unit, Physics.CategoryE category)
            {
                List<UnitE> units = this.GetUnits(category);
                if (units.Contains(unit))
                {
                    return unit;
                }
                else
                {
                    unit = this.GetSI(category);
                }
                return unit;
            }

            /// PROPERTIES
            public ObservableCollection<AssignedUserUnit> AssignedUserUnits
            {
                get { return _assignedUserUnits; }
                // Replacing the collection raises PropertyChanged. Later calls to SetUserUnit and
                // GetAssignedUserUnit then work on the new collection, and the old one is no
                // longer updated.
                set { _assignedUserUnits = value; RaisePropertyChanged("AssignedUserUnits"); }
            }


            /// INTERNAL STUFF
            private bool IsValid(double value, Physics.UnitE unit)
            {
                // Returns false for Unknown, double.MinValue, double.MaxValue and either infinity,
                // which ToSI and FromSI turn into -999. Any other value, including 0 and
                // negatives, counts as valid.
                return (unit == Physics.UnitE.Unknown) ||
                       (value == double.MinValue) ||
                       (value == double.MaxValue) ||
                       (double.IsInfinity(value)) ?
                        false : true;
            }

            public Dictionary<CategoryE, List<UnitE>> UnitsPerCategory
            {
                get 
                {
                    // Built once, on first read. Each category except Unknown gets its own list,
                    // filled by AddRange as a copy of the category's unit list, so later changes
                    // to a category's own list do not reach this cache.
                    if (_unitsPerCategory == null)
                    {
                        _unitsPerCategory = new Dictionary<CategoryE, List<UnitE>>();
                        List<CategoryE> categories = Physics.UnitMan.Instance.GetCategories(true);
                        foreach (CategoryE cat in categories)
                        {
                            if (!_unitsPerCategory.ContainsKey(cat))
                            {
                                _unitsPerCategory.Add(cat, new List<UnitE>());
                            }
                            _unitsPerCategory[cat].AddRange(Instance.GetUnits(cat));
                        }
                    }
                    return _unitsPerCategory;
                }
            }
            /// <summary>
            /// Returns every unit that shares the given unit's category; PressureInBar gives all
            /// seven pressure units. The cached list itself is returned, so changes to it persist.
            /// Unknown throws inside GetCategory.
            /// </summary>
            public List<Physics.UnitE> GetUnits(Physics.UnitE unit)
            {
                CategoryE cat = GetCategory(unit);
                return UnitsPerCategory[cat];
            }
            /// TYPES
            public class UnitChangedEventArgs : EventArgs
            {
                public Physics.CategoryE Category { get; set; }
                public Physics.UnitE Unit { get; set; }
                public string Scope { get; set; }
                public UnitChangedEventArgs() { }
            }

            public class SelectedUserUnit
            {
                public int MyProperty { get; set; }
            }

            public delegate void UnitChangedEventHandler(object sender, UnitChangedEventArgs e);
        } // UnitMan


        /// <summary>
        /// Any concrete UnitType (cat) must derive from this class
        /// </summary>
        public abstract class AbstractUnit : ObservableClass, IUnitConversion
        {
            /// <summary>
            /// Filled by SetupUnits while the base constructor runs. The order of the list is the
            /// order that GetUnits and GetUnitsAsCSV return; conversion does not depend on it.
            /// </summary>
            public List<Physics.UnitE> Units { get; private set; } = new List<Physics.UnitE>();

            public AbstractUnit(Physics.CategoryE category)
            {
                Category = category;
                // SetupUnits is a virtual call made from the base constructor, so it runs before
                // the derived constructor body. This is why FactorUnit adds its units in its own
                // constructor instead.
                SetupUnits();
            }

            public Physics.CategoryE Category { get; private set; }

            /// <summary>
            /// Contract for each category: ToSI converts into the GetSI unit, FromSI converts back
            /// out of it, and results are rounded only when numOfDecimals is zero or more.
            /// </summary>
            public abstract double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1);

            public abstract double ToSI(double value, Physics.UnitE unitIn);

            public abstract string GetUnitString(Physics.UnitE unit);

            public abstract Physics.UnitE GetSI();

            protected abstract void SetupUnits();
        } // AbstractUnit


        // -----------------------------------------
        // Unit Categories
        // -----------------------------------------

        /// <summary>
        /// TemperatureUnit. Always handled internally in Celsius
        /// </summary>
        private class TemperatureUnit : AbstractUnit
        {
            public TemperatureUnit() : base (Physics.CategoryE.Temperature) { }

            protected override void SetupUnits()
            {
                this.Units.Add(UnitE.TemperatureInCelsius);
                this.Units.Add(UnitE.TemperatureInKelvin);
                this.Units.Add(UnitE.TemperatureInFahrenheit);
            }

            /// <summary>
            /// 300 K becomes 26.85 °C, and 98.6 °F becomes (98.6 - 32) × 5 / 9 = 37 °C. Celsius and
            /// any unit not listed pass through unchanged.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                switch (unitIn)
                {
                    // Need to convert from kelvin to celsius
                    case Physics.UnitE.TemperatureInKelvin:
                        return (value - 273.15);

                    // Need to convert from fahrenheit to celsius
                    case Physics.UnitE.TemperatureInFahrenheit:
                        return (value - 32) * 5 / 9.0;

                    default: return value;
                }
            }

            /// <summary>
            /// C# takes an optional parameter's default from the type used at the call site.
            /// Through AbstractUnit or IUnitConversion the default is -1; only a call made on a
            /// TemperatureUnit reference gets 1.
            /// </summary>
            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = 1)
            {
                // The initial value is always replaced, because every branch of the switch,
                // including default, assigns result.
                double result = -999.999;
                switch (unitOut)
                {
                    // Need to convert from celsius to kelvin
                    case Physics.UnitE.TemperatureInKelvin:
                        // 25 °C becomes 298.15 K, and 37 °C becomes 37 × 9 / 5 + 32 = 98.6 °F.
                        result = value + 273.15;
                        break;

                    // Need to convert from celsius to fahrenheit
                    case Physics.UnitE.TemperatureInFahrenheit:
                        result = value * 9 / 5.0 + 32;
                        break;

                    default:
                        result = value;
                        break;
                }
                if (numOfDecimals >= 0)
                {
                    // Math.Round without a mode rounds midpoints to the even digit, so 2.5 with 0
                    // decimals gives 2. The same rule applies in every category below.
                    result = Math.Round(result, numOfDecimals);
                }

                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                switch (unit)
                {
                    case Physics.UnitE.TemperatureInCelsius: return "°C";
                    case Physics.UnitE.TemperatureInFahrenheit: return "°F";
                    case Physics.UnitE.TemperatureInKelvin: return "K";
                    // A unit from another category gets an empty string rather than an exception;
                    // all the category classes behave the same way.
                    default: return "";
                }
            }

            public override Physics.UnitE GetSI()
            {
                // Celsius, not kelvin, is the reference for this category, so a conversion from
                // kelvin to Fahrenheit passes through °C.
                return Physics.UnitE.TemperatureInCelsius;
            }

        } // TemperatureUnit

        /// <summary>
        /// Pressure Unit. Always handled internally in Pascal
        /// </summary>
        private class PressureUnit : AbstractUnit
        {

            public PressureUnit() : base (Physics.CategoryE.Pressure) { }

            protected override void SetupUnits()
            {
                this.Units.Add(UnitE.PressureInMilliBar);
                this.Units.Add(UnitE.PressureInBar);
                this.Units.Add(UnitE.PressureInPascal);
                this.Units.Add(UnitE.PressureInHectoPascal);
                this.Units.Add(UnitE.PressureInPsia);
                this.Units.Add(UnitE.PressureInKiloPascal);
                this.Units.Add(UnitE.PressureInTorr);
            }

            /// <summary>
            /// Millibar and hectopascal both multiply by 100 because they are the same size; 1 bar
            /// is 100000 Pa and 1 psia is taken as 6894.757 Pa. Pascal and unlisted units pass
            /// through unchanged.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                switch (unitIn)
                {
                    // Need to convert from milliBar to Pascal
                    case Physics.UnitE.PressureInMilliBar:
                        return value * 100;

                    // Need to convert from Bar to pascal
                    case Physics.UnitE.PressureInBar:
                        return value * 100000;

                    // Need to convert from hectoPascal to pascal
                    case Physics.UnitE.PressureInHectoPascal:
                        return value * 100;

                    // Need to convert from psia to pascal
                    case Physics.UnitE.PressureInPsia:
                        return value * 6894.757;

                    case Physics.UnitE.PressureInKiloPascal:
                        return value * 1000;

                    // 760 Torr = 1 atm = 101325 Pa
                    case Physics.UnitE.PressureInTorr:
                        // 760 Torr gives exactly 101325 Pa, so 1 Torr is about 133.322 Pa.
                        return value * 101325.0 / 760;

                    default:
                        return value;
                }
            }

            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                double result = -999.999;
                switch (unitOut)
                {
                    // Need to convert from pascal to milliBar
                    case Physics.UnitE.PressureInMilliBar:
                        result = value * 0.01;
                        break;

                    // Need to convert from pascal to bar
                    case Physics.UnitE.PressureInBar:
                        result = value * 1e-05;
                        break;

                    // Need to convert from pascal to hectoPascal
                    case Physics.UnitE.PressureInHectoPascal:
                        result = value * 0.01;
                        break;

                    // Need to convert from pascal to psia
                    case Physics.UnitE.PressureInPsia:
                        // 0.0001450377 is close to, but not exactly, the reciprocal of 6894.757,
                        // so a round trip through psia is approximate; 100000 Pa gives 14.50377
                        // psia.
                        result = value * 0.0001450377;
                        break;

                    case Physics.UnitE.PressureInKiloPascal:
                        result = value / 1000;
                        break;

                    case Physics.UnitE.PressureInTorr:
                        // This inverts the Torr factor used in ToSI: 101325 Pa gives 760 Torr.
                        result = value * 760 / 101325.0;
                        break;

                    default:
                        result = value;
                        break;
                }
                if (numOfDecimals >= 0)
                {
                    result = Math.Round(result, numOfDecimals);
                }

                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                switch (unit)
                {
                    case Physics.UnitE.PressureInPascal: return "Pa";
                    case Physics.UnitE.PressureInHectoPascal: return "hPa";
                    case Physics.UnitE.PressureInMilliBar: return "mbar";
                    case Physics.UnitE.PressureInBar: return "bar";
                    case Physics.UnitE.PressureInPsia: return "Psia";
                    case Physics.UnitE.PressureInKiloPascal: return "kPa";
                    case Physics.UnitE.PressureInTorr: return "Torr";
                    default: return "";
                }
            }

            public override Physics.UnitE GetSI()
            {
                // Pascal is the pivot for all seven pressure units.
                return Physics.UnitE.PressureInPascal;
            }

        } // PressureUnit

        /// <summary>
        /// Flow Unit. Always handled internally in L/min
        /// </summary>
        private class FlowUnit : AbstractUnit
        {

            public FlowUnit() : base (Physics.CategoryE.Flow) { }

            protected override void SetupUnits()
            {
                this.Units.Add(UnitE.FlowInLitersPerHour);
                this.Units.Add(UnitE.FlowInLitersPerMinute);
                this.Units.Add(UnitE.FlowInMilliLitersPerMinute);
                this.Units.Add(UnitE.FlowInCubicMetersPerHour);
            }

            /// <summary>
            /// 120 l/h becomes 2 l/min, 500 ml/min becomes 0.5 l/min, and 3 m^3/h becomes 3 × 1000
            /// / 60 = 50 l/min.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                switch (unitIn)
                {
                    // Need to convert from Litres Per Hour To Litres Per Minute
                    case Physics.UnitE.FlowInLitersPerHour:
                        return value / 60;

                    case Physics.UnitE.FlowInMilliLitersPerMinute:
                        return value / 1000;

                    // 1 m^3/h = 1000 l / 60 min
                    case Physics.UnitE.FlowInCubicMetersPerHour:
                        return value * 1000 / 60;

                    default:
                        return value;
                }
            }

            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                double result = -999.999;
                switch (unitOut)
                {
                    // Need to convert from L/min to L/h
                    case Physics.UnitE.FlowInLitersPerHour:
                        result = value * 60;
                        break;

                    case Physics.UnitE.FlowInMilliLitersPerMinute:
                        result = value * 1000;
                        break;

                    case Physics.UnitE.FlowInCubicMetersPerHour:
                        // This inverts the factor in ToSI: 50 l/min × 60 / 1000 gives 3 m^3/h.
                        result = value * 60 / 1000;
                        break;

                    default:
                        result = value;
                        break;
                }
                if (numOfDecimals >= 0)
                {
                    result = Math.Round(result, numOfDecimals);
                }

                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                switch (unit)
                {
                    case Physics.UnitE.FlowInLitersPerMinute: return "l/min";
                    case Physics.UnitE.FlowInLitersPerHour: return "l/h";
                    case Physics.UnitE.FlowInMilliLitersPerMinute: return "ml/min";
                    case Physics.UnitE.FlowInCubicMetersPerHour: return "m^3/h";
                    default: return "";
                }
            }

            public override Physics.UnitE GetSI()
            {
                // The reference here is litres per minute, so every flow conversion passes through
                // l/min.
                return Physics.UnitE.FlowInLitersPerMinute;
            }

        } // FlowUnit

        /// <summary>
        /// AbsHumidity Unit. Always handled internally in g/m^3 [grams per cubic meter]
        /// </summary>
        private class AbsHumidityUnit : AbstractUnit
        {

            public AbsHumidityUnit() : base (Physics.CategoryE.AbsHumidity) { }

            protected override void SetupUnits()
            {
                this.Units.Add(UnitE.AbsHumidityInGrammPerLiter);
                this.Units.Add(UnitE.AbsHumidityInGrammPerMeters3);
                this.Units.Add(UnitE.AbsHumidityInMilliGrammPerMeters3);
            }

            /// <summary>
            /// 1 m^3 holds 1000 l, so 0.5 g/l becomes 500 g/m^3, and 2500 mg/m^3 becomes 2.5 g/m^3.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                switch (unitIn)
                {
                    // Need to convert from g/l To g/m3
                    case Physics.UnitE.AbsHumidityInGrammPerLiter:
                        return value * 1000;

                    // Need to convert from mg/m3 to g/m3
                    case Physics.UnitE.AbsHumidityInMilliGrammPerMeters3:
                        return value / 1000;

                    default:
                        return value;
                }
            }

            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                double result = -999.999;
                switch (unitOut)
                {
                    // Need to convert from g/m3 to g/l
                    case Physics.UnitE.AbsHumidityInGrammPerLiter:
                        // This inverts the ToSI factors: 500 g/m^3 gives 0.5 g/l, and 2.5 g/m^3
                        // gives 2500 mg/m^3.
                        result = value / 1000;
                        break;

                    case Physics.UnitE.AbsHumidityInMilliGrammPerMeters3:
                        result = value * 1000;
                        break;

                    default:
                        result = value;
                        break;
                }
                if (numOfDecimals >= 0)
                {
                    result = Math.Round(result, numOfDecimals);
                }

                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                switch (unit)
                {
                    case Physics.UnitE.AbsHumidityInGrammPerLiter: return "g/l";
                    case Physics.UnitE.AbsHumidityInGrammPerMeters3: return "g/m^3";
                    case Physics.UnitE.AbsHumidityInMilliGrammPerMeters3: return "mg/m^3";
                    default: return "";
                }
            }

            public override Physics.UnitE GetSI()
            {
                // Grams per cubic metre is the pivot for the three humidity units.
                return Physics.UnitE.AbsHumidityInGrammPerMeters3;
            }

        } // AbsHumidityUnit

        /// <summary>
        /// Current Unit. Always handled internally in Ampere
        /// </summary>
        private class CurrentUnit : AbstractUnit
        {

            public CurrentUnit() : base (Physics.CategoryE.Current) { }

            protected override void SetupUnits()
            {
                this.Units.Add(UnitE.CurrentInMicroAmperes);
                this.Units.Add(UnitE.CurrentInMilliAmperes);
                this.Units.Add(UnitE.CurrentInAmperes);
            }

            /// <summary>
            /// 2500 µA becomes 0.0025 A, and 20 mA becomes 0.02 A; amperes pass through unchanged.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                switch (unitIn)
                {
                    // Need to convert from micro Amperes To Amperes
                    case Physics.UnitE.CurrentInMicroAmperes:
                        return value / 1000000;

                    case Physics.UnitE.CurrentInMilliAmperes:
                        return value / 1000;

                    default:
                        return value;
                }
            }

            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                double result = -999.999;
                switch (unitOut)
                {
                    // Need to convert from Amperes To micro Amperes
                    case Physics.UnitE.CurrentInMicroAmperes:
                        // This inverts the factor in ToSI: 0.0025 A gives 2500 µA.
                        result = value * 1000000;
                        break;

                    case Physics.UnitE.CurrentInMilliAmperes:
                        result = value * 1000;
                        break;

                    default:
                        result = value;
                        break;
                }
                if (numOfDecimals >= 0)
                {
                    result = Math.Round(result, numOfDecimals);
                }

                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                switch (unit)
                {
                    case Physics.UnitE.CurrentInMilliAmperes: return "mA";
                    case Physics.UnitE.CurrentInMicroAmperes: return "uA";
                    case Physics.UnitE.CurrentInAmperes: return "A";
                    default: return "";
                }
            }

            public override Physics.UnitE GetSI()
            {
                return Physics.UnitE.CurrentInAmperes;
            }

        } // CurrentUnit

        /// <summary>
        /// Voltage Unit. Always handled internally in Volts
        /// </summary>
        private class VoltageUnit : AbstractUnit
        {

            public VoltageUnit() : base (Physics.CategoryE.Voltage) { }

            protected override void SetupUnits()
            {
                this.Units.Add(UnitE.VoltageInMilliVolts);
                this.Units.Add(UnitE.VoltageInVolts);
            }

            /// <summary>
            /// Only millivolts needs scaling, so 1500 mV becomes 1.5 V; volts and unlisted units
            /// pass through unchanged.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                switch (unitIn)
                {
                    // Need to convert from milli Volts To Volts
                    case Physics.UnitE.VoltageInMilliVolts:
                        return value / 1000;

                    default:
                        return value;
                }
            }

            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                double result = -999.999;
                switch (unitOut)
                {
                    // Need to convert from Volts To milliVolts
                    case Physics.UnitE.VoltageInMilliVolts:
                        // 1.5 V gives 1500 mV.
                        result = value * 1000;
                        break;

                    default:
                        result = value;
                        break;
                }
                if (numOfDecimals >= 0)
                {
                    result = Math.Round(result, numOfDecimals);
                }

                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                switch (unit)
                {
                    case Physics.UnitE.VoltageInMilliVolts: return "mV";
                    case Physics.UnitE.VoltageInVolts: return "V";
                    default: return "";
                }
            }

            public override Physics.UnitE GetSI()
            {
                return Physics.UnitE.VoltageInVolts;
            }

        } // VoltageUnit

        /// <summary>
        /// Dimensionless Unit. Always handled internally without unit [1]
        /// </summary>
        private class DimensionlessUnit : AbstractUnit
        {

            public DimensionlessUnit() : base (Physics.CategoryE.Dimensionless) { }

            protected override void SetupUnits()
            {
                this.Units.Add(UnitE.DimensionlessWithNoFactor);
                this.Units.Add(UnitE.DimensionlessInPercent);
                this.Units.Add(UnitE.DimensionlessInPPM);
                this.Units.Add(UnitE.DimensionlessInPPB);
                // Ohms is listed in this category, so it gets the "Ω" text, and both conversion
                // methods leave its values unchanged.
                this.Units.Add(UnitE.DimensionlessInOhms);
                this.Units.Add(UnitE.DimensionlessInPerMille);
            }

            /// <summary>
            /// 25 % becomes 0.25, 250 ppm becomes 0.00025, 3 ppb becomes 3e-9 and 5 ‰ becomes
            /// 0.005. WithNoFactor and Ohms fall through to the default case unchanged.
            /// </summary>
            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                switch (unitIn)
                {
                    // Need to convert from % to 1
                    case Physics.UnitE.DimensionlessInPercent:
                        return value / 100;

                    case Physics.UnitE.DimensionlessInPPM:
                        return value / 1000000;

                    case Physics.UnitE.DimensionlessInPPB:
                        return value / 1000000000;

                    case Physics.UnitE.DimensionlessInPerMille:
                        return value / 1000;

                    default:
                        return value;
                }
            }

            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                double result = -999.999;
                switch (unitOut)
                {
                    // Need to convert from 1 to %
                    case Physics.UnitE.DimensionlessInPercent:
                        // The multipliers are the inverses of the ToSI divisors: 0.00025 gives 250
                        // ppm, and 0.25 gives 25 %.
                        result = value * 100;
                        break;

                    case Physics.UnitE.DimensionlessInPPB:
                        result = value * 1E9;
                        break;

                    case Physics.UnitE.DimensionlessInPPM:
                        result = value * 1E6;
                        break;

                    case Physics.UnitE.DimensionlessInPerMille:
                        result = value * 1000;
                        break;

                    default:
                        result = value;
                        break;
                }
                if (numOfDecimals >= 0)
                {
                    result = Math.Round(result, numOfDecimals);
                }

                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                switch (unit)
                {
                    case Physics.UnitE.DimensionlessWithNoFactor: return "1";
                    case Physics.UnitE.DimensionlessInPercent: return "%";
                    case Physics.UnitE.DimensionlessInPPM: return "ppm";
                    case Physics.UnitE.DimensionlessInPPB: return "ppb";
                    case Physics.UnitE.DimensionlessInOhms: return "Ω";
                    case Physics.UnitE.DimensionlessInPerMille: return "‰";
                    default: return "";
                }
            }

            public override Physics.UnitE GetSI()
            {
                // The plain factor-1 unit is the pivot, so converting percent to ppm goes through
                // a bare fraction.
                return Physics.UnitE.DimensionlessWithNoFactor;
            }

        } // DimensionlessUnit

        /// <summary>
        /// A category whose units differ from its SI unit (the first one given) by a factor only:
        /// value in SI = value * factor.
        /// </summary>
        private class FactorUnit : AbstractUnit
        {
            /// <summary>
            /// Maps each unit to its factor into the reference unit and to its display text.
            /// Entries are added only in the constructor body, after the base constructor has
            /// finished.
            /// </summary>
            private readonly Dictionary<Physics.UnitE, (double Factor, string Text)> _factors = new Dictionary<UnitE, (double, string)>();
            private readonly Physics.UnitE _si;

            public FactorUnit(Physics.CategoryE category, params (Physics.UnitE Unit, double Factor, string Text)[] units) : base(category)
            {
                // The first tuple becomes the reference unit returned by GetSI. An empty argument
                // list throws IndexOutOfRangeException here, and a unit given twice makes
                // Dictionary.Add throw ArgumentException.
                _si = units[0].Unit;
                foreach (var unit in units)
                {
                    this.Units.Add(unit.Unit);
                    _factors.Add(unit.Unit, (unit.Factor, unit.Text));
                }
            }

            /// <summary>
            /// This runs from the base constructor, before the constructor arguments have been
            /// processed, so there is nothing it could add yet.
            /// </summary>
            protected override void SetupUnits()
            {
                // The units are added by the constructor.
            }

            public override double ToSI(double value, Physics.UnitE unitIn)
            {
                // 500 mW becomes 500 × 1e-3 = 0.5 W. A unit outside the table passes through
                // unchanged instead of throwing.
                return _factors.TryGetValue(unitIn, out var f) ? value * f.Factor : value;
            }

            public override double FromSI(double value, Physics.UnitE unitOut, int numOfDecimals = -1)
            {
                // This divides by the same factor that ToSI multiplies by: 0.5 W becomes 0.5 /
                // 1e-3 = 500 mW.
                double result = _factors.TryGetValue(unitOut, out var f) ? value / f.Factor : value;
                if (numOfDecimals >= 0)
                {
                    result = Math.Round(result, numOfDecimals);
                }
                return result;
            }

            public override string GetUnitString(Physics.UnitE unit)
            {
                // Returns the text given at construction, or an empty string for a unit outside
                // the table.
                return _factors.TryGetValue(unit, out var f) ? f.Text : "";
            }

            public override Physics.UnitE GetSI()
            {
                return _si;
            }
        } // FactorUnit

        /// <summary>
        /// Unknown has no conversion object and is dropped by GetCategories(true). Every other
        /// member gets one in AbstractUnitFactory's constructor, so adding a member here also needs
        /// an entry there before GetUnits or UnitsPerCategory can be used for it.
        /// </summary>
        public enum CategoryE
        {
            Unknown,

            Temperature,
            Pressure,
            Flow,
            AbsHumidity,

            Current,
            Voltage,

            Dimensionless,

            Time,
            Power,
            Energy,
            Frequency,
            Length,
            Density,
            Volume,
        }

        /// <summary>
        /// Implemented both by the per-category objects and by the factory. The factory's
        /// parameterless GetSI cannot answer without a unit or a category, and it throws.
        /// </summary>
        public interface IUnitConversion
        {
            double ToSI(double value, UnitE unitIn);
            double FromSI(double value, UnitE unitOut, int numOfDecimals = -1);
            string GetUnitString(UnitE unit);
            UnitE GetSI();
        } // IUnitConversion

        public enum UnitE
        {
            /// <summary>
            /// Position in this enum does not decide which category a unit belongs to; the
            /// SetupUnits lists and the FactorUnit tables do. Member names are used as text by
            /// GetUnitsAsCSV and by the abbreviation converters, so renaming a member changes those
            /// strings. Inserting a member shifts the numeric values of every member after it.
            /// </summary>
            Unknown,

            //-------- Temperature
            TemperatureInCelsius,
            TemperatureInKelvin,
            TemperatureInFahrenheit,

            //-------- Pressure
            PressureInBar,
            PressureInMilliBar,
            PressureInPascal,
            PressureInHectoPascal,
            PressureInPsia,

            //-------- Flow
            FlowInLitersPerMinute,
            FlowInLitersPerHour,

            //-------- Abs Humidity
            AbsHumidityInGrammPerLiter,
            AbsHumidityInGrammPerMeters3,
            AbsHumidityInMilliGrammPerMeters3,

            //-------- Dimensionless
            DimensionlessWithNoFactor,
            DimensionlessInPercent,
            DimensionlessInPPM,
            DimensionlessInPPB,
            DimensionlessInOhms,

            //-------- Current
            CurrentInMicroAmperes,
            CurrentInMilliAmperes,
            CurrentInAmperes,

            //-------- Voltage
            VoltageInMilliVolts,
            VoltageInVolts,

            //-------- Pressure, flow and dimensionless units added later
            PressureInKiloPascal,
            PressureInTorr,
            FlowInMilliLitersPerMinute,
            FlowInCubicMetersPerHour,
            DimensionlessInPerMille,

            //-------- Time, power, energy, frequency, length, density, volume
            TimeInSeconds,
            PowerInWatts,
            PowerInMilliWatts,
            EnergyInJoules,
            FrequencyInHertz,
            LengthInMilliMeters,
            DensityInKilogramsPerCubicMeter,
            VolumeInLiters,

        } // UnitE

    } // Physics

}
