/*
 * Loads a delimited text file into per-column lists and offers helpers that turn a column into
 * numbers for further processing. The first non-empty line is the header, and it can be filtered
 * to named columns. The first data row fixes each kept column as numeric or text. Every later row,
 * including that first data row, is appended to the kept columns by field position. Columns and
 * Header are rebuilt only when a header line is read, so they stay null until ReadCSV has seen
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    public class CSV
    {
        /// <summary>
        /// Columns is keyed by the field position in the header line, not by a running count. With
        /// a filter, the keys can therefore have gaps, for example 0, 3 and 5.
        /// </summary>
        public Dictionary<int,Column> Columns { get; set; }
        public Dictionary<string, int> Header { get; set; }

        /// <summary>
        /// Each entry is unboxed to double. A column typed as text holds strings, so the conversion
        /// throws InvalidCastException for it.
        /// </summary>
        public static double[] ToDoubleArray(Column column)
        {
            return Array.ConvertAll(column.Data.ToArray(), element => (double)element);
        }

        /// <summary>
        /// Works in place and returns the same array it was given, so the caller's array changes
        /// too. For example, {3, 5} with subtract 1 becomes {2, 4}.
        /// </summary>
        public static double[] ManipulateArray(double[] array, double subtract)
        {
            for (int i = 0; i < array.Count(); i++)
                array[i] = array[i] - subtract;
            return array;
        }
        
        /// <summary>
        /// Empty lines are skipped everywhere, including before the header. A row with more fields
        /// than the header has its extra fields dropped. A shorter row adds nothing to the missing
        /// columns, so the Data lists can end up with different lengths.
        /// </summary>
        public void ReadCSV(string filePath, char delimiter, List<string> columnNames = null)
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                string line;
                int i = 0;
                bool header = false;
                bool columnDefinition = true;
                List<int> columnsToUse = new List<int>();
               
                while ((line = reader.ReadLine()) != null)
                {
                    if (!String.IsNullOrEmpty(line))
                    {
                        string[] fields = line.Split(delimiter);
                       
                        if (!header)
                        {
                            // Both dictionaries are replaced here, so a second call discards data
                            // from the previous file once its header is read.
                            Header=new Dictionary<string, int>();
                            Columns = new Dictionary<int, Column>();
                            i = 0;
                            foreach (var item in fields)
                            {
                                if (columnNames == null || columnNames.Contains(item))
                                {
                                    // Dictionary.Add throws ArgumentException if two kept header
                                    // fields carry the same title.
                                    Header.Add(item, i);
                                    Columns.Add(i, new Column { Title = item, Index = i });
                                    columnsToUse.Add(i);
                                }
                                i++;
                            }
                            header = true;
                        }
                        else
                        {
                            // Only the first data row decides the types. If a numeric column has a
                            // text value in that row, the whole column is stored as strings.
                            if (columnDefinition)
                            {
                                i = 0;
                                foreach (var item in fields)
                                {
                                    if (columnsToUse.Contains(i))
                                    {
                                        double value;
                                        // TryParse uses the current culture, so the decimal
                                        // separator depends on the machine settings.
                                        if (double.TryParse(item, out value))
                                        {
                                            Columns[i].ColumnType = ColumnTypeE.Double;
                                        }
                                        else
                                        {
                                            Columns[i].ColumnType = ColumnTypeE.String;
                                        }
                                    }
                                    i++;
                                }
                                columnDefinition = false;
                            }
                            i = 0;
                            foreach (var item in fields)
                            {
                                if (columnsToUse.Contains(i))
                                {
                                    if (Columns[i].ColumnType == ColumnTypeE.Double)
                                    {
                                        double value;
                                        if (double.TryParse(item, out value))
                                        {
                                            Columns[i].Data.Add(value);
                                        }
                                        else
                                        {
                                            // A numeric column gets -999.999 for any later field
                                            // that does not parse, which keeps its rows aligned
                                            // with the other columns.
                                            Columns[i].Data.Add(-999.999);
                                        }
                                    }
                                    else
                                    {
                                        Columns[i].Data.Add(item);
                                    }
                                }
                                i++;
                            }

                        }
                    }
                }
            }
        }

        #region Definition

        public class Column
        {
            public int Index { get; set; }
            public string Title { get; set; }
            public ColumnTypeE ColumnType { get; set; }
            /// <summary>
            /// Each Column starts with its own empty list, so ReadCSV can append without creating
            /// one.
            /// </summary>
            public List<object> Data { get; set; } = new List<object>();
        }


        #endregion
        #region Enums

        public enum ColumnTypeE
        {
            String,
            Double
        }
        #endregion
    }
}
