using System.Runtime.CompilerServices;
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
            // Compiler-made types are left out first: on Mono, EventLogProbe's iterator cannot even
            // be loaded, as it holds a Windows event log reader.
            builder.RegisterAssemblyTypes(thisAssembly).Where(t => !t.IsDefined(typeof(CompilerGeneratedAttribute), false)).Except<InfoBus>().AsImplementedInterfaces();
            builder.RegisterType<RunServiceCommand>().AsSelf();
            builder.RegisterType<MessageClient>().AsSelf();

            // One bus, so the configuration published by a handler reaches the message client.
            builder.RegisterType<InfoBus>().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ArmConfiguration>().AsSelf().SingleInstance();
        }
    }
}
