/*
 * Drives an instrument over a serial link by sending text commands such as "tsset=…" and "run=1".
 * Construction asks the instrument for its control mode. The reader then holds user set points for
 * saturation temperature, flow and a control value that depends on the mode. Set points arrive
 * three ways: through the SetPoint adapters registered by key, through the property setters
 * directly, and through profiler steps read from a template record. Each set point field uses
 * double.MinValue as a "not yet read" marker, and its getter then loads the current value from the
 * instrument data in SI units.
 */
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.TB;
using DRASATIX.WPF.Tools.Communication;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;

namespace EldeTra.MVVM.G2
{
    public class MG2Reader : MBasicInstrumentReaderWithProfiler
	{
		/// <summary>
		/// Static, so it is shared by every instance: the latest CreateObject call decides which
		/// mode list Profiler_RegisterProperties writes into the description.
		/// </summary>
		static bool _isG1;
		#region variables
		/// <summary>
		/// The constructor always overwrites this default with the mode the instrument reports.
		/// </summary>
		G2ControlModes _g2ControlMode = G2ControlModes.ControlModeDP;
		double _userSetptSatTemperature;
		double _userSetptFlowrate;
		double _userSetptControl;
		#endregion
		#region interface implementation
		/// <summary>
		/// Adapts one key to the matching reader property. The Key string is parsed back into the
		/// enum on every call, so a Key that names no InstrumentG2Key member makes Enum.Parse
		/// throw.
		/// </summary>
		public class SetPoint : AbstractSetPoint
		{
			MG2Reader _reader;
			public SetPoint(instruments.InstrumentG2Key key, MG2Reader reader)
				: base(key.ToString())
			{
				_reader = reader;
			}
			public override double Get()
			{
				// Returned for any key other than TSSET and FLOWSET.
				double ret = -999.999;
				switch ((instruments.InstrumentG2Key)Enum.Parse(typeof(instruments.InstrumentG2Key), Key))
				{
					case instruments.InstrumentG2Key.TSSET:
						ret = _reader.SatTemperatureSetPtUser;
						break;
					case instruments.InstrumentG2Key.FLOWSET:
						ret = _reader.FlowSetPtUser;
						break;
				}
				return ret;
			}
			public override bool Set(double value)
			{
				string errorMessage = string.Empty;
				// Callers of this overload cannot see the error text.
				return Set(value, ref errorMessage);
			}
			public override bool Set(double value, ref string error)
			{
				bool ret = true;
				switch ((instruments.InstrumentG2Key)Enum.Parse(typeof(instruments.InstrumentG2Key), Key))
				{
					case instruments.InstrumentG2Key.TSSET:
						_reader.SatTemperatureSetPtUser = value;
						break;
					case instruments.InstrumentG2Key.FLOWSET:
						_reader.FlowSetPtUser = value;
						break;
					// Unsupported keys send no command and leave the error text as it was.
					default:
						ret = false;
						break;
				}
				return ret;
			}
		}

		/// <summary>
		/// Adds two adapters keyed by enum name; Dictionary.Add throws ArgumentException if either
		/// key is already present.
		/// </summary>
		public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
		{
			SetPoints.Add(instruments.InstrumentG2Key.TSSET.ToString(), new SetPoint((instruments.InstrumentG2Key.TSSET), this));
			SetPoints.Add(instruments.InstrumentG2Key.FLOWSET.ToString(), new SetPoint((instruments.InstrumentG2Key.FLOWSET), this));
		}

		public string G2ControlModeToAbbr(G2ControlModes mode)
		{
			// Returned for any value outside the five enum members.
			string abbr = "Invalid";
			switch (mode)
			{
				case G2ControlModes.ControlModeDP:
					abbr = "DP";
					break;
				case G2ControlModes.ControlModeFP:
					abbr = "FP";
					break;
				case G2ControlModes.ControlModeRH1:
					abbr = "RH1";
					break;
				case G2ControlModes.ControlModeRH2:
					abbr = "RH2";
					break;
				case G2ControlModes.ControlModeRH3:
					abbr = "RH3";
					break;
			}
			return abbr;
		}

