// Stands in for the SQL Server Compact provider of Entity Framework 6 (SqlCeProviderServices and
// its provider manifest): hands queries and updates to SQLite's EF6 provider services and adds
// what they lack: the database file's exists / create / delete, and SQL CE's ntext store type.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        private static readonly DbProviderServices _sqlite =
            (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

        protected override string GetDbProviderManifestToken(DbConnection connection) =>
            _sqlite.GetProviderManifestToken(connection);

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) =>
            new SqlCeProviderManifest(_sqlite.GetProviderManifest(manifestToken));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            // Query and update SQL is written by SQLite's own EF6 services, not as SQL CE SQL, and
            // they get back their own manifest unwrapped, so the ntext type added here never
            // reaches them.
            return new CommandDefinition(_sqlite.CreateCommandDefinition(
                (providerManifest as SqlCeProviderManifest)?.Inner ?? providerManifest, commandTree));
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            File.Exists(FileOf(connection));

        // The tables come from the migration SQL generator: the database is the empty file.
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) =>
            SQLiteConnection.CreateFile(FileOf(connection));

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            connection.Close();
            File.Delete(FileOf(connection));
        }

        private static string FileOf(DbConnection connection) =>
            new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;

        private sealed class CommandDefinition : DbCommandDefinition
        {
            private readonly DbCommandDefinition _sqlite;

            public CommandDefinition(DbCommandDefinition sqlite)
            {
                _sqlite = sqlite;
            }

            public override DbCommand CreateCommand() => new SqlCeCommand((SQLiteCommand)_sqlite.CreateCommand());
        }
    }

    /// <summary>
    /// SQLite's provider manifest with SQL CE's ntext added; its store types are used by name.
    /// </summary>
    internal sealed class SqlCeProviderManifest : DbXmlEnabledProviderManifest
    {
        private const string NText = "ntext";

        public SqlCeProviderManifest(DbProviderManifest inner) : base(ManifestXml())
        {
            Inner = inner;
        }

        public DbProviderManifest Inner { get; }

        public override TypeUsage GetEdmType(TypeUsage storeType) => storeType.EdmType.Name == NText
            ? TypeUsage.CreateStringTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.String), true, false)
            : Inner.GetEdmType(storeType);

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var storeType = Inner.GetStoreType(edmType);
            return TypeUsage.Create(GetStoreTypes().Single(x => x.Name == storeType.EdmType.Name), storeType.Facets);
        }

        protected override XmlReader GetDbInformation(string informationType) => Inner.GetInformation(informationType);

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter) =>
            Inner.SupportsEscapingLikeArgument(out escapeCharacter);

        public override string EscapeLikeArgument(string argument) => Inner.EscapeLikeArgument(argument);

        private static XmlReader ManifestXml()
        {
            using (var stream = typeof(SQLiteProviderFactory).Assembly
                       .GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
            {
                var manifest = XDocument.Load(stream);
                var ns = manifest.Root.Name.Namespace;
                manifest.Root.Element(ns + "Types").Add(new XElement(ns + "Type",
                    new XAttribute("Name", NText), new XAttribute("PrimitiveTypeKind", "String"),
                    new XElement(ns + "FacetDescriptions",
                        new XElement(ns + "MaxLength", new XAttribute("DefaultValue", int.MaxValue), new XAttribute("Constant", true)),
                        new XElement(ns + "Unicode", new XAttribute("DefaultValue", true), new XAttribute("Constant", true)),
                        new XElement(ns + "FixedLength", new XAttribute("DefaultValue", false), new XAttribute("Constant", true)))));
                return manifest.CreateReader();
            }
        }
    }
}
