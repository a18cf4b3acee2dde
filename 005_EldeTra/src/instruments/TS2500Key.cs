/*
 * Keys for the TS2500: Actual readings, valve entries, SetPt values and Calc dew and frost points,
 * then a reference temperature and Corrected dew and frost points.
 */
namespace EldeTra.instruments {
    
    
    public enum TS2500Key {
        
        ActualSatTemp,
        
        ActualSatPress,
        
        ActualChamberTemp,
        
        ActualChamberPress,
        
        ActualFlow,
        
        ActualStatus,
        
        ActualRHPcTc,
        
        ActualRHPcTs,
        
        ActualDewPoint,
        
        ActualFrostPoint,
        
        ValveFlow,
        
        ValveExpansion,
        
        SetPtSatTemp,
        
        SetPtSatPress,
        
        SetPtFlow,
        
        SetPtDewPoint,
        
        SetPtFrostPoint,
        
        CalcDewPoint,
        
        CalcFrostPoint,
        
        SetPtRHPcTc,
        
        SetPtRHPcTs,
        
        SetPtCtrlMode,
        
        /// <summary>
        /// The last three members take values 22 to 24 and follow SetPtCtrlMode (21), so adding
        /// them at the end left every earlier implicit value unchanged.
        /// </summary>
        ReferenceTemperature,
        
        CorrectedDewPoint,
        
        CorrectedFrostPoint,
    }
}
