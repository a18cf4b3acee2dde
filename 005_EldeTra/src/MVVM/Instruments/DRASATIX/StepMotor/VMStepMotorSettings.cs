/*
 * Backs a settings dialog for a step motor, exposing the preset held by an MStepMotorReader as
 * bindable properties and commands. Selection properties map between small lists of ModeItem
 * entries and the enum values stored in Model.PresetStepMotor, so the preset itself is the single
 * source of truth. The set-point value and unit are routed to the flow or pressure fields
 * depending on the current reference type, with the unit read from the matching model channel.
 * Commands either save a serial number over the serial port, close the dialog, or run a model
 * operation on a pool thread while OP_IsReady is cleared.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.StepMotor;
using DRASATIX.WPF.Tools.Command;
using PIDLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using System.Resources;
using Process = System.Diagnostics.Process;
using System.IO.Ports;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Configuration;

namespace EldeTra.MVVM.Instruments.DRASATIX.StepMotor
{
    /// <summary>
    /// Holds no copy of the preset's mode or set-point values; every getter reads
    /// Model.PresetStepMotor each time, so changes made elsewhere show up on the next property
    /// read.
    /// </summary>
    public class VMStepMotorSettings : ObservableClass
    {        
        public RelayCommand CommandSaveSerialNumber { get; private set; }
        public RelayCommand CommandClose { get; private set; }
        public RelayCommand CommandForceInitialize { get; private set; }
        public RelayCommand CommandZeroPosition { get; private set; }
        public RelayCommand CommandApply { get; private set; }

        private bool? _dialogResult = null;
        /// <summary>
        /// Starts as null and is only ever set to true, by CommandClose; each assignment raises a
        /// change notification.
        /// </summary>
        public bool? DialogResult { get { return _dialogResult; } private set { _dialogResult = value; RaisePropertyChanged("DialogResult"); } }

        public MStepMotorReader Model { get; private set; }
        public PIDLibrary.VMPID PIDViewModel { get; private set; }
        public VMBasicInstrumentSettings SettingsViewModel { get; private set; }

        public String OP_SerialNumber { get { return _serialNumber; } set { _serialNumber = value; RaisePropertyChanged("OP_SerialNumber"); } }
        public bool OP_IsReady { get { return _isReady; } private set { _isReady = value; RaisePropertyChanged("OP_IsReady"); } }

        /// <summary>
        /// Passes straight through to the preset, so it has no backing field here.
        /// </summary>
        public bool OP_UseCustomOutput
        {
            get { return Model.PresetStepMotor.OP_UseCustomOutput; }
            set { Model.PresetStepMotor.OP_UseCustomOutput = value; RaisePropertyChanged("OP_UseCustomOutput"); }
        }

        /// <summary>
        /// Reads and writes whichever set-point field matches OP_ReferenceType; the setter still
        /// raises a change notification even when the reference type matches neither case and
        /// nothing is stored.
        /// </summary>
        public double OP_SetPointValue { get { return GetSetPointValue(); } set { SetSetPointValue(value); RaisePropertyChanged("OP_SetPointValue"); } }
        /// <summary>
        /// The getter asks the model channel for its user unit, while the setter writes the
        /// preset's flow or pressure unit, so a value set here is not what the getter returns.
        /// </summary>
        public Physics.UnitE OP_SetPointUnit { get { return GetSetPointUnit(); } private set { SetSetPointUnit(value); RaisePropertyChanged("OP_SetPointUnit"); } }

        // Position mode
        public enum PositionModeE { Percent, Angle, Absolute }

        /// <summary>
        /// Pairs an enum value with a display title for list controls.
        /// </summary>
        public class ModeItem<T> 
        {
            public T Mode { get; set; }
            public String Title { get; set; }
        }
        public List<ModeItem<PositionModeE>> PositionModes {  get; set; }

        /// <summary>
        /// Returns null if the stored position mode has no entry in PositionModes; the setter needs
        /// a non-null value because it reads value.Mode.
        /// </summary>
        public ModeItem<PositionModeE> OP_SelectedPositionMode
        {
            get
            {
                return PositionModes.FirstOrDefault(m => { return m.Mode == Model.PresetStepMotor.OP_PositionMode; });
            }
            set
            {
                Model.PresetStepMotor.OP_PositionMode = value.Mode;
                RaisePropertyChanged("OP_SelectedPositionMode");
            }
        }

        // Mode
        public List<ModeItem<PresetInstrumentStepMotor.ModeE>> Modes { get; set; }

        /// <summary>
        /// Finds the entry by comparing enum values, so any ModeItem with the same Mode matches,
        /// not only the instance the list holds.
        /// </summary>
        public ModeItem<PresetInstrumentStepMotor.ModeE> OP_SelectedMode
        {
            get
            {
                return Modes.FirstOrDefault(m => { return m.Mode == Model.PresetStepMotor.OP_Mode; });
            }
            set
            {
                Model.PresetStepMotor.OP_Mode = value.Mode;
                RaisePropertyChanged("OP_SelectedMode");
            }
        }

        // Reference type
        public List<ModeItem<PresetInstrumentStepMotor.ReferenceTypeE>> ReferenceTypes { get; set; }

        /// <summary>
        /// Changing the reference type also moves the set-point unit and tells bindings to reread
        /// the value, because both depend on which of flow or pressure is selected.
        /// </summary>
        public ModeItem<PresetInstrumentStepMotor.ReferenceTypeE> SelectedReferenceType
        {
            get
            {
                return ReferenceTypes.FirstOrDefault(m => { return m.Mode == Model.PresetStepMotor.OP_ReferenceType; });
            }
            set
            {
                Model.PresetStepMotor.OP_ReferenceType = value.Mode;
                // Computed after the new reference type is stored, so it reflects the channel for
                // the new type; the check below reads the same unit again through OP_SetPointUnit.
                Physics.UnitE unit = GetSetPointUnit();
                if (OP_SetPointUnit != Physics.UnitE.DimensionlessWithNoFactor)
                {
                    // Only when a channel supplied a unit is it copied into the PID set-point unit
                    // and into the preset's flow or pressure unit; with no such channel both keep
                    // their previous units.
                    Model.PresetStepMotor.PID.OP_SPUnit = unit;
                    OP_SetPointUnit = unit;
                }
                // The value itself is not changed, but the getter now reads the other field, for
                // example switching from Flow to Pressure shows OP_SetPointPressure.
                RaisePropertyChanged("OP_SetPointValue");
                RaisePropertyChanged("SelectedReferenceType");
            }
        }

        private double GetSetPointValue()
        {
            switch (Model.PresetStepMotor.OP_ReferenceType)
            {
                case PresetInstrumentStepMotor.ReferenceTypeE.Flow: return Model.PresetStepMotor.OP_SetPointFlow;
                case PresetInstrumentStepMotor.ReferenceTypeE.Pressure: return Model.PresetStepMotor.OP_SetPointPressure;
                default:
                    // Returned for any reference type other than Flow or Pressure.
                    return -999.999;
            }
        }

        /// <summary>
        /// Any reference type other than Flow or Pressure drops the value without storing it.
        /// </summary>
        private void SetSetPointValue(double value)
        {
            switch (Model.PresetStepMotor.OP_ReferenceType)
            {
                case PresetInstrumentStepMotor.ReferenceTypeE.Flow: Model.PresetStepMotor.OP_SetPointFlow = value; break;
                case PresetInstrumentStepMotor.ReferenceTypeE.Pressure: Model.PresetStepMotor.OP_SetPointPressure = value; break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Falls back to DimensionlessWithNoFactor when the reference type is neither Flow nor
        /// Pressure or when the model has no channel with that name; callers treat that result as
        /// no unit.
        /// </summary>
        private Physics.UnitE GetSetPointUnit()
        {
            Physics.UnitE unit = Physics.UnitE.DimensionlessWithNoFactor;
            if (Model.PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Flow)
            {
                MBasicInstrumentChannel channel = Model.GetChannel("Flow");
                if (channel != null) unit = channel.UnitUser;
            }
            else if (Model.PresetStepMotor.OP_ReferenceType == PresetInstrumentStepMotor.ReferenceTypeE.Pressure)
            {
                MBasicInstrumentChannel channel = Model.GetChannel("Pressure");
                if (channel != null) unit = channel.UnitUser;
            }            
            return unit;
        }

        private void SetSetPointUnit(Physics.UnitE value)
        {
            switch (Model.PresetStepMotor.OP_ReferenceType)
            {
                case PresetInstrumentStepMotor.ReferenceTypeE.Flow: Model.PresetStepMotor.OP_SetPointFlowUnit = value; break;
                case PresetInstrumentStepMotor.ReferenceTypeE.Pressure: Model.PresetStepMotor.OP_SetPointPressureUnit = value; break;
                default:
                    break;
            }
        }

        private String _serialNumber = "";
        private bool _isReady = true;

        public VMStepMotorSettings(MStepMotorReader model)
        {
            // Reads the serial from the constructor argument because Model is not assigned yet at
            // this point.
            OP_SerialNumber = model.ConcreteComm.Serial;
            Modes = new List<ModeItem<PresetInstrumentStepMotor.ModeE>>();
            Modes.Add(new ModeItem<PresetInstrumentStepMotor.ModeE> { Mode = PresetInstrumentStepMotor.ModeE.ManuallyPosition, Title = "Manual position" });
            Modes.Add(new ModeItem<PresetInstrumentStepMotor.ModeE> { Mode = PresetInstrumentStepMotor.ModeE.PIDController, Title = "PID controller" });
            Modes.Add(new ModeItem<PresetInstrumentStepMotor.ModeE> { Mode = PresetInstrumentStepMotor.ModeE.CustomPIDController, Title = "Customized PID controller" });

            ReferenceTypes = new List<ModeItem<PresetInstrumentStepMotor.ReferenceTypeE>>();
            ReferenceTypes.Add(new ModeItem<PresetInstrumentStepMotor.ReferenceTypeE> { Mode = PresetInstrumentStepMotor.ReferenceTypeE.Flow, Title = "Flow" });
            ReferenceTypes.Add(new ModeItem<PresetInstrumentStepMotor.ReferenceTypeE> { Mode = PresetInstrumentStepMotor.ReferenceTypeE.Pressure, Title = "Pressure" });

            // Must be set before GetSetPointUnit and the PID and settings view models below, which
            // all read through Model.
            Model = model;

            PositionModes = new List<ModeItem<PositionModeE>>();
            PositionModes.Add(new ModeItem<PositionModeE> { Mode = PositionModeE.Percent, Title = "Percent [%]" });
            PositionModes.Add(new ModeItem<PositionModeE> { Mode = PositionModeE.Angle, Title = "Angle [°]" });
            PositionModes.Add(new ModeItem<PositionModeE> { Mode = PositionModeE.Absolute, Title = "Absolute [step]" });

            // Stores the channel unit into the preset's set-point unit only when one was found.
            Physics.UnitE unit = GetSetPointUnit();
            if (unit != Physics.UnitE.DimensionlessWithNoFactor)
            {
                OP_SetPointUnit = unit;
            }

            // The PID view model works on the preset's own PID object, so edits there change the
            // preset directly.
            PIDViewModel = new VMPID { OP_Model = Model.PresetStepMotor.PID };
            SettingsViewModel = new VMBasicInstrumentSettings(Model.Settings);
            SettingsViewModel.ShowConstantsTitle = false;
            SettingsViewModel.ShowConstants = false;
            SettingsViewModel.ShowChannelsTitle = false;
            // Passed as a string, which suggests a layout value; the shown code does not use it
            // further.
            PIDViewModel.OP_SetPointHeight = "0";

            // Each command takes only an execute delegate here, so no can-execute logic is
            // attached in this class.
            CommandSaveSerialNumber = new RelayCommand(this.ExecuteSaveSerialNumber);
            CommandClose = new RelayCommand(this.ExecuteClose);
            CommandForceInitialize = new RelayCommand(this.ExecuteForceInitialize);
            CommandZeroPosition = new RelayCommand(this.ExecuteZeroPosition);
            CommandApply = new RelayCommand(this.ExecuteApply);
        }

        /// <summary>
        /// Parsing happens before any port access, so a bad entry never reaches the device.
        /// </summary>
        private void ExecuteSaveSerialNumber()
        {
            int sn = -1;
            try
            {
                // Throws for empty, non-numeric or out-of-range text such as "12a" or
                // "99999999999"; all of these end in the error box and an early return, while
                // "4021" gives sn 4021.
                sn = Int32.Parse(OP_SerialNumber);
            }
            catch (Exception)
            {
                MessageBox.Show("Step motor serial number must be an integer value!",
                    "Step Motor - Serial number",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            // The result of the device call alone picks the success or failure message; the
            // displayed OP_SerialNumber is left as typed either way.
            if (ComStepMotor.SetSerialNumber(Model.SerialPort, sn))
            {
                MessageBox.Show(String.Format("Step motor serial number {0} successfully saved. Please reconnect step motor to update serial number in Gecko.",
                    sn),
                    "Step Motor - Serial number",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            else 
            {
                MessageBox.Show("Could not save step motor serial number. Please try again!",
                    "Step Motor - Serial number",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        private void ExecuteClose()
        {
            // Closing the dialog is signalled only through this property's change notification.
            DialogResult = true;
        }

        /// <summary>
        /// async void lets the command return immediately, and the work runs on a pool thread so
        /// the window stays responsive. OP_IsReady is false while it runs so bound controls can be
        /// disabled. An exception of the model call is dropped like a failed result, so OP_IsReady
        /// is set again and nothing is rethrown on the UI thread.
        /// </summary>
        private async void ExecuteForceInitialize() 
        {
            OP_IsReady = false;
            try
            {
                await Task.Run(() => Model.ForceInitialize());
            }
            catch (Exception)
            {
            }
            OP_IsReady = true;
        }

        /// <summary>
        /// Follows the same pattern as ExecuteForceInitialize, running the model's ZeroPosition on
        /// a pool thread and dropping any exception so OP_IsReady is always restored.
        /// </summary>
        private async void ExecuteZeroPosition()
        {
            OP_IsReady = false;
            try
            {
                await Task.Run(() => Model.ZeroPosition());
            }
            catch (Exception)
            {
            }
            OP_IsReady = true;
        }

        /// <summary>
        /// Runs the model's ForceInitialize on a pool thread with the same ready-flag handling as
        /// the other asynchronous commands; any exception is swallowed and OP_IsReady is set back
        /// to true afterwards.
        /// </summary>
        private async void ExecuteApply()
        {
            OP_IsReady = false;
            try
            {
                await Task.Run(() => Model.ForceInitialize());
            }
            catch (Exception)
            {
            }
            OP_IsReady = true;
        }
    }
}
