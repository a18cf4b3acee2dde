/*
 * Sample types for the filtering combo box. Channel implements IListItem with a label and a test
 * against a Criteria that compares Mode values. Module builds a fixed list of three channels, two
 * in Mode1 and one in Mode2.
 */
using System.Collections.Generic;

namespace DRASATIX.WPF.Tools.UserControls.ComboBoxWithFilter
{
    public class TestClasses
    {
        public class Criteria : ICriteria
        {
            public Channel.ModeE Mode { get; set; }
            public Criteria(Channel.ModeE mode)
            {
                this.Mode = mode;
            }
        }
        public class Channel : IListItem
        {
            public enum ModeE
            {
                Mode1,Mode2,Mode3           
            }
            public bool IsComplied(ICriteria criteria)
            {
                // The as-cast gives null for any ICriteria that is not this Criteria class, so
                // such an argument throws a NullReferenceException here.
                return (criteria as Criteria).Mode == Mode;                
            }
            /// <summary>
            /// The label shown for a channel is its Name, for example "Channel 1".
            /// </summary>
            public string Label { get { return Name; } }

            public int Key { get; set; }
            public string Name { get; set; }
            public ModeE Mode { get; set; }
            /// <summary>
            /// The initializer runs before the constructor body, so every channel ends up with Data
            /// equal to [1.1, 2.2, 3.3].
            /// </summary>
            public List<double> Data { get; set; } = new List<double>(); 
            public Channel(int key, string name, ModeE mode)
            {
                Key = key;
                Name = name;
                Mode = mode;
                Data.Add(1.1);
                Data.Add(2.2);
                Data.Add(3.3);
            }
        }

        public class Module
        {
            #region Properties
            public List<Channel> Channels { get; set; }
            #endregion
            #region Constructor
            public Module()
            {
                Channels = new List<Channel>();
                Channels.Add(new Channel(1, "Channel 1", Channel.ModeE.Mode1));
                Channels.Add(new Channel(2, "Channel 2", Channel.ModeE.Mode1));
                // A Criteria of Mode1 matches channels 1 and 2, Mode2 matches only channel 3, and
                // Mode3 matches none.
                Channels.Add(new Channel(3, "Channel 3", Channel.ModeE.Mode2));
            }
            #endregion
        }
    }
}
