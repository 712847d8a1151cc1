/*
 * Copies the current log settings from the PollConfigurationViewModel resolved from the container,
 * so editing here does not change that view model's values. Only the log file path is validated.
 */
using System.ComponentModel;
using System.IO;
using FolderPoll.Core;
using GalaSoft.MvvmLight;
using Unity;

namespace CastHelpers
{
    /// <summary>
    /// The view model of the log settings dialog, started from the current log settings.
    /// </summary>
    internal class LogViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly string defaultLogFilePath;
        private bool isLogEnabled;
        private bool isCustomLogEnabled;
        private bool isDefaultLogEnabled;
        private string logFilePath;

        public LogViewModel(IUnityContainer container)
        {
            var current = container.Resolve<PollConfigurationViewModel>();
            // The default path is whatever the registered log writer reports.
            this.defaultLogFilePath = container.Resolve<ILogWriter>().DefaultLogFilePath;
            this.isLogEnabled = current.IsLogEnabled;
            this.isCustomLogEnabled = current.IsCustomLogEnabled;
            this.isDefaultLogEnabled = current.IsDefaultLogEnabled;
            this.logFilePath = current.LogFilePath;
        }

        public bool IsLogEnabled
        {
            get => this.isLogEnabled;
            set
            {
                this.isLogEnabled = value;
                this.RaisePropertyChanged(() => this.IsLogEnabled);
                // The error on LogFilePath depends on IsLogEnabled, so the path's change is raised
                // to make its field validate again.
                this.RaisePropertyChanged(() => this.LogFilePath);
            }
        }

        public bool IsCustomLogEnabled
        {
            get => this.isCustomLogEnabled;
            set
            {
                this.isCustomLogEnabled = value;
                this.RaisePropertyChanged(() => this.IsCustomLogEnabled);
            }
        }

        /// <summary>Gets or sets whether the default log file is used; the custom path is used otherwise.</summary>
        public bool IsDefaultLogEnabled
        {
            get => this.isDefaultLogEnabled;
            set
            {
                this.isDefaultLogEnabled = value;
                this.IsCustomLogEnabled = !value;
                // Choosing the default fills in the default path. Choosing custom empties the
                // field, so any path typed earlier is lost.
                this.LogFilePath = value ? this.defaultLogFilePath : string.Empty;
                this.RaisePropertyChanged(() => this.IsDefaultLogEnabled);
            }
        }

        public string LogFilePath
        {
            get => this.logFilePath;
            set
            {
                this.logFilePath = value;
                this.RaisePropertyChanged(() => this.LogFilePath);
            }
        }

        public bool HasErrors => this.Error != null;

        public string Error => this[nameof(this.LogFilePath)];

        /// <summary>
        /// With logging off, any path passes. With logging on, a blank path fails, and so does a
        /// path whose folder does not exist. A bare name such as log.txt also fails, because its
        /// directory part is empty.
        /// </summary>
        public string this[string columnName] =>
            columnName == nameof(this.LogFilePath) && this.IsLogEnabled
            && (string.IsNullOrWhiteSpace(this.LogFilePath) || !Directory.Exists(Path.GetDirectoryName(this.LogFilePath)))
                ? "* Please provide a log file in an existing folder."
                : null;
    }
}
