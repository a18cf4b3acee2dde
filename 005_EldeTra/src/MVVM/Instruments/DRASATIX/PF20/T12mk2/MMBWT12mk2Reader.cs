/*
 * Drives a twelve-channel resistance thermometer instrument: it sets up the device, reads
 * per-channel probe state each cycle and, in RH mode, adds relative-humidity channels plus
 * dew-point and chamber-pressure reference channels. CreateObject runs the private constructor,
 * which fills SmartDevices and calls Initialize to build settings, read the two reference
 * resistors, create the channel table, attach saved probes and build the view model. Views and the
 * menu are added only when a main window exists. Each read cycle, DoPreAdditionalWork polls seven
 * parameters per channel and refreshes SmartDevices and channel descriptions. DoPostAdditionalWork
 * then writes the reference values into the reader's own data. Setting Mode re-runs AddKeys, which
 * adds any missing channels and clears the history.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.ComponentModel;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;
namespace EldeTra.MVVM.Instruments.DRASATIX.PF20.T12mk2
{
    /// <summary>
    /// Implements the reader, options and channel-configuration interfaces on one object, so the
    /// interface views (Reader, Notifier) all resolve to this same instance.
    /// </summary>
    internal class MMBWT12mk2Reader : MMBWPF20Reader, MVVM.T12.IT12Reader, MVVM.T12.IT12Options, MVVM.T12.IT12ChannelConfig
    {
        /// <summary>
        /// Keyed by one-based channel number 1 to 12, filled once in the constructor; the indexer
        /// throws KeyNotFoundException for any other key, so channel numbers from parsing or from
        /// the display list must stay in that range.
        /// </summary>
        public Dictionary<int, SmartDeviceInfo> SmartDevices { get; set; } = new Dictionary<int, SmartDeviceInfo>();

        /// <summary>
        /// Assigned by SetDewpointReference, which also moves the NewValues subscription; assigning
        /// this property directly changes neither the subscription nor DewPointReference.
        /// </summary>
        public MBasicInstrumentData DewPointReferenceInstrument
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned by SetChamberPressureReference together with its NewValues subscription and the
        /// key in ChamberPressureReference.
        /// </summary>
        public MBasicInstrumentData ChamberPressureReferenceInstrument
        {
            get;
            set;
        }

        #region properties of IT12Reader
        /// <summary>
        /// Returns this reader, so code holding only the interface reaches the same object and its
        /// base-class reading logic.
        /// </summary>
        public MBasicInstrumentReader Reader => this;

        /// <summary>
        /// Exposes this reader's own change notifications through the interface.
        /// </summary>
        public INotifyPropertyChanged Notifier => this;

        private MVVM.T12.T12Mode _mode = MVVM.T12.T12Mode.TemperatureMeasurement;
        /// <summary>
        /// The setter raises no change notification; its effect is the channel rebuild done by
        /// AddKeys.
        /// </summary>
        public MVVM.T12.T12Mode Mode
        {
            get { return _mode; }
            set
            {
                // Undefined is rejected, so the stored mode always stays a concrete mode.
                if (value == MVVM.T12.T12Mode.Undefined)
                    return;

                _mode = value;
                CheckKeys();
                // Runs on every assignment, even when the value is unchanged; existing channels
                // are not duplicated, but the history is cleared each time.
                AddKeys();
            }
        }

        private MVVM.T12.T12EnhancementMode _enhancementMode = MVVM.T12.T12EnhancementMode.No;
        /// <summary>
        /// Read each cycle by DoPostAdditionalWork to choose where the chamber pressure reference
        /// value comes from.
        /// </summary>
        public MVVM.T12.T12EnhancementMode EnhancementMode
        {
            get { return _enhancementMode; }
            set
            {

                // Undefined is ignored here as well, so the post-cycle switch only ever sees a
                // concrete mode.
                if (value == MVVM.T12.T12EnhancementMode.Undefined)
                    return;

                _enhancementMode = value;
                this.RaisePropertyChanged("EnhancementMode");
            }
        }

        /// <summary>
        /// Replaced in Initialize by the configuration saved for this serial, when one loads.
        /// </summary>
        public MVVM.T12.MT12ChannelConfiguration ChannelConfiguration { get; set; } = new MVVM.T12.MT12ChannelConfiguration();

        /// <summary>
        /// The instrument's setup and gain, as set up in the constructor.
        /// </summary>
        public Configuration.PresetInstrumentBase Preset { get; private set; }

        /// <summary>
        /// Sends a request (e.g. "rrl?") and returns the reply; null when none came. caller names
        /// the lock holder.
        /// </summary>
        public string ReadParameter(string code, string caller = null)
        {
            // The same caller name goes to both Lock and Unlock, and the finally block releases
            // the lock even when WriteAndRead throws.
            Comm.Lock(caller ?? nameof(ReadParameter));
            try
            {
                // The ReturnNullString handling option makes a failed exchange come back as null,
                // which WriteParameter treats as failure.
                return Comm.WriteAndRead(code, ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, global::DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            }
            finally
            {
                Comm.Unlock(caller ?? nameof(ReadParameter));
            }
        }

        /// <summary>
        /// Sends a setting (e.g. "rrl=60.0"); false when no reply came or the instrument answered
        /// with an error.
        /// </summary>
        public bool WriteParameter(string command, string caller = null)
        {
            // Passes its own method name as lock holder when the caller gives none, so lock
            // ownership shows WriteParameter rather than ReadParameter.
            string reply = ReadParameter(command, caller ?? nameof(WriteParameter));
            // Matches case-insensitively anywhere in the reply: "ERROR 12" or "Syntax error" both
            // give false, and an empty reply counts as success.
            return reply != null && !reply.ToLower().Contains("error");
        }

        /// <summary>
        /// Stores the preset as XML, by default in the preset folder of this instrument and serial.
        /// </summary>
        public bool SavePreset(Configuration.PresetInstrumentBase preset, string filePath = "")
        {
            // Default path example: serial 1234 under communication key K gives
            // settings/Presets/K/Preset_1234.xml below the application directory.
            if (string.IsNullOrEmpty(filePath))
            {
                filePath = System.IO.Path.Combine(global::DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory, "settings", "Presets", ConcreteComm.Communication.Key.ToString(), "Preset_" + ConcreteComm.Serial + ".xml");
            }
            // Creates every missing folder on the path; an existing folder is left as it is.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
            global::DRASATIX.WPF.Tools.File.FileSerializerBase.SerializeObject(preset, filePath);
            // Reports only that a file exists at the path after serialization, not what it
            // contains.
            return System.IO.File.Exists(filePath);
        }

        /// <summary>
        /// Public field backing selectedChannel; writing the field directly skips the change
        /// notification.
        /// </summary>
        public MVVM.T12.ChannelX _selectedChannel = null;

        /// <summary>
        /// The notification name is the exact property name, so bindings to it must use this
        /// casing.
        /// </summary>
        public MVVM.T12.ChannelX selectedChannel
        {
            get
            {
                return this._selectedChannel;
            }
            set
            {
                this._selectedChannel = value;
                this.RaisePropertyChanged("selectedChannel");
            }
        }

        /// <summary>
        /// Backing field exposed like _selectedChannel; only the property setter raises a
        /// notification.
        /// </summary>
        public MVVM.T12.ChannelX _selectedChannelChamberPressure = null;
        public MVVM.T12.ChannelX selectedChannelChamberPressure
        {
            get
            {
                return this._selectedChannelChamberPressure;
            }
            set
            {
                this._selectedChannelChamberPressure = value;
                this.RaisePropertyChanged("selectedChannelChamberPressure");
            }
        }

        /// <summary>
        /// Defaults to the standard atmosphere of 101325 Pa; used as the starting value of the
        /// chamber pressure channel and, in WithFixPressure mode, written every cycle.
        /// </summary>
        private double _fixChamberPressureValueInPa = 101.325e3;
        public double FixChamberPressureValueInPa {

            get { return this._fixChamberPressureValueInPa; }
            set 
            {
                // A change takes effect at the next DoPostAdditionalWork; the channel value is not
                // updated here.
                this._fixChamberPressureValueInPa = value;
                this.RaisePropertyChanged("FixChamberPressureValueInPa");
            }
        }



        #region ChannelsForDisplay
        /// <summary>
        /// Holds the first twelve of the sixteen channel objects; UpdateDescriptions indexes it by
        /// channel number minus one.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<MVVM.T12.T12Channel> _channelsForDisplay = new System.Collections.ObjectModel.ObservableCollection<MVVM.T12.T12Channel>();
        public System.Collections.ObjectModel.ObservableCollection<MVVM.T12.T12Channel> ChannelsForDisplay
        {
            get
            {
                return _channelsForDisplay;
            }

            set
            {
                // Replacing the collection raises a notification so bound views switch to the new
                // instance.
                _channelsForDisplay = value;
                this.RaisePropertyChanged("ChannelsForDisplay");
            }
        }

        /// <summary>
        /// Sixteen slots indexed by channel number minus one; all are created in Initialize, and
        /// DoPreAdditionalWork uses the first twelve.
        /// </summary>
        private readonly MVVM.T12.T12Channel[] _allChannels = new MVVM.T12.T12Channel[16];
        #endregion

        /// <summary>
        /// An empty or null key means no reference, so both arguments are normalised to null first;
        /// with no reference set, a call with some instrument and "" returns false.
        /// </summary>
        public bool IsModifiedDewpointReference(MBasicInstrumentData source, string sourceKey)
        {
            if (string.IsNullOrEmpty(sourceKey))
            {
                source = null;
                sourceKey = null;
            }
            // Compares the instrument by reference and the key by string value; either differing
            // reports a modification.
            return DewPointReferenceInstrument != source || DewPointReference != sourceKey;
        }

        public MBasicInstrumentData GetDewpointReference()
        {
            return DewPointReferenceInstrument;
        }

        /// <summary>
        /// Acts only in RH mode; in any other mode the call is silently ignored and the previous
        /// reference stays.
        /// </summary>
        public void SetDewpointReference(MBasicInstrumentData source, string sourceKey)
        {
            if (_mode == MVVM.T12.T12Mode.RHMeasurement)
            {
                if (DewPointReferenceInstrument != null)
                {
                    // Detaches the handler from the old instrument before replacing it, so no old
                    // source keeps pushing values and the handler is never attached twice.
                    DewPointReferenceInstrument.NewValues -= DewPointReferenceInstrument_NewValues;
                }
                DewPointReferenceInstrument = source;
                DewPointReference = sourceKey;

                // When the source is this reader's own Data, no handler is attached;
                // DoPostAdditionalWork still copies the value each cycle.
                if (Data != source)
                {
                    if (DewPointReferenceInstrument != null)
                    {
                        DewPointReferenceInstrument.NewValues += DewPointReferenceInstrument_NewValues;
                    }
                }
            }
        }

        /// <summary>
        /// Same null normalisation as IsModifiedDewpointReference, applied to the chamber pressure
        /// reference.
        /// </summary>
        public bool IsModifiedChamberPressureReference(MBasicInstrumentData source, string sourceKey)
        {
            if (string.IsNullOrEmpty(sourceKey))
            {
                source = null;
                sourceKey = null;
            }
            return ChamberPressureReferenceInstrument != source || ChamberPressureReference != sourceKey;
        }


        public MBasicInstrumentData GetChamberPressureReference()
        {
            return ChamberPressureReferenceInstrument;
        }

        /// <summary>
        /// Mirrors SetDewpointReference: only in RH mode, old handler removed first, no handler
        /// when the source is this reader's own Data.
        /// </summary>
        public void SetChamberPressureReference(MBasicInstrumentData source, string sourceKey)
        {
            if (_mode == MVVM.T12.T12Mode.RHMeasurement)
            {
                if (ChamberPressureReferenceInstrument != null)
                {
                    ChamberPressureReferenceInstrument.NewValues -= ChamberPressureReferenceInstrument_NewValues;
                }
                ChamberPressureReferenceInstrument = source;
                ChamberPressureReference = sourceKey;

                if (Data != source)
                {
                    if (ChamberPressureReferenceInstrument != null)
                    {
                        ChamberPressureReferenceInstrument.NewValues += ChamberPressureReferenceInstrument_NewValues;
                    }
                }
            }
        }

        /// <summary>
        /// Key of the value read from DewPointReferenceInstrument; set only together with the
        /// instrument.
        /// </summary>
        public string DewPointReference { get; private set; }

        public string ChamberPressureReference { get; private set; }

        /// <summary>
        /// Created in Initialize; the reference resistor reads write their results into it, so it
        /// must exist before them.
        /// </summary>
        public MVVM.T12.T12settings T12SettingsObj { get; set; }



        /// <summary>
        /// Adds channels for RH mode and clears the history; every creation is guarded by an
        /// existence check, so repeated calls do not add duplicates.
        /// </summary>
        public void AddKeys()
        {


            string tempPartKey = "Temperature";
            string rhPartKey = "RH";

            // Iterates a copy because the loop adds to _data.Channels, and enumerating a
            // collection while adding to it throws.
            MBasicInstrumentChannel[] shadowCopy = _data.Channels.ToArray();
            foreach (MBasicInstrumentChannel channel in shadowCopy)
            {
                string key = channel.Key;
                // Each channel whose key contains "Temperature" gets an RH sibling; for example
                // "Temperature CH 3" yields "RH CH 3".
                if (_mode == MVVM.T12.T12Mode.RHMeasurement && key.ToString().Contains(tempPartKey))
                {
                    string rhKey = key.ToString().Replace(tempPartKey, rhPartKey);
                    MBasicInstrumentChannel MBasicInstrumentChannel = _data.Channels.FirstOrDefault(
                        c => c.Key == rhKey);

                    //Neuen Kanal erstellen
                    if (MBasicInstrumentChannel == null)
                    {
                        // The new channel is dimensionless in percent with factor 1, and its owner
                        // is then copied from the temperature channel it derives from.
                        MBasicInstrumentChannel = new MBasicInstrumentChannel(
                            key: rhKey,
                            owner: new OwnerInfo(this),
                            code: "",
                            category: Physics.CategoryE.Dimensionless,
                            unitMachine: Physics.UnitE.DimensionlessInPercent,
                            unitUser: Physics.UnitE.DimensionlessInPercent,
                            factor: 1,
                            channelType: MBasicInstrumentChannel.TypeE.MeasuredValue);
                        MBasicInstrumentChannel.Owner = channel.Owner;
                        MBasicInstrumentChannel.Description = channel.Description.Replace(tempPartKey, rhPartKey);
                        _data.Channels.Add(MBasicInstrumentChannel);

                        // The RH value is calculated from the data, using the temperature
                        // channel's key as its input.
                        MVVM.T12.MT12CalculatedRHValue calculatedRHValue = new MVVM.T12.MT12CalculatedRHValue(rhKey, _data, key.ToString());
                        _data.AddCalculatedValue(calculatedRHValue);
                    }
                }
            }

            if (_mode == MVVM.T12.T12Mode.RHMeasurement)
            {
                //DewPointReferenceToken
                Physics.UnitE unitSI;
                Physics.CategoryE category;

                // Reference channels are found by substring match, so any existing key containing
                // the reference name counts and prevents creation.
                instruments.InstrumentT12Key key = instruments.InstrumentT12Key.dewpointreference;
                MBasicInstrumentChannel referenceChannel = _data.Channels.FirstOrDefault(
                    c => c.Key.Contains(key.ToString()));
                if (referenceChannel == null)
                {
                    category = Physics.CategoryE.Temperature;
                    unitSI = Physics.UnitE.TemperatureInCelsius;
                    referenceChannel = new MBasicInstrumentChannel(
                        key: key.ToString(),
                        owner: new OwnerInfo(this),
                        code: "",
                        category: category,
                        unitMachine: unitSI,
                        unitUser: unitSI,
                        factor: 1,
                        channelType: MBasicInstrumentChannel.TypeE.MeasuredValue);
                    _data.Channels.Add(referenceChannel);
                    // Starts at -273.15 °C until a reference instrument supplies a value.
                    _data.SetValueInUnitSI(key.ToString(),-273.15);
                }

                key = instruments.InstrumentT12Key.chamberpressurereference;
                referenceChannel = _data.Channels.FirstOrDefault(
                    c => c.Key.Contains(key.ToString()));
                if (referenceChannel == null)
                {
                    unitSI = Physics.UnitE.PressureInPascal;
                    category = Physics.CategoryE.Pressure;
                    referenceChannel = new MBasicInstrumentChannel(
                        key: key.ToString(),
                        owner: new OwnerInfo(this),
                        code: "",
                        category: category,
                        unitMachine: unitSI,
                        unitUser: unitSI,
                        factor: 1,
                        channelType: MBasicInstrumentChannel.TypeE.MeasuredValue);
                    _data.Channels.Add(referenceChannel);
                    // Starts at the fixed chamber pressure, by default 101325 Pa.
                    _data.SetValueInUnitSI(key.ToString(), FixChamberPressureValueInPa);
                }
            }
            // Runs in every mode, after any channel additions, and the view model is told so it
            // can drop its history display.
            _data.History.Clear();
            DV.HistoryCleared();
        }
        public void CheckKeys()
        {
        }
        #endregion
        #region constructor+destructor
        /// <summary>
        /// Callers get null unless construction ends in Ready; a state still Undefined after
        /// construction is promoted to Ready first.
        /// </summary>
        public static MMBWT12mk2Reader CreateObject(
            DataView.ConcreteCommunication iosp,
            MBasicInstrumentData data,
            bool debugMode
        )
        {
            MMBWT12mk2Reader reader = new MMBWT12mk2Reader(iosp, data, debugMode);

            if (reader.State == StateE.Undefined)
                reader.State = StateE.Ready;

            // Any other state, such as InvalidRemoveReader from the base constructor, discards the
            // reader.
            if (reader.State != StateE.Ready)
                return null;

            return reader;
        }
        private MMBWT12mk2Reader(
            DataView.ConcreteCommunication iosp,
            MBasicInstrumentData data,
            bool debugMode
        ) 
            : base(iosp, data, debugMode)
        {
            // Stops right after the base constructor when it marked the reader for removal;
            // Preset, SmartDevices and views stay unset, and CreateObject then returns null.
            if (State == StateE.InvalidRemoveReader)
                return;
            #region Initialize
            // Channel access starts at the standard level.
            this.AccessLevel = MBasicInstrumentChannel.AccessLevelE.Standard;

            this.Preset = new Configuration.PresetInstrumentT12x(Configuration.PresetInstrumentT12x.ModelE.T12mk2);
            DV.UseTranslationForChannels.Content = false;

            //bypass method in DoPreAdditionalWork
            _skipReadingValuesByBasicInstrumentReader = true;


            // Creates entries 1 to 12 before any read cycle, so DoPreAdditionalWork and
            // UpdateDescriptions can index every channel without a missing-key error.
            for (int i = 0; i < 12; i++)
                SmartDevices[i + 1] = new SmartDeviceInfo();

            #region Fixed ValuesToRead


            // Must run before AddViews, since the view and menu are built from the settings,
            // channels and view model that Initialize creates.
            Initialize();
            #endregion
            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
            #endregion
        }

        private void AddViews()
        {
            // The menu tree's item actions come back through PostActionHandler.
            UC = new MVVM.Basic.InstrumentView(this);
            UC.AddContent(
                MVVM.Basic.InstrumentView.ContentSection.Section3,
                new MVVM.Basic.AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }
        private void Initialize()
        {
            ObservableCollection<MVVM.T12.T12Probe> probes = new ObservableCollection<MVVM.T12.T12Probe>();


            // Resistor values 60 and 140 are defaults that stand until the instrument reads
            // succeed; LastCalibration is the current date in year-month-day form.
            T12SettingsObj = new MVVM.T12.T12settings
            {
                SerialNumber = ConcreteComm.Serial,
                RefOhmsLo = 60,
                RefOhmsHi = 140,
                LastCalibration = DateTime.Now.ToString("yyyy-MM-dd"),
                ColorMinTemp = 0,
                ColorMaxTemp = 50,
            };

            // Each read writes into T12SettingsObj, so this order after its creation is required;
            // a failed read leaves the default and shows an error dialog.
            ReadReferenceResistor(ReferenceResistorE.ReferenceResistorLow);
            ReadReferenceResistor(ReferenceResistorE.ReferenceResistorHigh);


            // Labels are zero-based while ChannelNo is one-based: i = 0 gives "CH 00:", ChannelNo
            // 1, 100 Ω; i = 11 gives "CH 11:", ChannelNo 12, 111.55 Ω.
            for (int i = 0; i < _allChannels.Length; i++)
            {
                MVVM.T12.T12Channel channel = new MVVM.T12.T12Channel()
                {
                    Label = string.Format("CH {0:D2}:", i),
                    ChannelNo = i + 1,
                    Ohms = 100 + i * 1.05,
                };
                _allChannels[i] = channel;

                // Only slots 0 to 11 are shown; slots 12 to 15 exist but are not displayed.
                if (i < 12)
                    _channelsForDisplay.Add(channel);
            }



            probes = MVVM._Lib.StaticHelper.LoadT12Probes();
            MVVM.T12.MT12ChannelConfiguration readChannelConfig = MVVM._Lib.StaticHelper.LoadT12ChannelConfiguration(
                ConcreteComm.Serial);
            // A null result means no saved configuration for this serial, and the default
            // configuration and empty probe slots remain.
            if (readChannelConfig != null)
            {
                ChannelConfiguration = readChannelConfig;

                for (int i = 0; i < _allChannels.Length; i++)
                {
                    // ProbeNames is read for all sixteen slots, so a saved configuration must
                    // carry at least sixteen entries.
                    string probeName = readChannelConfig.ProbeNames[i];
                    if (probeName != "")
                    {
                        foreach (MVVM.T12.T12Probe probe in probes)
                        {
                            // A probe matches when its label, a space and its GUID equal the
                            // stored name; if several match, the last one in the list wins.
                            if (probe.Label + " " + probe.GUID == probeName)
                            {
                                this._allChannels[i].Probe = probe;
                            }

                        }
                    }
                }
            }

            T12SettingsObj.SerialNumber = ConcreteComm.Serial;

            // The view model and view are created last because they are built from this reader
            // after settings and channels are in place (the view in AddViews).
            DV = new MVVM.T12.VMT12Instrument(this);

        }

        /// <summary>
        /// Given to the probe configuration window as its save callback, so its position and size
        /// persist in user settings across sessions.
        /// </summary>
        private void SaveConfigWindowPosition(System.Drawing.Point location, System.Drawing.Size size)
        {
            Properties.Settings.Default.T12_ChannelConfigView_Location = location;
            Properties.Settings.Default.T12_ChannelConfigView_Size = size;
            Properties.Settings.Default.Save();
        }

        private enum ReferenceResistorE
        {
            ReferenceResistorLow = 0,
            ReferenceResistorHigh = 1,
        }

        private void ReadReferenceResistor(
            MMBWT12mk2Reader.ReferenceResistorE referenceResistor)
        {
            try
            {
                // The query is "rrl?" or "rrh?", and the same prefix is used in the warning text
                // for the set command.
                string telegram = (referenceResistor == ReferenceResistorE.ReferenceResistorHigh) ? "rrh" : "rrl";
                string ret = Comm.WriteAndRead(
                              telegram + "?",
                              ConcreteComm.Communication.TerminatorSend,
                              ConcreteComm.Communication.TerminatorReceive,
                              3
                            );
                // A decimal comma, for example "60,05", triggers a warning, then becomes "60.05"
                // and parses as 60.05 under en-US rules.
                if (ret.Contains(","))
                {
                    ShowReferenceResistorWarning(ret, telegram);
                    ret = ret.Replace(",", ".");
                }
                if (referenceResistor == ReferenceResistorE.ReferenceResistorLow)
                    T12SettingsObj.RefOhmsLo = Convert.ToDouble(ret, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                else
                    T12SettingsObj.RefOhmsHi = Convert.ToDouble(ret, System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
            }

            catch (Exception)
            {
                ShowReferenceResistorError();
            }
        }

        /// <summary>
        /// The dialogs are shown by methods of their own, so the reader also runs where WPF is
        /// absent.
        /// </summary>
        private static void ShowReferenceResistorWarning(string ret, string telegram)
        {
            // The text names the set command "rrl=[x.x]" or "rrh=[x.x]" and the matching query,
            // built from the telegram prefix.
            MessageBox.Show("Incorrect reference resistor value detected: " + ret + System.Environment.NewLine + System.Environment.NewLine +
                "Please use point for decimal values instead of comma." + System.Environment.NewLine +
                "Use MiniTerm to correct the value" + System.Environment.NewLine + "- Set value command: \"" + telegram + "=[x.x]\"" + Environment.NewLine +
                "- Check value command\"" + telegram + "?\"", "Reference resistor warning");
        }

        private static void ShowReferenceResistorError()
        {
            MessageBox.Show("Could not read reference resistor from T12" + Environment.NewLine + "Please reconnect the T12.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        /// <summary>
        /// Called on the reference instrument's NewValues: copies its value under DewPointReference
        /// into this reader's channel, if that channel exists.
        /// </summary>
        private void DewPointReferenceInstrument_NewValues(object sender, EventArgs args)
        {
            if (_data.Channels.FirstOrDefault(
                c => c.Key.Contains(instruments.InstrumentT12Key.dewpointreference.ToString())) != null)
            {
                _data.SetValueInUnitSI(
                    instruments.InstrumentT12Key.dewpointreference.ToString(),
                    DewPointReferenceInstrument.GetValueInUnitSI(DewPointReference));
            }
            // Marks this reader's data set complete even when no reference channel exists.
            Data.DataSetComplete();
        }

        /// <summary>
        /// Same as the dew-point handler, for the chamber pressure reference key.
        /// </summary>
        private void ChamberPressureReferenceInstrument_NewValues(object sender, EventArgs args)
        {
            if (_data.Channels.FirstOrDefault(
                c => c.Key.Contains(instruments.InstrumentT12Key.chamberpressurereference.ToString())) != null)
            {
                _data.SetValueInUnitSI(
                    instruments.InstrumentT12Key.chamberpressurereference.ToString(),
                    ChamberPressureReferenceInstrument.GetValueInUnitSI(ChamberPressureReference));
            }
            Data.DataSetComplete();
        }


        #endregion
        #region extended DoWork

        /// <summary>
        /// Polls seven parameters for each of channels 1 to 12, updates SmartDevices, handles
        /// legacy probes and refreshes descriptions when they change.
        /// </summary>
        protected override void DoPreAdditionalWork()
        {
            // channelx.isenabled
            // channelx.issmart
            // channelx.allowlegacy
            // channelx.isconnected
            // channelx.sd.hwregistrationnumber
            // channelx.sd.serialnumber
            // channelx.sd.customfield1
            List<string> parameters = new List<string>();
            // Builds 84 ids in a fixed order of seven per channel; the reading loop below takes
            // the results by position, so both orders must stay identical.
            for (int c = 1; c <= 12; c++)
            {
                parameters.Add($"ch{c}.isenabled");
                parameters.Add($"ch{c}.issmart");
                parameters.Add($"ch{c}.allowlegacy");
                parameters.Add($"ch{c}.isconnected");
                parameters.Add($"ch{c}.sd.hwregistrationnumber");
                parameters.Add($"ch{c}.sd.serialnumber");
                parameters.Add($"ch{c}.sd.customfield1");
            }

            TelegramLib.TelegramCommunication.ProgressMessages progressMessages=new TelegramLib.TelegramCommunication.ProgressMessages();
            List<TelegramLib.TelegramCommunication.Parameter> prs = TelegramLib.TelegramCommunication.GetParameters(
                source: "",
                destination: "",
                boardLabel: "",
                paramIds: parameters,
                communication: Comm,
                messages: progressMessages);
            int prIJ = 0;
            bool enabled;
            bool smart;
            bool allowL;
            bool connected;
            string hwRegNr;
            string sn;
            string lab;
            // When prs is null, every channel gets disabled, not smart, legacy allowed, not
            // connected and "N/A" texts.
            for (int c = 1; c <= 12; c++)
            {
                enabled = false;
                smart = false;
                allowL = true;
                connected = false;
                hwRegNr = "N/A";
                sn = "N/A"; 
                lab = "N/A"; 
                if (prs != null)
                {
                    // Only the exact string "1" reads as true; prIJ advances seven per channel, so
                    // channel c uses entries 7(c-1) to 7(c-1)+6.
                    enabled = prs[prIJ++].Value == "1";
                    smart = prs[prIJ++].Value == "1";
                    allowL = prs[prIJ++].Value == "1";
                    connected = prs[prIJ++].Value == "1";
                    hwRegNr = prs[prIJ++].Value;
                    sn = prs[prIJ++].Value;
                    lab = prs[prIJ++].Value;
                }
                SmartDevices[c].Update(
                    channel: c,
                    isEnabled: enabled,
                    isSmart: smart,
                    allowLegacy: allowL,
                    isConnected: connected,
                    hwRegNumber: hwRegNr,
                    serialNumber: sn,
                    laborNumber: lab);

                // Legacy path: an enabled, non-smart channel that allows legacy probes gets its
                // probe data sent each cycle.
                if (enabled && !smart && allowL)
                {
                    // CustomerData is built once from the channel's probe and its hash;
                    // UpdateDescriptions clears it when the probe's hash no longer matches,
                    // forcing a rebuild.
                    if (SmartDevices[c].CustomerData == null)
                    {
                        // SmartDevices keys are one-based and _allChannels is zero-based, hence c
                        // - 1.
                        MVVM.T12.T12Channel ch = _allChannels[c - 1];
                        SmartDevices[c].CustomerData = new SmartDeviceInfo.CustomData(SmartDevices[c])
                        {
                            Data = ch.Probe,
                            HashCode = ch.Probe.HashCode,
                        };
                    }
                    
                    SmartDevices[c].CustomerData.Handle(
                        Comm,
                        ConcreteComm.Communication.TerminatorSend,
                        ConcreteComm.Communication.TerminatorReceive);
                }
            }
            // Channel lists, legend and key list are refreshed only when UpdateDescriptions
            // reports that at least one description changed, which keeps UI updates out of every
            // read cycle; the chart and key list exist only where the main window is.
            if (UpdateDescriptions() && Core.Controller.Instance.HasMainWindow)
            {
                EldeTra.Core.Controller.Instance.Sgm.UpdateChannels();
                EldeTra.Core.Controller.Instance.Ucvm.UpdateLegend();
                UpdateKeyList();
            }
            return;
        }


        /// <summary>
        /// Writes the reference channels after each read; each block swallows its own exceptions so
        /// one failing reference does not stop the other.
        /// </summary>
        protected override void DoPostAdditionalWork()
        {
            //special for T12rh
            try
            {
                if (_data.Channels.FirstOrDefault(
                    c => c.Key.Contains(instruments.InstrumentT12Key.dewpointreference.ToString())) != null)
                {
                    // The dew-point value is copied whenever a reference instrument is set,
                    // regardless of EnhancementMode.
                    if (DewPointReferenceInstrument != null)
                    {
                        _data.SetValueInUnitSI(
                            instruments.InstrumentT12Key.dewpointreference.ToString(),
                            DewPointReferenceInstrument.GetValueInUnitSI(DewPointReference));
                    }
                }
            }
            catch
            {
                //may not be available
            }
            try
            {
                if (_data.Channels.FirstOrDefault(
                    c => c.Key.Contains(instruments.InstrumentT12Key.chamberpressurereference.ToString())) != null)
                {
                    // WithReferencePressure uses the reference instrument's value and
                    // WithFixPressure the fixed Pa value; in every other case, including a missing
                    // reference instrument, -999.999 is written.
                    if (_enhancementMode == MVVM.T12.T12EnhancementMode.WithReferencePressure && ChamberPressureReferenceInstrument != null)
                    {
                        _data.SetValueInUnitSI(
                            instruments.InstrumentT12Key.chamberpressurereference.ToString(),
                            ChamberPressureReferenceInstrument.GetValueInUnitSI(ChamberPressureReference));
                    }
                    else if (_enhancementMode == MVVM.T12.T12EnhancementMode.WithFixPressure)
                    {
                        _data.SetValueInUnitSI(
                            instruments.InstrumentT12Key.chamberpressurereference.ToString(),
                            _fixChamberPressureValueInPa);
                    }
                    else
                    {
                        _data.SetValueInUnitSI(
                            instruments.InstrumentT12Key.chamberpressurereference.ToString(),
                            -999.999);
                    }

                }
            }
            catch
            {
                //may not be available
            }
        }
        /// <summary>
        /// Passed as callback to the probe configuration view model; re-sends the existing
        /// CustomerData of that channel, and does nothing for unknown channel numbers or channels
        /// without CustomerData.
        /// </summary>
        private void ProbeConfigChanged(int channelNr, MVVM.T12.T12Probe probe)
        {
            if (SmartDevices.ContainsKey(channelNr) && SmartDevices[channelNr].CustomerData != null)
            {
                SmartDevices[channelNr].CustomerData.Handle(
                    Comm,
                    ConcreteComm.Communication.TerminatorSend,
                    ConcreteComm.Communication.TerminatorReceive);
            }
        }


        public void UpdateKeyList()
        {
            // Without a WPF application object nothing happens, not even the description refresh.
            if (Application.Current != null)
            {
                // BeginInvoke queues the key list update on the UI thread and returns at once, so
                // UpdateDescriptions below may run before it.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        DV.UpdateKeyList();
                    }));
                UpdateDescriptions();
            }

        }

        /// <summary>
        /// Returns true when at least one description changed; DoPreAdditionalWork uses that to
        /// decide whether the chart, legend and key list are refreshed.
        /// </summary>
        public bool UpdateDescriptions()
        {
            bool changed = false;
            try
            {
                foreach (MVVM.T12.T12Channel ch in ChannelsForDisplay)
                {
                    // Uses each displayed channel's one-based number as the SmartDevices key.
                    SmartDeviceInfo di = SmartDevices[ch.ChannelNo];
                    if (di != null && !di.IsSmart)
                    {
                        // A changed probe (different hash) drops the cached CustomerData, so the
                        // next block rebuilds it from the current probe.
                        if (di.CustomerData != null && di.CustomerData != null && !ch.Probe.IsHashCodeIdentical(di.CustomerData.HashCode))
                        {
                            di.CustomerData = null;
                        }
                        if (di.CustomerData == null)
                        {
                            // For non-smart channels, HwRegNumber is overwritten with the channel
                            // label.
                            di.HwRegNumber = ch.Label;// e.g. 'CH 00:'
                            di.CustomerData = new SmartDeviceInfo.CustomData(di)
                            {
                                Data = ch.Probe,
                                HashCode = ch.Probe.HashCode,
                            };
                        }

                        di.CustomerData.Handle(
                            Comm,
                            ConcreteComm.Communication.TerminatorSend,
                            ConcreteComm.Communication.TerminatorReceive);
                    }
                }

                foreach (MVVM.Instruments.Basic.ReadValuesSingleLine rv in DV.AllValues)
                {
                    if (rv != null)
                    {
                        // Splits a value key into name and number: "Temperature CH 3" gives key
                        // "Temperature" and chNr 3.
                        Regex regexObj = new Regex(@"(?<key>.*)\s*CH\s*(?<chnr>\d*)");
                        Match matchResults = regexObj.Match(rv.Key);
                        if (matchResults.Success)
                        {
                            string key = matchResults.Groups["key"].Value.Trim();
                            // A key with "CH" but no digits leaves chnr empty; int.Parse then
                            // throws and the catch ends the pass.
                            int chNr = int.Parse(matchResults.Groups["chnr"].Value);

                            string dis = "";
                            string description = "";
                            SmartDeviceInfo di = SmartDevices[chNr];
                            if (di != null)
                            {
                                // Smart probes show the serial as "S:" or, failing that, the
                                // hardware number as "H:", plus "L:" with the custom field; every
                                // "N/A" or empty part is left out.
                                if (di.IsSmart)
                                {
                                    string sn = di.SerialNumber;
                                    if (!string.IsNullOrEmpty(sn) && sn != "N/A")
                                    {
                                        dis = "S:" + sn;
                                    }
                                    else
                                    {
                                        string hwReg = di.HwRegNumber;
                                        if (!string.IsNullOrEmpty(hwReg) && hwReg != "N/A")
                                        {
                                            dis = "H:" + di.HwRegNumber;
                                        }
                                    }

                                        string lab = di.CustomField1LabNr;
                                    if (!string.IsNullOrEmpty(lab) && lab != "N/A")
                                    {
                                        if (dis.Length > 0)
                                            dis += " ";
                                        dis += "L:" + lab;
                                    }
                                    // For example, serial 5521 with lab value 7 on channel 3 gives
                                    // "CH03: S:5521 L:7 Temperature"; with no parts it is "CH03:
                                    // Temperature".
                                    description = "CH" + $"{chNr:D2}" + ": " + (string.IsNullOrEmpty(dis) ? key : dis + " " + key);
                                }
                                else
                                {
                                    // Legacy probes use the display label; chNr 3 picks "CH 02:"
                                    // and gives "CH 02: Temperature".
                                    description = this.ChannelsForDisplay[chNr - 1].Label + " " + key;
                                }
                                // Only a differing text is written, so repeated passes with the
                                // same state report no change.
                                if (rv.Channel.CustomDescription != description)
                                {
                                    rv.Channel.CustomDescription = description;
                                    // Mirrors the text into the data channel with the same key, so
                                    // data-side views show the same description.
                                    this.Data.Channels.FirstOrDefault(
                                        c => c.Key == rv.Key).Description = rv.Channel.CustomDescription;
                                    changed = true;
                                }
                            }
                        }
                    }
                }
                return changed;
            }
            catch (Exception)
            {
            }
            return changed;
        }


        #endregion
        #region menu support
        /// <summary>
        /// Builds the menu; items carrying a ReasonE are dispatched to PostActionHandler, while
        /// plain items only group children.
        /// </summary>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            PCLTools.Navigation.NaviItemBase.ActivationE enabled = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE onlyText = PCLTools.Navigation.NaviItemBase.ActivationE.Disabled;
            PCLTools.Navigation.NaviItemBase.ActivationE invisible = PCLTools.Navigation.NaviItemBase.ActivationE.Hidden;
            // With the full-tree beta flag, items that would be hidden show as disabled text;
            // otherwise they stay hidden.
            PCLTools.Navigation.NaviItemBase.ActivationE menuSubLevelAccess = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? onlyText : invisible;

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> root = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root", enabled));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> session = root.AddChild(
                                            new NaviItem("Session", enabled)
                                            );
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled, null));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled, null));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled, null));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> data = root.AddChild(
                                           new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : menuSubLevelAccess)
                                           );

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> stat = data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : menuSubLevelAccess));
            stat.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled, null));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> addChannels = data.AddChild(new NaviItem("Additional channels", enabled));
            addChannels.AddChild(new NaviItem("Standard", NaviItem.ReasonE.OnEnableStandardChannels, enabled, null));
            addChannels.AddChild(new NaviItem("Advanced", NaviItem.ReasonE.OnEnableAdvancedChannels, enabled, null));
            addChannels.AddChild(new NaviItem("Debug", NaviItem.ReasonE.OnEnableDebugChannels, enabled, null));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> basic = root.AddChild(
                                           new NaviItem("Settings", enabled)
                                           );
            // Kept in _userLevel so the item can be reached again after the tree is built.
            _userLevel = new NaviItem("Userlevel 'Normal'", NaviItem.ReasonE.OnSettingsUserLevel, enabled, null);
            basic.AddChild(_userLevel);
            basic.AddChild(new NaviItem("Options", NaviItem.ReasonE.OnSettingsT12Options, enabled, null));

            // The whole Units branch is hidden, so its unit items are not shown even though each
            // one is enabled.
            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> units = basic.AddChild(new NaviItem("Units", invisible));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> temperature = units.AddChild(new NaviItem("Temperature", enabled));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", enabled));
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> flow = units.AddChild(new NaviItem("Flow", enabled));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> humidity = units.AddChild(new NaviItem("Absolute humidity", enabled));
            humidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            humidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            humidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> current = units.AddChild(new NaviItem("Current", enabled));
            current.AddChild(new NaviItem("uA", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInMicroAmperes));
            current.AddChild(new NaviItem("mA", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInMilliAmperes));
            current.AddChild(new NaviItem("A", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInAmperes));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> voltage = units.AddChild(new NaviItem("Voltage", enabled));
            voltage.AddChild(new NaviItem("mV", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.VoltageInMilliVolts));
            voltage.AddChild(new NaviItem("V", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.VoltageInVolts));

            // The Language branch is hidden in the same way.
            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> language = basic.AddChild(new NaviItem("Language", invisible));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            basic.AddChild(new NaviItem("Save config", NaviItem.ReasonE.OnSaveConfig, enabled, null));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> probes = root.AddChild(new NaviItem("Probes", enabled));
            probes.AddChild(new NaviItem("Smart", NaviItem.ReasonE.OnOpenSmartDeviceDialog, enabled, null));
            probes.AddChild(new NaviItem("Legacy", NaviItem.ReasonE.OnSettingsT12Probes, enabled, null));

            // Adds a Tools node with the terminal entry through the NaviItem helper.
            NaviItem.AddChildren(root, new NaviItem("Tools", enabled),
                                                       new List<PCLTools.Navigation.NaviItemBase>
                                                       {
                                                           new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled, null)
                                                       }, true);

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> help = root.AddChild(new NaviItem("About", invisible));
            help.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled, null));

            return root;
        }
        /// <summary>
        /// Handles only the reasons listed below; any other reason falls through without action.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {

            if (reason == NaviItem.ReasonE.OnSettingsUserLevel)
            {
                // Opens a modal login window that checks input with IsUserValid and hides the user
                // name field.
                global::DRASATIX.WPF.Tools.Controls.UcWrapper.WndUcWrapper w = new global::DRASATIX.WPF.Tools.Controls.UcWrapper.WndUcWrapper(
                             new global::DRASATIX.WPF.Tools.Controls.Login.UcLogin(
                             new global::DRASATIX.WPF.Tools.Controls.Login.VmLogin(
                                 "User level",
                                 IsUserValid,
                                 global::DRASATIX.WPF.Tools.Controls.Login.VmLogin.LanguageE.English_en)
                             { ShowUserName = false }),
                         "T12mk2 login",
                         SizeToContent.WidthAndHeight,
                         WindowStartupLocation.CenterOwner);
                w.ShowDialog();
            }
            else if (reason == NaviItem.ReasonE.OnSettingsT12Options)
            {
                MVVM.T12.InstrumentOptionsView iov = new MVVM.T12.InstrumentOptionsView();
                // The options view gets this reader's view model (null if DV is another type) and
                // the reader itself.
                iov.Initialize(this.DV as MVVM.T12.VMT12Instrument, this);
                global::DRASATIX.WPF.Tools.Controls.UcWrapper.WndUcWrapper w = new global::DRASATIX.WPF.Tools.Controls.UcWrapper.WndUcWrapper(
                         iov,
                         "T12mk2 options",
                         SizeToContent.WidthAndHeight,
                         WindowStartupLocation.CenterOwner);
                w.ShowDialog();

            }
            else if (reason == NaviItem.ReasonE.OnSettingsT12Probes)
            {

                MVVM.T12.InstrumentChannelConfigurationView probeProperties = new MVVM.T12.InstrumentChannelConfigurationView();
                // ProbeConfigChanged is handed to the view model, so probe edits made in the
                // dialog re-send probe data to the instrument.
                probeProperties.Initialize(new MVVM.T12.VMT12ChannelConfiguration(this, this, ProbeConfigChanged));

                global::DRASATIX.WPF.Tools.Controls.UcWrapper.WndUcWrapper probeConfigWnd = new global::DRASATIX.WPF.Tools.Controls.UcWrapper.WndUcWrapper(probeProperties, "T12 probe configuration", SizeToContent.WidthAndHeight, WindowStartupLocation.CenterOwner)
                {
                    CallbackSave = SaveConfigWindowPosition,
                    Width = 1001,
                    ShowInTaskbar = false,
                    WindowStyle = WindowStyle.ToolWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.Manual,
                    Height = 574
                };
                try
                {
                    // Restores the saved position and size before showing; CallbackSave stores
                    // them again when the window saves.
                    probeConfigWnd.SetWindowPosition(Properties.Settings.Default.T12_ChannelConfigView_Location, Properties.Settings.Default.T12_ChannelConfigView_Size);
                    probeConfigWnd.ShowDialog();
                }
                catch (Exception)
                {
                    //this event-invokation cannot be associated to the main window with application
                    //ShowDialog fails
                }
                // Refreshes the chart channels after the dialog closes, even when showing it
                // threw.
                EldeTra.Core.Controller.Instance.Sgm.UpdateChannels();

            }
            else if (reason == NaviItem.ReasonE.OnOpenSmartDeviceDialog)
            {
                // The smart device window opens modeless, titled with the instrument identity and
                // serial.
                MVVM.Instruments._Shared.SmartDevice.VSmartDevices vm = new MVVM.Instruments._Shared.SmartDevice.VSmartDevices
                {
                    Model =
                        {
                            Title = this.ConcreteComm.Communication.IdnConfirm + "_" + this.ConcreteComm.Serial + ": Smart devices"
                        }
                };
                // Gets this reader's communication, a unique source name, the connected
                // instruments as destinations, a backup folder and this instrument as main device.
                vm.Model.SmartDevices.SetCommunication(this.Comm);
                vm.Model.SmartDevices.SetSource(global::DRASATIX.WPF.Tools.Environment.Helper.GetUniqueGeckoName());
                vm.Model.SmartDevices.SetDestinations(_connectedInstruments);
                vm.Model.SmartDevices.SetExportDir(MVVM.Settings.MGeckoSettings.Instance.CommonInstrumentConfigBackupDirectory);
                vm.Model.SmartDevices.SetMainInstrument(ConcreteComm.Id, ConcreteComm.Serial);
                vm.Show();
            }



            else if (reason == NaviItem.ReasonE.OnSaveConfig)
            {
                // The serial is passed twice, around the instrument id.
                MVVM.Instruments._Shared.ParamAccess.FileStorage.FileStoragePF20 save = new MVVM.Instruments._Shared.ParamAccess.FileStorage.FileStoragePF20(
                                                ConcreteComm.Serial,
                                                ConcreteComm.Id,
                                                ConcreteComm.Serial);
                // Opens the settings storage view over this connection with the common instrument
                // configuration backup folder.
                save.ShowSettings(
                    null,
                    this.Comm,
                    this.ConcreteComm.Communication.TerminatorSend,
                    this.ConcreteComm.Communication.TerminatorReceive,
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory,
                    false,
                    false,
                    50);
            }
            else if (reason == NaviItem.ReasonE.OnHelp)
            {
                MessageBox.Show(
                    "(in work...)",
                    "BasicInstrument help",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                    );
            }
        }
        #endregion
    }
}
