/*
 * Holds the settings used to detect and talk to one instrument: request strings, confirmation
 * regexes, terminators and per-channel single-read definitions. Most string settings are kept in
 * one private dictionary under fixed keys, so their getters throw KeyNotFoundException until the
 * matching setter has run. IdnGroup, set to empty during construction, and Info, created on
 * demand, are the exceptions. Subclasses for the network, serial, specific and virtual types pass
 * their type and key through the public constructor. Instances sort by Label through CompareTo.
 */
using System;
using System.Collections.Generic;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;

namespace EldeTra.instruments
{
    public class InstrumentCommunication : IComparable
    {
        public enum ConnectResultE
        {
            Undefined = 0,
            OpenDialogWithErrorMessage = 1,
            DontOpenDialogWithErrorMessage = 2
        }

        public List<string> IdnRequests { get; set; } = new List<string>();
        public int ShowStatisticReadTimeoutInMs { get; set; } = 2000;

        #region Shared Settings Both Instrument Types

        /// <summary>
        /// Backing store for the dictionary-based properties; a key appears only after its property
        /// setter or CreateIfNull has run, which is why most getters can throw on a fresh instance.
        /// </summary>
        private Dictionary<string, string> fields = new Dictionary<string, string>();

        /// <summary>
        /// Each single-read setting has its own map keyed by a string. The code here does not link
        /// the keys across maps, so each map must be filled on its own.
        /// </summary>
        private Dictionary<string, string> _singleReadStrings = new Dictionary<string, string>();
        private Dictionary<string, Physics.CategoryE> _singleReadTypes = new Dictionary<string, Physics.CategoryE>();
        private Dictionary<string, Physics.UnitE> _singleReadUnits = new Dictionary<string, Physics.UnitE>();
        private Dictionary<string, MBasicInstrumentChannel.TypeE> _singleReadSetPt = new Dictionary<string, MBasicInstrumentChannel.TypeE>();
        private Dictionary<string, double> _singleReadFactor = new Dictionary<string, double>();
        private Dictionary<string, string> _singleReadRegex = new Dictionary<string, string>();
        private Dictionary<string, bool> _singleReadIsDebug = new Dictionary<string, bool>();
        private Dictionary<string, bool> _singleReadIsHighlighted = new Dictionary<string, bool>();

        #endregion

        #region Construction Functions
        /// <summary>
        /// Sets the type and key to Undefined; since it is private, only code inside this class can
        /// call it.
        /// </summary>
        private InstrumentCommunication()
        {
            Initialize(InstrumentCommunicationType.Undefined, InstrumentCommunications.KeyE.Undefined);
        }

        public InstrumentCommunication(InstrumentCommunicationType communicationType, InstrumentCommunications.KeyE key)
        {
            Initialize(communicationType, key);
        }

        /// <summary>
        /// Both constructors route through here. Setting IdnGroup to an empty string makes it the
        /// only fields entry present right after construction.
        /// </summary>
        private void Initialize(InstrumentCommunicationType communicationType, InstrumentCommunications.KeyE key)
        {
            CommunicationType = communicationType;
            Key = key;
            IdnGroup = "";
        }
        /// <summary>
        /// Orders instances by Label using an ordinal, case-sensitive comparison, so "Zeta" sorts
        /// before "alpha" because 'Z' (90) is below 'a' (97). A null argument or an object of
        /// another type throws ArgumentException. Reading Label on either side also throws if that
        /// label was never set.
        /// </summary>
        public int CompareTo(object obj)
        {
            InstrumentCommunication other = obj as InstrumentCommunication;
            if (other == null)
                throw new ArgumentException("Object is not an InstrumentCommunication");

            return string.Compare(Label, other.Label, StringComparison.Ordinal);
        }
        #endregion

        #region Properties

        public InstrumentCommunicationType CommunicationType { get; internal set; }

        public InstrumentCommunications.KeyE Key { get; internal set; }

        /// <summary>
        /// Only code in the same assembly can change this flag; it starts false.
        /// </summary>
        public bool IsEnabled { get; internal set; }

        /// <summary>
        /// Alias for IdnConfirm, so it throws in the same way until IdnConfirm has been set.
        /// </summary>
        public string Id
        {
            get { return IdnConfirm; }
        }

        public int AutoDiscover
        {
            // Stored as text and parsed back on each read, so 1 is kept as "1".
            get { return Convert.ToInt32(fields["autodiscover"]); }
            set { fields["autodiscover"] = value.ToString(); }
        }

        public string ConnectRequest
        {
            get { return fields["connectString"]; }
            set { fields["connectString"] = value; }
        }

        public string ConnectConfirmRegex { get; set; }

