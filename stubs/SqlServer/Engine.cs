// The SQL side of the SQL Server stand-in: runs T-SQL on SQLite. Where T-SQL differs it makes
// the smallest translation: "dbo." prefixes are dropped, "SELECT TOP n" becomes a LIMIT, and
// procedures (CREATE PROCEDURE name @param type [= default], ... AS body) are kept in a table and
// run when a batch calls them, bare or with EXEC, or an RPC names them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal enum Kind { Int, BigInt, Bit, Float, Decimal, DateTime, NVarChar }

    internal sealed class Column
    {
        public string Name;
        public Kind Kind;
        public byte Scale;
    }

    /// <summary>What one statement gave: a table (Columns and Rows) or only a count.</summary>
    internal sealed class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows = new List<object[]>();
        public int Count;
    }

    /// <summary>An error that goes back to the client with its SQL Server error number.</summary>
    internal sealed class SqlError : Exception
    {
        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; }

        public static SqlError From(SqliteException e)
        {
            string m = e.Message;
            // Only these five SQLite messages get a SQL Server error number; every other SQLite
            // error becomes 50000, and the message text stays SQLite's own rather than SQL
            // Server's.
            int number = m.Contains("no such table") ? 208
                : m.Contains("no such column") ? 207
                : m.Contains("syntax error") || m.Contains("incomplete input") ? 102
                : m.Contains("UNIQUE constraint") ? 2627
                : m.Contains("NOT NULL constraint") ? 515
                : 50000;
            return new SqlError(number, m);
        }
    }

    internal sealed class Engine
    {
        private static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+(?<name>[\w.\[\]]+)(?<params>.*?)\bAS\b(?<body>.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Declaration = new Regex(@"(?<name>@\w+)\s+\w+(?:\s*\([^)]*\))?(?:\s*=\s*(?<default>'(?:[^']|'')*'|[^,\s]+))?");
        private static readonly Regex Call = new Regex(@"^\s*(?<exec>EXEC(?:UTE)?\s+)?(?<name>(?:\[?\w+\]?\.)?\[?\w+\]?)(?<args>\s.*)?$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        private readonly string connectionString;

        public Engine(string path)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = path, DefaultTimeout = 30 }.ToString();
            using (SqliteConnection connection = Open())
            {
                Run(connection, null, "CREATE TABLE IF NOT EXISTS _procedures (name TEXT PRIMARY KEY, parameters TEXT NOT NULL, body TEXT NOT NULL)", new Dictionary<string, object>());
            }
        }

        public SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }

        public void RunScript(string script)
        {
            using (SqliteConnection connection = Open())
            {
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length > 0) Execute(connection, null, batch, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>Runs a batch (or the statement of sp_executesql) with the parameters the request carried.</summary>
        public List<Result> Execute(SqliteConnection connection, SqliteTransaction transaction, string sql, IDictionary<string, object> parameters)
        {
            Match create = CreateProcedure.Match(sql);
            if (create.Success)
            {
                // A procedure that already exists is replaced without an error, where SQL Server's
                // CREATE PROCEDURE fails when the name is taken; names are stored without brackets
                // or schema and in lower case, so dbo.GetItems and x.GETITEMS are the same
                // procedure.
                Run(connection, transaction, "INSERT OR REPLACE INTO _procedures (name, parameters, body) VALUES (@name, @parameters, @body)", new Dictionary<string, object>
                {
                    ["@name"] = ProcedureName(create.Groups["name"].Value),
                    ["@parameters"] = create.Groups["params"].Value,
                    ["@body"] = create.Groups["body"].Value
                });
                return new List<Result>();
            }
            Match call = Call.Match(sql.Trim().TrimEnd(';'));
            if (call.Success)
            {
                string name = ProcedureName(call.Groups["name"].Value);
                if (FindProcedure(connection, transaction, name) != null)
                {
                    return CallProcedure(connection, transaction, name, ParseArguments(call.Groups["args"].Value, parameters));
                }
                if (call.Groups["exec"].Success)
                {
                    throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
                }
            }
            return Run(connection, transaction, Translate(sql), parameters);
        }

        /// <summary>Runs a procedure with its arguments: (name or null for the next position, value).</summary>
        public List<Result> CallProcedure(SqliteConnection connection, SqliteTransaction transaction, string name, List<KeyValuePair<string, object>> arguments)
        {
            string[] procedure = FindProcedure(connection, transaction, ProcedureName(name));
            if (procedure == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            List<Match> declarations = Declaration.Matches(procedure[0]).Cast<Match>().ToList();
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            int position = 0;
            foreach (KeyValuePair<string, object> argument in arguments)
            {
                string parameter = argument.Key;
                if (parameter == null)
                {
                    if (position >= declarations.Count) throw new SqlError(8144, "Procedure or function " + name + " has too many arguments specified.");
                    parameter = declarations[position++].Groups["name"].Value;
                }
                else if (!declarations.Any(d => string.Equals(d.Groups["name"].Value, parameter, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new SqlError(8145, parameter + " is not a parameter for procedure " + name + ".");
                }
                values[parameter] = argument.Value;
            }
            foreach (Match declaration in declarations)
            {
                string parameter = declaration.Groups["name"].Value;
                if (values.ContainsKey(parameter)) continue;
                if (!declaration.Groups["default"].Success) throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + parameter + "', which was not supplied.");
                values[parameter] = Literal(declaration.Groups["default"].Value, values);
            }
            return Run(connection, transaction, Translate(procedure[1]), values);
        }

        private static string ProcedureName(string name)
        {
            string bare = name.Replace("[", string.Empty).Replace("]", string.Empty);
            int dot = bare.LastIndexOf('.');
            return (dot >= 0 ? bare.Substring(dot + 1) : bare).ToLowerInvariant();
        }

        private string[] FindProcedure(SqliteConnection connection, SqliteTransaction transaction, string name)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT parameters, body FROM _procedures WHERE name = @name";
                command.Parameters.AddWithValue("@name", name);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    return reader.Read() ? new[] { reader.GetString(0), reader.GetString(1) } : null;
                }
            }
        }

        /// <summary>Splits "5, @path, @flag = 1" into arguments, reading literals and the request's @variables.</summary>
        private static List<KeyValuePair<string, object>> ParseArguments(string text, IDictionary<string, object> parameters)
        {
            List<KeyValuePair<string, object>> arguments = new List<KeyValuePair<string, object>>();
            if (text.Trim().Length == 0) return arguments;
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            List<string> pieces = new List<string>();
            foreach (char c in text)
            {
                if (c == '\'') quoted = !quoted;
                if (c == ',' && !quoted)
                {
                    pieces.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            pieces.Add(current.ToString());
            foreach (string piece in pieces)
            {
                Match named = Regex.Match(piece, @"^\s*(@\w+)\s*=\s*(.*?)\s*$", RegexOptions.Singleline);
                arguments.Add(named.Success
                    ? new KeyValuePair<string, object>(named.Groups[1].Value, Literal(named.Groups[2].Value, parameters))
                    : new KeyValuePair<string, object>(null, Literal(piece, parameters)));
            }
            return arguments;
        }

        private static object Literal(string text, IDictionary<string, object> parameters)
        {
            string t = text.Trim();
            if (t.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return DBNull.Value;
            if (t.StartsWith("N'", StringComparison.OrdinalIgnoreCase)) t = t.Substring(1);
            if (t.Length >= 2 && t[0] == '\'' && t[t.Length - 1] == '\'') return t.Substring(1, t.Length - 2).Replace("''", "'");
            if (t.StartsWith("@"))
            {
                object value;
                if (parameters.TryGetValue(t, out value)) return value;
                throw new SqlError(137, "Must declare the scalar variable \"" + t + "\".");
            }
            long whole;
            if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole)) return whole;
            double real;
            // A number with a decimal point or an exponent becomes a double, where SQL Server
            // reads 1.5 as a decimal and 1e3 as a float.
            if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out real)) return real;
            return t;
        }

        private static string Translate(string sql)
        {
            string text = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", string.Empty, RegexOptions.IgnoreCase);
            // Only a TOP right after the batch's leading SELECT becomes a LIMIT, and that LIMIT is
            // appended after all the remaining text, so in a batch of several statements it lands
            // at the end of the last one; a TOP elsewhere, as in a subquery, reaches SQLite
            // unchanged.
            Match top = Regex.Match(text, @"^\s*SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s+", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                text = "SELECT " + text.Substring(top.Length).Trim().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            }
            return text;
        }

        private static List<Result> Run(SqliteConnection connection, SqliteTransaction transaction, string sql, IDictionary<string, object> parameters)
        {
            List<Result> results = new List<Result>();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, ToSqlite(parameter.Value));
                }
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0) results.Add(ReadTable(reader));
                        }
                        while (reader.NextResult());
                        // A batch with no row-returning statement gives a single Result that holds
                        // RecordsAffected for the whole batch, and a batch that returns tables
                        // gives no counts at all; SQL Server reports a count for each statement.
                        if (results.Count == 0) results.Add(new Result { Count = Math.Max(reader.RecordsAffected, 0) });
                    }
                }
                catch (SqliteException e)
                {
                    throw SqlError.From(e);
                }
            }
            return results;
        }

        private static object ToSqlite(object value)
        {
            if (value is bool flag) return flag ? 1L : 0L;
            if (value is DateTime date) return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // Decimals are sent to SQLite as doubles and DateTimes as text with milliseconds, so a
            // value that SQL Server would keep exactly can come back rounded.
            if (value is decimal number) return (double)number;
            if (value is Guid guid) return guid.ToString();
            return value ?? DBNull.Value;
        }

        private static Result ReadTable(SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            string[] declared = new string[count];
            for (int i = 0; i < count; i++)
            {
                try { declared[i] = reader.GetDataTypeName(i); } catch (InvalidOperationException) { declared[i] = string.Empty; }
            }
            Result result = new Result { Columns = new List<Column>() };
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                result.Rows.Add(row);
            }
            for (int i = 0; i < count; i++)
            {
                Column column = new Column { Name = reader.GetName(i) };
                result.Columns.Add(column);
                if (!TryConvert(result.Rows, i, column, Declared(declared[i] ?? string.Empty)))
                {
                    // SQL Server gives each result column its declared or derived type; here, when
                    // the declared type names no kind or the values do not convert to it, the kind
                    // comes from the values: 3 and 7 give Int, 3 and 5000000000 give BigInt, 3 and
                    // 2.5 give Float, and an all-null or empty column gives NVarChar.
                    TryConvert(result.Rows, i, column, Inferred(result.Rows.Select(r => r[i])));
                }
            }
            result.Count = result.Rows.Count;
            return result;
        }

        /// <summary>The kind a declared type names (SQLite gives it without its size); null when it names none.</summary>
        private static Kind? Declared(string declared)
        {
            string d = declared.ToUpperInvariant();
            if (d.Contains("BIGINT")) return Kind.BigInt;
            if (d.Contains("INT")) return Kind.Int;
            if (d.Contains("BIT") || d.Contains("BOOL")) return Kind.Bit;
            if (d.Contains("DATE") || d.Contains("TIME")) return Kind.DateTime;
            if (d.Contains("DEC") || d.Contains("NUMERIC") || d.Contains("MONEY")) return Kind.Decimal;
            if (d.Contains("FLOAT") || d.Contains("REAL") || d.Contains("DOUBLE")) return Kind.Float;
            if (d.Contains("CHAR") || d.Contains("TEXT") || d.Contains("CLOB")) return Kind.NVarChar;
            return null;
        }

        private static Kind Inferred(IEnumerable<object> values)
        {
            List<object> present = values.Where(v => v != null && v != DBNull.Value).ToList();
            if (present.Count > 0 && present.All(v => v is long)) return present.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? Kind.Int : Kind.BigInt;
            if (present.Count > 0 && present.All(v => v is long || v is double)) return Kind.Float;
            return Kind.NVarChar;
        }

        /// <summary>Converts the column's values to the kind; false, leaving them, when one does not fit.</summary>
        private static bool TryConvert(List<object[]> rows, int index, Column column, Kind? kind)
        {
            if (kind == null) return false;
            object[] converted = new object[rows.Count];
            try
            {
                for (int r = 0; r < rows.Count; r++)
                {
                    object v = rows[r][index];
                    converted[r] = v == null || v == DBNull.Value ? DBNull.Value : ConvertTo(v, kind.Value);
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
            column.Kind = kind.Value;
            for (int r = 0; r < rows.Count; r++) rows[r][index] = converted[r];
            // SQLite keeps no declared scale: a decimal column takes the largest scale of its values.
            column.Scale = (byte)converted.OfType<decimal>().Select(d => (decimal.GetBits(d)[3] >> 16) & 0xFF).DefaultIfEmpty(0).Max();
            return true;
        }

        private static object ConvertTo(object v, Kind kind)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case Kind.Int: return Convert.ToInt32(v, inv);
                case Kind.BigInt: return Convert.ToInt64(v, inv);
                case Kind.Bit: return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(v, inv);
                case Kind.Float: return Convert.ToDouble(v, inv);
                case Kind.Decimal: return Convert.ToDecimal(v, inv);
                case Kind.DateTime:
                    if (!(v is string)) throw new FormatException();
                    return DateTime.Parse((string)v, inv);
                default: return v is byte[] bytes ? Convert.ToBase64String(bytes) : Convert.ToString(v, inv);
            }
        }
    }
}
