/*
 * Keys for the Keysight 34461A: Voltage (value 0) and Error (value 1).
 */
namespace EldeTra.instruments {
    
    
    public enum Keysight34461AKey {
        
        Voltage,
        
        Error,
    }
}
