/*
 * Manages the instrument connections of the controller: a lazily built Scanner supplies the known,
 * available and connected instrument lists, and each instrument that is connected gets one reader
 * and one data object, registered under the same UniqueKey. ConnectNewInstrument picks the reader
 * through CreateReader, stores reader and data, adds the configured polynomial corrections, tells
 * the scanner and shows the view. DisconnectInstrument undoes those steps in reverse. Both notify
 * every other reader afterwards. SaveConnections writes the scanner's connected list to an xml
 * file, and LoadConnections rebuilds connections from that file and sends each one back through
 * ConnectNewInstrument. The partial hooks InitializeConnections and CloseConnections run the scan
 * at start and tear everything down at close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Environment;
using EldeTra.Core.Scanning;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Connections;
using EldeTra.MVVM.Settings;
using NLog;

namespace EldeTra.Core
{
    /// <summary>
    /// Connections: the scanner and its instrument lists, connecting and disconnecting
    /// instruments (one reader each), virtual devices, and the saved connection list.
    /// </summary>
    partial class Controller
    {
        /// <summary>
        /// Stays null until the Scanner property is first read. Code in this file reaches the
        /// scanner only through that property, never through this field.
        /// </summary>
        private Scanner _scanner;

        /// <summary>
        /// Port name of virtual devices, which have no link.
        /// </summary>
        private const string VirtualPortName = "Virtual";

        #region Registry

        /// <summary>
        /// The scanner; built on first use with the communications of every supported instrument.
        /// </summary>
        internal Scanner Scanner
        {
            get
            {
                // The first read builds the scanner and fills its known communications before
                // returning it. Every later read returns the same instance.
                if (_scanner == null)
                {
                    _scanner = new Scanner();
                    InstrumentCommunications.GetSupported(_scanner.KnownCommunications);
                }
                return _scanner;
            }
        }

        /// <summary>
        /// This property and the two below only pass the scanner's lists through. Reading any of
        /// them is enough to build the scanner.
        /// </summary>
        public ObservableCollection<InstrumentCommunication> KnownCommunications
        {
            get { return Scanner.KnownCommunications; }
        }

        public ObservableCollection<ConcreteCommunication> InstrumentsConnected
        {
            get { return Scanner.InstrumentsConnected; }
        }

        public ObservableCollection<ConcreteCommunication> AvailableInstruments
        {
            get { return Scanner.AvailableInstruments; }
        }

        /// <summary>
        /// An instrument counts as connected here when its UniqueKey, made from the descriptor key
        /// and the serial, is present. ConnectNewInstrument uses this to refuse a second connect,
        /// and LoadConnections uses it to skip saved entries.
        /// </summary>
        public Dictionary<UniqueKey, MBasicInstrumentReader> BasicReaders { get; } = new Dictionary<UniqueKey, MBasicInstrumentReader>();

        /// <summary>
        /// Always written and removed together with BasicReaders under the same key. Each value is
        /// the data object that was handed to that reader when it was created.
        /// </summary>
        public Dictionary<UniqueKey, MBasicInstrumentData> BasicDatas { get; } = new Dictionary<UniqueKey, MBasicInstrumentData>();

        /// <summary>
        /// Holds the same data objects as BasicDatas, in the order they were connected, as a
        /// collection that raises change notifications for bindings.
        /// </summary>
        public ObservableCollection<MBasicInstrumentData> ObservableBasicDatas { get; } = new ObservableCollection<MBasicInstrumentData>();

        #endregion

        #region Connect and disconnect

        /// <summary>
        /// Creates the reader of the instrument, registers it and its data and shows its view. An
        /// instrument that is connected already, or whose reader cannot be created, is left as it
        /// is.
        /// </summary>
        public void ConnectNewInstrument(ConcreteCommunication iosp)
        {
            // A call without a connection or without a descriptor is ignored silently, without a
            // log entry.
            if (iosp == null || iosp.Communication == null)
            {
                return;
            }
            // This duplicate check uses the serial known before the reader exists. The key that is
            // finally stored is built again below from the reader's own connection.
            if (BasicReaders.ContainsKey(UniqueKey.Get(iosp.Communication.Key, iosp.Serial)))
            {
                Logger.Warn("Already connected: " + iosp.LabelCombined);
                return;
            }

            // One data object is shared: it is passed to CreateReader and later stored under the
            // key. The reader and the registries therefore refer to the same instance.
            var data = new MBasicInstrumentData();
            MBasicInstrumentReader reader = null;
            // An exception from a family's CreateObject is logged and then handled like a null
            // reader. In either case nothing is registered and the scanner lists stay as they
            // were.
            try
            {
                reader = CreateReader(iosp, data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Creating the reader of " + iosp.LabelCombined + " on " + iosp.PortName);
            }
            // The reader is null either because CreateReader hit its default case or because the
            // try block above threw.
            if (reader == null)
            {
                Logger.Error("Could not connect " + iosp.LabelCombined + " on " + iosp.PortName);
                return;
            }

            // The reader may have read the serial from the instrument, so the key is taken now.
            UniqueKey key = UniqueKey.Get(reader.ConcreteComm.Communication.Key, reader.ConcreteComm.Serial);
            // The indexer overwrites an existing entry instead of throwing. If the reader changed
            // the serial to one that is already registered, the older reader and data entries are
            // replaced.
            BasicReaders[key] = reader;
            BasicDatas[key] = data;
            ObservableBasicDatas.Add(data);
            // The channel corrections of the settings for this instrument (type and serial): each
            // replaces its channel's value by the polynomial of it.
            foreach (MSettingsInstrumentCorrection correction in MGeckoSettings.Instance.MSettingsData.InstrumentCorrection.Filter(reader))
            {
                // Each correction that matches this reader gets a calculated value on the shared
                // data object, named by the correction's Key, with up to seven coefficients A0 to
                // A6.
                var corrected = new MBasicInstrumentCalculatedPolynomialValue(correction.Key, data, correction.Key);
                corrected.SetCoefficient(correction.A0, correction.A1, correction.A2, correction.A3, correction.A4, correction.A5, correction.A6);
                data.AddCalculatedValue(corrected);
            }
            // IsConnected and SaveConnections read the scanner's InstrumentsConnected list, not
            // BasicReaders, so the scanner is told only after registration has succeeded.
            Scanner.InstrumentHasBeenConnected(reader.ConcreteComm);

            // The view is shown only once the reader, its data and its corrections are all in
            // place.
            ShowInstrumentView(reader);

            // The new reader is excluded, and the other readers are copied into a list first. A
            // handler that connects or disconnects while the loop runs then cannot change the
            // collection being enumerated.
            foreach (MBasicInstrumentReader other in BasicReaders.Values.Where(r => r != reader).ToList())
            {
                other.NotifyInstrumentConnected();
            }
        }

        /// <summary>
        /// The reader of each instrument family, by the key of its descriptor.
        /// </summary>
        private MBasicInstrumentReader CreateReader(ConcreteCommunication iosp, MBasicInstrumentData data)
        {
            // Read once and passed to every factory, so all readers created in one call see the
            // same mode.
            bool debugMode = IsDebugMode;
            // Each descriptor key maps to one factory, and several keys can share the same reader
            // class. Factories that are also passed iosp.Communication.Key get the concrete key as
            // well. Supporting a new instrument type needs a case here, because an unmatched key
            // falls to the default case and cannot be connected.
            switch (iosp.Communication.Key)
            {
                case InstrumentCommunications.KeyE.FensorHG101:
                    return MVVM.FensorHG101.MFensorHG101Reader.CreateObject(iosp, data, debugMode, MVVM.FensorHG101.MFensorHG101Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.FensorHG201:
                    return MVVM.FensorHG201.MFensorHG201Reader.CreateObject(iosp, data, debugMode, MVVM.FensorHG201.MFensorHG201Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.HMT330:
                    return MVVM.Vaisala.Vaisala_HMT330.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceType1:
                    return MVVM.Virtual.Type1.MVirtualType1Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDevicePpt:
                    return MVVM.Virtual.VirtualPPT.MVirtualPPTReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceDeltaPFlow:
                    return MVVM.Virtual.VirtualDeltaPFlow.MVirtualDeltaPFlowReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceFlowReference:
                    return MVVM.Virtual.VirtualDeltaPFlow.MVirtualFlowReferenceReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceStScal:
                    return MVVM.Virtual.VirtualSTS.MVirtualSTSReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceLRScal:
                    return MVVM.Virtual.VirtualLRS.MVirtualLRSReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceLRS2cal:
                    return MVVM.Virtual.VirtualLRS2.MVirtualLRS2Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceCalibration:
                    return MVVM.Virtual.VirtualCalibration.MVirtualCalibrationReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDevicePrimaryCalibHighRH:
                    return MVVM.Virtual.VirtualPrimaryCalibHighRH.MVirtualPrimaryCalibHighRHReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDeviceSTSSystem:
                    return MVVM.Virtual.VirtualSTSSystem.MVirtualSTSSystemReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VirtualDevicePython:
                    return MVVM.Virtual.VirtualPython.MVirtualPythonReader.CreateObject(iosp, data, debugMode);
                // Both keys create the same reader type.
                case InstrumentCommunications.KeyE.DRASATIX373:
                case InstrumentCommunications.KeyE.DRASATIX373HPHX:
                    return MVVM.DPM373.MDPM373Reader.CreateObject(iosp, data, debugMode);
                // These six keys share one reader type.
                case InstrumentCommunications.KeyE.DRASATIX473:
                case InstrumentCommunications.KeyE.MBWSLX:
                case InstrumentCommunications.KeyE.DRASATIX474:
                case InstrumentCommunications.KeyE.DRASATIX573:
                case InstrumentCommunications.KeyE.DRASATIX973:
                case InstrumentCommunications.KeyE.DRASATIX973L:
                    return MVVM.Instruments.DRASATIX.x73.MX73Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.DRASATIX473LedTest:
                    return MVVM._473LEDTest.M473LEDTestReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.DRASATIX973SF6:
                    return global::SF6GUI.M973SF6Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.DRASATIXCurveGenerator:
                    return MVVM.CurveGenerator.MCurveGeneratorReader.CreateObject(iosp, data, debugMode, false);
                case InstrumentCommunications.KeyE.MBWCV180:
                    return MVVM.MBWCV180.MMBWCV180Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.DRASATIXDataLog:
                    return MVVM.DataLog.MDataLogReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.MBWDP30V1:
                    return MVVM.DP30V1.MDP30V1Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.MBWFPC:
                    // This factory also receives the key, in addition to the connection.
                    return MVVM.MBWFPC.MMBWFPCReader.CreateObject(iosp, data, iosp.Communication.Key, debugMode, MVVM.MBWFPC.MMBWFPCReader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.MBWG1:
                    return MVVM.G1.MG1ReaderNew.CreateObject(iosp, data, debugMode, MVVM.G1.MG1ReaderNew.ProfilerModeE.ThreeChannels, MVVM.G1.MG1ReaderNew.SubTypeE.G1);
                case InstrumentCommunications.KeyE.MBWG1P:
                    return MVVM.G1P.MG1PReaderNew.CreateObject(iosp, data, debugMode, MVVM.G1P.MG1PReaderNew.ProfilerModeE.ThreeChannels, MVVM.G1P.MG1PReaderNew.SubTypeE.G1P);
                // MBWG1POldGUI and MBWHB1 both use MG1PReader. The old-GUI case passes the MBWG1P
                // key to it, while MBWHB1 passes its own key.
                case InstrumentCommunications.KeyE.MBWG1POldGUI:
                    return MVVM.G1P.MG1PReader.CreateObject(iosp, data, debugMode, MVVM.G1P.MG1PReader.ProfilerModeE.ThreeChannels, InstrumentCommunications.KeyE.MBWG1P);
                case InstrumentCommunications.KeyE.MBWHB1:
                    return MVVM.G1P.MG1PReader.CreateObject(iosp, data, debugMode, MVVM.G1P.MG1PReader.ProfilerModeE.ThreeChannels, InstrumentCommunications.KeyE.MBWHB1);
                case InstrumentCommunications.KeyE.MBWG2:
                    return MVVM.G2.MG2Reader.CreateObject(iosp, data, debugMode, false);
                case InstrumentCommunications.KeyE.StepMotor:
                    return MVVM.StepMotor.MStepMotorReader.CreateObject(iosp, data, debugMode, false);
                case InstrumentCommunications.KeyE.MBWT12mk2:
                    return MVVM.Instruments.DRASATIX.PF20.T12mk2.MMBWT12mk2Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.Bath:
                    return MVVM.TB.MTBReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.MBWUIDAQ:
                    return MVVM.MBWUIDAQ.MMBWUIDAQReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.AhbornAlmemo2690:
                    return MVVM.AMRalmemo2690.MamrAlmemo2690.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.AhlbornAlmemoX:
                    return MVVM.Ahlborn.AlmemoX.AhlbornAlmemoX.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.ElFlow:
                    return MVVM.Instruments.Bronkhorst.ELFlow.MElFlowReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.BrooksGF80:
                    return MVVM.Instruments.Bronkhorst.BrooksGF80.MBrooksGF80Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.CSIFAx:
                    return MVVM.CSIFAx.MCSIFAxReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.CTSC65100:
                    return MVVM.CTSC65100.MCTSC65100Reader.CreateObject(iosp, data, iosp.Communication.Key, debugMode, MVVM.CTSC65100.MCTSC65100Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.DHI:
                    return MVVM.DTI_Molbloc.MdhiMolbloc.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.EdgeTechDewMaster:
                    return MVVM.EdgeTechDewMaster.MEdgeTechDewMaster.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.EplUseEE355:
                    return MVVM.EplUseEE355.MEplUseEE355Reader.CreateObject(iosp, data, debugMode);
                // These three keys share one reader type and each passes its own key to it.
                case InstrumentCommunications.KeyE.Fluke2100:
                case InstrumentCommunications.KeyE.Fluke7011:
                case InstrumentCommunications.KeyE.Fluke7340:
                    return MVVM.Fluke7011.MFluke7011Reader.CreateObject(iosp, data, iosp.Communication.Key, debugMode, MVVM.Fluke7011.MFluke7011Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.Fluke8558A:
                    return MVVM.Fluke8558A.MFluke8558AReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.GEOptiSonde:
                    return MVVM.GE_Optisonde.MGEOptisonde.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.GEOptiSondeV2:
                    return MVVM.GE_Optisonde.MGEOptisondeV2.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.HP34401A:
                    return MVVM.HP34401A.MHP34401AReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.HP3458A:
                    return MVVM.HP3458A.MHP3458AReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.IstHyt:
                    return MVVM.Hyt.MHytReader.CreateObject(iosp, data, debugMode);
                // These nine keys share one reader type, which is passed the concrete key.
                case InstrumentCommunications.KeyE.KambicBathGeneric:
                case InstrumentCommunications.KeyE.KambicOB7_2_315:
                case InstrumentCommunications.KeyE.KambicOB7_2_500:
                case InstrumentCommunications.KeyE.KambicOB7_2_319:
                case InstrumentCommunications.KeyE.KambicOB7_2_423:
                case InstrumentCommunications.KeyE.KambicOB7_2_417:
                case InstrumentCommunications.KeyE.KambicOB22_2:
                case InstrumentCommunications.KeyE.KambicOB50_2:
                case InstrumentCommunications.KeyE.KambicOB50_2ULT:
                    return MVVM.KambicTempBath.MKambicTempBathReader.CreateObject(iosp, data, iosp.Communication.Key, debugMode, MVVM.KambicTempBath.MKambicTempBathReader.ProfilerModeE.ThreeChannels);
                // Both chamber keys share one reader type and pass their own key.
                case InstrumentCommunications.KeyE.KambicChamberGeneric:
                case InstrumentCommunications.KeyE.KambicTK50CKLT:
                    return MVVM.KambicTempChamber.MKambicTempChamberReader.CreateObject(iosp, data, iosp.Communication.Key, debugMode, MVVM.KambicTempChamber.MKambicTempChamberReader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.Keysight34461A:
                    return MVVM.Keysight34461A.MKeysight34461AReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.KeysightB2902A:
                    return MVVM.KeysightB2902A.MKeysightB2902AReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.LNISwissGasSonimix:
                    return MVVM.LNISwissGasSonimix.MLNISwissGasSonimixReader.CreateObject(iosp, data, iosp.Communication.Key, debugMode, MVVM.LNISwissGasSonimix.MLNISwissGasSonimixReader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.Cpt6100:
                    return MVVM.CPT6100.MCPT6100Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.MensorCpg2500:
                    return MVVM.Instruments.DRASATIX.MensorCPG2500.MMensorCPG2500Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.MeteoLaborKlimetA30:
                    return MVVM.Instruments.MeteoLabor.KlimetA30.MKlimetA30Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.QrometricFPG100:
                    return MVVM.QrometricFPG100.MQrometricFPG100Reader.CreateObject(iosp, data, debugMode, MVVM.QrometricFPG100.MQrometricFPG100Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.PanasonicKT4R:
                    return MVVM.KT4R.MKT4RReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.HygroClip2:
                    return MVVM.HygroLog2.HygroPalm2_M.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.HygroGen:
                    return MVVM.RotronicHygroGen.MRotronicHygroGenReader.CreateObject(iosp, data, debugMode, MVVM.RotronicHygroGen.MRotronicHygroGenReader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.SensirionEKP5SDPx:
                    return MVVM.Instruments.SensirionEKP5SDPx.PressureSensor.SensirionEKP5SDPx.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.ShinkoFCR:
                    return MVVM.FCR.MFCRReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.SrsBGA244:
                    return MVVM.SrsBGA244.MSrsBGA244Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.TS2500:
                    return MVVM.TS2500.MTS2500Reader.CreateObject(iosp, data, debugMode, MVVM.TS2500.MTS2500Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.TS3900:
                    return MVVM.TS3900.MTS3900Reader.CreateObject(iosp, data, debugMode, MVVM.TS3900.MTS3900Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.DPT14x:
                    return MVVM.Vaisala.DPT14x.MVaisalaDpt14xReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VaisalaDMT1xx:
                    return MVVM.Vaisala.DMT1xx.MVaisalaDMT1xxReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VaisalaHMP9:
                    return MVVM.VaisalaHMP9.MVaisalaHMP9Reader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.VoegtlinGasFlowMeter:
                    return MVVM.VoegtlinGasFlowMeter.MVoegtlinGasFlowReader.CreateObject(iosp, data, debugMode);
                case InstrumentCommunications.KeyE.GDHT20:
                    return MVVM.GDHT20.MGDHT20Reader.CreateObject(iosp, data, debugMode);
                // ConnectNewInstrument treats this null as a failed connect and logs it a second
                // time.
                default:
                    Logger.Error("No reader for " + iosp.Communication.Key);
                    return null;
            }
        }

        /// <summary>
        /// Stops the reader, releases its link and removes it with its data and view.
        /// </summary>
        public void DisconnectInstrument(UniqueKey key)
        {
            // A null key, which can come from the ConcreteCommunication overload, or a key that is
            // not registered leaves everything unchanged.
            MBasicInstrumentReader reader;
            if (key == null || !BasicReaders.TryGetValue(key, out reader))
            {
                return;
            }

            // The reader is stopped before any registry entry is removed.
            reader.Stop();
            BasicReaders.Remove(key);
            MBasicInstrumentData data;
            // The data entry is looked up instead of assumed. The data object is removed from both
            // the dictionary and the observable collection, so the two stay in step.
            if (BasicDatas.TryGetValue(key, out data))
            {
                BasicDatas.Remove(key);
                ObservableBasicDatas.Remove(data);
            }
            // HideInstrumentView receives the reader that has already been removed from
            // BasicReaders.
            HideInstrumentView(reader);

            // A serial instrument can be connected again from the scanner's list; other links are
            // entered anew.
            if (reader.ConcreteComm.Communication.CommunicationType == InstrumentCommunicationType.Serial)
            {
                Scanner.InstrumentHasBeenDisconnected(reader.ConcreteComm);
            }
            else
            {
                InstrumentsConnected.Remove(reader.ConcreteComm);
            }

            // The disconnected reader has already left BasicReaders, so only the remaining readers
            // are notified. The copy taken with ToList keeps the loop valid if a handler changes
            // the dictionary.
            foreach (MBasicInstrumentReader other in BasicReaders.Values.ToList())
            {
                other.NotifyInstrumentDisconnected();
            }
        }

        public void DisconnectInstrument(ConcreteCommunication iosp)
        {
            // Matches the connection with ==. When no reader has this connection, FirstOrDefault
            // returns a default pair whose Key is null, and the other overload returns at its null
            // check.
            KeyValuePair<UniqueKey, MBasicInstrumentReader> entry = BasicReaders.FirstOrDefault(r => r.Value.ConcreteComm == iosp);
            DisconnectInstrument(entry.Key);
        }

        /// <summary>
        /// True when a connected instrument has this serial.
        /// </summary>
        public bool IsConnected(string serial)
        {
            // Matches on serial alone, across all instrument types. A virtual serial therefore has
            // to differ from the serial of every connected instrument, whatever its type.
            return InstrumentsConnected.Any(c => c.Serial == serial);
        }

        #endregion

        /// <summary>
        /// At start: the scan of the serial ports, when the feature settings ask for it.
        /// </summary>
        partial void InitializeConnections()
        {
            // When this is off, nothing is scanned at start, and instruments arrive only through
            // explicit connects or LoadConnections.
            if (FeatureSet.WorkflowSettings.Scanner.EnableScanAtStartup)
            {
                Scanner.Run();
            }
        }

        /// <summary>
        /// At close: the scan stops and every instrument is disconnected.
        /// </summary>
        partial void CloseConnections()
        {
            // The scan is cancelled first. The keys are copied with ToList because each
            // DisconnectInstrument call removes its entry from BasicReaders during the loop.
            Scanner.Cancel();
            foreach (UniqueKey key in BasicReaders.Keys.ToList())
            {
                DisconnectInstrument(key);
            }
        }

        #region Virtual devices

        /// <summary>
        /// The connection of a virtual device with the given serial; null when the communication
        /// is no virtual one or the serial is in use.
        /// </summary>
        public ConcreteCommunication AddVirtualDevice(InstrumentCommunication ic, string serial)
        {
            // Returns null for a non-virtual descriptor, for a null or empty serial, or for a
            // serial that is already connected. It only builds the connection and does not connect
            // it.
            if (!(ic is VirtualCommunication) || string.IsNullOrEmpty(serial) || IsConnected(serial))
            {
                return null;
            }
            // Virtual devices get the fixed port name, take their id from the descriptor's
            // IdnConfirm and have an empty version.
            return new ConcreteCommunication(ic, VirtualPortName, ic.IdnConfirm, serial, "");
        }

        /// <summary>
        /// Connects a virtual device (type 1) with a new serial.
        /// </summary>
        public void ActivateVirtualInstrument()
        {
            InstrumentCommunication ic = InstrumentCommunications.GetVirtualIC(InstrumentCommunications.KeyE.VirtualDeviceType1);
            // If the generated serial is already in use, AddVirtualDevice returns null and nothing
            // is connected.
            ConcreteCommunication iosp = AddVirtualDevice(ic, VirtualSerialNumber.GetUnique());
            if (iosp != null)
            {
                ConnectNewInstrument(iosp);
            }
        }

        #endregion

        #region Saved connections

        /// <summary>
        /// Built from the application directory, which App sets at startup, so the file sits in its
        /// Settings folder.
        /// </summary>
        private static string ConnectionsFilePath
        {
            get { return $@"{Directories.ApplicationDirectory}\Settings\GeckoConnections.xml"; }
        }

        /// <summary>
        /// Writes the running connections to the connections file.
        /// </summary>
        public void SaveConnections()
        {
            // Only connections in the scanner's InstrumentsConnected list are saved. A reader that
            // is registered but not in that list is left out.
            var saved = new SavedConnections();
            foreach (ConcreteCommunication iosp in InstrumentsConnected)
            {
                var entry = new SavedConnections.Connection
                {
                    Key = iosp.Communication.Key,
                    CommunicationType = iosp.Communication.CommunicationType,
                    PortName = iosp.PortName,
                    Id = iosp.Id,
                    Serial = iosp.Serial,
                    Version = iosp.Version
                };
                // Link-specific fields are filled only for serial and ethernet descriptors. For
                // other types BaudRate and Port stay 0 and IpAddress stays null.
                if (iosp.Communication is SerialCommunication serial)
                {
                    entry.BaudRate = serial.BaudRate;
                }
                if (iosp.Communication is EthernetCommunication ethernet)
                {
                    entry.IpAddress = ethernet.IpAddress;
                    entry.Port = ethernet.Port;
                }
                saved.Connections.Add(entry);
            }

            try
            {
                // Creating the Settings folder does nothing when it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(ConnectionsFilePath));
                var serializer = new XmlSerializer(typeof(SavedConnections));
                // The StreamWriter replaces an existing file, so the file holds only the current
                // connection list.
                using (var writer = new StreamWriter(ConnectionsFilePath))
                {
                    serializer.Serialize(writer, saved);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The caller is not told that saving failed.
                Logger.Error("Saving connections to " + ConnectionsFilePath + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Connects every instrument of the connections file that is not connected yet.
        /// </summary>
        public void LoadConnections()
        {
            // A missing, unreadable or malformed file ends up in the catch block, which logs it
            // and connects nothing.
            SavedConnections saved;
            try
            {
                var serializer = new XmlSerializer(typeof(SavedConnections));
                using (var reader = new StreamReader(ConnectionsFilePath))
                {
                    saved = (SavedConnections)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Loading connections from " + ConnectionsFilePath + ": " + ex.Message);
                return;
            }

            foreach (SavedConnections.Connection entry in saved.Connections)
            {
                // An entry whose key and serial are already registered is skipped, so loading
                // twice does not create duplicate readers.
                if (BasicReaders.ContainsKey(UniqueKey.Get(entry.Key, entry.Serial)))
                {
                    continue;
                }

                ConcreteCommunication iosp = null;
                switch (entry.CommunicationType)
                {
                    case InstrumentCommunicationType.Serial:
                        // The saved baud rate is set on the descriptor returned for the key before
                        // the connection is built. A key without a serial descriptor yields null
                        // and the entry is skipped.
                        var serial = InstrumentCommunications.GetSerialIC(entry.Key) as SerialCommunication;
                        if (serial != null)
                        {
                            serial.BaudRate = entry.BaudRate;
                            iosp = new ConcreteCommunication(serial, entry.PortName, entry.Id, entry.Serial, entry.Version);
                        }
                        break;
                    case InstrumentCommunicationType.Network:
                        // For network links the address, port and serial come from the file. The
                        // port name is not used here.
                        var ethernet = InstrumentCommunications.GetEthernetIC(entry.Key) as EthernetCommunication;
                        if (ethernet != null)
                        {
                            var settings = new EthernetConnectionSettings(false) { IpAddress = entry.IpAddress, Port = entry.Port, Serial = entry.Serial };
                            iosp = new ConcreteCommunicationEthernet(ethernet, settings, entry.Id, entry.Serial, entry.Version);
                        }
                        break;
                    case InstrumentCommunicationType.Virtual:
                        // A virtual entry goes through AddVirtualDevice again, so a saved serial
                        // that is already in use gives null and that entry is skipped.
                        iosp = AddVirtualDevice(InstrumentCommunications.GetVirtualIC(entry.Key), entry.Serial);
                        break;
                }

                // Entries with an unknown link type or no matching descriptor leave iosp null and
                // are skipped without a log entry. Entries that do connect go through the same
                // checks as a manual connect.
                if (iosp != null)
                {
                    ConnectNewInstrument(iosp);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Content of the connections file (Controller.SaveConnections, LoadConnections). A public
    /// top-level class, because XmlSerializer only takes public types.
    /// </summary>
    [Serializable]
    [XmlRoot("Connections")]
    public class SavedConnections
    {
        /// <summary>
        /// Each entry is written as a Connection element directly under the Connections root,
        /// without a wrapping list element.
        /// </summary>
        [XmlElement("Connection")]
        public List<Connection> Connections { get; set; } = new List<Connection>();

        /// <summary>
        /// A public nested type so that XmlSerializer can write and read it. Fields that do not
        /// apply to an entry's link type keep their default values.
        /// </summary>
        public class Connection
        {
            public InstrumentCommunications.KeyE Key { get; set; }
            public InstrumentCommunicationType CommunicationType { get; set; }
            public string PortName { get; set; }
            public string Id { get; set; }
            public string Serial { get; set; }
            public string Version { get; set; }
            public int BaudRate { get; set; }
            public string IpAddress { get; set; }
            public int Port { get; set; }
        }
    }
}
