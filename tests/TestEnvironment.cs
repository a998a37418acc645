using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The parts share one registry and one display: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace alleNor.Tests
{
    /// <summary>
    /// Points Mono's LocalMachine registry at a folder of the test run before anything reads it, so
    /// that the tests leave the machine's alone; started programs inherit it. CurrentUser
    /// can't be moved: tests remove what they write there.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string Root { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            // The last run's files are left for a look until the next run.
            Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run");
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        public static string NewFolder()
        {
            var dir = Path.Combine(Root, Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Registers the Updater's path as the Updater does, and saves it at once for the programs
        /// that the test starts (Mono's registry writes lazily).
        /// </summary>
        public static void RegisterUpdater(string path)
        {
            CommonBL.Util.WriteSettingsToRegistry(new System.Collections.Generic.Dictionary<string, object> { { "", path } }, "Updater", false);
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\alleNor\\Updater"))
                key.Flush();
        }

        /// <summary>
        /// Runs a program of the test's folder as its users start it, under mono with MONO_IOMAP=all.
        /// </summary>
        public static (int ExitCode, string Output) Run(string exe, string arguments, string workingDirectory = null)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = workingDirectory ?? Root
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), "still running: " + exe + " " + arguments);
                return (process.ExitCode, output + error.Result);
            }
        }

        private static Control _ui;

        /// <summary>
        /// Runs <paramref name="action"/> on the one thread that shows the tests' windows: Mono's
        /// Windows Forms doesn't take to a new window thread once another has shown one.
        /// </summary>
        public static T OnUi<T>(Func<T> action)
        {
            if (_ui == null)
            {
                var ready = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    _ui = new Control();
                    _ui.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            try
            {
                return (T)_ui.Invoke(action);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Mono's Invoke wraps what the action threw.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Handles the modal dialogs that <paramref name="show"/> opens, one step each, in order,
        /// on the window thread.
        /// </summary>
        public static T WithDialogs<T>(Func<T> show, params Action<Form>[] steps)
        {
            return OnUi(() => HandleDialogs(show, steps));
        }

        private static T HandleDialogs<T>(Func<T> show, Action<Form>[] steps)
        {
            Form last = null;
            int next = 0, idle = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                // A dialog left open after the last step is closed, so a failing test doesn't hang.
                if (next >= steps.Length && form != null && ++idle > 50)
                    form.Close();
                if (form == null || form == last || next >= steps.Length)
                    return;
                last = form;
                // Run outside the tick: Mono doesn't tick a timer again before its handler returns.
                var step = steps[next++];
                form.BeginInvoke((Action)(() => step(form)));
            };
            timer.Start();
            try
            {
                return show();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        public static Control Find(Control parent, Func<Control, bool> match)
        {
            foreach (Control c in parent.Controls)
            {
                if (match(c))
                    return c;
                var found = Find(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
