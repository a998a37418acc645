/*
 * Tests the Updater. UpdateServer, shared by every test through IClassFixture, serves updates that
 * CreateUpdate publishes into its folder. The tests then drive MainForm's check and install, the
 * command-line switches for registration and autorun, HasUpdates' version comparison, ReadUpdate's
 * refusals, the LZMA round trip, and InstallUpdate's retry, ignore and abort answers. Forms are
 * created on the window thread. Message boxes are answered from the test thread by polling
 * Application.OpenForms through Invoke. Tests remove the registry keys they write.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using alleNor.Updater;
using alleNor.Updater.Entities;
using alleNor.Updater.Services;
using Microsoft.Win32;
using Xunit;

namespace alleNor.Tests
{
    /// <summary>
    /// Serves a folder on 127.0.0.1:8017, where tests/App.config and Updater.exe.config look; a
    /// program folder named "broken" answers 500, one named "slow" answers after 3 seconds.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        /// <summary>
        /// Started in the constructor, it runs for the whole test class and is stopped in Dispose.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Root = TestEnvironment.NewFolder();

        public UpdateServer()
        {
            _listener.Prefixes.Add("http://127.0.0.1:8017/");
            _listener.Start();
            // A background thread, so it doesn't keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // If GetContext throws HttpListenerException, the serving thread ends.
                try { context = _listener.GetContext(); } catch (HttpListenerException) { return; }
                // The URL path maps onto Root. For example, "/demo/updates/version" is read from
                // Root/demo/updates/version.
                var path = Path.Combine(Root, context.Request.Url.AbsolutePath.TrimStart('/'));
                // The delay keeps a check busy long enough for CloseAsksWhileTheCheckIsRunning to
                // click while it runs.
                if (path.Contains("/slow/"))
                    Thread.Sleep(3000);
                context.Response.KeepAlive = false;
                // "broken" gives 500 even if a file exists. Otherwise the status is 200 for an
                // existing file and 404 for anything else, and only 200 carries a body.
                context.Response.StatusCode = path.Contains("/broken/") ? 500 : File.Exists(path) ? 200 : 404;
                if (context.Response.StatusCode == 200)
                {
                    var data = File.ReadAllBytes(path);
                    context.Response.ContentLength64 = data.Length;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                context.Response.Close();
            }
        }

        /// <summary>
        /// Publishes an update of <paramref name="program"/> in <paramref name="folder"/>, as CreateUpdate writes it.
        /// </summary>
        public string Publish(string folder, string program, string version, params UpdateFile[] files)
        {
            // Publish("demo", ...) writes to Root/demo/updates.
            var dir = Path.Combine(Root, folder, "updates");
            Directory.CreateDirectory(dir);
            // The folder receives "version", "update" and "update.xml", as
            // PublishedUpdateIsReadBack... checks.
            UpdateService.Instance.CreateUpdate(new UpdateInfo { Program = program, VersionString = version, Files = files, Readme = "Readme of " + program }, dir, true, null);
            return dir;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public class UpdaterTests : IClassFixture<UpdateServer>
    {
        private readonly UpdateServer _server;
        /// <summary>
        /// A single shared instance, so marks it writes to the registry affect every test until
        /// they are deleted.
        /// </summary>
        private readonly UpdateService _service = UpdateService.Instance;

        public UpdaterTests(UpdateServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Builds a file whose content is the UTF-8 bytes of the text.
        /// </summary>
        private static UpdateFile File1(string directory, string name, string text)
        {
            return new UpdateFile { Directory = directory, Filename = name, Data = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>
        /// The form is created and shown on the window thread, where its own check starts.
        /// </summary>
        private static MainForm StartForm(ProgramInfo programInfo = null)
        {
            return TestEnvironment.OnUi(() =>
            {
                var form = new MainForm { ProgramInfo = programInfo };
                form.Show();
                return form;
            });
        }

        /// <summary>
        /// Form state is read through the form's thread.
        /// </summary>
        private static T OnForm<T>(Control form, Func<T> read)
        {
            return (T)form.Invoke(read);
        }

        /// <summary>
        /// Answers the message box titled <paramref name="caption"/>.
        /// </summary>
        private static void Answer(Control form, string caption, DialogResult result)
        {
            Form dialog = null;
            // Polls for up to 30 seconds for a visible modal form with the caption. On failure it
            // lists the open forms with their type, caption and modality.
            Assert.True(SpinWait.SpinUntil(() => (dialog = OnForm(form, () => Application.OpenForms.Cast<Form>()
                .LastOrDefault(f => f.Modal && f.Visible && f.Text == caption))) != null, 30000),
                caption + " not in " + string.Join(", ", OnForm(form, () => Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Text + ":" + f.Modal).ToArray())));
            // Setting DialogResult on the modal form closes it and returns that result to its
            // ShowDialog. This is done on the form's thread.
            dialog.Invoke((Action)(() => dialog.DialogResult = result));
        }

        [Fact]
        public void CheckAllListsNewerProgramsSelectedAndUpdateSelectedInstallsThem()
        {
            var demoDir = TestEnvironment.NewFolder();
            _service.MarkProgramAsUpdatable("Demo", "1.0.0.0", demoDir, true);
            _service.MarkProgramAsUpdatable("Older", "3.0.0.0", demoDir, true);
            // Mono's registry names the programs in lower case.
            _server.Publish("demo", "Demo", "1.2.0.0", File1("sub", "new.txt", "1.2"));
            _server.Publish("older", "Older", "2.0.0.0", File1("", "older.txt", "2.0"));
            _server.Publish("alleNor.CommonBL", "alleNor.CommonBL", "9.0.0.0");

            var form = StartForm();
            // AvailUpdates stays null until the form's check is done. On timeout the captions of
            // the open forms are reported.
            Assert.True(SpinWait.SpinUntil(() => form.AvailUpdates != null, 30000), OnForm(form, () => string.Join("|", Application.OpenForms.Cast<Form>().Select(f => f.Text))));
            var list = OnForm(form, () => (ListBox)TestEnvironment.Find(form, c => c is ListBox));
            Assert.Equal(new[] { "demo 1.0.0.0 -> 1.2.0.0", "alleNor.CommonBL 1.0.0.0 -> 9.0.0.0" },
                OnForm(form, () => list.Items.Cast<object>().Select(x => x.ToString()).ToArray()));
            // Both listed updates start selected.
            Assert.Equal(2, OnForm(form, () => list.SelectedItems.Count));

            var update = OnForm(form, () => TestEnvironment.Find(form, c => c.Name == "btnUpdateNow"));
            // BeginInvoke lets the click's message boxes open without blocking the test thread,
            // which answers them next.
            form.BeginInvoke((Action)(() => ((Button)update).PerformClick()));
            // The click raises "Update" and then "Readme". Both are answered No.
            Answer(form, "Update", DialogResult.No);
            Answer(form, "Readme", DialogResult.No);

            // The button's becoming enabled again marks the end of the install.
            Assert.True(SpinWait.SpinUntil(() => OnForm(form, () => update.Enabled), 30000));
            // The file goes under the program's folder plus its Directory, "sub".
            Assert.Equal("1.2", File.ReadAllText(Path.Combine(demoDir, "sub", "new.txt")));
            // The installed version is written back to the program's key.
            Assert.Equal("1.2.0.0", Registry.LocalMachine.OpenSubKey("SOFTWARE\\alleNor\\Update\\Demo").GetValue("Version"));
            form.Invoke((Action)form.Close);
            // Removes the marks of Demo, Older and the others.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Update");
        }

        [Fact]
        public void QuickCheckOfOneProgramEndsAtOnceOnlyWhenNothingIsNew()
        {
            _server.Publish("Quick", "Quick", "1.2.0.0");
            var dir = TestEnvironment.NewFolder();

            // The same version as the published one, so the quick check ends with exit code 0. The
            // run also registers the Updater's own path, checked next.
            Assert.Equal(0, TestEnvironment.Run("Updater.exe", "-q -p Quick -d " + dir + " -v 1.2.0.0").ExitCode);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe"),
                CommonBL.Util.ReadSettingsFromRegistry("Updater", false)[""]);

            // Started directly rather than through Run, because the window stays open here and Run
            // would fail after 60 seconds.
            var info = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe")
                + "\" -q -p Quick -d " + dir + " -v 1.1.0.0") { UseShellExecute = false };
            using (var process = System.Diagnostics.Process.Start(info))
            {
                Assert.False(process.WaitForExit(8000), "the window with the update is shown");
                process.Kill();
            }
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Updater");
        }

        [Fact]
        public void FailedCheckShowsTheErrorDialog()
        {
            // A registered version that isn't one fails reading the program list, the check's work itself.
            _service.MarkProgramAsUpdatable("Unreadable", "1", "/tmp", true);
            var started = StartForm();
            // The error dialog: without an entry assembly Mono names the product after alleNor.Common.
            Answer(started, "alleNor.Common", DialogResult.Cancel);
            // Even after the failure, AvailUpdates is set, to an empty list.
            Assert.True(SpinWait.SpinUntil(() => started.AvailUpdates != null, 10000));
            Assert.Empty(started.AvailUpdates);
            started.Invoke((Action)started.Close);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\alleNor\\Update");

            // "broken" is answered with 500 by the server.
            var form = new MainForm { ProgramInfo = new ProgramInfo { Name = "broken", Path = "/tmp", Version = new Version(1, 0) } };
            string message = null, details = null;

            // The check runs on the window thread, where its error dialog opens and the step reads
            // it.
            TestEnvironment.WithDialogs(() => form.CheckForUpdates(false, null), dialog =>
            {
                message = string.Join("|", new[] { "lblMessage", "lblMessages2" }.Select(n => TestEnvironment.Find(dialog, c => c.Name == n).Text));
                details = TestEnvironment.Find(dialog, c => c is TextBox).Text;
                dialog.Close();
            });

            Assert.Equal("The check for updates failed.|Checking for updates of broken failed", message);
            Assert.Contains("----------------------- Checking for updates of broken failed", details);
            // The details carry the HTTP status of the failed request.
            Assert.Contains("(500)", details);
            Assert.Empty(form.AvailUpdates);
        }

        [Fact]
        public void RegisterAndAutorunSwitchesWriteTheRegistry()
        {
            // Calls the Updater's Main in-process, splitting the arguments on spaces.
            Action<string> main = args => typeof(UpdateService).Assembly.EntryPoint.Invoke(null, new object[] { args.Split(' ') });
            Func<object> autorun = () => Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("alleNor Updater");

            main("-update 1 -p Registered -v 1.5.0.0 -d /opt/registered");
            var key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\alleNor\\Update\\Registered");
            // "-update 1" stores the path with a backslash appended, "/opt/registered" becoming
            // "/opt/registered\", together with the version.
            Assert.Equal("/opt/registered\\", key.GetValue(null));
            Assert.Equal("1.5.0.0", key.GetValue("Version"));
            // Registering a program also sets the autorun entry to the Updater's quoted path with
            // -q.
            Assert.Equal("\"" + typeof(UpdateService).Assembly.Location + "\" -q", autorun());

            main("-update 0 -p Registered");
            Assert.Null(Registry.LocalMachine.OpenSubKey("SOFTWARE\\alleNor\\Update\\Registered"));
            // Run twice to show that removing an autorun entry that is already gone does not fail.
            main("-autocheck 0");
            main("-autocheck 0");
            Assert.Null(autorun());
            main("-autocheck 1");
            Assert.NotNull(autorun());
        }

        [Fact]
        public void CloseAsksWhileTheCheckIsRunning()
        {
            // "slow" delays the server's answer by 3 seconds, so the check is still running when
            // Cancel is clicked.
            var form = StartForm(new ProgramInfo { Name = "slow", Path = "/tmp", Version = new Version(1, 0) });
            var close = OnForm(form, () => (Button)TestEnvironment.Find(form, c => c.Name == "btnCancel"));

            form.BeginInvoke((Action)close.PerformClick);
            // Answering No keeps the form open. Yes later closes and disposes it.
            Answer(form, "Abort updates", DialogResult.No);
            Assert.True(OnForm(form, () => form.Visible));
            form.BeginInvoke((Action)close.PerformClick);
            Answer(form, "Abort updates", DialogResult.Yes);
            Assert.True(SpinWait.SpinUntil(() => form.IsDisposed, 10000));
        }

        [Fact]
        public void RunningProgramIsAskedToBeClosed()
        {
            // A running "sleep" process matches the ProgramInfo name below.
            using (var running = System.Diagnostics.Process.Start("sleep", "30"))
            {
                // The method is private, so it is reached through reflection.
                var check = typeof(MainForm).GetMethod("CheckRunningPrograms", BindingFlags.Instance | BindingFlags.NonPublic);
                var programs = new System.Collections.Generic.List<ProgramInfo> { new ProgramInfo { Name = "sleep" } };
                string caption = null;

                // The answer Abort makes the method throw OperationCanceledException, which
                // reflection wraps in TargetInvocationException.
                var error = Assert.Throws<TargetInvocationException>(() => TestEnvironment.WithDialogs(() => check.Invoke(new MainForm(), new object[] { programs }),
                    dialog => { caption = dialog.Text; dialog.DialogResult = DialogResult.Abort; }));

                Assert.Equal("Update", caption);
                Assert.IsType<OperationCanceledException>(error.InnerException);
                running.Kill();
            }
        }

        [Fact]
        public void OnlyANewerVersionIsAnUpdateAndNotFoundMeansNone()
        {
            // "nosize" has a version file without the size line that CreateUpdate writes.
            var dir = _server.Publish("newer", "Newer", "1.2.0.0");
            Directory.CreateDirectory(Path.Combine(_server.Root, "nosize", "updates"));
            File.WriteAllText(Path.Combine(_server.Root, "nosize", "updates", "version"), "2.0.0.0");
            Func<string, string, ProgramInfo> check = (name, version) =>
            {
                var info = new ProgramInfo { Name = name, Version = new Version(version) };
                return _service.HasUpdates(info) ? info : null;
            };

            // A newer version reports the size of the "update" file.
            Assert.Equal(new FileInfo(Path.Combine(dir, "update")).Length, check("newer", "1.1.0.0").UpdateSize);
            // The same version and an older one both count as no update.
            Assert.Null(check("newer", "1.2.0.0"));
            Assert.Null(check("newer", "1.3.0.0"));
            // Without a size line, UpdateSize is -1.
            Assert.Equal(-1, check("nosize", "1.0.0.0").UpdateSize);
            // A 404 means no update, while the 500 from "broken" throws WebException.
            Assert.Null(check("missing", "1.0.0.0"));
            Assert.Throws<WebException>(() => check("broken", "1.0.0.0"));
        }

        [Fact]
        public void UpdateOfAnotherProgramOrNoNewerVersionIsRefused()
        {
            // The "Other" folder holds an update of Demo, so reading it as Other is refused.
            _server.Publish("Other", "Demo", "1.2.0.0");
            _server.Publish("Same", "Same", "1.2.0.0");

            Assert.Throws<InvalidDataException>(() => _service.ReadUpdate(new ProgramInfo { Name = "Other", Version = new Version(1, 0) }, null));
            Assert.Throws<InvalidDataException>(() => _service.ReadUpdate(new ProgramInfo { Name = "Same", Version = new Version(1, 2, 0, 0) }, null));
        }

        [Fact]
        public void PublishedUpdateIsReadBackAndRunUpdateInstallsItBesideTheUpdater()
        {
            var dir = _server.Publish("alleNor.CommonBL", "alleNor.CommonBL", "3.0.0.0", File1("", "published.txt", "3.0"));

            // The version file holds the version, a line break, and the byte length of "update".
            Assert.Equal("3.0.0.0\n" + new FileInfo(Path.Combine(dir, "update")).Length, File.ReadAllText(Path.Combine(dir, "version")));
            using (var stream = File.OpenRead(Path.Combine(dir, "update")))
            {
                // Passing null for the UI reads the update without progress reports.
                var update = _service.UnzipUpdate(stream, null);
                Assert.Equal(new Version(3, 0, 0, 0), update.Version);
                Assert.Equal("3.0", Encoding.UTF8.GetString(update.Files.Single().Data));
            }
            Assert.Contains("<Program>alleNor.CommonBL</Program>", File.ReadAllText(Path.Combine(dir, "update.xml")));

            _service.RunUpdate(new ProgramInfo { Name = "alleNor.CommonBL", Version = new Version(1, 0) });
            var installed = Path.Combine(Path.GetDirectoryName(typeof(UpdateService).Assembly.Location), "published.txt");
            Assert.Equal("3.0", File.ReadAllText(installed));
            // Deleted so the Updater's folder has no leftover for the next run.
            File.Delete(installed);
        }

        [Fact]
        public void LzmaRoundTripReportsProgressAndRefusesATruncatedHeader()
        {
            // A long run of comma-separated numbers compresses well, so the packed stream is
            // asserted to be under half its size.
            var data = Encoding.UTF8.GetBytes(string.Join(",", Enumerable.Range(0, 20000)));
            var ui = new RecordingUI();
            var packed = new MemoryStream();

            LZMA.Compress(new MemoryStream(data), packed, ui);
            packed.Position = 0;
            var unpacked = new MemoryStream();
            LZMA.Decompress(packed, unpacked, ui);

            Assert.True(packed.Length < data.Length / 2);
            Assert.Equal(data, unpacked.ToArray());
            // After decompressing, both the recorded maximum and the progress equal the
            // uncompressed length.
            Assert.Equal(data.Length, ui.Maximum);
            Assert.Equal(data.Length, ui.Progress);
            // Only the first 9 bytes of the packed stream are given.
            Assert.Throws<InvalidDataException>(() => LZMA.Decompress(new MemoryStream(packed.ToArray(), 0, 9), new MemoryStream(), null));
        }

        [Fact]
        public void FailedWriteIsRetriedIgnoredOrAbortedAndSetupExeRunsInTheProgramFolder()
        {
            var dir = TestEnvironment.NewFolder();
            // A directory with the target's name makes writing that file fail.
            foreach (var blocked in new[] { "retry.txt", "ignore.txt", "abort.txt" })
                Directory.CreateDirectory(Path.Combine(dir, blocked));
            // One answer per failed file, used in order.
            var answers = new System.Collections.Generic.Queue<DialogResult>(new[] { DialogResult.Retry, DialogResult.Ignore, DialogResult.Abort });
            var ui = new RecordingUI
            {
                Answer = () =>
                {
                    // Before answering Retry, the blocking directory is removed, so the retry
                    // succeeds.
                    if (answers.Peek() == DialogResult.Retry)
                        Directory.Delete(Path.Combine(dir, "retry.txt"));
                    return answers.Dequeue();
                }
            };
            var update = new UpdateInfo
            {
                Program = "Demo", VersionString = "1.2.0.0", ProgramInfo = new ProgramInfo { Path = dir },
                Files = new[] { "retry.txt", "ignore.txt", "abort.txt", "after.txt" }.Select(f => File1("", f, f)).ToArray()
            };

            // Abort on the third file stops the install, so "after.txt" is never written. The
            // ignored file stays a directory.
            Assert.Throws<OperationCanceledException>(() => _service.InstallUpdate(update, ui));
            Assert.Equal("retry.txt", File.ReadAllText(Path.Combine(dir, "retry.txt")));
            Assert.True(Directory.Exists(Path.Combine(dir, "ignore.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "after.txt")));
            Assert.Empty(answers);

            update.Files = new[] { File1("", "after.txt", "") };
            update.RunSetupExe = true;
            // RunSetupExe is set, but no setup.exe is among the files.
            Assert.Throws<FileNotFoundException>(() => _service.InstallUpdate(update, ui));

            // A setup.exe that writes the folder it runs in.
            var setup = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new System.CodeDom.Compiler.CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(TestEnvironment.NewFolder(), "setup.exe") },
                "class Setup { static void Main() { System.IO.File.WriteAllText(\"ran\", System.Environment.CurrentDirectory); } }");
            // The compiled setup.exe is installed into the program folder and then started.
            update.Files = new[] { new UpdateFile { Directory = "", Filename = "setup.exe", Data = File.ReadAllBytes(setup.PathToAssembly) } };
            _service.InstallUpdate(update, ui);
            var ran = Path.Combine(dir, "ran");
            // setup.exe runs as its own process, so the test waits until "ran" holds text.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(ran) && File.ReadAllText(ran) != "", 30000));
            // The working directory of setup.exe is the program folder.
            Assert.Equal(dir, File.ReadAllText(ran));
        }

        /// <summary>
        /// Keeps the last maximum and progress reported, and answers Confirm through the Answer
        /// delegate.
        /// </summary>
        private class RecordingUI : IUpdateUI
        {
            public long Maximum, Progress;
            public Func<DialogResult> Answer;

            /// <summary>
            /// Only the output size is kept as progress.
            /// </summary>
            public void SetProgress(long inSize, long outSize) { Progress = outSize; }
            public void SetStatusText(string text) { }
            public void PerformStep() { }
            public void SetProgressMaximum(long max) { Maximum = max; }

            public DialogResult Confirm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                return Answer();
            }
        }
    }
}
