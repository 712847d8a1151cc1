/*
 * Provides the base view model for each operation panel of the poll dialog, the base class for the
 * operations that put the file into a target folder, and the Print operation. Validation is keyed
 * by property name. AddValidation registers a RuleValidator, SetInstance stores a value in a bag
 * and flags that property's validator, and HasErrors and the IDataErrorInfo indexer run Validate
 * whenever they are read. Subclasses implement LoadFromPoll and SaveToPoll to move state between
 * the panel and a FolderPollPoll. Folder checks go through the impersonation processor resolved
 * from the poll view model's container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using FolderPoll.Core;
using FolderPoll.Core.Impersonation;
using GalaSoft.MvvmLight;
using NormeRex.Common;
using Unity;

namespace CastHelpers
{
    /// <summary>
    /// The view model of one operation of the poll dialog: whether it is checked, its fields and their validation.
    /// </summary>
    internal abstract class ActionViewModelBase : ViewModelBase, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// There is one validator for each property name; calling AddValidation again for the same
        /// property replaces the earlier rules.
        /// </summary>
        private readonly Dictionary<string, RuleValidator> validators = new Dictionary<string, RuleValidator>();
        /// <summary>
        /// Holds the backing values of properties that use GetInstance and SetInstance instead of a
        /// field, keyed by the property name taken from the lambda.
        /// </summary>
        private readonly Dictionary<string, object> instances = new Dictionary<string, object>();
        private string header;
        private bool isOperationChecked;
        private bool isOperationEnabled = true;
        private string operationError;

        protected ActionViewModelBase(PollEditViewModel pollViewModel)
        {
            this.PollViewModel = pollViewModel ?? throw new ArgumentNullException(nameof(pollViewModel));
        }

        /// <summary>Raised when the operation is checked or unchecked.</summary>
        public event EventHandler IsOperationCheckedChanged;

        /// <summary>Gets the poll the operation belongs to.</summary>
        public PollEditViewModel PollViewModel { get; }

        public string Header
        {
            get => this.header;
            set => this.SetProperty(ref this.header, value);
        }

        public bool IsOperationChecked
        {
            get => this.isOperationChecked;
            set
            {
                // The event fires on every assignment, even when the value is unchanged, because
                // SetProperty here does not compare the old and new values.
                this.SetProperty(ref this.isOperationChecked, value);
                this.IsOperationCheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsOperationEnabled
        {
            get => this.isOperationEnabled;
            set => this.SetProperty(ref this.isOperationEnabled, value);
        }

        /// <summary>Gets or sets why the operation is not available.</summary>
        public string OperationError
        {
            get => this.operationError;
            set => this.SetProperty(ref this.operationError, value);
        }

        /// <summary>Gets or sets the properties whose errors show in the dialog's summary only, not on their field.</summary>
        protected List<string> CommonPropertyValidationCheckExclusions { get; set; } = new List<string>();

        public bool HasErrors
        {
            get
            {
                // Every validator is re-run before the check, so each read reflects the current
                // values and pays the full validation cost.
                foreach (var validator in this.validators.Values)
                {
                    validator.Validate();
                }
                return this.validators.Values.Any(validator => validator.HasError);
            }
        }

        /// <summary>
        /// Each failing validator adds its message, indented by two spaces and ending in a newline.
        /// For example, two failures give "  first\n  second\n".
        /// </summary>
        public string Error => this.HasErrors
            ? string.Concat(this.validators.Values.Where(validator => validator.HasError).Select(validator => "  " + validator.Error + "\n"))
            : string.Empty;

        public string this[string columnName]
        {
            get
            {
                // An unregistered property shows no error on its field, and neither does an
                // excluded one. Excluded properties still count towards HasErrors and Error.
                if (!this.validators.TryGetValue(columnName, out var validator) || this.CommonPropertyValidationCheckExclusions.Contains(columnName))
                {
                    return null;
                }
                validator.Validate();
                return validator.Error;
            }
        }

        /// <summary>Fills the fields from the poll.</summary>
        public void PopulateFieldsFromPoll(FolderPollPoll poll) => this.LoadFromPoll(poll);

        /// <summary>Writes the operation, as checked and filled in, into the poll.</summary>
        public void SetOperationCheckBox(FolderPollPoll poll) => this.SaveToPoll(poll);

        public abstract void LoadFromPoll(FolderPollPoll poll);

        public abstract void SaveToPoll(FolderPollPoll poll);

        /// <summary>Refreshes the fields and their validation after the poll changed.</summary>
        public void RefreshBindings() => this.RaiseAllPropertiesChanged();

        /// <summary>
        /// An empty property name tells the bindings that all properties changed, so the indexer is
        /// queried again for every bound field.
        /// </summary>
        public virtual void RaiseAllPropertiesChanged() => this.RaisePropertyChanged(string.Empty);

        protected void AddValidation<TProperty>(Expression<Func<TProperty>> propertyExpression, IList<KeyValuePair<Func<bool>, string>> validations)
        {
            this.validators[GetPropertyName(propertyExpression)] = new RuleValidator(validations);
        }

        /// <summary>
        /// Returns defaultValue when nothing has been stored yet. The cast throws if a value of
        /// another type was stored under the same name.
        /// </summary>
        protected TProperty GetInstance<TProperty>(Expression<Func<TProperty>> propertyExpression, TProperty defaultValue)
        {
            return this.instances.TryGetValue(GetPropertyName(propertyExpression), out var value) ? (TProperty)value : defaultValue;
        }

        protected void SetInstance<TProperty>(Expression<Func<TProperty>> propertyExpression, TProperty value, bool forceRaisePropertyEvents)
        {
            var name = GetPropertyName(propertyExpression);
            this.instances[name] = value;
            if (this.validators.TryGetValue(name, out var validator))
            {
                validator.SetDirty(true);
            }
            // Without forceRaisePropertyEvents the value and the dirty flag are updated, but bound
            // controls are not told about the change.
            if (forceRaisePropertyEvents)
            {
                this.RaisePropertyChanged(name);
            }
        }

        /// <summary>
        /// Assigns the value and raises the change without comparing it to the current value.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            this.RaisePropertyChanged(propertyName);
        }

        /// <summary>Gets the polled folder.</summary>
        protected string GetFolder() => this.PollViewModel.Folder;

        /// <summary>Tells whether the folder exists when reached with the account.</summary>
        protected bool ImpersonateDirectoryExists(ImpersonationSettings settings, string folder)
        {
            // A null or empty folder is reported as missing without impersonating.
            if (string.IsNullOrEmpty(folder))
            {
                return false;
            }
            try
            {
                return this.PollViewModel.Container.Resolve<ImpersonationProcessorBase>().ImpersonateFunction(settings, Directory.Exists, folder);
            }
            catch (Exception ex)
            {
                // Any failure while impersonating or probing is logged as a warning and treated as
                // the folder not existing.
                Logger.Write.Warn($"The folder \"{folder}\" cannot be reached.", ex);
                return false;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the event drops the references this instance holds to its subscribers.
                this.IsOperationCheckedChanged = null;
            }
        }
    }

    /// <summary>
    /// An operation that puts the file into a target folder (Copy, Move).
    /// </summary>
    internal abstract class FolderActionViewModel : ActionViewModelBase
    {
        private string targetFolder;
        private bool applySubdirectories;

        protected FolderActionViewModel(PollEditViewModel pollViewModel)
            : base(pollViewModel)
        {
        }

        public string TargetFolder
        {
            get => this.targetFolder;
            set => this.SetProperty(ref this.targetFolder, value);
        }

        public bool ApplySubdirectories
        {
            get => this.applySubdirectories;
            set => this.SetProperty(ref this.applySubdirectories, value);
        }
    }

    /// <summary>
    /// The Print operation: prints the file with its type's print command.
    /// </summary>
    internal class PrintOperation : ActionViewModelBase
    {
        public PrintOperation(PollEditViewModel pollViewModel)
            : base(pollViewModel)
        {
            this.Header = "Print";
        }

        public override void LoadFromPoll(FolderPollPoll poll)
        {
            // Both methods dereference poll.NewFile, so the poll must have a NewFile section. The
            // operation is checked exactly when that section has a Print element.
            this.IsOperationChecked = poll.NewFile.Print != null;
        }

        public override void SaveToPoll(FolderPollPoll poll)
        {
            // When checked, an existing Print element is kept as it is and a new empty one is
            // created only if none exists. When unchecked, the element is removed.
            poll.NewFile.Print = this.IsOperationChecked ? poll.NewFile.Print ?? new FolderPollPollNewFilePrint() : null;
        }
    }
}
