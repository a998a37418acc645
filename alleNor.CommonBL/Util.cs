using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace alleNor.CommonBL
{
    /// <summary>
    /// Command line, registry settings and Updater helpers shared by the alleNor programs.
    /// </summary>
    public static class Util
    {
        private const string REGISTRY_ROOT = "SOFTWARE\\alleNor\\";
        private const string UPDATER = "Updater";

        /// <summary>
        /// Reads "-key value" pairs. A key followed by another key or by nothing maps to null.
        /// </summary>
        public static Dictionary<string, string> ParseParams(this string[] args)
        {
            var parameters = new Dictionary<string, string>();
            string key = null;
            foreach (var arg in args)
            {
                if (arg.StartsWith("-"))
                {
                    key = arg.Substring(1);
                    parameters[key] = null;
                }
                else if (key != null)
                {
                    parameters[key] = arg;
                    key = null;
                }
            }
            return parameters;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// Reads the running program's settings from SOFTWARE\alleNor\&lt;program&gt; in LocalMachine.
        /// </summary>
        public static Dictionary<string, object> ReadSettingsFromRegistry()
        {
            return ReadSettingsFromRegistry(GetProgramName(), false);
        }

        /// <summary>
        /// Reads the values of SOFTWARE\alleNor\&lt;program&gt;; the default value is keyed "".
        /// Empty when the key does not exist.
        /// </summary>
        public static Dictionary<string, object> ReadSettingsFromRegistry(string program, bool currentUser)
        {
            var settings = new Dictionary<string, object>();
            using (var key = GetHive(currentUser).OpenSubKey(REGISTRY_ROOT + program))
            {
                if (key != null)
                {
                    foreach (var name in key.GetValueNames())
                    {
                        settings[name ?? ""] = key.GetValue(name);
                    }
                }
            }
            return settings;
        }

        public static void WriteSettingsToRegistry(Dictionary<string, object> settings)
        {
            WriteSettingsToRegistry(settings, GetProgramName(), false);
        }

        public static void WriteSettingsToRegistry(IDictionary<string, object> settings, string program, bool currentUser)
        {
            using (var key = GetHive(currentUser).CreateSubKey(REGISTRY_ROOT + program))
            {
                foreach (var setting in settings)
                {
                    key.SetValue(setting.Key, setting.Value);
                }
            }
        }

        /// <summary>
        /// Name, folder (without trailing separator) and version of the running program.
        /// </summary>
        public static void GetProgramUpdateInformation(out string name, out string directory, out Version version)
        {
            var assembly = GetProgramAssembly();
            var assemblyName = assembly.GetName();
            name = assemblyName.Name;
            directory = Path.GetDirectoryName(assembly.Location);
            version = assemblyName.Version;
        }

        public static void RunUpdater()
        {
            RunUpdater("");
        }

        /// <summary>
        /// Starts the registered Updater with the given arguments.
        /// </summary>
        /// <exception cref="NotSupportedException">No Updater is registered or its file is missing.</exception>
        public static void RunUpdater(string arguments)
        {
            var updaterPath = ReadSettingsFromRegistry(UPDATER, false).GetValueOrDefault("") as string;
            if (!File.Exists(updaterPath))
            {
                throw new NotSupportedException("The alleNor Updater is not installed.");
            }
            Process.Start(updaterPath, arguments);
        }

        /// <summary>
        /// Lets the Updater register (or remove) the running program for automatic updates.
        /// </summary>
        public static void MarkProgramAsUpdatable(bool mayUpdate)
        {
            string name;
            string directory;
            Version version;
            GetProgramUpdateInformation(out name, out directory, out version);
            RunUpdater(string.Format("-update {0} -p \"{1}\" -d \"{2}\" -v {3}", mayUpdate ? 1 : 0, name, directory, version));
        }

        public static bool IsProgramMarkedAsUpdatable()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(REGISTRY_ROOT + "Update\\" + GetProgramName()))
            {
                return key != null;
            }
        }

        internal static string GetProgramName()
        {
            return GetProgramAssembly().GetName().Name;
        }

        private static Assembly GetProgramAssembly()
        {
            return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        }

        private static RegistryKey GetHive(bool currentUser)
        {
            return currentUser ? Registry.CurrentUser : Registry.LocalMachine;
        }
    }
}
