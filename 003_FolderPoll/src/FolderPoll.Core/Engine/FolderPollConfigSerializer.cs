using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace FolderPoll.Core
{
    /// <summary>
    /// Reads and writes the FolderPoll configuration XML.
    /// </summary>
    public class FolderPollConfigSerializer
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(FolderPoll));

        /// <summary>Gets the encoding of the configuration file.</summary>
        public Encoding Encoding => Encoding.UTF8;

        public FolderPoll DeserializeFromFile(string path, out string error)
        {
            try
            {
                return DeserializeFromString(File.ReadAllText(path, Encoding), out error);
            }
            catch (Exception ex)
            {
                error = $"The configuration file \"{path}\" cannot be read: {ex.Message}";
                return null;
            }
        }

        public FolderPoll DeserializeFromString(string xml, out string error)
        {
            error = null;
            try
            {
                using (var reader = new StringReader(xml))
                {
                    return (FolderPoll)Serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                error = $"The configuration is not valid: {(ex.InnerException ?? ex).Message}";
                return null;
            }
        }
    }
}
