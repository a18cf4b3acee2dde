/*
 * Keys for the virtual LRS2: saturator and ambient readings, UUT values, pressure drops, Corrected
 * values and calculated frost and dew points.
 */
namespace EldeTra.instruments {
    
    
    public enum VirtualLRS2Key {
        
        SaturatorTemperature1,
        
        SaturatorTemperature2,
        
        AmbientPressureAbsolute,
        
        SaturatorPressureRelative,
        
        UUTDisplayFP,
        
        UUTPRT2,
        
        HeadPressureDrop,
        
        SaturatorPressureDrop,
        
        /// <summary>
        /// The three Corrected members take implicit values 8 to 10.
        /// </summary>
        SaturatorTemperatureCorrected,
        
        SaturatorPressureCorrected,
        
        HeadPressureUUTCorrected,
        
        FrostPointCalc,
        
        DewPointCalc,
    }
}
