/*
 * Keys for the LNI Swiss Gas Sonimix: actual and set mix values, source and reference inputs, and
 * Calculated values.
 */
namespace EldeTra.instruments {
    
    
    public enum LNISwissGasSonimixKey {
        
        ActualMixValue,
        
        SetPtMixValue,
        
        SourceMixingRatio,
        
        ReferenceMixingRatio,
        
        AmbientPressure,
        
        ReferenceFrostpoint,
        
        /// <summary>
        /// The four Calculated members take implicit values 6 to 9 in declaration order.
        /// </summary>
        CalculatedMixingRatio,
        
        CalculatedMixingRatioActual,
        
        CalculatedFrostpoint,
        
        CalculatedDewpoint,
        
        Steps,
        
        SourceMixingRatioDilutionFactor,
        
        FixPressure,
    }
}
