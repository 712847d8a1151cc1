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
        public abstract IEnumerable<FolderPollPoll> GetPollConfigurations();

        /// <summary>
        /// Builds the launch of NormeRex Analysis with a protocol of the NormeRex protocols folder.
        /// </summary>
        protected FolderPollPollNewFileLaunchNormeRexAnalysis BuildNormeRexAnalysisExecutable(string protocolFileName)
        {
            return new FolderPollPollNewFileLaunchNormeRexAnalysis
            {
                MAnalysis = NormeRexDesktopVariables.AnalysisAppPath,
                ProtocolsFolder = NormeRexDesktopVariables.ProtocolsFolder,
                ProtocolFilePath = Path.Combine(NormeRexDesktopVariables.ProtocolsFolder ?? string.Empty, protocolFileName)
            };
        }
    }

    /// <summary>The Kaleido 3.0 polls: those of Kaleido 2.0.</summary>
    internal class Kaleido30Polls : DefaultPollProvider
    {
    }

    /// <summary>The Kaleido 4.0 polls: those of Kaleido 2.0.</summary>
    internal class Kaleido40Polls : DefaultPollProvider
    {
    }

    /// <summary>The Kaleido 4.1 polls: those of Kaleido 2.0.</summary>
    internal class Kaleido41Polls : DefaultPollProvider
    {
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
                poll.NewFile.LaunchNormeRexAnalysis = null;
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
