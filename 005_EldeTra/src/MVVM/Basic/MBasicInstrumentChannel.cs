/*
 * Models one channel of an instrument: key, owning instrument, category, machine and user units,
 * factor, type, access level, enable state, descriptions, a history ring buffer and calculated
 * values, exposed as properties that raise PropertyChanged. Initialize does the setup shared by
 * the public constructors: it sizes the history from the workflow's data-point count, sets the
 * owner before loading the localized description so FullDescription gets the owner prefix, and
 * takes the user unit from global settings for six categories. Enabling is tracked twice: State
 * holds transitions requested through Enable and Disable, while IsEnabled is a flag whose changes
 * are broadcast through OnEnableChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using NLog.Targets;
using EldeTra.Configuration;
using EldeTra.MVVM.Settings;
using EldeTra.Core;
using EldeTra.MVVM._Lib;

namespace EldeTra.MVVM.Basic
{
    public class MBasicInstrumentChannel : ObservableClass, ILanguage, IUnique
    {
        private int _order = 0;

        /// <summary>
        /// Private backing delegate for OnEnableChanged, so every subscription has to pass the
        /// duplicate check in the add accessor.
        /// </summary>
        private event EventHandler<EnableChangedEventArgs> EnableChangedEvent;

        /// <summary>
        /// Event to notify enable changes. Gets an MBasicInstrumentChannel.EnableChangedEventArgs as parameter.
        /// A handler is subscribed only once.
        /// </summary>
        public event EventHandler<EnableChangedEventArgs> OnEnableChanged
        {
            add
            {
                // A null delegate means no subscribers yet, so GetInvocationList is only called
                // when one exists; Contains uses delegate equality, so the same method on the same
                // target is not added a second time.
                if (EnableChangedEvent == null || !EnableChangedEvent.GetInvocationList().Contains(value))
                {
                    EnableChangedEvent += value;
                }
            }
            remove
            {
                // Removing a handler that was never added leaves the delegate unchanged.
                EnableChangedEvent -= value;
            }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that changed IsEnabled, with this channel as
        /// sender; the null check skips the call when nobody has subscribed.
        /// </summary>
        protected virtual void RaiseEnableChanged(EnableChangedEventArgs e)
        {
            if (EnableChangedEvent != null)
                EnableChangedEvent(this, e);
        }
        
        /// <summary>
        /// Carries the new IsEnabled value; it is set once in the constructor and cannot be changed
        /// by handlers.
        /// </summary>
        public class EnableChangedEventArgs : EventArgs
        {
            public EnableChangedEventArgs(bool isEnabled)
            {
                this.IsEnabled = isEnabled;
            }

            public bool IsEnabled { get; private set; }

        }

        // uids used in measurements
        private string _uniqueId = "";

        // unique Identifier, .. e.g.: base.temperature
        private string _key = "N/A";
        /// <summary>
        /// New channels start at Standard; AccessLevelE is compared through its int values, so the
        /// member order matters.
        /// </summary>
        private AccessLevelE _accessLevel = AccessLevelE.Standard;

        // state of constant - enabled / disabled / to enable
        private StateE _state = StateE.Disabled;
        private TelegramLib.SmartDevice _smartDevice;

        // factor of constant, e.g. *1000 when going from V -> mV
        private double _factor = 1.0;

        // type, e.g. MBasicInstrumentChannel.TypeE.SetPoint
        private TypeE _type = TypeE.MeasuredValue;

        // container for values of constant
        public ObservableCollection<ObservableDouble> Values = new ObservableCollection<ObservableDouble>();

        private uint _showInGraph;

        private string _description = "N/A";
        private string _fullDescription = "N/A";

        private OwnerInfo _owner;
        private DRASATIX.WPF.Tools.Physics.Physics.UnitE _unitMachine;
        private DRASATIX.WPF.Tools.Physics.Physics.UnitE _unitUser;
        private uint _orderId;
        private DRASATIX.WPF.Tools.Physics.Physics.CategoryE _category;
        private bool _isEnabled = true;
        private bool _isHighlighted = false;
        private string _valueRegex = "";
        private string _code = "";
        private string _customDescription = null;                               //!< customized description for IF translation
        /// <summary>
        /// Replaced on every Initialize call, so its capacity follows NumOfDataPoints as it is at
        /// that moment.
        /// </summary>
        private RingBufferValueDictionary _history;
        /// <summary>
        /// Starts as an empty list, so CalculatedValues is non-null unless a caller assigns null.
        /// </summary>
        private List<MBasicInstrumentCalculatedValue> _calculatedValues = new List<MBasicInstrumentCalculatedValue>();              //!< Calculated values (e.g.: Flow Rate, Dewpoint)


        /// <summary>
        /// Only for subclasses: it creates the history buffer but leaves key, descriptions and
        /// units at their field defaults and Owner null until Initialize runs, so UniqueId, which
        /// reads Owner, cannot be used before then.
        /// </summary>
        protected MBasicInstrumentChannel()
        {
            // Controller.Instance and its feature set must already exist when any channel is
            // created, because the buffer size is read from them.
            int numOfValues = Controller.Instance.FeatureSet.WorkflowSettings.Measurement.NumOfDataPoints;
            _history = new RingBufferValueDictionary(numOfValues);
        }


        /// <summary>
        /// Looks up the localized text by Key and stores it through Description, which rebuilds
        /// FullDescription; after CustomDescription has been set once, calling this again after a
        /// language change refreshes Description but not CustomDescription.
        /// </summary>
        public void LoadLanguageDependentValues()
        {
            Description = StaticLanguage.GetText(Key);
        }

        /// <summary>
        /// Shortest overload: empty code, not highlighted, no regex and factor 1.0.
        /// </summary>
        public MBasicInstrumentChannel(string key,
                                  OwnerInfo owner,
                                  DRASATIX.WPF.Tools.Physics.Physics.CategoryE category,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitMachine,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitUser,
                                  MBasicInstrumentChannel.TypeE channelType)
        {
            Initialize(key, owner, "", category, unitMachine, unitUser, false, "", 1.0, channelType);
        }

        /// <summary>
        /// Same as the overload with a code argument, with the code left empty.
        /// </summary>
        public MBasicInstrumentChannel(string key,
                                  OwnerInfo owner,
                                  DRASATIX.WPF.Tools.Physics.Physics.CategoryE category,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitMachine,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitUser = DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor,
                                  bool? isHighlighted = false,
                                  string valueRegex = "",
                                  double factor = 1.0,
                                  MBasicInstrumentChannel.TypeE channelType = MBasicInstrumentChannel.TypeE.MeasuredValue)
        {
            Initialize(key, owner, "", category, unitMachine, unitUser, isHighlighted, valueRegex, factor, channelType);
        }

        public MBasicInstrumentChannel(string key,
                                  OwnerInfo owner,
                                  string code,
                                  DRASATIX.WPF.Tools.Physics.Physics.CategoryE category,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitMachine,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitUser = DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor,
                                  bool? isHighlighted = false,
                                  string valueRegex = "",
                                  double factor = 1.0,
                                  MBasicInstrumentChannel.TypeE channelType = MBasicInstrumentChannel.TypeE.MeasuredValue)
        {
            Initialize(key, owner, code, category, unitMachine, unitUser, isHighlighted, valueRegex, factor, channelType);
        }

        /// <summary>
        /// Can be called again on an existing channel: it resets the history and reapplies key,
        /// owner, units, type and descriptions, while State, AccessLevel, IsEnabled, Order,
        /// SmartDevice and CalculatedValues keep their values.
        /// </summary>
        public void Initialize(string key,
                                  OwnerInfo owner,
                                  string code,
                                  DRASATIX.WPF.Tools.Physics.Physics.CategoryE category,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitMachine,
                                  DRASATIX.WPF.Tools.Physics.Physics.UnitE unitUser = DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessWithNoFactor,
                                  bool? isHighlighted = false,
                                  string valueRegex = "",
                                  double factor = 1.0,
                                  MBasicInstrumentChannel.TypeE channelType = MBasicInstrumentChannel.TypeE.MeasuredValue)
        {
            int numOfValues = Controller.Instance.FeatureSet.WorkflowSettings.Measurement.NumOfDataPoints;
            _history = new RingBufferValueDictionary(numOfValues);
            Key = key;
            Owner = owner;
            Category = category;
            UnitMachine = unitMachine;

            ChannelType = channelType;
            // A null isHighlighted counts as false.
            IsHighlighted = isHighlighted == true;
            ValueRegex = valueRegex;
            Code = code;

            // Owner is already set at this point, which the Description setter needs to build the
            // Idn and Serial prefix of FullDescription.
            LoadLanguageDependentValues();

            // For temperature, pressure, flow, absolute humidity, current and voltage the unitUser
            // argument is ignored; e.g. a Pressure channel created with DimensionlessWithNoFactor
            // still gets InstrumentsGeneral.PressureUnit from the global settings.
            if (category == DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature)
            {
                UnitUser = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.TemperatureUnit;
            }
            else if (category == DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Pressure)
            {
                UnitUser = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.PressureUnit;
            }
            else if (category == DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Flow)
            {
                UnitUser = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.FlowUnit;
            }
            else if (category == DRASATIX.WPF.Tools.Physics.Physics.CategoryE.AbsHumidity)
            {
                UnitUser = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.AbsHumidityUnit;
            }
            else if (category == DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Current)
            {
                UnitUser = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.CurrentUnit;
            }
            else if (category == DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Voltage)
            {
                UnitUser = MGeckoSettings.Instance.MSettingsData.InstrumentsGeneral.VoltageUnit;
            }
            else
            {
                // Every other category keeps the caller's unit, by default
                // DimensionlessWithNoFactor.
                UnitUser = unitUser;
            }

            Factor = factor;
        }

        /// <summary>
        /// This class is for the ChannelControl, 
        /// in the LogSettingsExpanderControl to filter the access level of channles
        /// </summary>
        public enum AccessLevelE
        {
            //DO NOT CHANGE ORDER!! This order to points to a comparison through int values
            Disabled = 0,
            Standard = 1,
            Advanced = 2,
            Debug = 3,
            Undefined = 4,
        }

        /// <summary>
        /// Enabled and Disabled are settled states; ToEnable and ToDisable are requests set by
        /// Enable and Disable, and a channel starts Disabled.
        /// </summary>
        public enum StateE
        {
            Enabled,
            Disabled,
            ToEnable,
            ToDisable
        }

        /// <summary>
        /// New channels default to MeasuredValue through both the _type initializer and the
        /// constructor defaults.
        /// </summary>
        public enum TypeE
        {
            Undefined,
            SetPoint,
            SetPointWithRemoteAccess,
            MeasuredValue

        }

        /// <summary>
        /// Order of rows in Controlls and other visualisations (smaller number => more upwards)
        /// </summary>
        public int Order
        {
            get
            {
                return _order;
            }

            set
            {
                _order = value;
                // Every assignment raises PropertyChanged, even when the value is unchanged.
                RaisePropertyChanged("Order");
            }
        }


        public string UniqueId
        {
            get
            {
                // Joins the owner's Company, InstrumentKey and Serial with Key using underscores,
                // e.g. Company "A", InstrumentKey K1, Serial "42", Key "base.temperature" gives
                // "A_K1_42_base.temperature"; Owner must be non-null.
                return this.Owner.Company + '_' + this.Owner.InstrumentKey + '_' + this.Owner.Serial + '_' + this.Key;
            }
            set
            {
                _uniqueId = value;
            }

        }

        public override string ToString()
        {
            // Returns "N/A" until Description has been assigned for the first time.
            return this.FullDescription;
        }

        /// <summary>
        /// Key of constant (= linear counter channel 1-n + meas/prog)
        /// </summary>
        public string Key
        {
            get
            {
                return _key;
            }

            set
            {
                _key = value;
                RaisePropertyChanged("Key");
            }
        }

        public TelegramLib.SmartDevice SmartDevice
        {
            get
            {
                return _smartDevice;
            }

            set
            {
                _smartDevice = value;
                RaisePropertyChanged("SmartDevice");
            }
        }

        /// <summary>
        /// Instrument the constant belongs to
        /// </summary>
        public OwnerInfo Owner
        {
            get
            {
                return _owner;
            }

            set
            {
                _owner = value;
                RaisePropertyChanged("Owner");
            }
        }

        public MBasicInstrumentChannel.AccessLevelE AccessLevel
        {
            get
            {
                return _accessLevel;
            }
            set
            {
                // Only a real change raises PropertyChanged here; most other setters in this class
                // raise on every assignment.
                if (_accessLevel != value)
                {
                    _accessLevel = value;
                    RaisePropertyChanged("AccessLevel");
                }
            }
        }


        /// <summary>
        /// Enable Constant (sets the state to toEnable unless it is already enabled)
        /// </summary>
        public void Enable()
        {
            // On an Enabled channel this does nothing; from Disabled, ToDisable or ToEnable it
            // sets ToEnable, raising State again even if it was already ToEnable.
            if (this.State != StateE.Enabled)
            {
                this.State = StateE.ToEnable;
            }
        }

        /// <summary>
        /// Disable Constant (sets the state to toDisable unless it is already disabled)
        /// </summary>
        public void Disable()
        {
            // Mirrors Enable: a Disabled channel is left alone, any other state becomes ToDisable.
            if (this.State != StateE.Disabled)
            {
                this.State = StateE.ToDisable;
            }
        }

        /// <summary>
        /// State of the channel
        /// </summary>
        public MBasicInstrumentChannel.StateE State
        {
            get
            {
                return _state;
            }

            // Private, so code outside this class can only request changes through Enable and
            // Disable.
            private set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }

        /// <summary>
        /// Unit as "communicated" between instrument and rest of world.
        /// E.g. Celsius for instrument "T100", although Siemens PT100 resistance would be more accurate.
        /// </summary>
        public DRASATIX.WPF.Tools.Physics.Physics.UnitE UnitMachine
        {
            get
            {
                return _unitMachine;
            }

            set
            {
                _unitMachine = value;
                RaisePropertyChanged("UnitMachine");
            }
        }

        /// <summary>
        /// Unit as "displayed" to the user via GUI.
        /// E.g. Celsius for instrument "T100" (see UnitMachine).
        /// </summary>
        public DRASATIX.WPF.Tools.Physics.Physics.UnitE UnitUser
        {
            get
            {
                return _unitUser;
            }

            set
            {
                _unitUser = value;
                RaisePropertyChanged("UnitUser");
            }
        }

        /// <summary>
        /// Factor between value in machine unit and user unit
        /// </summary>
        public double Factor
        {
            get
            {
                return _factor;
            }

            set
            {
                _factor = value;
                RaisePropertyChanged("Factor");
            }
        }

        public MBasicInstrumentChannel.TypeE ChannelType
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
                RaisePropertyChanged("ChannelType");
            }
        }

        public uint ShowInGraph
        {
            get
            {
                return _showInGraph;
            }

            set
            {
                _showInGraph = value;
                RaisePropertyChanged("ShowInGraph");
            }
        }

        public uint OrderId
        {
            get
            {
                return _orderId;
            }

            set
            {
                _orderId = value;
                RaisePropertyChanged("OrderId");
            }
        }

        public DRASATIX.WPF.Tools.Physics.Physics.CategoryE Category
        {
            get
            {
                return _category;
            }

            set
            {
                _category = value;
                RaisePropertyChanged("Category");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // The guard keeps OnEnableChanged from firing when the same value is assigned
                // again; PropertyChanged is raised before the event handlers run.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                    RaiseEnableChanged(new EnableChangedEventArgs(_isEnabled));
                }
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                _isHighlighted = value;
                RaisePropertyChanged("IsHighlighted");
            }
        }

        public string ValueRegex
        {
            get
            {
                return _valueRegex;
            }

            set
            {
                _valueRegex = value;
                RaisePropertyChanged("ValueRegex");
            }
        }

        public string Code
        {
            get
            {
                return _code;
            }

            set
            {
                _code = value;
                RaisePropertyChanged("Code");
            }
        }

        /// <summary>
        /// Descrition (not unique, do not use for direct identification, use key and key_s and/or uid));
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                // With an owner whose Idn is "X1" and Serial "42", setting "Temperature" gives
                // FullDescription "X1_42_Temperature"; without an owner the prefix is empty.
                string owner = this.Owner != null ? this.Owner.Idn + "_" + this.Owner.Serial + "_" : "";
                _fullDescription = owner + value;
                // CustomDescription follows Description only while it is still null; once it holds
                // text, later Description changes, such as a language reload, leave it as it is.
                if (_customDescription == null)
                {
                    CustomDescription = _description;
                }

                // FullDescription has no setter of its own, so its change is announced here.
                RaisePropertyChanged("Description");
                RaisePropertyChanged("FullDescription");
            }
        }

        public string CustomDescription
        {
            get { return _customDescription; }
            set
            {
                _customDescription = value;

                RaisePropertyChanged("CustomDescription");
            }
        }

        /// <summary>
        /// Descrition including name of instrument and serial number;
        /// </summary>
        public string FullDescription
        {
            get
            {
                return _fullDescription;
            }
        }

        public RingBufferValueDictionary History
        {
            get { return _history; }
            set
            {
                // Assigning a buffer replaces the one made by the constructor or Initialize, and a
                // later Initialize call replaces it again.
                _history = value;
                RaisePropertyChanged("History");
            }
        }

        public List<MBasicInstrumentCalculatedValue> CalculatedValues
        {
            get { return _calculatedValues; }
            set
            {
                // List<T> raises no notification for adds or removes, so bindings only see a
                // change when a whole new list is assigned.
                _calculatedValues = value;
                RaisePropertyChanged("CalculatedValues");
            }
        }

    }
}
