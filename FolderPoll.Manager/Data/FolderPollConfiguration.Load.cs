using NormeRex.Common;

namespace FolderPoll.Manager.Data
{
    /// <summary>
    /// Handles a change of the whole configuration.
    /// </summary>
    public delegate void ConfigurationChangedEventHandler(FolderPollConfiguration sender, ConfigurationChangedEventArgs e);

    public partial class FolderPollConfiguration
    {
        /// <summary>
        /// Loads the configuration file, or an empty configuration when there is none, dropping unsaved changes.
        /// </summary>
        public void Load()
        {
            // The field is cleared first so a failed read falls back to an empty configuration
            // instead of keeping the previous one.
            _configuration = null;
            if (Exists)
            {
                _configuration = _serializer.DeserializeFromFile(Path, out var error);
                if (_configuration == null)
                    Logger.Write.Error(error);
            }
            // This must run before ApplyConfiguration, which copies Poll with AddRange and would
            // throw on a null array.
            EnsureFolderPollCollectionWasCreated();
            ApplyConfiguration();
            // A fresh load counts as saved. Listeners get the file text as it is on disk.
            HasChanges = false;
            OnConfigurationChanged(ToString());
        }
    }
}
