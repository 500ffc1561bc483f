// Stand-in for System.Data.OleDb.OleDbCommand: runs the command on the SQLite connection of the
// OleDbConnection stand-in. Parameters are named @name in the SQL, which both engines accept.
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb;

public sealed class OleDbCommand : IDisposable
{
    private readonly SqliteCommand _command;

    public OleDbCommand(string commandText, OleDbConnection connection)
    {
        _command = connection.Connection.CreateCommand();
        _command.CommandText = commandText;
    }

    public SqliteParameterCollection Parameters => _command.Parameters;

    public SqliteDataReader ExecuteReader() => _command.ExecuteReader();

    public int ExecuteNonQuery() => _command.ExecuteNonQuery();

    public void Dispose() => _command.Dispose();
}
