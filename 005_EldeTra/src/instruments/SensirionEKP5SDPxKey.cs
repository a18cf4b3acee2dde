/*
 * Keys for the Sensirion EKP5 SDPx: DifferentialPressure (0) and Temperature (1).
 */
namespace EldeTra.instruments {
    
    
    public enum SensirionEKP5SDPxKey {
        
        DifferentialPressure,
        
        Temperature,
    }
}
