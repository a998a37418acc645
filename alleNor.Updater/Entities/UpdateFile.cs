namespace alleNor.Updater.Entities
{
    /// <summary>
    /// A file of an update, written to Directory below the program's folder.
    /// </summary>
    public class UpdateFile
    {
        public string Directory { get; set; }
        public string Filename { get; set; }
        public byte[] Data { get; set; }
    }
}
