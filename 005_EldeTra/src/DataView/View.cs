/*
 * Acts as the bindable model for the main window. It builds two radio-button menus: one for the
 * average/stddev mode and the language, and one for six physical unit categories. It also shows
 * scan progress from the scanner's ProgressEvent, offers a command to cancel the scan, and keeps
 * the available and connected instrument lists along with connect text derived from them. Each
 * menu item gets a getter delegate, a setter delegate and a function that returns the objects
 * whose PropertyChanged events belong to that setting. Every settable property stores its value
 * first and then raises PropertyChanged with its own name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using EldeTra.Core;
using EldeTra.Core.Scanning;
using EldeTra.MVVM.Connections;
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.UserControls.Menu;
using DRASATIX.WPF.Tools.UserControls.Menu.Expanders;

namespace EldeTra.DataView
{
	internal class View : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The handler is copied into a local before the null check, so a handler removed on
		/// another thread between the check and the call cannot cause a null invocation.
		/// </summary>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler propertyChanged = PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, e);
			}
		}

		/// <summary>
		/// Property names are passed as string literals, so a renamed property must also be renamed
		/// here or bound controls stop updating.
		/// </summary>
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
			OnPropertyChanged(e);
		}

		/// <summary>
		/// Assigned only in the public constructor. Its can-execute check always returns true.
		/// </summary>
		public RelayCommand RelayCommandCancelScan { get; private set; }

		public VMConnections VmConnectionsObj
		{
			get
			{
				return _vmConnectionsObj;
			}
			set
			{
				_vmConnectionsObj = value;
				RaisePropertyChanged("VmConnectionsObj");
			}
		}

		public VmMenu ViewModelMenuMisc
		{
			get
			{
				return _viewModelMenuMisc;
			}
			set
			{
				_viewModelMenuMisc = value;
				RaisePropertyChanged("ViewModelMenuMisc");
			}
		}

		public VmMenu ViewModelMenuUnits
		{
			get
			{
				return _viewModelMenuUnits;
			}
			set
			{
				_viewModelMenuUnits = value;
				RaisePropertyChanged("ViewModelMenuUnits");
			}
		}

		/// <summary>
		/// Runs only the field initializers: the menus stay empty, no cancel command is created and
		/// no scanner event is attached.
		/// </summary>
		private View()
		{
		}

		/// <summary>
		/// Returned as a delegate to the menu model. The list holds the settings root and its
		/// Common section, both of which raise PropertyChanged.
		/// </summary>
		private List<INotifyPropertyChanged> RegisterDataPropertyChangedEvents()
		{
			return new List<INotifyPropertyChanged>
			{
				MGeckoSettings.Instance.MSettingsData,
				MGeckoSettings.Instance.MSettingsData.Common
			};
		}

		/// <summary>
		/// Reads and writes the global settings singleton directly, so a choice made in the menu is
		/// seen by every other reader of MGeckoSettings.
		/// </summary>
		private MSettingsData.CommonParameters.AverageStddevModeE GetDataValue()
		{
			return MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode;
		}

		private void SetDataValue(MSettingsData.CommonParameters.AverageStddevModeE value)
		{
			MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = value;
		}

		/// <summary>
		/// Names the same two settings objects as the data list, this time for the language item.
		/// </summary>
		private List<INotifyPropertyChanged> RegisterLanguagePropertyChangedEvents()
		{
			return new List<INotifyPropertyChanged>
			{
				MGeckoSettings.Instance.MSettingsData,
				MGeckoSettings.Instance.MSettingsData.Common
			};
		}

		private string GetLanguageValue()
		{
			return LanguageMan.Instance.SelectedLanguage.LanguageKey;
		}

		/// <summary>
		/// Loads the language by key, with the flag set to true, before SetLanguage selects it.
		/// </summary>
		private void SetLanguageValue(string value)
		{
			LanguageMan.Instance.LoadLanguageByKey(value, true);
            LanguageMan.Instance.SetLanguage(value);
		}

		private List<INotifyPropertyChanged> RegisterUnitPropertyChangedEvents()
		{
			return new List<INotifyPropertyChanged>
			{
				MGeckoSettings.Instance.MSettingsData,
				MGeckoSettings.Instance.MSettingsData.Common
			};
		}

		/// <summary>
		/// Each unit getter asks UnitMan for the user unit assigned to one category, passing a
		/// fixed unit of that category as the second argument (for example Celsius for
		/// temperature).
		/// </summary>
		private Physics.UnitE GetTemperatureUnitValue()
		{
			return Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius);
		}

		private Physics.UnitE GetPressureUnitValue()
		{
			return Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.CategoryE.Pressure, Physics.UnitE.PressureInHectoPascal);
		}

		private Physics.UnitE GetFlowUnitValue()
		{
			return Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerMinute);
		}

		private Physics.UnitE GetAbsHumidityUnitValue()
		{
			return Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.CategoryE.AbsHumidity, Physics.UnitE.DimensionlessInPercent);
		}

		private Physics.UnitE GetCurrentUnitValue()
		{
			return Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.CategoryE.Current, Physics.UnitE.CurrentInMilliAmperes);
		}

		private Physics.UnitE GetVoltageUnitValue()
		{
			return Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts);
		}

		/// <summary>
		/// One setter serves all six unit items. It passes only the chosen unit and the "Global"
		/// key, so the category is not given separately.
		/// </summary>
		private void SetUnitValue(Physics.UnitE value)
		{
			Physics.UnitMan.Instance.SetUserUnit(value, "Global");
		}

		/// <summary>
		/// The language keys and the six unit lists are read once, here. The menus therefore offer
		/// whatever existed on disk and in UnitMan at construction time.
		/// </summary>
		public View(Scanner scanner)
		{
			IEnumerable<string> languageKeysBasedOnFileSystem = LanguageMan.Instance.GetLanguageKeysBasedOnFileSystem();
			ViewModelMenuMisc = new VmMenu
			{
				ViewModels = new System.Collections.ObjectModel.ObservableCollection<VmMenuBase>
				{
					new VmMenuRadiobutton<MSettingsData.CommonParameters.AverageStddevModeE>(new MMenuRadiobutton<MSettingsData.CommonParameters.AverageStddevModeE>(LanguageMan.Instance.GetText("Average and stddev"), GetDataValue, SetDataValue, RegisterDataPropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.OliveDrab),
						TitleImagePath = "/DRASATIX.WPF.Tools;component/Images/Statistics_128x128.png"
					},
					new VmMenuRadiobutton<string>(new MMenuRadiobutton<string>(LanguageMan.Instance.GetText("Language"), GetLanguageValue, SetLanguageValue, languageKeysBasedOnFileSystem, RegisterLanguagePropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.OrangeRed),
						TitleImagePath = "/DRASATIX.WPF.Tools;component/Images/World128x128.png"
					}
				}
			};
			IEnumerable<Physics.UnitE> units = Physics.UnitMan.Instance.GetUnits(Physics.CategoryE.Temperature);
			IEnumerable<Physics.UnitE> units2 = Physics.UnitMan.Instance.GetUnits(Physics.CategoryE.Pressure);
			IEnumerable<Physics.UnitE> units3 = Physics.UnitMan.Instance.GetUnits(Physics.CategoryE.Flow);
			IEnumerable<Physics.UnitE> units4 = Physics.UnitMan.Instance.GetUnits(Physics.CategoryE.AbsHumidity);
			IEnumerable<Physics.UnitE> units5 = Physics.UnitMan.Instance.GetUnits(Physics.CategoryE.Current);
			IEnumerable<Physics.UnitE> units6 = Physics.UnitMan.Instance.GetUnits(Physics.CategoryE.Voltage);
			ViewModelMenuUnits = new VmMenu
			{
				ViewModels = new System.Collections.ObjectModel.ObservableCollection<VmMenuBase>
				{
					new VmMenuRadiobutton<Physics.UnitE>(new MMenuRadiobutton<Physics.UnitE>(LanguageMan.Instance.GetText(Physics.CategoryE.Temperature), GetTemperatureUnitValue, SetUnitValue, units, RegisterUnitPropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.Green)
					},
					new VmMenuRadiobutton<Physics.UnitE>(new MMenuRadiobutton<Physics.UnitE>(LanguageMan.Instance.GetText(Physics.CategoryE.Pressure), GetPressureUnitValue, SetUnitValue, units2, RegisterUnitPropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.Green)
					},
					new VmMenuRadiobutton<Physics.UnitE>(new MMenuRadiobutton<Physics.UnitE>(LanguageMan.Instance.GetText(Physics.CategoryE.Flow), GetFlowUnitValue, SetUnitValue, units3, RegisterUnitPropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.Green)
					},
					new VmMenuRadiobutton<Physics.UnitE>(new MMenuRadiobutton<Physics.UnitE>(LanguageMan.Instance.GetText(Physics.CategoryE.AbsHumidity), GetAbsHumidityUnitValue, SetUnitValue, units4, RegisterUnitPropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.Green)
					},
					new VmMenuRadiobutton<Physics.UnitE>(new MMenuRadiobutton<Physics.UnitE>(LanguageMan.Instance.GetText(Physics.CategoryE.Current), GetCurrentUnitValue, SetUnitValue, units5, RegisterUnitPropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.Green)
					},
					new VmMenuRadiobutton<Physics.UnitE>(new MMenuRadiobutton<Physics.UnitE>(LanguageMan.Instance.GetText(Physics.CategoryE.Voltage), GetVoltageUnitValue, SetUnitValue, units6, RegisterUnitPropertyChangedEvents))
					{
						BackgroundColor = new SolidColorBrush(Colors.Green)
					}
				}
			};
			// The cancel handler calls Controller.Instance.Scanner rather than the scanner passed
			// in, so the two must be the same object for cancel to reach the scan being reported.
			RelayCommandCancelScan = new RelayCommand(OnRunRelayCommandCancelScan, CanExecuteRelayCommandCancelScan);
			scanner.ProgressEvent += Scanner_ProgressEvent;
		}

		private bool CanExecuteRelayCommandCancelScan()
		{
			return true;
		}

		private void OnRunRelayCommandCancelScan()
		{
			Controller.Instance.Scanner.Cancel();
		}

		/// <summary>
		/// While a scan runs, the maximum and current value are copied as they arrive; for example,
		/// progress 3 of 10 gives ProgressMax 10 and ProgressValue 3. When the scan stops, the bar
		/// is hidden and both are set to 1, so anything bound to them reads as complete.
		/// </summary>
		private void Scanner_ProgressEvent(object sender, Scanner.ProgressEventArgs e)
		{
			if (e.IsRunning)
			{
				ShowProgress = true;
				ProgressMax = e.ProgressMax;
				ProgressValue = e.ProgressValue;
			}
			else
			{
				ShowProgress = false;
				ProgressMax = 1;
				ProgressValue = 1;
			}
		}

		/// <summary>
		/// The event arguments are ignored. The property is re-assigned from the controller, which
		/// raises InstrumentsConnected so bindings refresh.
		/// </summary>
		private void InstrumentsConnectedOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			InstrumentsConnected = Controller.Instance.InstrumentsConnected;
		}

		/// <summary>
		/// Read-only and never notified, so a change to the debug flag after binding is not
		/// reflected.
		/// </summary>
		public bool ShowVirtualDevices
		{
			get
			{
				return Controller.Instance.IsDebugMode;
			}
		}

		public bool ShowProgress
		{
			get
			{
				return _showProgress;
			}
			set
			{
				_showProgress = value;
				RaisePropertyChanged("ShowProgress");
			}
		}

		public int ProgressMax
		{
			get
			{
				return _progressMax;
			}
			set
			{
				_progressMax = value;
				RaisePropertyChanged("ProgressMax");
			}
		}

		public int ProgressValue
		{
			get
			{
				return _progressValue;
			}
			set
			{
				_progressValue = value;
				RaisePropertyChanged("ProgressValue");
			}
		}

		public ObservableCollection<ConcreteCommunication> InstrumentsConnected
		{
			get
			{
				return _instrumentsConnected;
			}
			set
			{
				_instrumentsConnected = value;
				RaisePropertyChanged("InstrumentsConnected");
			}
		}

		public string WelcomeString
		{
			get
			{
				return _welcomeString;
			}
			set
			{
				_welcomeString = value;
				RaisePropertyChanged("WelcomeString");
			}
		}

		public string AppTitle
		{
			get
			{
				return _appTitle;
			}
			set
			{
				_appTitle = value;
				RaisePropertyChanged("AppTitle");
			}
		}

		/// <summary>
		/// With three instruments this gives "Connect Instruments (3 found)"; with null or an empty
		/// list it gives "No Instruments found". It has no setter, so it refreshes only when
		/// UpdateConnectString raises its name.
		/// </summary>
		public string ConnectString
		{
			get
			{
				if (AvailableInstruments == null || AvailableInstruments.Count == 0)
				{
					return "No Instruments found";
				}
				return "Connect Instruments (" + AvailableInstruments.Count + " found)";
			}
		}

		/// <summary>
		/// True only when the list exists and holds at least one instrument.
		/// </summary>
		public bool InstrumentToConnect
		{
			get
			{
				return AvailableInstruments != null && AvailableInstruments.Count != 0;
			}
		}

		/// <summary>
		/// Called by the AvailableInstruments setter. Adding items to the existing collection does
		/// not call it, so callers must invoke it after in-place changes. The controller
		/// subscription is attached only while the field is null, and the field is assigned
		/// directly, so no InstrumentsConnected notification is raised at that point.
		/// </summary>
		public void UpdateConnectString()
		{
			RaisePropertyChanged("ConnectString");
			RaisePropertyChanged("InstrumentToConnect");
			if (_instrumentsConnected == null)
			{
				_instrumentsConnected = Controller.Instance.InstrumentsConnected;
				Controller.Instance.InstrumentsConnected.CollectionChanged += InstrumentsConnectedOnCollectionChanged;
			}
		}

		public ObservableCollection<ConcreteCommunication> AvailableInstruments
		{
			get
			{
				return _availableInstruments;
			}
			set
			{
				_availableInstruments = value;
				RaisePropertyChanged("AvailableInstruments");
				UpdateConnectString();
			}
		}

		/// <summary>
		/// Created at field initialization with false as its argument, so even the private
		/// constructor has a connections object.
		/// </summary>
		private VMConnections _vmConnectionsObj = new VMConnections(false);

		private VmMenu _viewModelMenuMisc = new VmMenu();

		private VmMenu _viewModelMenuUnits = new VmMenu();

		private bool _showProgress;

		/// <summary>
		/// Starting values until the first progress event arrives.
		/// </summary>
		private int _progressMax = 5;

		private int _progressValue = 1;

		/// <summary>
		/// Starts non-null and empty, so ConnectString first reports that no instruments were
		/// found.
		/// </summary>
		private ObservableCollection<ConcreteCommunication> _availableInstruments = new ObservableCollection<ConcreteCommunication>();

		/// <summary>
		/// Stays null until UpdateConnectString or the setter assigns it. UpdateConnectString uses
		/// null as its sign that it has not yet subscribed.
		/// </summary>
		private ObservableCollection<ConcreteCommunication> _instrumentsConnected;

		/// <summary>
		/// Public fields: writing them directly skips PropertyChanged, so bound text only updates
		/// through the WelcomeString and AppTitle properties.
		/// </summary>
		public string _welcomeString;

		public string _appTitle;
	}
}
