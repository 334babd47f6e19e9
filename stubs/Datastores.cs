// Stand-in for the host framework's datastore layer (namespace ILVSLib.Datastores) and for the
// Jet OLE DB engine behind it, which does not run here: each .mdb file is kept as a SQLite
// database through Mono.Data.Sqlite, and the Jet SQL that the services send is turned into
// SQLite's before it runs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ILVSLib.Datastores
{
    public enum ConnectionType { OleDb }

    public class DatastoreSpec
    {
        public string Filename { get; set; }
        public string ProjectsDBPassword { get; set; }
    }

    public static class Datastores
    {
        public static Datastore CreateDatastore(string connectionString, ConnectionType type)
        {
            return new Datastore(connectionString);
        }
    }

    public static class OleDbDatastore
    {
        // SQLite has no file passwords here, so the password is not used. GUIDs are kept as text.
        public static string PrepareConnectionString(string file, string password)
        {
            return "Data Source=" + file.Replace('\\', '/') + ";BinaryGUID=False";
        }
    }

    /// <summary>
    /// One SQLite connection, opened at first use and closed by SetConnectionString. Values go in
    /// as positional ? parameters.
    /// </summary>
    public class Datastore : IDisposable
    {
        string m_ConnectionString;
        SqliteConnection m_Connection;

        static Datastore()
        {
            SqliteFunction.RegisterFunction(typeof(CDbl));
            SqliteFunction.RegisterFunction(typeof(CInt));
        }

        public Datastore(string connectionString)
        {
            m_ConnectionString = connectionString;
        }

        SqliteConnection Connection
        {
            get
            {
                if (m_Connection == null)
                {
                    m_Connection = new SqliteConnection(m_ConnectionString);
                    m_Connection.Open();
                }
                return m_Connection;
            }
        }

        public void SetConnectionString(string connectionString)
        {
            Dispose();
            m_ConnectionString = connectionString;
        }

        public void Dispose()
        {
            if (m_Connection != null)
                m_Connection.Dispose();
            m_Connection = null;
        }

        public void ExecScript(string sql, params object[] values)
        {
            using (SqliteCommand cmd = Command(sql, null, values))
                cmd.ExecuteNonQuery();
        }

        public void ExecMultipleScripts(string script)
        {
            foreach (string statement in Statements(script, "GO"))
                ExecScript(statement);
        }

        // The statement whose text, with all whitespace removed, starts with key
        public string GetScriptPart(string script, string key, string separator)
        {
            return Statements(script, separator).FirstOrDefault(s => Regex.Replace(s, @"\s", "").StartsWith(key, StringComparison.OrdinalIgnoreCase));
        }

        public DataTable CreateAndLoadDatatable(string name, string sql, object txn = null, params object[] values)
        {
            DataTable table = new DataTable(name);
            using (SqliteCommand cmd = Command(sql, txn, values))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
                adapter.Fill(table);
            return table;
        }

        public bool TableExists(string table)
        {
            return Count("Select Count(*) From sqlite_master Where type = 'table' And name = ? Collate NoCase", table) > 0;
        }

        public bool ColumnExists(string table, string column)
        {
            return Count("Select Count(*) From pragma_table_info(?) Where name = ? Collate NoCase", table, column) > 0;
        }

        // The schema is read each time, so there is nothing to clear.
        public void ClearSchemaTables() { }

        long Count(string sql, params object[] values)
        {
            using (SqliteCommand cmd = Command(sql, null, values))
                return Convert.ToInt64(cmd.ExecuteScalar());
        }

        SqliteCommand Command(string sql, object txn, object[] values)
        {
            SqliteCommand cmd = new SqliteCommand(ToSQLite(sql), Connection);
            SqliteTransaction transaction = txn as SqliteTransaction;
            if (transaction != null && transaction.Connection == m_Connection)
                cmd.Transaction = transaction;
            foreach (object value in values)
                cmd.Parameters.Add(new SqliteParameter { Value = value });
            return cmd;
        }

        static IEnumerable<string> Statements(string script, string separator)
        {
            return Regex.Split(script, @"^\s*" + Regex.Escape(separator) + @"\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                        .Select(s => s.Trim()).Where(s => s != "");
        }

        /// <summary>
        /// Jet forms into SQLite's, outside string literals: {guid} becomes 'guid', + beside a
        /// string literal becomes ||, and ALTER TABLE ... ADD CONSTRAINT n UNIQUE|PRIMARY KEY (...)
        /// becomes a unique index.
        /// </summary>
        static string ToSQLite(string sql)
        {
            // Odd parts are the string literals
            string[] parts = Regex.Split(sql, "('(?:[^']|'')*')");
            for (int i = 0; i < parts.Length; i += 2)
            {
                string part = Regex.Replace(parts[i], @"\{([0-9a-fA-F-]{36})\}", m => "'" + m.Groups[1].Value.ToLower() + "'");
                if (i > 0)
                    part = Regex.Replace(part, @"^\s*\+", " ||");
                if (i < parts.Length - 1)
                    part = Regex.Replace(part, @"\+\s*$", "|| ");
                parts[i] = part;
            }
            return Regex.Replace(string.Concat(parts), @"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+CONSTRAINT\s+(\S+)\s+(UNIQUE|PRIMARY\s+KEY)\s*(\(.*\))\s*$",
                                 "CREATE UNIQUE INDEX $2 ON $1 $4", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    [SqliteFunction(Name = "CDbl", Arguments = 1, FuncType = FunctionType.Scalar)]
    class CDbl : SqliteFunction
    {
        public override object Invoke(object[] args) { return Convert.ToDouble(args[0]); }
    }

    [SqliteFunction(Name = "CInt", Arguments = 1, FuncType = FunctionType.Scalar)]
    class CInt : SqliteFunction
    {
        public override object Invoke(object[] args) { return Convert.ToInt32(args[0]); }
    }
}
