/*
 * Supplies this instrument's profiler fields: for every index, CreateCustomFields returns a new
 * collection of two double properties, named by the Flow and Pressure keys in that order, each
 * starting at 1.
 */
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Command;
using System.Collections.ObjectModel;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
    public class ProfilerDataMBWFPC : ProfilerDataBase
    {
        protected override ObservableCollection<IObservableProperty> CreateCustomFields(int index)
        {
            return new ObservableCollection<IObservableProperty>()
            {
                new ObservableProperty<double>()
                {
                    // Unlike the other profiler types here, this one has no Temperature field;
                    // both names come from the enum member names via ToString, and each call
                    // builds new instances.
                    Name = PropertyKeysE.Flow.ToString(),
                    Content = 1
                },
                new ObservableProperty<double>()
                {
                    Name = PropertyKeysE.Pressure.ToString(),
                    Content = 1
                },
            };
        }
    }
}
