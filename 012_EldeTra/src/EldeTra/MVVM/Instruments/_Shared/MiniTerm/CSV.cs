/*
 * Loads a delimited text file into in-memory columns keyed by their position in the file,
 * optionally keeping only named columns. ReadCSV treats the first non-empty line as the header and
 * fills Header (name to position) and Columns (position to Column). It then uses the second
 * non-empty line both to fix each column's type and as the first data row. The static helpers turn
 * a column's boxed values into a double array and shift an array by a constant in place. ReadCSV
 * must run before Header or Columns are read, since both stay null until a header line is seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	public class CSV
	{
		/// <summary>
		/// Keys are the original field positions, not 0..n-1: with header "t;name;v" and
		/// columnNames ["t","v"] the keys are 0 and 2.
		/// </summary>
		public Dictionary<int, Column> Columns { get; set; }

		public Dictionary<string, int> Header { get; set; }

		/// <summary>
		/// Unboxes each stored object as double, so the column must be of type Double; a String
		/// column's values fail the cast.
		/// </summary>
		static public Double[] ToDoubleArray(Column column)
		{
			return Array.ConvertAll(column.Data.ToArray(), element => (double)element);
		}

		/// <summary>
		/// Changes the passed array in place and returns that same array, e.g. {5, 7} with subtract
		/// 2 becomes {3, 5}.
		/// </summary>
		static public Double[] ManipulateArray(Double[] array, Double subtract)
		{
			for (int i = 0; i < array.Count(); i++)
			{
				array[i] = array[i] - subtract;
			} return array;
		}

		/// <summary>
		/// Calling again rebuilds Header and Columns from the new file's header. Empty lines are
		/// skipped everywhere. Rows shorter than the header leave their last columns without a
		/// value, so column Data lists can differ in length.
		/// </summary>
		public void ReadCSV(string filePath, char delimiter, List<string> columnNames = null)
		{
			using (var reader = new System.IO.StreamReader(filePath))
			{
				int index = 0;
				bool setHeaders = false;
				bool setColumnTypes = true;
				string line;
				// Positions of the kept columns; later rows look fields up here so that
				// filtered-out positions are skipped.
				List<int> validColumIndex = new List<int>();

				while ((line = reader.ReadLine()) != null)
				{
					if (!string.IsNullOrEmpty(line))
					{
						string[] headers = line.Split(delimiter);

						//Read headers and initialize data structures for storing column names and their indices:
						if (!setHeaders)
						{
							Header = new Dictionary<string, int>();
							Columns = new Dictionary<int, Column>();
							index = 0;
							foreach (var header in headers)
							{
								// A null columnNames keeps every column. Dictionary.Add throws on
								// a repeated header name among the kept columns.
								if (columnNames == null || columnNames.Contains(header))
								{
									//Add data to dictionary which assigns the header name to the respective column index:
									Header.Add(header, index);
									//Add data to dictionary which assigns the column index to the respective column:
									Columns.Add(index, new Column() { Title = header, Index = index });
									validColumIndex.Add(index);
								}
								// Advanced for every field, kept or not, so indices stay aligned
								// with field positions in later rows.
								index++;
							}
							setHeaders = true;
						}
						//Parse and process the data rows:
						else
						{
							//Read the row denoting the ColumnTypes:
							if (setColumnTypes)
							{
								index = 0;
								foreach (var header in headers)
								{
									if (validColumIndex.Contains(index))
									{
										// The type is decided once from the first data row using
										// the current culture's number format; a later
										// numeric-looking value in a String column stays a string.
										if (double.TryParse(header, out Double result))
										{
											this.Columns[index].ColumnType = ColumnTypeE.Double;
										}
										else
										{
											this.Columns[index].ColumnType = ColumnTypeE.String;
										}
									}
									index++;
								}
								setColumnTypes = false;
							}

							// There is no else here, so the type-defining row also falls through
							// and is stored as data.
							index = 0;
							foreach (var value in headers)
							{
								//Process every valid column
								if (validColumIndex.Contains(index))
								{
									if (Columns[index].ColumnType == ColumnTypeE.Double)
									{
										if (double.TryParse(value, out Double result))
										{
											Columns[index].Data.Add(result);
										}
										else
										{
											Columns[index].Data.Add(-999.999);
										}
									}
									else
									{
										Columns[index].Data.Add(value);
									}
								}
								index++;
							}
						}
					}
				}
			}
		}


		public class Column
		{
			public int Index { get; set; }
			public string Title { get; set; }
			public ColumnTypeE ColumnType { get; set; }
			/// <summary>
			/// Holds double values for Double columns and string values for String columns, in row
			/// order.
			/// </summary>
			public List<object> Data { get; set; } = new List<object>();
		}
		public enum ColumnTypeE
		{
			String,
			Double
		}
	}
}
