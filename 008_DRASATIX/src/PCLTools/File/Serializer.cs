/*
 * Reads and writes objects through a caller-supplied stream, either as XML via XmlSerializer or as
 * JSON via Newtonsoft.Json, and reuses the first-character checks of the JSON helper. Each method
 * disposes the stream, or a reader or writer over it, when done, so the stream cannot be used
 * again afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using DRASATIX.PCL.Tools.DataFormat;
using Newtonsoft.Json;

namespace PCLTools.File
{
    public class Serializer
    {
        public static void Serialize<T>(T obj, Stream fileStream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            var stream = fileStream;
            serializer.Serialize(stream, obj);
            stream.Dispose();
        }

        /// <summary>
        /// Putting the stream first tells this JSON overload apart from the XML one. Any exception
        /// during serialization or writing is swallowed and reported as false.
        /// </summary>
        public static bool Serialize<T>(Stream fileStream, T json)
        {
            try
            {
                string jsonString = JsonConvert.SerializeObject(json);
                var streamWriter = new StreamWriter(fileStream);
                streamWriter.Write(jsonString);
                // Disposing flushes the buffered text to the stream; before that, the text may not
                // have reached it.
                streamWriter.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static T Deserialize<T>(Stream fileStream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            var streamReader = new StreamReader(fileStream);
            T res = (T)serializer.Deserialize(streamReader);
            streamReader.Dispose();
            return res;
        }

        public static T DeserializeObject<T>(Stream fileStream) where T : new()
        {
            var streamReader = new StreamReader(fileStream);
            var jsonString = streamReader.ReadToEnd();
            streamReader.Dispose();

            return JSON.DeserializeObject<T>(jsonString);
        }

        public static List<T> DeserializeList<T>(Stream fileStream)
        {
            var streamReader = new StreamReader(fileStream);
            var jsonString = streamReader.ReadToEnd();
            streamReader.Dispose();

            if (jsonString.StartsWith("["))
            {
                return JsonConvert.DeserializeObject<List<T>>(jsonString);
            }
            else
            {
                return null;
            }
        }
    }
}
