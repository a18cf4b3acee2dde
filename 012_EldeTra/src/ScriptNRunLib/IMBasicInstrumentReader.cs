/*
 * Declares the instrument reader contract. Set points are written as double but read back as
 * string, optionally as a chosen ValueTypeE value, while channel values come back as double.
 * Identity, terminator and serial port properties are read-only.
 */
using DRASATIX.WPF.Tools.Communication;

namespace ScriptNRunLib
{
    public interface IMBasicInstrumentReader
    {
        bool SetPt(string key, double value);
        
        string GetPt(string key);
        string GetPt(string key, ScriptNRunLib.EditAndPlay.ValueTypeE valueType);

        double GetChannelValue(string key);

        string ConcreteCommTerminatorSend { get; }
        string ConcreteCommTerminatorReceive { get; }

        IMBasicInstrumentReader FindReader(string key, string serial);

        string ConcreteCommKey { get; }
        string ConcreteCommId { get; }
        string ConcreteCommCompany { get; }
        string ConcreteCommLabelExt { get; }
        string ConcreteCommSerial { get; }
        LockableSerialPort SerialPort { get; }
    }

}
