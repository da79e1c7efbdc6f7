/*
 * Configures the Entity Framework code-first model for the monitor's database. OnModelCreating
 * passes the builder in turn to one private method per area. The first method sets up two
 * many-to-many join tables for labels. The other seven each handle a configuration type that owns
 * a collection of child rows. Every child type gets the same shape: a composite key of its own
 * database-generated Id plus the owning ConfigurationId, a required link to its parent with no
 * back navigation, and cascade delete.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.EventLog;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;
using Starfish.Monitor.Service.Entities.Configurations.Process;
using Starfish.Monitor.Service.Entities.Configurations.ScheduledTask;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Entities.Configurations.WindowsService;

namespace Starfish.Monitor.Service.DB
{
    public class DatabaseSchema
    {
        /// <summary>
        /// All effects land on the passed builder, and each call configures its own entity types,
        /// so the calls do not depend on one another's mappings.
        /// </summary>
        public void OnModelCreating(DbModelBuilder model)
        {
            SchemaLabels(model);
            SchemaEventLogConfiguration(model);
            SchemaWindowsServiceConfiguration(model);
            SchemaProcessConfiguration(model);
            SchemaScheduledTaskConfiguration(model);
            SchemaFileIsModifiedConfiguration(model);
            SchemaUrlConfiguration(model);
            SchemaTopicConfiguration(model);
        }

        /// <summary>
        /// Both relationships are many-to-many with no join entity class, so Entity Framework
        /// manages the join rows itself when items are added to or removed from these collections.
        /// </summary>
        private static void SchemaLabels(DbModelBuilder model)
        {
            model.Entity<Label>()
                .HasMany(label => label.Configurations)
                .WithMany(c => c.Labels)
                .Map(mc =>
                    {
                        // The left key is the Label side and the right key is the configuration
                        // side, giving the join table the columns LabelId and
                        // AlarmConfigurationId.
                        mc.MapLeftKey("LabelId");
                        mc.MapRightKey("AlarmConfigurationId");
                        mc.ToTable("LabelAlarmConfiguration");
                    });

            model.Entity<Label>()
                .HasMany(label => label.Arms)
                .WithMany(c => c.Labels)
                .Map(mc =>
                    {
                        mc.MapLeftKey("LabelId");
                        // A single right key column means the Arm side is matched on one key
                        // value, stored here under the name ArmThumbprint.
                        mc.MapRightKey("ArmThumbprint");
                        mc.ToTable("LabelArm");
                    });
        }

        private static void SchemaEventLogConfiguration(DbModelBuilder model)
        {
            // ConfigurationId is part of the key, so the relationship is identifying: removing a
            // source from its parent's collection deletes the row rather than leaving an orphan.
            model.Entity<EventLogSource>()
                .HasKey(c => new { c.Id, c.ConfigurationId });

            // Id is generated by the database even though it is only half the key. A new source
            // therefore needs only its ConfigurationId; for example, two sources of configuration
            // 5 might get the keys (1,5) and (2,5).
            model.Entity<EventLogSource>()
                .Property(c => c.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // WithRequired() with no lambda gives the child no navigation back to its parent.
            // ConfigurationId is the foreign key, and deleting an EventLogConfiguration deletes
            // its sources in the database.
            model.Entity<EventLogConfiguration>()
                .HasMany(p => p.Sources)
                .WithRequired()
                .HasForeignKey(c => c.ConfigurationId)
                .WillCascadeOnDelete();
        }

        private static void SchemaWindowsServiceConfiguration(DbModelBuilder model)
        {
            // Same key pattern as the event log sources, applied to the service names held in the
            // Ignored collection.
            model.Entity<WindowsServiceName>()
                .HasKey(c => new { c.Id, c.ConfigurationId });

            model.Entity<WindowsServiceName>()
                .Property(c => c.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            model.Entity<WindowsServiceConfiguration>()
                .HasMany(p => p.Ignored)
                .WithRequired()
                .HasForeignKey(c => c.ConfigurationId)
                .WillCascadeOnDelete();
        }

        private static void SchemaProcessConfiguration(DbModelBuilder model)
        {
            model.Entity<ProcessName>()
                .HasKey(c => new { c.Id, c.ConfigurationId });

            model.Entity<ProcessName>()
                .Property(c => c.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // ExpectedToRun rows cannot exist without their ProcessConfiguration and are deleted
            // together with it.
            model.Entity<ProcessConfiguration>()
                .HasMany(p => p.ExpectedToRun)
                .WithRequired()
                .HasForeignKey(c => c.ConfigurationId)
                .WillCascadeOnDelete();
        }

        private void SchemaScheduledTaskConfiguration(DbModelBuilder model)
        {
            model.Entity<ScheduledTask>()
                .HasKey(c => new { c.Id, c.ConfigurationId });

            model.Entity<ScheduledTask>()
                .Property(c => c.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Tasks cascade with their ScheduledTaskConfiguration, just as the other child
            // collections do.
            model.Entity<ScheduledTaskConfiguration>()
                .HasMany(p => p.Tasks)
                .WithRequired()
                .HasForeignKey(c => c.ConfigurationId)
                .WillCascadeOnDelete();
        }

        private void SchemaFileIsModifiedConfiguration(DbModelBuilder model)
        {
            model.Entity<FileToWatchIfModified>()
                .HasKey(c => new { c.Id, c.ConfigurationId });

            model.Entity<FileToWatchIfModified>()
                .Property(c => c.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // The files to watch belong to exactly one FileIsModifiedConfiguration through
            // ConfigurationId.
            model.Entity<FileIsModifiedConfiguration>()
                .HasMany(p => p.Files)
                .WithRequired()
                .HasForeignKey(c => c.ConfigurationId)
                .WillCascadeOnDelete();
        }

        private void SchemaUrlConfiguration(DbModelBuilder model)
        {
            model.Entity<Url>()
                .HasKey(c => new { c.Id, c.ConfigurationId });

            model.Entity<Url>()
                .Property(c => c.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // Url rows are keyed by (Id, ConfigurationId) and are removed when their
            // UrlConfiguration is deleted.
            model.Entity<UrlConfiguration>()
                .HasMany(p => p.Urls)
                .WithRequired()
                .HasForeignKey(c => c.ConfigurationId)
                .WillCascadeOnDelete();
        }

        private void SchemaTopicConfiguration(DbModelBuilder model)
        {
            model.Entity<TopicSubscription>()
                .HasKey(c => new { c.Id, c.ConfigurationId });

            model.Entity<TopicSubscription>()
                .Property(c => c.Id)
                .HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);

            // The same required, cascading link ties each TopicSubscription row to its
            // TopicSubscriptionConfiguration.
            model.Entity<TopicSubscriptionConfiguration>()
                .HasMany(p => p.Topics)
                .WithRequired()
                .HasForeignKey(c => c.ConfigurationId)
                .WillCascadeOnDelete();
        }
    }
}
