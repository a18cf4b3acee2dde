/*
 * Describes the JSON shape of an equipment channel and a key holding only its ID. A channel links
 * to its type through EquipmentChannelTypeID and to its equipment through EquipmentID.
 */
using Newtonsoft.Json;

namespace BriraBex.Command
{
    public class GETEquipmentChannelsData : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelID")]
        public int? EquipmentChannelID { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelName")]
        public string EquipmentChannelName { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelTypeID")]
        public int? EquipmentChannelTypeID { get; set; }

        [JsonProperty(PropertyName = "EquipmentID")]
        public int? EquipmentID { get; set; }

        /// <summary>
        /// The three flags are nullable, so a reply without them leaves null rather than false.
        /// </summary>
        [JsonProperty(PropertyName = "IsMonitoredChannel")]
        public bool? IsMonitoredChannel { get; set; }

        [JsonProperty(PropertyName = "IsReferenceChannel")]
        public bool? IsReferenceChannel { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public bool? IsActive { get; set; }

        [JsonProperty(PropertyName = "EquipmentChannelNameAlias")]
        public string EquipmentChannelNameAlias { get; set; }

        public GETEquipmentChannelsData() { }
        /// <summary>
        /// Sets only the channel ID and leaves every other field null.
        /// </summary>
        public GETEquipmentChannelsData(int? equipmentChannelId)
        {
            EquipmentChannelID = equipmentChannelId;
        }
    }

    /// <summary>
    /// Holds only EquipmentChannelID, for calls that need the identifier without the rest of the
    /// channel.
    /// </summary>
    public class EquipmentChannelsKey : JsonExtensions
    {
        [JsonProperty(PropertyName = "EquipmentChannelID")]
        public int? EquipmentChannelID { get; set; }

        public EquipmentChannelsKey() { }
    }
}
