// Stand-in for System.Data.OleDb.OleDbConnection over the Access engine, which this machine lacks.
// It opens the SQLite file named by the connection string's Data Source instead, so the Gamebase
// services run here against an SQLite file holding the same Products table.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb;

public sealed class OleDbConnection : IDisposable
{
    public OleDbConnection(string connectionString)
    {
        var dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        Connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dataSource, Mode = SqliteOpenMode.ReadWrite }.ToString());
    }

    internal SqliteConnection Connection { get; }

    public void Open() => Connection.Open();

    public void Dispose() => Connection.Dispose();
}
