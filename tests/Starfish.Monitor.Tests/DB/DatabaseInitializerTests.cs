/*
 * Checks that initializing a fresh test database twice leaves one copy of the seeded data. There
 * are no users, arms, alarms, notifications or errors. There is one server configuration, one
 * licence configuration and one label, the default. Each subclass of AlarmConfiguration gets one
 * default alarm configuration, loaded with its labels.
 */
using System.Data.Entity;
using System.Linq;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.WindowsService;
using Xunit;

namespace Starfish.Monitor.Tests.DB
{
    [Trait("Category", "Database")]
    public class DatabaseInitializerTests
    {
        [Fact]
        public void Initializing_twice_creates_the_schema_and_the_default_data_once()
        {
            // Initialize returns the database, so calls chain; the second call must not add rows
            // again.
            using (var db = new TestDatabase().Initialize().Initialize())
            using (var c = db.Open())
            {
                // Summing the counts asserts that all five tables are empty in one check.
                Assert.Equal(0, c.Users.Count() + c.Arms.Count() + c.Alarms.Count() + c.Notifications.Count() + c.Errors.Count());
                Assert.Single(c.Configurations.OfType<ServerConfiguration>());
                Assert.Single(c.Configurations.OfType<LicenseConfiguration>());
                Assert.Equal("Default", c.Labels.Single(x => x.IsDefault).Name);
                Assert.Single(c.Labels);

                var configurations = c.AlarmConfigurations.Include(x => x.Labels).ToList();
                // The loaded types, ordered by name, must equal FindSubclasses element by element,
                // so each subclass appears once.
                Assert.Equal(typeof(AlarmConfiguration).FindSubclasses(), configurations.Select(x => x.GetType()).OrderBy(x => x.Name));
                Assert.All(configurations, x => Assert.True(x.IsDefault));
                var services = configurations.OfType<WindowsServiceConfiguration>().Single();
                // The seeded ignore list has the same length as IgnoredByDefault.
                Assert.Equal(WindowsServiceConfiguration.IgnoredByDefault.Count, services.Ignored.Count);
                // A service name with a suffix must still count as ignored by the seeded list.
                Assert.True(services.IsIgnored("OneSyncSvc_4f2a"));
            }
        }
    }
}
