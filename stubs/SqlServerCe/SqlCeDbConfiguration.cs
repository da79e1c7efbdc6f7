// Stands in for the Entity Framework 6 registration of the SQL Server Compact provider: a code-based
// configuration that an exe names in its App.config (entityFramework codeConfigurationType).
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDbConfiguration : DbConfiguration
    {
        public const string ProviderInvariantName = "System.Data.SqlServerCe.4.0";
        private const string SQLiteInvariantName = "System.Data.SQLite";

        public SqlCeDbConfiguration()
        {
            SetProviderFactory(ProviderInvariantName, SqlCeProviderFactory.Instance);
            SetProviderServices(ProviderInvariantName, SqlCeProviderServices.Instance);
            SetMigrationSqlGenerator(ProviderInvariantName, () => new SqlCeMigrationSqlGenerator());
            SetProviderFactory(SQLiteInvariantName, SQLiteFactory.Instance);
            SetProviderServices(SQLiteInvariantName, SqlCeProviderServices.Instance);
            SetMigrationSqlGenerator(SQLiteInvariantName, () => new SqlCeMigrationSqlGenerator());
            // The netstandard System.Data.SQLite names no factory for its connection.
            SetProviderFactoryResolver(new FactoryResolver());
        }

        private sealed class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection) =>
                connection is SqlCeConnection ? SqlCeProviderFactory.Instance
                : connection is SQLiteConnection ? SQLiteFactory.Instance
                : DbProviderFactories.GetFactory(connection);
        }
    }
}
