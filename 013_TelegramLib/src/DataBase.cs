#region
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
#endregion

namespace TelegramLib
{
	/// <summary>
	/// Base of every telegram data class. The "subtype" key names the data class, and reading a
	/// telegram back creates the class it names.
	/// </summary>
	[JsonConverter(typeof(DataBaseConverter))]
	public abstract class DataBase
	{
		#region Parameters

		/// <summary>
		/// Written first, so a reader meets the class name before the fields.
		/// </summary>
		[JsonProperty("subtype", Order = -2)]
		public abstract string Subtype { get; }

		#endregion
	}

	/// <summary>
	/// Reads a DataBase object as the class its "subtype" names; writing is left to Newtonsoft.
	/// </summary>
	public class DataBaseConverter : JsonConverter
	{
		/// <summary>
		/// Subtype to class, built once from the concrete DataBase classes of this assembly.
		/// </summary>
		private static readonly Lazy<Dictionary<string, Type>> _types = new Lazy<Dictionary<string, Type>>(() =>
			typeof(DataBase).Assembly.GetTypes()
				.Where(t => typeof(DataBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
				.ToDictionary(t => ((DataBase)Activator.CreateInstance(t)).Subtype, t => t));

		public override bool CanWrite => false;

		public override bool CanConvert(Type objectType)
		{
			return typeof(DataBase).IsAssignableFrom(objectType);
		}

		/// <summary>
		/// An unknown or missing subtype falls back to the declared type; where that is abstract,
		/// the data reads as null.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			JObject jo = JObject.Load(reader);
			Type type;
			string subtype = (string)jo["subtype"];
			if (subtype == null || !_types.Value.TryGetValue(subtype, out type) || !objectType.IsAssignableFrom(type))
			{
				type = objectType;
			}
			if (type.IsAbstract)
			{
				return null;
			}
			object data = Activator.CreateInstance(type);
			using (JsonReader dataReader = jo.CreateReader())
			{
				serializer.Populate(dataReader, data);
			}
			return data;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
