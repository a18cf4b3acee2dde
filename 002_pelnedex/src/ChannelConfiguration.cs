namespace pelnedex
{
    /// <summary>
    /// One configured channel: the column of the readings list it fills and the name its values
    /// are matched by in SendData.
    /// </summary>
    public class ChannelConfiguration
    {
        /// <summary>
        /// Position of this channel in the readings list.
        /// </summary>
        public short Column { get; set; }

        /// <summary>
        /// Name of the channel.
        /// </summary>
        public string Name { get; set; }
    }
}
