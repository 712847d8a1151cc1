/*
 * Edits the launch-application step of a poll's new-file handling. It holds the application path
 * and its arguments, validates the path, and moves both between the view model and the poll's
 * launch definition. LoadFromPoll sets the checked state only when a definition exists. SaveToPoll
 * removes, updates or creates the definition according to that state. The path checks apply only
 * while the operation is checked.
 */
using System;
using System.Collections.Generic;
using FolderPoll.Core;
using NormeRex.Common.Desktop;

namespace CastHelpers
{

    /// <summary>
    /// Provide a wrapper class for the launch action.
    /// </summary>
    internal class LaunchOperation : ActionViewModelBase
    {


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pollEditViewModel">The poll edit view model instance.</param>
        public LaunchOperation(PollEditViewModel pollEditViewModel) : base(pollEditViewModel)
        {

            this.Header = "Launch Application";

            // Naming LaunchApplication here keeps it out of the base class's common property
            // checks, so only the checks registered below apply to it.
            this.CommonPropertyValidationCheckExclusions = new List<string> { nameof(this.LaunchApplication) };

            this.MakePropertyValidationChecks();
        }


        /// <summary>
        /// Get or set the application to launch.
        /// </summary>
        public string LaunchApplication
        {
            // The getter hands the backing field to GetInstance, and the setter updates both the
            // field and SetInstance, so the two stay in step.
            get => this.GetInstance(() => this.LaunchApplication, this.launchApplication);
            set
            {

                this.launchApplication = value;

                this.SetInstance(() => this.LaunchApplication, value, false);

                this.RaisePropertyChanged(() => this.LaunchApplication);

            }
        }


        /// <summary>
        /// Gets or sets the launch arguments.
        /// </summary>
        public string LaunchArguments
        {
            // Arguments are stored as given, null or empty included, and no validation is
            // registered for them.
            get => this.launchArguments;
            set
            {

                this.launchArguments = value;

                this.RaisePropertyChanged(() => this.LaunchArguments);

            }
        }


        /// <summary>
        /// Make the property validation checks.
        /// </summary>
        private void MakePropertyValidationChecks()
        {

            // For the launch application.

            this.AddValidation(
                () => this.LaunchApplication,
                new List<KeyValuePair<Func<bool>, string>>
                {
                    new KeyValuePair<Func<bool>, string>(
                        this.IsLaunchApplicationSelected,
                        "* Please select an application to launch."
                    ),
                    new KeyValuePair<Func<bool>, string>(
                        this.IsLaunchApplicationValid,
                        "* Please select a valid application to launch."
                    )
                });


        }


        /// <summary>
        /// Notifying both properties lets bindings refresh after values are loaded or replaced in
        /// bulk.
        /// </summary>
        public override void RaiseAllPropertiesChanged()
        {

            this.RaisePropertyChanged(() => this.LaunchApplication);
            this.RaisePropertyChanged(() => this.LaunchArguments);

        }

        public override void LoadFromPoll(
            FolderPollPoll poll
        )
        {

            // With no launch definition, the fields and the checked state are left unchanged.
            if (poll.NewFile.Launch is not null)
            {

                this.LaunchApplication = poll.NewFile.Launch.Application;
                this.LaunchArguments = poll.NewFile.Launch.Arguments;
                this.IsOperationChecked = true;

            }

        }

        public override void SaveToPoll(
            FolderPollPoll poll
        )
        {

            // Unchecked removes the definition; checked either updates the existing one in place
            // or creates a new one.
            if (!this.IsOperationChecked)

                // Not checked, so just remove the operation definition.

                poll.NewFile.Launch = null;

            else if (poll.NewFile.Launch is not null)
            {

                // Checked and operation already exists, so just update it.

                poll.NewFile.Launch.Application = this.LaunchApplication;
                poll.NewFile.Launch.Arguments = this.LaunchArguments;

            }
            else

                // Checked and needs to be added.

                poll.NewFile.Launch = new FolderPollPollNewFileLaunch
                {
                    Application = this.LaunchApplication,
                    Arguments = this.LaunchArguments
                };

        }


        /// <summary>
        /// Passing false follows the dispose pattern for finalizers, which must not touch managed
        /// objects.
        /// </summary>
        ~LaunchOperation()
        {
            this.Dispose(false);
        }


        private bool IsLaunchApplicationSelected()
        {

            // Null and "" fail here; a path of only spaces passes this check but fails
            // IsLaunchApplicationValid.
            if (this.IsOperationChecked)
                return !string.IsNullOrEmpty(this.LaunchApplication);

            return true;

        }


        private bool IsLaunchApplicationValid()
        {

            // File.Exists returns false for directories, invalid or inaccessible paths, and
            // resolves a relative path against the current working directory.
            if (this.IsOperationChecked)
                return System.IO.File.Exists(this.LaunchApplication);

            return true;

        }

        #region Fields

        /// <summary>
        /// Backing field for LaunchApplication, kept alongside the value stored through
        /// SetInstance.
        /// </summary>
        private string launchApplication;

        private string launchArguments;

        #endregion // Fields

    }

}
