/*
 * Keys for the virtual primary calib HighRH setup. They list the same members in the same order as
 * the first 22 of TS2500Key, so each shared name has the same implicit value in both enums.
 */
namespace EldeTra.instruments {
    
    
    public enum VirtualPrimaryCalibHighRHKey {
        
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
        
        /// <summary>
        /// As the last member, SetPtCtrlMode has value 21, matching its value in TS2500Key.
        /// </summary>
        SetPtCtrlMode,
    }
}
