// Replacement of the SQLite plug-in's database handle, handing on to Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;

public class SQLiteDB
{
    internal SqliteConnection Connection { get; private set; }

    public void Open(string path)
    {
        Close();
        Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        Connection.Open();
    }

    public void Close()
    {
        Connection?.Dispose();
        Connection = null;
    }
}
