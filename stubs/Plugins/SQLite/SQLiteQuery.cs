// Replacement of the SQLite plug-in's query: a statement on an open SQLiteDB, values bound in order,
// stepped row by row, handing on to Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

public class SQLiteQuery
{
    readonly SqliteCommand command;
    SqliteDataReader reader;

    public SQLiteQuery(SQLiteDB db, string sql)
    {
        command = db.Connection.CreateCommand();
        command.CommandText = sql;
    }

    /// <summary>Binds the next ? of the statement; null binds NULL.</summary>
    public void Bind(object value)
    {
        command.Parameters.AddWithValue("$" + (command.Parameters.Count + 1), value ?? DBNull.Value);
        if (command.Parameters.Count == 1) command.CommandText = Number(command.CommandText);
    }

    static string Number(string sql)
    {
        var text = new System.Text.StringBuilder();
        int n = 0;
        bool quoted = false;
        foreach (char c in sql)
        {
            if (c == '\'') quoted = !quoted;
            if (c == '?' && !quoted) text.Append("$" + ++n); else text.Append(c);
        }
        return text.ToString();
    }

    /// <summary>Runs the statement on the first call; true while a row is there to read.</summary>
    public bool Step()
    {
        if (reader == null) reader = command.ExecuteReader();
        return reader.Read();
    }

    public IList<string> Names
    {
        get
        {
            var names = new List<string>();
            for (int i = 0; i < reader.FieldCount; i++) names.Add(reader.GetName(i));
            return names;
        }
    }

    public bool IsNULL(string column) { return reader.IsDBNull(reader.GetOrdinal(column)); }

    /// <summary>The column's value as SQLite holds it: long, double, string, byte[] or null.</summary>
    public object GetValue(string column)
    {
        int i = reader.GetOrdinal(column);
        return reader.IsDBNull(i) ? null : reader.GetValue(i);
    }

    public int GetInteger(string column) { return IsNULL(column) ? 0 : reader.GetInt32(reader.GetOrdinal(column)); }
    public string GetString(string column) { return IsNULL(column) ? null : reader.GetString(reader.GetOrdinal(column)); }

    public void Release()
    {
        reader?.Dispose();
        command.Dispose();
    }
}
