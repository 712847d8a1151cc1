/*
 * Turns FolderPoll configurations into XML text and back, using one shared XmlSerializer. While
 * EncryptConfiguration is on, the main configuration file is encrypted and decrypted as a whole
 * text through StringCipher; snippets are always read as plain XML. Read failures come back as
 * null with a message in the out parameter, and write failures are logged and reported as false.
 */
using System;
using System.IO;
using NormeRex.Common;
using System.Text;
using System.Xml.Serialization;
using FolderPoll.Core.Utilities;

namespace FolderPoll.Core
{
    /// <summary>
    /// Reads and writes the FolderPoll configuration XML; the configuration file is encrypted while
    /// <see cref="NormeRexFolderPollVariables.EncryptConfiguration" /> is on.
    /// </summary>
    public class FolderPollConfigSerializer
    {
        /// <summary>
        /// Built once and shared, because constructing an XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(FolderPoll));

        /// <summary>Gets the encoding of the configuration file.</summary>
        public Encoding Encoding => Encoding.UTF8;

        /// <summary>
        /// The flag is read on every call, so a file written while it had the other value fails to
        /// decrypt or parse and returns null with an error.
        /// </summary>
        public FolderPoll DeserializeFromFile(string path, out string error) =>
            ReadFile(path, NormeRexFolderPollVariables.EncryptConfiguration, out error);

        /// <summary>Reads a snippet: a plain configuration file whose polls are merged into the configuration.</summary>
        public FolderPoll DeserializeSnippetFile(string path, out string error) => ReadFile(path, false, out error);

        public bool SerializeToFile(FolderPoll configuration, string path)
        {
            try
            {
                // Serializes into memory without a byte order mark, so the text handed to the
                // cipher starts with the XML itself; the writer is disposed before ToArray so that
                // its buffer is flushed.
                var utf8 = new UTF8Encoding(false);
                using (var stream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(stream, utf8))
                    {
                        Serializer.Serialize(writer, configuration);
                    }
                    var text = utf8.GetString(stream.ToArray());
                    File.WriteAllText(path, NormeRexFolderPollVariables.EncryptConfiguration ? StringCipher.Encrypt(text, Encoding) : text, Encoding);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Write.Error($"The configuration file \"{path}\" cannot be written.", ex);
                return false;
            }
        }

        private FolderPoll ReadFile(string path, bool encrypted, out string error)
        {
            try
            {
                var text = File.ReadAllText(path, Encoding);
                return DeserializeFromString(encrypted ? StringCipher.Decrypt(text, Encoding) : text, out error);
            }
            catch (Exception ex)
            {
                error = $"The file \"{path}\" cannot be read: {ex.Message}";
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
                // XmlSerializer wraps parse errors in InvalidOperationException, so the inner
                // message, which carries the position, is preferred.
                error = $"The configuration is not valid: {(ex.InnerException ?? ex).Message}";
                return null;
            }
        }
    }
}
