/*
 * Keeps the mini terminal's command history as a newest-first list of unique entries, capped at
 * NumOfEntries and stored in a file through FileSerializerBase. HistoryInfo does the list work and
 * calls back to its owning MMiniTermStorage to save after every insert. Load replaces the history
 * with the one read from FilePath and reattaches it to this owner. MMiniTerm only holds the
 * Gecko4ScriptNRun it is given.
 */
using EldeTra.MVVM;
using DRASATIX.WPF.Tools.File;
using ScriptNRunLib;
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.IO.Ports;

namespace EldeTra.MVVM.MiniTerm
{
    internal class MMiniTerm
    {
        #region construction

        private Gecko4ScriptNRun _geckoMiniTerm;

        public MMiniTerm(Gecko4ScriptNRun geckoMiniTerm)
        {
            _geckoMiniTerm = geckoMiniTerm;
        }

        #endregion construction

        public string WriteToCOM(string s)
        {
            return "";
        }
    }

    /// <summary>
    /// Class to store the miniterm history.
    /// </summary>
    public class MMiniTermStorage : FileSerializerBase
    {
        public class HistoryInfo
        {
            // constructor

            private HistoryInfo() 
            {
                // Leaves _owner unset, so a history made this way saves nothing on Insert.
                HistoryCollection = new ObservableCollection<string>();
            }

            public HistoryInfo(MMiniTermStorage owner)
            {
                _owner = owner;
                HistoryCollection = new ObservableCollection<string>();
            }

            public HistoryInfo(HistoryInfo history, MMiniTermStorage owner)
            {
                // Shares the given collection instead of copying it; NumOfEntries is not taken
                // over and starts at 20.
                HistoryCollection = history.HistoryCollection;
                _owner = owner;
            }

            // properties

            public ObservableCollection<string> HistoryCollection { get; set; }
            public int NumOfEntries { get; set; } = 20;

            // others

            public void Insert(string command)
            {
                // check for empty string
                if (String.IsNullOrEmpty(command))
                {
                    return;
                }

                // if already exists, move to first position
                if (HistoryCollection.Contains(command))
                {
                    // Example: with [b, a], Insert("a") moves index 1 to 0, giving [a, b], so
                    // entries stay unique.
                    int idx = HistoryCollection.IndexOf(command);
                    HistoryCollection.Move(idx, 0);
                }
                else
                {
                    HistoryCollection.Insert(0, command);
                }

                // if to much entries at 20 for now, remove the last one
                while (HistoryCollection.Count > NumOfEntries)
                {
                    // A loop rather than one removal, so a list already longer than the limit,
                    // such as one loaded from file, is trimmed fully.
                    HistoryCollection.RemoveAt(HistoryCollection.Count - 1);
                }

                // save history whenever an entry is inserted
                _owner?.Save();
            }

            //
            // locals
            //

            MMiniTermStorage _owner;
        }

        // properties

        public HistoryInfo History { get; set; }

        // construction

        public MMiniTermStorage()
        {
            // Without a FilePath, Load and Save return at once and the history lives in memory
            // only.
            History = new HistoryInfo(this);
        }

        public MMiniTermStorage(string filePath)
        {
            FilePath = filePath;
            History = new HistoryInfo(this);
        }

        //
        // file IO
        //

        [XmlIgnore]
        public string FilePath { get; private set; }

        public void Load()
        {
            if (String.IsNullOrEmpty(FilePath))
            {
                return;
            }
            // A fresh storage for the same path is passed to Deserialize with true; only a
            // non-null result replaces History.
            MMiniTermStorage storage = Deserialize(FilePath, new MMiniTermStorage(FilePath), true);
            if (storage != null)
            {
                // Rewrapping with this as owner makes later inserts save through this instance.
                History = new HistoryInfo(storage.History, this);
            }
        }
        public void Save()
        {
            if (String.IsNullOrEmpty(FilePath))
            {
                return;
            }
            Serialize(this, FilePath);
        }
    }
}
