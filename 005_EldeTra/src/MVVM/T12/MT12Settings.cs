/*
 * T12 declarations: a calculation-mode enum, two mode enums and three interfaces.
 * IT12ChannelConfig gives access to channel configuration. IT12Options reads and writes parameters
 * and saves presets. IT12Reader exposes the reader and data, the modes, a fixed chamber pressure
 * in Pa and selected channels, and manages dewpoint and chamber-pressure references.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using EldeTra.Configuration;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;

namespace EldeTra.MVVM.T12
{
	/// <summary>
	/// CVD, ITS90 and ITS90SubRange5 take 1 to 3, and ITS90Deprecated sits apart at 1000; 0 names
	/// no member.
	/// </summary>
	public enum CalculationMode
	{
		CVD = 1,
		ITS90 = 2,
		ITS90SubRange5 = 3,
		ITS90Deprecated = 1000,
	}

	public interface IT12ChannelConfig
	{
		VMBasicInstrument DV { get; }
		ConcreteCommunication ConcreteComm { get; }
		T12settings T12SettingsObj { get; set; }
		MT12ChannelConfiguration ChannelConfiguration { get; set; }
		ObservableCollection<T12Channel> ChannelsForDisplay { get; set; }
	}

	public interface IT12Options
	{
		PresetInstrumentBase Preset { get; }
		ConcreteCommunication ConcreteComm { get; }

		string DewPointReference { get; }

		/// <summary>
		/// Here caller must always be passed, whereas IT12Reader's ReadParameter and WriteParameter
		/// default it to null.
		/// </summary>
		string ReadParameter(string code, string caller);
		bool WriteParameter(string code, string caller);
		bool SavePreset(PresetInstrumentBase preset, string filePath = "");
	}

	public interface IT12Reader
	{
		INotifyPropertyChanged Notifier { get; }

		MBasicInstrumentReader Reader { get; }
		MBasicInstrumentData Data { get; }

		T12Mode Mode { get; set; }
		T12EnhancementMode EnhancementMode { get; set; }

		double FixChamberPressureValueInPa { get; set; }

		ChannelX selectedChannel { get; set; }
		ChannelX selectedChannelChamberPressure { get; set; }

		/// <summary>
		/// Each reference is given as a data source plus a key, and IsModified takes the same pair
		/// as the setter.
		/// </summary>
		bool IsModifiedDewpointReference(MBasicInstrumentData source, string sourceKey);
		MBasicInstrumentData GetDewpointReference();
		void SetDewpointReference(MBasicInstrumentData source, string sourceKey);

		bool IsModifiedChamberPressureReference(MBasicInstrumentData source, string sourceKey);
		MBasicInstrumentData GetChamberPressureReference();
		void SetChamberPressureReference(MBasicInstrumentData source, string sourceKey);

		ObservableCollection<T12Channel> ChannelsForDisplay { get; set; }

		string ReadParameter(string code, string caller = null);
		bool WriteParameter(string command, string caller = null);
	}

	/// <summary>
	/// Undefined is 0, so a default-initialised value of this enum is Undefined.
	/// </summary>
	public enum T12EnhancementMode
	{
		Undefined = 0,
		No = 1,
		WithFixPressure = 2,
		WithReferencePressure = 3
	}

	/// <summary>
	/// Undefined is 0, so an unset mode reads as Undefined.
	/// </summary>
	public enum T12Mode
	{
		Undefined = 0,
		TemperatureMeasurement = 1,
		RHMeasurement = 2,
	}
}
