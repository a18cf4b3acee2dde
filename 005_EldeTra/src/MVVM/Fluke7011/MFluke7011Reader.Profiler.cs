/*
 * When a profiler step is delivered, reads the step record's Temperature and Status and, unless
 * the step is already Completed, takes the temperature as Celsius, converts it to SI, stores it as
 * the reader's set point, sends it to the bath and polls at once. The notification is reported as
 * handled in every case, and no profiler properties are registered.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using System;
using System.Collections.Generic;
using EldeTra.lib;

namespace EldeTra.MVVM.Fluke7011
{
    public partial class MFluke7011Reader : IProfiler
    {
        protected override void Profiler_RegisterProperties() {
        }


        public override bool Profiler_NotificationReceived(EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>> setPoint, int index, Step step)
        {

            List<Enum> keysToRetrieve = new List<Enum>()
            {
                PropertyKeysE.Temperature,
                PropertyKeysE.Status,
            };
            Dictionary<Enum, IObservableProperty> prop = step.Record.GetProperties(keysToRetrieve);

            if ((StatusE)prop[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                TemperatureSetPt = Physics.UnitMan.Instance.ToSI((double)prop[PropertyKeysE.Temperature].Value, Physics.UnitE.TemperatureInCelsius);
                ExecuteCommand(Fluke7011Commands.SetTemperature);
                // Polling right away reads back the bath's set point, so a value that still
                // differs is resent by DoAdditionalWork.
                DoAdditionalWork();
            }
            return true;
        }

    }
}
