/*
 * Lists 30 keys, most of them prefixed Actual, SetPt or Calc, numbered 0 to 29 by declaration
 * order.
 */
using EldeTra;
using EldeTra.instruments;
using NLog;
using ScriptNRunLib;

namespace EldeTra.instruments
{
    public enum G9Key
    {
        ActualSatTemp, ActualChamberTemp, ActualPreSatTemp, ActualBathTemp, ActualSatFluidTemp, ActualExpValveTemp, ActualAirInTemp,
        ActualChamberPressure, ActualSatPressure, ActualFlow, ActualSupplyPressure, ActualRegulatedPressure,
        ActualFlowValvePosition, ActualPressureValvePosition,
        SetPtBathLevel, SetPtFlow, SetPtSatPress, SetPtSatTemp,
        SetPtForControl, SetPtForControlDP, SetPtForControlRH, SetPtForControlPPMV,
        /// <summary>
        /// Counting ActualSatTemp as 0, ActualStatus is 22, so adding any earlier member shifts
        /// this value and all later ones.
        /// </summary>
        ActualStatus, CalcDewPoint, CalcFrostPoint, CalcPPMv, CalcPPMwAir, CalcRHPcTc,
        TBOhms, TsoOhms
    };

}
