/*
 * Carries the XML text of a configuration that was just loaded to ConfigurationChanged
 * subscribers, or an empty string after a delete.
 */
using System;

namespace FolderPoll.Manager.Data
{
    public class ConfigurationChangedEventArgs : EventArgs
    {
        private readonly string _xmlConfiguration;

        public ConfigurationChangedEventArgs(string xmlConfiguration)
        {
            _xmlConfiguration = xmlConfiguration;
        }

        public string XmlConfiguration => _xmlConfiguration;
    }
}
