/*
 * Runs the arm as a Windows service or in a console window. Starting sets the shared JSON
 * serializer settings, then loads the settings file and the client certificate into the shared
 * ArmConfiguration, and only then starts the message client. Stopping stops that client. AsConsole
 * drives the same OnStart and OnStop pair, so both hosting modes share one start and stop path.
 */
using System;
using System.ServiceProcess;
using log4net;
using Newtonsoft.Json;
using Starfish.Arm.Service.Services.Messages;
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Communication;

namespace Starfish.Arm.Service
{
    public class ArmService : ServiceBase, IWindowsService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ArmService));

        private readonly ArmConfiguration _config;
        private readonly MessageClient _messageClient;

        public ArmService(ArmConfiguration config, MessageClient messageClient)
        {
            // The service name comes from the configuration's description, the same one the
            // install, start and stop commands are given in Program.
            ServiceName = config.Description.Name;
            _config = config;
            _messageClient = messageClient;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _log.Info("Service is starting ...");

                // The same JSON settings as the monitor's, so probe messages and configurations
                // carry their types both ways.
                TeltarioContext.Settings = new JsonSerializerSettings {
                    Binder = new TypeNameSerializationBinder(typeof(ProbeMessage).Assembly),
                    TypeNameHandling = TypeNameHandling.Objects,
                    Formatting = Formatting.None
                };

                // Settings come before the certificate and the client start, so a missing or
                // unreadable settings file fails the start before anything connects.
                _config.LoadSettings();
                _config.LoadClientCertificate();
                _messageClient.Start();

                _log.Info("Service started.");
            }
            catch (Exception ex)
            {
                _log.Fatal(ex);
                // Rethrowing after logging makes the service host treat the start as failed
                // instead of reporting a running service that does nothing.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                _log.Info("Stopping...");
                _messageClient.Stop();
                _log.Info("Stopped.");
            }
            catch (Exception ex)
            {
                // Errors while stopping are logged but not rethrown, so the stop still completes.
                _log.Fatal(ex);
            }
        }

        /// <summary>
        /// Runs the same start and stop path interactively, blocking until Enter is pressed.
        /// </summary>
        public void AsConsole(string[] args)
        {
            OnStart(args);
            Console.WriteLine();
            Console.WriteLine("Press [Enter] to exit ...");
            Console.ReadLine();
            OnStop();
        }
    }
}
