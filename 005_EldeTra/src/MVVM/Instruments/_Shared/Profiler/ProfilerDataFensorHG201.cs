/*
 * Gives each profiler step two custom fields, Humidity at 1.0 and Temperature at 2.0, placed after
 * the shared fields by CreateDefault; Deserialize restores fields by position, so saved files keep
 * this order.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using System.Xml.Serialization;


namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  public class ProfilerDataFensorHG201 : ProfilerDataBase
  {




    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      return new ObservableCollection<IObservableProperty>()
      {
        new ObservableProperty<double>() { Name = PropertyKeysE.Humidity.ToString(), Content = 1.0 },
        new ObservableProperty<double>() { Name = PropertyKeysE.Temperature.ToString(), Content = 2.0 }
      };
    }




  }
}
