/*
 * Builds alarm configuration packs in three ways: a fixed default set, a pack wrapping a given
 * list, or a single enabled configuration chosen by alarm type. CreateDefault attaches one label
 * to every default configuration, so a new label starts with ten configurations. Of those ten,
 * only the processor, memory, drive and Windows service checks are enabled.
 */
using System;
using System.Collections.Generic;
using Starfish.Common.Infrastructure;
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

namespace Starfish.Monitor.Service.Entities
{
	public class AlarmConfigurationFactory
	{
		/// <summary>
		/// Adds the same label instance to each configuration's Labels, so every configuration in
		/// the pack refers to that one label object.
		/// </summary>
		public AlarmConfigurationPack CreateDefault(Label defaultLabel)
		{
			Argument.IsNotNull(() => defaultLabel);

			AlarmConfigurationPack pack = CreateDefault();
			pack.List.ForEach(x => x.Labels.Add(defaultLabel));
			return pack;
		}

		/// <summary>
		/// In the default pack, the processor, memory, drive and Windows service checks are on and
		/// the other six are off. The service check also starts with its built-in ignore list.
		/// </summary>
		AlarmConfigurationPack CreateDefault()
		{
			return new AlarmConfigurationPack
			       {
				       List =
				       {
					       new ProcessorConfiguration {Enabled = true},
					       new MemoryConfiguration {Enabled = true},
					       new DriveConfiguration {Enabled = true},
					       new EventLogConfiguration {Enabled = false},
					       new WindowsServiceConfiguration
					       {
						       Enabled = true,
						       Ignored = WindowsServiceConfiguration.IgnoredByDefault
					       },
					       new ProcessConfiguration {Enabled = false},
					       new ScheduledTaskConfiguration {Enabled = false},
					       new FileIsModifiedConfiguration {Enabled = false},
					       new UrlConfiguration {Enabled = false},
					       new TopicSubscriptionConfiguration {Enabled = false}
				       }
			       };
		}

		/// <summary>
		/// The new pack's list holds the same configuration objects as the given list, not copies,
		/// so a change made through one shows in the other.
		/// </summary>
		public AlarmConfigurationPack CreatePack(List<AlarmConfiguration> list)
		{
			Argument.IsNotNull(() => list);

			var pack = new AlarmConfigurationPack();
			pack.List.AddRange(list);
			return pack;
		}

		/// <summary>
		/// Every configuration returned here is enabled, unlike some of the defaults, and the
		/// Windows service one gets no ignore list. ArmDisconnected, ArmOutdated and any other type
		/// not listed reach the default branch and throw ArgumentOutOfRangeException.
		/// </summary>
		public AlarmConfiguration Create(AlarmType type)
		{
			Argument.IsNotNull(() => type);

			switch (type)
			{
				case AlarmType.ProcessorHigh:

					return new ProcessorConfiguration {Enabled = true};

				case AlarmType.MemoryLow:

					return new MemoryConfiguration {Enabled = true};

				case AlarmType.DriveLow:

					return new DriveConfiguration {Enabled = true};

				case AlarmType.EventLogError:

					return new EventLogConfiguration {Enabled = true};

				case AlarmType.ServiceStopped:

					return new WindowsServiceConfiguration {Enabled = true};

				case AlarmType.ProcessNotRunning:

					return new ProcessConfiguration {Enabled = true};

				case AlarmType.ScheduledTaskNotRun:

					return new ScheduledTaskConfiguration {Enabled = true};

				case AlarmType.FileIsModified:

					return new FileIsModifiedConfiguration {Enabled = true};

				case AlarmType.UrlStatus:

					return new UrlConfiguration {Enabled = true};

				case AlarmType.TopicSubscription:

					return new TopicSubscriptionConfiguration {Enabled = true};

				default:

					throw new ArgumentOutOfRangeException("type", $"Unknown type: '{type}'.");
			}
		}
	}
}
