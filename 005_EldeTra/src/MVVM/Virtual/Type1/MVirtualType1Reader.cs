/*
 * A virtual reader that mirrors three channels of other readers into its own data and adds a
 * calculated result channel. ApplySettings rebuilds the channel list with the source channels' own
 * keys plus a fixed result key bound to a summing calculated value. When the base reader calls
 * DoAdditionalWork, the current SI value of each selected source channel is copied into this
 * reader's data under the same key, where the calculated value reads it. Instances come only from
 * CreateObject, because the constructor is private. Until settings are applied, the selections
 * have no owner, so nothing is copied.
 */
using EldeTra.MVVM.Basic;
using static DRASATIX.WPF.Tools.Physics.Physics;
using System.Linq.Expressions;
using System.Windows.Controls;
using NLog;
using EldeTra.settings;
using EldeTra.lib;

namespace EldeTra.MVVM.Virtual.Type1
{
    public class MVirtualType1Reader : MBasicInstrumentReaderWithProfiler
    {
        /// <summary>
        /// Each selection holds the source reader and channel key; ApplySettings replaces all
        /// three, DoAdditionalWork reads them, and the configuration view copies them to prefill
        /// the dialog.
        /// </summary>
        public MVirtualType1Settings.Selection Pressure1 { get; set; }
        public MVirtualType1Settings.Selection Pressure2 { get; set; }
        public MVirtualType1Settings.Selection Temperature { get; set; }


        /// <summary>
        /// Returns null unless the instance ends up Ready; a reader still in Undefined is moved
        /// straight to Ready.
        /// </summary>
        public static MVirtualType1Reader CreateObject(EldeTra.DataView.ConcreteCommunication iosp, EldeTra.MVVM.Basic.MBasicInstrumentData data, bool debugMode)
        {
            MVirtualType1Reader instance = new MVirtualType1Reader(iosp, data, debugMode);

            if (instance.State == MBasicInstrumentReader.StateE.Undefined)
            {
                instance.State = MBasicInstrumentReader.StateE.Ready;
            }
            if (instance.State != MBasicInstrumentReader.StateE.Ready)
            {
                return null;
            }

            return instance;
        }


        private MVirtualType1Reader(EldeTra.DataView.ConcreteCommunication iosp, EldeTra.MVVM.Basic.MBasicInstrumentData data, bool debugMode)
            : base(iosp, data, debugMode, false, false, false)
        {
            // Empty selections have a null Owner, so DoAdditionalWork skips them and the
            // configuration view can read them without null checks.
            Pressure1 = new MVirtualType1Settings.Selection();
            Pressure2 = new MVirtualType1Settings.Selection();
            Temperature = new MVirtualType1Settings.Selection();
            // The settings view exists only where the program's main window is.
            if (EldeTra.Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentConfigurationView(UC, this));
        }

        /// <summary>
        /// Takes a complete selection from the settings dialog: the mirrored channels are rebuilt
        /// with the source channels' keys, plus the result channel with its calculated value.
        /// </summary>
        public void ApplySettings(MVirtualType1Settings selected)
        {
            // The reading cycle is held while the channel set is rebuilt, so it never runs over
            // channels and calculated values being replaced.
            Stop();
            Pressure1 = selected.Pressure1;
            Pressure2 = selected.Pressure2;
            Temperature = selected.Temperature;
            // The single reading and both histories are cleared before the channels change, so no
            // recorded values from the old channel set remain alongside the new one.
            SingleRead.Clear();
            Data.History.Clear();
            DV.HistoryCleared();
            Data.Channels.Clear();
            // Each mirrored channel takes the source channel's key, so DoAdditionalWork can write
            // the source value under the same key and the calculated value can look it up there.
            Data.Channels.Add(new MBasicInstrumentChannel(selected.Pressure1.Key, new OwnerInfo(this), CategoryE.Pressure, UnitE.PressureInBar, UnitE.PressureInTorr));
            Data.Channels.Add(new MBasicInstrumentChannel(selected.Pressure2.Key, new OwnerInfo(this), CategoryE.Pressure, UnitE.PressureInBar, UnitE.PressureInTorr));
            Data.Channels.Add(new MBasicInstrumentChannel(selected.Temperature.Key, new OwnerInfo(this), CategoryE.Temperature, UnitE.TemperatureInCelsius, UnitE.PressureInTorr));

            // The calculated value is bound to the result channel by this key and receives this
            // reader's own Data, so it sums the mirrored values rather than reading the source
            // readers.
            string addKey = "AdditionResult";
            Data.Channels.Add(new MBasicInstrumentChannel(addKey, new OwnerInfo(this), CategoryE.Dimensionless, UnitE.DimensionlessWithNoFactor, UnitE.DimensionlessWithNoFactor));
            Data.AddCalculatedValue(new MVirtualType1CalculatedValue1(selected, addKey, Data));

            // The key list is refreshed only after all four channels exist, and Ready is set last,
            // once the new channel set is complete.
            DV.UpdateKeyList();
            State = StateE.Ready;
        }


        protected override void DoAdditionalWork()
        {
            // A selection is copied only when it has an owner; for example, an empty Pressure2 is
            // skipped while Pressure1 and Temperature are still copied.
            if (Pressure1 != null && Pressure1.Owner != null)
            {
                _data.SetValueInUnitSI(Pressure1.Key, Pressure1.Owner.Data.GetValueInUnitSI(Pressure1.Key));
            }

            if (Pressure2 != null && Pressure2.Owner != null)
            {
                _data.SetValueInUnitSI(Pressure2.Key, Pressure2.Owner.Data.GetValueInUnitSI(Pressure2.Key));
            }

            if (Temperature != null && Temperature.Owner != null)
            {
                _data.SetValueInUnitSI(Temperature.Key, Temperature.Owner.Data.GetValueInUnitSI(Temperature.Key));
            }
        }



        protected override void Profiler_RegisterProperties()
        {
            // Registers two set-point properties for profiler records, each with the default text
            // "0.0".
            TemplateRecord.AddProperty(new PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>(EldeTra.MVVM.Profiler.PropertyKeysE.V1SetPoint1, ConfigLanguage.GetGeneratorControlText("SetPoint1"), "0.0", "e"));
            TemplateRecord.AddProperty(new PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>(EldeTra.MVVM.Profiler.PropertyKeysE.V1SetPoint2, ConfigLanguage.GetGeneratorControlText("SetPoint2"), "0.0", "f"));
        }

        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>> setPoint, int index, EldeTra.MVVM.Profiler.Step step)
        {
            // Reads both registered set points from the step's record; the method returns true for
            // every step, whatever their values.
            double setPoint1 = setPoint.GetDouble(EldeTra.MVVM.Profiler.PropertyKeysE.V1SetPoint1);
            double setPoint2 = setPoint.GetDouble(EldeTra.MVVM.Profiler.PropertyKeysE.V1SetPoint2);

            return true;
        }

    }
}
