 /*
  * Describes an instrument reached over the network by adding a serial, an IP address and a port
  * to the shared instrument settings. These three values live as text in a private dictionary,
  * separate from the base class's, so Port is parsed on every read and turned into text on every
  * write. The constructor stores only the IP address, so reading Serial or Port before assigning
  * them throws KeyNotFoundException.
  */
 using System;
using System.Collections.Generic;
using DRASATIX.WPF.Tools.Physics;

// ReSharper disable StyleCop.SA1310 // FieldNamesMustNotContainUnderscore
// ReSharper disable StyleCop.SA1308 // VariableNamesMustNotBePrefixed

namespace EldeTra.instruments
{
    public class EthernetCommunication : InstrumentCommunication
    {
        private readonly Dictionary<string, string> _additionalFields = new Dictionary<string, string>();

        #region Construction Functions
        public EthernetCommunication(InstrumentCommunications.KeyE key) : base(InstrumentCommunicationType.Network, key)
        {
            // Creating the ipAddress entry here means the IpAddress getter works right after
            // construction, and ToString can read it directly.
            IpAddress = "x.x.x.x";
        }

        #endregion

        #region Properties

        public string Serial
        {
            get { return _additionalFields["serial"]; }
            set { _additionalFields["serial"] = value; }
        }

        public bool IsSerialEditable { get; set; }

        public string IpAddress
        {
            get { return _additionalFields["ipAddress"]; }
            set { _additionalFields["ipAddress"] = value; }
        }

        public int Port
        {
            // Convert.ToInt32 parses the stored text, for example "502" gives 502; a missing key
            // throws before any conversion happens.
            get { return Convert.ToInt32(_additionalFields["port"]); }
            set { _additionalFields["port"] = value.ToString(); }
        }

        #endregion

        #region Overrides of Object

        public override string ToString()
        {
            // Serial and Port are shown empty until they are assigned.
            string serial;
            string port;
            _additionalFields.TryGetValue("serial", out serial);
            _additionalFields.TryGetValue("port", out port);
            return $"{Company} | {IdnConfirm} | {CommunicationType} | {serial} | {IpAddress} | {port}";
        }

        #endregion
    }
}
