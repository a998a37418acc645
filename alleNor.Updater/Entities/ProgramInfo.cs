using System;

namespace alleNor.Updater.Entities
{
    /// <summary>
    /// A program that can be updated: where it is installed, its version and the version on the server.
    /// </summary>
    public class ProgramInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public Version Version { get; set; }
        public Version UpdateVersion { get; set; }
        public long UpdateSize { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1} -> {2}", Name, Version, UpdateVersion);
        }
    }
}
