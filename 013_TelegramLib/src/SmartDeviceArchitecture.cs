/*
 * Describes one device architecture with a model name, a numeric model number, a numeric version
 * and a description under lowercase JSON names. ModelAndNumber and VersionString are computed from
 * these: model "A" with number 7 shows as "A (7)", and version 3 shows as "V3". The copy
 * constructor copies none of the values.
 */
#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
    public class SmartDeviceArchitecture : DataBase
    {
        #region Properties

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("modelnumber")]
        public int ModelNumber { get; set; }

        public string ModelAndNumber
        {
            get { return $"{Model} ({ModelNumber})"; }
        }

        [JsonProperty("version")]
        public int Version { get; set; }

        public string VersionString
        {
            get { return $"V{Version}"; }
        }

        [JsonProperty("description")]
        public string Description { get; set; }

        public override string Subtype { get; } = nameof(SmartDeviceArchitecture);

        #endregion

        // Constructors
        #region Constructors

        public SmartDeviceArchitecture()
        {

        }

        public SmartDeviceArchitecture(SmartDeviceArchitecture origin)
        {

        }

        #endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"*** NOT SUPPORTED ***";
        }
        /// <summary>
        /// Uses the same field order and separator as the list helper in the architectures
        /// response.
        /// </summary>
        public override string ToString()
        {
            return Model + " | " + ModelNumber + " | " + Version + " | " + Description;
        }
        #endregion

    }
}
