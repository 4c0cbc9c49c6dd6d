// Stands in for SQL Server: a replacement for SQL Server on machines that can't run it, over a SQLite file.
// UseSqlServerStandIn points EF Core at SQLite and adds interceptors that
//  - hand EF a command that accepts any provider's DbParameter (e.g. SqlClient's SqlParameter),
//  - keep "CREATE PROCEDURE name @a int, ... AS body" batches in the table __StandInProcedures of the SQLite file,
//  - run "exec name @x,@y" by executing the stored body with the arguments bound by position,
//  - register the few T-SQL built-ins the bodies use (GETDATE, FORMAT of a date) as SQLite functions on every connection opened.
// Any other SQL passes through untouched.

using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SqlServerStandIn;

public static class SqlServerStandInExtensions
{
    private static readonly StandInCommandInterceptor CommandInterceptor = new();
    private static readonly StandInConnectionInterceptor ConnectionInterceptor = new();

    public static DbContextOptionsBuilder UseSqlServerStandIn(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        => optionsBuilder
            .UseSqlite(connectionString)
            .AddInterceptors(CommandInterceptor, ConnectionInterceptor);
}

internal sealed class StandInConnectionInterceptor : DbConnectionInterceptor
{
    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
        => AddBuiltIns((SqliteConnection)connection);

    public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        AddBuiltIns((SqliteConnection)connection);
        return Task.CompletedTask;
    }

    // T-SQL built-ins as SQLite functions: one line per function.
    private static void AddBuiltIns(SqliteConnection connection)
    {
        connection.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
        connection.CreateFunction("FORMAT", (string value, string format) => DateTime.Parse(value, CultureInfo.InvariantCulture).ToString(format, CultureInfo.InvariantCulture));
    }
}

internal sealed class StandInCommandInterceptor : DbCommandInterceptor
{
    public override InterceptionResult<DbCommand> CommandCreating(CommandCorrelatedEventData eventData, InterceptionResult<DbCommand> result)
        => InterceptionResult<DbCommand>.SuppressWithResult(new StandInCommand { Connection = (SqliteConnection)eventData.Connection });

    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
    {
        Procedures.Rewrite(command);
        return result;
    }

    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
    {
        Procedures.Rewrite(command);
        return ValueTask.FromResult(result);
    }

    public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
    {
        Procedures.Rewrite(command);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        Procedures.Rewrite(command);
        return ValueTask.FromResult(result);
    }

    public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
    {
        Procedures.Rewrite(command);
        return result;
    }

    public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default)
    {
        Procedures.Rewrite(command);
        return ValueTask.FromResult(result);
    }
}

// Stored procedures kept in a table of the SQLite file: CREATE PROCEDURE stores one, exec runs one.
internal static class Procedures
{
    private const string CreateTable =
        "CREATE TABLE IF NOT EXISTS \"__StandInProcedures\" (\"Name\" TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, \"Parameters\" TEXT NOT NULL, \"Body\" TEXT NOT NULL);";

    // [-- comments] CREATE PROCEDURE name [@a type, ... (parentheses optional)] AS body
    private static readonly Regex CreateProcedure = new(
        @"^(?:\s|--[^\n]*)*CREATE\s+PROCEDURE\s+(?<name>\w+)(?<params>.*?)\bAS\b(?<body>.*)$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    // exec name [@a {, @b}]
    private static readonly Regex Exec = new(
        @"^\s*EXEC\s+(?<name>\w+)(?:\s+(?<arg>@\w+)(?:\s*,\s*(?<arg>@\w+))*)?\s*;?\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    public static void Rewrite(DbCommand command)
    {
        var create = CreateProcedure.Match(command.CommandText);
        if (create.Success)
        {
            var parameterNames = Regex.Matches(create.Groups["params"].Value, @"@\w+").Select(m => m.Value);
            command.CommandText = CreateTable + " INSERT OR REPLACE INTO \"__StandInProcedures\" VALUES (@name, @parameters, @body);";
            command.Parameters.Clear();
            command.Parameters.Add(new SqliteParameter("@name", create.Groups["name"].Value));
            command.Parameters.Add(new SqliteParameter("@parameters", string.Join(",", parameterNames)));
            command.Parameters.Add(new SqliteParameter("@body", create.Groups["body"].Value.Trim()));
            return;
        }

        var exec = Exec.Match(command.CommandText);
        if (!exec.Success)
        {
            return;
        }

        var name = exec.Groups["name"].Value;
        var (declared, body) = Find(command, name);
        var values = exec.Groups["arg"].Captures.Select(arg => ArgumentValue(command, arg.Value)).ToList();
        if (values.Count > declared.Length)
        {
            throw new InvalidOperationException(
                $"SqlServerStandIn: procedure '{name}' declares {declared.Length} parameter(s) but exec passed {values.Count} argument(s).");
        }

        command.Parameters.Clear();
        for (var i = 0; i < values.Count; i++)
        {
            command.Parameters.Add(new SqliteParameter(declared[i], values[i]));
        }
        command.CommandText = body;
    }

    // The stored procedure's declared parameter names and body, read on the command's connection and transaction.
    private static (string[] Parameters, string Body) Find(DbCommand command, string name)
    {
        using var lookup = command.Connection.CreateCommand();
        lookup.Transaction = command.Transaction;
        lookup.CommandText = CreateTable + " SELECT \"Parameters\", \"Body\" FROM \"__StandInProcedures\" WHERE \"Name\" = @name;";
        lookup.Parameters.Add(new SqliteParameter("@name", name));
        using var reader = lookup.ExecuteReader();
        if (!reader.Read())
        {
            throw new InvalidOperationException(
                $"SqlServerStandIn: stored procedure '{name}' does not exist. Create it with CREATE PROCEDURE (e.g. through ExecuteSqlRaw) before executing it.");
        }
        return (reader.GetString(0).Split(',', StringSplitOptions.RemoveEmptyEntries), reader.GetString(1));
    }

    private static object ArgumentValue(DbCommand command, string arg)
    {
        var parameter = command.Parameters.Cast<DbParameter>()
            .FirstOrDefault(p => string.Equals(p.ParameterName?.TrimStart('@'), arg[1..], StringComparison.OrdinalIgnoreCase));
        return parameter != null
            ? parameter.Value
            : throw new InvalidOperationException($"SqlServerStandIn: exec argument {arg} matches no parameter of the command.");
    }
}
