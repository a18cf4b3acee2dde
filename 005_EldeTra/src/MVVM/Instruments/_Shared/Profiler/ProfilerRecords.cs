using System;
using System.Collections.ObjectModel;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using EldeTra.MVVM.Profiler;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{
  /// <summary>
  /// 2023-02-17 This class is introduced to hide the setter of ObservableRecord from ProfilerData class. Using ProfilerData alone, where it is an ObservableCollection, leads
  /// to strange behaivior when setting from outside. E.g. the list does not get filled properly.
  /// Using this class, the setter of ObservableRecord can be protected and an own method, along with an own setter, can be used to clear and fill the list the 
  /// ProfilerData view accesses
  /// </summary>
  public class ProfilerRecords
  {
    /// <summary>
    /// Sets the start time of the record at the given index
    /// </summary>
    public void SetStartTime(int index, DateTime timestamp)
    {

      // FirstOrDefault yields null when the record has no field named Start, so the Value
      // assignment then throws; records built by CreateDefault always carry one. An index outside
      // Records throws before the lookup.
      Records[index].Record.FirstOrDefault(f => f.GetName() == PropertyKeysE.Start.ToString()).Value = timestamp;
    }
    /// <summary>
    /// 2023-02-20 This setter is a bit ugly, because the setter of ObservableRecord has a protected setter. Without accessing the setter and creating the List insted, bad behavior or Exceptions occur
    /// </summary>
    public ObservableCollection<ObservableRecord> Records { get; set; } = new ObservableCollection<ObservableRecord>();

  }
}
