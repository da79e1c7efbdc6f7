// Stands in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact): the database file is
// a SQLite database, opened through System.Data.SQLite; foreign keys are enforced as SQL CE does.
// As in SQL CE, a connection can write while it has a query open, and others write meanwhile: the
// connections of the process share one cache of the file and read rows not yet committed.
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        private string _connectionString;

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
            get => _connectionString;
            set
            {
                _connectionString = value;
                Inner.ConnectionString = string.IsNullOrEmpty(value) ? value : SharedCache(value);
            }
        }

        private static string SharedCache(string connectionString)
        {
            var builder = new SQLiteConnectionStringBuilder(connectionString) { ForeignKeys = true };
            builder.FullUri = new Uri(Path.GetFullPath(builder.DataSource)).AbsoluteUri + "?cache=shared";
            builder.Remove("Data Source");
            return builder.ConnectionString;
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Open()
        {
            Inner.Open();
            using (var command = new SQLiteCommand("PRAGMA read_uncommitted = 1", Inner))
                command.ExecuteNonQuery();
        }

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
