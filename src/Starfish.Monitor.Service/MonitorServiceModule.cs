/*
 * Registers the monitor service's components in Autofac. API controllers get one instance per
 * request, and the other types in the assembly are registered by their interfaces. The startup,
 * server, licensing, bus, OAuth and configuration classes are registered explicitly.
 */
using Autofac;
using Microsoft.Owin;
using Starfish.Common.CommandLine;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Services.Alarms;
using Starfish.Monitor.Service.Services.Arms;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Licensing;
using Starfish.Monitor.Service.Services.Messages;
using Starfish.Monitor.Service.Services.Messages.Handlers.Probes;
using Starfish.Monitor.Service.Services.Notifications;
using Starfish.Monitor.Service.Web.Authentication;
using System.Reflection;
using Autofac.Integration.WebApi;
using Module = Autofac.Module;

namespace Starfish.Monitor.Service
{
    public class MonitorServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            Assembly thisAssembly = this.GetType().Assembly;
            //Server configuration
            builder.RegisterApiControllers(thisAssembly).InstancePerRequest();
            // Scanned types resolve only through their interfaces. InfoBus and AlarmServer are
            // left out so that only their explicit registrations below apply.
            builder.RegisterAssemblyTypes(thisAssembly).Except<InfoBus>().Except<AlarmServer>().AsImplementedInterfaces();
            builder.RegisterType<RunServiceCommand>().AsSelf();
            builder.RegisterType<BeforeServiceStartup>().AsSelf();

            //Services.Messages
            builder.RegisterType<MessageServer>().AsSelf();
            builder.RegisterType<PerArmProbeMessageHandler>().AsSelf();

            //new services
            builder.RegisterType<LicenseService>().AsImplementedInterfaces().SingleInstance();
            // Every component that depends on the bus, including BeforeServiceStartup, gets this
            // one shared instance.
            builder.RegisterType<InfoBus>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ArmStatusServer>().AsSelf();
            builder.RegisterType<NotificationServer>().AsSelf();
            builder.RegisterType<AlarmServer>().AsSelf();

            //Services.OAuth
            builder.RegisterType<MyOAuthAuthorizationServerProvider>().AsSelf();

            // A single instance, so the certificate loaded during startup is visible to every
            // component that uses the configuration.
            builder.RegisterType<MonitorConfiguration>().AsSelf().SingleInstance();
        }
    }
}
