/*
 * Keys for the Rotronic HygroGen: temperature and RH, each with a value, set point, reference and
 * Stable entry, then external reference readings and control entries.
 */
namespace EldeTra.instruments {
    
    
    public enum RotronicHygroGenKey {
        
        Temperature,
        
        SetPtTemperature,
        
        TemperatureReference,
        
        TemperatureStable,
        
        RH,
        
        SetPtRH,
        
        RHReference,
        
        RHStable,
        
        WaterLevel,
        
        ExternalReferenceTemperature,
        
        ExternalReferenceDewpoint,
        
        ExternalReferenceDewpointCorrection,
        
        ExternalReferenceFrostpoint,
        
        ExternalReferenceRH,
        
        ExternalReferenceStable,
        
        /// <summary>
        /// ProgramRun has implicit value 15, so SetPtControl is 16 and ActualControl is 17.
        /// </summary>
        ProgramRun,
        
        SetPtControl,
        
        ActualControl,
    }
}
