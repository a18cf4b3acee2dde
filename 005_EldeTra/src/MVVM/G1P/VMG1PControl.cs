/*
 * Shows and drives the setpoints and run state of a humidity generator whose data arrives through
 * an MG1PReader. The constructor builds one SetPoint per control variable, plus the list of
 * selectable control modes. It then subscribes to the reader's NewValues event. Each data update
 * runs Sync, which loads values the UI does not yet hold, and then marks each setpoint's status
 * against the device readings. User edits go to the device at once through SendSetPt, either from
 * a setpoint's change event or from the value-setter dialog. Start and stop requests stay pending
 * in _initiateAction until a later data update shows the matching RUN state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Gecko.Lib;
using EldeTra.instruments;
using static EldeTra.instruments.InstrumentCommunications;
using EldeTra.lib;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Generator;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.PCL.Tools.Math;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.UserControls.SetPoint;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;

namespace EldeTra.MVVM.G1P
{
	/// <summary>
	/// One instance is bound to one reader for its whole life: every setpoint, mode and event
	/// handler is wired in the constructor and never replaced.
	/// </summary>
	public class VMG1PControl : ObservableClass
	{
		/// <summary>
		/// The reader's DV, passed as the first argument to every SetPoint and ControlSetPoint
		/// created in the constructor.
		/// </summary>
		private VMBasicInstrument baseVM;
        /// <summary>
        /// Cast straight from the RUN data value. A RUN value other than 0, 1 or 3 gives an unnamed
        /// StatusE, and every check here then treats it as not running, because they only compare
        /// with Running.
        /// </summary>
        private StatusE _status;
        /// <summary>
        /// Set to 1 while a start or stop request is pending and to 2 once it is settled or after
        /// Sync loads the mode setpoints; it stays 0 until either happens.
        /// </summary>
        private int _runStatus;

        public MG1PReader G1PReader { get; private set; }

        /// <summary>
        /// Filled once in the constructor, in this order: RH1, then RH2 and RH3 on MBWG2 only, then
        /// DP, FP, SP, mixing ratio and percent volume; GetMode searches it by setpoint key.
        /// </summary>
        public ObservableCollection<ControlSetPoint> Modes { get; set; } = new ObservableCollection<ControlSetPoint>();


        private SetPoint _variableSetPoint;
		private ControlSetPoint _controlMode;


        /// <summary>
        /// Pending run request: ExecutedSetRunStateCommand sets it to Start or Stop, and
        /// Data_NewValues returns it to Idle once RUN matches; Sync also returns it to Idle
        /// whenever it loads the mode setpoints.
        /// </summary>
        private ActionE _initiateAction;

        public enum ActionE { Start, Stop, Idle}
		/// <summary>
		/// The numbers match the RUN value read from device data; 2 has no name here.
		/// </summary>
		public enum StatusE { Stopped = 0, Running = 1, Shutdown = 3}

        public VmSetPoint VmSetPointUse2Pressure { get; set; }
        public VmSetPoint VmSetPointFrostPoint { get; set; }
        public VmSetPoint VmSetPointPreSaturationTemperature { get; set; }
        public VmSetPoint VmSetPointFlowRate { get; set; }
        public VmSetPoint VmSetPointUseFlowCorrection { get; set; }
        public VmSetPoint VmSatPressureSetPoint { get; set; }
        public VmSetPoint VmHB1HeatersSetPoint { get; set; }


        /// <summary>
        /// Order matters: every SetPoint and VariableSetPoint must exist before NewValues is
        /// subscribed, because Data_NewValues and Sync dereference them without null checks.
        /// </summary>
        public VMG1PControl(MG1PReader reader)            
		{
            // The second VmSetPoint argument is true for these five and false for saturation
            // pressure; for the HB1 heaters it is true only when the reader subtype is MBWHB1.
            VmSetPointUse2Pressure = new VmSetPoint(reader.MSetPointUse2Pressure, true);
            VmSetPointFrostPoint = new VmSetPoint(reader.MSetPointFrostPoint, true);
            VmSetPointPreSaturationTemperature = new VmSetPoint(reader.MSetPointPreSaturationTemperature, true);
            VmSetPointFlowRate = new VmSetPoint(reader.MSetPointFlowRate, true);
            VmSetPointUseFlowCorrection = new VmSetPoint(reader.MSetPointUseFlowCorrection, true);
            VmSatPressureSetPoint = new VmSetPoint(reader.MSetPointSatPressureSetPoint, false);
            VmHB1HeatersSetPoint = new VmSetPoint(reader.MSetPointHB1HeatersSetPoint, (reader.SubType == KeyE.MBWHB1));


            PData = reader.PData;
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            SetPtCommand = new RelayCommand<SetPoint>(ExecutedSetPtCommand, CanExecuteSetPtCommand);
            SetRunStateCommand = new RelayCommand(ExecutedSetRunStateCommand, CanExecuteSetRunStateCommand);

            baseVM = reader.DV;
            G1PReader = reader;

            // Each of the eight mode setpoints gets SetPointChangedEvent, so a change made through
            // the setpoint itself is sent to the device immediately; the five auxiliary setpoints
            // created below reach the device here only through SetPtCommand.
            RH3SetPoint = new SetPoint(baseVM, G1PKey.RH3SET, G1PKey.RH3, -999);
			RH3SetPoint.SetPointChangedEvent += SetPointChangedEvent;
			RH2SetPoint = new SetPoint(baseVM, G1PKey.RH2SET, G1PKey.RH2, -999);
			RH2SetPoint.SetPointChangedEvent += SetPointChangedEvent;
			RH1SetPoint = new SetPoint(baseVM, G1PKey.RH1SET, G1PKey.RH1, -999);
			RH1SetPoint.SetPointChangedEvent += SetPointChangedEvent;
            SatPressureSetPoint = new SetPoint(baseVM, G1PKey.PSPIDSETPT, G1PKey.SATPRESSURE, -999);
            SatPressureSetPoint.SetPointChangedEvent += SetPointChangedEvent;            
            MixingRatioSetPoint = new SetPoint(baseVM, G1PKey.MixingRatioSetPt, G1PKey.MixingRatio, -999);
			MixingRatioSetPoint.SetPointChangedEvent += SetPointChangedEvent;
			PercentVolumeSetPoint = new SetPoint(baseVM, G1PKey.PercentVolumeSetPt, G1PKey.PercentVolume, -999);
			PercentVolumeSetPoint.SetPointChangedEvent += SetPointChangedEvent;
			DewpointSetPoint = new SetPoint(baseVM, G1PKey.DPSET, G1PKey.DEWPOINT, -999);
			DewpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
			FrostpointSetPoint = new SetPoint(baseVM, G1PKey.FPSET , G1PKey.FROSTPOINT, -999);
			FrostpointSetPoint.SetPointChangedEvent += SetPointChangedEvent;
			// Gives VariableSetPoint a non-null start, so Sync and Data_NewValues can read it even
			// if a later GetMode returns null; ControlMode below then moves it to frost point.
			VariableSetPoint = RH1SetPoint;

            // The two flag setpoints pass the same key as both setpoint key and measured key, plus
            // three extra arguments that the other setpoints do not take.
            Use2PressureSetPoint = new SetPoint(baseVM, G1PKey.SetPtUse2Pressure, G1PKey.SetPtUse2Pressure, 0, 1, true, -999);
            PreSatTemperatureSetPoint = new SetPoint(baseVM, G1PKey.SetPtPreSatTemp, G1PKey.PRESATTEMP, -999);
            SatTemperatureSetPoint = new SetPoint(baseVM, G1PKey.TSSET, G1PKey.SATFLUIDTEMP, -999);
            FlowSetPoint = new SetPoint(baseVM, G1PKey.FLOWSET, G1PKey.FLOWRATE, -999);
            UseFlowCorrectionSetPoint = new SetPoint(baseVM, G1PKey.SetPtUseFlowCorrection, G1PKey.SetPtUseFlowCorrection, 0, 1, true, -999);

            

            // These ControlSetPoints are separate objects from the SetPoint properties; the DP and
            // FP modes pair with CalcDewPoint and CalcFrostPoint, whereas DewpointSetPoint and
            // FrostpointSetPoint pair with DEWPOINT and FROSTPOINT.
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.RH1SET, G1PKey.RH1, MG1PReader.G1PControlModes.ControlModeRH1, -999));
            // RH2 and RH3 exist only on the MBWG2 subtype, the same condition under which Sync
            // loads RH2SetPoint and RH3SetPoint.
            if (reader.SubType == KeyE.MBWG2)
            {
                Modes.Add(new ControlSetPoint(baseVM, G1PKey.RH2SET, G1PKey.RH2, MG1PReader.G1PControlModes.ControlModeRH2, -999));
                Modes.Add(new ControlSetPoint(baseVM, G1PKey.RH3SET, G1PKey.RH3, MG1PReader.G1PControlModes.ControlModeRH3, -999)); 
            }
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.DPSET, G1PKey.CalcDewPoint, MG1PReader.G1PControlModes.ControlModeDP, -999));
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.FPSET, G1PKey.CalcFrostPoint, MG1PReader.G1PControlModes.ControlModeFP, -999));
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.PSPIDSETPT, G1PKey.SATPRESSURE, MG1PReader.G1PControlModes.ControlModeSP, -999));
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.MixingRatioSetPt, G1PKey.MixingRatio, MG1PReader.G1PControlModes.ControlModeMixingRatio, -999));
            Modes.Add(new ControlSetPoint(baseVM, G1PKey.PercentVolumeSetPt, G1PKey.PercentVolume, MG1PReader.G1PControlModes.ControlModePercentVolume, -999));

            // Starts in frost point mode; the setter copies whatever FPSET the reader data holds
            // at this moment, which may not yet have been received.
            ControlMode = GetMode(G1PKey.FPSET);

            // From here on, each data update from the reader runs Data_NewValues, which is the
            // only path that calls Sync without force.
            G1PReader.Data.NewValues += Data_NewValues;

            // Registers both language keys and binds Start, so the run button begins with the
            // start text; later language switches only forward the new key into LanguageChanged.
            LanguageMan.Instance.Register("Start", null);
            LanguageMan.Instance.Register("Stop", null);
            LanguageMan.Instance.BindProperty("Start", LngTxtAction);
            LanguageMan.Instance.SaveLanguage();
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;

        }



        private ControlSetPoint GetMode(G1PKey key)
        {
            // Returns null when the mode is not in Modes, for example RH2 or RH3 on subtypes other
            // than MBWG2. ControlMode then receives null.
            return Modes.FirstOrDefault(m => (G1PKey)m.SetPtKey == key);
        }

        /// <summary>
        /// Set by the mode selector binding and by Sync. Each set points VariableSetPoint at the
        /// matching SetPoint and overwrites its value with the device value. PropertyChanged is
        /// raised even when the same mode is assigned again.
        /// </summary>
        public ControlSetPoint ControlMode
		{
			get => _controlMode;
			set
			{
                _controlMode = value;
				var tset = G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
                var psetpt = G1PReader.Data.GetValueInUnitSI(G1PKey.PSPIDSETPT.ToString());
                var p = G1PReader.Data.GetValueInUnitSI(G1PKey.CHAMBERPRESSURE.ToString());
                var dp = G1PReader.Data.GetValueInUnitSI(G1PKey.DPSET.ToString());
				var fp = G1PReader.Data.GetValueInUnitSI(G1PKey.FPSET.ToString());
                
                // Selecting a mode fills its setpoint with the value the device currently holds,
                // so the editor opens on the device value and not on a stale local one.
                // MixingRatioLimit, unknown keys and a null mode leave VariableSetPoint unchanged.
                switch (_controlMode == null ? (G1PKey?)null : (G1PKey)_controlMode.SetPtKey)
                {
                    case G1PKey.RH3SET:
                        VariableSetPoint = RH3SetPoint;
                        VariableSetPoint.SetValueInSI(G1PReader.Data.GetValueInUnitSI(G1PKey.RH3SET.ToString()));
                        break;
                    case G1PKey.RH2SET:
                        VariableSetPoint = RH2SetPoint;
                        VariableSetPoint.SetValueInSI(G1PReader.Data.GetValueInUnitSI(G1PKey.RH2SET.ToString()));
                        break;
                    case G1PKey.RH1SET:
                        VariableSetPoint = RH1SetPoint;
                        VariableSetPoint.SetValueInSI(G1PReader.Data.GetValueInUnitSI(G1PKey.RH1SET.ToString()));                        
                        break;
                    case G1PKey.PSPIDSETPT:
                        VariableSetPoint = SatPressureSetPoint;
                        VariableSetPoint.SetValueInSI(G1PReader.Data.GetValueInUnitSI(G1PKey.PSPIDSETPT.ToString()));
                        break;
                    case G1PKey.MixingRatioSetPt:
                        VariableSetPoint = MixingRatioSetPoint;
                        VariableSetPoint.SetValueInSI(G1PReader.Data.GetValueInUnitSI(G1PKey.MixingRatioSetPt.ToString()));
                        break;
                    case G1PKey.PercentVolumeSetPt:
                        VariableSetPoint = PercentVolumeSetPoint;
                        VariableSetPoint.SetValueInSI(G1PReader.Data.GetValueInUnitSI(G1PKey.PercentVolumeSetPt.ToString()));
                        break;
                    case G1PKey.DPSET:
                        VariableSetPoint = DewpointSetPoint;
                        VariableSetPoint.SetValueInSI(dp);
                        break;
                    case G1PKey.FPSET:
                        VariableSetPoint = FrostpointSetPoint;
                        VariableSetPoint.SetValueInSI(fp);
                        break;
                    case G1PKey.MixingRatioLimit:
                        break;
                    default: break;
                }
                RaisePropertyChanged("ControlMode");
				
                Console.WriteLine("ControlMode Changed To "+_controlMode);                
			}
		}

        /// <summary>
        /// The setpoint shown for the selected mode; Data_NewValues maps its SetPtKey back to a
        /// control mode to compare with the reader's mode.
        /// </summary>
        public SetPoint VariableSetPoint
        {
            get => _variableSetPoint;
            set
            {
                _variableSetPoint = value;
                RaisePropertyChanged("VariableSetPoint");
            }
        }

        public SetPoint RH3SetPoint { get; set; }
		public SetPoint RH2SetPoint { get; set;}
		public SetPoint RH1SetPoint { get; set;}
		public SetPoint SatPressureSetPoint { get; set;}
		public SetPoint MixingRatioSetPoint { get; set;}
		public SetPoint PercentVolumeSetPoint { get; set;}
		public SetPoint DewpointSetPoint { get; set;}
		public SetPoint FrostpointSetPoint { get; set;}
		public SetPoint Use2PressureSetPoint { get; set; }
		public SetPoint PreSatTemperatureSetPoint { get; set; }
		public SetPoint SatTemperatureSetPoint { get; set;}
		public SetPoint FlowSetPoint { get; set;}
		public SetPoint UseFlowCorrectionSetPoint { get; set;}
		
		
		public IProfilerData PData { get; set; }


        /// <summary>
        /// Holds the key of the last language selected through LanguageMan; it stays empty until
        /// the first change.
        /// </summary>
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };
        

        /// <summary>
        /// False from construction until Sync first loads the mode setpoints, and false again while
        /// a start or stop request is pending.
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false }; 
        

        public StatusE Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public int RunStatus
        {
            get { return _runStatus; }
            set
            {
                _runStatus = value;
                RaisePropertyChanged("RunStatus");
            }
        }


        /// <summary>
        /// UserData starts as Start and decides what the run button does; the Start and Stop
        /// bindings in Sync and Data_NewValues pass the matching ActionE along with the text.
        /// </summary>
        public LngTxtProperty<ActionE> LngTxtAction { get; set; }  = new LngTxtProperty<ActionE>(){UserData = ActionE.Start};


       

        /// <summary>
        /// A forced Sync reloads every setpoint from device data regardless of its current value,
        /// replacing any local values.
        /// </summary>
        private void ExecuteSyncCommand()
		{
			Sync(true);
		}

		/// <summary>
		/// Marks the setpoint red before sending; the status is only changed back when
		/// Data_NewValues compares it with later device readings.
		/// </summary>
		private void SetPointChangedEvent(object sender, SetPoint.SetPointChangedEventArgs e)
		{
			e.ModifiedSetPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
			G1PReader.SendSetPt((G1PKey)e.ModifiedSetPoint.SetPtKey, e.ModifiedSetPoint.SetPtSI);
		}

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            LanguageChanged.Content = e.LanguageKey;            
        }

        /// <summary>
        /// Copies device values into the local setpoints and aligns ControlMode with the reader's
        /// control mode. Without force, only setpoints that still hold an unloaded value are
        /// refreshed, so regular data updates do not overwrite values already shown.
        /// </summary>
        private void Sync(bool force = false)
		{
			// Any SetPt at or below -900 counts as not yet loaded; the -999 passed to each
			// constructor falls under that threshold, so the first data update always takes this
			// branch.
			if (force || VariableSetPoint.SetPt <= -900)
			{
				// Loading the mode setpoints also resets the run state: any pending start or stop
				// is dropped, and the button is enabled again.
				Status = (StatusE)G1PReader.Data.GetValueInUnitSI(G1PKey.RUN.ToString());
                _initiateAction = ActionE.Idle;
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;

                // Running binds the button to Stop; every other status, including an unnamed one,
                // binds it to Start.
                if (Status == StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);                    
                }
                else if (Status!= StatusE.Running)
                {
                    LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);
                }

                // Each value is loaded in SI together with the user unit from device data, so the
                // setpoint shows in the unit the data reports.
                var value = G1PReader.Data.GetValueInUnitSI(G1PKey.RH1SET.ToString());
				var unitU = G1PReader.Data.GetUnitUser(G1PKey.RH1SET.ToString());
				RH1SetPoint.SetValueInSI(value, unitU);

				if (G1PReader.SubType == KeyE.MBWG2)
				{
                    value = G1PReader.Data.GetValueInUnitSI(G1PKey.RH2SET.ToString());                
                    unitU = G1PReader.Data.GetUnitUser(G1PKey.RH2SET.ToString());
					RH2SetPoint.SetValueInSI(value, unitU);

                    value = G1PReader.Data.GetValueInUnitSI(G1PKey.RH3SET.ToString());
                    unitU = G1PReader.Data.GetUnitUser(G1PKey.RH3SET.ToString());
					RH3SetPoint.SetValueInSI(value, unitU);
				}

                value = G1PReader.Data.GetValueInUnitSI(G1PKey.PSPIDSETPT.ToString());
                unitU = G1PReader.Data.GetUnitUser(G1PKey.PSPIDSETPT.ToString());
                SatPressureSetPoint.SetValueInSI(value, unitU);


                value = G1PReader.Data.GetValueInUnitSI(G1PKey.DPSET.ToString());
				unitU = G1PReader.Data.GetUnitUser(G1PKey.DPSET.ToString());
				DewpointSetPoint.SetValueInSI(value, unitU);

                value = G1PReader.Data.GetValueInUnitSI(G1PKey.FPSET.ToString());
                unitU = G1PReader.Data.GetUnitUser(G1PKey.FPSET.ToString());
                FrostpointSetPoint.SetValueInSI(value, unitU);
				
				// Keeps the local choice when the reader reports saturation pressure mode. For
				// example, reader mode SP with ControlMode on DP resolves to DP, so the dew point
				// setpoint stays selected instead of switching to saturation pressure.
				var mode = G1PReader._controlMode;
				if (mode == MG1PReader.G1PControlModes.ControlModeSP && ControlMode==GetMode(G1PKey.DPSET))
					mode = MG1PReader.G1PControlModes.ControlModeDP;
				else if (mode == MG1PReader.G1PControlModes.ControlModeSP && ControlMode == GetMode(G1PKey.FPSET))
					mode = MG1PReader.G1PControlModes.ControlModeFP;
                else if (mode == MG1PReader.G1PControlModes.ControlModeSP && ControlMode == GetMode(G1PKey.MixingRatioSetPt))
                    mode = MG1PReader.G1PControlModes.ControlModeMixingRatio;
                else if (mode == MG1PReader.G1PControlModes.ControlModeSP && ControlMode == GetMode(G1PKey.PercentVolumeSetPt))
                    mode = MG1PReader.G1PControlModes.ControlModePercentVolume;
                
                // VariableSetPoint is assigned before ControlMode because GetMode returns null for
                // a mode missing from Modes, and a null ControlMode leaves VariableSetPoint as set
                // here; Unknown and other unlisted modes change neither.
                switch (mode)
                {
                    case MG1PReader.G1PControlModes.ControlModeRH1:
                        VariableSetPoint = RH1SetPoint;
                        ControlMode = GetMode(G1PKey.RH1SET);
                        break;
                    case MG1PReader.G1PControlModes.ControlModeRH2:
                        VariableSetPoint = RH2SetPoint;
                        ControlMode = GetMode(G1PKey.RH2SET);
                        break;
                    case MG1PReader.G1PControlModes.ControlModeRH3:
                        VariableSetPoint = RH3SetPoint;
                        ControlMode = GetMode(G1PKey.RH3SET);
                        break;
                    case MG1PReader.G1PControlModes.ControlModeDP:
                        VariableSetPoint = DewpointSetPoint;                        
                        ControlMode = GetMode(G1PKey.DPSET);
                        break;
                    case MG1PReader.G1PControlModes.ControlModeFP:
                        VariableSetPoint = FrostpointSetPoint;                        
                        ControlMode = GetMode(G1PKey.FPSET);
                        break;
                    case MG1PReader.G1PControlModes.ControlModeSP:
                        VariableSetPoint = SatPressureSetPoint;
                        ControlMode = GetMode(G1PKey.PSPIDSETPT);
                        break;
                    case MG1PReader.G1PControlModes.ControlModeMixingRatio:
                        VariableSetPoint = MixingRatioSetPoint;
                        ControlMode = GetMode(G1PKey.MixingRatioSetPt);
                        break;
                    case MG1PReader.G1PControlModes.ControlModePercentVolume:
                        VariableSetPoint = PercentVolumeSetPoint;
                        ControlMode = GetMode(G1PKey.PercentVolumeSetPt);
                        break;
                }
                
            }

            // The five auxiliary setpoints are checked one by one, so each loads on its own once
            // its device value arrives.
            if (force || Use2PressureSetPoint.SetPt <= -900)
            {
                var value = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUse2Pressure.ToString());
                var unitU = G1PReader.Data.GetUnitUser(G1PKey.SetPtUse2Pressure.ToString());
                Use2PressureSetPoint.SetValueInSI(value, unitU);
            }
            if (force || PreSatTemperatureSetPoint.SetPt <= -900)
            {
                var value = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtPreSatTemp.ToString());
                var unitU = G1PReader.Data.GetUnitUser(G1PKey.SetPtPreSatTemp.ToString());
                PreSatTemperatureSetPoint.SetValueInSI(value, unitU);
            }
            if (force || SatTemperatureSetPoint.SetPt <= -900)
            {
                var value = G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
                var unitU = G1PReader.Data.GetUnitUser(G1PKey.TSSET.ToString());
                SatTemperatureSetPoint.SetValueInSI(value, unitU);
            }
            if (force || FlowSetPoint.SetPt <= -900)
            {
                var value = G1PReader.Data.GetValueInUnitSI(G1PKey.FLOWSET.ToString());
                var unitU = G1PReader.Data.GetUnitUser(G1PKey.FLOWSET.ToString());
                FlowSetPoint.SetValueInSI(value, unitU);
            }
            if (force || UseFlowCorrectionSetPoint.SetPt <= -900)
            {
                var value = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUseFlowCorrection.ToString());
                var unitU = G1PReader.Data.GetUnitUser(G1PKey.SetPtUseFlowCorrection.ToString());
                UseFlowCorrectionSetPoint.SetValueInSI(value, unitU);
            }
            // If the selected setpoint is still unloaded after all of this, the view falls back to
            // frost point mode; the ControlMode setter then copies FPSET into FrostpointSetPoint.
            if (VariableSetPoint.SetPt <= -900)
            {
                VariableSetPoint = FrostpointSetPoint;
                ControlMode = GetMode(G1PKey.FPSET);
            }
        }

        /// <summary>
        /// Cleared only when Data_NewValues runs to its end, so while the early mode-mismatch
        /// return is taken, the forced Sync at the end is retried on each update.
        /// </summary>
        private bool _firstRun = true;
		/// <summary>
		/// Runs on each data update from the reader. It settles any pending start or stop, compares
		/// the selected setpoint's mode with the reader's mode, and then updates the status marks
		/// from the device values.
		/// </summary>
		private void Data_NewValues(object sender, EventArgs args)
		{
            Sync();
            Status = (StatusE)G1PReader.Data.GetValueInUnitSI(G1PKey.RUN.ToString());

            // A pending request ends only when RUN reaches the requested state: Start needs
            // Running, and Stop needs any other status.
            if (_initiateAction == ActionE.Start && Status == StatusE.Running)
            {
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Stop", LngTxtAction, ActionE.Stop);                
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction == ActionE.Stop && Status != StatusE.Running)
            {
                _initiateAction = ActionE.Idle;
                LanguageMan.Instance.BindProperty("Start", LngTxtAction, ActionE.Start);                
                IsActionChangeAllowed.Content = true;
                RunStatus = 2;
            }
            else if (_initiateAction != ActionE.Idle)
            {
                IsActionChangeAllowed.Content = false;
                RunStatus = 1;
            }


            // localMode comes from the reader, and receivedMode is derived from the key of the
            // setpoint now shown, so the two disagree when the UI and the device are in different
            // modes.
            MG1PReader.G1PControlModes localMode = G1PReader._controlMode;
			MG1PReader.G1PControlModes receivedMode = MG1PReader.G1PControlModes.Unknown;
			switch ((G1PKey)VariableSetPoint.SetPtKey)
			{
				case G1PKey.RH1SET:
					receivedMode = MG1PReader.G1PControlModes.ControlModeRH1;
					break;
				case G1PKey.RH2SET:
					receivedMode = MG1PReader.G1PControlModes.ControlModeRH2;
					break;
                case G1PKey.RH3SET:
                    receivedMode = MG1PReader.G1PControlModes.ControlModeRH3;
					break;
                case G1PKey.PSPIDSETPT:
					receivedMode = MG1PReader.G1PControlModes.ControlModeSP;
					break;
				case G1PKey.DPSET:
					receivedMode = MG1PReader.G1PControlModes.ControlModeDP;
					break;
				case G1PKey.FPSET:
					receivedMode = MG1PReader.G1PControlModes.ControlModeFP;
					break;
                case G1PKey.MixingRatioSetPt:
                    receivedMode = MG1PReader.G1PControlModes.ControlModeMixingRatio;
					break;
                case G1PKey.PercentVolumeSetPt:
                    receivedMode = MG1PReader.G1PControlModes.ControlModePercentVolume;
                    break;
                case G1PKey.MixingRatioLimit:
                    break;
                default: break;
			}
            
			var setpt = double.MaxValue;
			// A mismatch marks a warning and skips all later status updates. The exceptions are
			// reader mode SP with the shown mode FP, DP or mixing ratio; for example, SP with
			// percent volume still returns here.
			if (localMode != receivedMode)
			{
				if (!(localMode == MG1PReader.G1PControlModes.ControlModeSP && receivedMode == MG1PReader.G1PControlModes.ControlModeFP))
				{
					if (!(localMode == MG1PReader.G1PControlModes.ControlModeSP && receivedMode == MG1PReader.G1PControlModes.ControlModeDP))
					{
                        if (!(localMode == MG1PReader.G1PControlModes.ControlModeSP && receivedMode == MG1PReader.G1PControlModes.ControlModeMixingRatio))
                        {
                            VariableSetPoint.UpdateStatus(SetPoint.StateE.Warning);
                            return;
                        }
                    }
                }
                
			}
			// When the modes agree, the shown setpoint's status is derived from the device value
			// under its own key.
			if (localMode == receivedMode)
			{
				setpt = G1PReader.Data.GetValueInUnitSI(VariableSetPoint.SetPtKey.ToString());
				VariableSetPoint.UpdateStatus(setpt);
			}
			else if (localMode == MG1PReader.G1PControlModes.ControlModeSP && (receivedMode == MG1PReader.G1PControlModes.ControlModeFP || receivedMode == MG1PReader.G1PControlModes.ControlModeDP || receivedMode == MG1PReader.G1PControlModes.ControlModeMixingRatio))
			{
				// sat pressure           
				var setptInMachine = G1PReader.Data.GetValueInUnitMachine(G1PKey.PSPIDSETPT.ToString());
				if (G1PReader.SetPtSatPressInUnitMachineLocal <= 0)
					G1PReader.SetPtSatPressInUnitMachineLocal = setptInMachine;
				VariableSetPoint.UpdateStatus(Compare.HasMinimalDifferenceBySignDigits(setptInMachine, G1PReader.SetPtSatPressInUnitMachineLocal, 4));
			}
			
            // The auxiliary setpoints get their status from their device values on every update
            // that passes the mode check, whatever the selected mode.
            setpt = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUse2Pressure.ToString());           
            Use2PressureSetPoint.UpdateStatus(setpt);

            setpt = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtPreSatTemp.ToString());
            PreSatTemperatureSetPoint.UpdateStatus(setpt);
            
            setpt = G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
            SatTemperatureSetPoint.UpdateStatus(setpt);

            setpt = G1PReader.Data.GetValueInUnitSI(G1PKey.FLOWSET.ToString());
            FlowSetPoint.UpdateStatus(setpt);
            
            setpt = G1PReader.Data.GetValueInUnitSI(G1PKey.SetPtUseFlowCorrection.ToString());
            UseFlowCorrectionSetPoint.UpdateStatus(setpt);            

            // The first complete update forces a full reload, so even setpoints that already hold
            // a value are replaced by device data once.
            if (_firstRun)
            {                
                Sync(true);
                _firstRun = false;
            }
        }

        //COMMANDS

        public RelayCommand SyncCommand { get; set; }

        public RelayCommand<SetPoint> SetPtCommand { get; set; }
        private bool CanExecuteSetPtCommand(SetPoint setPoint)
        {
            return true;
        }
        /// <summary>
        /// Opens the value dialog with the setpoint's current value, user unit, limits and integer
        /// flag. Only a confirmed dialog is checked and sent; the check and send run on a worker
        /// thread.
        /// </summary>
        private async void ExecutedSetPtCommand(SetPoint setPoint)
        {            
            var vm = new VMValueSetter($"{setPoint.SetPtKey}", setPoint.SetPt, G1PReader.Data.GetUnitUser(setPoint.SetPtKey.ToString()), setPoint.LimitMin, setPoint.LimitMax, setPoint.IsInteger);
            if (VMValueSetter.ExecuteValueSetter(vm))
            {
                await Task.Run(() =>
                {
                    // The return ends only the worker lambda, so after any confirmed dialog the
                    // setpoint is marked red on the line after the await, even when CheckLimits
                    // rejects the value.
                    if (!CheckLimits(vm.Value.Content, vm.ValueUnit.Content, setPoint))
                    {
                        return;
                    }
                    setPoint.SetValue(vm.Value.Content, vm.ValueUnit.Content);
                    G1PReader.SendSetPt((G1PKey)setPoint.SetPtKey, setPoint.SetPtSI);
                });
                setPoint.UpdateStatus(IntToImageConverter.ReportRowImage.Red);
            }
        }

        /// <summary>
        /// Only the mixing ratio setpoint is checked; every other key returns true. The new value
        /// is converted to SI and turned into a saturation pressure at the current TSSET
        /// temperature, passed through CtoK. That pressure must stay at least 5% below the
        /// regulated pressure.
        /// </summary>
        private bool CheckLimits(double newValue, Physics.UnitE unit, SetPoint setPt)
        {
            var rc = true;
            if ((G1PKey)setPt.SetPtKey == G1PKey.MixingRatioSetPt)
            {
                var setPtminggkgInSI = Physics.UnitMan.Instance.ToSI(newValue, unit);
                var tmp = G1PReader.Data.GetValueInUnitSI(G1PKey.TSSET.ToString());
                var satPress = HumidityCalc.MixingRatioToSatPressureWithEnh(setPtminggkgInSI, HumidityCalc.CtoK(tmp));
                var p = G1PReader.Data.GetValueInUnitSI(G1PKey.REGULATEDPRESSURE.ToString());
                // For example, a saturation pressure of 95000 Pa gives 99750 Pa, which a regulated
                // pressure of 99000 Pa rejects and one of 100000 Pa accepts.
                var testPress = satPress * 1.05;
                if (testPress > p)
                {
                    // The limit shown to the user is ppmvWithEnh at the saturation temperature and
                    // 95% of the regulated pressure, formatted with the 6 passed to FormatDouble.
                    var ppmv = MathAndNumbers.FormatDouble(HumidityCalc.ppmvWithEnh(tmp, p * 0.95), 6);
                    var testPressFormatted = MathAndNumbers.FormatDouble(testPress, 6);
                    var pFormatted = MathAndNumbers.FormatDouble(p, 6);
                    MessageBox.Show($@"Calculated saturation pressure + 5% exeeds input pressure! {Environment.NewLine}{testPressFormatted} Pa > {pFormatted} Pa{Environment.NewLine}Limit for mixed ratio: {ppmv}{Environment.NewLine}To reach desired mixed ratio please adjust saturation temperature", @"G1P: Saturation pressure limit", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    rc = false;
                }
            }
            return rc;
        }

        /// <summary>
        /// Same test as CheckLimits but with values already in SI and a caller-chosen margin: it
        /// returns false when the saturation pressure times limit exceeds the input pressure. With
        /// the default 1.05, 95000 Pa against 99000 Pa gives false.
        /// </summary>
        private bool CheckMixedRatioLimit(double mixedRatioSetInSI, double satTempInUnitSI, double inputPressureInSI, double limit=1.05)
        {
            var rc = true;
            var satPress = HumidityCalc.MixingRatioToSatPressureWithEnh(mixedRatioSetInSI, 
                HumidityCalc.CtoK(satTempInUnitSI)) * limit;

            if (satPress > inputPressureInSI)
            {
                rc = false;
            }
            return rc;
        }



        public RelayCommand SetRunStateCommand { get; set; }

        private bool CanExecuteSetRunStateCommand()
        {
            return true;
        }

        /// <summary>
        /// Marks the request as pending and disables the button before the reader call, then runs
        /// StartGenerator or StopGenerator on a worker thread. Completion is detected later by
        /// Data_NewValues through the RUN value, not here.
        /// </summary>
        private async void ExecutedSetRunStateCommand()
        {
            if (LngTxtAction.UserData == ActionE.Start)
            {
                _initiateAction = ActionE.Start;
                RunStatus = 1;
                IsActionChangeAllowed.Content = false;
                await Task.Run(() =>
                {                    
                    G1PReader.StartGenerator();
                });
                
            }
            else
            {
                // Only stopping asks for confirmation; declining leaves the state and the button
                // unchanged.
                if (MessageBox.Show("Stop Generator?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    _initiateAction = ActionE.Stop;
                    RunStatus = 1;
                    IsActionChangeAllowed.Content = false;
                    await Task.Run(() =>
                    {
                        _initiateAction = ActionE.Stop;
                        G1PReader.StopGenerator();
                    });
                }
                                    
            }
        }




    }
}
