/*
 * Keys for an eight-channel DAQ: raw U1 to U8 and I1 to I8, then a scaled entry for each, in the
 * same order.
 */
namespace EldeTra.instruments {
    
    
    public enum UIDAQ8CHKey {
        
        U1,
        
        U2,
        
        U3,
        
        U4,
        
        U5,
        
        U6,
        
        U7,
        
        U8,
        
        I1,
        
        I2,
        
        I3,
        
        I4,
        
        I5,
        
        I6,
        
        I7,
        
        I8,
        
        /// <summary>
        /// Each scaled key's implicit value is its raw key's value plus 16; for example U1 is 0 and
        /// U1scaled is 16, while I8 is 15 and I8scaled is 31.
        /// </summary>
        U1scaled,
        
        U2scaled,
        
        U3scaled,
        
        U4scaled,
        
        U5scaled,
        
        U6scaled,
        
        U7scaled,
        
        U8scaled,
        
        I1scaled,
        
        I2scaled,
        
        I3scaled,
        
        I4scaled,
        
        I5scaled,
        
        I6scaled,
        
        I7scaled,
        
        I8scaled,
    }
}
