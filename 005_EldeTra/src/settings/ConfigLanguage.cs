/*
 * Supplies the program's user-interface texts from a key/value configuration split into six named
 * sections, with English texts built in. Load creates a fresh Config, registers every section and
 * key with its English text, copies each default into the current value and then asks the Config
 * to read the file. The six public getters all call GetText. GetText picks the section from a
 * SectionType member and falls back to the key itself when no text is found, adding a marker to
 * either result when the controller's DebugLanguage flag is set. The shared static config field is
 * null until Load runs. SaveConfig writes the current values, and CreateStdFile writes the
 * built-in texts.
 */
using System;
using EldeTra.Configuration.ZenmeLia;
using EldeTra.Core;
using NLog;
namespace EldeTra.settings
{
    /// <summary>
    /// Every member that holds state or does work is static and uses the one config field, so all
    /// callers share one loaded set of texts, and a second Load replaces what every caller sees.
    /// </summary>
    public class ConfigLanguage
    {
        /// <summary>
        /// Null until Load assigns it. GetText checks it and returns keys while it is null, and
        /// SaveConfig skips saving. CreateStdFile does not check it and ends in its catch instead.
        /// </summary>
        private static Config config;
        /// <summary>
        /// Read-only in effect: the getter returns the field, and the empty setter discards any
        /// assigned value, so only Load can replace the configuration. Load reaches the object
        /// through this getter once, for the first Forms entry, and gets the same instance as the
        /// field.
        /// </summary>
        public static Config Config {
            get
            {
                return config;
            }
            set
            { }
        }
        /// <summary>
        /// NLog logger named after this class by GetCurrentClassLogger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Empty constructor. Creating an instance changes nothing, because every other member is
        /// static.
        /// </summary>
        public ConfigLanguage()
		{
		}

        /// <summary>
        /// Reads the Language section. Load puts three entries there: two names for the language
        /// and an icon file name. Like the other five getters, this one returns the key itself,
        /// possibly with a debug marker, when no text is found.
        /// </summary>
        public static string GetLanguageText(string key)
		{
			return GetText(SectionType.Language,key);
		}
		/// <summary>
		/// Reads the Controls section: menu items, button captions, status words, and message-box
		/// titles and texts registered in Load's Controls region.
		/// </summary>
		public static string GetControlsText(string key)
		{
			return GetText(SectionType.Controls,key);
		}
		/// <summary>
		/// Reads the GeneratorControl section. Keys can repeat across sections with separate texts.
		/// For example, "Actual" gives "Actual Value" here but "Actual" from Controls, so the
		/// getter a caller picks decides the wording.
		/// </summary>
		public static string GetGeneratorControlText(string key)
		{
			return GetText(SectionType.GeneratorControl,key);
		}
		/// <summary>
		/// Reads the Forms section, which Load groups by window. It includes dialog titles,
		/// '|'-separated file-dialog filters and format strings with {n} placeholders, all returned
		/// unformatted.
		/// </summary>
		public static string GetFormsText(string key)
		{
			return GetText(SectionType.Forms, key);
		}
        /// <summary>
        /// Reads the ValuesDescriptions section, the display names of measured and set-point
        /// values. Part of its keys are literal strings and part are enum member names.
        /// </summary>
        public static string GetValuesDescriptionsText(string key)
		{
			return GetText(SectionType.ValuesDescriptions,key);
		}
		/// <summary>
		/// Reads the Physics section: names of physical quantities and of units.
		/// </summary>
		public static string GetPhysicsText(string key)
		{
			return GetText(SectionType.Physics,key);
		}

		/// <summary>
		/// Selects the section GetText reads. Each member needs a case in GetText's switch. A
		/// member without a case leaves section null, so every lookup for it returns the key with
		/// the fallback marker.
		/// </summary>
		enum SectionType {Language, Controls, GeneratorControl, Forms, ValuesDescriptions, Physics}
        /// <summary>
        /// Gets its result in one of three ways. Example with DebugLanguage on:
        /// GetControlsText("Save") finds the entry and returns "[LNG] Save", and
        /// GetControlsText("Missing") finds nothing and returns "[LNG??] Missing". With the flag
        /// off, the same calls return "Save" and "Missing". Before Load, config is null, so every
        /// call takes the fallback branch.
        /// </summary>
        private static string GetText(SectionType sectionType, string key)
        {
            // Starts empty, so with debugging off the returned text carries no marker.
            var prefix = string.Empty;
            // The flag is read on every call, so switching it takes effect on the next lookup
            // without reloading the configuration.
            if (Controller.Instance.DebugLanguage)
            {
                prefix = "[LNG] ";
            }
            // Lets calls made before Load skip the lookup entirely; they fall through to the key
            // fallback below.
            if (config != null)
            {
                Settings section = null;
                // Maps the enum member to a section name string. These strings must match the
                // names passed to Sections.Add in Load exactly, or the lookup reads a different
                // section than intended.
                switch (sectionType)
                {
                    case SectionType.Language:
                        section = config.Sections["Language"].Settings;
                        break;
                    case SectionType.Controls:
                        section = config.Sections["Controls"].Settings;
                        break;
                    case SectionType.GeneratorControl:
                        section = config.Sections["GeneratorControl"].Settings;
                        break;
                    case SectionType.Forms:
                        section = config.Sections["Forms"].Settings;
                        break;
                    case SectionType.ValuesDescriptions:
                        section = config.Sections["ValuesDescriptions"].Settings;
                        break;
                    case SectionType.Physics:
                        section = config.Sections["Physics"].Settings;
                        break;
                }

                // Checking ContainsKey before indexing sends an unknown key to the fallback rather
                // than using the indexer with it. The null check also covers a Settings property
                // that yields null.
                if (section != null && section.ContainsKey(key))
                {
                    // Returns the setting's current Value: the built-in text set during Load's
                    // reset, unless the file read or other code changed it since.
                    return prefix + section[key].Value;
                }
            }
            
            // Swaps the found-text marker for a distinct one, so missing keys stand out on screen
            // while debugging.
            if (Controller.Instance.DebugLanguage)
            {
                prefix = "[LNG??] ";
            }

            // The key itself becomes the visible text, so a missing entry shows its key name
            // rather than nothing. With the flag off, no marker is added.
            return prefix + key;
        }

