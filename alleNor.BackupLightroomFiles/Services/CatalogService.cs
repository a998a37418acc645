/*
 * Reads a photo catalog stored as a SQLite database, optionally filtered by image rating, and
 * either copies the listed files with their sidecar files into a backup folder or prints their
 * paths. GetFileNamesByRating yields LRFile entries lazily. Each entry carries its source root and
 * folder plus a target folder made relative to the root path that all selected files share, worked
 * out by GetCommonRootPath and GetCommonPath. CopyFiles and ListFiles consume that sequence, and
 * CopyFile applies the overwrite mode to each file. The shared instance holds Parameters, which
 * must be set before copying or logging info, and Dispose closes its log.
 */
using alleNor.BackupLightroomFiles.DB;
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using alleNor.BackupLightroomFiles.Entities;
using System.Linq;
using alleNor.BackupLightroomFiles.Properties;
using System.Text;

namespace alleNor.BackupLightroomFiles.Services
{
    public class CatalogService : IDisposable
    {
        #region Fields
        /// <summary>
        /// Backing field for Instance; null until first access.
        /// </summary>
        private static CatalogService _instance;

        /// <summary>
        /// Each row is one library file that is the root file of an image: its root folder path,
        /// folder path below the root, base name, extension and sidecar extensions. Distinct drops
        /// duplicate rows produced by the joins.
        /// </summary>
        private const string GET_FILES =
           "select distinct rf.absolutePath, ff.pathFromRoot, f.baseName, f.extension, f.sidecarExtensions from\r\n" +
"    AgLibraryFile as f\r\n" +
"    inner join AgLibraryFolder as ff on ff.id_local = f.folder\r\n" +
"    inner join AgLibraryRootFolder as rf on rf.id_local = ff.rootFolder\r\n" +
"    inner join Adobe_images as i on i.rootFile = f.id_local";

        /// <summary>
        /// Same joins and filter as GET_FILES but returns only root folder paths, so the common
        /// prefix is computed over exactly the roots of the files that will be returned.
        /// </summary>
        private const string GET_ROOT_PATHS =
            "select distinct rf.absolutePath from\r\n" +
"    AgLibraryFile as f\r\n" +
"    inner join AgLibraryFolder as ff on ff.id_local = f.folder\r\n" +
"    inner join AgLibraryRootFolder as rf on rf.id_local = ff.rootFolder\r\n" +
"    inner join Adobe_images as i on i.rootFile = f.id_local";

        /// <summary>
        /// Filled by string.Format: {0} is a checked operator and {1} the rating, giving for
        /// example " where i.rating &gt;= 3".
        /// </summary>
        private const string BY_RATING = " where i.rating {0} {1}";

        private const string ORDER_BY =
            " order by rf.absolutePath, ff.pathFromRoot, f.baseName, f.extension";

        /// <summary>
        /// Whitelist for CheckRelOperator; only these strings reach the SQL text.
        /// </summary>
        private static readonly string[] RelOperators = { "=", "==", "<", "<=", ">", ">=", "<>", "!=" };

        #endregion

        #region Properties
        /// <summary>
        /// Created on first access and reused for the rest of the run.
        /// </summary>
        public static CatalogService Instance
        {
            get
            {
                return _instance ?? (_instance = new CatalogService());
            }
        }

        private CatalogService()
        {

        }

        /// <summary>
        /// Run options. CopyFiles and LogInfo dereference it, so it must be assigned before they
        /// are called.
        /// </summary>
        public Parameters Parameters { get; set; }
        #endregion

