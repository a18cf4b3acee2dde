/*
 * Keys for the TS3900: measured values such as DewPoint, PPMv and Flow, Calc dew and frost points,
 * a matching SetPt entry for most measured values, and a reference temperature.
 */
namespace EldeTra.instruments {
    
    
    public enum TS3900Key {
        
        DewPoint,
        
        FrostPoint,
        
        PPMv,
        
        PPMw,
        
        RH,
        
        SatPress,
        
        TestPress,
        
        SatTemp,
        
        TestTemp,
        
        Flow,
        
        Status,
        
        CalcDewPoint,
        
        CalcFrostPoint,
        
        /// <summary>
        /// SetPt members run from value 13 (SetPtDewPoint) to 23 (SetPtCtrlMode);
        /// ReferenceTemperature comes after them as 24.
        /// </summary>
        SetPtDewPoint,
        
        SetPtFrostPoint,
        
        SetPtPPMv,
        
        SetPtPPMw,
        
        SetPtRH,
        
        SetPtSatTemp,
        
        SetPtTestTemp,
        
        SetPtSatPress,
        
        SetPtTestPress,
        
        SetPtFlow,
        
        SetPtCtrlMode,
        
        ReferenceTemperature,
    }
}
