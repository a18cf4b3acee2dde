/*
 * Base type for one instrument's communication profile. The constructor fixes the instrument key,
 * and settable properties carry the enable flag, the auto-discover value, the label, the company
 * and the request strings with the regex or literal text used to confirm each answer. Here the two
 * communication-setting methods do nothing: one returns null and the other ignores its input, so a
 * derived type must override them to expose or accept settings.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Physics;



// ReSharper disable InconsistentNaming
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable ClassNeverInstantiated.Global

namespace EldeTra.instruments
{
    #region InstrumentCommunication
    public abstract class InstrumentCommunication
    {
        #region Fields
        #endregion
        /// <summary>
        /// The key is assigned only here; InstrumentKey has no setter, so it cannot change after
        /// construction.
        /// </summary>
        protected InstrumentCommunication(InstrumentCommunications.KeyE instrumentKey)
        {
            InstrumentKey = instrumentKey;
        }


        internal enum MessageTypeE
        {
            // ReSharper disable once UnusedMember.Global
            CompleteText,
            StringForPattern,
            CategoryForPattern,
            UnitForPattern
        }


        public virtual string? GetCommunicationSetting()
        {
            return null;
        }

        public virtual void SetCommunicationSetting(string key, string value) { }


        #region Properties


        public bool IsEnabled { get; set; }
        public int AutoDiscover { get; set; }

        /// <summary>
        /// A string send to the instrument to check if the communication responds with the right answer
        /// </summary>
        public string? ConnectRequest { get; set; }
        public string? IdnConfirmRegex { get; set; }
        public string? IdnConfirm { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so collection initializers such as IdnRequests
        /// = { ... } add to them directly.
        /// </summary>
        public List<string> IdnRequests { get; set; } = new();
        public List<string> SpecialActions { get; set; } = new();

        public string? VersionRequest { get; set; }
        public string? VersionConfirmRegex { get; set; }

        public string? IdRequest { get; set; }
        public string? IdConfirmRegex { get; set; }

        public string? SnRequest { get; set; }
        public string? SnConfirmRegex { get; set; }

        public InstrumentCommunications.KeyE InstrumentKey { get; } = default;

        public string Label { get; set; } = "unknown";
        public string Company { get; set; } = "unknown";

        #endregion
    }
    #endregion
}
