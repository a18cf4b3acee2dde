/*
 * Gives each profiler step two custom doubles, Temperature at 1.0 and Humidity at 2.0, appended
 * after the shared fields by CreateDefault; loading maps values to types by position, so this
 * order is part of the saved layout.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using System.Xml.Serialization;


namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  public class ProfilerDataRotronicHygroGen : ProfilerDataBase
  {





    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      return new ObservableCollection<IObservableProperty>()
      {
        new ObservableProperty<double>() { Name = PropertyKeysE.Temperature.ToString(), Content = 1.0 },
        new ObservableProperty<double>() { Name = PropertyKeysE.Humidity.ToString(), Content = 2.0 }
      };
    }




  }
}
