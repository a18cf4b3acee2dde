 /*
  * Describes a serial-port instrument by adding a baud rate, a DTR flag and read and write
  * timeouts to the shared settings. DtrEnable and the timeouts are kept as text in a private
  * dictionary of their own and converted on every access. The constructor stores only DtrEnable,
  * so ReadTimeOut and WriteTimeOut throw KeyNotFoundException until they are set. ToString throws
  * in that case too.
  */
 using System;
using System.Collections.Generic;

// ReSharper disable StyleCop.SA1310 // FieldNamesMustNotContainUnderscore
// ReSharper disable StyleCop.SA1308 // VariableNamesMustNotBePrefixed

namespace EldeTra.instruments
{
    public class SerialCommunication : InstrumentCommunication
    {
        private readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

        /// <summary>
        /// A plain auto-property, not stored in the dictionary, defaulting to 9600.
        /// </summary>
        public int BaudRate { get; set; } = 9600;

        #region Construction Functions

        public SerialCommunication(InstrumentCommunications.KeyE key) : base(InstrumentCommunicationType.Serial, key)
        {
            DtrEnable = false;
        }

        #endregion

        public bool DtrEnable
        {
            get { return Convert.ToBoolean(_fields["dtrEnable"]); }
            set { _fields["dtrEnable"] = value.ToString(); }
        }

        public int ReadTimeOut
        {
            get { return Convert.ToInt32(_fields["readTimeOut"]); }
            set { _fields["readTimeOut"] = value.ToString(); }
        }

        public int WriteTimeOut
        {
            get { return Convert.ToInt32(_fields["writeTimeOut"]); }
            set { _fields["writeTimeOut"] = value.ToString(); }
        }

        #region Overrides of Object

        public override string ToString()
        {
            return $"{Company} | {IdnConfirm} | {CommunicationType} | {BaudRate} | {DtrEnable} | {ReadTimeOut} | {WriteTimeOut}";
        }

        #endregion
    }
}
