using System.Collections.Generic;
using System.IO;
using FolderPoll.Core;
using NormeRex.Common;

namespace FolderPoll.Shared
{
    /// <summary>
    /// Provides the preconfigured polls of a Kaleido version.
    /// </summary>
    internal abstract class FolderPollProviderBase
    {
        /// <summary>
        /// Each call yields the full set of polls for one Kaleido version; derived providers change
        /// the polls they get from their base before yielding them.
        /// </summary>
        public abstract IEnumerable<FolderPollPoll> GetPollConfigurations();

        /// <summary>
        /// Builds the launch of NormeRex Analysis with a protocol of the NormeRex protocols folder.
        /// </summary>
        protected FolderPollPollNewFileLaunchNormeRexAnalysis BuildNormeRexAnalysisExecutable(string protocolFileName)
        {
            // A null protocols folder is combined as an empty string, so the protocol path is then
            // just the protocol file name.
            return new FolderPollPollNewFileLaunchNormeRexAnalysis
            {
                MAnalysis = NormeRexDesktopVariables.AnalysisAppPath,
                ProtocolsFolder = NormeRexDesktopVariables.ProtocolsFolder,
                ProtocolFilePath = Path.Combine(NormeRexDesktopVariables.ProtocolsFolder ?? string.Empty, protocolFileName)
            };
        }
    }

    /// <summary>
    /// The Kaleido 2.0 polls on the Screening and Assay development folders of a later version's Data Transfer folder.
    /// </summary>
    internal abstract class DataTransferPollProvider : DefaultPollProvider
    {
        protected abstract string DataTransferFolder { get; }

        public override IEnumerable<FolderPollPoll> GetPollConfigurations()
        {
            foreach (var poll in base.GetPollConfigurations())
            {
                // Polls whose folder ends with \Screening go to the Screening folder of the Data
                // Transfer folder; every other poll goes to Assay development. The test is
                // case-sensitive.
                poll.Folder = DataTransferFolder + (poll.Folder.EndsWith(@"\Screening") ? @"\Screening" : @"\Assay development");
                yield return poll;
            }
        }
    }

    /// <summary>The Kaleido 3.0 polls.</summary>
    internal class Kaleido30Polls : DataTransferPollProvider
    {
        protected override string DataTransferFolder => @"C:\ProgramData\PerkinElmer\Kaleido\Data Transfer";
    }

    /// <summary>The Kaleido 4.0 polls: those of Kaleido 3.0.</summary>
    internal class Kaleido40Polls : Kaleido30Polls
    {
    }

    /// <summary>The Kaleido 4.1 polls.</summary>
    internal class Kaleido41Polls : DataTransferPollProvider
    {
        protected override string DataTransferFolder => @"C:\ProgramData\Revvity\Kaleido\Data Transfer";
    }

    /// <summary>
    /// The Kaleido 2.0 polls launching the WorkOut protocol named after the Kaleido file instead of NormeRex Analysis.
    /// </summary>
    internal class KaleidoWorkoutPolls : DefaultPollProvider
    {
        public override IEnumerable<FolderPollPoll> GetPollConfigurations()
        {
            foreach (var poll in base.GetPollConfigurations())
            {
                // Cleared so the poll carries only the WorkOut launch.
                poll.NewFile.LaunchNormeRexAnalysis = null;
                // The Specified flags make XmlSerializer write the value-type members beside them;
                // without them these settings would be left out of the saved file.
                poll.NewFile.LaunchWorkOutProtocol = new FolderPollPollNewFileLaunchWorkOutProtocol
                {
                    MRunResPath = WorkOutVariables.MRunResPath,
                    ProtocolsFolder = WorkOutVariables.ProtocolsFolder,
                    AutoProtocolFilename = true,
                    AutoProtocolFilenameSpecified = true,
                    NameExtractionMethod = ProtocolNameExtractionMethod.Kaleido,
                    NameExtractionMethodSpecified = true
                };
                yield return poll;
            }
        }
    }
}
