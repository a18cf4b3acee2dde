/*
 * Adds an operating mode, held as any enum value, to the base set point and shows that mode as
 * text and in a label after the title. Setting the mode refreshes bindings on every property that
 * depends on it, and Copy builds a new instance from the same title, keys, unit and mode.
 */
using System;
using NLog;

namespace DRASATIX.WPF.Tools.UserControls.SetPoint
{
    using static Physics.Physics;

    public class MControlSetPoint : MSetPoint
    {
        private Enum _mode;
        public Enum Mode {
            get => _mode;
            set {
                // Label and ModeAsTranslatedString have no setters, so they are notified here too;
                // without this, bound views would keep showing the old mode.
                _mode = value;
                OnPropertyChanged(nameof(Mode));
                OnPropertyChanged(nameof(ModeAsTranslatedString));
                OnPropertyChanged(nameof(Label));
            }
        }

        public string ModeAsTranslatedString {
            get => _mode.ToString();
        }

        /// <summary>
        /// Title with the mode, e.g. "Humidity (Manual)".
        /// </summary>
        public string Label {
            get => Title + " (" + ModeAsTranslatedString + ")";
        }

        public MControlSetPoint(string title, Func<Enum, double> GetValueInUnitSI, Enum setPtKey, Enum readSetPtKey, 
            Enum readActualValueKey, UnitE userUnit, Enum mode, double setPt = -999)
            : base(title, GetValueInUnitSI, setPtKey, readSetPtKey, readActualValueKey, userUnit)
        {
            // The field is set directly, so no change notifications are raised during
            // construction.
            _mode = mode;                                 
        }

        public MControlSetPoint Copy()
        {
            return new MControlSetPoint(Title, _GetValueInUnitSI, LocalSetPtKey, ReadSetPtKey, ReadActualValueKey, UserUnit, _mode);
        }

    }
}
