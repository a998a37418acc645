/*
 * Entry point that drives one backup run and turns its outcome into an exit code. Main first calls
 * ReadParams, which stores Parameters on the shared CatalogService instance and ends the process
 * itself for help, update or invalid arguments. Main then asks the service for the files matching
 * the rating filter and either lists or copies them. It returns 1 if HasErrors is true afterwards
 * or an exception escaped, else 0. The finally block waits for a key unless in silent mode and
 * disposes the service.
 */
using System;
using System.Linq;
using System.Reflection;
using alleNor.BackupLightroomFiles.Entities;
using alleNor.BackupLightroomFiles.Services;
using alleNor.CommonBL;
using alleNor.BackupLightroomFiles.Properties;
using System.Text;

namespace alleNor.BackupLightroomFiles
{
    class Program
    {
        /// <summary>
        /// Reset at the start of Main and read at the end to pick the exit code and final message;
        /// being internal, other code in the assembly can set it.
        /// </summary>
        internal static bool HasErrors;

        // Parameters stays unset when its validation throws, so "q" is then read from the arguments.
        private static bool silentOnInvalidParameters;

        static int Main(string[] args)
        {
            try
            {
                HasErrors = false;

                // Returns only for a normal run; help, update and argument errors end the process
                // with Environment.Exit inside it.
                ReadParams(args);

                var catSvc = CatalogService.Instance;

                var catalogFile = catSvc.Parameters.CatalogFile;
                var rating = catSvc.Parameters.Rating;
                var comparisonOperator = catSvc.Parameters.Operator;

                var info = new StringBuilder();
                info.Append(Resources.GettingFilenamesFrom + " " + catalogFile);
                // A rating of 0 (no "r" given) leaves the filter text out of the message; the
                // lookup below still receives the 0 and the operator.
                if (rating > 0)
                {
                    info.AppendFormat(" " + Resources.WithRating_0_1, comparisonOperator, rating);
                }
                info.Append("... ");
                catSvc.LogInfo(info.ToString());

                // Materialised once so the count can be logged and the same list reused for
                // listing or copying.
                var files = catSvc.GetFileNamesByRating(catalogFile, rating, comparisonOperator).ToList();
                catSvc.LogInfo(String.Format(Resources.Done_0_FilesToBackup, files.Count));
                // Finding nothing counts as success; the finally block still prompts and disposes.
                if (files.Count == 0)
                {
                    return 0;
                }

                catSvc.LogInfo();

                // With "s" the matches are only listed; without it they are copied.
                if (catSvc.Parameters.ListFiles)
                {
                    catSvc.ListFiles(files);
                }
                else
                {
                    catSvc.CopyFiles(files);
                }

                catSvc.LogInfo();
                catSvc.LogInfo(HasErrors
                                   ? Resources.FinishedWithErrors
                                   : Resources.Succeeded);

                return HasErrors ? 1 : 0;
            }
            catch (Exception ex)
            {
                // Any exception not handled inside the run is logged and mapped to exit code 1.
                CatalogService.Instance.LogError(ex.Message, ex);
                return 1;
            }
            finally
            {
                // Parameters is null when its constructor threw something other than
                // ArgumentException, for example while opening the log file; the prompt is then
                // shown.
                if (CatalogService.Instance.Parameters == null || !CatalogService.Instance.Parameters.SilentMode)
                {
                    Console.WriteLine(Resources.PressAnyKeyToExit);
                    Console.ReadKey();
                }
                // Runs on every way out of the try, including the early return for zero files.
                CatalogService.Instance.Dispose();
            }
        }

        /// <summary>
        /// Reads the specified command line arguments and sets the resulting <see cref="Parameters"/> 
        /// at the <see cref="CatalogService"/> instance.
        /// </summary>
        /// <param name="args"></param>
        private static void ReadParams(string[] args)
        {
            try
            {
                // Parameters is assigned only after the constructor returns, so a throwing
                // constructor leaves it null.
                CatalogService.Instance.Parameters = new Parameters(Util.ParseParams(args));

                if (CatalogService.Instance.Parameters.ShowHelpOnly)
                {
                    ShowHelp(null);
                    Environment.Exit(0);
                }
                if (CatalogService.Instance.Parameters.UpdateOnly)
                {
                    RunUpdater();
                    Environment.Exit(0);
                }
            }
            catch (ArgumentException ex)
            {
                // The flag is read by ShowHelp below to decide whether to wait for a key.
                silentOnInvalidParameters = args.ParseParams().ContainsKey("q");
                // An empty message, or one that begins with a line break, is replaced by a generic
                // text; ParamName is appended in every case, such as "c" for a missing catalog or
                // a resource text for "r" and "e".
                ShowHelp(
                    (string.IsNullOrEmpty(ex.Message) || ex.Message.StartsWith(Environment.NewLine)
                         ? Resources.MissingOrInvalidParameter
                         : ex.Message) + ex.ParamName);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Shows this program's manual
        /// </summary>
        /// <param name="text">The text that shall be displayed above the manual. Can be null.</param>
        private static void ShowHelp(string text)
        {
            // Version and name come from the running assembly, so the header and usage line follow
            // the built executable.
            var thisAssName = Assembly.GetExecutingAssembly().GetName();
            Console.WriteLine(Resources.ThisIsBackupLightroomFiles_0, thisAssName.Version);
            Console.WriteLine(Resources.ThisIsBLFDescription);
            if (!string.IsNullOrEmpty(text))
            {
                Console.WriteLine();
                Console.WriteLine(text);
                Console.WriteLine();
            }
            Console.WriteLine(Resources.Usage_0, thisAssName.Name);

            // Parameters may still be null here when the constructor threw; then the arguments
            // tell whether it is silent.
            if (CatalogService.Instance.Parameters == null ? !silentOnInvalidParameters : !CatalogService.Instance.Parameters.SilentMode)
            {
                Console.WriteLine(Resources.PressAnyKeyToExit);
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Runs <see cref="Util.RunUpdater"/> and handles any errors
        /// </summary>
        private static void RunUpdater()
        {
            try
            {
                // On NotSupportedException the error is logged and a key is awaited; ReadParams
                // then exits with 0 either way.
                Util.RunUpdater();
            }
            catch (NotSupportedException ex)
            {
                CatalogService.Instance.LogError(ex.Message, ex);
                Console.ReadKey();
            }
        }
    }
}
