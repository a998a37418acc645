/*
 * Turns an already split command-line dictionary into typed settings for one backup run. The
 * constructor reads "q" first, then ValidateParams checks the dictionary and also edits it: it
 * adds a default ">=" for "e" and, for an empty "l", fills in a generated log file name and adds
 * "a". Help and update requests end the constructor right after validation, leaving the other
 * properties at their defaults. When "l" is given, the constructor opens a StreamWriter into Log
 * for the caller to use. ToString renders most settings as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using alleNor.BackupLightroomFiles.Properties;

namespace alleNor.BackupLightroomFiles.Entities
{
    public class Parameters
    {
        #region Properties

        public bool ShowHelpOnly { get; set; }

        public bool UpdateOnly { get; set; }

        public string CatalogFile { get; set; }

        public string TargetDir { get; set; }

        /// <summary>
        /// Stays 0 when "r" is absent; validation rejects negative or non-integer values.
        /// </summary>
        public int Rating { get; set; }

        public string Operator { get; set; }

        public bool SilentMode { get; set; }

        public bool OnlyNewerFiles { get; set; }

        public bool ListFiles { get; set; }

        /// <summary>
        /// Derived at the end of the constructor from OnlyNewerFiles and SilentMode.
        /// </summary>
        public Overwrite OverwriteFiles { get; set; }

        public enum Overwrite
        {
            Prompt,
            Overwrite,
            OnlyNewer
        }

        public string LogFile { get; set; }

        public bool AppendLogFile { get; set; }

        /// <summary>
        /// Set only in the constructor, and only when "l" is given; otherwise it stays null.
        /// </summary>
        public TextWriter Log { get; }

        public bool Verbose { get; set; }

        #endregion

        /// <summary>
        /// Creates a new instance of the <see cref="Parameters"/> class based on the specified <paramref name="parameters"/>.
        /// </summary>
        /// <exception cref="ArgumentException">One or more parameters are invalid</exception>
        /// <param name="parameters"></param>
        public Parameters(Dictionary<string, string> parameters)
        {
            // Read before validation so it is set even for help and update requests, which return
            // early below.
            SilentMode = parameters.ContainsKey("q");

            ValidateParams(parameters);

            if (ShowHelpOnly || UpdateOnly)
            {
                return;
            }

            // Validation guarantees that "c" exists with a non-null value, so this indexer cannot
            // throw.
            CatalogFile = parameters["c"];
            if (parameters.ContainsKey("t"))
            {
                TargetDir = parameters["t"];
            }
            if (parameters.ContainsKey("r"))
            {
                // Cannot fail: ValidateParams has already parsed this value with TryParse and
                // rejected negatives.
                Rating = int.Parse(parameters["r"]);
            }
            // "e" is always present here because ValidateParams adds ">=" when it is missing.
            Operator = parameters["e"];
            OnlyNewerFiles = parameters.ContainsKey("n");
            ListFiles = parameters.ContainsKey("s");
            Verbose = parameters.ContainsKey("v");
            AppendLogFile = parameters.ContainsKey("a");

            if (parameters.ContainsKey("l"))
            {
                LogFile = parameters["l"];
                // A true AppendLogFile appends to an existing file; false overwrites it.
                Log = new StreamWriter(LogFile, AppendLogFile);
            }

            // OnlyNewerFiles wins over SilentMode: "n" with "q" gives OnlyNewer, "q" alone gives
            // Overwrite, and neither gives Prompt.
            OverwriteFiles = OnlyNewerFiles
                                 ? Overwrite.OnlyNewer
                                 : SilentMode
                                       ? Overwrite.Overwrite
                                       : Overwrite.Prompt;
        }

        /// <summary>
        /// Validates the specified <see cref="Dictionary{K,V}"/> against our parameter rules.
        /// </summary>
        /// <remarks>
        /// This methods has side-effects:<br/>
        /// - If "e" is not given, its default value(">=") will be set into <paramref name="parameters"/><br/>
        /// - If "l" is given, but empty, a standard log file name will be generated and set into 'parameters'
        /// </remarks>
        /// <param name="parameters"></param>
        private void ValidateParams(Dictionary<string, string> parameters)
        {
            // An empty dictionary counts as a help request; "h" and "u" skip every later check, so
            // the other values may be missing or invalid.
            if (parameters.Count == 0 || parameters.ContainsKey("h"))
            {
                ShowHelpOnly = true;
                return;
            }
            if (parameters.ContainsKey("u"))
            {
                UpdateOnly = true;
                return;
            }

            // The exception has an empty message and carries the key as its parameter name, which
            // the caller appends to a generic text.
            if (!parameters.ContainsKey("c") || parameters["c"] == null)
            {
                throw new ArgumentException("", "c");
            }

            // "t" may be left out only when "s" asks for a listing instead of copying.
            if (!parameters.ContainsKey("t") || parameters["t"] == null)
            {
                if (!parameters.ContainsKey("s"))
                {
                    throw new ArgumentException("", "t");
                }
            }

            if (parameters.ContainsKey("r"))
            {
                int rating;
                // Here the second argument carries a resource text rather than a key; the caller
                // appends it to the shown message.
                if (!int.TryParse(parameters["r"], out rating) || rating < 0)
                {
                    throw new ArgumentException("", Resources.InvalidParameterR);
                }
            }

            if (parameters.ContainsKey("e"))
            {
                var comparisonOper = parameters["e"];
                // Exactly these five operators are accepted; any other value, including an empty
                // one, is rejected.
                if (comparisonOper != ">" && comparisonOper != ">=" && comparisonOper != "=" && comparisonOper != "<" && comparisonOper != "<=")
                {
                    throw new ArgumentException("", Resources.InvalidParameterE);
                }
            }
            else
            {
                // Mutates the caller's dictionary so the constructor can read "e" without checking
                // for it.
                parameters.Add("e", ">=");
            }

            if (parameters.ContainsKey("l") && string.IsNullOrEmpty(parameters["l"]))
            {
                // The generated name embeds two-digit year, month, day, then hour on the 12-hour
                // clock and minute.
                parameters["l"] = string.Format("BackupLightroomFiles_{0:yyMMdd_hhmm}.log", DateTime.Now);
                // Only the presence of "a" matters, so this makes the constructor set
                // AppendLogFile and a run in the same minute appends to the same generated file.
                parameters["a"] = null;
            }
        }

        /// <summary>
        /// Returns the values of this instance
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Strings are quoted and null is printed literally, so an empty value and a missing
            // one look different; UpdateOnly and AppendLogFile are not included.
            var sb = new StringBuilder();

            sb.AppendLine("ShowHelpOnly = " + ShowHelpOnly);
            sb.AppendLine("CatalogFile = " + (CatalogFile == null ? "null" : "\"" + CatalogFile + "\""));
            sb.AppendLine("TargetDir = " + (TargetDir == null ? "null" : "\"" + TargetDir + "\""));
            sb.AppendLine("Rating = " + Rating);
            sb.AppendLine("Operator = " + (Operator == null ? "null" : "\"" + Operator + "\""));
            sb.AppendLine("SilentMode = " + SilentMode);
            sb.AppendLine("OnlyNewerFiles = " + OnlyNewerFiles);
            sb.AppendLine("ListFiles = " + ListFiles);
            sb.AppendLine("OverwriteFiles = " + OverwriteFiles);
            sb.AppendLine("LogFile = " + (LogFile == null ? "null" : "\"" + LogFile + "\""));
            sb.AppendLine("Log = " + (Log == null ? "null" : Log.ToString()));
            sb.AppendLine("Verbose = " + Verbose);

            return sb.ToString();
        }
    }
}
