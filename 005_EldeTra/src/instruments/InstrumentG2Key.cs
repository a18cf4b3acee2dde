/*
 * Lists 104 keys, numbered 0 to 103 by declaration order: upper-case run, set and reading names
 * first, then families that share a prefix such as FLOWPID, PSPID, Pspid or fpid.
 */
using EldeTra;
using EldeTra.instruments;
using NLog;
using ScriptNRunLib;

namespace EldeTra.instruments
{
    public enum InstrumentG2Key
    {
        RUN, CTRLMODE, ESDREASON, TSSET, FLOWSET, FPSET, DPSET,
        RH1SET, RH2SET, RH3SET, FROSTPOINT, DEWPOINT,
        RH1, RH2, RH3, SATFLUIDTEMP, SATPRESSURE,
        CHAMBERPRESSURE, REGULATEDPRESSURE, FLOWRATE,
        TEMP1, TEMP2, TEMP3, EVPOS, FVPOS,
        PRESATTEMP, EXPANSIONVALVETEMP, SATOUTTUBETEMP,
        REFRIGELOW, LEVELPRESAT,
        FLOWPIDPREVIN, FLOWPIDP, FLOWPIDI, FLOWPIDD, FLOWPIDOUT, FLOWPIDSETPT,
        PSPIDPREVIN, PSPIDP, PSPIDI, PSPIDD, PSPIDOUT, PSPIDSETPT,
        TSCPIDPREVIN, TSCPIDP, TSCPIDI, TSCPIDD, TSCPIDKP, TSCPIDKI, TSCPIDKD, TSCPIDOUT, TSCPIDSETPT,
        TSHPIDPREVIN, TSHPIDP, TSHPIDI, TSHPIDD, TSHPIDKP, TSHPIDKI, TSHPIDKD, TSHPIDOUT, TSHPIDSETPT,
        TEVPIDPREVIN, TEVPIDP, TEVPIDI, TEVPIDD, TEVPIDOUT, TEVPIDSETPT,
        TPPIDPREVIN, TPPIDP, TPPIDI, TPPIDD, TPPIDOUT, TPPIDSETPT,
        TTPIDPREVIN, TTPIDP, TTPIDI, TTPIDD, TTPIDOUT, TTPIDSETPT,
        /// <summary>
        /// From here the names switch to mixed case. EvPos (86) and EVPOS (23), or fvPos and FVPOS,
        /// differ only by case, so a name lookup that ignores case cannot tell them apart.
        /// </summary>
        PspidGain, PspidKp, PspidKi, PspidKd, PspidP, PspidI, PspidD, PspidOut,
        EvPos, EvA0, EvA1, EvA2, EvA3,
        FpidGain, fpidKp, fpidKi, fpidKd, fpidP, fpidI, fpidD, fpidOut,
        fvPos, fvA0, fvA1, fvA2, fvA3
    };

}
