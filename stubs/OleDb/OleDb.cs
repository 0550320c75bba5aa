// Stand-in for the Jet OLE DB provider, which does not exist here: the System.Data.OleDb members
// that Template.SalvarDados calls, handing the work on to SQLite (Debian's Mono.Data.Sqlite).
// The connection string's "Data Source" is the database file; a missing file fails at Open, as
// Jet does. SQLite has no database password, so "Jet OLEDB:Database Password" is not checked.
// The SQL is taken as Access writes it: "DELETE * FROM" and "?" placeholders bound by position.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private readonly string arquivo;
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString)
        {
            Match m = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            arquivo = m.Groups[1].Value.Trim();
        }

        public void Open()
        {
            if (!File.Exists(arquivo))
                throw new InvalidOperationException("Could not find file '" + arquivo + "'.");
            Sqlite = new SqliteConnection("Data Source=" + arquivo);
            Sqlite.Open();
        }

        public void Close()
        {
            if (Sqlite != null)
                Sqlite.Close();
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly Collections.Generic.List<object> Valores = new Collections.Generic.List<object>();

        // Jet binds "?" by position: the name is not used.
        public void AddWithValue(string parameterName, object value) { Valores.Add(value); }

        public void Clear() { Valores.Clear(); }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        private SqliteCommand Criar()
        {
            SqliteCommand cmd = Connection.Sqlite.CreateCommand();
            cmd.CommandText = Regex.Replace(CommandText, @"^\s*DELETE\s+\*\s+FROM", "DELETE FROM", RegexOptions.IgnoreCase);
            foreach (object valor in Parameters.Valores)
                cmd.Parameters.Add(new SqliteParameter { Value = valor });
            return cmd;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Criar())
                return cmd.ExecuteNonQuery();
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Criar());
        }
    }

    public class OleDbDataReader
    {
        private readonly SqliteCommand comando;
        private readonly SqliteDataReader leitor;

        internal OleDbDataReader(SqliteCommand comando)
        {
            this.comando = comando;
            leitor = comando.ExecuteReader();
        }

        public bool Read() { return leitor.Read(); }

        public int GetInt32(int i) { return Convert.ToInt32(leitor.GetValue(i)); }

        // The command goes with the reader, so that closing the connection finds no statement open.
        public void Close()
        {
            leitor.Close();
            comando.Dispose();
        }
    }
}