        #region Db methods
        /// <summary>
        /// Iterator: nothing runs until enumeration starts, and the connection stays open until
        /// enumeration ends or the enumerator is disposed. A rating above zero adds the filter
        /// "rating relOperator value". Zero or less returns every file and leaves relOperator
        /// unchecked. Rows come ordered by root, folder, base name and extension.
        /// </summary>
        public IEnumerable<LRFile> GetFileNamesByRating(string dbFileName, int rating, string relOperator)
        {
            string commonRootPath;
            int l;
            using (var con = SqlHelper.GetConnection(dbFileName))
            {
                try
                {
                    con.Open();
                }
                catch (SQLiteException)
                {
                    // The failure is logged and then rethrown, so the caller still receives the
                    // SQLiteException.
                    LogError(Resources.FailedToOpenCatalog, null);
                    throw;
                }

                // Runs on the same open connection before the file query and with the same filter,
                // so every row's root starts with this prefix and its first l characters can be
                // cut off.
                commonRootPath = GetCommonRootPath(con, rating, relOperator);
                l = commonRootPath.Length;

                using (var cmd = new SQLiteCommand(con))
                {
                    if (rating > 0)
                        cmd.CommandText = string.Format(GET_FILES + BY_RATING + ORDER_BY, CheckRelOperator(relOperator), rating);
                    else
                        cmd.CommandText = GET_FILES + ORDER_BY;

                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var absPath = dr["absolutePath"] as string ?? "";
                            var pathFromRoot = dr["pathFromRoot"] as string;

                            // TargetDirectory strips the common prefix and turns ':' into '$'.
                            // With roots C:/Photos/2019/ and C:/Photos/2020/, l is 10, and folder
                            // Jan/ under the first root gives 2019/Jan/. With roots on C: and D:,
                            // the prefix is empty, so C:/Photos/ gives C$/Photos/. An empty
                            // sidecar extension yields no sidecar.
                            yield return new LRFile
                            {
                                RootDirectory = absPath,
                                Directory = pathFromRoot,
                                TargetDirectory = absPath.Substring(l).Replace(':', '$') + pathFromRoot,
                                FileName = dr["baseName"] + "." + dr["extension"],
                                SidecarFileName = dr["sidecarExtensions"] as string == "" ? null : dr["baseName"] + "." + dr["sidecarExtensions"]
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the root paths that match the same filter and reduces them to their shared
        /// leading folders through GetCommonPath.
        /// </summary>
        private string GetCommonRootPath(SQLiteConnection con, int rating, string relOperator)
        {
            using (var cmd = new SQLiteCommand(con))
            {
                if (rating > 0)
                    cmd.CommandText = string.Format(GET_ROOT_PATHS + BY_RATING + ORDER_BY, CheckRelOperator(relOperator), rating);
                else
                    cmd.CommandText = GET_ROOT_PATHS + ORDER_BY;

                var list = new List<string>();
                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        list.Add(dr["absolutePath"] as string);
                    }
                }

                return GetCommonPath(list);
            }
        }

        /// <summary>
        /// Trims the operator and accepts it only if it is in RelOperators. Null or any other text
        /// throws ArgumentException, so only a listed operator is formatted into the query.
        /// </summary>
        private static string CheckRelOperator(string relOperator)
        {
            var op = relOperator == null ? null : relOperator.Trim();
            if (!RelOperators.Contains(op))
                throw new ArgumentException("Invalid comparison operator: " + relOperator, "relOperator");
            return op;
        }

        #endregion

        #region Utility methods
        public string GetCommonPath(ICollection<string> paths)
        {
            var sb = new StringBuilder();

            // An empty collection has an empty common path. Segments
            // come from the longest path and are kept while every path starts with the prefix
            // built so far. For "C:/Photos/2019/" and "C:/Photos/2020/" the result is
            // "C:/Photos/".
            if (paths.Count == 0)
                return "";
            // The longest path supplies the candidate segments. Splitting on '/' drops empty
            // pieces, so a leading or doubled slash adds no segment.
            foreach (var ix in paths.First(x => x.Length == paths.Max(y => y.Length)).Split(new[] { '/' },
                StringSplitOptions.RemoveEmptyEntries))
            {
                // While nothing is kept yet, a segment is tested without a leading slash; after
                // that, each one is tested as prefix + '/' + segment. The first segment that not
                // all paths share ends the loop.
                if (sb.Length == 0 && paths.All(x => x.StartsWith(ix)))
                    sb.Append(ix);
                else if (paths.All(x => x.StartsWith(sb.ToString() + '/' + ix)))
                    sb.Append('/' + ix);
                else
                    break;
            }

            // A kept prefix longer than one character gets a trailing '/', so it can be cut
            // straight off each root path. An empty prefix stays empty.
            return sb.Length > 1 ? sb.ToString() + '/' : sb.ToString();
        }

        #region Copy method

        /// <summary>
        /// For each file, copies the image and then, if present, its sidecar from RootDirectory +
        /// Directory into the target folder + TargetDirectory. Copy errors are handled per file, so
        /// the loop continues past a failure.
        /// </summary>
        public void CopyFiles(IEnumerable<LRFile> files)
        {
            var targetDir = Parameters.TargetDir;
            // TargetDirectory is appended directly, so the target folder must end with a
            // separator: the platform's, since MONO_IOMAP maps a backslash only in an absolute path.
            if (!targetDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                targetDir += Path.DirectorySeparatorChar;

            var overwrite = Parameters.OverwriteFiles;

            foreach (var ix in files)
            {
                CopyFile(ix.RootDirectory + ix.Directory, ix.FileName, targetDir + ix.TargetDirectory, overwrite);

                if (ix.SidecarFileName != null)
                    CopyFile(ix.RootDirectory + ix.Directory, ix.SidecarFileName, targetDir + ix.TargetDirectory, overwrite);
            }
        }

        /// <summary>
        /// OnlyNewer skips an existing target whose UTC last write time is the same as or later
        /// than the source's. Prompt asks only when the target exists. Any other mode copies at
        /// once. A copy that passes these checks always overwrites. Any exception sets
        /// Program.HasErrors and is logged, not rethrown.
        /// </summary>
        private void CopyFile(string sourceDir, string filename, string targetDir, 
            Parameters.Overwrite overwrite)
        {
            try
            {
                Console.Write(Resources.Backup_0, filename);
                if (overwrite == Parameters.Overwrite.Prompt || overwrite == Parameters.Overwrite.OnlyNewer)
                {
                    var fileExists = File.Exists(targetDir + filename); 
                    if (overwrite == Parameters.Overwrite.OnlyNewer & fileExists)
                    {
                        if (File.GetLastWriteTimeUtc(sourceDir + filename) <= File.GetLastWriteTimeUtc(targetDir + filename))
                        {
                            Console.WriteLine(Resources.Skipped);
                            LogInfo(string.Format(Resources.Skipped_0, filename), true, true);
                            return;
                        }
                    }
                    else if (overwrite == Parameters.Overwrite.Prompt & fileExists)
                    {
                        Console.Write(Resources.Q_OverwriteExistingFile);
                        string input;
                        // Reads keys without echo until the upper-cased key matches the yes or no
                        // character; other keys are ignored. No skips the file, and yes falls
                        // through to the copy.
                        do
                        {
                            input = Console.ReadKey(true).KeyChar.ToString();
                            if (input.ToUpper() == Resources.Char_No)
                            {
                                Console.WriteLine(Resources.Skipped);
                                return;
                            }
                        } while (input.ToUpper() != Resources.Char_Yes);
                    }
                }

                // Creates the whole missing folder chain, since TargetDirectory may name several
                // new levels.
                if (!Directory.Exists(targetDir))
                    Directory.CreateDirectory(targetDir);

                File.Copy(sourceDir + filename, targetDir + filename, true);
                Console.WriteLine(Resources.Done);
                LogInfo(string.Format(Resources.Written_0, filename), true, true);
            }
            catch (Exception e)
            {
                Program.HasErrors = true;
                LogError(
                    string.Format(Resources.CannotCopy_0_1_To_2_3, sourceDir, filename,
                        targetDir + filename, e.Message), e);
            }            
        }
        #endregion

        /// <summary>
        /// Prints full source paths in sequence order, each sidecar right after its image; nothing
        /// is copied.
        /// </summary>
        public void ListFiles(IEnumerable<LRFile> files)
        {
            foreach (var ix in files)
            {
                Console.WriteLine(ix.RootDirectory + ix.Directory + ix.FileName);

                if (ix.SidecarFileName != null)
                    Console.WriteLine(ix.RootDirectory + ix.Directory + ix.SidecarFileName);
            }

        }
        #endregion

        #region Logging methods
        /// <summary>
        /// Always writes to the console. With a log file, it adds a timestamped entry; in verbose
        /// mode it also adds the exception type, message, source, stack trace and Parameters, then
        /// flushes. With no Parameters at all, the exception details go to the console instead.
        /// </summary>
        public void LogError(string message, Exception e)
        {
            Console.WriteLine("\r\n" + Resources.ERROR + " " + message);

            if (Parameters?.Log != null)
            {
                Parameters.Log.WriteLine("[" + DateTime.Now + "] " + Resources.ERROR + " " + message);

                if (Parameters.Verbose && e != null)
                {
                    Parameters.Log.WriteLine(e.GetType().FullName + ":\r\n" + e.Message
                                         + "\r\n\r\nSource:\r\n" + e.Source
                                         + "\r\n\r\nStack Trace:\r\n" + e.StackTrace + "\r\n\r\nParameters:\r\n" + Parameters + "\r\n");
                    Console.WriteLine(Resources.SeeLogFileForFurtherDetails);
                }
                Parameters.Log.Flush();
            }
            else if (Parameters == null)
            {
                Console.WriteLine(e.GetType().FullName + ":\r\n" + e.Message
                                     + "\r\n\r\nSource:\r\n" + e.Source
                                     + "\r\n\r\nStack Trace:\r\n" + e.StackTrace + "\r\n");
            }
        }

        /// <summary>
        /// Writes nothing when ListFiles and SilentMode are both set. logFileOnly keeps the message
        /// off the console, and verboseOnly writes it to the log only in verbose mode. A null
        /// message is never written to the log.
        /// </summary>
        public void LogInfo(string message, bool logFileOnly, bool verboseOnly)
        {
            if (Parameters.ListFiles && Parameters.SilentMode)
                return;
            if (!logFileOnly) 
                Console.WriteLine(message);
            if (Parameters.Log != null && (!verboseOnly || Parameters.Verbose))
                if (message != null)
                    Parameters.Log.WriteLine("[" + DateTime.Now + "] " + Resources.INFO + " " + message);
        }

        /// <summary>
        /// With no argument, prints an empty console line and writes nothing to the log.
        /// </summary>
        public void LogInfo(string message = null)
        {
            LogInfo(message, false, false);
        }

        /// <summary>
        /// Ends the log with a blank line and disposes the writer held in Parameters.Log, so it
        /// must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (Parameters?.Log != null)
            {
                Parameters.Log.WriteLine();
                Parameters.Log.Dispose();
            }
        }
        #endregion
    }
}
