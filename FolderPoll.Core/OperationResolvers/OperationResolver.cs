/*
 * Turns the NewFile section of a poll into a list of operation objects, one for each sub-element
 * that is present. All of them are given the injected log writer and disk manager, plus the poll
 * and the settings array. The order of the list is fixed by the sequence of checks below and not
 * by the order of the elements in the configuration.
 */
using System.Collections.Generic;
using NormeRex.Desktop.Licensing.Common;

namespace FolderPoll.Core.OperationResolvers
{
    /// <summary>
    /// Builds the operations a poll configures, in the order they run.
    /// </summary>
    internal class OperationResolver : IOperationResolver
    {
        private readonly ILogWriter _logWriter;
        private readonly IDiskOperationsManager _disk;
        private readonly IApplicationLauncher _launcher;
        private readonly ILicensingManager _licensingManager;

        public OperationResolver(ILogWriter logWriter, IDiskOperationsManager diskOperationsManager,
            IApplicationLauncher applicationLauncher, ILicensingManager licensingManager)
        {
            _logWriter = logWriter;
            _disk = diskOperationsManager;
            _launcher = applicationLauncher;
            _licensingManager = licensingManager;
        }

        public List<IFolderPollOperation> ResolveOperations(FolderPollPoll poll, FolderPollSetting[] settings)
        {
            var operations = new List<IFolderPollOperation>();
            var newFile = poll.NewFile;
            // A poll with no NewFile section gives an empty list rather than null, so callers can
            // iterate over the result without a check.
            if (newFile == null)
                return operations;

            // Only some operations receive the extra services: Print and the three launch
            // operations get the launcher, and only Launch gets the licensing manager.
            if (newFile.Print != null)
                operations.Add(new FolderPollOperationPrint(_logWriter, _disk, _launcher, poll, settings));
            if (newFile.Copy != null)
                operations.Add(new FolderPollOperationCopy(_logWriter, _disk, poll, settings));
            if (newFile.Move != null)
                operations.Add(new FolderPollOperationMove(_logWriter, _disk, poll, settings));
            if (newFile.Launch != null)
                operations.Add(new FolderPollOperationLaunchApplication(_logWriter, _disk, _launcher, _licensingManager, poll, settings));
            if (newFile.LaunchWorkOutProtocol != null)
                operations.Add(new FolderPollOperationLaunchWorkOutProtocol(_logWriter, _disk, _launcher, poll, settings));
            if (newFile.LaunchNormeRexAnalysis != null)
                operations.Add(new FolderPollOperationLaunchNormeRexAnalysis(_logWriter, _disk, _launcher, poll, settings));
            return operations;
        }
    }
}
