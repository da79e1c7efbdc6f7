// Stands in for System.Data.SqlServerCe.SqlCeProviderFactory (SQL Server Compact): makes the
// SQLite-backed connections, commands and parameters.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() => new SqlCeConnection();

        public override DbCommand CreateCommand() => new SqlCeCommand();

        public override DbParameter CreateParameter() => new SQLiteParameter();

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new SQLiteConnectionStringBuilder();
    }
}
