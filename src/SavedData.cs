using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Bubbles
{
    /// <summary>
    /// The player's profile, which MainGame serializes to Profile.xml.
    /// </summary>
    public class SavedData
    {
        /// <summary>
        /// Level filename to what is saved of that level.
        /// </summary>
        public SavedLevelDataDictionary Levels = new SavedLevelDataDictionary();

        /// <summary>
        /// Filename of the last level played, or null for none.
        /// </summary>
        public string LastLevel;

        /// <summary>
        /// A new profile has sound on.
        /// </summary>
        public bool SoundEnabled = true;
    }

    /// <summary>
    /// A dictionary that XmlSerializer can write, each entry as a Level element named by its
    /// filename.
    /// </summary>
    public class SavedLevelDataDictionary : Dictionary<string, SavedLevelData>, IXmlSerializable
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(SavedLevelData));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }

            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                string filename = reader.GetAttribute("Filename");
                reader.ReadStartElement("Level");
                Add(filename, (SavedLevelData)serializer.Deserialize(reader));
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, SavedLevelData> level in this)
            {
                writer.WriteStartElement("Level");
                writer.WriteAttributeString("Filename", level.Key);
                serializer.Serialize(writer, level.Value);
                writer.WriteEndElement();
            }
        }
    }
}
