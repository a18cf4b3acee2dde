/*
 * Builds the serial connection profile for a waveform-generator instrument and registers seven
 * readable channels on it. GetIC fills one SerialCommunication with line settings, request strings
 * and a connect request, then adds the channels and returns it as a one-element list. Each channel
 * goes into four dictionaries: query string, physical category, unit and highlight flag. All four
 * entries for a channel use the same key, the string name of an InstrumentCurveGeneratorKey value,
 * so a lookup in one dictionary finds its partner entries in the others.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        private class InstrumentCurveGenerator : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.DRASATIXCurveGenerator;
            public override string IdnConfirm { get; protected set; } = "CurveGenerator";
            internal override List<InstrumentCommunication> GetIC()
            {
                // The same Key passed to the constructor is exposed by the class, so the profile
                // and the class stay tied to one KeyE value.
                SerialCommunication serial = new SerialCommunication(Key);
                serial.IsEnabled = true;
                serial.AutoDiscover = 1;
                serial.BaudRate = 9600;
                serial.WriteTimeOut = 200;
                serial.ReadTimeOut = 200;
                // The connect request and the serial-number request are the same query, so the
                // first reply can also serve as the serial number.
                serial.ConnectRequest = "sn?"; 
                serial.SnRequest = "sn?";
                serial.SnConfirmRegex = "";
                serial.IdnRequests.Add("idn?");
                serial.IdRequest = "id?";
                serial.IdConfirmRegex = "";
                serial.TerminatorSend =  "\r\n" ;
                serial.TerminatorReceive =  "\r\n" ;
                serial.VersionRequest = "version?";
                serial.IdnConfirmRegex =  "";
                serial.IdnConfirm = IdnConfirm;
                serial.Label = "CurveGenerator";
                serial.Company = "DRASATIX";
                // One string variable is reused for every channel block below; each block
                // overwrites it before touching the dictionaries.
                String key;

                // The dictionary key is the enum name, not the query, so Sinus is stored under
                // "Sinus" and is read with "sinus?" as time in seconds, highlighted.
                key = InstrumentCurveGeneratorKey.Sinus.ToString();
                serial.SingleReadStrings[key] = "sinus?";
                serial.SingleReadTypes[key] = Physics.CategoryE.Time;
                serial.SingleReadUnits[key] =  Physics.UnitE.TimeInSeconds;
                serial.SingleReadIsHighlighted[key] = true;

                key = InstrumentCurveGeneratorKey.SinusFast.ToString();
                serial.SingleReadStrings[key] =   "sinusFast?";
                serial.SingleReadTypes[key] =  Physics.CategoryE.Time;
                serial.SingleReadUnits[key] =  Physics.UnitE.TimeInSeconds;
                serial.SingleReadIsHighlighted[key] = true;

                key = InstrumentCurveGeneratorKey.Cosinus.ToString();
                serial.SingleReadStrings[key] =   "cosinus?";
                serial.SingleReadTypes[key] =  Physics.CategoryE.Time;
                serial.SingleReadUnits[key] =  Physics.UnitE.TimeInSeconds;
                serial.SingleReadIsHighlighted[key] = true;

                key = InstrumentCurveGeneratorKey.Triangular.ToString();
                serial.SingleReadStrings[key] =   "triangular?";
                serial.SingleReadTypes[key] =  Physics.CategoryE.Time;
                serial.SingleReadUnits[key] =  Physics.UnitE.TimeInSeconds;
                serial.SingleReadIsHighlighted[key] = true;

                key = InstrumentCurveGeneratorKey.TriangularSteep.ToString();
                serial.SingleReadStrings[key] =   "triangularSteep?";
                serial.SingleReadTypes[key] =  Physics.CategoryE.Time;
                serial.SingleReadUnits[key] =  Physics.UnitE.TimeInSeconds;
                serial.SingleReadIsHighlighted[key] = true;

                // The key is the enum name "Rectangle" while the query sent is "rectangular?", so
                // renaming the enum value changes the key but not the command.
                key = InstrumentCurveGeneratorKey.Rectangle.ToString();
                serial.SingleReadStrings[key] =   "rectangular?";
                serial.SingleReadTypes[key] =  Physics.CategoryE.Time;
                serial.SingleReadUnits[key] =  Physics.UnitE.TimeInSeconds;
                serial.SingleReadIsHighlighted[key] = true;

                key = InstrumentCurveGeneratorKey.Combination.ToString();
                serial.SingleReadStrings[key] =   "combination?";
                serial.SingleReadTypes[key] =  Physics.CategoryE.Time;
                serial.SingleReadUnits[key] =  Physics.UnitE.TimeInSeconds;
                serial.SingleReadIsHighlighted[key] = true;

                // Only a serial profile is returned; there is no second transport for this
                // instrument.
                return new List<InstrumentCommunication> {serial };
            }
        }
    }
}
