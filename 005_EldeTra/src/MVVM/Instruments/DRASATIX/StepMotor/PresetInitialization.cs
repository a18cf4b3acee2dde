/*
 * Defines step-motor command scripts as data, and a WPF converter that shows or hides UI sections
 * according to the step-motor mode. PresetInitialization can be serialized to XML. Its ScriptE
 * constructor fills Command lists, one run before a home-finding loop and one run after it. The
 * parameterless constructor leaves both lists null so a serializer can fill them.
 * IsModeToVisibilityConverter reads the Mode of a bound ModeItem and matches it against the
 * binding's string parameter.
 */
#region using
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Xml.Serialization;
#endregion

namespace EldeTra.MVVM.Instruments.DRASATIX.StepMotor
{
    [Serializable]
    [XmlRoot("PresetInitialization")]
    public class PresetInitialization
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stays null unless the FindHome script or deserialization fills it; ZeroPosition leaves
        /// it null, so code that iterates it needs a null check.
        /// </summary>
        public List<Command> StepsBeforeFindHomeLoop { get; set; }
        public List<Command> StepsAfterFindHomeLoop { get; set; }

        public enum ScriptE { FindHome, ZeroPosition };

        public PresetInitialization()
        {
        }

        /// <summary>
        /// Builds the lists for the chosen script; a ScriptE value without a case leaves both lists
        /// null. Every command here uses address 0 and motor 0.
        /// </summary>
        public PresetInitialization(ScriptE script)
        {
            switch (script)
            {
                case ScriptE.FindHome:
                    // Order matters. Parameter 6 is written with 60 and the motor moves 32 with
                    // opType 1, the value of MVP_REL. Then the currents, ramp mode 0 and the
                    // stallGuard parameters 173 and 174 are written before the loop starts.
                    StepsBeforeFindHomeLoop = new List<Command>
                    {
                        new Command(0, OpCodesE.TMCL_SAP, 140, 0, 5, "Set microstep resolution bei uns 5"),
                        new Command(0, OpCodesE.TMCL_SAP,   4, 0, 500, "Set max. positioning speed [int]"),
                        new Command(0, OpCodesE.TMCL_SAP,   5, 0,  50, "Set max. acceleration [int]"),
                        new Command(0, OpCodesE.TMCL_SAP,   6, 0,  60, "Set Motor Run Current to INIT Current *1.5"),
                        new Command(0, OpCodesE.TMCL_MVP,   1, 0,  32, "Rotate relative Pos 2^Microstepresolution = 2^5=32 Öffne um 1 Step, Idee um fixierte Ventile zu vermindern"),
                        new Command(0, OpCodesE.TMCL_SAP,   6, 0,  60, "Set Motor Run Current to max. current"),
                        new Command(0, OpCodesE.TMCL_SAP,   7, 0,  10, "Set standby current"),
                        new Command(0, OpCodesE.TMCL_SAP, 138, 0,   0, "Set ramp mode --> Position Mode"),
                        new Command(0, OpCodesE.TMCL_SAP, 173, 0,   1, "Set stallGuard filter enable"),
                        new Command(0, OpCodesE.TMCL_SAP, 174, 0,   0, "Set stallGuard threshold"),
                    };
                    // Sets parameter 6 to 100, stops the motor, reads parameter 1, writes it to 0
                    // and reads it again, so the final read is expected to return 0.
                    StepsAfterFindHomeLoop = new List<Command>
                    {
                        new Command(0, OpCodesE.TMCL_SAP,   6, 0, 100, "Set max. current --> Run Current"),
                        new Command(0, OpCodesE.TMCL_MST,   0, 0,   0, "Stopp Motor"),
                        new Command(0, OpCodesE.TMCL_GAP,   1, 0,   0, "Get actual position --> für debug gelesen"),
                        new Command(0, OpCodesE.TMCL_SAP,   1, 0,   0, "Set actual position --> Reset Koordinatensystem"),
                        new Command(0, OpCodesE.TMCL_GAP,   1, 0,   0, "Get actual position --> für errorhandlin. erwarte 0"),
                    };
                    break;
                case ScriptE.ZeroPosition:
                    // Same tail as FindHome but with parameter 6 at 200 and a second stop at the
                    // end; no before-loop steps are defined for this script.
                    StepsAfterFindHomeLoop = new List<Command>
                    {
                        new Command(0, OpCodesE.TMCL_SAP,   6, 0, 200, "Set max. current --&gt; Run Current"),
                        new Command(0, OpCodesE.TMCL_MST,   0, 0,   0, "Stop Motor"),
                        new Command(0, OpCodesE.TMCL_GAP,   1, 0,   0, "Get actual position --&gt; für debug gelesen"),
                        new Command(0, OpCodesE.TMCL_SAP,   1, 0,   0, "Set actual position --&gt; Reset Koordinatensystem"),
                        new Command(0, OpCodesE.TMCL_GAP,   1, 0,   0, "Get actual position --&gt; für errorhandlin. erwarte 0"),
                        new Command(0, OpCodesE.TMCL_MST,   0, 0,   0, "Stop Motor"),
                    };
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The explicit values are the opcode numbers carried by each command, so renumbering
        /// changes what is sent; XML serialization of an enum writes the member name, not this
        /// number.
        /// </summary>
        public enum OpCodesE { TMCL_MST = 3, TMCL_MVP = 4, TMCL_SAP = 5, TMCL_GAP = 6 };
        public enum MVPOptionsE { MVP_ABS, MVP_REL, MVP_COORD };

        [Serializable]
        public class Command
        {
            public byte Address { get; set; }
            public OpCodesE OpCode { get; set; }
            public byte OpType { get; set; }
            public byte Motor { get; set; }
            public int Value { get; set; }
            public string Description { get; set; }

            /// <summary>
            /// Parameterless constructor for XML deserialization, which then sets the public
            /// properties.
            /// </summary>
            private Command()
            {
            }
            public Command(byte address, OpCodesE opCode, byte opType, byte motor, int value, string description = "")
            {
                Address = address;
                OpCode = opCode;
                OpType = opType;
                Motor = motor;
                Value = value;
                Description = description;
            }
        }
    }
    /// <summary>
    /// One-way converter: ConvertBack throws, so bindings using it must not write back to the
    /// source.
    /// </summary>
    public class IsModeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            try
            {
                // If value is not a ModeItem of ModeE, the 'as' cast yields null and reading Mode
                // throws, which lands in the catch.
                var mode = (value as VMStepMotorSettings.ModeItem<EldeTra.Configuration.PresetInstrumentStepMotor.ModeE>).Mode;
                string param = parameter.ToString();
                // && binds tighter than ||, so there are three alternatives: ManuallyPosition with
                // "ManualPositioning", PIDController with "ReferenceChannelSelection" or
                // "PIDController", or CustomPIDController with either of those two. For example,
                // PIDController with parameter "ManualPositioning" gives Collapsed.
                if (mode == Configuration.PresetInstrumentStepMotor.ModeE.ManuallyPosition && param.CompareTo("ManualPositioning") == 0 || mode == Configuration.PresetInstrumentStepMotor.ModeE.PIDController && (param.CompareTo("ReferenceChannelSelection") == 0 || param.CompareTo("PIDController") == 0) || mode == Configuration.PresetInstrumentStepMotor.ModeE.CustomPIDController && (param.CompareTo("ReferenceChannelSelection") == 0 || param.CompareTo("PIDController") == 0))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                // Any failure, including a null parameter, shows a message box and falls back to
                // Visible, so the section stays shown rather than hidden.
                System.Windows.MessageBox.Show("Error in EldeTra.MVVM.Instruments.DRASATIX.StepMotor.IsModeToVisibilityConverter: \"parameter\" is not of type Configuration.PresetInstrumentStepMotor.ModeE");
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("EldeTra.MVVM.Instruments.DRASATIX.StepMotor.IsModeToVisibilityConverter.ConvertBack: Not supported");
        }
    }

}
