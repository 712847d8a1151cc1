/*
 * Holds the manager's editable poll configuration. The constructor resolves the file path and the
 * serializer from the Unity container, then loads the file. Callers then edit the poll list and
 * the logging options in memory, and each edit sets HasChanges. SubmitChanges copies the list back
 * into the underlying Core.FolderPoll object, writes it through the serializer and clears
 * HasChanges. LoadFromString and Delete replace the whole object and raise ConfigurationChanged
 * with the new XML text or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text.RegularExpressions;
using CastHelpers;
using FolderPoll.Core;
using FolderPoll.Core.Utilities;
using NormeRex.Common;
using Unity;

namespace FolderPoll.Manager.Data
{
    public partial class FolderPollConfiguration
    {
        private readonly IUnityContainer _container;
        private readonly ApplicationService _paths;
        private readonly FolderPollConfigSerializer _serializer;
        private const string DefaultFilter = "*.*";
        /// <summary>
        /// Delete and LoadFromString replace this object rather than mutate it. Its Poll array goes
        /// stale while edits live in _polls, until SubmitChanges reassigns it.
        /// </summary>
        private Core.FolderPoll _configuration = new Core.FolderPoll();
        /// <summary>
        /// Working copy of the polls. It is filled from _configuration.Poll on load and copied back
        /// only on submit.
        /// </summary>
        private readonly List<FolderPollPoll> _polls = new List<FolderPollPoll>();
        
        #region Private properties
        private readonly string _path;
        #endregion

        #region Public properties
        public string Path => _path;

        /// <summary>
        /// A null or empty path gives false without touching the disk.
        /// </summary>
        public bool Exists => !string.IsNullOrEmpty(Path) && File.Exists(Path);

        public IEnumerable<FolderPollPoll> Polls => _polls;

        public string LogFilePath
        {
            get => _configuration.LogFilePath;
            set
            {
                // The comparison ignores case, so changing only the case of the path is not
                // recorded as a change.
                if (StringComparer.OrdinalIgnoreCase.Equals(_configuration.LogFilePath, value))
                    return;
                _configuration.LogFilePath = value;
                HasChanges = true;
            }
        }

        public bool IsLogEnabled
        {
            get => _configuration.Log;
            set
            {
                // LogSpecified is set on every assignment, and HasChanges is raised even when the
                // value is unchanged, unlike LogFilePath.
                _configuration.LogSpecified = true;
                _configuration.Log = value;
                HasChanges = true;
            }
        }

        /// <summary>
        /// Gets whether there are changes not being saved.
        /// </summary>
        public bool HasChanges { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Inits a new instance of the FolderPollConfiguration class.
        /// </summary>
        /// <param name="container">The Unity container.</param>
        public FolderPollConfiguration(IUnityContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            _container = container;
            _paths = _container.Resolve<ApplicationService>();
            _serializer = _container.Resolve<FolderPollConfigSerializer>();
            // Falls back to DefaultConfigurationPath when no path is configured, so _path is
            // always set before Load runs.
            var path = _paths.GetConfigurationFilePath();
            if (string.IsNullOrEmpty(path))
                path = _paths.DefaultConfigurationPath;
            _path = path;
            Load();
        }
        #endregion

        #region Events

        #region Events Declarations
        public event ConfigurationChangedEventHandler ConfigurationChanged;
        #endregion

        #region Events Methods
        private void OnConfigurationChanged(string xmlConfiguration)
        {
            // Copying the delegate to a local keeps a handler removed on another thread between
            // the check and the call from causing a null reference.
            var handler = ConfigurationChanged;
            handler?.Invoke(this, new ConfigurationChangedEventArgs(xmlConfiguration));
        }
        #endregion

        #endregion

        #region Methods Public
        public void SubmitChanges()
        {
            // The list must be copied in before validation and serialization, because both read
            // _configuration.Poll rather than _polls.
            _configuration.Poll = _polls.ToArray();
            // Bad identities are only logged here; they do not stop the save.
            ValidateSecurityConfiguration();
            // A false result from the serializer becomes an exception, and HasChanges stays true
            // so the edits remain pending.
            if (!_serializer.SerializeToFile(_configuration, _path))
                throw new Exception("Failed to update the configuration file.");
            HasChanges = false;
        }

        public FolderPollPoll CreatePoll()
        {
            // A new poll points at the user's Personal folder and watches all files ("*.*") with
            // zero delay. It has no action set, so ValidateFolderPoll rejects it until one is
            // added.
            return new FolderPollPoll
            {
                Folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                NewFile = new FolderPollPollNewFile
                {
                    Filter = DefaultFilter,
                    DelaySpecified = true,
                    Delay = 0
                }
            };
        }

        public string GetDefaultLogFilePath()
        {
            // The default log file is Log.txt in the folder of the executing assembly.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Log.txt");
        }

        public  bool ValidateFolderPoll(bool allowUnsavedChanges, out string errorMessage)
        {
            errorMessage = null;
            // Unsaved changes fail validation unless the caller allows them.
            if (HasChanges)
            {
                if (!allowUnsavedChanges)
                {
                    errorMessage = "The configuration has some unsaved changes.";
                    return false;
                }
            }

            if (!_polls.Any())
            {
                errorMessage = "There are no polls in current configuration.";
                return false;
            }
            
            // One failing poll invalidates the whole configuration. Each poll needs a folder, a
            // NewFile whose filter matches the file-name pattern, a delay whose text is digits
            // only (so a minus sign fails), and at least one of the six actions. The message does
            // not say which poll failed.
            if(_polls.Any(p=> 
                string.IsNullOrEmpty(p.Folder)
                || p.NewFile == null
                || string.IsNullOrEmpty(p.NewFile.Filter)
                || !Regex.Match(p.NewFile.Filter, @"^([^()\\|\/|\||\:|\<|\>|\.\""\n\r])+((\.|\*|\w| |\?)+)*$").Success
                || !Regex.Match(p.NewFile.Delay.ToString(), @"^\d+$").Success
                || (p.NewFile.Print == null
                    && p.NewFile.Copy == null
                    && p.NewFile.Move == null
                    && p.NewFile.Launch == null
                    && p.NewFile.LaunchWorkOutProtocol == null
                    && p.NewFile.LaunchNormeRexAnalysis == null)))
            {
                errorMessage = "Current poll configuration is not valid. Please review it and try again.";
                return false;
            }

            return true;
        }
        
        public void AddPoll(FolderPollPoll poll)
        {
            if (poll == null)
                throw new ArgumentNullException(nameof(poll));
            // Duplicates are not checked, so the same instance can be added twice.
            _polls.Add(poll);
            HasChanges = true;
        }

        public void RemovePoll(FolderPollPoll poll)
        {
            if (poll == null)
                throw new ArgumentNullException(nameof(poll));
            // Removing a poll that is not in the list does nothing to the list, yet still sets
            // HasChanges.
            _polls.Remove(poll);
            HasChanges = true;
        }

        public void ReplacePoll(FolderPollPoll current, FolderPollPoll replaceWith)
        {
            if (current == null)
                throw new ArgumentNullException(nameof(current));
            if (replaceWith == null)
                throw new ArgumentNullException(nameof(replaceWith));
            // IndexOf returns the first match; a poll that is not in the list gives -1 and throws
            // below.
            var index = _polls.IndexOf(current);
            if(index < 0 || index >= _polls.Count)
                throw new ArgumentException("The current poll instance was not found in the collection.", nameof(current));
            _polls[index] = replaceWith;
            HasChanges = true;
        }

        /// <summary>
        /// Deletes the configuration file.
        /// </summary>
        public void Delete()
        {
            // The file is deleted only if it exists, but the in-memory state is reset either way.
            if(Exists)
                File.Delete(_path);
            _polls.Clear();
            _configuration = new Core.FolderPoll();
            // Creates an empty Poll array, so later code that enumerates _configuration.Poll does
            // not hit null.
            EnsureFolderPollCollectionWasCreated();
            OnConfigurationChanged(string.Empty);
            // After a delete, memory and disk both hold nothing, so there is nothing left to save.
            HasChanges = false;
        }

        /// <summary>
        /// Loads the configuration from the given string.
        /// </summary>
        /// <param name="xmlConfiguration">The XML configuration as string.</param>
        public void LoadFromString(string xmlConfiguration)
        { 
            // If deserialization returns null, the next call replaces it with an empty
            // configuration.
            _configuration = _serializer.DeserializeFromString(xmlConfiguration, out var _);
            EnsureFolderPollCollectionWasCreated();
            // This must follow EnsureFolderPollCollectionWasCreated, because AddRange throws on a
            // null Poll array.
            ApplyConfiguration();
            // The loaded text is not written to disk, so it counts as unsaved until SubmitChanges.
            HasChanges = true;
            OnConfigurationChanged(xmlConfiguration);
        }

        public override string ToString()
        {
            if (!Exists)
                return string.Empty;

            try
            {
                // Returns the file's XML, decrypted first when the encryption flag is set. A
                // missing file or any read or decryption error gives an empty string.
                var xml = File.ReadAllText(_path, _serializer.Encoding);
                return NormeRexFolderPollVariables.EncryptConfiguration
                    ? StringCipher.Decrypt(xml, _serializer.Encoding) : xml;
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }
        #endregion
        
        #region Methods Private
        private void ApplyConfiguration()
        {
            // Rebuilds the working list from the deserialized array, dropping any earlier
            // in-memory edits.
            _polls.Clear();
            _polls.AddRange(_configuration.Poll);
        }

        private void EnsureFolderPollCollectionWasCreated()
        {
            if(_configuration == null)
                _configuration = new Core.FolderPoll();
            if (_configuration.Poll == null)
                _configuration.Poll = new FolderPollPoll[0];
        }
        
        private void ValidateSecurityConfiguration()
        {
            var configuration = _configuration;
            // Nothing is checked when there are no polls.
            if (configuration == null || !configuration.Poll.Any())
                return;

            var invalidIdentities = string.Empty;
            if (configuration.Security != null)
            {
                // Flattens every security setting's FileSystemAccess rules and keeps the
                // identities that do not resolve, except "anyone" and "everyone" in any case. The
                // kept names are joined, each followed by CRLF. For example, rules for an unknown
                // account "nobody" and for "Everyone" give "nobody\r\n".
                if (configuration.Security.Any())
                    invalidIdentities = configuration.Security
                        .SelectMany(setting => setting.FileSystemAccess, (setting, rule) => 
                            new
                            {
                                setting,
                                secureRule = rule
                            })
                        .Where(item => !IdentityResolves(item.secureRule.Identity)
                                       && !item.secureRule.Identity
                                           .ToLower()
                                           .Equals("anyone")
                                       && !item.secureRule.Identity
                                           .ToLower()
                                           .Equals("everyone"))
                        .Select(item => item.secureRule)
                        .Aggregate(invalidIdentities, (current, rule) => 
                            current + rule.Identity + "\r\n");
            }

            // Unresolved identities are only logged at debug level, and the save goes on.
            if(!string.IsNullOrEmpty(invalidIdentities))
                Logger.Write.DebugFormat(
                    "Security settings are incorrect in current configuration. The following identities were not found: {0}. They will be skipped.",
                    invalidIdentities);
        }

        private bool IdentityResolves(string identity)
        {
            var resolves = false;
            try
            {
                // Translate throws IdentityNotMappedException for unknown names, which is caught
                // below and gives false. A name that maps to a SID that is not an account SID,
                // such as Everyone's, also gives false through IsAccountSid. Other exception types
                // reach the caller.
                resolves = ((SecurityIdentifier) new NTAccount(identity).Translate(typeof(SecurityIdentifier))).IsAccountSid();
            }
            catch (IdentityNotMappedException)
            {
            }
            return resolves;
        }
        #endregion
    }
}
