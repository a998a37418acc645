/*
 * Tests the BackupLightroomFiles program end to end, and its Parameters and CatalogService types
 * directly. Each test gets a fresh folder holding a small SQLite catalog and the photo files it
 * lists. Most tests run the exe in that folder through TestEnvironment.Run and check its exit
 * code, its console output and the files under target. The updater test changes the LocalMachine
 * registry and removes its key again at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using alleNor.BackupLightroomFiles.Entities;
using alleNor.BackupLightroomFiles.Services;
using alleNor.CommonBL;
using Xunit;

namespace alleNor.Tests
{
    public class BackupLightroomFilesTests
    {
        /// <summary>
        /// The exe is expected beside the test assembly.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackupLightroomFiles.exe");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test works in its own folder and
        /// catalog.
        /// </summary>
        private readonly string _dir = TestEnvironment.NewFolder();
        private readonly string _catalog;
        private readonly string _target;

        /// <summary>
        /// A catalog with the tables and columns CatalogService reads: a.cr2 (rating 5, sidecar
        /// a.xmp) under Photos/2019/, b.jpg (3) and c.jpg (unrated) under Photos/2020/.
        /// </summary>
        public BackupLightroomFilesTests()
        {
            _catalog = Path.Combine(_dir, "catalog.lrcat");
            _target = Path.Combine(_dir, "target");
            // Root paths end in "/" and folder paths in "trip/" or "home/", so a file's folder is
            // their plain concatenation.
            var photos = Path.Combine(_dir, "Photos") + "/";
            using (var con = new SQLiteConnection("Data Source=" + _catalog))
            {
                con.Open();
                Execute(con, "create table AgLibraryRootFolder (id_local integer primary key, absolutePath text);" +
                    "create table AgLibraryFolder (id_local integer primary key, rootFolder integer, pathFromRoot text);" +
                    "create table AgLibraryFile (id_local integer primary key, folder integer, baseName text, extension text, sidecarExtensions text);" +
                    "create table Adobe_images (id_local integer primary key, rootFile integer, rating integer)");
                // The two roots bind to @p0 and @p1 through Execute.
                Execute(con, "insert into AgLibraryRootFolder values (1, @p0), (2, @p1)", photos + "2019/", photos + "2020/");
                Execute(con, "insert into AgLibraryFolder values (10, 1, 'trip/'), (20, 2, 'home/')");
                // Only a.cr2 has a sidecar extension; the empty strings mean none.
                Execute(con, "insert into AgLibraryFile values (100, 10, 'a', 'cr2', 'xmp'), (200, 20, 'b', 'jpg', ''), (300, 20, 'c', 'jpg', '')");
                // Adobe_images.rootFile points at AgLibraryFile.id_local: a gets rating 5, b gets
                // 3, and c stays null, i.e. unrated.
                Execute(con, "insert into Adobe_images values (1000, 100, 5), (2000, 200, 3), (3000, 300, null)");
            }
            // Each file holds its own relative path as text, so a copied target shows which source
            // it came from.
            foreach (var file in new[] { "2019/trip/a.cr2", "2019/trip/a.xmp", "2020/home/b.jpg", "2020/home/c.jpg" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(photos + file));
                File.WriteAllText(photos + file, file);
            }
        }

        private static void Execute(SQLiteConnection con, string sql, params object[] values)
        {
            using (var cmd = new SQLiteCommand(sql, con))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the exe with _dir as the run's folder, so relative targets and generated logs land
        /// there.
        /// </summary>
        private (int ExitCode, string Output) Run(string arguments)
        {
            return TestEnvironment.Run(Exe, arguments, _dir);
        }

        private string Target(string file)
        {
            return Path.Combine(_target, file);
        }

        [Fact]
        public void HelpPrintsVersionDescriptionAndEverySwitch()
        {
            // -h prints help; every listed switch letter must appear as "-x " with a trailing
            // space.
            var (exitCode, output) = Run("-h -q");

            Assert.Equal(0, exitCode);
            Assert.Contains("BackupLightroomFiles 1.0.0.0", output);
            foreach (var key in "ctreqnsvlahu")
                Assert.Contains("-" + key + " ", output);
        }

        /// <summary>
        /// Each row breaks one rule: -s without -c, -c with neither -t nor -s, a rating that is no
        /// number, and an unknown operator.
        /// </summary>
        [Theory]
        [InlineData("-q -s", "-c")]
        [InlineData("-q -c x.lrcat", "-t")]
        [InlineData("-q -c x.lrcat -s -r x", "-r (the rating")]
        [InlineData("-q -c x.lrcat -s -e like", "-e (the operator")]
        public void BadArgumentsShowHelpWithTheReason(string arguments, string reason)
        {
            var (exitCode, output) = Run(arguments);

            Assert.Equal(1, exitCode);
            Assert.Contains("Missing or invalid parameter: " + reason, output);
            Assert.Contains("Usage:", output);
        }

        [Fact]
        public void ListPrintsThePickedFilesAndSidecars()
        {
            // With the default operator ">=" and -r 3, a.cr2 (5) and b.jpg (3) are picked, a.xmp
            // follows its raw file, and unrated c.jpg is left out.
            var (exitCode, output) = Run("-q -s -c " + _catalog + " -r 3");

            Assert.Equal(0, exitCode);
            Assert.Equal(new[] { "2019/trip/a.cr2", "2019/trip/a.xmp", "2020/home/b.jpg" },
                output.Replace(_dir + "/Photos/", "").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void BackupCopiesUnderTheTargetWithoutTheCommonRoot()
        {
            // The target is relative to the run's folder, _dir.
            var (exitCode, output) = Run("-q -c " + _catalog + " -t target -r 3");

            // The roots' common path _dir/Photos/ is stripped, so files land at target/2019/trip
            // and target/2020/home; c.jpg is unrated and not copied.
            Assert.Equal(0, exitCode);
            Assert.Contains("Succeeded", output);
            Assert.Equal("2019/trip/a.xmp", File.ReadAllText(Target("2019/trip/a.xmp")));
            Assert.Equal("2020/home/b.jpg", File.ReadAllText(Target("2020/home/b.jpg")));
            Assert.False(File.Exists(Target("2020/home/c.jpg")));
        }

        [Fact]
        public void FileThatCannotBeCopiedIsReportedAndTheOthersGoOn()
        {
            // The catalog still lists a.cr2, so its copy fails while a.xmp and c.jpg, picked since
            // no -r is given, are still copied.
            File.Delete(Path.Combine(_dir, "Photos/2019/trip/a.cr2"));

            var (exitCode, output) = Run("-q -v -l run.log -c " + _catalog + " -t " + _target);

            Assert.Equal(1, exitCode);
            Assert.Contains("ERROR: Cannot copy", output);
            Assert.Contains("See the log file for further details.", output);
            // The console only points to the log, which gets the stack trace because of -v.
            Assert.Contains("Stack Trace:", File.ReadAllText(Path.Combine(_dir, "run.log")));
            Assert.Contains("Finished with errors.", output);
            Assert.True(File.Exists(Target("2019/trip/a.xmp")));
            Assert.True(File.Exists(Target("2020/home/c.jpg")));
        }

        [Fact]
        public void ExistingTargetIsOverwrittenQuietlyOrOnlyByANewerSource()
        {
            // The target b.jpg is dated an hour ahead, newer than its source.
            Directory.CreateDirectory(Target("2020/home"));
            File.WriteAllText(Target("2020/home/b.jpg"), "old");
            File.SetLastWriteTimeUtc(Target("2020/home/b.jpg"), DateTime.UtcNow.AddHours(1));

            // -n means only newer sources overwrite, so the newer "old" stays while the missing
            // a.cr2 is written.
            Assert.Equal(0, Run("-q -n -c " + _catalog + " -t " + _target + " -r 3").ExitCode);
            Assert.Equal("old", File.ReadAllText(Target("2020/home/b.jpg")));
            Assert.Equal("2019/trip/a.cr2", File.ReadAllText(Target("2019/trip/a.cr2")));

            // Now the target is an hour older than the source, so -n overwrites it.
            File.SetLastWriteTimeUtc(Target("2020/home/b.jpg"), DateTime.UtcNow.AddHours(-1));
            Run("-q -n -c " + _catalog + " -t " + _target + " -r 3");
            Assert.Equal("2020/home/b.jpg", File.ReadAllText(Target("2020/home/b.jpg")));

            File.WriteAllText(Target("2020/home/b.jpg"), "old");
            // Without -n, -q overwrites even the just-written target, which is newer than its
            // source.
            Run("-q -c " + _catalog + " -t " + _target + " -r 3");
            Assert.Equal("2020/home/b.jpg", File.ReadAllText(Target("2020/home/b.jpg")));
        }

        [Fact]
        public void ExistingTargetIsKeptOrOverwrittenAsAnsweredAtThePrompt()
        {
            // Both targets of a exist, so the program prompts once for each.
            Directory.CreateDirectory(Target("2019/trip"));
            File.WriteAllText(Target("2019/trip/a.cr2"), "old");
            File.WriteAllText(Target("2019/trip/a.xmp"), "old");
            // The prompt reads keys from a terminal: script gives the program one.
            var shell = Path.Combine(_dir, "prompt.sh");
            // script gives the program a terminal; "n" answers the a.cr2 prompt and, three seconds
            // later, "Y" answers the a.xmp prompt, while timeout bounds the run to 60 seconds.
            File.WriteAllText(shell, "(sleep 3; printf nY; sleep 3; printf x) | TERM=xterm MONO_IOMAP=all timeout 60 script -qec \"mono '"
                + Exe + "' -c '" + _catalog + "' -t '" + _target + "' -r 3\" /dev/null\n");
            var info = new System.Diagnostics.ProcessStartInfo("sh", shell) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                Assert.Contains("Backing up a.xmp... the file exists. Overwrite it (Y/N)? done", process.StandardOutput.ReadToEnd());
                process.WaitForExit();
            }
            // "n" kept a.cr2's old content; "Y" replaced a.xmp.
            Assert.Equal("old", File.ReadAllText(Target("2019/trip/a.cr2")));
            Assert.Equal("2019/trip/a.xmp", File.ReadAllText(Target("2019/trip/a.xmp")));
        }

        [Fact]
        public void LogFileGetsTheRunAndVerboseLinesAndIsAppendedWithA()
        {
            var log = Path.Combine(_dir, "run.log");

            // The first run copies everything and logs "Written" lines because of -v.
            Run("-q -v -c " + _catalog + " -t " + _target + " -r 3 -l " + log);
            // -a appends to the same log; with -n the targets just written are not older than
            // their sources, so they are skipped.
            Run("-q -a -c " + _catalog + " -t " + _target + " -r 3 -n -v -l " + log);
            // -l with no value is parsed to null, so the program names its own log
            // BackupLightroomFiles_*.log in the run folder.
            Run("-q -c " + _catalog + " -t " + _target + " -r 3 -l");

            var lines = File.ReadAllLines(log);
            // Lines from both runs being present shows the second run appended.
            Assert.Contains(lines, l => l.EndsWith("INFO: Written a.xmp"));
            Assert.Contains(lines, l => l.EndsWith("INFO: Skipped a.cr2"));
            var generated = Directory.GetFiles(_dir, "BackupLightroomFiles_*.log").Single();
            Assert.Contains("Succeeded", File.ReadAllText(generated));
            // The third run has no -v, so its log holds the result but no per-file lines.
            Assert.DoesNotContain("Written", File.ReadAllText(generated));
        }

        [Fact]
        public void NothingMatchingTheRatingEndsWithZeroFiles()
        {
            // No file is rated above 5, so the run succeeds with nothing copied and never creates
            // the target folder.
            var (exitCode, output) = Run("-q -c " + _catalog + " -t " + _target + " -r 5 -e >");

            Assert.Equal(0, exitCode);
            Assert.Contains("Done: 0 files to back up.", output);
            Assert.False(Directory.Exists(_target));
        }

        [Fact]
        public void UpdateStartsTheRegisteredUpdaterOrReportsThatNoneIs()
        {
            // false means a missing key is no error, so the test starts from no registered
            // updater.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Updater", false);
            // RunUpdater throws NotSupportedException when no Updater path is registered, and the
            // program prints its message as an ERROR line.
            Assert.Contains("ERROR: The alleNor Updater is not installed.", Run("-q -u").Output);

            var updater = Path.Combine(_dir, "updater.sh");
            var started = Path.Combine(_dir, "started");
            File.WriteAllText(updater, "#!/bin/sh\ntouch '" + started + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + updater).WaitForExit();
            TestEnvironment.RegisterUpdater(updater);

            Assert.Equal(0, Run("-q -u").ExitCode);
            // Process.Start does not wait for the updater, so the marker is polled for up to 10
            // seconds.
            Assert.True(SpinWait(() => File.Exists(started)));
            // Without the false argument this throws if the key is gone, and removing it keeps
            // later runs from finding an updater.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Updater");
        }

        [Fact]
        public void ParametersValidateAndPickTheOverwriteMode()
        {
            // Goes through ParseParams just as the exe does.
            Func<string[], Parameters> parse = args => new Parameters(args.ParseParams());

            Assert.True(parse(new string[0]).ShowHelpOnly);
            Assert.True(parse(new[] { "-u" }).UpdateOnly);
            // Built directly because ParseParams would read "-1" as a switch and not as the
            // rating.
            Assert.Throws<ArgumentException>(() => new Parameters(new Dictionary<string, string> { { "c", "x" }, { "s", null }, { "r", "-1" } }));
            var listing = parse(new[] { "-c", "x", "-s" });
            Assert.Equal(">=", listing.Operator);
            // Without -q an existing target is prompted for.
            Assert.Equal(Parameters.Overwrite.Prompt, listing.OverwriteFiles);
            Assert.Equal(Parameters.Overwrite.Overwrite, parse(new[] { "-c", "x", "-t", "d", "-q" }).OverwriteFiles);
            // -q alone overwrites, while -q with -n overwrites only with newer sources.
            Assert.Equal(Parameters.Overwrite.OnlyNewer, parse(new[] { "-c", "x", "-t", "d", "-q", "-n" }).OverwriteFiles);
        }

        [Fact]
        public void CommonPathIsTheLongestSharedFolder()
        {
            var service = CatalogService.Instance;

            // The result ends at the last shared separator: "2019/" and "2020b/" share
            // "/data/Photos/20", but only "/data/Photos/" is returned.
            Assert.Equal("C:/Photos/", service.GetCommonPath(new[] { "C:/Photos/2019/", "C:/Photos/2020/" }));
            Assert.Equal("/data/Photos/", service.GetCommonPath(new[] { "/data/Photos/2019/", "/data/Photos/2020b/" }));
            // Different drives share no folder, and an empty list gives "" as well.
            Assert.Equal("", service.GetCommonPath(new[] { "C:/Photos/", "D:/Photos/" }));
            Assert.Equal("", service.GetCommonPath(new string[0]));
        }

        [Fact]
        public void RatingIsComparedWithTheCheckedOperator()
        {
            Func<int, string, string[]> names = (rating, op) =>
                CatalogService.Instance.GetFileNamesByRating(_catalog, rating, op).Select(f => f.FileName).ToArray();

            // With a at 5, b at 3 and c unrated, "<" 5 yields b alone because the null rating of c
            // matches no comparison.
            Assert.Equal(new[] { "a.cr2", "b.jpg" }, names(3, ">="));
            Assert.Equal(new[] { "b.jpg" }, names(3, "="));
            Assert.Equal(new[] { "b.jpg" }, names(5, "<"));
            // With rating 0 even unrated c.jpg comes back and "like" is not rejected; with 3 it
            // is.
            Assert.Equal(new[] { "a.cr2", "b.jpg", "c.jpg" }, names(0, "like"));
            Assert.Throws<ArgumentException>(() => names(3, "like"));
        }

        [Fact]
        public void TargetFolderKeepsTheRootWithoutCommonPathAndWritesColonsAsDollars()
        {
            using (var con = new SQLiteConnection("Data Source=" + _catalog))
            {
                con.Open();
                // A root on another drive leaves the roots no common path.
                Execute(con, "insert into AgLibraryRootFolder values (3, 'D:/Archive/')");
                Execute(con, "insert into AgLibraryFolder values (30, 3, 'old/')");
                Execute(con, "insert into AgLibraryFile values (400, 30, 'd', 'tif', '')");
                Execute(con, "insert into Adobe_images values (4000, 400, 1)");
            }

            var file = CatalogService.Instance.GetFileNamesByRating(_catalog, 0, null).Single(f => f.FileName == "d.tif");

            // The whole root is kept since nothing is stripped, and "D:" becomes "D$" in the
            // target folder.
            Assert.Equal("D$/Archive/old/", file.TargetDirectory);
            Assert.Null(file.SidecarFileName);
        }

        /// <summary>
        /// SpinUntil gives up after 10000 ms and then returns false.
        /// </summary>
        private static bool SpinWait(Func<bool> condition)
        {
            return System.Threading.SpinWait.SpinUntil(condition, 10000);
        }
    }
}
