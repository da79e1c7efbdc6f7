/*
 * Loads the child collections of monitor configuration entities right after Entity Framework
 * materializes them. The ObjectContext given to the constructor is kept and used for every load.
 * RegisterEagerLoadingStrategies takes the arguments of a materialization event and tries the
 * entity against each of seven configuration types. The overload that matches calls LoadProperty
 * for that type's child collection.
 */
using System.Data.Entity.Core.Objects;
using Starfish.Monitor.Service.Entities.Configurations.EventLog;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;
using Starfish.Monitor.Service.Entities.Configurations.Process;
using Starfish.Monitor.Service.Entities.Configurations.ScheduledTask;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Entities.Configurations.WindowsService;


namespace Starfish.Monitor.Service.DB
{
    public class EagerLoading
    {
        private readonly ObjectContext _context;

        public EagerLoading(ObjectContext context)
        {
            _context = context;
        }

        public void RegisterEagerLoadingStrategies(ObjectMaterializedEventArgs e)
        {
            // The static type of each as result picks the overload. A failed cast yields null,
            // which every overload ignores, so entities of other types pass through untouched.
            RegisterEagerLoading(e.Entity as EventLogConfiguration);
            RegisterEagerLoading(e.Entity as WindowsServiceConfiguration);
            RegisterEagerLoading(e.Entity as ProcessConfiguration);
            RegisterEagerLoading(e.Entity as ScheduledTaskConfiguration);
            RegisterEagerLoading(e.Entity as FileIsModifiedConfiguration);
            RegisterEagerLoading(e.Entity as UrlConfiguration);
            RegisterEagerLoading(e.Entity as TopicSubscriptionConfiguration);
        }

        private void RegisterEagerLoading(EventLogConfiguration config)
        {
            if (config == null)
                return;

            // LoadProperty queries the store for the Sources collection of this one configuration,
            // so each materialized configuration costs one extra query.
            _context.LoadProperty(config, o => o.Sources);
        }

        private void RegisterEagerLoading(WindowsServiceConfiguration config)
        {
            if (config == null)
                return;

            _context.LoadProperty(config, o => o.Ignored);
        }

        private void RegisterEagerLoading(ProcessConfiguration config)
        {
            if (config == null)
                return;

            _context.LoadProperty(config, o => o.ExpectedToRun);
        }

        private void RegisterEagerLoading(ScheduledTaskConfiguration config)
        {
            if (config == null)
                return;

            _context.LoadProperty(config, o => o.Tasks);
        }

        private void RegisterEagerLoading(FileIsModifiedConfiguration config)
        {
            if (config == null)
                return;

            _context.LoadProperty(config, o => o.Files);
        }

        private void RegisterEagerLoading(UrlConfiguration config)
        {
            if (config == null)
                return;

            _context.LoadProperty(config, o => o.Urls);
        }

        private void RegisterEagerLoading(TopicSubscriptionConfiguration config)
        {
            if (config == null)
                return;

            // Topics is the collection the schema maps to TopicSubscription rows through
            // ConfigurationId.
            _context.LoadProperty(config, o => o.Topics);
        }
    }
}
