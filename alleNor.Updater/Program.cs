using System;
using System.Collections.Generic;
using System.Windows.Forms;
using alleNor.Common.Forms;
using alleNor.CommonBL;
using alleNor.Updater.Entities;
using alleNor.Updater.Services;

namespace alleNor.Updater
{
    static class Program
    {
        /// <summary>
        ///     Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // Bindet alle nicht abgefangenen Exceptions an die ErrorDialog-Komponente
            ErrorDialog.BindUncatchedExceptions();

            // Autorun-Switch bzw. Programmname und Pfad ermitteln
            var psw = args.ParseParams();
            // A present "autocheck" switch sets or removes the autorun entry of the silent update
            // check (-q) and exits without ever creating a window or touching the registry entry below.
            if (psw.ContainsKey("autocheck"))
            {
                UpdateService.Instance.AutoRunUpdate(psw["autocheck"] == "1");
                return;
            }
            else if (psw.ContainsKey("update") && psw.ContainsKey("p"))
            {
                // With update other than "1" only the flag is set and no update run follows.
                var upd = psw["update"] == "1";
                // Marking a program as updatable needs its directory and version as well; removing
                // it needs only the name.
                if (upd && (!psw.ContainsKey("d") || !psw.ContainsKey("v")))
                    return;

                UpdateService.Instance.MarkProgramAsUpdatable(psw["p"], psw.GetValueOrDefault("v"), psw.GetValueOrDefault("d"), upd);
                if (upd)
                    UpdateService.Instance.AutoRunUpdate(upd);

                return;
            }

            // wenn die Parameter in der Registry nicht existieren, dann wird der Pfad des Updaters eingetragen
            var regSettings = Util.ReadSettingsFromRegistry();
            // The updater path is written only when no settings exist yet, so an existing entry is
            // never overwritten.
            if (regSettings.Count == 0)
            {
                Util.WriteSettingsToRegistry
                (
                    new Dictionary<string, object>
                    {
                        { "", Application.ExecutablePath }
                    }
                );
            }

            // Optionale Parameter ermitteln
            bool quickCheck = psw.ContainsKey("q");

            // Optionale Programmparameter ermitteln
            string programName = psw.GetValueOrDefault("p");
            string programDir = psw.GetValueOrDefault("d");
            string programVersion = psw.GetValueOrDefault("v");

            // Alle optionalen Parameter müssen angegeben sein, ansonsten wird der Wert null übergeben
            ProgramInfo programInfo = null;
            // Program info is built only when name, directory and version are all given; otherwise
            // the form gets null. A malformed version string throws here, before any window
            // exists.
            if (!String.IsNullOrEmpty(programName) && !String.IsNullOrEmpty(programDir) && !String.IsNullOrEmpty(programVersion))
                programInfo = new ProgramInfo
                {
                    Name = programName,
                    Path = programDir,
                    Version = new Version(programVersion)
                };

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var mainForm = new MainForm
            {
                ProgramInfo = programInfo
            };

            // Soll beim Microupdater nur auf Updates geprüft werden und es sind keine Updates vorhanden,
            // so kann die Komponente beendet werden
            if(quickCheck)
                if (!mainForm.CheckForUpdates(false, () =>
                {
                    mainForm.Show();
                }))
                    return;

            // Versuche den Updater auszuführen
            try
            {
                mainForm.WindowState = FormWindowState.Normal;
                Application.Run(mainForm);
            }
            catch (Exception e)
            {
                // Exceptions escaping the message loop are reported here instead of ending the
                // process silently.
                MainForm.ReportException(Properties.Resources.UncatchedExceptionExit, e);
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.ExceptionObject);
        }
    }
}
