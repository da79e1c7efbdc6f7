/*
 * Translates the service's stored alarm configurations into probe configurations for agents,
 * producing one probe entry per alarm configuration in the same order. Create picks the conversion
 * from the configuration's runtime type. Each CreateArmConfig overload copies the Enabled flag,
 * and the event log, file, URL and topic conversions also copy each listed item into the matching
 * probe item type. The probe objects are newly built, so later edits to the alarm configurations
 * do not change a pack that has already been produced.
 */
using System;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Common.Probes.Drive;
using Starfish.Common.Probes.FileIsModified;
using Starfish.Common.Probes.Memory;
using Starfish.Common.Probes.Process;
using Starfish.Common.Probes.Processor;
using Starfish.Common.Probes.ScheduledTask;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Common.Probes.TopicSubscription;
using Starfish.Common.Probes.Url;
using Starfish.Common.Probes.WindowsService;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.Drive;
using Starfish.Monitor.Service.Entities.Configurations.EventLog;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;
using Starfish.Monitor.Service.Entities.Configurations.Memory;
using Starfish.Monitor.Service.Entities.Configurations.Process;
using Starfish.Monitor.Service.Entities.Configurations.Processor;
using Starfish.Monitor.Service.Entities.Configurations.ScheduledTask;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Entities.Configurations.WindowsService;

#pragma warning disable 1591

namespace Starfish.Monitor.Service.Entities
{
	public class ProbeConfigurationFactory
	{
		/// <summary>
		/// Converts entries in list order. A configuration of an unlisted type throws partway
		/// through, and no pack is returned. A null pack is not checked, so it fails at the access
		/// to its List.
		/// </summary>
		public ProbeConfigurationPack Create(AlarmConfigurationPack pack)
		{
			ProbeConfigurationPack output = new ProbeConfigurationPack();
			foreach (AlarmConfiguration config in pack.List)
				output.List.Add(Create(config));

			return output;
		}

		/// <summary>
		/// Tests the runtime type against each known configuration class in turn and casts to reach
		/// the matching overload. Any other type throws, with the type name in the message.
		/// </summary>
		internal static ProbeConfiguration Create(AlarmConfiguration config)
		{
			Argument.IsNotNull(() => config);

			if (config is ProcessorConfiguration)
				return CreateArmConfig((ProcessorConfiguration) config);

			if (config is MemoryConfiguration)
				return CreateArmConfig((MemoryConfiguration) config);

			if (config is DriveConfiguration)
				return CreateArmConfig((DriveConfiguration) config);

			if (config is EventLogConfiguration)
				return CreateArmConfig((EventLogConfiguration) config);

			if (config is WindowsServiceConfiguration)
				return CreateArmConfig((WindowsServiceConfiguration) config);

			if (config is ProcessConfiguration)
				return CreateArmConfig((ProcessConfiguration) config);

			if (config is ScheduledTaskConfiguration)
				return CreateArmConfig((ScheduledTaskConfiguration) config);

			if (config is FileIsModifiedConfiguration)
				return CreateArmConfig((FileIsModifiedConfiguration) config);

			if (config is UrlConfiguration)
				return CreateArmConfig((UrlConfiguration) config);

			if (config is TopicSubscriptionConfiguration)
				return CreateArmConfig((TopicSubscriptionConfiguration) config);

			throw new Exception($"Unknown configuration type {config.GetType()}.");
		}

		/// <summary>
		/// The processor, memory, drive, Windows service, process and scheduled task conversions
		/// carry only the Enabled flag to the probe.
		/// </summary>
		static ProcessorProbeConfiguration CreateArmConfig(ProcessorConfiguration config)
		{
			var output = new ProcessorProbeConfiguration();
			output.Enabled = config.Enabled;

			return output;
		}

		static MemoryProbeConfiguration CreateArmConfig(MemoryConfiguration config)
		{
			var output = new MemoryProbeConfiguration();
			output.Enabled = config.Enabled;

			return output;
		}

		static DriveProbeConfiguration CreateArmConfig(DriveConfiguration config)
		{
			var output = new DriveProbeConfiguration();
			output.Enabled = config.Enabled;
			return output;
		}

		/// <summary>
		/// Copies each event log source's Log and Source pair into a new probe source. An empty
		/// Sources list yields a probe with no sources, enabled or not as configured.
		/// </summary>
		static EventLogProbeConfiguration CreateArmConfig(EventLogConfiguration config)
		{
			var output = new EventLogProbeConfiguration {Enabled = config.Enabled};
			foreach (EventLogSource source in config.Sources)
				output.Sources.Add(new EventLogProbeSource
				                   {
					                   Log = source.Log,
					                   Source = source.Source
				                   });

			return output;
		}

		static WindowsServiceProbeConfiguration CreateArmConfig(WindowsServiceConfiguration config)
		{
			var output = new WindowsServiceProbeConfiguration();
			output.Enabled = config.Enabled;
			return output;
		}

		static ProcessProbeConfiguration CreateArmConfig(ProcessConfiguration config)
		{
			var output = new ProcessProbeConfiguration();
			output.Enabled = config.Enabled;
			return output;
		}

		static ProbeConfiguration CreateArmConfig(ScheduledTaskConfiguration config)
		{
			var output = new ScheduledTaskProbeConfiguration();
			output.Enabled = config.Enabled;
			return output;
		}

		/// <summary>
		/// Only each file's Name is carried into the probe's file list.
		/// </summary>
		static FileIsModifiedProbeConfiguration CreateArmConfig(FileIsModifiedConfiguration config)
		{
			var output = new FileIsModifiedProbeConfiguration {Enabled = config.Enabled};
			foreach (FileToWatchIfModified file in config.Files)
				output.Files.Add(new FileToWatchProbe
				                 {
					                 Name = file.Name
				                 });

			return output;
		}

		/// <summary>
		/// Each URL's IntervalTime becomes the probe item's Interval, alongside the address and the
		/// flag for ignoring SSL errors.
		/// </summary>
		static UrlProbeConfiguration CreateArmConfig(UrlConfiguration config)
		{
			var output = new UrlProbeConfiguration {Enabled = config.Enabled};
			foreach (Entities.Configurations.Url.Url url in config.Urls)
				output.Urls.Add(new UrlToTest
				                {
					                Address = url.Address,
					                IgnoreSslErrors = url.IgnoreSslErrors,
					                Interval = url.IntervalTime
				                });

			return output;
		}

		/// <summary>
		/// Each topic keeps its connection string and its topic and subscription names, and its
		/// IntervalTime becomes the probe item's Interval.
		/// </summary>
		static TopicSubscriptionProbeConfiguration CreateArmConfig(TopicSubscriptionConfiguration config)
		{
			var output = new TopicSubscriptionProbeConfiguration {Enabled = config.Enabled};
			foreach (Entities.Configurations.TopicSubscription.TopicSubscription topic in config.Topics)
				output.Topics.Add(new TopicSubscriptionToTest
				                  {
					                  ConnectionString = topic.ConnectionString,
					                  Topic = topic.Topic,
					                  Subscription = topic.Subscription,
					                  Interval = topic.IntervalTime
				                  });

			return output;
		}
	}
}
