using System;
using System.Xml.Serialization;

namespace alleNor.Updater.Entities
{
    /// <summary>
    /// An update as it is published: the program, its new version and the files to write.
    /// </summary>
    public class UpdateInfo
    {
        public string Program { get; set; }

        public string VersionString { get; set; }

        [XmlIgnore]
        public Version Version
        {
            get { return new Version(VersionString); }
        }

        public UpdateFile[] Files { get; set; }

        public string Readme { get; set; }

        public bool RunSetupExe { get; set; }

        /// <summary>
        /// The installed program that the update is for; set when it is read.
        /// </summary>
        [XmlIgnore]
        public ProgramInfo ProgramInfo { get; set; }
    }
}
