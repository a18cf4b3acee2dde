/*
 * Maps one key and text pair to an XML element named Item with Key and Text attributes; the empty
 * constructor lets XmlSerializer create instances.
 */
using System.Xml.Serialization;

namespace DRASATIX.WPF.Tools.Language
{
    #region Type Definition
    [XmlType(TypeName = "Item")]
    public class Translation
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("Text")]
        public string Text { get; set; }

        public Translation()
        {

        }
        public Translation(string key, string text)
        {
            Key = key;
            Text = text;
        }
    }
    #endregion
}
