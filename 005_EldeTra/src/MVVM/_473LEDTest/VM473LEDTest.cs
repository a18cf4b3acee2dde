/*
 * Exposes the readings and controls of an LED test instrument to a WPF view: LED current, LED
 * heater and PD heater each get a setpoint string, a live averaged reading and a unit, and there
 * are on/off switches for light adjustment and both heaters. Readings, units and switch states are
 * not stored here; each getter looks up its key in the value list of the reader's base view model.
 * When the reader's data raises NewValues, the handler re-raises change notifications and reloads
 * the setpoint strings from the reader. User edits go the other way: switch setters and the three
 * set commands write straight to the reader.
 */
using System;
using DRASATIX.WPF.Tools.Command;
using System.Windows;
using EldeTra.instruments;
using System.Linq;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;


namespace EldeTra.MVVM._473LEDTest
{
    public class VM473LEDTest : ObservableClass
    {
        /// <summary>
        /// The instrument reader; switches and commands write to it, and its Data event drives
        /// every refresh of this view model.
        /// </summary>
        public M473LEDTestReader reader;

        /// <summary>
        /// Taken from the reader in the constructor; its AllValues list is the only source for
        /// readings, units and switch states here.
        /// </summary>
        VMBasicInstrument baseVM;

        //-----------------------------------------------------------
        #region 1. language settings ***************************************

        private string _textSetpoint;
        public string TextSetpoint
        {
            get { return _textSetpoint; }
            set { _textSetpoint = value; RaisePropertyChanged("TextSetpoint"); }
        }

        private string _textActual;
        public string TextActual
        {
            get { return _textActual; }
            set { _textActual = value; RaisePropertyChanged("TextActual"); }
        }

        private string _textLEDcurrent;
        public string TextLEDcurrent
        {
            get { return _textLEDcurrent; }
            set { _textLEDcurrent = value; RaisePropertyChanged("TextLEDcurrent"); }
        }
        private string _textLEDHeater;
        public string TextLEDHeater
        {
            get { return _textLEDHeater; }
            set { _textLEDHeater = value; RaisePropertyChanged("TextLEDHeater"); }
        }

        private string _textPDHeater;
        public string TextPDHeater
        {
            get { return _textPDHeater; }
            set { _textPDHeater = value; RaisePropertyChanged("TextPDHeater"); }
        }

        
        #endregion end of language settings -------------------------------------


        #region LED current 
       
