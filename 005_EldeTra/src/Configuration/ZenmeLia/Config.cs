using System.IO;
using System.Xml.Linq;

namespace EldeTra.Configuration.ZenmeLia
{
    /// <summary>
    /// Sectioned settings kept in one xml file:
    /// &lt;Config&gt;&lt;Section Name="..."&gt;&lt;Setting Name="..." Value="..." /&gt;&lt;/Section&gt;&lt;/Config&gt;.
    /// The owner declares the sections and keys with their defaults; the file only sets values of
    /// declared keys.
    /// </summary>
    public class Config
    {
        public string FileName;
        public Sections Sections;

        public Config(string fileName)
        {
            FileName = fileName;
            Sections = new Sections();
        }

        /// <summary>
        /// Reads the file and sets the value of every declared key it holds; keys and sections the
        /// owner did not declare are ignored. Returns false when there is no file to read. A file
        /// that is not valid xml throws.
        /// </summary>
        public bool Load()
        {
            if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
            {
                return false;
            }
            XDocument document = XDocument.Load(FileName);
            foreach (XElement sectionElement in document.Root.Elements("Section"))
            {
                string sectionName = (string)sectionElement.Attribute("Name");
                if (sectionName == null || !Sections.ContainsKey(sectionName))
                {
                    continue;
                }
                Settings settings = Sections[sectionName].Settings;
                foreach (XElement settingElement in sectionElement.Elements("Setting"))
                {
                    string settingName = (string)settingElement.Attribute("Name");
                    if (settingName != null && settings.ContainsKey(settingName))
                    {
                        settings[settingName].Value = (string)settingElement.Attribute("Value") ?? string.Empty;
                        settings[settingName].WasInFile = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes every section and key with its current value, so the file lists all declared
        /// keys. The folder is created when it does not exist yet.
        /// </summary>
        public void Save()
        {
            XElement root = new XElement("Config");
            foreach (Section section in Sections.Values)
            {
                XElement sectionElement = new XElement("Section", new XAttribute("Name", section.Name));
                foreach (Setting setting in section.Settings.Values)
                {
                    sectionElement.Add(new XElement("Setting",
                        new XAttribute("Name", setting.Name),
                        new XAttribute("Value", setting.Value ?? setting.DefaultValue ?? string.Empty)));
                }
                root.Add(sectionElement);
            }
            string directory = Path.GetDirectoryName(Path.GetFullPath(FileName));
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            new XDocument(root).Save(FileName);
        }
    }
}
