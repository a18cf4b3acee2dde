/*
 * Keys for the Voetsch CV180: TemperatureSetPt (0) and MirrorTemperature (1).
 */
namespace EldeTra.instruments {
    
    
    public enum VoetschCV180Key {
        
        TemperatureSetPt,
        
        MirrorTemperature,
    }
}
