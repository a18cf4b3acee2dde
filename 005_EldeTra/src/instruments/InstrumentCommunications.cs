/*
 * Builds a static registry of instrument descriptors and answers lookups against it by key, by
 * identification string or by feature set. Each descriptor derives from InstrumentBase and builds
 * its communication configurations and optional terminal commands in its constructor. SetupFactory
 * fills the shared registry once, on first use, and every public lookup calls it first. Key-based
 * lookups by default construct a fresh descriptor of the matching type, so the caller gets newly
 * built lists instead of the ones held in the registry. SetSupported and GetSupported walk the
 * registry in insertion order to report or collect configurations.
 */
using GalaSoft.MvvmLight.Command;
using EldeTra.Core;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {

        // base class for all InstrumentCommunication shortcuts into the configuration
        // facilitates to flexibly add instruments of different types and keys
        // one configuration file per object entry


        public abstract class InstrumentBase
        {

            /// <summary>
            /// Registry lookups match this value with FirstOrDefault, so if two descriptors shared
            /// a key, only the one added first in SetupFactory would ever be found.
            /// </summary>
            public abstract KeyE Key { get; protected set; }
            /// <summary>
            /// FindKeys compares this with an exact, case-sensitive string equality, so it must
            /// match the identification text character for character.
            /// </summary>
            public abstract string IdnConfirm { get; protected set; }
            /// <summary>
            /// Runs from the base constructor, so an override must not rely on anything set in the
            /// derived constructor body. Only field and auto-property initializers have run by that
            /// point.
            /// </summary>
            internal abstract List<InstrumentCommunication> GetIC();

            /// <summary>
            /// The derived auto-property initializers for Key and IdnConfirm run before this base
            /// constructor, which is why the GetIC overrides can already read them. Assigning them
            /// in a derived constructor body instead would leave GetIC seeing null or default
            /// values.
            /// </summary>
            protected InstrumentBase()
            {
                IC = GetIC();
                Commands = GetCommands();
            }


            /// <summary>
            /// Filled once at construction and kept on the instance. Anything a caller changes in
            /// these lists persists for as long as the instance lives, including the instance held
            /// in the registry.
            /// </summary>
            public List<InstrumentCommunication> IC { get; set; }
            public List<MMiniTermCommands.Command> Commands { get; set; }

            /// <summary>
            /// The default returns null rather than an empty list. For a descriptor that does not
            /// override this, Commands is null, and GetCommands(key) gives the same null as for an
            /// unknown key.
            /// </summary>
            internal virtual List<MMiniTermCommands.Command> GetCommands()
            {
                return null;
            }

        }


        /// <summary>
        /// Shared by all static lookups. It is used only when FindKeys does not find exactly one
        /// match.
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        // CLASSES FOR THE INSTRUMENT CONFIGURATIONS
        // here you can set up instruments and global behaviours

        // in the settings file InstrumentCommunications.xml one entry can only have one interface type!

        // IMPORTANT: you should not store non-application wide variables in this class unless you know what you are doing!
        // instruments misuse this class for storing their own config info or querystrings

        private class InstrumentVirtualDebug : InstrumentBase
        {
            /// <summary>
            /// Initialized in place so that the value is already set when the base constructor
            /// calls GetIC.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.VirtualDebug;

            public override string IdnConfirm { get; protected set; } = "VirtualDebug";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Each virtual descriptor builds one VirtualCommunication from its own Key and
                // IdnConfirm, so the configuration and the registry entry carry the same identity.
                var vc = new VirtualCommunication(Key) { AutoDiscover = 0, IdnConfirmRegex = "", IdnConfirm = IdnConfirm, Label = "Debug device", Company = "DRASATIX" };

                // Each reading is registered under one name, here the enum member name. That same
                // name keys the query string, category, unit and highlight dictionaries, which are
                // matched only by that shared name.
                var name = InstrumentVirtualKey.FrostPoint.ToString();
                // Indexer assignment adds the entry or overwrites an existing one, so reusing a
                // name replaces that reading's settings instead of throwing.
                vc.SingleReadStrings[name] = "fp?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;
                // Only FrostPoint is flagged as highlighted in this descriptor. The other readings
                // get no entry in the highlight dictionary at all.
                vc.SingleReadIsHighlighted[name] = true;

                name = InstrumentVirtualKey.DewPoint.ToString();
                vc.SingleReadStrings[name] = "dp?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;

                name = InstrumentVirtualKey.HeadPressure.ToString();
                vc.SingleReadStrings[name] = "p?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Pressure;
                vc.SingleReadUnits[name] = Physics.UnitE.PressureInMilliBar;

                name = InstrumentVirtualKey.AmbientPressure.ToString();
                vc.SingleReadStrings[name] = "pa?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Pressure;
                vc.SingleReadUnits[name] = Physics.UnitE.PressureInMilliBar;

                name = InstrumentVirtualKey.MirrorTemp.ToString();
                vc.SingleReadStrings[name] = "tm?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;

                name = InstrumentVirtualKey.MirrorOhms.ToString();
                vc.SingleReadStrings[name] = "om?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Dimensionless;
                vc.SingleReadUnits[name] = Physics.UnitE.DimensionlessInOhms;

                name = InstrumentVirtualKey.ExternalTemp.ToString();
                vc.SingleReadStrings[name] = "tx?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;

                name = InstrumentVirtualKey.ExternalOhms.ToString();
                vc.SingleReadStrings[name] = "ox?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Dimensionless;
                vc.SingleReadUnits[name] = Physics.UnitE.DimensionlessInOhms;

                name = InstrumentVirtualKey.Flow.ToString();
                vc.SingleReadStrings[name] = "flow?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Flow;
                vc.SingleReadUnits[name] = Physics.UnitE.FlowInLitersPerMinute;

                name = InstrumentVirtualKey.PreCoolerTemp.ToString();
                vc.SingleReadStrings[name] = "tp?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;

                name = InstrumentVirtualKey.RH.ToString();
                vc.SingleReadStrings[name] = "RH?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Dimensionless;
                vc.SingleReadUnits[name] = Physics.UnitE.DimensionlessInPercent;

                name = InstrumentVirtualKey.RHw.ToString();
                vc.SingleReadStrings[name] = "RHw?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Dimensionless;
                vc.SingleReadUnits[name] = Physics.UnitE.DimensionlessInPercent;

                name = InstrumentVirtualKey.PPMv.ToString();
                vc.SingleReadStrings[name] = "ppmv?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Dimensionless;
                vc.SingleReadUnits[name] = Physics.UnitE.DimensionlessInPPM;

                name = InstrumentVirtualKey.HeadTemp.ToString();
                vc.SingleReadStrings[name] = "th?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;

                name = InstrumentVirtualKey.Photodiode.ToString();
                vc.SingleReadStrings[name] = "ldrpid.currentX?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Voltage;
                vc.SingleReadUnits[name] = Physics.UnitE.VoltageInVolts;

                name = InstrumentVirtualKey.Lampvoltage.ToString();
                vc.SingleReadStrings[name] = "lampvoltage?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Voltage;
                vc.SingleReadUnits[name] = Physics.UnitE.VoltageInVolts;

                // Every descriptor in this file returns a single-element list. GetVirtualIC and
                // its siblings pick from such a list by concrete type.
                return new List<InstrumentCommunication> { vc };
            }
        }
        /// <summary>
        /// A virtual descriptor with no single-read entries: its one configuration carries only
        /// identity and label settings.
        /// </summary>
        private class InstrumentVirtualDeviceType1 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceType1;

            public override string IdnConfirm { get; protected set; } = "VirtualDeviceType1";

            internal override List<InstrumentCommunication> GetIC()
            {
                // Same construction pattern as the debug descriptor, with the label as the only
                // difference besides the key.
                var vc = new VirtualCommunication(Key) { AutoDiscover = 0, IdnConfirmRegex = "", IdnConfirm = IdnConfirm, Label = "VD 1", Company = "DRASATIX" };

                return new List<InstrumentCommunication> { vc };
            }
        }
        /// <summary>
        /// A virtual descriptor with a subset of the debug device's readings and a different set of
        /// highlighted ones.
        /// </summary>
        private class InstrumentVirtualDeviceType2 : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceType2;

            public override string IdnConfirm { get; protected set; } = "VirtualDeviceType2";

            internal override List<InstrumentCommunication> GetIC()
            {
                var vc = new VirtualCommunication(Key) { AutoDiscover = 0, IdnConfirmRegex = "", IdnConfirm = IdnConfirm, Label = "VD 2", Company = "DRASATIX" };

                // The names here are string literals, whereas the debug descriptor uses
                // InstrumentVirtualKey member names. Renaming an enum member therefore changes the
                // name there but not here.
                var name = "FrostPoint";
                vc.SingleReadStrings[name] = "fp?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;
                // FrostPoint, DewPoint, HeadPressure and MirrorOhms are highlighted here.
                // AmbientPressure and MirrorTemp get no highlight entry.
                vc.SingleReadIsHighlighted[name] = true;

                name = "DewPoint";
                vc.SingleReadStrings[name] = "dp?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;
                vc.SingleReadIsHighlighted[name] = true;

                name = "HeadPressure";
                vc.SingleReadStrings[name] = "p?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Pressure;
                vc.SingleReadUnits[name] = Physics.UnitE.PressureInMilliBar;
                vc.SingleReadIsHighlighted[name] = true;

                name = "AmbientPressure";
                vc.SingleReadStrings[name] = "pa?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Pressure;
                vc.SingleReadUnits[name] = Physics.UnitE.PressureInMilliBar;

                name = "MirrorTemp";
                vc.SingleReadStrings[name] = "tm?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Temperature;
                vc.SingleReadUnits[name] = Physics.UnitE.TemperatureInCelsius;

                name = "MirrorOhms";
                vc.SingleReadStrings[name] = "om?";
                vc.SingleReadTypes[name] = Physics.CategoryE.Dimensionless;
                vc.SingleReadUnits[name] = Physics.UnitE.DimensionlessInOhms;
                vc.SingleReadIsHighlighted[name] = true;

                return new List<InstrumentCommunication> { vc };
            }
        }
        /// <summary>
        /// Identity and label only, with no readings configured.
        /// </summary>
        private class InstrumentVirtualDevicePpt : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VirtualDevicePpt;

            public override string IdnConfirm { get; protected set; } = "VirtualDevicePpt";

            internal override List<InstrumentCommunication> GetIC()
            {
                var vc = new VirtualCommunication(Key) { AutoDiscover = 0, IdnConfirmRegex = "", IdnConfirm = IdnConfirm, Label = "VD PressPressTemp", Company = "DRASATIX" };

                return new List<InstrumentCommunication> { vc };
            }
        }
        /// <summary>
        /// Identity and label only, with no readings configured.
        /// </summary>
        private class InstrumentVirtualDeviceDeltaPFlow : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceDeltaPFlow;

            public override string IdnConfirm { get; protected set; } = "VirtualDeviceDeltaPFlow";

            internal override List<InstrumentCommunication> GetIC()
            {
                var vc = new VirtualCommunication(Key) { AutoDiscover = 0, IdnConfirmRegex = "", IdnConfirm = IdnConfirm, Label = "VD DeltaPFlow", Company = "DRASATIX" };

                return new List<InstrumentCommunication> { vc };
            }
        }
        /// <summary>
        /// Identity and label only, with no readings configured.
        /// </summary>
        private class InstrumentVirtualDeviceFlowReference : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceFlowReference;

            public override string IdnConfirm { get; protected set; } = "VirtualDeviceFlowReference";

            internal override List<InstrumentCommunication> GetIC()
            {
                var vc = new VirtualCommunication(Key) { AutoDiscover = 0, IdnConfirmRegex = "", IdnConfirm = IdnConfirm, Label = "VD FlowReference", Company = "DRASATIX" };

                return new List<InstrumentCommunication> { vc };
            }
        }
        /// <summary>
        /// Identity and label only. Its label differs from the "VD" pattern that the other virtual
        /// devices in this file use.
        /// </summary>
        private class InstrumentVirtualDeviceStScal : InstrumentBase
        {
            public override KeyE Key { get; protected set; } = KeyE.VirtualDeviceStScal;

            public override string IdnConfirm { get; protected set; } = "VirtualDeviceStScal";

            internal override List<InstrumentCommunication> GetIC()
            {
                var vc = new VirtualCommunication(Key) { AutoDiscover = 0, IdnConfirmRegex = "", IdnConfirm = IdnConfirm, Label = "STS Calibration", Company = "DRASATIX" };

                return new List<InstrumentCommunication> { vc };
            }
        }


        /// <summary>
        /// Process-wide state shared by every lookup in this class. It starts empty and is
        /// populated only through SetupFactory.
        /// </summary>
        private static ObservableCollection<InstrumentBase> _factory = new ObservableCollection<InstrumentBase>();

        /// <summary>
        /// Called at the start of every lookup. With force it clears and rebuilds the registry;
        /// without it, the registry is built only while it is empty.
        /// </summary>
        private static void SetupFactory(bool force = false)
        {
            if (force)
            {
                // Clearing first lets the count check below fall through, so a forced call always
                // builds every descriptor anew.
                _factory.Clear();
            }

            // Prevents a second population, which would add each key twice.
            if (_factory.Count > 0)
            {
                return;
            }

            // Each constructor call runs that descriptor's GetIC and GetCommands straight away, so
            // populating the registry builds every configuration at once. The order of these calls
            // sets lookup precedence for duplicate keys and the order of the SetSupported and
            // GetSupported output.
            _factory.Add(new Instrument373());
            _factory.Add(new Instrument373HPHX());
            _factory.Add(new Instrument473());
            _factory.Add(new Instrument473LedTest());
            _factory.Add(new Instrument473SLX());
            _factory.Add(new Instrument474());
            _factory.Add(new Instrument573());
            _factory.Add(new Instrument973());
            _factory.Add(new Instrument973L());
            _factory.Add(new Instrument973SF6());
            _factory.Add(new InstrumentCurveGenerator());
            _factory.Add(new InstrumentMBWCV180());
            _factory.Add(new InstrumentDataLog());
            _factory.Add(new InstrumentDP30V1());
            _factory.Add(new InstrumentG1());
            _factory.Add(new InstrumentG1P());
            _factory.Add(new InstrumentG1PNew());
            _factory.Add(new InstrumentHB1());
            _factory.Add(new InstrumentG2());
            _factory.Add(new InstrumentStepMotor());
            _factory.Add(new InstrumentT12());
            _factory.Add(new InstrumentMBWT12mk2());
            _factory.Add(new InstrumentTb());
            _factory.Add(new InstrumentUIDAQ());
            _factory.Add(new Instrument_DRASATIX_FPC());
            _factory.Add(new InstrumentAhbornAlmemo2690());
            _factory.Add(new InstrumentAhlbornAlmemoX());
            _factory.Add(new InstrumentBronkhorstElFlow());
            _factory.Add(new InstrumentBrooksGF80());
            _factory.Add(new InstrumentCSIFAx());
            _factory.Add(new InstrumentCTSC65100());
            _factory.Add(new InstrumentDHI());
            _factory.Add(new InstrumentEdgeTechDewMaster());
            _factory.Add(new InstrumentEplUseEE355());
            _factory.Add(new InstrumentFensorHG101());
            _factory.Add(new InstrumentFensorHG201());
            _factory.Add(new InstrumentFluke2100());
            _factory.Add(new InstrumentFluke7011());
            _factory.Add(new InstrumentFluke7340());
            _factory.Add(new InstrumentFluke8558A());
            _factory.Add(new InstrumentGeOptiSonde());
            _factory.Add(new InstrumentGeOptiSondeV2());
            _factory.Add(new InstrumentHaloM7500S());
            _factory.Add(new InstrumentHP34401A());
            _factory.Add(new InstrumentHP3458A());
            _factory.Add(new InstrumentIstHyt());
            _factory.Add(new InstrumentKambicBathGeneric());
            _factory.Add(new InstrumentKambicOB72_315());
            _factory.Add(new InstrumentKambicOB72_500());
            _factory.Add(new InstrumentKambicOB72_319());
            _factory.Add(new InstrumentKambicOB72_423());
            _factory.Add(new InstrumentKambicOB72_417());
            _factory.Add(new InstrumentKambicOB22_2());
            _factory.Add(new InstrumentKambicOB50_2());
            _factory.Add(new InstrumentKambicOB50_2ULT());
            _factory.Add(new InstrumentKambicChamberGeneric());
            _factory.Add(new InstrumentKambicTK50CKLT());
            _factory.Add(new InstrumentKellerPAA33X());
            _factory.Add(new InstrumentKeysight34461A());
            _factory.Add(new InstrumentKeysightB2902A());
            _factory.Add(new InstrumentLNISwissGasSonimix());
            _factory.Add(new InstrumentCpt6100());
            _factory.Add(new InstrumentMensorCpg2500());
            _factory.Add(new InstrumentKlimetA30());
            _factory.Add(new InstrumentQuaneNex());
            _factory.Add(new InstrumentPanasonicKT4R());
            _factory.Add(new InstrumentDigiQuartz());
            _factory.Add(new InstrumentQrometricFPG100());
            _factory.Add(new InstrumentHygroClip2());
            _factory.Add(new InstrumentHygroGen());
            _factory.Add(new InstrumentSensirionEKP5SDPx());
            _factory.Add(new InstrumentShinkoFCR());
            _factory.Add(new InstrumentSrsBGA244());
            _factory.Add(new InstrumentTS2500());
            _factory.Add(new InstrumentTS3900());
            _factory.Add(new InstrumentDPT14x());
            _factory.Add(new InstrumentVaisalaDMT1xx());
            _factory.Add(new InstrumentHMT330());
            _factory.Add(new InstrumentVaisalaHMP9());
            _factory.Add(new InstrumentVoegtlinGasFlowMeter());
            _factory.Add(new InstrumentGDHT20());
            // The virtual descriptors come after all the others, so they appear last in the lists
            // built from the registry.
            _factory.Add(new InstrumentVirtualDebug());
            _factory.Add(new InstrumentVirtualDeviceCalibration());
            _factory.Add(new InstrumentVirtualDevicePpt());
            _factory.Add(new InstrumentVirtualDeviceDeltaPFlow());
            _factory.Add(new InstrumentVirtualDeviceFlowReference());
            _factory.Add(new InstrumentVirtualDeviceStScal());
            _factory.Add(new InstrumentVirtualDeviceLRScal());
            _factory.Add(new InstrumentVirtualDeviceLRS2cal());
            _factory.Add(new InstrumentVirtualDeviceSTSSystem());
            _factory.Add(new InstrumentVirtualDevicePrimaryCalibHighRH());
            _factory.Add(new InstrumentVirtualDevicePython());
            _factory.Add(new InstrumentVirtualDeviceType1());
            _factory.Add(new InstrumentVirtualDeviceType2());
        }

        // get InstrumentCommunication from config structure by Key
        // by default returns a new instance of type InstrumentCommunication
        public static List<InstrumentCommunication> GetIC(KeyE key, bool createNewInstance = true)
        {
            // Makes sure the registry is populated before the search, so the first call of any
            // lookup pays the cost of building every descriptor.
            SetupFactory();

            // Returns the first descriptor whose key matches, in the order they were added.
            var item = _factory.FirstOrDefault(x => x.Key == key);

            if (item == null)
            {
                // An unknown key gives null, not an empty list, so callers have to check for null.
                return null;
            }

            if (createNewInstance)
            {
                // Constructs a new object of the same concrete type, which reruns its GetIC and so
                // yields lists that no other caller holds. With createNewInstance set to false,
                // the registry's own lists are returned and any caller changes to them stick.
                item = (InstrumentBase)Activator.CreateInstance(item.GetType());
            }

            // This is the descriptor's IC list itself, not a copy.
            return item.IC;
        }

        // get specific InstrumentCommunication version from config structure by Key
        // by default returns a new instance of type InstrumentCommunication
        public static InstrumentCommunication GetVirtualIC(KeyE key, bool createNewInstance = true)
        {
            // Yields null when the key is unknown or when the descriptor has no
            // VirtualCommunication. With several of that type, the first one in list order is
            // returned.
            var x = GetIC(key, createNewInstance);  // clone because unknown if serial,... only available if found until file is touched
            return x?.FirstOrDefault(c => c is VirtualCommunication);
        }
        /// <summary>
        /// Same as GetVirtualIC but selects the first SerialCommunication, and likewise yields null
        /// if the key is unknown or none exists.
        /// </summary>
        public static InstrumentCommunication GetSerialIC(KeyE key, bool createNewInstance = true)
        {
            var x = GetIC(key, createNewInstance);  // clone because unknown if serial,... only available if found until file is touched
            return x?.FirstOrDefault(c => c is SerialCommunication);
        }
        /// <summary>
        /// Same as GetVirtualIC but selects the first EthernetCommunication, and likewise yields
        /// null if the key is unknown or none exists.
        /// </summary>
        public static InstrumentCommunication GetEthernetIC(KeyE key, bool createNewInstance = true)
        {
            var x = GetIC(key, createNewInstance);  // clone because unknown if serial,... only available if found until file is touched
            return x?.FirstOrDefault(c => c is EthernetCommunication);
        }



        // get commands from config structure by Key
        // by default returns a new instance of type InstrumentCommunication
        public static List<MMiniTermCommands.Command> GetCommands(KeyE key, bool createNewInstance = true)
        {
            // Same lookup sequence as GetIC, but returns the descriptor's Commands instead of its
            // communications.
            SetupFactory();

            var item = _factory.FirstOrDefault(x => x.Key == key);

            if (item == null)
            {
                return null;
            }

            if (createNewInstance)
            {
                // A fresh instance reruns GetCommands, so callers get their own command list
                // unless they pass false.
                item = (InstrumentBase)Activator.CreateInstance(item.GetType());
            }

            // Can be null either here, for a descriptor that does not override GetCommands, or
            // above, for an unknown key.
            return item.Commands;
        }



        // get a key from config structure based on IDN data
        public static List<KeyE> FindKeys(string idnConfirm)
        {

            // Unlike the key lookups, this searches every descriptor, and it never constructs new
            // instances.
            SetupFactory();

            // Collects the keys of all descriptors whose IdnConfirm equals the argument. For
            // example, "VirtualDeviceType2" yields a list with just KeyE.VirtualDeviceType2, and a
            // null argument matches only descriptors whose IdnConfirm is null.
            var result = _factory.Where(i => i.IdnConfirm == idnConfirm).Select(i => i.Key).ToList();
            // The error is logged for zero or for multiple matches, but the list is still returned
            // either way, so the caller must check its count.
            if (result.Count != 1)
            {
                Logger.Error("More or less than one instrument communication settings with IdnConfirm=" + idnConfirm + " found. This error occurrs if IdnConfirm has been changed after connecting an instrument -> If 'IdnConfirm of connected instrument' is not equal to 'IdnConfirm of settings in InstrumentCommunications'!");
            }
            return result;
        }


        /// <summary>
        /// Rebuilds the feature settings' instrument list from the registry, adding one entry per
        /// descriptor in registry order.
        /// </summary>
        public static void SetSupported(ref FeatureSettings featureSettings)
        {
            // Clearing first keeps repeated calls from appending duplicate entries.
            featureSettings.InstrumentInfos.Clear();

            SetupFactory();

            foreach (var f in _factory)
            {
                // Id is the enum member name of the key. Enabled is true if at least one of the
                // descriptor's configurations reports IsEnabled, and false when its IC list is
                // empty.
                featureSettings.InstrumentInfos.Add(new
                    FeatureSettings.InstrumentInfo
                { Id = f.Key.ToString(), Enabled = (f.IC.Any(c => c.IsEnabled)) });

            }
        }



        /// <summary>
        /// Fills the given collection with the communications of every descriptor the current
        /// feature set supports, and returns how many were added.
        /// </summary>
        public static int GetSupported(ObservableCollection<InstrumentCommunication> communications)
        {
            // Reads the feature set from the controller singleton. Support is checked by passing
            // the key's enum member name as a string.
            var fSet = Controller.Instance.FeatureSet;
            // Clearing before adding makes the returned count equal to the number added by this
            // call.
            communications.Clear();

            SetupFactory();

            foreach (var f in _factory)
            {
                if (fSet.IsSupported(f.Key.ToString()))
                {
                    foreach (var c in f.IC)
                    {
                        // The registry's own instances are added, not new ones, so changes made
                        // through this collection also show up in later lookups that pass
                        // createNewInstance as false.
                        communications.Add(c);
                    }
                }
            }

            // For example, if two supported descriptors each have one configuration and every
            // other descriptor is unsupported, this returns 2.
            return communications.Count;
        }
    }
}
