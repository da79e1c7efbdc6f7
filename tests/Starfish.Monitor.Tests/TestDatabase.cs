using System;
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Starfish.Monitor.Service;
using Starfish.Monitor.Service.DB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Starfish.Monitor.Tests
{
    /// <summary>
    /// A monitor configuration whose database is a fresh temporary file. The test runner reads no
    /// App.config of ours, so EF is given the SQL CE stand-in's DbConfiguration here, as the exe's
    /// App.config names it.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        static TestDatabase()
        {
            var type = typeof(SqlCeConnection).Assembly.GetTypes().Single(x => x.IsSubclassOf(typeof(DbConfiguration)));
            DbConfiguration.SetConfiguration((DbConfiguration)Activator.CreateInstance(type));
        }

        public MonitorConfiguration Configuration { get; } = new MonitorConfiguration
        {
            DataBaseFile = Path.Combine(Path.GetTempPath(), "starfish-" + Guid.NewGuid().ToString("N") + ".sdf")
        };

        public IContextFactory Factory => new ContextFactory(Configuration);

        public StarfishDbContext Open() => Factory.GetContext();

        public TestDatabase Initialize()
        {
            new DatabaseInitializer(Factory, Configuration).Initialize();
            return this;
        }

        public void Dispose() => File.Delete(Configuration.DataBaseFile);
    }
}
