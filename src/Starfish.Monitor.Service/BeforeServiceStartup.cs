/*
 * Runs the monitor service's one-time startup tasks in a fixed order: it checks the app data
 * folder, loads the server certificate, verifies the Mail.dll license, sets the JSON settings for
 * Teltario messages, initializes the database, and then reads the database state. A failed check
 * throws out of Perform, so no later step runs. The database read uses one context for label
 * cleanup, resetting arm state, loading the license and loading alarm configurations. It ends by
 * broadcasting the alarm configuration pack on the info bus.
 */
using System;
using log4net;
using Limilabs.Mail.Licensing;
using Newtonsoft.Json;
using Starfish.Communication;
using Starfish.Common;
using Starfish.Common.Probes;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlServerCe;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Licensing;

namespace Starfish.Monitor.Service
{
    public class BeforeServiceStartup
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(BeforeServiceStartup));
        private readonly MonitorConfiguration _config;
        private readonly IContextFactory _cf;
        private readonly ILicenseService _licenseService;
        private readonly IInfoBus _bus;

        public BeforeServiceStartup(
            MonitorConfiguration config, 
            IContextFactory cf, 
            ILicenseService licenseService, 
            IInfoBus bus)
        {
            _config = config;
            _cf = cf;
            _licenseService = licenseService;
            _bus = bus;
        }

        /// <summary>
        /// Called first in MonitorService.OnStart, before the web host and the servers start, so
        /// any exception here aborts the service start.
        /// </summary>
        public void Perform()
        {
            _log.Info("Performing startup tasks...");

            _config.Folders.ThrowIfAppDataDoesntExists();

            // The certificate is stored on MonitorConfiguration, which the container registers as
            // a single instance, so every later user of the configuration sees it.
            _config.LoadServerCertificate();

            var mailLicense = LicenseHelper.GetLicenseStatus();
            // Any status other than ValidForAll aborts startup, even a partly valid one.
            if(mailLicense != LicenseStatus.ValidForAll)
            {
                throw new Exception("Mail.dll license loading failed.");
            }

            // Serializer settings are set before any message traffic starts, since
            // TeltarioContext.Settings is a static shared by later senders and receivers.
            ConfigureTeltarioProtocol();

            // The database must be initialized before FirstRead, because FirstRead queries it.
            new DatabaseInitializer(_cf, _config).Initialize();

            FirstRead();

            _log.Info("Startup tasks performed.");
        }

        private void FirstRead()
        {
            // All four steps share this one context, and it is disposed when the using block ends.
            using (StarfishDbContext context = _cf.GetContext())
            {
                DbMaintenance.RemoveUnusedLabels(context);

                DbMaintenance.SetAllArmsToDisconnected(context);

                ReadLicense(context);
                ReadAlarmConfigurations(context);
            }
        }

        private void ReadLicense(StarfishDbContext context)
        {
            _log.Info("Reading license...");

            // First() throws InvalidOperationException when there is no LicenseConfiguration row,
            // which aborts startup. A null or empty LicenseXml skips loading without any log
            // entry.
            LicenseConfiguration licenseConfiguration = context.Configurations.OfType<LicenseConfiguration>().First();
            if (!string.IsNullOrEmpty(licenseConfiguration.LicenseXml))
            {
                var license = _licenseService.Load(licenseConfiguration.LicenseXml);
                if (license.IsValid)
                {
                    _log.Info("License was loaded and is valid.");
                }
                else
                {
                    // An invalid license only logs a warning, and startup continues.
                    _log.Warn($"License wasn't loaded: {license.Message}.");
                }
            }
        }

        private void ReadAlarmConfigurations(StarfishDbContext context)
        {
            _log.Info("Reading alarm configurations...");

            // Include loads each configuration's Labels in the same query, so CreatePack gets them
            // already filled.
            var alarmConfigurations = context
                .AlarmConfigurations
                .Include(x => x.Labels)
                .ToList();
            
            var pack = new AlarmConfigurationFactory().CreatePack(alarmConfigurations);

            _bus.BroadcastAlarmConfigurationChanged(pack);
        }

        private void ConfigureTeltarioProtocol()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();

            // The binder is built from the assembly that contains ProbeMessage. With
            // TypeNameHandling.Objects, every serialized object carries its type name, so the
            // receiver can recreate the concrete class. Formatting.None keeps the JSON on one
            // line.
            settings.Binder = new TypeNameSerializationBinder(typeof(ProbeMessage).Assembly);
            settings.TypeNameHandling = TypeNameHandling.Objects;
            settings.Formatting = Formatting.None;
            TeltarioContext.Settings = settings;
        }
    }
}
