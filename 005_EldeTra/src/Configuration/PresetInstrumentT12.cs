using System.Xml.Serialization;

namespace EldeTra.Configuration
{
    /// <summary>
    /// Preset for T12 calibration unit
    /// </summary>
    public class PresetInstrumentT12 : PresetInstrumentBase
    {
        #region Enums
        /// <summary>
        /// Setup defaults to I_2_0mA65, not Undefined, so a new preset starts with that setup.
        /// </summary>
        public enum SetupE { I_0_1mA, I_1_0mA35, I_2_0mA65, I_3_0mA, Undefined }
        #endregion Enums

        /// <summary>
        /// Output scaling in mA
        /// </summary>
        public SetupE Setup { get; set; } = SetupE.I_2_0mA65;
    }
}
