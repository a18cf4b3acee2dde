/*
 * Defines the custom fields of a TS3900 profiler step, in the order ProfilerDataBase.CreateDefault
 * appends them after the shared fields: ControlMode, ControlValue, SatTemperature and Flow, then
 * one string field if example code is enabled.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.Core;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.TS3900;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  public class ProfilerDataTS3900 : ProfilerDataBase
  {


    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      ObservableCollection<IObservableProperty> retVal = new ObservableCollection<IObservableProperty>();

      // Defaults to ControlModeRH; because it is an enum, Deserialize restores it through
      // Enum.Parse rather than Convert.ChangeType.
      retVal.Add(new ObservableProperty<MTS3900Reader.TS3900ControlModes>() { Name = PropertyKeysE.ControlMode.ToString(), Content = MTS3900Reader.TS3900ControlModes.ControlModeRH });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.ControlValue.ToString(), Content = 1.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.SatTemperature.ToString(), Content = 25.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Flow.ToString(), Content = 1.0 });


      // The flag is checked each time a record is created.
      if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
      {
        retVal.Add(new ObservableProperty<string>() { Name = "AddReadOnlyText1", Content = "areadonlytextkey1" });
      }


      return retVal;
    }




  }
}
