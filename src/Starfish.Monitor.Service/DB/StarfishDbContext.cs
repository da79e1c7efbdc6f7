/*
 * Entity Framework context for the monitor's data. It owns the connection it is given and exposes
 * a LabelRepository bound to itself. Each materialized entity gets eager-loading strategies
 * registered and its DateTimeKind attributes applied. Before saving, it shortens Short and Message
 * on added or modified alarms, and DatabaseSchema builds the model.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.DB.Infrastructure;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;

namespace Starfish.Monitor.Service.DB
{
    public class StarfishDbContext : DbContext
    {
        public DbSet<User> Users { get; set; }
        public DbSet<Arm> Arms { get; set; }
        public DbSet<Alarm> Alarms { get; set; }
        public DbSet<Notification> Notifications { get; set; }

        public DbSet<Error> Errors { get; set; }

        public DbSet<Configuration> Configurations { get; set; }
        public DbSet<AlarmConfiguration> AlarmConfigurations { get; set; }

        public DbSet<Label> Labels { get; set; }
        public LabelRepository LabelRepository { get; private set; }

        public ObjectContext ObjectContext => ((IObjectContextAdapter)this).ObjectContext;

        /// <summary>
        /// Uses the connection from a newly built MonitorConfiguration.
        /// </summary>
        public StarfishDbContext() : this(new MonitorConfiguration().DataBaseConnection)
        {
            
        }

        /// <summary>
        /// Because contextOwnsConnection is true, disposing the context also disposes the
        /// connection.
        /// </summary>
        public StarfishDbContext(DbConnection connection)
            : base(connection, contextOwnsConnection: true)
        {
            ObjectContext.ObjectMaterialized += ObjectMaterialized;
            // With database null semantics, LINQ comparisons on nullable columns follow SQL null
            // rules, without extra null checks added in translation.
            Configuration.UseDatabaseNullSemantics = true;

            LabelRepository = new LabelRepository(this);
        }

        private void ObjectMaterialized(object sender, ObjectMaterializedEventArgs e)
        {
            new EagerLoading(ObjectContext).RegisterEagerLoadingStrategies(e);
            
            DateTimeKindAttribute.Apply(e.Entity);
        }

        /// <summary>
        /// Only tracked Alarm entries in the Added or Modified state are shortened, and all other
        /// entries reach base.SaveChanges unchanged.
        /// </summary>
        public override int SaveChanges()
        {
            // truncate messages as they can be longer that a SQL CE string container (max 4000 chars)
            var modifiedAlarms = ChangeTracker.Entries()
                .Where(x =>
                    x.Entity is Alarm
                    && (x.State == EntityState.Added || x.State == EntityState.Modified));

            foreach (var alarmEntry in modifiedAlarms)
            {
                var alarm = (Alarm) alarmEntry.Entity;
                alarm.Short = alarm.Short.Limit2000();
                alarm.Message = alarm.Message.Limit2000();
            }

            return base.SaveChanges();
        }

        protected override void OnModelCreating(DbModelBuilder model)
        {
            // Set up the Code First model
            new DatabaseSchema().OnModelCreating(model);
        }
    }
}
