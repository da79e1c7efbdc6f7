using Autofac;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Arm.Service.Services.Messages;
using Starfish.Common.CommandLine;

namespace Starfish.Arm.Service
{
    /// <summary>
    /// Registers the service's types with Autofac: probes, message handlers and services by their
    /// interfaces, the rest as themselves.
    /// </summary>
    public class ArmServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var thisAssembly = GetType().Assembly;
            builder.RegisterAssemblyTypes(thisAssembly).Except<InfoBus>().AsImplementedInterfaces();
            builder.RegisterType<RunServiceCommand>().AsSelf();
            builder.RegisterType<MessageClient>().AsSelf();

            // One bus, so the configuration published by a handler reaches the message client.
            builder.RegisterType<InfoBus>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ArmConfiguration>().AsSelf().SingleInstance();
        }
    }
}
