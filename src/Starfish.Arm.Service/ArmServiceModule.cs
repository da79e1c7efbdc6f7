using Autofac;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Arm.Service.Services.Messages;
using Starfish.Arm.Service.Services.Messages.Handlers;
using Starfish.Arm.Service.Services.Probes;
using Starfish.Arm.Service.Services.Probes.Drive;
using Starfish.Arm.Service.Services.Probes.FileIsModified;
using Starfish.Arm.Service.Services.Probes.ScheduledTask;
using Starfish.Arm.Service.Services.Probes.SystemEventLog;
using Starfish.Arm.Service.Services.Probes.Topic;
using Starfish.Common;
using Starfish.Common.CommandLine;

namespace Starfish.Arm.Service
{
    /// <summary>
    /// Registers the service's types with Autofac. Each is named: on Mono the assembly cannot be
    /// scanned, as EventLogProbe's iterator holds a Windows event log reader that cannot be loaded.
    /// </summary>
    public class ArmServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ArmService>().As<IWindowsService>();
            builder.RegisterType<RunServiceCommand>().AsSelf();
            builder.RegisterType<MessageClient>().AsSelf();

            builder.RegisterType<MonitorProbeConfigMessageHandler>().As<ITeltarioMessageHandler>();
            builder.RegisterType<MonitorUpdateArmMessageHandler>().As<ITeltarioMessageHandler>();

            builder.RegisterType<DriveProbe>().As<IProbe>();
            builder.RegisterType<FileIsModifiedProbe>().As<IProbe>();
            builder.RegisterType<ScheduledTaskProbe>().As<IProbe>();
            builder.RegisterType<EventLogProbe>().As<IProbe>();
            builder.RegisterType<TopicSubscriptionProbe>().As<IProbe>();
            builder.RegisterType<ProbeSettingsService>().As<IProbeSettingsService>();

            // One bus, so the configuration published by a handler reaches the message client.
            builder.RegisterType<InfoBus>().As<IInfoBus>().SingleInstance();
            builder.RegisterType<ArmConfiguration>().AsSelf().SingleInstance();
        }
    }
}
