// Stands in for SQL Server: a replacement for SQL Server on machines that can't run it, over a SQLite file.
// This file: the SqliteCommand subclass that EF Core is handed instead of the normal command. Its parameter
// collection accepts any provider's DbParameter (e.g. Microsoft.Data.SqlClient's SqlParameter, which the app
// passes to FromSqlRaw) and stores it as a SqliteParameter of the same name and value.

using System.Collections;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

internal sealed class StandInCommand : SqliteCommand
{
    private StandInParameterCollection _parameters;

    // SqliteCommand binds, at execution, the parameters of the collection behind its own Parameters property
    // (a private field), so this wrapper converts and then forwards everything to that collection.
    protected override DbParameterCollection DbParameterCollection
        => _parameters ??= new StandInParameterCollection(Parameters);
}

// Adding converts any DbParameter to a SqliteParameter; everything else behaves as the wrapped collection.
internal sealed class StandInParameterCollection(SqliteParameterCollection inner) : DbParameterCollection
{
    private static SqliteParameter Convert(object value)
        => value as SqliteParameter ?? new SqliteParameter(((DbParameter)value).ParameterName, ((DbParameter)value).Value);

    public override int Add(object value)
    {
        inner.Add(Convert(value));
        return inner.Count - 1;
    }

    public override void AddRange(Array values)
    {
        foreach (var value in values)
        {
            Add(value);
        }
    }

    public override void Insert(int index, object value) => inner.Insert(index, Convert(value));
    protected override void SetParameter(int index, DbParameter value) => inner[index] = Convert(value);
    protected override void SetParameter(string parameterName, DbParameter value) => inner[parameterName] = Convert(value);

    public override int Count => inner.Count;
    public override object SyncRoot => inner.SyncRoot;
    public override void Clear() => inner.Clear();
    public override bool Contains(object value) => inner.Contains(value);
    public override bool Contains(string value) => inner.Contains(value);
    public override void CopyTo(Array array, int index) => inner.CopyTo(array, index);
    public override IEnumerator GetEnumerator() => inner.GetEnumerator();
    protected override DbParameter GetParameter(int index) => inner[index];
    protected override DbParameter GetParameter(string parameterName) => inner[parameterName];
    public override int IndexOf(object value) => inner.IndexOf(value);
    public override int IndexOf(string parameterName) => inner.IndexOf(parameterName);
    public override void Remove(object value) => inner.Remove(value);
    public override void RemoveAt(int index) => inner.RemoveAt(index);
    public override void RemoveAt(string parameterName) => inner.RemoveAt(parameterName);
}