        /// <summary>
        /// Holds the reader's setpoint formatted with two decimals; Data_NewValues overwrites it on
        /// every event.
        /// </summary>
        private string _LEDcurrentSetPt;
        public string LEDcurrentSetPt
        {
            get { return _LEDcurrentSetPt; }
            set { _LEDcurrentSetPt = value; RaisePropertyChanged("LEDcurrentSetPt"); }
        }
        /// <summary>
        /// Single throws if AllValues has no entry for the key or more than one, so this binding
        /// fails unless exactly one ILED entry exists.
        /// </summary>
        public string LEDcurrent
        {
            get { return baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.ILED.ToString()).AvgString; }
            
        }
        public string LEDcurrentUnit
        {
            get { return baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.ILED.ToString()).Unit.ToString(); }
        }
        #endregion


        #region (LED) Adjust Light
        /// <summary>
        /// The getter maps Actual of the Adjustlight entry to a bool: 0 gives false and any
        /// non-zero value gives true.
        /// </summary>
        public bool AdjustLightSwitch
        {
            get
            {
                if (baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.Adjustlight.ToString()).Actual == 0)
                { return false; }
                else { return true; }
            }
            set 
            {
                // The raise below makes the view re-read the getter, which reports what AllValues
                // holds at that moment, not the value passed in here.
                reader.AdjustLight(value);
                RaisePropertyChanged("AdjustLightSwitch");
            }
    
        }
        #endregion

        #region LED Heater
        /// <summary>
        /// Same pattern as AdjustLightSwitch: reads LEDHTRPIDON, where 0 is off and anything else
        /// is on, and writes through the reader.
        /// </summary>
        public bool LEDHeaterSwitch
        {
            get
            {
                if (baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.LEDHTRPIDON.ToString()).Actual == 0)
                { return false; }
                else { return true; }
            }
            set
            {
                reader.SwitchLEDHeaterState(value);
                RaisePropertyChanged("LEDHeaterSwitch");
            }
            
        }
        
        private string _LEDHeaterSetPt;
        public string LEDHeaterSetPt
        {
            get { return _LEDHeaterSetPt; }
            set { _LEDHeaterSetPt = value; RaisePropertyChanged("LEDHeaterSetPt"); }
        }
        /// <summary>
        /// The reading comes from the TLED entry, while LEDHeaterUnit below reads its unit from the
        /// LEDHTRPIDSETPT entry.
        /// </summary>
        public string LEDHeater
        {
            get { return baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.TLED.ToString()).AvgString; }
           
        }
        public string LEDHeaterUnit
        {
            get { return baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.LEDHTRPIDSETPT.ToString()).Unit.ToString(); }

        }
        #endregion

        #region PD Heater
        /// <summary>
        /// Reads PDHTRPIDON the same way; setting it calls the reader and raises a change so the
        /// view re-reads the instrument state.
        /// </summary>
        public bool PDHeaterSwitch
        {
            get
            {
                if (baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.PDHTRPIDON.ToString()).Actual == 0)
                { return false; }
                else { return true; }
            }
            set
            {
                reader.SwitchPDHeaterState(value);
                RaisePropertyChanged("PDHeaterSwitch");
            }
        }
        
        private string _PDHeaterSetPt;
        public string PDHeaterSetPt
        {
            get { return _PDHeaterSetPt; }
            set { _PDHeaterSetPt = value; RaisePropertyChanged("PDHeaterSetPt"); }
        }
        /// <summary>
        /// The reading comes from the TPD entry, while the unit comes from the PDHTRPIDSETPT entry.
        /// </summary>
        public string PDHeater
        {
            get { return baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.TPD.ToString()).AvgString; }

        }
        public string PDHeaterUnit
        {
            get { return baseVM.AllValues.Single(i => i.Key == Instrument473LEDTestKey.PDHTRPIDSETPT.ToString()).Unit.ToString(); }

        }
        #endregion

        //-----------------------------------------------------------

        #region Constructor ************************************* 
        public VM473LEDTest(M473LEDTestReader r)
        {
            // Both fields must be set before anything else, because every getter and the event
            // handler dereference them.
            reader = r;
            baseVM = r.DV;

            Language();

            // The handler runs on every NewValues event from the reader's data; the subscription
            // also keeps this view model referenced by that data object.
            reader.Data.NewValues += new MBasicInstrumentData.NewValuesEventHandler(Data_NewValues);

            CreateSetLEDcurrentCommand();
            CreateSetLEDHeaterCommand();
            CreateSetPDHeaterCommand();


        }

        /// <summary>
        /// Re-raises each computed property so bindings re-query AllValues, and reformats the three
        /// setpoints with "f2", e.g. 1.5 becomes "1.50".
        /// </summary>
        private void Data_NewValues(object sender, EventArgs args)
        {
            RaisePropertyChanged("LEDcurrent");
            RaisePropertyChanged("LEDcurrentUnit");
            LEDcurrentSetPt = reader.LEDcurrentSetPtUser.ToString("f2");

            RaisePropertyChanged("LEDHeater");
            RaisePropertyChanged("LEDHeaterUnit");
            LEDHeaterSetPt = reader.LEDHeaterSetPtUser.ToString("f2");

            // AdjustLightSwitch is raised here so its displayed state follows the instrument.
            RaisePropertyChanged("AdjustLightSwitch");
            RaisePropertyChanged("LEDHeaterSwitch");

            RaisePropertyChanged("PDHeater");
            RaisePropertyChanged("PDHeaterUnit");
            PDHeaterSetPt = reader.PDHeaterSetPtUser.ToString("f2");
            RaisePropertyChanged("PDHeaterSwitch");

        }
        #endregion end of constructor --------------------------------------
        
        #region language 
        /// <summary>
        /// Fixed English labels for the view; set once from the constructor.
        /// </summary>
        private void Language()
        {
            TextSetpoint = "Setpoint";
            TextActual = "Actual";
            TextLEDcurrent = "LED current";
            TextLEDHeater = "LED Heater";
            TextPDHeater = "PD Heater";
           
        }
        #endregion

        

        #region SetLEDcurrent
        public RelayCommand SetLEDcurrentCommand { get; set; }
        /// <summary>
        /// The command is always enabled because its CanExecute returns true.
        /// </summary>
        private void CreateSetLEDcurrentCommand()
        {
            SetLEDcurrentCommand = new RelayCommand(ExecutedSetLEDcurrentCommand, CanExecuteSetLEDcurrentCommand);
        }
        private void ExecutedSetLEDcurrentCommand()
        {
             // The value setter opens with the reader's current user setpoint, the unit the data
             // layer reports for ILED, and a "0.00" format.
             VMValueSetter VS = new VMValueSetter("LED current", reader.LEDcurrentSetPtUser, 
                 reader.Data.GetUnitUser(Instrument473LEDTestKey.ILED.ToString()), double.MinValue, double.MaxValue, false, "0.00");

            // The reader is written only when ExecuteValueSetter returns true; otherwise the
            // setpoint stays unchanged. The displayed string updates on the next NewValues event,
            // not here.
            if (VMValueSetter.ExecuteValueSetter(VS)) { reader.LEDcurrentSetPtUser = VS.Value.Content; }
            
        }
        private bool CanExecuteSetLEDcurrentCommand()
        {
            return true;
        }
        #endregion

        #region Set LED Heater
        public RelayCommand SetLEDHeaterCommand { get; set; }
        private void CreateSetLEDHeaterCommand()
        {
            SetLEDHeaterCommand = new RelayCommand(ExecutedSetLEDHeaterCommand, CanExecuteSetLEDHeaterCommand);
        }
        /// <summary>
        /// Same flow as the LED current command, but the unit is looked up under LEDHTRPIDSETPT and
        /// the result goes to LEDHeaterSetPtUser.
        /// </summary>
        private void ExecutedSetLEDHeaterCommand()
        {
            VMValueSetter VS = new VMValueSetter("LED Heater Setpoint", reader.LEDHeaterSetPtUser, 
                reader.Data.GetUnitUser(Instrument473LEDTestKey.LEDHTRPIDSETPT.ToString()), double.MinValue, double.MaxValue, false, "0.00");

            if (VMValueSetter.ExecuteValueSetter(VS)) { reader.LEDHeaterSetPtUser = VS.Value.Content; }
        }
        private bool CanExecuteSetLEDHeaterCommand()
        {
            return true;
        }
        #endregion

        #region Set PD Heater
        public RelayCommand SetPDHeaterCommand { get; set; }
        private void CreateSetPDHeaterCommand()
        {
            SetPDHeaterCommand = new RelayCommand(ExecutedSetPDHeaterCommand, CanExecuteSetPDHeaterCommand);
        }
        /// <summary>
        /// Same flow for the PD heater: the unit comes from PDHTRPIDSETPT and the result is written
        /// to PDHeaterSetPtUser.
        /// </summary>
        private void ExecutedSetPDHeaterCommand()
        {
            VMValueSetter VS = new VMValueSetter("PD Heater Setpoint", reader.PDHeaterSetPtUser,
               reader.Data.GetUnitUser(Instrument473LEDTestKey.PDHTRPIDSETPT.ToString()), double.MinValue, double.MaxValue, false, "0.00");

            if (VMValueSetter.ExecuteValueSetter(VS)) { reader.PDHeaterSetPtUser = VS.Value.Content; }

        }
        private bool CanExecuteSetPDHeaterCommand()
        {
            return true;
        }
        #endregion

        #region
        /// <summary>
        /// Calls the reader's parameterless AdjustLight, unlike the switch setter, which passes a
        /// bool.
        /// </summary>
        internal void AdjustLight()
        {
            reader.AdjustLight();
        }
        #endregion
    }
}
