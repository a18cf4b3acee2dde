/*
 * Collects operator, container and owner details for a measurement and appends one row of channel
 * readings to a CSV file or an Excel workbook. The readings come from the instrument data of the
 * enclosing reader. Both writers start from GetDataRow, which turns each selected channel of Data
 * into a ChannelData record, so Data must be assigned before either writer is called. IsValid
 * reports whether all descriptive fields are filled in, but neither writer checks it. Errors while
 * writing the file are reported to the user in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.Windows;
using Microsoft.Office.Interop.Excel;

using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Settings;


namespace EldeTra.MVVM.DPM373
{
  public partial class MDPM373Reader : MBasicInstrumentReader
  {
    /// <summary>
    /// Holds the per-measurement header fields and the export logic. An instance lives on each
    /// MDPM373Reader as CrackerData.
    /// </summary>
    public class CrackerExtension 
    {

      #region csv generation for cracker




      public string Operator
      {
        get;
        set;
      } 
      public string ContainerNumber
      {
        get;
        set;
      } 
      public string TypeAndCapacity
      {
        get;
        set;
      } 

      public string Owner 
      {
        get;
        set;
      } 
      public string DateHour 
      {
        get;
        set;
      } 

      public string MeasurementNumber 
      {
        get;
        set;
      } 
            
      /// <summary>
      /// Marks an unfilled field: the constructor assigns it to the four text fields, and IsValid
      /// rejects any field still equal to it.
      /// </summary>
      private string _defaultValue = "";

      public string Path
      {
        get;
        set;
      } = @".\";
      public string Filename
      {
        get;
        set;
      } = "Enregistrement mesures DRASATIX 13-1011.xlsx";
      
      /// <summary>
      /// A new object starts with the four descriptive fields unfilled, DateHour set to the local
      /// creation time in yyyy-MM-dd HH:mm form and MeasurementNumber at 1. It therefore fails
      /// IsValid until Operator, ContainerNumber, TypeAndCapacity and Owner are set.
      /// </summary>
      public CrackerExtension()
      {
        
        Operator = _defaultValue;
        ContainerNumber = _defaultValue;
        TypeAndCapacity = _defaultValue;
        Owner = _defaultValue;
        DateHour = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        MeasurementNumber = "1";

      }

      /// <summary>
      /// True only when all six fields are non-null and differ from both the default value and the
      /// empty string; evaluation stops at the first field that fails.
      /// </summary>
      public bool IsValid()
      {
       
        return IsValid(Operator, _defaultValue, "") &&
               IsValid(ContainerNumber, _defaultValue, "") &&
               IsValid(TypeAndCapacity, _defaultValue, "") &&
               IsValid(Owner, _defaultValue, "") &&
               IsValid(DateHour, _defaultValue, "") &&
               IsValid(MeasurementNumber, _defaultValue, "");
      }

      private bool IsValid(string value, string unallowedString1, string unallowedString2)
      {
        // Null is rejected first because calling CompareTo on a null string would throw.
        return value != null && value.CompareTo(unallowedString1) != 0 && value.CompareTo(unallowedString2) != 0;
      }

      /// <summary>
      /// One exported column group per channel, filled by GetDataRow; Title is the text used in the
      /// header cells.
      /// </summary>
      private class ChannelData
      {
        public string Key
        {
          get;
          set;
        }
        public string Title
        {
          get;
          set;
        }
        public double Actual
        {
          get;
          set;
        }
        public double Average
        {
          get;
          set;
        }
        public double StdDev
        {
          get;
          set;
        }
        public string Unit
        {
          get;
          set;
        }
      }
      public MBasicInstrumentData Data
      {
        get;
        set;
      }


      /// <summary>
      /// Builds a header line and a data line and appends them in UTF-8 to the file at path
      /// combined with filename. The header is written only when the file did not exist beforehand,
      /// so later calls add data rows under it. channelKeys limits and renames channels as in
      /// GetDataRow, and the four flags choose which of Actual, Average, StdDev and Unit become
      /// columns for each channel. Returns false after showing an error box when the file cannot be
      /// opened or written.
      /// </summary>
      public bool AppendToCsv(string path, string filename,string separator = ";", Dictionary<string, string> channelKeys = null, bool actual = false, bool average = true, bool stddev = true, bool unit = true )
      {
        
        
        bool result = true;
        string csvpath = System.IO.Path.Combine(path, filename);
        List <ChannelData> channelDataList = GetDataRow(channelKeys);
                  
        string title ="";
        string data = "";
        int last = channelDataList.Count() -1;
        
        bool datawritten = false;

        // The date and time columns use the moment of writing, not DateHour.
        DateTime dateTime = DateTime.Now;
        title = "Date" + ";" +
          "Heure"+ ";" +
          "Opérateur" + ";" +
          "N° du récipient" + ";" +
          "Type / Capacité" + ";" +
          "Propriétaire" + ";" ;
        // ContainerNumber and TypeAndCapacity are written as =\"...\" so that a spreadsheet
        // opening the file keeps them as literal text instead of converting them, for example to
        // numbers.
        data =
          dateTime.ToString("dd.MM.yyyy") + ";" +
          dateTime.ToString("HH:mm:ss") + ";" +
          this.Operator + ";" +
          "=\"" + ContainerNumber + "\"" + ";" +
          "=\"" + TypeAndCapacity + "\"" + ";" +
          Owner + ";";
        
        
        // datawritten puts a separator between the fields chosen for one channel and is cleared
        // after each channel. With only average, stddev and unit set and ";" as separator, a
        // channel titled T adds T Average;T StdDev;T Unit to the header.
        datawritten = false;
        foreach (ChannelData channelData in channelDataList)
        {
          if (actual)
          {
            if (datawritten)
            {
              title += separator;
              data += separator;
            }
            title += channelData.Title + " Actual";
            // ToString uses the current culture, so the decimal mark follows the machine's
            // regional settings.
            data += channelData.Actual.ToString();
            datawritten = true;
          }
          if (average)
          {
            if (datawritten)
            {
              title += separator;
              data += separator;
            }
            title += channelData.Title + " Average";
            data += channelData.Average.ToString();
            datawritten = true;
          }
          if (stddev)
          {
            if (datawritten)
            {
              title += separator;
              data += separator;
            }
            title += channelData.Title + " StdDev";
            data += channelData.StdDev.ToString();
            datawritten = true;
          }
          if (unit)
          {
            if (datawritten)
            {
              title += separator;
              data += separator;
            }
            title += channelData.Title + " Unit";
            data += channelData.Unit;
            datawritten = true;
          }
          if (last > 0)
          {
            title += separator;
            data += separator;
          }
          datawritten = false;
        }

        // Checked before the writer is created, because opening in append mode creates the file
        // and would hide that a header is still needed.
        bool fileexists = System.IO.File.Exists(csvpath);
        System.IO.StreamWriter sw = null;
        try 
        { sw = new System.IO.StreamWriter(csvpath, true, Encoding.UTF8);
          if (!fileexists)
          {
            sw.WriteLine(title);
          }
          sw.WriteLine(data);
          sw.Close();
          MessageBox.Show("Measurement successfully written to file \"" + csvpath + "\"", "373 logging", MessageBoxButton.OK, MessageBoxImage.Information);
        } 
        catch(Exception e)
        {
          // Closing is attempted so the file handle is released even after a failed write; any
          // error from Close itself is ignored.
          try
          {
            if (sw != null)
            {
              sw.Close();
            }
          }
          catch
          {}
          e = e;
          result = false;
          MessageBox.Show("Could not write to file \"" + csvpath + "\". Please check that the file is not opened by another process.", "373 logging error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return result;
      }

      /// <summary>
      /// Opens the workbook in Excel through COM, or creates a new one when the file is missing,
      /// and rewrites the header cells in row 1. It then puts the Average and Unit of every channel
      /// into the first row below the last used cell, saves in xlsx format and closes the workbook.
      /// </summary>
      public void AppendToXlsx(string path, string filename)
      {
        string line = this.Operator + ";" + ContainerNumber + ";" + TypeAndCapacity + ";" + Owner + ";data...";

        object misValue = System.Reflection.Missing.Value;
        _Workbook workbook = null;

        try
        {
          path = Environment.CurrentDirectory;
        
          _Application excel;
          _Worksheet worksheet;

          string xlsxpath = System.IO.Path.Combine(path, filename);
          excel = new Microsoft.Office.Interop.Excel.Application();
          excel.Visible = true;
          // Alerts are off so SaveAs can overwrite the existing file without a confirmation
          // prompt.
          excel.DisplayAlerts = false;
          if (!System.IO.File.Exists(xlsxpath))
          {
            workbook = excel.Workbooks.Add("");
          }
          else
          {
            workbook = excel.Workbooks.Open(xlsxpath, 0, false, 5, "", "",
                false, XlPlatform.xlWindows, "", true, false, 0, true, false, false);
          }

          //get access to sheet
          worksheet = (Microsoft.Office.Interop.Excel._Worksheet)workbook.ActiveSheet;
        
          List <ChannelData> channelDataList = GetDataRow();
        
          // Each channel takes two adjacent columns, Value then Unit, with 1-based cell indexes.
          // Channel 0 fills columns 1 and 2, and channel 1 fills columns 3 and 4.
          for (int column = 0; column < channelDataList.Count; column++) 
          {
            worksheet.Cells[1, 2 * column + 1] = channelDataList[column].Title + " Value";
            worksheet.Cells[1, 2 * column + 2] = channelDataList[column].Title + " Unit";
          }
          string firstRange = ExcelColumnIndexToName(0) + "1";
          string lastRange = ExcelColumnIndexToName(channelDataList.Count * 2) + "1";
          worksheet.Range[firstRange, lastRange].Font.Bold = true;
          worksheet.Range[firstRange, lastRange].VerticalAlignment = XlVAlign.xlVAlignCenter;

          // The data row is written in one Range assignment from a 1 by 2n array: even positions
          // hold the average and odd positions the unit.
          var valuearray = new string[1, channelDataList.Count * 2];
          for (int channelDataId = 0; channelDataId < channelDataList.Count; channelDataId++)
          {
            valuearray[0, 2 * channelDataId] = Convert.ToString(channelDataList[channelDataId].Average);
            valuearray[0, 2 * channelDataId + 1] = Convert.ToString(channelDataList[channelDataId].Unit);
          }

          // xlCellTypeLastCell gives the last used row of the sheet, so adding 1 appends; on a
          // sheet holding only the header this is row 2.
          int newLastRow = 1 + worksheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing).Row;
          firstRange = ExcelColumnIndexToName(0) + newLastRow.ToString();
          lastRange = ExcelColumnIndexToName(channelDataList.Count * 2) + newLastRow.ToString();
          worksheet.Range[firstRange, lastRange].Value2 = valuearray;

          worksheet.Range["A1", "D1"].EntireColumn.AutoFit();


          excel.Visible = false;
          excel.UserControl = false;
          workbook.SaveAs(xlsxpath, XlFileFormat.xlOpenXMLWorkbook, Type.Missing, Type.Missing, false, false, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
          workbook.Close(Type.Missing, Type.Missing, Type.Missing);
        }
        catch
        {
          // On failure the workbook is closed without saving, so partial changes are discarded;
          // errors from closing are ignored.
          try
          {
            if (workbook != null)
            {
              workbook.Close(false, Type.Missing, Type.Missing);
            }
          }
          catch
          {}
          MessageBox.Show("Could not write to file \"" + filename + "\". Please check that the file is not opened by another process.", "373 logging error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }

      /// <summary>
      /// Turns a zero-based column index into letters. The loop builds base-26 digits with A for 0,
      /// then lowers the leading letter by one. So 0 gives A and 25 gives Z; 26 gives BA, then AA;
      /// 27 gives BB, then AB. A negative index gives an empty string.
      /// </summary>
      private string ExcelColumnIndexToName(int Index)
      {
        string range = "";
        if (Index < 0)
          return range;
        // i starts at 1 so the body runs once for index 0; afterwards i is 0 and the loop ends
        // when Index reaches 0.
        for (int i = 1; Index + i > 0; Index /= 26, i = 0)
          range = ((char)('A' + Index % 26)).ToString() + range;
        if (range.Length > 1)
          range = ((char)(range[0] - 1)).ToString()  + range.Substring(1);
        return range;
      }

      /// <summary>
      /// With no channelKeys, every channel of Data is returned and titled by its FullDescription.
      /// Otherwise only channels whose key is in the dictionary are kept, titled by the dictionary
      /// value or by FullDescription when that value is null or empty. Average and standard
      /// deviation use the averaging mode and sample count from the common settings.
      /// </summary>
      private List<ChannelData> GetDataRow(Dictionary<string, string> channelKeys = null)
      {
        List<ChannelData> channelDataList = new List <ChannelData>();
                    
        int averageperiod = MGeckoSettings.Instance.MSettingsData.Common.Size;

        string serial = Data.Serial;

        MBasicInstrumentData data = Data;
        foreach (MBasicInstrumentChannel channel in data.Channels)
        {
          if (channelKeys == null || channelKeys.ContainsKey(channel.Key))
          {
            double actual = data.GetValueInUnitUser(channel.Key.ToString());
            double average = data.GetValueAVGInUnitUser(channel.Key, MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode, averageperiod).Value;
            double stddev = data.GetValueStdDevInUnitUser(channel.Key, MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode, averageperiod).Value;
            string unit = data.GetStringUnitUser(channel.Key);
            string title = ((channelKeys == null) || string.IsNullOrEmpty(channelKeys[channel.Key])) ? channel.FullDescription : channelKeys[channel.Key];
            channelDataList.Add(new ChannelData { Key = channel.Key, Actual = actual, Average = average, StdDev = stddev, Title = title, Unit = unit });
          }
        }
        return channelDataList;
      }
      #endregion   
    }
  }
}
