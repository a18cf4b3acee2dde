/*
 * Requests setting a date and time, held as two strings under the JSON names date and time. The
 * DateTime constructor writes them with the invariant culture as yyyy/MM/dd and HH:mm:ss.
 * TimeStamp parses the pair back with the same pattern, so a value round-trips to whole seconds.
 */
#region
using System;
using Newtonsoft.Json;
using System.Globalization;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataSetDateTimeReqV1 : DataBase, IDataGetSetParameter
	{

		#region Parameters

		[JsonProperty("date")]
		public string Date { get; set; }
		[JsonProperty("time")]
		public string Time { get; set; }

		public override string Subtype { get; } = nameof(DataSetDateTimeReqV1);

		[JsonIgnore]
		public DateTime TimeStamp
		{
			get
			{
				var str = Date + " " + Time;
				var format = "yyyy/MM/dd HH:mm:ss";
				try
				{
					var provider = CultureInfo.InvariantCulture;
					return DateTime.ParseExact(str, format, provider);
				}
				catch (FormatException)
				{
					// Invalid format
				}
				// Reached only when parsing throws a FormatException, and DateTime.MinValue stands
				// for an unparseable pair. Examples are a Date written with dashes instead of
				// slashes, or a null part, which concatenates as empty and so fails the pattern.
				return DateTime.MinValue;
			}
		}
		#endregion

        // Constructors
        #region Constructors

		public DataSetDateTimeReqV1()
		{

		}

		public DataSetDateTimeReqV1(DataSetDateTimeReqV1 origin)
		{
			Date = origin.Date;
			Time = origin.Time;
		}

		public DataSetDateTimeReqV1(DateTime dateTime)
		{
			Date = dateTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
			Time = dateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
		}

        private void UpdateParameter()
        {
            
        }

		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"*** NOT SUPPORTED ***";
        }

		#endregion

	}
}
