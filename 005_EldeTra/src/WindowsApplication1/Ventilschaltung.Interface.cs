/*
 * Defines the contract for a valve switching unit driven by two relay boards, with enums naming
 * its channels, states and boards. Its members cover DLP discovery, the Dlp1Com and Dlp2Com ports,
 * board checks, and opening or closing channels and gas paths.
 */
using System;

namespace WindowsApplication1 {
    internal interface IVentilschaltung {
        string[] SearchDLP();
        bool Check(RelaisBoardE module);
        String Dlp1Com { get; set; }
        String Dlp2Com { get; set; }

        bool SetChannel(ChannelE channel, StateE state);

        bool Open100_5bar();
        bool Open100_14bar();
        bool Open99bar();
        bool Open95bar();
        bool OpenRecycle();
        bool OpenAir();
        bool CloseAll();
        bool CloseAll(RelaisBoardE relaisBoard);

        bool Open0ppm();
        bool Open10ppm();
        bool Open20ppm();
        bool Open50ppm();
        bool Open100ppm();
        bool Open250ppm();
        bool Open500ppm();
        bool OpenRecycleSO2();
        bool OpenAirSO2();
    }

    /// <summary>
    /// Values run from 0 to 15 in declaration order, as the trailing comments show.
    /// </summary>
    public enum ChannelE {
        SF6_99_PC,                  // 00
        SF6_95_PC,                  // 01
        SF6_RECYCLE,                // 02
        SF6_100_PC_14_BAR,          // 03
        SF6_100_PC_5_BAR,           // 04
        SF6_AIR,                    // 05

        SO2_0_PPM_RESERVOIR,        // 06
        SO2_10_PPM_RESERVOIR,       // 07
        SO2_20_PPM_RESERVOIR,       // 08
        SO2_100_PPM_RESERVOIR,      // 09
        SO2_500_PPM_RESERVOIR,      // 10
        SO2_RECYCLE,                // 11
        SO2_AIR,                    // 12
        
        SELECTOR,                   // 13

        PRESSURE_OUTLET,            // 14
        MAINS                       // 15
    }

    public enum StateE {
        CLOSE_VALVE,
        /// <summary>
        /// Aliases share values: OPEN_SWITCH and CLOSE_VALVE are both 0, and CLOSE_SWITCH and
        /// OPEN_VALVE are both 1. One raw state therefore means opposite things for switch and
        /// valve channels.
        /// </summary>
        OPEN_SWITCH = CLOSE_VALVE,    
        OPEN_VALVE,
        CLOSE_SWITCH = OPEN_VALVE,
    }

    public enum RelaisBoardE {
        RELAIS_BOARD_0,
        RELAIS_BOARD_1,
        /// <summary>
        /// DLP1 and SO2 both equal board 0, and DLP2 and SF6 both equal board 1, so these names
        /// cannot be told apart at run time.
        /// </summary>
        DLP1 = RELAIS_BOARD_0,
        DLP2 = RELAIS_BOARD_1,

        SF6  = RELAIS_BOARD_1,
        SO2  = RELAIS_BOARD_0,                     
    }
}
