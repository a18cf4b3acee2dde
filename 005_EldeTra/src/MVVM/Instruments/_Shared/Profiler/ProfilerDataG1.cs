/*
 * Defines the custom fields of a G1 profiler step, appended in this order after the shared fields
 * by ProfilerDataBase.CreateDefault. Each step holds a G1 control mode, ControlValue,
 * SatTemperature and Flow, and one string field only when example code is enabled in the feature
 * set.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.Core;
using EldeTra.MVVM.G1;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  public class ProfilerDataG1 : ProfilerDataBase
  {


    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      ObservableCollection<IObservableProperty> retVal = new ObservableCollection<IObservableProperty>();

      // Defaults to ControlModeDP; its enum type goes into the saved type list, and Enum.Parse
      // restores the mode on load.
      retVal.Add(new ObservableProperty<MG1ReaderNew.G1ControlModes>() { Name = PropertyKeysE.ControlMode.ToString(), Content = MG1ReaderNew.G1ControlModes.ControlModeDP });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.ControlValue.ToString(), Content = 1.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.SatTemperature.ToString(), Content = 25.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Flow.ToString(), Content = 1.0 });



      if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
      {
        retVal.Add(new ObservableProperty<string>() { Name = "AddReadOnlyText1", Content = "areadonlytextkey1" });
      }


      return retVal;
    }


  }
}
