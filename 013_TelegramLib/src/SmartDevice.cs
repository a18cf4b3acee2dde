/*
 * Describes one smart device by model, serial, port, description and state, all strings under
 * lowercase JSON names. The copy constructor leaves each of these null instead of copying them
 * from the origin. ToSimpleProtocol returns the not-supported marker.
 */
#region
using Newtonsoft.Json;
#endregion

namespace TelegramLib
{
    public class SmartDevice : DataBase
    {
        #region Properties

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("port")]
        public string Port { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        public override string Subtype { get; } = nameof(SmartDevice);

        #endregion

        // Constructors
        #region Constructors

        public SmartDevice()
        {

        }

        public SmartDevice(SmartDevice origin)
        {

        }

        #endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"*** NOT SUPPORTED ***";
        }

        #endregion

    }
}
