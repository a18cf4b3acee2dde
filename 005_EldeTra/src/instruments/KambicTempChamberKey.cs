/*
 * Keys for the Kambic temp chamber instrument, grouped as Actual readings, SetPt values and Calc
 * dew and frost points, plus a few plain entries.
 */
namespace EldeTra.instruments {
    
    
    public enum KambicTempChamberKey {
        
        Temperature,
        
        RH,
        
        ActualSatPress,
        
        ActualChamberTemp,
        
        ActualChamberPress,
        
        Ramp,
        
        ActualStatus,
        
        ActualRHPcTc,
        
        ActualRHPcTs,
        
        ActualDewPoint,
        
        ActualFrostPoint,
        
        ValveFlow,
        
        ValveExpansion,
        
        SetPtTemperature,
        
        SetPtRH,
        
        SetPtSatPress,
        
        SetPtRamp,
        
        SetPtDewPoint,
        
        SetPtFrostPoint,
        
        CalcDewPoint,
        
        CalcFrostPoint,
        
        SetPtRHPcTc,
        
        SetPtRHPcTs,
        
        /// <summary>
        /// As the last of 24 members it has implicit value 23, and inserting a member above it
        /// shifts this and every later value.
        /// </summary>
        SetPtCtrlMode,
    }
}
