/*
 * Holds the application's settings as one object made of parameter groups (common, instrument
 * units, T12, graph options and instrument corrections) that are read and written with the
 * settings. The common, units and T12 groups run Validate in their constructors, so a new object
 * starts with defaults, and each Validate returns true when it had to replace a value. Instrument
 * corrections are not built by the constructor: LoadInstrumentCorrections must be called, and
 * without a path it reads the folder from Common of the MGeckoSettings singleton, so that
 * singleton's settings must exist first. LogPathExtended and ProbeSharedBackupPath create folders
 * on disk when they are read.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using EldeTra.MVVM.Basic;
using NLog;
using System.IO;
using System.Collections.Generic;
using System.Activities.Presentation.PropertyEditing;
using DRASATIX.WPF.Tools.Physics;
using System.Windows;
using DRASATIX.WPF.Tools.Environment;

namespace EldeTra.MVVM.Settings
{
    /// <summary>
    /// Root settings object; only Common raises PropertyChanged when replaced, while the other
    /// groups are plain auto-properties and notify no one when swapped.
    /// </summary>
    [Serializable]
    public class MSettingsData : INotifyPropertyChanged
    {
        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribers out of binary
        /// serialization, so listeners are not written out or restored with the settings.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private CommonParameters _common;

        public CommonParameters Common
        {
            get => _common;
            set
            {
                _common = value;
                OnPropertyChanged();
            }
        }
        public InstrumentsGeneralParameters InstrumentsGeneral { get; set; }
        public T12Parameters T12 { get; set; }
        public SettingsInstrumentCorrection InstrumentCorrection { get; set; }
        public GraphOptionsParameters GraphOptions { get; set; }

        /// <summary>
        /// Fills every group except InstrumentCorrection, which stays null until
        /// LoadInstrumentCorrections runs.
        /// </summary>
        public MSettingsData()
        {
            Common = new CommonParameters();
            InstrumentsGeneral = new InstrumentsGeneralParameters();
            T12 = new T12Parameters();
            GraphOptions = new GraphOptionsParameters();
        }

        /// <summary>
        /// A null path makes the correction constructor fall back to the singleton's
        /// Common.InstrumentCorrectionPath, not this object's Common.
        /// </summary>
        public void LoadInstrumentCorrections(string instrumentCorrectionPath = null)
        {
            InstrumentCorrection = new SettingsInstrumentCorrection(instrumentCorrectionPath);
        }

        /// <summary>
        /// Uses the non-short-circuit OR so all three groups are validated and get their defaults
        /// even after one has reported a change; the result is true if any group changed something.
        /// GraphOptions is not included.
        /// </summary>
        public bool Validate()
        {
            var result = false;
            result |= Common.Validate();
            result |= InstrumentsGeneral.Validate();
            result |= T12.Validate();

            return result;
        }

        /// <summary>
        /// Version hooks for stored settings; every implementation shown only shows a message box
        /// and returns false.
        /// </summary>
        private interface IVersionControl
        {
            bool IsLatest(int version);
            bool Transform();
        }

        /// <summary>
        /// List of correction records loaded from the files of one folder, with lookups by serial
        /// number or by instrument.
        /// </summary>
        [Serializable]
        public class SettingsInstrumentCorrection : IVersionControl
        {
            private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

            public bool IsLatest(int version)
            {
                MessageBox.Show("SettingsInstrumentCorrection: Method \"bool IsLatest(int version)\" not implemented");
                return false;
            }
            public bool Transform()
            {
                MessageBox.Show("SettingsInstrumentCorrection: Method \"bool SettingsInstrumentCorrection.Transform()\" not implemented");
                return false;
            }

            public List<MSettingsInstrumentCorrection> Corrections { get; set; }

            /// <summary>
            /// Reads the folder once at construction; later file changes are seen only if
            /// LoadInstrumentCorrections builds a new instance.
            /// </summary>
            public SettingsInstrumentCorrection(string instrumentCorrectionPath = null)
            {
                instrumentCorrectionPath = (instrumentCorrectionPath == null) ? MGeckoSettings.Instance.MSettingsData.Common.InstrumentCorrectionPath : instrumentCorrectionPath;
                Corrections = new List<MSettingsInstrumentCorrection>();

                try
                {
                    // A missing or unreadable folder throws here, the catch below swallows it, and
                    // Corrections stays empty.
                    foreach (var correctionFilename in Directory.EnumerateFiles(instrumentCorrectionPath))
                    {
                        // Takes the text after the last backslash as the file name, so only
                        // backslash-separated paths are split this way.
                        var filenameOnly = correctionFilename.Substring(correctionFilename.LastIndexOf("\\") + 1);
                        var correction = new MSettingsInstrumentCorrection();
                        // Cuts at the first dot, e.g. "AB_12_X.xml" becomes "AB_12_X". A name with
                        // no dot makes Substring throw, which ends the whole loop in the catch and
                        // leaves the remaining files unread.
                        filenameOnly = filenameOnly.Substring(0, filenameOnly.IndexOf("."));
                        var tokens = filenameOnly.Split('_');
                        // Only names with exactly three underscore-separated parts are loaded,
                        // e.g. "AB_12_X" gives three tokens and passes, while "AB_12" is skipped.
                        if (tokens.Length == 3 && filenameOnly.Length > 3)
                        {
                            // The file path is rebuilt from the folder and the three tokens by
                            // GetFullPath instead of reusing the enumerated name, so the
                            // deserialized file is the one that name maps to.
                            correction = MSettingsInstrumentCorrection.Deserialize(MSettingsInstrumentCorrection.GetFullPath(instrumentCorrectionPath, tokens[0], tokens[1], tokens[2]));
                            Corrections.Add(correction);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors go only to the console, so a failed load shows up as a short or empty
                    // Corrections list.
                    Console.WriteLine(ex.Message);
                }
            }

            /// <summary>
            /// Returns a new list of corrections whose SN equals serial by ordinal string
            /// comparison; empty if none match.
            /// </summary>
            public List<MSettingsInstrumentCorrection> GetCorrections(string serial)
            {
                List<MSettingsInstrumentCorrection> tmp = new List<MSettingsInstrumentCorrection>();

                foreach (var tmp2 in Corrections)
                {
                    if (tmp2.SN == serial)
                    {
                        tmp.Add(tmp2);
                    }
                }

                return tmp;
            }

            /// <summary>
            /// Matches on both the reader's communication Id against InstrumentType and its serial
            /// against SN. It reads the corrections of the singleton's settings, not of this
            /// instance.
            /// </summary>
            public List<MSettingsInstrumentCorrection> Filter(MBasicInstrumentReader basicReader)
            {
                List<MSettingsInstrumentCorrection> tmp2 = new List<MSettingsInstrumentCorrection>();
                foreach (var item in MGeckoSettings.Instance.MSettingsData.InstrumentCorrection.Corrections)
                {
                    if (basicReader.ConcreteComm.Communication.Id == item.InstrumentType && basicReader.ConcreteComm.Serial == item.SN)
                    {
                        tmp2.Add(item);
                    }
                }
                return tmp2;
            }
        }

        /// <summary>
        /// Chart axis settings: one X axis plus one entry per Y axis in YAxes.
        /// </summary>
        [Serializable]
        public class GraphOptionsParameters : IVersionControl
        {
            public bool IsLatest(int version)
            {
                MessageBox.Show("GraphOptionsParameters: Method \"bool IsLatest(int version)\" not implemented");
                return false;
            }
            public bool Transform()
            {
                MessageBox.Show("GraphOptionsParameters: Method \"bool SettingsInstrumentCorrection.Transform()\" not implemented");
                return false;
            }

            public enum ScaleModeE
            {
                AutoScale,
                FixScale,
                FixedRange
            }

            public enum YAxisE
            {
                Y1Axis,
                Y2Axis
            }

            /// <summary>
            /// X axis defaults: auto scale, TimeWindowInMin 3, TimeWindowInSec 30, GapInPercent 10,
            /// Hysteresis 5.
            /// </summary>
            [Serializable]
            public class MXAxis
            {
                public ScaleModeE ScaleMode { get; set; }
                public int TimeWindowInMin { get; set; }
                public int TimeWindowInSec { get; set; }
                public int GapInPercent { get; set; }
                public int Hysteresis { get; set; }

                public MXAxis()
                {
                    ScaleMode = ScaleModeE.AutoScale;
                    TimeWindowInMin = 3;
                    TimeWindowInSec = 30;
                    GapInPercent = 10;
                    Hysteresis = 5;
                }
            }

            /// <summary>
            /// Y axis defaults: auto scale, Minimum 0, Maximum 1.2, Range 1.0, Hysteresis 0.8,
            /// half-range hysteresis off.
            /// </summary>
            [Serializable]
            public class MYAxis
            {
                public YAxisE Type { get; set; }
                public ScaleModeE ScaleMode { get; set; }
                public double Minimum { get; set; }
                public double Maximum { get; set; }
                public double Range { get; set; }
                public double Hysteresis { get; set; }
                public bool UseHalfRangeHysteresis { get; set; }

                public MYAxis(YAxisE type)
                {
                    Type = type;
                    ScaleMode = ScaleModeE.AutoScale;
                    Minimum = 0;
                    Maximum = 1.2;
                    Range = 1.0;
                    Hysteresis = 0.8;
                    UseHalfRangeHysteresis = false;
                }
            }

            public MXAxis XAxis { get; set; }

            public Dictionary<YAxisE, MYAxis> YAxes { get; set; }

            /// <summary>
            /// Adds exactly one axis for each YAxisE value, so YAxes[Y1Axis] and YAxes[Y2Axis]
            /// exist after construction; Add would throw if a key were added twice.
            /// </summary>
            public GraphOptionsParameters()
            {
                XAxis = new MXAxis();
                YAxes = new Dictionary<YAxisE, MYAxis>();
                YAxes.Add(YAxisE.Y1Axis, new MYAxis(YAxisE.Y1Axis));
                YAxes.Add(YAxisE.Y2Axis, new MYAxis(YAxisE.Y2Axis));
            }

            /// <summary>
            /// Checks nothing and always reports no change.
            /// </summary>
            public bool Validate()
            {
                return false;
            }
        }

        /// <summary>
        /// General paths, timing and display settings, with a Validate that fills empty or
        /// out-of-range values with defaults.
        /// </summary>
        [Serializable]
        public class CommonParameters : INotifyPropertyChanged, IVersionControl
        {
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(
            [CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }


            public bool IsLatest(int version)
            {
                MessageBox.Show("CommonParameters: Method \"bool IsLatest(int version)\" not implemented");
                return false;
            }
            public bool Transform()
            {
                MessageBox.Show("CommonParameters: Method \"bool SettingsInstrumentCorrection.Transform()\" not implemented");
                return false;
            }

            public enum AverageStddevModeE
            {
                UseNumOfSamples = 0,
                Use1Minute = 1,
                Use5Minutes = 2,
                Use10Minutes = 3,
                Use15Minutes = 4,
                Use30Minutes = 5,
                Use60Minutes = 6
            }
            public string InstrumentCorrectionPath { get; set; }
            public string InstrumentConfigBackupDirectory { get; set; }

            public string LogPath { get; set; }
            /// <summary>
            /// Not stored with the settings, so a custom log extension lasts only for the current
            /// run: it is static, like the start time, and so also outlives reading the settings back.
            /// </summary>
            [XmlIgnore]
            public string LogPathCustomExtension
            {
                get => _logPathCustomExtension;
                set => _logPathCustomExtension = value;
            }
            static private string _logPathCustomExtension;
            /// <summary>
            /// DateTime.MinValue marks the time as not yet taken. The field is static, so every
            /// instance and every copy produced by Clone shares one run timestamp.
            /// </summary>
            static private DateTime startupDateTime = DateTime.MinValue;
            /// <summary>
            /// Resets the run timestamp, so the next read of LogPathExtended names and creates a
            /// new folder.
            /// </summary>
            public void UpdateStartupDateTime()
            {
                startupDateTime = DateTime.Now;
            }
            [XmlIgnore]
            public string LogPathExtended
            {
                get
                {
                    // The folder name always starts with "EldeTra_"; the custom extension, if set,
                    // replaces the timestamp rather than adding to it.
                    var result = Path.Combine(LogPath, "EldeTra_");
                    if (!string.IsNullOrEmpty(LogPathCustomExtension))
                    {
                        result += LogPathCustomExtension;
                    }
                    else
                    {
                        // The timestamp is taken lazily on first read and then kept, so repeated
                        // reads in one run return the same folder.
                        if (startupDateTime == DateTime.MinValue)
                        {
                            startupDateTime = DateTime.Now;
                        }

                        // Gives a name like LogPath\EldeTra_ followed by eight date digits, a dash
                        // and six time digits; with extension "TestA" it would be
                        // LogPath\EldeTra_TestA.
                        result += startupDateTime.ToString("yyyyMMdd-HHmmss");
                    }
                    // Every read ensures the folder exists, so the getter has a disk side effect
                    // and can throw if LogPath cannot be written.
                    if (!Directory.Exists(result))
                    {
                        Directory.CreateDirectory(result);
                    }
                    return result;
                }
            }

            public string LanguagePath { get; set; }
            public AverageStddevModeE AverageStddevMode
            {
                get => _averageStddevMode;
                set
                {
                    _averageStddevMode = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The field initializer runs before the constructor body, so Validate already sees
            /// Use15Minutes and the default 15-minute mode holds unless settings that are read back
            /// change it.
            /// </summary>
            private AverageStddevModeE _averageStddevMode = AverageStddevModeE.Use15Minutes;
            public bool SuppressLogPathDialogAtStartup { get; set; }
            public bool OpenInFullSizeMode { get; set; } = true;
            public double ReadFromInstrumentInS { get; set; }
            public int WriteToLogInS { get; set; }
            public int WriteToReportInS { get; set; }
            public int Size { get; set; }
            public int ReadTimeLimitInS { get; set; }
            public int NrOfSignificantDigitsActual { get; set; }
            public int NrOfSignificantDigitsAverage { get; set; }
            public int NrOfSignificantDigitsStdDev { get; set; }

            /// <summary>
            /// On a new object all numbers are 0, so Validate replaces them with defaults, except
            /// ReadFromInstrumentInS, which stays 0 because only negatives are replaced.
            /// </summary>
            public CommonParameters()
            {
                Validate();
            }

            /// <summary>
            /// Each check replaces an empty or out-of-range value with a default and sets result;
            /// the return is true if at least one value was replaced.
            /// </summary>
            public bool Validate()
            {
                var result = false;

                // LogPath must name an existing folder; otherwise it points to the datalog folder
                // under the application directory, which is not created here.
                if (string.IsNullOrEmpty(LogPath) || !Directory.Exists(LogPath))
                {
                    LogPath = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\datalog\\";
                    result = true;
                }

                if (string.IsNullOrEmpty(LanguagePath) || !File.Exists(LanguagePath))
                {
                    LanguagePath = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\language\\Gecko_English.lng";
                    result = true;
                }

                // Only emptiness is checked here; a non-empty but missing folder is kept and later
                // yields an empty correction list.
                if (string.IsNullOrEmpty(InstrumentCorrectionPath))
                {
                    InstrumentCorrectionPath = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\Instrument\\";
                    result = true;
                }

                // Prefers a fixed folder if it exists; otherwise uses a Backup folder under the
                // application directory and creates it.
                if (string.IsNullOrEmpty(InstrumentConfigBackupDirectory))
                {
                    string lab = @"N:\LABOR\Instrument Settings";
                    if (Directory.Exists(lab))
                    {
                        InstrumentConfigBackupDirectory = lab;
                    }
                    else
                    {
                        InstrumentConfigBackupDirectory = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\Backup\\";
                        if (!Directory.Exists(InstrumentConfigBackupDirectory))
                        {
                            Directory.CreateDirectory(InstrumentConfigBackupDirectory);
                        }
                    }
                    result = true;
                }

                // Zero passes this check; only negative read intervals are reset to 5.
                if (ReadFromInstrumentInS < 0)
                {
                    ReadFromInstrumentInS = 5;
                    result = true;
                }

                if (WriteToLogInS <= 0)
                {
                    WriteToLogInS = 10;
                    result = true;
                }

                // A non-positive report interval becomes -1, which still fails this check, so with
                // that value every Validate call reports a change.
                if (WriteToReportInS <= 0)
                {
                    WriteToReportInS = -1;
                    result = true;
                }

                if (Size <= 0)
                {
                    Size = 200;
                    result = true;
                }

                if (ReadTimeLimitInS <= 0)
                {
                    ReadTimeLimitInS = 15;
                    result = true;
                }

                if (NrOfSignificantDigitsActual <= 0)
                {
                    NrOfSignificantDigitsActual = 5;
                    result = true;
                }
                if (NrOfSignificantDigitsAverage <= 0)
                {
                    NrOfSignificantDigitsAverage = 5;
                    result = true;
                }
                if (NrOfSignificantDigitsStdDev <= 0)
                {
                    NrOfSignificantDigitsStdDev = 5;
                    result = true;
                }

                return result;
            }

            /// <summary>
            /// Shallow copy: strings are shared, the static log extension and timestamp stay
            /// common, and the copy starts with the same PropertyChanged subscribers as the
            /// original.
            /// </summary>
            public CommonParameters Clone()
            {
                return (CommonParameters)MemberwiseClone();
            }
        }

        /// <summary>
        /// Display units per measured quantity; a unit equal to DimensionlessWithNoFactor counts as
        /// unset.
        /// </summary>
        [Serializable]
        public class InstrumentsGeneralParameters
        {
            public bool IsLatest(int version)
            {
                MessageBox.Show("InstrumentsGeneralParameters: Method \"bool IsLatest(int version)\" not implemented");
                return false;
            }
            public bool Transform()
            {
                MessageBox.Show("InstrumentsGeneralParameters: Method \"bool SettingsInstrumentCorrection.Transform()\" not implemented");
                return false;
            }

            public Physics.UnitE TemperatureUnit { get; set; }
            public Physics.UnitE PressureUnit { get; set; }
            public Physics.UnitE FlowUnit { get; set; }
            public Physics.UnitE AbsHumidityUnit { get; set; }
            public Physics.UnitE CurrentUnit { get; set; }
            public Physics.UnitE VoltageUnit { get; set; }
            public Physics.UnitE DimensionlessUnit { get; set; }

            public InstrumentsGeneralParameters()
            {
                Validate();
            }

            public bool Validate()
            {
                var result = false;

                // Each unset unit gets its own default, e.g. temperature becomes Celsius and
                // pressure hectopascal; only that exact value is replaced, and any other unit,
                // even one from the wrong quantity, is kept.
                if (TemperatureUnit == Physics.UnitE.DimensionlessWithNoFactor)
                {
                    TemperatureUnit = Physics.UnitE.TemperatureInCelsius;
                    result = true;
                }
                if (PressureUnit == Physics.UnitE.DimensionlessWithNoFactor)
                {
                    PressureUnit = Physics.UnitE.PressureInHectoPascal;
                    result = true;
                }
                if (FlowUnit == Physics.UnitE.DimensionlessWithNoFactor)
                {
                    FlowUnit = Physics.UnitE.FlowInLitersPerMinute;
                    result = true;
                }
                if (AbsHumidityUnit == Physics.UnitE.DimensionlessWithNoFactor)
                {
                    AbsHumidityUnit = Physics.UnitE.AbsHumidityInGrammPerMeters3;
                    result = true;
                }
                if (DimensionlessUnit == Physics.UnitE.DimensionlessWithNoFactor)
                {
                    DimensionlessUnit = Physics.UnitE.DimensionlessInPPM;
                    result = true;
                }
                if (CurrentUnit == Physics.UnitE.DimensionlessWithNoFactor)
                {
                    CurrentUnit = Physics.UnitE.CurrentInMilliAmperes;
                    result = true;
                }
                if (VoltageUnit == Physics.UnitE.DimensionlessWithNoFactor)
                {
                    VoltageUnit = Physics.UnitE.VoltageInVolts;
                    result = true;
                }

                return result;
            }

            /// <summary>
            /// Shallow copy; the units are value types, so the copy is independent of the original.
            /// </summary>
            public InstrumentsGeneralParameters Clone()
            {
                return (InstrumentsGeneralParameters)MemberwiseClone();
            }
        }

        /// <summary>
        /// T12 probe paths; the attributes on the properties label them for a property grid, and
        /// the two folder paths use a folder browser editor.
        /// </summary>
        [Serializable]
        public class T12Parameters
        {
            public bool IsLatest(int version)
            {
                MessageBox.Show("T12Parameters: Method \"bool IsLatest(int version)\" not implemented");
                return false;
            }
            public bool Transform()
            {
                MessageBox.Show("T12Parameters: Method \"bool SettingsInstrumentCorrection.Transform()\" not implemented");
                return false;
            }

            [Category("T12")]
            [DisplayName("Probe import path")]
            [Editor(typeof(FolderBrowserEditor), typeof(PropertyValueEditor))]
            public string ProbeImportPath { get; set; }

            [Category("T12")]
            [DisplayName("Probe shared path")]
            [Editor(typeof(FolderBrowserEditor), typeof(PropertyValueEditor))]
            public string ProbeSharedPath { get; set; }

            /// <summary>
            /// Read-only and derived: returns ProbeSharedPath\Backup, creating it on read, or null
            /// when the shared path is empty or does not exist.
            /// </summary>
            [Category("T12")]
            [DisplayName("Probe shared backup path")]
            public string ProbeSharedBackupPath
            {
                get
                {
                    if (!string.IsNullOrEmpty(ProbeSharedPath))
                    {
                        if (Directory.Exists(ProbeSharedPath))
                        {
                            var result = Path.Combine(ProbeSharedPath, "Backup");
                            if (!Directory.Exists(result))
                            {
                                Directory.CreateDirectory(result);
                            }
                            return result;
                        }
                    }
                    return null;
                }
            }

            public T12Parameters()
            {
                Validate();
            }

            public bool Validate()
            {
                var result = false;

                if (string.IsNullOrEmpty(ProbeImportPath))
                {
                    ProbeImportPath = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory;
                    result = true;
                }
                // An empty shared path is allowed. A non-empty one that does not exist when
                // Validate runs is cleared to "", so it is lost even if the folder appears later.
                if (!string.IsNullOrEmpty(ProbeSharedPath))
                {
                    if (!Directory.Exists(ProbeSharedPath))
                    {
                        ProbeSharedPath = "";
                        result = true;
                    }
                }

                return result;
            }

            /// <summary>
            /// Shallow copy of the two path strings; the backup path is recomputed from the copy's
            /// ProbeSharedPath.
            /// </summary>
            public T12Parameters Clone()
            {
                return (T12Parameters)MemberwiseClone();
            }
        }
    }
}
