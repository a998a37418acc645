/*
 * Plain data holder of five string properties naming a file's directories, its file name and its
 * sidecar file name; it has no logic.
 */
namespace alleNor.BackupLightroomFiles.Entities
{
    public class LRFile
    {
        public string RootDirectory { get; set; }
        public string Directory { get; set; }
        public string TargetDirectory { get; set; }
        public string FileName { get; set; }
        public string SidecarFileName { get; set; }
    }
}
