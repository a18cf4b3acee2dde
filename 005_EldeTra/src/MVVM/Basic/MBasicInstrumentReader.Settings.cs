using System;
using System.Linq;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Core;
using EldeTra.instruments;

namespace EldeTra.MVVM.Basic
{
    /// <summary>
    /// Channel slots and constants of a reader that works on the values of other instruments: a
    /// slot names a channel of another connected instrument (chosen in the settings view), a
    /// constant a number the user can edit. Both live in Settings, found again by key or title.
    /// </summary>
    public abstract partial class MBasicInstrumentReader
    {
        /// <summary>
        /// Adds a slot for a channel of another instrument; the title defaults to the key.
        /// </summary>
        protected void AddChannel(Physics.CategoryE category, Enum key, string title = null, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddChannel(null, key, title ?? key.ToString(), category, selectedChannel);
        }

        protected void AddChannel(Physics.CategoryE category, string key, string title = null, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddChannel(null, key, title ?? key, category, selectedChannel);
        }

        /// <summary>
        /// Adds a slot whose key is its title.
        /// </summary>
        protected void AddChannel(Physics.CategoryE category, string title, MBasicInstrumentChannel selectedChannel)
        {
            Settings.AddChannel(null, title, title, category, selectedChannel);
        }

        /// <summary>
        /// Adds a slot for a set point of another instrument; the title defaults to the key.
        /// </summary>
        protected void AddSetPtChannel(Physics.CategoryE category, Enum key, string title = null, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddSetPtChannel(null, key, title ?? key.ToString(), category, selectedChannel);
        }

        protected void AddSetPtChannel(Physics.CategoryE category, string key, string title = null, MBasicInstrumentChannel selectedChannel = null)
        {
            Settings.AddSetPtChannel(null, key, title ?? key, category, selectedChannel);
        }

        protected void AddSetPtChannel(Physics.CategoryE category, string title, MBasicInstrumentChannel selectedChannel)
        {
            Settings.AddSetPtChannel(null, title, title, category, selectedChannel);
        }

        /// <summary>
        /// Adds a constant under a key of its own.
        /// </summary>
        protected void AddConstantChannel(Enum key, string title, string unit, double value)
        {
            Settings.AddChannel(key, title, unit, value);
        }

        /// <summary>
        /// Adds a constant whose key is its title.
        /// </summary>
        protected void AddConstantChannel(string title, string unit = "", double value = 0.0)
        {
            Settings.AddChannel(title, title, unit, value);
        }

        /// <summary>
        /// The channel chosen for a slot; null when the slot is unknown or nothing is chosen.
        /// </summary>
        public MBasicInstrumentChannel GetChannel(Enum key)
        {
            return GetChannel(key.ToString());
        }

        /// <param name="keyOrTitle">the slot's key, or else its title</param>
        public MBasicInstrumentChannel GetChannel(string keyOrTitle)
        {
            MBasicInstrumentSettings.Selected slot = Settings.SelectedChannels.FirstOrDefault(c => c.Key == keyOrTitle)
                ?? Settings.SelectedChannels.FirstOrDefault(c => c.Title == keyOrTitle);
            return slot == null ? null : slot.Channel;
        }

        /// <summary>
        /// The set point chosen for a slot; null when the slot is unknown or nothing is chosen.
        /// </summary>
        public MBasicInstrumentChannel GetSetPtChannel(Enum key)
        {
            return GetSetPtChannel(key.ToString());
        }

        public MBasicInstrumentChannel GetSetPtChannel(string keyOrTitle)
        {
            MBasicInstrumentSettings.SelectedSetPt slot = Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Key == keyOrTitle)
                ?? Settings.SelectedSetPtChannels.FirstOrDefault(c => c.Title == keyOrTitle);
            return slot == null ? null : slot.Channel;
        }

        /// <summary>
        /// The value of a constant; null when no constant has this key or title.
        /// </summary>
        public double? GetConstant(Enum key)
        {
            return GetConstant(key.ToString());
        }

        public double? GetConstant(string keyOrTitle)
        {
            MBasicInstrumentSettings.Constant constant = FindConstant(keyOrTitle);
            return constant == null ? (double?)null : constant.Value;
        }

        /// <summary>
        /// Changes the value of a constant; an unknown key or title changes nothing.
        /// </summary>
        public void SetConstant(string keyOrTitle, double value)
        {
            MBasicInstrumentSettings.Constant constant = FindConstant(keyOrTitle);
            if (constant != null)
            {
                constant.Value = value;
            }
        }

        /// <summary>
        /// Points the slot with this title at a channel of a connected instrument; the slot is
        /// cleared when that instrument is not connected or has no such channel.
        /// </summary>
        protected void SetChannel(string title, InstrumentCommunications.KeyE instrumentKey, string serial, string channelKey)
        {
            MBasicInstrumentSettings.Selected slot = Settings.SelectedChannels.FirstOrDefault(c => c.Title == title);
            if (slot == null)
            {
                return;
            }

            MBasicInstrumentReader reader;
            Controller.Instance.BasicReaders.TryGetValue(UniqueKey.Get(instrumentKey, serial), out reader);
            slot.Channel = reader == null ? null : reader.Data.Channels.FirstOrDefault(c => c.Key == channelKey);
        }

        private MBasicInstrumentSettings.Constant FindConstant(string keyOrTitle)
        {
            return Settings.Constants.FirstOrDefault(c => c.Key == keyOrTitle)
                ?? Settings.Constants.FirstOrDefault(c => c.Title == keyOrTitle);
        }
    }
}
