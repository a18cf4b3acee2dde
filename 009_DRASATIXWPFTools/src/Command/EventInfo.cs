namespace DRASATIX.WPF.Tools.Command
{
    /// <summary>
    /// The sender and arguments of an event, handed to an EventBindingCommand as its parameter.
    /// </summary>
    public class EventInfo<TEventArgs>
    {
        public EventInfo(object sender, TEventArgs e)
        {
            Sender = sender;
            EventArgs = e;
        }

        public object Sender { get; private set; }

        public TEventArgs EventArgs { get; private set; }
    }
}