        public int ConnectRepetition { get; set; }

        /// <summary>
        /// Starts as Undefined (0), the default value of the enum.
        /// </summary>
        public ConnectResultE ConnectResult { get; set; }

        public string Company
        {
            get { return fields["company"]; }
            set { fields["company"] = value; }
        }

        public string Info
        {
            // CreateIfNull first adds a null entry, so Info reads null instead of throwing when it
            // has never been set.
            get { CreateIfNull("info"); return fields["info"]; }
            set { CreateIfNull("info"); fields["info"] = value; }
        }

        public string Label
        {
            get { return fields["label"]; }
            set { fields["label"] = value; }
        }

        public string SnConfirmRegex
        {
            get { return fields["snConfirmRegex"]; }
            set { fields["snConfirmRegex"] = value; }
        }

        public string SnRequest
        {
            get { return fields["snRequest"]; }
            set { fields["snRequest"] = value; }
        }

        public string IdRequest
        {
            get { return fields["idRequest"]; }
            set { fields["idRequest"] = value; }
        }

        public string IdConfirmRegex
        {
            get { return fields["idConfirmRegex"]; }
            set { fields["idConfirmRegex"] = value; }
        }

        public string IdnConfirm
        {
            get { return fields["idnConfirm"]; }
            set { fields["idnConfirm"] = value; }
        }

        public string IdnConfirmRegex
        {
            get { return fields["idnConfirmRegex"]; }
            set { fields["idnConfirmRegex"] = value; }
        }

        public string Detection2ndLevelConfirm
        {
            get { return fields["detection2ndLevelConfirm"]; }
            set { fields["detection2ndLevelConfirm"] = value; }
        }

        public string Detection2ndLevelConfirmRegex
        {
            get { return fields["detection2ndLevelConfirmRegex"]; }
            set { fields["detection2ndLevelConfirmRegex"] = value; }
        }

        public string Detection2ndLevelRequest
        {
            get { return fields["detection2ndLevelRequest"]; }
            set { fields["detection2ndLevelRequest"] = value; }
        }

        public string IdnGroup
        {
            get { return fields["idnGroup"]; }
            set { fields["idnGroup"] = value; }
        }

        public string VersionRequest
        {
            get { return fields["versionRequest"]; }
            set { fields["versionRequest"] = value; }
        }

        public string TerminatorSend
        {
            get { return fields["terminatorSend"]; }
            set { fields["terminatorSend"] = value; }
        }

        public string TerminatorReceive
        {
            get { return fields["terminatorReceive"]; }
            set { fields["terminatorReceive"] = value; }
        }

        public bool ShowStatisticChannels { get; set; }

        /// <summary>
        /// Adds the key with defaultValue only if it is missing and leaves an existing value
        /// untouched; with the default argument the new entry is null.
        /// </summary>
        private void CreateIfNull(string key, string defaultValue = null)
        {
            if (!fields.ContainsKey(key))
            {
                fields[key] = defaultValue;
            }
        }

        #endregion

        /// <summary>
        /// The single-read setters swap the whole map reference without copying or null-checking
        /// it, so a caller that still holds the old map no longer affects this instance.
        /// </summary>
        public Dictionary<string, string> SingleReadStrings
        {
            get { return _singleReadStrings; }
            set { _singleReadStrings = value; }
        }

        public Dictionary<string, Physics.CategoryE> SingleReadTypes
        {
            get { return _singleReadTypes; }
            set { _singleReadTypes = value; }
        }

        public Dictionary<string, Physics.UnitE> SingleReadUnits
        {
            get { return _singleReadUnits; }
            set { _singleReadUnits = value; }
        }

        /// <summary>
        /// SingleReadType (singular) exposes the map of channel types held in _singleReadSetPt. It
        /// is separate from SingleReadTypes, which holds physics categories.
        /// </summary>
        public Dictionary<string, MBasicInstrumentChannel.TypeE> SingleReadType
        {
            get { return _singleReadSetPt; }
            set { _singleReadSetPt = value; }
        }

        public Dictionary<string, double> SingleReadFactor
        {
            get { return _singleReadFactor; }
            set { _singleReadFactor = value; }
        }

        public Dictionary<string, string> SingleReadRegex
        {
            get { return _singleReadRegex; }
            set { _singleReadRegex = value; }
        }

        public Dictionary<string, bool> SingleReadIsDebug
        {
            get { return _singleReadIsDebug; }
            set { _singleReadIsDebug = value; }
        }

        public Dictionary<string, bool> SingleReadIsHighlighted
        {
            get { return _singleReadIsHighlighted; }
            set { _singleReadIsHighlighted = value; }
        }
    }
}
