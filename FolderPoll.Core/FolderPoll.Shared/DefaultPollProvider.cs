/*
 * Supplies two built-in poll definitions. Each one watches a fixed folder for XML files whose
 * names start with a protocol name and sets LaunchNormeRexAnalysis from the matching
 * ".assay-protocol" file name through the base class helper. Both definitions use a 3000 ms delay.
 */
using System.Collections.Generic;
using FolderPoll.Core;

namespace FolderPoll.Shared
{
    internal class DefaultPollProvider : FolderPollProviderBase
    {
        /// <summary>
        /// Because this is an iterator, every enumeration creates new FolderPollPoll objects. A
        /// caller that enumerates twice gets separate instances that share nothing.
        /// </summary>
        public override IEnumerable<FolderPollPoll> GetPollConfigurations()
        {
            // The trailing "*" in Filter lets any suffix match, so "Alpha 384-well Screening
            // 01.xml" is picked up. DelaySpecified is set together with Delay.
            yield return new FolderPollPoll
            {
                Folder = @"C:\ProgramData\PerkinElmer\Kaleido\Workout\Screening",
                Name = "Alpha 384-well Screening",
                NewFile = new FolderPollPollNewFile
                {
                    Filter = "Alpha 384-well Screening*.xml",
                    DelaySpecified = true,
                    Delay = 3000,
                    LaunchNormeRexAnalysis = BuildNormeRexAnalysisExecutable("Alpha 384-well Screening.assay-protocol")
                }
            };

            // This second poll follows the same pattern in a different folder with its own
            // protocol name.
            yield return new FolderPollPoll
            {
                Folder = @"C:\ProgramData\PerkinElmer\Kaleido\Workout\Assay Development",
                Name = "Cell Confluency Assay Development",
                NewFile = new FolderPollPollNewFile
                {
                    Filter = "Cell Confluency Assay Development*.xml",
                    DelaySpecified = true,
                    Delay = 3000,
                    LaunchNormeRexAnalysis = BuildNormeRexAnalysisExecutable(
                        "Cell Confluency Assay Development.assay-protocol")
                }
            };
        }
    }
}
