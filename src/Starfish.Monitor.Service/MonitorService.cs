/*
 * Hosts the monitor either as a Windows service or in a console. Starting runs the startup tasks,
 * then the OWIN web host on an HTTP port and an HTTPS port, then the message, notification and arm
 * status servers. Stopping disposes the web host and then stops those servers in the same order.
 */
using Autofac;
using log4net;
using Microsoft.Owin.Hosting;
using Starfish.Common;
using Starfish.Common.CommandLine;
using Starfish.Monitor.Service.Services.Alarms;
using Starfish.Monitor.Service.Services.Arms;
using Starfish.Monitor.Service.Services.Messages;
using Starfish.Monitor.Service.Services.Notifications;
using Starfish.Monitor.Service.Web;
using System;
using System.ServiceProcess;

namespace Starfish.Monitor.Service
{
    public class MonitorService : ServiceBase, IWindowsService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MonitorService));

        private readonly BeforeServiceStartup _beforeStartup;
        private readonly MessageServer _messageServer;
        private readonly ArmStatusServer _armStatusServer;
        private readonly NotificationServer _notificationServer;
        private readonly AlarmServer _alarmServer;
        private readonly ILifetimeScope _container;
        /// <summary>
        /// Set only when WebApp.Start succeeds, and null until then.
        /// </summary>
        private IDisposable _webApp;

        public MonitorService(
            MonitorConfiguration config,
            ILifetimeScope container,
            BeforeServiceStartup beforeStartup,
            MessageServer messageServer,
            ArmStatusServer armStatusServer,
            NotificationServer notificationServer,
            AlarmServer alarmServer)
        {
            this.ServiceName = config.Description.Name;
            _container = container;
            _beforeStartup = beforeStartup;
            _messageServer = messageServer;
            _armStatusServer = armStatusServer;
            _notificationServer = notificationServer;
            _alarmServer = alarmServer;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _beforeStartup.Perform();

                _log.Info("Service is starting ...");

                var options = new StartOptions();
                // The "*" host binds the port on every host name.
                options.Urls.Add($"http://*:{KnownPorts.StarfishMonitorUI}");
                options.Urls.Add($"https://*:{KnownPorts.StarfishMonitorUIOverSSL}");

                _webApp = WebApp.Start(options, app =>
                {
                    // The web app gets the same container, so it resolves its components from the
                    // service's registrations.
                    new WebAppStartup(_container).Configure(app);
                });
        
                _messageServer.Start();
                _notificationServer.Start();
                _armStatusServer.Start();

                _log.Info("Service started.");
            }
            catch(Exception ex)
            {
                _log.Fatal(ex);
                // The null check covers a failure that happens before the web host started.
                // Rethrowing reports the failure to whoever called OnStart.
                _webApp?.Dispose();
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _log.Info("Stopping...");
                // Any exception is logged and not rethrown, and the stop steps after a failing one
                // do not run.
                _webApp.Dispose();
                _messageServer.Stop();
                _notificationServer.Stop();
                _armStatusServer.Stop();

                _log.Info("Stopped.");
            }
            catch(Exception ex)
            {
                _log.Fatal(ex);
            }
        }

        public void AsConsole(string[] args)
        {
            // Runs the same start and stop cycle in the foreground, blocking until Enter is
            // pressed.
            OnStart(args);
            Console.WriteLine();
            Console.WriteLine("Press [Enter] to exit ...");
            Console.ReadLine();
            OnStop();
        }
    }
}
