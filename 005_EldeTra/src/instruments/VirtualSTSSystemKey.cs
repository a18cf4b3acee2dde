/*
 * Keys for the virtual STS system: reference pressures; G1P pressure, temperature, flow and frost
 * point values; bath temperatures; six HeatCtrl groups and one HB1 group; then chamber-style
 * Actual, SetPt and Calc entries.
 */
namespace EldeTra.instruments {
    
    
    public enum VirtualSTSSystemKey {
        
        RefAmbientPressure,
        
        RefSatPressureRelative,
        
        RefSatOutletPressureRelative,
        
        G1PUse2Pressure,
        
        G1PUse2PressureSetPt,
        
        G1PActualPreSatTemp,
        
        G1PActualFlow,
        
        G1PActualFrostPoint,
        
        G1PSetPtPreSatTemp,
        
        G1PSetPtPreSatTempOffset,
        
        G1PSetPtFlow,
        
        G1PSetPtFrostPoint,
        
        G1PActualSatPress,
        
        G1PSetPtSatPress,
        
        BathActualSatTemp,
        
        BathSetPtSatTemp,
        
        /// <summary>
        /// Each HeatCtrl group and the HB1 group holds three keys in the same order: temperature,
        /// set point and offset set point. HeatCtrl1Temperature is value 16, so group n starts at
        /// 16 + 3(n-1); HeatCtrl6 starts at 31 and HB1 at 34.
        /// </summary>
        HeatCtrl1Temperature,
        
        HeatCtrl1TemperatureSetPt,
        
        HeatCtrl1TemperatureOffsetSetPt,
        
        HeatCtrl2Temperature,
        
        HeatCtrl2TemperatureSetPt,
        
        HeatCtrl2TemperatureOffsetSetPt,
        
        HeatCtrl3Temperature,
        
        HeatCtrl3TemperatureSetPt,
        
        HeatCtrl3TemperatureOffsetSetPt,
        
        HeatCtrl4Temperature,
        
        HeatCtrl4TemperatureSetPt,
        
        HeatCtrl4TemperatureOffsetSetPt,
        
        HeatCtrl5Temperature,
        
        HeatCtrl5TemperatureSetPt,
        
        HeatCtrl5TemperatureOffsetSetPt,
        
        HeatCtrl6Temperature,
        
        HeatCtrl6TemperatureSetPt,
        
        HeatCtrl6TemperatureOffsetSetPt,
        
        HB1HeatersTemperature,
        
        HB1HeatersTemperatureSetPt,
        
        HB1HeatersTemperatureOffsetSetPt,
        
        /// <summary>
        /// The chamber-style keys start at value 37 and leave out several TS2500Key names, such as
        /// ActualSatPress, ActualFlow and SetPtFrostPoint. A shared name therefore has a different
        /// value here; ActualSatTemp is 37 here but 0 in TS2500Key.
        /// </summary>
        ActualSatTemp,
        
        ActualChamberTemp,
        
        ActualChamberPress,
        
        ActualStatus,
        
        ActualRHPcTc,
        
        ActualRHPcTs,
        
        ActualDewPoint,
        
        ValveFlow,
        
        ValveExpansion,
        
        SetPtSatTemp,
        
        SetPtDewPoint,
        
        CalcDewPoint,
        
        CalcFrostPoint,
        
        SetPtRHPcTc,
        
        SetPtRHPcTs,
        
        SetPtCtrlMode,
    }
}
