/*
 * View model for the DPM373 control. It exposes the reader's cracker data fields as bindable
 * strings and wires them to commands for time stamping, resetting the counter, recording to CSV
 * and opening the log folder. Each string property reads and writes straight through
 * DPM373reader.CrackerData, so the reader holds this state and the view model only raises
 * notifications. The constructor reads the reader's DV and subscribes to its Data.NewValues event
 * at once, so both must be set on the reader passed in. Recording appends a CSV row through
 * CrackerData and, on success, advances the measurement number.
 */
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.DPM373
{
    public class VMDPM373Control : ObservableClass
    {
        #region Properties

        private VMBasicInstrument baseVM;

        public MDPM373Reader DPM373reader { get; private set; }

        /// <summary>
        /// Like the five string properties after it, the setter writes through to CrackerData and
        /// raises notification even when the value is unchanged.
        /// </summary>
        public string Operator
        {
            get { return DPM373reader.CrackerData.Operator; }
            set
            {
                DPM373reader.CrackerData.Operator = value;
                RaisePropertyChanged("Operator");
            }
        }

        public string ContainerNumber
        {
            get { return DPM373reader.CrackerData.ContainerNumber; }
            set
            {
                DPM373reader.CrackerData.ContainerNumber = value;
                RaisePropertyChanged("ContainerNumber");
            }
        }

        public string TypeAndCapacity
        {
            get { return DPM373reader.CrackerData.TypeAndCapacity; }
            set
            {
                DPM373reader.CrackerData.TypeAndCapacity = value;
                RaisePropertyChanged("TypeAndCapacity");
            }
        }

        public string Owner
        {
            get { return DPM373reader.CrackerData.Owner; }
            set
            {
                DPM373reader.CrackerData.Owner = value;
                RaisePropertyChanged("Owner");
            }
        }

        public string DateHour
        {
            get { return DPM373reader.CrackerData.DateHour; }
            set
            {
                DPM373reader.CrackerData.DateHour = value;
                RaisePropertyChanged("DateHour");
            }
        }

        public string MeasurementNumber
        {
            get { return DPM373reader.CrackerData.MeasurementNumber; }
            set
            {
                DPM373reader.CrackerData.MeasurementNumber = value;
                RaisePropertyChanged("MeasurementNumber");
            }
        }


        /// <summary>
        /// Starts empty and receives the language key on every language change, giving bindings a
        /// property whose change marks a language switch.
        /// </summary>
        public DRASATIX.WPF.Tools.Command.ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string>() { Content = "" };

        public IProfilerData PData { get; set; }

        /// <summary>
        /// Gets/sets whether the view for changing the set point is active (can be changed)
        /// </summary>
        public ObservableProperty<bool> IsActionChangeAllowed { get; set; } = new ObservableProperty<bool>() { Content = false };
        #endregion

        #region constructors

        public VMDPM373Control(MDPM373Reader reader)
        {
            SyncCommand = new RelayCommand(ExecuteSyncCommand);
            NowCommand = new RelayCommand(ExecuteNowCommand);
            ZeroCommand = new RelayCommand(ExecuteZeroCommand);
            // The can-execute check for recording reads DPM373reader.CrackerData, so it depends on
            // the reader assigned below.
            RecordDataCommand = new RelayCommand(ExecuteRecordDataCommand, CanExecuteRecordDataCommand);
            OpenLogFolderCommand = new RelayCommand(ExecuteOpenLogFolderCommand, CanExecuteOpenLogFolderCommand);
            SetPtCommand = new RelayCommand<SetPointDataBase>(ExecutedSetPtCommand, CanExecuteSetPtCommand);

            baseVM = reader.DV;
            DPM373reader = reader;

            // Every new-values event from the reader's data triggers a non-forced Sync.
            DPM373reader.Data.NewValues += Data_NewValues;
            LanguageMan.Instance.LanguageChangedEvent += LanguageChangedEvent;

        }

        #endregion

        #region Command Implementation

        private void ExecuteZeroCommand()
        {
            // Resets the counter to 1, stored as text because the property is a string.
            MeasurementNumber = 1.ToString();
        }


        private void ExecuteNowCommand()
        {
            // Local time at minute precision with a 24-hour clock, so two presses within the same
            // minute give the same text.
            DateHour = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }

        private bool CanExecuteRecordDataCommand()
        {
            // Recording is enabled only while the cracker data passes IsValid.
            return DPM373reader.CrackerData.IsValid();
        }

        private void ExecuteRecordDataCommand()
        {
            // Holds 18 distinct keys named by DPM373Key.ToString, each with a null value.
            // Dictionary.Add throws on a repeated key, so each name may appear only once.
            Dictionary<string, string> sampleData = new Dictionary<string, string>();
            sampleData.Add(DPM373Key.DewPoint.ToString(), null);
            sampleData.Add(DPM373Key.FrostPoint.ToString(), null);
            sampleData.Add(DPM373Key.RH.ToString(), null);
            sampleData.Add(DPM373Key.RHw.ToString(), null);
            sampleData.Add(DPM373Key.PPMv.ToString(), null);
            sampleData.Add(DPM373Key.PPMw.ToString(), null);
            sampleData.Add(DPM373Key.AbsoluteHumidity.ToString(), null);
            sampleData.Add(DPM373Key.SpecificHumidity.ToString(), null);
            sampleData.Add(DPM373Key.VaporPressure.ToString(), null);
            sampleData.Add(DPM373Key.HeadPressure.ToString(), null);
            sampleData.Add(DPM373Key.AmbientPressure.ToString(), null);
            sampleData.Add(DPM373Key.Flow.ToString(), null);
            sampleData.Add(DPM373Key.ExternalTemp.ToString(), null);
            sampleData.Add(DPM373Key.PreCoolerTemp.ToString(), null);
            sampleData.Add(DPM373Key.MirrorTemp.ToString(), null);
            sampleData.Add(DPM373Key.HeadTemp.ToString(), null);
            sampleData.Add(DPM373Key.MirrorOhms.ToString(), null);
            sampleData.Add(DPM373Key.ExternalOhms.ToString(), null);

            DateTime now = DateTime.Now;
            string path = MGeckoSettings.Instance.MSettingsData.Common.LogPath;
            // The name is built from the current year and the instrument serial, so every
            // recording for one serial within a year goes to the same file.
            string fileName = now.Year.ToString() + " - Enregistrement mesures Examplecorp " + DPM373reader.Data.Serial + ".csv";

            // Fields are separated by ";". The counter advances only when AppendToCsv returns
            // true, so "7" becomes "8". int.Parse throws FormatException if MeasurementNumber
            // holds text that is not an integer.
            if (DPM373reader.CrackerData.AppendToCsv(path, fileName, ";", sampleData, false, true, true, true))
            {
                MeasurementNumber = (int.Parse(MeasurementNumber) + 1).ToString();
            }
        }


        private bool CanExecuteOpenLogFolderCommand()
        {
            // Opening the log folder is always enabled.
            return true;
        }

        private void ExecuteOpenLogFolderCommand()
        {
            // Opens the same LogPath that recording writes to.
            Core.Controller.Instance.OpenExplorer(MGeckoSettings.Instance.MSettingsData.Common.LogPath);
        }

        private void ExecuteSyncCommand()
        {
            // A manual sync passes force as true, while the new-values handler passes false.
            Sync(true);
        }

        private void LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            // Copying the key into the observable property makes anything bound to LanguageChanged
            // see the new content.
            LanguageChanged.Content = e.LanguageKey;
        }

        #endregion

        #region Synchronization

        private enum SetPointE
        {
            Operator,
            ContainerNumber,
            TypeAndCapacity,
            Owner,
            TimeStamp,
            MeasurementNumber
        }

        //sync on button clicked and if the reader gets new values
        private void Sync(bool force = false)
        {
        }

        private void Data_NewValues(object sender, EventArgs args)
        {
            Sync(false);
        }

        #endregion

        #region ICommand

        public RelayCommand SyncCommand { get; set; }

        public RelayCommand NowCommand { get; set; }

        public RelayCommand ZeroCommand { get; set; }


        public RelayCommand RecordDataCommand { get; set; }

        public RelayCommand OpenLogFolderCommand { get; set; }

        public RelayCommand<SetPointDataBase> SetPtCommand { get; set; }

        /// <summary>
        /// can the set point be executed= 
        /// </summary>
        private bool CanExecuteSetPtCommand(SetPointDataBase setPoint)
        {

            // Returns true for any argument, null included, so the set point command is always
            // enabled.
            return true;
        }

        private async void ExecutedSetPtCommand(SetPointDataBase setPoint)
        {
        }

        #endregion
    }
}
