/*
 * Holds progress as plain values: range, current value and text, plus a nested Sub for an inner
 * step.
 */
namespace DRASATIX.WPF.Tools.Communication.TelegramSequences
{
    public class SequenceProgressBase
    { 
        public int Min { get; set; }
        public int Max { get; set; }
        public int Value { get; set; }
        public string Info { get; set; } = "";
    }
    public class SequenceProgress: SequenceProgressBase
    {
        public SequenceProgressBase Sub { get; set; } = new SequenceProgressBase();
    }
}
