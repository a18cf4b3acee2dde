/*
 * Gives each profiler step a single custom field, KeysightCurrentSetPoint, a double starting at
 * 0.0, which ProfilerDataBase.CreateDefault appends after the shared index, start, duration and
 * status fields.
 */
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using EldeTra.MVVM.Profiler;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  public class ProfilerDataKeysightB2902A : ProfilerDataBase
  {


    protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
    {
      return new ObservableCollection<IObservableProperty>()
      {
        new ObservableProperty<double>() { Name = PropertyKeysE.KeysightCurrentSetPoint.ToString(), Content = 0.0 },

      };
    }




  }
}
