/*
 * Holds a channel configuration made of two observable lists of entries, one for voltage and one
 * for current, together with the path of the file the configuration belongs to. Each entry has a
 * label, a unit and two pairs of minimum and maximum values. Setup rebuilds both lists from counts
 * and prefixes. After construction, SetFilePath is the only way to change FilePath. Every Entry
 * setter raises a change notification, so views bound to the lists see edits.
 */
using System.Collections.ObjectModel;
using System.IO;
using DRASATIX.WPF.Tools.Command;
using Directories = DRASATIX.WPF.Tools.Environment.Directories;

namespace EldeTra.MVVM.DRASATIX.UIDAQ
{
    public class MConfig
    {
        /// <summary>
        /// Creates the parent directory before storing the path, so later writes to FilePath find
        /// the folder in place. If creation throws, FilePath keeps its old value.
        /// </summary>
        public void SetFilePath(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            FilePath = filePath;
        }

        public void Setup(int numOfVoltageChannels, string voltagePrefix, string voltageUnit,
            int numOfCurrentChannels, string currentPrefix, string currentUnit, int indexStart = 1)
        {
            // Clearing first lets Setup run again without appending to the old entries. Labels
            // count up from indexStart: three voltage channels with prefix "U" and the default
            // start of 1 give U1, U2 and U3. A count of zero or less leaves the list empty.
            VoltageList.Clear();
            for (int i = indexStart; i < numOfVoltageChannels + indexStart; i++)
            {
                VoltageList.Add(new Entry { Label = voltagePrefix + i, Unit = voltageUnit });
            }
            CurrentList.Clear();
            for (int i = indexStart; i < numOfCurrentChannels + indexStart; i++)
            {
                CurrentList.Add(new Entry { Label = currentPrefix + i, Unit = currentUnit });
            }
        }

        public ObservableCollection<Entry> VoltageList { get; set; } = new ObservableCollection<Entry>();

        public ObservableCollection<Entry> CurrentList { get; set; } = new ObservableCollection<Entry>();

        /// <summary>
        /// The default path is assigned without creating its directory; only SetFilePath does that.
        /// </summary>
        public string FilePath { get; private set; } =
            Directories.ApplicationDirectory + "\\Settings\\UIDAQ\\ChannelConfig.uidaq";

        /// <summary>
        /// Setters store the value and notify without comparing it to the old one, so assigning an
        /// unchanged value still raises PropertyChanged.
        /// </summary>
        public class Entry : ObservableClass
        {
            private string _label = "label";
            private double _valueMin;
            private double _valueMax;
            private double _scaleMin;
            private double _scaleMax;
            private string _unit = "unit";

            public string Label
            {
                get { return _label; }
                set
                {
                    _label = value;
                    RaisePropertyChanged("Label");
                }
            }

            public double ValueMin
            {
                get { return _valueMin; }
                set
                {
                    _valueMin = value;
                    RaisePropertyChanged("ValueMin");
                }
            }

            public double ValueMax
            {
                get { return _valueMax; }
                set
                {
                    _valueMax = value;
                    RaisePropertyChanged("ValueMax");
                }
            }

            public double ScaleMin
            {
                get { return _scaleMin; }
                set
                {
                    _scaleMin = value;
                    RaisePropertyChanged("ScaleMin");
                }
            }

            public double ScaleMax
            {
                get { return _scaleMax; }
                set
                {
                    _scaleMax = value;
                    RaisePropertyChanged("ScaleMax");
                }
            }

            public string Unit
            {
                get { return _unit; }
                set
                {
                    _unit = value;
                    RaisePropertyChanged("Unit");
                }
            }
        }
    }
}
