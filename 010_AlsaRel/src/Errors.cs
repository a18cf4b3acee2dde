using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace AlsaRel
{
    public class ComOpenException : Exception
    {
        public ComOpenException()
        {

        }

        public ComOpenException(string message)
            : base(message)
        {

        }

        public ComOpenException(string message, Exception inner)
            : base(message, inner)
        {

        }
        protected ComOpenException(SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }



    [Serializable()]
    public class ErrorsSelrero
    {


        public enum ErrProt : int
        {
            OK = 0,

            transmissionError = 1, //Fehler bei der Datenübertragung (ungültige Struktur). Unbekannter Zustandsindikator.

            opcodeInvalid = 2,  //Ungültiger Opcode.

            indexInvalid = 3, //Ungültiger Index.

            ctrlCharInvalid = 4, //Ungültiges Steuerzeichen.

            dataLengthWrong = 5, //Falsche Datenlänge.

            ParErr = 6, //Fehlerfrei strukturierter empfangener Befehl hat Parameterfehler.

            MapNotSet = 15,

            comNotOpen = 256,   //Der COM-Port ist nicht geöffnet.

            writeError = 257,   //Schreibfehler in Datenmode.

            timeout = 258,  //Keine Antwort innerhalb der Übertragungszeit erhalten.
            paramWrong = 259, //Falsche Parameter angegeben.
            crcAnswerError = 260, //CRC-Fehler bei empfangenen Daten in Datenmode.
            dataInBuffErr = 261, //Datenpuffer (Datenmode Empfang) hat einen Überlauf.
            recDataLengthWrong = 262, //Falsche Datenlänge empfangen.
            answerWrong = 263, //Antworttelegramm wurde mit falschem Protokoll empfangen.
            eventBuffEmpty = 264, //Eventpuffer ist leer
            notEnoughMemory = 265,
            noAnswerFromModem = 266, //Keine Antwort vom Modemmedium-Converter erhalten
            unknownError = 267,
            noModemConnection = 268, //Keine Verbindung zum Converter vorhanden
            dataModeError = 269, //Fehlerhafter Aufruf des Datenmodes
            noModemPort = 270, //Der PC hat keine Com-Schnittstelle
            internalDllError = 271, //Fehler im Programm aufgetreten, interner Fehler!
            interByteTimeout = 272,
            interfaceDetailError = 273, //interner USB-Adapter-Fehler; tritt nur bei USB-Adaptern auf
            
            emptyDevicePath = 274, //Device path is empty.

            devicePathBufferError = 275,
            fileCreateError = 276, //USB error
            USBInititError = 277, //USB error
            
            deviceCreateError = 278, //device not available, reinsert devices.
            
            deviceHandleError = 279, //device not available, reinsert devices.
            interfaceHandleError = 280,
            
            portBusy = 281,
            
            addrTimeoutTaError = 288,

            notInBusmode = 289, //At older Selrero interfaces connected via USB, the BUS-Mode got not enabled.

            writeD2XX_Error = 290,

            open_D2XX_Error = 291,


            notAnUsbAdapter = 0xF000,
            d2xxError = 0xF001
        }

  

       

        /// 
        /// Interface specific error like "comNotOpen" or "writeError"
        /// 
        public virtual Enum ErrorCode
        {
            get
            {
                return this._ErrorCode;
            }

            protected set
            {
                this._ErrorCode = value;
            }
        }

       
        private Enum _ErrorCode;
        public int ErrorCodeAsInt
        {
            get
            {
                // Unboxing needs the stored code to be a non-null enum whose underlying type is
                // int; any other underlying type throws InvalidCastException here and in the
                // checks below.
                return (int)(object)_ErrorCode;
            }
        }
        


        public SelreroObjectInfo LastObjectInfo { get; set; }


        public ErrorsSelrero(ErrProt error, SelreroObjectInfo LastObjectInfo)
            : this(error)
        {
            this.LastObjectInfo = LastObjectInfo;
        }

        public ErrorsSelrero(ErrProt error)
        {
            this.ErrorCode = error;
        }

        /// 
        /// OK
        /// 
        public ErrorsSelrero()
        {
            this.ErrorCode = ErrProt.OK;
        }

        /// 
        /// Interface specific error
        /// 
        public ErrorsSelrero(Enum ErrorCode)
        {
            this.ErrorCode = ErrorCode;
        }

        public bool IsOk
        {
            get
            {
                return (int)(object)this.ErrorCode == (int)ErrProt.OK;
            }
        }

        public bool IsObjectNotAvailable
        {
            get
            {
                // Codes from any enum are compared by their int value, so a foreign enum member
                // equal to 2 or 3 also counts as object not available.
                switch ((ErrProt)(int)(object)this.ErrorCode)
                {
                    case ErrProt.indexInvalid:
                        return true;

                    case ErrProt.opcodeInvalid:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public bool IsProtError
        {
            get
            {
                // Every non-zero code up to 15 counts as a protocol error: 1 to 6, MapNotSet, and
                // any negative value. Interface codes start at 256.
                return (int)(object)this.ErrorCode <= 15 && !this.IsOk;
            }
        }

        public bool IsTimeout
        {
            get
            {
                bool isTimeout = false;
                // Only the int values are compared, so the enum type holding the code does not
                // matter.
                ErrProt[] timeoutErrors = new ErrProt[] { ErrProt.timeout, ErrProt.interByteTimeout, ErrProt.addrTimeoutTaError };
                foreach (ErrProt timeoutError in timeoutErrors)
                {
                    if ((int)timeoutError == this.ErrorCodeAsInt) isTimeout = true;
                }
                return isTimeout;
            }
        }

        public override string ToString()
        {
            string strError;
            // For a defined member, Enum.ToString gives its name, int.Parse fails and the name is
            // kept. Only undefined values come out as digits, such as "300", and are rendered as
            // four-digit hex.
            string error = this.ErrorCode.ToString();
            try
            {
                strError = Utils.Conv.IntToHexString(int.Parse(error), 4);
            }
            catch
            {
                strError = error;
            }
            if (this.LastObjectInfo != null)
            {
                // The "Error:" prefix and the object details appear only when LastObjectInfo is
                // set.
                strError = (this.IsOk ? "" : "Error:") + strError + " " + this.LastObjectInfo.ToString();
            }
            return strError;
        }


        [Serializable()]
        public class SelreroObjectInfo
        {

            
            public string MethodName { get; private set; }
            public int? OOOO { get; private set; }
            public int? II { get; private set; }


            public SelreroObjectInfo(string DllFunction)
                : this(DllFunction, null, null)
            {

            }

            public SelreroObjectInfo(string MethodName, int? OOOO, int? II)
            {
                this.MethodName = MethodName;
                this.OOOO = OOOO;
                this.II = II;
            }


            public override string ToString()
            {
                StringBuilder str = new StringBuilder();
                // Null parts are left out and each part ends with a space, so an object with no
                // parts gives an empty string.
                if (this.MethodName != null) str.Append("Method:" + this.MethodName + " ");
                // OOOO is shown as four hex digits and II as two.
                if (this.OOOO != null) str.Append("OOOO:" + Utils.Conv.IntToHexString(this.OOOO.Value, 4) + " ");
                if (this.II != null) str.Append("II:" + Utils.Conv.IntToHexString(this.II.Value, 2) + " ");

                return str.ToString();
            }


        }

    }

}
