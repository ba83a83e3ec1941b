/*
 * Runs a database server process for the tests and points the static FormPlugin.DBRes.conn at it.
 * xUnit creates one instance for the "database" collection and gives it to every test class in
 * that collection. Those classes never run in parallel with each other, which matters because they
 * share that static connection and the same rows. Dispose closes the connection, stops the server
 * and deletes the database file, in that order.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using PluginInterface;
using Xunit;

/// <summary>
/// Starts the SQL Server stand-in on a free port with db/schema.sql and the test data, and opens
/// DBRes.conn on it.
/// </summary>
public sealed class SqlServerFixture : IDisposable
{
    private readonly Process server;
    /// <summary>
    /// The Guid in "N" format is 32 hex digits without dashes, so each fixture gets its own
    /// database file.
    /// </summary>
    private readonly string database = Path.Combine(Path.GetTempPath(), "plugininterface-tests-" + Guid.NewGuid().ToString("N") + ".db");

    public SqlServerFixture()
    {
        int port;
        // Port 0 lets the server pick a free port, which Start reads back. The schema path comes
        // from assembly metadata, while data.sql is a bare name resolved against the working
        // directory that Start sets.
        server = Start("SqlServerStandIn", $"--port 0 --database \"{database}\" --script \"{Metadata("Schema")}\" --script data.sql", out port);
        ConnectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=Shop;User ID=sa;Password=standin;Encrypt=False";
        // Everything in FormPlugin that uses DBRes.conn now talks to this server, so the
        // connection must be opened before any test runs.
        FormPlugin.DBRes.conn = new SqlConnection(ConnectionString);
        FormPlugin.DBRes.conn.Open();
    }

    public string ConnectionString { get; }

    /// <summary>Starts a stand-in the build put beside the tests and reads the port it listens on.</summary>
    internal static Process Start(string standIn, string settings, out int port)
    {
        // UseShellExecute must be false for RedirectStandardOutput to work. The working directory
        // is the test assembly's folder, where relative script names are found.
        Process process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Metadata(standIn)}\" {settings}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = Path.GetDirectoryName(typeof(SqlServerFixture).Assembly.Location)
        });
        string line = process.StandardOutput.ReadLine() ?? string.Empty;
        Match listening = Regex.Match(line, @"listening on 127\.0\.0\.1:(\d+)");
        if (!listening.Success) throw new InvalidOperationException(standIn + " did not start: " + line);
        port = int.Parse(listening.Groups[1].Value);
        return process;
    }

    /// <summary>A path the build wrote into the test assembly.</summary>
    internal static string Metadata(string key)
    {
        foreach (AssemblyMetadataAttribute attribute in typeof(SqlServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
        {
            // The first attribute with a matching key wins. A missing key throws, with the key as
            // the message.
            if (attribute.Key == key) return attribute.Value;
        }
        throw new InvalidOperationException(key);
    }

    /// <summary>
    /// A separate connection, outside any transaction begun on DBRes.conn. Scalar uses it to check
    /// what is left after a rollback.
    /// </summary>
    public SqlConnection Open()
    {
        SqlConnection connection = new SqlConnection(ConnectionString);
        connection.Open();
        return connection;
    }

    public object Scalar(string sql)
    {
        using (SqlConnection connection = Open())
        using (SqlCommand command = new SqlCommand(sql, connection))
        {
            return command.ExecuteScalar();
        }
    }

    public void Dispose()
    {
        // The static field is reset to an unconnected SqlConnection rather than null, so code that
        // runs later still finds an object.
        FormPlugin.DBRes.conn.Dispose();
        FormPlugin.DBRes.conn = new SqlConnection();
        server.Kill();
        // Waiting for the process to exit lets it release the database file before the file is
        // deleted.
        server.WaitForExit();
        File.Delete(database);
    }
}

[CollectionDefinition("database")]
public class DatabaseCollection : ICollectionFixture<SqlServerFixture>
{
}