		/// <summary>
		/// Inverse of G2ControlModeToAbbr: any unknown string, including null, yields DP. It
		/// expects "RH1", so a bare "RH" also falls to DP here.
		/// </summary>
		public MG2Reader.G2ControlModes AbbrToG2ControlMode(string abbr)
		{
			G2ControlModes mode = G2ControlModes.ControlModeDP;
			switch (abbr)
			{
				case "DP":
					mode = G2ControlModes.ControlModeDP;
					break;
				case "FP":
					mode = G2ControlModes.ControlModeFP;
					break;
				case "RH1":
					mode = G2ControlModes.ControlModeRH1;
					break;
				case "RH2":
					mode = G2ControlModes.ControlModeRH2;
					break;
				case "RH3":
					mode = G2ControlModes.ControlModeRH3;
					break;
			}
			return mode;
		}
		#endregion
		#region initialization stuff
		public static MG2Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, bool isG1)
		{
			// Set before construction so the flag is already in place while the constructor and
			// base class run.
			_isG1 = isG1;
			MG2Reader ret = new MG2Reader(iosp, data, debugMode, isG1);
			// Returns null unless construction leaves the reader in Undefined or Ready.
			if (ret.State == StateE.Undefined)
				ret.State = StateE.Ready;
			if (ret.State == StateE.Ready)
				return ret;
			return null;
		}

