/*
 * Exercises the polling engine end to end. Each test writes a config through PollFolder.Start,
 * drops files into the temporary source folder, and then polls for the expected files, script
 * output or log text, waiting up to 20 seconds by default. Operations that launch programs point
 * at shell scripts made by PollFolder.Script, and those scripts append each argument line to a
 * .out file, so that file shows exactly what the engine passed. Some tests use reflection to reach
 * internal members that no config can drive: the wrapped System.IO.FileSystemWatcher, a wildcard
 * matcher and an operation queue event.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FolderPoll.Core;
using Microsoft.Win32;
using Unity;
using Xunit;

namespace FolderPoll.Tests
{
    public class EngineTests
    {
        [Fact]
        public void Move_MovesTheFile_AndKeepsItsModifiedTime()
        {
            using (var folder = new PollFolder())
            {
                // The 500 ms Delay on NewFile leaves room for the test to stamp the dropped file's
                // modified time before the move runs.
                folder.Start("<Poll Folder=\"{in}\"><NewFile Filter=\"*.txt\" Delay=\"500\"><Move TargetFolder=\"{out}\" /></NewFile></Poll>");
                var source = folder.Drop("m.txt");
                var modified = new DateTime(2020, 1, 2, 3, 4, 5);
                // The timestamp is set after the drop so the file carries a fixed time that
                // differs from the time of the move.
                File.SetLastWriteTime(source, modified);
                var target = Path.Combine(folder.Target, "m.txt");
                // A move, not a copy: the target must exist and the source must be gone.
                Assert.True(PollFolder.WaitFor(() => File.Exists(target) && !File.Exists(source)));
                // This checks that the moved file kept the stamped time rather than getting the
                // time of the move.
                Assert.True(PollFolder.WaitFor(() => File.GetLastWriteTime(target) == modified));
            }
        }

        [Fact]
        public void Launch_RunsTheApplication_WithTheMacrosReplaced()
        {
            using (var folder = new PollFolder())
            {
                var script = folder.Script("launch.sh");
                // The macros are written as &lt;…&gt; because they sit inside an XML attribute.
                // Copy comes before Launch, so the copied file already exists when the copied path
                // is substituted.
                folder.Start("<Poll Folder=\"{in}\"><NewFile Filter=\"*.txt\"><Copy TargetFolder=\"{out}\" />" +
                             $"<Launch Application=\"{script}\" Arguments=\"&lt;SourceFilePath&gt; &lt;SourceFileNameNoExtNoQuotes&gt; &lt;CopiedFilePath&gt;\" /></NewFile></Poll>");
                folder.Drop("r.txt");
                // The script's echo joins its arguments with spaces and adds one newline. For
                // r.txt the line reads "{in}/r.txt r {out}/r.txt", with the middle macro giving
                // the name without extension or quotes.
                Assert.Equal($"{Path.Combine(folder.Source, "r.txt")} r {Path.Combine(folder.Target, "r.txt")}\n", folder.ScriptOutput("launch.sh"));
            }
        }

        [Fact]
        public void Print_RunsTheRegisteredPrintCommand_AndGoesOnWithoutOne()
        {
            using (var folder = new PollFolder())
            {
                var script = folder.Script("print.sh");
                // This makes ".fpt" a registered file type whose shell\print\command runs the test
                // script on the file ("%1"). The ".unregistered" extension gets no such entry.
                using (var type = Registry.ClassesRoot.CreateSubKey(".fpt"))
                    type.SetValue(string.Empty, "FolderPollTest.File");
                using (var command = Registry.ClassesRoot.CreateSubKey(@"FolderPollTest.File\shell\print\command"))
                    command.SetValue(string.Empty, $"\"{script}\" \"%1\"");

                // Print comes before Copy, and "*.*" matches both dropped files. Copy must still
                // run for the file that has no print command.
                folder.Start("<Poll Folder=\"{in}\"><NewFile Filter=\"*.*\"><Print /><Copy TargetFolder=\"{out}\" /></NewFile></Poll>");
                var printed = folder.Drop("p.fpt");
                folder.Drop("q.unregistered");
                // Only p.fpt reaches the print script, so its output holds exactly one line.
                Assert.Equal(printed + "\n", folder.ScriptOutput("print.sh"));
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Target, "q.unregistered"))));
                Assert.Contains("No print command is registered for the \".unregistered\" file type", File.ReadAllText(folder.LogFile));
            }
        }

        [Fact]
        public void LaunchWorkOutProtocol_GetsTheProtocolFoundByTheRegex()
        {
            using (var folder = new PollFolder())
            {
                var script = folder.Script("mrunres.sh");
                // The protocol file sits in the root folder, which the config below names as
                // ProtocolsFolder.
                var protocol = folder.Drop("assay.apr", folder: folder.Root);
                // The regex ^[a-z]+ applied to "assay42.xml" takes "assay". AutoProtocolFilename
                // then resolves that name to the assay.apr file in ProtocolsFolder. Exit="true"
                // adds the trailing /exit argument.
                folder.Start("<Poll Folder=\"{in}\"><NewFile Filter=\"*.xml\">" +
                             $"<LaunchWorkOutProtocol MRunResPath=\"{script}\" ProtocolsFolder=\"{{root}}\" AutoProtocolFilename=\"true\" " +
                             "NameExtractionMethod=\"RegEx\" NameExtractionRegEx=\"^[a-z]+\" Exit=\"true\" /></NewFile></Poll>");
                var file = folder.Drop("assay42.xml");
                Assert.Equal($"{protocol} {file} /exit\n", folder.ScriptOutput("mrunres.sh"));
            }
        }

        [Fact]
        public void LaunchNormeRexAnalysis_GetsTheProtocolReadByTheXPath()
        {
            using (var folder = new PollFolder())
            {
                var script = folder.Script("manalysis.sh");
                // The XPath /run/@protocol reads the protocol attribute of the dropped file's root
                // element. With the MainFileName method, that value names the protocol file in the
                // root folder.
                folder.Start("<Poll Folder=\"{in}\"><NewFile Filter=\"*.xml\">" +
                             $"<LaunchNormeRexAnalysis MAnalysis=\"{script}\" ProtocolsFolder=\"{{root}}\" ExtractProtocolName=\"true\" " +
                             "NameExtractionXPathMethod=\"MainFileName\" NameExtractionXPath=\"/run/@protocol\" /></NewFile></Poll>");
                // For this content the XPath yields "Cells", so the expected protocol is
                // root/Cells.assay-protocol.
                var file = folder.Drop("run.xml", "<run protocol=\"Cells\" />");
                Assert.Equal($"{Path.Combine(folder.Root, "Cells.assay-protocol")} /import-raw:{file} /noappwin\n", folder.ScriptOutput("manalysis.sh"));
            }
        }

        [Fact]
        public void IntervalPolling_WithAFilterWithoutExtension_PicksOnlyFilesWithoutOne()
        {
            using (var folder = new PollFolder())
            {
                // The filter "*." matches only names without an extension. IntervalPolling finds
                // files by scanning every Interval rather than by watcher events.
                folder.Start("<Poll Folder=\"{in}\" IntervalPolling=\"true\" Interval=\"1\"><NewFile Filter=\"*.\"><Copy TargetFolder=\"{out}\" /></NewFile></Poll>");
                folder.Drop("with.ext");
                folder.Drop("noext");
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Target, "noext"))));
                // The test waits 1.5 s after noext was copied, so the negative check on with.ext
                // is not merely early.
                Thread.Sleep(1500);
                Assert.False(File.Exists(Path.Combine(folder.Target, "with.ext")));
            }
        }

        [Fact]
        public void Watcher_PicksUpRenamedFilesInSubfolders_AndCopiesThemToTheSameSubfolder()
        {
            using (var folder = new PollFolder())
            {
                // The subfolder exists before Start, so the watcher covers it from the outset.
                Directory.CreateDirectory(Path.Combine(folder.Source, "sub"));
                folder.Start("<Poll Folder=\"{in}\" IncludeSubdirectories=\"true\"><NewFile Filter=\"*.txt\">" +
                             "<Copy TargetFolder=\"{out}\" ApplySubdirectories=\"true\" /></NewFile></Poll>");
                // The file is written as .tmp, which "*.txt" does not match, so only the rename
                // that follows can make the watcher pick it up.
                var temporary = folder.Drop("s.tmp", folder: Path.Combine(folder.Source, "sub"));
                File.Move(temporary, Path.ChangeExtension(temporary, ".txt"));
                // With ApplySubdirectories, the copy keeps the file's path relative to the source
                // folder, so it lands in out/sub.
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Target, "sub", "s.txt"))));
            }
        }

        [Fact]
        public void FolderExistencePolling_StartsWatchingWhenTheFolderAppears()
        {
            using (var folder = new PollFolder())
            {
                var later = Path.Combine(folder.Root, "later");
                // The polled folder does not exist at Start. FolderExistenceIntervalPolling checks
                // for it every FolderExistenceInterval and starts watching once it appears.
                folder.Start("<Poll Folder=\"{root}/later\" FolderExistenceIntervalPolling=\"true\" FolderExistenceInterval=\"1\">" +
                             "<NewFile Filter=\"*.txt\"><Copy TargetFolder=\"{out}\" /></NewFile></Poll>");
                Directory.CreateDirectory(later);
                folder.Drop("late.txt", folder: later);
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Target, "late.txt"))));
            }
        }

        [Fact]
        public void Watcher_GoesOnWatching_AfterAnErrorWhileTheFolderExists()
        {
            using (var folder = new PollFolder())
            {
                var found = new ConcurrentQueue<string>();
                // The poll is built in code and handed straight to a watcher, with no contract or
                // config file involved.
                var poll = new FolderPollPoll { Folder = folder.Source, NewFile = new FolderPollPollNewFile { Filter = "*.txt" } };
                // The watcher is resolved under its registration name. Disposing it at the end of
                // the using block stops it.
                using (var watcher = new FolderPollContainer().Resolve<IFileWatcher>("FolderPoll.Core.FileSystemWatcher"))
                {
                    // Every path the watcher reports is queued, so the test can look for the file
                    // dropped later.
                    watcher.Initialize(poll, "*.txt", found.Enqueue);
                    // The private _watcher field holds the System.IO.FileSystemWatcher that the
                    // class wraps.
                    var inner = watcher.GetType().GetField("_watcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher);
                    // This invokes the protected OnError with an InternalBufferOverflowException,
                    // the same path a real buffer overflow takes, so the wrapper's error handling
                    // runs.
                    typeof(System.IO.FileSystemWatcher).GetMethod("OnError", BindingFlags.NonPublic | BindingFlags.Instance)
                                                       .Invoke(inner, new object[] { new ErrorEventArgs(new InternalBufferOverflowException()) });
                    // A file dropped after the error must still reach the callback while the
                    // folder exists.
                    var file = folder.Drop("after.txt");
                    Assert.True(PollFolder.WaitFor(() => found.Contains(file)));
                }
            }
        }

        [Fact]
        public void RenameFilter_MatchesNamesWhateverTheirCase()
        {
            // MatchesPattern is static, hence the null target in Invoke. Its arguments are the
            // pattern first and the name second.
            var matcher = typeof(FolderPollContainer).Assembly.GetType("FolderPoll.Shared.WildcardMatcher").GetMethod("MatchesPattern");
            // "?" stands for exactly one character, and case is ignored. "R1.TXT" matches, while
            // "R12.TXT" has one character too many.
            Assert.True((bool)matcher.Invoke(null, new object[] { "r?.txt", "R1.TXT" }));
            Assert.False((bool)matcher.Invoke(null, new object[] { "r?.txt", "R12.TXT" }));
        }

        [Fact]
        public void OperationQueue_RunsAnEventThatCameAsTheFileQueueCompleted()
        {
            var queue = new FolderPollContainer().Resolve<IOperationQueue>();
            var completed = queue.GetType().GetEvent("FolderPollOperationQueueCompleted");
            var path = Path.Combine(Path.GetTempPath(), "queued.txt");
            var second = new RecordingExecutor();
            EventHandler again = null;
            // The handler removes itself first, so it runs only once. It then enqueues a second
            // executor for the same path while the completed event is being raised.
            again = (sender, e) =>
            {
                completed.RemoveEventHandler(queue, again);
                queue.EnqueueOperation(path, second);
            };
            completed.AddEventHandler(queue, again);
            queue.EnqueueOperation(path, new RecordingExecutor());
            // The test passes only if the operation enqueued during the completed event also runs,
            // within 5 seconds.
            Assert.True(PollFolder.WaitFor(() => second.Ran, 5));
        }

        /// <summary>
        /// A stub executor that records whether ExecuteOperations was called.
        /// </summary>
        private sealed class RecordingExecutor : IOperationExecutor
        {
            public bool Ran { get; private set; }

            public string Name => null;

            public int Delay => 0;

            public int ConfigOrder => 1;

            public bool HasActiveHandlers => true;

            public void Initialize(FolderPollPoll poll, FolderPollSetting[] settings, int index)
            {
            }

            /// <summary>
            /// The assignment's value, true, is also the return value, so the run counts as a
            /// success.
            /// </summary>
            public bool ExecuteOperations(string filePath) => Ran = true;

            public void Dispose()
            {
            }
        }

        [Fact]
        public void PollsOnOneFile_RunByDelayThenConfigOrder_AndAFailureSkipsTheRest()
        {
            using (var folder = new PollFolder())
            {
                var script = folder.Script("order.sh");
                // x.ord matches the first two polls, with the first delayed by 300 ms. x.bad
                // matches poll 3, whose application path does not exist, and poll 4, which copies.
                folder.Start($"<Poll Folder=\"{{in}}\"><NewFile Filter=\"*.ord\" Delay=\"300\"><Launch Application=\"{script}\" Arguments=\"first\" /></NewFile></Poll>" +
                             $"<Poll Folder=\"{{in}}\"><NewFile Filter=\"*.ord\"><Launch Application=\"{script}\" Arguments=\"second\" /></NewFile></Poll>" +
                             "<Poll Folder=\"{in}\"><NewFile Filter=\"*.bad\"><Launch Application=\"{root}/missing\" Arguments=\"x\" /></NewFile></Poll>" +
                             "<Poll Folder=\"{in}\"><NewFile Filter=\"*.bad\"><Copy TargetFolder=\"{out}\" /></NewFile></Poll>");
                folder.Drop("x.bad");
                folder.Drop("x.ord");
                // "second\nfirst\n" is 7 + 6 = 13 characters, so the wait ends once both launches
                // have written.
                Assert.True(PollFolder.WaitFor(() => File.Exists(Path.Combine(folder.Root, "order.sh.out")) &&
                                                     File.ReadAllText(Path.Combine(folder.Root, "order.sh.out")).Length >= 13));
                // The undelayed second poll runs before the delayed first one, even though it
                // comes later in the config.
                Assert.Equal("second\nfirst\n", File.ReadAllText(Path.Combine(folder.Root, "order.sh.out")));
                // Poll 3 fails on the missing application, so poll 4 on the same file is logged as
                // skipped.
                Assert.True(PollFolder.WaitFor(() => File.ReadAllText(folder.LogFile).Contains("The poll #4 is skipped")));
                // Because poll 4 was skipped, x.bad is never copied.
                Assert.False(File.Exists(Path.Combine(folder.Target, "x.bad")));
            }
        }
    }
}
