/*
 * Provides the custom fields of this profiler's steps, Temperature at 25.0 and Flow at 3.0, in the
 * order CreateDefault appends them behind the shared fields; saved profiles keep this order.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.Core;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using System.Xml.Serialization;


namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  public class ProfilerDataQrometricFPG100 : ProfilerDataBase
  {

    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      ObservableCollection<IObservableProperty> retVal = new ObservableCollection<IObservableProperty>();

      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Temperature.ToString(), Content = 25.0 });
      retVal.Add(new ObservableProperty<double>() { Name = PropertyKeysE.Flow.ToString(), Content = 3.0 });


      // With example code enabled, records gain a trailing string field, so their length depends
      // on this setting when they are created.
      if (Controller.Instance.FeatureSet.DebugSettings.Development.EnableExampleCode == true)
      {
        retVal.Add(new ObservableProperty<string>() { Name = "AddReadOnlyText1", Content = "areadonlytextkey1" });
      }


      return retVal;
    }



  }
}
