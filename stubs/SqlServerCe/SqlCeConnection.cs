// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact): the database file is
// a SQLite database, opened through System.Data.SQLite; foreign keys are enforced as SQL CE does.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        internal SQLiteConnection Inner { get; } = new SQLiteConnection();

        public SqlCeConnection()
        {
            Inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public SqlCeConnection(string connectionString) : this()
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = string.IsNullOrEmpty(value) ? value
                : new SQLiteConnectionStringBuilder(value) { ForeignKeys = true }.ConnectionString;
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Open() => Inner.Open();

        public override void Close() => Inner.Close();

        protected override DbProviderFactory DbProviderFactory => SqlCeProviderFactory.Instance;

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
