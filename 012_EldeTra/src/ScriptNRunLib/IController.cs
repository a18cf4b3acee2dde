/*
 * Declares a single lookup that returns an instrument reader by key and serial.
 */
using ScriptNRunLib.EditAndPlay;

namespace ScriptNRunLib
{
    public interface IController
    {
        ScriptNRunLib.IMBasicInstrumentReader GetReader(string key, string serial);
    }
}