		private MG2Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, bool isG1)
			: base(iosp, data, debugMode)
		{
			// The sentinel makes each getter load its first value from the instrument data.
			_userSetptControl = double.MinValue;
			_userSetptFlowrate = double.MinValue;
			_userSetptSatTemperature = double.MinValue;

			// Queries the control mode; with ReturnStringEmpty a communication failure gives an
			// empty answer, which lands in the default branch.
			string answer = ((ICommunication)SerialPort).WriteAndRead("ctrlmode?",
						ConcreteComm.Communication.TerminatorSend,
						ConcreteComm.Communication.TerminatorReceive,
						3,
						1000,
						LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);
			Console.WriteLine(answer);
			switch (answer)
			{
				case "DP":
					G2ControlMode = MG2Reader.G2ControlModes.ControlModeDP;
					break;
				case "FP":
					G2ControlMode = MG2Reader.G2ControlModes.ControlModeFP;
					break;
				// The instrument's bare "RH" answer is taken as the first humidity mode.
				case "RH":
					G2ControlMode = MG2Reader.G2ControlModes.ControlModeRH1;
					break;
				case "RH2":
					G2ControlMode = MG2Reader.G2ControlModes.ControlModeRH2;
					break;
				case "RH3":
					G2ControlMode = MG2Reader.G2ControlModes.ControlModeRH3;
					break;
				default:
					// An empty or unrecognised answer selects FP, not the field's DP default.
					G2ControlMode = MG2Reader.G2ControlModes.ControlModeFP;
					break;
			}
			AddMiniTerm();
			UC.AddContent(InstrumentView.ContentSection.Section3, new VG2Control(new VMG2Control(this)));
		}
		#endregion
		#region properties
		/// <summary>
		/// Only stores the mode; nothing is sent to the instrument. The mode decides which command
		/// the next ControlSetPtUser assignment sends.
		/// </summary>
		public G2ControlModes G2ControlMode
		{
			get { return _g2ControlMode; }
			set
			{
				_g2ControlMode = value;
			}
		}

		public double SatTemperatureSetPtUser
		{
			get
			{
				// Lazy load: the value is read from data only while the sentinel is present, so
				// later data updates do not replace a value once read or set.
				if (_userSetptSatTemperature.CompareTo(double.MinValue) == 0)
					_userSetptSatTemperature = _data.GetValueInUnitSI(instruments.InstrumentG2Key.TSSET.ToString());
				return _userSetptSatTemperature;
			}
			set
			{
				_userSetptSatTemperature = value;
				// InvariantCulture keeps a decimal point whatever the locale: 21.5 becomes
				// "tsset=21.5", where a German locale would give "21,5".
				WriteToSerialPort("tsset=" + _userSetptSatTemperature.ToString(CultureInfo.InvariantCulture));
			}
		}

		public double FlowSetPtUser
		{
			get
			{
				if (_userSetptFlowrate.CompareTo(double.MinValue) == 0)
					_userSetptFlowrate = _data.GetValueInUnitSI(instruments.InstrumentG2Key.FLOWSET.ToString());
				return _userSetptFlowrate;
			}
			set
			{
				_userSetptFlowrate = value;
				WriteToSerialPort("flowset=" + _userSetptFlowrate.ToString(CultureInfo.InvariantCulture));
			}
		}

		public double ControlSetPtUser
		{
			get
			{
				// The data key is chosen by the current mode, e.g. RH2 reads RH2SET.
				if (_userSetptControl.CompareTo(double.MinValue) == 0)
				{
					switch (G2ControlMode)
					{
						case G2ControlModes.ControlModeDP:
							_userSetptControl = _data.GetValueInUnitSI(instruments.InstrumentG2Key.DPSET.ToString());
							break;
						case G2ControlModes.ControlModeFP:
							_userSetptControl = _data.GetValueInUnitSI(instruments.InstrumentG2Key.FPSET.ToString());
							break;
						case G2ControlModes.ControlModeRH1:
							_userSetptControl = _data.GetValueInUnitSI(instruments.InstrumentG2Key.RH1SET.ToString());
							break;
						case G2ControlModes.ControlModeRH2:
							_userSetptControl = _data.GetValueInUnitSI(instruments.InstrumentG2Key.RH2SET.ToString());
							break;
						case G2ControlModes.ControlModeRH3:
							_userSetptControl = _data.GetValueInUnitSI(instruments.InstrumentG2Key.RH3SET.ToString());
							break;
					}
				}
				return _userSetptControl;
			}
			set
			{
				_userSetptControl = value;
				// Assigning double.MinValue clears the cached value without sending anything, so
				// the next read reloads it from data for the current mode.
				if (_userSetptControl.CompareTo(double.MinValue) == 0) return;
				// Example: in RH2 mode, assigning 45 sends "rh2set=45".
				switch (G2ControlMode)
				{
					case G2ControlModes.ControlModeDP:
						WriteToSerialPort("dpset=" + _userSetptControl.ToString(CultureInfo.InvariantCulture));
						break;
					case G2ControlModes.ControlModeFP:
						WriteToSerialPort("fpset=" + _userSetptControl.ToString(CultureInfo.InvariantCulture));
						break;
					case G2ControlModes.ControlModeRH1:
						WriteToSerialPort("rh1set=" + _userSetptControl.ToString(CultureInfo.InvariantCulture));
						break;
					case G2ControlModes.ControlModeRH2:
						WriteToSerialPort("rh2set=" + _userSetptControl.ToString(CultureInfo.InvariantCulture));
						break;
					case G2ControlModes.ControlModeRH3:
						WriteToSerialPort("rh3set=" + _userSetptControl.ToString(CultureInfo.InvariantCulture));
						break;
				}
			}
		}
		protected override void DoAdditionalWork()
		{
			Console.WriteLine("loop");
		}
		internal void StartGenerator()
		{
			WriteToSerialPort("run=1");
		}
		internal void StopGenerator()
		{
			WriteToSerialPort("run=0");
		}
		#endregion
		#region profiler


		protected override void Profiler_RegisterProperties()
		{
			// Template defaults: "0.0" for the numeric fields and "DP" for the control mode.
			TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.SatTemperature, "Label SatTemperature", "0.0", "AddParameter3"));
			TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.DewPoint, "Label DewPoint/FrostPoint", "0.0", "AddParameter4"));
			TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Humidity, "Label Humidity", "0.0", "AddParameter4"));
			TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Flow, "Label Flow", "0.0", "AddParameter4"));
			TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.ControlMode, "Control Mode", G2ControlModeToAbbr(G2ControlModes.ControlModeDP), "AddParameter4"));
			// Only the description text differs: three modes are listed when _isG1 is set, and
			// five otherwise.
			if (_isG1)
			{
				TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Description, "Description", "ControlMode: DP, FP, RH1", "AddParameter4"));
			}
			else
			{
				TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Description, "Description", "ControlMode: DP, FP, RH1, RH2, RH3", "AddParameter4"));
			}
		}

		/// <summary>
		/// Applies one profiler step. Every assignment goes through a setter that writes to the
		/// port, so one step sends three commands. The mode is set before the control value, so the
		/// control command matches the step's mode. DP and FP take the DewPoint field and the RH
		/// modes take Humidity. The method always returns true.
		/// </summary>
		public override bool Profiler_NotificationReceived(Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
		{
			Record<PropertyWithLanguage<PropertyKeysE>> record = setPoint;
			SatTemperatureSetPtUser = record.GetDouble(PropertyKeysE.SatTemperature);
			FlowSetPtUser = record.GetDouble(PropertyKeysE.Flow);
			object obj = record.GetValue(PropertyKeysE.ControlMode);
			// A value that is not a string becomes null and therefore DP.
			G2ControlMode = AbbrToG2ControlMode(obj as string);
			if ((G2ControlMode == MG2Reader.G2ControlModes.ControlModeDP) || (G2ControlMode == MG2Reader.G2ControlModes.ControlModeFP))
			{
				ControlSetPtUser = record.GetDouble(PropertyKeysE.DewPoint);
			}
			else
			{
				ControlSetPtUser = record.GetDouble(PropertyKeysE.Humidity);
			}
			return true;
		}
		#endregion
		#region additional types
		public enum G2ControlModes
		{
			ControlModeDP,
			ControlModeFP,
			ControlModeRH1,
			ControlModeRH2,
			ControlModeRH3
		};
		#endregion
	}
}
