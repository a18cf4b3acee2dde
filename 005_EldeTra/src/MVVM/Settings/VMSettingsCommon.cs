/*
 * Backs a settings page for the application-wide options. The outer view model exposes one
 * PropertyControlData, which exposes one CommonParameters object whose properties carry category,
 * display name and, for three path properties, editor attributes for a property editor.
 * CommonParameters copies its values from the shared settings singleton when it is constructed and
 * copies them back only when Save is called. Edits therefore stay local until Save, and calling
 * Load again discards them. Every property setter raises a change notification under the
 * property's own name.
 */
using EldeTra.MVVM.TB;
using DRASATIX.WPF.Tools.Command;
using System;
using System.ComponentModel;
using System.Linq;
using EldeTra.MVVM.Basic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using DRASATIX.WPF.Tools.File;
using NLog;
using System.Windows.Markup;
using System.Activities.Presentation.PropertyEditing;

namespace EldeTra.MVVM.Settings
{
    #region Viewmodel
    /// <summary>
    /// This class connects all needed properties with the the *.xaml-GUI
    /// </summary>
    public class VMSettingsCommon : ObservableClass
    {       
        /// <summary>
        /// Set directly in the constructor, so no change notification fires for the first instance.
        /// </summary>
        private PropertyControlData _propertyControlData;
        /// <summary>
        /// The notification name is a string literal matching the property name, so renaming the
        /// property means renaming the literal too.
        /// </summary>
        public PropertyControlData PropertyCtrlData
        {
            get { return _propertyControlData; }
            set
            {
                _propertyControlData = value;
                RaisePropertyChanged("PropertyCtrlData");
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public VMSettingsCommon()
        {
            // Building PropertyControlData builds CommonParameters, which loads from the shared
            // settings at once. The settings singleton must therefore be usable before this view
            // model is created.
            _propertyControlData = new PropertyControlData();
        }

        /// <summary>
        /// This class connects all needed properties with the PropertyControl
        /// </summary>
        public class PropertyControlData : ObservableClass
        {
            /// <summary>
            /// Bindings must use this exact property name, which also appears as the notification
            /// string.
            /// </summary>
            private CommonParameters _commonParametes;          
            public CommonParameters CommonParametes
            {
                get { return _commonParametes; }
                set
                {
                    _commonParametes = value;
                    RaisePropertyChanged("CommonParametes");
                }
            }

            /// <summary>
            /// Default constructor
            /// </summary>
            public PropertyControlData()
            {
                // Assigned through the property, so a notification is raised even during
                // construction.
                CommonParametes = new CommonParameters();
            }

            public class CommonParameters : ObservableClass
            {
                /// <summary>
                /// Each field below backs one property and holds the edited value until Save copies
                /// it into the shared settings.
                /// </summary>
                private bool _suppressLogPathDialogAtStartup;
                /// <summary>
                /// Category and DisplayName group and label the property in the editor. The setter
                /// raises a notification even when the new value equals the old one.
                /// </summary>
                [CategoryAttribute("Application"), DisplayName("Suppress log path dialog at startup")]
                public bool SuppressLogPathDialogAtStartup
                {
                    get { return _suppressLogPathDialogAtStartup; }
                    set
                    {
                        _suppressLogPathDialogAtStartup = value;
                        RaisePropertyChanged("SuppressLogPathDialogAtStartup");
                    }
                }

                private string _languagePath;
                /// <summary>
                /// The editor attribute attaches a file browser as value editor. The chosen text is
                /// stored as given, with no check that the file exists.
                /// </summary>
                [CategoryAttribute("Application"), DisplayName("Language file (full path)"), EditorAttribute(typeof(FileBrowserEditor), typeof(PropertyValueEditor))]
                public string LanguagePath
                {
                    get { return _languagePath; }
                    set
                    {
                        _languagePath = value;
                        RaisePropertyChanged("LanguagePath");
                    }
                }

                /// <summary>
                /// Shown as the temporary log path extension, but loaded from and saved to
                /// LogPathCustomExtension in the shared settings.
                /// </summary>
                private string _temporaryLogPathExtension;
                [CategoryAttribute("Application"), DisplayName("Temporary log path extension")]
                public string TemporaryLogPathExtension
                {
                    get { return _temporaryLogPathExtension; }
                    set
                    {
                        _temporaryLogPathExtension = value;
                        RaisePropertyChanged("TemporaryLogPathExtension");
                    }
                }

                private bool _openInFullSizeMode;
                [CategoryAttribute("Application"), DisplayName("Open in full size mode")]
                public bool OpenInFullSizeMode
                {
                    get { return _openInFullSizeMode; }
                    set
                    {
                        _openInFullSizeMode = value;
                        RaisePropertyChanged("OpenInFullSizeMode");
                    }
                }

                private string _instrumentCorrectionPath;
                /// <summary>
                /// This is the same setting MSettingsInstrumentCorrection reads to build its file
                /// paths, but it only reaches there once Save has copied it back.
                /// </summary>
                [CategoryAttribute("Application"), DisplayName("Path to instrument correction files"), EditorAttribute(typeof(FolderBrowserEditor), typeof(PropertyValueEditor))]
                public string InstrumentCorrectionPath
                {
                    get { return _instrumentCorrectionPath; }
                    set
                    {
                        _instrumentCorrectionPath = value;
                        RaisePropertyChanged("InstrumentCorrectionPath");
                    }
                }

                private string _instrumentConfigBackupDirectory;
                /// <summary>
                /// Edited with a folder browser and stored as a plain string without validation.
                /// </summary>
                [CategoryAttribute("Application"), DisplayName("Path to instrument config files (backup)"), EditorAttribute(typeof(FolderBrowserEditor), typeof(PropertyValueEditor))]
                public string InstrumentConfigBackupDirectory
                {
                    get { return _instrumentConfigBackupDirectory; }
                    set
                    {
                        _instrumentConfigBackupDirectory = value;
                        RaisePropertyChanged("InstrumentConfigBackupDirectory");
                    }
                }

                /// <summary>
                /// The only interval held as a double, so fractional seconds such as 0.5 can be
                /// entered. The two write intervals below are whole seconds.
                /// </summary>
                private double _readFromInstrumentInS;
                [CategoryAttribute("Intervals"), DisplayName("Read from instrument [s]")]
                public double ReadFromInstrumentInS
                {
                    get { return _readFromInstrumentInS; }
                    set 
                    { 
                        _readFromInstrumentInS = value; 
                        RaisePropertyChanged("ReadFromInstrumentInS"); 
                    }
                }

                /// <summary>
                /// No range is enforced here, so zero or negative values pass through to the shared
                /// settings on Save.
                /// </summary>
                private int _writeToLogInS;
                [CategoryAttribute("Intervals"), DisplayName("Write to log [s]")]
                public int WriteToLogInS
                {
                    get { return _writeToLogInS; }
                    set 
                    { 
                        _writeToLogInS = value; 
                        RaisePropertyChanged("WriteToLogInS"); 
                    }
                }

                private int _writeToReportInS;
                [CategoryAttribute("Intervals"), DisplayName("Write to report [s]")]
                public int WriteToReportInS
                {
                    get { return _writeToReportInS; }
                    set 
                    { 
                        _writeToReportInS = value; 
                        RaisePropertyChanged("WriteToReportInS"); 
                    }
                }

                /// <summary>
                /// Shown under the Sampling category with the plain label Size.
                /// </summary>
                private int _size;
                [CategoryAttribute("Sampling"), DisplayName("Size")]
                public int Size
                {
                    get { return _size; }
                    set 
                    { 
                        _size = value; 
                        RaisePropertyChanged("Size"); 
                    }
                }

                /// <summary>
                /// Whole seconds, kept in the Sampling category next to Size.
                /// </summary>
                private int _readTimeLimitInS;
                [CategoryAttribute("Sampling"), DisplayName("Read time limit [s]")]
                public int ReadTimeLimitInS
                {
                    get { return _readTimeLimitInS; }
                    set 
                    {
                        _readTimeLimitInS = value; 
                        RaisePropertyChanged("ReadTimeLimitInS"); 
                    }
                }

                /// <summary>
                /// The three digit counts for actual, average and standard deviation values are
                /// independent ints with no bounds applied here.
                /// </summary>
                private int _nrOfSignificantDigitsActual;
                [CategoryAttribute("Presentation"), DisplayName("Number of significant digits (actual values)")]
                public int NrOfSignificantDigitsActual
                {
                    get { return _nrOfSignificantDigitsActual; }
                    set 
                    { 
                        _nrOfSignificantDigitsActual = value; 
                        RaisePropertyChanged("NrOfSignificantDigitsActual"); 
                    }
                }

                private int _nrOfSignificantDigitsAverage;
                [CategoryAttribute("Presentation"), DisplayName("Number of significant digits (average values)")]
                public int NrOfSignificantDigitsAverage
                {
                    get { return _nrOfSignificantDigitsAverage; }
                    set 
                    {
                        _nrOfSignificantDigitsAverage = value; 
                        RaisePropertyChanged("NrOfSignificantDigitsAverage"); 
                    }
                }

                private int _nrOfSignificantDigitsStdDev;
                [CategoryAttribute("Presentation"), DisplayName("Number of significant digits (standard deviation)")]
                public int NrOfSignificantDigitsStdDev
                {
                    get { return _nrOfSignificantDigitsStdDev; }
                    set 
                    { 
                        _nrOfSignificantDigitsStdDev = value; 
                        RaisePropertyChanged("NrOfSignificantDigitsStdDev"); 
                    }
                }

                /// <summary>
                /// Held as text. Load fills it from the enum and Save parses it back, so it must
                /// stay a valid member name of AverageStddevModeE.
                /// </summary>
                private string _averageStddevMode;
                [CategoryAttribute("Presentation"), DisplayName("Average and standard deviation mode")]
                public string AverageStddevMode
                {
                    get { return _averageStddevMode; }
                    set 
                    { 
                        _averageStddevMode = value; 
                        RaisePropertyChanged("AverageStddevMode"); 
                    }
                }

                /// <summary>
                /// Every new instance starts as a snapshot of the shared settings at construction
                /// time.
                /// </summary>
                public CommonParameters()
                {
                    Load();
                }

                /// <summary>
                /// Copies each shared value into the matching property, raising one notification
                /// per property.
                /// </summary>
                public void Load()
                {
                    SuppressLogPathDialogAtStartup      = MGeckoSettings.Instance.MSettingsData.Common.SuppressLogPathDialogAtStartup;
                    LanguagePath                        = MGeckoSettings.Instance.MSettingsData.Common.LanguagePath;
                    TemporaryLogPathExtension           = MGeckoSettings.Instance.MSettingsData.Common.LogPathCustomExtension;
                    OpenInFullSizeMode                  = MGeckoSettings.Instance.MSettingsData.Common.OpenInFullSizeMode;
                    InstrumentCorrectionPath            = MGeckoSettings.Instance.MSettingsData.Common.InstrumentCorrectionPath;
                    InstrumentConfigBackupDirectory     = MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory;
                    ReadFromInstrumentInS               = MGeckoSettings.Instance.MSettingsData.Common.ReadFromInstrumentInS;
                    WriteToLogInS                       = MGeckoSettings.Instance.MSettingsData.Common.WriteToLogInS;
                    WriteToReportInS                    = MGeckoSettings.Instance.MSettingsData.Common.WriteToReportInS;
                    Size                                = MGeckoSettings.Instance.MSettingsData.Common.Size;
                    ReadTimeLimitInS                    = MGeckoSettings.Instance.MSettingsData.Common.ReadTimeLimitInS;
                    NrOfSignificantDigitsActual         = MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsActual;
                    NrOfSignificantDigitsAverage        = MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsAverage;
                    NrOfSignificantDigitsStdDev         = MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsStdDev;
                    // Enum ToString gives the member name, or the number as text for a value that
                    // has no named member.
                    AverageStddevMode                   = MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode.ToString();
                }

                /// <summary>
                /// Writes only into the in-memory shared settings object; nothing in this method
                /// writes a file.
                /// </summary>
                public void Save()
                {
                    MGeckoSettings.Instance.MSettingsData.Common.SuppressLogPathDialogAtStartup     = SuppressLogPathDialogAtStartup;
                    MGeckoSettings.Instance.MSettingsData.Common.LanguagePath                       = LanguagePath;
                    // Reverse of the renamed mapping in Load: the local TemporaryLogPathExtension
                    // goes to LogPathCustomExtension.
                    MGeckoSettings.Instance.MSettingsData.Common.LogPathCustomExtension             = TemporaryLogPathExtension;
                    MGeckoSettings.Instance.MSettingsData.Common.OpenInFullSizeMode                 = OpenInFullSizeMode;
                    MGeckoSettings.Instance.MSettingsData.Common.InstrumentCorrectionPath           = InstrumentCorrectionPath;
                    MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory    = InstrumentConfigBackupDirectory;
                    MGeckoSettings.Instance.MSettingsData.Common.ReadFromInstrumentInS              = ReadFromInstrumentInS;
                    MGeckoSettings.Instance.MSettingsData.Common.WriteToLogInS                      = WriteToLogInS;
                    MGeckoSettings.Instance.MSettingsData.Common.WriteToReportInS                   = WriteToReportInS;
                    MGeckoSettings.Instance.MSettingsData.Common.Size                               = Size;
                    MGeckoSettings.Instance.MSettingsData.Common.ReadTimeLimitInS                   = ReadTimeLimitInS;
                    MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsActual        = NrOfSignificantDigitsActual;
                    MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsAverage       = NrOfSignificantDigitsAverage;
                    MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsStdDev        = NrOfSignificantDigitsStdDev;
                    // Enum.Parse is case-sensitive and throws for a null or unknown name. Because
                    // this line runs last, all fields above are already written when it throws.
                    MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode                  = (MSettingsData.CommonParameters.AverageStddevModeE)Enum.Parse(typeof(MSettingsData.CommonParameters.AverageStddevModeE), AverageStddevMode);
                }
            }
        }
    }
    #endregion
}
