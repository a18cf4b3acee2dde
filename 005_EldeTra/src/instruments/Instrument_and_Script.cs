/*
 * Declares the communication kinds and key sets named after instruments, each member taking an
 * implicit int value from 0 in declaration order. Several sets repeat another set's member list,
 * so members with the same name have the same value in both. The KambicTempChamber set puts twelve
 * members ahead of the TS2500 list, which raises each shared value by 12. Public enums can be used
 * outside the assembly, internal ones only inside it.
 */
using EldeTra;
using EldeTra.instruments;
using NLog;
using ScriptNRunLib;
using System.IO.Ports;

namespace EldeTra.instruments
{
    /// <summary>
    /// Undefined is 0 and is also the default value, so any field or array element of this type
    /// holds it until it is set.
    /// </summary>
    public enum InstrumentCommunicationType { Undefined, Serial, Network, Virtual, Specific }

    /// <summary>
    /// The FCR and KT4R sets have identical members, so TemperatureSetLocal is 0,
    /// TemperatureSetRead is 1 and Temperature is 2 in both.
    /// </summary>
    internal enum InstrumentFCRKey { TemperatureSetLocal, TemperatureSetRead, Temperature };
    internal enum InstrumentKT4RKey { TemperatureSetLocal, TemperatureSetRead, Temperature };
    internal enum InstrumentGEOptisondeKey { Dewpoint, Temperature, RH };
    internal enum InstrumentKellerPAA33XKey { Pressure };
    internal enum InstrumentMeteoLaborKlimetA30Key { Pressure, Temperature1, Temperature2, Temperature3, Temperature4, DewPoint, RH };
    internal enum InstrumentEdgeTechDewMasterKey { Dewpoint, Frostpoint, Temperature, Humidity };
    internal enum Instrument473LEDTestKey { ILED, VPD, TLED, LEDHTRPIDON, LEDHTRPIDSETPT, TPD, PDHTRPIDON, PDHTRPIDSETPT, Adjustlight };
    internal enum InstrumentFensorHG101Key { ActualHumidity, ActualTemperature, SetPtHumidity };
    internal enum InstrumentFensorHG201Key { ActualHumidity, ActualTemperature, ActualControl, SetPtHumidity, SetPtTemperature, SetPtControl };
    internal enum InstrumentVaisalaHMT330Key { RH, TEMP, FP_DP };
    /// <summary>
    /// The DPT14x and DMT1xx sets match member for member, so casting a value between them keeps
    /// its name; for example, Status is 4 in both.
    /// </summary>
    internal enum InstrumentVaisalaDPT14xKey { FP_DP, Tdfstd, PPMV, SensorP, Status }
    internal enum InstrumentVaisalaDMT1xxKey { FP_DP, Tdfstd, PPMV, SensorP, Status }
    internal enum InstrumentEplUseEE355Key { Temperature, Humidity, Dewpoint, Frostpoint, Concentration }
    internal enum InstrumentHalo7500SKey { AmbientPressure, FrostPoint };
    internal enum InstrumentVirtualKey { FrostPoint, DewPoint, HeadPressure, AmbientPressure, MirrorTemp, MirrorOhms, ExternalTemp, ExternalOhms, Flow, PreCoolerTemp, RH, RHw, PPMv, HeadTemp, Photodiode, Lampvoltage };
    /// <summary>
    /// The DPM373 groups list both _Pstd members before both _Ps members, but the later sensors
    /// alternate them. So DPM373_A_FP_Ps is 2, while Vaisala_FP_Pstd is 8 and Vaisala_FP_Ps is 9.
    /// </summary>
    internal enum InstrumentDataLogKey { DPM373_A_FP_Pstd, DPM373_A_Ph_Pstd, DPM373_A_FP_Ps, DPM373_A_Ph_Ps, DPM373_B_FP_Pstd, DPM373_B_Ph_Pstd, DPM373_B_FP_Ps, DPM373_B_Ph_Ps, Vaisala_FP_Pstd, Vaisala_FP_Ps, Rotronic_FP_Pstd, Rotronic_FP_Ps, Wika_FPSF6_Pstd, Wika_FPSF6_Ps, Wika_FPN2_Pstd, Wika_FPN2_Ps };
    /// <summary>
    /// SetPtPUSR is 7, right after PUSR at 6, and ExternalPressure comes last at 8.
    /// </summary>
    internal enum InstrumentSrsBGA244Key { MSMD, PUDL, RATO, UNCT, SSOS, NSOS, PUSR, SetPtPUSR, ExternalPressure }

    /// <summary>
    /// A public set with 15 members, running from DoneWithDP at 0 to pump at 14.
    /// </summary>
    public enum Instrument973Key
    {
        DoneWithDP, fp1, fp, ppmv, SF6Vol, px, SF6TempAt1013, pt, SF6VolHold, HumidityTest, SF6PurityTest, Recycle, HumidityCalMode, control, pump
    }

    internal enum InstrumentTBKey { tb, sp };


