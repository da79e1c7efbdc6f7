/*
 * Brings the monitor database to its latest migration at startup, then seeds default rows.
 * Initialize registers the migrations initializer, opens a context from the factory, creates and
 * initializes the database, and passes that same context to InsertDefaultData. Each seeding step
 * checks for existing rows first, so repeated startups add nothing once the data is there.
 */
using System.Linq;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.DB.Migrations;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Database = System.Data.Entity.Database;

namespace Starfish.Monitor.Service.DB
{
    public class DatabaseInitializer
    {
        private readonly IContextFactory _cf;
        private readonly MonitorConfiguration _config;
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(DatabaseInitializer));

        public DatabaseInitializer(IContextFactory cf, MonitorConfiguration config)
        {
            _cf = cf;
            _config = config;
        }

        public void Initialize()
        {
            _log.Info("Initialize database...");

            _config.Folders.MakeSureAppDataExists();

            // The initializer is registered for StarfishDbContext before the first context is
            // initialized. useSuppliedContext: true makes migrations run on the connection of the
            // context being initialized rather than on a default one.
            Database.SetInitializer(new System.Data.Entity.MigrateDatabaseToLatestVersion<StarfishDbContext, StarfishMigrationsConfiguration>(useSuppliedContext: true));

            using (var context = _cf.GetContext())
            {
                _log.Info("Create if not exists...");
                context.Database.CreateIfNotExists();

                _log.Info("Initialize...");
                // With force: false the registered initializer runs only if it has not already run
                // for this context type in the process, and that run applies any pending
                // migrations.
                context.Database.Initialize(force: false);

                context.SaveChanges();

                _log.Info("Database initialized.");

                InsertDefaultData(context);
            }
        }

        private static void InsertDefaultData(StarfishDbContext context)
        {
            _log.Info("Inserting default data.");

            // InsertDefaultLabel must come before InsertDefaultAlarmConfigurations, which looks up
            // the default label and passes it to the factory.
            InsertLicenseConfiguration(context);
            InsertServerConfiguration(context);
            InsertDefaultLabel(context);
            InsertDefaultAlarmConfigurations(context);

            context.SaveChanges();

            _log.Info("Default data inserted.");
        }

        /// <summary>
        /// Adds the LicenseConfiguration only if none exists, so repeated startups add nothing.
        /// </summary>
        private static void InsertLicenseConfiguration(StarfishDbContext context)
        {
            if (!context.Configurations.OfType<LicenseConfiguration>().Any())
            {
                context.Configurations.Add(new LicenseConfiguration());
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Adds the ServerConfiguration only if none exists.
        /// </summary>
        private static void InsertServerConfiguration(StarfishDbContext context)
        {
            if (!context.Configurations.OfType<ServerConfiguration>().Any())
            {
                context.Configurations.Add(new ServerConfiguration());
                context.SaveChanges();
            }
        }

        private static void InsertDefaultLabel(StarfishDbContext context)
        {
            if (context.LabelRepository.FindDefault() == null)
            {
                context.Labels.Add(Label.CreateDefault());
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Adds a configuration for each AlarmConfiguration type that has none carrying the default
        /// label yet. The factory builds a full default pack, but only missing types are taken from
        /// it. For example, if Drive and Memory already exist, only the others are added. Single
        /// throws if the pack has zero or several entries of a type.
        /// </summary>
        private static void InsertDefaultAlarmConfigurations(StarfishDbContext context)
        {
            var defaultLabel = context.LabelRepository.FindDefault();

            var acFactory = new AlarmConfigurationFactory();
            var defaultConfigurationACs = acFactory.CreateDefault(defaultLabel);

            var existingDefaultAc = context.AlarmConfigurations.Where(x => x.Labels.Any(l => l.IsDefault)).ToList();

            foreach (var configurationType in typeof(AlarmConfiguration).FindSubclasses())
            {
                if (!existingDefaultAc.Any(x => x.GetType() == configurationType))
                {

                    var ac = defaultConfigurationACs.List.Single(x => x.GetType() == configurationType);

                    context.AlarmConfigurations.Add(ac);
                    context.SaveChanges();
                }
            }
        }
    }
}
