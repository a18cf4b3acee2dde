namespace pelnedex
{
    /// <summary>
    /// One reading of a channel, matched to its column by Name in SendData.
    /// </summary>
    public class ValueChannel
    {
        /// <summary>
        /// Name of the channel.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Value read.
        /// </summary>
        public double Value { get; set; }
    }
}
