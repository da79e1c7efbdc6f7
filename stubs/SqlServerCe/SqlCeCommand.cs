// Stands in for System.Data.SqlServerCe.SqlCeCommand and SqlCeTransaction (SQL Server Compact):
// they hand on to a SQLiteCommand / SQLite transaction on the SqlCeConnection's SQLite connection.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : DbCommand
    {
        private readonly SQLiteCommand _inner;
        private DbConnection _connection;
        private DbTransaction _transaction;

        public SqlCeCommand() : this(new SQLiteCommand())
        {
        }

        /// <summary>
        /// Wraps a SQLiteCommand made elsewhere, as the command definitions of
        /// SqlCeProviderServices do; the real SqlCeCommand has no constructor that takes a SQLite
        /// command.
        /// </summary>
        internal SqlCeCommand(SQLiteCommand inner)
        {
            _inner = inner;
        }

        public override string CommandText { get => _inner.CommandText; set => _inner.CommandText = value; }

        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }

        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }

        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }

        public override bool DesignTimeVisible { get => _inner.DesignTimeVisible; set => _inner.DesignTimeVisible = value; }

        // A plain SQLiteConnection / SQLite transaction is taken as it is.
        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = value;
                _inner.Connection = (value as SqlCeConnection)?.Inner ?? (SQLiteConnection)value;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set
            {
                _transaction = value;
                _inner.Transaction = (SQLiteTransaction)((value as SqlCeTransaction)?.Inner ?? value);
            }
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public override void Cancel() => _inner.Cancel();

        public override int ExecuteNonQuery() => _inner.ExecuteNonQuery();

        public override object ExecuteScalar() => _inner.ExecuteScalar();

        public override void Prepare() => _inner.Prepare();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => _inner.ExecuteReader(behavior);

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, DbTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal DbTransaction Inner { get; }

        protected override DbConnection DbConnection => _connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
