// Stand-in for SQL Server (no server here): an ADO.NET provider factory whose commands run on SQLite through
// Mono.Data.Sqlite. The connection string is SQLite's (e.g. "Data Source=|DataDirectory|Sample.db"); the only
// T-SQL it changes is the table hint WITH (NOLOCK), which SQLite lacks and which is dropped.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer.StandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        /// <summary>
        /// Only CreateConnection is overridden; CreateCommand, CreateParameter and the other
        /// factory methods keep DbProviderFactory's default of returning null, unlike
        /// SqlClientFactory.
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new SqlServerStandInConnection();
        }
    }

    public sealed class SqlServerStandInConnection : DbConnection
    {
        private readonly SqliteConnection _connection = new SqliteConnection();

        public override string ConnectionString
        {
            get { return _connection.ConnectionString; }
            set { _connection.ConnectionString = value; }
        }

        public override string Database { get { return _connection.Database; } }
        public override string DataSource { get { return _connection.DataSource; } }
        public override string ServerVersion { get { return _connection.ServerVersion; } }
        public override ConnectionState State { get { return _connection.State; } }

        public override void ChangeDatabase(string databaseName) { _connection.ChangeDatabase(databaseName); }
        public override void Open() { _connection.Open(); }
        public override void Close() { _connection.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return _connection.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerStandInCommand(_connection.CreateCommand(), this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _connection.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlServerStandInCommand : DbCommand
    {
        private static readonly Regex NoLockHint = new Regex(@"\s+WITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase);
        private readonly SqliteCommand _command;
        private DbConnection _connection;

        internal SqlServerStandInCommand(SqliteCommand command, DbConnection connection)
        {
            _command = command;
            _connection = connection;
        }

        public override string CommandText
        {
            get { return _command.CommandText; }
            // The getter returns the text with the NOLOCK hints already removed, not the text that
            // was set, unlike SqlCommand.
            set { _command.CommandText = value == null ? null : NoLockHint.Replace(value, ""); }
        }

        public override int CommandTimeout { get { return _command.CommandTimeout; } set { _command.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _command.CommandType; } set { _command.CommandType = value; } }
        public override bool DesignTimeVisible { get { return _command.DesignTimeVisible; } set { _command.DesignTimeVisible = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return _command.UpdatedRowSource; } set { _command.UpdatedRowSource = value; } }
        /// <summary>
        /// Setting Connection only changes what this property returns; the inner SQLite command
        /// keeps running on the connection that created it, unlike SqlCommand.
        /// </summary>
        protected override DbConnection DbConnection { get { return _connection; } set { _connection = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _command.Parameters; } }
        protected override DbTransaction DbTransaction { get { return _command.Transaction; } set { _command.Transaction = (SqliteTransaction)value; } }

        public override void Cancel() { _command.Cancel(); }
        public override int ExecuteNonQuery() { return _command.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return _command.ExecuteScalar(); }
        public override void Prepare() { _command.Prepare(); }
        protected override DbParameter CreateDbParameter() { return _command.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return _command.ExecuteReader(behavior); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _command.Dispose();
            base.Dispose(disposing);
        }
    }
}
