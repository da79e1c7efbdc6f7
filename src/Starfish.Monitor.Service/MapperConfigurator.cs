/*
 * Builds the static AutoMapper configuration once; Bootstrapper.Initialize calls it before the
 * container is built. It maps users to and from their API models and maps the alarm configuration
 * base to its API model. SmtpConfiguration and each alarm configuration subclass are mapped onto
 * their own type, so the values of one instance can be copied into another. Seven named subclasses
 * get a custom map that skips one member and assigns it after mapping; any other subclass gets a
 * default self-map.
 */
using AutoMapper;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.EventLog;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;
using Starfish.Monitor.Service.Entities.Configurations.Process;
using Starfish.Monitor.Service.Entities.Configurations.ScheduledTask;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Entities.Configurations.WindowsService;
using Starfish.Monitor.Service.Web.Api.Configurations;
using Starfish.Monitor.Service.Web.Api.Users;

namespace Starfish.Monitor.Service
{
    public static class MapperConfigurator
    {
        public static void Configure()
        {
            // Every map has to be added inside this one Initialize callback, because it configures
            // the static Mapper used by the rest of the program.
            Mapper.Initialize(config =>
            {
                config.CreateMap<User, UserModel>();
                config.CreateMap<User, UserDetailsModel>();
                // The reverse map lets posted user details be written back onto a User.
                config.CreateMap<UserDetailsModel, User>();
                // The self-map lets Mapper.Map copy one SmtpConfiguration's values onto another
                // instance.
                config.CreateMap<SmtpConfiguration, SmtpConfiguration>();
                config.MapAlarmConfigurations();
            });
        }

        /// <summary>
        /// Performs all mappings for alarm configurations.
        /// We need to set some properties manually. 
        /// Because AutoMapper can't handle such situation when a class has a property 
        /// that is a list of interfaces. Perhaps a bug but I don't know how to work around it.
        /// </summary>
        private static void MapAlarmConfigurations(this IMapperConfigurationExpression config)
        {
            // Only the base type is mapped to the API model here; the loop below adds the subclass
            // self-maps.
            config.CreateMap<AlarmConfiguration, AlarmConfigurationModel>();
            // Each type is compared by exact equality, so a type that derives from one of the
            // listed classes takes the default branch.
            foreach (var configurationType in typeof(AlarmConfiguration).FindSubclasses())
            {
                if (configurationType == typeof (EventLogConfiguration))
                {
                    config.MapEventLogConfiguration();
                }
                else if (configurationType == typeof (WindowsServiceConfiguration))
                {
                    config.MapWindowsServiceConfiguration();
                }
                else if (configurationType == typeof (ProcessConfiguration))
                {
                    config.MapProcessConfiguration();
                }
                else if (configurationType == typeof (ScheduledTaskConfiguration))
                {
                    config.MapScheduledTaskConfiguration();
                }
                else if (configurationType == typeof (FileIsModifiedConfiguration))
                {
                    config.MapFileIsModifiedConfiguration();
                }
                else if (configurationType == typeof (UrlConfiguration))
                {
                    config.MapUrlConfiguration();
                }
                else if (configurationType == typeof(TopicSubscriptionConfiguration))
                {
                    config.MapTopicConfiguration();
                }
                else
                {
                    // The non-generic CreateMap copies members by name using the default rules.
                    config.CreateMap(configurationType, configurationType);
                }
            }
        }

        private static void MapEventLogConfiguration(this IMapperConfigurationExpression config)
        {
            // Ignore keeps AutoMapper from mapping Sources itself. AfterMap runs after the member
            // mapping and assigns the source's Sources value to the destination as it is. For
            // example, after mapping a onto b, b.Sources holds the same value as a.Sources.
            config
                .CreateMap<EventLogConfiguration, EventLogConfiguration>()
                .ForMember(left => left.Sources, opt => opt.Ignore())
                .AfterMap((left, right) =>
                {
                    right.Sources = left.Sources;
                });
        }

        private static void MapWindowsServiceConfiguration(this IMapperConfigurationExpression config)
        {
            // Same pattern for Ignored: it is skipped during member mapping and assigned from the
            // source afterwards.
            config
                .CreateMap<WindowsServiceConfiguration, WindowsServiceConfiguration>()
                .ForMember(left => left.Ignored, opt => opt.Ignore())
                .AfterMap((left, right) =>
                {
                    right.Ignored = left.Ignored;
                });
        }

        private static void MapProcessConfiguration(this IMapperConfigurationExpression config)
        {
            // Same pattern for ExpectedToRun.
            config
                .CreateMap<ProcessConfiguration, ProcessConfiguration>()
                .ForMember(left => left.ExpectedToRun, opt => opt.Ignore())
                .AfterMap((left, right) =>
                {
                    right.ExpectedToRun = left.ExpectedToRun;
                });
        }

        private static void MapScheduledTaskConfiguration(this IMapperConfigurationExpression config)
        {
            // Same pattern for Tasks.
            config
                .CreateMap<ScheduledTaskConfiguration, ScheduledTaskConfiguration>()
                .ForMember(left => left.Tasks, opt => opt.Ignore())
                .AfterMap((left, right) =>
                {
                    right.Tasks = left.Tasks;
                });
        }

        private static void MapFileIsModifiedConfiguration(this IMapperConfigurationExpression config)
        {
            // Same pattern for Files.
            config.CreateMap<FileIsModifiedConfiguration, FileIsModifiedConfiguration>()
                .ForMember(left => left.Files, opt => opt.Ignore())
                .AfterMap((left, right) =>
                {
                    right.Files = left.Files;
                });
        }

        private static void MapUrlConfiguration(this IMapperConfigurationExpression config)
        {
            // Same pattern for Urls.
            config.CreateMap<UrlConfiguration, UrlConfiguration>()
                .ForMember(left => left.Urls, opt => opt.Ignore())
                .AfterMap((left, right) =>
                {
                    right.Urls = left.Urls;
                });
        }

        private static void MapTopicConfiguration(this IMapperConfigurationExpression config)
        {
            // Same pattern for Topics, used for TopicSubscriptionConfiguration.
            config.CreateMap<TopicSubscriptionConfiguration, TopicSubscriptionConfiguration>()
                .ForMember(left => left.Topics, opt => opt.Ignore())
                .AfterMap((left, right) =>
                {
                    right.Topics = left.Topics;
                });
        }
    }
}
