/*
 * Builds framed text commands for a gas mixer and sends each one through
 * ICommunication.WriteAndRead. Each method returns the raw reply, except ALST, which returns a
 * parsed number. Every frame is STX, a colon, the command name, " K" plus the channel and any
 * arguments, then ETX. ETX is also passed as the reply terminator.
 */
using System;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Communication;

namespace EldeTra.MVVM.Instruments.LNISwissGasSonimix
{
    public class Commands
    {
        /// <summary>
        /// STX opens and ETX closes each outgoing message.
        /// </summary>
        const Char _stx = (char)0x02;
        const Char _etx = (char)0x03;
        static public string SREM(ICommunication comm, int channel = 0)
        {
            string termChars = _etx.ToString();
            string returnString = "";
            string cmd = "SREM";
            // returnString is empty here, so channel 0 yields STX ":SREM K0" ETX with no
            // arguments.
            string msg = $"{_stx}:{cmd} K{channel}{returnString}{_etx}";
            return comm.WriteAndRead(msg, "", termChars, 0);
        }

        static public string EGAK(ICommunication comm, string carGasName, string dilGasName, string concInCylinder, int channel = 0, string inputDil = "")
        {
            string termChars = _etx.ToString();
            string cmd = "EGAK";
            // The optional dilution input gets a leading space only when it is given, so an empty
            // value adds no trailing space before ETX.
            if (inputDil != "")
            {
                inputDil = " " + inputDil;
            }

            string msg = $"{_stx}:{cmd} K{channel} {carGasName} {dilGasName} {concInCylinder}{inputDil}{_etx}";
            return comm.WriteAndRead(msg, "", termChars, 0);
        }

        static public string SLST(ICommunication comm, string point, int channel = 0)
        {
            string termChars = _etx.ToString();

            string cmd = "SLST";
            // point is sent verbatim; for example, channel 1 and "3" give STX ":SLST K1 3" ETX.
            string msg = $"{_stx}:{cmd} K{channel} {point}{_etx}";
            return comm.WriteAndRead(msg, "", termChars, 0);
        }
        static public double ALST(ICommunication comm, int point, int channel = 0)
        {
            string termChars = _etx.ToString();

            string cmd = "ALST";

            string msg = $"{_stx}:{cmd} K{channel} {point}{_etx}";
            string received = comm.WriteAndRead(msg, "", termChars, 0);
            double actualPos;
            // Parsing uses the invariant culture (the instrument's decimal point), and -1 is
            // returned for any unparsable reply, so callers cannot tell a reply of "-1" from a
            // failure.
            if (double.TryParse(received, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out actualPos)) return actualPos;
            else return -1;
        }

        static public string ASTZ(ICommunication comm, int channel = 0)
        {
            string termChars = _etx.ToString();

            string cmd = "ASTZ";

            string msg = $"{_stx}:{cmd} K{channel}{_etx}";
            return comm.WriteAndRead(msg, "", termChars, 0);
        }

    }
}
