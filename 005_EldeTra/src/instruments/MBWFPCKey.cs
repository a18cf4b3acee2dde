namespace EldeTra.instruments {
    
    
    /// <summary>
    /// Keys of the DRASATIX FPC instrument. IsRunning and IsMeasureLoopOk are state flags listed
    /// among the numeric readings.
    /// </summary>
    public enum MBWFPCKey {
        
        IsRunning,
        
        SetPtFlow,
        
        Flow,
        
        Coordinate,
        
        SetPtPressure,
        
        Pressure,
        
        IsMeasureLoopOk,
        
        ActualTemperature,
        
        SetPtTemperature,
    }
}
