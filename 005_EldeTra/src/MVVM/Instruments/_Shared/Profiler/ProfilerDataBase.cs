using EldeTra.MVVM.Profiler;
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Xml.Serialization;

namespace EldeTra.MVVM.Instruments._Shared.Profiler
{

  public abstract class ProfilerDataBase : ObservableClass, IProfilerData
  {
    /// <summary>
    /// XML payload for Serialize/Deserialize. Types holds one type name per field position, and
    /// each Data row holds one string per field in that same order.
    /// </summary>
    public class ProfilerSerializationData
    {
      public List<string> Types { get; set; } = new List<string>();
      public List<List<string>> Data { get; set; } = new List<List<string>>();
    }

    /// <summary>
    /// Records and Records.Records are both settable, so code holding the old inner collection
    /// stops seeing changes after Initialize replaces either one.
    /// </summary>
    public ProfilerRecords Records { get; set; } = new ProfilerRecords();


    #region CreateProfilerData
    /// <summary>
    /// Fields returned here are appended after the seven shared fields, so their position in a
    /// saved file starts at index 7. May return null, in which case no custom fields are added.
    /// </summary>
    protected abstract ObservableCollection<IObservableProperty> CreateCustomFields(int index);


    /// <summary>
    /// Creates a record with the shared fields followed by the custom fields of the profiler.
    /// </summary>
    /// <param name="index">Index of the record</param>
    public ObservableRecord CreateDefault(int index = 99)
    {
      // Field order is fixed: shared fields first, then custom fields. Serialize and Deserialize
      // match types to values by position, so reordering breaks files already saved.
      ObservableRecord retVal = new ObservableRecord();

      CreateSharedFields(retVal.Record, index);

      ObservableCollection<IObservableProperty> customFields = CreateCustomFields(index);
      if (customFields != null)
      {
        foreach (var customField in customFields)
        {
          retVal.Record.Add(customField);
        }
      }

      return retVal;
    }
    #region Fields

    /// <summary>
    /// ObservableProperty is some abstract class, that needs to be template specialized for primitive data types of .NET
    /// </summary>
    /// <param name="index">Following the standard, pass 99 here ;)</param>
    private ObservableCollection<IObservableProperty> CreateSharedFields(ObservableCollection<IObservableProperty> record, int index)
    {
      record.Add(new ObservableProperty<int>() { Name = "Index", Content = index });
      // Start defaults to the creation time; UpdateStartTime or DoStartAtTime overwrite it.
      record.Add(new ObservableProperty<DateTime>() { Name = PropertyKeysE.Start.ToString(), Content = DateTime.Now });
      // Default step length is 1 h 0 min 0 s. The three parts are summed, so 1, 30 and 15 give
      // 1:30:15.
      record.Add(new ObservableProperty<double>() { Name = PropertyKeysE.DurationInHours.ToString(), Content = 1.0 });
      record.Add(new ObservableProperty<double>() { Name = PropertyKeysE.DurationInMin.ToString(), Content = 0.0 });
      record.Add(new ObservableProperty<double>() { Name = PropertyKeysE.DurationInSec.ToString(), Content = 0.0 });
      record.Add(new ObservableProperty<StatusE>() { Name = PropertyKeysE.Status.ToString(), Content = StatusE.Initialized });
      record.Add(new ObservableProperty<string>() { Name = PropertyKeysE.StatusString.ToString(), Content = LanguageMan.Instance.GetText(StatusE.Initialized.ToString()) });

      return record;
    }
    #endregion Fields
    #endregion CreateProfilerData

    private DataTable _profilerDataTable = new DataTable();
    /// <summary>
    ///  Not currently in use, was used to print the Profiler Data to a csv file, which happens automatically since 1.7.0, though
    /// </summary>
    public DataTable ProfilerDataTable { get => _profilerDataTable; set { _profilerDataTable = value; RaisePropertyChanged(nameof(ProfilerDataTable)); } }

