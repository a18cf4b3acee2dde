/*
 * Writes objects to XML files and reads them back with XmlSerializer. It also provides a
 * dictionary that XmlSerializer can handle, written as one item element per entry holding a key
 * element and a value element. StoreObjToXML serializes using the object's runtime type, so
 * ReadObjFromXML must be given that same type to read the file back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.IO;

namespace Utils
{
	public static class DataStorageSimple
	{
		[XmlRootAttribute("dictionary")]
		public class SerializableDictionary<TKey, TValue>
			: Dictionary<TKey, TValue>, IXmlSerializable
		{
			#region IXmlSerializable Members
			public System.Xml.Schema.XmlSchema GetSchema()
			{
				return null;
			}

			public void ReadXml(XmlReader reader)
			{
				XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
				XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

				// An empty dictionary element has no end tag, so once the reader has moved past it
				// there is nothing more to consume.
				bool wasEmpty = reader.IsEmptyElement;
				reader.Read();

				if (wasEmpty) return;

				while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
				{
					reader.ReadStartElement("item");

					reader.ReadStartElement("key");
					TKey key = (TKey)keySerializer.Deserialize(reader);
					reader.ReadEndElement();

					reader.ReadStartElement("value");
					TValue value = (TValue)valueSerializer.Deserialize(reader);
					reader.ReadEndElement();

					// Add throws on a duplicate key, so a file that lists the same key twice fails
					// to load.
					this.Add(key, value);

					reader.ReadEndElement();
					// Skips whitespace so that the loop condition sees either the next item or the
					// closing dictionary tag.
					reader.MoveToContent();
				}
				reader.ReadEndElement();
			}

			public void WriteXml(System.Xml.XmlWriter writer)
			{
				XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
				XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

				foreach (TKey key in this.Keys)
				{
					writer.WriteStartElement("item");

					writer.WriteStartElement("key");
					keySerializer.Serialize(writer, key);
					writer.WriteEndElement();

					writer.WriteStartElement("value");
					TValue value = this[key];
					valueSerializer.Serialize(writer, value);
					writer.WriteEndElement();

					writer.WriteEndElement();
				}
			}
			#endregion
		}

		public static void StoreObjToXML(string filename, object obj)
		{
			System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(obj.GetType());
			
			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(filename, new UTF8Encoding());

			writer.Formatting = Formatting.Indented;
			writer.Indentation = 2;

			ser.Serialize(writer, obj);
			writer.Close();
		}
		public static object ReadObjFromXML(string filename, System.Type typ)
		{
			object obj;
			System.Xml.Serialization.XmlSerializer dser = new System.Xml.Serialization.XmlSerializer(typ);

			StreamReader t = new StreamReader(filename);
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are refused and no resolver is set, so the reader does not fetch external
			// entities.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			XmlReader xmlReader = XmlReader.Create(t, settings);
			obj = dser.Deserialize(xmlReader);
			xmlReader.Close();
			t.Close();
			return obj;
		}

	}
}
