/*
 * Checks operation rules by building operations directly, with services resolved from one shared
 * container, and running them on files in a PollFolder. The Move theory tries each file-conflict
 * strategy against a target that already exists. The launch test covers protocol-name extraction,
 * the launch arguments and a launcher that refuses to start.
 */
using System.IO;
using FolderPoll.Core;
using Unity;
using Xunit;

namespace FolderPoll.Tests
{
    /// <summary>
    /// The rules the operations follow, run on the operations the container's resolver would build.
    /// </summary>
    public class OperationRuleTests
    {
        /// <summary>
        /// The container is used only to resolve the services that the operation constructors take.
        /// </summary>
        private static readonly FolderPollContainer Container = new FolderPollContainer();

        /// <summary>
        /// The columns are: strategy, target content afterwards, whether the source remains, and
        /// the content of "f (1).txt" (null when that file is absent).
        /// </summary>
        [Theory]
        [InlineData(FileConflictResolutionStrategy.CreateWithNumberPrepend, "old", false, "new")]
        [InlineData(FileConflictResolutionStrategy.Skip, "old", false, null)]
        [InlineData(FileConflictResolutionStrategy.SkipNoDeleteSource, "old", true, null)]
        [InlineData(FileConflictResolutionStrategy.Overwrite, "new", false, null)]
        public void Move_OntoAnExistingFile_FollowsTheConflictStrategy(FileConflictResolutionStrategy strategy, string target, bool sourceKept, string numbered)
        {
            using (var folder = new PollFolder())
            {
                // The source holds "new" and has a fixed modified time, while the target already
                // holds "old".
                var source = folder.Drop("f.txt", "new");
                var modified = new System.DateTime(2020, 1, 2, 3, 4, 5);
                File.SetLastWriteTime(source, modified);
                folder.Drop("f.txt", "old", folder.Target);
                var poll = new FolderPollPoll
                {
                    Folder = folder.Source,
                    NewFile = new FolderPollPollNewFile { Move = new FolderPollPollNewFileMove { TargetFolder = folder.Target, FileConflict = strategy } }
                };

                // ExecuteOperation reports success for every strategy, the skips included.
                Assert.True(new FolderPollOperationMove(Container.Resolve<ILogWriter>(), Container.Resolve<IDiskOperationsManager>(), poll, null).ExecuteOperation(source));
                Assert.Equal(target, File.ReadAllText(Path.Combine(folder.Target, "f.txt")));
                // The stamped time appears on the target only when it holds the moved "new" file,
                // that is, with Overwrite.
                Assert.Equal(target == "new", File.GetLastWriteTime(Path.Combine(folder.Target, "f.txt")) == modified);
                Assert.Equal(sourceKept, File.Exists(source));
                var numberedPath = Path.Combine(folder.Target, "f (1).txt");
                // Only CreateWithNumberPrepend leaves a second file, "f (1).txt", holding "new".
                Assert.Equal(numbered, File.Exists(numberedPath) ? File.ReadAllText(numberedPath) : null);
            }
        }

        [Fact]
        public void ProtocolName_IsTakenFromTheFileName_TheKaleidoExport_OrTheFixedPath()
        {
            using (var folder = new PollFolder())
            {
                var script = folder.Script("manalysis.sh");
                // ProtocolFilePath is the fixed protocol that the interactive launch uses further
                // down.
                var settings = new FolderPollPollNewFileLaunchNormeRexAnalysis { MAnalysis = script, ProtocolsFolder = folder.Root, ProtocolFilePath = "fixed.assay-protocol" };
                var poll = new FolderPollPoll { Folder = folder.Source, NewFile = new FolderPollPollNewFile { LaunchNormeRexAnalysis = settings } };
                // The name Screen_01 and the protocol element inside the file feed the extraction
                // checks below.
                var file = folder.Drop("Screen_01.xml", "<export><protocol name=\"Alpha\" /></export>");
                // A fresh operation is built for each call, so each one reads the settings as they
                // stand at that moment.
                FolderPollOperationLaunchNormeRexAnalysis Operation() => new FolderPollOperationLaunchNormeRexAnalysis(
                    Container.Resolve<ILogWriter>(), Container.Resolve<IDiskOperationsManager>(), Container.Resolve<IApplicationLauncher>(), poll, null);

                settings.NameExtractionMethod = ProtocolNameExtractionMethod.Kaleido;
                // With this method, "Screen_01.xml" gives "Screen", which is resolved in
                // ProtocolsFolder.
                Assert.Equal(Path.Combine(folder.Root, "Screen.assay-protocol"), Operation().ExtractFileName(file));
                settings.NameExtractionMethod = ProtocolNameExtractionMethod.MainFileName;
                // MainFileName uses the whole base name, "Screen_01".
                Assert.Equal(Path.Combine(folder.Root, "Screen_01.assay-protocol"), Operation().ExtractFileName(file));
                settings.NameExtractionXPathMethod = ExtractProtocolNameXPathMethod.Kaleido;
                // This XPath method reads the name attribute of the export's protocol element,
                // "Alpha".
                Assert.Equal(Path.Combine(folder.Root, "Alpha.assay-protocol"), Operation().ExtractProtocolFileNameFromFile(file));

                settings.Interactive = true;
                // The interactive launch passes the fixed ProtocolFilePath exactly as set, not
                // joined to ProtocolsFolder, and adds no /noappwin.
                Assert.True(Operation().ExecuteOperation(file));
                Assert.Equal($"fixed.assay-protocol /import-raw:{file}\n", folder.ScriptOutput("manalysis.sh"));

                // When the launcher does not start the application, the operation reports failure.
                Assert.False(new FolderPollOperationLaunchNormeRexAnalysis(Container.Resolve<ILogWriter>(), Container.Resolve<IDiskOperationsManager>(),
                    new RefusingLauncher(), poll, null).ExecuteOperation(file));
            }
        }

        /// <summary>A launcher whose application does not start.</summary>
        private sealed class RefusingLauncher : IApplicationLauncher
        {
            public bool Launch(ILogWriter logWriter, string application, string arguments, string domain, string userName, string password) => false;

            public bool LaunchInteractively(ILogWriter logWriter, string application, string arguments) => false;

            public bool LaunchInteractively(ILogWriter logWriter, string application, string arguments, string domain, string userName, string password) => false;
        }
    }
}
