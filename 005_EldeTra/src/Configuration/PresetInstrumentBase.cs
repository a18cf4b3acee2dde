/*
 * Defines instrument presets that are written and read as XML through FileSerializerBase, under
 * the root element PresetInstrument. The base holds GUI presets: a list of per-channel trace flags
 * keyed by channel name. Derived classes fill these flags or add their own setup values.
 */
using NLog;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using DRASATIX.WPF.Tools.File;

namespace EldeTra.Configuration
{
    [Serializable, XmlRoot("PresetInstrument"), XmlInclude(typeof(PresetInstrumentT12x)), XmlInclude(typeof(PresetInstrumentStepMotor))]
    public abstract class PresetInstrumentBase : FileSerializerBase
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public PresetInstrumentBase() 
        {
        }

        public GUI GuiPresets { get; set; }
    }


    [Serializable]
    public class GUI
    {
        /// <summary>
        /// Starts as an empty list, so constructors such as PresetInstrument473's can add channels
        /// without creating it.
        /// </summary>
        public List<GuiChannel> Channels { get; set; } = new List<GuiChannel>();

        // Trace per channel settings
        [Serializable]
        public class GuiChannel
        {
            public string Key { get; set; }
            public bool IsEnlarged { get; set; }
            public bool IsFiltered { get; set; }
        }
    }

    public class PresetInstrument473 : PresetInstrumentBase
    {
        public PresetInstrument473() 
        {
            GuiPresets = new GUI();
            GuiPresets.Channels.Add(new GUI.GuiChannel() { Key = "FrostPoint", IsEnlarged = true, IsFiltered = true });
            GuiPresets.Channels.Add(new GUI.GuiChannel() { Key = "DewPoint", IsEnlarged = true, IsFiltered = true });
        }
    }

    public class PresetInstrumentT12x : PresetInstrumentBase
    {
        public enum ModelE
        { 
            T12,
            T12mk2
        }

        public enum SetupE
        {
            /// <summary>
            /// Each group has FIRST and LAST aliases that share values with its first and last
            /// entries. Undefined is 0, T12 currents run from 1 to 4 and T12mk2 configurations from
            /// 5 to 12. The aliases carry the same XmlEnum names as the entries they alias.
            /// </summary>
            [XmlEnum(Name = "Undefined")] UNDEFINED_FIRST, Undefined = UNDEFINED_FIRST, [XmlEnum(Name = "Undefined")] UNDEFINED_LAST = Undefined,
            [XmlEnum(Name = "I_0_1mA")] T12_CURRENT_FIRST, I_0_1mA = T12_CURRENT_FIRST, I_1_0mA35, I_2_0mA65, I_3_0mA, [XmlEnum(Name = "I_3_0mA")] T12_CURRENT_LAST = I_3_0mA,
            [XmlEnum(Name = "T12mk2_CFG1")] T12mk2_CFG_FIRST, T12mk2_CFG1 = T12mk2_CFG_FIRST, T12mk2_CFG2, T12mk2_CFG3, T12mk2_CFG4, T12mk2_CFG5, T12mk2_CFG6, T12mk2_CFG7, T12mk2_CFG8, [XmlEnum(Name = "T12mk2_CFG8")] T12mk2_CFG_LAST = T12mk2_CFG8
        }

        public SetupE Setup { get; set; }
        public SetupE Gain { get; set; }

        /// <summary>
        /// Leaves Setup and Gain at 0, which is Undefined. XmlSerializer needs this parameterless
        /// constructor.
        /// </summary>
        public PresetInstrumentT12x()
        {
        }

        public PresetInstrumentT12x(ModelE model)
        {
            // T12 starts at I_2_0mA65 (3) and T12mk2 at its first configuration (5). Gain starts
            // Undefined for both.
            switch(model)
            {
                case ModelE.T12:
                    Setup = SetupE.I_2_0mA65;
                    Gain = SetupE.UNDEFINED_FIRST;
                    break;
                case ModelE.T12mk2:
                    Setup = SetupE.T12mk2_CFG_FIRST;
                    Gain = SetupE.UNDEFINED_FIRST;
                    break;
            }
        }
    }
}
