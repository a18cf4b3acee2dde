/*
 * Reads and writes whole objects to files, either with BinaryFormatter (SerializeObject and
 * DeserializeObject) or with XmlSerializer (Serialize and Deserialize<T>). Both write methods
 * create the target folder first and overwrite an existing file. Read failures are caught:
 * DeserializeObject returns null, and Deserialize<T> returns a supplied default, which it can also
 * write to disk when the file is absent. The language manager uses the XML pair to load and save
 * its .lng files.
 */
using DRASATIX.WPF.Tools.Command;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace DRASATIX.WPF.Tools.File
{
    public class FileSerializerBase : ObservableClass
    {
        public static void SerializeObject(object obj, string filePath)
        {
            try
            {
                // The folder is created first so that File.Open only has to make the file;
                // FileMode.Create empties any existing file.
                var ordnerPfad = System.IO.Path.GetDirectoryName(filePath);
                if (!System.IO.Directory.Exists(ordnerPfad))
                {
                    System.IO.Directory.CreateDirectory(ordnerPfad);
                }

                System.IO.Stream fileStream = System.IO.File.Open(filePath, System.IO.FileMode.Create);
                BinaryFormatter binaryFormatter = new
                    BinaryFormatter();
                binaryFormatter.Serialize(fileStream, obj);
                fileStream.Close();
            }
            catch (Exception ex)
            {
                // Any failure in creating the folder, opening the file or serializing is shown in
                // a message box and swallowed, so the caller gets no sign that nothing was
                // written.
                ShowError(ex.Message);
            }

        }

        /// <summary>
        /// The dialog is shown by a method of its own, so SerializeObject also runs where WPF is
        /// absent (the tests).
        /// </summary>
        private static void ShowError(string message)
        {
            System.Windows.MessageBox.Show("TODO EXCEPTION:" + System.Environment.NewLine + message);
        }

        public static void Serialize<T>(T config, string filePath)
        {
            // There is no try block here, unlike in SerializeObject, so IO and XmlSerializer
            // exceptions reach the caller.
            var ordnerPfad = System.IO.Path.GetDirectoryName(filePath);
            if (!System.IO.Directory.Exists(ordnerPfad))
            {
                System.IO.Directory.CreateDirectory(ordnerPfad);
            }
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            // StreamWriter replaces any existing content at filePath.
            System.IO.StreamWriter overviewWriter = new System.IO.StreamWriter(filePath);
            xmlSerializer.Serialize(overviewWriter, config);
            overviewWriter.Close();
        }

        public static object DeserializeObject(string filePath)
        {
            System.IO.Stream fileStream = null;
            object obj = null;

            try
            {
                // FileMode.Open fails on a missing file, and that failure or any deserialization
                // error leaves obj null, which is what the caller receives.
                fileStream = System.IO.File.Open(filePath, System.IO.FileMode.Open);
                BinaryFormatter binaryFormatter = new
                    BinaryFormatter();
                obj = binaryFormatter.Deserialize(fileStream);
            }
            catch
            {
                obj = null;
            }

            // The stream is closed outside the try, so it is released even when Deserialize threw
            // after the file was opened.
            if (fileStream != null) fileStream.Close();

            return obj;
        }

        public static T Deserialize<T>(string filePath) where T : new()
        {
            // A freshly constructed T is the default, so a missing file is created holding a
            // default-constructed T.
            return Deserialize<T>(filePath, new T());
        }

        public static T Deserialize<T>(string filePath, T defaultObject, bool createFileIfNotExistent = true) where T : new()
        {
            T config;
            System.IO.FileStream file = null;
            try
            {
                // The file is opened read-only with FileShare.Read, so other readers may have it
                // open at the same time.
                file = new System.IO.FileStream(filePath, System.IO.FileMode.Open,
                    System.IO.FileAccess.Read, System.IO.FileShare.Read);

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

                config = (T)xmlSerializer.Deserialize(file);
            }
            catch (Exception)
            {
                // Any failure, whether a missing file or malformed XML, yields defaultObject.
                config = defaultObject;
                // Only a missing file is written, and only when createFileIfNotExistent is true; a
                // file that exists but fails to parse is left as it is.
                if (createFileIfNotExistent && !System.IO.File.Exists(filePath))
                {
                    Serialize<T>(config, filePath);
                }
            }

            if (file != null) file.Close();

            return config;
        }
    }
}
