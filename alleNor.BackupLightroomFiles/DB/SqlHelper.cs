using System.Data.SQLite;

namespace alleNor.BackupLightroomFiles.DB
{
  public static class SqlHelper
  {
    /// <summary>
    /// Returns an unopened connection; the caller opens and disposes it.
    /// </summary>
    public static SQLiteConnection GetConnection(string dbFileName)
    {
      // The builder quotes the file name, so a ';' in it stays part of the name.
      return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dbFileName }.ConnectionString);
    }
  }
}
