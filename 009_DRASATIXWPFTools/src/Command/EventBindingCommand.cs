/*
 * Adapts an ordinary EventHandler<TEventArgs> into a RelayCommand whose parameter is an EventInfo,
 * and passes the handler the sender and args taken from that parameter.
 */
using System;

namespace DRASATIX.WPF.Tools.Command
{
    public class EventInfo: EventInfo<EventArgs>
    {
        public EventInfo(object sender, EventArgs e) : base(sender, e) { }
    }
    
    public class EventBindingCommand<TEventArgs> : RelayCommand<EventInfo<TEventArgs>> where TEventArgs : EventArgs
    {
        public EventBindingCommand(EventHandler<TEventArgs> handler) : base(info => handler(info.Sender, info.EventArgs))
        { }
    }
}
