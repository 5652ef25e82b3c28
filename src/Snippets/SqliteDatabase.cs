/*
 * Wraps a SQLite file for callers that pass complete SQL strings. Every call opens a fresh
 * unpooled connection, runs one command and closes it, so no connection stays open between calls.
 * Errors from the Microsoft.Data.Sqlite driver are rethrown as the local SqliteException, which
 * carries only the message.
 */
using UnityEngine;

/// <summary>
/// Carries the message of a driver error; the driver's other details are dropped.
/// </summary>
public class SqliteException : System.Exception
{
    public SqliteException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// A SQLite database file in the data folder. The file shipped in StreamingAssets is copied there
/// the first time, so tables the code never creates are already in it.
/// Query results come back as a DataTable: integers as int (long when they do not fit), reals as
/// double, text as string, blobs as byte[].
/// </summary>
public class SqliteDatabase
{
    readonly string pathDB;

    public SqliteDatabase(string dbName)
    {
        // The working copy lives under persistentDataPath. If there is no shipped file either,
        // nothing is copied, and opening the connection later creates a new empty file.
        pathDB = System.IO.Path.Combine(Application.persistentDataPath, dbName);
        if (!System.IO.File.Exists(pathDB))
        {
            var shipped = System.IO.Path.Combine(Application.streamingAssetsPath, dbName);
            if (System.IO.File.Exists(shipped))
            {
                System.IO.File.Copy(shipped, pathDB);
            }
        }
    }

    Microsoft.Data.Sqlite.SqliteConnection Open()
    {
        // With Pooling=False, closing the connection releases the file every time.
        var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + pathDB + ";Pooling=False");
        connection.Open();
        return connection;
    }

    public void ExecuteNonQuery(string query)
    {
        try
        {
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = query;
                command.ExecuteNonQuery();
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new SqliteException(e.Message);
        }
    }

    public void ExecuteScript(string script)
    {
        ExecuteNonQuery(script);
    }

    public DataTable ExecuteQuery(string query)
    {
        try
        {
            using (var connection = Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = query;
                using (var reader = command.ExecuteReader())
                {
                    var dataTable = new DataTable();
                    // Column names are read before any rows, so a query that returns no rows still
                    // yields its columns.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        dataTable.Columns.Add(reader.GetName(i));
                    }
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            values[i] = ToValue(reader.GetValue(i));
                        }
                        // AddRow needs one value per column, and FieldCount supplies exactly that
                        // many.
                        dataTable.AddRow(values);
                    }
                    return dataTable;
                }
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new SqliteException(e.Message);
        }
    }

    static object ToValue(object value)
    {
        // DBNull becomes plain null so callers can compare against null.
        if (value is System.DBNull)
        {
            return null;
        }
        if (value is long l && l >= int.MinValue && l <= int.MaxValue)
        {
            return (int)l;
        }
        return value;
    }
}
