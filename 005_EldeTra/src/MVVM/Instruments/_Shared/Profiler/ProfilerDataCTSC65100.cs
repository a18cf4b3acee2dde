/*
 * Supplies this instrument's profiler fields: for every index, CreateCustomFields returns a new
 * collection holding one double property, named by the Temperature key and starting at 1.
 */
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Command;
using System.Collections.ObjectModel;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
    public class ProfilerDataCTSC65100 : ProfilerDataBase
    {
        protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
        {
            return new ObservableCollection<IObservableProperty>()
            {
                new ObservableProperty<double>()
                {
                    // ToString on the enum member yields the member's name, so the field name
                    // matches the key name.
                    Name = PropertyKeysE.Temperature.ToString(),
                    Content = 1
                }
            };
        }
    }
}
