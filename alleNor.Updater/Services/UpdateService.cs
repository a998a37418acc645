/*
 * Checks, downloads, unpacks and installs program updates from an HTTP server, and builds the
 * update packages that server hosts. The programs to update are listed under a registry key in
 * HKLM, with one subkey per program holding its install path as the default value and its version.
 * A typical run goes from GetPrograms, to HasUpdates reading the program's "version" file, to
 * ReadUpdate fetching and decompressing its "update" file into an UpdateInfo, to InstallUpdate
 * writing the files under the program's path, and finally to UpdateRegistryValues recording the
 * new version. CreateUpdate writes the "update" and "version" files that those reads expect. The
 * single instance caches the update URL and the program's name and version on first use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using alleNor.Updater.Entities;
using alleNor.Updater.Properties;
using System.Configuration;

namespace alleNor.Updater.Services
{
	public class UpdateService
	{
		private static UpdateService _instance = null;
		/// <summary>
		/// The {0} placeholder takes the program name, and each request then appends a file name
		/// such as version or update.
		/// </summary>
		internal const String DEFAULT_UPDATE_URL = "http://updates.software-vendor.example/software/software/{0}/updates/";
		private String _updateURL = null;
		private AssemblyName _currentProgramAndVersion = null;

		public static UpdateService Instance { get { return _instance ?? (_instance = new UpdateService()); } }

		private UpdateService() { }

		public String UpdateURL
		{
			get
			{
				if (_updateURL == null)
				{
					// The UpdateURL app setting overrides the default, and a trailing slash is
					// added so that appending a file name gives a valid path.
					String url = ConfigurationManager.AppSettings["UpdateURL"] ?? DEFAULT_UPDATE_URL;
					_updateURL = url.EndsWith("/") ? url : url + "/";
				}
				return _updateURL;
			}
		}

		public AssemblyName CurrentProgramAndVersion
		{
			get
			{
				if (_currentProgramAndVersion == null)
				{
					// The assembly's own name is kept, but a parseable Version app setting
					// replaces its version. A missing setting makes new Version(null) throw, and
					// the empty catch then keeps the assembly version.
					_currentProgramAndVersion = Assembly.GetExecutingAssembly().GetName();
					try
					{
						Version version = new Version(ConfigurationManager.AppSettings["Version"]);
						_currentProgramAndVersion.Version = version;
					}
					catch { }
				}

				return _currentProgramAndVersion;
			}
		}

		public Boolean HasUpdates(ProgramInfo info)
		{
			try
			{
				var words = ReadString(info.Name, "version").Split('\n');
				info.UpdateVersion = new Version(words[0]);
				long size;
				if (words.Length == 1 || !Int64.TryParse(words[1], out size)) info.UpdateSize = -1;
				else info.UpdateSize = size;
				// This is true only when the published version is strictly newer.
				return info.UpdateVersion > info.Version;
			}
			catch (WebException ex)
			{
				// A 404 means nothing has been published for this program, so it counts as no
				// update. Other web errors are rethrown.
				HttpWebResponse response = ex.Response as HttpWebResponse;
				if (response != null && response.StatusCode == HttpStatusCode.NotFound)
				{
					// Es gibt noch gar keine Updates. Dann darf das Programm auch nicht geupdated werden.
					return false;
				}

				throw;
			}
		}

		public UpdateInfo ReadUpdate(ProgramInfo info, IUpdateUI ui)
		{
			if (ui != null) ui.SetStatusText(String.Format(Resources.DownloadingUpdateFor, info.Name));
			WebRequest request = WebRequest.Create(String.Format(UpdateURL, info.Name) + "update");

			using (WebResponse response = request.GetResponse())
			{
				using (Stream stream = request.GetResponse().GetResponseStream())
				{
					// The package is decompressed first so that the check below can reject a
					// package that is for another program or is not newer than the installed
					// version.
					var update = UnzipUpdate(stream, ui);
					// Mono's registry keeps key names in lower case, so GetPrograms may name a program so.
					if (!String.Equals(info.Name, update.Program, StringComparison.OrdinalIgnoreCase) || info.Version >= update.Version)
						throw new InvalidDataException(String.Format(Resources.UpdateIncompatible, update.Program, update.Version, info.Name, info.Version));

					// This link gives InstallUpdate and UpdateRegistryValues the program's Path.
					update.ProgramInfo = info;

					return update;
				}
			}
		}

		public UpdateInfo UnzipUpdate(Stream stream, IUpdateUI ui)
		{
			using (MemoryStream inputMs = new MemoryStream())
			{
				// The whole package is decompressed into memory and rewound before the XML is
				// deserialized.
				LZMA.Decompress(stream, inputMs, ui);

				XmlSerializer serializer = new XmlSerializer(typeof(UpdateInfo));
				inputMs.Position = 0;
				return serializer.Deserialize(inputMs) as UpdateInfo;
			}
		}

		public void InstallUpdate(UpdateInfo update, IUpdateUI ui)
		{
			// Progress moves one step for each file written.
			if (ui != null) ui.SetProgressMaximum(update.Files.Length);

			string prefix = update.ProgramInfo.Path;
			if (!prefix.EndsWith("\\")) prefix += "\\";

			foreach (var file in update.Files)
			{
				// Directory is relative to the program's path. For example, prefix C:\Prog\,
				// Directory bin and Filename a.dll give C:\Prog\bin\a.dll, and GetFullPath
				// resolves any .. segments.
				string dir = file.Directory + (file.Directory.EndsWith("\\") ? "" : "\\");
				String path = Path.GetFullPath(prefix + dir + file.Filename);
				Directory.CreateDirectory(Path.GetDirectoryName(path));

				WriteFile(path, file.Data, ui);

				if (ui != null) ui.PerformStep();
			}

			if (update.RunSetupExe)
			{
				if (ui != null) ui.SetStatusText(Resources.RunningSetupExe);
				// setup.exe is matched by file name in any letter case, and its folder becomes the
				// working directory.
				UpdateFile setup = update.Files.FirstOrDefault(x => x.Filename.ToLowerInvariant() == "setup.exe");
				if (setup == null) throw new FileNotFoundException(Resources.SetupExeNotFound);

				var processInfo = new ProcessStartInfo(Path.Combine(prefix + setup.Directory, setup.Filename));
				processInfo.WorkingDirectory = Path.GetFullPath(prefix + setup.Directory);
				processInfo.UseShellExecute = false;
				Process process = new Process();
				process.StartInfo = processInfo;

				// The process is started without waiting. Dispose releases only the handle, not
				// the running program.
				process.Start();
				process.Dispose();
			}
		}

		/// <summary>
		/// The write is repeated until it succeeds or the user decides otherwise. Abort throws
		/// OperationCanceledException wrapping the error, Ignore skips this file so the install
		/// goes on, and Retry or any other answer tries again. FileMode.Create overwrites any
		/// existing file.
		/// </summary>
		private static void WriteFile(String path, byte[] data, IUpdateUI ui)
		{
			while (true)
			{
				try
				{
					using (FileStream fs = new FileStream(path, FileMode.Create))
					{
						fs.Write(data, 0, data.Length);
					}
					break;
				}
				catch (Exception ex)
				{
					var result = ui.Confirm(String.Format(Resources.CreateFileFailed, path, ex.Message), Resources.Error, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
					if (result == DialogResult.Abort)
						throw new OperationCanceledException(Resources.InstallAborted, ex);
					else if (result == DialogResult.Ignore)
						break;
					else if (result == DialogResult.Retry)
						continue;
				}
			}
		}

		/// <summary>
		/// The update is downloaded without UI, and its files are written relative to the executing
		/// assembly's folder instead of the registered path. Unlike InstallUpdate, this creates no
		/// folders and runs no setup.exe, and its name check is case-sensitive.
		/// </summary>
		public void RunUpdate(ProgramInfo info)
		{
			UpdateInfo update = ReadUpdate(info, null);

			if (info.Name != update.Program || info.Version >= update.Version)
				throw new InvalidDataException(String.Format(Resources.UpdateIncompatible, update.Program, update.Version, info.Name, info.Version));

			String location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (!location.EndsWith("\\")) location += "\\";

			foreach (var file in update.Files)
			{
				String dir = file.Directory + (file.Directory.EndsWith("\\") ? "" : "\\");
				using (FileStream fs = new FileStream(Path.GetFullPath(location + dir + file.Filename), FileMode.Create))
					fs.Write(file.Data, 0, file.Data.Length);
			}
		}

		/// <summary>
		/// Programs are yielded lazily and nothing is yielded when the root key is missing. The
		/// root key is closed only if enumeration reaches the end.
		/// </summary>
		public IEnumerable<ProgramInfo> GetPrograms()
		{
			RegistryKey root = Registry.LocalMachine.OpenSubKey("SOFTWARE\\alleNor\\Update");
			if (root == null) yield break;

			foreach (string name in root.GetSubKeyNames())
			{
				RegistryKey key = root.OpenSubKey(name);
				string location = key.GetValue(null) as string ?? "";
				if (!location.EndsWith("\\")) location += "\\";
				String versionString = key.GetValue("Version") as String ?? "0.0.0.0";
				key.Close();

				yield return new ProgramInfo() { Name = name, Path = location, Version = new Version(versionString) };
			}
			root.Close();
		}

		public void UpdateRegistryValues(UpdateInfo info)
		{
			// The installed path and the update's VersionString are written back, so the next
			// HasUpdates compares against the new version.
			RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\alleNor\\Update\\" + info.Program);
			key.SetValue(null, info.ProgramInfo.Path);
			key.SetValue("Version", info.VersionString);
			key.Close();
		}

		public void MarkProgramAsUpdatable(String program, String version, String location, Boolean mayUpdate)
		{
			if (mayUpdate)
			{
				RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\alleNor\\Update\\" + program);
				key.SetValue(null, location.EndsWith("\\") ? location : location + "\\");
				key.SetValue("Version", version);
				key.Close();
			}
			else
			{
				// Passing false means a key that is already absent causes no exception.
				Registry.LocalMachine.DeleteSubKey("SOFTWARE\\alleNor\\Update\\" + program, false);
			}
		}

		public void AutoRunUpdate(Boolean mayAutoRun)
		{
			Assembly assembly = typeof(UpdateService).Assembly;
			var name = assembly.GetName();
			RegistryKey run = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
			if (mayAutoRun)
			{
				// The quoted path allows spaces, and -q is passed when the updater starts at
				// logon.
				run.SetValue("alleNor Updater", "\"" + assembly.Location + "\" -q");
			}
			else
			{
				run.DeleteValue("alleNor Updater", false);
			}
			run.Close();
		}

		private Byte[] ReadData(String program, String file)
		{
			WebRequest request = WebRequest.Create(String.Format(UpdateURL, program) + file);
			using (WebResponse response = request.GetResponse())
			{
				// Without a Content-Length (-1) the answer is read to its end.
				if (response.ContentLength < 0)
				{
					using (MemoryStream ms = new MemoryStream())
					{
						response.GetResponseStream().CopyTo(ms);
						return ms.ToArray();
					}
				}
				// With a known length the buffer is sized exactly and filled in a loop, because
				// Read may return fewer bytes than requested. A stream that ends early leaves the
				// rest of the buffer zeroed.
				var data = new Byte[response.ContentLength];
				using (Stream stream = request.GetResponse().GetResponseStream())
				{
					int offset = 0, read;
					while (offset < data.Length && (read = stream.Read(data, offset, data.Length - offset)) > 0)
						offset += read;
					return data;
				}
			}
		}

		private String ReadString(String program, String file)
		{
			// The downloaded bytes are decoded as UTF-8 for the version file.
			return System.Text.Encoding.UTF8.GetString(ReadData(program, file));
		}

		/// <summary>
		/// Erzeugt aus einer UpdateInfo-Datei die Daten für ein neues Update und legt es im angegebenen Zielverzeichnis ab.
		/// </summary>
		/// <param name="info">Die UpdateInfo-Datei. Die Version der UpdateFiles ist nicht relevant.</param>
		/// <param name="resultDir">Das Zielverzeichnis.</param>
		/// <param name="saveXml">Wenn false, wird keine XML-Datei im Zielverzeichnis abgelegt.</param>
		/// <param name="ui">Die aufrufende UI-Instanz.</param>
		public void CreateUpdate(UpdateInfo info, String resultDir, Boolean saveXml, IUpdateUI ui)
		{
			if (!resultDir.EndsWith("\\")) resultDir += "\\";

			XmlSerializer serializer = new XmlSerializer(typeof(UpdateInfo));
			using (MemoryStream ms = new MemoryStream())
			{
				// Die Datei serialisieren
				serializer.Serialize(ms, info);

				// und falls gewünscht auch im XML-Format abspeichern
				if (saveXml) File.WriteAllBytes(resultDir + "update.xml", ms.ToArray());

				// The stream is rewound after serializing so that compression starts at the
				// beginning of the XML.
				ms.Position = 0;
				long length = 0;
				// Dann die Datei komprimieren
				using (Stream stream = new FileStream(resultDir + "update", FileMode.Create))
				{
					LZMA.Compress(ms, stream, ui);
					// The compressed length is recorded for the version file, where HasUpdates
					// reads it back as UpdateSize.
					length = stream.Length;
				}

				// Dann die Versionsdatei erzeugen
				using (Stream stream = new FileStream(resultDir + "version", FileMode.Create))
				{
					var data = System.Text.Encoding.UTF8.GetBytes(info.VersionString + "\n" + length);
					stream.Write(data, 0, data.Length);
				}
			}
		}
	}
}
