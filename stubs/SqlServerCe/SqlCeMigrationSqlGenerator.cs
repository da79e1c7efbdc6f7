// Stands in for the SQL Server Compact migration SQL generator of Entity Framework 6: writes SQLite
// SQL for the operations a code-first model produces (tables with keys and foreign keys, indexes,
// migration history rows).
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace System.Data.SqlServerCe
{
    public class SqlCeMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            ProviderManifest = SqlCeProviderServices.Instance.GetProviderManifest(providerManifestToken);
            var operations = migrationOperations.ToList();
            var created = new HashSet<string>(operations.OfType<CreateTableOperation>().Select(x => Table(x.Name)));
            // SQLite adds no foreign key to an existing table: those of new tables go into their CREATE TABLE.
            var foreignKeys = operations.OfType<AddForeignKeyOperation>().ToLookup(x => Table(x.DependentTable));

            return operations
                .Where(x => !(x is AddForeignKeyOperation fk && created.Contains(Table(fk.DependentTable))))
                .SelectMany(x => x is HistoryOperation history
                    ? history.CommandTrees.Select(Insert)
                    : new[] { Sql(x, foreignKeys) })
                .Select(sql => new MigrationStatement { Sql = sql })
                .ToList();
        }

        private string Sql(MigrationOperation operation, ILookup<string, AddForeignKeyOperation> foreignKeys)
        {
            switch (operation)
            {
                case CreateTableOperation table:
                    return CreateTable(table, foreignKeys[Table(table.Name)]);
                case CreateIndexOperation index:
                    // Index names are per database in SQLite: qualified by their table.
                    return $"CREATE {(index.IsUnique ? "UNIQUE " : "")}INDEX {Quote(Table(index.Table) + "_" + index.Name)} " +
                           $"ON {Quote(Table(index.Table))} ({Columns(index.Columns)})";
                case SqlOperation sql:
                    return sql.Sql;
                default:
                    throw new NotSupportedException($"{operation.GetType().Name} is not supported by this provider.");
            }
        }

        // SQLite numbers rows only for a lone INTEGER PRIMARY KEY: an identity key column becomes
        // that, and a composite key then is a UNIQUE constraint.
        private string CreateTable(CreateTableOperation table, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var key = table.PrimaryKey?.Columns ?? new List<string>();
            var rowId = table.Columns.FirstOrDefault(x => x.IsIdentity && key.Contains(x.Name));
            var parts = table.Columns
                .Select(x => x == rowId
                    ? $"{Quote(x.Name)} INTEGER PRIMARY KEY AUTOINCREMENT"
                    : $"{Quote(x.Name)} {x.StoreType ?? ProviderManifest.GetStoreType(x.TypeUsage).EdmType.Name}{(x.IsNullable == false ? " NOT NULL" : "")}")
                .ToList();
            if (key.Count > (rowId == null ? 0 : 1))
                parts.Add($"{(rowId == null ? "PRIMARY KEY" : "UNIQUE")} ({Columns(key)})");
            parts.AddRange(foreignKeys.Select(x =>
                $"FOREIGN KEY ({Columns(x.DependentColumns)}) REFERENCES {Quote(Table(x.PrincipalTable))} ({Columns(x.PrincipalColumns)})" +
                (x.CascadeDelete ? " ON DELETE CASCADE" : "")));
            return $"CREATE TABLE {Quote(Table(table.Name))} ({string.Join(", ", parts)})";
        }

        // A migration statement carries no parameters: the history row's values are written as literals.
        private static string Insert(DbModificationCommandTree tree)
        {
            var insert = (DbInsertCommandTree)tree;
            var set = ((DbScanExpression)insert.Target.Expression).Target;
            var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
            return $"INSERT INTO {Quote(set.Table ?? set.Name)} " +
                   $"({Columns(clauses.Select(x => ((DbPropertyExpression)x.Property).Property.Name))}) " +
                   $"VALUES ({string.Join(", ", clauses.Select(x => Literal((x.Value as DbConstantExpression)?.Value)))})";
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "NULL";
                case byte[] bytes:
                    return "X'" + BitConverter.ToString(bytes).Replace("-", "") + "'";
                default:
                    return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
            }
        }

        // SQLite has no schemas: "dbo.Users" is the table Users.
        private static string Table(string name) => name.Substring(name.LastIndexOf('.') + 1);

        private static string Columns(IEnumerable<string> columns) => string.Join(", ", columns.Select(Quote));

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    }
}
