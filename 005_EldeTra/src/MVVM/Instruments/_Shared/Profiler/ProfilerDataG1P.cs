/*
 * Defines the custom fields of a G1P profiler step, which ProfilerDataBase.CreateDefault adds
 * after the shared index, start, duration and status fields. Serialize records field types from
 * the first record and Deserialize maps values back to them by position, so the order of these Add
 * calls is the layout of saved profiles.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.Core;
using EldeTra.MVVM.G1P;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  /// <summary>
  /// Custom fields, in order: control mode, setpoint, Use2Pressure, pre-saturator temperature,
  /// heaters (MG1PReader sends it to the HB1 heaters) and flow. Use2Pressure is a double with default 0.0.
  /// </summary>
  public class ProfilerDataG1P : ProfilerDataBase
  {



    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      ObservableCollection<IObservableProperty> retVal = new ObservableCollection<IObservableProperty>();

      retVal.Add(new ObservableProperty<MG1PReaderNew.G1PControlModes>() { Name = PropertyKeysE.ControlMode.ToString(), Content = MG1PReaderNew.G1PControlModes.ControlModeFP });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.ControlValue.ToString(), Content = 1.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Use2Pressure.ToString(), Content = 0.0 });
      // PreSatTemperature and Heaters both start at 30.0.
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.PreSatTemperature.ToString(), Content = 30.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Heaters.ToString(), Content = 30.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Flow.ToString(), Content = 1.0 });



      // When example code is enabled, each new record gets one more string field, making it one
      // entry longer than a record created without it.
      if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
      {
        retVal.Add(new ObservableProperty<string>() { Name = "AddReadOnlyText1", Content = "areadonlytextkey1" });
      }


      return retVal;
    }
  }
}
