/*
 * Entry point of the monitor service. It sets up process-wide TLS, the working directory and
 * logging, and builds the dependency container. It then registers the command-line commands for
 * service, certificate, port and admin setup, and hands the arguments to the runner, whose result
 * becomes the exit code. Any exception along the way is logged and turned into exit code -1.
 */
using System;
using System.IO;
using System.Net;
using Autofac;
using log4net.Config;
using Starfish.Common;
using Starfish.Common.CommandLine;
using Starfish.Common.CommandLine.Certificates;
using Starfish.Common.CommandLine.WindowsService;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.CommandLine;

namespace Starfish.Monitor.Service
{
    public static class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                // Enables TLS 1.0, 1.1 and 1.2 for outgoing connections made through
                // ServicePointManager-based classes in this process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                                       | SecurityProtocolType.Tls11
                                                       | SecurityProtocolType.Tls12;

                // Must come before the lines below. The relative log4net.config path, and other
                // relative paths such as the static web folder, then resolve against the
                // executable's folder instead of the directory the process was started in.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                // ConfigureAndWatch also reloads the logging setup whenever the file changes.
                XmlConfigurator.ConfigureAndWatch(new FileInfo("log4net.config"));

                _log.InfoFormat("Starting {0}.", MachineInfo.GetDisplayVersion());
                var container = Bootstrapper.Initialize();
                var configuration = container.Resolve<MonitorConfiguration>();

                var runner = new CommandLineRunner();
                runner.Register(new PrintHelpCommand(runner));
                runner.Register(new ServiceInstallCommand(configuration.Description));
                runner.Register(new ServiceUninstallCommand(configuration.Description));
                runner.Register(new ServiceStartCommand(configuration.Description));
                runner.Register(new ServiceStopCommand(configuration.Description));
                // Only this command comes from the container. The others are built directly from
                // configuration values.
                runner.Register(container.Resolve<RunServiceCommand>());
                runner.Register(new CreateMonitorCertificateCommand(configuration));
                runner.Register(new ShowCertificateCommand(configuration.ServerCertificateFile));
                runner.Register(new InstallCertificateCommand(configuration.ServerCertificateFile));
                runner.Register(new DeleteSslCertificateCommand(KnownPorts.StarfishMonitorUIOverSSL));
                runner.Register(new UseSslCertificateCommand(configuration.ServerCertificateFile, KnownPorts.StarfishMonitorUIOverSSL, typeof(Program).Assembly.GetAppId()));
                runner.Register(new OpenPortsCommand(configuration.Description));
                runner.Register(new CreateAdminCommand(configuration));
                runner.Register(new RemoveAppDataFolderCommand(configuration.Description));
                return runner.Process(args);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return -1;
            }
        }

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(Program));
    }
}