        /// <summary>
        /// Builds the configuration anew and then reads the file. FileName goes unchanged to the
        /// Config constructor, including null when omitted. Returns true only when config.Load
        /// returns true without throwing. The field is replaced at the start, so even when reading
        /// fails the new object with the English texts stays assigned and lookups keep working.
        /// </summary>
        public static bool Load(string FileName = null)
        {
            // Assigned before any section is added. Exceptions from this constructor or from the
            // Add calls below lie outside the try block and reach the caller instead of turning
            // into false.
            config = new Config(FileName);
            #region Language-section
            // The keys and the section name here are what GetLanguageText looks up.
            config.Sections.Add("Language");
            // "English" and "Native" both default to the same text. The Icon value below is an
            // image file name rather than display text.
            config.Sections["Language"].Settings.Add("English", "English");
            config.Sections["Language"].Settings.Add("Native", "English");
            config.Sections["Language"].Settings.Add("Icon", "United-States-Flag-32.png");
            #endregion

            #region Controls-section
            // Controls section. Lookups match keys exactly as written, so renaming a key here
            // requires the same change in every caller and in any file that sets it.
            config.Sections.Add("Controls");
            config.Sections["Controls"].Settings.Add("Welcome", "Welcome to EldeTra");

            // "Connecting" also exists in the Forms section with the text "connecting...". Which
            // one appears depends on whether a caller uses GetControlsText or GetFormsText.
            config.Sections["Controls"].Settings.Add("Connecting", "Connecting");
            config.Sections["Controls"].Settings.Add("Port", "Port");
            config.Sections["Controls"].Settings.Add("StoppingScanner", "Stopping Scanner...");

            config.Sections["Controls"].Settings.Add("Save", "Save");
            config.Sections["Controls"].Settings.Add("Open", "Open");
            config.Sections["Controls"].Settings.Add("StartAtTime", "Start at time:");
            config.Sections["Controls"].Settings.Add("Start", "Start");
            config.Sections["Controls"].Settings.Add("NextStep", "Next step");
            config.Sections["Controls"].Settings.Add("Pause", "Pause");
            config.Sections["Controls"].Settings.Add("Stop", "Stop");
            config.Sections["Controls"].Settings.Add("Close", "Close");
            config.Sections["Controls"].Settings.Add("Add", "Add");
            config.Sections["Controls"].Settings.Add("LastRun", "LastRun");
            config.Sections["Controls"].Settings.Add("Successfully", "Successfully");
            config.Sections["Controls"].Settings.Add("Erroneous", "Erroneous");
            config.Sections["Controls"].Settings.Add("Cancelled", "Cancelled");

            config.Sections["Controls"].Settings.Add("Description", "Description");
            config.Sections["Controls"].Settings.Add("Actual", "Actual");
            config.Sections["Controls"].Settings.Add("Average", "Average");
            config.Sections["Controls"].Settings.Add("StdDev", "StdDev");
            config.Sections["Controls"].Settings.Add("Unit", "Unit");

            config.Sections["Controls"].Settings.Add("VirtualDevice", "Virtual device");
            config.Sections["Controls"].Settings.Add("AddVirtualDevice", "Add virtual device");

            // Key and text need not match: key "Report" shows "Manual record". Callers hold only
            // the key, so the visible wording can change here without touching them.
            config.Sections["Controls"].Settings.Add("Report", "Manual record");
            // These three entries are full sentences used as descriptions rather than short
            // captions. They are looked up the same way as any other key.
            config.Sections["Controls"].Settings.Add("AddToReport", "Saves current dataset to AllInstrument_Report.txt in Datalog folder");
            config.Sections["Controls"].Settings.Add("AddToReportWithAbc", "Saves current dataset to AllInstrument_Report.txt in Datalog folder (with user comment)");
            config.Sections["Controls"].Settings.Add("AddToReportByRangeWithAbc", "Saves current chart interval to AllInstrument_Report.txt in Datalog folder (with user comment)");

            config.Sections["Controls"].Settings.Add("Properties", "Properties");
            config.Sections["Controls"].Settings.Add("CommonSettings", "Common settings");

            config.Sections["Controls"].Settings.Add("GraphAxes", "Graph axes");
            config.Sections["Controls"].Settings.Add("ConfigGraphAxes", "Configuration of the graph axes");

            config.Sections["Controls"].Settings.Add("GraphChannels", "Graph channels");
            config.Sections["Controls"].Settings.Add("ConfigGraphChannels", "Configuration of the graph channels");

            config.Sections["Controls"].Settings.Add("LogFiles", "Log files");
            config.Sections["Controls"].Settings.Add("FolderContainingLogfiles", "Folder containing your logfiles");

            // Menu
            config.Sections["Controls"].Settings.Add("MenuFile", "File");
            config.Sections["Controls"].Settings.Add("MenuFileClose", "Close Application");
            config.Sections["Controls"].Settings.Add("MenuView", "View");
            config.Sections["Controls"].Settings.Add("MenuUnits", "Units");
            config.Sections["Controls"].Settings.Add("MenuLanguage", "Language");
            config.Sections["Controls"].Settings.Add("MenuConnect", "Connect");
            config.Sections["Controls"].Settings.Add("MenuConnectNetwork", "Network");
            config.Sections["Controls"].Settings.Add("MenuConnectSerialPorts", "Serial Ports");
            config.Sections["Controls"].Settings.Add("MenuCreateStdFile", "Create Std File");
            config.Sections["Controls"].Settings.Add("MenuProfile", "Profile");
            config.Sections["Controls"].Settings.Add("MenuOptions", "Options");
            config.Sections["Controls"].Settings.Add("MenuOptionsChangeSampleSize", "Change Sample Size");
            config.Sections["Controls"].Settings.Add("MenuOptionsClearDataSet", "Clear DataSet");
            config.Sections["Controls"].Settings.Add("MenuAbout", "About");
            config.Sections["Controls"].Settings.Add("MenuSetupUserLogFile", "Setup User Log File");
            config.Sections["Controls"].Settings.Add("MenuStopLoggingToUserLogFile", "Stop Logging To User Log File");
            config.Sections["Controls"].Settings.Add("MenuAddToReport", "Add To Report");
            config.Sections["Controls"].Settings.Add("MenuAddCommentToLogFile", "Add Comment To Log File");
            config.Sections["Controls"].Settings.Add("MenuViewComments", "View Comments");
            config.Sections["Controls"].Settings.Add("MenuOpenLogFolder", "Open Log Folder");
            config.Sections["Controls"].Settings.Add("MenuOptionsClearCommentHistory", "Clear Comment History");
            config.Sections["Controls"].Settings.Add("MenuOptionsSettings", "Settings");

            config.Sections["Controls"].Settings.Add("AboutGecko", "About Gecko");
            config.Sections["Controls"].Settings.Add("Version", "Version");
            config.Sections["Controls"].Settings.Add("ApplicationPath", "Application Path");

            config.Sections["Controls"].Settings.Add("ButtonShowHideProfile", "Show/Hide Profile");
            config.Sections["Controls"].Settings.Add("ButtonGraphOptions", "Graph Options");
            config.Sections["Controls"].Settings.Add("ButtonZoomOn", "Zoom On");
            config.Sections["Controls"].Settings.Add("ButtonZoomOff", "Zoom Off");

            config.Sections["Controls"].Settings.Add("GeckoCloseTitle", "Closing Gecko");
            config.Sections["Controls"].Settings.Add("GeckoCloseText", "Do you really want to close Gecko?");

			config.Sections["Controls"].Settings.Add("ReportSuccessfullySaved", "Report successfully saved");
			config.Sections["Controls"].Settings.Add("ReportNotSaved", "Could not save Report");

			config.Sections["Controls"].Settings.Add("ProfileErrorMessage", "You need to connect a generator first!");
            // The value ends with a colon and a space, so it reads as a lead-in for text placed
            // directly after it.
            config.Sections["Controls"].Settings.Add("SoftwareNotActivated", "This Software is not activated, your Key is: ");

            // Warning
            config.Sections["Controls"].Settings.Add("Warning", "Warning");
            config.Sections["Controls"].Settings.Add("ActionNotAllowed", "Action not allowed while profile is running!");

            config.Sections["Controls"].Settings.Add("OnlyOneGenerator", "You can only connect one generator!");

            config.Sections["Controls"].Settings.Add("TermieAlreadyRunning", "Termie is already opened for this device");
            #endregion

            #region GeneratorControl-section
            // GeneratorControl section. It has its own "Start", "Stop", "Warning" and "Actual"
            // entries, separate from those in Controls, so changing one section's text leaves the
            // other as it is.
            config.Sections.Add("GeneratorControl");
            config.Sections["GeneratorControl"].Settings.Add("Start", "Start");
            config.Sections["GeneratorControl"].Settings.Add("DurationInMin", "Duration [min]");
            config.Sections["GeneratorControl"].Settings.Add("DurationInSec", "Duration [sec]");
            config.Sections["GeneratorControl"].Settings.Add("Status", "Status");
            config.Sections["GeneratorControl"].Settings.Add("LedCurrent", "LED current");
            config.Sections["GeneratorControl"].Settings.Add("SetPoint1", "SetPoint 1");
            config.Sections["GeneratorControl"].Settings.Add("SetPoint2", "SetPoint 2");
            config.Sections["GeneratorControl"].Settings.Add("TemperatureSetPoint", "Temperature");
            config.Sections["GeneratorControl"].Settings.Add("Title", "Generator Control");

            config.Sections["GeneratorControl"].Settings.Add("SetPt", "SetPoint");
            config.Sections["GeneratorControl"].Settings.Add("Actual", "Actual Value");
            config.Sections["GeneratorControl"].Settings.Add("DewPoint", "DewPoint");
            config.Sections["GeneratorControl"].Settings.Add("SatTemp", "Sat Temp");
            config.Sections["GeneratorControl"].Settings.Add("BathFluidTemp", "Fluid Temp");
            config.Sections["GeneratorControl"].Settings.Add("ChmbrTemp", "Chamber Temp");
            config.Sections["GeneratorControl"].Settings.Add("SatPress", "Sat Pressure");
            config.Sections["GeneratorControl"].Settings.Add("ChmbrPress", "Chamber Pressure");
            config.Sections["GeneratorControl"].Settings.Add("Flow", "Flow Rate");
            config.Sections["GeneratorControl"].Settings.Add("RH", "%RH");
            config.Sections["GeneratorControl"].Settings.Add("PPMV", "PPMV");
            config.Sections["GeneratorControl"].Settings.Add("Temperature", "Temperature");
            config.Sections["GeneratorControl"].Settings.Add("RHPcTc", "RHPcTc");
            config.Sections["GeneratorControl"].Settings.Add("Stop", "Stop");

            // These level and movement words default to lower case, unlike most other captions.
            config.Sections["GeneratorControl"].Settings.Add("GoUp", "go up");
            config.Sections["GeneratorControl"].Settings.Add("GoDown", "go down");
            config.Sections["GeneratorControl"].Settings.Add("Lowering", "lowering");
            config.Sections["GeneratorControl"].Settings.Add("OnLowerLevel", "on lower level");
            config.Sections["GeneratorControl"].Settings.Add("OnUpperLevel", "on upper level");
            config.Sections["GeneratorControl"].Settings.Add("Rising", "rising");

            // Warnings
            config.Sections["GeneratorControl"].Settings.Add("Warning", "Warning");
            config.Sections["GeneratorControl"].Settings.Add("WarningWhenRunning", "You can not switch Control Mode while Profile is running!");

            #endregion

            #region Forms-section
            // Forms section. The comments before each group name the window it belongs to.
            config.Sections.Add("Forms");
            // ConnectToCOMWindow
            Config.Sections["Forms"].Settings.Add("DiscoverCOMTitle", "Connect To Serial Device");
            // FormGraphChoose
            config.Sections["Forms"].Settings.Add("FormGraphChooseTitle", "Choose Graph Parameters");
            // FormGraphChoose
            config.Sections["Forms"].Settings.Add("FormGraphChooseAddToYAxis", "Add To Y Axis >>");
            // FormGraphChoose
            config.Sections["Forms"].Settings.Add("FormGraphChooseRemoveFromYAxis", "<< Remove From Y Axis");
            // FormGraphChoose
            config.Sections["Forms"].Settings.Add("FormGraphChooseAddToY2Axis", "Add To Y2 Axis >>");
            // FormGraphChoose
            config.Sections["Forms"].Settings.Add("FormGraphChooseRemoveFromY2Axis", "<< Remove From Y2 Axis");
            // FormGraphChoose
            config.Sections["Forms"].Settings.Add("CloseWindow", "Close Window");

            // ReadInstrument
            config.Sections["Forms"].Settings.Add("ReadInstrumentTitle", "Instrument Readings");
            config.Sections["Forms"].Settings.Add("ExpandButton", "Show All");
            config.Sections["Forms"].Settings.Add("ReduceButton", "Filter");
            config.Sections["Forms"].Settings.Add("OptionsButton", "Options");
            config.Sections["Forms"].Settings.Add("NoOptionsAvailable", "No options available");
            config.Sections["Forms"].Settings.Add("ValueName", "Value");
            config.Sections["Forms"].Settings.Add("AvgName", "Avg");
            config.Sections["Forms"].Settings.Add("StdevName", "StDev");
            config.Sections["Forms"].Settings.Add("UnitName", "Unit");

            // SearchInstruments
            config.Sections["Forms"].Settings.Add("SearchingInstruments", "Searching Instruments");
            config.Sections["Forms"].Settings.Add("NoSerialPorts", "No Serial Ports found on this Computer!");
            config.Sections["Forms"].Settings.Add("NoPortFound", "No Serial Ports found on this Computer!");
            config.Sections["Forms"].Settings.Add("PortInUse", "Port in use");
            config.Sections["Forms"].Settings.Add("Error", "Error");
            // The arrow markers are part of the value itself, so a replacement text carries them
            // only if it includes them.
            config.Sections["Forms"].Settings.Add("Connect", ">> connect <<");
            config.Sections["Forms"].Settings.Add("Disconnect", ">> disconnect <<");
            config.Sections["Forms"].Settings.Add("Connected", "connected");
            config.Sections["Forms"].Settings.Add("Disconnected", "disconnected");
            config.Sections["Forms"].Settings.Add("Connecting", "connecting...");
            config.Sections["Forms"].Settings.Add("ChoosePort", "Choose Port");
            config.Sections["Forms"].Settings.Add("ChooseType", "Choose Type");

            // GraphOptions
            config.Sections["Forms"].Settings.Add("GraphOptionsTitle", "Graph Options");
            config.Sections["Forms"].Settings.Add("GraphOptionsXAxis", "X Axis");
            // X- and Y-axis options share texts under separate keys (…AutoScale, …FixScale,
            // …Hysteresis), so each can be worded independently.
            config.Sections["Forms"].Settings.Add("GraphOptionsXAxisAutoScale", "Auto Scale");
            config.Sections["Forms"].Settings.Add("GraphOptionsXAxisFixScale", "Fix Scale");
            config.Sections["Forms"].Settings.Add("GraphOptionsXAxisTimeWindow", "Time window [min]");
            config.Sections["Forms"].Settings.Add("GraphOptionsXAxisGap", "Gap [%]");
            config.Sections["Forms"].Settings.Add("GraphOptionsXAxisHysteresis", "Hysteresis");
            config.Sections["Forms"].Settings.Add("GraphOptionsY1AxisTitle", "Y Axis 1");
            config.Sections["Forms"].Settings.Add("GraphOptionsY2AxisTitle", "Y Axis 2");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisAutoScale", "Auto Scale");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisFixScale", "Fix Scale");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisFixedRange", "Fixed Range");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisMinimum", "Minimum");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisMaximum", "Maximum");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisRange", "Range +-");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisHysteresis", "Hysteresis");
            config.Sections["Forms"].Settings.Add("GraphOptionsYAxisHalfRange", "Half of Range");
            config.Sections["Forms"].Settings.Add("GraphOptionsApply", "Apply");
            config.Sections["Forms"].Settings.Add("GraphOptionsApplyZoom", "Zoom off");

            // FormSettings
            config.Sections["Forms"].Settings.Add("SettingsIntervals", "Intervals");
            config.Sections["Forms"].Settings.Add("SettingsReadIntervals", "Read Interval [s]");
            config.Sections["Forms"].Settings.Add("SettingsLogFileWriteInterval", "Log Write Interval [s]");
            config.Sections["Forms"].Settings.Add("SettingsSampleSize", "Sample Size");
            config.Sections["Forms"].Settings.Add("SettingsTermiePath", "Path to Termie");
            config.Sections["Forms"].Settings.Add("SettingsCancel", "Cancel");

            // Profile
            config.Sections["Forms"].Settings.Add("ProfileOpen", "Open");
            config.Sections["Forms"].Settings.Add("ProfileSave", "Save");
            config.Sections["Forms"].Settings.Add("ProfileHide", "Hide");
            config.Sections["Forms"].Settings.Add("ProfileStart", "Start");
            config.Sections["Forms"].Settings.Add("ProfileNextStep", "Next Step");
            config.Sections["Forms"].Settings.Add("ProfilePause", "Pause");
            config.Sections["Forms"].Settings.Add("ProfilePauseContinue", "Continue");
            config.Sections["Forms"].Settings.Add("ProfileStop", "Stop");

            config.Sections["Forms"].Settings.Add("ProfileTimeColumn", "Time [h]");
            config.Sections["Forms"].Settings.Add("ProfileStatusIdle", "Idle");
            config.Sections["Forms"].Settings.Add("ProfileValuesNotOK", "Some Values are not OK");
            // The value alternates a description and a wildcard pattern, separated by '|', giving
            // two pairs. A replacement text has to keep that layout for the pattern parts to stay
            // usable.
            config.Sections["Forms"].Settings.Add("ProfileXmlFile", "XML File (*.xml)|*.xml|All Files (*.*)|*.*");
            config.Sections["Forms"].Settings.Add("ProfileWhereToSave", "Where do you want to save the file?");
            config.Sections["Forms"].Settings.Add("ProfileSaved", "Profile saved!");
            config.Sections["Forms"].Settings.Add("ProfileNotSaved", "Could not save Profile!");
            config.Sections["Forms"].Settings.Add("ProfileChooseFile", "Please choose a file");
            config.Sections["Forms"].Settings.Add("ProfileNotOpend", "Could not open File!");

            // {0}, {1} and {2} are format placeholders that GetText returns unfilled. Whoever
            // formats the text supplies them, so a replacement text should keep all three.
            config.Sections["Forms"].Settings.Add("ProfileRunningAtLine", "Profile running at line {0} | {1} of {2} hours");
            config.Sections["Forms"].Settings.Add("ProfileFinished", "Profile finished");
            config.Sections["Forms"].Settings.Add("ProfileStopped", "Profile stopped");
            // Uses the same three placeholders as ProfileRunningAtLine.
            config.Sections["Forms"].Settings.Add("ProfilePausedAtLine", "Profile paused at line {0} | {1} of {2} hours");

            //ConnectNetworkWindow
            config.Sections["Forms"].Settings.Add("ConnectNetworkTitle", "Connect with Network");
            config.Sections["Forms"].Settings.Add("ConnectNetworkGroupBoxTitle", "Connect 273PC Version");
            config.Sections["Forms"].Settings.Add("ConnectNetworkLocalhost", "localhost: The 273PC Software runs on the same computer");
            config.Sections["Forms"].Settings.Add("ConnectNetworkRemote", "remote: Enter the IP-Adress of the Computer running the 273PC Software");
            config.Sections["Forms"].Settings.Add("ConnectNetworkConnect", "Connect");
            config.Sections["Forms"].Settings.Add("ConnectNetworkClose", "Close");
            config.Sections["Forms"].Settings.Add("ConnectNetworkStatusNotConnected", "Not connected");
            config.Sections["Forms"].Settings.Add("ConnectNetworkStatusReadId", "Read ID: ");

            // Warnings
            config.Sections["Forms"].Settings.Add("ConnectNetworkIpNotValidTitle", "Invalid IP-Adress");
            config.Sections["Forms"].Settings.Add("ConnectNetworkIpNotValidText", "This IP Adress is not valid, try something like 192.168.0.100");
            config.Sections["Forms"].Settings.Add("ConnectNetworkNoAnswer", "No answer");

            // DialogValueString
            config.Sections["Forms"].Settings.Add("DialogValueStringTitle", "Enter Text");
            config.Sections["Forms"].Settings.Add("DialogValueStringAddText", "Add Text:");
            config.Sections["Forms"].Settings.Add("DialogValueStringCancel", "Cancel");
            config.Sections["Forms"].Settings.Add("DialogValueStringError", "Value is not valid");

            // FormViewComments
            config.Sections["Forms"].Settings.Add("FormViewCommentsTitle", "Comments");
            config.Sections["Forms"].Settings.Add("FormViewCommentsClose", "Close");

            // DialogValue
            config.Sections["Forms"].Settings.Add("DialogValueTitle", "Enter new Value");
            config.Sections["Forms"].Settings.Add("DialogValueNewValue", "New Value:");
            config.Sections["Forms"].Settings.Add("DialogValueCancel", "Cancel");
            config.Sections["Forms"].Settings.Add("DialogValueValueNotValid", "Value not valid!");

            // LogFileWizzard
            config.Sections["Forms"].Settings.Add("LogFileWizzardTitle", "User Defined Log File");
            config.Sections["Forms"].Settings.Add("LogFileWizzardNoInstrumentConnected", "No Instrument Connected");
            // The value begins with a space, so it reads correctly when it directly follows a
            // count.
            config.Sections["Forms"].Settings.Add("LogFileWizzardInstrumentConnected", " instrument(s) connected");
            config.Sections["Forms"].Settings.Add("LogFileWizzardNext", "Next >>");
            config.Sections["Forms"].Settings.Add("LogFileWizzardStart", "Start");
            config.Sections["Forms"].Settings.Add("LogFileWizzardStep1", "Step 1: Choose Parameters to save");
            config.Sections["Forms"].Settings.Add("LogFileWizzardBackToSelection", "<< Back to Selection");
            config.Sections["Forms"].Settings.Add("LogFileWizzardStartLogging", "Start Logging");
            config.Sections["Forms"].Settings.Add("LogFileWizzardStep2", "Step 2: Choose Location for Logfile");
            config.Sections["Forms"].Settings.Add("LogFileWizzardNoItemsSelected", "Please select at least one Item");
            config.Sections["Forms"].Settings.Add("LogFileWizzardNoLocation", "Please select a location to save the File");
            config.Sections["Forms"].Settings.Add("LogFileWizzardSaveAs", "Save as");
            // Same '|'-separated description and pattern layout as ProfileXmlFile, here with two
            // pairs.
            config.Sections["Forms"].Settings.Add("LogFileWizzardSaveFilter", "CSV Files (*.csv)|*.csv|All files (*.*)|*.*");
            // The value is a default file name rather than a label, yet it is stored and looked up
            // like every other entry.
            config.Sections["Forms"].Settings.Add("LogFileWizzardFileName", "UserLogFile.csv");

            // UIDAQ
            config.Sections["Forms"].Settings.Add("TitleUIDAQ", "Options UIDAQ");
            config.Sections["Forms"].Settings.Add("ValueMinUIDAQ", "Value Min");
            config.Sections["Forms"].Settings.Add("ValueMaxUIDAQ", "Value Max");
            config.Sections["Forms"].Settings.Add("ScaleMinUIDAQ", "Scale Min");
            config.Sections["Forms"].Settings.Add("ScaleMaxUIDAQ", "Scale Max");
            #endregion 

            #region ValuesDescriptions-section
            // ValuesDescriptions section. The first entries use literal key strings; the later
            // blocks take their keys from enum member names.
            config.Sections.Add("ValuesDescriptions");
            config.Sections["ValuesDescriptions"].Settings.Add("FrostPoint", "Frost Point");
            config.Sections["ValuesDescriptions"].Settings.Add("DewPoint", "Dew Point");
            config.Sections["ValuesDescriptions"].Settings.Add("MirrorTemp", "Mirror Temperature");
            config.Sections["ValuesDescriptions"].Settings.Add("MirrorOhms", "Mirror Resistance");
            config.Sections["ValuesDescriptions"].Settings.Add("ExternalTemp", "External Temperature");
            config.Sections["ValuesDescriptions"].Settings.Add("ExternalOhms", "External Resistance");
            config.Sections["ValuesDescriptions"].Settings.Add("AmbientPressure", "Ambient Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add("HeadPressure", "Head Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add("HeadTemp", "Head Temperature");
            config.Sections["ValuesDescriptions"].Settings.Add("Flow", "Flow ");
            config.Sections["ValuesDescriptions"].Settings.Add("PreCoolerTemp", "Cooler Temperature");
            config.Sections["ValuesDescriptions"].Settings.Add("RH", "%RH");
            config.Sections["ValuesDescriptions"].Settings.Add("RHw", "%RHw");
            config.Sections["ValuesDescriptions"].Settings.Add("PPMv", "PPMv");
            config.Sections["ValuesDescriptions"].Settings.Add("PPMw", "PPMw");
            config.Sections["ValuesDescriptions"].Settings.Add("PPBv", "PPBv");
            config.Sections["ValuesDescriptions"].Settings.Add("AH", "Absolute Humidity");
            config.Sections["ValuesDescriptions"].Settings.Add("PRT2Temp", "DP2");
            config.Sections["ValuesDescriptions"].Settings.Add("DP1Chmbr", "DP1@Chmbr");
            config.Sections["ValuesDescriptions"].Settings.Add("DP2Chmbr", "DP2@Chmbr");

            // ToString on an enum member yields its name, so the key here is "ActualChamberPress".
            // Renaming that enum member changes the key, and a file entry stored under the old
            // name no longer matches.
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualChamberPress.ToString(), "Chamber Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualChamberTemp.ToString(), "Chamber Temperature");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualFlow.ToString(), "Flow");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualRHPcTc.ToString(), "%RH@PcTc");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualRHPcTs.ToString(), "%RH@PcTs");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualSatPress.ToString(), "Saturator Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualSatTemp.ToString(), "Saturator Temperature");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ActualStatus.ToString(), "Status");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ValveFlow.ToString(), "Flow Valve Pos");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.ValveExpansion.ToString(), "Exp Valve Pos");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.CalcDewPoint.ToString(), "Dew Point");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.SetPtDewPoint.ToString(), "Dew Point [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.SetPtFlow.ToString(), "Flow [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.SetPtSatPress.ToString(), "Saturator Pressure [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.SetPtSatTemp.ToString(), "Saturator Temperature [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.SetPtCtrlMode.ToString(), "ControlMode [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.SetPtRHPcTc.ToString(), "%RH@PcTc [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.TS2500Key.SetPtRHPcTs.ToString(), "%RH@PcTs [sp]");

            config.Sections["ValuesDescriptions"].Settings.Add("CalcDewPointSatTemp", "Dew Point TSat273");

            // The same enum-name scheme applies to this second enum. All these keys share one
            // section, so two enums with a member of the same name would produce the same key
            // here.
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualAirInTemp.ToString(), "Air In Temp");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualBathTemp.ToString(), "Bath Temp");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualChamberPressure.ToString(), "Chamber Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualExpValveTemp.ToString(), "Expansion Valve Temp");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualPreSatTemp.ToString(), "PreSat Temp");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualSatFluidTemp.ToString(), "Saturator Temp");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualSatPressure.ToString(), "Saturator Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualSupplyPressure.ToString(), "Supply Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualRegulatedPressure.ToString(), "Regulated Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.SetPtBathLevel.ToString(), "Bath Level [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.SetPtForControl.ToString(), "SetPt For Control [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.SetPtForControlDP.ToString(), "SetPt For Control DP [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.SetPtForControlRH.ToString(), "SetPt For Control %RH [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.SetPtForControlPPMV.ToString(), "SetPt For Control ppmv [sp]");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.CalcFrostPoint.ToString(), "Frost Point");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualFlowValvePosition.ToString(), "Flow Valve Position");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.ActualPressureValvePosition.ToString(), "Pressure Valve Position");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.TBOhms.ToString(), "TB Ohms");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.G9Key.TsoOhms.ToString(), "TSO Ohms");

            config.Sections["ValuesDescriptions"].Settings.Add("TAux1", "TAux1");
            config.Sections["ValuesDescriptions"].Settings.Add("TAux2", "TAux2");
            config.Sections["ValuesDescriptions"].Settings.Add("TAux3", "TAux3");
            // Keys may contain dots. To GetText they are plain strings, and the dot has no special
            // meaning.
            config.Sections["ValuesDescriptions"].Settings.Add("TevPID.out", "TevPID.out");
            config.Sections["ValuesDescriptions"].Settings.Add("TevPID.p", "TevPID.p");
            config.Sections["ValuesDescriptions"].Settings.Add("TevPID.i", "TevPID.i");
            config.Sections["ValuesDescriptions"].Settings.Add("TevPID.d", "TevPID.d");
            config.Sections["ValuesDescriptions"].Settings.Add("SF6Vol", "SF6Vol %");
            config.Sections["ValuesDescriptions"].Settings.Add("Photodiode", "Photodiode");
            config.Sections["ValuesDescriptions"].Settings.Add("Lampvoltage", "Lampvoltage");
            config.Sections["ValuesDescriptions"].Settings.Add("PeltierCurrent", "Peltier Current");

            config.Sections["ValuesDescriptions"].Settings.Add("FrostpointVessel973SF6", "FP @ Vessel P");
            config.Sections["ValuesDescriptions"].Settings.Add("FrostpointATM973SF6", "FP @ atm P");
            config.Sections["ValuesDescriptions"].Settings.Add("PID.OutP", "pdPID.OutP");
            config.Sections["ValuesDescriptions"].Settings.Add("PID.OutI", "pdPID.OutI");
            config.Sections["ValuesDescriptions"].Settings.Add("PID.OutD", "pdPID.OutD");
            config.Sections["ValuesDescriptions"].Settings.Add("PID.Output", "pdPID.Output");
            config.Sections["ValuesDescriptions"].Settings.Add("PID.OutputUnScaled", "pdPID.OutputUnScaled");

            config.Sections["ValuesDescriptions"].Settings.Add("MirrorTempPID.OutP", "mPID.OutP");
            config.Sections["ValuesDescriptions"].Settings.Add("MirrorTempPID.OutI", "mPID.OutI");
            config.Sections["ValuesDescriptions"].Settings.Add("MirrorTempPID.OutD", "mPID.OutD");
            config.Sections["ValuesDescriptions"].Settings.Add("MirrorTempPID.Output", "mPID.Output");

            config.Sections["ValuesDescriptions"].Settings.Add("SO2", "SO2 ppmv");

            // Sixteen channel keys (U1–U8, I1–I8) come from one enum's member names, followed by
            // sixteen "scaled" counterparts from the same enum.
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U1.ToString(), "U-Selection 1");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U2.ToString(), "U-Selection 2");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U3.ToString(), "U-Selection 3");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U4.ToString(), "U-Selection 4");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U5.ToString(), "U-Selection 5");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U6.ToString(), "U-Selection 6");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U7.ToString(), "U-Selection 7");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U8.ToString(), "U-Selection 8");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I1.ToString(), "I-Selection 1");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I2.ToString(), "I-Selection 2");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I3.ToString(), "I-Selection 3");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I4.ToString(), "I-Selection 4");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I5.ToString(), "I-Selection 5");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I6.ToString(), "I-Selection 6");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I7.ToString(), "I-Selection 7");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I8.ToString(), "I-Selection 8");

            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U1scaled.ToString(), "U1 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U2scaled.ToString(), "U2 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U3scaled.ToString(), "U3 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U4scaled.ToString(), "U4 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U5scaled.ToString(), "U5 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U6scaled.ToString(), "U6 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U7scaled.ToString(), "U7 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.U8scaled.ToString(), "U8 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I1scaled.ToString(), "I1 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I2scaled.ToString(), "I2 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I3scaled.ToString(), "I3 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I4scaled.ToString(), "I4 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I5scaled.ToString(), "I5 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I6scaled.ToString(), "I6 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I7scaled.ToString(), "I7 scaled");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.UIDAQ8CHKey.I8scaled.ToString(), "I8 scaled");

            config.Sections["ValuesDescriptions"].Settings.Add("CalcFlow1","Calculated Flow 1");
            config.Sections["ValuesDescriptions"].Settings.Add("CalcFlow2","Calculated Flow 2");
            config.Sections["ValuesDescriptions"].Settings.Add("CalcFlow2AVG10","Calculated Flow 2 AVG5");
            config.Sections["ValuesDescriptions"].Settings.Add("CylinderPressure", "Cylinder Pressure");
            config.Sections["ValuesDescriptions"].Settings.Add("Pressure", "Pressure");

            config.Sections["ValuesDescriptions"].Settings.Add("DP30DP", "Frost/Dew Point");
            config.Sections["ValuesDescriptions"].Settings.Add("RHat2500Chmbr", "%RH @ Tc");
            config.Sections["ValuesDescriptions"].Settings.Add("RH_fpat2500Chmbr", "%RH Fp @ Tc");

            // Another enum-keyed block. Its last member name, "Temperature", becomes a plain
            // "Temperature" key in this section, separate from the "Temperature" key in Physics
            // and GeneratorControl.
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.HumidityCNT.ToString(), "Humidity CNT");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.HumidityH0.ToString(), "H0");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.HumidityA1.ToString(), "A1");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.HumidityA2.ToString(), "A2");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.HumidityTK.ToString(), "TK");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.HumiditySQ.ToString(), "SQ");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.Humidity.ToString(), "Humidity");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.TemperatureCNT.ToString(), "Temperature CNT");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.TemperatureCorr.ToString(), "Temperature corr");
            config.Sections["ValuesDescriptions"].Settings.Add(instruments.HygroClip2Key.Temperature.ToString(), "Temperature");

            config.Sections["ValuesDescriptions"].Settings.Add("DPT145.Tdf", "Tdf");
            config.Sections["ValuesDescriptions"].Settings.Add("DPT145.Tdfatm", "Tdfatm");

            #endregion

            #region Physics-section
            // Physics section: quantity names first, then unit names under the Factors comment.
            config.Sections.Add("Physics");
            // "Temperature", "Pressure" and "Flow" also exist as keys in other sections
            // (GeneratorControl, ValuesDescriptions) with separate values. The ones here are
            // reached only through GetPhysicsText.
            config.Sections["Physics"].Settings.Add("Temperature", "Temperature");
            config.Sections["Physics"].Settings.Add("Pressure", "Pressure");
            config.Sections["Physics"].Settings.Add("Flow", "Flow");

            config.Sections["Physics"].Settings.Add("AbsHumidity", "Absolute Humidity");

            // Factors
            config.Sections["Physics"].Settings.Add("Celsius", "Celsius");
            config.Sections["Physics"].Settings.Add("Kelvin", "Kelvin");
            config.Sections["Physics"].Settings.Add("Fahrenheit", "Fahrenheit");
            config.Sections["Physics"].Settings.Add("Pascal", "Pascal");
            config.Sections["Physics"].Settings.Add("Bar", "Bar");
            config.Sections["Physics"].Settings.Add("mBar", "mBar");
            config.Sections["Physics"].Settings.Add("Psia", "Psia");
            config.Sections["Physics"].Settings.Add("LitersPerMinute", "Liters Per Minute");
            config.Sections["Physics"].Settings.Add("LitersPerHour", "Liters Per Hour");
            config.Sections["Physics"].Settings.Add("NoFactor", "NoFactor");
            config.Sections["Physics"].Settings.Add("Percent", "Percent");
            // The short keys gl, gm3 and mgm3 stand for units whose values spell them out with a
            // slash and an exponent sign.
            config.Sections["Physics"].Settings.Add("gl", "g / liter");
            config.Sections["Physics"].Settings.Add("gm3", "g / m^3");
            config.Sections["Physics"].Settings.Add("mgm3", "mg / m^3");
            #endregion

            // Reset to default values
            foreach (Section section in config.Sections.Values)
            {
                // Runs over every setting of every section, so each holds its built-in text before
                // the file is read at config.Load.
                foreach (Setting setting in section.Settings.Values)
                {
                    // After this, Value and DefaultValue are equal for every entry until the file
                    // read changes some of them.
                    setting.Value = setting.DefaultValue;
                }
            }

            // Only the file read is guarded. A false result and an exception both end in false,
            // and in both cases the configuration filled above stays assigned.
            try
            {
                // Read values from Configfile
                if (!config.Load())
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // The exception text goes to standard output. The caller only learns of the
                // failure through the false result.
                Console.WriteLine(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the current values through config.Save. Does nothing before Load. Any exception
        /// from Save is caught and discarded, so the caller gets no sign that saving failed.
        /// </summary>
        public static void SaveConfig()
        {
            try
            {
                if (config != null)
                {
                    config.Save();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Resets every setting's Value to its DefaultValue and saves, producing a file with the
        /// built-in texts. Returns false if anything throws. That includes calls made before Load:
        /// config is then null, so reading config.Sections throws NullReferenceException inside the
        /// try.
        /// </summary>
        public static bool CreateStdFile()
        {
            try
            {
                // Reset to default values
                foreach (Section section in config.Sections.Values)
                {
                    foreach (Setting setting in section.Settings.Values)
                    {
                        // This also overwrites the in-memory values, so after the call every
                        // lookup returns the built-in text until Load reads a file again.
                        setting.Value = setting.DefaultValue;
                    }
                }

                // Save runs after the reset, so it writes each setting's default text rather than
                // any value read from the file.
                config.Save();
            }
            catch (Exception)
            {
                // Whether the failure came from the missing config, the reset or the save, the
                // caller sees only false.
                return false;
            }
            return true;
        }
    }
}
