// Stand-in for SQL Server Compact 3.5's ADO.NET provider, which LINQ to SQL uses for .sdf
// databases: each class wraps its SQLite counterpart from Mono.Data.Sqlite. The only SQL changed is
// what SQLite lacks: an IDENTITY key column becomes INTEGER (a rowid key), and @@IDENTITY becomes
// last_insert_rowid().
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();
        /// <summary>
        /// Only connections come from this factory: DbProviderFactory's other Create methods, which
        /// SQL Server Compact's factory overrides, throw NotSupportedException here.
        /// </summary>
        public override DbConnection CreateConnection() => new SqlCeConnection();
    }

    /// <summary>Creates the database file named by the connection string's Data Source.</summary>
    public sealed class SqlCeEngine : IDisposable
    {
        readonly string file;
        public SqlCeEngine(string connectionString) { file = SqlCeConnection.DataSourceOf(connectionString); }

        public void CreateDatabase()
        {
            // An existing file gives an IOException here, where SQL Server Compact's engine raises
            // a SqlCeException.
            if (File.Exists(file)) throw new IOException("The database file already exists: " + file);
            var folder = Path.GetDirectoryName(file);
            if (folder != "") Directory.CreateDirectory(folder);
            SqliteConnection.CreateFile(file);
        }

        /// <summary>
        /// Releases nothing in this stub, unlike SQL Server Compact's engine, which frees the
        /// resources it holds.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class SqlCeConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        string connectionString;

        internal static string DataSourceOf(string connectionString)
            => (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];

        public override string ConnectionString
        {
            get { return connectionString; }
            // Only Data Source reaches SQLite, so other keywords that SQL Server Compact applies,
            // such as Password or Max Database Size, are dropped here; the getter still returns
            // the string as it was set.
            set { connectionString = value; Inner.ConnectionString = "Data Source=" + DataSourceOf(value); }
        }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel));
        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        readonly SqlCeConnection connection;
        internal readonly SqliteTransaction Inner;
        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner) { this.connection = connection; Inner = inner; }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
    }

    public sealed class SqlCeCommand : DbCommand
    {
        static readonly Regex Identity = new Regex(@"\bINT NOT NULL IDENTITY\b", RegexOptions.IgnoreCase);
        readonly SqliteCommand inner = new SqliteCommand();
        SqlCeConnection connection;
        SqlCeTransaction transaction;

        public override string CommandText
        {
            // Returns the rewritten text rather than the text as it was set, unlike SqlCeCommand.
            get { return inner.CommandText; }
            set { inner.CommandText = Identity.Replace(value, "INTEGER NOT NULL").Replace("CONVERT(Int,@@IDENTITY)", "last_insert_rowid()"); }
        }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; inner.Connection = connection?.Inner; }
        }
        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; inner.Transaction = transaction?.Inner; }
        }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();
        public override int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public override object ExecuteScalar() => inner.ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new SqlCeDataReader(inner.ExecuteReader(behavior));
    }

    /// <summary>LINQ to SQL compiles its row readers against this type, found beside the connection.</summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        readonly SqliteDataReader inner;
        internal SqlCeDataReader(SqliteDataReader inner) { this.inner = inner; }

        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override object this[int ordinal] => inner[ordinal];
        public override object this[string name] => inner[name];
        public override void Close() => inner.Close();
        public override bool Read() => inner.Read();
        public override bool NextResult() => inner.NextResult();
        public override Collections.IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override object GetValue(int ordinal) => inner.GetValue(ordinal);
        public override int GetValues(object[] values) => inner.GetValues(values);
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
    }
}