    /// <summary>
    /// Channels 1 to 12 each take three values in a row: ohms at 3 × (N − 1), then temp and rh, so
    /// ch5temp is 13. The two reference members are 36 and 37. The count pairs run to channel 16,
    /// with chNcountA at 38 + 2 × (N − 1), so ch13countA is 62.
    /// </summary>
    internal enum InstrumentT12Key
    {
        ch1ohms, ch1temp, ch1rh, ch2ohms, ch2temp, ch2rh, ch3ohms, ch3temp, ch3rh, ch4ohms, ch4temp, ch4rh, ch5ohms, ch5temp, ch5rh, ch6ohms, ch6temp, ch6rh, ch7ohms, ch7temp, ch7rh, ch8ohms, ch8temp, ch8rh,
        ch9ohms, ch9temp, ch9rh, ch10ohms, ch10temp, ch10rh, ch11ohms, ch11temp, ch11rh, ch12ohms, ch12temp, ch12rh, dewpointreference, chamberpressurereference,
        ch1countA, ch1countB, ch2countA, ch2countB, ch3countA, ch3countB, ch4countA, ch4countB, ch5countA, ch5countB,
        ch6countA, ch6countB, ch7countA, ch7countB, ch8countA, ch8countB, ch9countA, ch9countB, ch10countA, ch10countB,
        ch11countA, ch11countB, ch12countA, ch12countB, ch13countA, ch13countB, ch14countA, ch14countB, ch15countA, ch15countB, ch16countA, ch16countB
    };


    /// <summary>
    /// Matches the TS3900 set line for line, so casting a value between the two keeps its name.
    /// CtrlMode and CTRLMODE, and CalcDewpoint and CalcDewPoint, are separate members that differ
    /// only by case.
    /// </summary>
    internal enum InstrumentTS2500Key
    {
        ActualSatTemp, ActualSatPress, ActualChamberTemp, ActualChamberPress, ActualFlow, ActualStatus,
        ActualRHPcTc, ActualRHPcTs, ValvePosFlow, ValvePosExp, SetSatTemp, SetSatPress, SetFlow,
        SetDewpoint, CalcDewpoint, SetRHPcTc, SetRHPcTs, CtrlMode, ValveFlow, ValveExpansion, SetPtSatTemp, SetPtSatPress, SetPtFlow,
        SetPtDewPoint, SetPtFrostPoint, CalcDewPoint, SetPtRHPcTc, SetPtRHPcTs, SetPtCtrlMode, CalcPPMv, CalcPPMwAir,
        CTRLMODE, ESDREASON, TSSET, FLOWSET, FPSET, FROSTPOINT, SATPRESSURE, CHAMBERPRESSURE, REGULATEDPRESSURE, TEMP1, TEMP2, TEMP3, EVPOS, FVPOS,
        PRESATTEMP, EXPANSIONVALVETEMP, SATOUTTUBETEMP, REFRIGELOW, LEVELPRESAT,
        FLOWPIDPREVIN, FLOWPIDP, FLOWPIDI, FLOWPIDD, FLOWPIDOUT, FLOWPIDSETPT, PSPIDPREVIN, PSPIDP, PSPIDI, PSPIDD, PSPIDOUT, PSPIDSETPT,
        TSCPIDPREVIN, TSCPIDP, TSCPIDI, TSCPIDD, TSCPIDKP, TSCPIDKI, TSCPIDKD, TSCPIDOUT, TSCPIDSETPT,
        TSHPIDPREVIN, TSHPIDP, TSHPIDI, TSHPIDD, TSHPIDKP, TSHPIDKI, TSHPIDKD, TSHPIDOUT, TSHPIDSETPT,
        TEVPIDPREVIN, TEVPIDP, TEVPIDI, TEVPIDD, TEVPIDOUT, TEVPIDSETPT,
        TPPIDPREVIN, TPPIDP, TPPIDI, TPPIDD, TPPIDOUT, TPPIDSETPT,
        TTPIDPREVIN, TTPIDP, TTPIDI, TTPIDD, TTPIDOUT, TTPIDSETPT
    }


