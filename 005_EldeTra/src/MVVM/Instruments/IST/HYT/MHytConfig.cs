/*
 * Holds the HYT channel selection as a grid of channel groups, saves it as XML in a fixed settings
 * folder and builds a default grid when loading fails. Deserialize reads the file and, on any
 * exception, falls back to the data-filled constructor, which builds four groups of eight
 * channels. The nested Channel type holds per-channel fields plus static helpers that flatten the
 * grid, set every channel's Selected flag and look up a selected channel by Index.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.IO;
using System.Linq;


namespace EldeTra.MVVM.Instruments.IST.HYT
{
    public class MHytConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The outer collection holds the groups and each inner one the channels of a group; the
        /// Channel helpers flatten it in outer-then-inner order.
        /// </summary>
        private ObservableCollection<ObservableCollection<Channel>> _checkboxes = new ObservableCollection<ObservableCollection<Channel>>();
        public ObservableCollection<ObservableCollection<Channel>> Checkboxes
        {
            get { return _checkboxes; }
            // Notifies only when the whole grid is replaced; adding or removing groups is reported
            // by the collections themselves.
            set { _checkboxes = value; OnPropertyChanged("Checkboxes"); }
        }
        /// <summary>
        /// Creates an empty grid; because it adds no channels, a grid loaded by XmlSerializer
        /// contains only the groups from the file.
        /// </summary>
        public MHytConfig()
        {
            Initialize(false);
        }
        public MHytConfig(bool withData)
        {
            Initialize(withData);
        }

        /// <summary>
        /// Makes sure the settings folder exists and, only when withData is true, appends 32
        /// default channels to Checkboxes.
        /// </summary>
        private void Initialize(bool withData=false)
        {
            string directory = _directory;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string file = Path.Combine(directory, "Channels.xml");

            if (withData)
            {
                int index = 0;
                // Advances one character per channel, so the 32 channels get '!' through '@';
                // Command reuses it, e.g. the first channel gets "c!".
                char index2 = '!';

                for (int i = 0; i < 4; i++)
                {
                    ObservableCollection<Channel> oc = new ObservableCollection<Channel>();

                    for (int j = 0; j < 8; j++)
                    {
                        // Index runs 0 to 31 across groups, and Label is one-based with two
                        // digits, e.g. Index 9 gets Hyt10.
                        oc.Add(new Channel { Index = index, Address = index2, Command = "c" + index2, Selected = true, Label = "Hyt" + (index + 1).ToString("D2") }); // Last index might not make sense. It's there is if we want to chanmge the order at some point
                        index2++;
                        index++;
                    }
                    Checkboxes.Add(oc);
                }
            }
        }

        public class Channel : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public int Index { get; set; }
            public char Address { get; set; }
            public string Command { get; set; }
            private bool _selected = true;
            public bool Selected 
            {
                get { return _selected; }
                set { _selected = value; OnPropertyChanged("Selected"); }
            }
            public string Label { get; set; }
            /// <summary>
            /// Loops over the flattened copy, whose items are the same Channel objects, so every
            /// original channel changes and raises its own Selected notification.
            /// </summary>
            public static void SelectAll(ObservableCollection<ObservableCollection<Channel>> checkboxes)
            {
                var checkboxAsArray = ToArray(checkboxes);

                foreach (var checkbox in checkboxAsArray)
                {
                    checkbox.Selected = true;
                }
            }

            public static void UnselectAll(ObservableCollection<ObservableCollection<Channel>> checkboxes)
            {
                var checkboxAsArray = ToArray(checkboxes);

                foreach (var checkbox in checkboxAsArray)
                {
                    checkbox.Selected = false;
                }
            }

            /// <summary>
            /// Returns a new collection holding every channel of every group in order; the grid
            /// itself is left unchanged, and an empty grid gives an empty result.
            /// </summary>
            public static ObservableCollection<Channel> ToArray(ObservableCollection<ObservableCollection<Channel>> checkboxes)
            {
                ObservableCollection<Channel> result = new ObservableCollection<Channel>();

                foreach (var checkboxOc in checkboxes)
                {
                    foreach (var checkbox in checkboxOc)
                    {
                        result.Add(checkbox);
                    }
                }

                return result;
            }

            /// <summary>
            /// Matches on the Index property, not on position, and returns the first match only if
            /// it is selected; otherwise, or when no channel has that Index, returns null.
            /// </summary>
            public static Channel GetIfSelected(ObservableCollection<Channel> sensors, int index)
            {
                Channel result = sensors.FirstOrDefault(x => x.Index == index);

                if (result != null && result.Selected)
                    return result;

                return null;
            }
        }

        /// <summary>
        /// Relative path, so it resolves against the process's current working directory.
        /// </summary>
        private static string _directory = Path.Combine(@".\Settings\Presets\IST\HYT");
        private static string _file = "Channels.xml";

        public static void Serialize(MHytConfig config)
        {
            string directory = _directory;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string file = Path.Combine(directory, _file);

            XmlSerializer serializer = new XmlSerializer(typeof(MHytConfig));
            TextWriter writer = new StreamWriter(file);
            serializer.Serialize(writer, config);
            writer.Close();
        }

        /// <summary>
        /// Any failure opening or parsing the file, including a missing file, yields a default grid
        /// of 32 selected channels instead of an error; that default is not written to disk.
        /// </summary>
        public static MHytConfig Deserialize()
        {
            string directory = _directory;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string file = Path.Combine(directory, _file);
            MHytConfig result = null;

            try
            {
                FileStream fsr = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                XmlSerializer serializer = new XmlSerializer(typeof(MHytConfig));
                result = (MHytConfig)serializer.Deserialize(fsr);
                fsr.Close();
            }
            catch(Exception)
            {
                result = new MHytConfig(true);
            }
          
            return result;
        }
    }
}