    /// <summary>
    /// An empty program writes a file with no Types and no Data. The writer is not in a using
    /// block, so it stays open if Serialize throws.
    /// </summary>
    public void Serialize(string filePath)
    {
      ProfilerSerializationData psd = new ProfilerSerializationData();

      if (Records.Records.Count > 0)
      {
        // Determine Types of records; assume they are the same for the other fields
        foreach (IObservableProperty serializeType in Records.Records[0].Record)
        {
          psd.Types.Add(serializeType.GetContentType().ToString());
        }



        foreach (ObservableRecord record in Records.Records)
        {
          List<string> recordStrings = new List<string>();
          foreach (IObservableProperty property in record.Record)
          {
            // On load, each string is split on ';' and expected to give the name first and the
            // value second.
            recordStrings.Add(property.GetSerializeableString(false));
          }

          psd.Data.Add(recordStrings);
        }
      }



      XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProfilerSerializationData));
      StreamWriter streamWriter = new StreamWriter(filePath);
      xmlSerializer.Serialize(streamWriter, psd);
      streamWriter.Close();
    }

    public void Deserialize(string filePath)
    {
      XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProfilerSerializationData));
      StreamReader streamReader = new StreamReader(filePath);

      // One type record, e.g. one specific profiler
      ProfilerSerializationData psd = xmlSerializer.Deserialize(streamReader) as ProfilerSerializationData;
      streamReader.Close();

      // Determine types
      List<Type> types = new List<Type>();
      foreach (string type in psd.Types)
      {
        // Type.GetType resolves assembly-qualified names and types from mscorlib or the calling
        // assembly. Any other name returns null, and the later typ.IsEnum then throws.
        types.Add(Type.GetType(type));
      }


      // The list is cleared before parsing, so a malformed row leaves a partially loaded program.
      Records.Records.Clear();

      foreach (List<string> serializeData in psd.Data)
      {
        int i = 0;
        ObservableRecord or = new ObservableRecord();
        foreach (string property in serializeData)
        {
          // Only the first two parts are used; anything after a second ';' is dropped. A string
          // with no ';' throws at nameVal[1].
          string[] nameVal = property.Split(';');
          var name = nameVal[0];
          object val = nameVal[1];
          // i counts fields within the current row, so rows longer than Types throw out of range.
          var typ = types[i];
          if (typ.IsEnum)
          {
            val = Enum.Parse(typ, val.ToString());
          }
          else
          {
            // Convert.ChangeType uses the current culture, so a double saved under one decimal
            // separator can parse differently under another.
            val = Convert.ChangeType(val, typ);
          }

          // This calls the ObservableProperty<T>(name, value) constructor; that constructor has to
          // exist for every type stored in a file.
          var obj = Activator.CreateInstance(typeof(ObservableProperty<>).MakeGenericType(typ), new object[] { name, val });


          or.Record.Add(obj as IObservableProperty);

          ++i;
        }



        Records.Records.Add(or);
      }

    }

    /// <summary>
    /// Initializes the Starting Time. Should only be called when a new profilertabview gets connected to a device
    /// </summary>
    public void Initialize(ObservableCollection<ObservableRecord> records = null, bool forceInit = false)
    {
      // Existing files can not be loaded this way anymore, File needs to be loaded before setting the view as the view is not being recreated if the slave does not change!
      if (Records.Records.Count > 0 && forceInit == false)
        return;

      if (records == null)
      {
        // Replaces the whole wrapper, not only its list, then seeds three default steps numbered 1
        // to 3.
        Records = new ProfilerRecords();
        Records.Records.Add(CreateDefault(1));
        Records.Records.Add(CreateDefault(2));
        Records.Records.Add(CreateDefault(3));
      }
      else
      {
        // Takes the caller's collection by reference, so later changes by either side affect both.
        Records.Records = records;
      }
    }

    /// <summary>
    /// Updates the Starting Time with TimeStamp of now
    /// </summary>
    public void UpdateStartTime()
    {
      UpdateStartTime(DateTime.Now);
    }



    /// <summary>
    /// Sets the starting times of all steps consecutively from the given start and marks them completed
    /// </summary>
    /// <param name="start"></param>
    public void UpdateStartTime(DateTime start)
    {
      for (int i = 0; i < Records.Records.Count; i++)
      {
        object hours = Records.Records[i].GetProperty(PropertyKeysE.DurationInHours).Value;
        object min = Records.Records[i].GetProperty(PropertyKeysE.DurationInMin).Value;
        object sec = Records.Records[i].GetProperty(PropertyKeysE.DurationInSec).Value;

        // Each step starts where the previous one ended. Steps of 1 h, then 0:30:00, from 08:00
        // give starts of 08:00 and 09:00.
        Records.Records[i].GetProperty(PropertyKeysE.Start).Value = start;

        Records.Records[i].GetProperty(PropertyKeysE.Status).Value = StatusE.Completed;
        Records.Records[i].GetProperty(PropertyKeysE.StatusString.ToString()).Value = LanguageMan.Instance.GetText(StatusE.Completed.ToString());

        // Calculate next, but determine from given data!
        start = start.AddHours(Convert.ToDouble(hours));
        start = start.AddMinutes(Convert.ToDouble(min));
        start = start.AddSeconds(Convert.ToDouble(sec));
      }
    }





    /// <summary>
    /// Use enabled = false to set starting time to timestamp now, use true to set it from DateTime, 
    /// beginAfterStep allows overriding after which step the starting time will actually be started to increment( add duration)
    /// </summary>
    /// <param name="enabled"></param>
    /// <param name="start"></param>
    /// <param name="beginAfterStep"></param>
    public void DoStartAtTime(bool enabled, DateTime start, int beginAfterStep = -1)
    {
      DateTime timeToAdd;

      // default is now
      timeToAdd = DateTime.Now;
      if (enabled == true)
        timeToAdd = start;


      // A negative beginAfterStep retimes every step. With beginAfterStep = 2, steps 0 to 2 keep
      // their start times and step 3 starts at timeToAdd.
      bool launchTimeAtTheNextStep = (beginAfterStep < 0) ? true : false;

      for (int i = 0; i < Records.Records.Count; i++)
      {

        // All steps go back to Initialized, including the ones whose start time is kept.
        Records.Records[i].GetProperty(PropertyKeysE.Status).Value = StatusE.Initialized;

        Records.Records[i].GetProperty(PropertyKeysE.StatusString.ToString()).Value = LanguageMan.Instance.GetText(StatusE.Initialized.ToString());


        // Skip overwrite start time for allready started measurements
        // DoStartAtTime can be done at one step during the profiling
        if (launchTimeAtTheNextStep == false)
        {
          if (i == beginAfterStep)
            launchTimeAtTheNextStep = true;
          continue;
        }

        // Durations are added only for retimed steps, so the first retimed step begins exactly at
        // timeToAdd and not after the skipped steps.
        Records.Records[i].GetProperty(PropertyKeysE.Start).Value = timeToAdd;

        var hours = Records.Records[i].GetProperty(PropertyKeysE.DurationInHours).Value;
        var min = Records.Records[i].GetProperty(PropertyKeysE.DurationInMin).Value;
        var sec = Records.Records[i].GetProperty(PropertyKeysE.DurationInSec).Value;

        // Calculate next, but determine from given data!

        timeToAdd = timeToAdd.AddHours(Convert.ToDouble(hours));
        timeToAdd = timeToAdd.AddMinutes(Convert.ToDouble(min));
        timeToAdd = timeToAdd.AddSeconds(Convert.ToDouble(sec));

      }
    }
  }


}