    /// <summary>
    /// Identical to the TS2500 set; adding a member to only one of the two breaks the value match
    /// between them.
    /// </summary>
    internal enum InstrumentTS3900Key
    {
        ActualSatTemp, ActualSatPress, ActualChamberTemp, ActualChamberPress, ActualFlow, ActualStatus,
        ActualRHPcTc, ActualRHPcTs, ValvePosFlow, ValvePosExp, SetSatTemp, SetSatPress, SetFlow,
        SetDewpoint, CalcDewpoint, SetRHPcTc, SetRHPcTs, CtrlMode, ValveFlow, ValveExpansion, SetPtSatTemp, SetPtSatPress, SetPtFlow,
        SetPtDewPoint, SetPtFrostPoint, CalcDewPoint, SetPtRHPcTc, SetPtRHPcTs, SetPtCtrlMode, CalcPPMv, CalcPPMwAir,
        CTRLMODE, ESDREASON, TSSET, FLOWSET, FPSET, FROSTPOINT, SATPRESSURE, CHAMBERPRESSURE, REGULATEDPRESSURE, TEMP1, TEMP2, TEMP3, EVPOS, FVPOS,
        PRESATTEMP, EXPANSIONVALVETEMP, SATOUTTUBETEMP, REFRIGELOW, LEVELPRESAT,
        FLOWPIDPREVIN, FLOWPIDP, FLOWPIDI, FLOWPIDD, FLOWPIDOUT, FLOWPIDSETPT, PSPIDPREVIN, PSPIDP, PSPIDI, PSPIDD, PSPIDOUT, PSPIDSETPT,
        TSCPIDPREVIN, TSCPIDP, TSCPIDI, TSCPIDD, TSCPIDKP, TSCPIDKI, TSCPIDKD, TSCPIDOUT, TSCPIDSETPT,
        TSHPIDPREVIN, TSHPIDP, TSHPIDI, TSHPIDD, TSHPIDKP, TSHPIDKI, TSHPIDKD, TSHPIDOUT, TSHPIDSETPT,
        TEVPIDPREVIN, TEVPIDP, TEVPIDI, TEVPIDD, TEVPIDOUT, TEVPIDSETPT,
        TPPIDPREVIN, TPPIDP, TPPIDI, TPPIDD, TPPIDOUT, TPPIDSETPT,
        TTPIDPREVIN, TTPIDP, TTPIDI, TTPIDD, TTPIDOUT, TTPIDSETPT
    }


    /// <summary>
    /// Values 0 to 11 match the KambicTempChamber set, except that its value 5 is named
    /// TemperatureSet rather than SetPtTemperature. From 12 on the sets differ: ActualStatus is 12
    /// here but 17 there.
    /// </summary>
    public enum InstrumentKambicKey { PidP, PidI, PidIy, PidD, Average, SetPtTemperature, Temperature, HeatingPower, StirringSpeedSet, Slope, Run, BathPower,
        ActualStatus, RefTemperature, RefTemperatureOffset
    }

    internal enum InstrumentCurveGeneratorKey { Sinus, SinusFast, Cosinus, Triangular, TriangularSteep, Rectangle, Combination }

    internal enum InstrumentDP30V1Key { DewPoint }

    /// <summary>
    /// Twelve members come before a list identical to the TS2500 set, so every shared name sits 12
    /// higher here. ActualSatTemp is 0 there and 12 here, and the last member, TTPIDSETPT, is 97
    /// there and 109 here.
    /// </summary>
    internal enum InstrumentKambicTempChamberKey
    {
        PidP, PidI, PidIy, PidD, Average, TemperatureSet, Temperature, HeatingPower, StirringSpeedSet, Slope, Run, BathPower,
        ActualSatTemp, ActualSatPress, ActualChamberTemp, ActualChamberPress, ActualFlow, ActualStatus,
        ActualRHPcTc, ActualRHPcTs, ValvePosFlow, ValvePosExp, SetSatTemp, SetSatPress, SetFlow,
        SetDewpoint, CalcDewpoint, SetRHPcTc, SetRHPcTs, CtrlMode, ValveFlow, ValveExpansion, SetPtSatTemp, SetPtSatPress, SetPtFlow,
        SetPtDewPoint, SetPtFrostPoint, CalcDewPoint, SetPtRHPcTc, SetPtRHPcTs, SetPtCtrlMode, CalcPPMv, CalcPPMwAir,
        CTRLMODE, ESDREASON, TSSET, FLOWSET, FPSET, FROSTPOINT, SATPRESSURE, CHAMBERPRESSURE, REGULATEDPRESSURE, TEMP1, TEMP2, TEMP3, EVPOS, FVPOS,
        PRESATTEMP, EXPANSIONVALVETEMP, SATOUTTUBETEMP, REFRIGELOW, LEVELPRESAT,
        FLOWPIDPREVIN, FLOWPIDP, FLOWPIDI, FLOWPIDD, FLOWPIDOUT, FLOWPIDSETPT, PSPIDPREVIN, PSPIDP, PSPIDI, PSPIDD, PSPIDOUT, PSPIDSETPT,
        TSCPIDPREVIN, TSCPIDP, TSCPIDI, TSCPIDD, TSCPIDKP, TSCPIDKI, TSCPIDKD, TSCPIDOUT, TSCPIDSETPT,
        TSHPIDPREVIN, TSHPIDP, TSHPIDI, TSHPIDD, TSHPIDKP, TSHPIDKI, TSHPIDKD, TSHPIDOUT, TSHPIDSETPT,
        TEVPIDPREVIN, TEVPIDP, TEVPIDI, TEVPIDD, TEVPIDOUT, TEVPIDSETPT,
        TPPIDPREVIN, TPPIDP, TPPIDI, TPPIDD, TPPIDOUT, TPPIDSETPT,
        TTPIDPREVIN, TTPIDP, TTPIDI, TTPIDD, TTPIDOUT, TTPIDSETPT
    }
}
