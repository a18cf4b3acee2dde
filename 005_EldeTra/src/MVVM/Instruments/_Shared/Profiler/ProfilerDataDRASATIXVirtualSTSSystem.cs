/*
 * Builds the custom step fields for this profiler, which ProfilerDataBase.CreateDefault appends
 * after the shared fields, so their order fixes each field's position in a record. The fields are
 * ControlMode using the G1P control-mode enum, ControlValue, Use2Pressure, BathSatTemperature and
 * Flow, with one extra text field when example code is enabled.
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
  public class ProfilerDataDRASATIXVirtualSTSSystem : ProfilerDataBase
  {



    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      ObservableCollection<IObservableProperty> retVal = new ObservableCollection<IObservableProperty>();

      retVal.Add(new ObservableProperty<MG1PReaderNew.G1PControlModes>() { Name = PropertyKeysE.ControlMode.ToString(), Content = MG1PReaderNew.G1PControlModes.ControlModeFP });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.ControlValue.ToString(), Content = 1.0 });
      // Use2Pressure is held as a double, 0.0 by default, and Deserialize restores it with
      // Convert.ChangeType to double.
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Use2Pressure.ToString(), Content = 0.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.BathSatTemperature.ToString(), Content = 30.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Flow.ToString(), Content = 1.0 });



      if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
      {
        retVal.Add(new ObservableProperty<string>() { Name = "AddReadOnlyText1", Content = "areadonlytextkey1" });
      }


      return retVal;
    }



  }
}
