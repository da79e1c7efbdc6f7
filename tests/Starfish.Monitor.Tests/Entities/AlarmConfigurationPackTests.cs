/*
 * Tests how ForLabels picks one alarm configuration of each kind for a set of labels. It starts
 * from the default pack built for a default label, with label-specific configurations added. A
 * configuration carrying a given label replaces the default of its kind, and one whose label is
 * not given is ignored. An empty label list, or two matches of one kind, throws.
 */
using System;
using System.Collections.Generic;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.Drive;
using Starfish.Monitor.Service.Entities.Configurations.Memory;
using Xunit;

namespace Starfish.Monitor.Tests.Entities
{
    public class AlarmConfigurationPackTests
    {
        /// <summary>
        /// Ids tell the labels apart; only Default has IsDefault set.
        /// </summary>
        private static readonly Label Default = new Label { Id = 1, Name = "Default", IsDefault = true };
        private static readonly Label Web = new Label { Id = 2, Name = "web" };
        private static readonly Label Db = new Label { Id = 3, Name = "db" };

        private static AlarmConfigurationPack Pack(params AlarmConfiguration[] extra)
        {
            // CreateDefault gives configurations tied to the given label; the extras are appended
            // after them.
            var pack = new AlarmConfigurationFactory().CreateDefault(Default);
            pack.List.AddRange(extra);
            return pack;
        }

        private static T Labelled<T>(T config, Label label) where T : AlarmConfiguration
        {
            config.Labels.Add(label);
            return config;
        }

        [Fact]
        public void A_label_specific_configuration_wins_over_the_default_of_its_kind()
        {
            var webDrive = Labelled(new DriveConfiguration { DriveThreshold = 50 }, Web);
            var dbMemory = Labelled(new MemoryConfiguration(), Db);

            var result = Pack(webDrive, dbMemory).ForLabels(new List<Label> { Default, Web });

            // The result holds one configuration per kind, 10 here, so the extras replace entries
            // rather than add them.
            Assert.Equal(10, result.List.Count);
            Assert.Same(webDrive, result.List.Find(x => x is DriveConfiguration));
            var memory = result.List.Find(x => x is MemoryConfiguration);
            // The db memory configuration is passed over because db is not among the labels,
            // leaving the default.
            Assert.NotSame(dbMemory, memory);
            Assert.True(memory.IsDefault);
        }

        [Fact]
        public void No_label_or_two_matching_configurations_of_one_kind_fail()
        {
            var pack = Pack(Labelled(new DriveConfiguration(), Web), Labelled(new DriveConfiguration(), Db));

            // An empty label list throws the base Exception; Assert.Throws requires that exact
            // type.
            Assert.Throws<Exception>(() => pack.ForLabels(new List<Label>()));
            // Web and db each select a drive configuration, and two matches of one kind raise
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => pack.ForLabels(new List<Label> { Web, Db }));
        }
    }
}
