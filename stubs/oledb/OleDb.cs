// Stand-in for System.Data.OleDb on Jet, which Mono does not have: only the members the program
// calls, handing the work to SQLite through Mono.Data.Sqlite. Compiled into the program off Windows.
// As OLE DB on Jet: Data Source names the file (a missing one is made from schema.sql), parameters
// bind by position, "delete * from" and "SELECT @@IDENTITY" are Jet's.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { VarChar = 200 }

    public class OleDbParameter
    {
        public OleDbParameter() { }
        /// <summary>
        /// The name is dropped here, unlike System.Data.OleDb, which keeps it as ParameterName;
        /// binding goes by position either way.
        /// </summary>
        public OleDbParameter(string name, object value) { Value = value; }
        /// <summary>
        /// Type and size are dropped here, whereas the System.Data.OleDb parameter keeps them as
        /// its OleDbType and Size.
        /// </summary>
        public OleDbParameter(string name, OleDbType type, int size) { }
        public object Value { get; set; }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public new OleDbParameter Add(OleDbParameter par) { base.Add(par); return par; }
        public OleDbParameter AddWithValue(string name, object value) { return Add(new OleDbParameter(name, value)); }
    }

    public class OleDbConnection : IDisposable
    {
        internal SqliteConnection Inner;
        internal List<IDisposable> Readers = new List<IDisposable>();
        string file;

        public OleDbConnection(string connectionString)
        {
            file = connectionString.Split(';').Select(s => s.Split(new[] { '=' }, 2))
                .First(kv => kv[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))[1].Trim().Replace('\\', '/');
        }

        public ConnectionState State { get { return Inner == null ? ConnectionState.Closed : ConnectionState.Open; } }

        public void Open()
        {
            // A missing file is created from schema.sql here, whereas the Jet provider fails to
            // open a file that does not exist.
            bool created = !File.Exists(file);
            if (created && Path.GetDirectoryName(file) != "")
                Directory.CreateDirectory(Path.GetDirectoryName(file));
            Inner = new SqliteConnection("Data Source=" + file + ";Version=3");
            Inner.Open();
            if (created)
                using (var cmd = new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")), Inner))
                    cmd.ExecuteNonQuery();
        }

        public void Close()
        {
            Readers.ForEach(r => r.Dispose());
            Readers.Clear();
            if (Inner != null)
                Inner.Dispose();
            Inner = null;
        }

        public void Dispose() { Close(); }
    }

    public class OleDbCommand
    {
        internal OleDbConnection Connection;
        string sql;

        public OleDbCommand(string sql, OleDbConnection connection)
        {
            this.sql = sql;
            Connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public OleDbParameterCollection Parameters { get; private set; }

        internal SqliteCommand Build()
        {
            string text = Regex.Replace(sql, @"delete\s+\*\s+from", "delete from", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            var markers = Regex.Matches(text, @"@\w+").Count;
            var cmd = new SqliteCommand(Regex.Replace(text, @"@\w+", "?"), Connection.Inner);
            foreach (var par in Parameters.Take(markers))
                cmd.Parameters.Add(new SqliteParameter { Value = par.Value ?? DBNull.Value });
            return cmd;
        }

        public int ExecuteNonQuery() { using (var cmd = Build()) return cmd.ExecuteNonQuery(); }

        public object ExecuteScalar() { using (var cmd = Build()) return cmd.ExecuteScalar(); }

        public OleDbDataReader ExecuteReader()
        {
            var rd = new OleDbDataReader(Build().ExecuteReader());
            Connection.Readers.Add(rd);
            return rd;
        }
    }

    public class OleDbDataReader : IDisposable
    {
        SqliteDataReader inner;
        internal OleDbDataReader(SqliteDataReader inner) { this.inner = inner; }
        public bool HasRows { get { return inner.HasRows; } }
        public bool Read() { return inner.Read(); }
        public object this[string name] { get { return inner[name]; } }
        public void Close() { inner.Dispose(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class OleDbDataAdapter
    {
        OleDbCommand cmd;
        public OleDbDataAdapter(OleDbCommand cmd) { this.cmd = cmd; }

        /// <summary>Appends the rows, as Fill does on a table without a key: nothing is merged.</summary>
        public int Fill(DataTable dt)
        {
            bool closed = cmd.Connection.State == ConnectionState.Closed;
            if (closed)
                cmd.Connection.Open();
            int n = 0;
            try
            {
                using (var sqlite = cmd.Build())
                using (var rd = sqlite.ExecuteReader())
                {
                    for (int i = 0; i < rd.FieldCount; i++)
                        if (!dt.Columns.Contains(rd.GetName(i)))
                            dt.Columns.Add(rd.GetName(i), rd.GetFieldType(i));
                    for (; rd.Read(); n++)
                    {
                        DataRow row = dt.NewRow();
                        for (int i = 0; i < rd.FieldCount; i++)
                            row[rd.GetName(i)] = rd.GetValue(i);
                        dt.Rows.Add(row);
                    }
                }
            }
            finally
            {
                if (closed)
                    cmd.Connection.Close();
            }
            return n;
        }
    }
}
