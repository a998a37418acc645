/*
 * Runs the update workflow for installed programs on a single shared BackgroundWorker. On load it
 * checks every program, plus the updater itself, for updates, then lists the ones found with all
 * of them selected. The update button first downloads each selected update and then installs them,
 * reporting failures together at the end. Each run attaches its own DoWork and RunWorkerCompleted
 * lambdas. bgWorker_RunWorkerCompleted then strips all handlers and re-adds the two permanent
 * ones, so the next run starts clean. Worker-thread callbacks from the service and the coder reach
 * the controls through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using alleNor.CommonBL;
using alleNor.CommonBL.Exceptions;
using alleNor.Updater.Entities;
using alleNor.Updater.Services;
using System.Reflection;
using alleNor.Updater.Exceptions;
using alleNor.Common.Forms;
using alleNor.Updater.Properties;
using System.Text;
namespace alleNor.Updater
{
    /// <summary>
    /// Main form
    /// </summary>
    public partial class MainForm : Form, IUpdateUI
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MainForm" /> class.
        /// </summary>
        public MainForm()
        {
            // This must run first: it creates the controls used below and subscribes the permanent
            // worker handlers, which puts them ahead of any per-run lambdas.
            InitializeComponent();

            service = UpdateService.Instance;
            Text = Resources.Updater;

            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            btnUpdateNow.Text = Resources.UpdateSelected;
            btnCancel.Text = Resources.Close;

            // Determine version of updater
            string programName;
            string programPath;
            Version programVersion;
            // Describes the updater itself. The resulting _updaterInfo is added to every check,
            // and the same instance flows through the update list and the list box, so Contains in
            // btnUpdateNow_Click finds it by reference.
            alleNor.CommonBL.Util.GetProgramUpdateInformation(out programName, out programPath, out programVersion);

            _updaterInfo = new ProgramInfo()
            {
                Name = programName,
                Path = programPath,
                Version = programVersion
            };
        }
        #endregion

        #region Private variables
        private static UpdateService service;
        private ProgramInfo _updaterInfo;
        #endregion

        /// <summary>
        /// Null until a check has completed; afterwards it holds the programs with updates and is
        /// the list box's data source.
        /// </summary>
        public List<ProgramInfo> AvailUpdates { get; private set; }

        /// <summary>
        /// Gets or sets the program info.
        /// </summary>
        /// <value>
        /// The program info.
        /// </value>
        public ProgramInfo ProgramInfo { get; set; }


        /// <summary>
        /// Checks for updates.
        /// </summary>
        /// <param name="useUI">if set to <c>true</c> [use UI].</param>
        /// <returns>
        ///   <c>true</c> if updates are available, <c>false</c> otherwise
        /// </returns>
        public bool CheckForUpdates(bool useUI, Action onCompleted)
        {
            // Runs on the worker thread when useUI is set and on the caller's thread otherwise. A
            // failing program is recorded and does not stop the loop.
            DoWorkEventHandler doWork = (s, e) =>
            {
                List<ProgramInfo> programs;
                // When a single program is set, only it and the updater are checked, for example
                // two steps in total; otherwise every program the service returns is checked.
                if (ProgramInfo != null)
                {
                    programs = new List<ProgramInfo>();
                    programs.Add(ProgramInfo);
                }
                else
                {
                    programs = service.GetPrograms().ToList();
                }

                // Add this to the list
                programs.Add(_updaterInfo);

                if (useUI)
                {
                    Invoke((MethodInvoker)(() =>
                    {
                        // One progress step per checked program. For example, three programs plus
                        // the updater give a maximum of 4, and PerformStep advances it once each.
                        progressBar.Maximum = programs.Count;
                    }));
                }

                ExceptionCollection exceptions = new ExceptionCollection();
                List<ProgramInfo> updates = new List<ProgramInfo>(programs.Count);
                foreach (ProgramInfo p in programs)
                {
                    try
                    {
                        if (service.HasUpdates(p))
                        {
                            updates.Add(p);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Wrapping the error with the program as its parameter lets
                        // ReportException show that program's properties.
                        exceptions.Add(string.Format(Resources.CheckFailedFor, p.Name),
                            new ExceptionWithParameter(ex.Message, p, ex));
                    }

                    PerformStep();
                }

                // Error stays null when every check succeeded, so the completion handler can test
                // it against null.
                e.Result = new ResultWithError(updates, exceptions.Count > 0 ? exceptions : null);
            };

            // These run on the calling thread before any work starts.
            lblMain.Text = Resources.CheckingForUpdates;
            progressBar.Value = 0;

            RunWorkerCompletedEventHandler checkUpdatesCompleted = (s, e) =>
            {
                // Both bars are filled on completion, even when some steps were skipped by
                // failures.
                progressOverall.Value = progressOverall.Maximum;
                progressBar.Value = progressBar.Maximum;

                // A failure of the work itself, e.g. reading the program list, comes in e.Error,
                // and e.Result then throws; it is reported like a failed check.
                ResultWithError result = e.Error != null ? new ResultWithError(new List<ProgramInfo>(), e.Error) : (ResultWithError)e.Result;
                if (result.Error != null)
                {
                    ReportException(Resources.CheckFailed, result.Error);
                }

                AvailUpdates = result.Result as List<ProgramInfo>;
                if (AvailUpdates.Count == 0)
                {
                    lblMain.Text = Resources.NoNewUpdatesAvailable;
                }
                else
                {
                    lblMain.Text = Resources.NewUpdatesAvailable;
                    // Binding the list makes SelectedItems return these same ProgramInfo objects,
                    // which btnUpdateNow_Click casts back.
                    lstMain.DataSource = AvailUpdates;

                    // Select all
                    for (int i = 0; i < lstMain.Items.Count; i++)
                    {
                        // In MultiSimple mode each call adds to the selection, and the raised
                        // SelectedIndexChanged enables the update button.
                        lstMain.SetSelected(i, true);
                    }
                }

                if (onCompleted != null)
                    onCompleted();
            };

            // In UI mode the method returns true at once, before the check finishes, so the return
            // value does not mean updates exist; onCompleted is the signal. Otherwise both
            // handlers run synchronously and the result reflects the check.
            if (useUI)
            {
                bgWorker.DoWork += doWork;
                bgWorker.RunWorkerCompleted += checkUpdatesCompleted;

                bgWorker.RunWorkerAsync();
                return true;
            }
            else
            {
                DoWorkEventArgs runResult = new DoWorkEventArgs(null);
                doWork(this, runResult);
                // Wraps the synchronous result in completion args so the same handler updates the
                // label and list.
                checkUpdatesCompleted(this, new RunWorkerCompletedEventArgs(runResult.Result, null, false));

                // Get the result
                AvailUpdates = ((ResultWithError)runResult.Result).Result as List<ProgramInfo>;
                return AvailUpdates.Count > 0;
            }
        }

        /// <summary>
        /// Carries the update list and the combined error through e.Result as a single value.
        /// </summary>
        private struct ResultWithError
        {
            public readonly object Result;
            public readonly Exception Error;

            public ResultWithError(object result, Exception error)
            {
                this.Result = result;
                this.Error = error;
            }
        }

        protected override void OnLoad(EventArgs args)
        {
            base.OnLoad(args);

            // Starts the asynchronous check after the base load has run; the result arrives
            // through the completion handler.
            CheckForUpdates(true, null);
        }

        private const string ALLENOR_SOFTWARE_URL = "http://www.softwarevendor.example/software/";
        private void btnUpdateNow_Click(object sender, EventArgs args)
        {
            progressBar.Value = 0;
            progressOverall.Value = 0;
            lblMain.Text = Resources.DownloadingUpdates;

            // Each selected item is a ProgramInfo because the data source is a List<ProgramInfo>.
            var toUpdate = lstMain.SelectedItems.Cast<ProgramInfo>().ToList();

            // Check whether it contains this
            if (toUpdate.Contains(_updaterInfo))
            {
                // The updater is dropped from the work whether or not the user opens the web page.
                toUpdate.Remove(_updaterInfo);
                if (MessageBox.Show(Resources.UpdaterCannotUpdateItself,
                    Resources.Update, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    try
                    {
                        // A Win32Exception here, such as no program registered for the address, is
                        // ignored so the other updates still proceed.
                        Process.Start(ALLENOR_SOFTWARE_URL);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Ignore this!
                    }
                }
            }

            try
            {
                // Abort throws OperationCanceledException. The click then ends before any handler
                // is attached, so the list and button stay enabled.
                CheckRunningPrograms(toUpdate);
            }
            catch (OperationCanceledException ex)
            {
                ReportException(ex.Message, ex);
                return;
            }

            // Two steps per program, one after its download and one after its install. For
            // example, three programs give 6. A failed download skips that program's install step,
            // and completion fills the bar anyway.
            progressOverall.Maximum = toUpdate.Count * 2;

            btnUpdateNow.Enabled = false;
            lstMain.Enabled = false;

            bgWorker.DoWork += (s, e) =>
            {
                ExceptionCollection exceptions = new ExceptionCollection();
                // The list arrives as the RunWorkerAsync argument rather than through the captured
                // local.
                List<alleNor.Updater.Entities.ProgramInfo> toUpdateInner = e.Argument as List<alleNor.Updater.Entities.ProgramInfo>;
                
                List<UpdateInfo> updateInfo = new List<UpdateInfo>(toUpdateInner.Count);
                foreach (alleNor.Updater.Entities.ProgramInfo info in toUpdateInner)
                {
                    try
                    {
                        // All downloads finish before any install begins. The form is passed as
                        // the UI the service reports progress to.
                        updateInfo.Add(service.ReadUpdate(info, this));
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(string.Format(Resources.DownloadFailedFor, info.Name),
                            new ExceptionWithParameter(ex.Message, info, ex));
                    }

                    Invoke((Action)(() =>
                    {
                        progressOverall.PerformStep();
                    }));
                }

                // Only updates that downloaded successfully are installed.
                foreach (UpdateInfo info in updateInfo)
                {
                    try
                    {
                        SetStatusText(String.Format(Resources.InstallingFor, info.Program));
                        service.InstallUpdate(info, this);
                        // Registry values are written only if the install did not throw.
                        service.UpdateRegistryValues(info);

                        // Show the readme, if it is non-empty
                        if (!string.IsNullOrEmpty(info.Readme))
                        {
                            // Line feeds become CRLF so the text keeps its line breaks when it is
                            // opened in Notepad.
                            ShowReadme(info.Readme.Replace("\n", "\r\n"));
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add(string.Format(Resources.InstallFailedFor, info.Program),
                            new ExceptionWithParameter(ex.Message, info, ex));
                    }

                    Invoke((Action)(() =>
                    {
                        progressOverall.PerformStep();
                    }));
                }

                SetStatusText(Resources.Installed);

                // If Error, convert them to exceptions
                if (exceptions.Count > 0)
                {
                    // Throwing from DoWork makes BackgroundWorker deliver the collection as
                    // e.Error to the completion handler below.
                    throw exceptions;
                }
            };
            // Controls are re-enabled whether or not errors occurred.
            bgWorker.RunWorkerCompleted += (s, e) =>
            {
                progressOverall.Value = progressOverall.Maximum;
                progressBar.Value = progressBar.Maximum;
                
                if (e.Error != null)
                {
                    ReportException(e.Error.Message, e.Error);
                }

                btnUpdateNow.Enabled = true;
                lstMain.Enabled = true;
            };

            bgWorker.RunWorkerAsync(toUpdate);
        }

        /// <summary>
        /// Repeats until none of the programs are running. Retry scans again, Ignore continues
        /// despite running programs, and Abort throws. For example, if one program is still open
        /// after Retry, the dialog shows again listing only that name.
        /// </summary>
        private void CheckRunningPrograms(List<ProgramInfo> toUpdate)
        {
            bool areRunning;
            StringBuilder text;
            DialogResult result;
            do
            {
                areRunning = false;

                text = new StringBuilder(Resources.ProgramsAreRunning);
                foreach (var p in toUpdate)
                {
                    // Matches processes whose name equals the program's Name, so Name must match
                    // the executable name without its extension.
                    if (Process.GetProcessesByName(p.Name).Length != 0)
                    {
                        areRunning = true;
                        text.AppendLine(p.Name);
                    }
                }

                if (!areRunning)
                    return;

                text.AppendLine().AppendLine(Resources.TheseProgramsMustBeStopped);
                text.AppendLine(Resources.CloseProgramsAnClickRetry);

                result = Confirm(
                    text.ToString(),
                    Resources.Update, 
                    MessageBoxButtons.AbortRetryIgnore, 
                    MessageBoxIcon.Warning, 
                    MessageBoxDefaultButton.Button2);

                if (result == DialogResult.Ignore)
                    return;
            }
            while (result != DialogResult.Abort);

            throw new OperationCanceledException(Resources.UpdateAborted);
        }

        private void ShowReadme(string text)
        {
            if (MessageBox.Show(
                Resources.Q_OpenReadme,
                Resources.Readme,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // GetTempFileName creates an empty file with a unique name, and it is then
                // overwritten with the readme. The file is not deleted here.
                string readmePath = Path.GetTempFileName();
                File.WriteAllText(readmePath, text);

                Process.Start("notepad.exe", readmePath);
            }
        }

        private void lstMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Updating needs at least one selected item.
            btnUpdateNow.Enabled = lstMain.SelectedItems.Count > 0;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // While the worker is busy, only Yes closes the form; No or Cancel keep it open. When
            // the worker is idle, the form closes without asking.
            if (bgWorker.IsBusy &&
                Confirm(Resources.Q_ReallyAbortUpdate,
                    Resources.AbortUpdates, 
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;

            Close();
        }

        #region Invoke
        /// <summary>
        /// Invokes the specified d.
        /// </summary>
        /// <param name="d">The d.</param>
        new public void Invoke(Action d)
        {
            // Gives lambdas cast to Action a direct overload that forwards to Control.Invoke. The
            // call is synchronous, so the worker waits until the UI thread has run the delegate.
            base.Invoke(d);
        }
        #endregion

        #region Exceptions
        /// <summary>
        /// A parameterized exception is unwrapped: the dialog shows its inner exception together
        /// with the readable properties of the attached object.
        /// </summary>
        public static void ReportException(string msg, Exception e)
        {
            if (e is ExceptionWithParameter)
            {
                ExceptionWithParameter pe = (ExceptionWithParameter)e;
                ErrorDialog.Show(msg, pe.InnerException, EnumerateParameter(pe.Parameter));
            }
            else
            {
                ErrorDialog.Show(msg, e);
            }
        }

        /// <summary>
        /// p must be non-null. Keys with a leading space cannot clash with property names, because
        /// identifiers contain no spaces.
        /// </summary>
        private static Dictionary<string, string> EnumerateParameter(object p)
        {
            var dict = new Dictionary<string, string>();

            Type t = p.GetType();
            dict.Add(" TYPE", t.FullName);

            var props = t.GetProperties();
            foreach (var prop in props)
            {
                if (!prop.CanRead)
                    continue;

                // A null property value is shown as the text null.
                object value = prop.GetValue(p, null);
                dict.Add(prop.Name, value == null ? "null" : value.ToString());
            }

            dict.Add(" DEFAULT_UPDATE_URL", "http://www.softwarevendor.example/software/software/{0}/updates/");

            return dict;
        }
        #endregion

        #region IUpdateUI Members

        #region SetStatusText
        /// <summary>
        /// Sets the status text.
        /// </summary>
        /// <param name="text">The text.</param>
        public void SetStatusText(string text)
        {
            // Callable from the worker thread; the label is changed on the UI thread.
            Invoke((MethodInvoker)(() =>
            {
                lblMain.Text = text;
            }));
        }
        #endregion

        #region PerformStep
        /// <summary>
        /// Performs the step.
        /// </summary>
        public void PerformStep()
        {
            try
            {
                // Invoke throws InvalidOperationException once the window handle is gone.
                // Swallowing it here lets the worker's loop finish.
                Invoke((MethodInvoker)(() =>
                {
                    progressBar.PerformStep();
                }));
            }
            catch (InvalidOperationException)
            {
                // Could not find thread. Application is closing!
            }
        }
        #endregion

        #region SetProgressMaximum
        /// <summary>
        /// Sets the progress maximum.
        /// </summary>
        /// <param name="max">The max.</param>
        public void SetProgressMaximum(long max)
        {
            Invoke((MethodInvoker)(() =>
            {
                // Values above int.MaxValue do not fit the bar's int range.
                progressBar.Maximum = (int)max;
            }));
        }
        #endregion

        /// <summary>
        /// Confirms the specified text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="defaultButton">The default button.</param>
        /// <returns></returns>
        public DialogResult Confirm(string text, string caption, MessageBoxButtons buttons,
            MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // Called on the UI thread from CheckRunningPrograms, so no marshalling is needed.
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }

        #endregion


        /// <summary>
        /// Subscribed before any per-run lambda, so it runs first on the worker thread each time.
        /// It must go through Invoke to change the button text to Abort.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Invoke((Action)(() =>
            {
                btnCancel.Text = Resources.Abort;
            }));
        }

        /// <summary>
        /// Runs on the UI thread before the per-run completion lambda, because it was subscribed
        /// first.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Remove the RunWorkerCompleted
            btnCancel.Text = Resources.Close;
            
            // Drops every handler on the worker, including the per-run lambdas from
            // CheckForUpdates and btnUpdateNow_Click. Without this they would pile up and run
            // again on the next run. This relies on BackgroundWorker's private members: the
            // .NET Framework keeps the handlers in Events under static keys, Mono in instance
            // fields named like the events.
            if (typeof(BackgroundWorker).GetField("doWorkKey", BindingFlags.Static | BindingFlags.NonPublic) == null)
            {
                // On this path the handlers live in instance fields named after the events, and
                // setting each field to null unsubscribes everything.
                foreach (var name in new[] { "DoWork", "ProgressChanged", "RunWorkerCompleted" })
                    typeof(BackgroundWorker).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(bgWorker, null);
            }
            else
            {
                object doWorkKey = typeof(BackgroundWorker).GetField("doWorkKey", 
                    BindingFlags.Static | BindingFlags.NonPublic).GetValue(bgWorker);
                object progressChangedKey = typeof(BackgroundWorker).GetField("progressChangedKey", 
                    BindingFlags.Static | BindingFlags.NonPublic).GetValue(bgWorker);
                object runWorkerCompletedKey = typeof(BackgroundWorker).GetField("runWorkerCompletedKey", 
                    BindingFlags.Static | BindingFlags.NonPublic).GetValue(bgWorker);

                var events = typeof(BackgroundWorker).GetProperty("Events", 
                    BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bgWorker, null) as EventHandlerList;

                // Removing the combined delegate stored under each key removes all of its
                // subscribers in one call.
                events.RemoveHandler(doWorkKey, events[doWorkKey]);
                events.RemoveHandler(progressChangedKey, events[progressChangedKey]);
                events.RemoveHandler(runWorkerCompletedKey, events[runWorkerCompletedKey]);
            }

            // Re-adds the permanent pair, so the next run's per-run lambdas again come after them.
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
            bgWorker.DoWork += bgWorker_DoWork;
        }
    }
}
