/*
 * Gives each step of this profiler a single custom field, Humidity, defaulting to 1.0, which
 * ProfilerDataBase.CreateDefault adds after the shared index, start, duration and status fields.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using System.Xml.Serialization;


namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  public class ProfilerDataFensorHG101 : ProfilerDataBase
  {




    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      return new ObservableCollection<IObservableProperty>()
      {
        new ObservableProperty<double>() { Name = PropertyKeysE.Humidity.ToString(), Content = 1.0 }
      };
    }

  }
}
