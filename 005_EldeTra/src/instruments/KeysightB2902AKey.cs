/*
 * Keys for the Keysight B2902A: current set points, per-channel currents and an Error entry.
 */
namespace EldeTra.instruments {
    
    
    public enum KeysightB2902AKey {
        
        LocalSetPtCurrent,
        
        SetPtCurrent,
        
        Channel1Current,
        
        Channel2Current,
        
        Channel1Converted,
        
        Error,
    }
}
