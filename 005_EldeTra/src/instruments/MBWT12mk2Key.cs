namespace EldeTra.instruments {
    
    
    /// <summary>
    /// Keys of the DRASATIX T12 mk2 instrument, using the same two names as VoetschCV180Key.
    /// </summary>
    public enum MBWT12mk2Key {
        
        TemperatureSetPt,
        
        MirrorTemperature,
    }
}
