// Stand-in for the SQL Server and Oracle servers that QuavoTra's SQL was written for, which can't be
// had here: an ADO.NET provider, registered under the invariant name "Npgsql", whose connection,
// command and data adapter hand every command to PostgreSQL through Npgsql. It rewrites only the
// forms that the product's files send and PostgreSQL lacks; nothing else:
//   @@IDENTITY                                        -> lastval()
//   getdate()                                         -> localtimestamp
//   update T t set t.c = ...                          -> update T t set c = ...
//   select ... from T t start with X connect by prior t.a = t.b
//                                                     -> with recursive ... (the same rows)
using Npgsql;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new NpgsqlConnectionStringBuilder(); }

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex UpdateWithAlias = new Regex(@"^(\s*update\s+\w+\s+(?!set\b)(\w+)\s+set\s+)(.*?)(\s+where\s.*)?$", Options);
        private static readonly Regex ConnectBy = new Regex(@"^\s*select\s+(.+?)\s+from\s+(\w+)\s+(\w+)\s+start\s+with\s+(.+?)\s+connect\s+by\s+prior\s+\w+\.(\w+)\s*=\s*\w+\.(\w+)\s*$", Options);

        public static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            sql = Regex.Replace(sql, @"@@IDENTITY\b", "lastval()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bgetdate\(\s*\)", "localtimestamp", RegexOptions.IgnoreCase);
            sql = UpdateWithAlias.Replace(sql, m => m.Groups[1].Value
                + Regex.Replace(m.Groups[3].Value, @"\b" + m.Groups[2].Value + @"\.(\w+)(\s*=)", "$1$2", RegexOptions.IgnoreCase)
                + m.Groups[4].Value);
            sql = ConnectBy.Replace(sql, m => string.Format(
                "with recursive connect_by as (select {2}.* from {1} {2} where {3} union all select {2}.* from {1} {2} join connect_by on connect_by.{4} = {2}.{5}) select {0} from connect_by {2}",
                m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[5].Value, m.Groups[6].Value));
            return sql;
        }
    }

    /// <summary>
    /// The adapter adds nothing to DbDataAdapter, whereas SqlDataAdapter adds its own typed
    /// commands and the RowUpdating and RowUpdated events.
    /// </summary>
    public sealed class StandInDataAdapter : DbDataAdapter { }

    public sealed class StandInConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        protected override DbProviderFactory DbProviderFactory { get { return SqlServerStandInFactory.Instance; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new StandInTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection _connection;
        internal readonly NpgsqlTransaction Inner;

        internal StandInTransaction(StandInConnection connection, NpgsqlTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInCommand : DbCommand
    {
        private readonly NpgsqlCommand _inner = new NpgsqlCommand();
        private StandInConnection _connection;
        private StandInTransaction _transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (StandInConnection)value; _inner.Connection = _connection == null ? null : _connection.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (StandInTransaction)value; _inner.Transaction = _transaction == null ? null : _transaction.Inner; }
        }

        private NpgsqlCommand Ready()
        {
            _inner.CommandText = SqlServerStandInFactory.Rewrite(CommandText);
            return _inner;
        }

        public override void Cancel() { _inner.Cancel(); }
        /// <summary>
        /// Prepare does nothing here, while SqlCommand.Prepare creates a prepared version of the
        /// command on the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Ready().ExecuteReader(behavior); }
        public override int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Ready().ExecuteScalar(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
