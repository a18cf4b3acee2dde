/*
 * Declares the enumeration that identifies each supported instrument type, virtual devices
 * included, and defines the instrument class InstrumentAhlbornAlmemoX. That class binds itself to
 * its enumeration member and to a confirmation string by overriding two InstrumentBase properties,
 * whose initializers fix both values when an instance is created. As a private nested partial
 * class, it can be reached only from inside InstrumentCommunications.
 */
using DRASATIX.WPF.Tools;
using System.IO.Ports;
using NLog;
using System.Windows.Media.Media3D;
using Newtonsoft.Json;
using System.Windows.Input;
using AlsaRel;
using DRASATIX.PCL.Tools;
using System.Runtime.Remoting.Channels;

namespace EldeTra.instruments {
    public partial class InstrumentCommunications {

        #region "Instrument database"
        /// <summary>
        /// A list of all instrument keys
        /// </summary>
        public enum KeyE {
            /// <summary>
            /// Undefined is declared first, so it has the value 0, which is what any KeyE field
            /// holds until it is assigned. Members take their values from their position, so
            /// inserting or reordering a member renumbers every member after it.
            /// </summary>
            Undefined,
            VirtualDebug,
            VirtualDeviceType1,
            VirtualDeviceType2,
            VirtualDevicePpt,
            VirtualDeviceDeltaPFlow,
            VirtualDeviceFlowReference,
            VirtualDeviceStScal,
            VirtualDeviceLRScal,
            VirtualDeviceLRS2cal,
            VirtualDeviceCalibration,
            VirtualDevicePrimaryCalibHighRH,
            VirtualDeviceSTSSystem,
            VirtualDevicePython,
            DRASATIX373,
            DRASATIX373HPHX,
            DRASATIX473,
            DRASATIX473LedTest,
            MBWSLX,
            DRASATIX474,
            DRASATIX573,
            DRASATIX973,
            DRASATIX973L,
            DRASATIX973SF6,
            DRASATIXCurveGenerator,
            MBWCV180,
            DRASATIXDataLog,
            MBWDP30V1,
            MBWFPC,
            MBWG1,
            MBWG1P,
            MBWG1POldGUI,
            MBWHB1,
            MBWG2,
            StepMotor,
            MBWT12,
            MBWT12_24bit,
            MBWT12mk2,
            Bath,
            MBWUIDAQ,
            AhbornAlmemo2690,
            /// <summary>
            /// InstrumentAhlbornAlmemoX reports this member as its Key. It is a separate member
            /// from AhbornAlmemo2690 above.
            /// </summary>
            AhlbornAlmemoX,
            ElFlow,
            BrooksGF80,
            CSIFAx,
            CTSC65100,
            DHI,
            DigiQuartz,
            EdgeTechDewMaster,
            EplUseEE355,
            FensorHG101,
            FensorHG201,
            Fluke2100,
            Fluke7011,
            Fluke7340,
            Fluke8558A,
            GEOptiSonde,
            GEOptiSondeV2,
            HaloM7500S,
            HP34401A,
            HP3458A,
            IstHyt,
            KambicBathGeneric,
            KambicOB7_2_315,
            KambicOB7_2_500,
            KambicOB7_2_319,
            KambicOB7_2_423,
            KambicOB7_2_417,
            KambicOB22_2,
            KambicOB50_2,
            KambicOB50_2ULT,
            KambicChamberGeneric,
            KambicTK50CKLT,
            KellerPAA33X,
            Keysight34461A,
            KeysightB2902A,
            LNISwissGasSonimix,
            Cpt6100,
            MensorCpg2500,
            MeteoLaborKlimetA30,
            quaneNex,
            QrometricFPG100,
            PanasonicKT4R,
            HygroClip2,
            HygroGen,
            SensirionEKP5SDPx,
            ShinkoFCR,
            SrsBGA244,
            TS2500,
            TS3900,
            DPT14x,
            VaisalaDMT1xx,
            HMT330,
            VaisalaHMP9,
            VoegtlinGasFlowMeter,
            /// <summary>
            /// New members appended after this one leave the numbers of all existing members
            /// unchanged.
            /// </summary>
            GDHT20
        };

        /// <summary>
        /// Instrument definition for the Ahlborn Almemo X
        /// </summary>
        private partial class InstrumentAhlbornAlmemoX : InstrumentBase {
            /// <summary>
            /// Adds no setup of its own; the property initializers below run before the base
            /// constructor is called.
            /// </summary>
            public InstrumentAhlbornAlmemoX() : base() {
            }
            public override KeyE Key { get; protected set; } = KeyE.AhlbornAlmemoX;
            /// <summary>
            /// Like Key, this value can be reassigned only from within the class hierarchy, because
            /// its setter is protected.
            /// </summary>
            public override string IdnConfirm { get; protected set; } = "AlmemoX";
        }
        #endregion
    }
}
