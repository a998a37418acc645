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
      // The file name is concatenated unquoted into the connection string.
      return new SQLiteConnection("Data Source=" + dbFileName);
    }
  }
}
