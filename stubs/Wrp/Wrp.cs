// Stand-in for Wrp, the wrapper of the FTDI D2XX USB driver and the sensor bus behind a USB-NBUS
// converter. No converter and no driver can be reached here: the stand-in opens the converters a
// host has put into Wrp.Converters (none by default, so a scan finds no sensor) and hands every
// request and command to that converter's far end.
using System;
using System.Collections.Generic;

namespace AlsaRel
{
    public class Wrp
    {
        /// <summary>
        /// A converter on the USB as the device list shows it.
        /// </summary>
        public class UsbItem
        {
            /// <summary>
            /// USB serial number of the converter.
            /// </summary>
            public string Sernum { get; set; }

            /// <summary>
            /// Device description of the converter.
            /// </summary>
            public string Description { get; set; }
        }

        /// <summary>
        /// The far end of a converter: the bus and the devices on it.
        /// </summary>
        public interface IConverter
        {
            /// <summary>
            /// Device description of the converter.
            /// </summary>
            string Description { get; }

            /// <summary>
            /// Carries a request (command false) or a command to the device at novaxBAddress and
            /// returns its result and answer.
            /// </summary>
            ErrorsSelrero Transfer(int novaxBAddress, bool command, int opcode, int index, byte[] data, out byte[] answer, int answerLen);

            /// <summary>
            /// GUID of the device at novaxBAddress.
            /// </summary>
            Guid GetDevGuid(int novaxBAddress);
        }

        /// <summary>
        /// The converters the stand-in can open, by USB serial number.
        /// </summary>
        public static readonly Dictionary<string, IConverter> Converters = new Dictionary<string, IConverter>();

        private static int _lastHandle;
        private IConverter _converter;
        private int _timeout;

        /// <summary>
        /// Baud rate of the bus.
        /// </summary>
        public int BaudRate { get; set; }

        /// <summary>
        /// Two stop bits on the bus.
        /// </summary>
        public bool TwoStopBit { get; set; }

        /// <summary>
        /// Bus protocol B.
        /// </summary>
        public bool NovaxB { get; set; }

        /// <summary>
        /// Bus address of the device that requests and commands go to.
        /// </summary>
        public int NovaxBAddress { get; set; }

        /// <summary>
        /// Lists the converters; descr and sn select (an empty string selects all).
        /// </summary>
        /// <param name="items">Every converter found.</param>
        /// <param name="reserved">Not used by the stand-in.</param>
        /// <returns>The converters matching descr and sn.</returns>
        public static List<UsbItem> D2XX_GetItemsList(string descr, string sn, out List<UsbItem> items, object reserved)
        {
            items = new List<UsbItem>();
            List<UsbItem> selected = new List<UsbItem>();
            lock (Converters)
            {
                foreach (KeyValuePair<string, IConverter> converter in Converters)
                {
                    UsbItem item = new UsbItem { Sernum = converter.Key, Description = converter.Value.Description };
                    items.Add(item);
                    if ((descr == "" || descr == item.Description) && (sn == "" || sn == item.Sernum))
                        selected.Add(item);
                }
            }
            return selected;
        }

        /// <summary>
        /// Opens the converter with the USB serial number usbSerial.
        /// </summary>
        public ErrorsSelrero OpenComD2XXNormal(ref int handle, string usbSerial)
        {
            IConverter converter;
            lock (Converters)
            {
                if (!Converters.TryGetValue(usbSerial, out converter))
                    return new ErrorsSelrero(ErrorsSelrero.ErrProt.open_D2XX_Error);
            }
            this._converter = converter;
            handle = ++_lastHandle;
            return new ErrorsSelrero();
        }

        /// <summary>
        /// Closes the converter.
        /// </summary>
        public void CloseCom()
        {
            this._converter = null;
        }

        /// <summary>
        /// Sets the answer timeout in ms (the far end here answers at once).
        /// </summary>
        public void SetTimeouts(int timeout)
        {
            this._timeout = timeout;
        }

        /// <summary>
        /// Sends a request and reads the answer (answerLen bytes; a negative answerLen: up to -answerLen bytes).
        /// </summary>
        public ErrorsSelrero SendRequest(int opcode, int index, byte[] data, out byte[] answer, int answerLen)
        {
            return this.Transfer(false, opcode, index, data, out answer, answerLen);
        }

        /// <summary>
        /// Sends a command and reads the answer (answerLen bytes; a negative answerLen: up to -answerLen bytes).
        /// </summary>
        public ErrorsSelrero SendCommand(int opcode, int index, byte[] data, out byte[] answer, int answerLen)
        {
            return this.Transfer(true, opcode, index, data, out answer, answerLen);
        }

        /// <summary>
        /// Reads the GUID of the device.
        /// </summary>
        public ErrorsSelrero GetDevGuid(out Guid guid)
        {
            guid = Guid.Empty;
            if (this._converter == null)
                return new ErrorsSelrero(ErrorsSelrero.ErrProt.comNotOpen);
            guid = this._converter.GetDevGuid(this.NovaxBAddress);
            return new ErrorsSelrero();
        }

        private ErrorsSelrero Transfer(bool command, int opcode, int index, byte[] data, out byte[] answer, int answerLen)
        {
            answer = new byte[0];
            if (this._converter == null)
                return new ErrorsSelrero(ErrorsSelrero.ErrProt.comNotOpen);
            return this._converter.Transfer(this.NovaxBAddress, command, opcode, index, data, out answer, answerLen);
        }
    }
}
